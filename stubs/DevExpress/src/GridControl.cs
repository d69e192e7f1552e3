// Stand-in for DevExpress.XtraGrid.GridControl (DevExpress WinForms suite): a DataGridView that
// shows the rows and columns of its MainView and hands clicks, keys and focus changes to it.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        private GridView mainView;
        private object dataSource;
        private bool aufbau;

        public GridControl()
        {
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            ReadOnly = true;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            MainView = new GridView();
        }

        /// <summary>The view that decides what is shown; setting it shows the data through it.</summary>
        public GridView MainView
        {
            get { return mainView; }
            set
            {
                if (mainView != null)
                    mainView.GridControl = null;
                mainView = value;
                mainView.GridControl = this;
                mainView.SetDataSource(dataSource);
            }
        }

        public new object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                mainView.SetDataSource(value);
            }
        }

        /// <summary>Shows the view's rows and visible columns.</summary>
        internal void AnsichtAufbauen()
        {
            aufbau = true;
            try
            {
                ReadOnly = !mainView.OptionsBehavior.Editable;
                MultiSelect = mainView.OptionsSelection.MultiSelect;
                DefaultCellStyle.Font = mainView.Appearance.Row.Font;
                ColumnHeadersDefaultCellStyle.Font = mainView.Appearance.HeaderPanel.Font;
                base.DataSource = null;
                Columns.Clear();
                foreach (GridColumn column in mainView.Columns.Where(x => x.Visible).OrderBy(x => x.VisibleIndex))
                {
                    DataGridViewColumn spalte = column.ColumnEdit is RepositoryItemCheckEdit ? (DataGridViewColumn)new DataGridViewCheckBoxColumn { ThreeState = true } : new DataGridViewTextBoxColumn();
                    spalte.Name = column.Name ?? column.FieldName;
                    spalte.DataPropertyName = column.FieldName;
                    spalte.HeaderText = column.GetCaption();
                    spalte.Width = column.Width;
                    spalte.SortMode = DataGridViewColumnSortMode.Programmatic;
                    spalte.Tag = column;
                    spalte.DefaultCellStyle.Alignment = ausrichtung(column.AppearanceCell);
                    spalte.HeaderCell.Style.Alignment = ausrichtung(column.AppearanceHeader);
                    if (column.SortIndex >= 0 && column.SortOrder != Data.ColumnSortOrder.None)
                        spalte.HeaderCell.SortGlyphDirection = column.SortOrder == Data.ColumnSortOrder.Ascending ? SortOrder.Ascending : SortOrder.Descending;
                    Columns.Add(spalte);
                }
                base.DataSource = mainView.Anzeige;
                ClearSelection();
            }
            finally
            {
                aufbau = false;
            }
            ZeileFokussieren(mainView.FocusedRowHandle);
        }

        private static DataGridViewContentAlignment ausrichtung(AppearanceObject appearance)
        {
            if (!appearance.Options.UseTextOptions)
                return DataGridViewContentAlignment.NotSet;
            switch (appearance.TextOptions.HAlignment)
            {
                case HorzAlignment.Far: return DataGridViewContentAlignment.MiddleRight;
                case HorzAlignment.Center: return DataGridViewContentAlignment.MiddleCenter;
                default: return DataGridViewContentAlignment.MiddleLeft;
            }
        }

        internal void ZeileFokussieren(int rowHandle)
        {
            if (rowHandle < 0 || rowHandle >= Rows.Count || Columns.Count == 0)
                return;
            DataGridViewColumn spalte = Columns.Cast<DataGridViewColumn>().FirstOrDefault(x => x.Visible);
            if (spalte != null && (CurrentCell == null || CurrentCell.RowIndex != rowHandle))
            {
                aufbau = true;
                try { CurrentCell = Rows[rowHandle].Cells[spalte.Index]; }
                finally { aufbau = false; }
            }
        }

        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            GridColumn column = Columns[e.ColumnIndex].Tag as GridColumn;
            if (column != null && !string.IsNullOrEmpty(column.DisplayFormat.FormatString) && e.Value != null && e.Value != DBNull.Value)
            {
                e.Value = column.DisplayFormat.Format(e.Value);
                e.FormattingApplied = true;
            }
            base.OnCellFormatting(e);
        }

        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            if (!aufbau && CurrentCell != null)
            {
                mainView.FocusedColumn = Columns[CurrentCell.ColumnIndex].Tag as GridColumn;
                mainView.FokusVonGrid(CurrentCell.RowIndex);
            }
        }

        protected override void OnColumnWidthChanged(DataGridViewColumnEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            GridColumn column = e.Column.Tag as GridColumn;
            if (column != null)
                column.Width = e.Column.Width;
        }

        protected override void OnCellMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnCellMouseClick(e);
            GridColumn column = e.ColumnIndex >= 0 ? Columns[e.ColumnIndex].Tag as GridColumn : null;
            if (e.Button == MouseButtons.Right)
            {
                GridViewMenu menu = mainView.MenuErstellen(e.RowIndex < 0 ? GridMenuType.Column : GridMenuType.Row, column);
                if (menu != null && menu.Items.Any(x => x.Visible))
                {
                    ContextMenuStrip strip = new ContextMenuStrip();
                    foreach (DXMenuItem item in menu.Items.Where(x => x.Visible))
                        strip.Items.Add(item.Caption, null, (s, a) => item.PerformClick());
                    strip.Show(this, PointToClient(Cursor.Position));
                }
            }
            else if (e.RowIndex < 0 && column != null)
            {
                mainView.SpaltenklickSortieren(column);
            }
            else if (e.RowIndex >= 0)
            {
                mainView.OnRowClick(new RowClickEventArgs(new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta), e.RowIndex));
            }
        }

        protected override void OnCellMouseDoubleClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnCellMouseDoubleClick(e);
            if (e.RowIndex >= 0)
                mainView.OnDoubleClick(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            mainView.OnMouseMove(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            mainView.OnKeyDown(e);
            if (!e.Handled)
                base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (mainView.InkrementelleSuche(e.KeyChar))
                e.Handled = true;
            base.OnKeyPress(e);
        }

        /// <summary>Enter goes to the view's KeyDown instead of moving to the next row.</summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if ((keyData & Keys.KeyCode) == Keys.Return)
            {
                KeyEventArgs e = new KeyEventArgs(keyData);
                mainView.OnKeyDown(e);
                if (e.Handled)
                    return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            if (e.KeyCode != Keys.ShiftKey && e.KeyCode != Keys.ControlKey)
                mainView.InkrementelleSucheBeenden();
            return base.ProcessDataGridViewKey(e);
        }
    }
}
