/*
 * Turns the column definitions of a cDatabaseObject into DevExpress grid columns, keeps each
 * user's grid layout in a settings database, and reloads full database objects from the key cells
 * of the focused, selected or visible rows. Setting DatabaseObject runs BuildGridView, which
 * outside popup mode first calls ViewEinstellungenLaden to fill the stored column settings and
 * fonts, then adds one GridColumn per definition with that definition stored in the column's Tag.
 * The loading and delete methods later read those Tags to find the primary-key columns.
 * ViewEinstellungenSpeichern writes the layout back in one transaction by trying an update and
 * inserting when no row matched. Key and double-click handlers pass user actions on through public
 * events, so the hosting form does the opening, refreshing and inserting. SettingsDB,
 * Systembenutzer and IsPopup must be set before DatabaseObject, which is the order the
 * four-argument constructor uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Localization;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using RalvaFen;
using QuavoLix.Core;

namespace QuavoLix.UI.Grid
{
    public class ucDatabaseObjectListGridView : GridView
    {
        /// <summary>
        /// Same signature as the BeforeDelete handler that dbObjToDelete_BeforeDelete attaches to
        /// each object being deleted, so the ref cancel flag that a grid subscriber sets reaches
        /// that object's own event.
        /// </summary>
        public delegate void BeforeDeleteDelegate(ref bool cancel, cDatabaseObject dbObj);

        public delegate void DeleteKeyPressedDelegate();

        /// <summary>
        /// fromReturn is true when the Return key raised the event and false when a mouse
        /// double-click did.
        /// </summary>
        public delegate void GridRowDoubleClickDelegate(cDatabaseObject databaseobj, bool fromReturn);

        public delegate void InsertKeyPressDelegate();

        public delegate void RefreshViewDelegate(cDatabaseObject databaseobj);

        private IContainer components;

        /// <summary>
        /// Filled by ViewEinstellungenLaden in Positionsnr order and read by BuildGridView, which
        /// takes the first entry whose Spalte equals a column definition's Fieldname; entries are
        /// appended and nothing shown clears the list.
        /// </summary>
        private readonly List<cGridSpalteneinstellung> spalteneinstellungen = new();

        // ─────────── Felder ──────────────────────────────────────────

        private cDatabaseObject _databaseobject;
        /// <summary>
        /// Set only from the stored settings when not in popup mode; the view does not apply this
        /// flag itself but exposes it through FindPanelAnzeigen for the host.
        /// </summary>
        private bool _findpanelAnzeigen;
        /// <summary>
        /// Same as the find-panel flag: read from the Filterzeile setting outside popups and
        /// exposed through FilterzeileAnzeigen.
        /// </summary>
        private bool _filterzeileAnzeigen;
        /// <summary>
        /// Row font parsed from the stored Schriftart string; it stays null when no font was
        /// stored, and BuildGridView assigns it to Appearance.Row.Font either way.
        /// </summary>
        private Font fntDatenzeile;
        /// <summary>
        /// Header font from the optional second part of Schriftart; it is only set when that part
        /// exists.
        /// </summary>
        private Font fntKopfzeile;

        // ─────────── Konstruktoren ───────────────────────────────────

        public ucDatabaseObjectListGridView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so handlers and grid options are in place before any
            // host code uses the view.
            onInit();
        }

        /// <summary>
        /// The three settings are assigned before DatabaseObject because its setter builds the
        /// columns at once and reads SettingsDB, Systembenutzer and IsPopup while doing so.
        /// </summary>
        public ucDatabaseObjectListGridView(cDatabaseObject databaseobject,
                                            string          settingsdb,
                                            int             systembenutzer,
                                            bool            ispopup)
        {
            InitializeComponent();
            SettingsDB     = settingsdb;
            Systembenutzer = systembenutzer;
            IsPopup        = ispopup;
            DatabaseObject = databaseobject;      // baut das View auf
            // onInit comes after the columns have been built, so the options it sets apply on top
            // of the built view.
            onInit();
        }

        // ─────────── Eigenschaften ───────────────────────────────────

        public cDatabaseObject DatabaseObject
        {
            get => _databaseobject;
            // Each assignment rebuilds the view at once; a null value throws inside BuildGridView
            // or ViewEinstellungenLaden as soon as they read the object's provider or columns.
            set
            {
                _databaseobject = value;
                BuildGridView();                 // baut das View auf
            }
        }

        public string SettingsDB   { get; set; }
        public int    Systembenutzer { get; set; }
        public bool   IsPopup      { get; set; }
        /// <summary>
        /// BuildGridView sets this to 400 x 250 for popups; a stored size is only read when
        /// ViewEinstellungenLaden runs with IsPopup true, which BuildGridView itself does not do.
        /// </summary>
        public Size   PopupFormSize{ get; set; }

        public bool FindPanelAnzeigen => _findpanelAnzeigen;
        public bool FilterzeileAnzeigen => _filterzeileAnzeigen;

        /// <summary>
        /// Column name (looked up through Columns[...]) that the KeyDown handler focuses again
        /// after every key press, so incremental search keeps working on that column; a stored
        /// value overrides it when the settings are loaded.
        /// </summary>
        public string IncrementalSearchColumn { get; set; }

        /// <summary>
        /// When true, Delete raises DeleteKeyPressed and the grid deletes nothing itself.
        /// </summary>
        public bool HandleDeleteKeyExternal { get; set; }
        /// <summary>
        /// Blocks Return, the built-in Delete, F5 and double-click; Insert, Ctrl+A, F8 and F11
        /// still work.
        /// </summary>
        public bool DisableObjektInteraction { get; set; }

        public string DropdownWhere { get; set; }
        public string DropdownOrderBy { get; set; }
        public List<cParameter> DropdownParameter { get; set; }

        // ─────────── Events ──────────────────────────────────────────

        public event GridRowDoubleClickDelegate GridRowDoubleClick;
        public event RefreshViewDelegate       RefreshView;
        public event InsertKeyPressDelegate    InsertKeyPress;
        public event DeleteKeyPressedDelegate  DeleteKeyPressed;
        public event BeforeDeleteDelegate      BeforeDelete;

        // ─────────── Initialisierung ─────────────────────────────────

        private void onInit()
        {
            // Attached exactly once from each constructor; BuildGridView attaches nothing, so
            // rebuilding the columns does not add duplicate handlers.
            DoubleClick              += ucObjectListGridView_DoubleClick;
            KeyDown                  += ucDatabaseObjectListGridView_KeyDown;
            FocusedRowChanged        += ucDatabaseObjectListGridView_FocusedRowChanged;
            PopupMenuShowing         += ucObjectListGridView_PopupMenuShowing;
            EndGrouping              += ucDatabaseObjectListGridView_EndGrouping;
            ColumnFilterChanged      += ucDatabaseObjectListGridView_ColumnFilterChanged;

            // Grid-Einstellungen
            OptionsBehavior.Editable                     = false;
            // Editing is switched off in the line above, so hiding the focused-cell look makes the
            // whole row read as the current record.
            OptionsSelection.EnableAppearanceFocusedCell = false;
            OptionsView.ColumnAutoWidth                  = false;
            OptionsBehavior.AllowIncrementalSearch       = true;
            // Multi-select is what lets LoadAllSelectedDatabaseObjects,
            // GetSelectedDatabaseObjectPrimaryKeys and LoeschenMarkierterObjekte work on several
            // rows at once.
            OptionsSelection.MultiSelect                 = true;
            FocusRectStyle                               = DrawFocusRectStyle.None;
            OptionsMenu.EnableGroupRowMenu               = true;
            OptionsFind.FindNullPrompt                   = "STRG+F für Suche";
            // Grouped columns stay visible as normal columns as well as in the group rows.
            OptionsView.ShowGroupedColumns               = true;
        }

        /// <summary>
        /// Expands every group after a filter change, so rows that match the new filter are not
        /// hidden inside collapsed groups.
        /// </summary>
        private void ucDatabaseObjectListGridView_ColumnFilterChanged(object sender, EventArgs e)
        {
            if (GroupCount > 0)
                ExpandAllGroups();
        }

        private void ucDatabaseObjectListGridView_EndGrouping(object sender, EventArgs e)
        {
            // Grouping can leave the view scrolled sideways; this returns it to the first column.
            LeftCoord = 0;
        }

        // ─────────── Key- & Popup-Handling ───────────────────────────

        private void ucDatabaseObjectListGridView_KeyDown(object sender, KeyEventArgs e)
        {
            // Return opens the record just as a double-click does, but marks the key handled only
            // when a record was loaded; in popups the key is left alone so the host popup can use
            // it.
            if (e.KeyCode == Keys.Return && !IsPopup)
            {
                // This return leaves the whole handler, so the other key checks and the
                // incremental-search refocus at the end are skipped as well.
                if (DisableObjektInteraction) return;

                var dbObj = LoaddatabaseObject();
                if (dbObj is not null)
                {
                    GridRowDoubleClick?.Invoke(dbObj, true);
                    e.Handled = true;
                }
            }

            // Delete is ignored in popups; otherwise it either deletes the selected rows here or
            // hands the decision to the host.
            if (e.KeyCode == Keys.Delete && !IsPopup)
            {
                if (!HandleDeleteKeyExternal)
                {
                    if (DisableObjektInteraction) return;

                    LoeschenMarkierterObjekte();
                    e.Handled = true;
                }
                else
                {
                    // In this branch e.Handled stays false, so the key continues to the grid's
                    // default handling.
                    DeleteKeyPressed?.Invoke();
                }
            }

            if (e.KeyCode == Keys.F5)
            {
                if (DisableObjektInteraction) return;

                // Passes the template object rather than a row, so the host reloads the whole
                // list; unlike the keys above, F5 also works in popups.
                RefreshView?.Invoke(_databaseobject);
                e.Handled = true;
            }

            // Selects every row, including group rows, which the loading methods skip later.
            if (e.Control && e.KeyCode == Keys.A && !IsPopup)
            {
                SelectAll();
                e.Handled = true;
            }

            if (e.KeyCode == Keys.Insert)
            {
                // Raised in popups too and regardless of DisableObjektInteraction; the host
                // decides what inserting means.
                InsertKeyPress?.Invoke();
                e.Handled = true;
            }

            if (e.KeyCode == Keys.F8)
            {
                // Opens the filter editor with both its visual and its text mode available.
                OptionsFilter.DefaultFilterEditorView = FilterEditorViewMode.VisualAndText;
                ShowFilterEditor(null);
                e.Handled = true;
            }

            if (e.KeyCode == Keys.F11)
            {
                // Clearing ActiveFilterString removes the column filters at once.
                ActiveFilterString = string.Empty;
                e.Handled = true;
            }

            // Runs after every key that did not return early above.
            if (!string.IsNullOrEmpty(IncrementalSearchColumn))
                FocusedColumn = Columns[IncrementalSearchColumn];
        }

        /// <summary>
        /// While incremental search has text, each focus jump to a matching row replaces the
        /// selection with that row alone, because with multi-select the old selection would
        /// otherwise stay and the selection-based loaders would read the wrong first row.
        /// </summary>
        private void ucDatabaseObjectListGridView_FocusedRowChanged(object        sender,
                                                                    FocusedRowChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(GetIncrementalText()))
            {
                ClearSelection();
                SelectRow(FocusedRowHandle);
            }
        }

        /// <summary>
        /// Renames the column menu's remove command; the item is found by the active localizer's
        /// caption, and any failure, such as the menu not being a DXSubMenuItem, is swallowed so
        /// the menu still opens.
        /// </summary>
        private void ucObjectListGridView_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
        {
            try
            {
                if (e.MenuType == GridMenuType.Column &&
                    ((DXSubMenuItem)e.Menu).Items[
                        GridLocalizer.Active.GetLocalizedString(GridStringId.MenuColumnRemoveColumn)] != null)
                {
                    ((DXSubMenuItem)e.Menu).Items[
                        GridLocalizer.Active.GetLocalizedString(GridStringId.MenuColumnRemoveColumn)]
                        .Caption = "Spalte ausblenden";
                }
            }
            catch { /* ignore */ }
        }

        // ─────────── Einstellungen ───────────────────────────────────

        public void ViewEinstellungenLaden()
        {
            // Without a settings database nothing is read: the fonts stay unset and BuildGridView
            // falls back to the column definitions' own values.
            if (string.IsNullOrEmpty(SettingsDB))
                return;

            try
            {
                // The settings database is opened with the provider of the displayed object and
                // SettingsDB as its connection string; the connection is disposed at the end of
                // the try block.
                using var conn = new cConnection(DatabaseObject.Provider, SettingsDB);
                conn.Open();

                // One settings row per ObjectGUID and Systembenutzer is expected; only the first
                // row returned is read.
                using (var cmd = new cCommand(
                           "SELECT * FROM Grideinstellungen " +
                           "WHERE ObjectGUID=@ObjectGUID AND Systembenutzer=@Systembenutzer", conn))
                {
                    cmd.Parameters.Add(new cParameter("@ObjectGUID", DatabaseObject.ObjectGUID));
                    cmd.Parameters.Add(new cParameter("@Systembenutzer", Systembenutzer));

                    var reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        reader.Read();

                        // Popups never show the group panel, whatever is stored.
                        OptionsView.ShowGroupPanel =
                            IsPopup ? false : cHelper.VarToBool(reader["GruppierungAnzeigen"]);

                        if (!IsPopup)
                        {
                            _findpanelAnzeigen     = cHelper.VarToBool(reader["SearchPanelVisible"]);
                            _filterzeileAnzeigen   = cHelper.VarToBool(reader["Filterzeile"]);

                            var incSearch = cHelper.VarToString(reader["IncrementalSearchColumn"]);
                            if (!string.IsNullOrEmpty(incSearch))
                                IncrementalSearchColumn = incSearch;
                        }
                        else
                        {
                            // Stored as "width|height": "640|480" gives Size(640, 480); if either
                            // part converts to 0 the size is left unchanged, and a value without
                            // '|' makes sizeParts[1] throw, which the outer catch passes on.
                            var sizeStr = cHelper.VarToString(reader["PopupFormSize"]);
                            if (!string.IsNullOrEmpty(sizeStr))
                            {
                                sizeStr.Split('|');
                                var sizeParts = sizeStr.Split('|');
                                var width  = cHelper.VarToInt(sizeParts[0]);
                                var height = cHelper.VarToInt(sizeParts[1]);
                                if (width != 0 && height != 0)
                                    PopupFormSize = new Size(width, height);
                            }
                        }

                        // Format written by ViewEinstellungenSpeichern: "name|size|style" for the
                        // rows, then '^' and the same three parts for the header.
                        var fontStr = cHelper.VarToString(reader["Schriftart"]);
                        if (!string.IsNullOrEmpty(fontStr))
                        {
                            // With a style part of 1 the row font is created with FontStyle.Bold;
                            // a style of 0 uses the two-argument constructor and so regular style;
                            // any parse error is swallowed by the inner catch and leaves the fonts
                            // as they were.
                            try
                            {
                                var fontParts = fontStr.Split('^');
                                var row   = fontParts[0].Split('|');

                                fntDatenzeile = cHelper.VarToInt(row[2]) != 0
                                    ? new Font(row[0], cHelper.VarToFloat(row[1]), (FontStyle)cHelper.VarToInt(row[2]))
                                    : new Font(row[0], cHelper.VarToFloat(row[1]));

                                // GetUpperBound(0) above 0 means a '^' was present, so a header
                                // part exists; otherwise fntKopfzeile keeps its previous value.
                                if (fontParts.GetUpperBound(0) > 0)
                                {
                                    row = fontParts[1].Split('|');
                                    fntKopfzeile = cHelper.VarToInt(row[2]) != 0
                                        ? new Font(row[0], cHelper.VarToFloat(row[1]), (FontStyle)cHelper.VarToInt(row[2]))
                                        : new Font(row[0], cHelper.VarToFloat(row[1]));
                                }
                            }
                            catch { }
                        }
                    }
                    // The reader is closed before the next command runs on the same connection.
                    reader.Close();
                }

                // Sorting by Positionsnr makes the list order match the stored column order.
                using (var cmd = new cCommand(
                           "SELECT * FROM GridSpalteneinstellungen " +
                           "WHERE ObjectGUID=@ObjectGUID AND Systembenutzer=@Systembenutzer " +
                           "ORDER BY Positionsnr", conn))
                {
                    cmd.Parameters.Add(new cParameter("@ObjectGUID", DatabaseObject.ObjectGUID));
                    cmd.Parameters.Add(new cParameter("@Systembenutzer", Systembenutzer));

                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // In popups GroupIndex is forced to -1, so stored grouping is never
                        // applied there.
                        var einst = new cGridSpalteneinstellung
                        {
                            ObjectGUID = DatabaseObject.ObjectGUID,
                            Spalte     = cHelper.VarToString(reader["Spalte"]),
                            Breite     = cHelper.VarToInt(reader["Breite"]),
                            Sichtbar   = cHelper.VarToBool(reader["Sichtbar"]),
                            Positionsnr= cHelper.VarToInt(reader["Positionsnr"]),
                            GroupIndex = IsPopup ? -1 : cHelper.VarToInt(reader["GroupIndex"]),
                            SortIndex  = cHelper.VarToInt(reader["SortIndex"]),
                            SortMode   = cHelper.VarToInt(reader["SortMode"]),
                            SortOrder  = cHelper.VarToInt(reader["SortOrder"])
                        };
                        spalteneinstellungen.Add(einst);
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original exception as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
        }

        public void ViewEinstellungenSpeichern()
        {
            // Popups never save, which matches the load path that ignores most settings for them.
            if (string.IsNullOrEmpty(SettingsDB) || IsPopup)
                return;

            DbTransaction tran = null;
            try
            {
                using var conn = new cConnection(DatabaseObject.Provider, SettingsDB);
                var rowsAffected = 0;

                conn.Open();
                // One transaction covers the grid row and all column rows, so either the whole
                // layout is committed or the catch rolls it back.
                tran = conn.BeginTransaction();

                // Builds the string that ViewEinstellungenLaden parses: the sizes use the n2
                // format of the current culture and the styles are their integer FontStyle values,
                // for example 1 for bold.
                var sbFont = new StringBuilder();
                sbFont.Append(Appearance.Row.Font.Name).Append('|')
                      .Append($"{Appearance.Row.Font.Size:n2}").Append('|')
                      .Append((int)Appearance.Row.Font.Style).Append('^')
                      .Append(Appearance.HeaderPanel.Font.Name).Append('|')
                      .Append($"{Appearance.HeaderPanel.Font.Size:n2}").Append('|')
                      .Append((int)Appearance.HeaderPanel.Font.Style);

                // Update first and insert only when nothing matched, keyed on ObjectGUID and
                // Systembenutzer.
                using (var cmd = new cCommand(
                           "UPDATE Grideinstellungen SET GruppierungAnzeigen=@GruppierungAnzeigen," +
                           " Schriftart=@Schriftart, SearchPanelVisible=@SearchPanelVisible," +
                           " IncrementalSearchColumn=@IncrementalSearchColumn, Filterzeile=@Filterzeile" +
                           " WHERE ObjectGUID=@ObjectGUID AND Systembenutzer=@Systembenutzer", conn, tran))
                {
                    cmd.Parameters.Add(new cParameter("@GruppierungAnzeigen", OptionsView.ShowGroupPanel));
                    cmd.Parameters.Add(new cParameter("@Schriftart",           sbFont.ToString()));
                    cmd.Parameters.Add(new cParameter("@SearchPanelVisible",   IsFindPanelVisible));
                    cmd.Parameters.Add(new cParameter("@IncrementalSearchColumn",cHelper.VarToString(IncrementalSearchColumn)));
                    cmd.Parameters.Add(new cParameter("@Filterzeile",          ShowAutoFilterRow));
                    cmd.Parameters.Add(new cParameter("@ObjectGUID",           DatabaseObject.ObjectGUID));
                    cmd.Parameters.Add(new cParameter("@Systembenutzer",       Systembenutzer));
                    rowsAffected = cmd.ExecuteNonQuery();
                }

                // Zero affected rows means this user has no settings row for the object yet.
                if (rowsAffected == 0)
                {
                    using var cmd = new cCommand(
                        "INSERT INTO Grideinstellungen (GruppierungAnzeigen, Schriftart, SearchPanelVisible," +
                        " ObjectGUID, Systembenutzer, IncrementalSearchColumn, Filterzeile)" +
                        " VALUES (@GruppierungAnzeigen, @Schriftart, @SearchPanelVisible," +
                        " @ObjectGUID, @Systembenutzer, @IncrementalSearchColumn, @Filterzeile)", conn, tran);

                    cmd.Parameters.Add(new cParameter("@GruppierungAnzeigen", OptionsView.ShowGroupPanel));
                    cmd.Parameters.Add(new cParameter("@Schriftart",           sbFont.ToString()));
                    cmd.Parameters.Add(new cParameter("@SearchPanelVisible",   IsFindPanelVisible));
                    cmd.Parameters.Add(new cParameter("@ObjectGUID",           DatabaseObject.ObjectGUID));
                    cmd.Parameters.Add(new cParameter("@Systembenutzer",       Systembenutzer));
                    cmd.Parameters.Add(new cParameter("@IncrementalSearchColumn",cHelper.VarToString(IncrementalSearchColumn)));
                    cmd.Parameters.Add(new cParameter("@Filterzeile",          ShowAutoFilterRow));
                    cmd.ExecuteNonQuery();
                }

                // Only the object's GridColumns are saved; each is looked up in Columns by its
                // Fieldname, and the update-then-insert pattern here also includes Spalte in the
                // key.
                foreach (var gridcol in DatabaseObject.GridColumns())
                {
                    // Key columns are skipped, matching BuildGridView, which hides them from the
                    // customization form.
                    if (gridcol.PrimaryKeyField)
                        continue;

                    rowsAffected = 0;
                    using (var cmd = new cCommand(
                               "UPDATE GridSpalteneinstellungen SET Breite=@Breite, Sichtbar=@Sichtbar," +
                               " Positionsnr=@Positionsnr, GroupIndex=@GroupIndex, SortIndex=@SortIndex," +
                               " SortMode=@SortMode, SortOrder=@SortOrder" +
                               " WHERE ObjectGUID=@ObjectGUID AND Spalte=@Spalte AND Systembenutzer=@Systembenutzer", conn, tran))
                    {
                        cmd.Parameters.Add(new cParameter("@Breite",     this.Columns[gridcol.Fieldname].Width));
                        cmd.Parameters.Add(new cParameter("@Sichtbar",   this.Columns[gridcol.Fieldname].Visible));
                        // VisibleIndex is -1 for a hidden column, so reloading restores it as
                        // hidden together with Sichtbar false.
                        cmd.Parameters.Add(new cParameter("@Positionsnr",this.Columns[gridcol.Fieldname].VisibleIndex));
                        cmd.Parameters.Add(new cParameter("@GroupIndex", this.Columns[gridcol.Fieldname].GroupIndex));
                        cmd.Parameters.Add(new cParameter("@SortIndex",  this.Columns[gridcol.Fieldname].SortIndex));
                        cmd.Parameters.Add(new cParameter("@SortMode",   (int)this.Columns[gridcol.Fieldname].SortMode));
                        cmd.Parameters.Add(new cParameter("@SortOrder",  (int)this.Columns[gridcol.Fieldname].SortOrder));
                        cmd.Parameters.Add(new cParameter("@ObjectGUID", DatabaseObject.ObjectGUID));
                        cmd.Parameters.Add(new cParameter("@Spalte",     gridcol.Fieldname));
                        cmd.Parameters.Add(new cParameter("@Systembenutzer", Systembenutzer));
                        rowsAffected = cmd.ExecuteNonQuery();
                    }

                    if (rowsAffected == 0)
                    {
                        using var cmd = new cCommand(
                            "INSERT INTO GridSpalteneinstellungen (Breite, Sichtbar, Positionsnr, GroupIndex," +
                            " SortIndex, SortMode, SortOrder, ObjectGUID, Spalte, Systembenutzer)" +
                            " VALUES (@Breite, @Sichtbar, @Positionsnr, @GroupIndex, @SortIndex, @SortMode," +
                            " @SortOrder, @ObjectGUID, @Spalte, @Systembenutzer)", conn, tran);

                        cmd.Parameters.Add(new cParameter("@Breite",      Columns[gridcol.Fieldname].Width));
                        cmd.Parameters.Add(new cParameter("@Sichtbar",    Columns[gridcol.Fieldname].Visible));
                        cmd.Parameters.Add(new cParameter("@Positionsnr", Columns[gridcol.Fieldname].VisibleIndex));
                        cmd.Parameters.Add(new cParameter("@GroupIndex",  Columns[gridcol.Fieldname].GroupIndex));
                        cmd.Parameters.Add(new cParameter("@SortIndex",   Columns[gridcol.Fieldname].SortIndex));
                        cmd.Parameters.Add(new cParameter("@SortMode",    (int)Columns[gridcol.Fieldname].SortMode));
                        cmd.Parameters.Add(new cParameter("@SortOrder",   (int)Columns[gridcol.Fieldname].SortOrder));
                        cmd.Parameters.Add(new cParameter("@ObjectGUID",  DatabaseObject.ObjectGUID));
                        cmd.Parameters.Add(new cParameter("@Spalte",      gridcol.Fieldname));
                        cmd.Parameters.Add(new cParameter("@Systembenutzer",Systembenutzer));
                        cmd.ExecuteNonQuery();
                    }
                }

                // Committing here is the only way anything is kept; an exception before this point
                // undoes every statement above.
                tran.Commit();
            }
            catch (Exception ex)
            {
                // tran is still null if opening the connection or starting the transaction failed,
                // so a rollback only happens when a transaction exists.
                tran?.Rollback();
                throw new Exception(ex.Message, ex);
            }
        }

        // ─────────── Datensatz-Handling ──────────────────────────────

        private void ucObjectListGridView_DoubleClick(object sender, EventArgs e)
        {
            // Without an early return a double-click would load the record even when the host has
            // turned off interaction.
            if (DisableObjektInteraction) return;

            var obj = LoaddatabaseObject();
            if (obj != null)
                GridRowDoubleClick?.Invoke(obj, false);
        }

        /// <summary>
        /// Returns a clone of the template object held in DatabaseObject whenever at least one row
        /// is selected; it does not load the row's record, which is what LoaddatabaseObject does.
        /// </summary>
        public cDatabaseObject GetSelectedDatabaseObject()
        {
            if (SelectedRowsCount == 0)
                return null;

            var gridrow = GetSelectedRows()[0];
            return (cDatabaseObject)_databaseobject.Clone();
        }

        /// <summary>
        /// Creates one fresh object per data row in view order, meaning row handles 0 to
        /// DataRowCount-1 after filtering, and fills it from the database with that row's key
        /// values.
        /// </summary>
        public List<cDatabaseObject> LoadAllVisibleDatabaseObjects()
        {
            try
            {
                cHelper.WaitCursor(true);

                var result = new List<cDatabaseObject>();

                // An empty view gives null, not an empty list; the finally block still resets the
                // wait cursor.
                if (DataRowCount == 0)
                    return null;

                for (var i = 0; i < DataRowCount; i++)
                {
                    // A new instance of the object's runtime type is created with the connection
                    // string and provider, so that type needs a public constructor taking those
                    // two arguments; otherwise the catch rethrows the failure.
                    var dbObj = (cDatabaseObject)Activator.CreateInstance(
                        _databaseobject.GetType(),
                        _databaseobject.ConnectionString,
                        _databaseobject.Provider);

                    var keys = new ListDictionary();
                    foreach (GridColumn col in Columns)
                    {
                        // Every column must carry a cGridDisplayColumn in its Tag, as
                        // BuildGridView sets it; a column added with another Tag would make this
                        // cast fail.
                        var gridcol = (cGridDisplayColumn)col.Tag;
                        if (gridcol.PrimaryKeyField)
                            keys.Add(gridcol.Columnname, GetRowCellValue(i, gridcol.Columnname));
                    }

                    dbObj.LoadFromDB(null, keys);
                    result.Add(dbObj);
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                cHelper.WaitCursor(false);
            }
        }

        /// <summary>
        /// progress must not be null; before each load it reports for example "Lade 1 Objekte von
        /// 3", then "Lade 2 ...", because index starts at 1 and counts up after each object.
        /// </summary>
        public List<cDatabaseObject> LoadDatabaseObjectsFromPrimaryKeys(List<int> primaryKeys, IProgress<string> progress)
        {
            try
            {
                cHelper.WaitCursor(true);
                var result = new List<cDatabaseObject>();
                var index = 1;

                foreach (var primaryKey in primaryKeys)
                {
                    progress.Report("Lade " + index + " Objekte von " + primaryKeys.Count);
                    var dbObj = (cDatabaseObject)Activator.CreateInstance(
                        _databaseobject.GetType(),
                        _databaseobject.ConnectionString,
                        _databaseobject.Provider);

                    var keys = new ListDictionary();
                    // Assumes a single integer key field whose name the new instance supplies; an
                    // empty key list gives an empty result list.
                    keys.Add(dbObj.GetPrimaryKeyFieldName(), primaryKey);

                    dbObj.LoadFromDB(null, keys);
                    result.Add(dbObj);
                    index++;
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                cHelper.WaitCursor(false);
            }
        }

        /// <summary>
        /// Same per-row loading as LoadAllVisibleDatabaseObjects, but over the selected row handles
        /// in the order GetSelectedRows returns them.
        /// </summary>
        public List<cDatabaseObject> LoadAllSelectedDatabaseObjects()
        {
            try
            {
                cHelper.WaitCursor(true);
                var result = new List<cDatabaseObject>();

                if (SelectedRowsCount == 0)
                    return null;

                var rows = GetSelectedRows();
                for (var i = 0; i <= rows.GetUpperBound(0); i++)
                {
                    // Group rows can be selected but have no record behind them, so they are
                    // skipped.
                    if (IsGroupRow(rows[i]))
                        continue;

                    var dbObj = (cDatabaseObject)Activator.CreateInstance(
                        _databaseobject.GetType(),
                        _databaseobject.ConnectionString,
                        _databaseobject.Provider);

                    var keys = new ListDictionary();
                    foreach (GridColumn col in Columns)
                    {
                        var gridcol = (cGridDisplayColumn)col.Tag;
                        if (gridcol.PrimaryKeyField)
                            keys.Add(gridcol.Columnname, GetRowCellValue(rows[i], gridcol.Columnname));
                    }

                    dbObj.LoadFromDB(null, keys);
                    result.Add(dbObj);
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                cHelper.WaitCursor(false);
            }
        }

        /// <summary>
        /// Reads the key cells straight from the grid without any database access; null means the
        /// object reports no primary-key field name.
        /// </summary>
        public List<int> GetSelectedDatabaseObjectPrimaryKeys()
        {
            try
            {
                cHelper.WaitCursor(true);
                var primaryKeyField = _databaseobject.GetPrimaryKeyFieldName();

                if (string.IsNullOrEmpty(primaryKeyField))
                    return null;

                var keys = new List<int>();
                var rows = GetSelectedRows();

                for (var i = 0; i <= rows.GetUpperBound(0); i++)
                {
                    if (IsGroupRow(rows[i]))
                        continue;

                    // Each key is converted with cHelper.VarToInt, so the result only makes sense
                    // for integer keys.
                    keys.Add(cHelper.VarToInt(GetRowCellValue(rows[i], primaryKeyField)));
                }

                return keys;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                cHelper.WaitCursor(false);
            }
        }

        /// <summary>
        /// Same as GetSelectedDatabaseObjectPrimaryKeys but over every data row in view order, and
        /// without a wait cursor or exception wrapping.
        /// </summary>
        public List<int> GetAllDatabaseObjectPrimaryKeys()
        {
            var primaryKeyField = _databaseobject.GetPrimaryKeyFieldName();

            if (string.IsNullOrEmpty(primaryKeyField))
                return null;

            var keys = new List<int>();
            for (var i = 0; i < DataRowCount; i++)
                keys.Add(cHelper.VarToInt(GetRowCellValue(i, primaryKeyField)));

            return keys;
        }

        /// <summary>
        /// Loads the full record for the first selected row; errors are shown to the user and null
        /// is returned instead of throwing, which is the case KeyDown, the double-click handler and
        /// MoveToRecord treat as nothing to open.
        /// </summary>
        public cDatabaseObject LoaddatabaseObject()
        {
            try
            {
                if (SelectedRowsCount == 0)
                    return null;

                // The group-row check is made on the focused row, while the record is loaded from
                // the first selected row.
                if (IsGroupRow(FocusedRowHandle))
                    return null;

                // The wait cursor is only switched on past the early returns, but the finally
                // block resets it on every path.
                cHelper.WaitCursor(true);

                var gridrow   = GetSelectedRows()[0];
                var dbObj     = (cDatabaseObject)Activator.CreateInstance(
                    _databaseobject.GetType(),
                    _databaseobject.ConnectionString,
                    _databaseobject.Provider);

                var keys = new ListDictionary();
                foreach (GridColumn col in Columns)
                {
                    var gridcol = (cGridDisplayColumn)col.Tag;
                    if (gridcol.PrimaryKeyField)
                        keys.Add($"[{gridcol.Columnname}]", GetRowCellValue(gridrow, gridcol.Columnname));
                }

                dbObj.LoadFromDB(null, keys);
                return dbObj;
            }
            catch (Exception ex)
            {
                cHelper.ShowErrorMessage("Fehler beim Laden des Datensatzes!\n\n" + ex.Message, ex);
                return null;
            }
            finally
            {
                cHelper.WaitCursor(false);
            }
        }

        /// <summary>
        /// Copies the values of a freshly loaded object into the bound DataRow of the first
        /// selected row so the grid shows them without a reload; GetDataRow needs the grid to be
        /// bound to DataTable data.
        /// </summary>
        public void UpdateSelectedRow(cDatabaseObject obj)
        {
            if (GetSelectedRows().Count() == 0)
                return;

            var gridrow  = GetSelectedRows()[0];
            var datarow  = GetDataRow(gridrow);
            // RowView supplies a table whose first row holds the object's values; each column is
            // found in the grid's table by ColumnName to clear ReadOnly, and its value is copied
            // by Caption.
            var table    = obj.RowView();

            foreach (DataColumn column in table.Columns)
            {
                // Writing to a read-only DataColumn throws, so the flag is cleared before each
                // assignment.
                datarow.Table.Columns[column.ColumnName].ReadOnly = false;
                datarow[column.Caption]                          = table.Rows[0][column.Caption];
            }

            // RefreshRow redraws the changed row from the updated DataRow.
            RefreshRow(gridrow);
        }

        public void BuildGridView()
        {
            // Outside popups the stored settings are loaded first so the loop below can prefer
            // them over the column definitions.
            if (!IsPopup)
            {
                ViewEinstellungenLaden();
            }
            else
            {
                PopupFormSize = new Size(400, 250);
            }

            // Popups use the object's dropdown column set; normal lists use its grid columns.
            var griddisplayCols = !IsPopup ? DatabaseObject.GridColumns() : DatabaseObject.DropdownColumns();
            // Declared outside the loop and only assigned outside popups, so in popups it stays
            // null and every column takes its definition's defaults; outside popups Find returns
            // null for columns without stored settings.
            cGridSpalteneinstellung einst = null;

            foreach (var gridcol in griddisplayCols)
            {
                if (!IsPopup)
                    einst = spalteneinstellungen.Find(x => x.Spalte.Equals(gridcol.Fieldname));

                var column = new GridColumn();
                // Key columns are still added, because the loading and delete methods read their
                // cells, but the user cannot pick them in the customization form.
                if (gridcol.PrimaryKeyField)
                    column.OptionsColumn.ShowInCustomizationForm = false;

                // This Tag is what every primary-key lookup in the class casts back to
                // cGridDisplayColumn.
                column.Tag = gridcol;

                // Stored visibility, position and width win over the definition's values for each
                // column.
                column.Visible = (einst != null) ? einst.Sichtbar : gridcol.Visible;

                // ----------------------------------------------------------------
                // Spaltenposition (VisibleIndex)
                // ----------------------------------------------------------------
                column.VisibleIndex = (einst != null) ? einst.Positionsnr : gridcol.VisibleIndex;

                column.Width = (einst != null) ? einst.Breite : gridcol.Width;

                if (einst != null)
                {
                    // Stored grouping and sorting replace the definition's initial sort
                    // completely.
                    column.GroupIndex = einst.GroupIndex;
                    column.SortIndex  = einst.SortIndex;
                    column.SortMode   = (ColumnSortMode)einst.SortMode;
                    column.SortOrder  = (ColumnSortOrder)einst.SortOrder;
                }
                else if (gridcol.SortIndex >= 0)
                {
                    // ----------------------------------------------------------------
                    // Erstsortierung
                    // ----------------------------------------------------------------
                    column.SortIndex = gridcol.SortIndex;
                    column.SortOrder = (ColumnSortOrder)gridcol.SortOrder;
                }

                column.Caption = gridcol.ColumnCaption;
                // With Tablename T and Columnname C both Name and FieldName become "T.C", so the
                // data source must provide a field with that qualified name.
                if (!string.IsNullOrEmpty(gridcol.Tablename))
                {
                    column.Name      = gridcol.Tablename + "." + gridcol.Columnname;
                    column.FieldName = gridcol.Tablename + "." + gridcol.Columnname;
                }
                else
                {
                    column.Name      = gridcol.Columnname;
                    column.FieldName = gridcol.Columnname;
                }

                switch (gridcol.DisplayStyle)
                {
                    // Nachkommastellen 2 gives "{0:n2}", which shows 1234.5 as 1,234.50 in an
                    // English culture; the cell and the header are right-aligned.
                    case cGridDisplayColumn.enGridDisplayStyle.Numeric:
                        column.DisplayFormat.FormatType  = FormatType.Numeric;
                        column.DisplayFormat.FormatString = "{0:n" + gridcol.Nachkommastellen + "}";
                        column.AppearanceCell.Options.UseTextOptions = true;
                        column.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
                        column.AppearanceHeader.Options.UseTextOptions = true;
                        column.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
                        break;
                    // The n format does not scale by 100, so 12.5 with one decimal is shown as
                    // "12.5 %"; the stored value must already be the percentage.
                    case cGridDisplayColumn.enGridDisplayStyle.Prozent:
                        column.DisplayFormat.FormatType  = FormatType.Numeric;
                        column.DisplayFormat.FormatString = "{0:n" + gridcol.Nachkommastellen + "} %";
                        column.AppearanceCell.Options.UseTextOptions = true;
                        column.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
                        column.AppearanceHeader.Options.UseTextOptions = true;
                        column.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
                        break;
                    // "d" is the culture's short date pattern; cells and header are centered.
                    case cGridDisplayColumn.enGridDisplayStyle.Date:
                        column.DisplayFormat.FormatString = "d";
                        column.DisplayFormat.FormatType   = FormatType.DateTime;
                        column.AppearanceCell.Options.UseTextOptions = true;
                        column.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
                        column.AppearanceHeader.Options.UseTextOptions = true;
                        column.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
                        break;
                    // "g" is the culture's short date plus short time pattern.
                    case cGridDisplayColumn.enGridDisplayStyle.DateTime:
                        column.DisplayFormat.FormatString = "g";
                        column.DisplayFormat.FormatType   = FormatType.DateTime;
                        column.AppearanceCell.Options.UseTextOptions = true;
                        column.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
                        column.AppearanceHeader.Options.UseTextOptions = true;
                        column.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
                        break;
                    // Booleans are shown as check boxes, and a null value is drawn as a grayed
                    // indeterminate box.
                    case cGridDisplayColumn.enGridDisplayStyle.Boolean:
                        column.OptionsColumn.AllowEdit = false;
                        column.AppearanceCell.Options.UseTextOptions = true;
                        column.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
                        column.AppearanceHeader.Options.UseTextOptions = true;
                        column.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
                        var checkEdit = new RepositoryItemCheckEdit
                        {
                            NullStyle = StyleIndeterminate.Grayed
                        };
                        column.ColumnEdit = checkEdit;
                        break;
                }

                // Columns are added to the existing collection; nothing here removes columns from
                // an earlier build.
                Columns.Add(column);
            }

            // The fonts are assigned after the columns exist; they are whatever
            // ViewEinstellungenLaden parsed, or null when nothing was stored.
            Appearance.Row.Font          = fntDatenzeile;
            Appearance.HeaderPanel.Font  = fntKopfzeile;
            // Scrolls back to the first column once the layout is in place.
            LeftCoord                    = 0;
        }

        /// <summary>
        /// Moves the focus for a navigator button and, if asked, loads the record of the first
        /// selected row; RowCount also counts group rows.
        /// </summary>
        public cDatabaseObject MoveToRecord(ucNavigator.enMoveTo moveTo, bool loadDbObj)
        {
            if (RowCount == 0)
                return null;

            switch (moveTo)
            {
                case ucNavigator.enMoveTo.First:
                    MoveFirst();
                    break;
                case ucNavigator.enMoveTo.Next:
                    MoveNext();
                    break;
                case ucNavigator.enMoveTo.Previous:
                    MovePrev();
                    break;
                case ucNavigator.enMoveTo.Last:
                    MoveLast();
                    break;
            }

            if (loadDbObj)
            {
                // A selected group row gives null instead of a load attempt.
                return !IsGroupRow(GetSelectedRows()[0]) ? LoaddatabaseObject() : null;
            }

            return null;
        }

        /// <summary>
        /// Asks once, then deletes each selected data row through a freshly loaded object and asks
        /// the host to refresh afterwards.
        /// </summary>
        public void LoeschenMarkierterObjekte()
        {
            if (RowCount == 0)
                return;

            var gridrows = GetSelectedRows();
            var frageText = string.Empty;

            // An upper bound of 0 means exactly one selected row and picks the singular question;
            // any other count, including none, picks the plural text.
            if (gridrows.GetUpperBound(0) == 0)
                frageText = _databaseobject.LoeschenFrageText;
            else
                frageText = _databaseobject.LoeschenFrageTextMehrfach;

            if (cHelper.ShowQuestionMessage(frageText) == DialogResult.No)
                return;

            cHelper.WaitCursor(true);

            for (var i = 0; i <= gridrows.GetUpperBound(0); i++)
            {
                // Negative handles are group rows and are skipped.
                if (gridrows[i] >= 0)
                {
                    // Each row is deleted inside its own try, so one failure shows a message and
                    // the loop goes on with the next row.
                    try
                    {
                        var keys = new ListDictionary();
                        foreach (GridColumn col in Columns)
                        {
                            var gridcol = (cGridDisplayColumn)col.Tag;
                            if (gridcol.PrimaryKeyField)
                                keys.Add(gridcol.Columnname, GetRowCellValue(gridrows[i], gridcol.Columnname));
                        }

                        var dbObjToDelete = (cDatabaseObject)Activator.CreateInstance(
                            _databaseobject.GetType(),
                            _databaseobject.ConnectionString,
                            _databaseobject.Provider);

                        // Attached before the delete so the host's BeforeDelete handler can cancel
                        // this row's deletion.
                        dbObjToDelete.BeforeDelete += dbObjToDelete_BeforeDelete;
                        dbObjToDelete.LoadFromDB(null, keys);
                        dbObjToDelete.DeleteFromDB(null, null);
                    }
                    catch (Exception ex)
                    {
                        cHelper.ShowErrorMessage(
                            "Fehler beim Löschen des Datensatzes!" + Environment.NewLine + Environment.NewLine + ex.Message,
                            ex);
                    }
                }
            }

            // The wait cursor is reset and RefreshView is raised after the loop, even if some
            // deletions failed.
            cHelper.WaitCursor(false);

            RefreshView?.Invoke(_databaseobject);
        }

        // ────────────────────────────────────────────────────────────
        //  BeforeDelete am DatabaseObject an das Grid-Event weiterreichen
        // ────────────────────────────────────────────────────────────
        private void dbObjToDelete_BeforeDelete(ref bool cancel, cDatabaseObject dbObj)
        {
            // The ref parameter passes the subscriber's cancel value straight back to the object
            // being deleted.
            BeforeDelete?.Invoke(ref cancel, dbObj);
        }

        /// <summary>
        /// Finds the row handle of the list item whose primary-key property equals primaryKeyValue;
        /// -1 means no match or any error.
        /// </summary>
        public int RowindexByPrimaryKeyNumberValue(object primaryKeyValue, string datamember)
        {
            try
            {
                var primaryKeyField = _databaseobject.GetPrimaryKeyFieldName();
                // The list comes from DataSource and datamember, while the property descriptor is
                // taken from DataSource alone.
                var list = (IList)ListBindingHelper.GetList(DataSource, datamember);
                var pd = ListBindingHelper.GetListItemProperties(DataSource)[primaryKeyField];

                foreach (var item in list)
                {
                    // Equals on boxed values also compares types, so an int 5 does not match a
                    // long 5; a null key value throws and ends in the catch with -1.
                    if (pd.GetValue(item).Equals(primaryKeyValue))
                        return GetRowHandle(list.IndexOf(item));
                }

                return -1;
            }
            catch
            {
                return -1;
            }
        }

        // ────────────────────────────────────────────────────────────
        //  Neue DataView (deep Copy) über alle Zeilen, die aktuell
        //  den Filter passieren – unabhängig von Sortierung/Gruppierung
        // ────────────────────────────────────────────────────────────
        public DataView GetFilteredDataView()
        {
            /* ---------- 1) kein Filter ---------- */
            if (ActiveFilter is null ||
                !ActiveFilterEnabled ||
                ActiveFilter.Expression == "")
            {
                // With no filter and no find-panel text the bound DataView itself is returned, or
                // null if the data source is not a DataView.
                if (string.IsNullOrEmpty(FindFilterText))
                    return DataSource as DataView;           // schneller Pass-through
            }

            /* ---------- 2) Filter aktiv ---------- */
            if (DataSource != null)
            {
                // Strukturgleiche, aber datenfreie Kopie des Ursprungstabellen‑Schema
                var cloneTable = ((DataView)DataSource).Table.Clone();

                // Alle sichtbaren Zeilen explizit importieren
                for (var i = 0; i < DataRowCount; i++)
                    cloneTable.ImportRow(GetDataRow(i));

                // The copied table is separate from the source, so changes in the returned view do
                // not reach the grid's data; the rows follow row handles 0 to DataRowCount-1.
                return new DataView(cloneTable);
            }

            return null;
        }


        protected override void Dispose(bool disposing)
        {
            // Disposes the component container created by InitializeComponent before the base view
            // cleans up.
            if (disposing && components != null) components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
