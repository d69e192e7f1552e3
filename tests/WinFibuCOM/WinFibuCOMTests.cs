using System;
using System.Collections;
using System.IO;
using System.Linq;
using PribeRel;
using PribeRel.Datenbankmanagement;
using PribeRel.KoRe;
using RalvaFen;
using WinFibuCOM;
using Xunit;

namespace Tests.WinFibuCOM
{
    /// <summary>
    /// cWinFibuCOM called as its host (payroll, analysis tools) calls it, in SQL Server mode, on a
    /// company database that 012's cSQLServer creates on the SQL Server stand-in.
    /// </summary>
    public class WinFibuCOMTests
    {
        static readonly Lazy<string> datenbank = new Lazy<string>(FirmendatenbankAnlegen);
        static int mandantNr, wirtschaftsjahrNr;

        static string FirmendatenbankAnlegen()
        {
            string cs = Tests.PribeRelExport.Firmendatenbank.Anlegen("WinFibu_Firma", out mandantNr, out wirtschaftsjahrNr);
            const cConnection.enProvider sql = cConnection.enProvider.SQLServer;

            Konto(cs, "2700", "Kassa", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse);
            Konto(cs, "4000", "Erlöse", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto);
            Konto(cs, "7000", "Büromaterial", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto, "A100");
            Konto(cs, "9800", "Eröffnungsbilanz", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto);
            new cKontenrahmen().ProgrammdatenbankEinstellungen(cs, sql, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), cKontenrahmen.enKontenrahmen.RLG_Klein, string.Empty, false, false, mandantNr, wirtschaftsjahrNr, null);

