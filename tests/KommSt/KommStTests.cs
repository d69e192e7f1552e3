using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Dorririo.VelreNor.PersonalVerrechnung.KommSt;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Tests.WelnoVex;
using Xunit;

namespace Tests.KommSt
{
    /// <summary>The payroll host's side: it answers the window's questions and is told about the files.</summary>
    public class Host : IKommStEvents
    {
        public List<string> Meldungen = new List<string>();
        public List<string> Dateien = new List<string>();

        public void VB6MsgBox(string pText, short pButtons, short pIcon, ref short pResult, short pDefaultButton = 0)
        {
            Meldungen.Add(pText);
            pResult = (short)DialogResult.OK;
        }
        public void VB6MsgBoxLog(string pText) { Meldungen.Add(pText); }
        public void FormFensterCountdownAnzeigen(ref short pResult) { pResult = (short)DialogResult.OK; }
        public void DateiNameZuLang(ref string pDateiName) { pDateiName = ""; }
        public void DateiErstellt(string pDatei, int pMandantNr) { Dateien.Add(pDatei); }
        public void DateienMailen() { }
    }

    [Collection("FinanzOnline")]
    public class KommStTests
    {
        private readonly FinanzOnlineServer server;
        private readonly string ordner = Path.Combine(Path.GetTempPath(), "kommst-" + Guid.NewGuid().ToString("N"));

        public KommStTests(FinanzOnlineServer server)
        {
            this.server = server;
            Directory.CreateDirectory(ordner);
            WindowsFonts.FontResolver.Registrieren();
        }

        private static clsHersteller Hersteller()
        {
            return new clsHersteller { Name = "Lohnbüro Muster", Zusatz = "", Strasse = "Hauptplatz 1", Land = "A", PLZ = "4910", Ort = "Ried im Innkreis", Telefon = "07752 12345", FANr = "41", StNr = "1234567" };
        }

        /// <summary>An annual return with two municipalities and a closing return with one.</summary>
        private static clsKommSt Beispiel()
        {
            var k = new clsKommSt { PaketNummer = 7 };
            k.Hersteller.Add(Hersteller());
            clsKommSt_Meldung m = k.KommSt1_einfügen(2025);
            m.Mandant_Name = "Bäckerei Huber"; m.Mandant_Zusatz = ""; m.Mandant_PLZ = "4910"; m.Mandant_Ort = "Ried"; m.FinanzamtNummer = "41"; m.SteuerNummer = "2345678"; m.SatzNr = 1;
            clsKommSt_Meldung_Gemeinde g = m.Gemeinde_einfügen();
            g.GemeindeKennziffer = "41221"; g.Gemeinde = "Ried im Innkreis"; g.PLZ = "4910"; g.Ort = "Ried"; g.Bemessungsgrundlage = 120000m; g.Steuer = 3600m;
            g = m.Gemeinde_einfügen();
            g.GemeindeKennziffer = "41401"; g.Gemeinde = "Schärding"; g.PLZ = "4780"; g.Ort = "Schärding"; g.Bemessungsgrundlage = 45000m; g.Steuer = 1350m;
            m = k.KommSt2_einfügen(2025, 6);
            m.Mandant_Name = "Café Berger"; m.Mandant_Zusatz = ""; m.Mandant_PLZ = "4910"; m.Mandant_Ort = "Ried"; m.FinanzamtNummer = "41"; m.SteuerNummer = "3456789"; m.SatzNr = 2;
            g = m.Gemeinde_einfügen();
            g.GemeindeKennziffer = "41221"; g.Gemeinde = "Ried im Innkreis"; g.PLZ = "4910"; g.Ort = "Ried"; g.Bemessungsgrundlage = 30000m; g.Steuer = 900m;
            return k;
        }

        /// <summary>Runs a window job on the UI thread of the tests, as the host's UI thread would.</summary>
        private static void Sta(Action aktion)
        {
            Assert.True(UiThread.Run(aktion, 60000), "Fenster blieb offen");
        }

