/*
 * Builds a cost-sheet report as a list of rows, with one row per expense account booked to cost
 * centers between ZRVon and ZRBis and one amount per cost center column in each row. It then
 * appends sum, imputed-cost, allocation, overhead, surcharge and total figures to that list.
 * Berechnen is the only entry point. The caller sets the properties, and Berechnen opens one
 * connection with KoreConnectionstring and hands it to every helper, while account master data
 * (Verteilungsgrundlage, Kontonummer) is read through short-lived connections opened with
 * Connectionstring. The private helpers share the bab, kalkKosten and umlagen fields and copy
 * their column set from bab[0], so they work only after Berechnen has filled bab and attached the
 * cost centers. The steps run in a fixed order: amounts, sum rows, imputed costs, allocations, the
 * overhead row, the surcharge rows, and finally the row totals.
 */
using QuavoLix;
using RalvaFen;
using static PribeRel.SMST_Win1AFiBu;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace PribeRel.KoRe
{
    public sealed class cBABBerechnenAktion
    {
        /// <summary>
        /// Result rows shared by all helpers. After the first query it holds one row per account,
        /// and every later step either reads its column set from bab[0] or inserts and appends rows
        /// here.
        /// </summary>
        private List<cBABData> bab;
        /// <summary>
        /// Imputed-cost rows plus their optional sum row. This stays null until kalkKostenBerechnen
        /// runs, and umlagenSummenzeile checks for null before adding these rows to the allocation
        /// base.
        /// </summary>
        private List<cBABData> kalkKosten;
        /// <summary>
        /// Allocation rows built by umlagenBerechnen, one per record of the Umlagen table, which
        /// Berechnen appends to bab afterwards.
        /// </summary>
        private List<cBABData> umlagen;

        /// <summary>
        /// Summe Einzelkosten anzeigen
        /// </summary>
        public Boolean SummenzeileEinzelkosten { get; set; }

        /// <summary>
        /// Kalk. Kosten und zusätzliche Kosten
        /// </summary>
        public Boolean KalkKostenUndZusaetzlicheKosten { get; set; }

        /// <summary>
        /// Summenzeile kalkulatorische Kosten anzeigen
        /// </summary>
        public Boolean SummenzeileKalkulatorischeKosten { get; set; }

        /// <summary>
        /// Summenzeile Gemeinkosten anzeigen
        /// </summary>
        public Boolean SummenzeileGemeinkosten { get; set; }

        /// <summary>
        /// Zuschlagsbasis ermitteln
        /// </summary>
        public Boolean Zuschlagsbasis { get; set; }

        /// <summary>
        /// Zuschlagssatz ermitteln
        /// </summary>
        public Boolean Zuschlagssatz { get; set; }

        /// <summary>
        /// Stapelbuchungen einbeziehen
        /// </summary>
        public Boolean Stapelbuchungen { get; set; }

        /// <summary>
        /// Beginn der Auswertung
        /// </summary>
        public DateTime ZRVon { get; set; }

        /// <summary>
        /// Ende der Auswertung
        /// </summary>
        public DateTime ZRBis { get; set; }

        /// <summary>
        /// Connectionstring für die Kostenrechnung
        /// </summary>
        public string KoreConnectionstring { get; set; }

        /// <summary>
        /// Connectionstring für die Finanzbuchhaltung
        /// </summary>
        public string Connectionstring { get; set; }

        /// <summary>
        /// Provider
        /// </summary>
        public cConnection.enProvider Provider { get; set; }

        /// <summary>
        /// Mandantennr für Mehrmandantendatenbank
        /// </summary>
        public int MandantNr { get; set; }

        /// <summary>
        /// Die eigentliche Berechnung findet hier statt
        /// </summary>
        public List<cBABData> Berechnen()
        {
            // Each call starts a new list. All helpers work through this field, so none of them
            // may run before it is filled below.
            bab = new List<cBABData>();
            // This connection stays open for the whole calculation and is passed to every helper
            // that queries the cost accounting data.
            using (cConnection conn = new cConnection(Provider, KoreConnectionstring))
            {
                conn.Open();

                StringBuilder sb = new StringBuilder();
                // Lists each distinct expense account with single or overhead cost bookings whose
                // Belegdatum lies in the inclusive range ZRVon to ZRBis. Each result row becomes
                // one report row.
                sb.Append("SELECT DISTINCT mygemeinkostenart, mykontonr, mykontobezeichnung, myKontonummer FROM qry_bebuchte_kostenstellen WHERE (myBelegdatum>=@Startdatum AND myBelegdatum<=@Enddatum) ");
                sb.Append(" AND (myGemeinkostenart=@Einzelkosten OR myGemeinkostenart=@Gemeinkosten) AND mySachkontoart=@Aufwandskonto AND Stapel=@Stapelbuchungen ");
                // The Mandant filter and its parameter are added only for the SQL Server provider.
                // The SQL text and the parameter list must change together.
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    sb.Append(" AND myMandant=@Mandant");
                }
                sb.Append(" ORDER BY mygemeinkostenart, mykontobezeichnung");

                using (cCommand cmd = new cCommand(sb.ToString(), conn))
                {

                    cmd.Parameters.Add(new cParameter("@Startdatum", ZRVon));
                    cmd.Parameters.Add(new cParameter("@Enddatum", ZRBis));
                    // The literals 1 and 2 equal the Kostenstelleneinzelkosten and
                    // Kostenstellengemeinkosten members of ENUM_KORE_Gemeinkosten, which
                    // werteErmitteln uses for the same filter.
                    cmd.Parameters.Add(new cParameter("@Einzelkosten", 1));
                    cmd.Parameters.Add(new cParameter("@Gemeinkosten", 2));
                    // The value 4 is bound to the Aufwandskonto parameter in every query of this
                    // class, so all figures come from the same account type.
                    cmd.Parameters.Add(new cParameter("@Aufwandskonto", 4));
                    // Rows are listed only for accounts with non-batch bookings. The
                    // Stapelbuchungen setting is applied later, in werteErmitteln, when the
                    // amounts are summed.
                    cmd.Parameters.Add(new cParameter("@Stapelbuchungen", false));
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", MandantNr));
                    }

                    // This reader is closed right after the loop, before the next command runs on
                    // the same connection.
                    DbDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        cBABData row = new cBABData();
                        // Nr holds the internal account number. werteErmitteln later matches
                        // booking lines to rows by this value.
                        row.Nr = cHelper.VarToInt(dr["mykontonr"]);
                        row.Bezeichnung = cHelper.VarToString(dr["mykontobezeichnung"]);
                        // The WHERE clause admits only 1 and 2, so every row gets a type here. Any
                        // other value would keep the default Einzelkosten.
                        switch (cHelper.VarToInt(dr["myGemeinkostenart"]))
                        {
                            case 1:
                                row.Zeilentyp = enZeilentyp.Einzelkosten;
                                break;
                            case 2:
                                row.Zeilentyp = enZeilentyp.Gemeinkosten;
                                break;
                        }
                        // Each row is looked up through its own connection to the accounting
                        // database, so a report with 40 accounts opens 40 extra connections.
                        row.Verteilungsgrundlage = verteilungsgrundlageAusKontoErmitteln(cHelper.VarToInt(dr["myKontoNr"]));
                        bab.Add(row);
                    }
                    dr.Close();
                }

                // With no account rows the remaining steps are skipped and an empty list is
                // returned. Every later step indexes bab[0], which would throw on an empty list.
                if (bab.Count > 0)
                {
                    //Alle Kostenstellen holen
                    sb = new StringBuilder();
                    // The second query yields the report columns, one per cost center, each with
                    // its type name and short code.
                    sb.Append("SELECT * FROM ");
                    sb.Append("(SELECT Kostenstellenarten.Bezeichnung AS Bezeichnung_Art, Kostenstellenarten.Spaltenposition, Kostenstellen.Kuerzel AS Kuerzel_Kostenstelle, ");
                    sb.Append("Kostenstellen.Bezeichnung AS Bezeichnung_Kostenstelle, Kostenstellen.Nr ");
                    sb.Append("FROM Kostenstellenarten RIGHT JOIN Kostenstellen ON Kostenstellenarten.Nr = Kostenstellen.Art WHERE ");
                    // The columns are every cost center with expense bookings in the range,
                    // whatever its cost type or batch flag. A center carrying only imputed costs
                    // therefore still gets a column.
                    sb.Append("Kostenstellen.Nr IN ");
                    sb.Append("(SELECT myKostenstelleNr FROM qry_bebuchte_Kostenstellen WHERE (myBelegdatum>=@Startdatum AND myBelegdatum<=@Enddatum) ");
                    if (Provider==cConnection.enProvider.SQLServer)
                    {
                        sb.Append("AND myMandant=@Mandant ");
                    }
                    sb.Append("AND mySachkontoart=@Aufwandskonto)) ");
                    // SQL Server requires an alias for the derived table, and the other provider is
                    // given none.
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        sb.Append(" AS DerivedTbl ");
                    }
                    // This order fixes the column order of the whole report. Every row copies the
                    // list built from it, and umlagenSummenzeile adds rows together column by
                    // column by index.
                    sb.Append("ORDER BY Spaltenposition, Bezeichnung_Kostenstelle");

                    // Template list only. Rows receive copies of these entries, never the entries
                    // themselves.
                    List<cBABKostenstellen> kostenstellen = new List<cBABKostenstellen>();
                    using (cCommand cmd = new cCommand(sb.ToString(), conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Startdatum", ZRVon));
                        cmd.Parameters.Add(new cParameter("@Enddatum", ZRBis));
                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", MandantNr));
                        }
                        cmd.Parameters.Add(new cParameter("@Aufwandskonto", 4));

                        DbDataReader dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            cBABKostenstellen row = new cBABKostenstellen();
                            row.KostenstelleNr = cHelper.VarToInt(dr["Nr"]);
                            row.KostenstellenArt = cHelper.VarToString(dr["Bezeichnung_Art"]);
                            row.KostenstellenKuerzel = cHelper.VarToString(dr["Kuerzel_Kostenstelle"]);
                            row.Kostenstellenbezeichnung = cHelper.VarToString(dr["Bezeichnung_Kostenstelle"]);
                            kostenstellen.Add(row);
                        }
                        dr.Close();
                    }

                    // Each row gets its own cBABKostenstellen objects, so adding to one row's
                    // amount leaves the same column in other rows unchanged.
                    foreach (cBABData babData in bab)
                    {
                        foreach (cBABKostenstellen kostenstelle in kostenstellen)
                        {
                            babData.Kostenstellen.Add(new cBABKostenstellen()
                            {
                                KostenstelleNr = kostenstelle.KostenstelleNr,
                                KostenstellenArt = kostenstelle.KostenstellenArt,
                                KostenstellenKuerzel = kostenstelle.KostenstellenKuerzel,
                                Kostenstellenbezeichnung = kostenstelle.Kostenstellenbezeichnung
                            });
                        }
                    }

                    //Werte holen
                    werteErmitteln(conn, bab, false);
                    // OrderBy is stable and Einzelkosten (0) sorts before Gemeinkosten (1). Both
                    // groups become contiguous and keep the query's alphabetical order, which the
                    // sum-row insertion after the last member of each group relies on.
                    bab = bab.OrderBy(x => x.Zeilentyp).ToList();
                    // Runs after the sort because it inserts each sum row by the last index of its
                    // group.
                    summeEinzelUndGemeinkostenBerechnen();

                    //kalkKosten ggf. von den Gemeinkosten abziehen
                    if (KalkKostenUndZusaetzlicheKosten)
                    {
                        // Must come before umlagenBerechnen, which adds the imputed costs to the
                        // base that allocations by percentage are taken from.
                        kalkKostenBerechnen(conn);
                    }

                    //Umlagen verrechnen - ggf. von den Gemeinkosten abziehen
                    umlagenBerechnen(conn);

                    //Umlagen und kalk Kosten anhängen
                    if (KalkKostenUndZusaetzlicheKosten)
                    {
                        bab.AddRange(kalkKosten);
                    }
                    bab.AddRange(umlagen);

                    //GKost
                    cBABData cBABGemeinkosten = gemeinkostenBerechnen();
                    // Built only after kalkKosten and umlagen are in bab, because it reads the sum
                    // rows and allocation rows from there.
                    bab.Add(cBABGemeinkosten);

                    //Zuschlagsbasis
                    if (Zuschlagsbasis)
                    {
                        // Runs after the overhead row exists, because the surcharge rate divides
                        // that row's amounts by the basis.
                        bab.AddRange(zuschlagBasisErmitteln(conn, cBABGemeinkosten));
                    }

                    //Endsummen für Träger etc
                    gesamtbetraegeBerechnen();
                }
            }
            // Returns the list the helpers built, with sum, allocation and surcharge rows in the
            // order they were added.
            return bab;
        }

        /// <summary>
        /// Gemeinkosten berechnen
        /// </summary>
        private cBABData gemeinkostenBerechnen()
        {
            // The result has type Gemeinkosten but is appended to bab only after the sum rows and
            // the allocation base were made. It is therefore counted neither in Summe Gemeinkosten
            // nor in the allocation base.
            cBABData gemeinkosten = new cBABData();
            gemeinkosten.Zeilentyp = enZeilentyp.Gemeinkosten;
            gemeinkosten.Bezeichnung = "Gemeinkosten";

            // Takes the column set from bab[0], so this row lines up with every other row.
            foreach (cBABKostenstellen kostenstelle in bab[0].Kostenstellen)
            {
                gemeinkosten.Kostenstellen.Add(new cBABKostenstellen()
                {
                    KostenstellenArt = kostenstelle.KostenstellenArt,
                    Kostenstellenbezeichnung = kostenstelle.Kostenstellenbezeichnung,
                    KostenstellenKuerzel = kostenstelle.KostenstellenKuerzel,
                    KostenstelleNr = kostenstelle.KostenstelleNr
                });
            }

            // Overhead accounts reach this row only through the SummeGemeinKosten row. That row
            // exists only when SummenzeileGemeinkosten is set and at least one Gemeinkosten row
            // was found.
            cBABData summeGemeinkosten = bab.Find(x => x.Zeilentyp == enZeilentyp.SummeGemeinKosten);
            if (summeGemeinkosten != null)
            {
                foreach (cBABKostenstellen kostenstelle in gemeinkosten.Kostenstellen)
                {
                    // Find cannot return null here, because every row carries the same cost center
                    // numbers copied from one list.
                    kostenstelle.Betrag = cHelper.Round(kostenstelle.Betrag + summeGemeinkosten.Kostenstellen.Find(x => x.KostenstelleNr == kostenstelle.KostenstelleNr).Betrag, 2);
                }
            }

            // This row is present only when imputed costs were computed and
            // SummenzeileKalkulatorischeKosten is set.
            cBABData summeKalkKosten = bab.Find(x => x.Zeilentyp == enZeilentyp.SummeKalkKosten);
            if (summeKalkKosten != null)
            {
                foreach (cBABKostenstellen kostenstelle in gemeinkosten.Kostenstellen)
                {
                    kostenstelle.Betrag = cHelper.Round(kostenstelle.Betrag + summeKalkKosten.Kostenstellen.Find(x => x.KostenstelleNr == kostenstelle.KostenstelleNr).Betrag, 2);
                }
            }

            // Allocation rows hold signed transfers: moving 250 from center A to center B puts
            // -250 under A and +250 under B. Adding them shifts overhead between centers while the
            // overall total stays the same.
            foreach (cBABData umlage in bab.FindAll(x => x.Zeilentyp == enZeilentyp.Umlagen))
            {
                foreach (cBABKostenstellen kostenstelle in gemeinkosten.Kostenstellen)
                {
                    kostenstelle.Betrag = cHelper.Round(kostenstelle.Betrag + umlage.Kostenstellen.Find(x => x.KostenstelleNr == kostenstelle.KostenstelleNr).Betrag, 2);
                }
            }

            return gemeinkosten;
        }

        /// <summary>
        /// Hier wird der jeweils der gesamtbetrag berechnet
        /// </summary>
        private void gesamtbetraegeBerechnen()
        {
            // Inside the loop, the loop variable bab hides the field and stands for one row at a
            // time.
            foreach (cBABData bab in bab)
            {
                // Basis and rate rows are skipped and keep Gesamtbetrag 0. Every other row gets
                // the sum of its columns, including the information row, whose amounts are all 0.
                if (bab.Zeilentyp != enZeilentyp.Zuschlagsbasis && bab.Zeilentyp != enZeilentyp.Zuschlagssatz)
                {
                    double gesamt = 0;
                    foreach (cBABKostenstellen bkst in bab.Kostenstellen)
                    {
                        // Rounds after each addition: columns 10.004 and 20.004 give a running
                        // total of 10.00 and then 30.00.
                        gesamt = cHelper.Round(gesamt + bkst.Betrag, 2);
                    }
                    bab.Gesamtbetrag = gesamt;
                }
            }
        }

        /// <summary>
        /// Die jeweiligen Werte in der Kostenstellen für die Konten holen
        /// </summary>
        private void werteErmitteln(cConnection conn, List<cBABData> babListe, Boolean kalkKosten)
        {
            // Sums booking amounts into the matching account row and cost center column of
            // babListe, either for single and overhead cost accounts or for imputed cost accounts.
            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT Kostenstellenarten.Bezeichnung AS KostenstellenartenBezeichnung, Kostenstellen.Bezeichnung AS KostenstellenBezeichnung, ");
            sb.Append("qry_bebuchte_Kostenstellen.myKontoNr, qry_bebuchte_Kostenstellen.myBelegdatum, qry_bebuchte_Kostenstellen.IsKostenstelle, ");
            // Saldo is computed per booking line as debit minus credit, each split into variable
            // and fixed parts. For example, Soll 100 + 20 and Haben 0 + 30 give 90.
            sb.Append("([mySollVariabel]+[mySollFix])-([myHabenVariabel]+[myHabenFix]) AS Saldo FROM ");
            sb.Append("(Kostenstellenarten RIGHT JOIN Kostenstellen ON Kostenstellenarten.Nr = Kostenstellen.Art) ");
            // The inner join keeps only booking lines that have a cost center, and the right join
            // also keeps cost centers that have no type.
            sb.Append("INNER JOIN qry_bebuchte_Kostenstellen ON Kostenstellen.Nr = qry_bebuchte_Kostenstellen.myKostenstelleNr WHERE ");
            sb.Append("qry_bebuchte_Kostenstellen.IsKostenstelle=@IsKostenstelle AND mySachkontoart=@Aufwandskonto AND ");
            
            // The flag chooses between single plus overhead cost accounts and imputed cost
            // accounts. The parameters added below follow the same branches, so both places must
            // change together.
            if (!kalkKosten)
            {
                sb.Append("(myGemeinkostenart=@Einzelkosten OR myGemeinkostenart=@Gemeinkosten) ");
            }
            else
            {
                sb.Append("myGemeinkostenart=@KalkKosten ");
            }
                
            sb.Append("AND (myBelegdatum>=@Startdatum AND myBelegdatum<=@Enddatum) ");
            // With Stapelbuchungen set, batch bookings are included; otherwise only bookings with
            // Stapel false count. The SQL text and the parameter list again branch alike.
            if (!Stapelbuchungen)
            {
                sb.Append(" AND "); 
                sb.Append("Stapel=@Stapel ");
            }
            if (Provider == cConnection.enProvider.SQLServer)
            {
                sb.Append(" AND myMandant=@Mandant ");
            }
            sb.Append("ORDER BY Kostenstellenarten.Bezeichnung, Kostenstellen.Bezeichnung");

            using (cCommand cmd = new cCommand(sb.ToString(), conn))
            {
                // Only booking lines flagged as cost center postings are summed.
                cmd.Parameters.Add(new cParameter("@IsKostenstelle", true));
                cmd.Parameters.Add(new cParameter("@Aufwandskonto", 4));
                if (!kalkKosten)
                {
                    cmd.Parameters.Add(new cParameter("@Einzelkosten", (int)ENUM_KORE_Gemeinkosten.KORE_Gemeinkosten_Kostenstelleneinzelkosten));
                    cmd.Parameters.Add(new cParameter("@Gemeinkosten", (int)ENUM_KORE_Gemeinkosten.KORE_Gemeinkosten_Kostenstellengemeinkosten));
                }
                else
                {
                    cmd.Parameters.Add(new cParameter("@KalkKosten", (int)ENUM_KORE_Gemeinkosten.KORE_Gemeinkosten_KostenstellenKalkKosten));
                }
                cmd.Parameters.Add(new cParameter("@Startdatum", ZRVon));
                cmd.Parameters.Add(new cParameter("@Enddatum", ZRBis));
                if (!Stapelbuchungen)
                {
                    cmd.Parameters.Add(new cParameter("@Stapel", false));
                }
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", MandantNr));
                }
                
                DbDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Booking lines for accounts missing from babListe are ignored, which lets the
                    // same query shape serve both the main rows and the imputed-cost rows.
                    cBABData babFind = babListe.Find(x => x.Nr == cHelper.VarToInt(reader["myKontoNr"]));
                    if (babFind != null)
                    {
                        // The column is matched by type name and cost center name rather than by
                        // number. When several columns share both names, Find picks the first one.
                        cBABKostenstellen bkstFind = babFind.Kostenstellen.Find(x => x.KostenstellenArt.Equals(cHelper.VarToString(reader["KostenstellenartenBezeichnung"])) &&
                                                                                     x.Kostenstellenbezeichnung.Equals(cHelper.VarToString(reader["KostenstellenBezeichnung"])));
                        if (bkstFind!=null)
                        {
                            // Amounts accumulate over all matching booking lines and are rounded
                            // to two decimals after each addition.
                            bkstFind.Betrag = cHelper.Round(bkstFind.Betrag + cHelper.VarToDbl(reader["Saldo"]), 2);
                        }
                    }
                }
                // Closing the reader frees the shared connection for the caller's next command.
                reader.Close();
            }
        }

        /// <summary>
        /// Summe der Einzel- und Gemeinkosten ermitteln
        /// </summary>
        private void summeEinzelUndGemeinkostenBerechnen()
        {
            cBABData summeEinzelkosten;
            List<cBABData> einzelkosten;
            // Each sum row copies the column set from bab[0] and adds up all rows of one type,
            // matched by cost center number.
            if (SummenzeileEinzelkosten)
            {
                summeEinzelkosten = new cBABData();
                summeEinzelkosten.Bezeichnung = "Summe Einzelkosten";
                summeEinzelkosten.Zeilentyp = enZeilentyp.SummeEinzelKosten;
                summeEinzelkosten.Verteilungsgrundlage = string.Empty;
                foreach (cBABKostenstellen kostenstelle in bab[0].Kostenstellen)
                {
                    summeEinzelkosten.Kostenstellen.Add(new cBABKostenstellen()
                    {
                        KostenstelleNr = kostenstelle.KostenstelleNr,
                        KostenstellenArt = kostenstelle.KostenstellenArt,
                        KostenstellenKuerzel = kostenstelle.KostenstellenKuerzel,
                        Kostenstellenbezeichnung = kostenstelle.Kostenstellenbezeichnung
                    });
                }

                einzelkosten = bab.FindAll(x => x.Zeilentyp == enZeilentyp.Einzelkosten);
                // Without any Einzelkosten row, no sum row is inserted even though the option is
                // set.
                if (einzelkosten.Count > 0)
                {
                    foreach (cBABData row in einzelkosten)
                    {
                        foreach (cBABKostenstellen kostenstelle in summeEinzelkosten.Kostenstellen)
                        {
                            cBABKostenstellen kostenstelleFind = row.Kostenstellen.Find(x => x.KostenstelleNr == kostenstelle.KostenstelleNr);
                            // kostenstelleFind is never null, because every row shares the same
                            // cost center numbers.
                            kostenstelle.Betrag = cHelper.Round(kostenstelle.Betrag + kostenstelleFind.Betrag, 2);
                        }
                    }
                    // Because bab is sorted by type, the last Einzelkosten index marks the end of
                    // that group. With such rows at indices 0 to 2, the sum goes to index 3 and
                    // the Gemeinkosten rows move up by one.
                    int index = bab.FindLastIndex(x => x.Zeilentyp == enZeilentyp.Einzelkosten);
                    bab.Insert(index + 1, summeEinzelkosten);
                }
            }

            // Gets its columns from bab[0] like the Einzelkosten sum. The inserted Einzelkosten
            // sum row has the same columns, so it makes no difference which row is first.
            if (SummenzeileGemeinkosten)
            {
                cBABData summeGemeinkosten = new cBABData();
                summeGemeinkosten.Bezeichnung = "Summe Gemeinkosten";
                summeGemeinkosten.Zeilentyp = enZeilentyp.SummeGemeinKosten;
                summeGemeinkosten.Verteilungsgrundlage = string.Empty;
                foreach (cBABKostenstellen kostenstelle in bab[0].Kostenstellen)
                {
                    summeGemeinkosten.Kostenstellen.Add(new cBABKostenstellen()
                    {
                        KostenstelleNr = kostenstelle.KostenstelleNr,
                        KostenstellenArt = kostenstelle.KostenstellenArt,
                        KostenstellenKuerzel = kostenstelle.KostenstellenKuerzel,
                        Kostenstellenbezeichnung = kostenstelle.Kostenstellenbezeichnung
                    });
                }

                // The sum row for Einzelkosten has its own type, so it is not picked up here.
                List<cBABData> gemeinkosten = bab.FindAll(x => x.Zeilentyp == enZeilentyp.Gemeinkosten);
                if (gemeinkosten.Count > 0)
                {
                    foreach (cBABData row in gemeinkosten)
                    {
                        foreach (cBABKostenstellen kostenstelle in summeGemeinkosten.Kostenstellen)
                        {
                            cBABKostenstellen kostenstelleFind = row.Kostenstellen.Find(x => x.KostenstelleNr == kostenstelle.KostenstelleNr);
                            kostenstelle.Betrag = cHelper.Round(kostenstelle.Betrag + kostenstelleFind.Betrag, 2);
                        }
                    }
                    // Recomputed after the Einzelkosten sum was inserted, so the shifted positions
                    // are taken into account.
                    int index = bab.FindLastIndex(x => x.Zeilentyp == enZeilentyp.Gemeinkosten);
                    bab.Insert(index + 1, summeGemeinkosten);
                }
            }
        }

        /// <summary>
        /// Kalk. Kosten ermitteln 
        /// </summary>
        private void kalkKostenBerechnen(cConnection conn)
        {
            // Replaced on each call. umlagenSummenzeile later reads this list to add imputed costs
            // to the allocation base.
            kalkKosten = new List<cBABData>();
            
            StringBuilder sb = new StringBuilder();
            // Same account query as in Berechnen, but for cost type 3. Unlike there, the batch
            // filter here follows Stapelbuchungen.
            sb.Append("SELECT DISTINCT myGemeinkostenart, myKontoNr, myKontoBezeichnung, myKontonummer FROM qry_bebuchte_Kostenstellen WHERE ");
            sb.Append("(myBelegdatum>=@Startdatum AND myBelegdatum<=@Enddatum)");
            sb.Append(" AND mySachkontoart=@Aufwandskonto AND mygemeinkostenart=@KalkKosten ");
            if (!Stapelbuchungen)
            {
                sb.Append(" AND Stapel=@Stapel");
            }
            if (Provider == cConnection.enProvider.SQLServer)
            {
                sb.Append(" AND myMandant=@Mandant");
            }
            sb.Append(" ORDER BY myGemeinkostenart, myKontobezeichnung");

            using (cCommand cmd = new cCommand(sb.ToString(), conn))
            {
                cmd.Parameters.Add(new cParameter("@Startdatum", ZRVon));
                cmd.Parameters.Add(new cParameter("@Enddatum", ZRBis));
                cmd.Parameters.Add(new cParameter("@Aufwandskonto", 4));
                cmd.Parameters.Add(new cParameter("@KalkKosten", cBABBerechnenAktion.ENUM_KORE_Gemeinkosten.KORE_Gemeinkosten_KostenstellenKalkKosten));
                if (!Stapelbuchungen)
                {
                    cmd.Parameters.Add(new cParameter("@Stapel", false));
                }
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", MandantNr));
                }

                DbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    cBABData row = new cBABData();
                    row.Nr = cHelper.VarToInt(dr["mykontonr"]);
                    row.Bezeichnung = cHelper.VarToString(dr["mykontobezeichnung"]);
                    row.Zeilentyp = enZeilentyp.KalkKosten;
                    row.Verteilungsgrundlage = verteilungsgrundlageAusKontoErmitteln(cHelper.VarToInt(dr["myKontoNr"]));
                    // Each imputed-cost row gets the same columns as the main rows, so
                    // werteErmitteln and the sum loops find every center.
                    foreach (cBABKostenstellen kostenstelle in bab[0].Kostenstellen)
                    {
                        row.Kostenstellen.Add(new cBABKostenstellen()
                        {
                            KostenstelleNr = kostenstelle.KostenstelleNr,
                            KostenstellenArt = kostenstelle.KostenstellenArt,
                            KostenstellenKuerzel = kostenstelle.KostenstellenKuerzel,
                            Kostenstellenbezeichnung = kostenstelle.Kostenstellenbezeichnung
                        });
                    }
                    // Rows stay in the query's order by account name. Berechnen appends them to
                    // bab as they are.
                    kalkKosten.Add(row);
                }
                dr.Close();
            }

            //Werte ermitteln
            werteErmitteln(conn, kalkKosten, true);

            //Summenzeile erstellen wenn einzustellen
            if (SummenzeileKalkulatorischeKosten)
            {
                // The sum row goes into kalkKosten after the account rows and reaches bab together
                // with them. umlagenSummenzeile filters by type, so this row stays out of the
                // base.
                cBABData kalk=new cBABData();
                kalk.Bezeichnung = "Summe kalk. Kosten";
                kalk.Verteilungsgrundlage = string.Empty;
                kalk.Zeilentyp = enZeilentyp.SummeKalkKosten;
                foreach (cBABKostenstellen kostenstelle in bab[0].Kostenstellen)
                {
                    kalk.Kostenstellen.Add(new cBABKostenstellen()
                    {
                        KostenstelleNr = kostenstelle.KostenstelleNr,
                        KostenstellenArt = kostenstelle.KostenstellenArt,
                        KostenstellenKuerzel = kostenstelle.KostenstellenKuerzel,
                        Kostenstellenbezeichnung = kostenstelle.Kostenstellenbezeichnung
                    });
                }
                // Adds every imputed-cost row per cost center number. The sum row is not yet in
                // the list, so it does not count itself.
                foreach (cBABKostenstellen bkst in kalk.Kostenstellen)
                {
                    foreach (cBABData row in kalkKosten)
                    {
                        cBABKostenstellen bkstFind=row.Kostenstellen.Find(x=>x.KostenstelleNr== bkst.KostenstelleNr);
                        bkst.Betrag = cHelper.Round(bkst.Betrag + bkstFind.Betrag,2);
                    }
                }
                kalkKosten.Add(kalk);
            }
        }

        /// <summary>
        /// Umlagen ermitteln
        /// </summary>
        private void umlagenBerechnen(cConnection conn)
        {
            // Collects one allocation row per Umlagen record, which Berechnen appends to bab.
            umlagen = new List<cBABData>();

            // The base is computed once before any allocation. Every allocation therefore takes
            // its percentage from the same figures, and none sees transfers made by another.
            cBABData summe=umlagenSummenzeile();

            // On SQL Server only the allocations of MandantNr are loaded.
            string sql = "SELECT Nr, Bezeichnung, Berechnungsart, KostenstelleNr, Gesamt FROM Umlagen";
            if (Provider == cConnection.enProvider.SQLServer)
                {
                    sql += " WHERE Mandant=@Mandant";
                }

            DataTable dtUmlagen = new DataTable();
            using (cCommand cmd = new cCommand(sql, conn))
            {
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", MandantNr));
                }
                
                DbDataReader dr = cmd.ExecuteReader();
                // Loading into a DataTable and closing the reader leaves the connection free for
                // the per-allocation queries inside the loop.
                dtUmlagen.Load(dr);
                dr.Close();
            }
            foreach (DataRow rowUmlage in dtUmlagen.Rows)
            {
                cBABData umlage = new cBABData();
                umlage.Bezeichnung = cHelper.VarToString(rowUmlage["Bezeichnung"]);
                umlage.Zeilentyp = enZeilentyp.Umlagen;

                // Same columns as all other rows, so the Find calls below can reach every center
                // by number.
                foreach (cBABKostenstellen kostenstelle in bab[0].Kostenstellen)
                {
                    umlage.Kostenstellen.Add(new cBABKostenstellen()
                    {
                        Kostenstellenbezeichnung = kostenstelle.Kostenstellenbezeichnung,
                        KostenstellenArt = kostenstelle.KostenstellenArt,
                        KostenstellenKuerzel = kostenstelle.KostenstellenKuerzel,
                        KostenstelleNr = kostenstelle.KostenstelleNr
                    });
                }

                DataTable dtUmlageDetail = new DataTable();
                // Each position names one receiving cost center and a Wert, whose meaning depends
                // on the allocation's Berechnungsart.
                sql = "SELECT KostenstelleNr, Wert FROM Umlagen_Positionen WHERE UmlageNr=@UmlageNr";
                using (cCommand cmd = new cCommand(sql, conn))
                {
                    cmd.Parameters.Add(new cParameter("@UmlageNr", cHelper.VarToInt(rowUmlage["Nr"])));
                    
                    DbDataReader dr = cmd.ExecuteReader();
                    dtUmlageDetail.Load(dr);
                    dr.Close();
                }
                // Each position is booked on its own. An allocation with three positions debits
                // the sender three times, once per receiver.
                foreach (DataRow rowUmlagedetail in dtUmlageDetail.Rows)
                {
                    //Die Werte zuordnen
                    cBABKostenstellen umlagekstSoll = summe.Kostenstellen.Find(x => x.KostenstelleNr == cHelper.VarToInt(rowUmlage["KostenstelleNr"]));
                    // The sending center comes from the allocation header, so every position
                    // debits the same column. umlagekstSoll supplies the base amount from the sum
                    // row, while bkstSoll and bkstHaben are the sender and receiver entries in
                    // this allocation row.
                    cBABKostenstellen bkstSoll = umlage.Kostenstellen.Find(x => x.KostenstelleNr == cHelper.VarToInt(rowUmlage["KostenstelleNr"]));
                    cBABKostenstellen bkstHaben = umlage.Kostenstellen.Find(x => x.KostenstelleNr == cHelper.VarToInt(rowUmlagedetail["KostenstelleNr"]));
                    double wert = 0;
                    // A position whose sender or receiver is not a column of this report is
                    // skipped and moves nothing.
                    if (umlagekstSoll != null && bkstSoll != null && bkstHaben != null)
                    {
                        // A Berechnungsart value outside the three cases leaves the row unchanged.
                        switch ((cKostenUmlage.enBerechnungsart)cHelper.VarToInt(rowUmlage["Berechnungsart"]))
                        {
                            case cKostenUmlage.enBerechnungsart.Wert:
                                // Wert moves the stored amount as it stands: a Wert of 300 gives
                                // -300 under the sender and +300 under the receiver.
                                wert = cHelper.VarToDbl(rowUmlagedetail["Wert"]);
                                bkstSoll.Betrag = cHelper.Round(bkstSoll.Betrag - wert,2);
                                bkstHaben.Betrag = cHelper.Round(bkstHaben.Betrag + wert,2);
                                break;
                            case cKostenUmlage.enBerechnungsart.Prozent:
                                //Betrag errechnen
                                wert = cHelper.Round(umlagekstSoll.Betrag / 100 * cHelper.VarToDbl(rowUmlage["Gesamt"]),2); //Wert in dem Berechnungsfeld
                                // Together with the previous step this computes base / 100 ×
                                // Gesamt / Gesamt × Wert. With base 1000, Gesamt 100 and a
                                // position Wert of 25, the steps yield 1000 and then 250, so 250
                                // moves from sender to receiver. A Gesamt of 0 makes the first
                                // step 0, and this step then divides 0 by 0.
                                wert = cHelper.Round((wert / cHelper.VarToDbl(rowUmlage["Gesamt"])) * cHelper.VarToDbl(rowUmlagedetail["Wert"]),2); //Prozentsatz laut Umlagendetail
                                bkstSoll.Betrag = cHelper.Round(bkstSoll.Betrag - wert,2);
                                bkstHaben.Betrag = cHelper.Round(bkstHaben.Betrag + wert,2);
                                break;
                            case cKostenUmlage.enBerechnungsart.Einheit:
                                // Einheit uses exactly the same two steps as Prozent.
                                wert = cHelper.Round(umlagekstSoll.Betrag / 100 * cHelper.VarToDbl(rowUmlage["Gesamt"]),2); //Wert in dem Berechnungsfeld
                                wert = cHelper.Round((wert / cHelper.VarToDbl(rowUmlage["Gesamt"])) * cHelper.VarToDbl(rowUmlagedetail["Wert"]), 2); //Prozentsatz laut Umlagendetail
                                bkstSoll.Betrag = cHelper.Round(bkstSoll.Betrag - wert,2);
                                bkstHaben.Betrag = cHelper.Round(bkstHaben.Betrag + wert,2);
                                break;
                        }
                    }
                }
                // Added even when no position applied, in which case all its amounts stay 0.
                umlagen.Add(umlage);
            }
        }

        /// <summary>
        /// Umlagen Summenzeile anlegen
        /// </summary>
        private cBABData umlagenSummenzeile()
        {
            // Builds the allocation base without adding it to bab. Its Zeilentyp stays at the
            // default.
            cBABData row = new cBABData();

            if (KalkKostenUndZusaetzlicheKosten)
            {
                row.Bezeichnung = "Summe (Gemeinkosten + kalk. Kosten)";
            }
            else
            {
                row.Bezeichnung = "Summe (Gemeinkosten)";
            }

            // The copies omit KostenstellenKuerzel; umlagenBerechnen reads only KostenstelleNr and
            // Betrag from this row.
            foreach (cBABKostenstellen kostenstelle in bab[0].Kostenstellen)
            {
                row.Kostenstellen.Add(new cBABKostenstellen()
                {
                    KostenstellenArt = kostenstelle.KostenstellenArt,
                    Kostenstellenbezeichnung = kostenstelle.Kostenstellenbezeichnung,
                    KostenstelleNr = kostenstelle.KostenstelleNr
                });
            }
            //Gemeinkosten und ggf Einzelkosten
            foreach (cBABData bab in bab.FindAll(x => x.Zeilentyp == enZeilentyp.Gemeinkosten || x.Zeilentyp == enZeilentyp.Einzelkosten))
            {
                // Adds by index, which lines up only because every row's list was copied from the
                // same ordered list. The type filter takes Einzelkosten as well as Gemeinkosten
                // rows and leaves out the sum rows.
                for (int i = 0; i < bab.Kostenstellen.Count; i++)
                {
                    row.Kostenstellen[i].Betrag = cHelper.Round(row.Kostenstellen[i].Betrag + bab.Kostenstellen[i].Betrag, 2);
                }
            }
            // kalkKosten is null unless kalkKostenBerechnen has run on this instance.
            if (kalkKosten!= null)
            {
                //Ggf. kalk. Kosten
                foreach (cBABData bab in kalkKosten.FindAll(x => x.Zeilentyp == enZeilentyp.KalkKosten))
                {
                    // Only KalkKosten rows are added, so the Summe kalk. Kosten row is not counted
                    // twice.
                    for (int i = 0; i < bab.Kostenstellen.Count; i++)
                    {
                        row.Kostenstellen[i].Betrag = cHelper.Round(row.Kostenstellen[i].Betrag + bab.Kostenstellen[i].Betrag, 2);
                    }
                }
            }

            return row;
        }

        /// <summary>
        /// Zuschlagsbasis ermitteln
        /// </summary>
        private List<cBABData> zuschlagBasisErmitteln(cConnection conn, cBABData gemeinkosten)
        {
            // Returns the basis row first. If Zuschlagssatz is set, the rate row follows, plus an
            // information row when any center has a text. Berechnen appends them in that order.
            List<cBABData> zuschlagBasisListe = new List<cBABData>();
            cBABData zuschlagsbasis = new cBABData();
            zuschlagsbasis.Bezeichnung = "Zuschlagsbasis";
            zuschlagsbasis.Verteilungsgrundlage = string.Empty;
            zuschlagsbasis.Zeilentyp = enZeilentyp.Zuschlagsbasis;
            foreach (cBABKostenstellen bkst in bab[0].Kostenstellen)
            {
                cBABKostenstellen bkstnew=new cBABKostenstellen();
                bkstnew.KostenstellenArt = bkst.KostenstellenArt;
                bkstnew.Kostenstellenbezeichnung = bkst.Kostenstellenbezeichnung;
                bkstnew.KostenstellenKuerzel = bkst.KostenstellenKuerzel;
                bkstnew.KostenstelleNr = bkst.KostenstelleNr;
                zuschlagsbasis.Kostenstellen.Add(bkstnew);
                // One query per cost center on the Kostenstellen table, finished and closed before
                // the next column is handled.
                using (cCommand cmd = new cCommand("SELECT BAB_Berechnungsart, BAB_Wert, BAB_Formel FROM Kostenstellen WHERE Nr=@Nr", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", bkstnew.KostenstelleNr));
                    DbDataReader dr = cmd.ExecuteReader();
                    DataTable dtKostenstelle = new DataTable();
                    dtKostenstelle.Load(dr);
                    dr.Close();

                    // A center without a record, with an unlisted Berechnungsart, or with a
                    // formula number of 0 keeps a basis of 0.
                    if (dtKostenstelle.Rows.Count > 0)
                    {
                        DataRow rowKostenstelle = dtKostenstelle.Rows[0];
                        switch ((KoRe_BAB_Berechnungsart)cHelper.VarToInt(rowKostenstelle["BAB_Berechnungsart"]))
                        {
                            case KoRe_BAB_Berechnungsart.KORE_BAB_Berechnungsart_Wert:
                            case KoRe_BAB_Berechnungsart.KORE_BAB_Berechnungsart_Einheit:
                                // Wert and Einheit both take the stored BAB_Wert directly.
                                bkstnew.Betrag = cHelper.VarToDbl(rowKostenstelle["BAB_Wert"]);
                                break;
                            case KoRe_BAB_Berechnungsart.KORE_BAB_Berechnungsart_Formel:
                                if (cHelper.VarToInt(rowKostenstelle["BAB_Formel"]) != 0)
                                {
                                    // The formula is evaluated over the report period ZRVon to
                                    // ZRBis.
                                    bkstnew.Betrag = babFormelBerechnen(cHelper.VarToInt(rowKostenstelle["BAB_Formel"]), conn);
                                }
                                break;
                        }
                    }
                }
            }
            zuschlagBasisListe.Add(zuschlagsbasis);

            // The rate row and the information row are built only when Zuschlagssatz is set.
            if (Zuschlagssatz)
            {
                cBABData zuschlagssatz=new cBABData();
                zuschlagssatz.Bezeichnung = "Zuschlagsatz";
                zuschlagssatz.Verteilungsgrundlage = string.Empty;
                zuschlagssatz.Zeilentyp = enZeilentyp.Zuschlagssatz;
                foreach (cBABKostenstellen kostenstelle in zuschlagsbasis.Kostenstellen)
                {
                    cBABKostenstellen newKostenstelle = new cBABKostenstellen();
                    newKostenstelle.KostenstellenArt = kostenstelle.KostenstellenArt;
                    newKostenstelle.Kostenstellenbezeichnung = kostenstelle.Kostenstellenbezeichnung;
                    newKostenstelle.KostenstellenKuerzel = kostenstelle.KostenstellenKuerzel;
                    newKostenstelle.KostenstelleNr = kostenstelle.KostenstelleNr;
                    
                    //In Gemeinkosten muss der passende Eintrag mit Kostenstellennummer sein
                    if (gemeinkosten.Kostenstellen.Find(x=>x.KostenstelleNr==kostenstelle.KostenstelleNr).Betrag !=0 &&
                        zuschlagsbasis.Kostenstellen.Find(x => x.KostenstelleNr == kostenstelle.KostenstelleNr).Betrag != 0)
                    {
                        // The rate is overhead divided by basis, rounded to two decimals. It stays
                        // 0 when either value is 0, which avoids a division by zero. Overhead 1500
                        // on a basis of 6000 gives 0.25.
                        newKostenstelle.Betrag = cHelper.Round(gemeinkosten.Kostenstellen.Find(x => x.KostenstelleNr == kostenstelle.KostenstelleNr).Betrag /
                            zuschlagsbasis.Kostenstellen.Find(x => x.KostenstelleNr == kostenstelle.KostenstelleNr).Betrag, 2);
                    }

                    // Every center gets a rate entry, so the rate row keeps the same columns as
                    // all other rows.
                    zuschlagssatz.Kostenstellen.Add(newKostenstelle);
                }
                zuschlagBasisListe.Add(zuschlagssatz);

                //Noch anzeigen wenn sowas in der Kostenstelle hinterlegt ist 
                cBABData zuschlagsinformation = new cBABData();
                // The information row carries a per-center text in Text and no amounts.
                zuschlagsinformation.Bezeichnung = string.Empty;
                zuschlagsinformation.Verteilungsgrundlage = string.Empty;
                zuschlagsinformation.Zeilentyp = enZeilentyp.Zuschlaginformation;
                // Becomes true as soon as one center has a non-empty BAB_Bezeichnung.
                bool bEintrag = false;
                foreach (cBABKostenstellen bkst in bab[0].Kostenstellen)
                {
                    cBABKostenstellen bkstnew = new cBABKostenstellen();
                    bkstnew.KostenstellenArt = bkst.KostenstellenArt;
                    bkstnew.Kostenstellenbezeichnung = bkst.Kostenstellenbezeichnung;
                    bkstnew.KostenstellenKuerzel = bkst.KostenstellenKuerzel;
                    bkstnew.KostenstelleNr = bkst.KostenstelleNr;
                    using (cCommand cmd = new cCommand("SELECT BAB_Bezeichnung FROM Kostenstellen WHERE Nr=@Nr", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", bkstnew.KostenstelleNr));
                        // ExecuteScalar returns the center's BAB_Bezeichnung, which is converted
                        // to a string for display.
                        bkstnew.Text = cHelper.VarToString(cmd.ExecuteScalar());
                        if (!string.IsNullOrEmpty(bkstnew.Text))
                        {
                            bEintrag = true;
                        }
                    }
                    zuschlagsinformation.Kostenstellen.Add(bkstnew);
                }
                // Otherwise a row with only empty texts would be appended, so it is left out.
                if (bEintrag)
                {
                    zuschlagBasisListe.Add(zuschlagsinformation);
                }
            }
            return zuschlagBasisListe;
        }

        /// <summary>
        /// BAB-Formel berechnen
        /// </summary>
        private double babFormelBerechnen(int formelNr, cConnection conn)
        {
            // A formula is a list of positions, each adding or subtracting the Saldo of one
            // account or one cost center between ZRVon and ZRBis.
            DataTable dtFormel = new DataTable();
            using (cCommand cmd = new cCommand("SELECT Operator, Konto, Kostenstelle FROM Formeln_Positionen WHERE FormelNr=@FormelNr", conn))
            {
                cmd.Parameters.Add(new cParameter("@FormelNr", formelNr));
                DbDataReader dr = cmd.ExecuteReader();
                dtFormel.Load(dr);
                dr.Close();
            }
            double wert = 0;
            foreach (DataRow row in dtFormel.Rows)
            {
                double bbetrag = 0;
                // An account position first needs the Kontonummer, which is read from the Konten
                // table through a separate connection.
                if (cHelper.VarToInt(row["Konto"]) != 0)
                {
                    String kontonummer=string.Empty;
                    // Opened and disposed per position, so a formula with five account positions
                    // opens five connections.
                    using (cConnection conn1 = new cConnection(Provider, Connectionstring))
                    {
                        conn1.Open();
                        using (cCommand cmd = new cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn1))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(row["Konto"])));
                            kontonummer = cHelper.VarToString(cmd.ExecuteScalar());
                        }
                    }
                    // Without a Kontonummer the account term stays 0.
                    if (!string.IsNullOrEmpty(kontonummer))
                    {
                        // Matched by account number text rather than by internal Nr, within the
                        // same expense type and date range as the other queries.
                        using (cCommand cmd = new cCommand("SELECT ([mySollVariabel]+[mySollFix])-([myHabenVariabel]+[myHabenFix]) AS Saldo FROM qry_bebuchte_Kostenstellen WHERE myKontonummer=@Kontonummer AND mySachkontoart=@Aufwandkonto AND (myBelegdatum>=@Startdatum and myBelegdatum<=@Enddatum)", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Kontonummer", kontonummer));
                            cmd.Parameters.Add(new cParameter("@Aufwandkonto", 4));
                            cmd.Parameters.Add(new cParameter("@Startdatum", ZRVon));
                            cmd.Parameters.Add(new cParameter("@Enddatum", ZRBis));
                            bbetrag = cHelper.VarToDbl(cmd.ExecuteScalar());
                        }
                    }
                }
                // Checked after the account term, so a position naming both replaces the account
                // Saldo with the cost center Saldo.
                if (cHelper.VarToInt(row["Kostenstelle"])!=0)
                {
                    using (cCommand cmd = new cCommand("SELECT ([mySollVariabel]+[mySollFix])-([myHabenVariabel]+[myHabenFix]) AS Saldo FROM qry_bebuchte_Kostenstellen WHERE myKostenstelleNr=@Kostenstelle AND mySachkontoart=@Aufwandkonto AND (myBelegdatum>=@Startdatum AND myBelegdatum<=@Enddatum)", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Kostenstelle", cHelper.VarToInt(row["Kostenstelle"])));
                        cmd.Parameters.Add(new cParameter("@Aufwandkonto", 4));
                        cmd.Parameters.Add(new cParameter("@Startdatum", ZRVon));
                        cmd.Parameters.Add(new cParameter("@Enddatum", ZRBis));
                        bbetrag= cHelper.VarToDbl(cmd.ExecuteScalar());
                    }
                }
                // Only an exact "-" subtracts; any other operator text adds. Each term is rounded
                // first, so +500.456 and -120 give 380.46.
                if (cHelper.VarToString(row["Operator"]).Equals("-"))
                {
                    wert -= cHelper.Round(bbetrag,2);
                }
                else
                {
                    wert += cHelper.Round(bbetrag,2);
                }
            }
            // With no positions the result is 0.
            return wert;
        }

        /// <summary>
        /// Das gespeicherte Verteilungsschluesselkonto für die Verteilungsgrundlage holen
        /// </summary>
        private string verteilungsgrundlageAusKontoErmitteln(int konto)
        {
            // Opens and disposes a connection on every call. The using blocks close it after the
            // value is returned.
            using (cConnection conn1 = new cConnection(Provider, Connectionstring))
            {
                conn1.Open();
                using (cCommand cmd = new cCommand("SELECT Verteilungsgrundlage FROM Konten WHERE Nr=@Nr", conn1))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", konto));
                    // Reads the Verteilungsgrundlage stored on the account in the accounting
                    // database and returns it as a string for the row.
                    return cHelper.VarToString(cmd.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// BAB
        /// </summary>
        public sealed class cBABData
        {
            /// <summary>
            /// Nr. des Kontos
            /// </summary>
            public int Nr { get; set; }
            
            /// <summary>
            /// Zeilentyp
            /// </summary>
            public enZeilentyp Zeilentyp { get; set; }

            /// <summary>
            /// Kostenstellenbezeichnung
            /// </summary>
            public string Bezeichnung { get; set; }

            /// <summary>
            /// Verteilungsgrundlage
            /// </summary>
            public string Verteilungsgrundlage{ get; set; }

            /// <summary>
            /// Der Gesamtbetrag
            /// </summary>
            /// <value>The gesamtbetrag.</value>
            public double Gesamtbetrag { get; set; }

            /// <summary>
            /// Kostenstellen
            /// </summary>
            public List<cBABKostenstellen> Kostenstellen { get; set; }

            /// <summary>
            /// Konstruktor
            /// </summary>
            public cBABData()
            {
                // Creating the list here means every new row can receive columns at once without a
                // null check.
                Kostenstellen = new List<cBABKostenstellen>();
            }
        }

        /// <summary>
        /// Kostenstelle
        /// </summary>
        public sealed class cBABKostenstellen
        {
            /// <summary>
            /// Nr der Kostenstelle
            /// </summary>
            public int KostenstelleNr { get; set; }

            /// <summary>
            /// Kostenstellenart
            /// </summary>
            public string KostenstellenArt { get; set; }

            /// <summary>
            /// Kostenstellenkürzel
            /// </summary>
            public string KostenstellenKuerzel { get; set; }

            /// <summary>
            /// Kostenstellenbezeichnung
            /// </summary>
            public string Kostenstellenbezeichnung { get; set; }

            /// <summary>
            /// Der Betrag
            /// </summary>
            public double Betrag { get; set; }

            /// <summary>
            /// Evtl. in der Kostenstelle hinterlegter Text
            /// </summary>
            public string Text { get; set; }
        }

        /// <summary>
        /// Cost type codes stored in myGemeinkostenart. Berechnen's first query uses 1 and 2 as
        /// literals, so these values must stay as they are.
        /// </summary>
        public enum ENUM_KORE_Gemeinkosten
        {
            KORE_Gemeinkosten_nicht_definiert = 0,
            KORE_Gemeinkosten_Kostenstelleneinzelkosten = 1,
            KORE_Gemeinkosten_Kostenstellengemeinkosten = 2,
            KORE_Gemeinkosten_KostenstellenKalkKosten = 3
        }

        /// <summary>
        /// Row kinds. The numeric order matters because Berechnen sorts rows by it, which puts
        /// Einzelkosten before Gemeinkosten.
        /// </summary>
        public enum enZeilentyp
        {
            Einzelkosten = 0,
            Gemeinkosten = 1,
            KalkKosten = 2,
            Umlagen = 3,
            SummeEinzelKosten = 4,
            SummeGemeinKosten = 5,
            SummeKalkKosten = 6,
            Zuschlagsbasis = 7,
            Zuschlagssatz = 8,
            Zuschlaginformation = 9
        }
    }
}
