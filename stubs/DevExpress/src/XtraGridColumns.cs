// Stand-in for DevExpress.XtraGrid.Columns and DevExpress.XtraGrid.Localization (DevExpress
// WinForms suite): grid columns, their options, and the grid's menu texts.
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode { Default = 0, Value = 1, DisplayText = 2, Custom = 3 }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool ShowInCustomizationForm { get; set; } = true;
        public bool AllowEdit { get; set; } = true;
    }

    /// <summary>One column of a grid view: which field it shows, how and where.</summary>
    public class GridColumn
    {
        public string Name { get; set; }
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public object Tag { get; set; }
        public bool Visible { get; set; } = true;
        public int VisibleIndex { get; set; }
        public int Width { get; set; } = 75;
        public int GroupIndex { get; set; } = -1;
        public int SortIndex { get; set; } = -1;
        public ColumnSortMode SortMode { get; set; }
        public ColumnSortOrder SortOrder { get; set; }
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
        public RepositoryItem ColumnEdit { get; set; }

        /// <summary>The header text: the caption, or the field name without one.</summary>
        public string GetCaption()
        {
            return string.IsNullOrEmpty(Caption) ? FieldName : Caption;
        }
    }

    public class GridColumnCollection : List<GridColumn>
    {
        /// <summary>The column showing this field, or null.</summary>
        public GridColumn this[string fieldName]
        {
            get { return this.FirstOrDefault(x => x.FieldName == fieldName); }
        }
    }
}

namespace DevExpress.XtraGrid.Localization
{
    public enum GridStringId
    {
        MenuColumnSortAscending, MenuColumnSortDescending, MenuColumnClearSorting, MenuColumnGroup,
        MenuGroupPanelShow, MenuColumnRemoveColumn, MenuColumnColumnCustomization, MenuColumnBestFit
    }

    /// <summary>The texts of the grid's menus.</summary>
    public class GridLocalizer
    {
        public static GridLocalizer Active { get; set; } = new GridLocalizer();

        public virtual string GetLocalizedString(GridStringId id)
        {
            switch (id)
            {
                case GridStringId.MenuColumnSortAscending: return "Sort Ascending";
                case GridStringId.MenuColumnSortDescending: return "Sort Descending";
                case GridStringId.MenuColumnClearSorting: return "Clear Sorting";
                case GridStringId.MenuColumnGroup: return "Group By This Column";
                case GridStringId.MenuGroupPanelShow: return "Show Group By Box";
                case GridStringId.MenuColumnRemoveColumn: return "Remove This Column";
                case GridStringId.MenuColumnColumnCustomization: return "Column Chooser";
                default: return "Best Fit";
            }
        }
    }
}
