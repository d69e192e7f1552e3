/*
 * Maps one general-ledger account row of the Konten table onto an object and adds account-specific
 * rules around the load, save and delete cycle inherited from cDatabaseObject. LoadFromDB reads
 * the row, its plan values and its extra fields, clones the result as a snapshot, then fills
 * balances and booking statistics. ValidateObject checks the input and uses that snapshot to
 * refuse changes of account kind that other rows still depend on. SaveToDB writes the row, then
 * the two child objects and a before/after history pair in one transaction, and renews the
 * snapshot. The Access and SQL Server providers differ throughout: on SQL Server lookups, views
 * and history rows are scoped by Mandant, and balances come from a per-year table.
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
using QuavoLix.UI;
using QuavoLix.UI.Grid;
using RalvaFen;

namespace PribeRel
{
    /// <summary>
    /// Account object bound to the Konten table. Properties marked IsFeld are persisted columns;
    /// the others are filled from joined tables by the view query and SerializeToJSON, or are read
    /// separately by LoadFromDB. Geladen, Clone, Relations, CheckRelations and the generic load,
    /// save and delete are inherited from cDatabaseObject, and the overrides here wrap them.
    /// </summary>
    public class cSachkonto : cDatabaseObject
    {
        /// <summary>
        /// Snapshot of the state as last loaded or saved, cloned in LoadFromDB and SaveToDB. It is
        /// null for an object that has been neither loaded nor saved; ValidateObject then skips its
        /// change-of-kind checks and historie writes nothing. checkHistorie and historie compare
        /// against it, so replacing it from outside changes what counts as a change and what is
        /// recorded as the old state.
        /// </summary>
        public cSachkonto sachkontoObjektGeladen;
        /// <summary>
        /// Set only by LoadFromDB: the number of Buchungen rows plus the number of Stapel_Buchungen
        /// rows that name this account on either side. It stays 0 until a load has run.
        /// </summary>
        private int _anzahlBuchungen;
        /// <summary>
        /// Short date of the newest Belegdatum in Buchungen for this account, or "-" when there is
        /// none. It stays empty until LoadFromDB has run.
        /// </summary>
        private string _letzteBuchung = string.Empty;
        /// <summary>
        /// Same as _letzteBuchung, but taken from Stapel_Buchungen.
        /// </summary>
        private string _letzteStapelbuchung = string.Empty;
        /// <summary>
        /// Identity string handed to the base class through ObjectGUID in the constructor.
        /// </summary>
        private const string objectGUID = "{61BEADDB-DBC1-41F3-A1D4-06248A2A6C8F}";

        #region Datenbankfelder
        
        /// <summary>
        /// Primary key and ValueMember, hidden in grid and dropdown. The child rows
        /// (Planwerte.Konto, Konten_Zusatzfelder.KontoNr), the relation checks and all booking
        /// queries key on this value, not on Kontonummer.
        /// </summary>
        [IsFeld(true)]
        [IsPrimaryKey(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }
        /// <summary>
        /// User-facing account number, DisplayMember and default ascending sort. ValidateObject
        /// requires it to be non-empty, all numeric and unique (per Mandant on SQL Server). The
        /// generated table stores at most 8 characters, and history rows are keyed by this value.
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Kontonummer", Tablename = "Konten", ColumnCaption = "Kontonummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "Kontonummer", Tablename = "Konten", ColumnCaption = "Kontonummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public string Kontonummer { get; set; }
        /// <summary>
        /// Required by ValidateObject; shown in both the grid and the dropdown.
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", Tablename = "Konten", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        [DisplayInGrid(Columnname = "Bezeichnung", Tablename = "Konten", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        public string Bezeichnung { get; set; }
        /// <summary>
        /// Not a Konten column. The grid reads it from the USt.Bezeichnung column of the view
        /// query, and SerializeToJSON sets it from the linked cUSt.
        /// </summary>
        [DisplayInGrid(ColumnCaption = "USt/VSt", Columnname = "Bezeichnung", Tablename = "USt", Visible = true, VisibleIndex = 3)]
        public string UStAnzeige { get; set; }
        /// <summary>
        /// Rate taken from the joined USt row and shown as a percentage with three decimals;
        /// nothing here writes it back.
        /// </summary>
        [DisplayInGrid(ColumnCaption = "USt-Satz", Columnname = "Satz", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Prozent, Nachkommastellen = 3, Visible = true, VisibleIndex = 4)]
        public double UStSatz { get; set; }
        /// <summary>
        /// Text column that tableViewData adds to the DataTable and fills from USt.Typ through
        /// GetUStTypBezeichnung; it stays empty when the account has no tax code.
        /// </summary>
        [DisplayInGrid(ColumnCaption = "USt-Typ", Columnname = "UStTyp", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 5)]
        public string UStTyp { get; set; }
        /// <summary>
        /// Text column filled by tableViewData from Konten.Typ through GetKontoTypBezeichnung.
        /// </summary>
        [DisplayInGrid(ColumnCaption = "Typ", Columnname = "Kontotyp", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 6)]
        public string Kontotyp { get; set; }
        /// <summary>
        /// Readable kind text computed per row by tableViewData from Sachkontoart. It is the only
        /// computed column that also appears in the dropdown.
        /// </summary>
        [DisplayInDropdown(ColumnCaption = "Sachkontoart", Columnname = "SachkontoartText", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 3)]
        [DisplayInGrid(ColumnCaption = "Sachkontoart", Columnname = "SachkontoartText", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 7)]
        public string SachkontoartText { get; set; }
        /// <summary>
        /// Key of the USt row. An explicit 0 on a tax account type fails with KeineUSt. When this
        /// is null, historie writes null for all four tax-related history columns, and the
        /// posting-account checks in ValidateObject are skipped.
        /// </summary>
        [IsFeld(true)]
        public int? USt { get; set; }
        /// <summary>
        /// Account type stored as the int of SMST_Win1AFiBu.EnumKONTO_TYP. The Umsatzsteuer and
        /// Vorsteuer values switch on the tax checks in ValidateObject.
        /// </summary>
        [IsFeld(true)]
        public int Typ { get; set; }
        /// <summary>
        /// Account kind stored as the int of EnumKONTO_SAKO_ART. It drives the view filter, which
        /// hides debtor and creditor personal accounts, and the change-of-kind checks that compare
        /// it with the snapshot.
        /// </summary>
        [IsFeld(true)]
        public int Sachkontoart { get; set; }
        /// <summary>
        /// Nr of the account that input tax is posted to. ValidateObject requires it for Vorsteuer
        /// accounts whose tax code is not the EG rate. Other accounts that hold this account's Nr
        /// here block a change away from the VST kinds.
        /// </summary>
        [IsFeld(true)]
        public int? VSt_verbuchen_auf_Konto { get; set; }
        /// <summary>
        /// Kontonummer of the linked input-tax account, read through the self-join alias
        /// VStVerbuchenAufKonto in the view and set by SerializeToJSON; the grid column is hidden
        /// by default.
        /// </summary>
        [DisplayInGrid(ColumnCaption = "VSt verbuchen auf Konto", Columnname = "Kontonummer", Tablename = "VStVerbuchenAufKonto", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = false, VisibleIndex = -1)]
        public string VSt_verbuchen_auf_Konto_Kontonummer { get; set; }
        /// <summary>
        /// Name of the linked input-tax account, from the same alias and also set by
        /// SerializeToJSON.
        /// </summary>
        [DisplayInGrid(ColumnCaption = "VSt verbuchen auf Kontobezeichnung", Columnname = "Bezeichnung", Tablename = "VStVerbuchenAufKonto", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = false, VisibleIndex = -1)]
        public string VSt_verbuchen_auf_Konto_Bezeichnung { get; set; }
        /// <summary>
        /// Counterpart of VSt_verbuchen_auf_Konto for output tax. It is required for Umsatzsteuer
        /// accounts unless the tax code is the EG rate or the zero rate.
        /// </summary>
        [IsFeld(true)]
        public int? USt_verbuchen_auf_Konto { get; set; }
        /// <summary>
        /// Kontonummer of the linked output-tax account, read through alias UStVerbuchenAufKonto.
        /// </summary>
        [DisplayInGrid(ColumnCaption = "USt verbuchen auf Konto", Columnname = "Kontonummer", Tablename = "UStVerbuchenAufKonto", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = false, VisibleIndex = -1)]
        public string USt_verbuchen_auf_Konto_Kontonummer { get; set; }
        /// <summary>
        /// Name of the linked output-tax account, from the same alias.
        /// </summary>
        [DisplayInGrid(ColumnCaption = "USt verbuchen auf Kontobezeichnung", Columnname = "Bezeichnung", Tablename = "UStVerbuchenAufKonto", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = false, VisibleIndex = -1)]
        public string USt_verbuchen_auf_Konto_Bezeichnung { get; set; }
        /// <summary>
        /// The sixteen balance properties carry no IsFeld mark. LoadFromDB reads them directly:
        /// from Konten on Access, and from Kontensalden for the chosen Wirtschaftsjahr on SQL
        /// Server. When no row is found they keep their earlier values.
        /// </summary>
        public double Vorjahressoll { get; set; }
        public double Vorjahressoll_2 { get; set; }
        public double Vorjahreshaben { get; set; }
        public double Vorjahreshaben_2 { get; set; }
        /// <summary>
        /// The opening values are the starting point of the saldo in AktuellerSaldoInfoText.
        /// </summary>
        public double Anfangssoll { get; set; }
        public double Anfangssoll_2 { get; set; }
        public double Anfangshaben { get; set; }
        public double Anfangshaben_2 { get; set; }
        /// <summary>
        /// Posted credit total; AktuellerSaldoInfoText subtracts it from Soll.
        /// </summary>
        public double Haben { get; set; }
        public double Haben_2 { get; set; }
        /// <summary>
        /// Batch balances are added to the saldo only when AktuellerSaldoInfoText is asked to
        /// include batch bookings.
        /// </summary>
        public double Stapelbuchung_Haben { get; set; }
        public double Stapelbuchung_Haben_2 { get; set; }
        public double Soll { get; set; }
        public double Soll_2 { get; set; }
        public double Stapelbuchung_Soll { get; set; }
        public double Stapelbuchung_Soll_2 { get; set; }
        /// <summary>
        /// Key into Laender. The view shows ISO code and name through alias UStLand, and historie
        /// stores the ISO code in place of the key.
        /// </summary>
        [IsFeld(true)]
        public int? Umsatzsteuerland { get; set; }
        /// <summary>
        /// ISO code of the tax country, from the view or from SerializeToJSON.
        /// </summary>
        [DisplayInGrid(ColumnCaption = "USt-Land ISO-Code", Columnname = "ISOCode", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = false, VisibleIndex = -1)]
        public string UStLandISOCode { get; set; }
        [DisplayInGrid(ColumnCaption = "USt-Land", Columnname = "Bezeichnung", Tablename = "UStLand", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = false, VisibleIndex = -1)]
        public string UStLandBezeichnung { get; set; }
        /// <summary>
        /// Persisted and shown in the grid; historie writes null when it is unset.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "USt-KZ", Columnname = "Umsatzsteuerkennzahl", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 8)]
        public short? Umsatzsteuerkennzahl { get; set; }
        /// <summary>
        /// Key into Gliederungskennzahlen. ValidateObject requires the Soll and Haben keys to be
        /// both set or both empty. historie stores the GKZNr of the referenced row, not the key.
        /// </summary>
        [IsFeld(true)]
        public int? Gliederungskennzahl_Soll { get; set; }
        [IsFeld(true)]
        public int? Gliederungskennzahl_Haben { get; set; }
        /// <summary>
        /// GKZNr read through view alias GliederungskennzahlenSoll. checkHistorie compares this
        /// display value as well as the key.
        /// </summary>
        [DisplayInGrid(ColumnCaption = "GKZ Soll", Columnname = "GKZNr", Tablename = "GliederungskennzahlenSoll", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 9)]
        public int? GKZSoll { get; set; }
        [DisplayInGrid(ColumnCaption = "GKZ Haben", Columnname = "GKZNr", Tablename = "GliederungskennzahlenHaben", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 10)]
        public int? GKZHaben { get; set; }
        /// <summary>
        /// Name of the Soll structure number, from the view or from SerializeToJSON through
        /// cGliederungskennzahlBilanz.
        /// </summary>
        [DisplayInGrid(ColumnCaption = "GKZ Soll-Bezeichnung", Columnname = "Bezeichnung", Tablename = "GliederungskennzahlenSoll", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 11)]
        public string GKZSollBezeichnung { get; set; }
        [DisplayInGrid(ColumnCaption = "GKZ Haben-Bezeichnung", Columnname = "Bezeichnung", Tablename = "GliederungskennzahlenHaben", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 12)]
        public string GKZHabenBezeichnung { get; set; }
        /// <summary>
        /// Key of the KER structure number. The view reads it through alias
        /// GliederungskennzahlenKER, and historie stores its GKZNr in GKZ3.
        /// </summary>
        [IsFeld(true)]
        public int? Gliederungskennzahl_KER { get; set; }
        /// <summary>
        /// GKZNr of the KER structure number, from the view; checkHistorie compares this value.
        /// </summary>
        [DisplayInGrid(ColumnCaption = "GKZ KER", Columnname = "GKZNr", Tablename = "GliederungskennzahlenKER", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 13)]
        public int? GKZKer { get; set; }
        [DisplayInGrid(ColumnCaption = "GKZ KER-Bezeichnung", Columnname = "Bezeichnung", Tablename = "GliederungskennzahlenKER", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 14)]
        public string Gliederungskennzahl_KERBezeichnung { get; set; }
        /// <summary>
        /// Account number used toward an interface; stored with at most 10 characters.
        /// </summary>
        [IsFeld(true)]
        public string Kontonummer_Schnittstelle { get; set; }
        [IsFeld(true)]
        public bool Eigenverbrauch { get; set; }
        /// <summary>
        /// Currency number. ValidateObject rejects 0 when a Bestandskonto is marked Fremdwaehrung.
        /// A null value is not equal to 0 and passes that check.
        /// </summary>
        [IsFeld(true)]
        public short? Waehrungennr { get; set; }
        [IsFeld(true)]
        public bool Fremdwaehrung { get; set; }
        [IsFeld(true)]
        public string Kontoinhaber_Zeile1 { get; set; }
        [IsFeld(true)]
        public string Kontoinhaber_Zeile2 { get; set; }
        [IsFeld(true)]
        public string IBAN { get; set; }
        /// <summary>
        /// Persisted flag that is also written to both history rows and compared by checkHistorie.
        /// </summary>
        [IsFeld(true)]
        public bool Zahllastkonto { get; set; }
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "GKZ E1a", Columnname = "GKZ_E1a", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = false, VisibleIndex = -1)]
        public string GKZ_E1a { get; set; }
        [IsFeld(true)]
        public bool Verrechnungskonto_FA { get; set; }
        [IsFeld(true)]
        public bool Nicht_auf_ZM { get; set; }
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "GKZ E1b", Columnname = "GKZ_E1b", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = false, VisibleIndex = -1)]
        public string GKZ_E1b { get; set; }
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "GKZ E1c", Columnname = "GKZ_E1c", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = false, VisibleIndex = -1)]
        public string GKZ_E1c { get; set; }
        /// <summary>
        /// Shown as a percentage with two decimals. Both history rows store it, and checkHistorie
        /// compares exact double values.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "Privatanteil", Columnname = "Privatanteil", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Prozent, Nachkommastellen = 2, Visible = false, VisibleIndex = -1)]
        public double Privatanteil { get; set; }
        /// <summary>
        /// historie uses it as Datum of the new-state row, and the snapshot's value as Datum of the
        /// old-state row.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "geändert am", Columnname = "geaendert_am", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date, Visible = true, VisibleIndex = 15)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }
        /// <summary>
        /// Becomes Systembenutzer in the history rows.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "geändert von", Columnname = "geaendert_von", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 16)]
        public string Geaendert_von { get; set; }
        [IsFeld(true)]
        public int? Banknr { get; set; }
        [IsFeld(true)]
        public string Bankkontonummer { get; set; }
        [IsFeld(true)]
        public bool Anzahlungskonto { get; set; }
        [IsFeld(true)]
        public string SchabloneGuid { get; set; }
        [IsFeld(true)]
        public string KostentraegerGuid { get; set; }
        [IsFeld(true)]
        public string KostenstelleGuid { get; set; }
        [IsFeld(true)]
        public bool KoReAutomatik { get; set; }
        [IsFeld(true)]
        public int? KoReZuordnung { get; set; }
        [IsFeld(true)]
        public int? Gemeinkostenart { get; set; }
        [IsFeld(true)]
        public bool KoReFix { get; set; }
        [IsFeld(true)]
        public string Verteilungsgrundlage { get; set; }
        /// <summary>
        /// Shown as a boolean grid column named Gesperrt; hidden by default.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "Gesperrt", Columnname = "Buchungssperre", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean, Visible = false, VisibleIndex = -1)]
        public bool Buchungssperre { get; set; }
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "GKZ K1", Columnname = "GKZ_K1", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = false, VisibleIndex = -1)]
        public string GKZ_K1 { get; set; }
        [IsFeld(true)]
        [DisplayInGrid(ColumnCaption = "GKZ E6a", Columnname = "GKZ_E6a", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = false, VisibleIndex = -1)]
        public string GKZ_E6a { get; set; }
        [IsFeld(true)]
        public string AfaKostenstelleGuid { get; set; }
        [IsFeld(true)]
        public bool AfaKonto { get; set; }
        [IsFeld(true)]
        public bool Nicht_abziehbar_ReverseCharge { get; set; }
        /// <summary>
        /// When set on a creditor-kind account, keeps that account in the view despite the
        /// personal-account filter.
        /// </summary>
        [IsFeld(true)]
        public bool KrediSachkonto { get; set; }
        /// <summary>
        /// Tenant column, persisted only on SQL Server. The SQL Server duplicate check, view,
        /// history and next-number lookup all filter by it or stamp it; Access ignores it.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }
        /// <summary>
        /// Not a Konten column. It selects the year for Planwerte and, on SQL Server, the
        /// Kontensalden row. When it is null on SQL Server, plan values load without a year filter
        /// and no balances are read.
        /// </summary>
        public int? Wirtschaftsjahr { get; set; }
        /// <summary>
        /// When true, SaveToDB saves the row and the children but writes no history.
        /// </summary>
        public bool HistorieUnterdruecken { get; set; }
        /// <summary>
        /// Child object keyed by Konto = Nr and Wirtschaftsjahr. The constructor creates it empty,
        /// LoadFromDB replaces it, and SaveToDB saves it inside its own transaction.
        /// </summary>
        public cSachkontoPlanwerte Planwerte { get; set; }
        /// <summary>
        /// Child object keyed by KontoNr and marked for JSON output. Its SoLei and
        /// Dreiecksgeschaeft flags feed historie and checkHistorie, so it has to be present both on
        /// this object and on the snapshot.
        /// </summary>
        [SerializeToJson(true)]
        public cKonten_Zusatzfelder Konten_Zusatzfelder { get; set; }
#endregion

        /// <summary>
        /// Filled by LoadFromDB; read-only for callers.
        /// </summary>
        public int AnzahlBuchungen
        {
            get { return _anzahlBuchungen; }
        }

        public string LetzteBuchung
        {
            get { return _letzteBuchung; }
        }

        public string LetzteStapelbuchung
        {
            get { return _letzteStapelbuchung; }
        }

        /// <summary>
        /// Sets table name, dialog texts and display/value members. It creates empty child objects
        /// so that a new account can be saved without being loaded first. The Relations entries
        /// pair each table column that may hold this Nr with a refusal text; DeleteFromDB runs
        /// CheckRelations over them before deleting anything.
        /// </summary>
        public cSachkonto(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Konten";
            ObjectGUID = objectGUID;
            NeuSpeichernText = "Soll das neue Sachkonto gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Sachkontos gespeichert werden?";
            NeuFormText = "Sachkonto neu";
            BearbeitenFormText = "Sachkonto bearbeiten";
            LoeschenFrageText = "Konto löschen?";
            LoeschenFrageTextMehrfach = "Markierte Sachkonten löschen?";
            // This qualified name matches the column the view query returns for the account
            // number, which the SQL Server query produces through its alias.
            DisplayMember = "Konten.Kontonummer";
            ValueMember = "Nr";
            Planwerte = new cSachkontoPlanwerte(ConnectionString, Provider);
            Konten_Zusatzfelder = new cKonten_Zusatzfelder(ConnectionString, Provider);
            // Buchungen and Stapel_Buchungen each get two entries, one for each side of a booking,
            // because an account can be referenced as Sollkonto or as Habenkonto.
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Buchungen", FremdtabelleFeld = "Sollkonto", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch für Buchungen im Hauptbuch benötigt wird!" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Buchungen", FremdtabelleFeld = "Habenkonto", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch für Buchungen im Hauptbuch benötigt wird!" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Stapel_Buchungen", FremdtabelleFeld = "Sollkonto", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch für Buchungen im Stapel benötigt wird!" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Stapel_Buchungen", FremdtabelleFeld = "Habenkonto", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch für Buchungen im Stapel benötigt wird!" });
            // The USt table refers to accounts for the received and the granted cash discounts, so
            // each of these gets its own entry.
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "USt", FremdtabelleFeld = "ErhalteneSkonti", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch in den USt-Sätzen benötigt wird!" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "USt", FremdtabelleFeld = "GewaehrteSkonti", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch in den USt-Sätzen benötigt wird!" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Kreditoren_OP", FremdtabelleFeld = "Kontonummer", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch in den Kreditoren OP's benötigt wird!" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Debitoren_OP", FremdtabelleFeld = "Kontonummer", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch in den Debitoren OP's benötigt wird!" });
            // Self-reference: personal accounts store the Nr of their collective account in
            // DBKontoNr.
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Konten", FremdtabelleFeld = "DBKontoNr", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es noch als Sammelkonto für Personenkonten verwendet wird!" });
            // Each mandatory-account slot of Einstellungen is a separate column and gets its own
            // entry, so an account still assigned to any slot is caught.
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Einstellungen", FremdtabelleFeld = "Pflichtkonto_1", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es als Pflichtkonto Saldovortrag Bestandskonto verwendet wird" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Einstellungen", FremdtabelleFeld = "Pflichtkonto_2", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es als Pflichtkonto Saldovortrag Debitoren verwendet wird" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Einstellungen", FremdtabelleFeld = "Pflichtkonto_3", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es als Pflichtkonto Saldovortrag Kreditoren verwendet wird" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Einstellungen", FremdtabelleFeld = "Pflichtkonto_4", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es als Pflichtkonto Kursgewinne verwendet wird" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Einstellungen", FremdtabelleFeld = "Pflichtkonto_5", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es als Pflichtkonto Kursverluste verwendet wird" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Einstellungen", FremdtabelleFeld = "Pflichtkonto_6", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es als Pflichtkonto Jahresgewinn/Jahresverlust verwendet wird" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Einstellungen", FremdtabelleFeld = "Pflichtkonto_7", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es als Pflichtkonto Ergebnisvortrag verwendet wird" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Einstellungen", FremdtabelleFeld = "Pflichtkonto_8", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es als Pflichtkonto Verrechnungskonto erhaltene Anzahlungen verwendet wird" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Einstellungen", FremdtabelleFeld = "Pflichtkonto_9", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es als Pflichtkonto Verrechnungskonto geleistete Anzahlungen verwendet wird" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Einstellungen", FremdtabelleFeld = "Pflichtkonto_USt_nicht_faellig", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es als Pflichtkonto USt nicht fällig verwendet wird" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Einstellungen", FremdtabelleFeld = "Pflichtkonto_VSt_nicht_faellig", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es als Pflichtkonto VSt nicht fällig verwendet wird" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Einstellungen", FremdtabelleFeld = "Pflichtkonto_Gewinnausschuettung", MeldungLoeschen = "Das Konto kann nicht gelöscht werden, da es als Pflichtkonto Gewinnausschüttung verwendet wird" });
        }

        /// <summary>
        /// Runs checks in a fixed order and returns the first failing enValidation value, or OK.
        /// Field checks come first, then database lookups. Last come the checks that need a
        /// snapshot and refuse a change of account kind while other rows depend on the old kind.
        /// One connection is opened at the start and shared by every lookup, including the cUSt
        /// load.
        /// </summary>
        public override object ValidateObject()
        {
            cUSt ust;

            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                // Empty-number and empty-name checks return before any query, even though the
                // connection is already open.
                if (string.IsNullOrEmpty(this.Kontonummer))
                {
                    return enValidation.KeineKontonummer;
                }

                if (string.IsNullOrEmpty(this.Bezeichnung))
                {
                    return enValidation.KeineBezeichnung;
                }

                // The duplicate check runs only for objects not loaded from the database. A loaded
                // account keeps its own number, and the query would otherwise count its own row.
                if (this.Geladen == false)
                {
                    string cmdtext = string.Empty;

                    // On SQL Server numbers are unique per Mandant, which matches the unique index
                    // over Kontonummer and Mandant created by DatenbanktabelleErstellen.
                    if (Provider == cConnection.enProvider.Access)
                    {
                        cmdtext = "SELECT COUNT(Nr) FROM Konten WHERE Kontonummer=@Kontonummer";
                    }
                    else
                    {
                        cmdtext = "SELECT COUNT(Nr) FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                    }

                    using (cCommand cmd = new cCommand(cmdtext, conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Kontonummer", this.Kontonummer));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                        }

                        if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                        {
                            return enValidation.KontonummerVorhanden;
                        }
                    }
                }

                // Tests each character with cHelper.IsNumeric; an empty number was already
                // rejected above. For example, 4000A fails at the fifth character and returns
                // KontonummerAlphanummerisch.
                for (int i = 0; i < this.Kontonummer.Length; i++)
                {
                    if (!cHelper.IsNumeric(this.Kontonummer.Substring(i, 1)))
                    {
                        return enValidation.KontonummerAlphanummerisch;
                    }
                }

                // Nullable comparison: a null USt is not equal to 0, so only an explicit 0 on an
                // Umsatzsteuer or Vorsteuer account yields KeineUSt.
                if (this.USt == 0 && (this.Typ == (int)SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_Umsatzsteuer || this.Typ == (int)SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_Vorsteuer))
                {
                    return enValidation.KeineUSt;
                }

                // ust stays null when no tax code is set, and that switches off both
                // posting-account checks below.
                ust = null;
                if (this.USt != null)
                {
                    ust = new cUSt(this.ConnectionString, this.Provider);
                    ListDictionary ust_where = new ListDictionary();
                    ust_where.Add("Nr", this.USt);

                    // Loads the tax code over the shared connection so that its Typ and Satz can
                    // be checked.
                    if (ust.LoadFromDB(conn, ust_where))
                    {
                        // An expense account may not carry a construction-services tax code with
                        // rate 0.
                        if (this.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto && ust.Typ == (int)SMST_Win1AFiBu.EnumUST_TYP.UST_TYP_Bauleistungen && ust.Satz == 0)
                        {
                            return enValidation.AufwandKontoMitBauleistung;
                        }
                    }
                }

                // A Vorsteuer account needs an input-tax posting account unless its code is the EG
                // rate. cHelper.VarToInt turns the nullable key into the int that is compared with
                // 0.
                if (this.Typ == (int)SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_Vorsteuer && ust != null && ust.Typ != (int)SMST_Win1AFiBu.EnumUST_TYP.UST_TYP_EG_Steuersatz && cHelper.VarToInt(this.VSt_verbuchen_auf_Konto) == 0)
                {
                    return enValidation.KeinVStKonto;
                }

                // An Umsatzsteuer account needs an output-tax posting account unless its code is
                // the EG rate or the zero rate.
                if (this.Typ == (int)SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_Umsatzsteuer && ust != null && ust.Typ != (int)SMST_Win1AFiBu.EnumUST_TYP.UST_TYP_EG_Steuersatz && ust.Typ != (int)SMST_Win1AFiBu.EnumUST_TYP.UST_TYP_Nullsteuersatz && cHelper.VarToInt(this.USt_verbuchen_auf_Konto) == 0)
                {
                    return enValidation.KeinUStKonto;
                }

                // A foreign-currency Bestandskonto needs a currency number other than 0.
                if (this.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto && this.Fremdwaehrung == true && this.Waehrungennr == 0)
                {
                    return enValidation.KeineWaehrung;
                }

                // The Soll and Haben structure numbers come as a pair. Soll 5 with Haben 0 fails
                // here, Soll 0 with Haben 5 fails in the next check, and both set or both 0
                // passes.
                if (cHelper.VarToInt(this.Gliederungskennzahl_Soll) > 0 && cHelper.VarToInt(this.Gliederungskennzahl_Haben) == 0)
                {
                    return enValidation.NurEineGliederungskennzahl;
                }

                if (cHelper.VarToInt(this.Gliederungskennzahl_Soll) == 0 && cHelper.VarToInt(this.Gliederungskennzahl_Haben) > 0)
                {
                    return enValidation.NurEineGliederungskennzahl;
                }

                // From here the kind as loaded is compared with the kind now requested; new
                // objects have no snapshot and skip this block.
                if (this.sachkontoObjektGeladen != null)
                {
                    // A debtor or creditor collective account may change its kind only while no
                    // account points to it through DBKontoNr.
                    if (this.sachkontoObjektGeladen.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorensammelkonto || this.sachkontoObjektGeladen.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorensammelkonto)
                    {
                        //Wurde der Kontotyp verändert?
                        if (this.sachkontoObjektGeladen.Sachkontoart != this.Sachkontoart)
                        {
                            using (cCommand cmd = new cCommand("SELECT COUNT(Nr) FROM Konten WHERE DBKontoNr=@Sammelkonto", conn))
                            {
                                cmd.Parameters.Add(new cParameter("@Sammelkonto", this.Nr));

                                if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                                {
                                    return enValidation.KontoTypAenderungSammelkonto;
                                }
                            }
                        }
                    }

                    // A creditor account may not become another kind while Kreditoren_OP still
                    // holds rows for it. This check tests the new kind directly, not any change of
                    // kind.
                    if (this.sachkontoObjektGeladen.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto && this.Sachkontoart != (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                    {
                        //OP prüfen
                        using (cCommand cmd = new cCommand("SELECT COUNT(Nr) FROM Kreditoren_OP WHERE Kontonummer=@KontoNr", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@KontoNr", this.Nr));

                            if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                            {
                                return enValidation.AenderungKredSachkontoOPVorhanden;
                            }
                        }
                    }
                }

                if (this.sachkontoObjektGeladen != null)
                {
                    // An account of the UST kinds may change kind only while no other account
                    // names its Nr in USt_verbuchen_auf_Konto. The VST block below does the same
                    // for VSt_verbuchen_auf_Konto, and both return AenderungSteuerkontoZugewiesen.
                    if (this.sachkontoObjektGeladen.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto || this.sachkontoObjektGeladen.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU || this.sachkontoObjektGeladen.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen)
                    {
                        //Wurde der Kontotyp verändert?
                        if (this.sachkontoObjektGeladen.Sachkontoart != this.Sachkontoart)
                        {
                            using (cCommand cmd = new cCommand("SELECT COUNT(Nr) FROM Konten WHERE USt_verbuchen_auf_Konto=@KontoNr", conn))
                            {
                                cmd.Parameters.Add(new cParameter("@KontoNr", this.Nr));

                                if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                                {
                                    return enValidation.AenderungSteuerkontoZugewiesen;
                                }
                            }
                        }
                    }

                    if (this.sachkontoObjektGeladen.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto || this.sachkontoObjektGeladen.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU || this.sachkontoObjektGeladen.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen)
                    {
                        //Wurde der Kontotyp verändert?
                        if (this.sachkontoObjektGeladen.Sachkontoart != this.Sachkontoart)
                        {
                            using (cCommand cmd = new cCommand("SELECT COUNT(Nr) FROM Konten WHERE VSt_verbuchen_auf_Konto=@KontoNr", conn))
                            {
                                cmd.Parameters.Add(new cParameter("@KontoNr", this.Nr));

                                if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                                {
                                    return enValidation.AenderungSteuerkontoZugewiesen;
                                }
                            }
                        }
                    }
                }
            }

            // Reached only when every check has passed; the connection is already disposed by
            // then.
            return enValidation.OK;
        }

        /// <summary>
        /// Schema upgrade step called with a version number, inside the caller's transaction. Only
        /// version 2010 does any work here: it drops VATAntrag from SachkontenHistorie. Every
        /// version returns true, including those that change nothing.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            if (version == 2010)
            {
                using (cCommand cmd = new cCommand("ALTER TABLE SachkontenHistorie DROP COLUMN VATAntrag", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            return true;
        }

        /// <summary>
        /// Creates Konten, its unique number index, SachkontenHistorie, Debi_Kredi_Historie and
        /// MaxAusstandDebitoren in one transaction. If any statement fails, all of them are rolled
        /// back and the exception is rethrown wrapped with the same message. Column types differ by
        /// provider: Long, Double and LongText on Access; int, float and nvarchar(max) on SQL
        /// Server.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            DbTransaction trans = null;

            try
            {
                trans = conn.BeginTransaction();

                StringBuilder stb = new StringBuilder();
                // Access Konten carries the sixteen balance columns that LoadFromDB reads on that
                // provider. The SQL Server variant omits them and adds Mandant NOT NULL instead.
                // The address, dunning and payment-term columns belong to personal accounts kept
                // in the same table, and this class maps none of them.
                if (this.Provider == cConnection.enProvider.Access)
                {
                    stb.Append("CREATE TABLE [Konten] ([Nr] Long PRIMARY KEY, [Kontonummer] VarChar(8), [Bezeichnung] VarChar(50), [USt] Long, [Typ] Short, [Sachkontoart] Short, ");
                    stb.Append("[VSt_verbuchen_auf_Konto] Long, [USt_verbuchen_auf_Konto] Long, [Vorjahressoll] Double, [Vorjahressoll_2] Double, [Vorjahreshaben] Double, ");
                    stb.Append("[Vorjahreshaben_2] Double, [Anfangssoll] Double, [Anfangssoll_2] Double, [Anfangshaben] Double, [Anfangshaben_2] Double, [Haben] Double, ");
                    stb.Append("[Haben_2] Double, [Stapelbuchung_Haben] Double, [Stapelbuchung_Haben_2] Double, [Soll] Double, [Soll_2] Double, [Stapelbuchung_Soll] Double, ");
                    stb.Append("[Stapelbuchung_Soll_2] Double, [Umsatzsteuerland] Long, [Umsatzsteuerkennzahl] Short, [Gliederungskennzahl_Soll] Long, [Gliederungskennzahl_Haben] Long, ");
                    stb.Append("[Gliederungskennzahl_KER] Long, [Kontonummer_Schnittstelle] VarChar(10), [Eigenverbrauch] Bit NOT NULL, [Firmenname] VarChar(50), ");
                    stb.Append("[Zusatz] VarChar(50), [Strasse] VarChar(50), [Land] VarChar(2), [PLZ] VarChar(8), [Ort] VarChar(50), [EMailadresse] LongText, ");
                    stb.Append("[Telefon] VarChar(25), [Mobil] VarChar(25), [Fax] VarChar(25), [Anmerkung] LongText, [Ansprechpartner] VarChar(50), [Zahlungszielnr] Long, ");
                    stb.Append("[Waehrungennr] Short, [mahnen] Bit NOT NULL, [Tage1] Long, [Skonto1] Double, [Tage2] Long, [Skonto2] Double, [TageNetto] Long, [UID] VarChar(25), ");
                    stb.Append("[zediert] Bit NOT NULL, [Fremdwaehrung] Bit NOT NULL, [ZessionsvermerkNr] Long, [DBKontoNr] Long, [Kontoinhaber_Zeile1] VarChar(255), ");
                    stb.Append("[Kontoinhaber_Zeile2] VarChar(255), [IBAN] VarChar(35), [Zahllastkonto] Bit NOT NULL, [GKZ_E1a] VarChar(10), [Verrechnungskonto_FA] Bit NOT NULL, ");
                    stb.Append("[nicht_auf_ZM] Bit NOT NULL, [GKZ_E1b] VarChar(10), [GKZ_E1c] VarChar(10), [Privatanteil] Double, [Einzug] Short, [geaendert_am] DateTime, ");
                    stb.Append("[geaendert_von] VarChar(35), [Banknr] Long, [Bankkontonummer] VarChar(25), [Anzahlungskonto] Bit NOT NULL, [SchabloneGuid] VarChar(70), ");
                    stb.Append("[KostenstelleGuid] VarChar(70), [KostentraegerGuid] VarChar(70), [KoReAutomatik] Bit NOT NULL, [KoReZuordnung] Long, [Gemeinkostenart] Long, ");
                    stb.Append("[KoReFix] Bit NOT NULL, [Verteilungsgrundlage] VarChar(50), [Buchungssperre] Bit NOT NULL, [GKZ_K1] VarChar(10), [GKZ_E6a] VarChar(10), ");
                    stb.Append("[AfaKostenstelleGuid] VarChar(70), [AfaKonto] Bit NOT NULL, [Umsatzsteuerkennzahl2] Long, [Nicht_abziehbar_ReverseCharge] Bit NOT NULL, ");
                    stb.Append("[KrediSachkonto] Bit NOT NULL, [EinzugVerfahren] Long, [Einmalkonto] Bit NOT NULL)");
                }
                else
                {
                    stb.Append("CREATE TABLE [Konten] ([Nr] int PRIMARY KEY, [Kontonummer] nvarchar(8) NOT NULL, [Bezeichnung] nvarchar(50), [USt] int, [Typ] smallint, [Sachkontoart] smallint, ");
                    stb.Append("[VSt_verbuchen_auf_Konto] int, [USt_verbuchen_auf_Konto] int, ");
                    stb.Append("[Umsatzsteuerland] int, [Umsatzsteuerkennzahl] smallint, [Gliederungskennzahl_Soll] int, [Gliederungskennzahl_Haben] int, ");
                    stb.Append("[Gliederungskennzahl_KER] int, [Kontonummer_Schnittstelle] nvarchar(10), [Eigenverbrauch] Bit, [Firmenname] nvarchar(50), ");
                    stb.Append("[Zusatz] nvarchar(50), [Strasse] nvarchar(50), [Land] nvarchar(2), [PLZ] nvarchar(8), [Ort] nvarchar(50), [EMailadresse] nvarchar(max), ");
                    stb.Append("[Telefon] nvarchar(25), [Mobil] nvarchar(25), [Fax] nvarchar(25), [Anmerkung] nvarchar(max), [Ansprechpartner] nvarchar(50), [Zahlungszielnr] int, ");
                    stb.Append("[Waehrungennr] smallint, [mahnen] Bit, [Tage1] int, [Skonto1] float, [Tage2] int, [Skonto2] float, [TageNetto] int, [UID] nvarchar(25), ");
                    stb.Append("[zediert] Bit, [Fremdwaehrung] Bit, [ZessionsvermerkNr] int, [DBKontoNr] int, [Kontoinhaber_Zeile1] nvarchar(255), ");
                    stb.Append("[Kontoinhaber_Zeile2] nvarchar(255), [IBAN] nvarchar(35), [Zahllastkonto] Bit NOT NULL, [GKZ_E1a] nvarchar(10), [Verrechnungskonto_FA] Bit NOT NULL, ");
                    stb.Append("[nicht_auf_ZM] Bit, [GKZ_E1b] nvarchar(10), [GKZ_E1c] nvarchar(10), [Privatanteil] float, [Einzug] smallint, [geaendert_am] DateTime, ");
                    stb.Append("[geaendert_von] nvarchar(35), [Banknr] int, [Bankkontonummer] nvarchar(25), [Anzahlungskonto] Bit, [SchabloneGuid] nvarchar(70), ");
                    stb.Append("[KostenstelleGuid] nvarchar(70), [KostentraegerGuid] nvarchar(70), [KoReAutomatik] Bit, [KoReZuordnung] int, [Gemeinkostenart] int, ");
                    stb.Append("[KoReFix] Bit, [Verteilungsgrundlage] nvarchar(50), [Buchungssperre] Bit, [GKZ_K1] nvarchar(10), [GKZ_E6a] nvarchar(10), ");
                    stb.Append("[AfaKostenstelleGuid] nvarchar(70), [AfaKonto] Bit, [Umsatzsteuerkennzahl2] int, [Nicht_abziehbar_ReverseCharge] Bit, ");
                    stb.Append("[KrediSachkonto] Bit NOT NULL, [EinzugVerfahren] int, [Einmalkonto] Bit, [Mandant] int NOT NULL)");
                }

                using (cCommand cmd = new cCommand(stb.ToString(), conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                string cmdtext = string.Empty;
                // Uniqueness of Kontonummer is global on Access and per Mandant on SQL Server.
                // ValidateObject and ErmittleNaechsteFreieKontonummer check the same scope.
                if (this.Provider == cConnection.enProvider.Access)
                {
                    cmdtext = "CREATE UNIQUE INDEX [Index_Kontonummer] ON [Konten] ([Kontonummer]) WITH DISALLOW NULL";
                }
                else
                {
                    cmdtext = "CREATE UNIQUE NONCLUSTERED INDEX [Index_Kontonummer] ON [Konten] ([Kontonummer], [Mandant])";
                }
                using (cCommand cmd = new cCommand(cmdtext, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // History table written by historie: at most one current row per account
                // (DSAktuell true) plus the earlier states collected over time. Foreign keys are
                // stored as readable texts, so each row keeps the names and numbers that were
                // valid when it was written.
                stb = new StringBuilder();
                if (this.Provider == cConnection.enProvider.Access)
                {
                    stb.Append("CREATE TABLE [SachkontenHistorie] ([Nr] Long NOT NULL IDENTITY(1,1), [Datum] DateTime, [Systembenutzer] VarChar(255), [Rechnername] VarChar(255), [Kontonummer] VarChar(8), [Bezeichnung] VarChar(50), ");
                    stb.Append("[Typ] VarChar(50), [Sachkontoart] VarChar(100), [Privatanteil] Double, [Zahllastkonto] Bit NOT NULL, [Verrechnungskonto_FA] Bit NOT NULL, [USt] VarChar(100), [Vst_Verbuchen_auf_Konto] VarChar(50), ");
                    stb.Append("[Ust_Verbuchen_auf_Konto] VarChar(50), [Umsatzsteuerland] VarChar(100), [Umsatzsteuerkennzahl] VarChar(50), [DSAktuell] Bit NOT NULL, [USTKennzahl2] VarChar(30), [VATAntrag] Bit NOT NULL, ");
                    stb.Append("[SoLei] Bit NOT NULL, [Dreiecksgeschaeft] Bit NOT NULL, [GKZ1] VarChar(255), [GKZ2] VarChar(255), [GKZ3] VarChar(255))");
                }
                else
                {
                    stb.Append("CREATE TABLE [SachkontenHistorie] ([Nr] int NOT NULL IDENTITY(1,1), [Datum] DateTime, [Systembenutzer] nvarchar(255), [Rechnername] nvarchar(255), [Kontonummer] nvarchar(8), [Bezeichnung] nvarchar(50), ");
                    stb.Append("[Typ] nvarchar(50), [Sachkontoart] nvarchar(100), [Privatanteil] float, [Zahllastkonto] Bit NOT NULL, [Verrechnungskonto_FA] Bit NOT NULL, [USt] nvarchar(100), [Vst_Verbuchen_auf_Konto] nvarchar(50), ");
                    stb.Append("[Ust_Verbuchen_auf_Konto] nvarchar(50), [Umsatzsteuerland] nvarchar(100), [Umsatzsteuerkennzahl] nvarchar(50), [DSAktuell] Bit NOT NULL, [USTKennzahl2] nvarchar(30), [VATAntrag] Bit NOT NULL, ");
                    stb.Append("[SoLei] Bit NOT NULL, [Dreiecksgeschaeft] Bit NOT NULL, [GKZ1] nvarchar(255), [GKZ2] nvarchar(255), [GKZ3] nvarchar(255), [Mandant] int NOT NULL)");
                }

                using (cCommand cmd = new cCommand(stb.ToString(), conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // History table for debtor and creditor accounts. This class only creates it and
                // writes no rows to it.
                stb = new StringBuilder();
                if (this.Provider == cConnection.enProvider.Access)
                {
                    stb.Append("CREATE TABLE [Debi_Kredi_Historie] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Datum] DateTime, [Systembenutzer] VarChar(255), [Rechnername] VarChar(255), [Kontonummer] VarChar(12), ");
                    stb.Append("[Bezeichnung] VarChar(50), [Firmenname] VarChar(50), [Zusatz] VarChar(50), [Strasse] VarChar(50), [Land] VarChar(2), [PLZ] VarChar(6), [Ort] VarChar(50), [EMailadresse] LongText, ");
                    stb.Append("[Telefon] VarChar(25), [Mobil] VarChar(25), [Fax] VarChar(25), [Anmerkung] LongText, [Ansprechpartner] VarChar(50), [Zahlungsziel] VarChar(255), [Waehrung] VarChar(10), [mahnen] Bit NOT NULL, ");
                    stb.Append("[Tage1] Long, [Skonto1] Double, [Tage2] Long, [Skonto2] Double, [TageNetto] Long, [UID] VarChar(25), [Bankkontonummer] VarChar(25), [Bankbezeichnung] VarChar(255), [Buchungssperre] Bit NOT NULL, ");
                    stb.Append("[Sammelkonto] VarChar(10), [IsDebi] Long, [DSAktuell] Bit NOT NULL)");
                }
                else
                {
                    stb.Append("CREATE TABLE [Debi_Kredi_Historie] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Datum] DateTime, [Systembenutzer] nvarchar(255), [Rechnername] nvarchar(255), [Kontonummer] nvarchar(12), ");
                    stb.Append("[Bezeichnung] nvarchar(50), [Firmenname] nvarchar(50), [Zusatz] nvarchar(50), [Strasse] nvarchar(50), [Land] nvarchar(2), [PLZ] nvarchar(8), [Ort] nvarchar(50), [EMailadresse] nvarchar(max), ");
                    stb.Append("[Telefon] nvarchar(25), [Mobil] nvarchar(25), [Fax] nvarchar(25), [Anmerkung] nvarchar(max), [Ansprechpartner] nvarchar(50), [Zahlungsziel] nvarchar(255), [Waehrung] nvarchar(10), [mahnen] Bit, ");
                    stb.Append("[Tage1] int, [Skonto1] float, [Tage2] int, [Skonto2] float, [TageNetto] int, [UID] nvarchar(25), [Bankkontonummer] nvarchar(25), [Bankbezeichnung] nvarchar(255), [Buchungssperre] Bit, ");
                    stb.Append("[Sammelkonto] nvarchar(10), [IsDebi] int, [DSAktuell] Bit NOT NULL, [Mandant] int NOT NULL)");
                }

                using (cCommand cmd = new cCommand(stb.ToString(), conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // Table of per-debtor limits; this class only creates it.
                if (this.Provider == cConnection.enProvider.Access)
                {
                    cmdtext = "CREATE TABLE [MaxAusstandDebitoren] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [DebitorenKonto] Long, [MaxAusstand] Double)";
                }
                else
                {
                    cmdtext = "CREATE TABLE [MaxAusstandDebitoren] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [DebitorenKonto] int, [MaxAusstand] float)";
                }

                using (cCommand cmd = new cCommand(cmdtext, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // Commit is reached only after all five statements have succeeded.
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs the same synchronous query as TableView on a thread-pool thread through Task.Run,
        /// so the calling thread is not blocked while the database work itself stays synchronous.
        /// </summary>
        public override async Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            return await Task.Run(() => { return tableViewData(where, orderby, parameter); });
        }

        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            return tableViewData(where, orderby, parameter);
        }

        /// <summary>
        /// Builds the grid and dropdown query over Konten. It left-joins USt, three aliases of
        /// Gliederungskennzahlen, two self-joins for the posting accounts, and Laender, so accounts
        /// without a reference still appear with null columns. where and orderby are appended as
        /// raw SQL text, so each must bring its own leading space and WHERE or ORDER BY keyword.
        /// </summary>
        private DataTable tableViewData(string where, string orderby, List<cParameter> parameter = null)
        {
            StringBuilder cmdtext = new StringBuilder();
            if (Provider == cConnection.enProvider.Access)
            {
                cmdtext.Append("SELECT Konten.Nr, Konten.Kontonummer, Konten.Bezeichnung, USt.Bezeichnung, USt.Satz, Konten.Typ, USt.Typ, Konten.Sachkontoart, Konten.Umsatzsteuerkennzahl, GliederungskennzahlenSoll.GKZNr, ");
                cmdtext.Append("GliederungskennzahlenHaben.GKZNr, GliederungskennzahlenSoll.Bezeichnung, GliederungskennzahlenHaben.Bezeichnung, GliederungskennzahlenKER.GKZNr, GliederungskennzahlenKER.Bezeichnung, ");
                cmdtext.Append("Konten.geaendert_am, Konten.geaendert_von, Konten.Privatanteil, VStVerbuchenAufKonto.Kontonummer, VStVerbuchenAufKonto.Bezeichnung, UStVerbuchenAufKonto.Kontonummer, UStVerbuchenAufKonto.Bezeichnung, Konten.Eigenverbrauch, ");
                cmdtext.Append("Konten.GKZ_E1a, Konten.GKZ_E1b, Konten.GKZ_E1c, Konten.GKZ_E6a, Konten.GKZ_K1, Konten.Buchungssperre, UStLand.ISOCode, UStLand.Bezeichnung ");
            }
            else
            {
                // The aliases give the SQL Server result columns dotted names such as Konten.Typ
                // and USt.Typ. The row loop below and the DisplayInGrid Tablename/Columnname pairs
                // expect those names.
                cmdtext.Append("SELECT Konten.Nr, Konten.Kontonummer AS [Konten.Kontonummer], Konten.Bezeichnung AS [Konten.Bezeichnung], USt.Bezeichnung AS[USt.Bezeichnung], USt.Satz, Konten.Typ AS[Konten.Typ], USt.Typ AS[USt.Typ], ");
                cmdtext.Append("Konten.Sachkontoart, Konten.Umsatzsteuerkennzahl, GliederungskennzahlenSoll.GKZNr AS [GliederungskennzahlenSoll.GKZNr], GliederungskennzahlenHaben.GKZNr AS [GliederungskennzahlenHaben.GKZNr], ");
                cmdtext.Append("GliederungskennzahlenSoll.Bezeichnung AS [GliederungskennzahlenSoll.Bezeichnung], GliederungskennzahlenHaben.Bezeichnung AS [GliederungskennzahlenHaben.Bezeichnung], ");
                cmdtext.Append("GliederungskennzahlenKER.GKZNr AS [GliederungskennzahlenKER.GKZNr], GliederungskennzahlenKER.Bezeichnung AS [GliederungskennzahlenKER.Bezeichnung], Konten.geaendert_am, ");
                cmdtext.Append("Konten.geaendert_von, Konten.Privatanteil, VStVerbuchenAufKonto.Kontonummer AS [VStVerbuchenAufKonto.Kontonummer], VStVerbuchenAufKonto.Bezeichnung AS [VStVerbuchenAufKonto.Bezeichnung], ");
                cmdtext.Append("UStVerbuchenAufKonto.Kontonummer AS [UStVerbuchenAufKonto.Kontonummer], UStVerbuchenAufKonto.Bezeichnung AS [UStVerbuchenAufKonto.Bezeichnung], Konten.Eigenverbrauch, Konten.GKZ_E1a, ");
                cmdtext.Append("Konten.GKZ_E1b, Konten.GKZ_E1c, Konten.GKZ_E6a, Konten.GKZ_K1, Konten.Buchungssperre, UStLand.ISOCode, UStLand.Bezeichnung AS [UStLand.Bezeichnung] ");
            }
            // Access SQL needs multiple joins nested in parentheses; the same FROM text serves
            // both providers.
            cmdtext.Append("FROM ((((((Konten LEFT JOIN USt ON Konten.USt = USt.Nr) LEFT JOIN Gliederungskennzahlen AS GliederungskennzahlenSoll ON Konten.Gliederungskennzahl_Soll = GliederungskennzahlenSoll.Nr) ");
            cmdtext.Append("LEFT JOIN Gliederungskennzahlen AS GliederungskennzahlenHaben ON Konten.Gliederungskennzahl_Haben = GliederungskennzahlenHaben.Nr)  ");
            cmdtext.Append("LEFT JOIN Gliederungskennzahlen AS GliederungskennzahlenKER ON Konten.Gliederungskennzahl_KER = GliederungskennzahlenKER.Nr) ");
            cmdtext.Append("LEFT JOIN Konten AS VStVerbuchenAufKonto ON Konten.VSt_verbuchen_auf_Konto = VStVerbuchenAufKonto.Nr) LEFT JOIN Konten AS UStVerbuchenAufKonto ON Konten.USt_verbuchen_auf_Konto = UStVerbuchenAufKonto.Nr) ");
            cmdtext.Append("LEFT JOIN Laender AS UStLand ON Konten.Umsatzsteuerland = UStLand.Nr");

            // On SQL Server the Mandant filter is spliced into the caller's clause: the whole
            // clause is lowercased and each occurrence of "where" is replaced. Example with
            // Mandant 3: " WHERE Konten.Nr=5" becomes " WHERE Konten.Mandant=3 AND  konten.nr=5".
            // An empty clause becomes only the Mandant filter.
            if (this.Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                {
                    where = " WHERE " + this.Tabellenname + ".Mandant=" + this.Mandant;
                }
                else
                {
                    where = where.ToLower().Replace("where", "WHERE " + this.Tabellenname + ".Mandant=" + this.Mandant + " AND ");
                }
            }

            // The filter hides debtor and creditor personal accounts but keeps creditor accounts
            // flagged KrediSachkonto. With a where clause it is added in parentheses after AND.
            // Without one, which happens only on Access because SQL Server always carries the
            // Mandant clause, it becomes the whole WHERE.
            if (string.IsNullOrEmpty(where) == false)
            {
                cmdtext.Append(where);
                cmdtext.Append(" AND (Konten.Sachkontoart NOT IN (@Debitorenkonto, @Kreditorenkonto) OR (Konten.Sachkontoart=@Kreditorenkonto2 AND Konten.KrediSachkonto=@KrediSachkonto))");
            }
            else
            {
                cmdtext.Append(" WHERE Konten.Sachkontoart NOT IN (@Debitorenkonto, @Kreditorenkonto) OR (Konten.Sachkontoart=@Kreditorenkonto2 AND Konten.KrediSachkonto=@KrediSachkonto)");
            }

            if (string.IsNullOrEmpty(orderby) == false)
            {
                cmdtext.Append(orderby);
            }

            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();
                using (cCommand cmd = new cCommand(cmdtext.ToString(), conn))
                {
                    if (parameter != null)
                    {
                        cmd.Parameters.AddRange(parameter);
                    }

                    // Fixed parameters follow the caller's parameters. Each placeholder in the
                    // filter gets its own parameter, which is why the creditor kind is added twice
                    // under two names.
                    cmd.Parameters.Add(new cParameter("@Debitorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
                    cmd.Parameters.Add(new cParameter("@Kreditorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                    cmd.Parameters.Add(new cParameter("@Kreditorenkonto2", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                    cmd.Parameters.Add(new cParameter("@KrediSachkonto", true));

                    using (DataTable dt = new DataTable())
                    {
                        // The computed text columns are created before Load so they exist when the
                        // loop fills them; Load then adds the query's columns.
                        dt.Columns.Add(new DataColumn { ColumnName = "SachkontoartText" });
                        dt.Columns.Add(new DataColumn { ColumnName = "Kontotyp" });
                        dt.Columns.Add(new DataColumn { ColumnName = "UStTyp" });

                        DbDataReader reader = cmd.ExecuteReader();
                        dt.Load(reader);
                        reader.Close();

                        // For each row the numeric codes become display texts. Sachkontoart is
                        // converted in every row; a null account type or tax type leaves its text
                        // column empty.
                        foreach (DataRow dr in dt.Rows)
                        {
                            dr["SachkontoartText"] = SMST_Win1AFiBu.GetSachkontoartBezeichnung((SMST_Win1AFiBu.EnumKONTO_SAKO_ART)cHelper.VarToInt(dr["Sachkontoart"]));
                            if (dr["Konten.Typ"] != DBNull.Value)
                            {
                                dr["Kontotyp"] = SMST_Win1AFiBu.GetKontoTypBezeichnung((SMST_Win1AFiBu.EnumKONTO_TYP)cHelper.VarToInt(dr["Konten.Typ"]));
                            }
                            if (dr["USt.Typ"] != DBNull.Value)
                            {
                                dr["UStTyp"] = SMST_Win1AFiBu.GetUStTypBezeichnung((SMST_Win1AFiBu.EnumUST_TYP)cHelper.VarToInt(dr["USt.Typ"]));
                            }
                        }
                        return dt;
                    }

                }
            }

        }

        /// <summary>
        /// Single-row view for the current Nr through TableView, so the same joins, provider
        /// handling and filter apply. An account of debtor or creditor kind without the
        /// KrediSachkonto flag is filtered out, and the result is then an empty table.
        /// </summary>
        public override DataTable RowView()
        {
            string where = " WHERE Konten.Nr=" + Nr;
            return this.TableView(where, string.Empty, null);
        }

        /// <summary>
        /// The passed connection is replaced by a new one that this method opens and disposes.
        /// Loading is chained: base row, then Planwerte, then Konten_Zusatzfelder. The first step
        /// that returns false stops the chain, and the method returns false without taking a
        /// snapshot or reading balances and statistics.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            using (conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();
                bool ret = base.LoadFromDB(conn, where);
                if (ret == true)
                {
                    // A fresh Planwerte object replaces the previous one before loading, so values
                    // from another account cannot carry over.
                    this.Planwerte = new cSachkontoPlanwerte(this.ConnectionString, this.Provider);
                    ListDictionary planwerte_where = new ListDictionary();
                    planwerte_where.Add("Konto", this.Nr);
                    // The plan values get a year filter only on SQL Server and only when
                    // Wirtschaftsjahr is set; otherwise they are looked up by account alone.
                    if (this.Provider == cConnection.enProvider.SQLServer)
                    {
                        if (this.Wirtschaftsjahr != null)
                        {
                            planwerte_where.Add("Wirtschaftsjahr", this.Wirtschaftsjahr);
                        }
                    }
                    
                    ret = this.Planwerte.LoadFromDB(conn, planwerte_where);
                    if (ret == true)
                    {
                        // The extra fields load only after the plan values have loaded
                        // successfully, keyed by KontoNr = Nr.
                        this.Konten_Zusatzfelder = new cKonten_Zusatzfelder(this.ConnectionString, this.Provider);
                        ListDictionary lstwhere_zustzf = new ListDictionary();
                        lstwhere_zustzf.Add("KontoNr", this.Nr);
                        ret = this.Konten_Zusatzfelder.LoadFromDB(conn, lstwhere_zustzf);
                    }
                }
                if (ret == true)
                {
                    // The snapshot is cloned right after the children are loaded and before
                    // balances and statistics are read. ValidateObject, checkHistorie and historie
                    // compare against it.
                    this.sachkontoObjektGeladen = (cSachkonto)this.Clone();

                    // Access keeps the balances in the Konten row itself; if no row is found the
                    // balance properties are left unchanged.
                    if (this.Provider == cConnection.enProvider.Access)
                    {
                        using (cCommand cmd = new cCommand("SELECT Vorjahressoll, Vorjahressoll_2, Vorjahreshaben, Vorjahreshaben_2, Anfangssoll, Anfangssoll_2, Anfangshaben, Anfangshaben_2, Haben, Haben_2, Stapelbuchung_Haben, Stapelbuchung_Haben_2, Soll, Soll_2, Stapelbuchung_Soll, Stapelbuchung_Soll_2 FROM Konten WHERE Nr=@Nr", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                            DbDataReader reader = cmd.ExecuteReader();
                            if (reader.HasRows == true)
                            {
                                reader.Read();

                                this.Vorjahressoll = cHelper.VarToDbl(reader["Vorjahressoll"]);
                                this.Vorjahressoll_2 = cHelper.VarToDbl(reader["Vorjahressoll_2"]);
                                this.Vorjahreshaben = cHelper.VarToDbl(reader["Vorjahreshaben"]);
                                this.Vorjahreshaben_2 = cHelper.VarToDbl(reader["Vorjahreshaben_2"]);
                                this.Anfangssoll = cHelper.VarToDbl(reader["Anfangssoll"]);
                                this.Anfangssoll_2 = cHelper.VarToDbl(reader["Anfangssoll_2"]);
                                this.Anfangshaben = cHelper.VarToDbl(reader["Anfangshaben"]);
                                this.Anfangshaben_2 = cHelper.VarToDbl(reader["Anfangshaben_2"]);
                                this.Haben = cHelper.VarToDbl(reader["Haben"]);
                                this.Haben_2 = cHelper.VarToDbl(reader["Haben_2"]);
                                this.Stapelbuchung_Haben = cHelper.VarToDbl(reader["Stapelbuchung_Haben"]);
                                this.Stapelbuchung_Haben_2 = cHelper.VarToDbl(reader["Stapelbuchung_Haben_2"]);
                                this.Soll = cHelper.VarToDbl(reader["Soll"]);
                                this.Soll_2 = cHelper.VarToDbl(reader["Soll_2"]);
                                this.Stapelbuchung_Soll = cHelper.VarToDbl(reader["Stapelbuchung_Soll"]);
                                this.Stapelbuchung_Soll_2 = cHelper.VarToDbl(reader["Stapelbuchung_Soll_2"]);
                            }
                            reader.Close();
                        }
                    }
                    else
                    {
                        // SQL Server reads the balances from Kontensalden for one year. Without
                        // Wirtschaftsjahr nothing is read and the properties keep their previous
                        // values.
                        if (this.Wirtschaftsjahr != null)
                        {
                            using (cCommand cmd = new cCommand("SELECT Vorjahressoll, Vorjahressoll_2, Vorjahreshaben, Vorjahreshaben_2, Anfangssoll, Anfangssoll_2, Anfangshaben, Anfangshaben_2, Haben, Haben_2, Stapelbuchung_Haben, Stapelbuchung_Haben_2, Soll, Soll_2, Stapelbuchung_Soll, Stapelbuchung_Soll_2 FROM Kontensalden WHERE KontoNr=@Nr AND Wirtschaftsjahr=@Wirtschaftsjahr", conn))
                            {
                                cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                                cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", this.Wirtschaftsjahr.Value));
                                DbDataReader reader = cmd.ExecuteReader();
                                if (reader.HasRows == true)
                                {
                                    reader.Read();

                                    this.Vorjahressoll = cHelper.VarToDbl(reader["Vorjahressoll"]);
                                    this.Vorjahressoll_2 = cHelper.VarToDbl(reader["Vorjahressoll_2"]);
                                    this.Vorjahreshaben = cHelper.VarToDbl(reader["Vorjahreshaben"]);
                                    this.Vorjahreshaben_2 = cHelper.VarToDbl(reader["Vorjahreshaben_2"]);
                                    this.Anfangssoll = cHelper.VarToDbl(reader["Anfangssoll"]);
                                    this.Anfangssoll_2 = cHelper.VarToDbl(reader["Anfangssoll_2"]);
                                    this.Anfangshaben = cHelper.VarToDbl(reader["Anfangshaben"]);
                                    this.Anfangshaben_2 = cHelper.VarToDbl(reader["Anfangshaben_2"]);
                                    this.Haben = cHelper.VarToDbl(reader["Haben"]);
                                    this.Haben_2 = cHelper.VarToDbl(reader["Haben_2"]);
                                    this.Stapelbuchung_Haben = cHelper.VarToDbl(reader["Stapelbuchung_Haben"]);
                                    this.Stapelbuchung_Haben_2 = cHelper.VarToDbl(reader["Stapelbuchung_Haben_2"]);
                                    this.Soll = cHelper.VarToDbl(reader["Soll"]);
                                    this.Soll_2 = cHelper.VarToDbl(reader["Soll_2"]);
                                    this.Stapelbuchung_Soll = cHelper.VarToDbl(reader["Stapelbuchung_Soll"]);
                                    this.Stapelbuchung_Soll_2 = cHelper.VarToDbl(reader["Stapelbuchung_Soll_2"]);
                                }
                                reader.Close();
                            }
                        }
                    }


                    // The first counter holds the Buchungen total and the second the
                    // Stapel_Buchungen total, each counting rows that use the account on either
                    // side. A booking with this account as both Soll and Haben counts once.
                    // Example: 12 ledger rows and 3 batch rows give AnzahlBuchungen 15.
                    int anzahl_buchungen_sollkonto = 0;
                    int anzahl_buchungen_habenkonto = 0;

                    using (cCommand cmd = new cCommand("SELECT COUNT(Nr) FROM Buchungen WHERE Sollkonto=@Sollkonto OR HabenKonto=@Habenkonto", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Sollkonto", this.Nr));
                        cmd.Parameters.Add(new cParameter("@Habenkonto", this.Nr));
                        anzahl_buchungen_sollkonto = cHelper.VarToInt(cmd.ExecuteScalar());
                    }
                    using (cCommand cmd = new cCommand("SELECT COUNT(Nr) FROM Stapel_Buchungen WHERE Sollkonto=@Sollkonto OR HabenKonto=@Habenkonto", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Sollkonto", this.Nr));
                        cmd.Parameters.Add(new cParameter("@Habenkonto", this.Nr));
                        anzahl_buchungen_habenkonto = cHelper.VarToInt(cmd.ExecuteScalar());
                    }

                    this._anzahlBuchungen = anzahl_buchungen_sollkonto + anzahl_buchungen_habenkonto;

                    // The newest ledger date comes from TOP 1 with descending Belegdatum and is
                    // formatted as a short date in the current culture; "-" marks an account with
                    // no ledger booking.
                    using (cCommand cmd = new cCommand("SELECT TOP 1 Belegdatum FROM Buchungen WHERE Sollkonto=@Sollkonto OR Habenkonto=@Habenkonto ORDER BY Belegdatum DESC", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Sollkonto", this.Nr));
                        cmd.Parameters.Add(new cParameter("@Habenkonto", this.Nr));

                        DbDataReader reader = cmd.ExecuteReader();
                        if (reader.HasRows == true)
                        {
                            reader.Read();
                            this._letzteBuchung = cHelper.VarToDate(reader["Belegdatum"]).ToShortDateString();
                        }
                        else
                        {
                            this._letzteBuchung = "-";
                        }

                        reader.Close();
                    }
                     
                    // The same lookup for batch bookings fills LetzteStapelbuchung.
                    using (cCommand cmd = new cCommand("SELECT TOP 1 Belegdatum FROM Stapel_Buchungen WHERE Sollkonto=@Sollkonto OR Habenkonto=@Habenkonto ORDER BY Belegdatum DESC", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Sollkonto", this.Nr));
                        cmd.Parameters.Add(new cParameter("@Habenkonto", this.Nr));

                        DbDataReader reader = cmd.ExecuteReader();
                        if (reader.HasRows == true)
                        {
                            reader.Read();
                            this._letzteStapelbuchung = cHelper.VarToDate(reader["Belegdatum"]).ToShortDateString();
                        }
                        else
                        {
                            this._letzteStapelbuchung = "-";
                        }

                        reader.Close();
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Saves the Konten row through the base class with the caller's transaction, then opens a
        /// new transaction on the same connection for the child objects and the history rows. A
        /// connection is created and closed here only when none is passed in. The snapshot is
        /// renewed after every save that does not throw, so the next historie compares against the
        /// state just written.
        /// </summary>
        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            // The Geladen flag from before the save is handed to UpdateGridView as its first
            // argument.
            bool neuDatensatz = this.Geladen;
            bool closeConnection = false;
            if (conn == null)
            {
                conn = new cConnection(this.Provider, this.ConnectionString);
                conn.Open();
                closeConnection = true;
            }

            try
            {
                bool ret = base.SaveToDB(conn, transaction);

                if (ret == true)
                {
                    // The using assigns the new transaction to the transaction parameter, so
                    // children and history run in this transaction and not in the caller's.
                    using (transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            // Child keys are copied from Nr only after the base row is saved.
                            this.Konten_Zusatzfelder.KontoNr = this.Nr;
                            ret = this.Konten_Zusatzfelder.SaveToDB(conn, transaction);
                            if (ret == true)
                            {
                                this.Planwerte.Konto = this.Nr;
                                // Plan values are saved for the account's current Wirtschaftsjahr,
                                // which may be null.
                                this.Planwerte.Wirtschaftsjahr = this.Wirtschaftsjahr;
                                
                                this.Planwerte.Provider = this.Provider;
                                ret = this.Planwerte.SaveToDB(conn, transaction);

                                if (ret == true)
                                {
                                    // History is written last, inside the same transaction, so a
                                    // failing history insert rolls back the child saves.
                                    if (this.HistorieUnterdruecken == false)
                                    {
                                        //Change-History schreiben
                                        this.historie(conn, transaction);
                                    }
                                }
                            }

                            // Commit runs whenever no exception occurred, including after a child
                            // save returned false; that false is still returned to the caller. An
                            // exception rolls back children and history. The base row was written
                            // before this transaction began and is not part of it.
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Cloned after the children are saved, so the snapshot also holds the extra-field
                // flags that checkHistorie compares.
                this.sachkontoObjektGeladen = (cSachkonto)this.Clone();

                if (gridview != null)
                {
                    this.UpdateGridView(neuDatensatz, gridview);
                }

                return ret;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                // Only a connection opened here is closed; a connection passed in by the caller
                // stays open.
                if (closeConnection == true)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
         }

        /// <summary>
        /// The passed connection is replaced by a new one opened here. The relation check runs
        /// first, outside the delete transaction. Then rows in Anzahlungskonten,
        /// Konten_Zusatzfelder and Konten_Planwerte that reference Nr are deleted before the Konten
        /// row, all in one transaction that is rolled back as a whole on error. Returns true
        /// whenever no exception is thrown.
        /// </summary>
        public override bool DeleteFromDB(cConnection conn, DbTransaction transaction = null)
        {
            using (conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                CheckRelations(conn, transaction);

                using (transaction = conn.BeginTransaction())
                {
                    try
                    {
                        using (cCommand cmd = new cCommand("DELETE FROM Anzahlungskonten WHERE Anzahlungskonto=@Nr", conn, transaction))
                        {
                            cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                            cmd.ExecuteNonQuery();
                        }
                        using (cCommand cmd = new cCommand("DELETE FROM Konten_Zusatzfelder WHERE KontoNr=@KontoNr", conn, transaction))
                        {
                            cmd.Parameters.Add(new cParameter("@KontoNr", this.Nr));
                            cmd.ExecuteNonQuery();
                        }
                        using (cCommand cmd = new cCommand("DELETE FROM Konten_Planwerte WHERE Konto=@Konto", conn, transaction))
                        {
                            cmd.Parameters.Add(new cParameter("@Konto", this.Nr));
                            cmd.ExecuteNonQuery();
                        }
                        // The base row goes last, after the child rows that reference its Nr have
                        // been deleted.
                        base.DeleteFromDB(conn, transaction);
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
        /// Writes the change history inside the save transaction. The current row (DSAktuell true)
        /// for this Kontonummer, and on SQL Server this Mandant, is deleted. Then one row with the
        /// new values marked current and one row with the snapshot values marked not current are
        /// inserted. Example: renaming from A to B leaves a current row with B next to a
        /// non-current row with A.
        /// </summary>
        private void historie(cConnection conn, DbTransaction transaction)
        {
            // Without a snapshot there is no old state to record, so nothing is written.
            if (this.sachkontoObjektGeladen == null)
            {
                return;
            }

            // Saves that change none of the tracked fields leave the history untouched.
            if (this.checkHistorie() == false)
            {
                return;
            }

            string cmdtext = string.Empty;

            if (this.Provider == cConnection.enProvider.Access)
            {
                cmdtext = "DELETE FROM SachkontenHistorie WHERE DSAktuell=@DSAktuell AND Kontonummer=@Kontonummer";
            }
            else
            {
                cmdtext = "DELETE FROM SachkontenHistorie WHERE DSAktuell=@DSAktuell AND Kontonummer=@Kontonummer AND Mandant=@Mandant";
            }

            using (cCommand cmd = new cCommand(cmdtext, conn, transaction))
            {
                cmd.Parameters.Add(new cParameter("@DSAktuell", true));
                cmd.Parameters.Add(new cParameter("@Kontonummer", this.Kontonummer));

                if (this.Provider == cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                }
                
                cmd.ExecuteNonQuery();
            }

            
            // Both inserts reuse this text, and the parameters are added in placeholder order.
            // Foreign keys are stored as texts looked up inside the same transaction: the USt
            // name, the Kontonummer of the posting accounts, the country's ISO code, and the GKZNr
            // of each structure number.
            if (this.Provider == cConnection.enProvider.Access)
            {
                cmdtext = "INSERT INTO SachkontenHistorie (Datum, Systembenutzer, Rechnername, Kontonummer, Bezeichnung, Typ, Sachkontoart, Privatanteil, Zahllastkonto, Verrechnungskonto_FA, USt, Vst_Verbuchen_auf_Konto, Ust_Verbuchen_auf_Konto, Umsatzsteuerland, Umsatzsteuerkennzahl, DSAktuell, SoLei, Dreiecksgeschaeft, GKZ1, GKZ2, GKZ3) VALUES (@Datum, @Systembenutzer, @Rechnername, @Kontonummer, @Bezeichnung, @Typ, @Sachkontoart, @Privatanteil, @Zahllastkonto, @Verrechnungskonto_FA, @USt, @Vst_Verbuchen_auf_Konto, @Ust_Verbuchen_auf_Konto, @Umsatzsteuerland, @Umsatzsteuerkennzahl, @DSAktuell, @SoLei, @Dreiecksgeschaeft, @GKZ1, @GKZ2, @GKZ3)";
            }
            else
            {
                cmdtext = "INSERT INTO SachkontenHistorie (Datum, Systembenutzer, Rechnername, Kontonummer, Bezeichnung, Typ, Sachkontoart, Privatanteil, Zahllastkonto, Verrechnungskonto_FA, USt, Vst_Verbuchen_auf_Konto, Ust_Verbuchen_auf_Konto, Umsatzsteuerland, Umsatzsteuerkennzahl, DSAktuell, SoLei, Dreiecksgeschaeft, GKZ1, GKZ2, GKZ3, Mandant) VALUES (@Datum, @Systembenutzer, @Rechnername, @Kontonummer, @Bezeichnung, @Typ, @Sachkontoart, @Privatanteil, @Zahllastkonto, @Verrechnungskonto_FA, @USt, @Vst_Verbuchen_auf_Konto, @Ust_Verbuchen_auf_Konto, @Umsatzsteuerland, @Umsatzsteuerkennzahl, @DSAktuell, @SoLei, @Dreiecksgeschaeft, @GKZ1, @GKZ2, @GKZ3, @Mandant)";
            }

            using (cCommand cmd = new cCommand(cmdtext, conn, transaction))
            {
                cmd.Parameters.Add(new cParameter("@Datum", cHelper.DateOLEDBCompliant(this.Geaendert_am), cParameter.enDataType.DateTime));
                cmd.Parameters.Add(new cParameter("@Systembenutzer", this.Geaendert_von));
                // Rechnername is the machine running the save; the snapshot row uses the same
                // machine name.
                cmd.Parameters.Add(new cParameter("@Rechnername", System.Environment.MachineName));
                cmd.Parameters.Add(new cParameter("@Kontonummer", this.Kontonummer));
                cmd.Parameters.Add(new cParameter("@Bezeichnung", this.Bezeichnung));
                // Type and kind are stored as readable texts from SMST_Win1AFiBu, not as ints.
                cmd.Parameters.Add(new cParameter("@Typ", SMST_Win1AFiBu.GetKontoTypBezeichnung((SMST_Win1AFiBu.EnumKONTO_TYP)this.Typ)));
                cmd.Parameters.Add(new cParameter("@Sachkontoart", SMST_Win1AFiBu.GetSachkontoartBezeichnung((SMST_Win1AFiBu.EnumKONTO_SAKO_ART)this.Sachkontoart)));
                cmd.Parameters.Add(new cParameter("@Privatanteil", this.Privatanteil, cParameter.enDataType.FloatingPointNumber));
                cmd.Parameters.Add(new cParameter("@Zahllastkonto", this.Zahllastkonto, cParameter.enDataType.Bool));
                cmd.Parameters.Add(new cParameter("@Verrechnungskonto_FA", this.Verrechnungskonto_FA, cParameter.enDataType.Bool));

                // Posting accounts and tax country are looked up only when USt is set. Without a
                // tax code, all four tax columns get null even when those keys hold values.
                if (this.USt != null)
                {
                    using (cCommand cmd_ustlookup = new cCommand("SELECT Bezeichnung FROM USt WHERE Nr=@Nr", conn, transaction))
                    {
                        cmd_ustlookup.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.USt)));
                        cmd.Parameters.Add(new cParameter("@USt", cHelper.VarToString(cmd_ustlookup.ExecuteScalar())));
                    }

                    if (this.VSt_verbuchen_auf_Konto != null)
                    {
                        using (cCommand cmd_kontolookup = new cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn, transaction))
                        {
                            cmd_kontolookup.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.VSt_verbuchen_auf_Konto)));
                            cmd.Parameters.Add(new cParameter("@VSt_Verbuchen_auf_Konto", cHelper.VarToString(cmd_kontolookup.ExecuteScalar())));
                        }
                    }
                    else
                    {
                        cmd.Parameters.Add(new cParameter("@VSt_Verbuchen_auf_Konto", DBNull.Value));
                    }

                    if (this.USt_verbuchen_auf_Konto != null)
                    {
                        using (cCommand cmd_kontolookup = new cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn, transaction))
                        {
                            cmd_kontolookup.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.USt_verbuchen_auf_Konto)));
                            cmd.Parameters.Add(new cParameter("@USt_Verbuchen_auf_Konto", cHelper.VarToString(cmd_kontolookup.ExecuteScalar())));
                        }
                    }
                    else
                    {
                        cmd.Parameters.Add(new cParameter("@USt_Verbuchen_auf_Konto", DBNull.Value));
                    }

                    if (this.Umsatzsteuerland != null)
                    {
                        using (cCommand cmd_kontolookup = new cCommand("SELECT ISOCode FROM Laender WHERE Nr=@Nr", conn, transaction))
                        {
                            cmd_kontolookup.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.Umsatzsteuerland)));
                            cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", cHelper.VarToString(cmd_kontolookup.ExecuteScalar())));
                        }
                    }
                    else
                    {
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", DBNull.Value));
                    }


                }
                else
                {
                    cmd.Parameters.Add(new cParameter("@USt", DBNull.Value));
                    cmd.Parameters.Add(new cParameter("@VSt_Verbuchen_auf_Konto", DBNull.Value));
                    cmd.Parameters.Add(new cParameter("@USt_Verbuchen_auf_Konto", DBNull.Value));
                    cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", DBNull.Value));
                }

                if (this.Umsatzsteuerkennzahl == null)
                {
                    cmd.Parameters.Add(new cParameter("@Umsatzsteuerkennzahl", DBNull.Value));
                }
                else
                {
                    cmd.Parameters.Add(new cParameter("@Umsatzsteuerkennzahl", this.Umsatzsteuerkennzahl));
                }

                // The row with the new state is marked current; the next save deletes it and
                // replaces it.
                cmd.Parameters.Add(new cParameter("@DSAktuell", true, cParameter.enDataType.Bool));
                // The extra-field flags come from Konten_Zusatzfelder, which must therefore be
                // present.
                cmd.Parameters.Add(new cParameter("@SoLei", this.Konten_Zusatzfelder.SoLei, cParameter.enDataType.Bool));
                cmd.Parameters.Add(new cParameter("@Dreiecksgeschaeft", this.Konten_Zusatzfelder.Dreiecksgeschaeft, cParameter.enDataType.Bool));

                if (this.Gliederungskennzahl_Soll != null)
                {
                    using (cCommand cmd_kontolookup = new cCommand("SELECT GKZNr FROM Gliederungskennzahlen WHERE Nr=@Nr", conn, transaction))
                    {
                        cmd_kontolookup.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.Gliederungskennzahl_Soll)));
                        cmd.Parameters.Add(new cParameter("@GKZ1", cHelper.VarToString(cmd_kontolookup.ExecuteScalar())));
                    }
                }
                else
                {
                    cmd.Parameters.Add(new cParameter("@GKZ1", DBNull.Value));
                }

                if (this.Gliederungskennzahl_Haben != null)
                {
                    using (cCommand cmd_kontolookup = new cCommand("SELECT GKZNr FROM Gliederungskennzahlen WHERE Nr=@Nr", conn, transaction))
                    {
                        cmd_kontolookup.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.Gliederungskennzahl_Haben)));
                        cmd.Parameters.Add(new cParameter("@GKZ2", cHelper.VarToString(cmd_kontolookup.ExecuteScalar())));
                    }
                }
                else
                {
                    cmd.Parameters.Add(new cParameter("@GKZ2", DBNull.Value));
                }

                if (this.Gliederungskennzahl_KER != null)
                {
                    using (cCommand cmd_kontolookup = new cCommand("SELECT GKZNr FROM Gliederungskennzahlen WHERE Nr=@Nr", conn, transaction))
                    {
                        cmd_kontolookup.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.Gliederungskennzahl_KER)));
                        cmd.Parameters.Add(new cParameter("@GKZ3", cHelper.VarToString(cmd_kontolookup.ExecuteScalar())));
                    }
                }
                else
                {
                    cmd.Parameters.Add(new cParameter("@GKZ3", DBNull.Value));
                }

                // Mandant is added only for SQL Server, matching the extra column in that INSERT
                // text.
                if (this.Provider == cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                }


                cmd.ExecuteNonQuery();
            }

            // The second insert records the state as loaded, marked not current, with the same
            // lookups applied to the snapshot's keys.
            using (cCommand cmd = new cCommand(cmdtext, conn, transaction))
            {
                // Date and user come from the snapshot, so the row shows when and by whom the old
                // state was last saved.
                cmd.Parameters.Add(new cParameter("@Datum", cHelper.DateOLEDBCompliant(this.sachkontoObjektGeladen.Geaendert_am), cParameter.enDataType.DateTime));
                cmd.Parameters.Add(new cParameter("@Systembenutzer", cHelper.VarToString(this.sachkontoObjektGeladen.Geaendert_von)));
                cmd.Parameters.Add(new cParameter("@Rechnername", System.Environment.MachineName));
                cmd.Parameters.Add(new cParameter("@Kontonummer", this.sachkontoObjektGeladen.Kontonummer));
                cmd.Parameters.Add(new cParameter("@Bezeichnung", this.sachkontoObjektGeladen.Bezeichnung));
                cmd.Parameters.Add(new cParameter("@Typ", SMST_Win1AFiBu.GetKontoTypBezeichnung((SMST_Win1AFiBu.EnumKONTO_TYP)this.sachkontoObjektGeladen.Typ)));
                cmd.Parameters.Add(new cParameter("@Sachkontoart", SMST_Win1AFiBu.GetSachkontoartBezeichnung((SMST_Win1AFiBu.EnumKONTO_SAKO_ART)this.sachkontoObjektGeladen.Sachkontoart)));
                cmd.Parameters.Add(new cParameter("@Privatanteil", this.sachkontoObjektGeladen.Privatanteil, cParameter.enDataType.FloatingPointNumber));
                cmd.Parameters.Add(new cParameter("@Zahllastkonto", this.sachkontoObjektGeladen.Zahllastkonto, cParameter.enDataType.Bool));
                cmd.Parameters.Add(new cParameter("@Verrechnungskonto_FA", this.sachkontoObjektGeladen.Verrechnungskonto_FA, cParameter.enDataType.Bool));

                if (this.sachkontoObjektGeladen.USt != null)
                {
                    using (cCommand cmd_ustlookup = new cCommand("SELECT Bezeichnung FROM USt WHERE Nr=@Nr", conn, transaction))
                    {
                        cmd_ustlookup.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.sachkontoObjektGeladen.USt)));
                        cmd.Parameters.Add(new cParameter("@USt", cHelper.VarToString(cmd_ustlookup.ExecuteScalar())));
                    }

                    if (this.sachkontoObjektGeladen.VSt_verbuchen_auf_Konto != null)
                    {
                        using (cCommand cmd_kontolookup = new cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn, transaction))
                        {
                            cmd_kontolookup.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.sachkontoObjektGeladen.VSt_verbuchen_auf_Konto)));
                            cmd.Parameters.Add(new cParameter("@VSt_Verbuchen_auf_Konto", cHelper.VarToString(cmd_kontolookup.ExecuteScalar())));
                        }
                    }
                    else
                    {
                        cmd.Parameters.Add(new cParameter("@VSt_Verbuchen_auf_Konto", DBNull.Value));
                    }

                    if (this.sachkontoObjektGeladen.USt_verbuchen_auf_Konto != null)
                    {
                        using (cCommand cmd_kontolookup = new cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn, transaction))
                        {
                            cmd_kontolookup.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.sachkontoObjektGeladen.USt_verbuchen_auf_Konto)));
                            cmd.Parameters.Add(new cParameter("@USt_Verbuchen_auf_Konto", cHelper.VarToString(cmd_kontolookup.ExecuteScalar())));
                        }
                    }
                    else
                    {
                        cmd.Parameters.Add(new cParameter("@USt_Verbuchen_auf_Konto", DBNull.Value));
                    }

                    if (this.sachkontoObjektGeladen.Umsatzsteuerland != null)
                    {
                        using (cCommand cmd_kontolookup = new cCommand("SELECT ISOCode FROM Laender WHERE Nr=@Nr", conn, transaction))
                        {
                            cmd_kontolookup.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.sachkontoObjektGeladen.Umsatzsteuerland)));
                            cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", cHelper.VarToString(cmd_kontolookup.ExecuteScalar())));
                        }
                    }
                    else
                    {
                        cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", DBNull.Value));
                    }


                }
                else
                {
                    cmd.Parameters.Add(new cParameter("@USt", DBNull.Value));
                    cmd.Parameters.Add(new cParameter("@VSt_Verbuchen_auf_Konto", DBNull.Value));
                    cmd.Parameters.Add(new cParameter("@USt_Verbuchen_auf_Konto", DBNull.Value));
                    cmd.Parameters.Add(new cParameter("@Umsatzsteuerland", DBNull.Value));
                }

                if (this.sachkontoObjektGeladen.Umsatzsteuerkennzahl == null)
                {
                    cmd.Parameters.Add(new cParameter("@Umsatzsteuerkennzahl", DBNull.Value));
                }
                else
                {
                    cmd.Parameters.Add(new cParameter("@Umsatzsteuerkennzahl", this.sachkontoObjektGeladen.Umsatzsteuerkennzahl));
                }

                // The old state is marked not current, so the delete at the start of the next
                // history run keeps it.
                cmd.Parameters.Add(new cParameter("@DSAktuell", false));
                cmd.Parameters.Add(new cParameter("@SoLei", this.sachkontoObjektGeladen.Konten_Zusatzfelder.SoLei, cParameter.enDataType.Bool));
                cmd.Parameters.Add(new cParameter("@Dreiecksgeschaeft", this.sachkontoObjektGeladen.Konten_Zusatzfelder.Dreiecksgeschaeft, cParameter.enDataType.Bool));

                if (this.sachkontoObjektGeladen.Gliederungskennzahl_Soll != null)
                {
                    using (cCommand cmd_kontolookup = new cCommand("SELECT GKZNr FROM Gliederungskennzahlen WHERE Nr=@Nr", conn, transaction))
                    {
                        cmd_kontolookup.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.sachkontoObjektGeladen.Gliederungskennzahl_Soll)));
                        cmd.Parameters.Add(new cParameter("@GKZ1", cHelper.VarToString(cmd_kontolookup.ExecuteScalar())));
                    }
                }
                else
                {
                    cmd.Parameters.Add(new cParameter("@GKZ1", DBNull.Value));
                }

                if (this.sachkontoObjektGeladen.Gliederungskennzahl_Haben != null)
                {
                    using (cCommand cmd_kontolookup = new cCommand("SELECT GKZNr FROM Gliederungskennzahlen WHERE Nr=@Nr", conn, transaction))
                    {
                        cmd_kontolookup.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.sachkontoObjektGeladen.Gliederungskennzahl_Haben)));
                        cmd.Parameters.Add(new cParameter("@GKZ2", cHelper.VarToString(cmd_kontolookup.ExecuteScalar())));
                    }
                }
                else
                {
                    cmd.Parameters.Add(new cParameter("@GKZ2", DBNull.Value));
                }

                if (this.sachkontoObjektGeladen.Gliederungskennzahl_KER != null)
                {
                    using (cCommand cmd_kontolookup = new cCommand("SELECT GKZNr FROM Gliederungskennzahlen WHERE Nr=@Nr", conn, transaction))
                    {
                        cmd_kontolookup.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(this.sachkontoObjektGeladen.Gliederungskennzahl_KER)));
                        cmd.Parameters.Add(new cParameter("@GKZ3", cHelper.VarToString(cmd_kontolookup.ExecuteScalar())));
                    }
                }
                else
                {
                    cmd.Parameters.Add(new cParameter("@GKZ3", DBNull.Value));
                }

                if (this.Provider == cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                }

                cmd.ExecuteNonQuery();
            }

        }

       
        /// <summary>
        /// Returns true at the first tracked field that differs from the snapshot: number, name,
        /// type, kind, private share, both flags, the tax keys, country, tax indicator, both
        /// extra-field flags, the GKZ display values and the Soll/Haben keys. Strings are compared
        /// with string.Equals, which is ordinal and case-sensitive, so a change of case alone
        /// counts. Two null nullable ints compare equal.
        /// </summary>
        private bool checkHistorie()
        {
            if (cHelper.VarToString(this.sachkontoObjektGeladen.Kontonummer).Equals(cHelper.VarToString(this.Kontonummer)) == false)
            {
                return true;
            }

            if (cHelper.VarToString(this.sachkontoObjektGeladen.Bezeichnung).Equals(cHelper.VarToString(this.Bezeichnung)) == false)
            {
                return true;
            }

            if (this.sachkontoObjektGeladen.Typ != this.Typ)
            {
                return true;
            }

            if (this.sachkontoObjektGeladen.Sachkontoart != this.Sachkontoart)
            {
                return true;
            }

            // Exact double comparison: any difference in the stored value counts as a change.
            if (this.sachkontoObjektGeladen.Privatanteil != this.Privatanteil)
            {
                return true;
            }

            if (this.sachkontoObjektGeladen.Zahllastkonto != this.Zahllastkonto)
            {
                return true;
            }

            if (this.sachkontoObjektGeladen.Verrechnungskonto_FA != this.Verrechnungskonto_FA)
            {
                return true;
            }

            if (this.sachkontoObjektGeladen.USt != this.USt)
            {
                return true;
            }

            if (this.sachkontoObjektGeladen.VSt_verbuchen_auf_Konto != this.VSt_verbuchen_auf_Konto)
            {
                return true;
            }

            if (this.sachkontoObjektGeladen.USt_verbuchen_auf_Konto != this.USt_verbuchen_auf_Konto)
            {
                return true;
            }

            if (this.sachkontoObjektGeladen.Umsatzsteuerland != this.Umsatzsteuerland)
            {
                return true;
            }

            if (this.sachkontoObjektGeladen.Umsatzsteuerkennzahl != this.Umsatzsteuerkennzahl)
            {
                return true;
            }

            if (this.sachkontoObjektGeladen.Konten_Zusatzfelder.SoLei != this.Konten_Zusatzfelder.SoLei)
            {
                return true;
            }

            if (this.sachkontoObjektGeladen.Konten_Zusatzfelder.Dreiecksgeschaeft != this.Konten_Zusatzfelder.Dreiecksgeschaeft)
            {
                return true;
            }

            // The display values GKZSoll, GKZHaben and GKZKer are compared alongside the keys
            // below.
            if (this.sachkontoObjektGeladen.GKZSoll != this.GKZSoll)
            {
                return true;
            }

            if (this.sachkontoObjektGeladen.GKZHaben != this.GKZHaben)
            {
                return true;
            }

            if (this.sachkontoObjektGeladen.GKZKer != this.GKZKer)
            {
                return true;
            }

            if (this.sachkontoObjektGeladen.Gliederungskennzahl_Soll != this.Gliederungskennzahl_Soll)
            {
                return true;
            }

            if (this.sachkontoObjektGeladen.Gliederungskennzahl_Haben != this.Gliederungskennzahl_Haben)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Proposes the next unused number above the current Kontonummer, scoped by Mandant on SQL
        /// Server as in the duplicate check. Each pass converts the last candidate with
        /// cHelper.VarToInt, adds one, left-pads to the original length and counts matching rows.
        /// Returns an empty string when the current number is empty or after 21 taken candidates in
        /// a row.
        /// </summary>
        public string ErmittleNaechsteFreieKontonummer()
        {
            if (string.IsNullOrEmpty(this.Kontonummer))
            {
                return string.Empty;
            }

            string neue_kontonummer = this.Kontonummer;
            bool weitersuchen = true;
            int breaker = 0;

            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                while (weitersuchen == true)
                {
                    // Padding keeps leading zeros: with a four-character number, an incremented
                    // value of 100 becomes 0100. A result longer than the original number is not
                    // cut.
                    neue_kontonummer = (cHelper.VarToInt(neue_kontonummer) + 1).ToString().PadLeft(this.Kontonummer.Length, '0');

                    string cmdtext = string.Empty;

                    if (Provider == cConnection.enProvider.Access)
                    {
                        cmdtext = "SELECT COUNT(Nr) FROM Konten WHERE Kontonummer=@Kontonummer";
                    }
                    else
                    {
                        cmdtext = "SELECT COUNT(Nr) FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                    }


                    using (cCommand cmd = new cCommand(cmdtext, conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Kontonummer", neue_kontonummer));

                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                        }


                        // The first candidate with no matching row is returned at once.
                        if (cHelper.VarToInt(cmd.ExecuteScalar()) == 0)
                        {
                            return neue_kontonummer;
                        }
                        else
                        {
                            // breaker counts taken candidates; the 21st taken candidate ends the
                            // search with an empty string.
                            breaker++;
                            if (breaker > 20)
                            {
                                return string.Empty;
                            }
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Computes the balance as debit minus credit: opening debit minus opening credit, plus
        /// posted debit minus posted credit, rounded to two places, optionally plus batch debit
        /// minus batch credit. The sign becomes a side letter: S for zero or positive, H for
        /// negative. Example: Anfangssoll 100, Soll 50, Haben 200 gives -50, shown as 50.00 H in n2
        /// format of the current culture.
        /// </summary>
        public string AktuellerSaldoInfoText(bool inklStapelbuchungen)
        {
            double saldo = cHelper.Round(this.Anfangssoll - this.Anfangshaben + (this.Soll - this.Haben), 2);
            if (inklStapelbuchungen == true)
            {
                saldo = cHelper.Round(saldo + (this.Stapelbuchung_Soll - this.Stapelbuchung_Haben), 2);
            }

            // Math.Abs removes the sign, and the letter carries the side.
            return string.Format("{0:n2}", Math.Abs(saldo)) + (saldo < 0 ? " H" : " S");
        }

        /// <summary>
        /// Before the base serialization, fills the display-only properties from the referenced
        /// rows through LoadJoinedObject for each foreign key that is set, so the JSON carries
        /// names and numbers next to the keys. When a key is unset, the matching display properties
        /// keep whatever value they already had.
        /// </summary>
        public override string SerializeToJSON()
        {
            if (this.USt != null)
            {
                cUSt ust = (cUSt)this.LoadJoinedObject("USt", "Nr", typeof(cUSt));
                this.UStAnzeige = ust.Bezeichnung;
            }

            if (this.VSt_verbuchen_auf_Konto != null)
            {
                // The posting accounts are loaded as cSachkonto objects to read their number and
                // name.
                cSachkonto vst_kto = (cSachkonto)this.LoadJoinedObject("VSt_verbuchen_auf_Konto", "Nr", typeof(cSachkonto));
                this.VSt_verbuchen_auf_Konto_Bezeichnung = vst_kto.Bezeichnung;
                this.VSt_verbuchen_auf_Konto_Kontonummer = vst_kto.Kontonummer;
            }

            if (this.USt_verbuchen_auf_Konto != null)
            {
                cSachkonto ust_kto = (cSachkonto)this.LoadJoinedObject("USt_verbuchen_auf_Konto", "Nr", typeof(cSachkonto));
                this.USt_verbuchen_auf_Konto_Bezeichnung = ust_kto.Bezeichnung;
                this.USt_verbuchen_auf_Konto_Kontonummer = ust_kto.Kontonummer;
            }

            if (this.Umsatzsteuerland != null)
            {
                cLand land = (cLand)this.LoadJoinedObject("Umsatzsteuerland", "Nr", typeof(cLand));
                this.UStLandISOCode = land.ISOCode;
                this.UStLandBezeichnung = land.Bezeichnung;
            }

            if (this.Gliederungskennzahl_Soll != null)
            {
                cGliederungskennzahlBilanz gkz_soll = (cGliederungskennzahlBilanz)this.LoadJoinedObject("Gliederungskennzahl_Soll", "Nr", typeof(cGliederungskennzahlBilanz));
                this.GKZSollBezeichnung = gkz_soll.Bezeichnung;
            }

            if (this.Gliederungskennzahl_Haben != null)
            {
                cGliederungskennzahlBilanz gkz_haben = (cGliederungskennzahlBilanz)this.LoadJoinedObject("Gliederungskennzahl_Haben", "Nr", typeof(cGliederungskennzahlBilanz));
                this.GKZHabenBezeichnung = gkz_haben.Bezeichnung;
            }

            if (this.Gliederungskennzahl_KER != null)
            {
                cGliederungskennzahlKER gkz_ker = (cGliederungskennzahlKER)this.LoadJoinedObject("Gliederungskennzahl_KER", "Nr", typeof(cGliederungskennzahlKER));
                this.Gliederungskennzahl_KERBezeichnung = gkz_ker.Bezeichnung;
            }

            return base.SerializeToJSON();
        }

        /// <summary>
        /// Sums Sollbetrag of bookings with the account as Sollkonto and Habenbetrag of bookings
        /// with it as Habenkonto, both between von and bis inclusive, optionally adding batch
        /// bookings. Returns credit minus debit rounded to two places. Example: 300 debit and 500
        /// credit give +200. A null kontonr means this account, which must be loaded or the method
        /// throws.
        /// </summary>
        public double KontoSaldoErmitteln(bool inklusiveStapelbuchungen, DateTime von, DateTime bis, int? kontonr)
        {
            double sollsumme = 0;
            double habensumme = 0;

            // The explicit account number takes precedence; this object's Nr is used only when
            // none is given.
            if (kontonr == null)
            {
                if (this.Geladen == false)
                {
                    throw new Exception("Für die Funktion KontoSaldoErmitteln wurde kein Konto ausgewählt");
                }

                kontonr = this.Nr;
            }

            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                using (cCommand cmd = new cCommand("SELECT SUM(Sollbetrag) as SumSollbetrag FROM Buchungen WHERE Sollkonto=@Sollkonto AND Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Sollkonto", kontonr));
                    cmd.Parameters.Add(new cParameter("@Startdatum", von));
                    cmd.Parameters.Add(new cParameter("@Enddatum", bis));

                    sollsumme = cHelper.VarToDbl(cmd.ExecuteScalar());
                }

                // Batch bookings are added to the same sums, so the result covers both tables.
                if (inklusiveStapelbuchungen)
                {
                    using (cCommand cmd = new cCommand("SELECT SUM(Sollbetrag) as SumSollbetrag FROM Stapel_Buchungen WHERE Sollkonto=@Sollkonto AND Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Sollkonto", kontonr));
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));

                        sollsumme += cHelper.VarToDbl(cmd.ExecuteScalar());
                    }
                }

                using (cCommand cmd = new cCommand("SELECT SUM(Habenbetrag) as SumHabenbetrag FROM Buchungen WHERE Habenkonto=@Habenkonto AND Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Habenkonto", kontonr));
                    cmd.Parameters.Add(new cParameter("@Startdatum", von));
                    cmd.Parameters.Add(new cParameter("@Enddatum", bis));

                    habensumme = cHelper.VarToDbl(cmd.ExecuteScalar());
                }

                if (inklusiveStapelbuchungen)
                {
                    using (cCommand cmd = new cCommand("SELECT SUM(Habenbetrag) as SumHabenbetrag FROM Stapel_Buchungen WHERE Habenkonto=@Habenkonto AND Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Habenkonto", kontonr));
                        cmd.Parameters.Add(new cParameter("@Startdatum", von));
                        cmd.Parameters.Add(new cParameter("@Enddatum", bis));

                        habensumme += cHelper.VarToDbl(cmd.ExecuteScalar());
                    }
                }
                // The sign is reversed compared with AktuellerSaldoInfoText: a positive result
                // means the credits exceed the debits.
                return cHelper.Round(habensumme - sollsumme, 2);
            }
        }
        

        /// <summary>
        /// Result values of ValidateObject. Members take their ints by position, starting with OK =
        /// 0, so inserting a member in the middle shifts the value of every member after it.
        /// </summary>
        public enum enValidation
        {
            OK,
            KeineKontonummer,
            KeineBezeichnung,
            KontonummerVorhanden,
            KontonummerAlphanummerisch,
            KontonummerGeaendert,
            UStKZGeaendert,
            KontodefinitionGeaendert,
            InBuchungsschablone,
            KeineUSt,
            AufwandKontoMitBauleistung,
            KeinUStKonto,
            KeinVStKonto,
            KeineGliederungskennzahl,
            KeineKERGliederungskennzahl,
            UngueltigerIBAN,
            KeineWaehrung,
            FremdwaehrungGleichGrundwaehrung,
            KredSachkontoEAMandantOhneOPVerwaltung,
            KontoTypAenderungSammelkonto,
            NurEineGliederungskennzahl,
            AenderungKredSachkontoOPVorhanden,
            AenderungSteuerkontoZugewiesen
        }

    }
}
