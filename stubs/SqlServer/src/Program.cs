// Stand-in for Microsoft SQL Server: a small TDS server on 127.0.0.1 that hands each statement on
// to SQLite (Mono.Data.Sqlite), one SQLite file per database name in a data folder.
// Start: mono SqlServer.exe port=14330 data=/tmp/sqldata   (defaults from SqlServer.exe.config)
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    internal static class Program
    {
        static string datenordner;
        static readonly object sperre = new object();

        static int Main(string[] args)
        {
            Dictionary<string, string> einstellungen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string schluessel in ConfigurationManager.AppSettings.AllKeys) einstellungen[schluessel] = ConfigurationManager.AppSettings[schluessel];
            foreach (string arg in args)
            {
                int i = arg.IndexOf('=');
                if (i > 0) einstellungen[arg.Substring(0, i)] = arg.Substring(i + 1);
            }
            string wert;
            int port = einstellungen.TryGetValue("port", out wert) ? int.Parse(wert) : 14330;
            datenordner = Path.GetFullPath(einstellungen.TryGetValue("data", out wert) ? wert : "data");
            Directory.CreateDirectory(datenordner);
            SqliteFunction.RegisterFunction(typeof(SqlServerSortierung));
            SqlUmschreiber.Datenbanken = () => Directory.GetFiles(datenordner, "*.sqlite").Select(Path.GetFileNameWithoutExtension);

            // parent=<pid>: end together with the process that started this one (test runs)
            if (einstellungen.TryGetValue("parent", out wert))
            {
                int eltern = int.Parse(wert);
                new Thread(() =>
                {
                    while (true)
                    {
                        Thread.Sleep(1000);
                        try { if (Process.GetProcessById(eltern).HasExited) Environment.Exit(0); }
                        catch (ArgumentException) { Environment.Exit(0); }
                    }
                }) { IsBackground = true }.Start();
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port + ", data in " + datenordner);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(new TdsSitzung(client).Ausfuehren) { IsBackground = true }.Start();
            }
        }

        /// <summary>The SQLite file of a database, found case-insensitively as SQL Server names are; null if none.</summary>
        public static string DateiZu(string name)
        {
            return Directory.GetFiles(datenordner, "*.sqlite")
                .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        public static string DateiAnlegen(string name)
        {
            lock (sperre)
            {
                string datei = DateiZu(name) ?? Path.Combine(datenordner, name + ".sqlite");
                if (!File.Exists(datei)) File.WriteAllBytes(datei, new byte[0]);
                return datei;
            }
        }
    }
}
