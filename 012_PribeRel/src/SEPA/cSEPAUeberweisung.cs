/*
 * Stores one SEPA transfer or direct-debit order as a row of EDIFACT_Ueberweisung, together with
 * its child rows in EDIFACT_Ueberweisung_Positionen. LoadFromDB lets the base class load the
 * header, then adds the currency code and the ordering party's bank data and rebuilds the
 * Positionen list from joined account and bank rows. SaveToDB saves the header through the base
 * class, then deletes every stored position of that Nr and writes the in-memory list again inside
 * a new transaction. ValidateObject is the check before saving, and tableviewdata builds the list
 * view, filtered by Mandant on SQL Server. UeberweisungZuBuchung fills a new object and one
 * position from a booking line. The private ordering-party fields behind Auftraggebername,
 * AuftraggeberIBAN and AuftraggeberBIC are written only by LoadFromDB.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;
using PribeRel.Buchen;
using static PribeRel.SMST_Win1AFiBu;

namespace PribeRel.SEPA
{
    /// <summary>
    /// Datenbanktabelle EDIFACT_Überweisung
    /// </summary>
    public class cSEPAUeberweisung : cDatabaseObject
    {
        /// <summary>
        /// GUID des Objektes (in Eigenschaft ObjectGUID kopieren)
        /// </summary>
        private const string objectGUID = "{CC16D8C7-136F-42B4-AE2A-2B20912C3F81}";

        #region "persistente Eigenschaften"

        /// <summary>
        /// Nr
        /// </summary>
        [IsFeld(true), IsPrimaryKey(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, VisibleIndex = -1, PrimaryKeyField = true)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, VisibleIndex = -1, PrimaryKeyField = true)]
        public int Nr { get; set; }

        /// <summary>
        /// Buchungnr
        /// </summary>
        [IsFeld(true)]
        public int? Buchungnr { get; set; }

        /// <summary>
        /// Buchungdatum
        /// </summary>
        [IsFeld(true), DataType(DataType = cParameter.enDataType.Date)]
        public DateTime? Buchungdatum { get; set; }

        /// <summary>
        /// BuchungSplitnr
        /// </summary>
        [IsFeld(true)]
        public int? BuchungSplitnr { get; set; }

        /// <summary>
        /// StapelEDI
        /// </summary>
        [IsFeld(true)]
        public bool StapelEDI { get; set; }

        /// <summary>
        /// Bezeichnung
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "SEPABezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "SEPABezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Referenznummer
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Referenznummer", ColumnCaption = "Referenznummer", Visible = true, VisibleIndex = 3)]
        [DisplayInGrid(Columnname = "Referenznummer", ColumnCaption = "Referenznummer", Visible = true, VisibleIndex = 3)]
        public string Referenznummer { get; set; }

        /// <summary>
        /// Gesamtbetrag
        /// </summary>
        [IsFeld(true), DataType(DataType = cParameter.enDataType.FloatingPointNumber)]
        [DisplayInDropdown(Columnname = "Gesamtbetrag", ColumnCaption = "Gesamtbetrag", Visible = true, VisibleIndex = 4, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        [DisplayInGrid(Columnname = "Gesamtbetrag", ColumnCaption = "Gesamtbetrag", Visible = true, VisibleIndex = 4, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Gesamtbetrag { get; set; }

        /// <summary>
        /// Auftraggebernr
        /// </summary>
        [IsFeld(true)]
        public int Auftraggebernr { get; set; }

        /// <summary>
        /// Exportiert
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Exportiert", ColumnCaption = "Exportiert", Visible = true, VisibleIndex = 9, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool Exportiert { get; set; }

        /// <summary>
        /// Durchfuehrungsdatum
        /// </summary>
        [IsFeld(true), DataType(DataType = cParameter.enDataType.Date)]
        [DisplayInGrid(Columnname = "Durchfuehrungsdatum", ColumnCaption = "Durchführungsdatum", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime Durchfuehrungsdatum { get; set; }

        /// <summary>
        /// sofort_durchfuehren
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "sofort_durchfuehren", ColumnCaption = "sofort durchführen", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool sofort_durchfuehren { get; set; }

        /// <summary>
        /// Exportdatum
        /// </summary>
        [IsFeld(true), DataType(DataType = cParameter.enDataType.Date)]
        [DisplayInGrid(Columnname = "Exportdatum", ColumnCaption = "Exportdatum", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime? Exportdatum { get; set; }

        /// <summary>
        /// Auftragsart
        /// 1 = Inlandsüberweisung
        /// 4 = Einzugsermächtigung
        /// </summary>
        [IsFeld(true)]
        public int Auftragsart { get; set; }

        /// <summary>
        /// Waehrungennr
        /// </summary>
        [IsFeld(true)]
        public int Waehrungennr { get; set; }

        /// <summary>
        /// Umrechnungsfaktor
        /// </summary>
        [IsFeld(true)]
        public double Umrechnungsfaktor { get; set; }

        /// <summary>
        /// geaendert_von
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "geändert von", Visible = true, VisibleIndex = 9)]
        public string Geaendert_von { get; set; }

        /// <summary>
        /// geaendert_am
        /// </summary>
        [IsFeld(true), DataType(DataType = cParameter.enDataType.DateTime)]
        [DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "geändert am", Visible = true, VisibleIndex = 10, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime)]
        public DateTime Geaendert_am { get; set; }

        /// <summary>
        /// Einzug Fälligkeitsdatum
        /// </summary>
        [IsFeld(true), DataType(DataType = cParameter.enDataType.Date)]
        public DateTime? Einzug_Faelligkeitsdatum { get; set; }

        /// <summary>
        /// Auftraggeberbezeichnung (Datenbankfeld in Konten)
        /// </summary>
        [DisplayInGrid(Columnname = "Konten.Bezeichnung", ColumnCaption = "Auftraggeber-Bezeichnung", Visible = true, VisibleIndex = 5)]
        public string AuftraggeberBezeichnung { get; set; }

        /// <summary>
        /// AuftraggeberKontoinhaberZeile1 (Datenbankfeld in Konten)
        /// </summary>
        [DisplayInGrid(Columnname = "Kontoinhaber_Zeile1", ColumnCaption = "Kontoinhaber Zeile 1", Visible = true, VisibleIndex = 6)]
        public string AuftraggeberKontoinhaberZeile1 { get; set; }

        /// <summary>
        /// AuftraggeberKontoinhaberZeile2 (Datenbankfeld in Konten)
        /// </summary>
        [DisplayInGrid(Columnname = "Kontoinhaber_Zeile2", ColumnCaption = "Kontoinhaber Zeile 2", Visible = true, VisibleIndex = 7)]
        public string AuftraggeberKontoinhaberZeile2 { get; set; }

        /// <summary>
        /// IBAN (Datenbankfeld in Konten)
        /// </summary>
        [DisplayInGrid(Columnname = "IBAN", ColumnCaption = "IBAN", Visible = false, VisibleIndex = -1)]
        public string IBAN { get; set; }

        /// <summary>
        /// BIC (Datenbankfeld in Konten)
        /// </summary>
        [DisplayInGrid(Columnname = "BIC", ColumnCaption = "BIC", Visible = false, VisibleIndex = -1)]
        public string BIC { get; set; }

        /// <summary>
        /// WaehrungISOCode
        /// </summary>
        [DisplayInGrid(Columnname = "ISOCode", ColumnCaption = "Währung", Visible = true, VisibleIndex = 8)]
        public string WaehrungISOCode { get; set; }

        /// <summary>
        /// Vom Empfänger (von Dropdown oder Grid-Datenbindung)
        /// </summary>
        [DisplayInGrid(Columnname = "Empfaenger", ColumnCaption = "Empfänger", Visible = false, VisibleIndex = -1)]
        public string Emfpaenger { get; set; }

        /// <summary>
        /// AuftragsartBezeichnung
        /// </summary>
        [DisplayInDropdown(Columnname = "AuftragsartBezeichnung", ColumnCaption = "Auftragsart", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Descending)]
        [DisplayInGrid(Columnname = "AuftragsartBezeichnung", ColumnCaption = "Auftragsart", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Descending)]
        public string AuftragsartBezeichnung { get; set; }

        /// <summary>
        /// Überweisungsposition
        /// </summary>
        public List<cSEPAUeberweisungPosition> Positionen { get; set; }

        /// <summary>
        /// Mandant
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        /// <summary>
        /// Auftraggebername (wird in 'LoadFromDB()' geladen)
        /// </summary>
        public string Auftraggebername { get { return _Auftraggebername; } }

        /// <summary>
        /// AuftraggeberIBAN (wird in 'LoadFromDB()' geladen)
        /// </summary>
        public string AuftraggeberIBAN { get { return _AuftraggeberIBAN; } }

        /// <summary>
        /// AuftraggeberBIC (wird in 'LoadFromDB()' geladen)
        /// </summary>
        public string AuftraggeberBIC { get { return _AuftraggeberBIC; } }

        #endregion "persistente Eigenschaften"

        /// <summary>
        /// Aufrag für Überweisung erstellen
        /// </summary>
        public enum enAuftragsart
        {
            /// <summary>
            /// Inlandsüberweisung
            /// </summary>
            Auftragsart_Inland = 1,
            /// <summary>
            /// Einzugs-Auftrag
            /// </summary>
            Auftragsart_Einzug = 4
        }

        /// <summary>
        /// Gültigkeit der Überweisungsdaten prüfen
        /// </summary>
        public enum enValidation
        {
            /// <summary>
            /// Alles OK
            /// </summary>
            OK = 0,
            /// <summary>
            /// Keine Bezeichnung
            /// </summary>
            KeineBezeichnung = 1,
            /// <summary>
            /// Keine Referenz
            /// </summary>
            KeineReferenznummer = 2,
            /// <summary>
            /// Ungültiges Durchführungsdatum
            /// </summary>
            UngueltigesDurchfuehrungsdatum = 3,
            /// <summary>
            /// Kein Auftraggeber
            /// </summary>
            KeinAuftraggeber = 4,
            /// <summary>
            /// Bereits exportiert
            /// </summary>
            BereitsExportiert = 5,
            /// <summary>
            /// Bereits vorhanden
            /// </summary>
            BereitsVorhanden = 6
        }

        /// <summary>
        /// Konstruktor cSEPAUeberweisung()
        ///
        /// </summary>
        ///<param name="connectionstring">Connection-String</param>
        ///<param name="provider">Datenbank-Provider</param>
        public cSEPAUeberweisung(string connectionstring, cConnection.enProvider provider)
        {
            // Connection string and provider are kept because validation, loading, saving and the
            // table view open their own connections from them whenever the caller passes no
            // connection.
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            // Tabellenname is built into the SQL of ValidateObject, tableviewdata and
            // ExportStatusAendern, so changing it changes those queries. The CREATE TABLE
            // statement and several SELECTs spell the table name literally and would not follow
            // such a change.
            Tabellenname = "EDIFACT_Ueberweisung";
            ObjectGUID = objectGUID;
            // The Bezeichnung property serves as the display text and Nr as the key value. Note
            // that the list query returns the column under the alias SEPABezeichnung.
            DisplayMember = "Bezeichnung";
            ValueMember = "Nr";
            // Prompt and caption texts for save, edit and delete confirmations, handed to the base
            // object as plain German strings.
            NeuSpeichernText = "Soll die neue Überweisung gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen der aktuellen Überweisung gespeichert werden?";
            NeuFormText = "Überweisung neu";
            BearbeitenFormText = "Überweisung bearbeiten";
            LoeschenFrageText = "Überweisung löschen?";
            LoeschenFrageTextMehrfach = "Markierte Überweisungen löschen?";

            // The list starts empty, not null, so callers can add positions to a new object and
            // SaveToDB's loop works without a null check.
            Positionen = new List<cSEPAUeberweisungPosition>();
        }


        /// <summary>
        /// Prüfung vor dem Speichern/ Update
        /// </summary>
        /// <returns></returns>
        public override object ValidateObject()
        {
            // The checks run in a fixed order and the first failure is returned as a boxed
            // enValidation value. An object with neither a Bezeichnung nor a Referenznummer
            // therefore reports only KeineBezeichnung.
            if (string.IsNullOrEmpty(Bezeichnung))
            {
                return enValidation.KeineBezeichnung;
            }
            if (string.IsNullOrEmpty(Referenznummer))
            {
                return enValidation.KeineReferenznummer;
            }
            // Auftraggebernr is a non-nullable int, so an unset ordering party shows up as 0 and
            // fails here.
            if (Auftraggebernr == 0)
            {
                return enValidation.KeinAuftraggeber;
            }

            //Prüfung, ob bereits ein Objekt mit dieser Bezeichnung existiert, außer im Edit-Mode.
            //Unterscheidung DB-Type, bei Construction ist die Mandanten-Spalte überflüssig, da die DB an sich immer nur einen Mandanten hat.
            if (Geladen == false)
            {
                // This block runs only for records that are not yet loaded. Edited records skip
                // both the date check and the duplicate check. When immediate execution is set,
                // the date does not matter at all.
                if (!sofort_durchfuehren)
                {
                    //prüft, ob der Durchführungstermin in der Vergangenheit liegt
                    if (Durchfuehrungsdatum < DateTime.Today)
                    {
                        // The date is compared with DateTime.Today, which is midnight, so any time
                        // on the current day passes. For example, yesterday 23:59 fails and today
                        // 00:01 passes.
                        return enValidation.UngueltigesDurchfuehrungsdatum;
                    }
                }
                // The duplicate check opens a separate connection of its own, which the using
                // block closes again. It does not take part in any transaction of the caller.
                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();
                    string sqlcount = string.Empty;
                    // Access tables have no Mandant column, so only the name is counted there.
                    // Every other provider also filters by Mandant.
                    if (Provider == cConnection.enProvider.Access)
                    {
                        sqlcount = "SELECT COUNT(Nr) FROM " + Tabellenname + " WHERE Bezeichnung=@Bezeichnung";
                    }
                    else
                    {
                        sqlcount = "SELECT COUNT(Nr) FROM " + Tabellenname + " WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
                    }
                    using (cCommand com = new cCommand(sqlcount, conn))
                    {
                        com.Parameters.Add(new cParameter("@Bezeichnung", Bezeichnung));
                        // @Mandant is bound only when the provider is SQL Server, while the
                        // Mandant clause is used for every provider except Access.
                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            com.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }
                        // A count above zero means another order with the same Bezeichnung exists
                        // (for the same Mandant on SQL Server), and saving is refused with
                        // BereitsVorhanden. Referenznummer is not checked for duplicates.
                        if (cHelper.VarToInt(com.ExecuteScalar()) > 0)
                        {
                            return enValidation.BereitsVorhanden;
                        }
                    }
                }
            }
            // This check runs for new and loaded records alike, so an exported order is refused
            // even though loaded records skip the checks above.
            if (Exportiert)
            {
                //exportierte Überweisung können nicht mehr bearbeitet werden
                return enValidation.BereitsExportiert;
            }
            return enValidation.OK; //alles gültig oder nichts zu prüfen
        }

        /// <summary>
        /// Objektupdate nach Programmupdate (Update-Dialog)
        /// </summary>
        /// <param name="conn">Verbindung</param>
        /// <param name="trans">Transaktion</param>
        /// <param name="version">Programmversion</param>
        /// <returns>Erfolg: true oder false</returns>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            // Returns true for every version and changes nothing. Per its comment, schema changes
            // for this table would go here.
            return true; //Versionsabhängige Änderungen an den Datenbanktabellen, wenn für den Mandanten nicht noch etwas vorher gemacht werden muß.
        }

        /// <summary>
        /// EDIFACT-Tabelle in die Datenbank schreiben (neu anlegen)
        /// </summary>
        /// <param name="conn">Verbindung</param>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // Two dialects of the same schema: Access uses Long, Short and VarChar, while the
            // other branch uses int, smallint, nvarchar and float. Column names must stay
            // identical, because the load and list queries use them for both providers.
            StringBuilder sqlcreate = new StringBuilder();
            //Tabelle anlegen
            if (Provider == cConnection.enProvider.Access)
            {
                sqlcreate.Append("CREATE TABLE [EDIFACT_Ueberweisung] ([Nr] Long PRIMARY KEY, [Buchungnr] Long, [Buchungdatum] DateTime, ");
                sqlcreate.Append("[BuchungSplitnr] Long, [StapelEDI] Bit NOT NULL, [Bezeichnung] VarChar(255), [Auftragsart] Short, [Auftraggebernr] Long, ");
                sqlcreate.Append("[Gesamtbetrag] Double, [Waehrungennr] Short, [Umrechnungsfaktor] Double, [Referenznummer] VarChar(140), ");
                sqlcreate.Append("[Exportiert] Bit NOT NULL, [Durchfuehrungsdatum] DateTime, [sofort_durchfuehren] Bit NOT NULL, ");
                sqlcreate.Append("[Exportdatum] DateTime, [geaendert_am] DateTime, [geaendert_von] VarChar(35), [Einzug_Faelligkeitsdatum] DateTime)");
            }
            else
            {
                sqlcreate.Append("CREATE TABLE [EDIFACT_Ueberweisung] ([Nr] int PRIMARY KEY, [Buchungnr] int, [Buchungdatum] DateTime, ");
                sqlcreate.Append("[BuchungSplitnr] int, [StapelEDI] Bit NOT NULL, [Bezeichnung] nvarchar(255), [Auftragsart] smallint, [Auftraggebernr] int, ");
                sqlcreate.Append("[Gesamtbetrag] float, [Waehrungennr] smallint, [Umrechnungsfaktor] float, [Referenznummer] nvarchar(140), ");
                sqlcreate.Append("[Exportiert] Bit NOT NULL, [Durchfuehrungsdatum] DateTime, [sofort_durchfuehren] Bit NOT NULL, ");
                // Only the non-Access table gets a Mandant column, declared NOT NULL. This matches
                // the Mandant filters in ValidateObject and tableviewdata, which leave it out for
                // Access.
                sqlcreate.Append("[Exportdatum] DateTime, [geaendert_am] DateTime, [geaendert_von] nvarchar(35), [Einzug_Faelligkeitsdatum] DateTime, [Mandant] int NOT NULL)");
            }

            // Runs on the caller's connection, which must already be open. No transaction is used.
            using (cCommand com = new cCommand(sqlcreate.ToString(), conn))
            {
                com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Alle Daten bzw. die angegebenen Datensätze laden
        /// </summary>
        /// <param name="conn">laufende Datenbankcverbindung oder NULL</param>
        /// <param name="where">optional: WHERE-Filter</param>
        /// <returns>Erfolg: true oder false</returns>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            // ownconnection records whether this method opened the connection, so it closes only
            // its own connection and leaves a caller's connection open.
            bool ownconnection = false;
            if (conn == null)
            {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();
                ownconnection = true;
            }
            // The base result decides whether the currency, ordering-party and position lookups
            // run, and it is also the value returned at the end.
            bool ok = base.LoadFromDB(conn, where);
            if (ok)
            {

                // Resolves the currency key to its ISO code. A missing Waehrungen row gives
                // whatever VarToString makes of a null scalar.
                using (cCommand com = new cCommand("SELECT ISOCode FROM Waehrungen WHERE Nr=@Nr", conn))
                {
                    com.Parameters.Add(new cParameter("@Nr", Waehrungennr));
                    WaehrungISOCode = cHelper.VarToString(com.ExecuteScalar());
                }
                // Without an ordering party the lookup is skipped. The three private fields are
                // not reset, so they keep their initial empty strings or the values from an
                // earlier load of this instance.
                if (Auftraggebernr != 0)
                {
                    using (cCommand com = new cCommand("SELECT Banken.BIC, Konten.IBAN, Konten.Kontoinhaber_Zeile1, Konten.Kontoinhaber_Zeile2, Konten.Firmenname FROM Konten LEFT JOIN Banken ON Konten.Banknr = Banken.Nr WHERE Konten.Nr=@Kontonr", conn))
                    {
                        com.Parameters.Add(new cParameter("@Kontonr", Auftraggebernr));
                        DbDataReader dr = com.ExecuteReader();
                        // Only the first row is read. Because of the LEFT JOIN, an account without
                        // a bank still returns a row, with an empty BIC.
                        if (dr.HasRows)
                        {
                            dr.Read();
                            _AuftraggeberIBAN = cHelper.VarToString(dr["IBAN"]);
                            _AuftraggeberBIC = cHelper.VarToString(dr["BiC"]);
                            // The name is the two account-holder lines joined by a space and
                            // trimmed. For example, "Alpha" and an empty second line give "Alpha".
                            // If both lines are empty, the trimmed result is empty and the company
                            // name is used instead.
                            _Auftraggebername = (cHelper.VarToString(dr["Kontoinhaber_Zeile1"]) + " " + cHelper.VarToString(dr["Kontoinhaber_Zeile2"])).Trim();
                            if (string.IsNullOrEmpty(_Auftraggebername))
                            {
                                //mehrere Kontoinhaber-Zeilen, diese sind jedoch bei der Eingabe des Kontos nicht erforderlich
                                _Auftraggebername = cHelper.VarToString(dr["Firmenname"]);
                            }
                        }
                        // The reader is closed before the next command is executed on the same
                        // connection.
                        dr.Close();
                    }
                }
                // The list is replaced, not appended to, so loading the same object twice does not
                // duplicate positions.
                Positionen = new List<cSEPAUeberweisungPosition>();
                // Each position is joined to its recipient account and that account's bank. Both
                // joins are LEFT JOINs, so a position whose account or bank is missing is still
                // loaded, with empty name, IBAN and BIC.
                using (cCommand com = new cCommand("SELECT Ueberweisungnr, [Position], Empfaengernr, Betrag, Referenznummer_Auftraggeber, Referenznummer_Empfaenger, Kundendaten, Buchungnr, BuchungSplitNr, Buchungdatum, Einzugsart, Mandatreferenz, UnterzeichnungsdatumMandat, Konten.Kontonummer, Konten.Bezeichnung, Banken.BIC, Konten.IBAN, Konten.Kontoinhaber_Zeile1, Konten.Kontoinhaber_Zeile2, Konten.Firmenname, Konten.EinzugVerfahren FROM (EDIFACT_Ueberweisung_Positionen LEFT JOIN Konten ON EDIFACT_Ueberweisung_Positionen.Empfaengernr = Konten.Nr) LEFT JOIN Banken ON Konten.Banknr = Banken.Nr WHERE Ueberweisungnr=@Nr", conn))
                {
                    com.Parameters.Add(new cParameter("@Nr", Nr));
                    DbDataReader dr = com.ExecuteReader();
                    while (dr.Read())
                    {
                        // Every position inherits the header's connection string and provider, so
                        // it can later save itself on the same database.
                        cSEPAUeberweisungPosition pos = new cSEPAUeberweisungPosition(this.ConnectionString, this.Provider);

                        pos.Ueberweisungnr = cHelper.VarToInt(dr["Ueberweisungnr"]);
                        pos.Position = cHelper.VarToInt(dr["Position"]);
                        pos.Empfaengernr = cHelper.VarToInt(dr["Empfaengernr"]);
                        pos.Betrag = cHelper.VarToDbl(dr["Betrag"]);
                        pos.Referenznummer_Auftraggeber = cHelper.VarToString(dr["Referenznummer_Auftraggeber"]);
                        pos.Referenznummer_Empfaenger = cHelper.VarToString(dr["Referenznummer_Empfaenger"]);
                        pos.Kundendaten = cHelper.VarToString(dr["Kundendaten"]);
                        // Booking references use the nullable conversion, so positions without a
                        // booking keep null rather than 0.
                        pos.Buchungnr = cHelper.VartoIntNull(dr["Buchungnr"]);
                        pos.BuchungSplitnr = cHelper.VartoIntNull(dr["BuchungSplitnr"]);
                        pos.Buchungdatum = cHelper.VarToDateNull(dr["Buchungdatum"]);
                        pos.Einzugsart = cHelper.VartoIntNull(dr["Einzugsart"]);
                        // A null procedure leaves EinzugVerfahren at its default. 0 maps to
                        // Core, and every other value maps to B2B.
                        int? einzugverfahren = cHelper.VartoIntNull(dr["Einzugverfahren"]);
                        if (einzugverfahren != null)
                        {
                            pos.EinzugVerfahren = einzugverfahren == 0 ? cSEPAUeberweisungPosition.enEinzugVerfahren.Core : cSEPAUeberweisungPosition.enEinzugVerfahren.B2B;
                        }
                        //Mandat
                        pos.Mandatreferenz = cHelper.VarToString(dr["Mandatreferenz"]);
                        pos.UnterzeichnungsdatumMandat = cHelper.VarToDateNull(dr["UnterzeichnungsdatumMandat"]);
                        //Referenzen
                        pos.Empfaenger = cHelper.VarToString(dr["Kontonummer"]) + " " + cHelper.VarToString(dr["Bezeichnung"]);
                        // Uses the same name rule as the ordering party: holder lines first, and
                        // the company name only when both are empty.
                        pos.Empfaengername = (cHelper.VarToString(dr["Kontoinhaber_Zeile1"]) + " " + cHelper.VarToString(dr["Kontoinhaber_Zeile2"])).Trim();
                        if (string.IsNullOrEmpty(pos.Empfaengername))
                        {
                            //mehrere Kontoinhaber-Zeilen, diese sind jedoch bei der Eingabe des Kontos nicht erforderlich
                            pos.Empfaengername = cHelper.VarToString(dr["Firmenname"]);
                        }
                        pos.EmpfaengerIBAN = cHelper.VarToString(dr["IBAN"]);
                        pos.EmpfaengerBIC = cHelper.VarToString(dr["BIC"]);

                        pos.Geladen = true; // Datensatz als geladen kennzeichnen
                        Positionen.Add(pos);
                    }
                    dr.Close();
                }
            }
            // Only a connection opened by this method is closed and disposed.
            if (ownconnection)
            {
                conn.Close();
                conn.Dispose();
            }
            // If the base load fails, neither the lookups nor the position list are touched, and
            // false is returned.
            return ok;
        }

        /// <summary>
        /// Datensatz speichern, neu anlegen wenn er nicht existiert sonst updaten
        /// </summary>
        /// <param name="conn">laufende Datenbankcverbindung oder NULL</param>
        /// <param name="transaction">laufende Transaktion oder NULL</param>
        /// <param name="gridview">optional: laufender GridView</param>
        /// <returns>Erfolg: true oder false</returns>
        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            // Geladen is read before saving because it is set to true after the commit below.
            // UpdateGridView needs the earlier value to tell a new row from an edited one.
            bool geladen = Geladen;
            bool ownconnection = false;
            if (conn == null)
            {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();
                ownconnection = true;
            }

            // The header is saved through the base class with the caller's transaction. Only if
            // that succeeds are the positions replaced, in a transaction that is newly started on
            // conn and assigned to the same parameter variable.
            bool ok = base.SaveToDB(conn, transaction, gridview);
            if (ok)
            {
                //Transaktion starten
                using (transaction = conn.BeginTransaction())
                {
                    try
                    {
                        //evtl. gespeicherte Positionen löschen
                        using (cCommand com = new cCommand("DELETE FROM EDIFACT_Ueberweisung_Positionen WHERE Ueberweisungnr=@Nr", conn, transaction))
                        {
                            // Positions are saved by deleting and rewriting them. Every stored
                            // position of this Nr is removed, and then exactly the items in
                            // Positionen are inserted. Positions dropped from the list in memory
                            // therefore vanish from the table, and an empty list leaves none.
                            com.Parameters.Add(new cParameter("@Nr", Nr));
                            com.ExecuteNonQuery();
                        }

                        //Positionen Speichern
                        foreach (cSEPAUeberweisungPosition pos in Positionen)
                        {
                            // Nr is read after the base save, so each position is linked to the
                            // header's key as it stands after saving.
                            pos.Ueberweisungnr = Nr; //verknüpfungsnummer
                            pos.SaveToDB(conn, transaction, null);
                        }

                        //Transaktion abschliessen
                        transaction.Commit();

                        // The object is marked as loaded only after the commit, so a failed
                        // position save leaves Geladen unchanged.
                        base.Geladen = true; //Datensatz als geladen kennzeichnen

                        //Gridview aktualisieren
                        if (gridview != null)
                        {
                            // Passes the value captured before the save, so the grid can add a new
                            // row or refresh an existing one.
                            this.UpdateGridView(geladen, gridview);
                        }

                    }
                    catch (Exception ex)
                    {
                        // Rollback undoes only the position delete and rewrite. The header was
                        // saved by the base call before this transaction began. The exception is
                        // rethrown with the same message and the original as its inner exception.
                        transaction.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                    finally
                    {
                        // Runs after both commit and rollback, closing the connection only if this
                        // method opened it.
                        if (ownconnection)
                        {
                            conn.Close();
                            conn.Dispose();
                        }
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// Überweisung in einem DataTable laden
        /// </summary>
        /// <param name="where">Filter</param>
        /// <param name="orderby">Sortierung</param>
        /// <param name="parameter">optional: Comand-Paraneter für SELECT-Statement</param>
        /// <returns>DataTable</returns>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            // The synchronous and asynchronous views share one query builder, so both return the
            // same columns and filters.
            return tableviewdata(where, orderby, parameter);
        }

        /// <summary>
        /// Überweisung in einem DataTable laden
        /// </summary>
        /// <param name="where">Filter</param>
        /// <param name="orderby">Sortierung</param>
        /// <param name="parameter">optional: Comand-Paraneter für SELECT-Statement</param>
        /// <returns>DataTable</returns>
        public override async Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            //asynchroner Daten-Load
            return await Task.Run(() =>
            {
                // The query runs on a thread-pool thread and opens its own connection, so a caller
                // can await it without blocking.
                return tableviewdata(where, orderby, parameter);
            });
        }
        /// <summary>
        /// Überweisung in einem DataTable laden
        /// </summary>
        /// <param name="where">Filter</param>
        /// <param name="orderby">Sortierung</param>
        /// <param name="parameter">optional: Comand-Paraneter für SELECT-Statement</param>
        /// <returns>DataTable</returns>
        private DataTable tableviewdata(string where, string orderby, List<cParameter> parameter = null)
        {
            // Column aliases must match the Columnname values in the DisplayInGrid attributes; for
            // example, the header's Bezeichnung is returned as SEPABezeichnung. Konten is joined
            // through Auftraggebernr, so Bezeichnung, Kontoinhaber_Zeile1/2 and IBAN describe the
            // ordering party.
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT EDIFACT_Ueberweisung.Nr, EDIFACT_Ueberweisung.Bezeichnung AS SEPABezeichnung, EDIFACT_Ueberweisung.Gesamtbetrag, EDIFACT_Ueberweisung.Auftraggebernr, ");
            sql.Append("EDIFACT_Ueberweisung.Referenznummer, EDIFACT_Ueberweisung.Exportiert, EDIFACT_Ueberweisung.Durchfuehrungsdatum, EDIFACT_Ueberweisung.sofort_durchfuehren, ");
            sql.Append("EDIFACT_Ueberweisung.Exportdatum, EDIFACT_Ueberweisung.Buchungnr, EDIFACT_Ueberweisung.Buchungdatum, ");
            sql.Append("EDIFACT_Ueberweisung.BuchungSplitnr, EDIFACT_Ueberweisung.Auftragsart, EDIFACT_Ueberweisung.Waehrungennr, EDIFACT_Ueberweisung.geaendert_am, ");
            sql.Append("EDIFACT_Ueberweisung.geaendert_von, Banken.BIC, Waehrungen.ISOCode, Konten.Bezeichnung, Konten.Kontoinhaber_Zeile1, Konten.Kontoinhaber_Zeile2, Konten.IBAN, ");
            // Empfaenger shows the company name of one recipient only, through TOP 1 with no ORDER
            // BY. It is null when the order has no positions.
            sql.Append("(SELECT TOP 1 Firmenname FROM EDIFACT_Ueberweisung_Positionen INNER JOIN Konten ON EDIFACT_Ueberweisung_Positionen.EmpfaengerNr = Konten.Nr WHERE UeberweisungNr=EDIFACT_Ueberweisung.Nr) AS Empfaenger ");
            // Konten is INNER JOINed to the header, so orders whose Auftraggebernr matches no
            // account are missing from the list. Bank and currency are LEFT JOINs and may come
            // back empty.
            sql.Append("FROM ((Konten INNER JOIN EDIFACT_Ueberweisung ON Konten.Nr = EDIFACT_Ueberweisung.Auftraggebernr) LEFT JOIN Banken ON Konten.Banknr = Banken.Nr) LEFT JOIN Waehrungen ON EDIFACT_Ueberweisung.Waehrungennr = Waehrungen.Nr");
            //Unterscheidung DB-Type
            if (Provider == cConnection.enProvider.SQLServer)
            {
                // On SQL Server the Mandant filter is always added. A caller's where text is
                // appended as-is, so it must begin with " WHERE". For example, " WHERE X=1" with
                // Mandant 3 becomes " WHERE X=1 AND EDIFACT_Ueberweisung.Mandant=3".
                if (string.IsNullOrEmpty(where))
                {
                    //nur die Daten, die mandanetenspezifisch sind
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
                else
                {
                    where = where + " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
            }
            if (!string.IsNullOrEmpty(where))
            {
                sql.Append(where);
            }
            // orderby is appended raw as well, so it must carry its own leading " ORDER BY".
            if (!string.IsNullOrEmpty(orderby))
            {
                sql.Append(orderby);
            }
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                using (cCommand com = new cCommand(sql.ToString(), conn))
                {
                    using (cDataAdapter da = new cDataAdapter(com))
                    {
                        using (DataSet ds = new DataSet())
                        {
                            da.Fill(ds);
                            // The readable order type is computed in memory, not in SQL. Writes
                            // below use "Auftragsartbezeichnung", which finds this column because
                            // a DataRow column lookup by name falls back to a case-insensitive
                            // match.
                            ds.Tables[0].Columns.Add(new DataColumn("AuftragsartBezeichnung"));
                            foreach (DataRow item in ds.Tables[0].Rows)
                            {
                                // Only Auftragsart 4 is shown as "Einzug". Every other value,
                                // including 1 and null, is shown as "Überweisung".
                                if (cHelper.VarToInt(item["Auftragsart"]) == 4)
                                {
                                    item["Auftragsartbezeichnung"] = "Einzug";
                                }
                                else
                                {
                                    item["Auftragsartbezeichnung"] = "Überweisung";
                                }
                            }
                            return ds.Tables[0];
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Anzeige eines Datensatzes in einem DataTable
        /// </summary>
        /// <returns>DataTable</returns>
        public override DataTable RowView()
        {
            // Goes through TableView, so on SQL Server the Mandant filter is added to this
            // single-row query as well.
            string where = " WHERE EDIFACT_Ueberweisung.Nr=" + Nr.ToString();
            return TableView(where, string.Empty, null);
        }


        #region spezielle Funktionen

        /// <summary>
        /// Datensatz aktualisieren
        /// </summary>
        /// <param name="conn">laufende Datenbankcverbindung oder NULL</param>
        /// <param name="status">neuer Export-Status</param>
        /// <param name="nr">Nr</param>
        public void ExportStatusAendern(cConnection conn, bool status, int nr)
        {
            //Datensatz aktualisieren
            using (cCommand com = new cCommand("UPDATE " + Tabellenname + " SET Exportiert=@Exportiert WHERE Nr=@Nr", conn))
            {
                // Writes only the Exportiert column of the row with the given nr, on the caller's
                // already open connection and without a transaction. This instance's own
                // Exportiert property is left unchanged.
                com.Parameters.Add(new cParameter("@Exportiert", status));
                com.Parameters.Add(new cParameter("@Nr", nr));
                com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Zuweisungen einer beliebigen EDIFACT-Überweisung aus einer angegeben Buchungszeile (Buchungssatz)
        /// </summary>
        /// <param name="buchung">Buchung (Header)</param>
        /// <param name="buchungszeile">Buchungszeile</param>
        /// <returns>true: wenn Geschäftsfall unterstützt wird, sonst false</returns>
        public bool UeberweisungZuBuchung(cBuchung buchung, cBuchungszeile buchungszeile)
        {
            // von receives the debit-side account, and auf receives the credit-side account. The
            // auf_ variables hold data read for von.
            int von = 0;
            int auf = 0;
            bool einzug = false;
            bool einzugverfahren_aktiv = false;

            string auf_kontonr = string.Empty;
            string auf_firma = string.Empty;
            string auf_iban = string.Empty;
            string auf_mandantenreferenznummer = string.Empty;
            DateTime? auf_mandatreferenzdatum = null;
            // Two booking patterns are supported. A creditor debited against a bank account
            // becomes a domestic transfer, with von as the creditor and auf as the bank. A debtor
            // debited against a revenue account becomes a direct debit: only von is set and auf
            // stays 0. Any other pairing throws. The .Value calls throw if the account number is
            // null.
            if (buchungszeile.Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto && buchungszeile.Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank)
            {
                //Inlandsüberweisung
                Auftragsart = (int)enAuftragsart.Auftragsart_Inland;
                von = buchungszeile.Sollkonto_Nr.Value;
                auf = buchungszeile.Habenkonto_Nr.Value;
                einzug = false;
            }
            else if (buchungszeile.Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto && buchungszeile.Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
            {
                //Einzug
                Auftragsart = (int)enAuftragsart.Auftragsart_Einzug;
                von = buchungszeile.Sollkonto_Nr.Value;
                einzug = true;
            }
            else
            {
                throw new Exception("Ungültiger Geschäftsfall für das Erstellen einer Überweisung");
            }

            // Only euro bookings are accepted, and the comparison is case-sensitive, so "eur" is
            // also rejected.
            if (!buchungszeile.WaehrungISOCode.Equals("EUR"))
            {
                throw new Exception("Für eine Fremdwährungsbuchung kann kein SEPA Datensatz erstellt werden!");
            }

            //Auftraggeberdaten laden
            using (cConnection conn = new cConnection(Provider, this.ConnectionString))
            {
                conn.Open();
                // Loads the von account together with its optional Konten_Zusatz row. Without that
                // row, the reference, mandate date and Einzug flag come back empty or null.
                using (cCommand com = new cCommand("SELECT Kontonummer, Firmenname, KontoNrZahlungsverkehr, ReferenzZahlungsempfaenger, ReferenzUnterzeichnungsdatum, Einzug FROM Konten LEFT JOIN Konten_Zusatz ON Konten_Zusatz.KontoNr=Konten.Nr WHERE Konten.Nr=@Nr", conn))
                {
                    com.Parameters.Add(new cParameter("@Nr", von));
                    DbDataReader dr = com.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();
                        auf_kontonr = cHelper.VarToString(dr["Kontonummer"]);
                        auf_firma = cHelper.VarToString(dr["Firmenname"]);
                        auf_iban = cHelper.VarToString(dr["KontoNrZahlungsverkehr"]);
                        auf_mandantenreferenznummer = cHelper.VarToString(dr["ReferenzZahlungsempfaenger"]);
                        auf_mandatreferenzdatum = cHelper.VarToDateNull(dr["ReferenzUnterzeichnungsdatum"]);
                        // Any non-zero Einzug value counts as an active direct-debit procedure. If
                        // no account row is found, it stays false.
                        einzugverfahren_aktiv = cHelper.VarToShort(dr["Einzug"]) == 0 ? false : true;
                    }
                    dr.Close();
                }
            }

            // A direct debit for an account without an active procedure returns false. At that
            // point Auftragsart has already been changed, and nothing else has.
            if (einzug && !einzugverfahren_aktiv)
            {
                //kein aktives Einzugsverfahren
                return false;
            }

            // Bezeichnung and Referenznummer get the same value, for example account "70001" with
            // receipt "RE" and "123" gives "70001 - RE123". Because ValidateObject rejects
            // duplicate names, a second order for the same receipt is refused.
            Bezeichnung = auf_kontonr + " - " + buchungszeile.Belegkreis + buchungszeile.Belegnummer;
            Referenznummer = auf_kontonr + " - " + buchungszeile.Belegkreis + buchungszeile.Belegnummer;
            Buchungdatum = buchungszeile.Belegdatum;
            Buchungnr = buchungszeile.Nr;
            StapelEDI = buchung.Stapelbuchung;
            // For a transfer this is the bank account taken from the credit side. For a direct
            // debit auf is still 0, which ValidateObject reports as KeinAuftraggeber.
            Auftraggebernr = auf;
            Gesamtbetrag = buchungszeile.Sollbetrag;
            Waehrungennr = 1; //EUR
            // The conversion factor is fixed at 1, since only EUR bookings get this far.
            Umrechnungsfaktor = 1;
            Exportiert = false;
            // Immediate execution with the current time means the date check in ValidateObject
            // never applies to orders made here.
            sofort_durchfuehren = true;
            Durchfuehrungsdatum = DateTime.Now;
            Geaendert_am = DateTime.Now;
            Geaendert_von = buchung.Systembenutzer;
            Mandant = buchung.Datenbank.Mandant;

            // Any earlier positions are dropped. The order always ends up with exactly one
            // position, numbered 1, for the full debit amount.
            Positionen = new List<cSEPAUeberweisungPosition>();
            cSEPAUeberweisungPosition pos = new cSEPAUeberweisungPosition(this.ConnectionString, this.Provider);
            pos.Empfaengernr = von;
            // The account number and company name are joined without a separator.
            pos.Empfaenger = auf_kontonr + auf_firma;
            pos.Betrag = buchungszeile.Sollbetrag;
            pos.Position = 1;
            pos.Referenznummer_Empfaenger = buchungszeile.Buchungstext;
            // A transfer stores the von account's payment-account field (KontoNrZahlungsverkehr)
            // in Kundendaten. A direct debit instead sets Einzugsart 1 and copies the mandate
            // reference and signing date.
            if (!einzug)
            {
                pos.Kundendaten = auf_iban;
            }
            else
            {
                pos.Einzugsart = 1;
                pos.Mandatreferenz = auf_mandantenreferenznummer;
                pos.UnterzeichnungsdatumMandat = auf_mandatreferenzdatum;
            }
            Positionen.Add(pos);

            // true means the object and its position are filled but not saved. The caller still
            // has to validate and save them.
            return true;
        }

        /// <summary>
        /// Auftraggebername (Datenbankabfrage beim Laden des Objekts)
        /// </summary>
        private string _Auftraggebername = string.Empty;

        /// <summary>
        /// AuftraggeberIBAN (Datenbankabfrage beim Laden des Objekts)
        /// </summary>
        private string _AuftraggeberIBAN = string.Empty;

        /// <summary>
        /// AuftraggeberBIC (Datenbankabfrage beim Laden des Objekts)
        /// </summary>
        private string _AuftraggeberBIC = string.Empty;


        #endregion "spezielle Funktionen"

    }
}
