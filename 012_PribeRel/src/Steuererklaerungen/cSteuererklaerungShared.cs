/*
 * Builds tax-return code figures (Kennziffern) from the bookkeeping tables. Every account with a
 * non-empty code in the chosen column has its debit (Soll) and credit (Haben) bookings summed for
 * the date range. Accounts that share a code are merged, and a per-form sign function turns the
 * two sums into Wert. For GKZ_E1a without the net method, amounts from AFA accounts and
 * tax-liability (Zahllast) accounts are then added into codes 9230 and 9090. Optionally,
 * MehrWenigerRechnung rows add codes that are still missing. Access queries are never filtered by
 * client; SQL Server queries are filtered by Mandant.
 */
using QuavoLix;
using System;
using System.Linq;
using System.Text;
using RalvaFen;
using System.Data;
using System.ComponentModel;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace PribeRel.Steuererklaerungen
{
    internal sealed class cSteuererklaerungShared
    {
        /// <summary>
        /// Returns Kurzbez with every '/' and '\' removed and all other characters kept in order,
        /// so "A/B\C" becomes "ABC" and a name without slashes comes back unchanged. Kurzbez must
        /// not be null, because its Length is read.
        /// </summary>
        public static string MandantMatchcodePruefen(cMandant mandant)
        {
            StringBuilder mandantkurzbezbereinigt = new StringBuilder();
            for (int i = 0; i < mandant.Kurzbez.Length; i++)
                if (!mandant.Kurzbez.Substring(i, 1).Equals("/") && !mandant.Kurzbez.Substring(i, 1).Equals(@"\"))
                    mandantkurzbezbereinigt.Append(mandant.Kurzbez.Substring(i, 1));
            return mandantkurzbezbereinigt.ToString();
        }
        /// <summary>
        /// Ermittelt die Kennziffern.
        /// </summary>
        public static BindingList<cSteuererklaerungKennziffer> KennziffernErmitteln(string connectionstring, cConnection.enProvider provider, DateTime von, DateTime bis, bool steuerlicheMehrWenigerRechnung, string kzFeld, int mandantNr, bool nettomethode = true)
        {
            // Holds one entry per distinct code string. Every path that returns does so with this
            // list, so an invalid column name yields an empty list rather than null.
            BindingList<cSteuererklaerungKennziffer> list = new BindingList<cSteuererklaerungKennziffer>();

            // kzFeld is pasted into the SQL text as a column name. Only letters, digits and
            // underscores pass; a null, empty or other value returns the empty list before any
            // connection is opened.
            if (string.IsNullOrEmpty(kzFeld) || !Regex.IsMatch(kzFeld, "^[A-Za-z0-9_]+$"))
                return list;

            string strSQL = string.Empty;

            // LEN(...) > 0 keeps only accounts that carry a code in the column. The Access branch
            // reads accounts of every client, while the other branch restricts them to mandantNr.
            // Rows are ordered by Kontonummer, so merged codes collect their accounts in that
            // order.
            if (provider == cConnection.enProvider.Access)
                strSQL = "SELECT Nr, " + kzFeld + ", Zahllastkonto, Eigenverbrauch, Kontonummer, Bezeichnung FROM Konten WHERE LEN(" + kzFeld + ") > 0 ORDER BY Kontonummer, " + kzFeld;
            else
                strSQL = "SELECT Nr, " + kzFeld + ", Zahllastkonto, Eigenverbrauch, Kontonummer, Bezeichnung FROM Konten WHERE LEN(" + kzFeld + ") > 0 AND Mandant=" + mandantNr.ToString() + " ORDER BY Kontonummer, " + kzFeld;

            // One connection serves every query below, including the two gross-method helpers and
            // the adjustment query. It is disposed when the method returns or throws.
            using (cConnection conn = new cConnection(provider, connectionstring))
            {
                conn.Open();

                DataTable dtbl = null;
                using (cCommand comm = new cCommand(strSQL, conn))
                {
                    // The account rows are loaded completely into a DataTable and the reader is
                    // closed, so no reader is open on this connection while the per-account sum
                    // queries run.
                    DbDataReader reader = comm.ExecuteReader();
                    dtbl = new DataTable();
                    dtbl.Load(reader);
                    reader.Close();
                }

                foreach (DataRow dr in dtbl.Rows)
                {
                    double sollsumme = 0.00;
                    double habensumme = 0.00;

                    // Two passes per account. Pass 0 sums Sollbetrag of bookings whose Sollkonto
                    // is this account; pass 1 sums Habenbetrag where it is the Habenkonto. Both
                    // date bounds are inclusive.
                    for (int j = 0; j <= 1; j++)
                    {
                        string betrag = string.Empty;
                        string konto = string.Empty;
                        if (j == 0)
                        {
                            betrag = "Sollbetrag";
                            konto = "Sollkonto";
                        }
                        else
                        {
                            betrag = "Habenbetrag";
                            konto = "Habenkonto";
                        }

                        strSQL = "SELECT SUM(" + betrag + ") FROM Buchungen WHERE " + konto + "=@Konto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)";

                        using (cCommand cmd = new cCommand(strSQL, conn))
                        {
                            // Bookings are matched by the account's Nr column, not by Kontonummer.
                            cmd.Parameters.Add(new cParameter("@Konto", cHelper.VarToInt(dr["Nr"])));
                            cmd.Parameters.Add(new cParameter("@Startdatum", von));
                            cmd.Parameters.Add(new cParameter("@Enddatum", bis));
                            if (j == 0)
                                sollsumme = cHelper.VarToDbl(cmd.ExecuteScalar());
                            else
                                habensumme = cHelper.VarToDbl(cmd.ExecuteScalar());
                        }
                    }

                    // An account whose rounded net is zero is skipped entirely, even when both
                    // sides are non-zero. For example, Soll 100.00 and Haben 100.00 add nothing,
                    // not even an empty entry for the code.
                    if (cHelper.Round(sollsumme - habensumme, 2) != 0.00)
                    {
                        //Falls sich ein Konto mehrmals im Datensatz vorfindet, werden die Beträge zu den bestehenden addiert
                        string kennziffer = cHelper.VarToString(dr[kzFeld]);
                        // Codes are compared with exact, case-sensitive string equality. Example:
                        // two accounts with code 9100 and sums 50/0 and 20/5 give one entry with
                        // Soll 70 and Haben 5. The first account's sums are stored unrounded;
                        // later additions are rounded to two places.
                        cSteuererklaerungKennziffer sKZ = list.ToList().Find(x => x.Kennziffer.Equals(kennziffer));
                        if (sKZ == null)
                        {
                            cSteuererklaerungKennziffer kz = new cSteuererklaerungKennziffer();
                            kz.Kennziffer = kennziffer;
                            kz.Sollbetrag = sollsumme;
                            kz.Habenbetrag = habensumme;
                            kz.Ermittelt = true;
                            list.Add(kz);
                        }
                        else
                        {
                            sKZ.Sollbetrag = cHelper.Round(sKZ.Sollbetrag + sollsumme, 2);
                            sKZ.Habenbetrag = cHelper.Round(sKZ.Habenbetrag + habensumme, 2);
                        }
                    }
                }

                // Wert is computed only once, from the merged totals, using the sign function of
                // the chosen form. For a kzFeld other than these five columns, Wert is not
                // assigned here.
                foreach (cSteuererklaerungKennziffer kz in list)
                {
                    switch (kzFeld)
                    {
                        case "GKZ_E1a":
                            kz.Wert = e1aBetrag(kz.Kennziffer, kz.Sollbetrag, kz.Habenbetrag);
                            break;
                        case "GKZ_E1b":
                            kz.Wert = e1bBetrag(kz.Kennziffer, kz.Sollbetrag, kz.Habenbetrag);
                            break;
                        case "GKZ_E1c":
                            kz.Wert = e1cBetrag(kz.Kennziffer, kz.Sollbetrag, kz.Habenbetrag);
                            break;
                        case "GKZ_K1":
                            kz.Wert = k1Betrag(kz.Kennziffer, kz.Sollbetrag, kz.Habenbetrag);
                            break;
                        case "GKZ_E6a":
                            kz.Wert = e6aBetrag(kz.Kennziffer, kz.Sollbetrag, kz.Habenbetrag);
                            break;
                    }
                }

                //Steuerberechnung nach Bruttomethode
                if (!nettomethode && kzFeld.Equals("GKZ_E1a"))
                {
                    // Runs only when the gross method is chosen and the form is GKZ_E1a. The
                    // results are folded into codes 9230 and 9090 of the list built above.
                    double kz9230Soll = 0.00;
                    double kz9230Haben = 0.00;

                    bruttoMethodeVStAusAnlagenkauf(conn, mandantNr, von, bis, out kz9230Soll, out kz9230Haben);
                    bruttoMethodeUStZahllast(conn, mandantNr, von, bis, out double ustbetragainsg1a, out double vstbetragainsg9225);
                    // Example: liability accounts give USt 300.00 and VSt 450.00, so zahllast is
                    // -150.00 and 150.00 is added to the 9230 Soll amount below. With USt 450 and
                    // VSt 300, zahllast is +150 and 9230 gets nothing extra.
                    double zahllast = cHelper.Round(ustbetragainsg1a - vstbetragainsg9225, 2);

                    //Wenn die Einnahmen/Ausgaben Rechnung auf die Bruttomethode einstellt ist und 
                    //die Konten der Umsatzsteuerzahllast einen Vorsteuerüberhang ergeben, muss dieser Wert
                    //in der Kennziffer 9230 beim Anlagenkauf dazugezählt werden.
                    kz9230Soll = cHelper.Round(kz9230Soll + (zahllast < 0.00 ? Math.Abs(zahllast) : 0.00), 2);

                    // If 9230 is missing, it is created only when either amount is non-zero. If it
                    // exists, the amounts are added to its totals and Wert is recomputed as Soll
                    // minus Haben, replacing the value set by e1aBetrag.
                    cSteuererklaerungKennziffer k = list.FirstOrDefault(x => x.Kennziffer.Equals("9230"));
                    if (k == null)
                    {
                        if (kz9230Soll != 0.00 || kz9230Haben != 0.00)
                        {
                            k = new cSteuererklaerungKennziffer();
                            k.Kennziffer = "9230";
                            k.Sollbetrag = kz9230Soll;
                            k.Habenbetrag = kz9230Haben;
                            k.Wert = cHelper.Round(kz9230Soll - kz9230Haben, 2);
                            k.Ermittelt = true;
                            list.Add(k);
                        }
                    }
                    else
                    {
                        k.Sollbetrag = cHelper.Round(k.Sollbetrag + kz9230Soll, 2);
                        k.Habenbetrag = cHelper.Round(k.Habenbetrag + kz9230Haben, 2);
                        k.Wert = cHelper.Round(k.Sollbetrag - k.Habenbetrag, 2);
                    }

                    // Only a positive liability reaches 9090; a negative one was already moved
                    // into 9230, and zero changes neither code. An existing 9090 gets only its
                    // Wert raised, with Soll and Haben left as they were. Example: Wert 1000, USt
                    // 500, VSt 200 gives 1300.
                    if (zahllast > 0.00)
                    {
                        cSteuererklaerungKennziffer k2 = list.FirstOrDefault(x => x.Kennziffer.Equals("9090"));
                        if (k2 == null)
                        {
                            k2 = new cSteuererklaerungKennziffer();
                            k2.Kennziffer = "9090";
                            k2.Sollbetrag = ustbetragainsg1a;
                            k2.Habenbetrag = vstbetragainsg9225;
                            k2.Wert = cHelper.Round(ustbetragainsg1a - vstbetragainsg9225, 2);
                            k2.Ermittelt = true;
                            list.Add(k2);
                        }
                        else
                            k2.Wert = cHelper.Round(k2.Wert + ustbetragainsg1a - vstbetragainsg9225, 2);
                    }
                }

                // Adjustments are read after all computed codes, so they can only add codes, never
                // change one. Access reads every row of the table; SQL Server filters by client
                // and by the business year that WirtschaftsjahrNrZuDatumSQLServer derives from
                // bis.
                if (steuerlicheMehrWenigerRechnung)
                {
                    if (provider == cConnection.enProvider.Access)
                        strSQL = "SELECT Betrag, Kennziffer, [Typ] FROM MehrWenigerRechnung";
                    else
                        strSQL = "SELECT Betrag, Kennziffer, [Typ] FROM MehrWenigerRechnung WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";

                    using (cCommand cmd = new cCommand(strSQL, conn))
                    {
                        if (provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", mandantNr));
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", cHelper.VarToInt(cDateFunctions.WirtschaftsjahrNrZuDatumSQLServer(bis, mandantNr, conn))));
                        }
                        DbDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // The list is searched again for each row. A code already present,
                            // whether computed from bookings or added by an earlier adjustment
                            // row, is left unchanged, so only the first row of a repeated code
                            // counts.
                            if (list.ToList().Find(x => x.Kennziffer.Equals(cHelper.VarToString(reader["Kennziffer"]))) == null)
                            {
                                cSteuererklaerungKennziffer newkz = new cSteuererklaerungKennziffer();
                                newkz.Kennziffer = cHelper.VarToString(reader["Kennziffer"]);
                                newkz.Ermittelt = true;

                                // 1 = Negativbuchung ("Kennziffer mit Minuswert")
                                // 0 = Normalbuchung
                                if (cHelper.VarToInt(reader["Typ"]) == 1)
                                    newkz.Wert = cHelper.VarToDbl(reader["Betrag"]) * -1.00;
                                else
                                    newkz.Wert = cHelper.VarToDbl(reader["Betrag"]);
                                // Adjustment entries carry only Wert; their Soll and Haben amounts
                                // are not set. Example: Betrag 250 with Typ 1 gives Wert -250.
                                list.Add(newkz);
                            }
                        }
                        reader.Close();
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Returns two totals over all accounts flagged Zahllastkonto (on SQL Server, only those of
        /// this client). sollbetrag sums Sollbetrag where the account is Sollkonto; habenbetrag
        /// sums Habenbetrag where it is Habenkonto. Each is restricted to bookings whose
        /// counter-account Sachkontoart is in the fixed set. The caller uses the first as the USt
        /// total and the second as the VSt total.
        /// </summary>
        private static void bruttoMethodeUStZahllast(cConnection conn, int mandantNr, DateTime von, DateTime bis, out double sollbetrag, out double habenbetrag)
        {
            // Out values start at zero, so no matching accounts yields 0/0. In that case the
            // caller's zahllast is zero and neither 9230 nor 9090 is touched by it.
            sollbetrag = 0.00;
            habenbetrag = 0.00;

            string strSQL = string.Empty;
            DataTable dtbl = null;

            strSQL = "SELECT Nr FROM Konten WHERE Zahllastkonto=@Zahllastkonto";
            if (conn.Provider == cConnection.enProvider.SQLServer)
                strSQL += " AND Mandant=@Mandant";

            using (cCommand cmd = new cCommand(strSQL, conn))
            {
                cmd.Parameters.Add(new cParameter("@Zahllastkonto", true));
                if (conn.Provider == cConnection.enProvider.SQLServer)
                    cmd.Parameters.Add(new cParameter("@Mandant", mandantNr));
                // The account list is materialised and the reader closed before the loop issues
                // further commands on the same connection.
                DbDataReader reader = cmd.ExecuteReader();
                dtbl = new DataTable();
                dtbl.Load(reader);
                reader.Close();
            }

            foreach (DataRow dr in dtbl.Rows)
            {
                //Sollsumme
                strSQL = "SELECT SUM(Sollbetrag) FROM Buchungen WHERE Sollkonto=@Sollkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND Habenkonto_Sachkontoart IN (6,7,8,9,15,16)";
                using (cCommand cmd = new cCommand(strSQL, conn))
                {
                    cmd.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(dr["Nr"])));
                    cmd.Parameters.Add(new cParameter("@Startdatum", von));
                    cmd.Parameters.Add(new cParameter("@Enddatum", bis));

                    // The running total is rounded to two places after each account, not only at
                    // the end.
                    sollbetrag = cHelper.Round(sollbetrag + cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
                }

                //Habensumme
                strSQL = "SELECT SUM(Habenbetrag) FROM Buchungen WHERE Habenkonto=@Habenkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum) AND Sollkonto_Sachkontoart IN (6,7,8,9,15,16)";
                using (cCommand cmd = new cCommand(strSQL, conn))
                {
                    cmd.Parameters.Add(new cParameter("@Habenkonto", cHelper.VarToInt(dr["Nr"])));
                    cmd.Parameters.Add(new cParameter("@Startdatum", von));
                    cmd.Parameters.Add(new cParameter("@Enddatum", bis));

                    habenbetrag = cHelper.Round(habenbetrag + cHelper.VarToDbl(cmd.ExecuteScalar()), 2);
                }
            }
        }

        /// <summary>
        /// Returns two totals over all accounts flagged AFAKonto (on SQL Server, only those of this
        /// client). For each account, the SQL computes Vorsteuer minus Umsatzsteuer of bookings
        /// where it is the Sollkonto, for sollbetrag, and where it is the Habenkonto, for
        /// habenbetrag. The caller adds these to code 9230.
        /// </summary>
        private static void bruttoMethodeVStAusAnlagenkauf(cConnection conn, int mandantNr, DateTime von, DateTime bis, out double sollbetrag, out double habenbetrag)
        {
            DataTable dtbl = null;
            sollbetrag = 0.00;
            habenbetrag = 0.00;

            string strSQL = "SELECT Nr FROM Konten WHERE AFAKonto=@AFAKonto";
            if (conn.Provider == cConnection.enProvider.SQLServer)
                strSQL += " AND Mandant=@Mandant";

            using (cCommand cmd = new cCommand(strSQL, conn))
            {
                cmd.Parameters.Add(new cParameter("@AFAKonto", true));
                if (conn.Provider == cConnection.enProvider.SQLServer)
                    cmd.Parameters.Add(new cParameter("@Mandant", mandantNr));
                DbDataReader reader = cmd.ExecuteReader();
                dtbl = new DataTable();
                dtbl.Load(reader);
                reader.Close();
            }

            // Each account adds its own two differences. Example: Vorsteuer 120 and Umsatzsteuer
            // 20 on the Soll side add 100 to sollbetrag.
            foreach (DataRow dr in dtbl.Rows)
            {
                //Sollsumme
                strSQL = "SELECT SUM(Vorsteuer) - SUM(Umsatzsteuer) FROM Buchungen WHERE Sollkonto=@Sollkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)";
                using (cCommand cmd = new cCommand(strSQL, conn))
                {
                    cmd.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(dr["Nr"])));
                    cmd.Parameters.Add(new cParameter("@Startdatum", von));
                    cmd.Parameters.Add(new cParameter("@Enddatum", bis));

                    sollbetrag = cHelper.Round(sollbetrag + cHelper.VarToDbl(cmd.ExecuteScalar()), 2);

                }

                //Habensumme
                strSQL = "SELECT SUM(Vorsteuer) - SUM(Umsatzsteuer) FROM Buchungen WHERE Habenkonto=@Habenkonto AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)";
                using (cCommand cmd = new cCommand(strSQL, conn))
                {
                    cmd.Parameters.Add(new cParameter("@Habenkonto", cHelper.VarToInt(dr["Nr"])));
                    cmd.Parameters.Add(new cParameter("@Startdatum", von));
                    cmd.Parameters.Add(new cParameter("@Enddatum", bis));

                    habenbetrag = cHelper.Round(habenbetrag + cHelper.VarToDbl(cmd.ExecuteScalar()), 2);

                }
            }
        }


        /// <summary>
        /// Signs the merged sums for the GKZ_E6a column. Codes 9360, 9370, 9341, 9342 and the group
        /// 9040 to 9142 return Haben minus Soll, so credit balances come out positive. Every other
        /// code, listed or not, returns Soll minus Haben. Example: 9040 with Soll 20 and Haben 500
        /// gives 480.
        /// </summary>
        private static double e6aBetrag(string kennzahl, double sollbetrag, double habenbetrag)
        {
            switch (kennzahl)
            {
                case "9300":
                case "9310":
                case "9320":
                case "9330":
                case "9340":
                case "9350":
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
                case "9360":
                case "9370":
                case "9341":
                case "9342":
                    return cHelper.Round(habenbetrag - sollbetrag, 2);
                case "9040":
                case "9050":
                case "9060":
                case "9070":
                case "9080":
                case "9090":
                case "9093":
                case "9142":
                    return cHelper.Round(habenbetrag - sollbetrag, 2);
                case "9100":
                case "9110":
                case "9120":
                case "9130":
                case "9134":
                case "9135":
                case "9140":
                case "9150":
                case "9160":
                case "9170":
                case "9180":
                case "9190":
                case "9200":
                case "9210":
                case "9220":
                case "9226":
                case "9227":
                case "9229":
                case "9230":
                case "9233":
                case "9258":
                case "9243":
                case "9244":
                case "9245":
                case "9246":
                case "9261":
                case "9262":
                case "9259":
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
                case "9240":
                case "9250":
                case "9260":
                case "9270":
                case "9280":
                case "9290":
                case "9317":
                case "9228":
                case "9257":
                case "9319":
                case "9223":
                case "9224":
                case "9305":
                case "9289":
                case "9010":
                case "9242":
                case "9247":
                    return cHelper.Round(sollbetrag - habenbetrag, 2);

                default:
                    // Any code not listed gets the same Soll-minus-Haben result as the listed
                    // debit groups.
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
            }
        }

        /// <summary>
        /// Signs the merged sums for GKZ_K1. Haben minus Soll applies only to 9360, 9370, 9341,
        /// 9342, 9040, 9060, 9070, 9080, 9090 and 9142. 9050 is not listed here, so unlike in
        /// e6aBetrag it falls to the default Soll minus Haben.
        /// </summary>
        private static double k1Betrag(string kennzahl, double sollbetrag, double habenbetrag)
        {
            switch (kennzahl)
            {
                case "9310":
                case "9320":
                case "9330":
                case "9340":
                case "9350":
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
                case "9360":
                case "9370":
                case "9341":
                case "9342":
                    return cHelper.Round(habenbetrag - sollbetrag, 2);
                case "9040":
                case "9060":
                case "9070":
                case "9080":
                case "9090":
                case "9142":
                    return cHelper.Round(habenbetrag - sollbetrag, 2);
                case "9100":
                case "9110":
                case "9120":
                case "9130":
                case "9135":
                case "9140":
                case "9150":
                case "9160":
                case "9170":
                case "9180":
                case "9190":
                case "9200":
                case "9210":
                case "9220":
                case "9258":
                case "9230":
                case "9248":
                case "9243":
                case "9244":
                case "9245":
                case "9246":
                case "9261":
                case "9262":
                case "9263":
                case "9264":
                case "9265":
                case "9266":
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
                case "9236":
                case "9238":
                case "9240":
                case "9250":
                case "9273":
                case "9274":
                case "9260":
                case "9270":
                case "9280":
                case "9282":
                case "9284":
                case "9286":
                case "9288":
                case "9292":
                case "9293":
                case "9294":
                case "9295":
                case "9296":
                case "9297":
                case "9298":
                case "9302":
                case "9304":
                case "9306":
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
                default:
                    // Unlisted codes, including 9050 and 9300, are computed as Soll minus Haben.
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
            }
        }

        /// <summary>
        /// Signs the merged sums for GKZ_E1a. Haben minus Soll applies to 9040 to 9090, 9237, 9341,
        /// 9342, 9142, 9360, 9363 and 9370; all other codes use Soll minus Haben. Both 9230 and
        /// 9090 may be recomputed or raised afterwards by the gross-method block.
        /// </summary>
        private static double e1aBetrag(string kennzahl, double sollbetrag, double habenbetrag)
        {
            switch (kennzahl)
            {
                case "9040":
                case "9050":
                case "9060":
                case "9070":
                case "9080":
                case "9090":
                case "9237":
                case "9341":
                case "9342":
                case "9142":
                    return cHelper.Round(habenbetrag - sollbetrag, 2);
                case "9100":
                case "9110":
                case "9120":
                case "9130":
                case "9134":
                case "9135":
                case "9140":
                case "9150":
                case "9160":
                case "9170":
                case "9180":
                case "9190":
                case "9200":
                case "9210":
                case "9220":
                case "9225":
                case "9275":
                case "9226":
                case "9227":
                case "9229":
                case "9230":
                case "9234":
                case "9243":
                case "9244":
                case "9245":
                case "9246":
                case "9258":
                case "9233":
                case "9259":
                case "9261":
                case "9262":
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
                case "9310":
                case "9320":
                case "9330":
                case "9340":
                case "9350":
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
                case "9360":
                case "9363":
                case "9370":
                    return cHelper.Round(habenbetrag - sollbetrag, 2);
                case "9300":
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
                default:
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
            }
        }

        /// <summary>
        /// Signs the merged sums for GKZ_E1b. Only 9420, 9460 and 9955 return Haben minus Soll;
        /// every other code, listed or not, returns Soll minus Haben. Example: 9460 with Soll 0 and
        /// Haben 80 gives 80.
        /// </summary>
        private static double e1bBetrag(string kennzahl, double sollbetrag, double habenbetrag)
        {
            switch (kennzahl)
            {
                case "9410":
                case "9430":
                case "9440":
                case "9450":
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
                case "9420":
                case "9460":
                case "9955":
                    return cHelper.Round(habenbetrag - sollbetrag, 2);
                case "9470":
                case "9480":
                case "9490":
                case "9500":
                case "9134":
                case "9135":
                case "9505":
                case "9510":
                case "9520":
                case "9530":
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
                default:
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
            }
        }

        /// <summary>
        /// Signs the merged sums for GKZ_E1c. Haben minus Soll applies to 9630 through 9770 as
        /// listed, plus 9326; the 9610/9620, 9640 to 9671 and 9790 to 9840 groups and all unlisted
        /// codes use Soll minus Haben.
        /// </summary>
        private static double e1cBetrag(string kennzahl, double sollbetrag, double habenbetrag)
        {
            switch (kennzahl)
            {
                case "9610":
                case "9620":
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
                case "9630":
                case "9680":
                case "9690":
                case "9691":
                case "9700":
                case "9710":
                case "9720":
                case "9730":
                case "9739":
                case "9741":
                case "9743":
                case "9742":
                case "9744":
                case "9750":
                case "9745":
                case "9746":
                case "9760":
                case "9770":
                case "9326":
                    return cHelper.Round(habenbetrag - sollbetrag, 2);
                case "9640":
                case "9650":
                case "9660":
                case "9670":
                case "9671":
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
                case "9790":
                case "9800":
                case "9810":
                case "9820":
                case "9830":
                case "9835":
                case "9840":
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
                default:
                    return cHelper.Round(sollbetrag - habenbetrag, 2);
            }
        }
    }
}
