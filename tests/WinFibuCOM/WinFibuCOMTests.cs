using System;
using System.Collections;
using System.IO;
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

            return cs;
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
    }
}
