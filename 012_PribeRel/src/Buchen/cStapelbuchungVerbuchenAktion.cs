/*
 * Posts one batch booking (Stapelbuchung), identified by its number and document date, into the
 * general ledger, and for recurring batches also moves the batch on to its next date. Verbuchen
 * reads the batch header, checks the posting lock and the recurrence limits, and then opens a
 * transaction on the main connection. When cost accounting is active it opens a second transaction
 * on the cost-accounting connection. Inside these it renumbers the linked rows, copies the batch
 * lines into Buchungen, assigns running booking numbers, adjusts account and cost balances, and
 * then deletes or moves the batch and its open items. Most private helpers run one step under the
 * passed transaction and return false after writing a line to Protokoll; the caller then rolls
 * back. Both connections are kept in fields after Verbuchen and are released only by Dispose.
 */
using QuavoLix;
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Collections.Specialized;
using RalvaFen;
using static PribeRel.SMST_Win1AFiBu;
using PribeRel.KoRe;

namespace PribeRel.Buchen
{
    /// <summary>
    /// Callers set the connection settings, StapelbuchungNr, Belegdatum and the option properties,
    /// then call Verbuchen once. Afterwards they read Protokoll, Hinweis, Belegkreis and
    /// Belegnummer, and finally call Dispose so the connections opened by Verbuchen are closed.
    /// </summary>
    public class cStapelbuchungVerbuchenAktion : IDisposable
    {
        /// <summary>
        /// Main accounting connection, created and opened in Verbuchen. Every ledger, open-item,
        /// WEB and document statement in this class runs on it, under trans once the transaction
        /// has begun.
        /// </summary>
        private cConnection conn = null;
        /// <summary>
        /// Cost-accounting connection, opened only when KoreAktiv is true. The Kosten_Buchungen
        /// statements and the cost-centre and cost-carrier balance updates run on it under
        /// transKore.
        /// </summary>
        private cConnection connKore = null;
        public cConnection.enProvider Provider { get; set; }
        public string ConnectionString { get; set; }
        public string ConnectionStringKoRe { get; set; }
        /// <summary>
        /// Value date taken from the batch header. It stays null when the column holds no date, and
        /// then the moved recurring batch and its copied open items use the new document date
        /// instead.
        /// </summary>
        private DateTime? valutadatum = null;
        /// <summary>
        /// Recurrence flag from the batch header. Verbuchen can clear it when the next date falls
        /// outside the allowed range, and from then on the run follows the non-recurring path: the
        /// batch is deleted and its pending totals are reduced.
        /// </summary>
        private bool wiederkehrend = false;
        /// <summary>
        /// Number of interval units added to the dates of a recurring batch. It is interpreted as
        /// months or as days depending on wiederkehrend_IntervallTyp.
        /// </summary>
        private int wiederkehrend_Intervall = 0;
        /// <summary>
        /// Interval unit from the header: 1 adds months, and any other value adds days.
        /// </summary>
        private int wiederkehrend_IntervallTyp = 0;
        /// <summary>
        /// When the header marks the batch as locked, Verbuchen stops before opening any
        /// transaction and writes nothing to the database.
        /// </summary>
        private bool buchungssperre = false;

        #region "Properties"
        /// <summary>
        /// Lower bound of the range that the next recurring document date must fall within. The
        /// protocol message describes this range as the current fiscal year.
        /// </summary>
        public DateTime EinstellungVon { get; set; }
        /// <summary>
        /// Upper bound of the same range. A next date later than this ends the recurrence for this
        /// batch.
        /// </summary>
        public DateTime EinstellungBis { get; set; }
        /// <summary>
        /// Number of the batch booking being posted. Together with Belegdatum it is the key used to
        /// find batch lines and every linked row that still carries the batch number.
        /// </summary>
        public int StapelbuchungNr { get; set; }

        /// <summary>
        /// Document date of the batch. It is part of every lookup key, and the ledger lines copied
        /// into Buchungen keep this date.
        /// </summary>
        public DateTime Belegdatum { get; set; }
        /// <summary>
        /// Optional end date for recurrence. The check runs only when ToOADate() is positive, so an
        /// unset DateTime (which converts to 0) disables it.
        /// </summary>
        public DateTime WiederkehrendBis { get; set; }
        /// <summary>
        /// Enables the cost-accounting connection and transaction, the copying and renumbering of
        /// Kosten_Buchungen, and the cost balance updates.
        /// </summary>
        public bool KoreAktiv { get; set; }
        /// <summary>
        /// When set, a batch that touches an expense or revenue account but has no cost booking
        /// produces a protocol note and sets Hinweis. Posting still continues.
        /// </summary>
        public bool KoreHinweisStapelbuchungen { get; set; }
        /// <summary>
        /// Enables the renumbering of EDIFACT_Ueberweisung rows. It takes effect only for batches
        /// that are not recurring.
        /// </summary>
        public bool SepaAktiv { get; set; }
        /// <summary>
        /// Enables the renumbering of linked rows in the Dokumente table.
        /// </summary>
        public bool DokumenteAktiv { get; set; }

        /// <summary>
        /// Written to geaendert_von on the copied ledger lines and copied open items. A null value
        /// becomes an empty string for the ledger insert only.
        /// </summary>
        public string Systembenutzer { get; set; }

        /// <summary>
        /// When true, stapelbuchungOPsBehandeln first lists in the protocol the debtor open items
        /// whose outstanding amount this batch changes.
        /// </summary>
        public bool AusstandsaenderungenAuflisten { get; set; }
        /// <summary>
        /// Minimum dunning level (Mahnstufe) for an item to appear in that listing; the comparison
        /// is greater than or equal.
        /// </summary>
        public int AusstandsaenderungBisMahnstufe { get; set; }

        /// <summary>
        /// Fiscal year used to pick the balance rows and to limit the booking-number search. It is
        /// used only in the statements for the SQL Server provider.
        /// </summary>
        public int Wirtschaftsjahr { get; set; }
        /// <summary>
        /// Client number used only to limit the search for the highest booking number under the SQL
        /// Server provider. The copied ledger lines take Mandant from the batch lines instead.
        /// </summary>
        public int Mandant { get; set; }

        /// <summary>
        /// Prefix for protocol messages, built from Belegkreis and Belegnummer right after the
        /// header is read.
        /// </summary>
        private string infoProtokoll = string.Empty;

        /// <summary>
        /// Set to true only by the missing-cost-booking check. Verbuchen never resets it, so on a
        /// reused instance it keeps its earlier value.
        /// </summary>
        public bool Hinweis { get; private set; }

        /// <summary>
        /// Replaced with a new StringBuilder at the start of each Verbuchen call, so it holds only
        /// the messages from the latest run.
        /// </summary>
        public StringBuilder Protokoll { get; private set; }

        /// <summary>
        /// Document range and document number read from the batch header. They stay unchanged when
        /// no header row is found.
        /// </summary>
        public string Belegkreis { get; private set; }
        public string Belegnummer { get; private set; }
        #endregion

        #region "Methods"

        #region "Verbuchen()"
        /// <summary>
        /// Returns true only after the main transaction commits and, if cost accounting is active,
        /// the cost transaction commits too. Each step inside the transaction rolls both back and
        /// returns false on failure. Exceptions raised while reading the header and checking
        /// recurrence, before the transactions begin, are not caught here and reach the caller.
        /// </summary>
        public bool Verbuchen()
        {
            this.Protokoll = new StringBuilder();
            // Placeholders. aktuelleBuchungNr becomes the new ledger number, and
            // wiederkehrendeBuchungNr is assigned only when the batch is moved to a next date.
            int aktuelleBuchungNr = -1;
            int wiederkehrendeBuchungNr = -1;
            DateTime? wiederkehrendBelegdatum = null;
            DateTime? wiederkehrendValutadatum = null;

            // Both connections stay open after Verbuchen returns, whatever the result; only
            // Dispose releases them.
            conn = new cConnection(this.Provider, this.ConnectionString);
            conn.Open();

            if (KoreAktiv)
            {
                connKore = new cConnection(this.Provider, this.ConnectionStringKoRe);
                connKore.Open();
            }

            // The join returns one row per batch line. Only the first row is read, so all header
            // values come from whichever line the database returns first.
            using (cCommand cmdStapelbuchung = new cCommand(@"SELECT Belegkreis, Belegnummer, Valutadatum, Buchungssperre, wiederkehrend, Intervall_Typ, Intervall_Wert FROM Stapel_Buchungen INNER JOIN Stapel ON Stapel_Buchungen.StapelNr = Stapel.Nr WHERE Stapel_Buchungen.Nr=@Nr AND Stapel_Buchungen.Belegdatum=@Belegdatum", conn))
            {
                cmdStapelbuchung.Parameters.Add(new cParameter("@Nr", this.StapelbuchungNr));
                cmdStapelbuchung.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum));
                DbDataReader sqlr = cmdStapelbuchung.ExecuteReader();

                // If no row matches, the header fields keep their current values. On a new
                // instance that means no lock and no recurrence, so the run continues as a normal
                // posting.
                if (sqlr.HasRows == true)
                {
                    sqlr.Read();

                    Belegkreis = cHelper.VarToString(sqlr["Belegkreis"]);
                    Belegnummer = cHelper.VarToString(sqlr["Belegnummer"]);
                    valutadatum = cHelper.VarToDateNull(sqlr["Valutadatum"]);
                    buchungssperre = cHelper.VarToBool(sqlr["Buchungssperre"]);
                    wiederkehrend = cHelper.VarToBool(sqlr["wiederkehrend"]);
                    wiederkehrend_Intervall = cHelper.VarToInt(sqlr["Intervall_Wert"]);
                    wiederkehrend_IntervallTyp = cHelper.VarToInt(sqlr["Intervall_Typ"]);
                }
                sqlr.Close();
            }

            // Example: Belegkreis "ER" and Belegnummer "17" give the prefix "ER17", so every
            // message reads like "ER17: Stapelbuchung verbucht".
            infoProtokoll = this.Belegkreis + this.Belegnummer;

            // The lock is checked before any change and before any transaction, so returning here
            // leaves the database untouched.
            if (buchungssperre == true)
            {
                Protokoll.Append(infoProtokoll + ": aufgrund einer aktiven Buchungssperre nicht verbucht \n");
                return false;
            }

            // New ledger number is MAX(Nr)+1 among Buchungen rows with the same document date. For
            // example, existing numbers 1 to 4 on that date give 5, and an empty date gives 1.
            // This read runs outside any transaction.
            aktuelleBuchungNr = this.hoechsteNummerBuchungen(Belegdatum, false);

