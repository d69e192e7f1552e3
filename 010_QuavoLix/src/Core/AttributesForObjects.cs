using System;

namespace QuavoLix.Core
{
    /// <summary>
    /// Attribute zum Markieren von Feldern in einem Objekt,
    /// ob die in der Datenbanktabelle vorkommen müssen
    /// => Feld muss auch in der Datenbanktabelle sein, wenn true
    /// => Wenn false muss das Feld nicht in der Datenbank vorkommen
    /// - D.h. es wird nur beim lesen, schreiben und löschen berücksichtigt
    /// </summary>
    public class IsFeldAttribute : Attribute
    {
        public IsFeldAttribute(bool isFeld)
        {
            this.IsFeld = isFeld;
            // The one-argument form applies to every database type; use the second constructor to
            // limit the field to Access or SQL Server.
            this.Datenbanktyp = enDatabaseType.All;
        }

        /// <summary>
        /// IsFeld and Datenbanktyp are set together here so a field can exist in the table for only
        /// one database type.
        /// </summary>
        public IsFeldAttribute(bool isFeld, enDatabaseType datenbanktyp)
        {
            this.IsFeld = isFeld;
            this.Datenbanktyp = datenbanktyp;
        }

        public IsFeldAttribute(bool isFeld = true, enDatabaseType databaseType = enDatabaseType.All, bool isAutoWert = false)
        {
            this.IsFeld = isFeld;
            this.Datenbanktyp = databaseType;
            this.IsAutoWert = isAutoWert;
        }

        public bool IsFeld { get; set; }
        public enDatabaseType Datenbanktyp { get; set; }
        public bool IsAutoWert { get; set; }

        /// <summary>
        /// All is the first member and so also the default value of this enum.
        /// </summary>
        public enum enDatabaseType
        {
            All,
            Access,
            SQLServer
        }
    }

    /// <summary>
    /// Attribute zum Markieren von Primärschlüsselfeldern in einem Objekt
    /// </summary>
    public class IsPrimaryKeyAttribute : Attribute
    {
        /// <summary>
        /// The flag is stored as given, so marking a property with false leaves IsPrimaryKey false
        /// even though the attribute is present.
        /// </summary>
        public IsPrimaryKeyAttribute(bool istPrimaryKey)
        {
            this.IsPrimaryKey = istPrimaryKey;
        }

        public bool IsPrimaryKey { get; set; }
    }

    /// <summary>
    /// Attribute zum Markieren von Autowertfeldern in einem Objekt
    /// </summary>
    public class IsAutoWertFeldAttribute : Attribute
    {
        /// <summary>
        /// Passing the value into the constructor is the only way this class sets IsAutoWert; the
        /// setter is public, though, and can change it later.
        /// </summary>
        public IsAutoWertFeldAttribute(bool isAutoWertFeld)
        {
            this.IsAutoWert = isAutoWertFeld;
        }

        public bool IsAutoWert { get; set; }
    }

    /// <summary>
    /// Attribute für Felder in Datenklassen zum Anzeigen im Grid.
    /// </summary>
    public class DisplayInGrid : Attribute
    {
        /// <summary>
        /// Wenn true wird in diesem Feld der Wert des Primärschlüsselfeldes übergeben
        /// wenn auf eine zeile geklickt wird.
        /// </summary>
        public bool PrimaryKeyField { get; set; }

        /// <summary>
        /// Tabellenname und Feldname in der Datenbank
        /// (Falls das Feld in einem Objekt aus einer anderen Datenbank-Tabelle stammt)
        /// muss der Tabellenname hier auch angegeben werden.
        /// </summary>
        public string Tablename { get; set; }

        /// <summary>
        /// Feldname in der Datenbank.
        /// (Muss blank sein, wenn der Feldname nur für Create/Update etc ist).
        /// und das feld aus einer anderen Collection in der Datenbank stammt (multi db)
        /// </summary>
        public string Columnname { get; set; }

        /// <summary>
        /// Anzeigetext im Grid (leer => Feldname wird angezeigt)
        /// </summary>
        public string ColumnCaption { get; set; }

        /// <summary>
        /// nur auf true setzen, wenn die Spalte im Grid soll angezeigt werden soll
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// mit dieser Property kann die Sortierung hin und linkt der Spalten verschoben 
        /// / geändert werden.
        /// </summary>
        public int VisibleIndex { get; set; }

        /// <summary>
        /// Art wie die Spalte angezeigt wird
        /// </summary>
        public UI.Grid.cGridDisplayColumn.enGridDisplayStyle DisplayStyle { get; set; }

        /// <summary>
        /// Nachkommazahlen im Grid bei
        /// UltraGridDisplayColumn.DisplayStyle.TextForNumberWithDiskommaDigits und
        /// UltraGridDisplayColumn.DisplayStyle.TextForCurrency
        /// </summary>
        public int Nachkommastellen { get; set; }

        /// <summary>
        /// Breit der Spalte
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Sortierungs-Index: Bei mehreren Feldern in einer Grid-Zeile, nach welchem
        /// Sortierung seinl.
        /// </summary>
        public int SortIndex { get; set; }

