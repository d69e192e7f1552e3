/*
 * Reverses a posted accounting document by inserting negated copies of all its split rows under a
 * new number and the cancellation date, and marks the original as cancelled. Stornieren runs in
 * two phases: on the shared connection it reads the rows and checks them against the cash-balance
 * and posting-lock rules, logging to Protokoll and returning false on any error. It then opens a
 * transaction on that connection for the copies, the account balance corrections, the deletions of
 * dependent records and the web-record reversal. The optional cost-accounting copy follows after
 * the commit. Callers set the properties, call Stornieren, then Dispose to close the connections.
 */
using QuavoLix;
using RalvaFen;
using System;
using System.Data.Common;
using System.Data;
using System.Linq;
using System.Text;

namespace PribeRel.Buchen
{
    /// <summary>
    /// Class that cancels an accounting document
    /// </summary>
    public class cBuchungStornierenAktion : IDisposable
    {
        /// <summary>
        /// Opened by Stornieren and used by every private helper for its queries and updates, so
        /// the helpers only work after Stornieren has opened it; closed in Dispose.
        /// </summary>
        private cConnection conn;
        /// <summary>
        /// Opened only when KoReAktiv is set, and disposed in Dispose under the same condition.
        /// </summary>
        private cConnection koreConn;

        #region "Properties"

        /// <summary>
        /// Number of the accounting document to be cancelled
        /// </summary>
        public int BuchungNr { get; set; }

        ///<summary>
        /// Posting date of the document to be cancelled
        ///</summary>
        public DateTime Belegdatum { get; set; }

        /// <summary>
        /// Name of the system user performing the cancellation
        /// </summary>
        public String Systembenutzer { get; set; }

        /// <summary>
        /// Database provider
        /// </summary>
        public cConnection.enProvider Provider { get; set; }

        /// <summary>
        /// Connection String
        /// </summary>
        public String ConnectionString { get; set; }

        /// <summary>
        /// Indicating if KoRe is used in this entity
        /// </summary>
        public bool KoReAktiv { get; set; }

        /// <summary>
        /// Connection String to the KoRe database
        /// </summary>
        public String ConnectionStringKoRe { get; set; }

        /// <summary>
        /// Indicates wether VAT is posted or not
        /// </summary>
        public bool Istversteuerung { get; set; }

        /// <summary>
        /// Indicator wether the entity is a management entity. Accounting documents from web will be synced in the management entity
        /// </summary>
        public bool EAMandant { get; set; }

        /// <summary>
        /// Indicates wether there is an accounting ban
        /// </summary>
        public bool Buchungssperre { get; set; }

        /// <summary>
        /// Indicates if the accounting lock defined is a hard lock
        /// </summary>
        public bool BuchungssperreStreng { get; set; }

        /// <summary>
        /// Posting restriction date
        /// </summary>
        public DateTime? BuchungssperreDatum { get; set; }

        /// <summary>
        /// Indicates, if the cancellation might result in a negative cash balance.
        /// </summary>
        public bool NegativenKassensaldoZulassen { get; set; }

        /// <summary>
        /// The date used to cancel the accounting document
        /// </summary>
        public DateTime Stornodatum { get; set; }

        /// <summary>
        /// Indicates wether a link to the fixed assets database is in use
        /// </summary>
        public bool AfaSchnittstelleAktiv { get; set; }

        /// <summary>
        /// The path and filename of the fixed asset database to be updated
        /// </summary>
        public String AfaDatenbank { get; set; }

        /// <summary>
        /// The current management entity being edited
        /// </summary>
        public int Mandant { get; set; }

        /// <summary>
        /// The current financial year being edited
        /// </summary>
        public int Wirtschaftsjahr { get; set; }

        /// <summary>
        /// The protocol of the cancellation
        /// </summary>
        public StringBuilder Protokoll { get; private set; }

        /// <summary>
        /// Number of reported errors that prevented cancellation
        /// </summary>
        public int AnzahlFehler { get; private set; }

        /// <summary>
        /// Number of reported warnings. Warnings do not prevent cancellation.
        /// </summary>
        public int AnzahlHinweise { get; private set; }

        /// <summary>
        /// Accounting doocument number of the cancelled document
        /// </summary>
        public String Belegnummer { get; private set; }

        #endregion

        #region "Constructor and Destructor"

