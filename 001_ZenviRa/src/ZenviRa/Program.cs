using System.Configuration;

namespace ZenviRa
{
    internal static class Program
    {
        /// <summary>
        /// Default licence host, from the appSetting ZenviRa.HostName of the host program.
        /// </summary>
        internal static string mHostName = ConfigurationManager.AppSettings["ZenviRa.HostName"];
    }
}
