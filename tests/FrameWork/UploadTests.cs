using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Dorririo.VelreNor.FrameWork;
using Dorririo.VelreNor.FrameWork.Upload;
using Ionic.Zip;
using Xunit;

namespace Tests.FrameWork
{
    [Collection("FrameWork")]
    public class UploadTests
    {
        private static int FreierPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The upload settings of a program key as the service's web server hands them out: values encrypted.
        private static void Einstellungen_schreiben(string datei, string serverUrl)
        {
            var ds = new DataSet("dsXML");
            DataTable xml = ds.Tables.Add(clsDaten.tblXML);
            xml.Columns.Add(clsDaten.fldHTTPServer);
            xml.Columns.Add(clsDaten.fldHTTPLinkPfad);
            xml.Rows.Add(serverUrl.Verschlüsseln(), "http://127.0.0.1/SupportHttpDateien/".Verschlüsseln());
            DataTable mail = ds.Tables.Add(clsDaten.tblMailAdressen);
            mail.Columns.Add(clsDaten.fldReihenfolge);
            mail.Columns.Add(clsDaten.fldBezeichnung);
            mail.Columns.Add(clsDaten.fldMailAdresse);
            mail.Rows.Add("2", "Zweiter Support".Verschlüsseln(), "zwei@support.example".Verschlüsseln());
            mail.Rows.Add("1", "Erster Support".Verschlüsseln(), "eins@support.example".Verschlüsseln());
            ds.WriteXml(datei);
        }

        [Fact]
        public void Upload_zum_Dienst()
        {
            UiThread.Run(() =>
            {
                string ordner = Path.Combine(Path.GetTempPath(), "fw_upload_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(ordner);
                var server = new SupportUpload.SupportUploadServer(FreierPort(), Path.Combine(ordner, "uploads"), Path.Combine(ordner, "mails"));
                server.Start();
                string altAdresse = clsDaten.EinstellungenAdresse;
                try
                {
                    Einstellungen_schreiben(Path.Combine(ordner, "TESTPROG.xml"), server.Url);
                    clsDaten.EinstellungenAdresse = ordner + Path.DirectorySeparatorChar;
                    string anhang = Path.Combine(ordner, "Log.txt");
                    File.WriteAllText(anhang, "Inhalt des Protokolls");

                    var upload = new clsUpload("TESTPROG");
                    Assert.Equal("", upload.Fehler);
                    Assert.Equal(2, upload.Empfänger_Count);
                    Assert.Equal("eins@support.example", upload.Empfänger(0).MailAdresse);

                    upload.Datei_hinzufügen(anhang);
                    string ergebnis = upload.Upload(true, false, "KUNDE", upload.Empfänger(0).MailAdresse, "Fehler beim Monatsabschluss", "Bitte ansehen.", "System: Test", false);

                    Assert.Equal("", ergebnis);
                    string[] dateien = Directory.GetFiles(Path.Combine(ordner, "uploads", "TESTPROG", "KUNDE", upload.SupportID));
                    string zip = dateien.Single(d => d.EndsWith(".zip"));
                    using (ZipFile archiv = ZipFile.Read(zip))
                        Assert.Single(archiv.Entries, e => e.FileName.EndsWith("Log.txt"));
                    string info = File.ReadAllText(dateien.Single(d => d.EndsWith(".txt")), System.Text.Encoding.Default);
                    Assert.Contains("Betreff: Fehler beim Monatsabschluss", info);
                    Assert.Contains("System: Test", info);
                    string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(ordner, "mails")).Single());
                    Assert.Contains("To: eins@support.example", mail);
                    Assert.Contains("Bitte ansehen.", mail);
                }
                finally
                {
                    clsDaten.EinstellungenAdresse = altAdresse;
                    server.Stop();
                    Directory.Delete(ordner, true);
                }
            });
        }

        [Fact]
        public void Ohne_Einstellungen_kein_Empfaenger_und_Fehler()
        {
            UiThread.Run(() =>
            {
                string ordner = Path.Combine(Path.GetTempPath(), "fw_upload_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(ordner);
                string altAdresse = clsDaten.EinstellungenAdresse;
                try
                {
                    clsDaten.EinstellungenAdresse = ordner + Path.DirectorySeparatorChar;
                    var upload = new clsUpload("UNBEKANNT");
                    Assert.True(upload.bFehler);
                    Assert.Contains("UNBEKANNT.xml", upload.Fehler);
                    Assert.Equal(0, upload.Empfänger_Count);
                }
                finally
                {
                    clsDaten.EinstellungenAdresse = altAdresse;
                    Directory.Delete(ordner, true);
                }
            });
        }
    }
}