        /// <summary>
        /// Constructor
        /// </summary>
        public cBuchungStornierenAktion()
        {
            // Protokoll is created here so that every Append in Stornieren works; with this
            // constructor, BuchungNr, Belegdatum and Stornodatum must be set through the
            // properties before calling Stornieren.
            this.Protokoll = new StringBuilder();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="buchungnr">The number of the accounting document to be cancelled</param>
        /// <param name="belegdatum">Posting date of the document to be cancelled</param>
        /// <param name="stornodatum">The date used to cancel the accounting document</param>
        public cBuchungStornierenAktion(int buchungnr, DateTime belegdatum, DateTime stornodatum)
        {
            // Number and date together identify the original document in every query below;
            // Stornodatum becomes the date of the reversal rows.
            this.BuchungNr = buchungnr;
            this.Belegdatum = belegdatum;
            this.Stornodatum = stornodatum;
            this.Protokoll = new StringBuilder();
        }

        #endregion

        /// <summary>
        /// Cancels the accounting document
        /// </summary>
        /// <returns>True, if the cancellation was successful</returns>
        public bool Stornieren()
        {
            // Holds all split rows of the original document; it is reused by the checks, the copy
            // loop, the balance reset, the asset deletion and the cost-accounting step.
            DataTable dt = new DataTable();

            try
            {
                // Both connections are stored in fields rather than local usings, because the rest
                // of Stornieren and the private helpers keep using them until Dispose.
                conn = new cConnection(this.Provider, this.ConnectionString);
                conn.Open();

                if (this.KoReAktiv)
                {
                    koreConn = new cConnection(this.Provider, ConnectionStringKoRe);
                    koreConn.Open();
                }

                // Ordering by SplitNr makes row 0 the first split; the header checks below
                // (Storniert, Anzahlung, Belegnummer) read only that row.
                using (cCommand cmd = new cCommand("SELECT * FROM Buchungen WHERE Nr=@Nr AND Belegdatum=@Belegdatum ORDER BY SplitNr ASC", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", this.BuchungNr));
                    cmd.Parameters.Add((new cParameter("@Belegdatum", this.Belegdatum)));

                    using (cDataAdapter da = new cDataAdapter(cmd))
                    {
                        da.Fill(dt);
                    }
                }

                // An empty result means the document was not found for this number and date, and
                // the call ends as a logged error.
                if (dt.Rows.Count == 0)
                {
                    throw new Exception("Die zugrundeliegende Buchung für die Stornooperation wurde nicht in der Datenbank gefunden! Aktualisieren Sie die Listenansicht!");
                }

                DataRow row = dt.Rows[0];

                // The display number is the document series followed by the number, e.g. "AR" and
                // "15" give "AR15"; it prefixes every Protokoll entry from here on.
                this.Belegnummer = cHelper.VarToString(row["Belegkreis"]) + cHelper.VarToString(row["Belegnummer"]);

                // A document whose first row is already flagged Storniert is refused, so the same
                // document cannot be reversed twice.
                if (cHelper.VarToBool(row["Storniert"]))
                {
                    throw new Exception("Die Buchung " + this.Belegnummer + " kann nicht storniert werden, Sie wurde bereits zu einem früheren Zeitpunkt storniert!");
                }

                // When negative cash balances are not allowed, each debit and credit side whose
                // Sachkontoart is 0 is checked with pruefeKassensaldo; the first side that would
                // go negative aborts the whole cancellation before anything is written.
                if (!this.NegativenKassensaldoZulassen)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (cHelper.VarToInt(dr["Zeilentyp"]) == 0) //Nur CO Buchungen verwenden
                        {
                            // The debit amount goes in as the sollbetrag argument and 0 as
                            // habenbetrag, so only the removal of this debit is tested against the
                            // account's current balance.
                            if (cHelper.VarToInt(dr["Sollkonto_Sachkontoart"]) == 0 && !pruefeKassensaldo(cHelper.VarToInt(dr["Sollkonto"]), cHelper.VarToDbl(dr["Sollbetrag"]), 0))
                            {
                                throw new Exception("Die Buchung " + this.Belegnummer + " kann nicht storniert werden, da nach dem Löschen ein negativer Kassensaldo entstehen würde!");
                            }
                            if (cHelper.VarToInt(dr["Habenkonto_Sachkontoart"]) == 0 && !pruefeKassensaldo(cHelper.VarToInt(dr["Habenkonto"]), 0, cHelper.VarToDbl(dr["Habenbetrag"])))
                            {
                                throw new Exception("Die Buchung " + this.Belegnummer + " kann nicht storniert werden, da nach dem Löschen ein negativer Kassensaldo entstehen würde!");
                            }
                        }
                    }
                }

                // A document flagged Anzahlung is still cancelled; it only adds a warning and
                // raises AnzahlHinweise.
                if (cHelper.VarToBool(row["Anzahlung"]))
                {
                    Protokoll.Append("HINWEIS: Sie haben einen Geschäftsfall storniert welcher in einen Anzahlungsbuchungsfall verwendet wird!\r\nUm die Anzahlungsautomatik korrekt zu Ende führen zu können müssen Sie den gesamten Anzahlungsfall stornieren und neu einbuchen!\r\n");
                    AnzahlHinweise++;
                }

                // Without a lock date no lock check happens. A cancellation date on or before the
                // lock date is a warning under a soft lock and an error under a strict lock; e.g.
                // lock date 31.03 and cancellation date 31.03 counts as inside the lock.
                if (this.BuchungssperreDatum != null)
                {
                    if ((this.Buchungssperre == true && this.BuchungssperreStreng == false))
                    {
                        if (this.Stornodatum.Date <= this.BuchungssperreDatum.Value.Date)
                        {
                            Protokoll.Append("HINWEIS: Die Stornobuchung befindet sich innerhalb einer nicht strengen Buchungssperre!");
                            AnzahlHinweise++;
                        }


                    }

                    if ((this.Buchungssperre == true && this.BuchungssperreStreng == true))
                    {
                        if (this.Stornodatum.Date <= this.BuchungssperreDatum.Value.Date)
                        {
                            throw new Exception("Die Stornobuchung befindet sich innerhalb einer strengen Buchungssperre!");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors from the check phase are logged without a stack trace; if the failure
                // came before Belegnummer was set, only ": " and the message are appended. conn
                // stays open until Dispose.
                AnzahlFehler++;
                Protokoll.Append(this.Belegnummer);
                Protokoll.Append(": ");
                Protokoll.Append(ex.Message);
                return false;
            }

            // The transaction and the two number lookups come before the second try, so an
            // exception thrown here reaches the caller instead of being logged in Protokoll.
            DbTransaction trans = conn.BeginTransaction();

            // The number returned here is assigned to every reversal row, to the web copies and to
            // the cost-accounting copy, and it is handed to cOPKorrektur.
            int buchungnrneu = cBuchenHelper.MaxNr(false, conn, (DateTime)this.Stornodatum, (DbTransaction)trans);
            int buchungsnrMax = 0;

            var sql = string.Empty;

            // With the Access provider the maximum Buchungsnummer is taken over the whole table;
            // otherwise it is limited to the current Mandant and Wirtschaftsjahr, and only the
            // SQLServer provider adds those two parameters.
            if (this.Provider == cConnection.enProvider.Access)
            {
                sql = "SELECT MAX(Buchungsnummer) FROM Buchungen";
            }
            else
            {
                sql = "SELECT MAX(Buchungsnummer) FROM Buchungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
            }
            using (cCommand cmd = new cCommand(sql, conn, trans))
            {
                if (this.Provider == cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                    cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
                }

                // Each reversal row takes the next value, e.g. a maximum of 41 and three split
                // rows give Buchungsnummer 42, 43 and 44.
                buchungsnrMax = cHelper.VarToInt(cmd.ExecuteScalar());
            }

            try
            {
                using (cCommand cmd = new cCommand("SELECT * FROM Buchungen WHERE Nr=@Nr", conn, trans))
                {
                    // Querying for Nr -1 gives the adapter the Buchungen columns; the rows added
                    // below are new rows, so Update writes them as inserts built by the command
                    // builder.
                    cmd.Parameters.Add(new cParameter("@Nr", -1, cParameter.enDataType.Number));

                    using (cDataAdapter da = new cDataAdapter(cmd))
                    {
                        using (cCommandBuilder cmdBuilder = new cCommandBuilder(da))
                        {
                            using (DataSet buchungen = new DataSet())
                            {

                                da.Fill(buchungen);

                                foreach (DataRow dr in dt.Rows)
                                {
                                    DataRow newRow = buchungen.Tables[0].NewRow();

                                    // Columns are copied by name from the original rows; both
                                    // tables come from SELECT * on Buchungen, so the names match.
                                    foreach (DataColumn dc in dt.Columns)
                                    {
                                        newRow[dc.ColumnName] = dr[dc.ColumnName];
                                    }

                                    // Every split shares the new number and takes the cancellation
                                    // date, so the reversal forms one document with the same split
                                    // structure as the original.
                                    newRow["Nr"] = buchungnrneu;
                                    newRow["Belegdatum"] = this.Stornodatum;

                                    buchungsnrMax++;

                                    newRow["Buchungsnummer"] = buchungsnrMax;

                                    newRow["Dokument_vorhanden"] = false;

                                    String text = "Storno " + cHelper.VarToString(newRow["Buchungstext"]);

                                    // "Storno " adds seven characters, so a 250-character text
                                    // becomes 257 characters and is cut back to 255.
                                    if (text.Length > 255)
                                    {
                                        text = text.Substring(0, 255);
                                    }

                                    newRow["Buchungstext"] = text;

                                    // Each amount, tax and second-amount column is negated and
                                    // rounded to two places, e.g. a Sollbetrag of 119.50 becomes
                                    // -119.50, so the reversal offsets the original row by row.
                                    newRow["Sollbetrag"] = cHelper.Round(cHelper.VarToDbl(newRow["Sollbetrag"]) * -1, 2);
                                    newRow["Habenbetrag"] = cHelper.Round(cHelper.VarToDbl(newRow["Habenbetrag"]) * -1, 2);
                                    newRow["Umsatzsteuer"] = cHelper.Round(cHelper.VarToDbl(newRow["Umsatzsteuer"]) * -1, 2);
                                    newRow["Vorsteuer"] = cHelper.Round(cHelper.VarToDbl(newRow["Vorsteuer"]) * -1, 2);
                                    newRow["Sollbetrag_2"] = cHelper.Round(cHelper.VarToDbl(newRow["Sollbetrag_2"]) * -1, 2);
                                    newRow["Habenbetrag_2"] = cHelper.Round(cHelper.VarToDbl(newRow["Habenbetrag_2"]) * -1, 2);
                                    newRow["Umsatzsteuer_2"] = cHelper.Round(cHelper.VarToDbl(newRow["Umsatzsteuer_2"]) * -1, 2);
                                    newRow["Vorsteuer_2"] = cHelper.Round(cHelper.VarToDbl(newRow["Vorsteuer_2"]) * -1, 2);

                                    // The reversal rows are not linked to an asset, are marked as
                                    // not posted and have no document attached, whatever the
                                    // original row held.
                                    newRow["AfaNr"] = 0;

                                    newRow["Gebucht"] = false;

                                    newRow["geaendert_am"] = cHelper.NowOLEDBCompliant();
                                    newRow["geaendert_von"] = this.Systembenutzer;

                                    buchungen.Tables[0].Rows.Add(newRow);
                                }

                                // All reversal rows are written in one Update inside the
                                // transaction, so a later failure rolls them back together with
                                // the other changes.
                                da.Update(buchungen);
                            }
                        }
                    }
                }

                // Account balances are corrected from the original rows in dt, not from the
                // inserted copies.
                kontendatenZuruecksetzen(dt, trans);

                // The deletions below remove dependent records of the original, non-batch
                // document, keyed by its number and date.
                using (cCommand cmd = new cCommand("DELETE FROM Umbuchungen_Zahllastkonto WHERE Belegdatum=@Belegdatum AND Nr=@Nr AND Stapelbuchung=@Stapelbuchung", conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum));
                    cmd.Parameters.Add(new cParameter("@Nr", this.BuchungNr));
                    cmd.Parameters.Add(new cParameter("@Stapelbuchung", (bool)false));

                    cmd.ExecuteNonQuery();
                }

                // Asset deletion uses its own connection to the AfaDatenbank file, so it is not
                // part of the transaction and is not undone by the rollback below.
                if (this.AfaSchnittstelleAktiv && !String.IsNullOrEmpty(AfaDatenbank))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (cHelper.VarToInt(dr["AfaNr"]) != 0)
                        {
                            afaAnlagegutLoeschen(cHelper.VarToInt(dr["AfaNr"]));
                        }
                    }
                }

                // VAT master data and VAT item records of the original document are removed in two
                // separate statements with the same key.
                using (cCommand cmd = new cCommand("DELETE FROM VAT_Stammdaten WHERE BuchungNr=@Nr AND BuchungDatum=@Belegdatum AND Stapel=@Stapel", conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", this.BuchungNr));
                    cmd.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum));
                    cmd.Parameters.Add(new cParameter("@Stapel", (bool)false));

                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("DELETE FROM VAT_Gegenstaende WHERE BuchungNr=@Nr AND BuchungDatum=@Belegdatum AND Stapel=@Stapel", conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", this.BuchungNr));
                    cmd.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum));
                    cmd.Parameters.Add(new cParameter("@Stapel", (bool)false));

                    cmd.ExecuteNonQuery();
                }

