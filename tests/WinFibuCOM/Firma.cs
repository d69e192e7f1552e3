using System;
using System.IO;
using PribeRel;
using PribeRel.Datenbankmanagement;
using PribeRel.KoRe;
using RalvaFen;
using WinFibuCOM;

namespace Tests.WinFibuCOM
{
    /// <summary>
    /// One company database on the SQL Server stand-in, created by 012's cSQLServer.CreateSQLDatabase
    /// and filled through 012's entities: company, fiscal year 2024, accounts, batches, cost centres
    /// and cost objects; cost accounting on. Created once per test run.
    /// </summary>
    public static class Firma
    {
        public const string Datenbank = "WinFibuCOM_Firma";
        static readonly Lazy<int[]> nummern = new Lazy<int[]>(Erstellen);

        public static int MandantNr { get { return nummern.Value[0]; } }
        public static int WirtschaftsjahrNr { get { return nummern.Value[1]; } }

        /// <summary>cWinFibuCOM set up as a host does it: connection first, then company and fiscal year.</summary>
        public static cWinFibuCOM Schnittstelle()
        {
            int mandant = MandantNr;
            cWinFibuCOM com = new cWinFibuCOM();
            com.SQLServerBetrieb = true;
            com.SQLServer = "127.0.0.1," + SqlServerStandIn.Port;
            com.SQLDatenbank = Datenbank;
            com.SQLBenutzer = "sa";
            com.SQLKennwort = "sa";
            com.Systembenutzer = "Lohn";
            com.MandantNr = mandant;
            com.SQLWirtschaftsjahrNr = WirtschaftsjahrNr;
            return com;
        }

        static int[] Erstellen()
        {
            SqlServerStandIn.ConnectionString("master");
            string programmverzeichnis = Path.Combine(SqlServerStandIn.DataFolder, "ProgrammWinFibuCOM");
            Directory.CreateDirectory(programmverzeichnis);
            File.WriteAllText(Path.Combine(programmverzeichnis, "Finanzaemter.txt"),
                "Land;Nummer;Finanzamt;Bezirk;Strasse;Plz;Ort;Telefon;Mobil;Fax;Mail;IBAN;BIC;Bank;Grossbetrieb\r\n" +
                "AT;3;Wien 3/6/7/11/15 Schwechat Gerasdorf;Wien;Marxergasse 4;1030;Wien;;;;;;;;\r\n");
            cSQLServer sqlServer = new cSQLServer();
            sqlServer.Programmverzeichnis = programmverzeichnis;
            sqlServer.CreateSQLDatabase("127.0.0.1," + SqlServerStandIn.Port, "sa", "sa", Datenbank);

            string cs = SqlServerStandIn.ConnectionString(Datenbank);
            cConnection.enProvider sql = cConnection.enProvider.SQLServer;

            cFinanzamt finanzamt = new cFinanzamt(cs, sql);
            System.Collections.Specialized.ListDictionary where = new System.Collections.Specialized.ListDictionary();
            where.Add("Nummer", 3);
            finanzamt.LoadFromDB(null, where);

            cMandant mandant = new cMandant(cs, sql);
            mandant.Kurzbez = "MUSTER";
            mandant.Firmenname = "Muster GmbH";
            mandant.Strasse = "Hauptstraße";
            mandant.Hausnummer = "12";
            mandant.PLZ = "1030";
            mandant.Ort = "Wien";
            mandant.Steuernummer = "03-123/4567";
            mandant.UID = "ATU12345678";
            mandant.Finanzamt = finanzamt.Nr;
            Pruefen(mandant.SaveToDB(null), "Mandant");

            cWirtschaftsjahr wj = new cWirtschaftsjahr(cs, sql);
            wj.Von = new DateTime(2024, 1, 1);
            wj.Bis = new DateTime(2024, 12, 31);
            wj.Mandant = mandant.Nr;
            Pruefen(wj.SaveToDB(null), "Wirtschaftsjahr");

            using (cConnection conn = new cConnection(sql, cs))
            {
                conn.Open();
                using (cCommand cmd = new cCommand("INSERT INTO Einstellungen (Mandant, Wirtschaftsjahr, KoReAktiv, Nettomethode) VALUES (@Mandant, @Wirtschaftsjahr, @KoReAktiv, @Nettomethode)", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", mandant.Nr));
                    cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wj.Nr));
                    cmd.Parameters.Add(new cParameter("@KoReAktiv", true));
                    cmd.Parameters.Add(new cParameter("@Nettomethode", true));
                    cmd.ExecuteNonQuery();
                }
            }

