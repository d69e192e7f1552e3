/*
 * Stores open items of table Kreditoren_OP, together with their tax bases in
 * Kreditoren_OP_Steuersaetze and their balance history in Kreditoren_OP_Historie, and posts
 * bookings that reduce or merge them. LoadFromDB fills the record through the base class, then
 * appends tax and history rows keyed by Nr and snapshots Ausstand and Kontonummer. SaveToDB,
 * DeleteFromDB, Ausbuchen, Ausziffern and Verrechnen each change Ausstand and write a history row
 * that records the change. SaveToDB's history delta and ErmittleSkontoZuAuszifferndatum's discount
 * amount both measure from that Ausstand snapshot, so LoadFromDB (or a previous SaveToDB) must run
 * first on an existing item. tableViewData builds the grid query with joined account, payment-term
 * and currency data and adds computed discount dates.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using QuavoLix.Core;

using QuavoLix.UI.Grid;
using RalvaFen;
using PribeRel.Buchen;
using PribeRel.MessageBus;

namespace PribeRel
{
    /// <summary>
    /// Properties with IsFeld match columns of the CREATE TABLE statements below; the unmarked ones
    /// (account address data, currency code, computed dates) come from the joins and row loop in
    /// tableViewData or from LoadFromDB, and Mandant is marked for SQL Server only, matching the
    /// only CREATE TABLE that has a Mandant column.
    /// </summary>
    public class cKreditoren_OP : cDatabaseObject
    {
        /// <summary>
        /// Identifier handed to the base class as ObjectGUID in the constructor.
        /// </summary>
        private const string objectGUID = "{5265517D-39A9-4475-AFB5-77D9574876B0}";

        /// <summary>
        /// Primary key of the item; Kreditoren_OP_Steuersaetze.OPNummer and
        /// Kreditoren_OP_Historie.OPNr hold this value, so child rows are always read and written
        /// with this.Nr. It is the ValueMember for dropdowns but hidden in grid and dropdown.
        /// </summary>
        [IsFeld(true)]
        [IsPrimaryKey(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        #region Startsaldo Vorjahr

        [IsFeld(true)]
        public int? NrVorjahr { get; set; }

        [IsFeld(true)]
        public int? MaxPosVorjahr { get; set; }

        #endregion

        /// <summary>
        /// Holds Konten.Nr (the join in tableViewData uses Konten.Nr, while the visible account
        /// number is KontoKontonummer); zero fails ValidateObject. Every posting method here uses
        /// it as one side of its booking lines.
        /// </summary>
        [IsFeld(true)]
        public int Kontonummer { get; set; }

        /// <summary>
        /// When greater than zero, the days and discount percentages come from the Zahlungsziele
        /// row instead of the item's own Tage1/Skonto1/Tage2/Skonto2/TageNetto, both in
        /// tableViewData and in ErmittleSkontoZuAuszifferndatum.
        /// </summary>
        [IsFeld(true)]
        public int? Zahlungszielnr { get; set; }

        /// <summary>
        /// A positive value makes LoadFromDB set FremdwaehrungsOP and load the ISO code; without a
        /// currency row the grid shows EUR.
        /// </summary>
        [IsFeld(true)]
        public short? Waehrungennr { get; set; }

        /// <summary>
        /// Default grid sort key, descending; also the start date for discount periods whenever
        /// Valutadatum is null.
        /// </summary>
        [IsFeld(true)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        [DisplayInGrid(Columnname = "Belegdatum", ColumnCaption = "Belegdatum", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Descending)]
        public DateTime Belegdatum { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Belegkreis", ColumnCaption = "Belegkreis", Visible = true, VisibleIndex = 1)]
        public string Belegkreis { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Belegnummer", ColumnCaption = "Belegnummer", Visible = true, VisibleIndex = 2)]
        public string Belegnummer { get; set; }

        /// <summary>
        /// Set as DisplayMember in the constructor, so dropdowns show this text while binding to
        /// Nr.
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "OPNummer", ColumnCaption = "OP-Nummer", Visible = true, VisibleIndex = 4)]
        [DisplayInGrid(Columnname = "OPNummer", ColumnCaption = "OP-Nummer", Visible = false, VisibleIndex = -1)]
        public string OPNummer { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Buchungstext", ColumnCaption = "Buchungstext", Visible = false, VisibleIndex = -1)]
        public string Buchungstext { get; set; }

        /// <summary>
        /// ValidateObject rejects an item only when both Sollbetrag and Habenbetrag are zero; one
        /// non-zero side suffices.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Sollbetrag", ColumnCaption = "Sollbetrag", Visible = false, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2, VisibleIndex = -1)]
        public double Sollbetrag { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Habenbetrag", ColumnCaption = "Habenbetrag", Visible = false, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2, VisibleIndex = -1)]
        public double Habenbetrag { get; set; }

        /// <summary>
        /// Current open balance. tableViewData lists items with Ausstand not equal to zero, or
        /// equal to zero when HistorieAnsicht is set; every method that changes it also writes a
        /// history row with the change.
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Ausstand", ColumnCaption = "Ausstand", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        [DisplayInGrid(Columnname = "Ausstand", ColumnCaption = "Ausstand", Visible = true, VisibleIndex = 9, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Ausstand { get; set; }

        /// <summary>
        /// Rate stored on the item; posting code divides amounts by the rate, and Ausziffern and
        /// Verrechnen compare it with another rate to book exchange differences.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Kurs", ColumnCaption = "Kurs", Visible = false, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 6, VisibleIndex = -1)]
        public double? Kurs { get; set; }

        /// <summary>
        /// Tage1, Skonto1, Tage2, Skonto2 and TageNetto are the item's own payment terms, used only
        /// when Zahlungszielnr is not greater than zero.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Tage1", ColumnCaption = "Tage 1", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0)]
        public int Tage1 { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Skonto1", ColumnCaption = "Skonto 1", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Skonto1 { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Tage2", ColumnCaption = "Tage 2", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0)]
        public int Tage2 { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Skonto2", ColumnCaption = "Skonto 2", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Skonto2 { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "TageNetto", ColumnCaption = "Tage Netto", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0)]
        public int TageNetto { get; set; }

        //nicht in Tabelle
        public List<cKreditoren_OP_Steuersatz> Steuersaetze { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Zahlungssperre", ColumnCaption = "Zahlungssperre", Visible = false, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean, VisibleIndex = -1)]
        public bool Zahlungssperre { get; set; }

        [IsFeld(true)]
        public bool Ausgeziffert { get; set; }

        [IsFeld(true)]
        public bool StapelOP { get; set; }

        [IsFeld(true)]
        public DateTime? Z_Belegdatum { get; set; }

        [IsFeld(true)]
        public string Z_Belegnummer { get; set; }

        [IsFeld(true)]
        public string Z_Buchungstext { get; set; }

        [IsFeld(true)]
        public double? Z_Betrag { get; set; }

        [IsFeld(true)]
        public double? Z_Skonto { get; set; }

        [IsFeld(true)]
        public double? Z_Kurs { get; set; }

        [IsFeld(true)]
        public int? Z_KassaBankNr { get; set; }

        [IsFeld(true)]
        public string Z_OPNummer { get; set; }

        [IsFeld(true)]
        public string Z_Belegkreis { get; set; }

        [IsFeld(true)]
        public bool Z_in_Stapel_buchen { get; set; }

        [IsFeld(true)]
        public int? Z_StapelNr { get; set; }

        [IsFeld(true)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        [DisplayInGrid(Columnname = "Faelligkeit", ColumnCaption = "Fälligkeit", Visible = true, VisibleIndex = 10, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime? Faelligkeit { get; set; }

        /// <summary>
        /// On a manual save SaveToDB uses this value as the history row's Aenderung_Datum;
        /// Verrechnen sets it to the current time.
        /// </summary>
        [IsFeld(true)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        [DisplayInGrid(ColumnCaption = "geändert am", Columnname = "geaendert_am", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime, Visible = true, VisibleIndex = 12)]
        public DateTime Geaendert_am { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "geändert von", Columnname = "geaendert_von", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 13)]
        public string Geaendert_von { get; set; }

        [IsFeld(true)]
        public bool Anzahlung { get; set; }

        /// <summary>
        /// Must not be earlier than Belegdatum (ValidateObject); when set it replaces Belegdatum as
        /// the start date for DatumZZ1/DatumZZ2 and for the discount periods.
        /// </summary>
        [IsFeld(true)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        [DisplayInGrid(Columnname = "Valutadatum", ColumnCaption = "Valutadatum", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime? Valutadatum { get; set; }

        [IsFeld(true)]
        public bool Sammelueberweisung { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Anmerkung", ColumnCaption = "Anmerkung (OP)", Visible = false, VisibleIndex = -1)]
        public string Anmerkung { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "SEPA", ColumnCaption = "SEPA Überweisung erstellt", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool SEPA { get; set; }

        #region EA-Mandant
        /// <summary>
        /// Column added by UpdateDatabaseObject for version 2004; when set, Ausziffern with
        /// eaMandant posts a second booking with this account on the debit side.
        /// </summary>
        [IsFeld(true)]
        public int? EARSachkonto { get; set; }
        #endregion

        /// <summary>
        /// Only persisted on SQL Server; tableViewData appends a filter on it for that provider so
        /// each query sees one Mandant's items.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        #region nicht in Tabelle
        /// <summary>
        /// Filled by the grid query from Konten.Kontonummer; not loaded by LoadFromDB here.
        /// </summary>
        [DisplayInDropdown(Columnname = "KontoKontonummer", ColumnCaption = "Kontonummer", Visible = true, VisibleIndex = 1)]
        [DisplayInGrid(Columnname = "KontoKontonummer", ColumnCaption = "Kontonummer", Visible = true, VisibleIndex = 4)]
        public string KontoKontonummer { get; set; }

        [DisplayInDropdown(Columnname = "Firmenname", ColumnCaption = "Firmenname", Visible = true, VisibleIndex = 2)]
        [DisplayInGrid(Columnname = "Firmenname", ColumnCaption = "Firmenname", Visible = true, VisibleIndex = 5)]
        public string Firmenname { get; set; }

        [DisplayInGrid(Columnname = "Zusatz", ColumnCaption = "Zusatz (Debitor)", Visible = false, VisibleIndex = -1)]
        public string Zusatz { get; set; }

        [DisplayInGrid(Columnname = "Strasse", ColumnCaption = "Straße", Visible = true, VisibleIndex = 6)]
        public string Strasse { get; set; }

        [DisplayInGrid(Columnname = "PLZ", ColumnCaption = "PLZ", Visible = true, VisibleIndex = 7)]
        public string PLZ { get; set; }

        [DisplayInGrid(Columnname = "Ort", ColumnCaption = "Ort", Visible = true, VisibleIndex = 8)]
        public string Ort { get; set; }

        [DisplayInGrid(Columnname = "Land", ColumnCaption = "Land", Visible = false, VisibleIndex = -1)]
        public string Land { get; set; }

        [DisplayInGrid(Columnname = "EMailadresse", ColumnCaption = "E-Mailadresse", Visible = false, VisibleIndex = -1)]
        public string EMailadresse { get; set; }

        [DisplayInGrid(Columnname = "Telefon", ColumnCaption = "Telefon", Visible = false, VisibleIndex = -1)]
        public string Telefon { get; set; }

        [DisplayInGrid(Columnname = "Mobil", ColumnCaption = "Mobil", Visible = false, VisibleIndex = -1)]
        public string Mobil { get; set; }

        [DisplayInGrid(Columnname = "Fax", ColumnCaption = "Fax", Visible = false, VisibleIndex = -1)]
        public string Fax { get; set; }

        /// <summary>
        /// Grid column AnmerkungKreditor matches the alias the grid query gives Konten.Anmerkung.
        /// </summary>
        [DisplayInGrid(Columnname = "AnmerkungKreditor", ColumnCaption = "Anmerkung (Kreditor)", Visible = false, VisibleIndex = -1)]
        public string AnmerkungDebitor { get; set; }

        /// <summary>
        /// DatumZZ1 and DatumZZ2 are not selected from the database; tableViewData adds them as
        /// columns and computes start date plus Tage1 or Tage2 for each row.
        /// </summary>
        [DisplayInGrid(Columnname = "DatumZZ1", ColumnCaption = "Datum ZZ 1", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime DatumZZ1 { get; set; }

        [DisplayInGrid(Columnname = "DatumZZ2", ColumnCaption = "Datum ZZ 2", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime DatumZZ2 { get; set; }

        /// <summary>
        /// The grid query reads it through the currency join and puts EUR into empty values;
        /// LoadFromDB sets it only when FremdwaehrungsOP is true.
        /// </summary>
        [DisplayInGrid(Columnname = "WaehrungISOCode", ColumnCaption = "Währung", Visible = false, VisibleIndex = -1)]
        public string WaehrungISOCode { get; set; }

        /// <summary>
        /// Text 'ja' or 'nein', computed in the grid query from the existence of history rows
        /// labelled manuell or gelöscht.
        /// </summary>
        [DisplayInGrid(Columnname = "ManuellerOderGeloeschterOP", ColumnCaption = "manueller oder gelöschter OP", Visible = false, VisibleIndex = -1)]
        public string ManuellerOderGeloeschterOP { get; set; }

        /// <summary>
        /// Set only by LoadFromDB from Waehrungennr; decides whether booking lines get a Kurs and
        /// whether Verrechnen books an exchange difference.
        /// </summary>
        public bool FremdwaehrungsOP { get; set; }

        /// <summary>
        /// Balance as of the last LoadFromDB or SaveToDB. SaveToDB writes Ausstand minus this value
        /// as the manual history change, Ausziffern uses the same difference for its history row,
        /// and ErmittleSkontoZuAuszifferndatum computes the discount amount from it.
        /// </summary>
        private double ausstandGeladen = 0;
        #endregion

        #region Historie
        /// <summary>
        /// Filled by LoadFromDB in Position order; Verrechnen appends the row it writes for this
        /// item.
        /// </summary>
        public List<cKreditoren_OP_Historie> Historie { get; set; }

        private double _skontobetragZuDatum;
        /// <summary>
        /// Result of the last ErmittleSkontoZuAuszifferndatum call; zero until that method runs.
        /// </summary>
        public double SkontobetragZuDatum
        {
            get { return _skontobetragZuDatum; }
        }

        private double _skontoInProzentZuDatum;
        /// <summary>
        /// Discount percentage chosen by the last ErmittleSkontoZuAuszifferndatum call; zero before
        /// the start date, after the second period, or before any call.
        /// </summary>
        public double SkontoInProzentZuDatum
        {
            get { return _skontoInProzentZuDatum; }
        }

        #endregion

        /// <summary>
        /// Kontonummer as of the last LoadFromDB or successful SaveToDB.
        /// </summary>
        public int KontoGeladen { get; set; }

        public bool Istversteuerung { get; set; }

        /// <summary>
        /// Required by DeleteFromDB, which throws without it and uses it as the date of the
        /// "gelöscht" history row.
        /// </summary>
        public DateTime? LoeschDatum { get; set; }

        /// <summary>
        /// Switches tableViewData between items with a non-zero balance (false) and items whose
        /// balance is zero (true).
        /// </summary>
        public bool HistorieAnsicht { get; set; }

        /// <summary>
        /// ValidateObject returns OK or one of the checks it performs; KeineOPNummer,
        /// EAMandantErtragskonto and KontonummerVeraendert are not produced by it.
        /// </summary>
        public enum enValidation
        {
            OK = 0,
            ValutadatumKleinerBelegdatum = 1,
            KeineKontonummer = 2,
            KeinBelegkreis = 3,
            KeineBelegnummer = 4,
            KeineOPNummer = 5,
            OffenerPostenMitBetragNull = 6,
            UngueltigeBemessungsgrundlageSteuersatz = 7,
            UngueltigerSteuersatz = 8,
            EAMandantErtragskonto = 9,
            KontonummerVeraendert = 10
        }

        #region Constructors

        /// <summary>
        /// Sets connection data, table name and dialog texts for the base class, and creates both
        /// child lists empty so LoadFromDB can append to them and ValidateObject and the posting
        /// methods can iterate without a null check.
        /// </summary>
        public cKreditoren_OP(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;

            // Tabellenname is concatenated into the SQL of UpdateDatabaseObject, tableViewData,
            // DeleteFromDB and Verrechnen, so it must match the created table.
            Tabellenname = "Kreditoren_OP";
            ObjectGUID = objectGUID;

            NeuSpeichernText = "Soll der neue Kreditoren-OP gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Kreditoren-OP gespeichert werden?";
            NeuFormText = "Kreditoren-OP neu";
            BearbeitenFormText = "Kreditoren-OP bearbeiten";
            LoeschenFrageText = "Kreditoren-OP löschen?";
            LoeschenFrageTextMehrfach = "Markierte Kreditoren-OP's löschen?";

            // Dropdowns show OPNummer and bind the selected value to Nr.
            DisplayMember = "OPNummer";
            ValueMember = "Nr";

            Steuersaetze = new List<cKreditoren_OP_Steuersatz>();
            Historie = new List<cKreditoren_OP_Historie>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned. Example: Kontonummer 0
        /// and an empty Belegkreis return KeineKontonummer; tax rows are examined only when every
        /// header check passes.
        /// </summary>
        public override object ValidateObject()
        {
            if (Kontonummer == 0)
            {
                return enValidation.KeineKontonummer;
            }
            else if ((Valutadatum != null) && cHelper.VarToDate(Valutadatum) < Belegdatum)
            {
                return enValidation.ValutadatumKleinerBelegdatum;
            }
            else if (string.IsNullOrEmpty(Belegkreis))
            {
                return enValidation.KeinBelegkreis;
            }
            else if (string.IsNullOrEmpty(Belegnummer))
            {
                return enValidation.KeineBelegnummer;
            }
            else if ((Sollbetrag == 0) && (Habenbetrag == 0))
            {
                return enValidation.OffenerPostenMitBetragNull;
            }

            // An empty tax list passes. Each row needs a non-zero Bemessungsgrundlage and a
            // non-zero UStNummer; the first row that breaks either rule decides the result, with
            // the base checked before the tax reference.
            foreach (cKreditoren_OP_Steuersatz steuersatz in this.Steuersaetze)
            {
                if (steuersatz.Bemessungsgrundlage == 0)
                {
                    return enValidation.UngueltigeBemessungsgrundlageSteuersatz;
                }
                else if (steuersatz.UStNummer == 0)
                {
                    return enValidation.UngueltigerSteuersatz;
                }
            }             

            return enValidation.OK;
        }

        /// <summary>
        /// Schema upgrade hook: for version 2004 it adds EARSachkonto when the column is missing,
        /// and any other version does nothing. It always returns true; a failing ALTER TABLE throws
        /// out of the method.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            if ((version == 2004) && (cHelper.ColumnExist(this.Tabellenname, "EARSachkonto", conn, trans) == false))
            {
                string sql = string.Empty;

                // Access needs ADD COLUMN and the LONG type; SQL Server takes ADD with int.
                if (Provider == cConnection.enProvider.Access)
                {
                    sql = "ALTER TABLE " + this.Tabellenname + " ADD COLUMN EARSachkonto LONG";
                }
                else
                {
                    sql = "ALTER TABLE " + this.Tabellenname + " ADD EARSachkonto int";
                }

                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            return true;
        }

        /// <summary>
        /// Creates Kreditoren_OP, Kreditoren_OP_Historie and Kreditoren_OP_Steuersaetze inside one
        /// transaction, so either all tables exist afterwards or, after a failure, the rollback
        /// leaves none of them and the exception is rethrown.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            DbTransaction trans = conn.BeginTransaction();

            try
            {
                string sql = string.Empty;

                if (Provider == cConnection.enProvider.Access)
                {
                    // The Access layout has no Mandant column and declares all flag columns NOT
                    // NULL.
                    sql = "CREATE TABLE [Kreditoren_OP] ([Nr] Long PRIMARY KEY, [NrVorjahr] Long, [MaxPosVorjahr] Long, [Kontonummer] Long, "
                        + "[Zahlungszielnr] Long, [Waehrungennr] Short, [Belegdatum] DateTime, [Belegkreis] VarChar(5), [Belegnummer] VarChar(20), "
                        + "[OPNummer] VarChar(20), [Buchungstext] VarChar(255), [Sollbetrag] Double, [Habenbetrag] Double, [Ausstand] Double, [Kurs] Double, "
                        + "[Tage1] Long, [Skonto1] Double, [Tage2] Long, [Skonto2] Double, [TageNetto] Long, [Steuersaetze] VarChar(255), "
                        + "[Zahlungssperre] Bit NOT NULL, [ausgeziffert] Bit NOT NULL, [StapelOP] Bit NOT NULL, [Z_Belegdatum] DateTime, [Z_Belegnummer] VarChar(10), "
                        + "[Z_Buchungstext] VarChar(255), [Z_Betrag] Double, [Z_Skonto] Double, [Z_Kurs] Double, [Z_KassaBankNr] Long, [Z_OPNummer] VarChar(10), "
                        + "[Z_Belegkreis] VarChar(5), [Z_in_Stapel_buchen] Bit NOT NULL, [Z_StapelNr] Long, [Faelligkeit] DateTime, [geaendert_am] DateTime, "
                        + "[geaendert_von] VarChar(35), [Anzahlung] Bit NOT NULL, [Valutadatum] DateTime, [Sammelueberweisung] Bit NOT NULL, [Anmerkung] VarChar(255), "
                        + "[SEPA] Bit NOT NULL, [EARSachkonto] Long)";
                }
                else
                {
                    // The SQL Server layout adds Mandant as NOT NULL, matching the IsFeld
                    // declaration that persists Mandant only for SQL Server.
                    sql = "CREATE TABLE [Kreditoren_OP] ([Nr] int PRIMARY KEY, [NrVorjahr] int, [MaxPosVorjahr] int, [Kontonummer] int, "
                        + "[Zahlungszielnr] int, [Waehrungennr] smallint, [Belegdatum] DateTime, [Belegkreis] nvarchar(5), [Belegnummer] nvarchar(20), "
                        + "[OPNummer] nvarchar(20), [Buchungstext] nvarchar(255), [Sollbetrag] float, [Habenbetrag] float, [Ausstand] float, [Kurs] float, "
                        + "[Tage1] int, [Skonto1] float, [Tage2] int, [Skonto2] float, [TageNetto] int, [Steuersaetze] nvarchar(255), "
                        + "[Zahlungssperre] Bit, [ausgeziffert] Bit, [StapelOP] Bit NOT NULL, [Z_Belegdatum] DateTime, [Z_Belegnummer] nvarchar(10), "
                        + "[Z_Buchungstext] nvarchar(255), [Z_Betrag] float, [Z_Skonto] float, [Z_Kurs] float, [Z_KassaBankNr] int, [Z_OPNummer] nvarchar(10), "
                        + "[Z_Belegkreis] nvarchar(5), [Z_in_Stapel_buchen] Bit, [Z_StapelNr] int, [Faelligkeit] DateTime, [geaendert_am] DateTime, "
                        + "[geaendert_von] nvarchar(35), [Anzahlung] Bit, [Valutadatum] DateTime, [Sammelueberweisung] Bit, [Anmerkung] nvarchar(255), "
                        + "[SEPA] Bit, [EARSachkonto] int, [Mandant] int NOT NULL)";
                }

                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                if (Provider == cConnection.enProvider.Access)
                {
                    // The history rows are identified by OPNr plus Position; SQL Server declares
                    // that key inline below, while Access gets it from a separate index statement.
                    sql = "CREATE TABLE [Kreditoren_OP_Historie] ([OPNr] Long, [Position] Long, [Stapelbuchung] Bit NOT NULL, [Buchung_Nummer] Long, "
                        + "[Buchung_Datum] DateTime, [Aenderung_Ausstand] Double, [Aenderung_Datum] DateTime, [Bezeichnung] VarChar(250), [KontoNr] Long, "
                        + "[Nettobetrag] Double, [Steuerbetrag] Double, [Skontobetrag] Double, [Umsatzsteuersatz] Double, [Zahlung] Bit NOT NULL)";
                }
                else
                {
                    sql = "CREATE TABLE [Kreditoren_OP_Historie] ([OPNr] int, [Position] int, [Stapelbuchung] Bit NOT NULL, [Buchung_Nummer] int, "
                        + "[Buchung_Datum] DateTime, [Aenderung_Ausstand] float, [Aenderung_Datum] DateTime, [Bezeichnung] nvarchar(250), [KontoNr] int, "
                        + "[Nettobetrag] float, [Steuerbetrag] float, [Skontobetrag] float, [Umsatzsteuersatz] float, [Zahlung] Bit "
                        + "CONSTRAINT [pk_Kreditoren_OP_Historie] PRIMARY KEY ([OPNr], [Position]))";
                }

                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // Access cannot take the composite key in CREATE TABLE here, so a unique index
                // WITH PRIMARY on (OPNr, Position) makes it the primary key.
                if (Provider == cConnection.enProvider.Access)
                {
                    //Create Primarykey of field OPNr, Position
                    sql = "CREATE UNIQUE INDEX PrimaryKey ON Kreditoren_OP_Historie (OPNr, [Position]) WITH PRIMARY";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }

                // The OPNummer column of this table holds the item's Nr, as LoadFromDB and
                // SaveToDB bind this.Nr to it.
                if (Provider == cConnection.enProvider.Access)
                {
                    sql = "CREATE TABLE [Kreditoren_OP_Steuersaetze] ([Nr] Long PRIMARY KEY, [OPNummer] Long, [UStNummer] Long, [Bemessungsgrundlage] Double)";
                }
                else
                {
                    sql = "CREATE TABLE [Kreditoren_OP_Steuersaetze] ([Nr] int PRIMARY KEY, [OPNummer] int, [UStNummer] int, [Bemessungsgrundlage] float)";
                }

                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // Commits only after all three statements succeeded.
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();

                // The new exception keeps the original as inner exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs the same query as TableView on a thread-pool thread; tableViewData opens its own
        /// connection per call, so no connection is shared between calls.
        /// </summary>
        public override async Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            return await Task.Run(() => this.tableViewData(where, orderby, parameter));
        }

        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            return this.tableViewData(where, orderby, parameter);
        }

        /// <summary>
        /// Builds the grid query, appends the Mandant filter, the balance and StapelOP filters and
        /// the caller's ordering, executes it, then fills DatumZZ1/DatumZZ2 and a default currency
        /// code in every returned row.
        /// </summary>
        private DataTable tableViewData(string where, string orderby, List<cParameter> parameter = null)
        {
            // Correlated subquery returning 'ja' when the item has at least one history row
            // labelled 'manuell' or 'gelöscht', otherwise 'nein'.
            string manuellerOderGeloeschterOP = ", IIF((SELECT COUNT(OPNr) FROM Kreditoren_OP_Historie WHERE OPNr = Kreditoren_OP.Nr AND "
                + "(Bezeichnung='manuell' OR Bezeichnung='gelöscht')) > 0, 'ja', 'nein') AS ManuellerOderGeloeschterOP ";

            // The INNER JOIN on Konten drops items whose Kontonummer has no Konten row, while the
            // LEFT JOINs keep items without payment term or currency. Each term column is taken
            // from Zahlungsziele when Zahlungszielnr is greater than zero, else from the item
            // itself.
            string sql = "SELECT Kreditoren_OP.Nr, Kreditoren_OP.Belegdatum, Kreditoren_OP.Belegkreis, Kreditoren_OP.Belegnummer, Kreditoren_OP.OPNummer, "
                + "Kreditoren_OP.Buchungstext, Kreditoren_OP.Sollbetrag, Kreditoren_OP.Habenbetrag, Kreditoren_OP.Ausstand, Kreditoren_OP.Kurs, Kreditoren_OP.SEPA, "
                + "IIF(Kreditoren_OP.Zahlungszielnr > 0, Zahlungsziele.Tage1, Kreditoren_OP.Tage1) AS Tage1, IIF(Kreditoren_OP.Zahlungszielnr > 0, "
                + "Zahlungsziele.Skonto1, Kreditoren_OP.Skonto1) AS Skonto1, IIF(Kreditoren_OP.Zahlungszielnr > 0, Zahlungsziele.Tage2, Kreditoren_OP.Tage2) "
                + "AS Tage2, IIF(Kreditoren_OP.Zahlungszielnr > 0, Zahlungsziele.Skonto2, Kreditoren_OP.Skonto2) AS Skonto2, IIF(Kreditoren_OP.Zahlungszielnr > 0, "
                + "Zahlungsziele.TageNetto, Kreditoren_OP.TageNetto) AS TageNetto, Kreditoren_OP.Zahlungssperre, Kreditoren_OP.Faelligkeit, "
                + "Kreditoren_OP.geaendert_am, Kreditoren_OP.geaendert_von, Kreditoren_OP.Valutadatum, Kreditoren_OP.Anmerkung, "
                + "Konten.Kontonummer AS KontoKontonummer, Konten.Firmenname, Konten.Zusatz, Konten.Strasse, Konten.Land, Konten.PLZ, Konten.Ort, "
                + "Konten.EMailadresse, Konten.Telefon, Konten.Mobil, Konten.Fax, Konten.Anmerkung AS AnmerkungKreditor, Waehrungen.ISOCode AS WaehrungISOCode "
                + manuellerOderGeloeschterOP
                + "FROM (((Kreditoren_OP INNER JOIN Konten ON Kreditoren_OP.Kontonummer = Konten.Nr) LEFT JOIN Zahlungsziele ON "
                + "Kreditoren_OP.Zahlungszielnr = Zahlungsziele.Nr) LEFT JOIN Waehrungen ON Kreditoren_OP.Waehrungennr = Waehrungen.Nr)";

            // On SQL Server the Mandant condition is always added; with a caller filter it is
            // chained with AND, so the caller's where text must already begin with " WHERE ".
            // Example: " WHERE Kreditoren_OP.Nr=5" with Mandant 3 becomes " WHERE
            // Kreditoren_OP.Nr=5 AND Kreditoren_OP.Mandant=3".
            if (Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                {
                    where = " WHERE " + this.Tabellenname + ".Mandant=" + Mandant.ToString();
                }
                else
                {
                    where += " AND " + this.Tabellenname + ".Mandant=" + Mandant.ToString();
                }
            }

            #region Filter

            // Every query gets the balance filter and StapelOP=false. Without HistorieAnsicht only
            // items with a non-zero balance are returned; with it only those whose balance is
            // exactly zero.
            if (!string.IsNullOrEmpty(where))
            {
                if (HistorieAnsicht == false)
                {
                    sql = sql + where + " AND Ausstand <> @Ausstand" + " AND " + "StapelOP" + "=@StapelOP";
                }
                else
                {
                    sql = sql + where + " AND Ausstand = @Ausstand" + " AND " + "StapelOP" + "=@StapelOP";
                }
            }
            else
            {
                if (HistorieAnsicht == false)
                {
                    sql = sql + " WHERE " + "Ausstand" + " <> @Ausstand" + " AND " + "StapelOP" + "=@StapelOP";
                }
                else
                {
                    sql = sql + " WHERE " + "Ausstand" + " = @Ausstand" + " AND " + "StapelOP" + "=@StapelOP";
                }
            }

            #endregion

            #region OrderBy

            // orderby is appended verbatim, so it must carry its own " ORDER BY " keyword and
            // leading space.
            if (!string.IsNullOrEmpty(orderby))
            {
                sql = sql + orderby;
            }

            #endregion

            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();

                using (cCommand cmd = new cCommand(sql, conn))
                {
                    // Caller parameters are added before @Ausstand and @StapelOP because their
                    // placeholders come earlier in the SQL text; providers that bind parameters by
                    // position need this order.
                    if (parameter != null)
                    {
                        cmd.Parameters.AddRange(parameter);
                    }

                    #region Parameters

                    cmd.Parameters.Add(new cParameter("@Ausstand", 0));
                    cmd.Parameters.Add(new cParameter("@StapelOP", false));

                    #endregion

                    using (RalvaFen.cDataAdapter da = new cDataAdapter(cmd))
                    {
                        using (DataTable dt = new DataTable())
                        {
                            // The computed date columns are created before Load so the loaded
                            // columns are added next to them; they stay empty until the loop below
                            // fills them.
                            dt.Columns.Add(new System.Data.DataColumn("DatumZZ1", System.Type.GetType("System.DateTime")));
                            dt.Columns.Add(new System.Data.DataColumn("DatumZZ2", System.Type.GetType("System.DateTime")));

                            DbDataReader r = cmd.ExecuteReader();
                            dt.Load((IDataReader)r);
                            r.Close();

                            // Start date is Valutadatum, or Belegdatum when no Valutadatum exists;
                            // the days are the already resolved term values. Example: Belegdatum
                            // 10 March, no Valutadatum, Tage1 14, Tage2 30 gives DatumZZ1 24 March
                            // and DatumZZ2 9 April.
                            foreach (DataRow row in dt.Rows)
                            {
                                DateTime? start;

                                if (row["Valutadatum"] != DBNull.Value)
                                {
                                    start = cHelper.VarToDate(row["Valutadatum"]);
                                }
                                else
                                {
                                    start = cHelper.VarToDate(row["Belegdatum"]);
                                }

                                row["DatumZZ1"] = start.Value.AddDays(cHelper.VarToInt(row["Tage1"]));
                                row["DatumZZ2"] = start.Value.AddDays(cHelper.VarToInt(row["Tage2"]));

                                // Rows without a currency join, or with an empty ISO code, are
                                // shown as EUR.
                                if (cHelper.VarToString(row["WaehrungISOCode"]).Length == 0)
                                {
                                    row["WaehrungISOCode"] = "EUR";
                                }
                            }

                            return dt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the grid query with a filter on Nr, so the balance filter still applies: an item
        /// with Ausstand zero is returned only while HistorieAnsicht is true.
        /// </summary>
        public override DataTable RowView()
        {
            string where = " WHERE Kreditoren_OP.Nr=" + this.Nr.ToString();

            return this.TableView(where, string.Empty);
        }

        /// <summary>
        /// Uses the caller's connection when given, otherwise opens one and closes it at the end.
        /// The base load must come first because the child queries use the Nr it sets; tax and
        /// history rows are appended to the lists created in the constructor.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            bool localConnectionCreated = false;

            if (conn == null)
            {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();
                localConnectionCreated = true;
            }

            //first fill main dataset
            base.LoadFromDB(conn, where);

            //fill steuersatz dataset
            using (cCommand cmd = new cCommand("SELECT * FROM Kreditoren_OP_Steuersaetze WHERE OPNummer=@OPNummer", conn))
            {
                // Tax rows are keyed by the item's Nr in the column named OPNummer.
                cmd.Parameters.Add(new cParameter("@OPNummer", this.Nr));

                DbDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    this.Steuersaetze.Add(new cKreditoren_OP_Steuersatz()
                    {
                        Nr = cHelper.VarToInt(reader["Nr"]),
                        OPNummer = cHelper.VarToInt(reader["OPNummer"]),
                        UStNummer = cHelper.VarToInt(reader["UStNummer"]),
                        Bemessungsgrundlage = cHelper.VarToDbl(reader["Bemessungsgrundlage"])
                    });
                }

                reader.Close();
            }

            //fill historie dataset
            using (cCommand cmd = new cCommand("SELECT OPNr, [Position] AS Pos, Stapelbuchung, Buchung_Nummer, Buchung_Datum, Aenderung_Ausstand, Aenderung_Datum, Bezeichnung, KontoNr, Nettobetrag, "
                + "Steuerbetrag, Skontobetrag, Umsatzsteuersatz, Zahlung FROM Kreditoren_OP_Historie WHERE OPNr=@OPNr ORDER BY [Position]", conn))
            {
                // History rows are read in Position order with Position aliased as Pos; OPNr is
                // taken from this.Nr instead of the row.
                cmd.Parameters.Add(new cParameter("@OPNr", this.Nr));

                DbDataReader reader = cmd.ExecuteReader();

                // The nullable converters leave NULL columns as null in the history objects, while
                // Position, Stapelbuchung, Aenderung_Ausstand and Bezeichnung use non-nullable
                // converters.
                while (reader.Read())
                {
                    this.Historie.Add(new cKreditoren_OP_Historie(ConnectionString, Provider)
                    {
                        OPNr = this.Nr,
                        Position = cHelper.VarToInt(reader["Pos"]),
                        Stapelbuchung = cHelper.VarToBool(reader["Stapelbuchung"]),
                        Buchung_Nummer = cHelper.VartoIntNull(reader["Buchung_Nummer"]),
                        Buchung_Datum = cHelper.VarToDateNull(reader["Buchung_Datum"]),
                        Aenderung_Datum = cHelper.VarToDateNull(reader["Aenderung_Datum"]),
                        Aenderung_Ausstand = cHelper.VarToDbl(reader["Aenderung_Ausstand"]),
                        Bezeichnung = cHelper.VarToString(reader["Bezeichnung"]),
                        KontoNr = cHelper.VartoIntNull(reader["KontoNr"]),
                        Nettobetrag = cHelper.VarToDblNull(reader["Nettobetrag"]),
                        Steuerbetrag = cHelper.VarToDblNull(reader["Steuerbetrag"]),
                        Skontobetrag = cHelper.VarToDblNull(reader["Skontobetrag"]),
                        Umsatzsteuersatz = cHelper.VarToDblNull(reader["Umsatzsteuersatz"]),
                        Zahlung = cHelper.VarToBoolNull(reader["Zahlung"])
                    });
                }

                reader.Close();
            }

            // A positive currency number marks the item as foreign currency; only then is the ISO
            // code queried, so for other items WaehrungISOCode keeps whatever it held before.
            FremdwaehrungsOP = (cHelper.VarToInt(this.Waehrungennr) > 0) ? true : false;

            if (FremdwaehrungsOP == true)
            {
                using (cCommand cmd = new cCommand("SELECT ISOCode FROM Waehrungen WHERE Nr=@Nr", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", this.Waehrungennr));

                    this.WaehrungISOCode = cHelper.VarToString(cmd.ExecuteScalar());
                }
            }

            // Snapshots the loaded balance and account; SaveToDB's history delta, Ausziffern's
            // history row and the discount calculation all measure from this value.
            this.ausstandGeladen = this.Ausstand;
            this.KontoGeladen = this.Kontonummer;

            // Only a connection opened here is closed; a connection passed in stays open for the
            // caller.
            if (localConnectionCreated == true)
            {
                conn.Close();
                conn.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Geladen is read before saving so isUpdate reflects whether the item existed; it decides
        /// between a delta history row and an initial one and is passed to UpdateGridView. conn is
        /// reassigned to a connection opened here, so the caller's connection is not used.
        /// </summary>
        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            bool isUpdate = this.Geladen;

            using (conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();

                //first main dataset
                base.SaveToDB(conn, transaction);

                using (transaction = conn.BeginTransaction())
                {
                    try
                    {
                        // Tax rows are replaced completely: all rows of this item are deleted,
                        // then the current list is inserted. Access takes the "DELETE *" form, SQL
                        // Server the plain DELETE.
                        string sql = string.Empty;

                        //then steuersatz dataset
                        if (Provider == cConnection.enProvider.Access)
                        {
                            sql = "DELETE * FROM Kreditoren_OP_Steuersaetze WHERE OPNummer=@OPNummer";
                        }
                        else
                        {
                            sql = "DELETE FROM Kreditoren_OP_Steuersaetze WHERE OPNummer=@OPNummer";
                        }

                        using (cCommand cmd = new cCommand(sql, conn, transaction))
                        {
                            cmd.Parameters.Add(new cParameter("@OPNummer", this.Nr));
                            cmd.ExecuteNonQuery();
                        }

                        foreach (cKreditoren_OP_Steuersatz steuersatz in this.Steuersaetze)
                        {
                            using (cCommand cmd = new cCommand("INSERT INTO Kreditoren_OP_Steuersaetze (Nr, OPNummer, UStNummer, Bemessungsgrundlage) "
                                + "VALUES (@Nr, @OPNummer, @UStNummer, @Bemessungsgrundlage)", conn, transaction))
                            {
                                // The new row number is max(Nr)+1 read inside the same transaction
                                // before each insert, so consecutive rows get consecutive numbers;
                                // the row's own Nr in memory is not used. Example: current maximum
                                // 40 gives 41, then 42.
                                cmd.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(cFunction.ErmittleMaxNrZuTabelle(conn, "Kreditoren_OP_Steuersaetze", "Nr", transaction)) + 1));
                                cmd.Parameters.Add(new cParameter("@OPNummer", this.Nr));
                                cmd.Parameters.Add(new cParameter("@UStNummer", steuersatz.UStNummer));
                                cmd.Parameters.Add(new cParameter("@Bemessungsgrundlage", steuersatz.Bemessungsgrundlage));

                                cmd.ExecuteNonQuery();
                            }
                        }

                        //insert OP historie
                        if (isUpdate == true && (cHelper.Round(this.Ausstand - this.ausstandGeladen, 2) != 0))
                        {
                            // For an existing item a history row is written only when the rounded
                            // balance change is non-zero. Example: loaded 500.00, now 450.00 gives
                            // Aenderung_Ausstand -50.00 at the next free position, labelled
                            // "manuell"; saving an unchanged balance writes none.
                            cKreditoren_OP_Historie op_historie = new cKreditoren_OP_Historie(this.ConnectionString, this.Provider)
                            {
                                OPNr = this.Nr
                            };

                            // Position is determined on the same connection and transaction so it
                            // sees rows written earlier in this transaction.
                            op_historie.Position = op_historie.ErmittlePosition(conn, transaction);
                            op_historie.Stapelbuchung = this.StapelOP;
                            op_historie.Buchung_Datum = null;
                            op_historie.Buchung_Nummer = null;
                            op_historie.Aenderung_Ausstand = cHelper.Round(this.Ausstand - this.ausstandGeladen, 2);
                            op_historie.Aenderung_Datum = this.Geaendert_am;
                            op_historie.Bezeichnung = "manuell";

                            op_historie.SaveToDB(conn, transaction);
                        }
                        else if (isUpdate == false)
                        {
                            // A newly created item always gets position 1 with the whole balance
                            // as its change, so the history sum starts equal to Ausstand.
                            cKreditoren_OP_Historie op_historie = new cKreditoren_OP_Historie(this.ConnectionString, this.Provider)
                            {
                                OPNr = this.Nr,
                                Position = 1,
                                Stapelbuchung = this.StapelOP,
                                Buchung_Datum = null,
                                Buchung_Nummer = null,
                                Aenderung_Ausstand = this.Ausstand,
                                Aenderung_Datum = this.Geaendert_am,
                                Bezeichnung = "manuell"
                            };

                            op_historie.SaveToDB(conn, transaction);
                        }

                        transaction.Commit();

                        // The snapshots move only after commit; when the transaction fails they
                        // keep the old values and the next save measures from them again.
                        this.KontoGeladen = this.Kontonummer;
                        this.ausstandGeladen = this.Ausstand;
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();

                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // The grid is refreshed after the database work, telling UpdateGridView whether the
            // row was new or existing.
            if (gridview != null)
            {
                this.UpdateGridView(isUpdate, gridview);
            }

            return true;
        }

        /// <summary>
        /// Does not remove any row: the item's balance is set to zero and a "gelöscht" history row
        /// records the negative of the in-memory balance, dated LoeschDatum. It runs on its own
        /// connection and transaction; the conn and transaction arguments are not used, and the
        /// in-memory Ausstand is left unchanged. Example: Ausstand 120.50 gives a change of
        /// -120.50.
        /// </summary>
        public override bool DeleteFromDB(cConnection conn, DbTransaction transaction = null)
        {
            if (this.LoeschDatum == null)
            {
                throw new Exception("Es muss ein Löschdatum angegeben werden um den OP zu löschen!");
            }

            using (cConnection innerConn = new cConnection(Provider, ConnectionString))
            {
                innerConn.Open();

                using (DbTransaction innerTransaction = innerConn.BeginTransaction())
                {
                    try
                    {
                        using (cCommand cmd = new cCommand("UPDATE " + this.Tabellenname + " SET Ausstand=@Ausstand WHERE Nr=@Nr", innerConn, innerTransaction))
                        {
                            cmd.Parameters.Add(new cParameter("@Ausstand", 0));
                            cmd.Parameters.Add(new cParameter("@Nr", this.Nr));

                            cmd.ExecuteNonQuery();
                        }

                        //insert historie
                        cKreditoren_OP_Historie op_historie = new cKreditoren_OP_Historie(ConnectionString, Provider)
                        {
                            OPNr = Nr
                        };

                        // Position is taken within the same transaction as the balance update so
                        // both writes commit or roll back together.
                        op_historie.Position = op_historie.ErmittlePosition(innerConn, innerTransaction);
                        op_historie.Stapelbuchung = false;
                        op_historie.Buchung_Datum = null;
                        op_historie.Buchung_Nummer = null;
                        op_historie.Aenderung_Ausstand = cHelper.Round(Ausstand * -1, 2);
                        op_historie.Aenderung_Datum = this.LoeschDatum;
                        op_historie.Bezeichnung = "gelöscht";

                        op_historie.SaveToDB(innerConn, innerTransaction);

                        innerTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        innerTransaction.Rollback();

                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes off buchungsbetrag from the item: posts one booking with the item's account on
        /// the debit side, credited either to aufKonto or to the received-discount account of each
        /// tax rate, then lowers Ausstand, saves the record, appends a history row and raises
        /// notifications. Nothing is saved to the item when posting fails.
        /// </summary>
        public void Ausbuchen(DateTime belegdatum, string belegkreis, string belegnummer, string buchungstext, bool alsSkonto, int aufKonto, int stapel,
            string systembenutzer, bool oesterreich, bool istversteuerung, bool kleinunternehmer, bool koreAktiv, object gridcontrol, int mandant, int wirtschaftsjahr, double buchungsbetrag)
        {
            // Opens a connection for the booking context; Mandant and Wirtschaftsjahr are set only
            // for SQL Server, and Nettomethode is read from Einstellungen before any booking line
            // is built.
            using (SMSDatenbank oDB = new SMSDatenbank())
            {
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    oDB.Mandant = mandant;
                    oDB.Wirtschaftsjahr = wirtschaftsjahr;
                }

                oDB.Connectionstring = ConnectionString;
                oDB.Conn = new cConnection(Provider, ConnectionString);
                oDB.Conn.Open();

                string sql = "SELECT Nettomethode FROM Einstellungen";

                // On Access Einstellungen is read without a filter; on SQL Server the row is
                // chosen by Mandant and Wirtschaftsjahr.
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    sql = sql + " WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                }

                using (cCommand cmd = new cCommand(sql, oDB.Conn))
                {
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                        cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahr));
                    }

                    oDB.Nettomethode = cHelper.VarToBool(cmd.ExecuteScalar());
                }

                cBuchung buchung = new cBuchung(oDB);
                buchung.Belegdatum = belegdatum;
                buchung.Buchungszeilen = new List<cBuchungszeile>();
                buchung.Systembenutzer = systembenutzer;
                buchung.Oesterreich = oesterreich;
                buchung.Istversteuerung = istversteuerung;
                buchung.Kleinunternehmerregelung = kleinunternehmer;
                buchung.KeineOPVerwaltung = true;

                // A non-zero stapel turns the booking into a batch booking with that number; zero
                // posts it directly.
                if (stapel != 0)
                {
                    buchung.Stapelbuchung = true;
                    buchung.Stapelnummer = stapel;
                }

                // Discount write-off needs at least one tax row; rows with zero base or zero tax
                // reference are skipped without error, and a tax rate without a received-discount
                // account aborts before anything is posted. One line is built for each remaining
                // row.
                if (alsSkonto == true)
                {
                    if (Steuersaetze.Count == 0)
                    {
                        throw new Exception("Der OP kann nicht ausgebucht werden, da beim OP keine Bemessungsgrundlage zur Steuer vorhanden ist!");
                    }

                    foreach (cKreditoren_OP_Steuersatz steuersatz in Steuersaetze)
                    {
                        if (steuersatz.Bemessungsgrundlage != 0 && steuersatz.UStNummer != 0)
                        {
                            cUSt ust = new cUSt(ConnectionString, Provider);
                            ListDictionary lst = new ListDictionary();
                            lst.Add("Nr", steuersatz.UStNummer);
                            ust.LoadFromDB(null, lst);

                            if (cHelper.VarToInt(ust.ErhalteneSkonti) == 0)
                            {
                                throw new Exception("Im USt-Satz '" + ust.Bezeichnung + "' ist keine Einstellung für erhaltene Skonti hinterlegt! Das Ausbuchen wird abgebrochen.");
                            }

                            cBuchungszeile bz = new cBuchungszeile();
                            bz.datenbank = oDB;
                            bz.oesterreich = oesterreich;
                            bz.Istversteuerung = istversteuerung;
                            bz.KeineSteuerberechnung = kleinunternehmer;
                            bz.Belegdatum = belegdatum;
                            bz.Belegkreis = belegkreis;
                            bz.Belegnummer = belegnummer;

                            // An empty text is replaced by "Skonto" in the parameter itself, so
                            // every following line of this loop uses it as well.
                            if (string.IsNullOrEmpty(buchungstext))
                            {
                                buchungstext = "Skonto";
                            }

                            bz.Buchungstext = buchungstext;
                            bz.Sollkonto_Nr = this.Kontonummer;
                            bz.Habenkonto_Nr = ust.ErhalteneSkonti;

                            // Only foreign-currency items pass their stored rate to the line.
                            if (FremdwaehrungsOP == true)
                            {
                                bz.Kurs = this.Kurs;
                            }

                            bz.Buchungsbetrag = buchungsbetrag;

                            buchung.Buchungszeilen.Add(bz);
                        }
                    }
                }
                else
                {
                    // Plain write-off: a single line from the item's account to aufKonto for
                    // buchungsbetrag.
                    cBuchungszeile bz = new cBuchungszeile();
                    bz.datenbank = oDB;
                    bz.oesterreich = oesterreich;
                    bz.Istversteuerung = istversteuerung;
                    bz.KeineSteuerberechnung = kleinunternehmer;
                    bz.Belegdatum = belegdatum;
                    bz.Belegkreis = belegkreis;
                    bz.Belegnummer = belegnummer;
                    bz.Buchungstext = buchungstext;
                    bz.Sollkonto_Nr = this.Kontonummer;
                    bz.Habenkonto_Nr = aufKonto;

                    if (FremdwaehrungsOP == true)
                    {
                        bz.Kurs = this.Kurs;
                    }

                    bz.Buchungsbetrag = buchungsbetrag;

                    buchung.Buchungszeilen.Add(bz);
                }

                string meldung = string.Empty;

                // Verbuchen is called with true and false as its flags; on failure its message is
                // included in the exception and the item stays unchanged.
                if (buchung.Verbuchen(true, false, ref meldung) == false)
                {
                    throw new Exception("Fehler beim Erstellen der Buchung!\n\n" + meldung);
                }

                // Example: Ausstand 200.00 and buchungsbetrag 50.00 leave 150.00.
                this.Ausstand = cHelper.Round(this.Ausstand - buchungsbetrag, 2);

                // The record and the history row are written on a new connection without a
                // transaction. The history row records the negative write-off amount, the
                // booking's date and number, and "Buchung" or "Stapelbuchung" depending on stapel.
                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();

                    //first main dataset
                    base.SaveToDB(conn);

                    //insert OP historie
                    cKreditoren_OP_Historie op_historie = new cKreditoren_OP_Historie(ConnectionString, Provider)
                    {
                        OPNr = this.Nr
                    };

                    op_historie.Position = op_historie.ErmittlePosition(conn, null);
                    op_historie.Stapelbuchung = (stapel == 0) ? false : true;
                    op_historie.Buchung_Datum = cHelper.VarToDate(buchung.Belegdatum);
                    op_historie.Buchung_Nummer = cHelper.VarToInt(buchung.Nr);
                    op_historie.Aenderung_Ausstand = cHelper.Round(buchungsbetrag * -1, 2);
                    op_historie.Aenderung_Datum = belegdatum;

                    if (stapel == 0)
                    {
                        op_historie.Bezeichnung = "Buchung";
                    }
                    else
                    {
                        op_historie.Bezeichnung = "Stapelbuchung";
                    }

                    op_historie.SaveToDB(conn);
                }

                // Subscribers receive the booking lines whose Zeilentyp is 0 and the batch flag,
                // only when koreAktiv is set and someone is subscribed.
                if (koreAktiv == true)
                {
                    if (OPAusziffernKoreInfo != null)
                    {
                        this.OPAusziffernKoreInfo(buchung.Buchungszeilen.FindAll(
                            delegate (cBuchungszeile bz)
                            {
                                return bz.Zeilentyp == 0;
                            }), (stapel == 0) ? false : true);
                    }
                }

                if (gridcontrol != null)
                {
                    this.UpdateGridView(false, gridcontrol);
                }

                // Notifies listeners that either direct bookings or batch bookings changed,
                // depending on stapel.
                if (stapel == 0)
                {
                    cMessageBus.Instance.PostEvent(new cOnRecordsChanged("Buchungen"));
                }
                else
                {
                    cMessageBus.Instance.PostEvent(new cOnRecordsChanged("Stapelbuchungen"));
                }
            }
        }

        /// <summary>
        /// Settles a payment on the item: builds a payment line, optional discount lines split
        /// across tax rates, an optional exchange-difference line and, for Istversteuerung, tax
        /// reclassification lines; posts them as one booking, optionally posts a second booking
        /// from EARSachkonto, then lowers Ausstand by payment plus discount, saves, writes history
        /// and returns the posted booking.
        /// </summary>
        public cBuchung Ausziffern(DateTime belegdatum, string belegkreis, string belegnummer, string buchungstext, int zahlungsmittelkonto, int stapel,
            double zahlbetrag, double skonto, double kurs, string systembenutzer, bool oesterreich, bool istversteuerung, bool kleinunternehmer, bool eaMandant, bool koreAktiv,
            object gridcontrol, int mandant, int wirtschaftsjahr)
        {
            List<cBuchungszeile> skontoBuchungszeilen = null;

            using (SMSDatenbank oDB = new SMSDatenbank())
            {
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    oDB.Mandant = mandant;
                    oDB.Wirtschaftsjahr = wirtschaftsjahr;
                }

                oDB.Connectionstring = ConnectionString;
                oDB.Conn = new cConnection(Provider, ConnectionString);
                oDB.Conn.Open();

                string sql = "SELECT Nettomethode FROM Einstellungen";

                if (Provider == cConnection.enProvider.SQLServer)
                {
                    sql = sql + " WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                }

                using (cCommand cmd = new cCommand(sql, oDB.Conn))
                {
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                        cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahr));
                    }

                    oDB.Nettomethode = cHelper.VarToBool(cmd.ExecuteScalar());
                }

                cBuchung buchung = new cBuchung(oDB);
                buchung.Belegdatum = belegdatum;
                buchung.Buchungszeilen = new List<cBuchungszeile>();
                buchung.Systembenutzer = systembenutzer;
                buchung.Oesterreich = oesterreich;
                buchung.Istversteuerung = istversteuerung;
                buchung.KeineOPVerwaltung = true;

                if (stapel != 0)
                {
                    buchung.Stapelbuchung = true;
                    buchung.Stapelnummer = stapel;
                }

                #region Zahlung

                // Payment line: item account on the debit side, payment account on the credit
                // side, amount zahlbetrag divided by kurs. Example: zahlbetrag 1100, kurs 1.1
                // books 1000.00; every amount in this method is divided by kurs, so kurs must be
                // non-zero, and kurs 1 books amounts unchanged.
                cBuchungszeile bz = new cBuchungszeile();
                bz.datenbank = oDB;
                bz.oesterreich = oesterreich;
                bz.Istversteuerung = istversteuerung;
                bz.KeineSteuerberechnung = kleinunternehmer;
                bz.Belegdatum = belegdatum;
                bz.Belegkreis = belegkreis;
                bz.Belegnummer = belegnummer;
                bz.Buchungstext = buchungstext;
                bz.Sollkonto_Nr = this.Kontonummer;
                bz.Habenkonto_Nr = zahlungsmittelkonto;

                if (FremdwaehrungsOP == true)
                {
                    bz.Kurs = kurs;
                }

                bz.Buchungsbetrag = cHelper.Round((zahlbetrag / kurs), 2);

                buchung.Buchungszeilen.Add(bz);

                #endregion

                #region Skonto

                // First pass over the tax rows: qualifying rows need a non-zero base and tax
                // reference, and each tax rate must name a received-discount account. Each row
                // gets a weight: the base alone for Typ 1 or 3, otherwise base times (1 +
                // Satz/100). Example: 1000 at 20 % weighs 1200 and 500 at 10 % weighs 550, total
                // 1750.
                if (skonto != 0)
                {
                    if (Steuersaetze.Count == 0)
                    {
                        throw new Exception("Skonto kann nicht gebucht werden, da beim OP keine Bemessungsgrundlage zur Steuer vorhanden ist!");
                    }

                    double buchungsbetragGesamt = 0;

                    skontoBuchungszeilen = new List<cBuchungszeile>();

                    foreach (cKreditoren_OP_Steuersatz steuersatz in Steuersaetze)
                    {
                        if (steuersatz.Bemessungsgrundlage != 0 && steuersatz.UStNummer != 0)
                        {
                            cUSt ust = new cUSt(ConnectionString, Provider);
                            ListDictionary lst = new ListDictionary();
                            lst.Add("Nr", steuersatz.UStNummer);
                            ust.LoadFromDB(null, lst);

                            if (cHelper.VarToInt(ust.ErhalteneSkonti) == 0)
                            {
                                throw new Exception("Im USt-Satz '" + ust.Bezeichnung + "' ist keine Einstellung für erhaltene Skonti hinterlegt! Das Ausziffern wird abgebrochen.");
                            }

                            if (ust.Typ == 1 || ust.Typ == 3)
                            {
                                buchungsbetragGesamt = cHelper.Round(buchungsbetragGesamt + steuersatz.Bemessungsgrundlage, 2);
                            }
                            else
                            {
                                buchungsbetragGesamt = cHelper.Round(buchungsbetragGesamt + steuersatz.Bemessungsgrundlage * (1 + ust.Satz / 100), 2);
                            }

                            cBuchungszeile bz2 = new cBuchungszeile();
                            bz2.datenbank = oDB;
                            bz2.oesterreich = oesterreich;
                            bz2.Istversteuerung = istversteuerung;
                            bz2.KeineSteuerberechnung = kleinunternehmer;
                            bz2.Belegdatum = belegdatum;
                            bz2.Belegkreis = belegkreis;
                            bz2.Belegnummer = belegnummer;
                            bz2.Buchungstext = "Skonto";
                            bz2.Sollkonto_Nr = this.Kontonummer;
                            bz2.Habenkonto_Nr = ust.ErhalteneSkonti;

                            if (FremdwaehrungsOP == true)
                            {
                                bz2.Kurs = kurs;
                            }

                            if (ust.Typ == 1 || ust.Typ == 3)
                            {
                                bz2.Buchungsbetrag = steuersatz.Bemessungsgrundlage;
                            }
                            else
                            {
                                bz2.Buchungsbetrag = cHelper.Round(steuersatz.Bemessungsgrundlage * (1 + ust.Satz / 100), 2);
                            }

                            skontoBuchungszeilen.Add(bz2);
                        }
                    }

                    // Second pass turns the weights into shares of skonto/kurs. Example: skonto
                    // 35, kurs 1 gives 1200/1750*35 = 24.00 and 550/1750*35 = 11.00, sum 35.00.
                    double summeBuchungsbetraege = 0;

                    foreach (cBuchungszeile skontoBz in skontoBuchungszeilen)
                    {
                        skontoBz.Buchungsbetrag = cHelper.Round(skontoBz.Buchungsbetrag / buchungsbetragGesamt * (skonto / kurs), 2);                        
                        summeBuchungsbetraege = cHelper.Round(summeBuchungsbetraege + skontoBz.Buchungsbetrag, 2);
                    }

                    // A rounding remainder goes to the first discount line. Example: three equal
                    // weights and skonto 10 give 3.33 each, sum 9.99, so the first line becomes
                    // 3.34.
                    if (cHelper.Round(summeBuchungsbetraege - skonto / kurs, 2) != 0)
                    {
                        skontoBuchungszeilen[0].Buchungsbetrag = cHelper.Round(skontoBuchungszeilen[0].Buchungsbetrag + (skonto / kurs - summeBuchungsbetraege), 2);
                    }

                    buchung.Buchungszeilen.AddRange(skontoBuchungszeilen);
                }

                #endregion

                // Exchange difference for items with a currency: the payment converted at the
                // item's rate minus the payment converted at today's rate, widened by the
                // discount's rate difference in the direction of its sign. Example: Kurs 1.0, kurs
                // 1.25, zahlbetrag 125 gives 125 - 100 = 25; with skonto 5 the difference |4 - 5|
                // = 1 makes it 26.
                double kursdifferenz = 0;

                if (cHelper.VarToInt(Waehrungennr) != 0)
                {
                    double differenzErsteSkontoBuchungszeile = 0;

                    if (skonto != 0)
                    {
                        differenzErsteSkontoBuchungszeile += Math.Abs(cHelper.Round((skonto / kurs) - (skonto / cHelper.VarToDbl(Kurs)), 2));
                    }

                    double zahlbetragGebucht = cHelper.Round(zahlbetrag / kurs, 2);

                    kursdifferenz = cHelper.Round((zahlbetrag / cHelper.VarToDbl(Kurs)) - zahlbetragGebucht, 2);

                    if (kursdifferenz < 0)
                    {
                        kursdifferenz = cHelper.Round(kursdifferenz - differenzErsteSkontoBuchungszeile, 2);
                    }
                    else
                    {
                        kursdifferenz = cHelper.Round(kursdifferenz + differenzErsteSkontoBuchungszeile, 2);
                    }

                    if (kursdifferenz != 0)
                    {
                        cBuchungszeile bz2 = new cBuchungszeile();
                        bz2.oesterreich = oesterreich;
                        bz2.Belegdatum = belegdatum;
                        bz2.Belegkreis = belegkreis;
                        bz2.Belegnummer = belegnummer;
                        bz2.datenbank = oDB;
                        bz2.EARechnung = false;
                        bz2.EBBuchung = false;

                        // A positive difference is a gain (item account debit, gain account
                        // credit), a negative one a loss (loss account debit, item account
                        // credit); the line carries the absolute value. A missing gain or loss
                        // account aborts before posting.
                        if (kursdifferenz > 0)
                        {
                            if (cPflichtkonten.Kursgewinne == 0)
                            {
                                throw new Exception("Es wurde kein Pflichtkonto für das Verbuchen von Kursgewinnen hinterlegt!");
                            }

                            // With a caller text the prefix is written back into buchungstext and
                            // cut to 255 characters, so later lines see the prefixed text; without
                            // one only this line gets the bare word.
                            if (string.IsNullOrEmpty(buchungstext))
                            {
                                bz2.Buchungstext = "Kursgewinn";
                            }
                            else
                            {
                                buchungstext = "Kursgewinn " + buchungstext;

                                if (buchungstext.Length > 255)
                                {
                                    buchungstext = buchungstext.Substring(0, 255);
                                }

                                bz2.Buchungstext = buchungstext;
                            }

                            bz2.Sollkonto_Nr = this.Kontonummer;
                            bz2.Habenkonto_Nr = cPflichtkonten.Kursgewinne;
                        }
                        else
                        {
                            if (cPflichtkonten.Kursverluste == 0)
                            {
                                throw new Exception("Es wurde kein Pflichtkonto für das Verbuchen von Kursverlusten hinterlegt!");
                            }

                            if (string.IsNullOrEmpty(buchungstext))
                            {
                                bz2.Buchungstext = "Kursverlust";
                            }
                            else
                            {
                                buchungstext = "Kursverlust " + buchungstext;

                                if (buchungstext.Length > 255)
                                {
                                    buchungstext = buchungstext.Substring(0, 255);
                                }

                                bz2.Buchungstext = buchungstext;
                            }

                            bz2.Sollkonto_Nr = cPflichtkonten.Kursverluste;
                            bz2.Habenkonto_Nr = this.Kontonummer;
                        }

                        bz2.Buchungsbetrag = Math.Abs(kursdifferenz);

                        buchung.Buchungszeilen.Add(bz2);
                    }
                }

                #region Umsatzsteuer an Istversteuerer

                // For Istversteuerung each qualifying rate with non-zero Satz and Typ other than 1
                // or 3 gets a reclassification line. vst, netto and mwst are overwritten on each
                // such rate, so the history row receives the values of the last one.
                double vst = 0;
                double netto = 0;
                double mwst = 0;

                if (istversteuerung)
                {
                    foreach (cKreditoren_OP_Steuersatz steuersatz in Steuersaetze)
                    {
                        if (steuersatz.Bemessungsgrundlage != 0 && steuersatz.UStNummer != 0)
                        {
                            cUSt ust = new cUSt(ConnectionString, Provider);
                            ListDictionary lst = new ListDictionary();
                            lst.Add("Nr", steuersatz.UStNummer);
                            ust.LoadFromDB(null, lst);

                            if (ust.Satz != 0 && (ust.Typ != 1 && ust.Typ != 3))
                            {
                                int opKonto = 0;

                                // The item's underlying account is taken from KontoNr of history
                                // position 1; without it (NULL or zero) the method throws before
                                // anything is posted.
                                using (cCommand cmd = new cCommand("SELECT KontoNr FROM Kreditoren_OP_Historie WHERE OPNr=@OPNr AND [Position]=@Pos", oDB.Conn))
                                {
                                    cmd.Parameters.Add(new cParameter("@OPNr", this.Nr));
                                    cmd.Parameters.Add(new cParameter("@Pos", 1));

                                    opKonto = cHelper.VarToInt(cmd.ExecuteScalar());
                                }

                                if (opKonto == 0)
                                {
                                    throw new Exception("Es kann keine Steuerumbuchung für den Istversteuerungsmandanten erstellt werden da das dem offenen Posten zugrundeliegende Aufwandkonto nicht gefunden werden kann!");
                                }

                                int idVorsteuer = 0;

                                using (cCommand cmd = new cCommand("SELECT VSt_verbuchen_auf_Konto FROM Konten WHERE Nr=@Nr", oDB.Conn))
                                {
                                    cmd.Parameters.Add(new cParameter("@Nr", opKonto));

                                    idVorsteuer = cHelper.VarToInt(cmd.ExecuteScalar());
                                }

                                // A tax account without VSt_verbuchen_auf_Konto is skipped
                                // silently. Otherwise the tax share of the converted payment moves
                                // from that account to VorsteuerNichtFaellig. Example: payment
                                // 1200, kurs 1, Satz 20 gives 1200/120*20 = 200.00, vst -200.00
                                // and netto -1000.00.
                                if (idVorsteuer != 0)
                                {
                                    cBuchungszeile bz3 = new cBuchungszeile();
                                    bz3.oesterreich = oesterreich;
                                    bz3.Istversteuerung = istversteuerung;
                                    bz3.Belegdatum = belegdatum;
                                    bz3.Belegkreis = belegkreis;
                                    bz3.Belegnummer = belegnummer;
                                    bz3.Buchungsbetrag = cHelper.Round(((zahlbetrag / kurs) / (100 + ust.Satz)) * ust.Satz, 2);

                                    // buchungstext is replaced here, so the EA booking's fallback
                                    // text below becomes "Umbuchung VSt" plus the payment line's
                                    // text, cut to 255 characters.
                                    buchungstext = "Umbuchung VSt";

                                    if (!string.IsNullOrEmpty(buchung.Buchungszeilen[0].Buchungstext))
                                    {
                                        buchungstext = buchungstext + " " + buchung.Buchungszeilen[0].Buchungstext;
                                    }

                                    if (buchungstext.Length > 255)
                                    {
                                        buchungstext = buchungstext.Substring(0, 255);
                                    }

                                    bz3.Buchungstext = buchungstext;
                                    bz3.datenbank = oDB;
                                    bz3.Sollkonto_Nr = idVorsteuer;
                                    bz3.Habenkonto_Nr = cPflichtkonten.VorsteuerNichtFaellig;

                                    buchung.Buchungszeilen.Add(bz3);

                                    mwst = ust.Satz;
                                    vst = cHelper.Round(bz3.Buchungsbetrag * -1, 2);
                                    netto = cHelper.Round(cHelper.VarToDbl(zahlbetrag) / (1 + mwst / 100) * -1, 2);
                                }
                            }
                        }
                    }
                }

                #endregion

                string meldung = string.Empty;

                // The posting result is kept; the EA booking is attempted only on success, and the
                // failure check follows afterwards.
                bool istVerbucht = buchung.Verbuchen(true, false, ref meldung);

                // EA booking: EARSachkonto debit, item account credit for zahlbetrag + skonto +
                // kursdifferenz, with the item's own text when present. Example: 980 + 20 + 0
                // posts 1000.00. When it fails the exception is thrown after the main booking is
                // already posted.
                if (istVerbucht == true && eaMandant == true)
                {
                    if (EARSachkonto != null)
                    {
                        cBuchung ergebnisrechnung = new cBuchung(oDB);
                        
                        ergebnisrechnung.Datenbank = oDB;
                        ergebnisrechnung.EARechnung = false;
                        ergebnisrechnung.Oesterreich = oesterreich;
                        ergebnisrechnung.KeineOPVerwaltung = true;
                        ergebnisrechnung.Geaendert_Am = DateTime.Now;

                        if (stapel != 0)
                        {
                            ergebnisrechnung.Stapelbuchung = true;
                            ergebnisrechnung.Stapelnummer = stapel;
                        }

                        ergebnisrechnung.Systembenutzer = systembenutzer;
                        ergebnisrechnung.Istversteuerung = istversteuerung;
                        ergebnisrechnung.Kleinunternehmerregelung = kleinunternehmer;
                        ergebnisrechnung.Belegdatum = buchung.Belegdatum;
                        ergebnisrechnung.Buchungszeilen = new List<cBuchungszeile>();

                        cBuchungszeile earBuchung = new cBuchungszeile();
                        earBuchung.datenbank = oDB;
                        earBuchung.oesterreich = oesterreich;
                        earBuchung.Istversteuerung = istversteuerung;
                        earBuchung.KeineSteuerberechnung = kleinunternehmer;
                        earBuchung.Belegdatum = belegdatum;
                        earBuchung.Belegkreis = this.Belegkreis;
                        earBuchung.Belegnummer = this.Belegnummer;
                        earBuchung.OPNummer = this.OPNummer;

                        if (!string.IsNullOrEmpty(this.Buchungstext))
                        {
                            earBuchung.Buchungstext = Buchungstext;
                        }
                        else
                        {
                            earBuchung.Buchungstext = buchungstext;
                        }

                        earBuchung.Sollkonto_Nr = EARSachkonto;
                        earBuchung.Habenkonto_Nr = Kontonummer;
                        earBuchung.Buchungsbetrag = cHelper.Round(zahlbetrag + skonto + kursdifferenz, 2);

                        ergebnisrechnung.Buchungszeilen.Add(earBuchung);

                        string earRechnungMld = string.Empty;

                        if (ergebnisrechnung.Verbuchen(true, false, ref earRechnungMld) == false)
                        {
                            throw new Exception(earRechnungMld);
                        }
                    }
                }

                if (istVerbucht == false)
                {
                    throw new Exception("Fehler beim Erstellen der Buchung!\n\n" + meldung);
                }

                // Payment and discount are subtracted unconverted. Example: Ausstand 1000.00,
                // zahlbetrag 980, skonto 20 leaves 0.00.
                this.Ausstand = cHelper.Round(this.Ausstand - zahlbetrag - skonto, 2);

                // Record and history are written on a new connection without a transaction. The
                // history change is Ausstand minus ausstandGeladen, the balance from the last load
                // or save, not the balance before this call.
                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();

                    //first main dataset
                    base.SaveToDB(conn);

                    //second historie dataset
                    cKreditoren_OP_Historie op_historie = new cKreditoren_OP_Historie(ConnectionString, Provider)
                    {
                        OPNr = this.Nr
                    };

                    op_historie.Position = op_historie.ErmittlePosition(conn, null);
                    op_historie.Stapelbuchung = (stapel == 0) ? false : true;
                    op_historie.Buchung_Datum = cHelper.VarToDate(buchung.Belegdatum);
                    op_historie.Buchung_Nummer = cHelper.VarToInt(buchung.Nr);
                    op_historie.Aenderung_Ausstand = cHelper.Round(this.Ausstand - this.ausstandGeladen, 2);
                    op_historie.Aenderung_Datum = belegdatum;

                    if (stapel != 0)
                    {
                        op_historie.Bezeichnung = "Stapelbuchung";
                    }
                    else
                    {
                        op_historie.Bezeichnung = "Buchung";
                    }

                    // For Istversteuerung the history row also stores the underlying account of
                    // position 1, the net and tax amounts from the reclassification, the discount
                    // and the rate, and is flagged as a payment.
                    if (istversteuerung == true)
                    {
                        using (cCommand cmd = new cCommand("SELECT KontoNr FROM Kreditoren_OP_Historie WHERE OPNR=@OPNR AND [Position]=@Position", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@OPNR", this.Nr));
                            cmd.Parameters.Add(new cParameter("@Position", 1));

                            op_historie.KontoNr = cHelper.VarToInt(cmd.ExecuteScalar());
                        }

                        op_historie.Nettobetrag = netto;
                        op_historie.Steuerbetrag = vst;
                        op_historie.Skontobetrag = skonto;
                        op_historie.Umsatzsteuersatz = mwst;
                        op_historie.Zahlung = true;
                    }

                    op_historie.SaveToDB(conn);
                }

                // Subscribers receive only the discount lines, so nothing is raised when skonto
                // was zero.
                if (koreAktiv == true)
                {
                    if (skontoBuchungszeilen != null && OPAusziffernKoreInfo != null)
                    {
                        this.OPAusziffernKoreInfo(skontoBuchungszeilen, (stapel == 0) ? false : true);
                    }
                }

                if (gridcontrol != null)
                {
                    this.UpdateGridView(false, gridcontrol);
                }

                if (stapel == 0)
                {
                    cMessageBus.Instance.PostEvent(new cOnRecordsChanged("Buchungen"));
                }
                else
                {
                    cMessageBus.Instance.PostEvent(new cOnRecordsChanged("Stapelbuchungen"));
                }

                // The returned booking gives the caller access to the posted lines and booking
                // number.
                return buchung;
            }
        }

        /// <summary>
        /// Picks the discount for a settlement date. Terms come from the payment term when
        /// Zahlungszielnr is greater than zero, else from the item; the periods start at
        /// Valutadatum or Belegdatum and both limits are inclusive. Example: start 1 March, Tage1
        /// 10 at 3 %, Tage2 20 at 2 %, ausstandGeladen 1000, date 15 March falls after 11 March and
        /// by 21 March, giving 2 % and 20.00.
        /// </summary>
        public void ErmittleSkontoZuAuszifferndatum(DateTime ausziffernZum)
        {
            int tage1;
            int tage2;
            double skonto1;
            double skonto2;

            if (cHelper.VarToInt(this.Zahlungszielnr) > 0)
            {
                cZahlungsziel zahlungsziel = new cZahlungsziel(ConnectionString, Provider);
                ListDictionary lst = new ListDictionary();
                lst.Add("Nr", cHelper.VarToInt(this.Zahlungszielnr));
                zahlungsziel.LoadFromDB(null, lst);

                tage1 = zahlungsziel.Tage1;
                tage2 = zahlungsziel.Tage2;
                skonto1 = zahlungsziel.Skonto1;
                skonto2 = zahlungsziel.Skonto2;
            }
            else
            {
                tage1 = this.Tage1;
                tage2 = this.Tage2;
                skonto1 = this.Skonto1;
                skonto2 = this.Skonto2;
            }

            DateTime valutadatum = (this.Valutadatum == null) ? this.Belegdatum : this.Valutadatum.Value;
            DateTime datum1 = valutadatum.AddDays(tage1);
            DateTime datum2 = valutadatum.AddDays(tage2);

            // Before the start date and after the second period both the percentage and the amount
            // are zero.
            if (ausziffernZum < valutadatum)
            {
                this._skontobetragZuDatum = 0;
                this._skontoInProzentZuDatum = 0;
            }
            else if (ausziffernZum <= datum1)
            {
                this._skontoInProzentZuDatum = skonto1;

                //Skonto berechnen
                this._skontobetragZuDatum = cHelper.Round(this.ausstandGeladen / 100 * skonto1, 2);
            }
            else if (ausziffernZum <= datum2)
            {
                this._skontoInProzentZuDatum = skonto2;

                //Skonto berechnen
                this._skontobetragZuDatum = cHelper.Round(this.ausstandGeladen / 100 * skonto2, 2);
            }
            else
            {
                this._skontobetragZuDatum = 0;
                this._skontoInProzentZuDatum = 0;
            }
        }

        /// <summary>
        /// Raised by Ausbuchen and Ausziffern when koreAktiv is set, with the booking lines to pass
        /// on and whether a batch booking was used.
        /// </summary>
        public delegate void OPAusziffernKoreInfoDelegate(List<cBuchungszeile> buchungszeilen, bool stapel);

        public event OPAusziffernKoreInfoDelegate OPAusziffernKoreInfo;

        /// <summary>
        /// Merges verrechnenMitOP into this item: books an exchange difference when this is a
        /// foreign-currency item whose rate differs from the other's, folds the other's tax bases
        /// into this list, adds its balance here, writes a "verrechnet" history row on both items
        /// and sets the other's stored balance to zero. The database updates and history rows use
        /// the caller's conn and trans.
        /// </summary>
        public void Verrechnen(cConnection conn, DbTransaction trans, DateTime perDatum, cKreditoren_OP verrechnenMitOP, string systembenutzer,
            int? pflichtkontoKursgewinn, int? pflichtkontoKursverlust, int? wirtschafsjahr, int mandant)
        {
            if (this.FremdwaehrungsOP == true && cHelper.Round(cHelper.VarToDbl(this.Kurs) - cHelper.VarToDbl(verrechnenMitOP.Kurs), 2) != 0)
            {
                // Example: other Ausstand -110, other Kurs 1.1, this Kurs 1.0 give -100 - (-110) =
                // 10, a gain; a negative result is a loss and a result that rounds to zero books
                // nothing.
                double differenz = cHelper.Round((verrechnenMitOP.Ausstand / cHelper.VarToDbl(verrechnenMitOP.Kurs)) - (verrechnenMitOP.Ausstand / cHelper.VarToDbl(this.Kurs)), 2);

                if (differenz != 0)
                {
                    try
                    {
                        // The exchange booking is posted on its own connection, not on conn/trans,
                        // so it is posted independently of the caller's transaction. Any error is
                        // rethrown with a prefix and the inner message only.
                        using (SMSDatenbank oDB = new SMSDatenbank())
                        {
                            oDB.Conn = new cConnection(Provider, ConnectionString);
                            oDB.Connectionstring = ConnectionString;
                            oDB.Conn.Open();

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                oDB.Wirtschaftsjahr = wirtschafsjahr;
                                oDB.Mandant = mandant;
                            }

                            string sql = "SELECT Nettomethode FROM Einstellungen";

                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                sql = sql + " WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                            }

                            using (cCommand cmd = new cCommand(sql, oDB.Conn))
                            {
                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                                    cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschafsjahr));
                                }

                                oDB.Nettomethode = cHelper.VarToBool(cmd.ExecuteScalar());
                            }

                            cBuchung buchung = new cBuchung(oDB);
                            buchung.Belegdatum = perDatum;
                            buchung.Systembenutzer = systembenutzer;
                            buchung.KeineOPVerwaltung = true;

                            // Gain: item account debit, gain account credit; loss: loss account
                            // debit, item account credit. The absolute difference is booked, and a
                            // missing required account aborts the merge before anything else
                            // changes.
                            if (differenz > 0)
                            {
                                if (cHelper.VarToInt(pflichtkontoKursgewinn) == 0)
                                {
                                    throw new Exception("Das Verrechnen der offenen Posten führt zu einem Kursgewinn, es wurde kein Pflichtkonto Kursgewinne festgelegt");
                                }

                                buchung.Buchungszeilen = new List<cBuchungszeile>();

                                cBuchungszeile bz = new cBuchungszeile();
                                bz.datenbank = oDB;
                                bz.Belegdatum = perDatum;
                                bz.Belegkreis = this.Belegkreis;
                                bz.Belegnummer = this.Belegnummer;
                                bz.OPNummer = this.OPNummer;
                                bz.Buchungstext = "OP Verrechnen Kursgewinn zu OP-Nummer " + this.OPNummer;
                                bz.Sollkonto_Nr = this.Kontonummer;
                                bz.Habenkonto_Nr = pflichtkontoKursgewinn;
                                bz.Buchungsbetrag = Math.Abs(differenz);

                                buchung.Buchungszeilen.Add(bz);

                                string meldung = string.Empty;

                                if (buchung.Verbuchen(true, false, ref meldung) == false)
                                {
                                    throw new Exception("Der Vorgang wurde abgebrochen, Fehler beim Erstellen der Kursgewinnbuchung - " + meldung);
                                }

                                cMessageBus.Instance.PostEvent(new cOnRecordsChanged("Buchungen"));
                            }
                            else
                            {
                                if (cHelper.VarToInt(pflichtkontoKursverlust) == 0)
                                {
                                    throw new Exception("Das Verrechnen der offenen Posten führt zu einem Kursverlust, es wurde kein Pflichtkonto Kursverluste festgelegt");
                                }

                                buchung.Belegdatum = perDatum;
                                buchung.Buchungszeilen = new List<cBuchungszeile>();

                                cBuchungszeile bz = new cBuchungszeile();
                                bz.datenbank = oDB;
                                bz.Belegdatum = perDatum;
                                bz.Belegkreis = this.Belegkreis;
                                bz.Belegnummer = this.Belegnummer;
                                bz.OPNummer = this.OPNummer;
                                bz.Buchungstext = "OP Verrechnen Kursverlust zu OP-Nummer " + this.OPNummer;
                                bz.Sollkonto_Nr = pflichtkontoKursverlust;
                                bz.Habenkonto_Nr = this.Kontonummer;
                                bz.Buchungsbetrag = Math.Abs(differenz);

                                buchung.Buchungszeilen.Add(bz);

                                string meldung = string.Empty;

                                if (buchung.Verbuchen(true, false, ref meldung) == false)
                                {
                                    throw new Exception("Der Vorgang wurde abgebrochen, Fehler beim Erstellen der Kursverlustbuchung - " + meldung);
                                }

                                cMessageBus.Instance.PostEvent(new cOnRecordsChanged("Buchungen"));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Fehler beim Erstellen der Kursgewinn-/verlust Buchung beim Verrechnen - " + ex.Message);
                    }
                }
            }

            // Tax rows are matched by their own Nr. Example: this {7: 1000} and other {7: -200, 9:
            // 50} give {7: 800, 9: 50}; unmatched rows are added as the same objects. Only the
            // in-memory list changes here; SaveToDB is what rewrites Kreditoren_OP_Steuersaetze.
            foreach (cKreditoren_OP_Steuersatz verrechnenMitSteuersatz in verrechnenMitOP.Steuersaetze)
            {
                cKreditoren_OP_Steuersatz vorhandenerSteuersatz = this.Steuersaetze.Find(
                    delegate (cKreditoren_OP_Steuersatz x)
                    {
                        return x.Nr == verrechnenMitSteuersatz.Nr;
                    });

                if (vorhandenerSteuersatz == null)
                {
                    this.Steuersaetze.Add(verrechnenMitSteuersatz);
                }
                else
                {
                    vorhandenerSteuersatz.Bemessungsgrundlage = cHelper.Round(vorhandenerSteuersatz.Bemessungsgrundlage + verrechnenMitSteuersatz.Bemessungsgrundlage, 2);
                }
            }

            // Example: Ausstand 1000.00 plus the other's -300.00 gives 700.00.
            this.Ausstand = cHelper.Round(this.Ausstand + verrechnenMitOP.Ausstand, 2);

            cKreditoren_OP_Historie op_historie = new cKreditoren_OP_Historie(this.ConnectionString, this.Provider)
            {
                OPNr = this.Nr
            };

            op_historie.Position = op_historie.ErmittlePosition(conn, trans);
            op_historie.Aenderung_Ausstand = verrechnenMitOP.Ausstand;
            op_historie.Aenderung_Datum = perDatum;
            op_historie.Bezeichnung = "verrechnet";

            // The history row is also appended to the in-memory list so Historie matches the
            // database without reloading.
            this.Historie.Add(op_historie);
            op_historie.SaveToDB(conn, trans);

            this.Geaendert_am = DateTime.Now;
            this.Geaendert_von = systembenutzer;

            // Only balance and change fields are updated directly, so other columns of this item
            // keep their stored values.
            using (cCommand cmd = new cCommand("UPDATE " + this.Tabellenname + " SET Ausstand=@Ausstand, geaendert_am = @GeaendertAm, geaendert_von=@GeaendertVon "
                + "WHERE Nr=@Nr", conn, trans))
            {
                cmd.Parameters.Add(new cParameter("@Ausstand", this.Ausstand));
                cmd.Parameters.Add(new cParameter("@GeaendertAm", cHelper.DateOLEDBCompliant(DateTime.Now), cParameter.enDataType.DateTime));
                cmd.Parameters.Add(new cParameter("@GeaendertVon", systembenutzer));
                cmd.Parameters.Add(new cParameter("@Nr", this.Nr));

                cmd.ExecuteNonQuery();
            }

            // The other item gets the opposite change, so the two history rows sum to zero.
            op_historie = new cKreditoren_OP_Historie(this.ConnectionString, this.Provider)
            {
                OPNr = verrechnenMitOP.Nr
            };

            op_historie.Position = op_historie.ErmittlePosition(conn, trans);
            op_historie.Aenderung_Ausstand = cHelper.Round(verrechnenMitOP.Ausstand * -1, 2);
            op_historie.Aenderung_Datum = perDatum;
            op_historie.Bezeichnung = "verrechnet";

            op_historie.SaveToDB(conn, trans);

            // The other item's stored balance becomes zero; the verrechnenMitOP object itself
            // keeps its old Ausstand in memory.
            using (cCommand cmd = new cCommand("UPDATE " + Tabellenname + " SET Ausstand=@Ausstand, geaendert_am = @GeaendertAm, geaendert_von=@GeaendertVon "
                + "WHERE Nr=@Nr", conn, trans))
            {
                cmd.Parameters.Add(new cParameter("@Ausstand", 0));
                cmd.Parameters.Add(new cParameter("@GeaendertAm", cHelper.DateOLEDBCompliant(DateTime.Now), cParameter.enDataType.DateTime));
                cmd.Parameters.Add(new cParameter("@GeaendertVon", systembenutzer));
                cmd.Parameters.Add(new cParameter("@Nr", verrechnenMitOP.Nr));

                cmd.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