                // The open-item correction runs inside the same transaction with the old and new
                // number and date, so its changes commit or roll back together with the reversal.
                cOPKorrektur opkor = new cOPKorrektur(cOPKorrektur.enAktion.Stornieren, this.BuchungNr, this.Belegdatum, buchungnrneu, this.Stornodatum, false, trans, conn, Systembenutzer, this.Istversteuerung);
                opkor.OPKorrigieren();

                // Web records are reversed only for management entities; webStornieren uses the
                // same transaction.
                if (this.EAMandant)
                {
                    webStornieren(trans, buchungnrneu);
                }

                using (cCommand cmd = new cCommand("DELETE FROM PA_Buchungen WHERE PA_Buchung_Nr=@Nummer AND PA_Buchung_Datum=@Datum AND PA_Stapelbuchung=@Stapelbuchung", conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@Nummer", this.BuchungNr));
                    cmd.Parameters.Add(new cParameter("@Datum", this.Belegdatum));
                    cmd.Parameters.Add(new cParameter("@Stapelbuchung", (bool)false));

                    cmd.ExecuteNonQuery();
                }

                using (cCommand cmd = new cCommand("DELETE FROM AFABuchungen WHERE BuchungNr=@BuchungNr AND Belegdatum=@Belegdatum AND Stapelbuchung=@Stapelbuchung", conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@BuchungNr", this.BuchungNr));
                    cmd.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum));
                    cmd.Parameters.Add(new cParameter("@Stapelbuchung", (bool)false));

                    cmd.ExecuteNonQuery();
                }