        /// <summary>
        /// Sortierungs-Reihenfolge
        /// </summary>
        public UI.Grid.cGridDisplayColumn.enSortOrder SortOrder { get; set; }

        /// <summary>
        /// Konstruktor der Attribute-Klasse mit Standard-Einstellungen
        /// </summary>
        public DisplayInGrid()
        {
            // Default width is 120 whenever Width is not set in the attribute usage; a value given
            // there replaces it, as the constructor runs before named arguments are applied.
            this.Width = 120;
            this.DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Standard;
            // Visible defaults to true, so every property carrying this attribute shows as a
            // column unless Visible = false is set explicitly.
            this.Visible = true;
            // SortIndex starts at -1 so that a property stays out of the sort order unless it is
            // given an index; 0 would already be a valid first position.
            this.SortIndex = -1;
            // With SortOrder None and SortIndex -1 the column keeps the order it gets from the
            // data; set both to sort by this column.
            this.SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.None;
        }
    }

    /// <summary>
    /// Attribute für Felder in Datenklassen zum Anzeigen im Dropdown.
    /// </summary>
    public class DisplayInDropdown : Attribute
    {
        /// <summary>
        /// Wenn true wird in diesem Feld der Wert des Primärschlüsselfeldes übergeben
        /// wenn auf eine zeile geklickt wird.
        /// </summary>
        public bool PrimaryKeyField { get; set; }

        /// <summary>
        /// Tabellenname und Feldname in der Datenbank
        /// (Falls das Feld in einem Objekt aus einer anderen Datenbank-Tabelle stammt)
        /// muss der Tabellenname hier auch angegeben werden.
        /// </summary>
        public string Tablename { get; set; }

        /// <summary>
        /// Feldname in der Datenbank.
        /// (Muss blank sein, wenn der Feldname nur für Create/Update etc ist).
        /// und das feld aus einer anderen Collection in der Datenbank stammt (multi db)
        /// </summary>
        public string Columnname { get; set; }

        /// <summary>
        /// Anzeigetext im Dropdown (leer => Feldname wird angezeigt)
        /// </summary>
        public string ColumnCaption { get; set; }

        /// <summary>
        /// nur auf true setzen, wenn die Spalte im Dropdown soll angezeigt werden soll
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// mit dieser Property kann die Sortierung hin und linkt der Spalten verschoben 
        /// / geändert werden.
        /// </summary>
        public int VisibleIndex { get; set; }

        /// <summary>
        /// Art wie die Spalte angezeigt wird
        /// </summary>
        public UI.Grid.cGridDisplayColumn.enGridDisplayStyle DisplayStyle { get; set; }

        /// <summary>
        /// Nachkommazahlen im Dropdown bei
        /// UltraGridDisplayColumn.DisplayStyle.TextForNumberWithDiskommaDigits und
        /// UltraGridDisplayColumn.DisplayStyle.TextForCurrency
        /// </summary>
        public int Nachkommastellen { get; set; }

        /// <summary>
        /// Breit der Spalte
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Sortierungs-Index: Bei mehreren Feldern in einer Dropdown-Zeile, nach welchem
        /// Sortierung seinl.
        /// </summary>
        public int SortIndex { get; set; }

        /// <summary>
        /// Sortierungs-Reihenfolge
        /// </summary>
        public UI.Grid.cGridDisplayColumn.enSortOrder SortOrder { get; set; }

        /// <summary>
        /// Konstruktor der Attribute-Klasse mit Standard-Einstellungen
        /// </summary>
        public DisplayInDropdown()
        {
            // Dropdown columns use the same width, style and visibility defaults as grid columns;
            // changing one class does not change the other.
            this.Width = 120;
            this.DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Standard;
            this.Visible = true;
            // Same defaults as DisplayInGrid: -1 means no sort position, so a dropdown column only
            // sorts when SortIndex is set.
            this.SortIndex = -1;
            this.SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.None;
        }
    }

    /// <summary>
    /// Attribute für den Datentyp einer Database-Model-Klasse.
    /// </summary>
    public class DataTypeAttribute : Attribute
    {
        /// <summary>
        /// DataType gets no value in the constructor and so starts as the enum's default member
        /// until set in the attribute usage.
        /// </summary>
        public RalvaFen.cParameter.enDataType DataType {get; set;}

        public DataTypeAttribute()
        { }
    }

    /// <summary>
    /// Attribute für ein Feld in einer Database-Model-Klasse, ob dieses Feld in den JSON darf.
    /// </summary>
    public class SerializeToJsonAttribute : Attribute
    {
        public bool SerializeToJSON {get; set;}

        /// <summary>
        /// Whether the field goes into the JSON comes only from this constructor argument; the
        /// attribute being present does not decide it alone.
        /// </summary>
        public SerializeToJsonAttribute(bool serializetojson)
        {
            this.SerializeToJSON = serializetojson;
        }

    }

}
