/*
 * Computes a levy (the Umlage values) per month or per quarter of a calendar year from the booking
 * tables of an Access or SQL Server accounting database. BerechneKammerumlage walks the twelve
 * months and opens a database for each one. It fills one cKU1Detail per month from four query
 * helpers: net revenue, deductible input tax, input tax on marked fixed-asset accounts, and VAT on
 * own-consumption accounts. A second pass turns running totals into a monthly Umlage using the
 * rate, limit and threshold properties, which must be set before the call. The result is either
 * the monthly list or four quarter rows with booking date, number and text filled in, and
 * BerechneKammerumlageAsync runs the same work on a thread-pool thread.
 */
using QuavoLix;
using RalvaFen;
using static PribeRel.SMST_Win1AFiBu;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace PribeRel.Kammerumlage
{
    /// <summary>
    /// Holds no cached results: besides the settings below it keeps no state, so every call
    /// re-queries all twelve months.
    /// </summary>
    public sealed class cKammerumlageAktion
    {
        /// <summary>
        /// Rate in percent: amounts are divided by 100 and multiplied by it, so with 0.4 a net
        /// input tax of 1,000.00 gives 4.00.
        /// </summary>
        public double Umlagesatz { get; set; }
        /// <summary>
        /// Compared with the whole year's net revenue; only a strictly larger revenue produces an
        /// Umlage, otherwise every month gets 0.
        /// </summary>
        public double Umsatzgrenze { get; set; }
        /// <summary>
        /// Used only for years after 2018: the part of the cumulative input tax above this value is
        /// charged at ReduzierterSatz1 instead of Umlagesatz.
        /// </summary>
        public double Schwellenwert1 { get; set; }
        /// <summary>
        /// Percent rate, applied the same way as Umlagesatz, to the input tax that lies above
        /// Schwellenwert1.
        /// </summary>
        public double ReduzierterSatz1 { get; set; }

        /// <summary>
        /// Read only when Provider is Access, as the base from which the database for each month's
        /// start date is chosen.
        /// </summary>
        public SMSDatenbank Programmdatenbank { get; set; }
        /// <summary>
        /// Decides how the database is opened per month and the SQL dialect: Access gets FALSE/TRUE
        /// literals and ISNULL(), SQL Server gets an extra Mandant filter on most queries.
        /// </summary>
        public cConnection.enProvider Provider { get; set; }
        /// <summary>
        /// Passed unchanged to AktuelleDBVorbereiten for every provider other than Access.
        /// </summary>
        public string Connectionstring { get; set; }
        public int Mandant { get; set; }
        public int? Wirtschaftsjahr { get; set; }

        /// <summary>
        /// When true, vorsteuerErmitteln also reads the account whose Nr equals
        /// IstversteuerungVStNichtfaellig and uses a special filter for bookings on it that have no
        /// counter account.
        /// </summary>
        private bool Istversteuerung { get; set; }
        /// <summary>
        /// Account number compared with each selected Konten row's Nr; only read when
        /// Istversteuerung is true.
        /// </summary>
        private int IstversteuerungVStNichtfaellig { get; set; }

        /// <summary>
        /// Wraps the synchronous calculation in Task.Run so a caller can await it off the calling
        /// thread; exceptions surface at the await, and the instance properties are read from the
        /// worker thread while it runs.
        /// </summary>
        public async Task<List<cKU1Detail>> BerechneKammerumlageAsync(int jahr, bool ausdruck = false)
        {
            return await Task.Run( () =>
            {
                return BerechneKammerumlage(jahr, ausdruck);
            });
        }

        /// <summary>
        /// Returns either the monthly rows (ausdruck true) or exactly four quarter rows; each
        /// month's Umlage depends on all earlier months because it is computed from running totals.
        /// </summary>
        public List<cKU1Detail> BerechneKammerumlage(int jahr, bool ausdruck = false)
        {
            // Quarter rows, filled only on the non-print path.
            List<cKU1Detail> kU1Details = new List<cKU1Detail>();

            // Filled in month order 1 to 12; the Umlage pass below relies on that order for its
            // running totals.
            List<cKU1Detail> kU1DetailsMonate = new List<cKU1Detail>();
            for (int m = 1; m <= 12; m++)
            {
                // Inclusive range from the first to the last day of month m; for m = 2 in 2024,
                // DaysInMonth gives 29, so the range ends on 29 February.
                DateTime von = new DateTime(jahr, m, 1);
                DateTime bis = new DateTime(jahr, m, DateTime.DaysInMonth(jahr, m));
                SMSDatenbank db = null;
                // Access picks a database by date, so different months can read different
                // databases.
                if (Provider == cConnection.enProvider.Access)
                {
                    db = SMSDatenbank.ErmittleDatenbankZuDatum(Programmdatenbank, Provider, von, false);
                }
                else
                {
                    // Other providers get the same arguments for every month: connection string,
                    // Mandant and Wirtschaftsjahr.
                    db = SMSDatenbank.AktuelleDBVorbereiten(Connectionstring, Connectionstring, Provider, Mandant, Wirtschaftsjahr, true);
                }
                // A month without a database gets no row at all, so it is missing from the running
                // totals and adds nothing to its quarter.
                if (db != null)
                {
                    cKU1Detail kU1Detail = new cKU1Detail();
                    kU1Detail.Monat = m;
                    kU1Detail.Jahr = von.Year;
                    // Stored so the quarter loop can group months by this value.
                    kU1Detail.Quartal = cDateFunctions.QuartalZuDatum(von);
                    // Revenue is used only for the yearly limit check, not in the levy amount
                    // itself.
                    kU1Detail.Umsatz = umsatzErmitteln(von, bis, db);
                    kU1Detail.Vorsteuer = vorsteuerErmitteln(von, bis, db);
                    // Besides returning the fixed-asset input tax, this call appends each matching
                    // booking to kU1Detail.VStAnlagebuchungen, which the quarter rows copy later.
                    kU1Detail.VorsteuerAnlagevermoegen = vstInvestitionenErmitteln(von, bis, db, ref kU1Detail);
                    kU1Detail.Eigenverbrauch = eigenverbrauchErmitteln(von, bis, db);
                    kU1DetailsMonate.Add(kU1Detail);

                }
            }

            // The first three are running totals over the months processed so far; umsatz1 instead
            // holds the whole year.
            double vstumsatzsteuer1 = 0, vststeuerteilverzicht1 = 0, eigenverbrauch1 = 0;
            double umsatz1 = 0;
            // The limit is checked against the whole year's revenue, so this total must be
            // complete before any month's Umlage is decided.
            foreach (cKU1Detail item in kU1DetailsMonate)
            {
                umsatz1 = cHelper.Round(umsatz1 + item.Umsatz, 2);
            }

            // The three totals grow month by month, so month 3 sees the sums of months 1 to 3.
            foreach (cKU1Detail item in kU1DetailsMonate)
            {
                vstumsatzsteuer1 = cHelper.Round(vstumsatzsteuer1 + item.Vorsteuer, 2);
                vststeuerteilverzicht1 = cHelper.Round(vststeuerteilverzicht1 + item.VorsteuerAnlagevermoegen, 2);
                eigenverbrauch1 = cHelper.Round(eigenverbrauch1 + item.Eigenverbrauch, 2);
              

             
                // For 2018 and earlier each month's Umlage is the cumulative input tax to date
                // times Umlagesatz percent, without threshold or deductions; cumulative 2,500.00
                // at 0.4 gives 10.00.
                if (jahr <= 2018)
                {
                    if (umsatz1 > Umsatzgrenze)
                        item.Umlage = cHelper.Round(vstumsatzsteuer1 / 100 * Umlagesatz, 2);
                    else
                        item.Umlage = 0;
                }
                else
                {

                    // From 2019 the threshold rules apply, still only when the year's revenue
                    // exceeds Umsatzgrenze.
                    if (umsatz1 > Umsatzgrenze)
                    {
                        // The running input-tax total is reduced by the running fixed-asset and
                        // own-consumption totals, and the reduced value stays in vstumsatzsteuer1,
                        // so the next month adds its Vorsteuer to this reduced figure.
                        vstumsatzsteuer1 = cHelper.Round(vstumsatzsteuer1 - vststeuerteilverzicht1 - eigenverbrauch1, 2);
                        // At or below the threshold the month's own net input tax (Vorsteuer minus
                        // fixed-asset input tax minus own-consumption VAT) is charged at
                        // Umlagesatz. A month whose Vorsteuer is zero or negative meets neither
                        // this nor the next condition and its Umlage is not assigned.
                        if (vstumsatzsteuer1 <= Schwellenwert1 && item.Vorsteuer > 0)
                        {
                            item.Umlage = cHelper.Round((item.Vorsteuer - item.VorsteuerAnlagevermoegen - item.Eigenverbrauch) / 100 * Umlagesatz, 2);
                        }
                        if (vstumsatzsteuer1 > Schwellenwert1 && item.Vorsteuer > 0)
                        {
                            double zwischenBetrag = 0, gesamtbetrag = 0;
                            // vorsteuer1 is the part of the cumulative total that lies above the
                            // threshold.
                            double vorsteuer1 = cHelper.Round(vstumsatzsteuer1 - Schwellenwert1, 2);
                            // If this month's Vorsteuer exceeds that part, the month crosses the
                            // threshold and is split: threshold 3,000, cumulative 3,500 and month
                            // 800 give 500 at ReduzierterSatz1 and 300 at Umlagesatz, which with
                            // 0.3 and 0.4 is 1.50 + 1.20 = 2.70.
                            if (item.Vorsteuer > vorsteuer1)
                            {
                                double zwischenBetrag1 = cHelper.Round(vorsteuer1 / 100 * ReduzierterSatz1, 2);
                                double zwischenbetrag2 = cHelper.Round((item.Vorsteuer - vorsteuer1) / 100 * Umlagesatz, 2);
                                zwischenBetrag = cHelper.Round(zwischenBetrag1 + zwischenbetrag2, 2);
                            }
                            else
                            {
                                // The whole month lies above the threshold, so its net input tax
                                // is charged only at ReduzierterSatz1.
                                zwischenBetrag = cHelper.Round((item.Vorsteuer - item.VorsteuerAnlagevermoegen - item.Eigenverbrauch) / 100 * ReduzierterSatz1, 2);
                            }
                            gesamtbetrag = zwischenBetrag;
                            item.Umlage = gesamtbetrag;
                        }
                    }
                    else
                        item.Umlage = 0;
                }
            }

            // The print path stops here; its monthly rows carry the Umlage but are not given
            // Belegdatum, Belegnummer or Buchungstext here.
            if (ausdruck)
            {
                return kU1DetailsMonate;
            }

            // Always produces four rows, even when no month falls into a quarter; such a row gets
            // only Quartal and Jahr set.
            for (int quartal = 1; quartal <= 4; quartal++)
            {
                cKU1Detail kU1Quartal = new cKU1Detail();
                // Deferred LINQ filter that matches only months whose Quartal equals the loop
                // value.
                IEnumerable<cKU1Detail> kU1Details2 = kU1DetailsMonate.Where(x => x.Quartal == quartal);

                kU1Quartal.Quartal = quartal;
                kU1Quartal.Jahr = jahr;
                foreach (cKU1Detail item in kU1Details2)
                {
                    // Each monthly value is rounded to two places before it is added; the quarter
                    // sums are not rounded again.
                    kU1Quartal.Umsatz += cHelper.Round(item.Umsatz, 2);
                    kU1Quartal.Vorsteuer += cHelper.Round(item.Vorsteuer, 2);
                    kU1Quartal.VorsteuerAnlagevermoegen += cHelper.Round(item.VorsteuerAnlagevermoegen, 2);
                    kU1Quartal.Umlage += cHelper.Round(item.Umlage, 2);
                    kU1Quartal.Eigenverbrauch += cHelper.Round(item.Eigenverbrauch, 2);

                    // Gathers the fixed-asset bookings of all months in the quarter into the
                    // quarter row.
                    kU1Quartal.VStAnlagebuchungen.AddRange(item.VStAnlagebuchungen);

                    // Set on every pass, so the last month of the quarter decides it;
                    // LetzterTagDesQuartals gives the quarter end for that month.
                    kU1Quartal.Belegdatum = cDateFunctions.LetzterTagDesQuartals(item.Jahr, item.Monat).Value;
                    // Gives, for example, "2/4" for the second quarter.
                    kU1Quartal.Belegnummer = $"{item.Quartal}/4";
                    kU1Quartal.Buchungstext = $"Kammerumlage {quartal}. Quartal";
                }

                // Added even if the quarter had no months.
                kU1Details.Add(kU1Quartal);
            }

            return kU1Details;
        }

        /// <summary>
        /// Net revenue for the range: credits on revenue accounts minus debits on revenue accounts,
        /// leaving out accounts flagged as own consumption and opening-balance bookings; credits
        /// 10,000.00 and debits 500.00 give 9,500.00.
        /// </summary>
        private double umsatzErmitteln(DateTime von, DateTime bis, SMSDatenbank db)
        {
            double umsatz = 0;

            // Erloskonten Habengeschäfte
            string sql = "SELECT SUM(Buchungen.Habenbetrag) AS Habenbetrag FROM Buchungen, Konten WHERE Buchungen.Belegdatum>=@Startdatum AND Buchungen.Belegdatum<=@Enddatum AND Buchungen.Habenkonto_Sachkontoart=@HabenkontoSachkontoart AND Konten.Eigenverbrauch=@Eigenverbrauch AND Konten.Nr=Buchungen.Habenkonto AND Buchungen.EBBuchung=@EBBuchung";
            // Only SQL Server bookings are filtered by client; Access queries have no Mandant
            // condition.
            if (Provider == cConnection.enProvider.SQLServer)
            {
                sql += " AND Buchungen.Mandant=@Mandant";
            }
            using (cCommand cmd = new cCommand(sql, db.Conn))
            {
                cmd.Parameters.Add(new cParameter("@Startdatum", von));
                cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                cmd.Parameters.Add(new cParameter("@HabenkontoSachkontoart", EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto, cParameter.enDataType.Number));
                // Own-consumption accounts are left out of revenue; eigenverbrauchErmitteln reads
                // those accounts separately.
                cmd.Parameters.Add(new cParameter("@Eigenverbrauch", false));
                cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                }
                // Credit side is added.
                umsatz = cHelper.Round(umsatz + cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
            }

            // Erloskonten Sollgeschäfte
            sql = "SELECT SUM(Buchungen.Sollbetrag) AS Sollbetrag FROM Buchungen, Konten WHERE Buchungen.Belegdatum>=@Startdatum AND Buchungen.Belegdatum<=@Enddatum AND Buchungen.Sollkonto_Sachkontoart=@SollkontoSachkontoart AND Konten.Eigenverbrauch=@Eigenverbrauch AND Konten.Nr=Buchungen.Sollkonto AND Buchungen.EBBuchung=@EBBuchung";
            if (Provider == cConnection.enProvider.SQLServer)
            {
                sql += " AND Buchungen.Mandant=@Mandant";
            }
            using (cCommand cmd = new cCommand(sql, db.Conn))
            {
                cmd.Parameters.Add(new cParameter("@Startdatum", von));
                cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                cmd.Parameters.Add(new cParameter("@SollkontoSachkontoart", EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto, cParameter.enDataType.Number));
                cmd.Parameters.Add(new cParameter("@Eigenverbrauch", false));
                cmd.Parameters.Add(new cParameter("@EBBuchung", false));
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                }
                // Debit side on revenue accounts is subtracted from the credit sum.
                umsatz = cHelper.Round(umsatz - cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
            }
            return umsatz;
        }

        /// <summary>
        /// Own-consumption VAT for the range: first lists the accounts flagged Eigenverbrauch, then
        /// sums the positive Umsatzsteuer of non-cancelled bookings credited to each of them.
        /// </summary>
        private double eigenverbrauchErmitteln(DateTime von, DateTime bis, SMSDatenbank db)
        {
            try
            {
                double eigenverbrauch = 0;
                string sql = string.Empty;
                // The Access form has no Mandant condition and binds no @Mandant parameter.
                if (Provider == cConnection.enProvider.Access)
                {
                    sql = "SELECT Nr FROM Konten WHERE Eigenverbrauch=@Eigenverbrauch";
                }
                else
                {
                    sql = "SELECT Nr FROM Konten WHERE Eigenverbrauch=@Eigenverbrauch AND Mandant=@Mandant";
                }
                using (cCommand cmd = new cCommand(sql, db.Conn))
                {
                    cmd.Parameters.Add(new cParameter("@Eigenverbrauch", true));
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                    }
                    // The account list is copied into a DataTable and its reader closed before the
                    // per-account queries, so no reader is still open on db.Conn while cmdSum
                    // runs.
                    using (DataTable tbl = new DataTable())
                    {
                        System.Data.Common.DbDataReader reader = cmd.ExecuteReader();
                        tbl.Load(reader);
                        reader.Close();
                        foreach (DataRow row in tbl.Rows)
                        {
                            // One sum query per account; Umsatzsteuer>0 keeps only positive VAT
                            // amounts.
                            using (cCommand cmdSum = new cCommand("SELECT SUM(Umsatzsteuer) FROM Buchungen WHERE Habenkonto=@Habenkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND Storniert=@Storniert AND Umsatzsteuer>0", db.Conn))
                            {
                                cmdSum.Parameters.Add(new cParameter("@Habenkonto", cHelper.VarToInt(row["Nr"])));
                                cmdSum.Parameters.Add(new cParameter("@Startdatum", von));
                                cmdSum.Parameters.Add(new cParameter("@Enddatum", bis));
                                cmdSum.Parameters.Add(new cParameter("@Storniert", false));
                                eigenverbrauch = cHelper.Round(eigenverbrauch + cHelper.VarToDbl(cmdSum.ExecuteScalar()), 2);
                            }
                        }
                    }
                }
                return eigenverbrauch;
            }
            catch
            {
                // Any failure yields 0 for the month instead of stopping the yearly calculation.
                return 0;
            }
        }

        /// <summary>
        /// Input tax booked against accounts marked KUVStAnlagevermoegen in Konten_Zusatzfelder;
        /// every matching booking is also appended to ku1detail.VStAnlagebuchungen for later
        /// listing.
        /// </summary>
        private double vstInvestitionenErmitteln(DateTime von, DateTime bis, SMSDatenbank db, ref cKU1Detail ku1detail)
        {
            try
            {
                double vstFelder = 0;
                // Databases without this column yield 0 and no booking rows.
                if (cHelper.ColumnExist("Konten_Zusatzfelder", "KUVStAnlagevermoegen", db.Conn))
                {
                    string sql = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        sql = "SELECT KontoNr, Konten.Kontonummer " +
                                    "FROM Konten_Zusatzfelder INNER JOIN Konten ON Konten_Zusatzfelder.KontoNr = Konten.Nr " +
                                    "WHERE KUVStAnlagevermoegen=@Anlagevermoegen";
                    }
                    else
                    {
                        sql = "SELECT KontoNr, Konten.Kontonummer " +
                                    "FROM Konten_Zusatzfelder INNER JOIN Konten ON Konten_Zusatzfelder.KontoNr = Konten.Nr " +
                                    "WHERE KUVStAnlagevermoegen=@Anlagevermoegen AND Konten.Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(sql, db.Conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Anlagevermoegen", true));
                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }
                        using (cDataAdapter Adapter = new cDataAdapter(cmd))
                        {
                            using (DataSet DataSet = new DataSet())
                            {
                                Adapter.Fill(DataSet);
                                // For each marked account, bookings with the account on the debit
                                // side and on the credit side are read separately.
                                foreach (DataRow Zeile in DataSet.Tables[0].Rows)
                                {
                                    // Debit bookings whose counter account has Sachkontoart 0, 1,
                                    // 2 or 12, the codes this class binds to @Kasse, @Bank,
                                    // @Bestandskonto and @Kreditorenkonto elsewhere.
                                    using (cCommand cmdSoll = new cCommand("SELECT Belegdatum, Belegnummer, Vorsteuer, Sollbetrag FROM Buchungen WHERE Sollkonto=@Sollkonto AND (Belegdatum>=@Startdatum AND Belegdatum <= @Enddatum) AND (Habenkonto_Sachkontoart IN (0, 1, 2, 12))", db.Conn))
                                    {
                                        cmdSoll.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(Zeile["KontoNr"])));
                                        cmdSoll.Parameters.Add(new cParameter("@Startdatum", von));
                                        cmdSoll.Parameters.Add(new cParameter("@Enddatum", bis));
                                        cmdSoll.Parameters.Add(new cParameter("@Storniert", false));
                                        System.Data.Common.DbDataReader drSoll = cmdSoll.ExecuteReader();
                                        while (drSoll.Read())
                                        {
                                            // Each booking's Vorsteuer is added as it is read,
                                            // rounded to two places after every step.
                                            vstFelder = cHelper.Round(vstFelder + cHelper.VarToDbl(drSoll["Vorsteuer"]), 2);
                                            ku1detail.VStAnlagebuchungen.Add(new cKU1VstAnlageBuchung
                                            {
                                                Anlagekonto = cHelper.VarToString(Zeile["Kontonummer"]),
                                                Belegdatum = cHelper.VarToDate(drSoll["Belegdatum"]),
                                                Belegnummer = cHelper.VarToString(drSoll["Belegnummer"]),
                                                Nettobetrag = cHelper.VarToDbl(drSoll["Sollbetrag"]),
                                                Vorsteuer = cHelper.VarToDbl(drSoll["Vorsteuer"])
                                            });
                                        }
                                        drSoll.Close();
                                    }

                                    // Credit bookings on the marked account whose counter account
                                    // has Sachkontoart 0, 1 or 12.
                                    using (cCommand cmdHaben = new cCommand("SELECT Belegdatum, Belegnummer, Vorsteuer, Habenbetrag FROM Buchungen WHERE Habenkonto=@Habenkonto AND (Belegdatum>=@Startdatum AND Belegdatum <= @Enddatum) AND (Sollkonto_Sachkontoart IN (0, 1, 12))", db.Conn))
                                    {
                                        cmdHaben.Parameters.Add(new cParameter("@Habenkonto", cHelper.VarToInt(Zeile["KontoNr"])));
                                        cmdHaben.Parameters.Add(new cParameter("@Startdatum", von));
                                        cmdHaben.Parameters.Add(new cParameter("@Enddatum", bis));
                                        cmdHaben.Parameters.Add(new cParameter("@Storniert", false));
                                        System.Data.Common.DbDataReader drHaben = cmdHaben.ExecuteReader();
                                        while (drHaben.Read())
                                        {
                                            // The credit side adds its Vorsteuer with the same
                                            // sign as the debit side, while the recorded
                                            // Nettobetrag is the Habenbetrag negated, so 1,000.00
                                            // becomes -1,000.00.
                                            vstFelder = cHelper.Round(vstFelder + cHelper.VarToDbl(drHaben["Vorsteuer"]), 2);
                                            ku1detail.VStAnlagebuchungen.Add(new cKU1VstAnlageBuchung
                                            {
                                                Anlagekonto = cHelper.VarToString(Zeile["Kontonummer"]),
                                                Belegdatum = cHelper.VarToDate(drHaben["Belegdatum"]),
                                                Belegnummer = cHelper.VarToString(drHaben["Belegnummer"]),
                                                Nettobetrag = cHelper.Round(cHelper.VarToDbl(drHaben["Habenbetrag"]) * -1, 2),
                                                Vorsteuer = cHelper.Round(cHelper.VarToDbl(drHaben["Vorsteuer"]), 2)
                                            });
                                        }
                                        drHaben.Close();
                                    }
                                }
                            }
                        }
                    }
                }
                // Sum of Vorsteuer from both sides over all marked accounts.
                return vstFelder;
            }
            catch
            {
                // On any error the method returns 0, but booking rows already appended to
                // ku1detail stay in its list.
                return 0;
            }
        }

        /// <summary>
        /// Deductible input tax for the range: for each input-tax account it adds credit amounts
        /// and subtracts debit amounts under several filters, then flips the sign so that debits
        /// give a positive result.
        /// </summary>
        private double vorsteuerErmitteln(DateTime von, DateTime bis, SMSDatenbank db)
        {
            cCommand cmdVStKonten;
            string buchungenTable = "Buchungen";

            //* Vorsteuervoranmeldung 
            double abzVorsteuerBetrag = 0;
            double vorsteuerErmittelt = 0;
            DataSet ds;
            // With Istversteuerung the account numbered IstversteuerungVStNichtfaellig is read in
            // addition to the accounts of the four Sachkontoart codes bound below.
            if (Istversteuerung)
            {
                string cmdSql = string.Empty;
                if (Provider == cConnection.enProvider.Access)
                {
                    cmdSql = "SELECT * FROM Konten WHERE ((Sachkontoart=@VStKonto OR Nr=@KontoVStNichtFaellig) OR Sachkontoart=@Bauleistungen OR Sachkontoart=@VStEU OR Sachkontoart=@EUST) ORDER BY Kontonummer";
                }
                else
                {
                    cmdSql = "SELECT * FROM Konten WHERE Mandant=@Mandant AND ((Sachkontoart=@VStKonto OR Nr=@KontoVStNichtFaellig) OR Sachkontoart=@Bauleistungen OR Sachkontoart=@VStEU OR Sachkontoart=@EUST) ORDER BY Kontonummer";
                }
                cmdVStKonten = new cCommand(cmdSql, db.Conn);
            }
            else
            {
                string cmdSql = string.Empty;
                if (Provider == cConnection.enProvider.Access)
                {
                    cmdSql = "SELECT * FROM Konten WHERE (Sachkontoart=@VStKonto OR Sachkontoart=@Bauleistungen OR Sachkontoart=@VStEU OR Sachkontoart=@EUST) ORDER BY Kontonummer";
                }
                else
                {
                    cmdSql = "SELECT * FROM Konten WHERE Mandant=@Mandant AND (Sachkontoart=@VStKonto OR Sachkontoart=@Bauleistungen OR Sachkontoart=@VStEU OR Sachkontoart=@EUST) ORDER BY Kontonummer";
                }
                cmdVStKonten = new cCommand(cmdSql, db.Conn);
            }
            // Parameters are added in the order their placeholders appear in the SQL text:
            // @Mandant first, then the account kinds.
            if (Provider == cConnection.enProvider.SQLServer)
            {
                cmdVStKonten.Parameters.Add(new cParameter("@Mandant", Mandant));
            }

            // Sachkontoart codes bound by name: 6 for VStKonto, 15 for Bauleistungen, 8 for VStEU
            // and 10 for EUST; 10 is also the EUST code used in every query below.
            cmdVStKonten.Parameters.Add(new cParameter("@VSTKonto", 6));
            if (Istversteuerung)
            {
                cmdVStKonten.Parameters.Add(new cParameter("@KontoVStNichtFaellig", IstversteuerungVStNichtfaellig));
            }
            cmdVStKonten.Parameters.Add(new cParameter("@Bauleistungen", 15));
            cmdVStKonten.Parameters.Add(new cParameter("@VStEU", 8));
            cmdVStKonten.Parameters.Add(new cParameter("@EUST", 10));

            // The account list is loaded completely and its command disposed before the loop
            // reuses the variable cmdVStKonten.
            ds = new DataSet();
            new cDataAdapter(cmdVStKonten).Fill(ds);
            cmdVStKonten.Dispose();

            string sql;
            // abzVorsteuerBetrag is not rounded between accounts; only the final result is.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // Reset per account; it switches the two queries below to their single not-yet-due
                // parameter instead of the full parameter set.
                bool istStVStNichtFaellig = false;

                if (vorsteuerErmittelt == 0)
                {

                    // Credits on this account, leaving out EUST-kind credit lines and bookings
                    // whose existing debit account is a Bestandskonto or Kreditorenkonto flagged
                    // as Zahllastkonto or Verrechnungskonto_FA.
                    sql = buchungenTable + ".Belegdatum>=@Startdatum AND " + buchungenTable + ".Belegdatum<=@Enddatum AND Konten_Haben.Nr=" + buchungenTable + ".Habenkonto AND Konten_Haben.Nr=@Habenkonto AND " + cHelper.DBZahlToSQL(buchungenTable + ".Habenkonto_Sachkontoart", Provider) + "<>@EUST AND NOT ((Konten_Soll.Sachkontoart=@Bestandskonto OR Konten_Soll.Sachkontoart=@Kreditorenkonto) AND (Konten_Soll.Zahllastkonto=@Zahllastkonto OR Konten_Soll.Verrechnungskonto_FA=@VerrechnungskontoFA) AND NOT Konten_Soll.Nr IS NULL)";
                    // Opening-balance bookings are left out; the boolean literal is written as
                    // FALSE for Access and 0 otherwise.
                    sql += " AND " + buchungenTable + ".EBBuchung=" + ((Provider == cConnection.enProvider.Access) ? "FALSE" : "0");

                    // For the not-yet-due account the filter is replaced: only credit bookings to
                    // it without a debit account count; Access needs the ISNULL() function form,
                    // other providers IS NULL.
                    if (Istversteuerung && cHelper.VarToInt(row["Nr"]) == IstversteuerungVStNichtfaellig)
                    {
                        istStVStNichtFaellig = true;
                        if (Provider == cConnection.enProvider.Access)
                        {
                            sql = buchungenTable + ".Belegdatum>=@Startdatum AND " + buchungenTable + ".Belegdatum<=@Enddatum AND (Konten_Haben.Nr=@KontoVStNichtFaellig AND ISNULL(Konten_Soll.Nr))";
                        }
                        else
                        {
                            sql = buchungenTable + ".Belegdatum>=@Startdatum AND " + buchungenTable + ".Belegdatum<=@Enddatum AND (Konten_Haben.Nr=@KontoVStNichtFaellig AND Konten_Soll.Nr IS NULL)";
                        }
                    }

                    // Two LEFT JOINs to Konten supply the debit and credit account rows as
                    // Konten_Soll and Konten_Haben; Access requires the first join in parentheses.
                    using (cmdVStKonten = new cCommand("SELECT SUM(" + buchungenTable + ".Habenbetrag) FROM (" + buchungenTable + " LEFT JOIN Konten AS Konten_Soll ON " + buchungenTable + ".Sollkonto=Konten_Soll.Nr) LEFT JOIN Konten AS Konten_Haben ON " + buchungenTable + ".Habenkonto=Konten_Haben.Nr WHERE " + sql, db.Conn))
                    {
                        cmdVStKonten.Parameters.Add(new cParameter("@Startdatum", von));
                        cmdVStKonten.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (!istStVStNichtFaellig)
                        {
                            cmdVStKonten.Parameters.Add(new cParameter("@Habenkonto", cHelper.VarToInt(row["Nr"])));
                            cmdVStKonten.Parameters.Add(new cParameter("@EUST", 10));
                            cmdVStKonten.Parameters.Add(new cParameter("@Bestandskonto", 2));
                            cmdVStKonten.Parameters.Add(new cParameter("@Kreditorenkonto", 12));
                            cmdVStKonten.Parameters.Add(new cParameter("@Zahllastkonto", true));
                            cmdVStKonten.Parameters.Add(new cParameter("@VerrechnungskontoFA", true));
                        }
                        else
                        {
                            cmdVStKonten.Parameters.Add(new cParameter("@KontoVStNichtFaellig", IstversteuerungVStNichtfaellig));
                        }
                        // Credits are added here; debits are subtracted further down, before the
                        // final sign flip.
                        abzVorsteuerBetrag += cHelper.VarToDbl(cmdVStKonten.ExecuteScalar());
                    }
                }
                else //* EUST-Konten
                {
                    sql = buchungenTable + ".Belegdatum>=@Startdatum AND " + buchungenTable + ".Belegdatum<=@Enddatum AND Konten.Nr=" + buchungenTable + ".HabenVSt_verbuchen_auf_Konto AND Konten.Nr=@KontoNr AND " + cHelper.DBZahlToSQL(buchungenTable + ".Habenkonto_Sachkontoart", Provider) + "=@EUSTKonto AND " + cHelper.DBZahlToSQL(buchungenTable + ".Habenkonto_Typ", Provider) + "<>@VStTeilabzugsfaehig";
                    sql += " AND " + buchungenTable + ".EBBuchung=" + ((Provider == cConnection.enProvider.Access) ? "FALSE" : "0");
                    using (cmdVStKonten = new cCommand("SELECT SUM(" + buchungenTable + ".Vorsteuer) FROM " + buchungenTable + ", Konten WHERE " + sql, db.Conn))
                    {
                        cmdVStKonten.Parameters.Add(new cParameter("@Startdatum", von));
                        cmdVStKonten.Parameters.Add(new cParameter("@Enddatum", bis));
                        cmdVStKonten.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(row["Nr"])));
                        cmdVStKonten.Parameters.Add(new cParameter("@EUSTKonto", 10));
                        cmdVStKonten.Parameters.Add(new cParameter("@VStTeilabzugsfaehig", 3));
                        abzVorsteuerBetrag += cHelper.VarToDbl(cmdVStKonten.ExecuteScalar());
                    }


                    sql = buchungenTable + ".Belegdatum>=@Startdatum AND " + buchungenTable + ".Belegdatum<=@Enddatum AND Konten.Nr=" + buchungenTable + ".HabenVSt_verbuchen_auf_Konto AND Konten.Nr=@Kontonr AND " + cHelper.DBZahlToSQL(buchungenTable + ".Habenkonto_Sachkontoart", Provider) + "<>@EUSTKonto AND " + cHelper.DBZahlToSQL(buchungenTable + ".Habenkonto_Typ", Provider) + "=@VStTeilabzugsfaehig";
                    sql += " AND " + buchungenTable + ".EBBuchung=" + ((Provider == cConnection.enProvider.Access) ? "FALSE" : "0");
                    using (cmdVStKonten = new cCommand("SELECT SUM(" + buchungenTable + ".Vorsteuer) FROM " + buchungenTable + ", Konten WHERE " + sql, db.Conn))
                    {
                        cmdVStKonten.Parameters.Add(new cParameter("@Startdatum", von));
                        cmdVStKonten.Parameters.Add(new cParameter("@Enddatum", bis));
                        cmdVStKonten.Parameters.Add(new cParameter("@Kontonr", cHelper.VarToInt(row["Nr"])));
                        cmdVStKonten.Parameters.Add(new cParameter("@EUSTKonto", 10));
                        cmdVStKonten.Parameters.Add(new cParameter("@VStTeilabzugsfaehig", 3));
                        int konotoart = cHelper.VarToInt(row["Sachkontoart"]);
                        if (konotoart == 8 || konotoart == 15)
                        {
                            abzVorsteuerBetrag += cHelper.VarToDbl(cmdVStKonten.ExecuteScalar());
                        }
                        else
                        {
                            abzVorsteuerBetrag += cHelper.Round(cHelper.VarToDbl(cmdVStKonten.ExecuteScalar()) * vorsteuerErmittelt / 100, 2);
                        }
                    }
                }

                // Runs for every account: credits on it where the credit line is of kind 10 and
                // the debit side is Kasse, Bank, Kreditorenkonto, a Bestandskonto flagged
                // Verrechnungskonto_FA, or an EUST line when the credit account has an
                // Umsatzsteuerkennzahl above 0.
                sql = buchungenTable + ".Belegdatum>=@Startdatum AND " + buchungenTable + ".Belegdatum<=@Enddatum AND Konten_Haben.Nr=" + buchungenTable + ".Habenkonto AND Konten_Haben.Nr=@HabenNr AND Konten_Soll.Nr=" + buchungenTable + ".Sollkonto AND " + buchungenTable + ".Habenkonto_Sachkontoart=@EUSTKonto AND (";
                sql += buchungenTable + ".Sollkonto_Sachkontoart=@Kasse OR " + buchungenTable + ".Sollkonto_Sachkontoart=@Bank OR (" + buchungenTable + ".Sollkonto_Sachkontoart=@EUSTKonto AND Konten_Haben.Umsatzsteuerkennzahl>0) OR (" + buchungenTable + ".Sollkonto_Sachkontoart=@Kreditorenkonto) OR (" + buchungenTable + ".Sollkonto_Sachkontoart=@Bestandskonto AND Konten_Soll.Verrechnungskonto_FA=@VerrechnungskontoFA))";
                sql += " AND " + buchungenTable + ".EBBuchung=" + ((Provider == cConnection.enProvider.Access) ? "FALSE" : "0");
                using (cmdVStKonten = new cCommand("SELECT SUM(" + buchungenTable + ".Habenbetrag) FROM (" + buchungenTable + " LEFT JOIN Konten AS Konten_Soll ON " + buchungenTable + ".Sollkonto=Konten_Soll.Nr) LEFT JOIN Konten AS Konten_Haben ON " + buchungenTable + ".Habenkonto=Konten_Haben.Nr WHERE " + sql, db.Conn))
                {
                    cmdVStKonten.Parameters.Add(new cParameter("@Startdatum", von));
                    cmdVStKonten.Parameters.Add(new cParameter("@Enddatum", bis));
                    cmdVStKonten.Parameters.Add(new cParameter("@HabenNr", cHelper.VarToInt(row["Nr"])));
                    cmdVStKonten.Parameters.Add(new cParameter("@EUSTKonto", 10));
                    cmdVStKonten.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(0)));
                    cmdVStKonten.Parameters.Add(new cParameter("@Bank", 1));
                    cmdVStKonten.Parameters.Add(new cParameter("@Kreditorenkonto", 12));
                    cmdVStKonten.Parameters.Add(new cParameter("@Bestandskonto", 2));
                    cmdVStKonten.Parameters.Add(new cParameter("@VerrechnungskontoFA", true));
                    // Added like the other credit sums.
                    abzVorsteuerBetrag += cHelper.VarToDbl(cmdVStKonten.ExecuteScalar());
                }

                if (vorsteuerErmittelt == 0)
                {
                    // Mirror of the credit query: debits on this account, leaving out EUST-kind
                    // debit lines and bookings whose existing credit account is a flagged
                    // Bestandskonto or Kreditorenkonto; here the TRUE/1 literals are written into
                    // the SQL instead of bound.
                    sql = buchungenTable + ".Belegdatum>=@Startdatum AND " + buchungenTable + ".Belegdatum<=@Enddatum AND Konten_Soll.Nr=" + buchungenTable + ".Sollkonto AND Konten_Soll.Nr=@Sollkonto AND " + cHelper.DBZahlToSQL(buchungenTable + ".Sollkonto_Sachkontoart", Provider) + "<>@EUSTKonto AND NOT ((Konten_Haben.Sachkontoart=@Bestandskonto OR Konten_Haben.Sachkontoart=@Kreditorenkonto) AND (Konten_Haben.Zahllastkonto=" + ((Provider == cConnection.enProvider.Access) ? "TRUE" : "1") + " OR Konten_Haben.Verrechnungskonto_FA=" + ((Provider == cConnection.enProvider.Access) ? "TRUE" : "1") + ") AND NOT Konten_Haben.Nr IS NULL)";
                    sql += " AND " + buchungenTable + ".EBBuchung=" + ((Provider == cConnection.enProvider.Access) ? "FALSE" : "0");

                    //* VSt-Konten


                    if (Istversteuerung && cHelper.VarToInt(row["Nr"]) == IstversteuerungVStNichtfaellig)
                    {
                        // Same switch for the not-yet-due account on the debit side: only debits
                        // without a credit account count.
                        istStVStNichtFaellig = true;
                        if (Provider == cConnection.enProvider.Access)
                        {
                            sql = buchungenTable + ".Belegdatum>=@Startdatum AND " + buchungenTable + ".Belegdatum<=@Enddatum AND (Konten_Soll.Nr=@VStNichtFaellig AND ISNULL(Konten_Haben.Nr))";
                        }
                        else
                        {
                            sql = buchungenTable + ".Belegdatum>=@Startdatum AND " + buchungenTable + ".Belegdatum<=@Enddatum AND (Konten_Soll.Nr=@VStNichtFaellig AND Konten_Haben.Nr IS NULL)";
                        }
                    }

                    using (cmdVStKonten = new cCommand("SELECT SUM(" + buchungenTable + ".Sollbetrag) FROM (" + buchungenTable + " LEFT JOIN Konten AS Konten_Soll ON " + buchungenTable + ".Sollkonto=Konten_Soll.Nr) LEFT JOIN Konten AS Konten_Haben ON " + buchungenTable + ".Habenkonto=Konten_Haben.Nr WHERE " + sql, db.Conn))
                    {
                        cmdVStKonten.Parameters.Add(new cParameter("@Startdatum", von));
                        cmdVStKonten.Parameters.Add(new cParameter("@Enddatum", bis));
                        if (!istStVStNichtFaellig)
                        {
                            cmdVStKonten.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(row["Nr"])));
                            cmdVStKonten.Parameters.Add(new cParameter("@EUSTKonto", 10, cParameter.enDataType.Number));
                            cmdVStKonten.Parameters.Add(new cParameter("@Bestandskonto", 2));
                            cmdVStKonten.Parameters.Add(new cParameter("@Kreditorenkonto", 12));
                        }
                        else
                        {
                            cmdVStKonten.Parameters.Add(new cParameter("@VStNichtFaellig", IstversteuerungVStNichtfaellig));
                        }
                        // Debit amounts reduce the running total.
                        abzVorsteuerBetrag -= cHelper.VarToDbl(cmdVStKonten.ExecuteScalar());
                    }
                }
                else //* EUST-Konten
                {
                    sql = buchungenTable + ".Belegdatum>=@Startdatum AND " + buchungenTable + ".Belegdatum<=@Enddatum AND Konten.Nr=" + buchungenTable + ".SollVSt_verbuchen_auf_Konto AND Konten.Nr=@Kontonr AND " + buchungenTable + ".Sollkonto_Sachkontoart<>@EUSTKonto AND " + buchungenTable + ".Sollkonto_Typ<>@VStTeilabzugsfaehig";
                    sql += " AND " + buchungenTable + ".EBBuchung=" + ((Provider == cConnection.enProvider.Access) ? "FALSE" : "0");
                    using (cmdVStKonten = new cCommand("SELECT SUM(Vorsteuer) FROM " + buchungenTable + ", Konten WHERE " + sql, db.Conn))
                    {
                        cmdVStKonten.Parameters.Add(new cParameter("@Startdatum", von));
                        cmdVStKonten.Parameters.Add(new cParameter("@Enddatum", bis));
                        cmdVStKonten.Parameters.Add(new cParameter("@Kontonr", cHelper.VarToInt(row["Nr"])));
                        cmdVStKonten.Parameters.Add(new cParameter("@EUSTKonto", 10));
                        cmdVStKonten.Parameters.Add(new cParameter("@VStTeilabzugsfaehig", 3));
                        abzVorsteuerBetrag -= cHelper.VarToDbl(cmdVStKonten.ExecuteScalar());
                    }

                    sql = buchungenTable + ".Belegdatum>=@Startdatum AND " + buchungenTable + ".Belegdatum<=@Enddatum AND Konten.Nr=" + buchungenTable + ".SollVSt_verbuchen_auf_Konto AND Konten.Nr=@Kontonr AND " + cHelper.DBZahlToSQL(buchungenTable + ".Sollkonto_Sachkontoart", Provider) + "<>@EUSTKonto AND " + cHelper.DBZahlToSQL(buchungenTable + ".Sollkonto_Typ", Provider) + "=@VStTeilabzugsfaehig";
                    sql += " AND " + buchungenTable + ".EBBuchung=FALSE";
                    using (cmdVStKonten = new cCommand("SELECT SUM(Vorsteuer) FROM " + buchungenTable + ", Konten WHERE " + sql, db.Conn))
                    {
                        cmdVStKonten.Parameters.Add(new cParameter("@Startdatum", von));
                        cmdVStKonten.Parameters.Add(new cParameter("@Enddatum", bis));
                        cmdVStKonten.Parameters.Add(new cParameter("@Kontonr", cHelper.VarToInt(row["Nr"])));
                        cmdVStKonten.Parameters.Add(new cParameter("@EUSTKonto", 10));
                        cmdVStKonten.Parameters.Add(new cParameter("@VStTeilabzugsfaehig", 3));
                        int konotoart = cHelper.VarToInt(row["Sachkontoart"]);
                        if (konotoart == 8 || konotoart == 15)
                        {
                            abzVorsteuerBetrag -= cHelper.VarToDbl(cmdVStKonten.ExecuteScalar());
                        }
                        else
                        {
                            abzVorsteuerBetrag -= cHelper.Round(cHelper.VarToDbl(cmdVStKonten.ExecuteScalar()) * vorsteuerErmittelt / 100, 2);
                        }
                    }
                }

                // Debit-side mirror of the EUST query above, with Soll and Haben swapped.
                sql = buchungenTable + ".Belegdatum>=@Startdatum AND " + buchungenTable + ".Belegdatum<=@Enddatum AND Konten_Soll.Nr=" + buchungenTable + ".Sollkonto AND Konten_Soll.Nr=@Sollkonto AND Konten_Haben.Nr=" + buchungenTable + ".Habenkonto AND " + buchungenTable + ".Sollkonto_Sachkontoart=@EUSTKonto AND (";
                sql += buchungenTable + ".Habenkonto_Sachkontoart=@Kasse OR " + buchungenTable + ".Habenkonto_Sachkontoart=@Bank OR (" + buchungenTable + ".Habenkonto_Sachkontoart=@EUSTKonto AND Konten_Soll.Umsatzsteuerkennzahl>0)  OR (" + buchungenTable + ".Habenkonto_Sachkontoart=@Kreditorenkonto) OR (" + buchungenTable + ".Habenkonto_Sachkontoart=@Bestandskonto AND Konten_Haben.Verrechnungskonto_FA=@VerrechnungskontoFA))";
                sql += " AND " + buchungenTable + ".EBBuchung=" + ((Provider == cConnection.enProvider.Access) ? "FALSE" : "0");
                using (cmdVStKonten = new cCommand("SELECT SUM(" + buchungenTable + ".Sollbetrag) FROM (" + buchungenTable + " LEFT JOIN Konten AS Konten_Soll ON " + buchungenTable + ".Sollkonto=Konten_Soll.Nr) LEFT JOIN Konten AS Konten_Haben ON " + buchungenTable + ".Habenkonto=Konten_Haben.Nr WHERE " + sql, db.Conn))
                {
                    cmdVStKonten.Parameters.Add(new cParameter("@Startdatum", von));
                    cmdVStKonten.Parameters.Add(new cParameter("@Enddatum", bis));
                    cmdVStKonten.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(row["Nr"])));
                    cmdVStKonten.Parameters.Add(new cParameter("@EUSTKonto", 10));
                    cmdVStKonten.Parameters.Add(new cParameter("@Kasse", Convert.ToInt32(0)));
                    cmdVStKonten.Parameters.Add(new cParameter("@Bank", 1));
                    cmdVStKonten.Parameters.Add(new cParameter("@Kreditorenkonto", 12));
                    cmdVStKonten.Parameters.Add(new cParameter("@Bestandskonto", 2));
                    cmdVStKonten.Parameters.Add(new cParameter("@VerrechnungskontoFA", true));
                    // Subtracted like the other debit sums.
                    abzVorsteuerBetrag -= cHelper.VarToDbl(cmdVStKonten.ExecuteScalar());
                }

            }
            // The sign flip turns credits minus debits into debits minus credits: credits 100.00
            // and debits 1,900.00 give -1,800.00, returned as 1,800.00.
            return cHelper.Round(abzVorsteuerBetrag * -1, 2);
        }
    }
}