                //Originalbuchung auf storniert setzen
                using (cCommand cmd = new cCommand("UPDATE Buchungen SET Storniert=@Storniert WHERE Nr=@Nr AND Belegdatum=@Belegdatum", conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@Storniert", (bool)true));
                    cmd.Parameters.Add(new cParameter("@Nr", this.BuchungNr));
                    cmd.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum));

                    // The flag is set on every split row of the original, because the update
                    // matches only number and date.
                    cmd.ExecuteNonQuery();
                }

                // Everything from the reversal inserts to the Storniert flag becomes permanent
                // here; the cost-accounting step below runs after this point.
                trans.Commit();

                if (KoReAktiv)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        KoRe.cKostenBuchung koSt = new KoRe.cKostenBuchung(ConnectionStringKoRe, Provider);
                        // Each original split row is checked for a cost-accounting posting keyed
                        // by number, date, SplitNr and the non-batch flag; rows without one are
                        // skipped.
                        if (koSt.ZuBuchungVorhanden(cHelper.VarToInt(dr["Nr"]), cHelper.VarToDate(dr["Belegdatum"]), cHelper.VarToInt(dr["SplitNr"]), false))
                        {
                            System.Collections.Specialized.ListDictionary key = new System.Collections.Specialized.ListDictionary();
                            key.Add("Belegdatum", cHelper.VarToDate(dr["Belegdatum"]));
                            key.Add("BuchungNr", cHelper.VarToInt(dr["Nr"]));
                            key.Add("SplitNr", cHelper.VarToInt(dr["SplitNr"]));
                            key.Add("Stapel", false);
                            // After loading the existing posting, Geladen and Nr are cleared and
                            // it is pointed at the reversal number and date before saving, so the
                            // loaded posting becomes the basis of the reversal posting.
                            koSt.LoadFromDB(null, key);
                            koSt.Geladen = false;
                            koSt.Nr = 0;
                            koSt.Belegdatum = (DateTime)Stornodatum;
                            koSt.BuchungNr = buchungnrneu;
                            // The header amount and each position amount are negated and rounded
                            // to two places, mirroring the negation of the booking rows.
                            koSt.Betrag = cHelper.Round(koSt.Betrag * -1, 2);
                            String text = "Storno " + koSt.Buchungstext;
                            if (text.Length > 255)
                            {
                                text = text.Substring(0, 255);
                            }
                            koSt.Buchungstext = text;

                            foreach (KoRe.cKostenBuchungPosition dr2 in koSt.Positionen)
                            {
                                dr2.Betrag = cHelper.Round(dr2.Betrag * -1, 2);
                            }
                            koSt.SaveToDB(null, null, null);
                        }
                    }
                }

                // On success Protokoll gets a single line with the display number and the
                // cancellation date in short date format.
                Protokoll.Append(this.Belegnummer + " wurde erfolgreich mit dem Belegdatum " + this.Stornodatum.ToShortDateString() + " storniert");
                return true;

            }
            catch (Exception ex)
            {
                // The rollback undoes the inserts, balance updates and deletions of this
                // transaction; the entry adds the stack trace and ends with a line break.
                trans.Rollback();

                AnzahlFehler++;
                Protokoll.Append(this.Belegnummer);
                Protokoll.Append(": ");
                Protokoll.Append(ex.Message);
                Protokoll.Append(", ");
                Protokoll.Append(ex.StackTrace.ToString());
                Protokoll.Append(Environment.NewLine);
                return false;
            }
        }

        #region "Private methods"
        /// <summary>
        /// Deletes the asset with the given running number from the asset database file named by
        /// AfaDatenbank, using its own connection that is opened and closed here. If the file does
        /// not exist nothing happens; any failure is rethrown with a German prefix and the original
        /// exception kept as inner exception, so Stornieren rolls back.
        /// </summary>
        private void afaAnlagegutLoeschen(int afanr)
        {
            try
            {
                if (System.IO.File.Exists(AfaDatenbank))
                {
                    using (cConnection conn = new cConnection(cConnection.enProvider.Access, cHelper.BuildConnectionStringWithoutPassword(AfaDatenbank)))
                    {
                        conn.Open();

                        // The DELETE * form matches the Access provider used for this connection.
                        using (cCommand cmd = new cCommand("DELETE * FROM Anlage WHERE lfnr=@Nr", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", afanr));
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim Löschen des Anlageguts in der Win1A-Afa Schnittstellendatenbank " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Web Stornieren
        /// </summary>
        /// <param name="trans">Trans</param>
        /// <param name="buchungnrneu">Buchungnrneu</param>
        private void webStornieren(DbTransaction trans, int buchungnrneu)
        {
            // Loads the web records of the original document, matched by its date and by
            // Belegnummer holding the booking number, in SplitNr order.
            DataTable dt = new DataTable();

            using (cCommand cmd = new cCommand("SELECT * FROM WEB WHERE Belegdatum=@Belegdatum AND Belegnummer=@Belegnummer ORDER BY SplitNr", conn, trans))
            {
                cmd.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum));
                cmd.Parameters.Add(new cParameter("@Belegnummer", this.BuchungNr));

                using (cDataAdapter da = new cDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
            }

            // Querying for the empty GUID gives the adapter the WEB columns; the added rows are
            // written as inserts by the command builder.
            using (cCommand cmd = new cCommand("SELECT * FROM WEB WHERE WEBGuid=@WEBGuid", conn, trans))
            {
                cmd.Parameters.Add(new cParameter("@WEBGuid", Guid.Empty.ToString(), cParameter.enDataType.Text, 100));

                using (cDataAdapter da = new cDataAdapter(cmd))
                {
                    using (cCommandBuilder cmdBuilder = new cCommandBuilder(da))
                    {

                        using (DataSet web = new DataSet())
                        {
                            da.Fill(web);

                            foreach (DataRow dr in dt.Rows)
                            {
                                DataRow newRow = web.Tables[0].NewRow();

                                // All columns are copied first, so fields not overwritten below,
                                // Belegdatum among them, keep the values of the original web
                                // record.
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    newRow[dc.ColumnName] = dr[dc.ColumnName];
                                }

                                // Each copy gets a fresh GUID in WEBGuid, keeping it distinct from
                                // the original row.
                                newRow["WEBGuid"] = Guid.NewGuid().ToString();

                                // The item description gets the same "Storno " prefix and
                                // 255-character limit as the booking text.
                                String text = "Storno " + cHelper.VarToString(dr["Bezeichnung_der_Ware"]);

                                if (text.Length > 255)
                                {
                                    text = text.Substring(0, 255);
                                }

                                newRow["Bezeichnung_der_Ware"] = text;

                                // Every amount field is negated and rounded to two places, so
                                // summing original and copy gives zero for each field.
                                newRow["Bruttorechnungsbetrag"] = cHelper.Round(cHelper.VarToDbl(dr["Bruttorechnungsbetrag"]) * -1, 2);
                                newRow["BGL_ig_Erwerbe"] = cHelper.Round(cHelper.VarToDbl(dr["BGL_ig_Erwerbe"]) * -1, 2);
                                newRow["Erwerbssteuer"] = cHelper.Round(cHelper.VarToDbl(dr["Erwerbssteuer"]) * -1, 2);
                                newRow["EUSt"] = cHelper.Round(cHelper.VarToDbl(dr["EUSt"]) * -1, 2);
                                newRow["Entgelt"] = cHelper.Round(cHelper.VarToDbl(dr["Entgelt"]) * -1, 2);
                                newRow["Zahlungsbetrag"] = cHelper.Round(cHelper.VarToDbl(dr["Zahlungsbetrag"]) * -1, 2);
                                newRow["VSt_absolut"] = cHelper.Round(cHelper.VarToDbl(dr["VSt_absolut"]) * -1, 2);

                                // The ten purchase price columns are named with suffixes 1 to 10,
                                // and all ten are negated.
                                for (int i = 1; i <= 10; i++)
                                {
                                    newRow["Reiner_Einkaufspreis_" + i.ToString()] = cHelper.Round(cHelper.VarToDbl(dr["Reiner_Einkaufspreis_" + i.ToString()]) * -1, 2);
                                }

                                newRow["Warennebenkosten"] = cHelper.Round(cHelper.VarToDbl(dr["Warennebenkosten"]) * -1, 2);
                                newRow["Skonti"] = cHelper.Round(cHelper.VarToDbl(dr["Skonti"]) * -1, 2);
                                newRow["Sonstige_Abzuege"] = cHelper.Round(cHelper.VarToDbl(dr["Sonstige_Abzuege"]) * -1, 2);
                                // The copy points at the reversal document number instead of the
                                // original.
                                newRow["Belegnummer"] = buchungnrneu;

                                // Only for SQLServer are the current Mandant and Wirtschaftsjahr
                                // written into each copy.
                                if (conn.Provider == cConnection.enProvider.SQLServer)
                                {
                                    newRow["Mandant"] = Mandant;
                                    newRow["Wirtschaftsjahr"] = Wirtschaftsjahr;
                                }

                                web.Tables[0].Rows.Add(newRow);
                            }

                            // The copies are inserted within the caller's transaction and are
                            // rolled back with it.
                            da.Update(web);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Kontendaten zuruecksetzen
        /// </summary>
        /// <param name="tblBuchung">TblBuchung</param>
        /// <param name="trans">Trans</param>
        private void kontendatenZuruecksetzen(DataTable tblBuchung, DbTransaction trans)
        {
            // For each original row, adds the negated debit and credit amounts to the debit and
            // credit accounts through aktualisiereKontensaldo, reversing the original's effect on
            // the balances. Account numbers of 0 or less are skipped. Any failure is rethrown with
            // a German prefix so Stornieren rolls back.
            try
            {
                foreach (DataRow dr in tblBuchung.Rows)
                {
                    // Die EB-Buchungen beinhalten keine Sollsaldenaufbauten. Soll und Haben werden direkt vom EB-Wert aus gebucht
                    if (!cHelper.VarToBool(dr["EBBuchung"]))
                    {
                        // For an ordinary row the amounts go into Soll and Haben, e.g. a
                        // Sollbetrag of 100 on an account adds -100 to that account's Soll and the
                        // negated Sollbetrag_2 to Soll_2.
                        if (cHelper.VarToInt(dr["Sollkonto"]) > 0)
                        {
                            aktualisiereKontensaldo("Soll", cHelper.Round(cHelper.VarToDbl(dr["Sollbetrag"]) * -1, 2), cHelper.Round(cHelper.VarToDbl(dr["Sollbetrag_2"]) * -1, 2), cHelper.VarToInt(dr["Sollkonto"]), trans);
                        }

                        if (cHelper.VarToInt(dr["Habenkonto"]) > 0)
                        {
                            aktualisiereKontensaldo("Haben", cHelper.Round(cHelper.VarToDbl(dr["Habenbetrag"]) * -1, 2), cHelper.Round(cHelper.VarToDbl(dr["Habenbetrag_2"]) * -1, 2), cHelper.VarToInt(dr["Habenkonto"]), trans);
                        }
                    }
                    else
                    {
                        // Opening-balance rows are reversed in Anfangssoll and Anfangshaben
                        // instead.
                        if (cHelper.VarToInt(dr["Sollkonto"]) > 0)
                        {
                            aktualisiereKontensaldo("Anfangssoll", cHelper.Round(cHelper.VarToDbl(dr["Sollbetrag"]) * -1, 2), cHelper.Round(cHelper.VarToDbl(dr["Sollbetrag_2"]) * -1, 2), cHelper.VarToInt(dr["Sollkonto"]), trans);
                        }

                        if (cHelper.VarToInt(dr["Habenkonto"]) > 0)
                        {
                            aktualisiereKontensaldo("Anfangshaben", cHelper.Round(cHelper.VarToDbl(dr["Habenbetrag"]) * -1, 2), cHelper.Round(cHelper.VarToDbl(dr["Habenbetrag_2"]) * -1, 2), cHelper.VarToInt(dr["Habenkonto"]), trans);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim Löschen der Buchungsdaten " + ex.Message, ex);
            }
        }


        /// <summary>
        /// Adds betrag to the column named feld and betrag2 to the same column with suffix "_2" for
        /// one account. With Access this updates Konten by Nr; otherwise it updates Kontensalden by
        /// KontoNr and the current Wirtschaftsjahr and rounds to two places in SQL. The column name
        /// is put into the SQL text directly, and the callers here only pass Soll, Haben,
        /// Anfangssoll and Anfangshaben.
        /// </summary>
        private void aktualisiereKontensaldo(String feld, double betrag, double betrag2, int konto, DbTransaction trans)
        {
            // E.g. "Soll" gives "Soll_2", so each call updates both amount columns of one side.
            String feld2 = feld + "_2";
            String sql = string.Empty;

            if (conn.Provider == cConnection.enProvider.Access)
            {
                sql = "UPDATE Konten SET " + feld + "=" + cHelper.DBZahlToSQL(feld) + " + " + cHelper.DoubleToSQLStringFuerBerechnung(betrag)
                      + ", " + feld2 + "=" + cHelper.DBZahlToSQL(feld2) + " + " + cHelper.DoubleToSQLStringFuerBerechnung(betrag2) + " WHERE Nr=" + konto.ToString();
            }
            else
            {
                // The amounts are written as literals formatted by
                // DoubleToSQLStringFuerBerechnung, and the statement runs in the transaction.
                sql = "UPDATE Kontensalden SET " + feld + "=ROUND(" + feld + " + " + cHelper.DoubleToSQLStringFuerBerechnung(betrag)
                      + ", 2), " + feld2 + "=ROUND(" + feld2 + " + " + cHelper.DoubleToSQLStringFuerBerechnung(betrag2) + ", 2) WHERE KontoNr=" + konto.ToString()
                      + " AND Wirtschaftsjahr=" + Wirtschaftsjahr.ToString();
            }

            using (cCommand cmd = new cCommand(sql, conn, trans))
            {
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Returns false when removing the given amounts would make the account balance negative.
        /// The balance is read outside any transaction as Anfangssoll + Soll - Anfangshaben -
        /// Haben; an account with no row counts as balance 0.
        /// </summary>
        private bool pruefeKassensaldo(int kassenkonto, double sollbetrag, double habenbetrag)
        {
            //Betrag zurücksetzen und auf - setzen
            sollbetrag = cHelper.Round(sollbetrag * -1, 2);
            // Both amounts are negated because they are removed. E.g. balance 50 + 120 - 0 - 40 =
            // 130 and a debit of 100 to remove gives 130 + (-100) - 0 = 30, which passes; removing
            // a credit of 80 raises the balance by 80.
            habenbetrag = cHelper.Round(habenbetrag * -1, 2);

            double kassensaldo = 0;

            var sql = string.Empty;

            // With Access the balance comes from Konten by Nr, otherwise from Kontensalden by
            // KontoNr, and the Wirtschaftsjahr parameter is added only for SQLServer.
            if (conn.Provider == cConnection.enProvider.Access)
            {
                sql = "SELECT Anfangshaben, Haben, Anfangssoll, Soll, Stapelbuchung_Haben, Stapelbuchung_Soll FROM Konten WHERE Nr=@Nr";
            }
            else
            {
                sql = "SELECT Anfangshaben, Haben, Anfangssoll, Soll, Stapelbuchung_Haben, Stapelbuchung_Soll FROM Kontensalden WHERE KontoNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr";
            }

            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.Parameters.Add(new cParameter("@Nr", kassenkonto));

                if (conn.Provider == cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr));
                }

                System.Data.Common.DbDataReader reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    reader.Read();
                    // Only the first row is read, and the batch posting columns selected by the
                    // query are not part of the balance.
                    kassensaldo = cHelper.Round(cHelper.VarToDbl(reader["Anfangssoll"]) + cHelper.VarToDbl(reader["Soll"]) - cHelper.VarToDbl(reader["Anfangshaben"]) - cHelper.VarToDbl(reader["Haben"]), 2);
                }

                reader.Close();
            }

            // A result of exactly 0 passes; only a value below zero is refused.
            if ((kassensaldo + sollbetrag - habenbetrag) < 0)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region "IDisposable Support"
        /// <summary>
        /// Releases the main connection and, if KoReAktiv is set, the cost-accounting connection;
        /// the null checks allow Dispose even when Stornieren was never called or stopped before
        /// opening them.
        /// </summary>
        public void Dispose()
        {
            if (this.conn != null) { this.conn.Dispose(); }

            if (KoReAktiv && this.koreConn != null) { this.koreConn.Dispose(); }
        }
        #endregion

    }
}
