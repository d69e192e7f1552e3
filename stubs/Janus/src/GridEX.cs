// Stands in for the Janus GridEX grid: a Windows Forms DataGridView that takes its columns from the layout
// string (key, data member, caption, visibility, format), shows and edits the rows of the list it is bound
// to, keeps a new-record row of its own for adding, and raises the events the form checks rows with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Janus.Windows.GridEX
{
    public enum InheritableBoolean { True, False }
    public enum HideSelection { HighlightInactive }
    public enum SelectionMode { SingleSelection }
    public enum RowType { Record, NewRecord }
    public enum ConditionOperator { Equal }

    public delegate void UpdatingCellEventHandler(object sender, UpdatingCellEventArgs e);

    public class UpdatingCellEventArgs : EventArgs
    {
        public UpdatingCellEventArgs(GridEXColumn column, object value)
        {
            Column = column;
            Value = value;
        }
        public GridEXColumn Column { get; }
        public object Value { get; set; }
    }

    /// <summary>The layout saved by the designer: an XML text naming the root table's columns and groups.</summary>
    public class GridEXLayout
    {
        public string LayoutString { get; set; }
    }

    public class GridEXColumn
    {
        public string Key { get; set; }
        public string DataMember { get; set; }
        public string Caption { get; set; }
        public bool Visible { get; set; }
        public string FormatString { get; set; }
    }

    public class GridEXColumnCollection : List<GridEXColumn>
    {
        public GridEXColumn this[string key]
        {
            get { return this.FirstOrDefault(c => string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public class GridEXGroup
    {
        public string GroupPrefix { get; set; }
    }

    public class GridEXTable
    {
        public GridEXColumnCollection Columns { get; } = new GridEXColumnCollection();
        public List<GridEXGroup> Groups { get; } = new List<GridEXGroup>();
    }

    public class GridEXCell
    {
        private readonly GridEXRow row;
        private readonly GridEXColumn column;

        internal GridEXCell(GridEXRow row, GridEXColumn column)
        {
            this.row = row;
            this.column = column;
        }

        /// <summary>A record row reads and writes the bound object's property; the new-record row keeps its own values.</summary>
        public object Value
        {
            get
            {
                if (row.RowType == RowType.NewRecord)
                {
                    object v;
                    return row.NeueWerte.TryGetValue(column.Key, out v) ? v : null;
                }
                return Eigenschaft().GetValue(row.Objekt);
            }
            set
            {
                if (row.RowType == RowType.NewRecord)
                {
                    row.NeueWerte[column.Key] = value;
                    return;
                }
                PropertyDescriptor p = Eigenschaft();
                if (value != null && !p.PropertyType.IsInstanceOfType(value))
                    value = p.Converter.ConvertFrom(value);
                p.SetValue(row.Objekt, value);
                row.Grid.InvalidateRow(row.Index);
            }
        }

        private PropertyDescriptor Eigenschaft()
        {
            return TypeDescriptor.GetProperties(row.Objekt)[column.DataMember];
        }
    }

    public class GridEXCellCollection
    {
        private readonly GridEXRow row;
        internal GridEXCellCollection(GridEXRow row) { this.row = row; }

        public GridEXCell this[string key]
        {
            get
            {
                GridEXColumn c = row.Grid.RootTable.Columns[key];
                if (c == null) throw new ArgumentException("Unbekannte Spalte " + key);
                return new GridEXCell(row, c);
            }
        }
    }

    public class GridEXRow
    {
        internal readonly GridEX Grid;
        internal readonly object Objekt;
        internal readonly int Index;
        internal readonly Dictionary<string, object> NeueWerte;

        internal GridEXRow(GridEX grid, int index, object objekt)
        {
            Grid = grid;
            Index = index;
            Objekt = objekt;
            RowType = RowType.Record;
        }

        internal GridEXRow(GridEX grid)
        {
            Grid = grid;
            Index = -1;
            NeueWerte = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            RowType = RowType.NewRecord;
        }

        public RowType RowType { get; }
        public GridEXCellCollection Cells { get { return new GridEXCellCollection(this); } }
    }

    public class GridEXSelectedItem
    {
        private readonly GridEXRow row;
        internal GridEXSelectedItem(GridEXRow row) { this.row = row; }
        public GridEXRow GetRow() { return row; }
    }

    public class GridEXSelectedItemCollection : List<GridEXSelectedItem> { }

    public class GridEX : DataGridView
    {
        private GridEXLayout layout;
        private GridEXRow neueZeile;
        private InheritableBoolean allowAddNew = InheritableBoolean.False;
        private InheritableBoolean allowDelete = InheritableBoolean.False;

        public event UpdatingCellEventHandler UpdatingCell;
        public event CancelEventHandler DeletingRecords;
        public event CancelEventHandler AddingRecord;

        public GridEX()
        {
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            base.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        }

        public GridEXTable RootTable { get; } = new GridEXTable();

        public bool ColumnAutoResize
        {
            get { return AutoSizeColumnsMode == DataGridViewAutoSizeColumnsMode.Fill; }
            set { AutoSizeColumnsMode = value ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None; }
        }

        /// <summary>This grid has no group-by box; the setting is kept for the layout.</summary>
        public bool GroupByBoxVisible { get; set; }

        /// <summary>The selection stays highlighted when the grid loses the focus, as the DataGridView does.</summary>
        public HideSelection HideSelection { get; set; }

        public InheritableBoolean RowHeaders
        {
            get { return RowHeadersVisible ? InheritableBoolean.True : InheritableBoolean.False; }
            set { RowHeadersVisible = value == InheritableBoolean.True; }
        }

        public new SelectionMode SelectionMode
        {
            get { return SelectionMode.SingleSelection; }
            set { MultiSelect = false; }
        }

        public InheritableBoolean AllowDelete
        {
            get { return allowDelete; }
            set { allowDelete = value; AllowUserToDeleteRows = value == InheritableBoolean.True; }
        }

        /// <summary>Switching adding off drops a pending new record.</summary>
        public InheritableBoolean AllowAddNew
        {
            get { return allowAddNew; }
            set { allowAddNew = value; if (value == InheritableBoolean.False) neueZeile = null; }
        }

        /// <summary>Reads the columns and groups from the layout string.</summary>
        public GridEXLayout DesignTimeLayout
        {
            get { return layout; }
            set
            {
                layout = value;
                RootTable.Columns.Clear();
                RootTable.Groups.Clear();
                Columns.Clear();
                var doc = new XmlDocument();
                doc.LoadXml(value.LayoutString);
                foreach (XmlElement c in doc.SelectNodes("GridEXLayoutData/RootTable/Columns/Column"))
                {
                    var col = new GridEXColumn
                    {
                        Key = c.GetAttribute("Key"),
                        DataMember = c.GetAttribute("DataMember"),
                        Caption = c.GetAttribute("Caption"),
                        Visible = c.GetAttribute("Visible") != "False",
                        FormatString = c.GetAttribute("FormatString")
                    };
                    RootTable.Columns.Add(col);
                    DataGridViewColumn dc = c.GetAttribute("ColumnType") == "CheckBox" ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
                    dc.Name = col.Key;
                    dc.DataPropertyName = col.DataMember;
                    dc.HeaderText = col.Caption;
                    dc.Visible = col.Visible;
                    dc.DefaultCellStyle.Format = col.FormatString;
                    Columns.Add(dc);
                }
                foreach (XmlElement g in doc.SelectNodes("GridEXLayoutData/RootTable/Groups/Group"))
                {
                    RootTable.Groups.Add(new GridEXGroup { GroupPrefix = g.GetAttribute("GroupPrefix") });
                }
            }
        }

        /// <summary>Index of the current record row; -1 on the new-record row or when no row is current.</summary>
        public int Row
        {
            get
            {
                if (neueZeile != null || base.CurrentRow == null) return -1;
                return base.CurrentRow.Index;
            }
        }

        public new GridEXRow CurrentRow
        {
            get
            {
                if (neueZeile != null) return neueZeile;
                // A row whose object is just being removed from the list is no longer current.
                if (base.CurrentRow == null || base.CurrentRow.DataBoundItem == null) return null;
                return new GridEXRow(this, base.CurrentRow.Index, base.CurrentRow.DataBoundItem);
            }
        }

        public GridEXSelectedItemCollection SelectedItems
        {
            get
            {
                var l = new GridEXSelectedItemCollection();
                foreach (DataGridViewRow r in SelectedRows)
                    l.Add(new GridEXSelectedItem(new GridEXRow(this, r.Index, r.DataBoundItem)));
                return l;
            }
        }

        /// <summary>True while a new record or an edited cell waits to be committed; false discards it.</summary>
        public bool DataChanged
        {
            get { return neueZeile != null || IsCurrentCellDirty; }
            set
            {
                if (value) return;
                neueZeile = null;
                CancelEdit();
            }
        }

        public void MoveToRowIndex(int index)
        {
            if (index < 0 || index >= Rows.Count) return;
            neueZeile = null;
            DataGridViewCell zelle = Rows[index].Cells.Cast<DataGridViewCell>().FirstOrDefault(z => z.Visible);
            if (zelle != null) CurrentCell = zelle;
            Rows[index].Selected = true;
            OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>Starts a new record (only while adding is allowed); its values are given through the cells.</summary>
        public void MoveToNewRecord()
        {
            if (allowAddNew != InheritableBoolean.True) return;
            EndEdit();
            ClearSelection();
            neueZeile = new GridEXRow(this);
            OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Commits pending edits. A new record is handed to AddingRecord; the handler stores it in the
        /// bound list or cancels.
        /// </summary>
        public void UpdateData()
        {
            if (neueZeile != null)
            {
                var e = new CancelEventArgs();
                AddingRecord?.Invoke(this, e);
                if (!e.Cancel) neueZeile = null;
                return;
            }
            EndEdit();
        }

        /// <summary>Reads the bound list again.</summary>
        public void Refetch()
        {
            neueZeile = null;
            if (DataSource != null)
                ((CurrencyManager)BindingContext[DataSource, DataMember]).Refresh();
        }

        public bool Find(GridEXColumn column, ConditionOperator op, object value)
        {
            for (int i = 0; i < Rows.Count; i++)
            {
                object v = new GridEXRow(this, i, Rows[i].DataBoundItem).Cells[column.Key].Value;
                if (Equals(v, value))
                {
                    MoveToRowIndex(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>Deletes the selected records from the bound list, after DeletingRecords did not cancel.</summary>
        public void Delete()
        {
            if (allowDelete != InheritableBoolean.True || SelectedRows.Count == 0) return;
            var e = new CancelEventArgs();
            DeletingRecords?.Invoke(this, e);
            if (e.Cancel) return;
            IList liste = ListBindingHelper.GetList(DataSource, DataMember) as IList;
            foreach (object o in SelectedRows.Cast<DataGridViewRow>().Select(r => r.DataBoundItem).ToList())
                liste.Remove(o);
            Refetch();
        }

        protected override void OnUserDeletingRow(DataGridViewRowCancelEventArgs e)
        {
            var c = new CancelEventArgs();
            DeletingRecords?.Invoke(this, c);
            e.Cancel = c.Cancel;
            base.OnUserDeletingRow(e);
        }

        /// <summary>A cell the user changed is announced through UpdatingCell before its value is written to the row.</summary>
        protected override void OnCellValidating(DataGridViewCellValidatingEventArgs e)
        {
            if (IsCurrentCellInEditMode && Convert.ToString(e.FormattedValue) != Convert.ToString(Rows[e.RowIndex].Cells[e.ColumnIndex].FormattedValue))
                UpdatingCell?.Invoke(this, new UpdatingCellEventArgs(RootTable.Columns[Columns[e.ColumnIndex].Name], e.FormattedValue));
            base.OnCellValidating(e);
        }
    }
}
