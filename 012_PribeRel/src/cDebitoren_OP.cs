/*
 * Models one open item (OP) of a debtor account: its row in Debitoren_OP, its tax-base rows in
 * Debitoren_OP_Steuersaetze and its change log in Debitoren_OP_Historie. LoadFromDB fills the
 * object and takes snapshots of Ausstand and Kontonummer, and later saves, settlements and the
 * skonto calculation measure against these snapshots. Ausbuchen and Ausziffern build a cBuchung
 * from booking lines and post it with Verbuchen. They then lower Ausstand, write the row, append a
 * history entry and notify the grid, the message bus and OPAusziffernKoreInfo subscribers.
 * Verrechnen folds a second item into this one inside the caller's transaction, and tableViewData
 * feeds the list grid with payment-term dates computed per row.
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
    /// The database-backed open item. Properties marked IsFeld mirror columns of Debitoren_OP.
    /// Properties without IsFeld exist only for the grid or for the methods below.
    /// </summary>
    public class cDebitoren_OP : cDatabaseObject
    {
        /// <summary>
        /// Subscribers receive booking lines together with a flag that is true when the booking
        /// went into a batch, that is, when the stapel argument was not zero.
        /// </summary>
        public delegate void OPAusziffernKoreInfoDelegate(List<cBuchungszeile> buchungszeilen, bool stapel);
        /// <summary>
        /// Raised only when the koreAktiv argument is true. Ausbuchen passes the posted lines of
        /// type ZEILENTYP_Buchung. Ausziffern passes only its skonto lines, and only if skonto
        /// lines were built.
        /// </summary>
        public event OPAusziffernKoreInfoDelegate OPAusziffernKoreInfo;

        /// <summary>
        /// Assigned to ObjectGUID in the constructor.
        /// </summary>
        private const string objectGUID = "{408BE581-1A59-4EDB-A782-6A134D1A8F3F}";
        /// <summary>
        /// The value of Ausstand as LoadFromDB read it; only LoadFromDB assigns it. SaveToDB
        /// compares against it to decide whether to log a manual change.
        /// ErmittleSkontoZuAuszifferndatum computes the skonto amount from it. Ausziffern logs its
        /// history change relative to it, not relative to the value before the call.
        /// </summary>
        private double ausstandGeladen;
        /// <summary>
        /// Written only by ErmittleSkontoZuAuszifferndatum. It stays 0 until that method runs and
        /// is not recomputed when Ausstand changes.
        /// </summary>
        private double _skontobetragZuDatum;
        public double SkontobetragZuDatum { get { return _skontobetragZuDatum; } }
        /// <summary>
        /// Written together with _skontobetragZuDatum. It holds the chosen percentage, Skonto1 or
        /// Skonto2, or 0 outside both skonto windows.
        /// </summary>
        private double _skontoInProzentZuDatum;
        public double SkontoInProzentZuDatum { get { return _skontoInProzentZuDatum; } }

        /// <summary>
        /// Primary key and the grid's ValueMember. Steuersaetze rows store this number in their
        /// OPNummer column, and history rows store it in OPNr.
        /// </summary>
        [IsFeld(true), IsPrimaryKey(true), DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1), DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }
        [IsFeld(true)]
        public int? NrVorjahr { get; set; }
        [IsFeld(true)]
        public int? MaxPosVorjahr { get; set; }
        [IsFeld(true)]
        public int Kontonummer { get; set; }
        /// <summary>
        /// When greater than 0, both tableViewData and ErmittleSkontoZuAuszifferndatum take the
        /// term days and percentages from the Zahlungsziele record instead of Tage1, Skonto1,
        /// Tage2, Skonto2 and TageNetto on this item.
        /// </summary>
        [IsFeld(true)]
        public int? Zahlungszielnr { get; set; }
        /// <summary>
        /// LoadFromDB marks the item as foreign currency when this is greater than 0. Ausziffern
        /// books an exchange difference whenever it is not 0.
        /// </summary>
        [IsFeld(true)]
        public short? Waehrungennr { get; set; }
        [IsFeld(true), DisplayInGrid(Columnname = "Belegdatum", ColumnCaption = "Belegdatum", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Descending), DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Belegdatum { get; set; }
        [IsFeld(true), DisplayInGrid(Columnname = "Belegkreis", ColumnCaption = "Belegkreis", Visible = true, VisibleIndex = 1)]
        public string Belegkreis { get; set; }
        [IsFeld(true), DisplayInGrid(Columnname = "Belegnummer", ColumnCaption = "Belegnummer", Visible = true, VisibleIndex = 2)]
        public string Belegnummer { get; set; }
        [IsFeld(true), DisplayInDropdown(Columnname = "OPNummer", ColumnCaption = "OP-Nummer", Visible = true, VisibleIndex = 4), DisplayInGrid(Columnname = "OPNummer", ColumnCaption = "OP-Nummer", Visible = false, VisibleIndex = -1)]
        public string OPNummer { get; set; }
        [IsFeld(true), DisplayInGrid(Columnname = "Buchungstext", ColumnCaption = "Buchungstext", Visible = false, VisibleIndex = -1)]
        public string Buchungstext { get; set; }
        [IsFeld(true), DisplayInGrid(Columnname = "Sollbetrag", ColumnCaption = "Sollbetrag", Visible = false, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2, VisibleIndex = -1)]
        public double Sollbetrag { get; set; }
        [IsFeld(true), DisplayInGrid(Columnname = "Habenbetrag", ColumnCaption = "Habenbetrag", Visible = false, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2, VisibleIndex = -1)]
        public double Habenbetrag { get; set; }
        /// <summary>
        /// The remaining open amount. The grid lists rows where it is not 0, or rows where it is 0
        /// when HistorieAnsicht is set. Ausbuchen and Ausziffern lower it, Verrechnen adds the
        /// other item's amount to it, and DeleteFromDB sets the stored column to 0.
        /// </summary>
        [IsFeld(true), DisplayInDropdown(Columnname = "Ausstand", ColumnCaption = "Ausstand", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2), DisplayInGrid(Columnname = "Ausstand", ColumnCaption = "Ausstand", Visible = true, VisibleIndex = 9, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Ausstand { get; set; }

        /// <summary>
        /// Exchange rate of the item. The exchange calculations in Ausziffern and Verrechnen divide
        /// by it, so a foreign-currency item needs a non-zero value. Booking lines receive it only
        /// when FremdwaehrungsOP is true.
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "Kurs", ColumnCaption = "Kurs", Visible = false, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 6, VisibleIndex = -1)]
        public double? Kurs { get; set; }
        /// <summary>
        /// No IsFeld attribute. LoadFromDB derives it from Waehrungennr. It decides whether booking
        /// lines in Ausbuchen and Ausziffern carry a Kurs, and whether Verrechnen checks for an
        /// exchange gain or loss.
        /// </summary>
        public bool FremdwaehrungsOP { get; set; }

        /// <summary>
        /// Tage1 through TageNetto are the item's own terms. They count only when Zahlungszielnr is
        /// not greater than 0, and the day counts are added to the Valutadatum, or to the
        /// Belegdatum when there is no Valutadatum.
        /// </summary>
        [IsFeld(true), DisplayInGrid(Columnname = "Tage1", ColumnCaption = "Tage 1", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0)]
        public int Tage1 { get; set; }
        [IsFeld(true), DisplayInGrid(Columnname = "Skonto1", ColumnCaption = "Skonto 1", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Skonto1 { get; set; }
        [IsFeld(true), DisplayInGrid(Columnname = "Tage2", ColumnCaption = "Tage 2", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0)]
        public int Tage2 { get; set; }
        [IsFeld(true), DisplayInGrid(Columnname = "Skonto2", ColumnCaption = "Skonto 2", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Skonto2 { get; set; }
        [IsFeld(true), DisplayInGrid(Columnname = "TageNetto", ColumnCaption = "Tage Netto", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0)]
        public int TageNetto { get; set; }

        [IsFeld(true), DisplayInGrid(Columnname = "Mahnstufe", ColumnCaption = "Mahnstufe", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 0, Visible = true, VisibleIndex = 11)]
        public short Mahnstufe { get; set; }
        [IsFeld(true), DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime? Zuletzt_gemahnt { get; set; }
        [IsFeld(true), DisplayInGrid(Columnname = "Zahlungssperre", ColumnCaption = "Zahlungssperre", Visible = false, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean, VisibleIndex = -1)]
        public bool Zahlungssperre { get; set; }
        [IsFeld(true), DisplayInGrid(Columnname = "OPMahnsperre", ColumnCaption = "Mahnsperre", Visible = false, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean, VisibleIndex = -1)]
        public bool OPMahnsperre { get; set; }
        [IsFeld(true)]
        public bool Ausgeziffert { get; set; }
        /// <summary>
        /// The grid query fixes StapelOP to false, so batch items never appear there. SaveToDB
        /// copies the flag into the history entries it writes.
        /// </summary>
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

        /// <summary>
        /// Credit account of the extra booking that Ausziffern posts for an eaMandant. When it is
        /// null, that booking is skipped. UpdateDatabaseObject adds this column to older tables.
        /// </summary>
        [IsFeld(true)]
        public int? EARSachkonto { get; set; }

        [IsFeld(true), DisplayInGrid(Columnname = "Faelligkeit", ColumnCaption = "Fälligkeit", Visible = true, VisibleIndex = 10, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date), DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime? Faelligkeit { get; set; }
        [IsFeld(true), DisplayInGrid(ColumnCaption = "geändert am", Columnname = "geaendert_am", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime, Visible = true, VisibleIndex = 12), DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }
        [IsFeld(true), DisplayInGrid(ColumnCaption = "geändert von", Columnname = "geaendert_von", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 13)]
        public string Geaendert_von { get; set; }

        [IsFeld(true)]
        public bool Anzahlung { get; set; }

        [IsFeld(true), DisplayInGrid(Columnname = "Valutadatum", ColumnCaption = "Valutadatum", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date), DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime? Valutadatum { get; set; }
        [IsFeld(true)]
        public bool Sammelueberweisung { get; set; }
        [IsFeld(true), DisplayInGrid(Columnname = "Anmerkung", ColumnCaption = "Anmerkung (OP)", Visible = false, VisibleIndex = -1)]
        public string Anmerkung { get; set; }

        [IsFeld(true)]
        public bool Inkassobuero { get; set; }

        /// <summary>
        /// Tax bases of the item. LoadFromDB appends to this list, SaveToDB rewrites all of its
        /// rows, and Verrechnen merges the other item's list into it. Ausbuchen and Ausziffern use
        /// it to split skonto and to decide on the tax transfer.
        /// </summary>
        public List<cDebitoren_OP_Steuersatz> Steuersaetze { get; set; }
        /// <summary>
        /// LoadFromDB fills this list in Position order and Verrechnen appends its own entry. The
        /// other methods write history rows directly to the database and do not add them here.
        /// </summary>
        public List<cDebitoren_OP_Historie> Historie { get; set; }

        [IsFeld(true), DisplayInGrid(Columnname = "SEPA", ColumnCaption = "SEPA Einzug erstellt", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool SEPA { get; set; }

        /// <summary>
        /// A column only on the SQLServer provider; the Access table has no Mandant column. On
        /// SQLServer, tableViewData filters every grid query by this value.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        /// <summary>
        /// This property and the following ones carry no IsFeld attribute. They match the column
        /// names that tableViewData produces from the Konten, Zahlungsziele and Waehrungen joins
        /// and from its computed columns.
        /// </summary>
        [DisplayInDropdown(Columnname = "KontoKontonummer", ColumnCaption = "Kontonummer", Visible = true, VisibleIndex = 1), DisplayInGrid(Columnname = "KontoKontonummer", ColumnCaption = "Kontonummer", Visible = true, VisibleIndex = 4)]
        public string KontoKontonummer { get; set; }
        [DisplayInDropdown(Columnname = "Firmenname", ColumnCaption = "Firmenname", Visible = true, VisibleIndex = 2), DisplayInGrid(Columnname = "Firmenname", ColumnCaption = "Firmenname", Visible = true, VisibleIndex = 5)]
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

        [DisplayInGrid(Columnname = "AnmerkungDebitor", ColumnCaption = "Anmerkung (Debitor)", Visible = false, VisibleIndex = -1)]
        public string AnmerkungDebitor { get; set; }

        /// <summary>
        /// Matches the grid column that tableViewData computes per row as the value date plus
        /// Tage1. DatumZZ2 is computed the same way with Tage2.
        /// </summary>
        [DisplayInGrid(Columnname = "DatumZZ1", ColumnCaption = "Datum ZZ 1", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime DatumZZ1 { get; set; }

        [DisplayInGrid(Columnname = "DatumZZ2", ColumnCaption = "Datum ZZ 2", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime DatumZZ2 { get; set; }

        [DisplayInGrid(Columnname = "WaehrungISOCode", ColumnCaption = "Währung", Visible = false, VisibleIndex = -1)]
        public string WaehrungISOCode { get; set; }

        /// <summary>
        /// Matches the grid column that is 'ja' when the item has a history row named 'manuell' or
        /// 'gelöscht', and 'nein' otherwise.
        /// </summary>
        [DisplayInGrid(Columnname = "ManuellerOderGeloeschterOP", ColumnCaption = "manueller oder gelöschter OP", Visible = false, VisibleIndex = -1)]
        public string ManuellerOderGeloeschterOP { get; set; }

        /// <summary>
        /// Bound to the grid column EinzugDebitor, which tableViewData fills with a boolean derived
        /// from Konten.Einzug.
        /// </summary>
        [DisplayInGrid(Columnname = "EinzugDebitor", ColumnCaption = "Einzug", Visible = false, VisibleIndex = -1)]
        public bool Einzug { get; set; }

        /// <summary>
        /// The Kontonummer seen at load. SaveToDB sets it again after a successful commit, so
        /// callers can compare it with Kontonummer to detect a change of account.
        /// </summary>
        public int KontoGeladen { get; set; }
        public bool Istversteuerung { get; set; }
        /// <summary>
        /// Must be set before DeleteFromDB, which throws when it is null. It becomes the date of
        /// the 'gelöscht' history entry.
        /// </summary>
        public DateTime? LoeschDatum { get; set; }
        /// <summary>
        /// Switches tableViewData from open items (Ausstand not 0) to settled items (Ausstand 0).
        /// </summary>
        public bool HistorieAnsicht { get; set; }

        /// <summary>
        /// Stores the connection data, table name and the dialog texts used by the base class. It
        /// also creates empty lists, so the loops in ValidateObject, SaveToDB and the booking
        /// methods never meet a null list.
        /// </summary>
        public cDebitoren_OP(string connectionstring, cConnection.enProvider provider)
            : base()
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            this.Tabellenname = "Debitoren_OP";
            this.ObjectGUID = objectGUID;
            this.NeuSpeichernText = "Soll der neue Debitoren-OP gespeichert werden?";
            this.AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Debitoren-OP gespeichert werden?";
            this.NeuFormText = "Debitoren-OP neu";
            this.BearbeitenFormText = "Debitoren-OP bearbeiten";
            this.LoeschenFrageText = "Debitoren-OP löschen?";
            this.LoeschenFrageTextMehrfach = "Markierte Debitoren-OP's löschen?";
            this.DisplayMember = "OPNummer";
            this.ValueMember = "Nr";
            // LoadFromDB appends to these lists without clearing them, so they must start empty
            // here.
            this.Steuersaetze = new List<cDebitoren_OP_Steuersatz>();
            this.Historie = new List<cDebitoren_OP_Historie>();
        }

        /// <summary>
        /// Result codes of ValidateObject.
        /// </summary>
        public enum enValidation
        {
            OK,
            ValutadatumKleinerBelegdatum,
            KeineKontonummer,
            KeinBelegkreis,
            KeineBelegnummer,
            KeineOPNummer,
            OffenerPostenMitBetragNull,
            UngueltigeBemessungsgrundlageSteuersatz,
            UngueltigerSteuersatz,
            EAMandantErtragskonto,
            KontonummerVeraendert
        }
        /// <summary>
        /// Returns the first rule that fails, in this order: account, value date, Belegkreis,
        /// Belegnummer, amount, tax bases. For example, an item with Kontonummer 0 returns
        /// KeineKontonummer even if every other field is also empty.
        /// </summary>
        public override object ValidateObject()
        {
            if (Kontonummer == 0)
                return enValidation.KeineKontonummer;
            else
            {
                // A value date on or after the Belegdatum passes. A value date one day before the
                // Belegdatum fails. Without a value date, this check is skipped.
                if ((Valutadatum.HasValue) &&
                    (cHelper.VarToDate(Valutadatum) < Belegdatum))
                    return enValidation.ValutadatumKleinerBelegdatum;
                if (String.IsNullOrEmpty(Belegkreis))
                    return enValidation.KeinBelegkreis;
                if (String.IsNullOrEmpty(Belegnummer))
                    return enValidation.KeineBelegnummer;
                // Passes as long as either side is non-zero, so an item with only a Habenbetrag is
                // valid.
                if ((Sollbetrag == 0) && (Habenbetrag == 0))
                    return enValidation.OffenerPostenMitBetragNull;

                // Each tax base row needs a non-zero base and a tax number. The first row that
                // fails decides the result. An empty list passes.
                foreach (cDebitoren_OP_Steuersatz d in Steuersaetze)
                {
                    if (d.Bemessungsgrundlage == 0)
                        return enValidation.UngueltigeBemessungsgrundlageSteuersatz;
                    if (d.UStNummer == 0)
                        return enValidation.UngueltigerSteuersatz;
                }
                return enValidation.OK;
            }
        }

        /// <summary>
        /// Schema upgrade hook. Only version 2004 has work to do: it adds the EARSachkonto column
        /// if the column is not present yet. It returns true for every version.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            if (version == 2004)
            {
                if (!cHelper.ColumnExist(this.Tabellenname, "EARSachkonto", conn, trans))
                {
                    string sql = String.Empty;
                    // The column type differs per provider: LONG and ADD COLUMN for Access, int
                    // and plain ADD for the others.
                    if (Provider == cConnection.enProvider.Access)
                        sql = "ALTER TABLE " + this.Tabellenname + " ADD COLUMN EARSachkonto LONG";
                    else
                        sql = "ALTER TABLE " + this.Tabellenname + " ADD EARSachkonto int";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Creates the three tables of an open item in one transaction. If any statement throws,
        /// the transaction is rolled back and the exception is wrapped with the same message.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            DbTransaction transaction = conn.BeginTransaction();
            try
            {
                string sql = String.Empty;
                // The Access schema has no Mandant column and declares its bit columns NOT NULL.
                // The other branch adds Mandant as a required column.
                if (this.Provider == cConnection.enProvider.Access)
                    sql = "CREATE TABLE [Debitoren_OP] ([Nr] Long PRIMARY KEY" + //0
                    ", [NrVorjahr] Long" + //1
                    ", [MaxPosVorjahr] Long" + //2
                    ", [Kontonummer] Long" + //3
                    ", [Zahlungszielnr] Long" + //4
                    ", [Waehrungennr] Short" + //5
                    ", [Belegdatum] DateTime" + //6
                    ", [Belegkreis] VarChar(5)" + //7
                    ", [Belegnummer] VarChar(20)" + //8
                    ", [OPNummer] VarChar(20)" + //9
                    ", [Buchungstext] VarChar(255)" + //10
                    ", [Sollbetrag] Double" + //11
                    ", [Habenbetrag] Double" + //12
                    ", [Ausstand] Double" + //13
                    ", [Kurs] Double" + //14
                    ", [Tage1] Long" + //15
                    ", [Skonto1] Double" + //16
                    ", [Tage2] Long" + //17
                    ", [Skonto2] Double" + //18
                    ", [TageNetto] Long" + //19
                    ", [Mahnstufe] Short" + //20
                    ", [zuletzt_gemahnt] DateTime" + //21
                    ", [Zahlungssperre] Bit NOT NULL" + //22
                    ", [OPMahnsperre] Bit NOT NULL" + //23
                    ", [ausgeziffert] Bit NOT NULL" + //24
                    ", [StapelOP] Bit NOT NULL" + //25
                    ", [Z_Belegdatum] DateTime" + //26
                    ", [Z_Belegnummer] VarChar(10)" + //27
                    ", [Z_Buchungstext] VarChar(255)" + //28
                    ", [Z_Betrag] Double" + //29
                    ", [Z_Skonto] Double" + //30
                    ", [Z_Kurs] Double" + //31
                    ", [Z_KassaBankNr] Long" + //32
                    ", [Z_OPNummer] VarChar(10)" + //33
                    ", [Z_Belegkreis] VarChar(5)" + //34
                    ", [Z_in_Stapel_buchen] Bit NOT NULL" + //35
                    ", [Z_StapelNr] Long" + //36
                    ", [Faelligkeit] DateTime" + //37
                    ", [geaendert_am] DateTime" + //38
                    ", [geaendert_von] VarChar(35)" + //39
                    ", [Anzahlung] Bit NOT NULL" + //40
                    ", [Valutadatum] DateTime" + //41
                    ", [Sammelueberweisung] Bit NOT NULL" + //42
                    ", [Anmerkung] VarChar(255)" + //43
                    ", [Inkassobuero] Bit NOT NULL" +
                    ", [SEPA] Bit NOT NULL" + //45
                    ", [EARSachkonto] Long)"; //46
                else
                    sql = "CREATE TABLE [Debitoren_OP] ([Nr] int PRIMARY KEY" + //0
                    ", [NrVorjahr] int" + //1
                    ", [MaxPosVorjahr] int" + //2
                    ", [Kontonummer] int" + //3
                    ", [Zahlungszielnr] int" + //4
                    ", [Waehrungennr] smallint" + //5
                    ", [Belegdatum] DateTime" + //6
                    ", [Belegkreis] nvarchar(5)" + //7
                    ", [Belegnummer] nvarchar(20)" + //8
                    ", [OPNummer] nvarchar(20)" + //9
                    ", [Buchungstext] nvarchar(255)" + //10
                    ", [Sollbetrag] float" + //11
                    ", [Habenbetrag] float" + //12
                    ", [Ausstand] float" + //13
                    ", [Kurs] float" + //14
                    ", [Tage1] int" + //15
                    ", [Skonto1] float" + //16
                    ", [Tage2] int" + //17
                    ", [Skonto2] float" + //18
                    ", [TageNetto] int" + //19
                    ", [Mahnstufe] smallint" + //20
                    ", [zuletzt_gemahnt] DateTime" + //21
                    ", [Zahlungssperre] Bit" + //22
                    ", [OPMahnsperre] Bit" + //23
                    ", [ausgeziffert] Bit" + //24
                    ", [StapelOP] Bit NOT NULL" + //25
                    ", [Z_Belegdatum] DateTime" + //26
                    ", [Z_Belegnummer] nvarchar(10)" + //27
                    ", [Z_Buchungstext] nvarchar(255)" + //28
                    ", [Z_Betrag] float" + //29
                    ", [Z_Skonto] float" + //30
                    ", [Z_Kurs] float" + //31
                    ", [Z_KassaBankNr] int" + //32
                    ", [Z_OPNummer] nvarchar(10)" + //33
                    ", [Z_Belegkreis] nvarchar(5)" + //34
                    ", [Z_in_Stapel_buchen] Bit" + //35
                    ", [Z_StapelNr] int" + //36
                    ", [Faelligkeit] DateTime" + //37
                    ", [geaendert_am] DateTime" + //38
                    ", [geaendert_von] nvarchar(35)" + //39
                    ", [Anzahlung] Bit" + //40
                    ", [Valutadatum] DateTime" + //41
                    ", [Sammelueberweisung] Bit" + //42
                    ", [Anmerkung] nvarchar(255)" + //43
                    ", [Inkassobuero] Bit" + //44
                    ", [SEPA] Bit" + //45
                    ", [EARSachkonto] int" +
                    ", [Mandant] int NOT NULL)";
                using (cCommand cmd = new cCommand(sql, conn, transaction))
                {
                    cmd.ExecuteNonQuery();
                }

                // One log row per change of an item, keyed by item number and a running position.
                // On SQLServer the composite primary key is declared inline.
                if (this.Provider == cConnection.enProvider.Access)
                    sql = "CREATE TABLE [Debitoren_OP_Historie] ([OPNr] Long" + 
                    ", [Position] Long" +
                    ",[Stapelbuchung] Bit NOT NULL" +
                    ", [Buchung_Nummer] Long" + 
                    ", [Buchung_Datum] DateTime" + 
                    ", [Aenderung_Ausstand] Double" + 
                    ", [Aenderung_Datum] DateTime" + 
                    ", [Bezeichnung] VarChar(250)" + 
                    ", [KontoNr] Long" + 
                    ", [Nettobetrag] Double" + 
                    ", [Steuerbetrag] Double" + 
                    ", [Skontobetrag] Double" + 
                    ", [Umsatzsteuersatz] Double"+
                    ", [Zahlung] Bit NOT NULL)";
                else
                    sql = "CREATE TABLE [Debitoren_OP_Historie] ([OPNr] int" + //0
                    ", [Position] int" + //1
                    ",[Stapelbuchung] Bit NOT NULL" +
                    ", [Buchung_Nummer] int" + //3
                    ", [Buchung_Datum] DateTime" + //4
                    ", [Aenderung_Ausstand] float" + //5
                    ", [Aenderung_Datum] DateTime" + //6
                    ", [Bezeichnung] nvarchar(250)" + //7
                    ", [KontoNr] int" + //8
                    ", [Nettobetrag] float" + //9
                    ", [Steuerbetrag] float" + //10
                    ", [Skontobetrag] float" + //11
                    ", [Umsatzsteuersatz] float"+
                    ", [Zahlung] Bit" + //13
                    " CONSTRAINT [pk_Debitoren_OP_Historie] PRIMARY KEY ([OPNr], [Position]))";
                using (cCommand cmd = new cCommand(sql, conn, transaction))
                {
                    cmd.ExecuteNonQuery();
                }

                // On Access, the same composite key is created as a separate unique index marked
                // as primary.
                if (this.Provider == cConnection.enProvider.Access)
                {
                    sql = "CREATE UNIQUE INDEX PrimaryKey ON Debitoren_OP_Historie (OPNr, [Position]) WITH PRIMARY";
                    using (cCommand cmd = new cCommand(sql, conn, transaction))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }

                // The OPNummer column here holds the item's numeric Nr, not its text OPNummer.
                // LoadFromDB and SaveToDB both query this table by Nr.
                if (this.Provider == cConnection.enProvider.Access)
                    sql = "CREATE TABLE [Debitoren_OP_Steuersaetze] ([Nr] Long PRIMARY KEY" + //0
                    ", [OPNummer] Long" + "" + //1
                    ", [UStNummer] Long" + //2
                    ", [Bemessungsgrundlage] Double)"; //3
                else
                    sql = "CREATE TABLE [Debitoren_OP_Steuersaetze] ([Nr] int PRIMARY KEY" + //0
                    ", [OPNummer] int" + //1
                    ", [UStNummer] int" + //2
                    ", [Bemessungsgrundlage] float)"; //3
                using (cCommand cmd = new cCommand(sql, conn, transaction))
                {
                    cmd.ExecuteNonQuery();
                }

                transaction.Commit();
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs the same query as TableView on the thread pool, so the calling UI thread is not
        /// blocked while the database is read.
        /// </summary>
        public override async Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            return await Task.Run(() => tableViewData(where, orderby, parameter));
        }

        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            return tableViewData(where, orderby, parameter);
        }

        /// <summary>
        /// Builds the grid query. The caller's where must start with " WHERE" and orderby with "
        /// ORDER BY", because both are appended verbatim and " AND ..." is attached to where. Each
        /// returned row also gets DatumZZ1, DatumZZ2, a default currency and EinzugDebitor.
        /// </summary>
        private DataTable tableViewData(string where, string orderby, List<cParameter> parameter = null)
        {
            // A correlated subquery: it counts the history rows of each item that are named
            // 'manuell' or 'gelöscht' and maps any count above 0 to 'ja'.
            string manuell = ", IIF((SELECT COUNT(OPNr) FROM Debitoren_OP_Historie WHERE OPNr = Debitoren_OP.Nr AND (Bezeichnung='manuell' OR Bezeichnung='gelöscht')) > 0, 'ja', 'nein') AS ManuellerOderGeloeschterOP ";
            // The INNER JOIN keeps only items whose account exists in Konten. The LEFT JOINs keep
            // items without payment terms or currency. Each IIF takes the term values from
            // Zahlungsziele when Zahlungszielnr is greater than 0, and otherwise from the item's
            // own columns.
            string sql = "SELECT Debitoren_OP.Nr, " +
                "Debitoren_OP.Belegdatum, " +
                "Debitoren_OP.Belegkreis, " +
                "Debitoren_OP.Belegnummer, " +
                "Debitoren_OP.OPNummer, " +
                "Debitoren_OP.Buchungstext, " +
                "Debitoren_OP.Sollbetrag, " +
                "Debitoren_OP.Habenbetrag, " +
                "Debitoren_OP.Ausstand, " +
                "Debitoren_OP.Kurs, " +
                "Debitoren_OP.OPMahnsperre, " +
                "Debitoren_OP.SEPA, " +
                "IIF(Debitoren_OP.Zahlungszielnr > 0, Zahlungsziele.Tage1, Debitoren_OP.Tage1) AS Tage1, " +
                "IIF(Debitoren_OP.Zahlungszielnr > 0, Zahlungsziele.Skonto1, Debitoren_OP.Skonto1) AS Skonto1, " +
                "IIF(Debitoren_OP.Zahlungszielnr > 0, Zahlungsziele.Tage2, Debitoren_OP.Tage2) AS Tage2, " +
                "IIF(Debitoren_OP.Zahlungszielnr > 0, Zahlungsziele.Skonto2, Debitoren_OP.Skonto2) AS Skonto2, " +
                "IIF(Debitoren_OP.Zahlungszielnr > 0, Zahlungsziele.TageNetto, Debitoren_OP.TageNetto) AS TageNetto, " +
                "Debitoren_OP.Mahnstufe, " +
                "Debitoren_OP.Zahlungssperre, " +
                "Debitoren_OP.Faelligkeit, " +
                "Debitoren_OP.geaendert_am, " +
                "Debitoren_OP.geaendert_von, " +
                "Debitoren_OP.Valutadatum, " +
                "Debitoren_OP.Anmerkung, " +
                "Konten.Kontonummer AS KontoKontonummer, " +
                "Konten.Firmenname, " +
                "Konten.Zusatz, " +
                "Konten.Strasse, " +
                "Konten.Land, " +
                "Konten.PLZ, " +
                "Konten.Ort, " +
                "Konten.EMailadresse, " +
                "Konten.Telefon, " +
                "Konten.Mobil, " +
                "Konten.Fax, " +
                "Konten.Anmerkung AS AnmerkungDebitor, " +
                "Konten.Einzug, " +
                "Waehrungen.ISOCode AS WaehrungISOCode " + manuell +
                "FROM (((Debitoren_OP INNER JOIN Konten ON Debitoren_OP.Kontonummer = Konten.Nr) LEFT JOIN Zahlungsziele ON Debitoren_OP.Zahlungszielnr = Zahlungsziele.Nr) LEFT JOIN Waehrungen ON Debitoren_OP.Waehrungennr = Waehrungen.Nr)";
            // On SQLServer, the Mandant condition is either the whole WHERE clause or is appended
            // to the caller's WHERE clause.
            if (Provider == cConnection.enProvider.SQLServer)
            {
                if (String.IsNullOrEmpty(where))
                    where = " WHERE " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString();
                else
                    where += " AND " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString();
            }

            // Both branches filter on Ausstand and StapelOP. The parameters are added below with
            // the values 0 and false, so the grid shows either the open items or the settled
            // items, and never batch items.
            if (!String.IsNullOrEmpty(where))
            {
                if (!HistorieAnsicht)
                    sql += where + " AND Ausstand <> @Ausstand AND StapelOP=@StapelOP";
                else
                    sql += where + " AND Ausstand = @Ausstand AND StapelOP=@StapelOP";
            }
            else
            {
                if (!HistorieAnsicht)
                    sql += " WHERE Ausstand <> @Ausstand AND StapelOP=@StapelOP";
                else
                    sql += " WHERE Ausstand = @Ausstand AND StapelOP=@StapelOP";
            }

            if (!String.IsNullOrEmpty(orderby))
                sql += orderby;

            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                using (cCommand cmd = new cCommand(sql, conn))
                {
                    // The caller's parameters are added first. Their names must not repeat
                    // @Ausstand or @StapelOP, which are always added afterwards.
                    if (parameter != null)
                        cmd.Parameters.AddRange(parameter);

                    cmd.Parameters.Add(new cParameter("@Ausstand", 0));
                    cmd.Parameters.Add(new cParameter("@StapelOP", false));
                    using (DataTable dt = new DataTable())
                    {
                        // These columns are created before Load, so the loaded result merges into
                        // the same table and the loop can fill them row by row.
                        dt.Columns.Add(new DataColumn("DatumZZ1", System.Type.GetType("System.DateTime")));
                        dt.Columns.Add(new DataColumn("DatumZZ2", System.Type.GetType("System.DateTime")));
                        dt.Columns.Add(new DataColumn("EinzugDebitor", System.Type.GetType("System.Boolean")));
                        DbDataReader dbReader = cmd.ExecuteReader();
                        dt.Load(dbReader);
                        dbReader.Close();
                        foreach (DataRow dr in dt.Rows)
                        {
                            // The payment days count from the Valutadatum if one is set, and
                            // otherwise from the Belegdatum.
                            DateTime? vdate;
                            if (dr["Valutadatum"] != DBNull.Value)
                                vdate = cHelper.VarToDate(dr["Valutadatum"]);
                            else
                                vdate = cHelper.VarToDate(dr["Belegdatum"]);

                            // Example: with a Belegdatum and no Valutadatum, and Tage1 = 14 and
                            // Tage2 = 30, DatumZZ1 falls 14 days and DatumZZ2 30 days after the
                            // Belegdatum. A missing term value counts as 0 days.
                            dr["DatumZZ1"] = vdate.Value.AddDays(cHelper.VarToInt(dr["Tage1"]));
                            dr["DatumZZ2"] = vdate.Value.AddDays(cHelper.VarToInt(dr["Tage2"]));
                            // Items without a currency record show EUR.
                            if (cHelper.VarToString(dr["WaehrungISOCode"]).Length == 0)
                                dr["WaehrungISOCode"] = "EUR";
                            // Turns the numeric Einzug flag of the account into a boolean: 0 gives
                            // false, and any other value gives true.
                            if (cHelper.VarToInt(dr["Einzug"]) == 0)
                                dr["EinzugDebitor"] = false;
                            else
                                dr["EinzugDebitor"] = true;
                        }

                        return dt;
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the grid query restricted to this item's Nr. The Ausstand and StapelOP filter
        /// still applies, so a settled item comes back empty unless HistorieAnsicht is set.
        /// </summary>
        public override DataTable RowView()
        {
            string where = " WHERE Debitoren_OP.Nr=" + this.Nr.ToString();

            return TableView(where, String.Empty);
        }

        /// <summary>
        /// Opens and later closes its own connection when conn is null. After the base load it
        /// appends tax bases and history, resolves the currency code, and takes the snapshots the
        /// other methods compare against.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            bool loeschconn = false;
            if (conn == null)
            {
                conn = new cConnection(this.Provider, this.ConnectionString);
                conn.Open();
                loeschconn = true;
            }

            // The base class fills the IsFeld properties, including Nr. The child queries below
            // depend on that Nr.
            base.LoadFromDB(conn, where);

            string sql = "SELECT * FROM Debitoren_OP_Steuersaetze WHERE OPNummer=@OPNummer";
            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.Parameters.Add(new cParameter("@OPNummer", this.Nr));

                DbDataReader rdr1 = cmd.ExecuteReader();
                while (rdr1.Read())
                {
                    // Rows are appended to the existing list. A second load on the same object
                    // would therefore add the rows again.
                    this.Steuersaetze.Add(new cDebitoren_OP_Steuersatz()
                    {
                        Nr = cHelper.VarToInt(rdr1["Nr"]),
                        OPNummer = cHelper.VarToInt(rdr1["OPNummer"]),
                        UStNummer = cHelper.VarToInt(rdr1["UStNummer"]),
                        Bemessungsgrundlage = cHelper.VarToDbl(rdr1["Bemessungsgrundlage"])
                    });
                }
                rdr1.Close();
            }

            // Position is read under the alias Pos and sorted, so Historie ends up in
            // chronological position order.
            sql = "SELECT OPNr, [Position] AS Pos, Stapelbuchung, Buchung_Nummer, Buchung_Datum, Aenderung_Ausstand, Aenderung_Datum, Bezeichnung, KontoNr, Nettobetrag, Steuerbetrag, Skontobetrag, Umsatzsteuersatz, Zahlung FROM Debitoren_OP_Historie WHERE OPNr=@OPNr ORDER BY [Position]";
            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.Parameters.Add(new cParameter("@OPNr", this.Nr));

                DbDataReader rdr1 = cmd.ExecuteReader();
                while (rdr1.Read())
                {

                    // OPNr comes from this.Nr rather than from the reader; both are the same
                    // because of the WHERE clause.
                    this.Historie.Add(new cDebitoren_OP_Historie(this.ConnectionString, this.Provider)
                    {
                        OPNr = this.Nr,
                        Position = cHelper.VarToInt(rdr1["Pos"]),
                        Stapelbuchung = cHelper.VarToBool(rdr1["Stapelbuchung"]),
                        Buchung_Nummer = cHelper.VartoIntNull(rdr1["Buchung_Nummer"]),
                        Buchung_Datum = cHelper.VarToDateNull(rdr1["Buchung_Datum"]),
                        Aenderung_Datum = cHelper.VarToDateNull(rdr1["Aenderung_Datum"]),
                        Aenderung_Ausstand = cHelper.VarToDbl(rdr1["Aenderung_Ausstand"]),
                        Bezeichnung = cHelper.VarToString(rdr1["Bezeichnung"]),
                        KontoNr = cHelper.VartoIntNull(rdr1["KontoNr"]),
                        Nettobetrag = cHelper.VarToDblNull(rdr1["Nettobetrag"]),
                        Steuerbetrag = cHelper.VarToDblNull(rdr1["Steuerbetrag"]),
                        Skontobetrag = cHelper.VarToDblNull(rdr1["Skontobetrag"]),
                        Umsatzsteuersatz = cHelper.VarToDblNull(rdr1["Umsatzsteuersatz"]),
                        Zahlung = cHelper.VarToBoolNull(rdr1["Zahlung"])
                    });
                }
                rdr1.Close();
            }

            // A null or 0 currency number means home currency. In that case WaehrungISOCode is not
            // loaded here.
            this.FremdwaehrungsOP = cHelper.VarToInt(this.Waehrungennr) > 0;

            if (this.FremdwaehrungsOP)
            {
                using (cCommand cmd = new cCommand("SELECT ISOCode FROM Waehrungen WHERE Nr=@Nr", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", this.Waehrungennr));
                    this.WaehrungISOCode = cHelper.VarToString(cmd.ExecuteScalar());
                }
            }

            // Snapshots taken after all loading. SaveToDB, Ausziffern and
            // ErmittleSkontoZuAuszifferndatum measure changes against them.
            this.ausstandGeladen = this.Ausstand;
            this.KontoGeladen = this.Kontonummer;

            // Closes only a connection this method opened itself. A connection passed in by the
            // caller stays open.
            if (loeschconn)
            {
                conn.Close();
                conn.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Always opens its own connection, which replaces the conn argument, and starts its own
        /// transaction. It writes the main row, replaces all tax-base rows and adds a history row,
        /// then refreshes the grid if a gridview is given.
        /// </summary>
        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            // neu takes the value of Geladen. When it is true, a logged change is computed against
            // the loaded Ausstand. When it is false, an opening entry with position 1 is written
            // instead.
            bool neu = Geladen;
            using (conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();
                // The main row is written through the base implementation. The child rows below
                // are written inside the transaction that starts afterwards.
                base.SaveToDB(conn, transaction);
                using (transaction = conn.BeginTransaction())
                {
                    try
                    {
                        string sql = String.Empty;
                        // Access requires DELETE * syntax. Every tax-base row of the item is
                        // removed first, so the list in memory becomes the complete new set.
                        if (Provider == cConnection.enProvider.Access)
                            sql = "DELETE * FROM Debitoren_OP_Steuersaetze WHERE OPNummer=@OPNummer";
                        else
                            sql = "DELETE FROM Debitoren_OP_Steuersaetze WHERE OPNummer=@OPNummer";

                        using (cCommand cmd1 = new cCommand(sql, conn, transaction))
                        {
                            cmd1.Parameters.Add(new cParameter("@OPNummer", this.Nr));
                            cmd1.ExecuteNonQuery();
                        }

                        sql = "INSERT INTO Debitoren_OP_Steuersaetze (Nr, OPNummer, UStNummer, Bemessungsgrundlage) VALUES (@Nr, @OPNummer, @UStNummer, @Bemessungsgrundlage)";

                        foreach (cDebitoren_OP_Steuersatz ds in Steuersaetze)
                        {
                            using (cCommand cmd2 = new cCommand(sql, conn, transaction))
                            {
                                // Each insert asks for the current highest Nr inside the same
                                // transaction and adds 1. If the highest is 40, two rows get 41
                                // and 42.
                                cmd2.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(cFunction.ErmittleMaxNrZuTabelle(conn, "Debitoren_OP_Steuersaetze", "Nr", transaction)) + 1));
                                cmd2.Parameters.Add(new cParameter("@OPNummer", this.Nr));
                                cmd2.Parameters.Add(new cParameter("@UStNummer", ds.UStNummer));
                                cmd2.Parameters.Add(new cParameter("@Bemessungsgrundlage", ds.Bemessungsgrundlage));
                                cmd2.ExecuteNonQuery();
                            }
                        }

                        //Prüfen ob sich der Ausstand geändert hat
                        if (neu && (cHelper.Round(this.ausstandGeladen - this.Ausstand, 2) != 0))
                        {
                            // A loaded item whose Ausstand moved by at least a rounded cent gets a
                            // 'manuell' entry at the next position. Example: loaded 100.00 and now
                            // 80.00 gives a difference of 20 before rounding, and the entry
                            // records 80 minus 100, which is -20.00.
                            cDebitoren_OP_Historie h = new cDebitoren_OP_Historie(this.ConnectionString, this.Provider)
                            {
                                OPNr = this.Nr
                            };
                            h.Position = h.ErmittlePosition(conn, transaction);
                            h.Stapelbuchung = this.StapelOP;
                            h.Buchung_Datum = null;
                            h.Buchung_Nummer = null;
                            h.Aenderung_Ausstand = cHelper.Round(this.Ausstand - this.ausstandGeladen, 2);
                            h.Aenderung_Datum = this.Geaendert_am;
                            h.Bezeichnung = "manuell";
                            h.SaveToDB(conn, transaction);
                        }

                        if (!neu)
                        {
                            // An item that was not loaded gets its first history row at position
                            // 1, with the full Ausstand as the change. Ausziffern later reads the
                            // KontoNr of position 1.
                            cDebitoren_OP_Historie h = new cDebitoren_OP_Historie(this.ConnectionString, this.Provider)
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
                            h.SaveToDB(conn, transaction);
                        }

                        transaction.Commit();

                        // Updated only after the commit, so a rolled-back save leaves the previous
                        // account snapshot in place.
                        this.KontoGeladen = this.Kontonummer;
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Runs after the connection is closed. UpdateGridView receives neu so it can tell a
            // loaded item from one that was not loaded.
            if (gridview != null)
                UpdateGridView(neu, gridview);

            return true;
        }

        /// <summary>
        /// Does not remove the row. In one transaction it sets the stored Ausstand to 0 and logs a
        /// 'gelöscht' entry dated LoeschDatum. The Ausstand property of the object keeps its old
        /// value.
        /// </summary>
        public override bool DeleteFromDB(cConnection conn, DbTransaction transaction = null)
        {
            if (LoeschDatum == null)
                throw new Exception("Es muss ein Löschdatum angegeben werden um den OP zu löschen!");

            using (conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();
                using (transaction = conn.BeginTransaction())
                {
                    try
                    {
                        // Sets Ausstand to 0, which drops the item from the default grid list and
                        // shows it in the HistorieAnsicht list.
                        using (cCommand cmd = new cCommand("UPDATE " + this.Tabellenname + " SET Ausstand=@Ausstand WHERE Nr=@Nr", conn, transaction))
                        {
                            cmd.Parameters.Add(new cParameter("@Ausstand", 0));
                            cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                            cmd.ExecuteNonQuery();
                        }

                        cDebitoren_OP_Historie h = new cDebitoren_OP_Historie(this.ConnectionString, this.Provider)
                        {
                            OPNr = this.Nr
                        };
                        h.Position = h.ErmittlePosition(conn, transaction);
                        h.Stapelbuchung = false;
                        h.Buchung_Datum = null;
                        h.Buchung_Nummer = null;
                        // The log holds the negated current Ausstand; for example, 250.50 open
                        // becomes -250.50.
                        h.Aenderung_Ausstand = cHelper.Round(this.Ausstand*-1,2);
                        h.Aenderung_Datum = this.LoeschDatum;
                        h.Bezeichnung = "gelöscht";
                        h.SaveToDB(conn, transaction);

                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes buchungsbetrag off the item in a booking, either as skonto per tax base or
        /// against aufKonto. It then lowers Ausstand, saves the row and logs the booking. A failed
        /// booking throws before the item changes.
        /// </summary>
        public void Ausbuchen(DateTime belegdatum, string belegkreis, string belegnummer, string buchungstext, bool alsSkonto, int aufKonto, int stapel, string systembenutzer,
            bool oesterreich, bool istversteuerung, bool kleinunternehmer, bool koreAktiv, object gridcontrol, int mandant, int wirtschaftsjahr, double buchungsbetrag)
        {
            // The booking context gets Mandant and Wirtschaftsjahr only on SQLServer. Its
            // connection is opened here and used by cBuchung for the posting.
            using (SMSDatenbank datenbank = new SMSDatenbank())
            {
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    datenbank.Mandant = mandant;
                    datenbank.Wirtschaftsjahr = wirtschaftsjahr;
                }
                datenbank.Connectionstring = this.ConnectionString;
                datenbank.Conn = new cConnection(this.Provider, this.ConnectionString);
                datenbank.Conn.Open();

                // Nettomethode is read from the settings row, which on SQLServer is chosen per
                // Mandant and Wirtschaftsjahr, and is handed to the booking context.
                string sql = "SELECT Nettomethode FROM Einstellungen";
                if (Provider == cConnection.enProvider.SQLServer)
                    sql += " WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";

                using (cCommand cmd = new cCommand(sql, datenbank.Conn))
                {
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                        cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahr));
                    }

                    datenbank.Nettomethode = cHelper.VarToBool(cmd.ExecuteScalar());
                }

                cBuchung buchung = new cBuchung(datenbank);
                buchung.Belegdatum = belegdatum;
                buchung.Buchungszeilen = new List<cBuchungszeile>();
                buchung.Systembenutzer = systembenutzer;
                buchung.Oesterreich = oesterreich;
                buchung.Istversteuerung = istversteuerung;
                // The booking is told not to manage open items itself; this method adjusts
                // Ausstand and the history on its own.
                buchung.KeineOPVerwaltung = true;

                // A stapel of 0 means a direct booking. Any other value puts the booking into that
                // batch.
                if (stapel != 0)
                {
                    buchung.Stapelbuchung = true;
                    buchung.Stapelnummer = stapel;
                }

                // Skonto write-offs need at least one tax base and book against the granted-skonto
                // account of each tax rate.
                if (alsSkonto)
                {
                    if (this.Steuersaetze.Count == 0)
                        throw new Exception("Der OP kann nicht ausgebucht werden, da beim OP keine Bemessungsgrundlage zur Steuer vorhanden ist!");

                    foreach (cDebitoren_OP_Steuersatz d in this.Steuersaetze)
                    {
                        // Rows with a zero base or a zero tax number are skipped without adding a
                        // line.
                        if ((d.Bemessungsgrundlage != 0) && (d.UStNummer != 0))
                        {
                            cUSt ust = new cUSt(this.ConnectionString, this.Provider);
                            ListDictionary dic = new ListDictionary();
                            dic.Add("Nr", d.UStNummer);
                            ust.LoadFromDB(null, dic);

                            // A tax rate without a granted-skonto account stops the whole
                            // write-off before anything is posted.
                            if (cHelper.VarToInt(ust.GewaehrteSkonti) == 0)
                                throw new Exception("Im USt-Satz '" + ust.Bezeichnung + "' ist keine Einstellung für gewährte Skonti hinterlegt! Das Ausbuchen wird abgebrochen.");

                            cBuchungszeile z = new cBuchungszeile();
                            z.datenbank = datenbank;
                            z.Istversteuerung = istversteuerung;
                            z.KeineSteuerberechnung = kleinunternehmer;
                            z.Belegdatum = belegdatum;
                            z.Belegkreis = belegkreis;
                            z.Belegnummer = belegnummer; ;
                            // Only an empty text is replaced. The replacement is stored in the
                            // parameter, so later rates reuse it.
                            if (String.IsNullOrEmpty(buchungstext))
                                buchungstext = "Skonto";
                            z.Buchungstext = buchungstext;
                            // Debit the tax rate's skonto account and credit the debtor account,
                            // which reduces the customer's balance.
                            z.Sollkonto_Nr = ust.GewaehrteSkonti;
                            z.Habenkonto_Nr = this.Kontonummer;
                            if (this.FremdwaehrungsOP)
                                z.Kurs = this.Kurs;
                            z.Buchungsbetrag = buchungsbetrag;
                            buchung.Buchungszeilen.Add(z);
                        }
                    }
                }
                else
                {
                    // Plain write-off: a single line that debits the chosen account and credits
                    // the debtor account with the whole amount.
                    cBuchungszeile z = new cBuchungszeile();
                    z.datenbank = datenbank;
                    z.oesterreich = oesterreich;
                    z.Istversteuerung = istversteuerung;
                    z.KeineSteuerberechnung = kleinunternehmer;
                    z.Belegdatum = belegdatum;
                    z.Belegkreis = belegkreis;
                    z.Belegnummer = belegnummer; ;
                    z.Buchungstext = buchungstext;
                    z.Sollkonto_Nr = aufKonto;
                    z.Habenkonto_Nr = this.Kontonummer;
                    if (this.FremdwaehrungsOP)
                        z.Kurs = this.Kurs;
                    z.Buchungsbetrag = buchungsbetrag;
                    buchung.Buchungszeilen.Add(z);
                }

                string fehler = String.Empty;
                // Verbuchen reports failure by returning false and filling fehler. That message
                // becomes part of the exception.
                if (!buchung.Verbuchen(true, false, ref fehler))
                    throw new Exception("Fehler beim Erstellen der Buchung!\n\n" + fehler);

                // Example: Ausstand 120.00 with buchungsbetrag 20.00 leaves 100.00. base.SaveToDB
                // writes only the main row here; the tax bases stay as they are.
                this.Ausstand = cHelper.Round(this.Ausstand - buchungsbetrag, 2);
                using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
                {
                    conn.Open();
                    base.SaveToDB(conn);

                    // The history row takes the posted booking's number and date and the negated
                    // amount. It is named 'Buchung', or 'Stapelbuchung' when a batch was used.
                    cDebitoren_OP_Historie op = new cDebitoren_OP_Historie(this.ConnectionString, this.Provider);
                    op.OPNr = this.Nr;
                    op.Position = op.ErmittlePosition(conn, null);
                    op.Stapelbuchung = stapel != 0;
                    op.Buchung_Datum = cHelper.VarToDate(buchung.Belegdatum);
                    op.Buchung_Nummer = cHelper.VarToInt(buchung.Nr);
                    op.Aenderung_Ausstand = cHelper.Round(buchungsbetrag * -1, 2);
                    op.Aenderung_Datum = belegdatum;
                    if (stapel == 0)
                        op.Bezeichnung = "Buchung";
                    else
                        op.Bezeichnung = "Stapelbuchung";
                    op.SaveToDB(conn);
                }

                // Only the posted lines of type ZEILENTYP_Buchung are passed to subscribers.
                if (koreAktiv)
                    OPAusziffernKoreInfo?.Invoke(buchung.Buchungszeilen.FindAll(x => x.Zeilentyp == (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung), stapel != 0);

                if (gridcontrol != null)
                    UpdateGridView(false, gridcontrol);

                // Tells other views which list changed: direct bookings or batch bookings.
                if (stapel == 0)
                    cMessageBus.Instance.PostEvent(new cOnRecordsChanged("Buchungen"));
                else
                    cMessageBus.Instance.PostEvent(new cOnRecordsChanged("Stapelbuchungen"));
            }
        }

        /// <summary>
        /// Settles a payment against the item: a line for the payment, optional skonto lines split
        /// by tax base, an optional exchange-difference line and optional tax transfers. For an
        /// eaMandant it adds a second booking. Ausstand is then lowered by zahlbetrag plus skonto
        /// and a history row is written.
        /// </summary>
        public void Ausziffern(DateTime belegdatum, string belegkreis, string belegnummer, string buchungstext, int zahlungsmittelkonto, int stapel, double zahlbetrag, double skonto, double kurs, string systembenutzer,
            bool oesterreich, bool istversteuerung, bool kleinunternehmer, bool eaMandant, bool koreAktiv, object gridcontrol, int mandant, int wirtschaftsjahr)
        {
            // Holds the skonto lines. It stays null when skonto is 0, which also stops the
            // OPAusziffernKoreInfo event at the end.
            List<cBuchungszeile> e = null;

            using (SMSDatenbank datenbank = new SMSDatenbank())
            {
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    datenbank.Mandant = mandant;
                    datenbank.Wirtschaftsjahr = wirtschaftsjahr;
                }
                datenbank.Connectionstring = this.ConnectionString;
                datenbank.Conn = new cConnection(this.Provider, this.ConnectionString);
                datenbank.Conn.Open();

                string sql = "SELECT Nettomethode FROM Einstellungen";
                if (Provider == cConnection.enProvider.SQLServer)
                    sql += " WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                using (cCommand cmd = new cCommand(sql, datenbank.Conn))
                {
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                        cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahr));
                    }
                    datenbank.Nettomethode = cHelper.VarToBool(cmd.ExecuteScalar());
                }

                cBuchung buchung = new cBuchung(datenbank);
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

                cBuchungszeile z = new cBuchungszeile();
                z.datenbank = datenbank;
                z.oesterreich = oesterreich;
                z.Istversteuerung = istversteuerung;
                z.KeineSteuerberechnung = kleinunternehmer;
                z.Belegdatum = belegdatum;
                z.Belegkreis = belegkreis;
                z.Belegnummer = belegnummer; ;
                z.Buchungstext = buchungstext;
                z.Sollkonto_Nr = zahlungsmittelkonto;
                z.Habenkonto_Nr = this.Kontonummer;
                if (this.FremdwaehrungsOP)
                    z.Kurs = kurs;
                // kurs must not be 0, because the payment is divided by it. With kurs 1 the amount
                // passes unchanged. Example: zahlbetrag 1100 at kurs 1.1 books 1000.00.
                z.Buchungsbetrag = cHelper.Round(zahlbetrag / kurs, 2);
                buchung.Buchungszeilen.Add(z);

                // Skonto needs tax bases, because the skonto is split across them in proportion to
                // their weight.
                if (skonto != 0)
                {
                    if (this.Steuersaetze.Count == 0)
                        throw new Exception("Skonto kann nicht gebucht werden, da beim OP keine Bemessungsgrundlage zur Steuer vorhanden ist!");

                    double skonttotal = 0;
                    e = new List<cBuchungszeile>();

                    foreach (cDebitoren_OP_Steuersatz d in Steuersaetze)
                    {
                        if ((d.Bemessungsgrundlage != 0) && (d.UStNummer != 0))
                        {
                            cUSt ust = new cUSt(this.ConnectionString, this.Provider);
                            ListDictionary dic = new ListDictionary();
                            dic.Add("Nr", d.UStNummer);
                            ust.LoadFromDB(null, dic);

                            if (cHelper.VarToInt(ust.GewaehrteSkonti) == 0)
                                throw new Exception("Im USt-Satz '" + ust.Bezeichnung + "' ist keine Einstellung für gewährte Skonti hinterlegt! Das Ausziffern wird abgebrochen.");

                            // A rate of type UST_TYP_Steuersatz weighs with its base alone. Any
                            // other type weighs with the gross value, base × (1 + Satz/100). For
                            // example, base 100 at 20 % weighs 120.
                            if ((ust.Typ == (int)SMST_Win1AFiBu.EnumUST_TYP.UST_TYP_Steuersatz) || (ust.Typ == (int)SMST_Win1AFiBu.EnumUST_TYP.UST_TYP_Steuersatz))
                                skonttotal = cHelper.Round(skonttotal + d.Bemessungsgrundlage, 2);
                            else
                                skonttotal = cHelper.Round(skonttotal + (d.Bemessungsgrundlage * (1 + ust.Satz / 100)), 2);

                            cBuchungszeile z1 = new cBuchungszeile();
                            z1.oesterreich = oesterreich;
                            z1.Istversteuerung = istversteuerung;
                            z1.KeineSteuerberechnung = kleinunternehmer;
                            z1.datenbank = datenbank;
                            z1.Belegdatum = belegdatum;
                            z1.Belegkreis = belegkreis;
                            z1.Belegnummer = belegnummer; ;
                            z1.Buchungstext = "Skonto";
                            z1.Sollkonto_Nr = ust.GewaehrteSkonti;
                            z1.Habenkonto_Nr = this.Kontonummer;
                            if (this.FremdwaehrungsOP)
                                z1.Kurs = kurs;
                            // Each line first holds its weight. The loop below turns the weights
                            // into shares of the skonto.
                            if ((ust.Typ == (int)SMST_Win1AFiBu.EnumUST_TYP.UST_TYP_Steuersatz) || (ust.Typ == (int)SMST_Win1AFiBu.EnumUST_TYP.UST_TYP_Steuersatz))
                                z1.Buchungsbetrag = d.Bemessungsgrundlage;
                            else
                                z1.Buchungsbetrag = cHelper.Round(d.Bemessungsgrundlage * (1 + ust.Satz / 100), 2);
                            e.Add(z1);
                        }
                    }

                    double skontogesamt = 0;
                    foreach (cBuchungszeile offs in e)
                    {
                        // Each line gets weight / total × skonto / kurs. Example: weights 60 and
                        // 40 with skonto 10 and kurs 1 give 6.00 and 4.00.
                        offs.Buchungsbetrag = cHelper.Round((offs.Buchungsbetrag / skonttotal) * (skonto / kurs), 2);
                        skontogesamt = cHelper.Round(skontogesamt + offs.Buchungsbetrag, 2);
                    }

                    // Any rounding remainder goes to the first line. Three equal weights with
                    // skonto 10 give 3.33 each, a total of 9.99, so the first line becomes 3.34.
                    if (cHelper.Round(skontogesamt - (skonto / kurs), 2) != 0)
                        e[0].Buchungsbetrag = cHelper.Round(e[0].Buchungsbetrag + ((skonto / kurs) - skontogesamt), 2);

                    buchung.Buchungszeilen.AddRange(e);
                }

                // Stays 0 for home currency. The EA booking further down adds it to its amount.
                double kursdifferenzwert = 0;
                if (cHelper.VarToInt(this.Waehrungennr) != 0)
                {
                    double kursdifferenz = 0;
                    // Skonto adds the gap between its value at the payment rate and its value at
                    // the item rate, always as a positive amount.
                    if (skonto != 0)
                        kursdifferenz += Math.Abs(cHelper.Round((skonto / kurs) - (skonto / cHelper.VarToDbl(Kurs)), 2));

                    // The raw difference is the payment valued at the item's Kurs minus the
                    // payment valued at the payment kurs. The skonto gap then widens it away from
                    // zero, and the sign is flipped.
                    double kursuebersetzt = cHelper.Round(zahlbetrag / kurs, 2);
                    kursdifferenzwert = cHelper.Round((zahlbetrag / cHelper.VarToDbl(Kurs)) - kursuebersetzt, 2);

                    if (kursdifferenzwert < 0)
                        kursdifferenzwert = cHelper.Round(kursdifferenzwert - kursdifferenz, 2);
                    else
                        kursdifferenzwert = cHelper.Round(kursdifferenzwert + kursdifferenz, 2);

                    // Example: zahlbetrag 1100, item Kurs 1.0, payment kurs 1.1 and no skonto:
                    // 1100 − 1000 = 100, flipped to −100. This books a loss of 100.
                    kursdifferenzwert *= -1;

                    if (kursdifferenzwert != 0)
                    {
                        cBuchungszeile c2 = new cBuchungszeile();
                        c2.oesterreich = oesterreich;
                        c2.Belegdatum = belegdatum;
                        c2.Belegkreis = belegkreis;
                        c2.Belegnummer = belegnummer;
                        c2.datenbank = datenbank;
                        c2.EARechnung = false;
                        c2.EBBuchung = false;
                        // A positive value is a gain: debit the debtor account and credit the
                        // mandatory gain account. A negative value is a loss: debit the mandatory
                        // loss account and credit the debtor account. Both cases throw if the
                        // mandatory account is 0.
                        if (kursdifferenzwert > 0)
                        {
                            if (cPflichtkonten.Kursgewinne == 0)
                                throw new Exception("Es wurde kein Pflichtkonto für das Verbuchen von Kursgewinnen hinterlegt!");

                            if (String.IsNullOrEmpty(buchungstext))
                            {
                                c2.Buchungstext = "Kursgewinn";
                            }
                            else
                            {
                                // The prefixed text is stored back in buchungstext and cut to 255
                                // characters. Later steps that read buchungstext see the prefixed
                                // version.
                                buchungstext = "Kursgewinn " + buchungstext;
                                if (buchungstext.Length > 255)
                                    buchungstext = buchungstext.Substring(0, 255);
                                c2.Buchungstext = buchungstext;
                            }
                            c2.Sollkonto_Nr = this.Kontonummer;
                            c2.Habenkonto_Nr = cPflichtkonten.Kursgewinne;
                        }
                        else
                        {
                            if (cPflichtkonten.Kursverluste == 0)
                                throw new Exception("Es wurde kein Pflichtkonto für das Verbuchen von Kursverlusten hinterlegt!");
                            if (String.IsNullOrEmpty(buchungstext))
                            {
                                c2.Buchungstext = "Kursverlust";
                            }
                            else
                            {
                                buchungstext = "Kursverlust " + buchungstext;
                                if (buchungstext.Length > 255)
                                    buchungstext = buchungstext.Substring(0, 255);
                                c2.Buchungstext = buchungstext;
                            }
                            c2.Sollkonto_Nr = cPflichtkonten.Kursverluste;
                            c2.Habenkonto_Nr = this.Kontonummer;
                        }
                        c2.Buchungsbetrag = Math.Abs(kursdifferenzwert);
                        buchung.Buchungszeilen.Add(c2);
                    }
                }

                // The values of the last tax rate that qualifies end up in the history row: the
                // tax amount (negative), the net amount (negative) and the rate.
                double umsatzkonto = 0;
                double umsatzkontobetrag = 0;
                double umsatzkontosatz = 0;

                #region Istversteuerung
                // Tax-transfer lines are added only when istversteuerung is true.
                if (istversteuerung)
                {
                    foreach (cDebitoren_OP_Steuersatz d in this.Steuersaetze)
                    {
                        if ((d.Bemessungsgrundlage != 0) && (d.UStNummer != 0))
                        {
                            cUSt ust = new cUSt(this.ConnectionString, this.Provider);
                            ListDictionary dic = new ListDictionary();
                            dic.Add("Nr", d.UStNummer);
                            ust.LoadFromDB(null, dic);

                            // Rates with Satz 0 and rates of type UST_TYP_Steuersatz need no
                            // transfer.
                            if ((ust.Satz == 0) || (ust.Typ == (int)SMST_Win1AFiBu.EnumUST_TYP.UST_TYP_Steuersatz) || (ust.Typ == (int)SMST_Win1AFiBu.EnumUST_TYP.UST_TYP_Steuersatz))
                                continue;

                            int ertragskonto = 0;
                            // The revenue account comes from the KontoNr of history position 1. An
                            // item without that entry cannot be settled in this mode.
                            using (cCommand cmd = new cCommand("SELECT KontoNr FROM Debitoren_OP_Historie WHERE OPNr=@OPNr AND [Position]=@Pos", datenbank.Conn))
                            {
                                cmd.Parameters.Add(new cParameter("@OPNr", this.Nr));
                                cmd.Parameters.Add(new cParameter("@Pos", 1));
                                ertragskonto = cHelper.VarToInt(cmd.ExecuteScalar());
                            }

                            if (ertragskonto == 0)
                                throw new Exception("Es kann keine Steuerumbuchung für den Istversteuerungsmandanten erstellt werden da das dem offenen Posten zugrundeliegende Ertragskonto nicht gefunden werden kann!");

                            // When the MOSS flag is set on the revenue account, the rate is
                            // skipped.
                            using (cCommand cmd = new cCommand("SELECT MOSS FROM Konten_Zusatzfelder WHERE KontoNr=@Nr", datenbank.Conn))
                            {
                                cmd.Parameters.Add(new cParameter("@Nr", ertragskonto));
                                if (cHelper.VarToBool(cmd.ExecuteScalar()))
                                    continue;
                            }

                            int ustkonto = 0;
                            // A revenue account without a tax account set on it produces no line.
                            using (cCommand cmd = new cCommand("SELECT USt_verbuchen_auf_Konto FROM Konten WHERE Nr=@Nr", datenbank.Conn))
                            {
                                cmd.Parameters.Add(new cParameter("@Nr", ertragskonto));
                                ustkonto = cHelper.VarToInt(cmd.ExecuteScalar());
                            }

                            if (ustkonto == 0)
                                continue;

                            cBuchungszeile z1 = new cBuchungszeile();
                            z1.oesterreich = oesterreich;
                            z1.Belegdatum = belegdatum;
                            z1.Belegkreis = belegkreis;
                            z1.Belegnummer = belegnummer;
                            // Extracts the tax from the gross payment. Example: zahlbetrag 120,
                            // kurs 1, Satz 20 gives 120 / 120 × 20 = 20.00, debited to the
                            // not-yet-due tax account and credited to the revenue account's tax
                            // account.
                            z1.Buchungsbetrag = cHelper.Round(zahlbetrag / kurs / (100 + ust.Satz) * ust.Satz, 2);
                            // The text is rebuilt from the first booking line's text, and the
                            // result also becomes buchungstext for the EA booking below.
                            buchungstext = "Umbuchung USt";
                            if (!String.IsNullOrEmpty(buchung.Buchungszeilen[0].Buchungstext))
                                buchungstext += " " + buchung.Buchungszeilen[0].Buchungstext;
                            if (buchungstext.Length > 255)
                                buchungstext = buchungstext.Substring(0, 255);

                            z1.Buchungstext = buchungstext;
                            z1.datenbank = datenbank;
                            z1.Sollkonto_Nr = cPflichtkonten.UmsatzsteuerNichtFaellig;
                            z1.Habenkonto_Nr = ustkonto;
                            buchung.Buchungszeilen.Add(z1);

                            // With the example above: Steuerbetrag −20.00 and Nettobetrag −(120 /
                            // 1.2), which is −100.00.
                            umsatzkontosatz = ust.Satz;
                            umsatzkonto = cHelper.Round(z1.Buchungsbetrag * -1, 2);
                            umsatzkontobetrag = cHelper.Round((cHelper.VarToDbl(zahlbetrag) / (1 + umsatzkontosatz / 100) * -1), 2);
                        }
                    }
                }
                #endregion

                string fehler = String.Empty;
                // The result is kept rather than thrown at once. The EA booking runs only on
                // success, and a failure is raised afterwards.
                bool erfolg = buchung.Verbuchen(true, false, ref fehler);

                #region EA-Mandant
                // For an eaMandant with an EARSachkonto, a separate booking debits the debtor
                // account and credits EARSachkonto. If it fails, its error message is thrown.
                if ((erfolg) && (eaMandant))
                {
                    if (this.EARSachkonto.HasValue)
                    {
                        cBuchung b = new cBuchung(datenbank);
                        b.Datenbank = datenbank;
                        b.EARechnung = false;
                        b.Oesterreich = oesterreich;
                        b.KeineOPVerwaltung = true;
                        b.Geaendert_Am = DateTime.Now;
                        if (stapel != 0)
                        {
                            b.Stapelbuchung = true;
                            b.Stapelnummer = stapel;
                        }
                        b.Systembenutzer = systembenutzer;
                        b.Istversteuerung = istversteuerung;
                        b.Kleinunternehmerregelung = kleinunternehmer;
                        b.Belegdatum = buchung.Belegdatum;
                        b.Buchungszeilen = new List<cBuchungszeile>();

                        cBuchungszeile z1 = new cBuchungszeile();
                        z1.datenbank = datenbank;
                        z1.oesterreich = oesterreich;
                        z1.Istversteuerung = istversteuerung;
                        z1.KeineSteuerberechnung = kleinunternehmer;
                        z1.Belegdatum = belegdatum;
                        z1.Belegkreis = this.Belegkreis;
                        z1.Belegnummer = this.Belegnummer;
                        z1.OPNummer = this.OPNummer;
                        // The item's own text wins. Otherwise the buchungstext as changed by the
                        // steps above is used.
                        if (!String.IsNullOrEmpty(this.Buchungstext))
                            z1.Buchungstext = this.Buchungstext;
                        else
                            z1.Buchungstext = buchungstext;
                        z1.Sollkonto_Nr = this.Kontonummer;
                        z1.Habenkonto_Nr = this.EARSachkonto;
                        // Example: zahlbetrag 980, skonto 20 and no exchange difference book
                        // 1000.00.
                        z1.Buchungsbetrag = cHelper.Round(zahlbetrag + skonto + kursdifferenzwert, 2);
                        b.Buchungszeilen.Add(z1);

                        fehler = String.Empty;
                        if (!b.Verbuchen(true, false, ref fehler))
                            throw new Exception(fehler);
                    }
                }
                #endregion

                // A failed main booking throws only here, after the EA step has been skipped.
                if (!erfolg)
                    throw new Exception("Fehler beim Erstellen der Buchung!\n\n" + fehler);

                // The undivided payment and skonto are subtracted. Example: Ausstand 1000.00,
                // zahlbetrag 980 and skonto 20 leave 0.00.
                this.Ausstand = cHelper.Round(this.Ausstand - zahlbetrag - skonto, 2);
                using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
                {
                    conn.Open();

                    base.SaveToDB(conn);

                    cDebitoren_OP_Historie op = new cDebitoren_OP_Historie(this.ConnectionString, this.Provider);
                    op.OPNr = this.Nr;
                    op.Position = op.ErmittlePosition(conn, null);
                    op.Stapelbuchung = stapel != 0;
                    op.Buchung_Datum = cHelper.VarToDate(buchung.Belegdatum);
                    op.Buchung_Nummer = cHelper.VarToInt(buchung.Nr);
                    // Measured against the loaded snapshot: loaded 1000.00 and now 0.00 gives
                    // −1000.00.
                    op.Aenderung_Ausstand = cHelper.Round(this.Ausstand - this.ausstandGeladen, 2);
                    op.Aenderung_Datum = belegdatum;
                    if (stapel != 0)
                        op.Bezeichnung = "Stapelbuchung";
                    else
                        op.Bezeichnung = "Buchung";

                    // With istversteuerung, the history row records the revenue account of
                    // position 1, the tax figures collected above and the skonto, and sets Zahlung
                    // to true.
                    if (istversteuerung)
                    {
                        using (cCommand cmd = new cCommand("SELECT KontoNr FROM Debitoren_OP_Historie WHERE OPNR=@OPNR AND [Position]=@Position", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@OPNR", this.Nr));
                            cmd.Parameters.Add(new cParameter("@Position", 1));
                            op.KontoNr = cHelper.VarToInt(cmd.ExecuteScalar());
                        }

                        op.Nettobetrag = umsatzkontobetrag;
                        op.Steuerbetrag = umsatzkonto;
                        op.Skontobetrag = skonto;
                        op.Umsatzsteuersatz = umsatzkontosatz;
                        op.Zahlung = true;
                    }

                    op.SaveToDB(conn);
                }

                // Only the skonto lines are passed to subscribers.
                if (koreAktiv)
                    if (e != null)
                        OPAusziffernKoreInfo?.Invoke(e, stapel != 0);

                if (gridcontrol != null)
                    UpdateGridView(false, gridcontrol);

                if (stapel == 0)
                    cMessageBus.Instance.PostEvent(new cOnRecordsChanged("Buchungen"));
                else
                    cMessageBus.Instance.PostEvent(new cOnRecordsChanged("Stapelbuchungen"));
            }
        }

        /// <summary>
        /// Fills SkontobetragZuDatum and SkontoInProzentZuDatum for a given settlement date, using
        /// the terms of the Zahlungsziel record or the item's own terms, counted from the value
        /// date.
        /// </summary>
        public void ErmittleSkontoZuAuszifferndatum(DateTime ausziffernZum)
        {
            int t1, t2, tn;
            t1 = t2 = tn = 0;
            double s1, s2;
            s1 = s2 = 0;
            // A Zahlungszielnr greater than 0 loads the term record. Otherwise the item's own
            // columns are used.
            if (cHelper.VarToInt(this.Zahlungszielnr) > 0)
            {
                cZahlungsziel z = new cZahlungsziel(this.ConnectionString, this.Provider);
                ListDictionary dic = new ListDictionary();
                dic.Add("Nr", cHelper.VarToInt(this.Zahlungszielnr));
                z.LoadFromDB(null, dic);

                t1 = z.Tage1;
                t2 = z.Tage2;
                tn = z.TageNetto;
                s1 = z.Skonto1;
                s2 = z.Skonto2;
            }
            else
            {
                t1 = this.Tage1;
                t2 = this.Tage2;
                tn = this.TageNetto;
                s1 = this.Skonto1;
                s2 = this.Skonto2;
            }

            // Days count from the Valutadatum if it is set, and otherwise from the Belegdatum.
            DateTime vdate;
            if (!this.Valutadatum.HasValue)
                vdate = this.Belegdatum;
            else
                vdate = this.Valutadatum.Value;

            DateTime tage1date = vdate.AddDays(t1);
            DateTime tage2date = vdate.AddDays(t2);

            // A date before the start date gives no skonto.
            if (ausziffernZum < vdate)
            {
                this._skontoInProzentZuDatum = 0;
                this._skontobetragZuDatum = 0;
            }
            else
            {
                // The end days are inclusive. Example: Tage1 10, Skonto1 3 and ausstandGeladen 500
                // give 3 % and 15.00 up to the tenth day. After that, the Skonto2 window applies
                // up to day Tage2, and later dates give 0.
                if (ausziffernZum <= tage1date)
                {
                    this._skontoInProzentZuDatum = s1;
                    // The percentage is taken from the Ausstand as loaded, not from the current
                    // Ausstand.
                    this._skontobetragZuDatum = cHelper.Round((this.ausstandGeladen / 100) * s1, 2);
                }
                else
                {
                    if (ausziffernZum <= tage2date)
                    {
                        this._skontoInProzentZuDatum = s2;
                        this._skontobetragZuDatum = cHelper.Round((this.ausstandGeladen / 100) * s2, 2);
                    }
                    else
                    {
                        this._skontobetragZuDatum = 0;
                        this._skontoInProzentZuDatum = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Folds verrechnenMitOP into this item inside the caller's connection and transaction. It
        /// books any exchange difference first, merges the tax bases, adds the other Ausstand, logs
        /// 'verrechnet' on both items and sets the other item's stored Ausstand to 0.
        /// </summary>
        public void Verrechnen(cConnection conn, DbTransaction trans, DateTime perDatum, bool mahnstufeZuruecksetzen, cDebitoren_OP verrechnenMitOP, string systembenutzer, int? pflichtkontoKursgewinn, int? pflichtkontoKursverlust, int? wirtschaftjsahr, int mandant)
        {
            // Checked only for foreign-currency items, and only when the two rates differ by at
            // least a rounded cent.
            if ((this.FremdwaehrungsOP) && (cHelper.Round(cHelper.VarToDbl(this.Kurs) - cHelper.VarToDbl(verrechnenMitOP.Kurs), 2) != 0))
            {
                //Erst Kursgewinn/verlust ermitteln und diesen auch verbuchen
                double kursgewinnOderMinus = cHelper.Round((verrechnenMitOP.Ausstand / cHelper.VarToDbl(verrechnenMitOP.Kurs)) - (verrechnenMitOP.Ausstand / cHelper.VarToDbl(this.Kurs)), 2);
                if (kursgewinnOderMinus != 0)
                {
                    try
                    {
                        // The exchange booking uses a fresh connection of its own, not conn and
                        // trans. It is posted independently of the caller's transaction.
                        using (SMSDatenbank datenbank = new SMSDatenbank())
                        {
                            datenbank.Conn = new cConnection(this.Provider, this.ConnectionString);
                            datenbank.Connectionstring = this.ConnectionString;
                            datenbank.Conn.Open();

                            string sql = "SELECT Nettomethode FROM Einstellungen";
                            if (Provider == cConnection.enProvider.SQLServer)
                                sql += " WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";

                            using (cCommand cmd = new cCommand(sql, datenbank.Conn))
                            {
                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                                    cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftjsahr));
                                }

                                datenbank.Nettomethode = cHelper.VarToBool(cmd.ExecuteScalar());
                            }

                            // Mandant and Wirtschaftsjahr are set on the context only on
                            // SQLServer, after the settings query has used them.
                            if (Provider == cConnection.enProvider.SQLServer)
                            {
                                datenbank.Wirtschaftsjahr = wirtschaftjsahr;
                                datenbank.Mandant = mandant;
                            }

                            cBuchung b = new cBuchung(datenbank);
                            b.Belegdatum = perDatum;
                            b.Systembenutzer = systembenutzer;
                            b.KeineOPVerwaltung = true;

                            // A negative value books a gain: debit this debtor account and credit
                            // the gain account. A positive value books a loss in the opposite
                            // direction. Each case throws when its mandatory account is missing.
                            if (kursgewinnOderMinus < 0)
                            {
                                //Kursgewinn
                                if (cHelper.VarToInt(pflichtkontoKursgewinn) == 0)
                                    throw new Exception("Das Verrechnen der offenen Posten führt zu einem Kursgewinn, es wurde kein Pflichtkonto Kursgewinne festgelegt");

                                b.Buchungszeilen = new List<cBuchungszeile>();
                                cBuchungszeile z1 = new cBuchungszeile();
                                z1.datenbank = datenbank;
                                z1.Belegdatum = perDatum;
                                z1.Belegkreis = this.Belegkreis;
                                z1.Belegnummer = this.Belegnummer;
                                z1.OPNummer = this.OPNummer;
                                z1.Buchungstext = "OP Verrechnen Kursgewinn zu OP-Nummer " + this.OPNummer;
                                z1.Sollkonto_Nr = this.Kontonummer;
                                z1.Habenkonto_Nr = pflichtkontoKursgewinn;
                                z1.Buchungsbetrag = Math.Abs(kursgewinnOderMinus);
                                b.Buchungszeilen.Add(z1);
                                string fehlermeldung = String.Empty;
                                if (!b.Verbuchen(true, false, ref fehlermeldung))
                                    throw new Exception("Der Vorgang wurde abgebrochen, Fehler beim Erstellen der Kursgewinnbuchung - " + fehlermeldung);
                                cMessageBus.Instance.PostEvent(new cOnRecordsChanged("Buchungen"));
                            }
                            else
                            {
                                //Kursverlust
                                if (cHelper.VarToInt(pflichtkontoKursverlust) == 0)
                                    throw new Exception("Das Verrechnen der offenen Posten führt zu einem Kursverlust, es wurde kein Pflichtkonto Kursverluste festgelegt");

                                b.Belegdatum = perDatum;
                                b.Buchungszeilen = new List<cBuchungszeile>();
                                cBuchungszeile z1 = new cBuchungszeile();
                                z1.datenbank = datenbank;
                                z1.Belegdatum = perDatum;
                                z1.Belegkreis = this.Belegkreis;
                                z1.Belegnummer = this.Belegnummer;
                                z1.OPNummer = this.OPNummer;
                                z1.Buchungstext = "OP Verrechnen Kursverlust zu OP-Nummer " + this.OPNummer;
                                z1.Sollkonto_Nr = pflichtkontoKursverlust;
                                z1.Habenkonto_Nr = this.Kontonummer;
                                z1.Buchungsbetrag = Math.Abs(kursgewinnOderMinus);
                                b.Buchungszeilen.Add(z1);
                                string fehlermeldung = String.Empty;
                                if (!b.Verbuchen(true, false, ref fehlermeldung))
                                    throw new Exception("Der Vorgang wurde abgebrochen, Fehler beim Erstellen der Kursverlustbuchung - " + fehlermeldung);
                                cMessageBus.Instance.PostEvent(new cOnRecordsChanged("Buchungen"));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every failure of the exchange step is rethrown with a prefix. No
                        // Ausstand changes have happened at this point.
                        throw new Exception("Fehler beim Erstellen der Kursgewinn-/verlust Buchung beim Verrechnen - " + ex.Message);
                    }
                }
            }

            #region Steuersätze übernehmen
            foreach (cDebitoren_OP_Steuersatz verrechnenMitSteuersatz in verrechnenMitOP.Steuersaetze)
            {
                // Rows are matched by their Nr. The other item's row objects that have no match
                // are added to this list as they are.
                cDebitoren_OP_Steuersatz bemessungsgrundlage = this.Steuersaetze.Find(x => x.Nr == verrechnenMitSteuersatz.Nr);
                //Wenn es den Steuersatz im verrechneten OP nicht gibt gleich übernehmen
                if (bemessungsgrundlage == null)
                    this.Steuersaetze.Add(verrechnenMitSteuersatz);
                else
                    bemessungsgrundlage.Bemessungsgrundlage = cHelper.Round(bemessungsgrundlage.Bemessungsgrundlage + verrechnenMitSteuersatz.Bemessungsgrundlage, 2);
            }
            #endregion

            // The amounts are added with their signs. Example: 500.00 here and −120.00 on the
            // other item give 380.00.
            this.Ausstand = cHelper.Round(this.Ausstand + verrechnenMitOP.Ausstand, 2);

            // The entry is logged with the other item's amount, saved in the caller's transaction
            // and also appended to Historie.
            cDebitoren_OP_Historie h = new cDebitoren_OP_Historie(this.ConnectionString, this.Provider);
            h.OPNr = this.Nr;
            h.Position = h.ErmittlePosition(conn, trans);
            h.Aenderung_Ausstand = verrechnenMitOP.Ausstand;
            h.Aenderung_Datum = perDatum;
            h.Bezeichnung = "verrechnet";
            this.Historie.Add(h);
            h.SaveToDB(conn, trans);

            // The dunning level is cleared only when the caller asks for it. The value is written
            // by the update below.
            if (mahnstufeZuruecksetzen)
                this.Mahnstufe = 0;

            this.Geaendert_am = DateTime.Now;
            this.Geaendert_von = systembenutzer;

            // Writes only Ausstand, Mahnstufe and the change stamp of this item. The stored
            // geaendert_am takes a fresh DateTime.Now, not the property set above.
            using (cCommand cmd = new cCommand("UPDATE " + this.Tabellenname + " SET Ausstand=@Ausstand, Mahnstufe=@Mahnstufe, geaendert_am = @GeaendertAm, geaendert_von=@GeaendertVon WHERE Nr=@Nr", conn, trans))
            {
                cmd.Parameters.Add(new cParameter("@Ausstand", this.Ausstand));
                cmd.Parameters.Add(new cParameter("@Mahnstufe", this.Mahnstufe));
                cmd.Parameters.Add(new cParameter("@GeaendertAm", cHelper.DateOLEDBCompliant(DateTime.Now), cParameter.enDataType.DateTime));
                cmd.Parameters.Add(new cParameter("@GeaendertVon", systembenutzer));
                cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                cmd.ExecuteNonQuery();
            }

            // The other item gets the negated amount as its change, so both logs balance.
            h = new cDebitoren_OP_Historie(this.ConnectionString, this.Provider);
            h.OPNr = verrechnenMitOP.Nr;
            h.Position = h.ErmittlePosition(conn, trans);
            h.Aenderung_Ausstand = cHelper.Round(verrechnenMitOP.Ausstand * -1, 2);
            h.Aenderung_Datum = perDatum;
            h.Bezeichnung = "verrechnet";
            h.SaveToDB(conn, trans);

            // The other item's stored Ausstand is set to 0, which moves it from the open list to
            // the settled list.
            using (cCommand cmd = new cCommand("UPDATE " + this.Tabellenname + " SET Ausstand=@Ausstand, geaendert_am = @GeaendertAm, geaendert_von=@GeaendertVon WHERE Nr=@Nr", conn, trans))
            {
                cmd.Parameters.Add(new cParameter("@Ausstand", 0));
                cmd.Parameters.Add(new cParameter("@GeaendertAm", cHelper.DateOLEDBCompliant(DateTime.Now), cParameter.enDataType.DateTime));
                cmd.Parameters.Add(new cParameter("@GeaendertVon", systembenutzer));
                cmd.Parameters.Add(new cParameter("@Nr", verrechnenMitOP.Nr));
                cmd.ExecuteNonQuery();
            }
        }
    }
}
