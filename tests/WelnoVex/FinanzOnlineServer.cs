using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests.WelnoVex
{
    /// <summary>
    /// Starts the FinanzOnline stand-in on a free port with its own settings file and data folder, and points
    /// the client's URL settings at it. Shared by every test class that talks to FinanzOnline.
    /// </summary>
    public sealed class FinanzOnlineServer : IDisposable
    {
        public const string Tid = "123456789012";
        public const string BenId = "WEBSERV01";
        public const string Pin = "Pin4711";

        private readonly Process process;
        public string Daten { get; }

        public FinanzOnlineServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string dir = Path.Combine(Path.GetTempPath(), "fon-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Daten = Path.Combine(dir, "daten");
            string settings = Path.Combine(dir, "FinanzOnline.settings.xml");
            File.WriteAllText(settings,
                "<FinanzOnline port=\"" + port + "\" daten=\"daten\">" +
                "<Teilnehmer tid=\"" + Tid + "\" benid=\"" + BenId + "\" pin=\"" + Pin + "\" />" +
                "<UID uid=\"ATU12345678\" name=\"Muster Handels GmbH\" adrz1=\"Hauptplatz 1\" adrz2=\"1010 Wien\" />" +
                "</FinanzOnline>");

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FinanzOnline.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" \"" + settings + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) { break; } }
                catch (SocketException) { Thread.Sleep(100); }
            }

            string url = "http://127.0.0.1:" + port + "/fonws/ws/";
            var s = global::WelnoVex.Properties.Settings.Default;
            s["WelnoVex_sessionService_sessionService"] = url + "session";
            s["WelnoVex_uploadService_fileuploadService"] = url + "fileupload";
            s["WelnoVex_databoxService_databoxService"] = url + "databox";
            s["WelnoVex_uidService_uidAbfrageService"] = url + "uidAbfrage";
            s["WelnoVex_registrierkassenService_rkdbService"] = url + "rkdb";
        }

        /// <summary>Puts an entry into the participant's databox, as the tax office would.</summary>
        public string EintragAblegen(string erltyp, string anbringen, string filebez, string inhalt)
        {
            string ordner = Path.Combine(Daten, Tid, "databox");
            Directory.CreateDirectory(ordner);
            string applkey = "T" + Guid.NewGuid().ToString("N").Substring(0, 10);
            File.WriteAllText(Path.Combine(ordner, applkey + ".xml"),
                "<Eintrag erltyp=\"" + erltyp + "\" anbringen=\"" + anbringen + "\" filebez=\"" + filebez + "\" fileart=\"XML\" stnr=\"12-345/6789\" name=\"Muster\" appl=\"FON\" datbesch=\"" + DateTime.Now.ToString("yyyy-MM-dd") +
                "\" ts_zust=\"" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\">" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(inhalt)) + "</Eintrag>");
            return applkey;
        }

        public void Dispose()
        {
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }

    // Runs alone: its window tests must not share Mono's Windows Forms with windows of tests running beside them.
    [CollectionDefinition("FinanzOnline", DisableParallelization = true)]
    public class FinanzOnlineCollection : ICollectionFixture<FinanzOnlineServer> { }
}
