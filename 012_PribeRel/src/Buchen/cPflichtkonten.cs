/*
 * Keeps the account numbers of a client's required accounts for one financial year in static
 * properties, filled from a row of Einstellungen. There are two PflichtkontenLaden overloads,
 * which differ only in where the connection, client and year come from. Because the values are
 * static, every caller shares them until the next load. PflichtkontenGeladen reports whether the
 * last load finished without an exception. The account properties are written only when the query
 * returns a row.
 */
using QuavoLix;
using RalvaFen;
using System.Data.Common;

namespace PribeRel.Buchen
{
    public sealed class cPflichtkonten
    {
        /// <summary>
        /// Jahresüberschuss/Jahresfehlbetrag.
        /// </summary>
        public static int JahresgewinnVerlust { get; set; }

        /// <summary>
        /// Ergebnisvortrag.
        /// </summary>
        public static int Ergebnisvortrag { get; set; }

        /// <summary>
        /// Rundungsdifferenzen.
        /// </summary>
        public static int Rundungsdifferenzen { get; set; }

        /// <summary>
        /// Erträge aus Kursgewinne.
        /// </summary>
        public static int Kursgewinne { get; set; }

        /// <summary>
        /// Aufwendungen aus Kursverluste.
        /// </summary>
        public static int Kursverluste { get; set; }

        /// <summary>
        /// Eröffnungsbilanzkonto (EBK).
        /// </summary>
        public static int Saldovortrag_Bestandskonten { get; set; }

        /// <summary>
        /// Debitorensaldovortrag.
        /// </summary>
        public static int Saldovortrag_Debitorenkonten { get; set; }

        /// <summary>
        /// Kreditorensaldovortrag.
        /// </summary>
        public static int Saldovortrag_Kreditorenkonten { get; set; }

        /// <summary>
        /// Verrechnungskonto für erhaltene Anzahlungen.
        /// </summary>
        public static int Verrechnungskonto_erhaltene_Anzahlungen { get; set; }

        /// <summary>
        /// Verrechnungskonto für geleistete Anzahlungen.
        /// </summary>
        public static int Verrechnungskonto_geleistete_Anzahlungen { get; set; }

        /// <summary>
        /// Umsatzsteuer nicht fällig.
        /// </summary>
        public static int UmsatzsteuerNichtFaellig { get; set; }

        /// <summary>
        /// Vorsteuer nicht fällig.
        /// </summary>
        public static int VorsteuerNichtFaellig { get; set; }

        /// <summary>
        /// Pflichtkonten (aktueller Mandant, aktuelles WJ) geladen.
        /// </summary>
        public static bool PflichtkontenGeladen { get; set; }

