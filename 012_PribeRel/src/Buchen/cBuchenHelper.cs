/*
 * Derives the next document number (Belegnummer) or running booking number from what the
 * accounting tables already hold, and reads account lists, account kinds and balances. Each number
 * method first selects a last value, either from Belegkreis_Nummern or from the latest row across
 * Buchungen and Stapel_Buchungen. It then increments the numeric part while keeping the text
 * before it and the digit width. Access databases are queried without the Mandant and
 * Wirtschaftsjahr filters that the other queries add. Every query here is a SELECT, so a returned
 * number is not reserved, and overloads taking a DbTransaction run their read inside it.
 */
using static PribeRel.SMST_Win1AFiBu;
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace PribeRel.Buchen
{
    public sealed class cBuchenHelper
    {
        #region Variablen
        /// <summary>
        /// Static, so one value is shared by every caller in the process; it starts as false.
        /// </summary>
        public static bool OPAusgleichBuchungstextAutomatik = false;

        /// <summary>
        /// Process-wide static state like the flag above; the Debitoren value and the Kreditoren
        /// value are kept apart and both start at 0.
        /// </summary>
        public static int OPAusgleichDebitorenBuchungstextAutomatik = 0;
        public static int OPAusgleichKreditorenBuchungstextAutomatik = 0;

        /// <summary>
        /// Codes 0 to 3 for the kind of a booking line. Being const, the numbers are copied into
        /// calling code at compile time, so changing one requires rebuilding every assembly that
        /// uses it.
        /// </summary>
        public const int Buchungszeilentyp_Normal = 0;
        public const int Buchungszeilentyp_USt = 1;
        public const int Buchungszeilentyp_Rundungsdifferenz = 2;
        public const int Buchungszeilentyp_Durchbuchung = 3;
        #endregion

        #region Functions
        /// <summary>
        /// Liefert die neue Belegnummer aus einem Belegkreis
        /// </summary>
        /// <param name="belegkreis"></param>
        /// <param name="db"></param>
        /// <param name="trans"></param>
        /// <param name="mandant"></param>
        /// <param name="wirtschaftsjahr"></param>
        /// <returns></returns>
        public static string BelegnummerErmitteln(string belegkreis, SMSDatenbank db, DbTransaction trans, int mandant, int? wirtschaftsjahr)
        {
            // Forwards to the SMSDatenbank lookup. The client number passed on is db.Mandant,
            // while the year comes from the wirtschaftsjahr argument. A null year therefore fails
            // inside the lookup on SQL Server and yields "001".
            return fibuBelegnummerErmitteln(belegkreis, db, trans, db.Mandant, wirtschaftsjahr);
        }

        /// <summary>
        /// Liefert die neue Belegnummer aus einem Belegkreis
        /// </summary>
        /// <param name="belegkreis"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public static string BelegnummerErmitteln(string belegkreis, SMSDatenbank db)
        {
            // Variant without a transaction that takes both client and fiscal year from the
            // database object itself.
            return fibuBelegnummerErmitteln(belegkreis, db, null, db.Mandant, db.Wirtschaftsjahr);
        }

        /// <summary>
        /// Liefert die neue Belegnummer aus einem Belegkreis
        /// </summary>
        /// <param name="belegkreis"></param>
        /// <param name="conn"></param>
        /// <param name="mandant"></param>
        /// <param name="wirtschaftsjahr"></param>
        /// <returns></returns>
        public static string BelegnummerErmitteln(string belegkreis, RalvaFen.cConnection conn, int mandant, int? wirtschaftsjahr)
        {
            // Same lookup for a bare connection. Here the caller's mandant and wirtschaftsjahr are
            // used directly, and no transaction is attached.
            return fibuBelegnummerErmitteln(belegkreis, conn, null, mandant, wirtschaftsjahr);
        }

        /// <summary>
        /// Erhöht eine Belegnummer um 1
        /// </summary>
        /// <param name="belegkreis"></param>
        /// <param name="letztenummer"></param>
        /// <returns></returns>
        public static string BelegnummerErmitteln(string belegkreis, string letztenummer)
        {
            // Pure string increment of the trailing digit run, with no database access. An empty
            // input falls through both branches and returns an empty string.
            var res = string.Empty;

            // A null letztenummer throws here, since Length is read before any other check.
            if (letztenummer.Length > 0 && letztenummer != "0")
            {
                String wert = letztenummer;
                String nurnummer = "";
                // Scans from the right. At each step wert still ends at position i, so Substring(i
                // - 1, 1) is its last character. Digits move from wert into nurnummer until a
                // non-digit is hit or wert is empty; the empty check also keeps i - 1 from going
                // negative.
                for (int i = letztenummer.Length; i >= 0; i--)
                {
                    if (wert.Length > 0)
                    {
                        String ziffer = wert.Substring(i - 1, 1);
                        // Only the ASCII characters 0 to 9 count as digits, so the text that
                        // reaches Int32.Parse below is always unsigned digits. A value above
                        // Int32.MaxValue throws OverflowException there.
                        if ((ziffer != "0")
                            && (ziffer != "1")
                            && (ziffer != "2")
                            && (ziffer != "3")
                            && (ziffer != "4")
                            && (ziffer != "5")
                            && (ziffer != "6")
                            && (ziffer != "7")
                            && (ziffer != "8")
                            && (ziffer != "9"))
                        {
                            break;
                        }
                        // wert keeps everything left of the digit run found so far, and nurnummer
                        // keeps the run itself, leading zeros included.
                        wert = letztenummer.Substring(0, i - 1);
                        nurnummer = letztenummer.Substring(i - 1);
                    }
                }

                // Trace for "RE0099": nurnummer is "0099" and wert is "RE". 99 + 1 gives "100",
                // and since 6 - 2 - 3 = 1 is positive, the number is padded back to four digits,
                // giving "RE0100". For "A99" the sum "100" no longer fits, 3 - 1 - 3 is negative,
                // and the result grows to "A100".
                if (nurnummer.Length > 0)
                {
                    // Leading zeros vanish in the parse ("0099" becomes 99), which is why the
                    // width is restored from the original length below.
                    string number = (Int32.Parse(nurnummer) + 1).ToString();
                    if (letztenummer.Length - wert.Length - number.Length > 0)
                    {
                        res = wert + number.PadLeft(letztenummer.Length - wert.Length, '0');
                    }
                    else
                    {
                        res = wert + number;
                    }
                }
                else
                {
                    // No trailing digits, e.g. "ABC": the text is returned unchanged, so repeated
                    // calls give the same number.
                    res = wert;
                }
            }
            else if (letztenummer == "0")
            {
                // A bare "0" restarts the series at "001".
                res = "001";
            }

            return res;
        }

        /// <summary>
        /// Liefert die neue Belegnummer aus einem Belegkreis
        /// </summary>
        /// <param name="belegkreis"></param>
        /// <param name="db"></param>
        /// <param name="trans"></param>
        /// <param name="mandant"></param>
        /// <param name="wirtschaftsjahr"></param>
        /// <returns></returns>
        private static string fibuBelegnummerErmitteln(string belegkreis, SMSDatenbank db, DbTransaction trans, int? mandant, int? wirtschaftsjahr)
        {
            // Any exception in this block is caught at the end and turned into "001". That
            // includes a database error, a null mandant or year on SQL Server, and an overflow in
            // Int32.Parse.
            try
            {
                string sql = string.Empty;

                // Access reads the row by Belegkreis alone; every other provider also filters on
                // Mandant and Wirtschaftsjahr.
                if (db.Conn.Provider == RalvaFen.cConnection.enProvider.Access)
                {
                    sql = "SELECT letzte_Belegnummer FROM Belegkreis_Nummern WHERE Belegkreis LIKE @Belegkreis";
                }
                else
                {
                    // LIKE compares by pattern, so wildcard characters in belegkreis can match
                    // several rows; ExecuteScalar then takes the first column of the first row
                    // returned.
                    sql = "SELECT letzte_Belegnummer FROM Belegkreis_Nummern WHERE Belegkreis LIKE @Belegkreis AND Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                }

                using (var cmd = new RalvaFen.cCommand(sql, db.Conn))
                {
                    // Attaching the caller's transaction makes the read part of it, so values
                    // changed earlier in the same transaction are seen.
                    if (trans != null)
                    {
                        cmd.Transaction = trans;
                    }

                    // belegkreis goes in as a parameter value, so it is never spliced into the SQL
                    // text.
                    cmd.Parameters.Add(new RalvaFen.cParameter("@Belegkreis", belegkreis));

                    // The filter values are added only for SQL Server. mandant.Value and
                    // wirtschaftsjahr.Value throw on null, and the catch turns that into "001".
                    if (db.Conn.Provider == RalvaFen.cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Mandant", mandant.Value));
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Wirtschaftsjahr", wirtschaftsjahr.Value));
                    }

                    // Trimming matters: a trailing space would stop the digit scan at once. For
                    // example, an untrimmed "RE12 " would come back as "RE12 " without being
                    // incremented.
                    string letztenummer = cHelper.VarToString(cmd.ExecuteScalar()).Trim();

                    string res = string.Empty;

                    // A missing or empty stored value starts the Belegkreis at "001", as does a
                    // stored "0".
                    if (string.IsNullOrEmpty(letztenummer))
                    {
                        return "001";
                    }
                    else if (letztenummer.Length > 0 && letztenummer != "0")
                    {
                        // Same trailing-digit increment as the public string overload. Example
                        // "B-009": nurnummer is "009" and wert is "B-"; 9 + 1 gives "10", and 5 -
                        // 2 - 2 = 1 pads it to "010", giving "B-010".
                        String wert = letztenummer;
                        String nurnummer = "";
                        for (int i = letztenummer.Length; i >= 0; i--)
                        {
                            if (wert.Length > 0)
                            {
                                String ziffer = wert.Substring(i - 1, 1);
                                if ((ziffer != "0")
                                    && (ziffer != "1")
                                    && (ziffer != "2")
                                    && (ziffer != "3")
                                    && (ziffer != "4")
                                    && (ziffer != "5")
                                    && (ziffer != "6")
                                    && (ziffer != "7")
                                    && (ziffer != "8")
                                    && (ziffer != "9"))
                                {
                                    break;
                                }
                                wert = letztenummer.Substring(0, i - 1);
                                nurnummer = letztenummer.Substring(i - 1);
                            }
                        }

                        if (nurnummer.Length > 0)
                        {
                            string number = (Int32.Parse(nurnummer) + 1).ToString();
                            if (letztenummer.Length - wert.Length - number.Length > 0)
                            {
                                res = wert + number.PadLeft(letztenummer.Length - wert.Length, '0');
                            }
                            else
                            {
                                res = wert + number;
                            }
                        }
                        else
                        {
                            res = wert;
                        }
                    }
                    else if (letztenummer == "0")
                    {
                        res = "001";
                    }

                    // Belegkreis_Nummern is only read here and the returned number is not written
                    // back, so two calls without an update in between give the same result.
                    return res;
                }
            }
            catch
            {
                return "001";
            }
        }

        /// <summary>
        /// Liefert die neue Belegnummer aus einem Belegkreis
        /// </summary>
        /// <param name="belegkreis"></param>
        /// <param name="conn"></param>
        /// <param name="trans"></param>
        /// <param name="mandant"></param>
        /// <param name="wirtschaftsjahr"></param>
        /// <returns></returns>
        private static string fibuBelegnummerErmitteln(string belegkreis, RalvaFen.cConnection conn, DbTransaction trans, int? mandant, int? wirtschaftsjahr)
        {
            // Twin of the SMSDatenbank version, working on a bare connection. The provider check,
            // filters, trimming and increment are the same, and any exception again gives "001".
            try
            {
                string sql = string.Empty;

                if (conn.Provider == RalvaFen.cConnection.enProvider.Access)
                {
                    sql = "SELECT letzte_Belegnummer FROM Belegkreis_Nummern WHERE Belegkreis LIKE @Belegkreis";
                }
                else
                {
                    sql = "SELECT letzte_Belegnummer FROM Belegkreis_Nummern WHERE Belegkreis LIKE @Belegkreis AND Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                }

                using (var cmd = new RalvaFen.cCommand(sql, conn))
                {
                    if (trans != null)
                    {
                        cmd.Transaction = trans;
                    }

                    cmd.Parameters.Add(new RalvaFen.cParameter("@Belegkreis", belegkreis));

                    if (conn.Provider == RalvaFen.cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Mandant", mandant.Value));
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Wirtschaftsjahr", wirtschaftsjahr.Value));
                    }

                    string letztenummer = cHelper.VarToString(cmd.ExecuteScalar()).Trim();

                    string res = string.Empty;

                    if (string.IsNullOrEmpty(letztenummer))
                    {
                        return "001";
                    }
                    else if (letztenummer.Length > 0 && letztenummer != "0")
                    {
                        String wert = letztenummer;
                        String nurnummer = "";
                        for (int i = letztenummer.Length; i >= 0; i--)
                        {
                            if (wert.Length > 0)
                            {
                                String ziffer = wert.Substring(i - 1, 1);
                                if ((ziffer != "0")
                                    && (ziffer != "1")
                                    && (ziffer != "2")
                                    && (ziffer != "3")
                                    && (ziffer != "4")
                                    && (ziffer != "5")
                                    && (ziffer != "6")
                                    && (ziffer != "7")
                                    && (ziffer != "8")
                                    && (ziffer != "9"))
                                {
                                    break;
                                }
                                wert = letztenummer.Substring(0, i - 1);
                                nurnummer = letztenummer.Substring(i - 1);
                            }
                        }

                        // Example "X9": nurnummer "9" becomes "10", 2 - 1 - 2 is negative, so no
                        // padding is applied and the result is "X10".
                        if (nurnummer.Length > 0)
                        {
                            string number = (Int32.Parse(nurnummer) + 1).ToString();
                            if (letztenummer.Length - wert.Length - number.Length > 0)
                            {
                                res = wert + number.PadLeft(letztenummer.Length - wert.Length, '0');
                            }
                            else
                            {
                                res = wert + number;
                            }
                        }
                        else
                        {
                            res = wert;
                        }
                    }
                    else if (letztenummer == "0")
                    {
                        res = "001";
                    }

                    // As in the twin, nothing is written to Belegkreis_Nummern.
                    return res;
                }
            }
            catch
            {
                return "001";
            }
        }

        /// <summary>
        /// Liefert die neue Belegnummer für Buchungen der Kasse/Bank Buchungsmaske
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static string BelegnummerErmittelnKB(SMSDatenbank db, System.Data.Common.DbTransaction trans)
        {
            // "001" is the result when neither table has a row.
            string res = "001";

            // Takes the Belegnummer of the latest booking by Belegdatum, with geaendert_am
            // breaking ties, across Buchungen and Stapel_Buchungen. This is the most recent
            // number, not necessarily the highest. There is no try/catch, so query errors reach
            // the caller.
            using (var cmd = new RalvaFen.cCommand("SELECT TOP 1 Belegnummer FROM (SELECT Belegnummer, Belegdatum, geaendert_am FROM Buchungen UNION ALL SELECT Belegnummer, Belegdatum, geaendert_am FROM Stapel_Buchungen ) ORDER BY Belegdatum DESC, geaendert_am DESC", db.Conn, trans))
            {
                System.Data.Common.DbDataReader dr = cmd.ExecuteReader();

                // HasRows is false only when the union returns nothing, and the default "001" is
                // kept.
                if (dr.HasRows)
                {
                    dr.Read();

                    res = cHelper.VarToString(dr["Belegnummer"]);

                    #region Add one to the Belegnumber
                    string text = res;
                    // Leading ASCII letters form the prefix groupText. Everything after them is
                    // treated as the number part, and its width is kept.
                    string pattern = @"^[a-zA-Z]+";
                    string groupText = Regex.Match(text, pattern).Value;
                    string numberPart = Regex.Replace(text, pattern, "");
                    int savedNumber = 0;
                    // TryParse leaves savedNumber at 0 when the rest is not a plain integer. For
                    // example, "R7-0099" gives prefix "R" and number part "7-0099", so the result
                    // is "R000001" rather than an increment.
                    int.TryParse(numberPart, out savedNumber);
                    // The width counts leading zeros, so "007" has width 3.
                    int savedStringNumberLength = numberPart.Length;

                    // Adds a digit when the incremented value reaches the next power of ten. For
                    // "KB999", 1000 / 10^3 equals 1, so the width becomes 4 and the result is
                    // "KB1000". An empty number part has width 0; 1 / 10^0 equals 1, so the result
                    // is the prefix plus "1".
                    savedStringNumberLength = ((savedNumber + 1) / Math.Pow(10, savedStringNumberLength)) == 1 ? savedStringNumberLength + 1 : savedStringNumberLength;

                    // The "D" format pads with zeros up to the width, so "KB099" gives "KB100" and
                    // "E007" gives "E008".
                    res = (groupText + (savedNumber + 1).ToString("D" + savedStringNumberLength.ToString())).ToString();
                    #endregion
                }
                dr.Close();
            }

            return res;
        }

        /// <summary>
        /// Liefert die neue Belegnummer für Buchungen der Einnahmen/Ausgaben Buchungsmaske
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static string BelegnummerErmittelnEA(SMSDatenbank db, System.Data.Common.DbTransaction trans, bool fuerwiederkehrendeStapelbuchungen = false)
        {
            try
            {
                string Sql = string.Empty;

                // Only rows with Splitnr=1 are read. Without the flag, the latest row by
                // Belegdatum, then geaendert_am, supplies the number.
                if (!fuerwiederkehrendeStapelbuchungen)
                {
                    Sql = "SELECT TOP 1 Belegnummer FROM (SELECT Belegnummer, Belegdatum, geaendert_am FROM Buchungen WHERE Splitnr=1 UNION ALL SELECT Belegnummer, Belegdatum, geaendert_am FROM Stapel_Buchungen WHERE Splitnr=1 ) ORDER BY Belegdatum DESC, geaendert_am DESC";
                }
                else
                {
                    // With the flag set, ordering is by geaendert_am alone, so the most recently
                    // changed row wins even if another row has a later Belegdatum.
                    Sql = "SELECT TOP 1 Belegnummer FROM (SELECT Belegnummer, Belegdatum, geaendert_am FROM Buchungen WHERE Splitnr=1 UNION ALL SELECT Belegnummer, Belegdatum, geaendert_am FROM Stapel_Buchungen WHERE Splitnr=1 ) ORDER BY geaendert_am DESC";
                }

                string res = "001";
                using (var cmd = new RalvaFen.cCommand(Sql, db.Conn, trans))
                {
                    System.Data.Common.DbDataReader dr = cmd.ExecuteReader();

                    if (dr.HasRows)
                    {
                        dr.Read();

                        res = cHelper.VarToString(dr["Belegnummer"]);

                        #region Add one to the Belegnumber
                        // Same prefix-and-digits increment as in BelegnummerErmittelnKB, e.g.
                        // "EA0041" becomes "EA0042".
                        string text = res;
                        string pattern = @"^[a-zA-Z]+";
                        string groupText = Regex.Match(text, pattern).Value;
                        string numberPart = Regex.Replace(text, pattern, "");
                        int savedNumber = 0;
                        int.TryParse(numberPart, out savedNumber);
                        int savedStringNumberLength = numberPart.Length;

                        savedStringNumberLength = ((savedNumber + 1) / Math.Pow(10, savedStringNumberLength)) == 1 ? savedStringNumberLength + 1 : savedStringNumberLength;

                        res = (groupText + (savedNumber + 1).ToString("D" + savedStringNumberLength.ToString())).ToString();
                        #endregion
                    }

                    dr.Close();
                }

                return res;
            }
            catch
            {
                // Any exception yields "001", the same value as for empty tables.
                return "001";
            }
        }

        /// <summary>
        /// Liefert die neue Belegnummer für Buchungen der Einnahmen/Ausgaben Buchungsmaske
        /// </summary>
        /// <param name="belegnummer"></param>
        /// <returns></returns>
        public static string BelegnummerErmittelnEA(string belegnummer)
        {
            // Increments a number the caller already holds, with no database access. For example,
            // "EA0099" gives "EA0100", and "EA99" gives "EA100" because 100 / 10^2 equals 1 and
            // the width grows to 3.
            try
            {
                string text = belegnummer;
                string pattern = @"^[a-zA-Z]+";
                string groupText = Regex.Match(text, pattern).Value;
                string numberPart = Regex.Replace(text, pattern, "");
                int savedNumber = 0;
                int.TryParse(numberPart, out savedNumber);
                int savedStringNumberLength = numberPart.Length;

                savedStringNumberLength = ((savedNumber + 1) / Math.Pow(10, savedStringNumberLength)) == 1 ? savedStringNumberLength + 1 : savedStringNumberLength;

                belegnummer = (groupText + (savedNumber + 1).ToString("D" + savedStringNumberLength.ToString())).ToString();
            }
            catch
            { }

            // On any exception, such as a null belegnummer rejected by Regex.Match, the input is
            // returned unchanged.
            return belegnummer;
        }

        /// <summary>
        /// Liefert die neue Belegnummer für Buchungen der Einnahmen/Ausgaben Buchungsmaske
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static string BelegnummerErmittelnEA(SMSDatenbank db)
        {
            // Same query as the transaction overload without the flag, run on db.Conn outside any
            // transaction.
            string Sql = "SELECT TOP 1 Belegnummer FROM (SELECT Belegnummer, Belegdatum, geaendert_am FROM Buchungen WHERE Splitnr=1 UNION ALL SELECT Belegnummer, Belegdatum, geaendert_am FROM Stapel_Buchungen WHERE Splitnr=1 ) ORDER BY Belegdatum DESC, geaendert_am DESC";

            // Default when no row exists. The empty catch below returns whatever res holds when
            // the failure happens.
            string res = "001";
            try
            {
                using (var cmd = new RalvaFen.cCommand(Sql, db.Conn))
                {
                    System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();

                        res = cHelper.VarToString(dr["Belegnummer"]);

                        #region Add one to the Belegnumber
                        string text = res;
                        string pattern = @"^[a-zA-Z]+";
                        string groupText = Regex.Match(text, pattern).Value;
                        string numberPart = Regex.Replace(text, pattern, "");
                        int savedNumber = 0;
                        int.TryParse(numberPart, out savedNumber);
                        int savedStringNumberLength = numberPart.Length;

                        savedStringNumberLength = ((savedNumber + 1) / Math.Pow(10, savedStringNumberLength)) == 1 ? savedStringNumberLength + 1 : savedStringNumberLength;

                        res = (groupText + (savedNumber + 1).ToString("D" + savedStringNumberLength.ToString())).ToString();
                        #endregion
                    }

                    dr.Close();
                }
            }
            catch
            { }

            return res;
        }

        /// <summary>
        /// Liefert die neue Belegnummer für Buchungen der Einnahmen/Ausgaben Buchungsmaske
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static string BelegnummerErmittelnEA(RalvaFen.cConnection conn)
        {
            // Same as the SMSDatenbank variant, but on a bare connection, with errors likewise
            // swallowed.
            string Sql = "SELECT TOP 1 Belegnummer FROM (SELECT Belegnummer, Belegdatum, geaendert_am FROM Buchungen WHERE Splitnr=1 UNION ALL SELECT Belegnummer, Belegdatum, geaendert_am FROM Stapel_Buchungen WHERE Splitnr=1 ) ORDER BY Belegdatum DESC, geaendert_am DESC";

            string res = "001";
            try
            {
                using (var cmd = new RalvaFen.cCommand(Sql, conn))
                {
                    System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();

                        res = cHelper.VarToString(dr["Belegnummer"]);

                        #region Add one to the Belegnumber
                        string text = res;
                        string pattern = @"^[a-zA-Z]+";
                        string groupText = Regex.Match(text, pattern).Value;
                        string numberPart = Regex.Replace(text, pattern, "");
                        int savedNumber = 0;
                        int.TryParse(numberPart, out savedNumber);
                        int savedStringNumberLength = numberPart.Length;

                        savedStringNumberLength = ((savedNumber + 1) / Math.Pow(10, savedStringNumberLength)) == 1 ? savedStringNumberLength + 1 : savedStringNumberLength;

                        res = (groupText + (savedNumber + 1).ToString("D" + savedStringNumberLength.ToString())).ToString();
                        #endregion
                    }

                    dr.Close();
                }
            }
            catch
            { }

            return res;
        }

        /// <summary>
        /// Liefert die Nr. für Kasse + Bank aus der Datenbank
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static string BelegnummerErmittelnKB(SMSDatenbank db)
        {
            // Unlike the transaction overload of BelegnummerErmittelnKB, this one picks the
            // greatest Belegnummer rather than the latest by date, and it reads all split lines.
            // Errors are swallowed and leave the default in place.
            string Sql = "SELECT TOP 1 Belegnummer FROM (SELECT Belegnummer FROM Buchungen UNION ALL SELECT Belegnummer FROM Stapel_Buchungen ) ORDER BY Belegnummer DESC";

            string res = "001";
            try
            {
                using (var cmd = new RalvaFen.cCommand(Sql, db.Conn))
                {
                    System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();

                        res = cHelper.VarToString(dr["Belegnummer"]);

                        #region Add one to the Belegnumber
                        string text = res;
                        string pattern = @"^[a-zA-Z]+";
                        string groupText = Regex.Match(text, pattern).Value;
                        string numberPart = Regex.Replace(text, pattern, "");
                        int savedNumber = 0;
                        int.TryParse(numberPart, out savedNumber);
                        int savedStringNumberLength = numberPart.Length;

                        savedStringNumberLength = ((savedNumber + 1) / Math.Pow(10, savedStringNumberLength)) == 1 ? savedStringNumberLength + 1 : savedStringNumberLength;

                        res = (groupText + (savedNumber + 1).ToString("D" + savedStringNumberLength.ToString())).ToString();
                        #endregion
                    }

                    dr.Close();
                }
            }
            catch
            { }

            return res;
        }

        /// <summary>
        /// Liefert die nächste oder die vorhergehende Belegnummer zur angegebenen Belegnummer
        /// </summary>
        /// <param name="belegnummer"></param>
        /// <param name="erhoehen"></param>
        /// <returns></returns>
        public static string BelegnummerErhoehenOderVerringern(string belegnummer, bool erhoehen)
        {
            // Steps the number part up or down by one while keeping the prefix and width.
            // Int32.Parse throws on a non-numeric number part, and the catch then returns the
            // input unchanged, so "R7-0099" stays "R7-0099".
            try
            {
                string text = belegnummer;
                string pattern = @"^[a-zA-Z]+";
                string groupText = Regex.Match(text, pattern).Value;
                string numberPart = Regex.Replace(text, pattern, "");
                int savedNumber = Int32.Parse(numberPart);
                int savedStringNumberLength = numberPart.Length;

                if (erhoehen)
                {
                    // Going up, for "RE999": 1000 / 10^3 equals 1, the width becomes 4, and the
                    // result is "RE1000".
                    savedStringNumberLength = ((savedNumber + 1) / Math.Pow(10, savedStringNumberLength)) == 1 ? savedStringNumberLength + 1 : savedStringNumberLength;

                    return (groupText + (savedNumber + 1).ToString("D" + savedStringNumberLength.ToString())).ToString();
                }
                else
                {
                    // Going down keeps the width, since the "D" format only pads. "RE100" gives
                    // "RE099", and "RE010" gives "RE009".
                    savedStringNumberLength = ((savedNumber - 1) / Math.Pow(10, savedStringNumberLength)) == 1 ? savedStringNumberLength + 1 : savedStringNumberLength;

                    return (groupText + (savedNumber - 1).ToString("D" + savedStringNumberLength.ToString())).ToString();
                }
            }
            catch
            {
                return belegnummer;
            }
        }

        /// <summary>
        /// Looks up the kind of an account by its internal Nr, the key column of Konten, not its
        /// Kontonummer; the transaction is attached only when one is given.
        /// </summary>
        public static EnumKONTO_SAKO_ART Sakoartermitteln(int kontonr, SMSDatenbank datenbank, DbTransaction trans)
        {
            using (var cmd = new RalvaFen.cCommand("SELECT Sachkontoart FROM Konten WHERE Nr=@Kontonr", datenbank.Conn))
            {
                if (trans != null)
                {
                    cmd.Transaction = trans;
                }

                cmd.Parameters.Add(new RalvaFen.cParameter("@Kontonr", kontonr));

                // The integer is cast without a range check, so a code that matches no enum member
                // still comes back as that raw value.
                return (EnumKONTO_SAKO_ART)cHelper.VarToInt(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Next running number within one Belegdatum: the highest Nr on that date plus one, read
        /// from Buchungen or, when stapel is true, from Stapel_Buchungen. Only those two fixed
        /// table names are concatenated, and the date travels as a parameter. Example: a highest Nr
        /// of 7 on the date gives 8.
        /// </summary>
        public static int MaxNr(bool stapel, RalvaFen.cConnection conn, DateTime belegdatum, DbTransaction trans)
        {
            using (var cmd = new RalvaFen.cCommand("SELECT MAX(Nr) FROM " + (stapel == false ? "Buchungen" : "Stapel_Buchungen") + " WHERE Belegdatum=@Belegdatum", conn, trans))
            {
                cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatum));
                return cHelper.VarToInt(cmd.ExecuteScalar()) + 1;
            }
        }

        /// <summary>
        /// Same query on a bare connection without a transaction.
        /// </summary>
        public static int MaxNr(bool stapel, RalvaFen.cConnection conn, DateTime belegdatum)
        {
            using (var cmd = new RalvaFen.cCommand("SELECT MAX(Nr) FROM " + (stapel == false ? "Buchungen" : "Stapel_Buchungen") + " WHERE Belegdatum=@Belegdatum", conn))
            {
                cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatum));
                return cHelper.VarToInt(cmd.ExecuteScalar()) + 1;
            }
        }

        /// <summary>
        /// Same query on db.Conn without a transaction.
        /// </summary>
        public static int MaxNr(bool stapel, SMSDatenbank db, DateTime belegdatum)
        {
            using (var cmd = new RalvaFen.cCommand("SELECT MAX(Nr) FROM " + (stapel == false ? "Buchungen" : "Stapel_Buchungen") + " WHERE Belegdatum=@Belegdatum", db.Conn))
            {
                cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatum));
                return cHelper.VarToInt(cmd.ExecuteScalar()) + 1;
            }
        }

        /// <summary>
        /// SMSDatenbank variant that runs inside the given transaction, so rows inserted earlier in
        /// it count toward the maximum.
        /// </summary>
        public static int MaxNr(bool stapel, SMSDatenbank db, DateTime belegdatum, DbTransaction trans)
        {
            using (var cmd = new RalvaFen.cCommand("SELECT MAX(Nr) FROM " + (stapel == false ? "Buchungen" : "Stapel_Buchungen") + " WHERE Belegdatum=@Belegdatum", db.Conn, trans))
            {
                cmd.Parameters.Add(new RalvaFen.cParameter("@Belegdatum", belegdatum));
                return cHelper.VarToInt(cmd.ExecuteScalar()) + 1;
            }
        }

        /// <summary>
        /// Maximale Buchungsnummer ermitteln
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static int MaxBuchungNr(SMSDatenbank db, DbTransaction trans)
        {
            string sql = string.Empty;

            // Next booking number over the whole Buchungen table on Access, or per db.Mandant and
            // db.Wirtschaftsjahr on other providers. Stapel_Buchungen is not looked at here.
            if (db.Conn.Provider == RalvaFen.cConnection.enProvider.Access)
            {
                sql = "SELECT MAX(Buchungsnummer) FROM Buchungen";
            }
            else
            {
                sql = "SELECT MAX(Buchungsnummer) FROM Buchungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
            }

            using (var cmd = new RalvaFen.cCommand(sql, db.Conn, trans))
            {
                // The filter values are added only for SQL Server, matching the filtered SQL text
                // above.
                if (db.Conn.Provider == RalvaFen.cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new RalvaFen.cParameter("@Mandant", db.Mandant));
                    cmd.Parameters.Add(new RalvaFen.cParameter("@Wirtschaftsjahr", db.Wirtschaftsjahr));
                }

                return cHelper.VarToInt(cmd.ExecuteScalar()) + 1;
            }
        }

        /// <summary>
        /// Loads every account, ordered by Kontonummer, into display records whose account kinds
        /// and tax types are turned into label text.
        /// </summary>
        public static List<cKontoinformation> Kontenvorbereiten(RalvaFen.cConnection conn, int mandant, bool firmennameAlsKontobezeichnung = false)
        {
            var res = new List<cKontoinformation>();

            string sql = string.Empty;

            // Access ignores mandant, and other providers filter on it. Firmenname is selected
            // only in the flag variant, and the loop reads it only then; the reader would throw on
            // a column the query did not return.
            if (conn.Provider == RalvaFen.cConnection.enProvider.Access)
            {
                if (!firmennameAlsKontobezeichnung)
                {
                    sql = "SELECT Nr, Kontonummer, Bezeichnung, Sachkontoart, Typ FROM Konten ORDER BY Kontonummer";
                }
                else
                {
                    sql = "SELECT Nr, Kontonummer, Bezeichnung, Firmenname, Sachkontoart, Typ FROM Konten ORDER BY Kontonummer";
                }
            }
            else
            {
                if (!firmennameAlsKontobezeichnung)
                {
                    sql = "SELECT Nr, Kontonummer, Bezeichnung, Sachkontoart, Typ FROM Konten WHERE Mandant=@Mandant ORDER BY Kontonummer";
                }
                else
                {
                    sql = "SELECT Nr, Kontonummer, Bezeichnung, Firmenname, Sachkontoart, Typ FROM Konten WHERE Mandant=@Mandant ORDER BY Kontonummer";
                }
            }


            using (var cmd = new RalvaFen.cCommand(sql, conn))
            {
                if (conn.Provider == RalvaFen.cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new RalvaFen.cParameter("@Mandant", mandant));
                }

                System.Data.Common.DbDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    cKontoinformation ki = new cKontoinformation();
                    ki.Nr = cHelper.VarToInt(dr["Nr"]);
                    ki.Kontonummer = cHelper.VarToString(dr["Kontonummer"]);
                    if (!firmennameAlsKontobezeichnung)
                    {
                        ki.Bezeichnung = cHelper.VarToString(dr["Bezeichnung"]);
                    }
                    else
                    {
                        // With the flag set, Debitorenkonto and Kreditorenkonto accounts are
                        // labelled with Firmenname, while all others keep Bezeichnung.
                        if (cHelper.VarToInt(dr["Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto
                            || cHelper.VarToInt(dr["Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                        {
                            ki.Bezeichnung = cHelper.VarToString(dr["Firmenname"]);
                        }
                        else
                        {
                            ki.Bezeichnung = cHelper.VarToString(dr["Bezeichnung"]);
                        }
                    }

                    // A Sachkontoart code without a case here leaves the Sachkontoart property
                    // null, its default.
                    switch (cHelper.VarToInt(dr["Sachkontoart"]))
                    {
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto:
                            ki.Sachkontoart = "Aufwandskonto";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank:
                            ki.Sachkontoart = "Bank";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto:
                            ki.Sachkontoart = "Bestandskonto";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto:
                            ki.Sachkontoart = "Debitorenkonto";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorensammelkonto:
                            ki.Sachkontoart = "Debitoren Sammelkonto";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto:
                            ki.Sachkontoart = "Ertragskonto";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertrags_Aufwandskonto:
                            ki.Sachkontoart = "Ertrags-/Aufwandskonto";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto:
                            ki.Sachkontoart = "Einfuhrumsatzsteuerkonto";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse:
                            ki.Sachkontoart = "Kasse";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto:
                            ki.Sachkontoart = "Kreditorenkonto";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorensammelkonto:
                            ki.Sachkontoart = "Kreditoren Sammelkonto";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto:
                            ki.Sachkontoart = "USt Konto";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen:
                            ki.Sachkontoart = "USt Konto §19 Bauleistungen";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU:
                            ki.Sachkontoart = "USt Konto EG-Steuersatz";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto:
                            ki.Sachkontoart = "Vorsteuerkonto";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen:
                            ki.Sachkontoart = "VSt Konto §19 Bauleistungen";
                            break;
                        case (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU:
                            ki.Sachkontoart = "VSt Konto EG-Steuersatz";
                            break;
                    }

                    #region Steuertyp bestimmen
                    // An unlisted Typ likewise leaves Steuertyp null.
                    switch (cHelper.VarToInt(dr["Typ"]))
                    {
                        case (int)EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar:
                            ki.Steuertyp = "nicht steuerbar";
                            break;
                        case (int)EnumKONTO_TYP.KONTO_TYP_Umsatzsteuer:
                            ki.Steuertyp = "Umsatzsteuer";
                            break;
                        case (int)EnumKONTO_TYP.KONTO_TYP_Vorsteuer:
                            ki.Steuertyp = "Vorsteuer";
                            break;
                        case (int)EnumKONTO_TYP.KONTO_TYP_Vorsteuer_teilabzugsfaehig:
                            ki.Steuertyp = "Vorsteuer teilabzugsfähig";
                            break;
                    }
                    #endregion

                    res.Add(ki);
                }
                // The reader is closed before the list is returned, and the command is disposed by
                // the using block.
                dr.Close();

                return res;
            }
        }

        /// <summary>
        /// Current balance: the debit total (opening, posted and batch) minus the credit total,
        /// rounded to 2 decimals.
        /// </summary>
        public static double AktuellerKontosaldo(RalvaFen.cConnection conn, int? kontonr, int? wirtschaftsjahrnr)
        {
            // No account number gives 0 without touching the database.
            if (!kontonr.HasValue)
            {
                return 0;
            }

            double res = 0;

            // On Access the totals are read from the Konten row with this Nr; otherwise they come
            // from the Kontensalden row for this KontoNr and Wirtschaftsjahr.
            if (conn.Provider == RalvaFen.cConnection.enProvider.Access)
            {
                using (var cmd = new RalvaFen.cCommand("SELECT Anfangssoll, Anfangshaben, Soll, Haben, Stapelbuchung_Soll, Stapelbuchung_Haben FROM Konten WHERE Nr=@Nr", conn))
                {
                    cmd.Parameters.Add(new RalvaFen.cParameter("@Nr", kontonr));

                    System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();

                        // Example: Anfangssoll 100, Soll 250.50, Stapelbuchung_Soll 10 and Haben
                        // 120.25, with the other credit columns 0, give 360.50 - 120.25 = 240.25.
                        // A negative result means the credit side is larger. A missing row leaves
                        // 0.
                        res = cHelper.Round((cHelper.VarToDbl(dr["Anfangssoll"])
                                            + cHelper.VarToDbl(dr["Soll"])
                                            + cHelper.VarToDbl(dr["Stapelbuchung_Soll"]))
                                            - (cHelper.VarToDbl(dr["Anfangshaben"])
                                            + cHelper.VarToDbl(dr["Haben"])
                                            + cHelper.VarToDbl(dr["Stapelbuchung_Haben"]))
                                            ,2);
                    }
                    dr.Close();
                }
            }
            else
            {
                // Only the non-Access path needs the year; without it the result is 0.
                if (!wirtschaftsjahrnr.HasValue)
                {
                    return 0;
                }

                using (var cmd = new RalvaFen.cCommand("SELECT Anfangssoll, Anfangshaben, Soll, Haben, Stapelbuchung_Soll, Stapelbuchung_Haben FROM Kontensalden WHERE KontoNr=@Kontonr AND Wirtschaftsjahr=@Wirtschaftsjahr", conn))
                {
                    cmd.Parameters.Add(new RalvaFen.cParameter("@Kontonr", kontonr));
                    cmd.Parameters.Add(new RalvaFen.cParameter("@Wirtschaftsjahr", wirtschaftsjahrnr));

                    System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();

                        res = cHelper.Round((cHelper.VarToDbl(dr["Anfangssoll"])
                                            + cHelper.VarToDbl(dr["Soll"])
                                            + cHelper.VarToDbl(dr["Stapelbuchung_Soll"]))
                                            - (cHelper.VarToDbl(dr["Anfangshaben"])
                                            + cHelper.VarToDbl(dr["Haben"])
                                            + cHelper.VarToDbl(dr["Stapelbuchung_Haben"]))
                                            ,2);
                    }
                    dr.Close();
                }
            }

            return res;
        }

        public static bool IsSkontokonto(int kontonr, SMSDatenbank db)
        {
            // True when at least one USt row names this account as ErhalteneSkonti or
            // GewaehrteSkonti. COUNT returns 0, not NULL, when nothing matches.
            using (var cmd = new RalvaFen.cCommand("SELECT COUNT(Nr) AS myCounter FROM USt WHERE ErhalteneSkonti=@Kontonr OR GewaehrteSkonti=@Kontonr", db.Conn))
            {
                cmd.Parameters.Add(new RalvaFen.cParameter("@Kontonr", kontonr));
                if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                {
                    return true;
                }

                return false;
            }
        }
        #endregion
    }

    #region Class cKontoinformation
    /// <summary>
    /// Display record filled by Kontenvorbereiten. Sachkontoart and Steuertyp hold label text
    /// rather than numeric codes, and stay null for codes that method does not map.
    /// </summary>
    public class cKontoinformation
    {
        #region Variablen
        /// <summary>
        /// Internal key read from Konten.Nr, the column Sakoartermitteln filters on.
        /// </summary>
        public int Nr { get; set; }
        /// <summary>
        /// Account number as text, also the sort key of Kontenvorbereiten.
        /// </summary>
        public string Kontonummer { get; set; }
        /// <summary>
        /// Holds Bezeichnung or, in the Firmenname variant for Debitorenkonto and Kreditorenkonto
        /// accounts, Firmenname.
        /// </summary>
        public string Bezeichnung { get; set; }
        public string Sachkontoart { get; set; }
        public string Steuertyp { get; set; }
        #endregion
    }

    /// <summary>
    /// Plain holder of an account number, two amounts and a Sollseite flag.
    /// </summary>
    public class cGeladeneKontenInformation
    {
        #region Variablen
        public int KontoNr { get; set; }
        public double Betrag { get; set; }
        public double Betrag_2 { get; set; }
        public bool Sollseite { get; set; }
        #endregion
    }
    #endregion
}