            using (cConnection conn = new cConnection(sql, cs))
            {
                conn.Open();
                cCommand kore = new cCommand("UPDATE Einstellungen SET KoReAktiv=@KoReAktiv WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr", conn);
                kore.Parameters.Add(new cParameter("@KoReAktiv", true));
                kore.Parameters.Add(new cParameter("@Mandant", mandantNr));
                kore.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahrNr));
                kore.ExecuteNonQuery();
            }

            cStapel stapel = new cStapel(cs, sql);
            stapel.Bezeichnung = "Standardstapel";
            stapel.Unloeschbar = true;
            stapel.Mandant = mandantNr;
            stapel.Geaendert_am = DateTime.Now;
            stapel.SaveToDB(null);
            stapel = new cStapel(cs, sql);
            stapel.Bezeichnung = "Miete monatlich";
            stapel.Wiederkehrend = true;
            stapel.Mandant = mandantNr;
            stapel.Geaendert_am = DateTime.Now;
            stapel.SaveToDB(null);

            cKostenstelle kostenstelle = new cKostenstelle(cs, sql);
            kostenstelle.Nummer = "100";
            kostenstelle.Kuerzel = "VW";
            kostenstelle.Bezeichnung = "Verwaltung";
            kostenstelle.Mandant = mandantNr;
            kostenstelle.Geaendert_am = DateTime.Now;
            kostenstelle.SaveToDB(null);
            cKostentraeger kostentraeger = new cKostentraeger(cs, sql);
            kostentraeger.Nummer = "500";
            kostentraeger.Kuerzel = "PRJ";
            kostentraeger.Bezeichnung = "Projekt Nord";
            kostentraeger.Mandant = mandantNr;
            kostentraeger.Geaendert_am = DateTime.Now;
            kostentraeger.SaveToDB(null);

            return cs;
        }

        static void Konto(string cs, string nummer, string bezeichnung, SMST_Win1AFiBu.EnumKONTO_SAKO_ART art, string analyseKennzahl = null)
        {
            cSachkonto konto = Tests.PribeRelExport.Firmendatenbank.Konto(cs, mandantNr, wirtschaftsjahrNr, nummer, bezeichnung, art);
            konto.Konten_Zusatzfelder.GKZ_Win1A_Analyse = analyseKennzahl;
            konto.Konten_Zusatzfelder.GKZ_Win1A_Analyse_Haben = analyseKennzahl;
            konto.SaveToDB(null);
        }

        static cWinFibuCOM Host()
        {
            string cs = datenbank.Value;
            cWinFibuCOM com = new cWinFibuCOM();
            com.SQLServerBetrieb = true;
            com.SQLServer = "127.0.0.1," + SqlServerStandIn.Port;
            com.SQLDatenbank = "WinFibu_Firma";
            com.SQLBenutzer = "sa";
            com.SQLKennwort = "sa";
            com.Systembenutzer = "Lohn";
            com.MandantNr = mandantNr;
            com.SQLWirtschaftsjahrNr = wirtschaftsjahrNr;
            return com;
        }

        [Fact]
        public void Companies_and_fiscal_years_listed()
        {
            cWinFibuCOM com = Host();
            ArrayList mandanten = com.MandantenErmitteln();
            cMandantCOM m = Assert.IsType<cMandantCOM>(Assert.Single(mandanten));
            Assert.Equal("MUSTER", m.Matchcode);
            Assert.Equal("Muster GmbH", m.Firmenname);
            Assert.Equal("Marxergasse 4", m.FAStrasse);

            cWirtschaftsjahrCOM wj = Assert.IsType<cWirtschaftsjahrCOM>(Assert.Single(com.WirtschaftsjahreErmitteln(mandantNr)));
            Assert.Equal(new DateTime(2024, 1, 1), wj.Von);
            Assert.Equal(wirtschaftsjahrNr, wj.SQLServerbetriebWirtschaftsjahrNr);
        }
    
        [Fact]
        public void Batches_cost_centres_cost_objects_and_accounts_listed()
        {
            cWinFibuCOM com = Host();

            ArrayList stapel = com.StapelErmitteln(false);
            cStapelCOM standard = Assert.IsType<cStapelCOM>(Assert.Single(stapel));
            Assert.True(standard.Standardstapel);
            Assert.Equal(2, com.StapelErmitteln(true).Count);

            cKostenstelleCOM ks = Assert.IsType<cKostenstelleCOM>(Assert.Single(com.KostenstellenErmitteln()));
            Assert.Equal("100", ks.Nummer);
            cKostentraegerCOM kt = Assert.IsType<cKostentraegerCOM>(Assert.Single(com.KostentraegerErmitteln()));
            Assert.Equal("Projekt Nord", kt.Bezeichnung);

            ArrayList konten = com.KontenErmitteln(true, true, false, false, false, true, false);
            Assert.Equal(new[] { "2700", "4000", "7000" }, konten.Cast<cSachkontoCOM>().Select(k => k.Kontonummer).ToArray());
        }
    
        static cBuchungCOM Buchung(string sollkonto, string habenkonto, double betrag)
        {
            cBuchungCOM buchung = new cBuchungCOM();
            cBuchungszeileCOM zeile = new cBuchungszeileCOM();
            zeile.Belegdatum = new DateTime(2024, 3, 15);
            zeile.Belegkreis = "KA";
            zeile.Belegnummer = "17";
            zeile.Buchungstext = "Büromaterial März";
            zeile.Sollkonto = sollkonto;
            zeile.Habenkonto = habenkonto;
            zeile.Betrag = betrag;
            buchung.Buchungszeilen.Add(zeile);
            return buchung;
        }

        [Fact]
        public void Batch_booking_posted_with_cost_accounting_lines_and_read_back()
        {
            cWinFibuCOM com = Host();
            Assert.True(com.KoreAktiv);
            cBuchungCOM buchung = Buchung("7000", "2700", 120);
            cKostenaufteilungCOM aufteilung = new cKostenaufteilungCOM();
            aufteilung.Kostenstelle = "100";
            aufteilung.Kostentraeger = "500";
            aufteilung.Betrag = 120;
            aufteilung.Anmerkung = "Lohnlauf März";
            buchung.Buchungszeilen[0].Kostenaufteilungen.Add(aufteilung);

            cBuchenStatusCOM status = com.BuchungVerbuchen(buchung);

            Assert.True(status.Verbucht, status.Fehlermeldung);
            Assert.True(status.KoreVerbucht, status.FehlermeldungKoRe);
            using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, datenbank.Value))
            {
                conn.Open();
                using (System.Data.Common.DbDataReader dr = new cCommand("SELECT s.Kontonummer AS Soll, h.Kontonummer AS Haben, b.Sollbetrag, b.Belegnummer, b.Buchungstext FROM Stapel_Buchungen b JOIN Konten s ON s.Nr=b.Sollkonto JOIN Konten h ON h.Nr=b.Habenkonto WHERE b.Zeilentyp=0", conn).ExecuteReader())
                {
                    Assert.True(dr.Read());
                    Assert.Equal("7000", dr["Soll"]);
                    Assert.Equal("2700", dr["Haben"]);
                    Assert.Equal(120.0, Convert.ToDouble(dr["Sollbetrag"]));
                    Assert.Equal("Büromaterial März", dr["Buchungstext"]);
                    Assert.False(dr.Read());
                }
                using (System.Data.Common.DbDataReader dr = new cCommand("SELECT ks.Nummer AS Kostenstelle, kt.Nummer AS Kostentraeger, p.Betrag, p.Anmerkung FROM Kosten_Buchungen_Positionen p JOIN Kostenstellen ks ON ks.Nr=p.KostenstelleNr JOIN Kostentraeger kt ON kt.Nr=p.KostentraegerNr", conn).ExecuteReader())
                {
                    Assert.True(dr.Read());
                    Assert.Equal("100", dr["Kostenstelle"]);
                    Assert.Equal("500", dr["Kostentraeger"]);
                    Assert.Equal(120.0, Convert.ToDouble(dr["Betrag"]));
                    Assert.Equal("Lohnlauf März", dr["Anmerkung"]);
                }
            }
        }
    
        [Fact]
        public void Booking_on_an_unknown_account_is_refused()
        {
            cBuchenStatusCOM status = Host().BuchungVerbuchen(Buchung("7999", "2700", 10));

            Assert.False(status.Verbucht);
            Assert.Equal("Das Sollkonto 7999 ist im ausgewählten Mandanten nicht vorhanden!", status.Fehlermeldung);
        }

        [Fact]
        public void SchnittstelleSaldoHolen_sums_the_journal_of_the_accounts_with_the_key()
        {
            cWinFibuCOM com = Host();
            using (SMSDatenbank db = SMSDatenbank.AktuelleDBVorbereiten(datenbank.Value, string.Empty, cConnection.enProvider.SQLServer, mandantNr, wirtschaftsjahrNr, true))
            {
                global::PribeRel.Buchen.cBuchung journal = new global::PribeRel.Buchen.cBuchung(db);
                journal.Oesterreich = true;
                journal.Belegdatum = new DateTime(2024, 4, 2);
                journal.Systembenutzer = "Lohn";
                journal.Buchungszeilen = new System.Collections.Generic.List<global::PribeRel.Buchen.cBuchungszeile>();
                global::PribeRel.Buchen.cBuchungszeile zeile = new global::PribeRel.Buchen.cBuchungszeile();
                zeile.datenbank = db;
                zeile.oesterreich = true;
                zeile.Belegdatum = new DateTime(2024, 4, 2);
                zeile.Belegkreis = "KA";
                zeile.Belegnummer = "18";
                zeile.Buchungstext = "Toner";
                zeile.Sollkonto_Nr = KontoNr("7000");
                zeile.Habenkonto_Nr = KontoNr("2700");
                zeile.Buchungsbetrag = 80;
                journal.Buchungszeilen.Add(zeile);
                string fehler = string.Empty;
                Assert.True(journal.Verbuchen(true, false, ref fehler), fehler);
            }

            double soll = 0, haben = 0;
            double saldo = com.SchnittstelleSaldoHolen("A100", WinFibuComEnums.EnumSchnittstellenProgramm.WinAnalyse, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), ref soll, ref haben);

            Assert.Equal(80, saldo);
            Assert.Equal(80, soll);
            Assert.Equal(0, haben);
            soll = haben = 0;
            Assert.Equal(0, com.SchnittstelleSaldoHolen("A100", WinFibuComEnums.EnumSchnittstellenProgramm.WinAnalyse, new DateTime(2024, 5, 1), new DateTime(2024, 12, 31), ref soll, ref haben));
        }

        static int KontoNr(string kontonummer)
        {
            using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, datenbank.Value))
            {
                conn.Open();
                cCommand cmd = new cCommand("SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant", conn);
                cmd.Parameters.Add(new cParameter("@Kontonummer", kontonummer));
                cmd.Parameters.Add(new cParameter("@Mandant", mandantNr));
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void Company_database_on_SQL_Server_counts_as_NET_capable()
        {
            Assert.True(Host().MandantendatenbankVersionNETFaehig());
        }

        [Fact]
        public void FibuStartInfoErmitteln_reads_the_stored_start_info()
        {
            string alt = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            string ordner = Path.Combine(Path.GetTempPath(), "fibu-start-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", ordner);
            try
            {
                Assert.False(new cWinFibuCOM().FibuStartInfoErmitteln().Vorhanden);

                Directory.CreateDirectory(Path.GetDirectoryName(cFibuStartinfoCOM.Datei));
                File.WriteAllText(cFibuStartinfoCOM.Datei, "{ \"SQLServerBetrieb\": true, \"SQLServer\": \"127.0.0.1,1433\", \"SQLDatenbank\": \"WinFibu_Firma\", \"MandantNr\": 1, \"SQLWirtschaftsjahrNr\": 2 }");
                cFibuStartinfoCOM info = new cWinFibuCOM().FibuStartInfoErmitteln();

                Assert.True(info.Vorhanden);
                Assert.True(info.SQLServerBetrieb);
                Assert.Equal("WinFibu_Firma", info.SQLDatenbank);
                Assert.Equal(2, info.SQLWirtschaftsjahrNr);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", alt);
                if (Directory.Exists(ordner)) Directory.Delete(ordner, true);
            }
        }
    }
}
