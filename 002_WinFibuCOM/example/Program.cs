// Does the host's part (payroll, analysis tools) for cWinFibuCOM, which a host would create through
// COM: in SQL Server mode it lists what the company holds, posts a batch booking with a cost split
// and reads a key figure's balance. The company database is first created by 012's own code
// (cSQLServer.CreateSQLDatabase) and one company is set up through 012's entities, as the
// accounting's dialogs would.
// Start: mono WinFibuCOMBeispiel.exe 127.0.0.1,14330 WinFibu_Beispiel   (SQL Server stand-in running there)
using System;
using System.IO;
using PribeRel;
using PribeRel.Datenbankmanagement;
using PribeRel.KoRe;
using RalvaFen;
using WinFibuCOM;

static class Program
{
    static int Main(string[] args)
    {
        string server = args.Length > 0 ? args[0] : "127.0.0.1,14330", datenbank = args.Length > 1 ? args[1] : "WinFibu_Beispiel";
        string cs = QuavoLix.cHelper.SqlConnectionstring(server, datenbank, "sa", "sa");

        // The tax-office list the accounting ships is not in the tree: one office, in its format.
        string programm = Path.Combine(Path.GetTempPath(), "WinFibuCOMBeispiel");
        Directory.CreateDirectory(programm);
        File.WriteAllText(Path.Combine(programm, "Finanzaemter.txt"), "Land;Nummer;Finanzamt;Bezirk;Strasse;Plz;Ort;Telefon;Mobil;Fax;Mail;IBAN;BIC;Bank;Grossbetrieb\r\nAT;3;Wien 3/6/7/11/15 Schwechat Gerasdorf;Wien;Marxergasse 4;1030;Wien;;;;;;;;\r\n");
        cSQLServer sqlServer = new cSQLServer();
        sqlServer.Programmverzeichnis = programm;
        sqlServer.CreateSQLDatabase(server, "sa", "sa", datenbank);

        cMandant mandant = new cMandant(cs, cConnection.enProvider.SQLServer) { Kurzbez = "MUSTER", Firmenname = "Muster GmbH", Strasse = "Hauptstraße", Hausnummer = "1", PLZ = "1030", Ort = "Wien", Finanzamt = 1 };
        mandant.SaveToDB(null);
        cWirtschaftsjahr wj = new cWirtschaftsjahr(cs, cConnection.enProvider.SQLServer) { Von = new DateTime(2024, 1, 1), Bis = new DateTime(2024, 12, 31), Mandant = mandant.Nr };
        wj.SaveToDB(null);
        foreach (object[] k in new[] { new object[] { "2700", "Kassa", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse }, new object[] { "7000", "Büromaterial", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto } })
        {
            cSachkonto konto = new cSachkonto(cs, cConnection.enProvider.SQLServer) { Kontonummer = (string)k[0], Bezeichnung = (string)k[1], Sachkontoart = (int)k[2], Mandant = mandant.Nr, Wirtschaftsjahr = wj.Nr, Geaendert_am = DateTime.Now };
            konto.Konten_Zusatzfelder.GKZ_CashTrends_Soll = konto.Konten_Zusatzfelder.GKZ_CashTrends_Haben = "51";
            konto.SaveToDB(null);
        }
        new cKontenrahmen().ProgrammdatenbankEinstellungen(cs, cConnection.enProvider.SQLServer, wj.Von, wj.Bis, cKontenrahmen.enKontenrahmen.RLG_Klein, string.Empty, false, false, mandant.Nr, wj.Nr, null);
        using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, cs))
        {
            // cost accounting switched on for the year, as the settings dialog does
            conn.Open();
            cCommand kore = new cCommand("UPDATE Einstellungen SET KoReAktiv=@KoReAktiv WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr", conn);
            kore.Parameters.Add(new cParameter("@KoReAktiv", true));
            kore.Parameters.Add(new cParameter("@Mandant", mandant.Nr));
            kore.Parameters.Add(new cParameter("@Wirtschaftsjahr", wj.Nr));
            kore.ExecuteNonQuery();
        }
        new cStapel(cs, cConnection.enProvider.SQLServer) { Bezeichnung = "Standardstapel", Unloeschbar = true, Mandant = mandant.Nr, Geaendert_am = DateTime.Now }.SaveToDB(null);
        new cKostenstelle(cs, cConnection.enProvider.SQLServer) { Nummer = "100", Kuerzel = "VW", Bezeichnung = "Verwaltung", Mandant = mandant.Nr, Geaendert_am = DateTime.Now }.SaveToDB(null);

        // The host's part.
        cWinFibuCOM com = new cWinFibuCOM();
        com.SQLServerBetrieb = true;
        com.SQLServer = server;
        com.SQLDatenbank = datenbank;
        com.SQLBenutzer = "sa";
        com.SQLKennwort = "sa";
        com.Systembenutzer = "Lohn";
        com.MandantNr = mandant.Nr;
        com.SQLWirtschaftsjahrNr = wj.Nr;

        Console.WriteLine(".NET-fähig: " + com.MandantendatenbankVersionNETFaehig() + ", Kostenrechnung aktiv: " + com.KoreAktiv);
        foreach (cMandantCOM m in com.MandantenErmitteln()) Console.WriteLine("Mandant " + m.MandantNr + " " + m.Matchcode + " " + m.Firmenname + ", Finanzamt " + m.Finanzamt);
        foreach (cWirtschaftsjahrCOM j in com.WirtschaftsjahreErmitteln(mandant.Nr)) Console.WriteLine("Wirtschaftsjahr " + j.SQLServerbetriebWirtschaftsjahrNr + ": " + j.Von.ToShortDateString() + " - " + j.Bis.ToShortDateString());
        foreach (cStapelCOM s in com.StapelErmitteln(true)) Console.WriteLine("Stapel " + s.StapelNr + " " + s.Bezeichnung + (s.Standardstapel ? " (Standard)" : ""));
        foreach (cSachkontoCOM k in com.KontenErmitteln(true, true, true, true, true, true, true)) Console.WriteLine("Konto " + k.Kontonummer + " " + k.Bezeichnung);
        foreach (cKostenstelleCOM k in com.KostenstellenErmitteln()) Console.WriteLine("Kostenstelle " + k.Nummer + " " + k.Bezeichnung);

        cBuchungCOM buchung = new cBuchungCOM();
        cBuchungszeileCOM zeile = new cBuchungszeileCOM { Belegdatum = new DateTime(2024, 3, 15), Belegkreis = "KA", Belegnummer = "17", Buchungstext = "Büromaterial März", Sollkonto = "7000", Habenkonto = "2700", Betrag = 120 };
        zeile.Kostenaufteilungen.Add(new cKostenaufteilungCOM { Kostenstelle = "100", Betrag = 120 });
        buchung.Buchungszeilen.Add(zeile);
        cBuchenStatusCOM status = com.BuchungVerbuchen(buchung);
        Console.WriteLine("Stapelbuchung verbucht: " + status.Verbucht + " " + status.Fehlermeldung + ", Kostenrechnung: " + status.KoreVerbucht + " " + status.FehlermeldungKoRe);

        buchung.Buchungszeilen[0].Sollkonto = "7999";
        status = com.BuchungVerbuchen(buchung);
        Console.WriteLine("Buchung auf 7999: " + status.Verbucht + " " + status.Fehlermeldung);

        double soll = 0, haben = 0;
        double saldo = com.SchnittstelleSaldoHolen("51", WinFibuComEnums.EnumSchnittstellenProgramm.CashTrends, wj.Von, wj.Bis, ref soll, ref haben);
        Console.WriteLine("CashTrends 51: Saldo " + saldo + " (Soll " + soll + ", Haben " + haben + ")");

        cFibuStartinfoCOM start = com.FibuStartInfoErmitteln();
        Console.WriteLine("Startinfo vorhanden: " + start.Vorhanden);
        return 0;
    }
}
