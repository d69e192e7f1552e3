// Starts the licence server stand-in (see Server.cs) on the port from LicenceServer.settings.xml.
using System;
using System.IO;
using System.Threading;
using System.Xml;

namespace LicenceServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string settingsFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenceServer.settings.xml");
            var settings = new XmlDocument();
            settings.Load(settingsFile);
            int port = int.Parse(settings.DocumentElement.GetAttribute("port"));
            new Server(port).Start();
            Console.WriteLine("Licence server stand-in on 127.0.0.1:" + port + ", refusing every request");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
