using System;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;

namespace Tests.QuavoLix
{
    /// <summary>An entity as the accounting core writes them: a customer with a number key.</summary>
    public class cTestKunde : cDatabaseObject
    {
        public cTestKunde(string connectionstring, cConnection.enProvider provider) : base(connectionstring, provider)
        {
            Tabellenname = "Kunden";
            ObjectGUID = "7d1f3c2a-kunden";
            DisplayMember = "Name";
            ValueMember = "Nr";
            LoeschenFrageText = "Soll der Kunde gelöscht werden?";
            LoeschenFrageTextMehrfach = "Sollen die Kunden gelöscht werden?";
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Rechnungen", FremdtabelleFeld = "KundeNr", MeldungLoeschen = "Der Kunde hat noch Rechnungen." });
        }

        [IsFeld(true), IsPrimaryKey(true)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true)]
        public int Nr { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Name", ColumnCaption = "Name", VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInDropdown(Columnname = "Name", ColumnCaption = "Name", VisibleIndex = 1)]
        public string Name { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Umsatz", ColumnCaption = "Umsatz", VisibleIndex = 2, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Umsatz { get; set; }

        [IsFeld(true), DataType(DataType = cParameter.enDataType.DateOLEDB)]
        public DateTime Angelegt { get; set; }

        [IsFeld(true, IsFeldAttribute.enDatabaseType.Access)]
        public string NurAccess { get; set; }

        public string Notiz { get; set; }
    }

    /// <summary>An invoice that refers to a customer; its number is given by the database.</summary>
    public class cTestRechnung : cDatabaseObject
    {
        public cTestRechnung(string connectionstring, cConnection.enProvider provider) : base(connectionstring, provider)
        {
            Tabellenname = "Rechnungen";
        }

        [IsFeld(true), IsPrimaryKey(true), IsAutoWertFeld(true)]
        public int Nr { get; set; }

        [IsFeld(true)]
        public int KundeNr { get; set; }
    }
}
