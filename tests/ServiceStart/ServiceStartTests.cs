using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.ServiceStart
{
    public class ServiceStartTests
    {
        // ServiceStart reads its arguments through Environment.GetCommandLineArgs, so it runs as its own process.
        private static Process Run(string arguments)
        {
            string exe = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ServiceStart.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            var process = Process.Start(info);
            process.WaitForExit(30000);
            return process;
        }

        [Theory]
        [InlineData("Action=startservice services=;;")]
        [InlineData("Action=unknown services=a")]
        public void Program_ends_without_error(string arguments)
        {
            using (var process = Run(arguments))
            {
                Assert.True(process.HasExited);
                Assert.Equal(0, process.ExitCode);
                Assert.Equal("", process.StandardError.ReadToEnd());
            }
        }
    }
}