            Konto(cs, mandant.Nr, wj.Nr, "2700", "Kassa", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse);
            Konto(cs, mandant.Nr, wj.Nr, "2800", "Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank);
            Konto(cs, mandant.Nr, wj.Nr, "4000", "Erlöse", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto);
            Konto(cs, mandant.Nr, wj.Nr, "7600", "Büromaterial", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto, "51");
            Konto(cs, mandant.Nr, wj.Nr, "0600", "Betriebsausstattung", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto);

            Stapel(cs, mandant.Nr, "Standardstapel", true, false);
            Stapel(cs, mandant.Nr, "Lohn", false, false);
            Stapel(cs, mandant.Nr, "Miete monatlich", false, true);

            foreach (string[] k in new[] { new[] { "100", "VW", "Verwaltung" }, new[] { "200", "VT", "Vertrieb" } })
            {
                cKostenstelle kostenstelle = new cKostenstelle(cs, sql);
                kostenstelle.Nummer = k[0];
                kostenstelle.Kuerzel = k[1];
                kostenstelle.Bezeichnung = k[2];
                kostenstelle.Mandant = mandant.Nr;
                kostenstelle.Wirtschaftsjahr = wj.Nr;
                kostenstelle.Geaendert_am = DateTime.Now;
                Pruefen(kostenstelle.SaveToDB(null), "Kostenstelle");
            }
            cKostenstelle inaktiv = new cKostenstelle(cs, sql);
            inaktiv.Nummer = "900";
            inaktiv.Kuerzel = "ALT";
            inaktiv.Bezeichnung = "Aufgelassen";
            inaktiv.Inaktiv = true;
            inaktiv.Mandant = mandant.Nr;
            inaktiv.Wirtschaftsjahr = wj.Nr;
            inaktiv.Geaendert_am = DateTime.Now;
            Pruefen(inaktiv.SaveToDB(null), "Kostenstelle");

            cKostentraeger kostentraeger = new cKostentraeger(cs, sql);
            kostentraeger.Nummer = "P1";
            kostentraeger.Kuerzel = "PRJ";
            kostentraeger.Bezeichnung = "Projekt Nord";
            kostentraeger.Mandant = mandant.Nr;
            kostentraeger.Wirtschaftsjahr = wj.Nr;
            kostentraeger.Geaendert_am = DateTime.Now;
            Pruefen(kostentraeger.SaveToDB(null), "Kostentraeger");

            return new[] { mandant.Nr, wj.Nr };
        }

        static void Konto(string cs, int mandant, int wirtschaftsjahr, string nummer, string bezeichnung, SMST_Win1AFiBu.EnumKONTO_SAKO_ART art, string cashTrendsKennzahl = null)
        {
            cSachkonto konto = new cSachkonto(cs, cConnection.enProvider.SQLServer);
            konto.Kontonummer = nummer;
            konto.Bezeichnung = bezeichnung;
            konto.Sachkontoart = (int)art;
            konto.Mandant = mandant;
            konto.Wirtschaftsjahr = wirtschaftsjahr;
            konto.Konten_Zusatzfelder.GKZ_CashTrends_Soll = cashTrendsKennzahl;
            konto.Konten_Zusatzfelder.GKZ_CashTrends_Haben = cashTrendsKennzahl;
            konto.Geaendert_am = DateTime.Now;
            konto.Geaendert_von = "Administrator";
            Pruefen(konto.SaveToDB(null), "Konto " + nummer);
        }

        static void Stapel(string cs, int mandant, string bezeichnung, bool unloeschbar, bool wiederkehrend)
        {
            cStapel stapel = new cStapel(cs, cConnection.enProvider.SQLServer);
            stapel.Bezeichnung = bezeichnung;
            stapel.Unloeschbar = unloeschbar;
            stapel.Wiederkehrend = wiederkehrend;
            stapel.Intervall_Wert = wiederkehrend ? 1 : 0;
            stapel.Mandant = mandant;
            stapel.Geaendert_am = DateTime.Now;
            stapel.Geaendert_von = "Administrator";
            Pruefen(stapel.SaveToDB(null), "Stapel " + bezeichnung);
        }

        static void Pruefen(bool gespeichert, string was)
        {
            if (!gespeichert)
            {
                throw new InvalidOperationException(was + " not saved");
            }
        }
    }
}
