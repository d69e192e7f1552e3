/*
 * Maintains the Lieferanten table. The properties map to its columns and carry dropdown and grid
 * settings. The constructor sets the table name, dialog texts, dropdown binding and a reference
 * from the WEB table. ValidateObject only requires a Matchcode and a Firmenname; no uniqueness
 * query runs, and DatenbanktabelleErstellen creates no index. Under SQL Server the table gets a
 * NOT NULL Mandant column and TableView restricts every listing to the current Mandant. Under
 * Access there is no such column and TableView adds no filter.
 */
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;


namespace PribeRel
{
    /// <summary>
    /// Supplier master data, per client under SQL Server, shared under Access.
    /// </summary>
    public class cLieferant : cDatabaseObject
    {
        /// <summary>
        /// ValidateObject returns these in declaration order, so an empty Matchcode is reported
        /// before an empty Firmenname.
        /// </summary>
        public enum enValidation
        {
            OK = 0,
            KeinMatchcode = 1,
            KeinFirmenname = 2
        }

        /// <summary>
        /// Key column, hidden in dropdown and grid; neither schema gives it an auto-increment.
        /// </summary>
        [IsFeld(true), IsPrimaryKey(true), DisplayInDropdown(ColumnCaption = "Nr", Columnname = "Nr", Visible = false, VisibleIndex = -1, PrimaryKeyField = true), DisplayInGrid(ColumnCaption = "Nr", Columnname = "Nr", Visible = false, VisibleIndex = -1, PrimaryKeyField = true)]
        public int Nr { get; set; }

