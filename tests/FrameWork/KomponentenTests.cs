using System;
using System.Linq;
using System.Windows.Forms;
using Dorririo.VelreNor.FrameWork;
using Dorririo.VelreNor.FrameWork.Komponenten;
using Infragistics.Win.UltraWinTabControl;
using Infragistics.Win.UltraWinTree;
using Xunit;

namespace Tests.FrameWork
{
    [Collection("FrameWork")]
    public class KomponentenTests
    {
        // A window as the programs build theirs: toolbar manager, status bar, and the input controls on the fill panel.
        internal static Form Fenster_bauen()
        {
            var form = new frmStandardForm { Text = "Komponenten", Width = 640, Height = 480 };
            var leiste = new ctrlToolBar(form, "Haupt");
            leiste.CreateToolBar("Leiste");
            leiste.CreateButton("Neu", "&Neu", ENUM_Bilder.Neu, pMenu_or_Toolbar: "Leiste");
            leiste.CreateLabel("Titel", "Suche:", pMenu_or_Toolbar: "Leiste");
            leiste.CreateTextBox("Suche", "Suche", pMenu_or_Toolbar: "Leiste");
            leiste.CreateComboBox("Jahr", "Jahr", pMenu_or_Toolbar: "Leiste");
            leiste.AddValueToComboBox("Jahr", "2024", 2024);
            leiste.AddValueToComboBox("Jahr", "2025", 2025);
            leiste.SetValueToComboBox("Jahr", 2025);
            leiste.Text["Suche"] = "Meier";
            form.Tag = leiste;

            leiste.PanelFill.Dock = DockStyle.Fill;
            form.Controls.Add(leiste.PanelFill);
            leiste.PanelFill.BringToFront();

            var register = new ctrlRegister { Name = "Register", Left = 10, Top = 20, Width = 300, Height = 330 };
            var seite = new UltraTabPageControl { Text = "Daten" };
            register.TabPages.Add(seite);
            register.TabPages.Add(new UltraTabPageControl { Text = "Mehr" });
            leiste.PanelFill.Controls.Add(register);

            seite.Controls.Add(new ctrlLabel { Text = "Eintritt:", Left = 10, Top = 12, Width = 80 });
            seite.Controls.Add(new ctrlDatum { Name = "Datum", Left = 100, Top = 10, Datum = new DateTime(2024, 2, 29) });
            seite.Controls.Add(new ctrlLabel { Text = "Betrag:", Left = 10, Top = 42, Width = 80 });
            seite.Controls.Add(new ctrlZahlen { Name = "Betrag", Left = 100, Top = 40, Width = 105, Value = 1234.5 });
            var auswahl = new ctrlAuswahl { Name = "Art", Left = 100, Top = 70, Width = 150 };
            auswahl.Items.AddRange(new object[] { "Angestellter", "Arbeiter", "Lehrling" });
            auswahl.SelectedIndex = 1;
            seite.Controls.Add(auswahl);
            seite.Controls.Add(new ctrlText { Name = "Name", Left = 100, Top = 100, Width = 150, Text = "Muster" });
            var gruppe = new ctrlGruppe { Text = "Geschlecht", Left = 10, Top = 130, Width = 240, Height = 60 };
            gruppe.Controls.Add(new ctrlOption { Text = "weiblich", Left = 10, Top = 25, Checked = true });
            seite.Controls.Add(gruppe);
            var baum = new ctrlTreeView { Name = "Baum", Left = 10, Top = 200, Width = 240, Height = 90 };
            var wurzel = new UltraTreeNode("W", "Firma");
            wurzel.Nodes.Add(new UltraTreeNode("A", "Abteilung A"));
            wurzel.Nodes.Add(new UltraTreeNode("B", "Abteilung B"));
            baum.Nodes.Add(wurzel);
            wurzel.Expand();
            seite.Controls.Add(baum);

            var explorer = new ctrlExplorerBar { Left = 320, Top = 20, Width = 200, Height = 330 };
            explorer.Controls.Add(new ctrlLinkLabel { Text = "Stammdaten", Left = 10, Top = 10 });
            leiste.PanelFill.Controls.Add(explorer);

            var status = new ctrlStatusBar("Status", form);
            status.AddLabel("Info", "Bereit");
            status.AddProgressBar("Fortschritt");
            status.ProgressBarValue["Fortschritt"] = 40;
            return form;
        }

        private static T Finde<T>(Control wurzel, string name) where T : Control
        {
            return (T)wurzel.Controls.Find(name, true).Single();
        }

