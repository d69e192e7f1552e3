using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer, copied into the test output) once per test
    /// process on a free port of 127.0.0.1, with a temporary data folder, and stops it at exit.
    /// Its error log is DataFolder/SqlServer.log.
    /// </summary>
    public static class SqlServerStandIn
    {
        static readonly Lazy<int> port = new Lazy<int>(Starten, LazyThreadSafetyMode.ExecutionAndPublication);
        static Process prozess;

        public static int Port { get { return port.Value; } }

        public static string DataFolder { get; private set; }

        /// <summary>A connection string for database; the database is created (empty) if it does not exist yet.</summary>
        public static string ConnectionString(string database)
        {
            int p = Port;
            bool vorhanden = string.Equals(database, "master", StringComparison.OrdinalIgnoreCase);
            foreach (string datei in Directory.GetFiles(DataFolder, "*.sqlite"))
            {
                vorhanden |= string.Equals(Path.GetFileNameWithoutExtension(datei), database, StringComparison.OrdinalIgnoreCase);
            }
            if (!vorhanden)
            {
                File.WriteAllBytes(Path.Combine(DataFolder, database + ".sqlite"), new byte[0]);
            }
            return "Data Source=127.0.0.1," + p + ";Initial Catalog=" + database + ";User ID=sa;Password=sa;Encrypt=false";
        }

        static int Starten()
        {
            TcpListener frei = new TcpListener(IPAddress.Loopback, 0);
            frei.Start();
            int p = ((IPEndPoint)frei.LocalEndpoint).Port;
            frei.Stop();

            DataFolder = Path.Combine(Path.GetTempPath(), "sqlserver-standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe");
            string argumente = "port=" + p + " \"data=" + DataFolder + "\" parent=" + Process.GetCurrentProcess().Id;
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo psi = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + argumente : argumente)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true,
            };
            prozess = Process.Start(psi);
            string log = Path.Combine(DataFolder, "SqlServer.log");
            DataReceivedEventHandler schreiben = (s, e) => { if (e.Data != null) lock (psi) File.AppendAllText(log, e.Data + Environment.NewLine); };
            prozess.OutputDataReceived += schreiben;
            prozess.ErrorDataReceived += schreiben;
            prozess.BeginOutputReadLine();
            prozess.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Beenden();
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Beenden();

            DateTime bis = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try
                {
                    using (TcpClient c = new TcpClient())
                    {
                        c.Connect(IPAddress.Loopback, p);
                        return p;
                    }
                }
                catch (SocketException)
                {
                    if (prozess.HasExited || DateTime.Now > bis)
                    {
                        throw new InvalidOperationException("SQL Server stand-in did not start: " + exe + " (see " + log + ")");
                    }
                    Thread.Sleep(100);
                }
            }
        }

        static void Beenden()
        {
            try
            {
                if (prozess != null && !prozess.HasExited)
                {
                    prozess.Kill();
                    prozess.WaitForExit(5000);
                }
                Directory.Delete(DataFolder, true);
            }
            catch (InvalidOperationException) { }
            catch (IOException) { }
        }
    }
}
