using System.Drawing;
using System.Linq;
using System.Threading;
using DevExpress.XtraEditors.Popup;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using QuavoLix.UI.Grid;
using RalvaFen;
using Xunit;

namespace Tests.QuavoLix
{
    /// <summary>The list grid and the dropdown of an entity in a window under Xvfb, on the SQL Server stand-in.</summary>
    [Collection("Fenster")]
    public class GridTests
    {
        /// <summary>A window as a host builds it: the entity's list grid, reloaded when the grid asks for it (F5, after a delete).</summary>
        private static Form Kundenliste(string cs, out GridControl grid, out ucDatabaseObjectListGridView view)
        {
            Form form = new Form { Text = "Kundenliste", Size = new Size(420, 260), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
            GridControl g = new GridControl { Dock = DockStyle.Fill };
            cTestKunde kunde = new cTestKunde(cs, cConnection.enProvider.SQLServer);
            ucDatabaseObjectListGridView v = new ucDatabaseObjectListGridView(kunde, null, 0, false);
            v.RefreshView += obj => g.DataSource = obj.TableView();
            g.MainView = v;
            g.DataSource = kunde.TableView();
            form.Controls.Add(g);
            form.Shown += (s, e) => g.Focus();
            grid = g;
            view = v;
            return form;
        }

        [Fact]
        public void List_grid_shows_the_table_deletes_after_confirm_and_reloads_on_F5()
        {
            string cs = DatabaseObjectTests.NeueDatenbank("QuavoLix_Grid");
            DatabaseObjectTests.NeuerKunde(cs, "Zeller", 1234.5);
            DatabaseObjectTests.NeuerKunde(cs, "Huber", 99);
            GridControl grid = null;
            ucDatabaseObjectListGridView view = null;
            using (Fenster fenster = new Fenster(() => Kundenliste(cs, out grid, out view)))
            {
                Assert.Equal(2, fenster.Invoke(() => view.DataRowCount));
                Assert.Equal(new[] { "Name", "Umsatz" }, fenster.Invoke(() => new[] { grid.Columns[0].HeaderText, grid.Columns[1].HeaderText }));
                Assert.Equal("Huber", fenster.Invoke(() => grid.Rows[0].Cells[0].FormattedValue));
                Assert.Equal((1234.5).ToString("n2"), fenster.Invoke(() => grid.Rows[1].Cells[1].FormattedValue));
                Fenster.Bildschirmfoto("QuavoLix_Kundenliste");

                DatabaseObjectTests.NeuerKunde(cs, "Maier", 7.25);
                fenster.Klicken(grid, 0, 0);
                Fenster.Taste("Kundenliste", "F5");
                Fenster.Warten(() => fenster.Invoke(() => view.DataRowCount) == 3, "F5 reload");
                Assert.Equal("Maier", fenster.Invoke(() => view.GetRowCellValue(1, "Name")));

                fenster.Klicken(grid, 2, 0);
                Fenster.Taste("Kundenliste", "Delete");
                Fenster.Klicken("No");
                Fenster.Warten(() => fenster.Dialog() == null, "question closed");
                Assert.Equal(3, new cTestKunde(cs, cConnection.enProvider.SQLServer).TableView().Rows.Count);

                // Mono leaves no control focused when a message box closes (there is no window manager to give the
                // focus back), so the grid is focused again before the next key.
                fenster.Invoke(() => grid.Focus());
                fenster.Klicken(grid, 2, 0);
                Fenster.Taste("Kundenliste", "Delete");
                Fenster.Klicken("Yes");
                Fenster.Warten(() => fenster.Invoke(() => view.DataRowCount) == 2, "row deleted");
                Assert.Equal(new object[] { "Huber", "Maier" }, fenster.Invoke(() => new[] { view.GetRowCellValue(0, "Name"), view.GetRowCellValue(1, "Name") }));
                Assert.Equal(2, new cTestKunde(cs, cConnection.enProvider.SQLServer).TableView().Rows.Count);
            }
        }

        [Fact]
        public void List_grid_reports_a_delete_refused_by_a_relation()
        {
            string cs = DatabaseObjectTests.NeueDatenbank("QuavoLix_GridRelation");
            cTestKunde huber = DatabaseObjectTests.NeuerKunde(cs, "Huber", 99);
            new cTestRechnung(cs, cConnection.enProvider.SQLServer) { KundeNr = huber.Nr }.SaveToDB();
            GridControl grid = null;
            ucDatabaseObjectListGridView view = null;
            using (Fenster fenster = new Fenster(() => Kundenliste(cs, out grid, out view)))
            {
                fenster.Klicken(grid, 0, 0);
                Fenster.Taste("Kundenliste", "Delete");
                Fenster.Klicken("Yes");
                Fenster.Warten(() => fenster.Dialog() == "frmErrorMessagebox:Fehler", "error message");
                Thread.Sleep(500);
                Fenster.Bildschirmfoto("QuavoLix_Loeschfehler");
                Assert.Contains("Der Kunde hat noch Rechnungen.", fenster.Invoke(() => ((global::QuavoLix.UI.frmErrorMessagebox)Application.OpenForms["frmErrorMessagebox"] ?? FindeFehler()).Fehlermeldung));
                Fenster.Klicken("OK");
                Fenster.Warten(() => fenster.Dialog() == null, "error message closed");
                Assert.Equal(1, fenster.Invoke(() => view.DataRowCount));
            }
        }

        private static global::QuavoLix.UI.frmErrorMessagebox FindeFehler()
        {
            foreach (Form f in Application.OpenForms)
            {
                if (f is global::QuavoLix.UI.frmErrorMessagebox)
                    return (global::QuavoLix.UI.frmErrorMessagebox)f;
            }
            return null;
        }

        [Fact]
        public void Dropdown_shows_the_rows_and_picks_one()
        {
            string cs = DatabaseObjectTests.NeueDatenbank("QuavoLix_Dropdown");
            DatabaseObjectTests.NeuerKunde(cs, "Zeller", 10);
            DatabaseObjectTests.NeuerKunde(cs, "Huber", 20);
            ucDatabaseObjectDropdown dropdown = null;
            using (Fenster fenster = new Fenster(() =>
            {
                Form form = new Form { Text = "Kundenauswahl", Size = new Size(320, 300), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
                dropdown = new ucDatabaseObjectDropdown { Location = new Point(10, 10) };
                dropdown.CreateDrowpdown(new cTestKunde(cs, cConnection.enProvider.SQLServer), null, 0);
                form.Controls.Add(dropdown);
                return form;
            }))
            {
                fenster.Klicken(fenster.Invoke(() => dropdown.PointToScreen(new Point(20, 10))));
                Fenster.Warten(() => fenster.Dialog() == "PopupGridLookUpEditForm:", "popup");
                Fenster.Bildschirmfoto("QuavoLix_Kundenauswahl");
                DataGridView popupGrid = fenster.Invoke(() => Application.OpenForms.OfType<PopupGridLookUpEditForm>().First().Grid);
                Assert.Equal("Huber", fenster.Invoke(() => popupGrid.Rows[1].Cells[0].FormattedValue));
                fenster.Klicken(popupGrid, 1, 0);
                Fenster.Warten(() => fenster.Dialog() == null, "popup closed");

                Assert.Equal(2, fenster.Invoke(() => dropdown.GetEditValue()));
                Assert.Equal("Huber", fenster.Invoke(() => dropdown.GetColumnValue("Name")));
                cTestKunde gewaehlt = (cTestKunde)fenster.Invoke(() => dropdown.GetSelectedDatabaseObject());
                Assert.Equal(20.0, gewaehlt.Umsatz);
            }
        }
    }
}
