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
            SqlServerStandIn.ConnectionString("master");
            string programm = Path.Combine(SqlServerStandIn.DataFolder, "WinFibuProgramm");
            Directory.CreateDirectory(programm);
            File.WriteAllText(Path.Combine(programm, "Finanzaemter.txt"),
                "Land;Nummer;Finanzamt;Bezirk;Strasse;Plz;Ort;Telefon;Mobil;Fax;Mail;IBAN;BIC;Bank;Grossbetrieb\r\n" +
                "AT;3;Wien 3/6/7/11/15 Schwechat Gerasdorf;Wien;Marxergasse 4;1030;Wien;;;;;;;;\r\n");
            cSQLServer sqlServer = new cSQLServer();
            sqlServer.Programmverzeichnis = programm;
            sqlServer.CreateSQLDatabase("127.0.0.1," + SqlServerStandIn.Port, "sa", "sa", "WinFibu_Firma");
            string cs = SqlServerStandIn.ConnectionString("WinFibu_Firma");
            const cConnection.enProvider sql = cConnection.enProvider.SQLServer;

            cMandant mandant = new cMandant(cs, sql);
            mandant.Kurzbez = "MUSTER";
            mandant.Firmenname = "Muster GmbH";
            mandant.Strasse = "Hauptstraße";
            mandant.Hausnummer = "1";
            mandant.PLZ = "1030";
            mandant.Ort = "Wien";
            mandant.Finanzamt = 1;
            mandant.SaveToDB(null);
            mandantNr = mandant.Nr;

            cWirtschaftsjahr wj = new cWirtschaftsjahr(cs, sql);
            wj.Von = new DateTime(2024, 1, 1);
            wj.Bis = new DateTime(2024, 12, 31);
            wj.Mandant = mandantNr;
            wj.SaveToDB(null);
            wirtschaftsjahrNr = wj.Nr;

            cWaehrung euro = new cWaehrung(cs, sql);
            euro.ISOCode = "EUR";
            euro.Bezeichnung = "Euro";
            euro.Mandant = mandantNr;
            euro.Geaendert_am = DateTime.Now;
            euro.SaveToDB(null);

            Konto(cs, "2700", "Kassa", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse);
            Konto(cs, "4000", "Erlöse", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto);
            Konto(cs, "7000", "Büromaterial", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto);
            Konto(cs, "9800", "Eröffnungsbilanz", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto);
            new cKontenrahmen().ProgrammdatenbankEinstellungen(cs, sql, wj.Von, wj.Bis, cKontenrahmen.enKontenrahmen.RLG_Klein, string.Empty, false, false, mandantNr, wirtschaftsjahrNr, null);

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

        static void Konto(string cs, string nummer, string bezeichnung, SMST_Win1AFiBu.EnumKONTO_SAKO_ART art)
        {
            cSachkonto konto = new cSachkonto(cs, cConnection.enProvider.SQLServer);
            konto.Kontonummer = nummer;
            konto.Bezeichnung = bezeichnung;
            konto.Sachkontoart = (int)art;
            konto.Typ = (int)SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar;
            konto.Mandant = mandantNr;
            konto.Wirtschaftsjahr = wirtschaftsjahrNr;
            konto.Geaendert_am = DateTime.Now;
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
    }
}
