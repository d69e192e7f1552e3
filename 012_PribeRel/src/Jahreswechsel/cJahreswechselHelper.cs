/*
 * Performs two year-end tasks on a bookkeeping database through the RalvaFen connection and
 * command wrappers. KontensaldenBerechnen recomputes the stored debit and credit totals of
 * accounts from the booking tables, sending each comparison through pruefeKontensaldo and each
 * correction through updateKontensaldo. The two Planwerte methods build twelve monthly plan values
 * per account from a year's bookings (debit sum minus credit sum per month) and save them as a
 * cSachkontoPlanwerte record. One variant works across two separate databases; the other works
 * inside one SQL Server database split by Mandant and Wirtschaftsjahr. The only state the methods
 * share is the ReportProgress event.
 */
using QuavoLix;
using RalvaFen;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace PribeRel.Jahreswechsel
{
    /// <summary>
    /// Holds no data of its own besides the ReportProgress event, so one instance can run any of
    /// the public methods in any order. Each method opens and disposes its own connections.
    /// </summary>
    public class cJahreswechselHelper
    {

        /// <summary>
        /// Raised once per account with a German status text, before that account is processed. The
        /// null check at each call site means running without a subscriber is allowed.
        /// </summary>
        public event ReportProgressDelegate ReportProgress;
        public delegate void ReportProgressDelegate(string text);

        /// <summary>
        /// Reads every account except revenue and expense accounts into memory, then makes six
        /// checks per account on one shared connection. Batch debit/credit are checked against
        /// Stapel_Buchungen. Regular debit/credit are checked against non-opening rows in
        /// Buchungen. Opening debit/credit are checked against opening rows (EBBuchung true). All
        /// sums are limited to bookings dated from einstellungvon to einstellungbis inclusive.
        /// </summary>
        public void KontensaldenBerechnen(cConnection.enProvider provider, string connectionstring, DateTime einstellungvon, DateTime einstellungbis)
        {
            try
            {
                using (cConnection conn = new cConnection(provider, connectionstring))
                {

                    conn.Open();

                    using (cCommand cmd = new cCommand("SELECT Nr, Kontonummer, Anfangssoll, Anfangssoll_2, Anfangshaben, Anfangshaben_2, Haben, Haben_2, Stapelbuchung_Haben, Stapelbuchung_Haben_2, Soll, Soll_2, Stapelbuchung_Soll, Stapelbuchung_Soll_2 FROM Konten WHERE Sachkontoart NOT IN (@Ertragskonto, @Aufwandskonto) ORDER BY Kontonummer", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Ertragskonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto));
                        cmd.Parameters.Add(new cParameter("@Aufwandskonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto));

                        // The rows are loaded into a DataTable and the reader is closed before the
                        // loop. This way the per-account SELECT and UPDATE commands below run on
                        // the same connection without an open reader still attached to it.
                        System.Data.Common.DbDataReader rdr = cmd.ExecuteReader();

                        System.Data.DataTable tblKonten = new System.Data.DataTable();

                        tblKonten.Load(rdr);
                        rdr.Close();

                        foreach (System.Data.DataRow row in tblKonten.Rows)
                        {

                            if (ReportProgress != null)
                                ReportProgress("Berechne Saldo für Konto " + cHelper.VarToString(row["Kontonummer"]));

                            // The two Stapel_Buchungen checks pass ebSaldo false, but
                            // pruefeKontensaldo adds the EBBuchung filter only for Buchungen.
                            // Batch sums therefore include every row in the date range.
                            pruefeKontensaldo(cHelper.VarToInt(row["Nr"]), "Sollkonto", "Sollbetrag", "Sollbetrag_2", "Stapel_Buchungen", cHelper.VarToDbl(row["Stapelbuchung_Soll"]), cHelper.VarToDbl(row["Stapelbuchung_Soll_2"]), conn, false, einstellungvon, einstellungbis);
                            pruefeKontensaldo(cHelper.VarToInt(row["Nr"]), "Habenkonto", "Habenbetrag", "Habenbetrag_2", "Stapel_Buchungen", cHelper.VarToDbl(row["Stapelbuchung_Haben"]), cHelper.VarToDbl(row["Stapelbuchung_Haben_2"]), conn, false, einstellungvon, einstellungbis);

                            pruefeKontensaldo(cHelper.VarToInt(row["Nr"]), "Sollkonto", "Sollbetrag", "Sollbetrag_2", "Buchungen", cHelper.VarToDbl(row["Soll"]), cHelper.VarToDbl(row["Soll_2"]), conn, false, einstellungvon, einstellungbis);
                            pruefeKontensaldo(cHelper.VarToInt(row["Nr"]), "Habenkonto", "Habenbetrag", "Habenbetrag_2", "Buchungen", cHelper.VarToDbl(row["Haben"]), cHelper.VarToDbl(row["Haben_2"]), conn, false, einstellungvon, einstellungbis);

                            // For the opening-balance pair, pruefeKontensaldo compares and updates
                            // only the first amount. Anfangssoll_2 and Anfangshaben_2 are read and
                            // passed in, but never checked.
                            pruefeKontensaldo(cHelper.VarToInt(row["Nr"]), "Sollkonto", "Sollbetrag", "Sollbetrag_2", "Buchungen", cHelper.VarToDbl(row["Anfangssoll"]), cHelper.VarToDbl(row["Anfangssoll_2"]), conn, true, einstellungvon, einstellungbis);
                            pruefeKontensaldo(cHelper.VarToInt(row["Nr"]), "Habenkonto", "Habenbetrag", "Habenbetrag_2", "Buchungen", cHelper.VarToDbl(row["Anfangshaben"]), cHelper.VarToDbl(row["Anfangshaben_2"]), conn, true, einstellungvon, einstellungbis);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether in the account query or in any single account's check or
                // update, ends the whole run. The original exception is kept as the inner
                // exception. Updates already executed for earlier accounts are not undone here.
                throw new Exception("Fehler beim Berechnen der Kontensalden - " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Sums feld and feld_2 over the rows of tabelle whose kontenfeld equals kontonr and whose
        /// Belegdatum lies in the range. It compares the sums with the stored values buchungswert
        /// and buchungswert_2. Where they differ, it writes the summed value back to the matching
        /// Konten column. The table and column names are put directly into the SQL text; the
        /// callers in this class pass only fixed literals.
        /// </summary>
        private void pruefeKontensaldo(int kontonr, string kontenfeld, string feld, string feld_2, string tabelle, double buchungswert, double buchungswert_2, cConnection conn, bool ebSaldo, DateTime einstellungvon, DateTime einstellungbis)
        {

            double wert_nativ = 0;
            double wert_fremd = 0;

            // Example for the regular debit check: SELECT SUM(Sollbetrag), SUM(Sollbetrag_2) FROM
            // Buchungen WHERE Sollkonto=@Konto AND (Belegdatum>=@Startdatum AND
            // Belegdatum<=@Enddatum) AND EBBuchung=@EBBuchung.
            StringBuilder com = new StringBuilder();
            com.Append("SELECT SUM(");
            com.Append(feld);
            com.Append("), SUM(");
            com.Append(feld_2);
            com.Append(") FROM ");
            com.Append(tabelle);

            com.Append(" WHERE ");
            com.Append(kontenfeld);
            com.Append("=@Konto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)");

            // Only Buchungen is filtered on EBBuchung, which keeps opening bookings apart from
            // regular ones. Stapel_Buchungen gets no such filter, and no @EBBuchung parameter is
            // added for it.
            if (tabelle.Equals("Buchungen"))
            {
                com.Append(" AND EBBuchung=@EBBuchung");
            }

            using (cCommand cmd = new cCommand(com.ToString(), conn))
            {

                cmd.Parameters.Add(new cParameter("@Konto", kontonr));
                cmd.Parameters.Add(new cParameter("@Startdatum", einstellungvon));
                cmd.Parameters.Add(new cParameter("@Enddatum", einstellungbis));

                if (tabelle.Equals("Buchungen"))
                {
                    cmd.Parameters.Add(new cParameter("@EBBuchung", ebSaldo));
                }

                System.Data.Common.DbDataReader rdr = cmd.ExecuteReader();

                // An aggregate query without GROUP BY returns exactly one row, even when no
                // booking matches. In that case SUM yields NULL, which is handed to
                // cHelper.VarToDbl as it is.
                if (rdr.HasRows)
                {
                    rdr.Read();
                    wert_nativ = cHelper.VarToDbl(rdr[0]);
                    wert_fremd = cHelper.VarToDbl(rdr[1]);
                }
                rdr.Close();

                // The difference is rounded to two decimals, so tiny floating-point deviations do
                // not trigger a write. Example: stored 100.00 against a sum of 100.004 rounds to
                // 0.00 and is left alone. Against a sum of 100.01 the difference is 0.01, so Soll
                // is set to 100.01. The value written is the unrounded sum.
                if (cHelper.Round(wert_nativ - buchungswert, 2) != 0)
                {

                    string kontenfeldwert = string.Empty;

                    // The target column follows from three inputs. An opening check writes
                    // Anfangssoll or Anfangshaben. Otherwise, a debit field writes Soll or
                    // Stapelbuchung_Soll, and a credit field writes Haben or Stapelbuchung_Haben,
                    // depending on the table. A feld other than "Sollbetrag" is treated as the
                    // credit side.
                    if (!ebSaldo)
                    {
                        if (feld.Equals("Sollbetrag"))
                        {
                            if (tabelle.Equals("Buchungen"))
                            {
                                kontenfeldwert = "Soll";
                            }
                            else
                            {
                                kontenfeldwert = "Stapelbuchung_Soll";
                            }
                        }
                        else
                        {
                            if (tabelle.Equals("Buchungen"))
                            {
                                kontenfeldwert = "Haben";
                            }
                            else
                            {
                                kontenfeldwert = "Stapelbuchung_Haben";
                            }
                        }
                    }
                    else
                    {
                        if (feld.Equals("Sollbetrag"))
                        {
                            kontenfeldwert = "Anfangssoll";
                        }
                        else
                        {
                            kontenfeldwert = "Anfangshaben";
                        }
                    }

                    updateKontensaldo(kontonr, kontenfeldwert, wert_nativ, conn);
                }


                // The second amount is compared only outside the opening check. Its column name is
                // picked the same way as above, but from feld_2 and with the _2 suffix.
                if (!ebSaldo && cHelper.Round(wert_fremd - buchungswert_2, 2) != 0)
                {

                    string kontenfeldwert = string.Empty;

                    if (feld_2.Equals("Sollbetrag_2"))
                    {
                        if (tabelle.Equals("Buchungen"))
                        {
                            kontenfeldwert = "Soll_2";
                        }
                        else
                        {
                            kontenfeldwert = "Stapelbuchung_Soll_2";
                        }
                    }
                    else
                    {
                        if (tabelle.Equals("Buchungen"))
                        {
                            kontenfeldwert = "Haben_2";
                        }
                        else
                        {
                            kontenfeldwert = "Stapelbuchung_Haben_2";
                        }
                    }

                    updateKontensaldo(kontonr, kontenfeldwert, wert_fremd, conn);

                }

            }

        }

        /// <summary>
        /// Overwrites one column of one Konten row, chosen by Nr. The column name is put directly
        /// into the SQL text, while the value and the key are passed as parameters. This method
        /// only receives the fixed names chosen in pruefeKontensaldo.
        /// </summary>
        private void updateKontensaldo(int kontonr, string feld, double wert, cConnection conn)
        {

            using (cCommand cmd = new cCommand("UPDATE Konten SET " + feld + "=@feldWert WHERE Nr=@Nr", conn))
            {
                cmd.Parameters.Add(new cParameter("@feldWert", wert));
                cmd.Parameters.Add(new cParameter("@Nr", kontonr));
                cmd.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Copies plan values from a previous-year database into the current one. Accounts come
        /// from the previous year, excluding debtor and creditor accounts and accounts whose Haben
        /// and Soll are both zero. Twelve monthly balances are computed from the previous year's
        /// bookings, and one cSachkontoPlanwerte record per account is saved in the current
        /// database. Failures of opening the connections or of reading the account list propagate
        /// to the caller.
        /// </summary>
        public void PlanwerteUebernehmen(string vorjahresdatenbank, string aktuelledatenbank, cConnection.enProvider provider, DateTime einstellungVon, StringBuilder protokolltext)
        {

            System.Data.DataTable tblKonten = new System.Data.DataTable();

            using (RalvaFen.cConnection aktuell = new RalvaFen.cConnection(provider, aktuelledatenbank))
            {

                aktuell.Open();

                using (RalvaFen.cConnection vorjahr = new RalvaFen.cConnection(provider, vorjahresdatenbank))
                {

                    vorjahr.Open();

                    using (RalvaFen.cCommand cmd = new RalvaFen.cCommand("SELECT Nr, Kontonummer, Sachkontoart, Haben, Soll FROM Konten WHERE Sachkontoart NOT IN (@Debitorenkonto, @Kreditorenkonto) AND (Haben<>0 OR Soll<>0)", vorjahr))
                    {

                        cmd.Parameters.Add(new RalvaFen.cParameter("@Debitorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Kreditorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));

                        System.Data.Common.DbDataReader rdr = cmd.ExecuteReader();
                        tblKonten.Load(rdr);
                        rdr.Close();

                    }

                    foreach (System.Data.DataRow konto in tblKonten.Rows)
                    {

                        // Each account is handled in its own try block. One failing account adds a
                        // line to protokolltext and the loop goes on with the next account.
                        try
                        {

                            if (ReportProgress != null)
                                ReportProgress("Planwerte übernehmen für Konto " + cHelper.VarToString(konto["Kontonummer"]));

                            // Each period starts on von and ends on the last day of von's month.
                            // Example: einstellungVon 1 Jan gives 1–31 Jan, then 1–28 Feb (29 in a
                            // leap year), and so on up to 1–31 Dec. AddMonths keeps the day of
                            // month where the target month allows it.
                            DateTime von = einstellungVon;
                            DateTime bis = new DateTime(einstellungVon.Year, einstellungVon.Month, DateTime.DaysInMonth(einstellungVon.Year, einstellungVon.Month));

                            double[] monatsplanwerte = new double[12];

                            double planwert_gesamt = 0;

                            for (int i = 0; i < 12; i++)
                            {

                                // Monthly values are computed from the previous-year connection,
                                // using that database's Nr. The total is rounded after each
                                // addition so the sign test below works on a two-decimal value.
                                monatsplanwerte[i] = kontenSaldoPlanwertErmitteln(von, bis, cHelper.VarToInt(konto["Nr"]), vorjahr);
                                planwert_gesamt = cHelper.Round(planwert_gesamt + monatsplanwerte[i], 2);

                                von = von.AddMonths(1);
                                bis = new DateTime(von.Year, von.Month, DateTime.DaysInMonth(von.Year, von.Month));

                            }

                            // The plan-value record is bound to the current database's connection
                            // string and provider, not to the previous year's.
                            cSachkontoPlanwerte planwert = new cSachkontoPlanwerte(aktuell.Connection.ConnectionString, provider);

                            int kontoid = 0;

                            // The account is matched across the two databases by Kontonummer, not
                            // by Nr. An account missing in the current database gives kontoid 0
                            // and is skipped without a log entry.
                            using (cCommand upd = new cCommand("SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer", aktuell))
                            {

                                upd.Parameters.Add(new cParameter("@Kontonummer", QuavoLix.cHelper.VarToString(konto["Kontonummer"])));
                                kontoid = cHelper.VarToInt(upd.ExecuteScalar());

                            }

                            if (kontoid != 0)
                            {

                                // A total of zero or more marks the record as debit amounts. A
                                // negative total marks it as credit, and each monthly value is
                                // negated. Example: monthly values summing to -1200 give
                                // Sollbetraege false, and a month of -100 is stored as 100. A
                                // month with the opposite sign, say +50, is stored as -50.
                                if (planwert_gesamt < 0)
                                {
                                    planwert.Sollbetraege = false;
                                }
                                else
                                {
                                    planwert.Sollbetraege = true;
                                }

                                planwert.Konto = kontoid;

                                if (planwert.Sollbetraege)
                                {

                                    planwert.Planwert_1 = monatsplanwerte[0];
                                    planwert.Planwert_2 = monatsplanwerte[1];
                                    planwert.Planwert_3 = monatsplanwerte[2];
                                    planwert.Planwert_4 = monatsplanwerte[3];
                                    planwert.Planwert_5 = monatsplanwerte[4];
                                    planwert.Planwert_6 = monatsplanwerte[5];
                                    planwert.Planwert_7 = monatsplanwerte[6];
                                    planwert.Planwert_8 = monatsplanwerte[7];
                                    planwert.Planwert_9 = monatsplanwerte[8];
                                    planwert.Planwert_10 = monatsplanwerte[9];
                                    planwert.Planwert_11 = monatsplanwerte[10];
                                    planwert.Planwert_12 = monatsplanwerte[11];
                                }
                                else
                                {
                                    planwert.Planwert_1 = monatsplanwerte[0] * -1;
                                    planwert.Planwert_2 = monatsplanwerte[1] * -1;
                                    planwert.Planwert_3 = monatsplanwerte[2] * -1;
                                    planwert.Planwert_4 = monatsplanwerte[3] * -1;
                                    planwert.Planwert_5 = monatsplanwerte[4] * -1;
                                    planwert.Planwert_6 = monatsplanwerte[5] * -1;
                                    planwert.Planwert_7 = monatsplanwerte[6] * -1;
                                    planwert.Planwert_8 = monatsplanwerte[7] * -1;
                                    planwert.Planwert_9 = monatsplanwerte[8] * -1;
                                    planwert.Planwert_10 = monatsplanwerte[9] * -1;
                                    planwert.Planwert_11 = monatsplanwerte[10] * -1;
                                    planwert.Planwert_12 = monatsplanwerte[11] * -1;
                                }

                                // Saved through the current-database connection that is already
                                // open. The two extra arguments are passed as null.
                                planwert.SaveToDB(aktuell, null, null);

                            }

                        }
                        catch (Exception ex)
                        {
                            // Entries are appended with a line break. protokolltext gathers all
                            // per-account failures for the caller; the method itself does not
                            // raise them.
                            protokolltext.Append("Fehler bei der Übernahme des Planwerts für das Konto " + cHelper.VarToString(konto["Kontonummer"]) + ", Fehler: " + ex.Message);
                            protokolltext.Append(Environment.NewLine);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Returns the net debit balance of one account for one period: the sum of Sollbetrag where
        /// it is the debit account, minus the sum of Habenbetrag where it is the credit account.
        /// Opening bookings are excluded, and the result is rounded to two decimals. Example:
        /// debits 500.00 and credits 120.50 return 379.50.
        /// </summary>
        private double kontenSaldoPlanwertErmitteln(DateTime von, DateTime bis, int kontonr, cConnection conn)
        {

            double mysumsoll = 0;
            double mysumhaben = 0;

            // Both sums use the same inclusive date range. A booking dated exactly on bis is
            // counted, and so is one on von.
            using (cCommand cmd = new cCommand("SELECT SUM(Sollbetrag) AS mySumSoll FROM Buchungen WHERE Sollkonto=@Sollkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND EBBuchung=@EBBuchung", conn))
            {

                cmd.Parameters.Add(new RalvaFen.cParameter("@Sollkonto", kontonr));
                cmd.Parameters.Add(new RalvaFen.cParameter("@Startdatum", von));
                cmd.Parameters.Add(new RalvaFen.cParameter("@Enddatum", bis));
                cmd.Parameters.Add(new RalvaFen.cParameter("@EBBuchung", false));
                mysumsoll = cHelper.VarToDbl(cmd.ExecuteScalar());

            }

            using (cCommand cmd = new cCommand("SELECT SUM(Habenbetrag) AS mySumHaben FROM Buchungen WHERE Habenkonto=@Habenkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND EBBuchung=@EBBuchung", conn))
            {

                cmd.Parameters.Add(new RalvaFen.cParameter("@Habenkonto", kontonr));
                cmd.Parameters.Add(new RalvaFen.cParameter("@Startdatum", von));
                cmd.Parameters.Add(new RalvaFen.cParameter("@Enddatum", bis));
                cmd.Parameters.Add(new RalvaFen.cParameter("@EBBuchung", false));

                mysumhaben = cHelper.VarToDbl(cmd.ExecuteScalar());
            }

            return cHelper.Round(mysumsoll - mysumhaben, 2);

        }


        /// <summary>
        /// Single-database variant for SQL Server. Accounts and their Haben/Soll figures come from
        /// Kontensalden joined to Konten for the given mandant and the old fiscal year. The plan
        /// values are saved under the same account Nr with Wirtschaftsjahr set to the new year.
        /// Bookings are picked only by mandant and date range, so einstellungVon decides which
        /// twelve months feed the plan.
        /// </summary>
        public void PlanwerteUebernehmenSQLServer(string connectionstring, DateTime einstellungVon, int wirtschaftsjahrAlt, int wirtschaftsjahrNeu, int mandant, StringBuilder protokolltext)
        {

            System.Data.DataTable tblKonten = new System.Data.DataTable();

            using (RalvaFen.cConnection conn = new RalvaFen.cConnection(cConnection.enProvider.SQLServer, connectionstring))
            {
                conn.Open();

                // The join restricts the list to accounts that have a Kontensalden row for
                // wirtschaftsjahrAlt and this mandant. The rows are ordered by account number, so
                // progress messages appear in that order.
                using (RalvaFen.cCommand cmd = new RalvaFen.cCommand("SELECT Konten.Nr, Kontonummer, Sachkontoart, Haben, Soll FROM Kontensalden INNER JOIN Konten ON Kontensalden.KontoNr = Konten.Nr WHERE Sachkontoart NOT IN (@Debitorenkonto, @Kreditorenkonto) AND (Haben<>0 OR Soll<>0) AND Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr ORDER BY Konten.Kontonummer", conn))
                {

                    cmd.Parameters.Add(new RalvaFen.cParameter("@Debitorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
                    cmd.Parameters.Add(new RalvaFen.cParameter("@Kreditorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                    cmd.Parameters.Add(new RalvaFen.cParameter("@Mandant", mandant));
                    cmd.Parameters.Add(new RalvaFen.cParameter("@Wirtschaftsjahr", wirtschaftsjahrAlt));

                    System.Data.Common.DbDataReader rdr = cmd.ExecuteReader();
                    tblKonten.Load(rdr);
                    rdr.Close();
                }

                foreach (System.Data.DataRow konto in tblKonten.Rows)
                {

                    try
                    {

                        if (ReportProgress != null)
                            ReportProgress("Planwerte übernehmen für Konto " + cHelper.VarToString(konto["Kontonummer"]));

                        double[] monatsplanwerte = new double[12];

                        double planwert_gesamt = 0;

                        DateTime von = einstellungVon;
                        DateTime bis = new DateTime(einstellungVon.Year, einstellungVon.Month, DateTime.DaysInMonth(einstellungVon.Year, einstellungVon.Month));

                        // The month windows are built as in PlanwerteUebernehmen: from von to the
                        // end of von's month, twelve times. Each monthly query is also filtered by
                        // mandant.
                        for (int i = 0; i < 12; i++)
                        {

                            monatsplanwerte[i] = kontenSaldoPlanwerteErmittelnSQLServer(mandant, von, bis, cHelper.VarToInt(konto["Nr"]), conn);
                            planwert_gesamt = cHelper.Round(planwert_gesamt + monatsplanwerte[i], 2);

                            von = von.AddMonths(1);
                            bis = new DateTime(von.Year, von.Month, DateTime.DaysInMonth(von.Year, von.Month));

                        }

                        // Both the reads and the save happen in one database. No Kontonummer
                        // lookup is needed, and konto["Nr"] is used directly as the account.
                        cSachkontoPlanwerte planwert = new cSachkontoPlanwerte(connectionstring, cConnection.enProvider.SQLServer);

                        if (planwert_gesamt < 0)
                        {
                            planwert.Sollbetraege = false;
                        }
                        else
                        {
                            planwert.Sollbetraege = true;
                        }

                        // Wirtschaftsjahr is set only in this variant. The two-database variant
                        // leaves it as cSachkontoPlanwerte sets it.
                        planwert.Konto = cHelper.VarToInt(konto["Nr"]);
                        planwert.Wirtschaftsjahr = wirtschaftsjahrNeu;

                        if (planwert.Sollbetraege)
                        {

                            planwert.Planwert_1 = monatsplanwerte[0];
                            planwert.Planwert_2 = monatsplanwerte[1];
                            planwert.Planwert_3 = monatsplanwerte[2];
                            planwert.Planwert_4 = monatsplanwerte[3];
                            planwert.Planwert_5 = monatsplanwerte[4];
                            planwert.Planwert_6 = monatsplanwerte[5];
                            planwert.Planwert_7 = monatsplanwerte[6];
                            planwert.Planwert_8 = monatsplanwerte[7];
                            planwert.Planwert_9 = monatsplanwerte[8];
                            planwert.Planwert_10 = monatsplanwerte[9];
                            planwert.Planwert_11 = monatsplanwerte[10];
                            planwert.Planwert_12 = monatsplanwerte[11];
                        }
                        else
                        {
                            planwert.Planwert_1 = monatsplanwerte[0] * -1;
                            planwert.Planwert_2 = monatsplanwerte[1] * -1;
                            planwert.Planwert_3 = monatsplanwerte[2] * -1;
                            planwert.Planwert_4 = monatsplanwerte[3] * -1;
                            planwert.Planwert_5 = monatsplanwerte[4] * -1;
                            planwert.Planwert_6 = monatsplanwerte[5] * -1;
                            planwert.Planwert_7 = monatsplanwerte[6] * -1;
                            planwert.Planwert_8 = monatsplanwerte[7] * -1;
                            planwert.Planwert_9 = monatsplanwerte[8] * -1;
                            planwert.Planwert_10 = monatsplanwerte[9] * -1;
                            planwert.Planwert_11 = monatsplanwerte[10] * -1;
                            planwert.Planwert_12 = monatsplanwerte[11] * -1;
                        }

                        planwert.SaveToDB(conn, null, null);

                    }
                    catch (Exception ex)
                    {
                        protokolltext.Append("Fehler bei der Übernahme des Planwerts für das Konto " + cHelper.VarToString(konto["Kontonummer"]) + ", Fehler: " + ex.Message);
                        protokolltext.Append(Environment.NewLine);
                    }

                }

            }

        }

        /// <summary>
        /// Same net debit balance as kontenSaldoPlanwertErmitteln (non-opening debits minus
        /// credits, rounded to two decimals), but each sum is limited to bookings of the given
        /// mandant.
        /// </summary>
        private double kontenSaldoPlanwerteErmittelnSQLServer(int mandant, DateTime von, DateTime bis, int kontonr, cConnection conn)
        {

            double mysumsoll = 0;
            double mysumhaben = 0;

            using (cCommand cmd = new cCommand("SELECT SUM(Sollbetrag) AS mySumSoll FROM Buchungen WHERE Sollkonto=@Sollkonto AND Mandant=@Mandant AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND EBBuchung=@EBBuchung", conn))
            {

                cmd.Parameters.Add(new RalvaFen.cParameter("@Sollkonto", kontonr));
                cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                cmd.Parameters.Add(new RalvaFen.cParameter("@Startdatum", von));
                cmd.Parameters.Add(new RalvaFen.cParameter("@Enddatum", bis));
                cmd.Parameters.Add(new RalvaFen.cParameter("@EBBuchung", false));
                mysumsoll = cHelper.VarToDbl(cmd.ExecuteScalar());
            }

            using (cCommand cmd = new cCommand("SELECT SUM(Habenbetrag) AS mySumHaben FROM Buchungen WHERE Habenkonto=@Habenkonto AND Mandant=@Mandant AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND EBBuchung=@EBBuchung", conn))
            {

                cmd.Parameters.Add(new RalvaFen.cParameter("@Habenkonto", kontonr));
                cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                cmd.Parameters.Add(new RalvaFen.cParameter("@Startdatum", von));
                cmd.Parameters.Add(new RalvaFen.cParameter("@Enddatum", bis));
                cmd.Parameters.Add(new RalvaFen.cParameter("@EBBuchung", false));

                mysumhaben = cHelper.VarToDbl(cmd.ExecuteScalar());

            }

            // Example: debit sum 0 (no matching rows) and credit sum 80.25 give -80.25. A negative
            // result for most months can make the yearly total negative and switch the record to
            // credit amounts.
            return cHelper.Round(mysumsoll - mysumhaben, 2);

        }

    }
}