        /// <summary>Acts on the first window of type T once it is open (as a user would).</summary>
        private static void BeimÖffnen<T>(Action<T> aktion) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                T f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible);
                if (f == null) return;
                timer.Stop();
                aktion(f);
            };
            timer.Start();
        }

        private static void Setzen(Form f, string name, string text)
        {
            f.Controls.Find(name, true).Single().Text = text;
        }

        private static void Klicken(Form f, string name)
        {
            ((Button)f.Controls.Find(name, true).Single()).PerformClick();
        }

        /// <summary>The template mode the host uses: one output file, the window runs the default choice by itself.</summary>
        private static Host Vorlage(clsKommSt k, ENUM_KommSt_DefaultAuswahl auswahl, string datei)
        {
            k.bArbeitsSchablone_aktiv = true;
            k.DefaultAuswahl = auswahl;
            k.DateiName = datei;
            foreach (clsKommSt_Meldung m in k.Meldungen) m.ASExportDatei = datei;
            return new Host();
        }

        [Fact]
        public void Xml_is_written_and_valid_against_the_schema()
        {
            clsKommSt k = Beispiel();
            foreach (clsKommSt_Meldung m in k.Meldungen) m.bAusgewählt = true;
            string fehler, warnung;
            Assert.True(k.XML_prüfen(out fehler, out warnung), fehler);

            XmlDocument d = k.XML;
            Assert.Equal("411234567", d.SelectSingleNode("//INFO_DATEN/IDENTIFIKATIONSBEGRIFF").InnerText);
            Assert.Equal("2", d.SelectSingleNode("//ANZAHL_ERKLAERUNGEN").InnerText);
            Assert.Equal("165000.00", d.SelectSingleNode("//ERKLAERUNG[@art='KOMMST1']/GESAMTE_BEMESSUNGSGRUNDLAGE/GESAMT_BMG").InnerText);
            Assert.Equal("2025-06", d.SelectSingleNode("//ERKLAERUNG[@art='KOMMST2']/ALLGEMEINE_DATEN/ZR").InnerText);
        }

        [Fact]
        public void Return_with_missing_tax_office_number_fails_the_check()
        {
            clsKommSt k = Beispiel();
            foreach (clsKommSt_Meldung m in k.Meldungen) m.bAusgewählt = true;
            k.Meldungen[1].FinanzamtNummer = "";
            string fehler, warnung;
            Assert.False(k.XML_prüfen(out fehler, out warnung));
            Assert.Contains("FASTNR", fehler);
        }

        [Fact]
        public void Xml_is_saved_from_the_window()
        {
            clsKommSt k = Beispiel();
            string datei = Path.Combine(ordner, "KommSt 2025.xml");
            Host host = Vorlage(k, ENUM_KommSt_DefaultAuswahl.eSpeichern, datei);
            bool ok = false;
            Sta(() => ok = k.Anzeigen(Hersteller(), host));

            Assert.True(ok);
            Assert.Equal(new[] { datei }, host.Dateien);
            var d = new XmlDocument();
            d.Load(datei);
            Assert.Equal(2, d.SelectNodes("//ERKLAERUNG").Count);
            Assert.Contains("Folgende 2 Meldungen wurden erfolgreich exportiert:", File.ReadAllText(Path.ChangeExtension(datei, "txt")));
        }

        private static Dictionary<string, string> Felder(string pdf)
        {
            PdfDocument doc = PdfReader.Open(pdf, PdfDocumentOpenMode.Import);
            return doc.Pages.Cast<PdfPage>()
                .SelectMany(p => p.Annotations.Cast<PdfSharp.Pdf.Annotations.PdfAnnotation>())
                .ToDictionary(a => a.Elements.GetString("/T"), a => a.Elements.GetString("/V"));
        }

        [Fact]
        public void Each_return_is_exported_as_pdf()
        {
            clsKommSt k = Beispiel();
            string datei = Path.Combine(ordner, "KommSt.pdf");
            Host host = Vorlage(k, ENUM_KommSt_DefaultAuswahl.eDrucken, datei);
            bool ok = false;
            Sta(() => ok = k.Anzeigen(Hersteller(), host));

            Assert.True(ok);
            Assert.Equal(2, PdfReader.Open(datei, PdfDocumentOpenMode.Import).PageCount);
            Dictionary<string, string> f = Felder(datei);
            // The annual form names its first municipality and lists the second one in row 1.
            Assert.Equal("Ried im Innkreis", f["Gemeinde_1"]);
            Assert.Equal("Schärding", f["Gemeinde_1_1"]);
            Assert.Equal(165000m.ToString("n"), f["Summe_Bemessungsgrundlage_1"]);
            Assert.Equal("06-2025", f["Monat_2"]);
        }

        [Fact]
        public void All_municipalities_are_exported_as_pdf()
        {
            clsKommSt k = Beispiel();
            string datei = Path.Combine(ordner, "KommSt alle.pdf");
            Host host = Vorlage(k, ENUM_KommSt_DefaultAuswahl.eDruckenAlle, datei);
            bool ok = false;
            Sta(() => ok = k.Anzeigen(Hersteller(), host));

            Assert.True(ok);
            // One annual form per municipality, then the closing return.
            Assert.Equal(3, PdfReader.Open(datei, PdfDocumentOpenMode.Import).PageCount);
            Dictionary<string, string> f = Felder(datei);
            Assert.Equal("Schärding", f["Gemeinde_2"]);
            Assert.Equal("Ried im Innkreis", f["Gemeinde_1_2"]);
        }

        [Fact]
        public void Returns_are_sent_to_FinanzOnline()
        {
            clsKommSt k = Beispiel();
            foreach (clsKommSt_Meldung m in k.Meldungen) m.bAusgewählt = true;
            string datei = Path.Combine(ordner, "Senden.xml");
            k.bArbeitsSchablone_aktiv = true;
            var host = new Host();
            // Through the window this job stops at its Windows-Vista check, so the host's events are attached
            // as Anzeigen attaches them and the class's send is called directly.
            typeof(clsKommSt).GetField("clEvents", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(k, host);
            bool ok = false;
            Sta(() =>
            {
                // The user enters the participant's login in the FinanzOnline window and transmits.
                BeimÖffnen<frmFinanzOnline>(f =>
                {
                    Setzen(f, "txtTeilnehmerID", FinanzOnlineServer.Tid);
                    Setzen(f, "txtBenutzerID", FinanzOnlineServer.BenId);
                    Setzen(f, "txtPIN", FinanzOnlineServer.Pin);
                    ((CheckBox)f.Controls.Find("cbTestÜbermittlung", true).Single()).Checked = true;
                    Klicken(f, "cmdÜbermittlung");
                });
                ok = k.XML_senden(datei);
            });

            Assert.True(ok, string.Join(" | ", host.Meldungen));
            Assert.Contains("Testübermittlung", host.Meldungen.Last());
            string hochgeladen = Directory.GetFiles(Path.Combine(server.Daten, FinanzOnlineServer.Tid, "uploads"), "*_KOMU.xml")
                .Select(File.ReadAllText).Single(t => t.Contains("<FASTNR>412345678</FASTNR>"));
            var d = new XmlDocument();
            d.LoadXml(hochgeladen);
            Assert.Equal(2, d.SelectNodes("//ERKLAERUNG").Count);
            Assert.Contains("Übermittlung via Webservice", File.ReadAllText(Path.ChangeExtension(datei, "txt")));
        }
    
        [Fact]
        public void Maker_data_are_saved_and_shown()
        {
            var k = new clsKommSt();
            clsHersteller h = Hersteller();
            h.Name = "Kanzlei " + Guid.NewGuid().ToString("N").Substring(0, 6);
            k.HerstellerDaten_speichern(h);

            // A run without makers of its own takes the stored maker.
            clsHersteller gespeichert = new clsKommSt().AktHersteller;
            Assert.Equal(h.Name, gespeichert.Name);
            Assert.Equal("1234567", gespeichert.StNr);

            bool ok = false;
            string gezeigt = null;
            Sta(() =>
            {
                BeimÖffnen<frmHerstellerDaten>(f =>
                {
                    gezeigt = f.Controls.Find("txtName", true).Single().Text;
                    Setzen(f, "txtTelefon", "0732 999");
                    Klicken(f, "cmdOK");
                });
                ok = k.Hersteller_anzeigen(gespeichert);
            });
            Assert.True(ok);
            Assert.Equal(h.Name, gezeigt);
            Assert.Equal("0732 999", gespeichert.Telefon);
        }
    }
}
