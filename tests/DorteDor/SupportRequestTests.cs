using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using global::DorteDor;
using global::DorteDor.ServiceWindow;
using Ionic.Zip;
using SupportUpload;
using Xunit;

namespace Tests.DorteDor
{
    [Collection("DorteDor")]
    public class SupportRequestTests : IDisposable
    {
        readonly string ordner = Path.Combine(Path.GetTempPath(), "dortedor-upload-" + Guid.NewGuid().ToString("N"));
        readonly SupportUploadServer upload;

        public SupportRequestTests()
        {
            var frei = new TcpListener(IPAddress.Loopback, 0);
            frei.Start();
            int port = ((IPEndPoint)frei.LocalEndpoint).Port;
            frei.Stop();
            upload = new SupportUploadServer(port, Path.Combine(ordner, "uploads"), Path.Combine(ordner, "mails"));
            upload.Start();
            // the setting DorteDor_SMSUploadService_SMSUpload points at the stand-in
            var settings = (System.Configuration.ApplicationSettingsBase)typeof(frmStart).Assembly.GetType("DorteDor.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["DorteDor_SMSUploadService_SMSUpload"] = upload.Url;
        }

        public void Dispose()
        {
            upload.Stop();
            try { Directory.Delete(ordner, true); } catch (IOException) { }
        }

        /// <summary>Fills and sends the support request form; returns its closing info line.</summary>
        static string Senden(Form anfrage)
        {
            FormDriver.Find<TextBox>(anfrage, "TextCustomerKey").Text = "K4711";
            FormDriver.Find<TextBox>(anfrage, "TextSubject").Text = "Saldo falsch";
            FormDriver.Find<TextBox>(anfrage, "TextDescription").Text = "Die Saldenliste stimmt nicht.";
            FormDriver.Find<TextBox>(anfrage, "TextUser").Text = "sa";
            FormDriver.Find<TextBox>(anfrage, "TextPassword").Text = "sa";
            FormDriver.Find<Button>(anfrage, "ButtonSend").PerformClick();
            return FormDriver.Find<Label>(anfrage, "LabelInfo").Text;
        }

        /// <summary>The one uploaded zip: its entries as name -> restored database copy's contacts.</summary>
        string UploadedBackup(out string zipName)
        {
            string zip = Directory.GetFiles(Path.Combine(ordner, "uploads"), "*.zip", SearchOption.AllDirectories).Single();
            zipName = zip.Substring(Path.Combine(ordner, "uploads").Length + 1);
            string bak = Path.Combine(ordner, "support.bak");
            using (ZipFile z = ZipFile.Read(zip))
            {
                ZipEntry eintrag = z.Entries.Single();
                using (var f = File.Create(bak)) eintrag.Extract(f);
                return eintrag.FileName + "|" + bak;
            }
        }

        /// <summary>Restores a sent backup as database; returns the open master connection.</summary>
        static SqlConnection Wiederherstellen(string database, string datei)
        {
            var c = new SqlConnection(SqlServerStandIn.ConnectionString("master"));
            c.Open();
            var restore = new SqlCommand("RESTORE DATABASE @db FROM DISK = @file WITH REPLACE", c);
            restore.Parameters.AddWithValue("@db", database);
            restore.Parameters.AddWithValue("@file", datei);
            restore.ExecuteNonQuery();
            return c;
        }

        static List<string> Kontakte(string database)
        {
            using (var c = new SqlConnection(SqlServerStandIn.ConnectionString(database)))
            {
                c.Open();
                var r = new SqlCommand("SELECT [FirstName], [LastName], [Phone] FROM [Contacts] ORDER BY [Phone]", c).ExecuteReader();
                var zeilen = new List<string>();
                while (r.Read()) zeilen.Add(r[0] + "|" + r[1] + "|" + r[2]);
                return zeilen;
            }
        }

        [Fact]
        public void Supportanfrage_mit_SQL_Server_Datenbank_wird_hochgeladen()
        {
            UiThread.Run(() =>
            {
                ServiceWindowTests.Kontakte("DorteDorSupport");
                string info = null;
                using (var start = new frmStart())
                {
                    start.Show();
                    Button oeffnen = FormDriver.Find<Button>(start, "btnServiceWindow");
                    for (int versuch = 0; versuch < 10 && info == null; versuch++)
                    {
                        // access level "BackupFtpUpload": a message, then the support request with the database
                        FormDriver.Run(() => oeffnen.PerformClick(), form =>
                        {
                            if (form is ServiceWindowLogin) return ServiceWindowTests.Anmelden(form, (int)ServiceSecurityLevels.BackupFtpUpload, "DorteDorSupport");
                            if (form is global::DorteDor.SupportRequest.SupportRequest)
                            {
                                info = Senden(form);
                                form.Close();
                                return true;
                            }
                            form.Close();
                            return true;
                        });
                    }
                }

                Assert.Equal("Die Supportanfrage wurde erfolgreich übermittelt.", info);
                string zip;
                string[] backup = UploadedBackup(out zip).Split('|');
                Assert.StartsWith(Path.Combine("manager-software", "K4711", "Supportanfrage "), zip);
                Assert.Equal("DorteDorSupport_Support.bak", backup[0]);
                string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(ordner, "mails")).Single());
                Assert.Contains("Subject: Supportanfrage K4711: Saldo falsch", mail);
                Assert.Contains("Die Saldenliste stimmt nicht.", mail);
                Assert.Contains("Anhang: " + Path.GetFileName(zip), mail);

                // the backup is the database; the copy made for it is gone again
                using (var c = Wiederherstellen("DorteDorSupportGesendet", backup[1]))
                {
                    var kopie = new SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = @db", c);
                    kopie.Parameters.AddWithValue("@db", "DorteDorSupport_Support");
                    Assert.Equal(0, Convert.ToInt32(kopie.ExecuteScalar()));
                }
                Assert.Equal(Kontakte("DorteDorSupport"), Kontakte("DorteDorSupportGesendet"));
            });
        }

        /// <summary>
        /// A product with an anonymiser (14: cAnonymize_Greenwich) sends its contacts masked, and the
        /// customer's own database stays as it was.
        /// </summary>
        [Fact]
        public void Supportanfrage_anonymisiert_die_Kopie_nicht_das_Original()
        {
            UiThread.Run(() =>
            {
                ServiceWindowTests.Kontakte("DorteDorGreenwich");
                var cs = new SqlConnectionStringBuilder(SqlServerStandIn.ConnectionString("DorteDorGreenwich"));
                string info = null;
                using (var anfrage = new global::DorteDor.SupportRequest.SupportRequest("manager-software", "K4711", "Greenwich", "1.0", 14, 1, 2026, string.Empty, "support@helpdesk.example;*", string.Empty, cs.DataSource, cs.InitialCatalog, "sa", "sa"))
                {
                    anfrage.Show();
                    info = Senden(anfrage);
                }

                Assert.Equal("Die Supportanfrage wurde erfolgreich übermittelt.", info);
                string zip;
                string[] backup = UploadedBackup(out zip).Split('|');
                Wiederherstellen("DorteDorGreenwichGesendet", backup[1]).Dispose();
                Assert.Equal(new[] { "X|X|X", "X|X|X" }, Kontakte("DorteDorGreenwichGesendet"));
                Assert.Equal(new[] { "Anna|Berger|0664 1234567", "Max|Huber|0676 7654321" }, Kontakte("DorteDorGreenwich"));
            });
        }
    }
}
