/*
 * Binds a DevExpress grid lookup editor to the table view of a cDatabaseObject and adds a side
 * button whose menu raises "new" and "edit" events for the host form. CreateDrowpdown sets
 * everything up: it stores the object, builds the popup grid view, sets the data source, display
 * and value members, and wires the editor's events. GetSelectedDatabaseObject, GetColumnValue and
 * the edit handlers depend on that stored state. Keyboard shortcuts in KeyDown mirror the menu,
 * and the preventDropdown flag links KeyDown to the KeyPress that follows it. The popup's size is
 * copied back into popupview when the popup closes and applied again when it next opens.
 */
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using Newtonsoft.Json;
using QuavoLix.Core;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace QuavoLix.UI.Grid
{
    public partial class ucDatabaseObjectDropdown : UserControl
    {
        #region private Felder

        /// <summary>
        /// Backing field for VersteckeBearbeiten; its setter also updates the menu item and the
        /// tooltip.
        /// </summary>
        private bool _versteckeBearbeiten = false;
        private bool _versteckeCommandButton = false;
        private bool _eingabeDeaktivieren = false;

        /// <summary>
        /// Created in CreateDrowpdown; the Popup and Closed handlers use it and are wired in that
        /// same method.
        /// </summary>
        private ucDatabaseObjectListGridView popupview;
        /// <summary>
        /// Serves as a template: GetSelectedDatabaseObject takes its runtime type, ConnectionString
        /// and Provider to build a fresh instance.
        /// </summary>
        private cDatabaseObject databaseobject;
        /// <summary>
        /// Set by Ctrl+B in KeyDown so that the KeyPress following that key press does not open the
        /// popup; KeyPress clears it again.
        /// </summary>
        private bool preventDropdown = false;

        #endregion private Felder

        #region Konstruktoren

        /// <summary>
        /// Only the designer layout exists here; the editor has no data until CreateDrowpdown is
        /// called.
        /// </summary>
        public ucDatabaseObjectDropdown()
        {
            InitializeComponent();
        }

        #endregion Konstruktoren

        #region öffentliche Eigenschaften

        public string CaptionNeu
        {
            get { return toolNeu.Text; }
            set { toolNeu.Text = value; }
        }

        public string CaptionBearbeiten
        {
            get { return toolBearbeiten.Text; }
            set { toolBearbeiten.Text = value; }
        }

        /// <summary>
        /// Hides or shows the Bearbeiten menu entry and swaps the button's tooltip so that the
        /// listed shortcuts match the visible entries.
        /// </summary>
        public bool VersteckeBearbeiten
        {
            get { return _versteckeBearbeiten; }
            set
            {
                _versteckeBearbeiten = value;
                if (_versteckeBearbeiten)
                {
                    toolBearbeiten.Visible = false;
                    toolTip1.SetToolTip(cmdAktion, "STRG+EINFG = neu Anlegen, ENTF = Auswahl löschen");
                }
                else
                {
                    toolBearbeiten.Visible = true;
                    toolTip1.SetToolTip(cmdAktion, "STRG+EINFG = neu Anlegen, STRG+B = Bearbeiten, ENTF = Auswahl löschen");
                }
            }
        }

        public bool VersteckeCommandButton
        {
            get { return _versteckeCommandButton; }
            set
            {
                _versteckeCommandButton = value;
                // Hides only the button; the Ctrl+Insert and Ctrl+B shortcuts in KeyDown still
                // raise NeuClick and BearbeitenClick.
                if (_versteckeCommandButton)
                    cmdAktion.Visible = false;
                else
                    cmdAktion.Visible = true;
            }
        }

        public bool EingabeDeaktivieren
        {
            get { return _eingabeDeaktivieren; }
            set
            {
                _eingabeDeaktivieren = value;
                // Setting true disables the lookup editor.
                if (_eingabeDeaktivieren)
                {
                    gridLookUpEdit1.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Read in KeyDown: Enter with the popup closed moves focus on as if Tab had been pressed.
        /// </summary>
        public bool MoveTabOnEnter { get; set; }

        /// <summary>
        /// Must be assigned before CreateDrowpdown, which reads it once to decide whether to enable
        /// AutoSearch; the AutoSearch handler then searches these fields.
        /// </summary>
        public List<string> SearchFields { get; set; } = null;

        #endregion öffentliche Eigenschaften

        #region öffentliche Methoden

        #region CreateDrowpdown

        /// <summary>
        /// The where, orderby and parameter values go both to the popup view's Dropdown properties
        /// and to dbobject.TableView, which supplies the rows shown.
        /// </summary>
        public void CreateDrowpdown(cDatabaseObject dbobject, string einstellungendatenbank, int systembenutzer, string where = "", string orderby = "", List<cParameter> parameter = null)
        {
            databaseobject = dbobject;

            popupview = new ucDatabaseObjectListGridView(dbobject, einstellungendatenbank, systembenutzer, true);
            popupview.DropdownWhere = where;
            popupview.DropdownOrderBy = orderby;
            popupview.DropdownParameter = parameter;
            popupview.RowClick += popupview_RowClick;
            popupview.PopupMenuShowing += popupview_PopupMenuShowing;
            popupview.MouseMove += Popupview_MouseMove;
            // Replaces the plain GridView created by the designer with the database-aware view.
            gridLookUpEdit1.Properties.PopupView = popupview;
            gridLookUpEdit1.Properties.DataSource = dbobject.TableView(where, orderby, parameter);
            gridLookUpEdit1.Properties.DisplayMember = dbobject.DisplayMember;
            gridLookUpEdit1.Properties.ValueMember = dbobject.ValueMember;
            // Starting size of the popup; the Popup and Closed handlers keep it in sync
            // afterwards.
            gridLookUpEdit1.Properties.PopupFormSize = popupview.PopupFormSize;
            gridLookUpEdit1.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            gridLookUpEdit1.EditValueChanged += gridLookUpEdit1_EditValueChanged;
            gridLookUpEdit1.Closed += gridLookUpEdit1_Closed;
            gridLookUpEdit1.Popup += gridLookUpEdit1_Popup;
            gridLookUpEdit1.Properties.ShowDropDown = ShowDropDown.SingleClick;
            gridLookUpEdit1.KeyPress += gridLookUpEdit1_KeyPress;
            gridLookUpEdit1.Click += gridLookUpEdit1_Click;
            gridLookUpEdit1.Properties.TextEditStyle = TextEditStyles.Standard;
            gridLookUpEdit1.Properties.AcceptEditorTextAsNewValue = DevExpress.Utils.DefaultBoolean.Default;
            gridLookUpEdit1.Properties.PopupFilterMode = PopupFilterMode.Contains;
            // Without SearchFields the popup only filters with Contains; with them, typed text is
            // searched across the listed fields.
            if (SearchFields != null)
            {
                gridLookUpEdit1.Properties.SearchMode = GridLookUpSearchMode.AutoSearch;
                gridLookUpEdit1.AutoSearch += GridLookUpEdit1_AutoSearch;
            }
        }

        private void Popupview_MouseMove(object sender, MouseEventArgs e)
        {
            // Marks every mouse move over the popup grid as handled, so the grid does no further
            // processing of it.
            DXMouseEventArgs.GetMouseArgs(e).Handled = true;
        }

        private void GridLookUpEdit1_AutoSearch(object sender, LookUpEditAutoSearchEventArgs e)
        {
            // Uses the typed text as a Contains condition on each field in SearchFields.
            e.SetParameters(SearchFields.ToArray(), e.Text, FindPanelParserKind.Exact, FilterCondition.Contains);
        }

        private void popupview_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
        {
            try
            {
                // For column header menus, hides the items at positions 5 and 6; if the menu has
                // fewer items, the exception is swallowed by the empty catch.
                if (e.MenuType == GridMenuType.Column)
                {
                    e.Menu.Items[5].Visible = false;
                    e.Menu.Items[6].Visible = false;
                }
            }
            catch { }
        }

        private void gridLookUpEdit1_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Skips opening the popup once after Ctrl+B; otherwise any typed character opens the
            // popup so the list filters while typing.
            if (preventDropdown)
            {
                preventDropdown = false;
                return;
            }

            if (!gridLookUpEdit1.IsPopupOpen)
            {
                gridLookUpEdit1.ShowPopup();
            }
        }

        private void gridLookUpEdit1_Click(object sender, EventArgs e)
        {
            // Selecting all text on click lets the next keystroke replace the current display
            // text.
            gridLookUpEdit1.SelectAll();
        }

        private void popupview_RowClick(object sender, RowClickEventArgs e)
        {
            // A single click on a row closes the popup without waiting for a double click.
            gridLookUpEdit1.ClosePopup();
        }

        private void gridLookUpEdit1_Popup(object sender, EventArgs e)
        {
            GridLookUpEdit editor = sender as GridLookUpEdit;
            if (editor != null)
            {
                // Restores the size remembered from the last opening and fits the columns to their
                // content each time the popup opens.
                editor.GetPopupEditForm().Size = popupview.PopupFormSize;
                popupview.BestFitColumns(true);
            }
        }

        private void gridLookUpEdit1_Closed(object sender, ClosedEventArgs e)
        {
            GridLookUpEdit editor = sender as GridLookUpEdit;
            if (editor != null)
            {
                DevExpress.XtraEditors.Popup.PopupGridLookUpEditForm form = editor.GetPopupEditForm();
                // Keeps a size the user dragged the popup to; popupview outlives the popup form,
                // so it holds the value between openings.
                popupview.PopupFormSize = form.Size;
            }
        }

        private void gridLookUpEdit1_EditValueChanged(object sender, EventArgs e)
        {
            // Re-raised with no arguments; subscribers read the new value through GetEditValue or
            // GetColumnValue.
            EditValueChanged?.Invoke();
        }

        #endregion CreateDrowpdown

        public void SetEditValue(object value)
        {
            gridLookUpEdit1.EditValue = value;
        }

        public object GetEditValue()
        {
            return gridLookUpEdit1.EditValue;
        }

        /// <summary>
        /// Finds the data row whose ValueMember equals the current value and reads one column from
        /// it; for example, EditValue 42 matches the row keyed 42 and returns row.Row[column].
        /// Returns null when nothing is selected, no row matches, or any exception occurs, such as
        /// an unknown column name.
        /// </summary>
        public object GetColumnValue(string column)
        {
            try
            {
                if (gridLookUpEdit1.EditValue != null)
                {
                    DataRowView row = (DataRowView)gridLookUpEdit1.Properties.GetRowByKeyValue(gridLookUpEdit1.EditValue);
                    if (row != null)
                        return row.Row[column];
                    else
                        return null;
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Builds a new instance of the stored object's runtime type, so that type needs a
        /// constructor taking ConnectionString and Provider, and loads it from the database using a
        /// one-entry key of ValueMember to the selected value. Returns null when nothing is
        /// selected.
        /// </summary>
        public cDatabaseObject GetSelectedDatabaseObject()
        {
            if (GetEditValue() != null)
            {
                cDatabaseObject dbobj = (cDatabaseObject)Activator.CreateInstance(databaseobject.GetType(), databaseobject.ConnectionString, databaseobject.Provider);
                ListDictionary vpk = new ListDictionary();
                vpk.Add(gridLookUpEdit1.Properties.ValueMember, GetEditValue());
                dbobj.LoadFromDB(null, vpk);
                return dbobj;
            }
            return null;
        }

        #endregion öffentliche Methoden

        #region öffentliche Ereignisse

        /// <summary>
        /// The handler receives the editor itself, so it can, for example, set a new value after
        /// creating a record.
        /// </summary>
        public delegate void NeuClickDelegate(GridLookUpEdit lookupEdit);

        public event NeuClickDelegate NeuClick;

        /// <summary>
        /// The handler receives an object freshly loaded from the database, not a row from the
        /// list.
        /// </summary>
        public delegate void BearbeitenClickDelegate(cDatabaseObject dbobj, GridLookUpEdit lookupEdit);

        public event BearbeitenClickDelegate BearbeitenClick;

        public delegate void EditValueChangedDelegate();

        public event EditValueChangedDelegate EditValueChanged;

        #endregion öffentliche Ereignisse

        #region private Ereignisse

        /// <summary>
        /// Same event as Ctrl+Insert in KeyDown.
        /// </summary>
        private void toolNeu_Click(object sender, EventArgs e)
        {
            NeuClick?.Invoke(gridLookUpEdit1);
        }

        private void toolBearbeiten_Click(object sender, EventArgs e)
        {
            try
            {
                // Wait cursor covers both the database load and the handler; finally resets it
                // even when either throws.
                cHelper.WaitCursor(true);
                cDatabaseObject dbobj = GetSelectedDatabaseObject();
                if (dbobj != null)
                {
                    BearbeitenClick?.Invoke(dbobj, gridLookUpEdit1);
                }
            }
            finally
            {
                cHelper.WaitCursor(false);
            }
        }

        /// <summary>
        /// markiert den ersten Eintrag in der Drop-Down-Liste (Kann nach dem Werfen in das Feld von außen aufgerufen
        /// werden.)
        /// </summary>
        public void MarkiereErstenEintrag()
        {
            // Takes the key of the row at index 0 of the data source and makes it the current
            // value.
            gridLookUpEdit1.EditValue = gridLookUpEdit1.Properties.GetKeyValue(0);
        }

        private void gridLookUpEdit1_KeyDown(object sender, KeyEventArgs e)
        {
            // With the popup open, Enter is left to the editor to accept the row.
            if (e.KeyCode == Keys.Return && !gridLookUpEdit1.IsPopupOpen)
            {
                if (MoveTabOnEnter)
                {
                    e.SuppressKeyPress = true;
                    SendKeys.Send("{TAB}");
                }
            }
            // Clears the selection; a null value is accepted because CreateDrowpdown sets
            // AllowNullInput.
            if (e.KeyCode == Keys.Delete)
            {
                gridLookUpEdit1.EditValue = null;
                e.Handled = true;
            }
            if (e.Control && e.KeyCode == Keys.Insert)
            {
                NeuClick?.Invoke(gridLookUpEdit1);
                e.Handled = true;
            }
            if (e.Control && e.KeyCode == Keys.B)
            {
                try
                {
                    // e.Handled does not stop the KeyPress that follows Ctrl+B, so this flag tells
                    // KeyPress not to open the popup.
                    preventDropdown = true;
                    cHelper.WaitCursor(true);
                    cDatabaseObject dbobj = GetSelectedDatabaseObject();
                    if (dbobj != null)
                    {
                        BearbeitenClick?.Invoke(dbobj, gridLookUpEdit1);
                    }
                    e.Handled = true;
                }
                finally
                {
                    cHelper.WaitCursor(false);
                }
            }
        }

        private void cmdAktion_MouseDown(object sender, MouseEventArgs e)
        {
            // Any mouse button opens the menu at the click point relative to the button.
            contextMenuStrip1.Show(cmdAktion, e.Location);
        }

        #endregion private Ereignisse
    }
}
