// Stand-in for DevExpress.XtraEditors (DevExpress WinForms suite): the grid lookup editor, a text
// box that opens a grid of its DataSource's rows and takes the picked row's ValueMember as its
// EditValue, with its settings (Repository), button and event types (Controls) and popup (Popup).
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraEditors
{
    public enum PopupFilterMode { Default, StartsWith, Contains }

    public enum FilterEditorViewMode { Visual, Text, VisualAndText }

    public class GridLookUpEdit : TextBox
    {
        private object editValue;
        private PopupGridLookUpEditForm popupForm;
        private bool textSetzen;

        public GridLookUpEdit()
        {
            Properties = new RepositoryItemGridLookUpEdit(this);
        }

        public RepositoryItemGridLookUpEdit Properties { get; }

        public event EventHandler EditValueChanged;
        public event EventHandler Popup;
        public event ClosedEventHandler Closed;
        public event LookUpEditAutoSearchEventHandler AutoSearch;

        /// <summary>The ValueMember of the picked row; the text shows its DisplayMember.</summary>
        public object EditValue
        {
            get { return editValue; }
            set
            {
                bool geaendert = !Equals(editValue, value);
                editValue = value;
                AnzeigeAktualisieren();
                if (geaendert)
                    EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void AnzeigeAktualisieren()
        {
            DataRowView row = Properties.GetRowByKeyValue(editValue) as DataRowView;
            textSetzen = true;
            try
            {
                Text = row == null || string.IsNullOrEmpty(Properties.DisplayMember) ? string.Empty : Convert.ToString(row[Properties.DisplayMember]);
            }
            finally
            {
                textSetzen = false;
            }
        }

        public bool IsPopupOpen
        {
            get { return popupForm != null && popupForm.Visible; }
        }

        public PopupGridLookUpEditForm GetPopupEditForm()
        {
            if (popupForm == null)
            {
                popupForm = new PopupGridLookUpEditForm(this);
                popupForm.Size = Properties.PopupFormSize;
            }
            return popupForm;
        }

        /// <summary>Opens the grid of rows below the editor.</summary>
        public void ShowPopup()
        {
            if (IsPopupOpen || Properties.PopupView == null)
                return;
            PopupGridLookUpEditForm form = GetPopupEditForm();
            form.Grid.MainView = Properties.PopupView;
            Properties.PopupView.SetSuche(null, string.Empty);
            form.Grid.DataSource = Properties.DataSource;
            DataRowView row = Properties.GetRowByKeyValue(editValue) as DataRowView;
            if (row != null)
                Properties.PopupView.FocusedRowHandle = Properties.PopupView.GetRowHandle(Properties.SourceIndex(row));
            form.Location = PointToScreen(new Point(0, Height));
            form.Show(FindForm());
            Popup?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Closes the popup and takes its focused row.</summary>
        public void ClosePopup()
        {
            if (!IsPopupOpen)
                return;
            GridView view = Properties.PopupView;
            DataRow row = view.GetDataRow(view.FocusedRowHandle);
            Closed?.Invoke(this, new ClosedEventArgs(PopupCloseMode.Normal));
            popupForm.Hide();
            if (row != null && !string.IsNullOrEmpty(Properties.ValueMember))
                EditValue = row[Properties.ValueMember];
            else
                AnzeigeAktualisieren();
        }

        /// <summary>Closes the popup without taking a row.</summary>
        public void CancelPopup()
        {
            if (!IsPopupOpen)
                return;
            Closed?.Invoke(this, new ClosedEventArgs(PopupCloseMode.Cancel));
            popupForm.Hide();
            AnzeigeAktualisieren();
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (Properties.ShowDropDown == ShowDropDown.SingleClick && !IsPopupOpen && Enabled)
                ShowPopup();
        }

        /// <summary>While the popup is open, Up/Down move in its rows, Enter takes the row, Escape cancels.</summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (IsPopupOpen && PopupTaste(keyData))
                return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        internal bool PopupTaste(Keys keyData)
        {
            GridView view = Properties.PopupView;
            switch (keyData)
            {
                case Keys.Return: ClosePopup(); return true;
                case Keys.Escape: CancelPopup(); return true;
                case Keys.Down: view.MoveNext(); return true;
                case Keys.Up: view.MovePrev(); return true;
                default: return false;
            }
        }

        /// <summary>Typing while the popup is open searches its rows.</summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (textSetzen || !IsPopupOpen)
                return;
            LookUpEditAutoSearchEventArgs args = new LookUpEditAutoSearchEventArgs(Text);
            if (Properties.SearchMode == GridLookUpSearchMode.AutoSearch)
                AutoSearch?.Invoke(this, args);
            string[] felder = args.Fields ?? (string.IsNullOrEmpty(Properties.DisplayMember) ? null : new string[] { Properties.DisplayMember });
            Properties.PopupView.SetSuche(felder, args.SearchText);
            if (Properties.PopupView.DataRowCount > 0)
                Properties.PopupView.FocusedRowHandle = 0;
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            if (IsPopupOpen && !popupForm.ContainsFocus)
                CancelPopup();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && popupForm != null)
                popupForm.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.XtraEditors.Popup
{
    /// <summary>The borderless window below a GridLookUpEdit that holds the grid of rows.</summary>
    public class PopupGridLookUpEditForm : Form
    {
        private readonly GridLookUpEdit owner;

        public PopupGridLookUpEditForm(GridLookUpEdit owner)
        {
            this.owner = owner;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Grid = new GridControl { Dock = DockStyle.Fill };
            Controls.Add(Grid);
        }

        public GridControl Grid { get; }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (owner.PopupTaste(keyData))
                return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Ellipsis, Combo, Delete, OK, Close, Search, Plus, Minus }

    public enum ShowDropDown { Never, SingleClick, DoubleClick }

    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    public enum StyleIndeterminate { Inactive, Grayed, Unchecked }

    public enum PopupCloseMode { Normal, Cancel, Immediate }

    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind)
        {
            Kind = kind;
        }

        public ButtonPredefines Kind { get; set; }
    }

    public class EditorButtonCollection : System.Collections.Generic.List<EditorButton> { }

    public class ClosedEventArgs : EventArgs
    {
        public ClosedEventArgs(PopupCloseMode closeMode)
        {
            CloseMode = closeMode;
        }

        public PopupCloseMode CloseMode { get; }
    }

    public delegate void ClosedEventHandler(object sender, ClosedEventArgs e);

    /// <summary>Lets a handler set which fields the typed text is searched in.</summary>
    public class LookUpEditAutoSearchEventArgs : EventArgs
    {
        public LookUpEditAutoSearchEventArgs(string text)
        {
            Text = text;
            SearchText = text;
        }

        public string Text { get; }
        public string[] Fields { get; private set; }
        public string SearchText { get; private set; }
        public FindPanelParserKind ParserKind { get; private set; }
        public FilterCondition Condition { get; private set; }

        public void SetParameters(string[] fields, string searchText, FindPanelParserKind parserKind, FilterCondition condition)
        {
            Fields = fields;
            SearchText = searchText;
            ParserKind = parserKind;
            Condition = condition;
        }
    }

    public delegate void LookUpEditAutoSearchEventHandler(object sender, LookUpEditAutoSearchEventArgs e);
}

namespace DevExpress.XtraEditors.Repository
{
    public enum GridLookUpSearchMode { None, AutoFilter, AutoSearch }

    public class RepositoryItem { }

    /// <summary>Shows a cell as a check box; NullStyle says how a null value looks.</summary>
    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public StyleIndeterminate NullStyle { get; set; }
    }

    /// <summary>Settings and data of a GridLookUpEdit.</summary>
    public class RepositoryItemGridLookUpEdit : RepositoryItem, ISupportInitialize
    {
        private readonly GridLookUpEdit owner;
        private object dataSource;

        public RepositoryItemGridLookUpEdit(GridLookUpEdit owner)
        {
            this.owner = owner;
        }

        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public GridView PopupView { get; set; }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public Size PopupFormSize { get; set; } = new Size(400, 250);
        public DefaultBoolean AllowNullInput { get; set; }
        public DefaultBoolean AcceptEditorTextAsNewValue { get; set; }
        public ShowDropDown ShowDropDown { get; set; } = ShowDropDown.SingleClick;
        public TextEditStyles TextEditStyle { get; set; }
        public PopupFilterMode PopupFilterMode { get; set; }
        public GridLookUpSearchMode SearchMode { get; set; }

        public object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                owner.AnzeigeAktualisieren();
            }
        }

        private DataView quelle
        {
            get { return dataSource is DataTable ? ((DataTable)dataSource).DefaultView : dataSource as DataView; }
        }

        /// <summary>The row whose ValueMember equals the value, or null.</summary>
        public object GetRowByKeyValue(object keyValue)
        {
            DataView view = quelle;
            if (view == null || keyValue == null || string.IsNullOrEmpty(ValueMember))
                return null;
            return view.Cast<DataRowView>().FirstOrDefault(x => Equals(x[ValueMember], keyValue) || Convert.ToString(x[ValueMember]) == Convert.ToString(keyValue));
        }

        /// <summary>The ValueMember of the row at this index of the data source.</summary>
        public object GetKeyValue(int index)
        {
            DataView view = quelle;
            if (view == null || index < 0 || index >= view.Count || string.IsNullOrEmpty(ValueMember))
                return null;
            return view[index][ValueMember];
        }

        internal int SourceIndex(DataRowView row)
        {
            DataView view = quelle;
            for (int i = 0; i < view.Count; i++)
            {
                if (view[i].Row == row.Row)
                    return i;
            }
            return -1;
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