        /// <summary>
        /// Loads through db.Conn using db.Mandant and db.Wirtschaftsjahr. Any exception is caught
        /// and only sets PflichtkontenGeladen to false. Properties set by an earlier load, or by
        /// the part of this load that ran before the error, keep their values.
        /// </summary>
        public static void PflichtkontenLaden(SMSDatenbank db)
        {
            try
            {
                string strSQL = string.Empty;

                // An Access database is queried without a client and year filter, so the reader
                // takes the first row of Einstellungen it returns. The other query filters by
                // Mandant and Wirtschaftsjahr.
                if (db.Conn.Provider == cConnection.enProvider.Access)
                {
                    strSQL = "SELECT Pflichtkonto_1, Pflichtkonto_2, Pflichtkonto_3, Pflichtkonto_4, Pflichtkonto_5, Pflichtkonto_6, Pflichtkonto_7, Pflichtkonto_8, Pflichtkonto_9, Pflichtkonto_USt_nicht_faellig, Pflichtkonto_VST_Nicht_faellig, Rundungsdifferenzen_verbuchen_auf_Konto FROM Einstellungen";
                }
                else
                {
                    strSQL = "SELECT Pflichtkonto_1, Pflichtkonto_2, Pflichtkonto_3, Pflichtkonto_4, Pflichtkonto_5, Pflichtkonto_6, Pflichtkonto_7, Pflichtkonto_8, Pflichtkonto_9, Pflichtkonto_USt_nicht_faellig, Pflichtkonto_VST_Nicht_faellig, Rundungsdifferenzen_verbuchen_auf_Konto FROM Einstellungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                }

                using (cCommand cmd = new cCommand(strSQL, db.Conn))
                {
                    // Parameters are added only for SQLServer, the provider whose query uses the
                    // filter.
                    if (db.Conn.Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", db.Mandant));
                        cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", db.Wirtschaftsjahr));
                    }

                    DbDataReader dr = cmd.ExecuteReader();
                    // With no matching row nothing is assigned, yet PflichtkontenGeladen still
                    // becomes true below and the properties keep their earlier values.
                    if (dr.HasRows == true)
                    {
                        dr.Read();
                        // Columns map to properties by fixed number: Pflichtkonto_1 to 3 are the
                        // balance carry-forward accounts, 4 and 5 the exchange gain and loss
                        // accounts, 6 and 7 the annual result and result carry-forward, and 8 and
                        // 9 the down payment clearing accounts.
                        cPflichtkonten.Saldovortrag_Bestandskonten = cHelper.VarToInt(dr["Pflichtkonto_1"]);
                        cPflichtkonten.Saldovortrag_Debitorenkonten = cHelper.VarToInt(dr["Pflichtkonto_2"]);
                        cPflichtkonten.Saldovortrag_Kreditorenkonten = cHelper.VarToInt(dr["Pflichtkonto_3"]);
                        cPflichtkonten.Kursgewinne = cHelper.VarToInt(dr["Pflichtkonto_4"]);
                        cPflichtkonten.Kursverluste = cHelper.VarToInt(dr["Pflichtkonto_5"]);
                        cPflichtkonten.JahresgewinnVerlust = cHelper.VarToInt(dr["Pflichtkonto_6"]);
                        cPflichtkonten.Ergebnisvortrag = cHelper.VarToInt(dr["Pflichtkonto_7"]);
                        cPflichtkonten.Rundungsdifferenzen = cHelper.VarToInt(dr["Rundungsdifferenzen_verbuchen_auf_Konto"]);
                        cPflichtkonten.UmsatzsteuerNichtFaellig = cHelper.VarToInt(dr["Pflichtkonto_USt_nicht_faellig"]);
                        cPflichtkonten.VorsteuerNichtFaellig = cHelper.VarToInt(dr["Pflichtkonto_VSt_nicht_faellig"]);
                        cPflichtkonten.Verrechnungskonto_erhaltene_Anzahlungen = cHelper.VarToInt(dr["Pflichtkonto_8"]);
                        cPflichtkonten.Verrechnungskonto_geleistete_Anzahlungen = cHelper.VarToInt(dr["Pflichtkonto_9"]);
                    }
                    dr.Close();
                }

                // Reached only when the query and the reading finished without an exception.
                cPflichtkonten.PflichtkontenGeladen = true;
            }
            catch
            {
                cPflichtkonten.PflichtkontenGeladen = false;
            }
        }

        /// <summary>
        /// Performs the same load as the other overload, but takes the connection, client number
        /// and financial year as arguments instead of from a database object.
        /// </summary>
        public static void PflichtkontenLaden(cConnection conn, int mandantNr, int wirtschaftsjahr)
        {
            try
            {
                string strSQL = string.Empty;

                if (conn.Provider == cConnection.enProvider.Access)
                {
                    strSQL = "SELECT Pflichtkonto_1, Pflichtkonto_2, Pflichtkonto_3, Pflichtkonto_4, Pflichtkonto_5, Pflichtkonto_6, Pflichtkonto_7, Pflichtkonto_8, Pflichtkonto_9, Pflichtkonto_USt_nicht_faellig, Pflichtkonto_VST_Nicht_faellig, Rundungsdifferenzen_verbuchen_auf_Konto FROM Einstellungen";
                }
                else
                {
                    strSQL = "SELECT Pflichtkonto_1, Pflichtkonto_2, Pflichtkonto_3, Pflichtkonto_4, Pflichtkonto_5, Pflichtkonto_6, Pflichtkonto_7, Pflichtkonto_8, Pflichtkonto_9, Pflichtkonto_USt_nicht_faellig, Pflichtkonto_VST_Nicht_faellig, Rundungsdifferenzen_verbuchen_auf_Konto FROM Einstellungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                }

                using (cCommand cmd = new cCommand(strSQL, conn))
                {
                    if (conn.Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", mandantNr));
                        cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahr));
                    }

                    DbDataReader dr = cmd.ExecuteReader();
                    // As in the other overload, an empty result leaves every account property
                    // unchanged while the flag is still set to true.
                    if (dr.HasRows == true)
                    {
                        dr.Read();
                        cPflichtkonten.Saldovortrag_Bestandskonten = cHelper.VarToInt(dr["Pflichtkonto_1"]);
                        cPflichtkonten.Saldovortrag_Debitorenkonten = cHelper.VarToInt(dr["Pflichtkonto_2"]);
                        cPflichtkonten.Saldovortrag_Kreditorenkonten = cHelper.VarToInt(dr["Pflichtkonto_3"]);
                        cPflichtkonten.Kursgewinne = cHelper.VarToInt(dr["Pflichtkonto_4"]);
                        cPflichtkonten.Kursverluste = cHelper.VarToInt(dr["Pflichtkonto_5"]);
                        cPflichtkonten.JahresgewinnVerlust = cHelper.VarToInt(dr["Pflichtkonto_6"]);
                        cPflichtkonten.Ergebnisvortrag = cHelper.VarToInt(dr["Pflichtkonto_7"]);
                        cPflichtkonten.Rundungsdifferenzen = cHelper.VarToInt(dr["Rundungsdifferenzen_verbuchen_auf_Konto"]);
                        cPflichtkonten.UmsatzsteuerNichtFaellig = cHelper.VarToInt(dr["Pflichtkonto_USt_nicht_faellig"]);
                        cPflichtkonten.VorsteuerNichtFaellig = cHelper.VarToInt(dr["Pflichtkonto_VSt_nicht_faellig"]);
                        cPflichtkonten.Verrechnungskonto_erhaltene_Anzahlungen = cHelper.VarToInt(dr["Pflichtkonto_8"]);
                        cPflichtkonten.Verrechnungskonto_geleistete_Anzahlungen = cHelper.VarToInt(dr["Pflichtkonto_9"]);
                    }
                    dr.Close();
                }

                cPflichtkonten.PflichtkontenGeladen = true;
            }
            catch
            {
                // A failed load only clears the flag; it does not reset the account numbers.
                cPflichtkonten.PflichtkontenGeladen = false;
            }
        }
    }
}