        /// <summary>
        /// First visible column and the ascending sort key in both dropdown and grid.
        /// </summary>
        [IsFeld(true), DisplayInDropdown(ColumnCaption = "Matchcode", Columnname = "Matchcode", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending), DisplayInGrid(ColumnCaption = "Matchcode", Columnname = "Matchcode", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public string Matchcode { get; set; }

        [IsFeld(true), DisplayInDropdown(ColumnCaption = "Firmenname", Columnname = "Firmenname", Visible = true, VisibleIndex = 2), DisplayInGrid(ColumnCaption = "Firmenname", Columnname = "Firmenname", Visible = true, VisibleIndex = 2)]
        public string Firmenname { get; set; }

        [IsFeld(true), DisplayInGrid(ColumnCaption = "Zusatz", Columnname = "Zusatz", Visible = true, VisibleIndex = 3)]
        public string Zusatz { get; set; }

        /// <summary>
        /// Grid order follows VisibleIndex, not declaration order: Anrede, Titel, Vorname and
        /// Nachname (4 to 7) come before Strasse (8), then Land, PLZ and Ort (9 to 11).
        /// </summary>
        [IsFeld(true), DisplayInGrid(ColumnCaption = "Straße", Columnname = "Strasse", Visible = true, VisibleIndex = 8)]
        public string Strasse { get; set; }

        /// <summary>
        /// Stored in two characters, the same width as Laender.ISOCode.
        /// </summary>
        [IsFeld(true), DisplayInGrid(ColumnCaption = "Land", Columnname = "Land", Visible = true, VisibleIndex = 9)]
        public string Land { get; set; }

        [IsFeld(true), DisplayInGrid(ColumnCaption = "PLZ", Columnname = "PLZ", Visible = true, VisibleIndex = 10)]
        public string PLZ { get; set; }

        [IsFeld(true), DisplayInGrid(ColumnCaption = "Ort", Columnname = "Ort", Visible = true, VisibleIndex = 11)]
        public string Ort { get; set; }

        [IsFeld(true), DisplayInGrid(ColumnCaption = "Anrede", Columnname = "Anrede", Visible = true, VisibleIndex = 4)]
        public string Anrede { get; set; }

        [IsFeld(true), DisplayInGrid(ColumnCaption = "Titel", Columnname = "Titel", Visible = true, VisibleIndex = 5)]
        public string Titel { get; set; }

        [IsFeld(true), DisplayInGrid(ColumnCaption = "Vorname", Columnname = "Vorname", Visible = true, VisibleIndex = 6)]
        public string Vorname { get; set; }

        [IsFeld(true), DisplayInGrid(ColumnCaption = "Nachname", Columnname = "Nachname", Visible = true, VisibleIndex = 7)]
        public string Nachname { get; set; }

        [IsFeld(true), DisplayInGrid(ColumnCaption = "Telefon", Columnname = "Telefon", Visible = true, VisibleIndex = 12)]
        public string Telefon { get; set; }

        /// <summary>
        /// Mobiltel, Fax, EMailadresse and Homepage are mapped but hidden in the grid with
        /// VisibleIndex -1.
        /// </summary>
        [IsFeld(true), DisplayInGrid(ColumnCaption = "Mobiltelefon", Columnname = "Mobiltel", Visible = false, VisibleIndex = -1)]
        public string Mobiltel { get; set; }

        [IsFeld(true), DisplayInGrid(ColumnCaption = "Fax", Columnname = "Fax", Visible = false, VisibleIndex = -1)]
        public string Fax { get; set; }

        [IsFeld(true), DisplayInGrid(ColumnCaption = "E-Mailadresse", Columnname = "EMailadresse", Visible = false, VisibleIndex = -1)]
        public string EMailadresse { get; set; }

        [IsFeld(true), DisplayInGrid(ColumnCaption = "Website", Columnname = "Homepage", Visible = false, VisibleIndex = -1)]
        public string Homepage { get; set; }

        /// <summary>
        /// Declared with the DateTime data type while the grid shows only the date.
        /// </summary>
        [IsFeld(true), DisplayInGrid(ColumnCaption = "geändert am", Columnname = "geaendert_am", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date, Visible = true, VisibleIndex = 13), DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }

        [IsFeld(true), DisplayInGrid(ColumnCaption = "geändert von", Columnname = "geaendert_von", Visible = true, VisibleIndex = 14)]
        public string Geaendert_von { get; set; }

        /// <summary>
        /// Mapped only for SQL Server, where the column is NOT NULL; TableView builds its filter
        /// from this value.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        private const string objectGUID = "{C8008CA7-95BB-40CC-9677-45587E17C087}";

        public cLieferant(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Lieferanten";
            ObjectGUID = objectGUID;

            NeuSpeichernText = "Soll der neue Lieferant gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Lieferants gespeichert werden?";
            NeuFormText = "Lieferant neu";
            BearbeitenFormText = "Lieferant bearbeiten";
            LoeschenFrageText = "Lieferant löschen?";
            LoeschenFrageTextMehrfach = "Markierte Lieferanten löschen?";

            // Dropdowns show Firmenname and return Nr, while sorting by Matchcode.
            DisplayMember = "Firmenname";
            ValueMember = "Nr";

            // Declares that WEB.LieferantenNr holds a Lieferanten.Nr; the message is the text for
            // a delete refused because of such a reference.
            Relations.Add(new cDatabaseRelation
            {
                PrimaryFeld = "Nr",
                FremdtabelleFeld = "LieferantenNr",
                Fremdtabelle = "WEB",
                MeldungLoeschen = "Der Lieferant kann nicht gelöscht werden, da er im Wareneingangsbuch verwendet wird!"
            });
        }

        /// <summary>
        /// Only presence is checked; two suppliers with the same Matchcode both pass, since neither
        /// this method nor the schema enforces uniqueness.
        /// </summary>
        public override object ValidateObject()
        {
            if (string.IsNullOrEmpty(Matchcode))
                return enValidation.KeinMatchcode;

            if (string.IsNullOrEmpty(Firmenname))
                return enValidation.KeinFirmenname;

            return enValidation.OK;
        }

        /// <summary>
        /// Reports success for every version without changing the schema.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        /// <summary>
        /// Unlike cLand, the CREATE TABLE runs without a transaction and no index is created.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string SQLCommand = string.Empty;

            if (Provider == cConnection.enProvider.Access)
            {
                // Access keeps EMailadresse and Homepage as LongText, whereas SQL Server limits
                // them to nvarchar(255); PLZ is six characters in both.
                SQLCommand = "CREATE TABLE [Lieferanten] ([Nr] Long PRIMARY KEY, " +
                             "[Matchcode] VarChar(255), " +
                             "[Firmenname] VarChar(50), " +
                             "[Zusatz] VarChar(50), " +
                             "[Strasse] VarChar(50), " +
                             "[Land] VarChar(2), " +
                             "[PLZ] VarChar(6), " +
                             "[Ort] VarChar(50), " +
                             "[Anrede] VarChar(50), " +
                             "[Titel] VarChar(20), " +
                             "[Vorname] VarChar(20), " +
                             "[Nachname] VarChar(20), " +
                             "[Telefon] VarChar(30), " +
                             "[Mobiltel] VarChar(30), " +
                             "[Fax] VarChar(30), " +
                             "[EMailadresse] LongText, " +
                             "[Homepage] LongText, " +
                             "[geaendert_am] DateTime, " +
                             "[geaendert_von] VarChar(35))";
            }
            else
            {
                SQLCommand = "CREATE TABLE [Lieferanten] ([Nr] int PRIMARY KEY, " +
                             "[Matchcode] nvarchar(255), " +
                             "[Firmenname] nvarchar(50), " +
                             "[Zusatz] nvarchar(50), " +
                             "[Strasse] nvarchar(50), " +
                             "[Land] nvarchar(2), " +
                             "[PLZ] nvarchar(6), " +
                             "[Ort] nvarchar(50), " +
                             "[Anrede] nvarchar(50), " +
                             "[Titel] nvarchar(20), " +
                             "[Vorname] nvarchar(20), " +
                             "[Nachname] nvarchar(20), " +
                             "[Telefon] nvarchar(30), " +
                             "[Mobiltel] nvarchar(30), " +
                             "[Fax] nvarchar(30), " +
                             "[EMailadresse] nvarchar(255), " +
                             "[Homepage] nvarchar(255), " +
                             "[geaendert_am] DateTime, " +
                             "[geaendert_von] nvarchar(35), " +
                             "[Mandant] int NOT NULL)";
            }

            // The command gets no transaction, so it runs directly on conn.
            using (cCommand cmd = new cCommand(SQLCommand, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            // Für MSSQL die Mandantennummer immer anhängen
            if (Provider == cConnection.enProvider.SQLServer)
            {
                // Mandantennummer mit anhängen
                if (string.IsNullOrEmpty(where))
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
                else
                    where = where + " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
            }

            // Under Access the arguments reach the base unchanged, parameters included.
            return base.TableView(where, orderby, parameter);
        }
    }
}
