using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using PribeRel;
using PribeRel.Buchen;
using PribeRel.Datenbankmanagement;
using PribeRel.ImportExport;
using QuavoLix.Core;
using RalvaFen;
using Xunit;

namespace Tests.PribeRelExport
{
    /// <summary>
    /// cBuchenFremdbuchhaltungAktion: bookings posted by 012's cBuchung into a company database that
    /// 012's cSQLServer creates on the SQL Server stand-in, written to the export files of other
    /// bookkeeping programs (RALBETOAccountingExport).
    /// </summary>
    public class FremdbuchhaltungExportTests
    {
        const cConnection.enProvider Sql = cConnection.enProvider.SQLServer;
        static readonly DateTime Belegdatum = new DateTime(2024, 3, 15);
        static readonly Lazy<string> datenbank = new Lazy<string>(FirmendatenbankAnlegen);
        static int mandantNr, wirtschaftsjahrNr, belegnummer;

        static string FirmendatenbankAnlegen()
        {
            string cs = Firmendatenbank.Anlegen("Export_Firma", out mandantNr, out wirtschaftsjahrNr);
            Firmendatenbank.Konto(cs, mandantNr, wirtschaftsjahrNr, "2700", "Kassa", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse).SaveToDB(null);
            Firmendatenbank.Konto(cs, mandantNr, wirtschaftsjahrNr, "7000", "Büromaterial", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto).SaveToDB(null);
            cSachkonto reverseCharge = Firmendatenbank.Konto(cs, mandantNr, wirtschaftsjahrNr, "4100", "Erlöse Reverse Charge", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto);
            reverseCharge.Umsatzsteuerkennzahl = 21;
            reverseCharge.SaveToDB(null);
            new cKontenrahmen().ProgrammdatenbankEinstellungen(cs, Sql, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), cKontenrahmen.enKontenrahmen.RLG_Klein, string.Empty, false, false, mandantNr, wirtschaftsjahrNr, null);
            return cs;
        }

