using System;
using System.IO;
using PribeRel;
using PribeRel.Datenbankmanagement;
using RalvaFen;

namespace Tests.PribeRelExport
{
    /// <summary>
    /// A company database as 012 sets it up on the SQL Server stand-in: cSQLServer creates it (tax
    /// offices from the program folder), then one company with the fiscal year 2024 and the euro.
    /// </summary>
    public static class Firmendatenbank
    {
        public static string Anlegen(string name, out int mandantNr, out int wirtschaftsjahrNr)
        {
            SqlServerStandIn.ConnectionString("master");
            string programm = Path.Combine(SqlServerStandIn.DataFolder, name + "_Programm");
            Directory.CreateDirectory(programm);
            File.WriteAllText(Path.Combine(programm, "Finanzaemter.txt"),
                "Land;Nummer;Finanzamt;Bezirk;Strasse;Plz;Ort;Telefon;Mobil;Fax;Mail;IBAN;BIC;Bank;Grossbetrieb\r\n" +
                "AT;3;Wien 3/6/7/11/15 Schwechat Gerasdorf;Wien;Marxergasse 4;1030;Wien;;;;;;;;\r\n");
            cSQLServer sqlServer = new cSQLServer();
            sqlServer.Programmverzeichnis = programm;
            sqlServer.CreateSQLDatabase("127.0.0.1," + SqlServerStandIn.Port, "sa", "sa", name);
            string cs = SqlServerStandIn.ConnectionString(name);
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
            return cs;
        }

        /// <summary>A general ledger account, not taxable, of the company and fiscal year.</summary>
        public static cSachkonto Konto(string cs, int mandantNr, int wirtschaftsjahrNr, string nummer, string bezeichnung, SMST_Win1AFiBu.EnumKONTO_SAKO_ART art)
        {
            cSachkonto konto = new cSachkonto(cs, cConnection.enProvider.SQLServer);
            konto.Kontonummer = nummer;
            konto.Bezeichnung = bezeichnung;
            konto.Sachkontoart = (int)art;
            konto.Typ = (int)SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar;
            konto.Mandant = mandantNr;
            konto.Wirtschaftsjahr = wirtschaftsjahrNr;
            konto.Geaendert_am = DateTime.Now;
            return konto;
        }
    }
}
