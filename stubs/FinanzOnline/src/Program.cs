// Stands in for the FinanzOnline web services of the Austrian tax office (session, fileupload, databox,
// uidAbfrage and the cash-register database rkdb): a small SOAP server on 127.0.0.1 that checks logins
// against its settings file, keeps sessions, stores uploads per participant and answers them with a
// protocol in the databox, lists and returns databox entries, answers UID queries from its own list and
// records cash-register messages.
using System;
using System.IO;
using System.Net;
using System.Xml;

namespace FinanzOnline
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string settingsFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FinanzOnline.settings.xml");
            var settings = new XmlDocument();
            settings.Load(settingsFile);
            XmlElement root = settings.DocumentElement;
            int port = int.Parse(root.GetAttribute("port"));
            string daten = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(settingsFile)), root.GetAttribute("daten"));

            var server = new Dienste(root, daten);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("FinanzOnline stand-in on http://127.0.0.1:" + port + "/, data in " + daten);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                System.Threading.ThreadPool.QueueUserWorkItem(_ => server.Bearbeiten(ctx));
            }
        }
    }
}