        static int KontoNr(SMSDatenbank db, string kontonummer)
        {
            cCommand cmd = new cCommand("SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant", db.Conn);
            cmd.Parameters.Add(new cParameter("@Kontonummer", kontonummer));
            cmd.Parameters.Add(new cParameter("@Mandant", mandantNr));
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        // Posts "Büromaterial; März" 7000 to 2700 over 120.00 and returns it as the export selection
        static List<cFremdbuchhaltungBuchungauswahl> Buchen(out string beleg, string sollkonto = "7000", string habenkonto = "2700")
        {
            beleg = (++belegnummer + 16).ToString();
            using (SMSDatenbank db = SMSDatenbank.AktuelleDBVorbereiten(datenbank.Value, string.Empty, Sql, mandantNr, wirtschaftsjahrNr, true))
            {
                cBuchung journal = new cBuchung(db);
                journal.Oesterreich = true;
                journal.Belegdatum = Belegdatum;
                journal.Systembenutzer = "Test";
                journal.Buchungszeilen = new List<cBuchungszeile>();
                cBuchungszeile zeile = new cBuchungszeile();
                zeile.datenbank = db;
                zeile.oesterreich = true;
                zeile.Belegdatum = Belegdatum;
                zeile.Belegkreis = "KA";
                zeile.Belegnummer = beleg;
                zeile.Buchungstext = "Büromaterial; März";
                zeile.Sollkonto_Nr = KontoNr(db, sollkonto);
                zeile.Habenkonto_Nr = KontoNr(db, habenkonto);
                zeile.Buchungsbetrag = 120;
                journal.Buchungszeilen.Add(zeile);
                string fehler = string.Empty;
                Assert.True(journal.Verbuchen(true, false, ref fehler), fehler);
                cCommand cmd = new cCommand("SELECT Nr FROM Buchungen WHERE Belegnummer=@Belegnummer AND Mandant=@Mandant", db.Conn);
                cmd.Parameters.Add(new cParameter("@Belegnummer", beleg));
                cmd.Parameters.Add(new cParameter("@Mandant", mandantNr));
                return new List<cFremdbuchhaltungBuchungauswahl> { new cFremdbuchhaltungBuchungauswahl(Convert.ToInt32(cmd.ExecuteScalar()), Belegdatum) };
            }
        }

        static cBuchenFremdbuchhaltungAktion Aktion()
        {
            return new cBuchenFremdbuchhaltungAktion
            {
                Provider = Sql,
                Connectionstring = datenbank.Value,
                WJVon = new DateTime(2024, 1, 1),
                WJBis = new DateTime(2024, 12, 31),
                Mandant = mandantNr,
                MandantOesterreich = true,
                DATEVBeraternummer = "1001",
                DATEVMandantennummer = "42",
            };
        }

        // BMD and BMD NTCS differ in the tax code: untaxed expense "00" (bmdTaxCodeErmitteln), zero-rate expense "81" (bmdNTCSTaxCodeErmitteln)
        [Theory]
        [InlineData(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.BMD, "satzart;konto;gkonto", "0;7000;2700;{0};15.03.2024;ER;1;0,00;00;120,00;")]
        [InlineData(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.BMDNTCS, "satzart;konto;gkonto", "0;7000;2700;{0};15.03.2024;ER;1;0,00;81;120,00;")]
        [InlineData(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.RZL, "Konto;Gegenkonto", "7000;2700;15.03.2024;{0};120,00;")]
        [InlineData(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.DATEV, "EXTF;Buchungsstapel;1001;42;20240101;4;", "120,00;S;EUR;7000;2700;;1503;{0};;Büromaterial, März;")]
        [InlineData(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.EUFIBU, "Belegkreis;Belegnummer", "KA;{0};15.03.2024;7000;2700;120,00;")]
        [InlineData(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.Igel, "Datum;Belegkreis", "15.03.2024;KA;{0};7000;2700;120,00;")]
        public void Booking_is_written_to_the_export_file_and_marked_as_exported(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung format, string kopf, string zeile)
        {
            string beleg;
            List<cFremdbuchhaltungBuchungauswahl> auswahl = Buchen(out beleg);
            string datei = Path.Combine(Path.GetTempPath(), "export_" + Guid.NewGuid().ToString("N") + ".csv");
            cBuchenFremdbuchhaltungAktion aktion = Aktion();

            string protokoll = aktion.BuchenAsync(datei, auswahl, format, new Progress<string>()).Result;

            Assert.False(aktion.FehlerAufgetreten, protokoll);
            string[] zeilen = File.ReadAllLines(datei, Encoding.GetEncoding(1252));
            File.Delete(datei);
            Assert.StartsWith(kopf, zeilen[0]);
            Assert.StartsWith(string.Format(zeile, beleg), zeilen[zeilen.Length - 1]);
            Assert.Contains("Büromaterial, März", zeilen[zeilen.Length - 1]);
            using (cConnection conn = new cConnection(Sql, datenbank.Value))
            {
                conn.Open();
                cCommand cmd = new cCommand("SELECT Gebucht FROM Buchungen WHERE Nr=@Nr AND Zeilentyp=0", conn);
                cmd.Parameters.Add(new cParameter("@Nr", auswahl[0].Nr));
                Assert.True(Convert.ToBoolean(cmd.ExecuteScalar()));
            }
        }

        [Fact]
        public void Booking_already_exported_is_not_written_again()
        {
            string beleg;
            List<cFremdbuchhaltungBuchungauswahl> auswahl = Buchen(out beleg);
            string datei = Path.Combine(Path.GetTempPath(), "export_" + Guid.NewGuid().ToString("N") + ".csv");
            Aktion().BuchenAsync(datei, auswahl, cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.BMD, new Progress<string>()).Wait();
            File.Delete(datei);

            cBuchenFremdbuchhaltungAktion zweiter = Aktion();
            string protokoll = zweiter.BuchenAsync(datei, auswahl, cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.BMD, new Progress<string>()).Result;

            Assert.True(zweiter.FehlerAufgetreten);
            Assert.Contains("KA" + beleg + " ist bereits als Exportiert gekennzeichnet", protokoll);
            Assert.False(File.Exists(datei));
        }
        [Fact]
        public void Revenue_on_a_reverse_charge_account_gets_the_reverse_charge_code_and_flag()
        {
            string beleg;
            List<cFremdbuchhaltungBuchungauswahl> auswahl = Buchen(out beleg, "2700", "4100");
            string datei = Path.Combine(Path.GetTempPath(), "export_" + Guid.NewGuid().ToString("N") + ".csv");
            cBuchenFremdbuchhaltungAktion aktion = Aktion();

            string protokoll = aktion.BuchenAsync(datei, auswahl, cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.BMDNTCS, new Progress<string>()).Result;

            Assert.False(aktion.FehlerAufgetreten, protokoll);
            string[] spalten = File.ReadAllLines(datei, Encoding.GetEncoding(1252))[1].Split(';');
            File.Delete(datei);
            Assert.Equal("AR", spalten[5]);
            Assert.Equal("27", spalten[8]);
            Assert.Equal("1", spalten[spalten.Length - 1]);
        }

        // cSachkontenExportFremdbuchhaltungAktion: the chart of accounts as BMD NTCS or RZL file; both
        // formats number an expense account 3 (the program's 4)
        [Theory]
        [InlineData(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.BMDNTCS, "Kontonummer;Kontobezeichnung;Kontoart", "7000;Büromaterial;3;7;0;")]
        [InlineData(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.RZL, "Kontonummer;Kontenart;1. Textzeile", "7000;3;Büromaterial;")]
        public void Accounts_are_written_to_the_export_file(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung format, string kopf, string zeile)
        {
            List<cDatabaseObject> konten = new List<cDatabaseObject>();
            using (cConnection conn = new cConnection(Sql, datenbank.Value))
            {
                conn.Open();
                cSachkonto konto = new cSachkonto(datenbank.Value, Sql);
                Assert.True(konto.LoadFromDB(conn, new ListDictionary { { "Kontonummer", "7000" }, { "Mandant", mandantNr } }));
                konten.Add(konto);
            }
            string datei = Path.Combine(Path.GetTempPath(), "konten_" + Guid.NewGuid().ToString("N") + ".csv");

            string protokoll = new cSachkontenExportFremdbuchhaltungAktion().ExportSachkontenFremdbuchhaltungAsync(datei, format, konten, new Progress<string>()).Result;

            Assert.Equal(string.Empty, protokoll);
            string[] zeilen = File.ReadAllLines(datei, Encoding.UTF8);
            File.Delete(datei);
            Assert.Equal(2, zeilen.Length);
            Assert.StartsWith(kopf, zeilen[0]);
            Assert.StartsWith(zeile, zeilen[1]);
        }
    }
}