            if (wiederkehrend == true)
            {
                // History rows with Position greater than 1 that belong to this batch represent
                // changes to existing open items rather than new ones. A recurring batch with such
                // rows in either the debtor or the creditor history is rejected before any write.
                using (cCommand zaehlen = new cCommand("SELECT Stapelbuchung FROM Debitoren_OP_Historie WHERE Buchung_Nummer=@AktuelleNummer AND Buchung_Datum=@AktuellesDatum AND Stapelbuchung=@Stapelbuchung AND [Position] > 1 " +
                    "UNION " +
                    "SELECT Stapelbuchung FROM Kreditoren_OP_Historie WHERE Buchung_Nummer=@AktuelleNummer AND Buchung_Datum=@AktuellesDatum AND Stapelbuchung=@Stapelbuchung AND [Position] > 1", conn))
                {
                    zaehlen.Parameters.Add(new cParameter("@AktuelleNummer", this.StapelbuchungNr));
                    zaehlen.Parameters.Add(new cParameter("@AktuellesDatum", this.Belegdatum));
                    zaehlen.Parameters.Add(new cParameter("@Stapelbuchung", true));

                    DbDataReader sql = zaehlen.ExecuteReader();
                    if (sql.HasRows == true)
                    {
                        Protokoll.Append(infoProtokoll + ": Die Stapelbuchung würde nach dem Verbuchen die Ausstände von Offenen Posten verändern.Dies ist bei wiederkehrenden Stapelbuchungen nicht erlaubt.\n");
                        sql.Close();
                        return false;
                    }
                    sql.Close();
                }

                // Example: Belegdatum 31.01 with a 1-month interval gives the end of February via
                // AddMonths. With a day interval of 14, 10.03 becomes 24.03. The value date, if
                // present, is shifted by the same interval.
                if (wiederkehrend_IntervallTyp == 1) //Monat
                {
                    wiederkehrendBelegdatum = Belegdatum.AddMonths(this.wiederkehrend_Intervall);
                    if (valutadatum.HasValue == true)
                        wiederkehrendValutadatum = valutadatum.Value.AddMonths(this.wiederkehrend_Intervall);
                }
                else
                {
                    wiederkehrendBelegdatum = Belegdatum.AddDays(this.wiederkehrend_Intervall);
                    if (valutadatum.HasValue == true)
                        wiederkehrendValutadatum = valutadatum.Value.AddDays(this.wiederkehrend_Intervall);
                }
                // If the next date falls outside EinstellungVon..EinstellungBis, recurrence is
                // switched off for this run. The batch is then posted normally and deleted instead
                // of moved, and the protocol says so.
                if (wiederkehrendBelegdatum > EinstellungBis || wiederkehrendBelegdatum < EinstellungVon)
                {
                    wiederkehrend = false;
                    Protokoll.Append(infoProtokoll + ": Die wiederkehrende Stapelbuchung mit dem Belegdatum " + Belegdatum.ToShortDateString() + " befindet sich nach der Intervallerhöhung (" + wiederkehrendBelegdatum.Value.ToShortDateString() + ") außerhalb des aktuellen Wirtschaftsjahres und wird daher nicht neu erstellt!\n");
                }

                // The end-date check applies only if recurrence survived the range check and
                // WiederkehrendBis is set. A next date after it also turns the run into a normal,
                // deleting posting.
                if (wiederkehrend == true && WiederkehrendBis.ToOADate() > 0)
                {
                    if (wiederkehrendBelegdatum > WiederkehrendBis)
                    {
                        wiederkehrend = false;
                        Protokoll.Append(infoProtokoll + ": Die wiederkehrende Stapelbuchung mit dem Belegdatum " + Belegdatum.ToShortDateString() + " befindet sich außerhalb der 'Wiederkehrend bis' Einstellung (" + WiederkehrendBis.ToShortDateString() + ") und wird daher nicht neu erstellt!\n");
                    }
                }
                // The moved batch takes MAX(Nr)+1 among the batch lines at the new date, so it
                // does not collide with batches already stored for that date.
                if (wiederkehrend == true)
                    wiederkehrendeBuchungNr = this.hoechsteNummerBuchungen(wiederkehrendBelegdatum.Value, true);

                // Cost bookings for the moved batch are copied here, before either transaction
                // begins. The copying goes through cKostenBuchung objects built from the
                // connection string rather than through connKore and transKore.
                if (wiederkehrend == true && KoreAktiv == true)
                {
                    // Counts the batch lines with Zeilentyp 0 and copies split numbers 1 up to
                    // that count. For example, three such lines copy the cost bookings of splits
                    // 1, 2 and 3. The first failed copy ends the run with false.
                    using (cCommand cmd = new cCommand("SELECT COUNT(SplitNr) FROM Stapel_Buchungen WHERE Belegdatum=@Belegdatum AND Nr=@Nr AND Zeilentyp=@Zeilentyp", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum));
                        cmd.Parameters.Add(new cParameter("@Nr", this.StapelbuchungNr));
                        cmd.Parameters.Add(new cParameter("@Zeilentyp", 0));
                        int splitnummern = cHelper.VarToInt(cmd.ExecuteScalar());
                        if (splitnummern > 0)
                        {
                            for (int i = 1; i <= splitnummern; i++)
                            {
                                if (this.koreFuerWiederkehrendeStapelbuchungKopieren(wiederkehrendeBuchungNr, wiederkehrendBelegdatum.Value, StapelbuchungNr, Belegdatum, i) == false)
                                    return false;
                            }
                        }
                    }
                }
            }

            #region "Verbuchen"
            // From here on, every failure path rolls back trans and, when present, transKore
            // before returning false.
            DbTransaction trans = conn.BeginTransaction();
            DbTransaction transKore = null;
            if (KoreAktiv == true)
            {
                transKore = connKore.BeginTransaction();
            }

            try
            {
                // The WEB row for the next date is inserted first, carrying the new date and
                // number, so the renumbering below (which matches the old date and number) leaves
                // that copy alone.
                if (wiederkehrend == true)
                {
                    if (this.webEintragFuerWiederkehrendeStapelbuchungenKopieren(wiederkehrendeBuchungNr, wiederkehrendBelegdatum.Value, StapelbuchungNr, Belegdatum, trans) == false)
                    {
                        trans.Rollback();
                        if (transKore != null) { transKore.Rollback(); }
                        return false;
                    }
                }


                try
                {
                    // WEB rows still tied to the batch (Stapel true, Belegnummer equal to the
                    // batch number, same date) are moved to the new ledger number and marked as
                    // not belonging to a batch.
                    using (cCommand cmd = new cCommand("UPDATE WEB SET Belegnummer=@BuchungNrNeu, Stapel=@Stapel WHERE Belegdatum=@Belegdatum AND Belegnummer=@BuchungNrAlt AND Stapel=@StapelAlt", conn, trans))
                    {
                        cmd.Parameters.Add(new cParameter("@BuchungNrNeu", aktuelleBuchungNr));
                        cmd.Parameters.Add(new cParameter("@Stapel", false));
                        cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                        cmd.Parameters.Add(new cParameter("@BuchungNrAlt", this.StapelbuchungNr));
                        cmd.Parameters.Add(new cParameter("@StapelAlt", true));
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    if (transKore != null) { transKore.Rollback(); }
                    Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren des WEB Eintrags " + ex.Message + "\n");
                    return false;
                }

                try
                {
                    // AFA rows are moved the same way, from the batch number to the ledger number,
                    // with Stapel cleared.
                    using (cCommand cmd = new cCommand("UPDATE AFA SET BuchungNr=@BuchungNrNeu, Stapel=@Stapel WHERE Belegdatum=@Belegdatum AND BuchungNr=@BuchungNrAlt AND Stapel=@StapelAlt", conn, trans))
                    {
                        cmd.Parameters.Add(new cParameter("@BuchungNrNeu", aktuelleBuchungNr));
                        cmd.Parameters.Add(new cParameter("@Stapel", false));
                        cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                        cmd.Parameters.Add(new cParameter("@BuchungNrAlt", this.StapelbuchungNr));
                        cmd.Parameters.Add(new cParameter("@StapelAlt", true));
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    if (transKore != null) { transKore.Rollback(); }
                    Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren des Anlagegut Eintrags " + ex.Message + "\n");
                    return false;
                }
                if (KoreAktiv == true)
                {
                    #region "KOST"
                    try
                    {
                        // Reads only the first batch line. If its Soll or Haben account is an
                        // expense or revenue account, a cost booking is expected, and a missing
                        // one gives a note and sets Hinweis without stopping the posting.
                        if (KoreHinweisStapelbuchungen == true)
                        {
                            bool rechnungsbuchung = false;
                            using (cCommand cmd = new cCommand("SELECT Sollkonto_Sachkontoart, Habenkonto_Sachkontoart FROM Stapel_Buchungen WHERE Stapel_Buchungen.Nr=@Nr AND Stapel_Buchungen.Belegdatum=@Belegdatum", conn, trans))
                            {
                                cmd.Parameters.Add(new cParameter("@Nr", this.StapelbuchungNr));
                                cmd.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum));
                                DbDataReader sql = cmd.ExecuteReader();
                                if (sql.HasRows == true)
                                {
                                    sql.Read();
                                    if (cHelper.VarToInt(sql["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto
                                        || cHelper.VarToInt(sql["Sollkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto
                                        || cHelper.VarToInt(sql["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto
                                        || cHelper.VarToInt(sql["Habenkonto_Sachkontoart"]) == (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
                                    {
                                        rechnungsbuchung = true;
                                    }
                                }
                                sql.Close();
                            }
                            if (rechnungsbuchung == true)
                            {
                                // This check runs on the cost connection and still uses the batch
                                // number with Stapel true, because the cost bookings are
                                // renumbered only by the statement that follows.
                                using (cCommand cmd = new cCommand("SELECT COUNT(Nr) FROM Kosten_Buchungen WHERE BuchungNr=@Nr AND Belegdatum=@Belegdatum AND Stapel=@Stapel", connKore, transKore))
                                {
                                    cmd.Parameters.Add(new cParameter("@Nr", this.StapelbuchungNr));
                                    cmd.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum));
                                    cmd.Parameters.Add(new cParameter("@Stapel", true));
                                    if (cHelper.VarToInt(cmd.ExecuteScalar()) == 0)
                                    {
                                        Protokoll.Append(infoProtokoll + ": wurde nicht in der Kostenrechnung erfasst");
                                        Protokoll.Append(Environment.NewLine);
                                        Hinweis = true;
                                    }
                                }
                            }
                        }

                        // Cost bookings move to the ledger number with Stapel false.
                        // koreSaldenaktualisierenFiBu later selects them by exactly that number
                        // and flag, so this step must happen before it.
                        using (cCommand cmd = new cCommand("UPDATE Kosten_Buchungen SET BuchungNr=@BuchungNr, Stapel=@Stapel WHERE BuchungNr=@BuchungNrAlt AND Belegdatum=@BelegdatumAlt AND Stapel=@StapelAlt", connKore, transKore))
                        {
                            cmd.Parameters.Add(new cParameter("@BuchungNr", aktuelleBuchungNr));
                            cmd.Parameters.Add(new cParameter("@Stapel", false));
                            cmd.Parameters.Add(new cParameter("@BuchungNrAlt", this.StapelbuchungNr));
                            cmd.Parameters.Add(new cParameter("@BelegdatumAlt", this.Belegdatum));
                            cmd.Parameters.Add(new cParameter("@StapelAlt", true));
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        if (transKore != null) { transKore.Rollback(); }
                        Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren der KORE Einträge " + ex.Message + "\n");
                        return false;
                    }
                    #endregion
                }

                try
                {
                    // Linked documents are renumbered only when document handling is active;
                    // otherwise this block does nothing and cannot fail.
                    if (this.DokumenteAktiv == true)
                    {
                        using (cCommand cmd = new cCommand("UPDATE Dokumente SET Stapel=@StapelNeu, BuchungsNr=@BuchungNrNeu WHERE Belegdatum=@Belegdatum AND BuchungsNr=@BuchungsNrAlt AND Stapel=@StapelAlt", conn, trans))
                        {
                            cmd.Parameters.Add(new cParameter("@StapelNeu", false));
                            cmd.Parameters.Add(new cParameter("@BuchungNrNeu", aktuelleBuchungNr));
                            cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                            cmd.Parameters.Add(new cParameter("@BuchungsNrAlt", StapelbuchungNr));
                            cmd.Parameters.Add(new cParameter("@StapelAlt", true));
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    if (transKore != null) { transKore.Rollback(); }
                    Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren der Dokumente " + ex.Message + "\n");
                    return false;
                }

                string insert = string.Empty;
                // Under the Access provider the insert lists no target columns, so it relies on
                // Buchungen having its columns in the same order as the SELECT, and the current
                // time is inlined as a formatted literal. The other branch names every column,
                // sets EBBuchung to 0 and geaendert_am to CURRENT_TIMESTAMP, and also copies
                // Mandant and Wirtschaftsjahr from the batch lines.
                if (conn.Provider == cConnection.enProvider.Access)
                {
                    insert = "INSERT INTO Buchungen " +
                        "SELECT " + cHelper.FormatDateTimeToDatenbankString(System.DateTime.Now) + " AS geaendert_am, @geaendert_von as geaendert_von, " +
                        "Belegdatum, " + aktuelleBuchungNr.ToString() + " AS Nr, " +
                        "Splitnr, Belegkreis, Zeilentyp, Storniert, Gebucht," +
                        "Belegnummer, Buchungstext, Habenbuchung, Sollkonto, Sollbetrag, Sollbetrag_2, Sollbetrag_In_Zweitwaehrung," +
                        "Sollkonto_Typ, Sollkonto_Sachkontoart,SollUSt_Typ, SollVSt_verbuchen_auf_Konto, SollUSt_verbuchen_auf_Konto, " +
                        "Habenkonto, Habenbetrag, Habenbetrag_2, Habenbetrag_In_Zweitwaehrung,Habenkonto_Typ, Habenkonto_Sachkontoart, " +
                        "HabenUSt_Typ, HabenVSt_verbuchen_auf_Konto, HabenUSt_verbuchen_auf_Konto, " +
                        "Umsatzsteuersatz,Vorsteuer,Vorsteuer_2, Umsatzsteuer, Umsatzsteuer_2, UmsatzsteuerlandSoll, UID, OPNummer, " +
                        "Fremdwaehrungskurs, FremdwaehrungsNr, Dreiecksgeschaeft, auf_ZM_beruecksichtigen, Anzahlung, AnzahlungSteuersatz, AnzahlungFertig, " +
                        "Valutadatum, Tage1, Skonto1, Tage2, Skonto2, TageNetto, ZZ_Gesetzt, AfaNr, SBBuchung, SoLei, Dokument_vorhanden " +
                        "FROM Stapel_Buchungen where Stapel_Buchungen.Belegdatum = @Belegdatum AND Stapel_Buchungen.Nr = @NrAlt";
                }
                else
                {
                    // Every batch line of this number and date becomes one ledger line with the
                    // same SplitNr. The new ledger number is written into the SQL text as a
                    // literal, not passed as a parameter.
                    insert = "INSERT INTO Buchungen " +
                        "(EBBuchung, geaendert_am, geaendert_von, Belegdatum, Nr, SplitNr, Belegkreis, Zeilentyp, Storniert, Gebucht," +
                        "Belegnummer, Buchungstext, Habenbuchung, Sollkonto, Sollbetrag, Sollbetrag_2, Sollbetrag_In_Zweitwaehrung," +
                        "Sollkonto_Typ, Sollkonto_Sachkontoart,SollUSt_Typ, SollVSt_verbuchen_auf_Konto, SollUSt_verbuchen_auf_Konto, " +
                        "Habenkonto, Habenbetrag, Habenbetrag_2, Habenbetrag_In_Zweitwaehrung,Habenkonto_Typ, Habenkonto_Sachkontoart, " +
                        "HabenUSt_Typ, HabenVSt_verbuchen_auf_Konto, HabenUSt_verbuchen_auf_Konto, " +
                        "Umsatzsteuersatz,Vorsteuer,Vorsteuer_2, Umsatzsteuer, Umsatzsteuer_2, UmsatzsteuerlandSoll, UID, OPNummer, " +
                        "Fremdwaehrungskurs, FremdwaehrungsNr, Dreiecksgeschaeft, auf_ZM_beruecksichtigen, Anzahlung, AnzahlungSteuersatz, AnzahlungFertig, " +
                        "Valutadatum, Tage1, Skonto1, Tage2, Skonto2, TageNetto, ZZ_Gesetzt, AfaNr, SBBuchung, SoLei, Dokument_vorhanden, Mandant, Wirtschaftsjahr) " +
                        "SELECT 0 AS EBBuchung, CURRENT_TIMESTAMP AS geaendert_am, @geaendert_von as geaendert_von, " +
                        "Belegdatum, " + aktuelleBuchungNr.ToString() + " AS Nr, " +
                        "Splitnr, Belegkreis, Zeilentyp, Storniert, Gebucht," +
                        "Belegnummer, Buchungstext, Habenbuchung, Sollkonto, Sollbetrag, Sollbetrag_2, Sollbetrag_In_Zweitwaehrung," +
                        "Sollkonto_Typ, Sollkonto_Sachkontoart,SollUSt_Typ, SollVSt_verbuchen_auf_Konto, SollUSt_verbuchen_auf_Konto, " +
                        "Habenkonto, Habenbetrag, Habenbetrag_2, Habenbetrag_In_Zweitwaehrung,Habenkonto_Typ, Habenkonto_Sachkontoart, " +
                        "HabenUSt_Typ, HabenVSt_verbuchen_auf_Konto, HabenUSt_verbuchen_auf_Konto, " +
                        "Umsatzsteuersatz,Vorsteuer,Vorsteuer_2, Umsatzsteuer, Umsatzsteuer_2, UmsatzsteuerlandSoll, UID, OPNummer, " +
                        "Fremdwaehrungskurs, FremdwaehrungsNr, Dreiecksgeschaeft, auf_ZM_beruecksichtigen, Anzahlung, AnzahlungSteuersatz, AnzahlungFertig, " +
                        "Valutadatum, Tage1, Skonto1, Tage2, Skonto2, TageNetto, ZZ_Gesetzt, AfaNr, SBBuchung, SoLei, Dokument_vorhanden, Mandant, Wirtschaftsjahr " +
                        "FROM Stapel_Buchungen where Stapel_Buchungen.Belegdatum = @Belegdatum AND Stapel_Buchungen.Nr = @NrAlt";
                }
                try
                {
                    using (cCommand cmd = new cCommand(insert, conn, trans))
                    {
                        // A null Systembenutzer is passed as an empty string, so geaendert_von
                        // receives a value on the ledger lines.
                        cmd.Parameters.Add(new cParameter("@geaendert_von", this.Systembenutzer ?? string.Empty));
                        cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                        cmd.Parameters.Add(new cParameter("@NrAlt", this.StapelbuchungNr));
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    if (transKore != null) { transKore.Rollback(); }
                    Protokoll.Append(infoProtokoll + ": Fehler beim Übernehmen der Buchung in das Hauptbuch - " + ex.Message + "\n");
                    return false;
                }

                try
                {
                    // Running booking numbers start at the highest existing Buchungsnummer plus 1
                    // and go up by one per split, in SplitNr order. For example, a highest number
                    // of 120 and splits 1, 2 and 3 give 121, 122 and 123.
                    int buchungsnr = this.hoechsteBuchungsnummer(trans);
                    using (cCommand cmd = new cCommand("SELECT SplitNr FROM Buchungen WHERE Belegdatum=@Belegdatum AND Nr=@Nr ORDER BY SplitNr", conn, trans))
                    {
                        cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                        cmd.Parameters.Add(new cParameter("@Nr", aktuelleBuchungNr));
                        using (cDataAdapter dataAdapter = new cDataAdapter(cmd))
                        {
                            DataSet dataset = new DataSet();
                            dataAdapter.Fill(dataset);

                            foreach (DataRow row in dataset.Tables[0].Rows)
                            {
                                using (cCommand cmdUpdate = new cCommand("UPDATE Buchungen SET Buchungsnummer=@Buchungsnummer WHERE Belegdatum=@Belegdatum AND Nr=@Nr AND SplitNr=@SplitNr", conn, trans))
                                {
                                    cmdUpdate.Parameters.Add(new cParameter("@Buchungsnummer", buchungsnr));
                                    cmdUpdate.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                                    cmdUpdate.Parameters.Add(new cParameter("@Nr", aktuelleBuchungNr));
                                    cmdUpdate.Parameters.Add(new cParameter("@SplitNr", cHelper.VarToInt(row["SplitNr"])));
                                    cmdUpdate.ExecuteNonQuery();
                                }
                                buchungsnr = buchungsnr + 1;
                            }

                            dataset.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    if (transKore != null) { transKore.Rollback(); }
                    Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren der Buchungsnummern - " + ex.Message + "\n");
                    return false;
                }

                try
                {
                    // The batch lines are read again here; they still exist because deletion or
                    // moving happens later in the same transaction. For each line, the amounts go
                    // onto the Soll total of the Soll account and the Haben total of the Haben
                    // account.
                    using (cCommand cmd = new cCommand("SELECT Sollkonto, Sollbetrag, Sollbetrag_2, Habenkonto, Habenbetrag, Habenbetrag_2 FROM Stapel_Buchungen WHERE Belegdatum=@Belegdatum AND Nr=@Nr", conn, trans))
                    {
                        cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                        cmd.Parameters.Add(new cParameter("@Nr", this.StapelbuchungNr));

                        using (cDataAdapter dataAdapter = new cDataAdapter(cmd))
                        {
                            DataSet dataset = new DataSet();
                            dataAdapter.Fill(dataset);

                            foreach (DataRow row in dataset.Tables[0].Rows)
                            {
                                if (kontoBuchenSoll(cHelper.VarToInt(row["Sollkonto"]), cHelper.VarToDbl(row["Sollbetrag"]), cHelper.VarToDbl(row["Sollbetrag_2"]), trans) == false)
                                {
                                    trans.Rollback();
                                    if (transKore != null) { transKore.Rollback(); }
                                    return false;
                                }
                                if (kontoBuchenHaben(cHelper.VarToInt(row["Habenkonto"]), cHelper.VarToDbl(row["Habenbetrag"]), cHelper.VarToDbl(row["Habenbetrag_2"]), trans) == false)
                                {
                                    trans.Rollback();
                                    if (transKore != null) { transKore.Rollback(); }
                                    return false;
                                }
                                // Only a batch that will be deleted has its pending batch totals
                                // reduced. A recurring batch remains a batch at its next date, so
                                // its Stapelbuchung totals stay as they are. Example: Sollbetrag
                                // 250.40 adds 250.40 to Soll and subtracts 250.40 from
                                // Stapelbuchung_Soll.
                                if (wiederkehrend == false)
                                {
                                    if (kontoBuchenStapelbuchungenSoll(cHelper.VarToInt(row["Sollkonto"]), cHelper.Round(cHelper.VarToDbl(row["Sollbetrag"]) * (-1), 2), cHelper.Round(cHelper.VarToDbl(row["Sollbetrag_2"]) * (-1), 2), trans) == false)
                                    {
                                        trans.Rollback();
                                        if (transKore != null) { transKore.Rollback(); }
                                        return false;
                                    }
                                    if (kontoBuchenStapelbuchungenHaben(cHelper.VarToInt(row["Habenkonto"]), cHelper.Round(cHelper.VarToDbl(row["Habenbetrag"]) * (-1), 2), cHelper.Round(cHelper.VarToDbl(row["Habenbetrag_2"]) * (-1), 2), trans) == false)
                                    {
                                        trans.Rollback();
                                        if (transKore != null) { transKore.Rollback(); }
                                        return false;
                                    }
                                }
                            }
                            dataset.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    if (transKore != null) { transKore.Rollback(); }
                    Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren der Kontensalden - " + ex.Message + "\n");
                    return false;
                }

                // Cost balances are updated using the new ledger number, which the cost bookings
                // received in the KOST block above.
                if (KoreAktiv == true && koreSaldenaktualisierenFiBu(aktuelleBuchungNr, Belegdatum, transKore) == false)
                {
                    trans.Rollback();
                    transKore.Rollback();
                    return false;
                }
                // Recurring batch: all its lines keep existing but move to the new number and
                // date, and to the new value date when the header had one.
                if (wiederkehrend == true && wiederkehrendeBuchungNr > 0)
                {
                    try
                    {
                        if (wiederkehrendValutadatum == null)
                        {
                            using (cCommand cmd = new cCommand("UPDATE Stapel_Buchungen SET Nr=@NeueNr, Belegdatum=@NeuesBelegdatum WHERE Stapel_Buchungen.Belegdatum=@Belegdatum AND Stapel_Buchungen.Nr=@Nr", conn, trans))
                            {
                                cmd.Parameters.Add(new cParameter("@NeueNr", wiederkehrendeBuchungNr));
                                cmd.Parameters.Add(new cParameter("@NeuesBelegdatum", wiederkehrendBelegdatum.Value));
                                cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                                cmd.Parameters.Add(new cParameter("@Nr", this.StapelbuchungNr));
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (cCommand cmd = new cCommand("UPDATE Stapel_Buchungen SET Nr=@NeueNr, Belegdatum=@NeuesBelegdatum, Valutadatum=@NeuesValutadatum WHERE Stapel_Buchungen.Belegdatum=@Belegdatum AND Stapel_Buchungen.Nr=@Nr", conn, trans))
                            {
                                cmd.Parameters.Add(new cParameter("@NeueNr", wiederkehrendeBuchungNr));
                                cmd.Parameters.Add(new cParameter("@NeuesBelegdatum", wiederkehrendBelegdatum.Value));
                                cmd.Parameters.Add(new cParameter("@NeuesValutadatum", wiederkehrendValutadatum.Value));
                                cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                                cmd.Parameters.Add(new cParameter("@Nr", this.StapelbuchungNr));
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        if (transKore != null) { transKore.Rollback(); }
                        Protokoll.Append("Fehler beim Aktualisieren der wiederkehrenden Stapelbuchung - " + ex.Message + "\n");
                        return false;
                    }
                }
                else
                {
                    try
                    {
                        // Non-recurring batch: all lines of this number and date are removed, now
                        // that they exist as ledger lines.
                        using (cCommand cmd = new cCommand("DELETE FROM Stapel_Buchungen WHERE Belegdatum=@Belegdatum AND Nr=@Nr", conn, trans))
                        {
                            cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                            cmd.Parameters.Add(new cParameter("@Nr", StapelbuchungNr));
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        if (transKore != null) { transKore.Rollback(); }
                        Protokoll.Append(infoProtokoll + ": Fehler beim Löschen der zu verbuchenden Stapelbuchung - " + ex.Message + "\n");
                        return false;
                    }
                }

                // Open items of a recurring batch are copied for the next date; for a normal batch
                // only their batch flags and numbers are cleared.
                if (wiederkehrend == true)
                {
                    if (wiederkehrendeStapelbuchungOPsBehandeln(trans, wiederkehrendBelegdatum.Value, wiederkehrendValutadatum, wiederkehrendeBuchungNr, aktuelleBuchungNr) == false)
                    {
                        trans.Rollback();
                        if (KoreAktiv == true) { transKore.Rollback(); }
                        return false;
                    }
                }
                else if (stapelbuchungOPsBehandeln(trans, aktuelleBuchungNr) == false)
                {
                    trans.Rollback();
                    if (KoreAktiv == true && transKore != null) { transKore.Rollback(); }
                    return false;
                }
                // SEPA transfer rows are renumbered only for batches that are not recurring and
                // only when SEPA handling is active.
                if (wiederkehrend == false && SepaAktiv == true && sepaBehandeln(trans, aktuelleBuchungNr) == false)
                {
                    trans.Rollback();
                    if (transKore != null) { transKore.Rollback(); }
                    return false;
                }
                // The three steps below move rows of further linked tables from the batch number
                // to the ledger number, in the same transaction.
                if (UmbuchungenZahllastkontoBehandeln(trans, aktuelleBuchungNr) == false)
                {
                    trans.Rollback();
                    if (KoreAktiv == true) { transKore.Rollback(); }
                    return false;
                }
                if (PrivatanteilBehandeln(trans, aktuelleBuchungNr) == false)
                {
                    trans.Rollback();
                    if (transKore != null) { transKore.Rollback(); }
                    return false;
                }
                if (AbschreibungsbuchungBehandeln(trans, aktuelleBuchungNr) == false)
                {
                    trans.Rollback();
                    if (transKore != null) { transKore.Rollback(); }
                    return false;
                }

                // The main transaction commits first and the cost transaction second; the
                // protocol's success line is written only after both.
                trans.Commit();
                if (this.KoreAktiv == true)
                {
                    transKore.Commit();
                }
                trans.Dispose();
                if (this.KoreAktiv == true)
                {
                    transKore.Dispose();
                }

                Protokoll.Append(infoProtokoll + ": Stapelbuchung verbucht\n");

                return true;
            }
            catch (Exception ex)
            {
                trans.Dispose();
                if (transKore != null) { transKore.Dispose(); }

                Protokoll.Append(infoProtokoll + ": Fehler - " + ex.Message + ", " + ex.StackTrace.ToString() + "\n");
                return false;
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Moves Umbuchungen_Zahllastkonto rows from the batch key (Stapelbuchung true, batch
        /// number, date) to the ledger number with the flag cleared. Updating no rows still counts
        /// as success.
        /// </summary>
        private bool UmbuchungenZahllastkontoBehandeln(DbTransaction trans, int buchungnr)
        {
            try
            {
                using (cCommand cmd = new cCommand("UPDATE Umbuchungen_Zahllastkonto SET Stapelbuchung=@StapelbuchungFalse, Nr=@NrNeu WHERE Stapelbuchung=@StapelbuchungTrue AND Nr=@NrAlt AND Belegdatum=@Belegdatum", conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@StapelbuchungFalse", false));
                    cmd.Parameters.Add(new cParameter("@NrNeu", buchungnr));
                    cmd.Parameters.Add(new cParameter("@StapelbuchungTrue", true));
                    cmd.Parameters.Add(new cParameter("@NrAlt", this.StapelbuchungNr));
                    cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren der Umbuchungen Zahllastkonto - " + ex.Message + "\n");
                return false;
            }
        }

        /// <summary>
        /// Same move for PA_Buchungen, whose columns carry the PA_ prefix: the batch number and
        /// flag are replaced by the ledger number and false.
        /// </summary>
        private bool PrivatanteilBehandeln(DbTransaction trans, int buchungnr)
        {
            try
            {
                using (cCommand cmd = new cCommand("UPDATE PA_Buchungen SET PA_Stapelbuchung=@StapelbuchungFalse, PA_Buchung_Nr=@NrNeu WHERE PA_Stapelbuchung=@StapelbuchungTrue AND PA_Buchung_Nr=@NrAlt AND PA_Buchung_Datum=@Belegdatum", conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@StapelbuchungFalse", false));
                    cmd.Parameters.Add(new cParameter("@NrNeu", buchungnr));
                    cmd.Parameters.Add(new cParameter("@StapelbuchungTrue", true));
                    cmd.Parameters.Add(new cParameter("@NrAlt", this.StapelbuchungNr));
                    cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren der Privatanteil Buchungen - " + ex.Message + "\n");
                return false;
            }
        }

        /// <summary>
        /// Moves AFABuchungen rows to the ledger number. The match uses only the number and the
        /// date, with no condition on the Stapelbuchung column, and the flag is set to false.
        /// </summary>
        private bool AbschreibungsbuchungBehandeln(DbTransaction trans, int buchungnr)
        {
            try
            {
                using (cCommand cmd = new cCommand("UPDATE AFABuchungen SET Stapelbuchung=@StapelbuchungFalse, BuchungNr=@NrNeu WHERE BuchungNr=@NrAlt AND Belegdatum=@Belegdatum", conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@StapelbuchungFalse", false));
                    cmd.Parameters.Add(new cParameter("@NrNeu", buchungnr));
                    cmd.Parameters.Add(new cParameter("@NrAlt", this.StapelbuchungNr));
                    cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren der Abschreibungsbuchung - " + ex.Message + "\n");
                return false;
            }
        }

        #region "EDIFACT / SEPA"
        /// <summary>
        /// Moves EDIFACT_Ueberweisung rows flagged as batch rows from the batch number to the
        /// ledger number. The match uses StapelEdi and the number only, with no date.
        /// </summary>
        private bool sepaBehandeln(DbTransaction trans, int buchungnr)
        {
            try
            {
                using (cCommand cmd = new cCommand("UPDATE EDIFACT_Ueberweisung SET StapelEdi=@StapelEDIFalse, BuchungNr=@BuchungNrNeu WHERE StapelEdi=@StapelEdiTrue AND BuchungNr=@BuchungNrAlt", conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@StapelEdiFalse", false));
                    cmd.Parameters.Add(new cParameter("@BuchungNrNeu", buchungnr));
                    cmd.Parameters.Add(new cParameter("@StapelEdiTrue", true));
                    cmd.Parameters.Add(new cParameter("@BuchungNrAlt", this.StapelbuchungNr));
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren der SEPA Einträge beim Verbuchen der Stapelbuchung - " + ex.Message + "\n");
                return false;
            }
        }
        #endregion

        #region "OPs"
        /// <summary>
        /// Releases the open items of a non-recurring batch. It first clears StapelOP on the items
        /// the batch created, then switches their history rows to the ledger number. The StapelOP
        /// step finds items through history rows that still carry the batch number and flag, so it
        /// must run before the history updates.
        /// </summary>
        private bool stapelbuchungOPsBehandeln(DbTransaction trans, int buchungNr)
        {
            try
            {
                string sql = string.Empty;

                #region "Ausstände val 'F', debitoren_op_historie.aenderung_ausstand ins protokoll"
                // Lists only debtor items whose history rows from this batch have Position greater
                // than 1, meaning existing items whose outstanding amount the batch changes, with
                // a dunning level at or above the threshold. Items are sorted by account number.
                if (this.AusstandsaenderungenAuflisten == true)
                {
                    sql = "" +
                    "SELECT debitoren_op.ausstand AS XAusstand, debitoren_op_historie.aenderung_ausstand AS Xaenderung_ausstand, " +
                        "debitoren_op.Mahnstufe AS XMahnstufe, debitoren_op.belegnummer AS XBelegnummer, debitoren_op.belegdatum AS XBelegdatum, " +
                            "konten.kontonummer AS XKontonummer,konten.Firmenname AS XFirmenname,konten.Zusatz AS XZusatz,konten.strasse AS Xstrasse, " +
                            "konten.Land AS XLand,konten.Plz AS XPlz,konten.Ort AS XOrt " +
                    "FROM konten,debitoren_op,debitoren_op_historie " +
                    "WHERE debitoren_op.kontonummer = konten.nr " +
                    "AND debitoren_op.mahnstufe >= @Mahnstufe and debitoren_op_historie.stapelbuchung=@Stapelbuchung " +
                    "AND debitoren_op_historie.opnr = debitoren_op.nr and debitoren_op_historie.stapelbuchung=@Stapelbuchung " +
                    "AND debitoren_op_historie.Buchung_Nummer = @BuchungNr " +
                    "AND debitoren_op_historie.buchung_Datum = @Belegdatum " +
                    "AND debitoren_op_historie.[position] > 1 " +
                    "ORDER BY konten.kontonummer";
                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.Parameters.Add(new cParameter("@Mahnstufe", this.AusstandsaenderungBisMahnstufe));
                        cmd.Parameters.Add(new cParameter("@Stapelbuchung", true));
                        cmd.Parameters.Add(new cParameter("@BuchungNr", this.StapelbuchungNr));
                        cmd.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum));
                        DbDataReader sqlrStaA = cmd.ExecuteReader();
                        if (sqlrStaA.HasRows == true)
                        {
                            Protokoll.Append("Folgende Debitoren OPs, die eine Mahnstufe größer oder gleich " + AusstandsaenderungBisMahnstufe.ToString() + " haben, wurden geändert:\n");
                            while (sqlrStaA.Read() == true)
                            {
                                Protokoll.Append("Debitor: " + cHelper.VarToString(sqlrStaA["XKontonummer"]) + ", " + cHelper.ErstelleAdresszeilenString(cHelper.VarToString(sqlrStaA["XFirmenname"]), cHelper.VarToString(sqlrStaA["XZusatz"]), cHelper.VarToString(sqlrStaA["XStrasse"]), cHelper.VarToString(sqlrStaA["XLand"]), cHelper.VarToString(sqlrStaA["XPlz"]), cHelper.VarToString(sqlrStaA["XOrt"])));
                                Protokoll.Append(Environment.NewLine);
                            }
                            Protokoll.Append(Environment.NewLine);
                            Protokoll.Append(Environment.NewLine);
                        }
                        sqlrStaA.Close();
                    }
                }
                #endregion

                #region "debitoren_op.stapelop = No"
                // Both providers need different update syntax. The Access branch joins the two
                // tables in the WHERE clause; the other branch uses UPDATE ... FROM with an INNER
                // JOIN. History Position 1 marks the entry that created the item.
                if (conn.Provider == cConnection.enProvider.Access)
                {
                    sql = "UPDATE debitoren_op,debitoren_op_historie SET debitoren_op.stapelop=@StapelFalse WHERE debitoren_op.stapelop=@StapelTrue AND debitoren_op_historie.opnr = debitoren_op.nr AND debitoren_op_historie.[position] = @OPPosition AND debitoren_op_historie.stapelbuchung = @StapelTrue AND debitoren_op_historie.Buchung_Nummer = @BuchungNr AND debitoren_op_historie.buchung_Datum = @Belegdatum";

                }
                else
                {
                    sql = "UPDATE Debitoren_OP SET Debitoren_OP.StapelOP=@StapelFalse FROM Debitoren_OP INNER JOIN Debitoren_OP_Historie ON Debitoren_OP.Nr = Debitoren_OP_Historie.OPNr WHERE Debitoren_OP.StapelOP = @StapelTrue AND Debitoren_OP_Historie.[Position] = @OPPosition AND Debitoren_OP_Historie.Stapelbuchung = @StapelTrue AND Debitoren_OP_Historie.Buchung_Nummer = @BuchungNr AND Debitoren_OP_Historie.Buchung_Datum = @Belegdatum";
                }
                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@StapelFalse", false));
                    cmd.Parameters.Add(new cParameter("@StapelTrue", true));
                    cmd.Parameters.Add(new cParameter("@OPPosition", 1));
                    cmd.Parameters.Add(new cParameter("@BuchungNr", this.StapelbuchungNr));
                    cmd.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum));
                    cmd.ExecuteNonQuery();
                }
                #endregion

                #region "kreditoren_op.stapelop = No"
                // Same release of StapelOP for creditor open items, with the same provider split.
                if (conn.Provider == cConnection.enProvider.Access)
                {
                    sql = "UPDATE kreditoren_op,kreditoren_op_historie SET kreditoren_op.stapelop=@StapelFalse WHERE kreditoren_op.stapelop=@StapelTrue AND kreditoren_op_historie.opnr = kreditoren_op.nr AND kreditoren_op_historie.[position] = @OPPosition AND kreditoren_op_historie.stapelbuchung = @StapelTrue AND kreditoren_op_historie.Buchung_Nummer = @BuchungNr AND kreditoren_op_historie.buchung_Datum = @Belegdatum";
                }
                else
                {
                    sql = "UPDATE Kreditoren_OP SET Kreditoren_OP.StapelOP=@StapelFalse FROM Kreditoren_OP INNER JOIN Kreditoren_OP_Historie ON Kreditoren_OP.Nr = Kreditoren_OP_Historie.OPNr WHERE Kreditoren_OP.StapelOP = @StapelTrue AND Kreditoren_OP_Historie.[Position] = @OPPosition AND Kreditoren_OP_Historie.Stapelbuchung = @StapelTrue AND Kreditoren_OP_Historie.Buchung_Nummer = @BuchungNr AND Kreditoren_OP_Historie.Buchung_Datum = @Belegdatum";
                }
                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@StapelFalse", false));
                    cmd.Parameters.Add(new cParameter("@StapelTrue", true));
                    cmd.Parameters.Add(new cParameter("@OPPosition", 1));
                    cmd.Parameters.Add(new cParameter("@BuchungNr", this.StapelbuchungNr));
                    cmd.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum));
                    cmd.ExecuteNonQuery();
                }
                #endregion

                //2011-04-04 STAPELBUCHUNG Merkmal und Buchungsnr im OP aktualisiren 
                sql = "UPDATE Debitoren_OP_Historie SET Stapelbuchung=@StapelbuchungFalse, Buchung_Nummer=@BuchungNr, Bezeichnung=@Bezeichnung WHERE Buchung_Nummer=@AktuelleBuchungNr AND Buchung_Datum=@AktuellesDatum AND Stapelbuchung=@StapelbuchungTrue ";
                // Every debtor history row of this batch gets the ledger number, the label
                // "Buchung" and a cleared batch flag, regardless of its Position.
                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@StapelbuchungFalse", false));
                    cmd.Parameters.Add(new cParameter("@BuchungNr", buchungNr));
                    cmd.Parameters.Add(new cParameter("@Bezeichnung", "Buchung"));
                    cmd.Parameters.Add(new cParameter("@AktuelleBuchungNr", this.StapelbuchungNr));
                    cmd.Parameters.Add(new cParameter("@AktuellesDatum", this.Belegdatum));
                    cmd.Parameters.Add(new cParameter("@StapelbuchungTrue", true));
                    cmd.ExecuteNonQuery();
                }

                // Same update for creditor history rows.
                sql = "UPDATE Kreditoren_OP_Historie SET Stapelbuchung=@StapelbuchungFalse, Buchung_Nummer=@BuchungNr, Bezeichnung=@Bezeichnung WHERE Buchung_Nummer=@AktuelleBuchungNr AND Buchung_Datum=@AktuellesDatum AND Stapelbuchung=@StapelbuchungTrue ";
                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@StapelbuchungFalse", false));
                    cmd.Parameters.Add(new cParameter("@BuchungNr", buchungNr));
                    cmd.Parameters.Add(new cParameter("@Bezeichnung", "Buchung"));
                    cmd.Parameters.Add(new cParameter("@AktuelleBuchungNr", this.StapelbuchungNr));
                    cmd.Parameters.Add(new cParameter("@AktuellesDatum", this.Belegdatum));
                    cmd.Parameters.Add(new cParameter("@StapelbuchungTrue", true));
                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren des offenen Posten beim Verbuchen der Stapelbuchung - " + ex.Message + "\n");
                return false;
            }
        }

        /// <summary>
        /// For a recurring batch, each open item it created is copied to the next date with its
        /// history and tax rates, and the original is turned into a normal posted item. The copies
        /// still carry the batch flags, so the moved batch finds them again on its next run.
        /// </summary>
        private bool wiederkehrendeStapelbuchungOPsBehandeln(DbTransaction trans, DateTime wiederkehrendBelegdatum, DateTime? wiederkehrendValutadatum, int wiederkehrendeStapelbuchungNeueNr, int buchungnr)
        {
            try
            {
                /*
                 * Für Offene Posten wird ein KOPIE erstellt.
                 * Bei den OPs werden die wiederkehrenden Daten gesetzt.
                 * Bei dem OPs wird Stapelop == False gesetzt. Grund: Schutz der Änderung der OPs auf Wiedervorlage
                 */
                EnumOP opart;
                int opnummer;
                int neuernummer;

                string opTabelle = string.Empty;
                string opHistorieTabelle = string.Empty;
                string opSteuersaetzeTabelle = string.Empty;

                // Pass 1 handles the debtor tables and pass 2 the creditor tables; the table names
                // are chosen from opart.
                for (int i = 1; i <= 2; i++)
                {
                    if (i == 1) { opart = EnumOP.OP_DEBITOR; }

                    else { opart = EnumOP.OP_KREDITOR; }

                    opTabelle = opart == EnumOP.OP_DEBITOR ? "Debitoren_OP" : "Kreditoren_OP";
                    opHistorieTabelle = opart == EnumOP.OP_DEBITOR ? "Debitoren_OP_Historie" : "Kreditoren_OP_Historie";
                    opSteuersaetzeTabelle = opart == EnumOP.OP_DEBITOR ? "Debitoren_OP_Steuersaetze" : "Kreditoren_OP_Steuersaetze";

                    // Selects the items still flagged as batch items whose creating history row
                    // (Position 1) belongs to this batch number and date.
                    string sql = "StapelOP=@StapelOP AND Nr IN (SELECT OPNr FROM " + opHistorieTabelle + " WHERE [Position] = @PosNr AND Stapelbuchung=@Stapelbuchung AND Buchung_Nummer=@Buchungnr AND Buchung_Datum=@Belegdatum)";

                    using (cCommand cmdOps = new cCommand("SELECT * FROM " + opTabelle + " WHERE " + sql, conn, trans))
                    {
                        cmdOps.Parameters.Add(new cParameter("@PosNr", 1, cParameter.enDataType.Number));
                        cmdOps.Parameters.Add(new cParameter("@Stapelbuchung", true));
                        cmdOps.Parameters.Add(new cParameter("@BuchungNr", this.StapelbuchungNr, cParameter.enDataType.Number));
                        cmdOps.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum, cParameter.enDataType.DateTime));
                        cmdOps.Parameters.Add(new cParameter("@StapelOP", true));
                        using (cDataAdapter adapterOps = new cDataAdapter(cmdOps))
                        {
                            DataSet dsOps = new DataSet();
                            adapterOps.Fill(dsOps);
                            foreach (DataRow rowOps in dsOps.Tables[0].Rows)
                            {
                                // SELECT TOP 1 only supplies the table schema for NewRow and a
                                // source for the command builder. Update then inserts just the
                                // added row and leaves the fetched row unchanged.
                                using (cCommand cmdOpsNeu = new cCommand("SELECT TOP 1 * FROM " + opTabelle, conn, trans))
                                {
                                    using (cDataAdapter adapterOpsNeu = new cDataAdapter(cmdOpsNeu))
                                    {
                                        using (cCommandBuilder builderOpsNeu = new cCommandBuilder(adapterOpsNeu))
                                        {
                                            using (DataSet dsOpsNeu = new DataSet())
                                            {
                                                adapterOpsNeu.Fill(dsOpsNeu);
                                                DataRow row = dsOpsNeu.Tables[0].NewRow();
                                                // Column values are copied by caption from the
                                                // source row. Both rows come from the same table, so
                                                // every caption exists in both, and StapelOP stays
                                                // true on the copy.
                                                foreach (DataColumn column in dsOps.Tables[0].Columns)
                                                {
                                                    row[column.Caption] = rowOps[column.Caption];
                                                }
                                                opnummer = cHelper.VarToInt(rowOps["Nr"]);
                                                // Evaluated per item inside the transaction, so it
                                                // sees earlier inserts. For example, a highest Nr of
                                                // 812 gives 813 for the first copy and 814 for the
                                                // next.
                                                neuernummer = this.hoechsteNummer(opTabelle, trans) + 1;
                                                row["Nr"] = neuernummer;
                                                // The copy is due on its new document date, and the
                                                // links to the previous year are cleared.
                                                row["Belegdatum"] = wiederkehrendBelegdatum;
                                                row["Faelligkeit"] = wiederkehrendBelegdatum;
                                                row["MaxPosVorjahr"] = DBNull.Value;
                                                row["NrVorjahr"] = DBNull.Value;
                                                row["geaendert_von"] = this.Systembenutzer;
                                                row["geaendert_am"] = DateTime.Now;
                                                dsOpsNeu.Tables[0].Rows.Add(row);
                                                adapterOpsNeu.Update(dsOpsNeu);
                                            }
                                        }
                                    }
                                }
                                // Reads every history row of the original item, not only the ones
                                // from this batch.
                                using (cCommand cmdOpsHistorieNeu = new cCommand("SELECT * FROM " + opHistorieTabelle + " WHERE OPNr=@OPNr", conn, trans))
                                {
                                    cmdOpsHistorieNeu.Parameters.Add(new cParameter("@OPNr", opnummer, cParameter.enDataType.Number));
                                    using (cDataAdapter adapterOpsHistorieNeu = new cDataAdapter(cmdOpsHistorieNeu))
                                    {
                                        using (DataSet dsOpsHistorieNeu = new DataSet())
                                        {
                                            adapterOpsHistorieNeu.Fill(dsOpsHistorieNeu);
                                            foreach (DataRow rowOpsHistorieNeu in dsOpsHistorieNeu.Tables[0].Rows)
                                            {
                                                using (cCommand cmdOpsHistorie = new cCommand("SELECT TOP 1 * FROM " + opHistorieTabelle, conn, trans))
                                                {
                                                    using (cDataAdapter adapterOpsHistorie = new cDataAdapter(cmdOpsHistorie))
                                                    {
                                                        // The builder quotes identifiers in square brackets,
                                                        // matching the bracketed Position column used in the
                                                        // queries of this class.
                                                        using (cCommandBuilder builderOpsHistorie = new cCommandBuilder(adapterOpsHistorie, "[", "]"))
                                                        {
                                                            using (DataSet dsOpsHistorie = new DataSet())
                                                            {
                                                                adapterOpsHistorie.Fill(dsOpsHistorie);
                                                                DataRow row = dsOpsHistorie.Tables[0].NewRow();
                                                                foreach (DataColumn column in dsOpsHistorieNeu.Tables[0].Columns)
                                                                {
                                                                    row[column.Caption] = rowOpsHistorieNeu[column.Caption];
                                                                }
                                                                // The history copy points at the new item and the
                                                                // moved batch. It keeps the original's Stapelbuchung
                                                                // value, which is still true because the update
                                                                // below runs after the copy.
                                                                row["OPNr"] = neuernummer;
                                                                row["Buchung_Nummer"] = wiederkehrendeStapelbuchungNeueNr;
                                                                row["Buchung_Datum"] = wiederkehrendBelegdatum;
                                                                // The change date is the shifted value date when the
                                                                // header had one, and otherwise the new document
                                                                // date.
                                                                if (wiederkehrendValutadatum == null)
                                                                { row["Aenderung_Datum"] = wiederkehrendBelegdatum; }
                                                                else
                                                                { row["Aenderung_Datum"] = wiederkehrendValutadatum.Value; }
                                                                dsOpsHistorie.Tables[0].Rows.Add(row);
                                                                adapterOpsHistorie.Update(dsOpsHistorie);
                                                            }
                                                        }
                                                    }
                                                }
                                                // Runs once per history row, but each run updates
                                                // every history row of the original item to the
                                                // ledger number with the batch flag cleared;
                                                // repeated runs write the same values.
                                                using (cCommand cmdOpsHistorieUpdate = new cCommand("UPDATE " + opHistorieTabelle + " SET Stapelbuchung=@Stapelbuchung, Buchung_Nummer=@BuchungNr, Bezeichnung=@Bezeichnung WHERE OPNr=@OPNr", conn, trans))
                                                {
                                                    cmdOpsHistorieUpdate.Parameters.Add(new cParameter("@Stapelbuchung", false));
                                                    cmdOpsHistorieUpdate.Parameters.Add(new cParameter("@BuchungNr", buchungnr));
                                                    cmdOpsHistorieUpdate.Parameters.Add(new cParameter("@Bezeichnung", "Buchung"));
                                                    cmdOpsHistorieUpdate.Parameters.Add(new cParameter("@OPNr", opnummer));
                                                    cmdOpsHistorieUpdate.ExecuteNonQuery();
                                                }
                                            }
                                        }
                                    }
                                }

                                #region "Steuersätze"
                                // Tax-rate rows are numbered from the current highest Nr plus 1,
                                // fetched once per item and then counted up locally. For example,
                                // 40 gives 41 and 42 for two rows.
                                int hoechsteNr = this.hoechsteNummer(opSteuersaetzeTabelle, trans) + 1;
                                using (cCommand cmdSteuersaetze = new cCommand("SELECT * FROM " + opSteuersaetzeTabelle + " WHERE OPNummer=@Nr", conn, trans))
                                {
                                    cmdSteuersaetze.Parameters.Add(new cParameter("@Nr", opnummer));
                                    using (cDataAdapter adapterSteuersaetzeNeu = new cDataAdapter(cmdSteuersaetze))
                                    {
                                        using (DataSet dsSteuersaetzeNeu = new DataSet())
                                        {
                                            adapterSteuersaetzeNeu.Fill(dsSteuersaetzeNeu);
                                            foreach (DataRow rowSteuersaetzeNeu in dsSteuersaetzeNeu.Tables[0].Rows)
                                            {
                                                using (cCommand cmdSteuersaetzeNeu = new cCommand("SELECT TOP 1 * FROM " + opSteuersaetzeTabelle, conn, trans))
                                                {
                                                    using (cDataAdapter adapterSteuersaetze = new cDataAdapter(cmdSteuersaetzeNeu))
                                                    {
                                                        using (cCommandBuilder builderSteuersaetzeNeu = new cCommandBuilder(adapterSteuersaetze))
                                                        {
                                                            using (DataSet dsSteuersaetzeNeu2 = new DataSet())
                                                            {
                                                                adapterSteuersaetze.Fill(dsSteuersaetzeNeu2);
                                                                DataRow row = dsSteuersaetzeNeu2.Tables[0].NewRow();
                                                                // Here the columns are taken from the target schema;
                                                                // it is the same table as the source, so the
                                                                // captions match.
                                                                foreach (DataColumn column in dsSteuersaetzeNeu2.Tables[0].Columns)
                                                                {
                                                                    row[column.Caption] = rowSteuersaetzeNeu[column.Caption];
                                                                }
                                                                row["Nr"] = hoechsteNr;
                                                                row["OPNummer"] = neuernummer;
                                                                hoechsteNr = hoechsteNr + 1;
                                                                dsSteuersaetzeNeu2.Tables[0].Rows.Add(row);
                                                                adapterSteuersaetze.Update(dsSteuersaetzeNeu2);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                #endregion

                                // Clearing StapelOP on the original makes it a normal item and
                                // removes it from the selection filter, while the copy keeps the
                                // flag for the moved batch.
                                using (cCommand cmdOpsUpdateAlt = new cCommand("UPDATE " + opTabelle + " SET StapelOP=@StapelOP WHERE Nr=@Nr", conn, trans))
                                {
                                    cmdOpsUpdateAlt.Parameters.Add(new cParameter("@StapelOP", false));
                                    cmdOpsUpdateAlt.Parameters.Add(new cParameter("@Nr", opnummer));
                                    cmdOpsUpdateAlt.ExecuteNonQuery();
                                }
                            }
                            dsOps.Dispose();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Protokoll.Append(infoProtokoll + ": Fehler beim Erstellen der offenen Posten für wiederkehrende Stapelbuchungen - " + ex.Message + "\n");
                return false;
            }

        }

        #endregion

        #region "KoRe"

        /// <summary>
        /// Selects the cost positions of the renumbered cost bookings (ledger number, Stapel false)
        /// where either side is an expense or revenue account. For each position it adds the amount
        /// to the posted total and subtracts it from the pending batch total of the same side.
        /// Example: Betrag 80 on the Soll side gives Soll +80 and Stapelbuchung_Soll -80.
        /// </summary>
        private bool koreSaldenaktualisierenFiBu(int buchungNr, DateTime belegdatum, DbTransaction trans)
        {
            try
            {
                using (cCommand cmd = new cCommand("SELECT Kosten_Buchungen_Positionen.KostenstelleNr, Kosten_Buchungen_Positionen.KostentraegerNr, Kosten_Buchungen_Positionen.Betrag, SollkontoSachkontoart, HabenkontoSachkontoart FROM Kosten_Buchungen INNER JOIN Kosten_Buchungen_Positionen ON Kosten_Buchungen.Nr = Kosten_Buchungen_Positionen.KostenNr WHERE BuchungNr=@BuchungsNr AND Belegdatum=@Belegdatum AND Stapel=@Stapel AND (SollkontoSachkontoart=@AufwandskontoSoll OR SollkontoSachkontoart=@ErtragskontoSoll OR HabenkontoSachkontoart=@AufwandskontoHaben OR HabenkontoSachkontoart=@ErtragskontoHaben)", connKore, trans))
                {
                    cmd.Parameters.Add(new cParameter("@BuchungsNr", buchungNr));
                    cmd.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
                    cmd.Parameters.Add(new cParameter("@Stapel", false));
                    cmd.Parameters.Add(new cParameter("@AufwandskontoSoll", (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto, cParameter.enDataType.Number));
                    cmd.Parameters.Add(new cParameter("@ErtragskontoSoll", (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto, cParameter.enDataType.Number));
                    cmd.Parameters.Add(new cParameter("@AufwandskontoHaben", (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto, cParameter.enDataType.Number));
                    cmd.Parameters.Add(new cParameter("@ErtragskontoHaben", (int)EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto, cParameter.enDataType.Number));

                    using (cDataAdapter adapter = new cDataAdapter(cmd))
                    {
                        using (DataSet ds = new DataSet())
                        {
                            adapter.Fill(ds);
                            foreach (DataRow row in ds.Tables[0].Rows)
                            {
                                // The side is decided by the Soll account type alone. If Soll is
                                // neither expense nor revenue, the row was selected because of its
                                // Haben side, and it is booked to Haben.
                                EnumKONTO_SAKO_ART sachkontoart = (EnumKONTO_SAKO_ART)cHelper.VarToInt(row["SollkontoSachkontoart"]);

                                if (sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto || sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto)
                                {
                                    if (koreBuchenSoll(cHelper.VarToDbl(row["Betrag"]), cHelper.VarToInt(row["KostenstelleNr"]), cHelper.VarToInt(row["KostentraegerNr"]), false, trans) == false)
                                        return false;
                                    if (koreBuchenSoll(cHelper.VarToDbl(row["Betrag"]) * (-1), cHelper.VarToInt(row["KostenstelleNr"]), cHelper.VarToInt(row["KostentraegerNr"]), true, trans) == false)
                                        return false;
                                }
                                else
                                {
                                    if (koreBuchenHaben(cHelper.VarToDbl(row["Betrag"]), cHelper.VarToInt(row["KostenstelleNr"]), cHelper.VarToInt(row["KostentraegerNr"]), false, trans) == false)
                                        return false;
                                    if (koreBuchenHaben(cHelper.VarToDbl(row["Betrag"]) * (-1), cHelper.VarToInt(row["KostenstelleNr"]), cHelper.VarToInt(row["KostentraegerNr"]), true, trans) == false)
                                        return false;
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren der KORE Salden - " + ex.Message + "\n");
                return false;
            }
        }

        /// <summary>
        /// Adds the amount to the Soll (stapel false) or Stapelbuchung_Soll (stapel true) total of
        /// the given cost centre and cost carrier. A value of 0 for either one skips it, and both
        /// being 0 is success without any statement. On error it rolls back the passed transaction
        /// itself before returning false.
        /// </summary>
        private bool koreBuchenSoll(double betrag, int kostenstelle, int kostentraeger, bool stapel, DbTransaction trans)
        {
            try
            {
                if (kostenstelle == 0 && kostentraeger == 0)
                    return true;

                string feld = string.Empty;
                string tabelle = string.Empty;
                string sql = string.Empty;

                if (kostenstelle != 0)
                {
                    feld = stapel == true ? "Stapelbuchung_Soll" : "Soll";
                    // The Access provider keeps the totals on the Kostenstellen master rows keyed
                    // by Nr. The other provider uses per-year rows in Kostenstellensalden, treats
                    // null as 0 and rounds to 2 decimals. The amount is written into the SQL text
                    // as a formatted literal.
                    if (this.Provider == cConnection.enProvider.Access)
                    {
                        tabelle = "Kostenstellen";
                        sql = "UPDATE " + tabelle + " SET " + feld + "=" + cHelper.DBZahlToSQL(feld) + "+" + cHelper.FormatDoubleToDatenbankString(betrag) + " WHERE Nr=@Nr";
                    }
                    else
                    {
                        tabelle = "Kostenstellensalden";
                        sql = "UPDATE " + tabelle + " SET " + feld + "=ROUND(COALESCE(" + feld + ", 0)+" + cHelper.FormatDoubleToDatenbankString(betrag) + ", 2) WHERE KostenstelleNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr";
                    }
                    using (cCommand cmd = new cCommand(sql, this.connKore, trans))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", kostenstelle));
                        // The fiscal-year parameter is added only for the SQL Server provider,
                        // whose statement is the only one that contains it.
                        if (this.Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
                        }
                        cmd.ExecuteNonQuery();
                    }
                }
                // The cost carrier is updated independently of the cost centre, so a position with
                // both values changes two rows.
                if (kostentraeger != 0)
                {
                    feld = stapel == true ? "Stapelbuchung_Soll" : "Soll";
                    if (this.Provider == cConnection.enProvider.Access)
                    {
                        tabelle = "Kostentraeger";
                        sql = "UPDATE " + tabelle + " SET " + feld + "=" + cHelper.DBZahlToSQL(feld) + "+" + cHelper.FormatDoubleToDatenbankString(betrag) + " WHERE Nr=@Nr";
                    }
                    else
                    {
                        tabelle = "Kostentraegersalden";
                        sql = "UPDATE " + tabelle + " SET " + feld + "=ROUND(COALESCE(" + feld + ", 0)+" + cHelper.FormatDoubleToDatenbankString(betrag) + ", 2) WHERE KostentraegerNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr";
                    }
                    using (cCommand cmd = new cCommand(sql, this.connKore, trans))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", kostentraeger));
                        if (this.Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
                        }
                        cmd.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren der KORE Salden - " + ex.Message + "\n");
                return false;
            }
        }

        /// <summary>
        /// Mirror of koreBuchenSoll for the Haben and Stapelbuchung_Haben totals, with the same
        /// skipping of zero numbers, the same provider-specific tables and the same rollback on
        /// error.
        /// </summary>
        private bool koreBuchenHaben(double betrag, int kostenstelle, int kostentraeger, bool stapel, DbTransaction trans)
        {
            try
            {
                if (kostenstelle == 0 && kostentraeger == 0)
                    return true;

                string feld = string.Empty;
                string tabelle = string.Empty;
                string sql = string.Empty;

                if (kostenstelle != 0)
                {
                    feld = stapel == true ? "Stapelbuchung_Haben" : "Haben";
                    if (this.Provider == cConnection.enProvider.Access)
                    {
                        tabelle = "Kostenstellen";
                        sql = "UPDATE " + tabelle + " SET " + feld + "=" + cHelper.DBZahlToSQL(feld) + "+" + cHelper.FormatDoubleToDatenbankString(betrag) + " WHERE Nr=@Nr";
                    }
                    else
                    {
                        tabelle = "Kostenstellensalden";
                        sql = "UPDATE " + tabelle + " SET " + feld + "=ROUND(COALESCE(" + feld + ", 0)+" + cHelper.FormatDoubleToDatenbankString(betrag) + ", 2) WHERE KostenstelleNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr";
                    }
                    using (cCommand cmd = new cCommand(sql, this.connKore, trans))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", kostenstelle));
                        if (this.Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
                        }
                        cmd.ExecuteNonQuery();
                    }
                }
                if (kostentraeger != 0)
                {
                    feld = stapel == true ? "Stapelbuchung_Haben" : "Haben";
                    if (this.Provider == cConnection.enProvider.Access)
                    {
                        tabelle = "Kostentraeger";
                        sql = "UPDATE " + tabelle + " SET " + feld + "=" + cHelper.DBZahlToSQL(feld) + "+" + cHelper.FormatDoubleToDatenbankString(betrag) + " WHERE Nr=@Nr";
                    }
                    else
                    {
                        tabelle = "Kostentraegersalden";
                        sql = "UPDATE " + tabelle + " SET " + feld + "=ROUND(COALESCE(" + feld + ", 0)+" + cHelper.FormatDoubleToDatenbankString(betrag) + ", 2) WHERE KostentraegerNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr";
                    }
                    using (cCommand cmd = new cCommand(sql, this.connKore, trans))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", kostentraeger));
                        if (this.Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
                        }
                        cmd.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren der KORE Salden - " + ex.Message + "\n");
                return false;
            }
        }

        #endregion

        #region "Kontosalden"
        /// <summary>
        /// Adds both amounts (first and second currency) to the Soll totals of an account. An
        /// account number of 0 or less, meaning a line without a Soll account, is skipped and
        /// counts as success. The Access provider updates Konten by Nr; the other provider updates
        /// the Kontensalden row for the account and fiscal year, rounded to 2 decimals.
        /// </summary>
        private bool kontoBuchenSoll(int konto, double betrag, double betrag_2, DbTransaction trans)
        {
            try
            {
                if (konto > 0)
                {
                    if (conn.Provider == cConnection.enProvider.Access)
                    {
                        using (cCommand cmd = new cCommand("UPDATE Konten SET Soll=" + cHelper.DBZahlToSQL("Soll") + "+" + cHelper.FormatDoubleToDatenbankString(betrag) + ", Soll_2=" + cHelper.DBZahlToSQL("Soll_2") + "+" + cHelper.FormatDoubleToDatenbankString(betrag_2) + " WHERE Nr=@Nr", conn, trans))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", konto));
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // If no Kontensalden row exists for the account and year, the update
                        // changes nothing and the method still returns true.
                        using (cCommand cmd = new cCommand("UPDATE Kontensalden SET Soll=ROUND(COALESCE(Soll, 0) + " + cHelper.DoubleToSQLStringFuerBerechnung(betrag) + ", 2), Soll_2=ROUND(COALESCE(Soll_2, 0) +" + cHelper.DoubleToSQLStringFuerBerechnung(betrag_2) + ", 2) WHERE KontoNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr", conn, trans))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", konto));
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren des Soll Kontosaldos - " + ex.Message + "\n");
                return false;
            }
        }

        /// <summary>
        /// Adjusts the pending batch totals Stapelbuchung_Soll and Stapelbuchung_Soll_2 in the same
        /// way. Verbuchen passes negated, rounded amounts, so the pending totals go down.
        /// </summary>
        private bool kontoBuchenStapelbuchungenSoll(int konto, double betrag, double betrag_2, DbTransaction trans)
        {
            try
            {
                if (konto > 0)
                {
                    if (conn.Provider == cConnection.enProvider.Access)
                    {
                        using (cCommand cmd = new cCommand("UPDATE Konten SET Stapelbuchung_Soll=" + cHelper.DBZahlToSQL("Stapelbuchung_Soll") + "+" + cHelper.FormatDoubleToDatenbankString(betrag) + ", Stapelbuchung_Soll_2=" + cHelper.DBZahlToSQL("Stapelbuchung_Soll_2") + "+" + cHelper.FormatDoubleToDatenbankString(betrag_2) + " WHERE Nr=@Nr", conn, trans))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", konto));
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (cCommand cmd = new cCommand("UPDATE Kontensalden SET Stapelbuchung_Soll=ROUND(COALESCE(Stapelbuchung_Soll, 0)+" + cHelper.DoubleToSQLStringFuerBerechnung(betrag) + ", 2), Stapelbuchung_Soll_2=ROUND(COALESCE(Stapelbuchung_Soll_2, 0)+" + cHelper.DoubleToSQLStringFuerBerechnung(betrag_2) + ", 2) WHERE KontoNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr", conn, trans))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", konto));
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren des Soll Kontosaldos - " + ex.Message + "\n");
                return false;
            }
        }

        /// <summary>
        /// Haben counterpart of kontoBuchenSoll, with the same account-number check and the same
        /// provider split.
        /// </summary>
        private bool kontoBuchenHaben(int konto, double betrag, double betrag_2, DbTransaction trans)
        {
            try
            {
                if (konto > 0)
                {
                    if (conn.Provider == cConnection.enProvider.Access)
                    {
                        using (cCommand cmd = new cCommand("UPDATE Konten SET Haben=" + cHelper.DBZahlToSQL("Haben") + "+" + cHelper.FormatDoubleToDatenbankString(betrag) + ", Haben_2=" + cHelper.DBZahlToSQL("Haben_2") + "+" + cHelper.FormatDoubleToDatenbankString(betrag_2) + " WHERE Nr=@Nr", conn, trans))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", konto));
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (cCommand cmd = new cCommand("UPDATE Kontensalden SET Haben=ROUND(COALESCE(Haben, 0)+" + cHelper.DoubleToSQLStringFuerBerechnung(betrag) + ", 2), Haben_2=ROUND(COALESCE(Haben_2, 0)+" + cHelper.DoubleToSQLStringFuerBerechnung(betrag_2) + ", 2) WHERE KontoNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr", conn, trans))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", konto));
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren des Haben Kontosaldos - " + ex.Message + "\n");
                return false;
            }
        }

        /// <summary>
        /// Haben counterpart of kontoBuchenStapelbuchungenSoll for Stapelbuchung_Haben and
        /// Stapelbuchung_Haben_2.
        /// </summary>
        private bool kontoBuchenStapelbuchungenHaben(int konto, double betrag, double betrag_2, DbTransaction trans)
        {
            try
            {
                if (konto > 0)
                {
                    if (conn.Provider == cConnection.enProvider.Access)
                    {
                        using (cCommand cmd = new cCommand("UPDATE Konten SET Stapelbuchung_Haben=" + cHelper.DBZahlToSQL("Stapelbuchung_Haben") + "+" + cHelper.FormatDoubleToDatenbankString(betrag) + ", Stapelbuchung_Haben_2=" + cHelper.DBZahlToSQL("Stapelbuchung_Haben_2") + "+" + cHelper.FormatDoubleToDatenbankString(betrag_2) + " WHERE Nr=@Nr", conn, trans))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", konto));
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (cCommand cmd = new cCommand("UPDATE Kontensalden SET Stapelbuchung_Haben=ROUND(COALESCE(Stapelbuchung_Haben, 0)+" + cHelper.DoubleToSQLStringFuerBerechnung(betrag) + ", 2), Stapelbuchung_Haben_2=ROUND(COALESCE(Stapelbuchung_Haben_2, 0)+" + cHelper.DoubleToSQLStringFuerBerechnung(betrag_2) + ", 2) WHERE KontoNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr", conn, trans))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", konto));
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Protokoll.Append(infoProtokoll + ": Fehler beim Aktualisieren des Haben Kontosaldos - " + ex.Message + "\n");
                return false;
            }
        }

        #endregion

        #region "Hoechste Nummer"

        /// <summary>
        /// Returns the next free Buchungsnummer. Under the Access provider it is taken over the
        /// whole table; otherwise it is limited to the client and fiscal year. A result that
        /// converts to 0 becomes 1, so an empty table starts at 1.
        /// </summary>
        private int hoechsteBuchungsnummer(DbTransaction trans)
        {
            int nummer = 0;
            string sql = string.Empty;
            if (this.Provider == cConnection.enProvider.Access)
            {
                sql = "SELECT MAX(Buchungsnummer)+1 FROM Buchungen";
            }
            else
            {
                sql = "SELECT MAX(Buchungsnummer)+1 FROM Buchungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
            }
            using (cCommand cmd = new cCommand(sql, conn, trans))
            {
                if (this.Provider == cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                    cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
                }
                nummer = cHelper.VarToInt(cmd.ExecuteScalar());
            }
            if (nummer == 0) { nummer = 1; }
            return nummer;
        }

        /// <summary>
        /// Returns MAX(Nr) without adding 1; callers add 1 themselves. It runs under the passed
        /// transaction, so rows inserted earlier in the same run are included.
        /// </summary>
        private int hoechsteNummer(string tabelle, DbTransaction trans)
        {
            using (cCommand cmd = new cCommand("SELECT MAX(Nr) FROM " + tabelle, conn, trans))
            {
                return cHelper.VarToInt(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Next free Nr for a document date, in either Buchungen or Stapel_Buchungen. It runs
        /// without a transaction because Verbuchen calls it before beginning one. A result of 0
        /// becomes 1.
        /// </summary>
        private int hoechsteNummerBuchungen(DateTime belegdatum, bool stapelbuchungen)
        {
            using (cCommand cmd = new cCommand("SELECT MAX(Nr) + 1 FROM " + (stapelbuchungen == true ? "Stapel_Buchungen" : "Buchungen") + " WHERE Belegdatum=@Belegdatum", conn))
            {
                cmd.Parameters.Add(new cParameter("@Belegdatum", belegdatum));
                int nummer = cHelper.VarToInt(cmd.ExecuteScalar());
                if (nummer == 0) { nummer = 1; }
                return nummer;
            }

        }

        #endregion

        #region "Kopien"
        /// <summary>
        /// Copies the first WEB row stored under the batch's date and number as a new row with the
        /// new date and number. Nr is left unset on the new row. No matching row means nothing is
        /// copied, and that still counts as success.
        /// </summary>
        private bool webEintragFuerWiederkehrendeStapelbuchungenKopieren(int neueBuchungNr, DateTime neuesBelegdatum, int buchungNr, DateTime belegdatum, DbTransaction trans)
        {
            try
            {
                using (cCommand cmdAlt = new cCommand("SELECT * FROM WEB WHERE Belegdatum=@Belegdatum AND Belegnummer=@BuchungNr", conn, trans))
                {
                    cmdAlt.Parameters.Add(new cParameter("@Belegdatum", belegdatum, cParameter.enDataType.DateTime));
                    cmdAlt.Parameters.Add(new cParameter("@BuchungNr", buchungNr, cParameter.enDataType.Number));

                    using (cDataAdapter adapter = new cDataAdapter(cmdAlt))
                    {
                        using (cCommandBuilder builder = new cCommandBuilder(adapter))
                        {
                            DataSet ds = new DataSet();
                            adapter.Fill(ds);
                            // Only the first matching row is copied, even if several WEB rows
                            // match the old key.
                            if (ds.Tables[0].Rows.Count > 0)
                            {
                                DataRow rowAlt = ds.Tables[0].Rows[0];
                                DataRow row = ds.Tables[0].NewRow();
                                foreach (DataColumn column in ds.Tables[0].Columns)
                                {
                                    if (!column.Caption.Equals("Nr"))
                                    {
                                        if (column.Caption.Equals("Belegdatum"))
                                            row[column.Caption] = neuesBelegdatum;
                                        else if (column.Caption.Equals("Belegnummer"))
                                            row[column.Caption] = neueBuchungNr;
                                        else

                                            row[column.Caption] = rowAlt[column.Caption];
                                    }
                                }
                                ds.Tables[0].Rows.Add(row);
                                adapter.Update(ds);
                            }
                            ds.Dispose();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Protokoll.Append(infoProtokoll + ": Fehler beim Erstellen des neuen WEB Eintrags für die wiederkehrende Stapelbuchung - " + ex.Message + "\n");
                return false;
            }
        }

        /// <summary>
        /// Loads the cost booking of one split of the batch and saves it again under the new date
        /// and batch number, with Stapel kept true. This makes it belong to the moved batch, and
        /// KoReBelegdatum follows the new date.
        /// </summary>
        private bool koreFuerWiederkehrendeStapelbuchungKopieren(int neueBuchungNr, DateTime neuesBelegdatum, int buchungNr, DateTime belegdatum, int splitNr)
        {
            try
            {
                cKostenBuchung kostenbuchung = new cKostenBuchung(this.ConnectionStringKoRe, this.Provider);
                ListDictionary where = new ListDictionary();
                where.Add("BuchungNr", buchungNr);
                where.Add("Belegdatum", belegdatum);
                where.Add("Stapel", true);
                where.Add("SplitNr", splitNr);
                kostenbuchung.LoadFromDB(null, where);
                kostenbuchung.Geladen = false;
                kostenbuchung.Belegdatum = neuesBelegdatum;
                kostenbuchung.BuchungNr = neueBuchungNr;
                kostenbuchung.Stapel = true;
                kostenbuchung.SplitNr = splitNr;
                kostenbuchung.KoReBelegdatum = neuesBelegdatum;
                kostenbuchung.Geaendert_am = DateTime.Now;
                kostenbuchung.SaveToDB(null);
                return true;
            }
            catch (Exception ex)
            {
                Protokoll.Append(infoProtokoll + ": Fehler beim Erstellen des neuen KORE Eintrags für die wiederkehrende Stapelbuchung - " + ex.Message + "\n");
                return false;
            }
        }
        #endregion

        #region "IDisposable Members"

        /// <summary>
        /// Disposes the main connection and, when cost accounting is active, the cost connection.
        /// Any exception raised while doing so is swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                conn.Dispose();
                if (this.KoreAktiv == true)
                    connKore.Dispose();
            }
            catch { }
        }

        #endregion

        #endregion
    }
}
