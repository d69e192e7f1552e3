/*
 * Reads bookings for a date range from the Buchungen table, which is joined twice to Konten, once
 * for each side. ErmittleZMBuchungen returns them as single lines, and ErmittleZMDaten sums them
 * per UID into cZMDetail records. XMLErstellen then writes those records into an XML file.
 * ErmittleZMDaten replaces the shared zmDetails list and stores the period in zrVon/zrBis, and
 * XMLErstellen reads all three. Without a prior successful ErmittleZMDaten call, zmDetails is
 * null, so XMLErstellen's detail loop throws and the method returns false unless
 * gesamtrueckziehung is set. Details are merged by key through ermittleDetail and
 * ermittleKonsiDetail, and BuildWhereSQL supplies the provider-specific filter for the summing
 * query.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Xml;
using RalvaFen;

namespace PribeRel.UVA
{
    /// <summary>
    /// Keeps the provider and mandant fixed from construction, plus the results and period of the
    /// latest query calls. Each query call assigns a new list instead of clearing the old one, so a
    /// list handed out by an earlier call is not changed by later calls.
    /// </summary>
    public sealed class cZMErmittelnAktion
    {
        #region " Declaration "
        /// <summary>
        /// Aggregated results, keyed either by UID plus Dreiecksgeschaeft/SoLei or by UID plus
        /// Klag/KlagUID. Null until ErmittleZMDaten runs, and read by XMLErstellen when it builds
        /// the ZM elements.
        /// </summary>
        private List<cZMDetail> zmDetails;
        /// <summary>
        /// Set only when ErmittleZMDaten completes; if that call throws, the value from an earlier
        /// successful call (or null) remains.
        /// </summary>
        private DateTime? zrVon;
        private DateTime? zrBis;

        /// <summary>
        /// Selects the SQL dialect and decides whether a Mandant condition is added. The queries in
        /// this class test for SQLServer or for Access at different places.
        /// </summary>
        private cConnection.enProvider _provider;
        private int _mandant;

        /// <summary>
        /// Line-level rows filled by ErmittleZMBuchungen; a fresh list is created on every call.
        /// </summary>
        private List<cZMBuchung> zmBuchungszeilen;
        #endregion

        #region "public Methods"
        /// <summary>
        /// Start of the period stored by the last successful ErmittleZMDaten call; null before any
        /// such call.
        /// </summary>
        public DateTime? ZRVon
        {
            get
            {
                return zrVon;
            }
        }

        /// <summary>
        /// End of that period; XMLErstellen also uses its year to decide whether KLAG and UID_UE
        /// are written.
        /// </summary>
        public DateTime? ZRBis
        {
            get
            {
                return zrBis;
            }
        }

        /// <summary>
        /// Neither value is checked. mandant is bound as a parameter only for SQLServer, while
        /// BuildWhereSQL inlines it for every provider other than Access.
        /// </summary>
        public cZMErmittelnAktion(cConnection.enProvider provider, int mandant)
        {
            this._provider = provider;
            this._mandant = mandant;
        }

        /// <summary>
        /// Returns one cZMBuchung per matching booking, ordered by Belegdatum then Belegnummer.
        /// kleinunternehmer changes only the last filter: without it, the side opposite the 3/5
        /// account must have USt_Typ 1; with it, a non-empty UID is required instead. Exceptions
        /// from opening or querying are not caught here, unlike in ErmittleZMDaten.
        /// </summary>
        public List<cZMBuchung> ErmittleZMBuchungen(DateTime von, DateTime bis, string connectionstring, bool kleinunternehmer, bool mitKontobezeichnung)
        {
            StringBuilder builder = new StringBuilder();
            this.zmBuchungszeilen = new List<cZMBuchung>();

            // Both branches share the SELECT, joins, date range, Mandant and nicht_auf_ZM filters,
            // and ordering; they differ only in the final pairing condition.
            if (!kleinunternehmer)
            {
                builder.Append("SELECT Belegdatum, Buchungen.Nr, Splitnr, Belegkreis, Belegnummer, Buchungstext, Sollbetrag, Sollkonto_Sachkontoart, Habenbetrag, Habenkonto_Sachkontoart, Konten.Kontonummer AS Sollkontonummer, ");
                builder.Append("Konten.Bezeichnung AS Sollkontobezeichnung, Konten_1.Kontonummer AS Habenkontonummer, Konten_1.Bezeichnung AS Habenkontobezeichnung, Buchungen.UID, Dreiecksgeschaeft, auf_ZM_beruecksichtigen, SoLei ");
                builder.Append("FROM (Buchungen LEFT JOIN Konten ON Buchungen.Sollkonto=Konten.Nr) LEFT JOIN Konten AS Konten_1 ON Buchungen.Habenkonto= Konten_1.Nr ");
                // Both bounds are inclusive. If Belegdatum holds a time of day, a bis value at
                // midnight leaves out later bookings on that day.
                builder.Append("WHERE (Buchungen.Belegdatum >=@Von AND Buchungen.Belegdatum <=@Bis) ");
                // Only SQL Server gets a Mandant restriction here; for any other provider every
                // booking in the date range is considered.
                if (this._provider == cConnection.enProvider.SQLServer)
                {
                    builder.Append("AND Buchungen.Mandant=@Mandant ");
                }
                // A booking passes when a side whose Sachkontoart is 3 or 5 has an account whose
                // nicht_auf_ZM equals the bound flag (false). With the LEFT JOIN, a missing
                // account yields NULL, which never equals false, so that side does not qualify.
                builder.Append("AND (((Buchungen.Sollkonto_Sachkontoart=3 OR Buchungen.Sollkonto_Sachkontoart=5) AND Konten.nicht_auf_ZM=@KontenNichtAufZM) OR ((Buchungen.Habenkonto_Sachkontoart=3 OR Buchungen.Habenkonto_Sachkontoart=5) AND Konten_1.nicht_auf_ZM=@KontenNichtAufZM1)) ");
                // One side must be 3 or 5 and the other side 11, 12, 1 or 0. The USt_Typ check
                // applies to the side that is 3 or 5.
                builder.Append("AND (((Buchungen.Sollkonto_Sachkontoart=3 OR Buchungen.Sollkonto_Sachkontoart=5) AND (Buchungen.Habenkonto_Sachkontoart=11 OR Buchungen.Habenkonto_Sachkontoart=12 OR Buchungen.Habenkonto_Sachkontoart=1 OR Buchungen.Habenkonto_Sachkontoart=0) AND Buchungen.SollUSt_Typ=1) ");
                builder.Append("OR ((Buchungen.Sollkonto_Sachkontoart=11 OR Buchungen.Sollkonto_Sachkontoart=12 OR Buchungen.Sollkonto_Sachkontoart=1 OR Buchungen.Sollkonto_Sachkontoart=0) AND (Buchungen.Habenkonto_Sachkontoart=3 OR Buchungen.Habenkonto_Sachkontoart=5) AND Buchungen.HabenUSt_Typ=1)) ");
                builder.Append("ORDER BY Belegdatum ASC, Belegnummer ASC");
            }
            else
            {
                builder.Append("SELECT Belegdatum, Buchungen.Nr, Splitnr, Belegkreis, Belegnummer, Buchungstext, Sollbetrag, Sollkonto_Sachkontoart, Habenbetrag, Habenkonto_Sachkontoart, Konten.Kontonummer AS Sollkontonummer, ");
                builder.Append("Konten.Bezeichnung AS Sollkontobezeichnung, Konten_1.Kontonummer AS Habenkontonummer, Konten_1.Bezeichnung AS Habenkontobezeichnung, Buchungen.UID, Dreiecksgeschaeft, auf_ZM_beruecksichtigen, SoLei ");
                builder.Append("FROM (Buchungen LEFT JOIN Konten ON Buchungen.Sollkonto=Konten.Nr) LEFT JOIN Konten AS Konten_1 ON Buchungen.Habenkonto= Konten_1.Nr ");
                builder.Append("WHERE (Buchungen.Belegdatum >=@Von AND Buchungen.Belegdatum <=@Bis) ");
                if (this._provider == cConnection.enProvider.SQLServer)
                {
                    builder.Append("AND Buchungen.Mandant=@Mandant ");
                }
                builder.Append("AND (((Buchungen.Sollkonto_Sachkontoart=3 OR Buchungen.Sollkonto_Sachkontoart=5) AND Konten.nicht_auf_ZM=@KontenNichtAufZM) OR ((Buchungen.Habenkonto_Sachkontoart=3 OR Buchungen.Habenkonto_Sachkontoart=5) AND Konten_1.nicht_auf_ZM=@KontenNichtAufZM1)) ");
                // In this branch the pairing of Sachkontoarten is kept, but a non-empty UID
                // replaces the USt_Typ test.
                builder.Append("AND (((Buchungen.Sollkonto_Sachkontoart=3 OR Buchungen.Sollkonto_Sachkontoart=5) AND (Buchungen.Habenkonto_Sachkontoart=11 OR Buchungen.Habenkonto_Sachkontoart=12 OR Buchungen.Habenkonto_Sachkontoart=1 OR Buchungen.Habenkonto_Sachkontoart=0) AND LEN(Buchungen.UID)>0) ");
                builder.Append("OR ((Buchungen.Sollkonto_Sachkontoart=11 OR Buchungen.Sollkonto_Sachkontoart=12 OR Buchungen.Sollkonto_Sachkontoart=1 OR Buchungen.Sollkonto_Sachkontoart=0) AND (Buchungen.Habenkonto_Sachkontoart=3 OR Buchungen.Habenkonto_Sachkontoart=5) AND LEN(Buchungen.UID)>0)) ");
                builder.Append("ORDER BY Belegdatum ASC, Belegnummer ASC");
            }

            using (cConnection con = new cConnection(_provider, connectionstring))
            {
                con.Open();
                using (cCommand command = new cCommand(builder.ToString(), con))
                {
                    // Parameters are added in the same order their placeholders appear in the SQL:
                    // Von, Bis, optional Mandant, then the two flags. Keep both in step when
                    // editing either one.
                    command.Parameters.Add(new cParameter("Von", von));
                    command.Parameters.Add(new cParameter("Bis", bis));
                    if (this._provider == cConnection.enProvider.SQLServer)
                    {
                        command.Parameters.Add(new cParameter("@Mandant", this._mandant));
                    }
                    // Both flags are false, so accounts marked nicht_auf_ZM drop out. The same
                    // value is bound twice because the SQL references it under two names.
                    command.Parameters.Add(new cParameter("KontenNichtAufZM", false));
                    command.Parameters.Add(new cParameter("KontenNichtAufZM1", false));
                    DbDataReader rdr = command.ExecuteReader();
                    while (rdr.Read())
                    {
                        if (rdr.HasRows)
                        {
                            cZMBuchung buchung = new cZMBuchung();
                            buchung.Belegdatum = cHelper.VarToDate(rdr["Belegdatum"]);
                            buchung.BuchungNr = cHelper.VarToInt(rdr["Nr"]);
                            buchung.SplitNr = cHelper.VarToInt(rdr["Splitnr"]);
                            buchung.Belegkreis = cHelper.VarToString(rdr["Belegkreis"]);
                            buchung.Belegnummer = cHelper.VarToString(rdr["Belegnummer"]);
                            buchung.Buchungstext = cHelper.VarToString(rdr["Buchungstext"]);
                            // Example: Sollkontonummer 4000 with Sollkontobezeichnung Erlöse gives
                            // "4000 (Erlöse)"; without the flag only "4000" is stored.
                            if (mitKontobezeichnung)
                            {
                                buchung.Sollkonto = cHelper.VarToString(rdr["Sollkontonummer"]) + " (" + cHelper.VarToString(rdr["Sollkontobezeichnung"]) + ")";
                                buchung.Habenkonto = cHelper.VarToString(rdr["Habenkontonummer"]) + " (" + cHelper.VarToString(rdr["Habenkontobezeichnung"]) + ")";
                            }
                            else
                            {
                                buchung.Sollkonto = cHelper.VarToString(rdr["Sollkontonummer"]);
                                buchung.Habenkonto = cHelper.VarToString(rdr["Habenkontonummer"]);
                            }
                            // Betrag always comes from Sollbetrag. It is negated when the Soll
                            // side has Sachkontoart 3 or 5, so a Sollbetrag of 100 becomes -100;
                            // otherwise it is taken as is.
                            if (cHelper.VarToInt(rdr["Sollkonto_Sachkontoart"]) == 3 || cHelper.VarToInt(rdr["Sollkonto_Sachkontoart"]) == 5)
                            {
                                buchung.Betrag = cHelper.VarToDbl(rdr["Sollbetrag"]) * -1;
                            }
                            else
                            {
                                buchung.Betrag = cHelper.VarToDbl(rdr["Sollbetrag"]);
                            }
                            buchung.UIDNummer = cHelper.VarToString(rdr["UID"]);
                            buchung.Dreiecksgeschaeft = cHelper.VarToBool(rdr["Dreiecksgeschaeft"]);
                            // Copied as read; this query does not filter on
                            // auf_ZM_beruecksichtigen, unlike the summing query built with
                            // BuildWhereSQL.
                            buchung.aufZM = cHelper.VarToBool(rdr["auf_ZM_beruecksichtigen"]);
                            buchung.sonstigeLeistung = cHelper.VarToBool(rdr["SoLei"]);
                            zmBuchungszeilen.Add(buchung);
                        }
                    }
                }
            }

            // Returns the list just built; a later call assigns a new list to the field, so this
            // one is left as it is.
            return zmBuchungszeilen;
        }

        /// <summary>
        /// ermittelt die Zusammenfassende Meldung
        /// </summary>
        /// <returns></returns>
        public List<cZMDetail> ErmittleZMDaten(DateTime von, DateTime bis, string connectionstring, bool kleinunternehmer, ref string error)
        {
            // Every exception, including connection failures, is caught: error gets its message
            // and null is returned. zrVon/zrBis keep their previous values, while zmDetails may
            // already hold a partly filled new list.
            try
            {
                using (cConnection con = new cConnection(_provider, connectionstring))
                {
                    con.Open();
                    // Assigned inside the try block, so a failure after this point leaves the new,
                    // partial list in the field.
                    zmDetails = new List<cZMDetail>(); //lieberer ein neues Liste als Clear!!

                    //Summen aus Buchungstabelle
                    string sql = "SELECT buchungen.uid AS uid, SUM(buchungen.sollbetrag) AS summe_sollbetrag, SUM(buchungen.habenbetrag) AS summe_habenbetrag, buchungen.sollkonto_sachkontoart AS sollkonto_sako_art, buchungen.habenkonto_sachkontoart AS habenkonto_sako_art, dreiecksgeschaeft, SoLei FROM (Buchungen LEFT JOIN Konten ON Buchungen.Sollkonto = Konten.Nr) LEFT JOIN Konten AS Konten_1 ON Buchungen.Habenkonto = Konten_1.Nr WHERE " + BuildWhereSQL(kleinunternehmer) + "AND buchungen.belegdatum >= @Startdatum AND buchungen.belegdatum <= @Enddatum GROUP BY buchungen.uid,buchungen.dreiecksgeschaeft, buchungen.SoLei, buchungen.sollkonto_sachkontoart, buchungen.habenkonto_sachkontoart,buchungen.sollust_typ,buchungen.habenust_typ HAVING SUM(buchungen.sollbetrag)<>0 OR SUM(buchungen.habenbetrag)<>0 ORDER BY buchungen.uid";
                    // The query groups by UID, Dreiecksgeschaeft, SoLei, both Sachkontoarten and
                    // both USt types, so one UID can produce several rows. HAVING drops groups
                    // whose two sums are both zero, and rows come ordered by UID.
                    using (cCommand command = new cCommand(sql, con))
                    {
                        // Only the dates are bound here; any Mandant restriction comes from
                        // BuildWhereSQL as a literal in the SQL text.
                        command.Parameters.Add(new cParameter("@Startdatum", von));
                        command.Parameters.Add(new cParameter("@Enddatum", bis));
                        using (DbDataReader rdr = command.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                string uid = cHelper.VarToString(rdr["uid"]);
                                bool dreiecksgeschaeft = cHelper.VarToBool(rdr["dreiecksgeschaeft"]);
                                bool solei = cHelper.VarToBool(rdr["solei"]);
                                // Rows with the same UID, Dreiecksgeschaeft and SoLei fold into
                                // one detail. The detail is created before the Sachkontoart
                                // checks, so a row matching neither branch still adds a detail
                                // holding 0.
                                cZMDetail detail = ermittleDetail(uid, dreiecksgeschaeft, solei);
                                // If the Soll side is 11/12/1/0, the Haben sum is added;
                                // otherwise, if the Haben side is, the Soll sum is subtracted. The
                                // result is rounded to 2 places after each row. Example for one
                                // UID: a Haben sum of 1000.456 gives 1000.46, then a Soll sum of
                                // 200.10 gives 800.36.
                                if (cHelper.VarToInt(rdr["sollkonto_sako_art"]) == 11 ||
                                    cHelper.VarToInt(rdr["sollkonto_sako_art"]) == 12 ||
                                    cHelper.VarToInt(rdr["sollkonto_sako_art"]) == 1 ||
                                    cHelper.VarToInt(rdr["sollkonto_sako_art"]) == 0)
                                {
                                    detail.Bemessungsgrundlage = cHelper.Round(detail.Bemessungsgrundlage + cHelper.VarToDbl(rdr["summe_habenbetrag"]), 2);
                                }
                                else if (cHelper.VarToInt(rdr["habenkonto_sako_art"]) == 11 ||
                                    cHelper.VarToInt(rdr["habenkonto_sako_art"]) == 12 ||
                                    cHelper.VarToInt(rdr["habenkonto_sako_art"]) == 1 ||
                                    cHelper.VarToInt(rdr["habenkonto_sako_art"]) == 0)
                                {
                                    detail.Bemessungsgrundlage = cHelper.Round(detail.Bemessungsgrundlage - cHelper.VarToDbl(rdr["summe_sollbetrag"]), 2);
                                }
                            }
                            // Closing explicitly before leaving the block frees the connection for
                            // the Konsilager command that follows on the same connection.
                            rdr.Close();
                        }
                    }

                    // After summing, amounts are rounded to whole units, e.g. 800.36 becomes 800.
                    // Konsilager details added below are not passed through this loop.
                    foreach (cZMDetail detail in zmDetails)
                    {
                        detail.Bemessungsgrundlage = cHelper.Round(detail.Bemessungsgrundlage, 0);
                    }

                    //die Werte für die Konsignationslagerverkäufe aus der Konsilager-Tabelle ermitteln
                    if (bis.Year >= 2020)
                    {
                        // This part runs only when bis falls in 2020 or later. The Access text has
                        // no Mandant condition; the other text filters by Mandant.
                        if (_provider == cConnection.enProvider.Access)
                        {
                            sql = "SELECT UIDEmpfaenger, Klag, UIDKlag FROM Konsilager WHERE Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum";
                        }
                        else
                        {
                            sql = "SELECT UIDEmpfaenger, Klag, UIDKlag FROM Konsilager WHERE Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum AND Mandant=@Mandant";
                        }
                        using (cCommand command = new cCommand(sql, con))
                        {
                            command.Parameters.Add(new cParameter("@Startdatum", von));
                            command.Parameters.Add(new cParameter("@Enddatum", bis));
                            // The Mandant parameter is bound only for SQLServer, to match the
                            // placeholder in the non-Access query text.
                            if (_provider == cConnection.enProvider.SQLServer)
                            {
                                command.Parameters.Add(new cParameter("@Mandant", this._mandant));
                            }
                            using (DbDataReader rdr = command.ExecuteReader())
                            {
                                while (rdr.Read())
                                {
                                    // Each row finds or adds a detail keyed by UIDEmpfaenger, Klag
                                    // and UIDKlag. No amount is added, so repeated rows with the
                                    // same key collapse into one detail.
                                    ermittleKonsiDetail(cHelper.VarToString(rdr["UIDEmpfaenger"]), cHelper.VarToInt(rdr["Klag"]), cHelper.VarToString(rdr["UIDKlag"]));
                                }
                                rdr.Close();
                            }
                        }
                    }

                    // The period is stored only after every query succeeded; XMLErstellen writes
                    // it as ZRVON and ZRBIS.
                    zrVon = new DateTime?(von);
                    zrBis = new DateTime?(bis);
                    // Cleared on success so callers can test error for emptiness as well as the
                    // return value for null.
                    error = string.Empty;
                    return zmDetails;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Find-or-add with a linear search over zmDetails. A new detail gets UID, Klag and
        /// KlagUID; its Bemessungsgrundlage starts at the double default of 0.
        /// </summary>
        private cZMDetail ermittleKonsiDetail(string uid, int klag, string klagUID)
        {
            cZMDetail detail = zmDetails.Find(x => x.UID.Equals(uid) && x.Klag == klag && x.KlagUID.Equals(klagUID));

            if (detail == null)
            {
                detail = new cZMDetail();

                detail.UID = uid;
                detail.Klag = klag;
                detail.KlagUID = klagUID;

                zmDetails.Add(detail);
            }

            return detail;
        }

        /// <summary>
        /// Find-or-add with a linear search. A new detail starts with Bemessungsgrundlage 0, Klag 0
        /// and KlagUID null, and is appended so later rows with the same key add to it.
        /// </summary>
        private cZMDetail ermittleDetail(string uid, bool dreiecksgeschaeft, bool solei)
        {
            // string.Equals here is ordinal and case-sensitive, so UIDs differing only in letter
            // case end up as separate details.
            cZMDetail detail = zmDetails.Find(x => x.UID.Equals(uid) && x.Dreiecksgeschaeft == dreiecksgeschaeft && x.SoLei == solei);

            if (detail == null)
            {
                detail = new cZMDetail();

                detail.UID = uid;
                detail.Dreiecksgeschaeft = dreiecksgeschaeft;
                detail.SoLei = solei;

                zmDetails.Add(detail);
            }

            return detail;
        }

        /// <summary>
        /// baut die Where condition wie sie im SQL-Statement benötigt wird.
        /// </summary>
        /// <returns></returns>
        private string BuildWhereSQL(bool kleinunternehmer)
        {
            // The whole condition is built as text with no parameters. Sachkontoart values come
            // from SMST_Win1AFiBu.GetStringSachkontoart, and mandant is inlined. ertraege tests
            // the Soll side for Ertragskonto or Ertrags_Aufwandskonto, and aufwendungen tests the
            // Haben side for the same two types.
            string ertraege = "(buchungen.sollkonto_sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto) + " OR buchungen.sollkonto_sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertrags_Aufwandskonto) + ")";
            string aufwendungen = "(buchungen.habenkonto_sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto) + " OR buchungen.habenkonto_sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertrags_Aufwandskonto) + ")";

            string sql = "";
            string sql_2 = "";
            // Without kleinunternehmer, each pairing also requires USt_Typ 1 on the side opposite
            // the Ertrags-type account. With it, that test is dropped, while the UID requirement
            // below applies in both modes.
            if (!kleinunternehmer)
            {
                // sql pairs an Ertrags-type Soll side with a Debitoren, Kreditoren, Bank or Kasse
                // Haben side. sql_2 is the mirror image with the sides swapped.
                sql = "(" + ertraege + " AND (buchungen.habenkonto_sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto) + " OR buchungen.habenkonto_Sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto) + " OR buchungen.habenkonto_sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank) + " OR buchungen.habenkonto_sachkontoart=" + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse) + ") AND buchungen.sollust_typ = " + "1" + ")";
                sql_2 = "((buchungen.sollkonto_sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto) + " OR buchungen.sollkonto_sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto) + " OR buchungen.sollkonto_sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank) + " OR buchungen.sollkonto_sachkontoart=" + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse) + ") AND " + aufwendungen + " AND buchungen.habenust_typ =" + "1" + ")";
            }
            else
            {
                sql = "(" + ertraege + " AND (buchungen.habenkonto_sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto) + " OR buchungen.habenkonto_Sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto) + " OR buchungen.habenkonto_sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank) + " OR buchungen.habenkonto_sachkontoart=" + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse) + "))";
                sql_2 = "((buchungen.sollkonto_sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto) + " OR buchungen.sollkonto_sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto) + " OR buchungen.sollkonto_sachkontoart = " + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank) + " OR buchungen.sollkonto_sachkontoart=" + SMST_Win1AFiBu.GetStringSachkontoart(SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse) + ") AND " + aufwendungen + ")";
            }
            string where = string.Empty;
            // Access uses TRUE literals and ISNULL; other providers use 1, COALESCE and an inlined
            // Mandant filter. Both require a non-empty UID and auf_ZM_beruecksichtigen set. Both
            // exclude rows where the Ertrags-type side's account is flagged nicht_auf_ZM.
            if (_provider == cConnection.enProvider.Access)
            {
                where = " (buchungen.uid <> '' AND NOT ISNULL(buchungen.uid)) AND buchungen.auf_ZM_beruecksichtigen=TRUE AND NOT ((" + ertraege + " AND Konten.nicht_auf_ZM=TRUE) OR (" + aufwendungen + " AND konten_1.nicht_auf_ZM=TRUE)) AND (" + sql + " OR " + sql_2 + ")";
            }
            else
            {
                where = "LEN(COALESCE(buchungen.uid,''))>0 AND buchungen.auf_ZM_beruecksichtigen=1 AND NOT ((" + ertraege + " AND Konten.nicht_auf_ZM=1) OR (" + aufwendungen + " AND konten_1.nicht_auf_ZM=1)) AND (" + sql + " OR " + sql_2 + ") AND buchungen.Mandant=" + this._mandant.ToString();
            }
            return where;
        }

        /// <summary>
        /// Builds an XmlDocument with root ERKLAERUNGS_UEBERMITTLUNG, an optional INFO_DATEN header
        /// and one ERKLAERUNG of art U13. The ERKLAERUNG holds ALLGEMEINE_DATEN plus either one ZM
        /// element per zmDetails entry or a GESAMTRUECKZIEHUNG block, and the document is saved to
        /// dateiname. Any exception sets errmsg and returns false.
        /// </summary>
        public bool XMLErstellen(string dateiname, bool anhaengen,
               string steuernummer, string uebermittlerSteuernummer,
               string paketnummer, string kundendaten, bool gesamtrueckziehung,
               ref string errmsg)
        {
            try
            {
                // Both checks throw into the catch below, so a missing Steuernummer returns false
                // with this message and no file is written.
                if (string.IsNullOrEmpty(steuernummer))
                {
                    throw new Exception("Die Steuernummer des Mandanten ist leer." + Environment.NewLine + "Bitte bearbeiten Sie den aktuellen Mandanten" + Environment.NewLine + "und geben Sie das Finanzamt und die Steuernummer an.");
                }
                if (string.IsNullOrEmpty(uebermittlerSteuernummer))
                {
                    throw new Exception("Die Steuernummer des Übermittlers ist leer." + Environment.NewLine + "Bitte hinterlegen Sie die Steuernummer des Übermittlers unter Optionen - Einstellungen - Allgemein im Reiter Umsatzsteuervoranmeldung!");
                }
                XmlDocument xmldoc = new XmlDocument();
                // Fixed at 1 and used both as ANZAHL_ERKLAERUNGEN in the header and as SATZNR of
                // the single ERKLAERUNG.
                int SatzNR = 1;
                XmlNode node = null;
                XmlAttribute attr = null;
                XmlNode erklaerungsuebermittlung = null;
                XmlNode erklaerung = null;
                // The XML declaration is only created when not appending; it also fixes the
                // encoding that Save uses for the file.
                if (!anhaengen)
                {
                    XmlDeclaration declaration = xmldoc.CreateXmlDeclaration("1.0", "iso-8859-1", null);
                    xmldoc.AppendChild(declaration);
                }

                if (!anhaengen)
                {
                    erklaerungsuebermittlung = xmldoc.CreateNode(System.Xml.XmlNodeType.Element, "ERKLAERUNGS_UEBERMITTLUNG", string.Empty);
                    xmldoc.AppendChild(erklaerungsuebermittlung);
                }
                else
                {
                    // In append mode the root element is looked up in xmldoc, and the method
                    // throws if none is found.
                    erklaerungsuebermittlung = xmldoc.SelectSingleNode("ERKLAERUNGS_UEBERMITTLUNG");
                    if (erklaerungsuebermittlung == null)
                    {
                        throw new Exception("Die Erklärung kann an die Datei +" + dateiname + "' nicht angehängt werden da der XML Aufbau nicht dem eines U30 entspricht!");
                    }
                }

                // INFO_DATEN, carrying the transmitter's Steuernummer, Paketnummer and creation
                // time, is only written for a new document.
                if (!anhaengen)
                {
                    XmlNode info_daten = xmldoc.CreateNode(XmlNodeType.Element, "INFO_DATEN", string.Empty);

                    node = xmldoc.CreateNode(XmlNodeType.Element, "ART_IDENTIFIKATIONSBEGRIFF", string.Empty);
                    node.InnerText = "FASTNR";
                    info_daten.AppendChild(node);

                    node = xmldoc.CreateNode(XmlNodeType.Element, "IDENTIFIKATIONSBEGRIFF", string.Empty);
                    node.InnerText = uebermittlerSteuernummer;
                    info_daten.AppendChild(node);

                    node = xmldoc.CreateNode(XmlNodeType.Element, "PAKET_NR", string.Empty);
                    node.InnerText = paketnummer;
                    info_daten.AppendChild(node);

                    node = xmldoc.CreateNode(XmlNodeType.Element, "DATUM_ERSTELLUNG", string.Empty);
                    attr = xmldoc.CreateAttribute("type");
                    attr.InnerText = "datum";
                    node.Attributes.Append(attr);
                    // Uses local time. DATUM_ERSTELLUNG has a fixed yyyy-MM-dd pattern, while the
                    // "T" format below follows the current culture's long time pattern.
                    node.InnerText = string.Format("{0:yyyy-MM-dd}", DateTime.Now);
                    info_daten.AppendChild(node);

                    node = xmldoc.CreateNode(XmlNodeType.Element, "UHRZEIT_ERSTELLUNG", string.Empty);
                    node.InnerText = string.Format("{0:T}", DateTime.Now);
                    attr = xmldoc.CreateAttribute("type");
                    attr.InnerText = "uhrzeit";
                    node.Attributes.Append(attr);
                    info_daten.AppendChild(node);

                    node = xmldoc.CreateNode(XmlNodeType.Element, "ANZAHL_ERKLAERUNGEN", string.Empty);
                    node.InnerText = SatzNR.ToString();
                    info_daten.AppendChild(node);
                    erklaerungsuebermittlung.AppendChild(info_daten);
                }

                erklaerung = xmldoc.CreateNode(XmlNodeType.Element, "ERKLAERUNG", string.Empty);
                attr = xmldoc.CreateAttribute("art");
                attr.InnerText = "U13";
                erklaerung.Attributes.Append(attr);
                erklaerungsuebermittlung.AppendChild(erklaerung);
                node = xmldoc.CreateNode(XmlNodeType.Element, "SATZNR", string.Empty);
                node.InnerText = SatzNR.ToString();
                erklaerung.AppendChild(node);

                XmlNode allgdaten = xmldoc.CreateNode(XmlNodeType.Element, "ALLGEMEINE_DATEN", string.Empty);
                node = xmldoc.CreateNode(XmlNodeType.Element, "ANBRINGEN", string.Empty);
                node.InnerText = "U13";
                allgdaten.AppendChild(node);

                node = xmldoc.CreateNode(XmlNodeType.Element, "ZRVON", string.Empty);
                // Only year and month of the stored period reach the file, so any day within a
                // month yields the same ZRVON/ZRBIS text.
                node.InnerText = string.Format("{0:yyyy-MM}", cHelper.VarToDate(this.zrVon));
                attr = xmldoc.CreateAttribute("type");
                attr.InnerText = "jahrmonat";
                node.Attributes.Append(attr);
                allgdaten.AppendChild(node);

                node = xmldoc.CreateNode(XmlNodeType.Element, "ZRBIS", string.Empty);
                node.InnerText = string.Format("{0:yyyy-MM}", cHelper.VarToDate(this.zrBis));
                attr = xmldoc.CreateAttribute("type");
                attr.InnerText = "jahrmonat";
                node.Attributes.Append(attr);
                allgdaten.AppendChild(node);

                node = xmldoc.CreateNode(XmlNodeType.Element, "FASTNR", string.Empty);
                node.InnerText = steuernummer;
                allgdaten.AppendChild(node);

                // KUNDENINFO is written only when kundendaten is neither null nor empty.
                if (!string.IsNullOrEmpty(kundendaten))
                {
                    node = xmldoc.CreateNode(XmlNodeType.Element, "KUNDENINFO", string.Empty);
                    node.InnerText = kundendaten;
                    allgdaten.AppendChild(node);
                }
                erklaerung.AppendChild(allgdaten);

                // With gesamtrueckziehung, zmDetails is not read; only a GESAMTRUECK element with
                // J is written.
                if (!gesamtrueckziehung)
                {
                    foreach (cZMDetail detail in zmDetails)
                    {
                        XmlNode zmdaten = xmldoc.CreateNode(System.Xml.XmlNodeType.Element, "ZM", string.Empty);

                        node = xmldoc.CreateNode(XmlNodeType.Element, "UID_MS", string.Empty);
                        node.InnerText = detail.UID;
                        zmdaten.AppendChild(node);

                        node = xmldoc.CreateNode(XmlNodeType.Element, "SUM_BGL", string.Empty);
                        attr = xmldoc.CreateAttribute("type");
                        attr.InnerText = "kz";
                        node.Attributes.Append(attr);
                        // Uses the current culture. After ErmittleZMDaten rounds to whole units a
                        // value such as 800 prints as "800", and negative sums keep their sign.
                        node.InnerText = detail.Bemessungsgrundlage.ToString();
                        zmdaten.AppendChild(node);

                        // DREIECK and SOLEI appear only when the flag is true, always with the
                        // text 1.
                        if (detail.Dreiecksgeschaeft)
                        {
                            node = xmldoc.CreateNode(XmlNodeType.Element, "DREIECK", string.Empty);
                            node.InnerText = "1";
                            zmdaten.AppendChild(node);
                        }
                        if (detail.SoLei)
                        {
                            node = xmldoc.CreateNode(XmlNodeType.Element, "SOLEI", string.Empty);
                            node.InnerText = "1";
                            zmdaten.AppendChild(node);
                        }
                        // KLAG and UID_UE are written only for periods ending in 2020 or later,
                        // and only when set: a Klag of 0 or an empty KlagUID is left out.
                        if (cHelper.VarToDate(zrBis).Year >= 2020)
                        {
                            if (detail.Klag > 0)
                            {
                                node = xmldoc.CreateNode(XmlNodeType.Element, "KLAG", string.Empty);
                                node.InnerText = detail.Klag.ToString();
                                zmdaten.AppendChild(node);
                            }
                            if (!string.IsNullOrEmpty(detail.KlagUID))
                            {
                                node = xmldoc.CreateNode(XmlNodeType.Element, "UID_UE", string.Empty);
                                node.InnerText = detail.KlagUID;
                                zmdaten.AppendChild(node);
                            }
                        }

                        erklaerung.AppendChild(zmdaten);
                    }
                }
                else
                {
                    XmlNode gesrueck = xmldoc.CreateNode(XmlNodeType.Element, "GESAMTRUECKZIEHUNG", string.Empty);
                    node = xmldoc.CreateNode(XmlNodeType.Element, "GESAMTRUECK", string.Empty);
                    node.InnerText = "J";
                    gesrueck.AppendChild(node);

                    erklaerung.AppendChild(gesrueck);
                }
                // Save creates or overwrites dateiname. With a declaration it writes iso-8859-1;
                // without one XmlDocument falls back to UTF-8.
                xmldoc.Save(dateiname);
                errmsg = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
        }
        #endregion
    }

    /// <summary>
    /// One output line of the summary. Details from bookings use UID, Bemessungsgrundlage, SoLei
    /// and Dreiecksgeschaeft, while Konsilager details use UID, Klag and KlagUID.
    /// </summary>
    public sealed class cZMDetail
    {
        #region / Deklaration /

        #region / Eigenschaften /

        public string UID
        {
            get;
            set;
        }

        /// <summary>
        /// Summed and rounded by ErmittleZMDaten: to 2 places per row, then to whole units.
        /// </summary>
        public double Bemessungsgrundlage
        {
            get;
            set;
        }

        public bool SoLei
        {
            get;
            set;
        }

        public bool Dreiecksgeschaeft
        {
            get;
            set;
        }

        /// <summary>
        /// Written as KLAG only when greater than 0 and the period ends in 2020 or later.
        /// </summary>
        public int Klag
        {
            get;
            set;
        }

        /// <summary>
        /// Written as UID_UE only when non-empty; details created by ermittleDetail leave it null.
        /// </summary>
        public string KlagUID
        {
            get;
            set;
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// One booking line as returned by ErmittleZMBuchungen, with values converted through cHelper
    /// from the reader columns.
    /// </summary>
    public sealed class cZMBuchung
    {
        #region / Deklaration /

        #region / Eigenschaften /

        public DateTime Belegdatum
        {
            get;
            set;
        }

        public int BuchungNr
        {
            get;
            set;
        }

        public int SplitNr
        {
            get;
            set;
        }

        public string Belegkreis
        {
            get;
            set;
        }

        public string Belegnummer
        {
            get;
            set;
        }

        public string Buchungstext
        {
            get;
            set;
        }

        /// <summary>
        /// Account number, or number followed by the account name in parentheses when
        /// mitKontobezeichnung is set.
        /// </summary>
        public string Sollkonto
        {
            get;
            set;
        }

        public string Habenkonto
        {
            get;
            set;
        }

        /// <summary>
        /// Taken from Sollbetrag and negated when the Soll side's Sachkontoart is 3 or 5.
        /// </summary>
        public double Betrag
        {
            get;
            set;
        }

        public string UIDNummer
        {
            get;
            set;
        }

        public bool Dreiecksgeschaeft
        {
            get;
            set;
        }

        /// <summary>
        /// Copy of auf_ZM_beruecksichtigen; the line query returns bookings whether this is set or
        /// not.
        /// </summary>
        public bool aufZM
        {
            get;
            set;
        }

        public bool sonstigeLeistung
        {
            get;
            set;
        }
        #endregion

        #endregion
    }


    /// <summary>
    /// Holds three strings set through the constructor; the properties stay writable afterwards.
    /// </summary>
    public class cAbgabenart
    {
        #region public Properties

        public string Kuerzel
        {
            get;
            set;
        }

        public string Bezeichnung
        {
            get;
            set;
        }

        public string AA
        {
            get;
            set;
        }
        #endregion

        #region public Methods | Konstruktor

        /// <summary>
        /// Stores the arguments as given without checks, so null or empty values are kept.
        /// </summary>
        public cAbgabenart(string kuerzel, string bezeichnung, string aa)
        {
            this.Kuerzel = kuerzel;
            this.Bezeichnung = bezeichnung;
            this.AA = aa;
        }
        #endregion
    }
}