        [Fact]
        public void Steuerelemente_zeigen_ihre_Werte()
        {
            UiThread.Run(() =>
            {
                using (Form form = Fenster_bauen())
                {
                    form.Show();
                    Application.DoEvents();

                    Assert.Equal(new DateTime(2024, 2, 29), Finde<ctrlDatum>(form, "Datum").Datum);
                    Assert.Equal("29.02.2024", Finde<ctrlDatum>(form, "Datum").DateTimeEditor.Text);
                    Assert.Equal(1234.5, Finde<ctrlZahlen>(form, "Betrag").Value);
                    Assert.Equal(1234.5.ToString(cKonst.cFormate.Zahlen(2)), Finde<ctrlZahlen>(form, "Betrag").Text);
                    Assert.Equal("Arbeiter", Finde<ctrlAuswahl>(form, "Art").Text);
                    Assert.Equal("Muster", Finde<ctrlText>(form, "Name").Text);

                    var leiste = (ctrlToolBar)form.Tag;
                    Assert.Equal("Meier", leiste.Text["Suche"]);
                    Assert.Equal(2025, leiste.GetSelectedValueFromComboBox("Jahr"));
                    Assert.Equal("2025", leiste.GetSelectedTextFromComboBox("Jahr"));
                    ToolStrip strip = form.Controls.OfType<Control>().SelectMany(c => c.Controls.OfType<ToolStrip>()).Single(s => s.Name == "Leiste");
                    Assert.Equal(new[] { "&Neu", "Suche:", "Meier", "2025" }, strip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray());

                    var status = form.Controls.OfType<ctrlStatusBar>().Single();
                    Assert.Equal("Bereit", status.LabelText["Info"]);
                    Assert.Equal(40, status.ProgressBarValue["Fortschritt"]);

                    // A control on a page that isn't shown brings its page to the front when focused.
                    var register = Finde<ctrlRegister>(form, "Register");
                    register.SelectedIndex = 1;
                    Finde<ctrlText>(form, "Name").Focus();
                    Assert.Equal(0, register.SelectedIndex);
                    form.Close();
                }
            });
        }

        private class Baum : ctrlTreeView
        {
            public void Ziehen(DragEventArgs e) { OnDragOver(e); }
            public void Ablegen(DragEventArgs e) { OnDragDrop(e); }
        }

        private static DragEventArgs Ereignis(Control ziel, object daten, int x, int y)
        {
            var bildschirm = ziel.PointToScreen(new System.Drawing.Point(x, y));
            return new DragEventArgs(new DataObject(daten), 0, bildschirm.X, bildschirm.Y, DragDropEffects.Move, DragDropEffects.None);
        }

        [Fact]
        public void Baum_legt_gezogene_Knoten_ueber_unter_und_in_einen_Knoten()
        {
            UiThread.Run(() =>
            {
                using (var form = new Form { Width = 300, Height = 300 })
                {
                    var baum = new Baum { Dock = DockStyle.Fill };
                    foreach (string name in new[] { "A", "B", "C" }) baum.Nodes.Add(new UltraTreeNode(name, name));
                    form.Controls.Add(baum);
                    form.Show();
                    Application.DoEvents();
                    var a = (UltraTreeNode)baum.Nodes[0];
                    var b = (UltraTreeNode)baum.Nodes[1];
                    var c = (UltraTreeNode)baum.Nodes[2];
                    SelectedNodesCollection gezogen = null;
                    baum.NodeDragDrop += knoten => gezogen = knoten;

                    // The lower edge band of C (a third of its height) means "below C".
                    b.Selected = true;
                    var über = Ereignis(baum, baum.SelectedNodes, c.Bounds.Left + 5, c.Bounds.Bottom - 2);
                    baum.Ziehen(über);
                    Assert.Equal(DragDropEffects.Move, über.Effect);
                    baum.Ablegen(Ereignis(baum, baum.SelectedNodes, c.Bounds.Left + 5, c.Bounds.Bottom - 2));
                    Assert.Equal(new[] { "A", "C", "B" }, baum.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                    Assert.Equal(new[] { b }, gezogen.ToArray());

                    // The middle of A means "into A".
                    baum.Ziehen(Ereignis(baum, baum.SelectedNodes, a.Bounds.Left + 5, a.Bounds.Top + a.Bounds.Height / 2));
                    baum.Ablegen(Ereignis(baum, baum.SelectedNodes, a.Bounds.Left + 5, a.Bounds.Top + a.Bounds.Height / 2));
                    Assert.Same(a, b.Parent);

                    // Child nodes may not be dragged into other nodes when that is switched off: the middle is refused.
                    baum.AllowDragDropChildNodes = false;
                    var mitte = Ereignis(baum, baum.SelectedNodes, c.Bounds.Left + 5, c.Bounds.Top + c.Bounds.Height / 2);
                    baum.Ziehen(mitte);
                    Assert.Equal(DragDropEffects.None, mitte.Effect);
                    form.Close();
                }
            });
        }

        [Fact]
        public void Datum_laufend_und_ausserhalb_des_Bereichs()
        {
            UiThread.Run(() =>
            {
                var datum = new ctrlDatum { Datum = new DateTime(2024, 5, 1) };
                // Without bLaufend the "laufend" date is past the last enterable day and is ignored.
                datum.Datum = cKonst.cDatum.Laufend;
                Assert.Equal(new DateTime(2024, 5, 1), datum.Datum);

                datum.bLaufend = true;
                datum.Datum = cKonst.cDatum.Laufend;
                Assert.Null(datum.DateTimeEditor.Value);
                Assert.Equal("laufend", datum.DateTimeEditor.Text);
                Assert.Equal(cKonst.cDatum.Laufend, datum.Datum);
                Assert.Null(datum.CalendarCombo.Value);
            });
        }
    }
}
