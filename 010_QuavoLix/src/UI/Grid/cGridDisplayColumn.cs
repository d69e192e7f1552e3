using System;

namespace QuavoLix.UI.Grid
{
    /// <summary>
    /// Describes one grid column. The constructor sets the defaults that the property comments
    /// mention.
    /// </summary>
    public sealed class cGridDisplayColumn
    {
        /// <summary>
        /// enthält der Feld den Primärschlüssel? default: false
        /// </summary>
        public bool PrimaryKeyField { get; set; }
        /// <summary>
        /// Datenbank-Tabelle
        /// </summary>
        public string Tablename { get; set; }
        /// <summary>
        /// Datenbankfeld-Name
        /// </summary>
        public string Columnname { get; set; }
        /// <summary>
        /// Überschriftstext in Grid, wenn nicht gefüllt, wird der Datenbankfeldname genommen
        /// </summary>
        public string ColumnCaption { get; set; }
        /// <summary>
        /// in Grid anzeigen, default=true
        /// </summary>
        public bool Visible { get; set; }
        /// <summary>
        /// Definiert die Anzeige-Reihenfolge, default=0
        /// </summary>
        public int VisibleIndex { get; set; }
        /// <summary>
        /// Aussehen im Grid, default= standard
        /// </summary>
        public enGridDisplayStyle DisplayStyle { get; set; }
        /// <summary>
        /// Anzahl der Nachkommastellen, nur bei Darstellung-Style=prozent und numeric
        /// </summary>
        public int Nachkommastellen { get; set; }
        /// <summary>
        /// Breite im Grid, default=120
        /// </summary>
        public int Width { get; set; }
        /// <summary>
        /// Sortierindex, default=-1
        /// </summary>
        public int SortIndex { get; set; }
        /// <summary>
        /// Sortiermethode, default=none
        /// </summary>
        public enSortOrder SortOrder { get; set; }

        /// <summary>
        /// vollständiger fieldname mit tablename-Vorsatz
        /// </summary>
        public string Fieldname
        {
            get
            {
                string tbl = Tablename;
                string fld = Columnname;
                // Only a null or empty Tablename drops the prefix, so a table of whitespace still
                // gives " .column". A null Columnname with a table set gives "tbl.".
                if (string.IsNullOrEmpty(tbl)) { return fld; }
                else { return tbl + "." + fld; }
            }
        }

        /// <summary>
        /// Aussehen der Zelle im Grid
        /// </summary>
        public enum enGridDisplayStyle : int
        {
            /// <summary>
            /// The integer values are explicit, so stored or serialized numbers stay stable if
            /// members are reordered.
            /// </summary>
            Standard = 0
          , Date = 1
          , DateTime = 2
          , Numeric = 3
          , Boolean = 4
          , Prozent = 5
        }
        /// <summary>
        /// Sortiermethode
        /// </summary>
        public enum enSortOrder : int
        {
            None = 0
          , Ascending = 1
          , Descending = 2
        }
        /// <summary>
        /// Without this constructor, Visible would start as false, Width as 0 and SortIndex as 0,
        /// so unset columns would be hidden, zero-width or sorted first.
        /// </summary>
        public cGridDisplayColumn()
        {
            this.DisplayStyle = enGridDisplayStyle.Standard;
            this.Visible = true;
            this.Width = 120;
            // -1 marks "not part of the sort"; a SortIndex of 0 would make the column the primary
            // sort column.
            this.SortIndex = -1;
            this.SortOrder = enSortOrder.None;
        }
    }
}
