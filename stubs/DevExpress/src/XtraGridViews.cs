// Stand-in for DevExpress.XtraGrid.Views (DevExpress WinForms suite): the grid view that holds the
// columns, rows, focus, selection, sorting and filter of the data a GridControl shows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Localization;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Views.Base
{
    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
        {
            PrevFocusedRowHandle = prevFocusedRowHandle;
            FocusedRowHandle = focusedRowHandle;
        }

        public int PrevFocusedRowHandle { get; }
        public int FocusedRowHandle { get; }
    }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    /// <summary>The filter in force on a view.</summary>
    public class ViewFilter
    {
        public string Expression { get; set; } = string.Empty;
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle { None, CellFocus, RowFocus }

    public enum GridMenuType { User, Summary, Column, Group, Row }

    public class GridViewMenu : DXPopupMenu { }

    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(GridMenuType menuType, GridViewMenu menu, GridColumn column)
        {
            MenuType = menuType;
            Menu = menu;
            Column = column;
        }

        public GridMenuType MenuType { get; }
        public GridViewMenu Menu { get; }
        public GridColumn Column { get; }
        public bool Allow { get; set; } = true;
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class RowClickEventArgs : DXMouseEventArgs
    {
        public RowClickEventArgs(MouseEventArgs e, int rowHandle) : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
        {
            RowHandle = rowHandle;
        }

        public int RowHandle { get; }
    }

    public delegate void RowClickEventHandler(object sender, RowClickEventArgs e);

    public class GridOptionsBehavior
    {
        public bool Editable { get; set; } = true;
        public bool AllowIncrementalSearch { get; set; }
    }

    public class GridOptionsSelection
    {
        public bool EnableAppearanceFocusedCell { get; set; } = true;
        public bool MultiSelect { get; set; }
    }

    public class GridOptionsView
    {
        public bool ColumnAutoWidth { get; set; } = true;
        public bool ShowGroupedColumns { get; set; }
        public bool ShowGroupPanel { get; set; } = true;
    }

    public class GridOptionsMenu
    {
        public bool EnableGroupRowMenu { get; set; }
    }

    public class GridOptionsFind
    {
        public string FindNullPrompt { get; set; }
    }

    public class GridOptionsFilter
    {
        public FilterEditorViewMode DefaultFilterEditorView { get; set; }
    }

    public class GridViewAppearances
    {
        public AppearanceObject Row { get; } = new AppearanceObject();
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
    }

    /// <summary>
    /// The rows of the data source as a grid shows them: filtered by ActiveFilterString and the find
    /// text, sorted by the columns' SortIndex/SortOrder. Row handles are positions in that order.
    /// </summary>
    public class GridView : Component, ISupportInitialize
    {
        private DataView quelle;
        private DataView anzeige;
        private int focusedRowHandle = -1;
        private string activeFilterString = string.Empty;
        private string findFilterText = string.Empty;
        private string incrementalText = string.Empty;
        private GridColumn focusedColumn;
        private string[] suchFelder;
        private string suchText = string.Empty;

        public GridView()
        {
            Columns = new GridColumnCollection();
        }

        public string Name { get; set; }
        public GridControl GridControl { get; internal set; }
        public GridColumnCollection Columns { get; }
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public GridOptionsMenu OptionsMenu { get; } = new GridOptionsMenu();
        public GridOptionsFind OptionsFind { get; } = new GridOptionsFind();
        public GridOptionsFilter OptionsFilter { get; } = new GridOptionsFilter();
        public GridViewAppearances Appearance { get; } = new GridViewAppearances();
        public DrawFocusRectStyle FocusRectStyle { get; set; }
        public bool ShowAutoFilterRow { get; set; }
        public bool IsFindPanelVisible { get; set; }
        public bool ActiveFilterEnabled { get; set; } = true;

        public event EventHandler DoubleClick;
        public event KeyEventHandler KeyDown;
        public event MouseEventHandler MouseMove;
        public event RowClickEventHandler RowClick;
        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event EventHandler EndGrouping;
        public event EventHandler ColumnFilterChanged;

        public void BeginInit() { }
        public void EndInit() { }

        #region Daten
        /// <summary>The bound rows, unfiltered and unsorted (a DataView of the bound table).</summary>
        public object DataSource
        {
            get { return quelle; }
        }

        internal DataView Anzeige
        {
            get { return anzeige; }
        }

        internal void SetDataSource(object dataSource)
        {
            if (dataSource is DataTable)
                quelle = ((DataTable)dataSource).DefaultView;
            else
                quelle = dataSource as DataView;
            if (quelle != null && Columns.Count == 0)
            {
                foreach (DataColumn column in quelle.Table.Columns)
                    Columns.Add(new GridColumn { FieldName = column.ColumnName, Name = column.ColumnName, VisibleIndex = column.Ordinal });
            }
            focusedRowHandle = -1;
            Aktualisieren();
            if (DataRowCount > 0)
                FocusedRowHandle = 0;
        }

        /// <summary>Builds the shown rows again from filter, find text and sort order.</summary>
        internal void Aktualisieren()
        {
            if (quelle == null)
            {
                anzeige = null;
            }
            else
            {
                List<string> filter = new List<string>();
                if (ActiveFilterEnabled && !string.IsNullOrEmpty(activeFilterString))
                    filter.Add("(" + activeFilterString + ")");
                string[] felder = suchFelder ?? Columns.Where(x => x.Visible && quelle.Table.Columns.Contains(x.FieldName)).Select(x => x.FieldName).ToArray();
                string text = !string.IsNullOrEmpty(findFilterText) ? findFilterText : suchText;
                if (!string.IsNullOrEmpty(text) && felder.Length > 0)
                {
                    string wert = text.Replace("'", "''").Replace("[", "[[]").Replace("%", "[%]").Replace("*", "[*]");
                    filter.Add("(" + string.Join(" OR ", felder.Select(f => "Convert([" + f + "], 'System.String') LIKE '%" + wert + "%'")) + ")");
                }
                string sort = string.Join(", ", Columns.Where(x => x.SortIndex >= 0 && x.SortOrder != ColumnSortOrder.None && quelle.Table.Columns.Contains(x.FieldName))
                    .OrderBy(x => x.SortIndex)
                    .Select(x => "[" + x.FieldName + "]" + (x.SortOrder == ColumnSortOrder.Descending ? " DESC" : " ASC")));
                anzeige = new DataView(quelle.Table, string.Join(" AND ", filter), sort, DataViewRowState.CurrentRows);
            }
            GridControl?.AnsichtAufbauen();
            if (focusedRowHandle >= DataRowCount)
                FocusedRowHandle = DataRowCount - 1;
        }

        /// <summary>Restricts the rows to those whose fields contain the text (lookup search).</summary>
        internal void SetSuche(string[] felder, string text)
        {
            suchFelder = felder;
            suchText = text ?? string.Empty;
            Aktualisieren();
        }

        public int DataRowCount
        {
            get { return anzeige == null ? 0 : anzeige.Count; }
        }

        public int RowCount
        {
            get { return DataRowCount; }
        }

        /// <summary>Columns with a GroupIndex; the rows are shown ungrouped, so every group stays expanded.</summary>
        public int GroupCount
        {
            get { return Columns.Count(x => x.GroupIndex >= 0); }
        }

        public void ExpandAllGroups() { }

        public bool IsGroupRow(int rowHandle)
        {
            return false;
        }

        public DataRow GetDataRow(int rowHandle)
        {
            if (rowHandle < 0 || rowHandle >= DataRowCount)
                return null;
            return anzeige[rowHandle].Row;
        }

        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            DataRow row = GetDataRow(rowHandle);
            return row == null ? null : row[fieldName];
        }

        /// <summary>The row handle of the row at this index of the data source.</summary>
        public int GetRowHandle(int dataSourceIndex)
        {
            if (quelle == null || dataSourceIndex < 0 || dataSourceIndex >= quelle.Count)
                return -1;
            DataRow row = quelle[dataSourceIndex].Row;
            for (int i = 0; i < DataRowCount; i++)
            {
                if (anzeige[i].Row == row)
                    return i;
            }
            return -1;
        }

        public void RefreshRow(int rowHandle)
        {
            if (GridControl != null && rowHandle >= 0 && rowHandle < GridControl.Rows.Count)
                GridControl.InvalidateRow(rowHandle);
        }
        #endregion

        #region Filter
        public string ActiveFilterString
        {
            get { return activeFilterString; }
            set
            {
                activeFilterString = value ?? string.Empty;
                Aktualisieren();
                ColumnFilterChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ViewFilter ActiveFilter
        {
            get { return new ViewFilter { Expression = activeFilterString }; }
        }

        /// <summary>Text of the find panel: shows only rows with a visible column containing it.</summary>
        public string FindFilterText
        {
            get { return findFilterText; }
            set
            {
                findFilterText = value ?? string.Empty;
                Aktualisieren();
            }
        }

        /// <summary>Lets the user edit the filter string in a small dialog.</summary>
        public void ShowFilterEditor(GridColumn defaultColumn)
        {
            using (Form form = new Form())
            using (TextBox text = new TextBox())
            using (Button ok = new Button())
            {
                form.Text = "Filter";
                form.ClientSize = new Size(420, 70);
                text.SetBounds(10, 10, 400, 20);
                text.Text = activeFilterString;
                ok.SetBounds(335, 38, 75, 25);
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                form.AcceptButton = ok;
                form.Controls.Add(text);
                form.Controls.Add(ok);
                if (form.ShowDialog(GridControl?.FindForm()) == DialogResult.OK)
                    ActiveFilterString = text.Text;
            }
        }
        #endregion

        #region Fokus und Auswahl
        public int FocusedRowHandle
        {
            get { return focusedRowHandle; }
            set
            {
                int alt = focusedRowHandle;
                focusedRowHandle = value < DataRowCount ? value : DataRowCount - 1;
                GridControl?.ZeileFokussieren(focusedRowHandle);
                if (alt != focusedRowHandle)
                    OnFocusedRowChanged(alt);
            }
        }

        internal void FokusVonGrid(int rowHandle)
        {
            if (rowHandle == focusedRowHandle)
                return;
            int alt = focusedRowHandle;
            focusedRowHandle = rowHandle;
            OnFocusedRowChanged(alt);
        }

        private void OnFocusedRowChanged(int alt)
        {
            if (!OptionsSelection.MultiSelect && GridControl != null && focusedRowHandle >= 0)
                SelectRow(focusedRowHandle);
            FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(alt, focusedRowHandle));
        }

        public GridColumn FocusedColumn
        {
            get { return focusedColumn; }
            set { focusedColumn = value; }
        }

        public int[] GetSelectedRows()
        {
            if (GridControl == null)
                return focusedRowHandle >= 0 ? new int[] { focusedRowHandle } : new int[0];
            return GridControl.SelectedRows.Cast<DataGridViewRow>().Select(x => x.Index).OrderBy(x => x).ToArray();
        }

        public int SelectedRowsCount
        {
            get { return GetSelectedRows().Length; }
        }

        public void SelectRow(int rowHandle)
        {
            if (GridControl != null && rowHandle >= 0 && rowHandle < GridControl.Rows.Count)
                GridControl.Rows[rowHandle].Selected = true;
        }

        public void ClearSelection()
        {
            GridControl?.ClearSelection();
        }

        public void SelectAll()
        {
            GridControl?.SelectAll();
        }

        public void MoveFirst() { FokusUndAuswahl(0); }
        public void MoveNext() { FokusUndAuswahl(Math.Min(focusedRowHandle + 1, DataRowCount - 1)); }
        public void MovePrev() { FokusUndAuswahl(Math.Max(focusedRowHandle - 1, 0)); }
        public void MoveLast() { FokusUndAuswahl(DataRowCount - 1); }

        private void FokusUndAuswahl(int rowHandle)
        {
            ClearSelection();
            FocusedRowHandle = rowHandle;
            SelectRow(rowHandle);
        }

        public void MakeRowVisible(int rowHandle, bool invalidate)
        {
            if (GridControl != null && rowHandle >= 0 && rowHandle < GridControl.Rows.Count && !GridControl.Rows[rowHandle].Displayed)
                GridControl.FirstDisplayedScrollingRowIndex = rowHandle;
        }

        /// <summary>Horizontal scroll position.</summary>
        public int LeftCoord
        {
            get { return GridControl == null ? 0 : GridControl.HorizontalScrollingOffset; }
            set
            {
                if (GridControl != null)
                    GridControl.HorizontalScrollingOffset = value;
            }
        }

        public void BestFitColumns(bool fitAll)
        {
            if (GridControl == null)
                return;
            GridControl.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            foreach (DataGridViewColumn column in GridControl.Columns)
            {
                GridColumn gridColumn = column.Tag as GridColumn;
                if (gridColumn != null)
                    gridColumn.Width = column.Width;
            }
        }
        #endregion

        #region Inkrementelle Suche
        /// <summary>The text typed so far to find a row in the focused column.</summary>
        public string GetIncrementalText()
        {
            return incrementalText;
        }

        internal bool InkrementelleSuche(char zeichen)
        {
            if (!OptionsBehavior.AllowIncrementalSearch || focusedColumn == null || char.IsControl(zeichen))
            {
                incrementalText = string.Empty;
                return false;
            }
            string text = incrementalText + zeichen;
            for (int i = 0; i < DataRowCount; i++)
            {
                if (Convert.ToString(GetRowCellValue(i, focusedColumn.FieldName)).StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                {
                    incrementalText = text;
                    FocusedRowHandle = i;
                    return true;
                }
            }
            return true;
        }

        internal void InkrementelleSucheBeenden()
        {
            incrementalText = string.Empty;
        }
        #endregion

        #region Ereignisse aus dem GridControl
        internal void OnKeyDown(KeyEventArgs e)
        {
            KeyDown?.Invoke(this, e);
        }

        internal void OnDoubleClick(EventArgs e)
        {
            DoubleClick?.Invoke(this, e);
        }

        internal void OnRowClick(RowClickEventArgs e)
        {
            RowClick?.Invoke(this, e);
        }

        internal void OnMouseMove(MouseEventArgs e)
        {
            MouseMove?.Invoke(this, DXMouseEventArgs.GetMouseArgs(e));
        }

        /// <summary>Builds the column or row menu, lets handlers change it, and returns what stays visible.</summary>
        internal GridViewMenu MenuErstellen(GridMenuType menuType, GridColumn column)
        {
            GridViewMenu menu = new GridViewMenu();
            if (menuType == GridMenuType.Column && column != null)
            {
                GridLocalizer loc = GridLocalizer.Active;
                menu.Items.Add(new DXMenuItem(loc.GetLocalizedString(GridStringId.MenuColumnSortAscending), (s, a) => sortieren(column, ColumnSortOrder.Ascending)));
                menu.Items.Add(new DXMenuItem(loc.GetLocalizedString(GridStringId.MenuColumnSortDescending), (s, a) => sortieren(column, ColumnSortOrder.Descending)));
                menu.Items.Add(new DXMenuItem(loc.GetLocalizedString(GridStringId.MenuColumnClearSorting), (s, a) => sortieren(column, ColumnSortOrder.None)));
                menu.Items.Add(new DXMenuItem(loc.GetLocalizedString(GridStringId.MenuColumnGroup), (s, a) => { column.GroupIndex = GroupCount; EndGrouping?.Invoke(this, EventArgs.Empty); }));
                menu.Items.Add(new DXMenuItem(loc.GetLocalizedString(GridStringId.MenuGroupPanelShow), (s, a) => OptionsView.ShowGroupPanel = !OptionsView.ShowGroupPanel));
                menu.Items.Add(new DXMenuItem(loc.GetLocalizedString(GridStringId.MenuColumnRemoveColumn), (s, a) => { column.Visible = false; Aktualisieren(); }));
                menu.Items.Add(new DXMenuItem(loc.GetLocalizedString(GridStringId.MenuColumnColumnCustomization), (s, a) => spaltenAuswahl()));
                menu.Items.Add(new DXMenuItem(loc.GetLocalizedString(GridStringId.MenuColumnBestFit), (s, a) => BestFitColumns(true)));
            }
            PopupMenuShowingEventArgs args = new PopupMenuShowingEventArgs(menuType, menu, column);
            PopupMenuShowing?.Invoke(this, args);
            return args.Allow ? menu : null;
        }

        /// <summary>Lets the user choose the visible columns.</summary>
        private void spaltenAuswahl()
        {
            List<GridColumn> spalten = Columns.Where(x => x.OptionsColumn.ShowInCustomizationForm).ToList();
            using (Form form = new Form())
            using (CheckedListBox liste = new CheckedListBox())
            {
                form.Text = GridLocalizer.Active.GetLocalizedString(GridStringId.MenuColumnColumnCustomization);
                liste.Dock = DockStyle.Fill;
                liste.CheckOnClick = true;
                foreach (GridColumn c in spalten)
                    liste.Items.Add(c.GetCaption(), c.Visible);
                form.Controls.Add(liste);
                form.ShowDialog(GridControl?.FindForm());
                for (int i = 0; i < spalten.Count; i++)
                    spalten[i].Visible = liste.GetItemChecked(i);
            }
            Aktualisieren();
        }

        private void sortieren(GridColumn column, ColumnSortOrder sortOrder)
        {
            foreach (GridColumn c in Columns)
            {
                c.SortIndex = -1;
                c.SortOrder = ColumnSortOrder.None;
            }
            if (sortOrder != ColumnSortOrder.None)
            {
                column.SortIndex = 0;
                column.SortOrder = sortOrder;
            }
            Aktualisieren();
        }

        internal void SpaltenklickSortieren(GridColumn column)
        {
            sortieren(column, column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending);
        }
        #endregion
    }
}
