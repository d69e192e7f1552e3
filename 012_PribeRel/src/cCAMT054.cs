/*
 * Imports payments from a CAMT.054 file into the CAMT table and books single rows onto the account
 * found by the payer's IBAN. Importieren reads the file through the SEPA reader, skips payments
 * whose PaymentID is already stored or that carry no payer IBAN, and saves each remaining payment
 * as its own cCAMT054 row. Verbuchen later runs on one loaded row: it looks up the account in
 * Konten by PaymentAccountIBAN, builds a one-line batch booking against the given bank account and
 * writes the booking number back. Buchung_Nummer is the shared state between the two steps, 0
 * meaning the row has not been booked yet. On SQL Server the grid views are limited to the current
 * Mandant and Wirtschaftsjahr.
 */
using QuavoLix;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;
using PribeRel.Buchen;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;

namespace PribeRel
{
    public class cCAMT054 : cDatabaseObject
    {
        private const string objectGUID = "{00A7A5F1-C8A3-4585-925D-145B89A612CC}";

        public enum enValidation
        {
            OK
        }

        #region "Properties"
        /// <summary>
        /// Nr is filled by the database, matching the IDENTITY(1,1) column in both CREATE TABLE
        /// statements, so an imported row gets its number only when it is saved.
        /// </summary>
        [IsFeld(true)]
        [IsPrimaryKey(true)]
        [IsAutoWertFeld(true)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "Identifikationsnummer", Columnname = "PaymentID", Visible = true, VisibleIndex = 1)]
        public string PaymentID { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "IBAN Begünstigter", Columnname = "AccountOwnerIBAN", Visible = true, VisibleIndex = 2)]
        public string AccountOwnerIBAN { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "BIC Begünstigter", Columnname = "AccountOwnerBIC", Visible = true, VisibleIndex = 3)]
        public string AccountOwnerBIC { get; set; }

        /// <summary>
        /// SortIndex 0 with Descending makes the grid show the newest booking dates first by
        /// default.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "Buchungsdatum", Columnname = "BookingDate", Visible = true, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date, VisibleIndex = 4, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Descending)]
        public DateTime BookingDate { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "Valutadataum", Columnname = "ValueDate", Visible = true, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date, VisibleIndex = 5)]
        public DateTime ValueDate { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "Betrag", Columnname = "Amount", Visible = true, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2, VisibleIndex = 6)]
        public double Amount { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "Währung", Columnname = "CurrencyISO", Visible = true, VisibleIndex = 7)]
        public string CurrencyISO { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "Kontobesitzer", Columnname = "PaymentAccountName", Visible = true, VisibleIndex = 8)]
        public string PaymentAccountName { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "IBAN Auftraggeber", Columnname = "PaymentAccountIBAN", Visible = true, VisibleIndex = 9)]
        public string PaymentAccountIBAN { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "BIC Auftraggeber", Columnname = "PaymentAccountBIC", Visible = true, VisibleIndex = 10)]
        public string PaymentAccountBIC { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "Zahlungsreferenz", Columnname = "PaymentIdentification", Visible = true, VisibleIndex = 11)]
        public string PaymentIdentification { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "Verwendungszweck", Columnname = "RemittanceInformation", Visible = true, VisibleIndex = 12)]
        public string RemittanceInformation { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "Geändert am", Visible = true, VisibleIndex = 13, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.DateTime)]
        public DateTime geaendert_am { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "Geändert von", Visible = true, VisibleIndex = 14)]
        public string geaendert_von { get; set; }
        
        /// <summary>
        /// The column is Bit NOT NULL; the import never sets this property, so the default false is
        /// written for every imported row.
        /// </summary>
        [IsFeld(true)]
        public bool Stapelbuchung { get; set; }

        /// <summary>
        /// Set by Verbuchen to the booking line's Belegdatum, which is this row's BookingDate.
        /// </summary>
        [IsFeld(true)]
        public DateTime Buchung_Datum { get; set; }

        /// <summary>
        /// Stays 0 until Verbuchen succeeds; Verbuchen refuses any row where it is not 0, so a
        /// payment cannot be booked twice through this class.
        /// </summary>
        [IsFeld(true)]
        public int Buchung_Nummer { get; set; }

        /// <summary>
        /// Mandant and Wirtschaftsjahr exist as columns only in the schema used by providers other
        /// than Access.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        /// <summary>
        /// Like Mandant, only the SQL Server schema has this column, and TableView and
        /// TableViewAsync filter on it.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Wirtschaftsjahr { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Erstellt eine Instanz des Objekts
        /// </summary>
        /// <param name="connectionstring">der Connectionstring der aktuellen Datenbank</param>
        /// <param name="provider">der verwendete Provider</param>
        public cCAMT054(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            // Tabellenname is used in the import's DELETE and duplicate check and in the grid
            // filters, so it must match the table name in DatenbanktabelleErstellen.
            this.Tabellenname = "CAMT";
            this.ObjectGUID = objectGUID;
            this.DisplayMember = "";
            this.ValueMember = "";
            this.LoeschenFrageText = "Kontoauszugzeile löschen?";
            this.LoeschenFrageTextMehrfach = "Markierte Kontoauszugzeilen löschen?";
        }
        #endregion

        /// <summary>
        /// Validierung der Inhalte vor dem Speichern. Nur bei OK wird das Objekt gespeichert.
        /// </summary>
        /// <returns>ein enValidation Enum</returns>
        public override object ValidateObject()
        {
            // enValidation has OK as its only value, so every row passes validation.
            return enValidation.OK;
        }

        /// <summary>
        /// Aktualisieren der Datenbank bei Version update
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="trans"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            // No schema changes exist yet, so every version reports success without touching the
            // database.
            return true;
        }

        /// <summary>
        /// Datenbanktabelle erstellen
        /// </summary>
        /// <param name="conn">Datenbankverbindung</param>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // The table is created with one statement on the passed connection; this method does
            // not open the connection and uses no transaction.
            string commandString = string.Empty;

            //Tabelle
            if (this.Provider == cConnection.enProvider.Access)
            {
                // The Access schema has no Mandant or Wirtschaftsjahr columns, which is why those
                // two properties are marked as SQL Server only fields.
                commandString = "CREATE TABLE [CAMT] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, "
                    + "[PaymentID] VarChar(35), "
                    + "[AccountOwnerIBAN] VarChar(35), "
                    + "[AccountOwnerBIC] VarChar(20), "
                    + "[BookingDate] DateTime, "
                    + "[ValueDate] DateTime, "
                    + "[Amount] Double, "
                    + "[CurrencyISO] VarChar(10), "
                    + "[PaymentAccountName] VarChar(140), "
                    + "[PaymentAccountIBAN] VarChar(35), "
                    + "[PaymentAccountBIC] VarChar(20), "
                    + "[PaymentIdentification] VarChar(140), "
                    + "[RemittanceInformation] VarChar(140), "
                    + "[geaendert_am] DateTime, "
                    + "[geaendert_von] VarChar(50), "
                    + "[Stapelbuchung] Bit NOT NULL, "
                    + "[Buchung_Datum] DateTime, "
                    + "[Buchung_Nummer] Long)";
            }
            else
            {
                commandString = "CREATE TABLE [CAMT] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, "
                    + "[PaymentID] nvarchar(35), "
                    + "[AccountOwnerIBAN] nvarchar(35), "
                    + "[AccountOwnerBIC] nvarchar(20), "
                    + "[BookingDate] DateTime, "
                    + "[ValueDate] DateTime, "
                    + "[Amount] float, "
                    + "[CurrencyISO] nvarchar(10), "
                    + "[PaymentAccountName] nvarchar(140), "
                    + "[PaymentAccountIBAN] nvarchar(35), "
                    + "[PaymentAccountBIC] nvarchar(20), "
                    + "[PaymentIdentification] nvarchar(140), "
                    + "[RemittanceInformation] nvarchar(140), "
                    + "[geaendert_am] DateTime, "
                    + "[geaendert_von] nvarchar(50), "
                    + "[Stapelbuchung] Bit NOT NULL, "
                    + "[Buchung_Datum] DateTime, "
                    + "[Buchung_Nummer] int, "
                    + "[Mandant] int NOT NULL, "
                    + "[Wirtschaftsjahr] int NOT NULL)";
            }
            // A failure here, for example because the table already exists, is not caught and goes
            // straight to the caller.
            using (cCommand cmd = new cCommand(commandString, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// XML-Datei mit Zahlungseingängen einlesen.
        /// </summary>
        /// <param name="dateiname">Dateiname mit Pfad</param>
        /// <param name="vorhandeneLoeschen">Wenn True werden alle vorhandenen Zeilen der Tabelle gelöscht.</param>
        /// <param name="systembenutzer"></param>
        /// <param name="fehlerAufgetreten"></param>
        /// <returns></returns>
        public string Importieren(string dateiname, bool vorhandeneLoeschen, string systembenutzer, ref bool fehlerAufgetreten)
        {
            // Collects one line per payment, imported or rejected, and is returned as the import
            // report.
            StringBuilder ausgabe = new StringBuilder();
            try
            {
                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();

                    // The delete runs before the file is read, so when vorhandeneLoeschen is true
                    // the old rows are gone even if reading the file then fails.
                    if (vorhandeneLoeschen)
                    {
                        using (cCommand cmd = new cCommand("DELETE FROM " + this.Tabellenname, conn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // The reader returns one message per payment in the file; each is handled on
                    // its own in the loop below.
                    var camtreader = new ZaldeVel.SepaObjects.SepaCAMT();
                    ZaldeVel.SepaObjects.SepaCMT54Message[] camt = camtreader.ReadFileCAMT54_RB60(dateiname);

                    // GetUpperBound(0) is the last index, hence the <= comparison; an empty array
                    // gives -1 and the loop does not run.
                    for (int i = 0; i <= camt.GetUpperBound(0); i++)
                    {
                        //prüfen, ob die Zahlung bereits in den Daten ist
                        using (cCommand cmdCount = new cCommand("SELECT COUNT(Nr) FROM " + this.Tabellenname + " WHERE PaymentID=@PaymentID", conn))
                        {
                            // PaymentID is compared against the whole table, with no Mandant or
                            // Wirtschaftsjahr condition, so the same ID is rejected even if it was
                            // stored for another Mandant.
                            cmdCount.Parameters.Add(new cParameter("@PaymentID", camt[i].PaymentId));
                            object res = cmdCount.ExecuteScalar();

                            if (cHelper.VarToInt(res) > 0)
                            {
                                ausgabe.Append("Die Identifikationsnummer '" + camt[i].PaymentId + "' ist bereits vorhanden");
                                ausgabe.Append(Environment.NewLine);
                                // fehlerAufgetreten is only ever set to true here and below, never
                                // reset, so the caller must set it to false before the call.
                                fehlerAufgetreten = true;
                                continue;
                            }
                        }

                        //Zahlungen ohne IBAN, d.h. ohne Möglichkeit auf Kreditorenkonto zu buchen überspringen
                        if (String.IsNullOrEmpty(camt[i].PaymentAccountIBAN))
                        {
                            // Without the payer IBAN Verbuchen could not find an account later, so
                            // such payments are reported as errors and not stored.
                            ausgabe.Append("Die Identifikationsnummer '" + camt[i].PaymentId + "' enthält keinen Auftraggeber IBAN");
                            ausgabe.Append(Environment.NewLine);
                            fehlerAufgetreten = true;
                            continue;
                        }
                        else
                        {
                            try
                            {
                                // A fresh object for every payment keeps values from the previous
                                // payment from carrying over; it reuses this object's connection
                                // string and provider.
                                cCAMT054 camtInsert = new cCAMT054(base.ConnectionString, base.Provider);
                                camtInsert.PaymentID = camt[i].PaymentId;
                                camtInsert.AccountOwnerIBAN = camt[i].AccountOwnerIBAN;
                                camtInsert.AccountOwnerBIC = camt[i].AccountOwnerBIC;
                                camtInsert.PaymentAccountIBAN = camt[i].PaymentAccountIBAN;
                                camtInsert.PaymentAccountBIC = camt[i].PaymentAccountBIC;
                                camtInsert.BookingDate = camt[i].BookingDate;
                                camtInsert.ValueDate = camt[i].ValueDate;
                                camtInsert.Amount = camt[i].Amount;
                                camtInsert.CurrencyISO = camt[i].Currency;
                                camtInsert.PaymentAccountName = camt[i].PaymentAccountName;
                                camtInsert.PaymentIdentification = camt[i].PaymentIdentification;
                                // The current time goes through cHelper.DateOLEDBCompliant before
                                // it is stored as the change time.
                                camtInsert.geaendert_am = cHelper.DateOLEDBCompliant(DateTime.Now);
                                camtInsert.geaendert_von = systembenutzer;
                                
                                // Each row is saved on the open connection with no transaction, so
                                // a failure on one payment leaves the rows saved before it in
                                // place.
                                camtInsert.SaveToDB(conn, null);
                                ausgabe.Append(camtInsert.PaymentID + " importiert");
                                ausgabe.Append(Environment.NewLine);
                            }
                            catch (Exception ex)
                            {
                                // The error is reported and the loop goes on with the next payment
                                // instead of stopping the import.
                                ausgabe.Append("Fehler beim Importieren von '" + camt[i].PaymentId + "' :" + ex.Message);
                                ausgabe.Append(Environment.NewLine);
                                fehlerAufgetreten = true;
                                continue;
                            }
                        }
                    }
                }

                // Returned only after the connection is closed by the using block.
                return ausgabe.ToString();
            }
            catch (Exception ex)
            {
                // Failures outside the per-row catch, such as opening the connection, the DELETE
                // or reading the file, end up here; the report keeps all lines written before the
                // failure.
                ausgabe.Append("Fehler: " + ex.Message);
                ausgabe.Append(Environment.NewLine);
                fehlerAufgetreten = true;
                return ausgabe.ToString();
            }
        }

        /// <summary>
        /// Die aktuelle Zeile auf dem anhand der IBAN ermittelten Konto buchen
        /// </summary>
        /// <param name="stapelnr">Eindeutige Nr des Stapels</param>
        /// <param name="belegkreis">Angegebener Belegkreis</param>
        /// <param name="bankkonto">Bankkonto</param>
        /// <param name="db">Aktuelle Datenbankverbindung</param>
        /// <returns></returns>
        public string Verbuchen(int stapelnr, string belegkreis, int bankkonto, bool istversteuerung, bool kleinunternehmer, string systembenutzer, SMSDatenbank db)
        {
            //Kontonummer zuordnen
            int kontonr = ermittleKontoNrAnhandIBAN(db.Conn);
            // ermittleKontoNrAnhandIBAN yields 0 when no account matches the IBAN, which is
            // treated as not found.
            if (kontonr == 0)
            {
                // The account lookup runs before the already-booked check, so a booked row whose
                // IBAN no longer matches reports the IBAN error.
                throw new Exception(PaymentID + " - der Auftraggeber mit dem IBAN '" + PaymentAccountIBAN + "' konnte keinem Debitorenkonto zugeordnet werden!");
            }

            //prüfen ob bereits gebucht
            if (this.Buchung_Nummer != 0)
            {
                throw new Exception(PaymentID + " wurde bereits verbucht");
            }

            //Buchung erstellen
            cBuchung buchung = new cBuchung(db);
            // The booking is dated with the bank's BookingDate, not with the ValueDate.
            buchung.Belegdatum = this.BookingDate;
            buchung.Istversteuerung = istversteuerung;
            // The list must exist before the single line is added below.
            buchung.Buchungszeilen = new List<Buchen.cBuchungszeile>();
            buchung.Systembenutzer = systembenutzer;
            buchung.Oesterreich = true;
            buchung.Stapelbuchung = true;
            buchung.Stapelnummer = stapelnr;
            buchung.SilentOPVerwaltung = true; //Vorerst keine Meldungenvon der OP-Verwaltung

            //Buchungszeilen der Rechnung verbuchen
            cBuchungszeile buchungszeile = new cBuchungszeile();
            buchungszeile.Istversteuerung = istversteuerung;
            buchungszeile.KeineSteuerberechnung = kleinunternehmer;
            buchungszeile.datenbank = db;
            buchungszeile.Belegdatum = this.BookingDate;
            buchungszeile.Belegkreis = belegkreis;
            // A new document number is drawn from the given Belegkreis for every row booked.
            buchungszeile.Belegnummer = cBuchenHelper.BelegnummerErmitteln(belegkreis, db);
            buchungszeile.Buchungstext = this.RemittanceInformation;
            // The bank account is debited and the account found by IBAN is credited with the full
            // Amount, which fits an incoming payment.
            buchungszeile.Sollkonto_Nr = bankkonto;
            buchungszeile.Habenkonto_Nr = kontonr;
            buchungszeile.Buchungsbetrag = this.Amount;
            buchung.Buchungszeilen.Add(buchungszeile);

            string ausgabe = String.Empty;
            StringBuilder text = new StringBuilder();
            // On false the text filled into ausgabe is put into the exception message, and this
            // row keeps Buchung_Nummer 0 so it can be booked again.
            if (!(buchung.Verbuchen(true, false, ref ausgabe)))
            {
                throw new Exception("Fehler beim Erstellen der Buchung für " + this.PaymentID + " - " + ausgabe);
            }
            
            // For Belegkreis "ER", Belegnummer 17 and settled open items 5 and 8, the result reads
            // "ER17 ausgezifferte offene Posten OP-Nummern: 5, 8".
            text.Append(buchungszeile.Belegkreis);
            text.Append(buchungszeile.Belegnummer);
            text.Append(" ausgezifferte offene Posten OP-Nummern: ");

            // A null list and an empty list both give "Keine".
            if (buchung.AusgeglicheneOffenePosten == null)
            {
                text.Append("Keine");
            }
            else if (buchung.AusgeglicheneOffenePosten.Count == 0)
            {
                text.Append("Keine");
            }
            else
            {
                foreach (var op in buchung.AusgeglicheneOffenePosten)
                {
                    text.Append(op.OPNummer);
                    text.Append(", ");
                }
                // Drops the ", " left after the last OP number; this branch runs only when at
                // least one item was appended, so the text is long enough.
                text = text.Remove(text.Length - 2, 2);
            }

            //Zahlungseingang aktualisieren
            this.Buchung_Datum = buchungszeile.Belegdatum;
            // Buchung_Nummer is set only after a successful booking; if the SaveToDB call below
            // fails, the booking exists while this row is still stored as unbooked.
            this.Buchung_Nummer = buchung.Nr.Value;
            // Saved on the caller's connection in db, the same one the booking and the IBAN lookup
            // used.
            this.SaveToDB(db.Conn);

            return text.ToString();
        }

        /// <summary>
        /// Ermittlung der Kontonummer anhand der IBAN
        /// </summary>
        /// <param name="conn">Das aktuelle Datenbankobjekt</param>
        /// <returns></returns>
        private int ermittleKontoNrAnhandIBAN(cConnection conn)
        {
            // Only one value is read, so the IBAN is expected to identify a single account in
            // Konten.
            using (cCommand cmd = new cCommand("SELECT Nr FROM Konten WHERE IBAN=@IBAN", conn))
            {
                cmd.Parameters.Add(new cParameter("@IBAN", this.PaymentAccountIBAN));
                object result = cmd.ExecuteScalar();
                // A query with no row gives a null result, which cHelper.VarToInt turns into the
                // number Verbuchen tests for not found.
                return cHelper.VarToInt(result);
            }
        }

        /// <summary>
        /// Beim Einlesen in den Grid wird die Where-Clause erweitert um den Filter Mandant
        /// </summary>
        /// <param name="where"></param>
        /// <param name="orderby"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            // Only SQL Server filters by Mandant and Wirtschaftsjahr. Both are written into the
            // SQL as text, so a null value leaves an incomplete condition.
            if (this.Provider == cConnection.enProvider.SQLServer)
            {
                // With Mandant 3 and Wirtschaftsjahr 5 an empty where becomes " WHERE
                // CAMT.Mandant=3 AND CAMT.Wirtschaftsjahr=5"; a given where must already start
                // with WHERE so the AND conditions can be appended.
                if (String.IsNullOrEmpty(where))
                {
                    where = " WHERE " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString() + " AND " + this.Tabellenname + ".Wirtschaftsjahr=" + this.Wirtschaftsjahr.ToString();
                }
                else
                {
                    where += " AND " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString() + " AND " + this.Tabellenname + ".Wirtschaftsjahr=" + this.Wirtschaftsjahr.ToString();
                }
            }

            return base.TableView(where, orderby, parameter);
        }

        /// <summary>
        /// Beim Einlesen in den Grid wird die Where-Clause erweitert um den Filter Mandant
        /// </summary>
        /// <param name="where"></param>
        /// <param name="orderby"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override async Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            // Builds the same filter as TableView, so the async and sync grid views show the same
            // rows.
            if (this.Provider == cConnection.enProvider.SQLServer)
            {
                if (String.IsNullOrEmpty(where))
                {
                    where = " WHERE " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString() + " AND " + this.Tabellenname + ".Wirtschaftsjahr=" + this.Wirtschaftsjahr.ToString();
                }
                else
                {
                    where += " AND " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString() + " AND " + this.Tabellenname + ".Wirtschaftsjahr=" + this.Wirtschaftsjahr.ToString();
                }
            }

            return await base.TableViewAsync(where, orderby, parameter);
        }
    }
}
