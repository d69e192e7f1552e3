/*
 * Code-behind of the municipal tax return dialog. Anzeigen binds a clsKommSt, with its Meldungen
 * and Hersteller, to a check-box tree, a municipality grid and several text boxes, shows the form
 * modally and returns whether an output action succeeded. Selecting a tree leaf loads that Meldung
 * into dRow and into the grid. The header fields and municipality text boxes write back into dRow
 * or into the current grid row, and the _Daten_anzeigen flag suppresses those echo events while
 * the code itself fills controls. Every output action (PDF print or export, XML save, web-service
 * send, FinanzOnline upload) first walks the tree to mark the checked Meldungen as bAusgewählt,
 * then hands the work to clsKommSt or clsPDF. When a target file name is set, actions loop over
 * dicDateien and handle only the Meldungen whose ASExportDatei matches the current file; in
 * template runs frmKommst_Shown can start the default action after a countdown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using Microsoft.Win32;
using System.ComponentModel;
using Dorririo.VelreNor.FrameWork;
using Dorririo.VelreNor.FrameWork.PDF;

namespace Dorririo.VelreNor.PersonalVerrechnung.KommSt
{
    public partial class frmKommst : Form
    {
        /// <summary>
        /// Header text for a yearly return; tView_AfterSelect appends the Meldung's Jahr after a
        /// space.
        /// </summary>
        string _lblKommSt1 = "Kommunalsteuererklärung für das Kalenderjahr";
        /// <summary>
        /// Header for a closure return (bKommSt2). The embedded line break makes the auto-sized
        /// label two lines tall, which tView_AfterSelect compensates for by moving lblKommSt_gem
        /// and resizing panKopf.
        /// </summary>
        string _lblKommSt2 = "Kommunalsteuererklärung im Fall der" + Environment.NewLine + "Schließung der einzigen Betriebstätte";

        /// <summary>
        /// Prefix for the grid's first group in a yearly return, where all municipalities with a
        /// business site are listed.
        /// </summary>
        string _grHKommSt1 = "Bemessungsgrundlagen für sämtliche Betriebsstättengemeinden im Bundesgebiet";
        /// <summary>
        /// Prefix for the grid's first group in a closure return, which covers only the
        /// municipality the return is filed with.
        /// </summary>
        string _grHKommSt2 = "Für die Betriebsstättengemeinde, bei welcher diese Kommunalsteuererklärung eingereicht wird";

        /// <summary>
        /// Re-entrancy guard: while true, the change handlers for the text boxes, grid, tree and
        /// combo box do nothing, so filling controls from data does not write the same values back
        /// into the model or into other controls.
        /// </summary>
        private bool _Daten_anzeigen = false;
        /// <summary>
        /// The whole return set passed to Anzeigen; every handler reads or changes it.
        /// </summary>
        private clsKommSt _KommSt;
        /// <summary>
        /// Binding source over bList, kept in a field so cmdHersteller_Click can rebind the combo
        /// box after a Hersteller was edited.
        /// </summary>
        private BindingSource bs = null;
        private BindingList<clsHersteller> bList = null;
        /// <summary>
        /// ID of the municipality in the current grid row, kept up to date by
        /// JGrid_SelectionChanged and Empty when no record row is current; Drucken uses it to pick
        /// the municipality for the selection printout.
        /// </summary>
        private Guid AktGemeinde = Guid.Empty;
        /// <summary>
        /// Meldung currently shown, replaced in tView_AfterSelect by the entry of _KommSt.Meldungen
        /// keyed by the selected node's name; the header text boxes and the grid edit this object.
        /// </summary>
        private clsKommSt_Meldung dRow = new clsKommSt_Meldung();
        /// <summary>
        /// Return value of Anzeigen. It is set to true only after a successful template print, or
        /// after a per-file XML save in eSpeichern mode, a per-file web-service send or a per-file
        /// FinanzOnline save.
        /// </summary>
        private bool bOK = false;
        /// <summary>
        /// True while frmKommst_Shown runs the default action. It suppresses the Close calls inside
        /// the action handlers and, in the per-file print path, the viewer for successful files,
        /// because frmKommst_Shown closes the form itself afterwards.
        /// </summary>
        private bool bAutoRun = false;
        private bool bClosed = false;

        /// <summary>
        /// Set by pbDrucken_Click from the sender: output one form per municipality for each
        /// Meldung.
        /// </summary>
        private bool bAlleDrucken = false;
        /// <summary>
        /// Set by pbDrucken_Click from the sender: output only the shown Meldung with its selected
        /// municipality. When both flags are false, each checked Meldung yields one form for its
        /// first municipality.
        /// </summary>
        private bool bAuswahlDrucken = false;
        /// <summary>
        /// True for the three export menu items; the PDF is then saved to a file the user picks
        /// instead of under an empty name.
        /// </summary>
        private bool bExport = false;

        #region "private Prozeduren"
        /// <summary>
        /// F1 on the form opens the same help as the toolbar button; this handler is attached only
        /// when the help file exists.
        /// </summary>
        private void frmKommst_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            pbHilfe_Click(null, null);
        }

        /// <summary>
        /// Builds the controls, then attaches all event handlers in code.
        /// </summary>
        public frmKommst()
        {
            InitializeComponent();

            this.StartPosition = FormStartPosition.CenterScreen;

            cmdFinanzOnline.Click += new EventHandler(cmdFinanzOnline_Click);
            tView.AfterSelect += new TreeViewEventHandler(tView_AfterSelect);
            tView.AfterCheck += new TreeViewEventHandler(tView_AfterCheck);
            JGrid.SelectionChanged += new EventHandler(JGrid_SelectionChanged);
            JGrid.UpdatingCell += new Janus.Windows.GridEX.UpdatingCellEventHandler(JGrid_UpdatingCell);
            JGrid.DeletingRecords += new CancelEventHandler(JGrid_DeletingRecords);
            JGrid.AddingRecord += new CancelEventHandler(JGrid_AddingRecord);
            cmdGemeinde.Click += new EventHandler(cmdGemeinde_Click);
            cmdLöschen.Click += new EventHandler(cmdLöschen_Click);
            ComboHersteller.ComboBox.SelectedValueChanged += new EventHandler(ComboBox_SelectedValueChanged);

            cbVertretung.CheckedChanged += new EventHandler(cbVertretung_CheckedChanged);
            // All five municipality text boxes share one handler, which copies the edited text
            // into the matching cell of the current grid row.
            txtKennZiffer.TextChanged += new EventHandler(Gemeinde_TextChanged);
            txtGemeinde.TextChanged += new EventHandler(Gemeinde_TextChanged);
            txtStraße.TextChanged += new EventHandler(Gemeinde_TextChanged);
            txtPLZ.TextChanged += new EventHandler(Gemeinde_TextChanged);
            txtOrt.TextChanged += new EventHandler(Gemeinde_TextChanged);
            txtZeitraum.TextChanged += new EventHandler(txtZeitraum_TextChanged);
            nuFinanzamtNr.TextChanged += new EventHandler(nuFinanzamtNr_TextChanged);
            txtSteuerNummer.TextChanged += new EventHandler(txtSteuerNummer_TextChanged);
            editDatum.ValueChanged += new EventHandler(editDatum_ValueChanged);

            cmdExit.Click += new EventHandler(cmdExit_Click);
            cmdSpeichern.Click += new EventHandler(cmdSpeichern_Click);
            pbSenden.Click += new EventHandler(pbSenden_Click);


            // All three print items and all three export items route to pbDrucken_Click; the
            // sender tells which Meldungen and municipalities are output and whether to save to a
            // chosen file.
            pbDruckenAlle.Click += new EventHandler(pbDrucken_Click);
            pbDruckenAuswahl.Click += new EventHandler(pbDrucken_Click);
            pbDruckenEins.Click += new EventHandler(pbDrucken_Click);
          
            pbExportAlle.Click += new EventHandler(pbDrucken_Click);
            pbExportAuswahl.Click += new EventHandler(pbDrucken_Click);
            pbExportEins.Click += new EventHandler(pbDrucken_Click);
            
            // When Hilfe.Datei is empty or names a missing file, the help button is hidden and
            // neither it nor F1 is wired.
            if (Hilfe.Datei.IsNullOrEmpty() || !File.Exists(Hilfe.Datei))
            {
                this.pbHilfe.Visible = false;
            }
            else
            {
                this.pbHilfe.Click += new EventHandler(pbHilfe_Click);
                this.HelpRequested += new HelpEventHandler(frmKommst_HelpRequested);
            }       
        }

        #region "Event"
        /// <summary>
        /// Runs when the grid commits its new-record row. After checking code and name, it adds the
        /// municipality to dRow itself and cancels the grid's own insert, so the row is stored
        /// once, in dRow's collection, and shown after Refetch.
        /// </summary>
        private void JGrid_AddingRecord(object sender, CancelEventArgs e)
        {
            Guid guid = Guid.Empty;
            // A new row (Row < 0) with both code and name empty counts as an abandoned entry: the
            // insert is cancelled and cmdLöschen_Click leaves add mode as if Abbrechen had been
            // clicked.
            if (JGrid.Row < 0 && JGrid.CurrentRow.Cells["Gemeindekennziffer"].Value.IsNullOrEmpty() && JGrid.CurrentRow.Cells["Gemeinde"].Value.IsNullOrEmpty())
            {
                e.Cancel = true;
                cmdLöschen_Click(null, null);
                return;
            }

            // The code is required; focus moves to its text box and the row stays in add mode so
            // the user can fill it in.
            if (JGrid.CurrentRow.Cells["Gemeindekennziffer"].Value.IsNullOrEmpty())
            {
                this.txtKennZiffer.Focus();
                MessageBox.Show("Geben Sie einen gültige Gemeindekennziffer an.", cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                e.Cancel = true;
                return;
            }

            if (JGrid.CurrentRow.Cells["Gemeinde"].Value.IsNullOrEmpty())
            {
                this.txtGemeinde.Focus();
                MessageBox.Show("Geben Sie eine gültige Gemeinde an.", cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                e.Cancel = true;
                return;
            }

            // Gemeinde_einfügen creates the new entry in dRow's municipality list. Its GemeindeID
            // comes from the Guid that JGrid_SelectionChanged wrote into the new row, so
            // AktGemeinde and the stored entry carry the same ID.
            clsKommSt_Meldung_Gemeinde neu = dRow.Gemeinde_einfügen();
            neu.GemeindeID = new Guid(JGrid.CurrentRow.Cells["GemeindeID"].Value.ToString());
            neu.GemeindeKennziffer = Convert.ToString(JGrid.CurrentRow.Cells["Gemeindekennziffer"].Value);
            neu.Gemeinde = Convert.ToString(JGrid.CurrentRow.Cells["Gemeinde"].Value);
            neu.Straße = Convert.ToString(JGrid.CurrentRow.Cells["Straße"].Value);
            neu.PLZ = Convert.ToString(JGrid.CurrentRow.Cells["PLZ"].Value);
            neu.Ort = Convert.ToString(JGrid.CurrentRow.Cells["Ort"].Value);

            guid = neu.GemeindeID;

            // The guard stays on while the grid is refetched and add mode is switched off, so the
            // selection changes this causes do not push half-updated values into the text boxes.
            _Daten_anzeigen = true;
            // Cancelling the grid's own add prevents a second copy, since the entry already sits
            // in dRow.
            e.Cancel = true;
            JGrid.Refetch();
            cmdGemeinde.Text = "Gemeinde &neu";
            cmdLöschen.Text = "&löschen";
            // Leaves add mode, the same state that cmdGemeinde_Click and cmdLöschen_Click test to
            // choose their behaviour.
            JGrid.AllowAddNew = Janus.Windows.GridEX.InheritableBoolean.False;
            _Daten_anzeigen = false;

            // Moves to the new entry by its ID; if it is not found the first row is selected
            // instead, so the text boxes show a real record.
            if (!JGrid.Find(JGrid.RootTable.Columns["GemeindeID"], Janus.Windows.GridEX.ConditionOperator.Equal, neu.GemeindeID))
                JGrid.MoveToRowIndex(0);
        }
        #endregion
        #endregion

        #region "public"
        #region "private Prozeduren"
        /// <summary>
        /// Entry point: loads pKommSt into the form, shows it modally and returns bOK once the
        /// dialog has closed. The guard is on while combo box, tree and date are filled, so their
        /// change events do not write back into the model.
        /// </summary>
        public bool Anzeigen(clsKommSt pKommSt)
        {
            _KommSt = pKommSt;
            _Daten_anzeigen = true;

            // The Hersteller entries are copied into a BindingList owned by the form; the selected
            // item is the model's AktHersteller object itself.
            bList = new BindingList<clsHersteller>();
            foreach (var item in _KommSt.Hersteller)
            {
                bList.Add(item);
            }
            bs = new BindingSource();
            bs.DataSource = bList;
            this.ComboHersteller.ComboBox.DisplayMember = "ComboText";
            this.ComboHersteller.ComboBox.DataSource = bs;
            this.ComboHersteller.ComboBox.SelectedItem = _KommSt.AktHersteller;

            // The tree has up to two roots, one for yearly returns and one for closures. Each
            // child node's key is the Meldung's MeldungsID, which later handlers use to index
            // _KommSt.Meldungen.
            tView.Nodes.Clear();
            TreeNode tn = tView.Nodes.Add("KommSt1", "KommSt 1");
            tn.NodeFont = new Font(tView.Font, FontStyle.Bold);
            tn.ForeColor = Color.Green;
            tn.Checked = true;

            TreeNode tn2 = tView.Nodes.Add("KommSt2", "KommSt 2 (Schließung)");
            tn2.NodeFont = new Font(tView.Font, FontStyle.Bold);
            tn2.ForeColor = Color.Green;
            tn2.Checked = true;

            // Every Meldung starts checked, so all of them are included in output until the user
            // unchecks them.
            foreach (var item in pKommSt.Meldungen)
            {
                if (item.bKommSt2)
                    tView.Nodes["KommSt2"].Nodes.Add(item.MeldungsID.ToString(), item.Mandant_Name).Checked = true;
                else
                    tView.Nodes["KommSt1"].Nodes.Add(item.MeldungsID.ToString(), item.Mandant_Name).Checked = true;
            }

            // Roots without children are removed, so every remaining leaf is a Meldung node;
            // Node_drucken and Kommst_Senden rely on this when they treat leaves as Meldungen.
            if (tView.Nodes["KommSt1"].Nodes.Count == 0)
                tView.Nodes.RemoveByKey("KommSt1");

            if (tView.Nodes["KommSt2"].Nodes.Count == 0)
                tView.Nodes.RemoveByKey("KommSt2");

            tView.ExpandAll();
            // Selects the first Meldung under the first remaining root, which raises AfterSelect
            // and loads it into the detail area.
            tView.SelectedNode = tView.Nodes[0].FirstNode;

            // Composes the tax representative block, starting with the name line. With a Zusatz,
            // that follows on its own line, then [Land-]PLZ Ort and ", Strasse"; without one, the
            // street gets its own line before [Land-]PLZ Ort. A "Tel:" line always ends the block.
            // For Land "X", PLZ "P" and Ort "O" the place line reads "X-P O".
            txtVertretung.Text = _KommSt.AktHersteller.Name + Environment.NewLine;
            if (!_KommSt.AktHersteller.Zusatz.IsNullOrEmpty())
            {
                txtVertretung.Text += _KommSt.AktHersteller.Zusatz + Environment.NewLine;
                if (!_KommSt.AktHersteller.Land.IsNullOrEmpty()) txtVertretung.Text += _KommSt.AktHersteller.Land + "-";
                txtVertretung.Text += _KommSt.AktHersteller.PLZ + " " + _KommSt.AktHersteller.Ort;
                if (!_KommSt.AktHersteller.Strasse.IsNullOrEmpty()) txtVertretung.Text += ", " + _KommSt.AktHersteller.Strasse;
            }
            else
            {
                if (!_KommSt.AktHersteller.Strasse.IsNullOrEmpty()) txtVertretung.Text += _KommSt.AktHersteller.Strasse + Environment.NewLine;
                if (!_KommSt.AktHersteller.Land.IsNullOrEmpty()) txtVertretung.Text += _KommSt.AktHersteller.Land + "-";
                txtVertretung.Text += _KommSt.AktHersteller.PLZ + " " + _KommSt.AktHersteller.Ort;
            }
            txtVertretung.Text += Environment.NewLine + "Tel: " + _KommSt.AktHersteller.Telefon;

            // Set while the guard is on, so editDatum_ValueChanged does not write the same date
            // back.
            editDatum.Value = _KommSt.Erstellungsdatum;

            _Daten_anzeigen = false;
            // Moves the date picker from the form into the Hersteller toolbar as a right-aligned
            // hosted item. The "Datum:" label is added after it so that, with right alignment, it
            // sits to the left of the date.
            ToolStripControlHost Host = new ToolStripControlHost(editDatum);
            Host.Alignment = ToolStripItemAlignment.Right;
            TBarHersteller.Items.Add(Host);
            ToolStripLabel tslbl = new ToolStripLabel("Datum:");
            tslbl.Alignment = ToolStripItemAlignment.Right;
            TBarHersteller.Items.Add(tslbl);

            // The automatic run is attached only for template runs; otherwise the form just waits
            // for the user.
            if (_KommSt.bArbeitsSchablone_aktiv)
                this.Shown += new EventHandler(frmKommst_Shown);

            // Blocks until the form is closed, either by the user or by an action handler.
            this.ShowDialog();

            return bOK;
        }

        /// <summary>
        /// After the form appears in a template run, and unless the default is only to display, a
        /// countdown window is raised through _KommSt. On OK the configured action runs with
        /// bAutoRun set. The form closes itself only when bFehler is false, so after an error it
        /// stays open for the user.
        /// </summary>
        private void frmKommst_Shown(object sender, EventArgs e)
        {
            if (_KommSt.DefaultAuswahl != ENUM_KommSt_DefaultAuswahl.eAnzeigen
                && _KommSt.RaiseFormFenster_Countdown_anzeigen() == DialogResult.OK)
            {
                bAutoRun = true;
                switch (_KommSt.DefaultAuswahl)
                {
                    case ENUM_KommSt_DefaultAuswahl.eWebService:
                        pbSenden_Click(null, null);
                        break;
                    case ENUM_KommSt_DefaultAuswahl.eFinanzOnline:
                        cmdFinanzOnline_Click(null, null);
                        break;
                    case ENUM_KommSt_DefaultAuswahl.eSpeichern:
                        cmdSpeichern_Click(null, null);
                        break;
                    // A null sender sets neither the all flag nor the selection flag in
                    // pbDrucken_Click, so each checked Meldung is output once; eDruckenAlle passes
                    // the menu item to get one form per municipality.
                    case ENUM_KommSt_DefaultAuswahl.eDrucken:
                        pbDrucken_Click(null, null);
                        break;
                    case ENUM_KommSt_DefaultAuswahl.eDruckenAlle:
                        pbDrucken_Click(pbDruckenAlle, null);
                        break;
                }
                this.bAutoRun = false;
                if (!_KommSt.bFehler)
                    this.Close();
            }
        }
        #endregion

        #region "Event"
        /// <summary>
        /// While Anzeigen binds the list, the binding's selection change is ignored unless the
        /// current Hersteller has no name, so an existing AktHersteller is not replaced by the
        /// first list entry. After loading, every user choice becomes AktHersteller.
        /// </summary>
        private void ComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            if (!_Daten_anzeigen || _KommSt.AktHersteller.Name.IsNullOrEmpty())
                _KommSt.AktHersteller = (clsHersteller)ComboHersteller.SelectedItem;
        }

        /// <summary>
        /// Checking a node by mouse or keyboard copies its state to its direct children. Changes
        /// made in code arrive with TreeViewAction.Unknown and are ignored, and the guard also
        /// blocks re-entry while the children are updated.
        /// </summary>
        private void tView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (!_Daten_anzeigen && e.Action != TreeViewAction.Unknown)
            {
                bool bChecked = e.Node.Checked;
                _Daten_anzeigen = true;
                foreach (var item in e.Node.Nodes)
                {
                    ((TreeNode)item).Checked = bChecked;
                }
                _Daten_anzeigen = false;
            }
        }

        /// <summary>
        /// Sets the check state on every descendant, depth first, recursing into each node that has
        /// children.
        /// </summary>
        private void CheckAllChildNodes(TreeNode treeNode, bool nodeChecked)
        {
            foreach (TreeNode node in treeNode.Nodes)
            {
                node.Checked = nodeChecked;
                if (node.Nodes.Count > 0)
                {
                    this.CheckAllChildNodes(node, nodeChecked);
                }
            }
        }

       /// <summary>
       /// Loads the Meldung for the selected node; selecting a root shows its first child. Title,
       /// legal reference position, period, tax office number, tax number, group header and grid
       /// data source are replaced under the guard, then the first grid row is selected.
       /// </summary>
       private void tView_AfterSelect(object sender, TreeViewEventArgs e)
       {
           _Daten_anzeigen = true;
           TreeNode tNode = e.Node;

           if (tNode.Name == "KommSt1" || e.Node.Name == "KommSt2") tNode = tNode.FirstNode;

           dRow = _KommSt.Meldungen[tNode.Name];
           
           lblKommSt.Text = (dRow.bKommSt2 ? _lblKommSt2 : (_lblKommSt1 + " " + dRow.Jahr.ToString()));

           // Places the legal reference 2 pixels below the title and sizes the header so its
           // bottom margin equals the title's top offset. With the title at top 8 and 20 high, the
           // reference goes to 30, and with a 16-pixel reference the header becomes 30 + 16 + 8 =
           // 54.
           lblKommSt_gem.Location = new Point(lblKommSt_gem.Location.X, lblKommSt.Location.Y + lblKommSt.Size.Height + 2);
           // The closure month box is shown and filled only for closure returns.
           frMonat.Visible = dRow.bKommSt2;
           if (dRow.bKommSt2)
           {
               txtZeitraum.Text = dRow.Zeitraum;
           }
           panKopf.Height = lblKommSt_gem.Top + lblKommSt_gem.Height + lblKommSt.Top;

           // Shown with two digits, so a number that converts to 7 appears as "07", matching the
           // two-digit mask.
           nuFinanzamtNr.Text = dRow.FinanzamtNummer.toLong().ToString("00");
           txtSteuerNummer.Text = dRow.SteuerNummer;

           // Requires the grid layout to have at least one group; its prefix switches between the
           // all-municipalities and the single-municipality wording.
           JGrid.RootTable.Groups[0].GroupPrefix = (dRow.bKommSt2 ? _grHKommSt2 : _grHKommSt1);
           JGrid.DataSource = dRow.lGemeinden;
           // The guard is cleared before moving to row 0 so the selection handler fills the text
           // boxes. The explicit call afterwards refreshes them even if the move raises no
           // SelectionChanged event.
           _Daten_anzeigen = false;
           JGrid.MoveToRowIndex(0);
           JGrid_SelectionChanged(null, null);
       }

        /// <summary>
        /// Splits the "MM-JJJJ" masked text: the first two characters become dRow.Monat and the
        /// last four dRow.Jahr, so a text starting with "07-" sets Monat to 7.
        /// </summary>
        private void txtZeitraum_TextChanged(object sender, EventArgs e)
        {
            if (!_Daten_anzeigen)
            {
                dRow.Monat = txtZeitraum.Text.Left(2).toInt();
                dRow.Jahr = txtZeitraum.Text.Right(4).toInt();
            }
        }

        private void nuFinanzamtNr_TextChanged(object sender, EventArgs e)
        {
            if (!_Daten_anzeigen)
            {
                dRow.FinanzamtNummer = nuFinanzamtNr.Text;
            } 
        }

        private void txtSteuerNummer_TextChanged(object sender, EventArgs e)
        {
            if (!_Daten_anzeigen)
            {
                dRow.SteuerNummer = txtSteuerNummer.Text;
            }
        }

        /// <summary>
        /// The representative text box can be edited only while the check box is set, and Drucken
        /// prints its text only in that case.
        /// </summary>
        private void cbVertretung_CheckedChanged(object sender, EventArgs e)
        {
            txtVertretung.Enabled = cbVertretung.Checked;
        }

        /// <summary>
        /// The creation date belongs to the whole return set rather than to one Meldung, and it is
        /// printed as the form date.
        /// </summary>
        private void editDatum_ValueChanged(object sender, EventArgs e)
        {
            if (!_Daten_anzeigen)
            {
                _KommSt.Erstellungsdatum = editDatum.Value;
            }
        }

        /// <summary>
        /// Copies an edited municipality text box into the matching cell of the current grid row.
        /// The guard stops the text boxes from being refilled by grid events this write triggers.
        /// </summary>
        private void Gemeinde_TextChanged(object sender, EventArgs e)
        {
            if (!_Daten_anzeigen)
            {
                _Daten_anzeigen = true;

                if (sender == txtKennZiffer)
                {
                    JGrid.CurrentRow.Cells["Gemeindekennziffer"].Value= ((MaskedTextBox)sender).Text;
                }
                else if (sender == txtGemeinde)
                {
                    JGrid.CurrentRow.Cells["Gemeinde"].Value = ((TextBox)sender).Text;
                }
                else if (sender == txtStraße)
                {
                    JGrid.CurrentRow.Cells["Straße"].Value = ((TextBox)sender).Text;
                }
                else if (sender == txtPLZ)
                {
                    JGrid.CurrentRow.Cells["PLZ"].Value = ((MaskedTextBox)sender).Text;
                }
                else if (sender == txtOrt)
                {
                    JGrid.CurrentRow.Cells["Ort"].Value = ((TextBox)sender).Text;
                }

                // Only an existing record is committed at once. A row in add mode stays pending
                // until cmdGemeinde_Click commits it and JGrid_AddingRecord checks it.
                if (JGrid.CurrentRow.RowType == Janus.Windows.GridEX.RowType.Record)
                    JGrid.UpdateData();

                _Daten_anzeigen = false;
            }

        }
        
        /// <summary>
        /// Fills the five municipality text boxes from the current grid row and keeps AktGemeinde
        /// in step. When no record or new-record row is current, it clears and disables the boxes
        /// and resets AktGemeinde to Empty.
        /// </summary>
        private void JGrid_SelectionChanged(object sender, EventArgs e)
        {
            if (!_Daten_anzeigen)
            {
                _Daten_anzeigen = true;
                if (JGrid.CurrentRow != null && (JGrid.CurrentRow.RowType == Janus.Windows.GridEX.RowType.Record || JGrid.CurrentRow.RowType == Janus.Windows.GridEX.RowType.NewRecord))
                {
                    // A fresh new-record row (Row < 0) gets a new Guid right away, so it has an ID
                    // before it is stored; JGrid_AddingRecord copies that ID into the new entry.
                    if (JGrid.CurrentRow.Cells["GemeindeID"].Value.IsNullOrEmpty() && JGrid.Row < 0)
                        JGrid.CurrentRow.Cells["GemeindeID"].Value = Guid.NewGuid();

                    AktGemeinde = new Guid(JGrid.CurrentRow.Cells["GemeindeID"].Value.ToString());
                    
                    txtKennZiffer.Enabled = true;
                    txtKennZiffer.Text = Convert.ToString(JGrid.CurrentRow.Cells["GemeindeKennziffer"].Value);
                    txtGemeinde.Enabled = true;
                    txtGemeinde.Text = Convert.ToString(JGrid.CurrentRow.Cells["Gemeinde"].Value);
                    txtStraße.Enabled = true;
                    txtStraße.Text = Convert.ToString(JGrid.CurrentRow.Cells["Straße"].Value);
                    txtPLZ.Enabled = true;
                    txtPLZ.Text = Convert.ToString(JGrid.CurrentRow.Cells["PLZ"].Value);
                    txtOrt.Enabled = true;
                    txtOrt.Text = Convert.ToString(JGrid.CurrentRow.Cells["Ort"].Value);
                }
                else
                {
                    AktGemeinde = Guid.Empty;
                    txtKennZiffer.Enabled = false;
                    txtKennZiffer.Text = string.Empty;
                    txtGemeinde.Enabled = false;
                    txtGemeinde.Text = string.Empty;
                    txtStraße.Enabled = false;
                    txtStraße.Text = string.Empty;
                    txtPLZ.Enabled = false;
                    txtPLZ.Text = string.Empty;
                    txtOrt.Enabled = false;
                    txtOrt.Text = string.Empty;
                }
                _Daten_anzeigen = false;
            }

        }

        /// <summary>
        /// Reacts to edits made directly in the grid. A new Bemessungsgrundlage recomputes the
        /// Steuer cell through Prozentrechnung2 with 3, and the address columns are mirrored into
        /// their text boxes.
        /// </summary>
        private void JGrid_UpdatingCell(object sender, Janus.Windows.GridEX.UpdatingCellEventArgs e)
        {
            if (!_Daten_anzeigen)
            {
                if (e.Column.Key == "Bemessungsgrundlage")
                {
                    JGrid.CurrentRow.Cells["Steuer"].Value = e.Value.toDec().Prozentrechnung2(3M);
                }
                else if (e.Column.Key == "Gemeindekennziffer")
                {
                    txtKennZiffer.Text = e.Value.ToString();
                }
                else if (e.Column.Key == "Gemeinde")
                {
                    txtGemeinde.Text = e.Value.ToString();
                }
                else if (e.Column.Key == "Straße")
                {
                    txtStraße.Text = e.Value.ToString();
                }
                else if (e.Column.Key == "PLZ")
                {
                    txtPLZ.Text = e.Value.ToString();
                }
                else if (e.Column.Key == "Ort")
                {
                    txtOrt.Text = e.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation before the grid deletes. With one selected row the question names
        /// its code and municipality; otherwise it gives the count. Any answer other than Yes
        /// cancels the delete.
        /// </summary>
        private void JGrid_DeletingRecords(object sender, CancelEventArgs e)
        {
            string Frage = "";
            if (JGrid.SelectedItems.Count == 1)
            {
                Janus.Windows.GridEX.GridEXRow drS = JGrid.SelectedItems[0].GetRow();
                Frage = "Soll die Gemeinde \"" + drS.Cells["Gemeindekennziffer"].Value.ToString() + " " + drS.Cells["Gemeinde"].Value.ToString() + "\" aus der Liste gelöscht werden?";
            }
            else Frage = "Sollen die ausgewählten " + JGrid.SelectedItems.Count.ToString() + " Gemeinden aus der Liste gelöscht werden?";
            if (MsgBox.Frage_anzeigen(Frage) != DialogResult.Yes) e.Cancel = true;
        }

        /// <summary>
        /// Two-step add. The first click switches the grid to add mode, relabels the buttons to
        /// Speichern and Abbrechen and moves to the new-record row. The second click commits the
        /// row with UpdateData, after which JGrid_AddingRecord checks it, stores it and restores
        /// the labels.
        /// </summary>
        private void cmdGemeinde_Click(object sender, EventArgs e)
        {
            if (JGrid.AllowAddNew == Janus.Windows.GridEX.InheritableBoolean.False)
            {
                cmdGemeinde.Text = "&Speichern";
                cmdLöschen.Text = "&Abbrechen";
                JGrid.AllowAddNew = Janus.Windows.GridEX.InheritableBoolean.True;
                JGrid.MoveToNewRecord();
            }
            else
            {
                JGrid.UpdateData();
            }
        }

        /// <summary>
        /// Outside add mode this deletes the selected rows, which JGrid_DeletingRecords confirms.
        /// In add mode it acts as Abbrechen: labels are restored, the pending edit is dropped by
        /// clearing DataChanged under the guard, adding is switched off and the first row, if any,
        /// is selected.
        /// </summary>
        private void cmdLöschen_Click(object sender, EventArgs e)
        {
            if (JGrid.AllowAddNew == Janus.Windows.GridEX.InheritableBoolean.False) JGrid.Delete();
            else
            {
                cmdGemeinde.Text = "Gemeinde &neu";
                cmdLöschen.Text = "&löschen";
                _Daten_anzeigen = true;
                JGrid.DataChanged = false;
                _Daten_anzeigen = false;
                JGrid.AllowAddNew = Janus.Windows.GridEX.InheritableBoolean.False;
                if (JGrid.RowCount > 0)
                    JGrid.MoveToRowIndex(0);
            }
        }

        private void pbHilfe_Click(object sender, EventArgs e)
        {
            Hilfe.PDFHilfe_anzeigen("DFUE-KommSt-Vorgangsweise");
        }

        /// <summary>
        /// Builds one PDF from the checked Meldungen and prints, previews or exports it. The sender
        /// sets the three output flags. Template runs with a print default take their own path and
        /// return early.
        /// </summary>
        private void pbDrucken_Click(object sender, EventArgs e)
        {
            // Commits pending grid edits so the printed values match what is on screen.
            JGrid.UpdateData();
            var PDF = new clsPDF();

            bAlleDrucken = sender == pbDruckenAlle || sender == pbExportAlle;
            bAuswahlDrucken = sender == pbDruckenAuswahl || sender == pbExportAuswahl;

            bExport = sender == pbExportAlle || sender == pbExportAuswahl || sender == pbExportEins;

            // Template path. With a PDF target name, each file in dicDateien gets only the
            // Meldungen whose ASExportDatei matches it; otherwise all checked Meldungen go into
            // one PDF saved under an empty name, which is then printed or previewed.
            if (_KommSt.bArbeitsSchablone_aktiv && (_KommSt.DefaultAuswahl == ENUM_KommSt_DefaultAuswahl.eDrucken
                    || _KommSt.DefaultAuswahl == ENUM_KommSt_DefaultAuswahl.eDruckenAlle))
            {
                if (_KommSt.DateiNameGesetzt.ToLower().EndsWith("pdf"))
                {
                    bool bStarten = false;
                    foreach (var da in _KommSt.dicDateien)
                    {
                        foreach (TreeNode tn in tView.Nodes)
                        {
                            Node_drucken(PDF, tn, da);
                        }
                        // Datei_prüfen must pass before the file is saved; if either step fails,
                        // bFehler is set, which keeps the form open after an automatic run.
                        if (_KommSt.Datei_prüfen(da) && PDF.Speichern(da))
                        {
                            // In eDrucken mode only the plain run (neither flag set) counts as
                            // success; in eDruckenAlle mode only the all run does. Success sets
                            // bOK, reports the file with the Mandant_Nr of the first selected
                            // Meldung and shows the PDF unless running automatically.
                            if (!bAlleDrucken && !bAuswahlDrucken && _KommSt.DefaultAuswahl == ENUM_KommSt_DefaultAuswahl.eDrucken)
                            {
                                bOK = true;
                                bStarten = true;
                                _KommSt.RaiseDateiErstellt(da, _KommSt.Meldungen.Ausgewählte.FirstOrDefault().Mandant_Nr);
                                if (!bAutoRun)
                                {
                                    if (PDFExternStarten()) PDF.PDF_extern_anzeigen();
                                    else PDF.PDF_anzeigen();
                                }
                            }
                            else if (bAlleDrucken && _KommSt.DefaultAuswahl == ENUM_KommSt_DefaultAuswahl.eDruckenAlle)
                            {
                                bOK = true;
                                bStarten = true;
                                _KommSt.RaiseDateiErstellt(da, _KommSt.Meldungen.Ausgewählte.FirstOrDefault().Mandant_Nr);
                                if (!bAutoRun)
                                {
                                    if (PDFExternStarten()) PDF.PDF_extern_anzeigen();
                                    else PDF.PDF_anzeigen();
                                }
                            }
                            else
                            {
                                if (PDFExternStarten()) PDF.PDF_extern_anzeigen();
                                else PDF.PDF_anzeigen();
                            }
                        }
                        else _KommSt.bFehler = true;                        
                    }
                    // Mailing is raised once, after all files, and only when at least one file
                    // counted as a success.
                    if (bStarten)
                    {
                        _KommSt.RaiseDateienMailen();
                        if (!bAutoRun) this.Close();
                    }
                }
                else
                {
                    foreach (TreeNode tn in tView.Nodes)
                    {
                        Node_drucken(PDF, tn);
                    }
                    if (PDF.Speichern(""))
                    {
                        bOK = true;
                        // bVorschau decides between sending the PDF to the printer and showing a
                        // preview.
                        if (!_KommSt.bVorschau) PDF.Drucken();
                        else
                        {
                            if (PDFExternStarten()) PDF.PDF_extern_anzeigen();
                            else PDF.PDF_anzeigen();
                        }
                        if (!bAutoRun) this.Close();
                    }
                    else _KommSt.bFehler = true;
                }
                return;
            }
            // Interactive path: the selection item prints only the shown Meldung, and every other
            // sender walks the whole tree, printing the checked leaves.
            if (bAuswahlDrucken)
            {
                Drucken(PDF, dRow);
            }
            else
            {
                foreach (TreeNode tn in tView.Nodes)
                {
                    Node_drucken(PDF, tn);
                }
            }
            if (bExport)
            {
                // For export, the user picks a file name. An existing file is deleted only after
                // the user confirms overwriting; Cancel in that prompt skips saving.
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "PDF|*.pdf";
                sfd.Title = "PDF-Export";
                sfd.FileName = "Kommunalsteuererklärung.pdf";

                if (sfd.ShowDialog() != DialogResult.Cancel)
                {
                    bool bDruck = true;

                    if (File.Exists(sfd.FileName))
                    {
                        if (MessageBox.Show("Die Datei " + sfd.FileName + " existiert bereits. Möchten Sie die Datei überschreiben?", cProjekt.Bezeichnung, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                        {
                            bDruck = false;
                        }
                        else File.Delete(sfd.FileName);
                    }
                    else
                        bDruck = true;

                    if (bDruck && PDF.Speichern(sfd.FileName))
                    {
                        if (PDFExternStarten()) PDF.PDF_extern_anzeigen();
                        else PDF.PDF_anzeigen();
                    }
                }
            }
            else
            {
                // Without export, the PDF is saved under an empty name and then shown.
                if (PDF.Speichern(""))
                {
                    if (PDFExternStarten()) PDF.PDF_extern_anzeigen();
                    else PDF.PDF_anzeigen();
                }
            }
        }

        /// <summary>
        /// Creates the COM class registered under the given ProgID through late binding, calls its
        /// public instance method KennwortVergabe_anzeigen without arguments and returns the result
        /// as a string.
        /// </summary>
        private string KennwortVergabe_anzeigen()
        {
            Type oType = Type.GetTypeFromProgID("SMSRAnonymisieren.clsAnonymisieren");
            object oObject = Activator.CreateInstance(oType);
            return oType.InvokeMember("KennwortVergabe_anzeigen", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                      null, oObject, null).ToString();
        }

        /// <summary>
        /// The same late-bound call for KennwortEingabe_anzeigen, passing pKennwort as the only
        /// argument.
        /// </summary>
        private string KennwortEingabe_anzeigen(string pKennwort= "")
        {
            Type oType = Type.GetTypeFromProgID("SMSRAnonymisieren.clsAnonymisieren");
            object oObject = Activator.CreateInstance(oType);
            return oType.InvokeMember("KennwortEingabe_anzeigen", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                      null, oObject, new object[] { pKennwort }).ToString();
        }

        /// <summary>
        /// Walks the tree depth first. A leaf's Meldung gets bAusgewählt = true and is printed only
        /// when the leaf is checked and, if pDatei is given, its ASExportDatei equals pDatei; in
        /// every other case it is marked not selected.
        /// </summary>
        private void Node_drucken(clsPDF PDF, TreeNode tn, string pDatei = "")
        {
            if (tn.Nodes.Count > 0)
            {
                foreach (TreeNode tc in tn.Nodes)
                {
                    Node_drucken(PDF, tc, pDatei);
                }
            }
            else
            {
                if (!tn.Checked)
                {
                    _KommSt.Meldungen[tn.Name].bAusgewählt = false;
                    return;
                }
                else if (!pDatei.IsNullOrEmpty() && _KommSt.Meldungen[tn.Name].ASExportDatei != pDatei)
                {
                    _KommSt.Meldungen[tn.Name].bAusgewählt = false;
                    return;
                }
                _KommSt.Meldungen[tn.Name].bAusgewählt = true;
                Drucken(PDF, _KommSt.Meldungen[tn.Name]);
            }
        }

        /// <summary>
        /// Adds the pages for one Meldung to the PDF. A closure (bKommSt2) uses the KommSt2
        /// template with the first municipality only. A yearly return uses KommSt1, one form per
        /// municipality chosen by bAlleDrucken and bAuswahlDrucken, plus KommSt1a attachment pages
        /// when there are more municipalities than the form holds.
        /// </summary>
        private void Drucken(clsPDF PDF, clsKommSt_Meldung DRow)
        {
            if (DRow.bKommSt2)
            {
                
                // The company block joins name, Zusatz, street and "Land-PLZ Ort" with carriage
                // returns. The tax number is split after three characters, so "1234567" gives
                // "123" and "4567", while three characters or fewer stay whole in the first part.
                // Monat is printed with two digits, so 7 becomes "07-" followed by the year.
                var feld = new clsKommSt_PDF.KommSt2()
                {
                    Unternehmen = DRow.Mandant_Name + "\r" + DRow.Mandant_Zusatz + "\r" + DRow.Mandant_Strasse + "\r" + DRow.Mandant_Land + "-" + DRow.Mandant_PLZ + " " + DRow.Mandant_Ort,
                    FinanzamtsNr = DRow.FinanzamtNummer,
                    Steuernummer_1 =DRow.SteuerNummer.Length > 3 ? DRow.SteuerNummer.Substring(0, 3):DRow.SteuerNummer,
                    Steuernummer_2 =DRow.SteuerNummer.Length > 3 ? DRow.SteuerNummer.Substring(3):"",
                    Gemeinde_mit_Anschrift=  DRow.lGemeinden[0].Gemeinde + "\r" + DRow.lGemeinden[0].Straße + "\r" + DRow.lGemeinden[0].PLZ + " " + DRow.lGemeinden[0].Ort,
                    Monat = DRow.Monat.ToString("00") + "-" + DRow.Jahr.ToString(),
                    Gemeindekennziffer = DRow.lGemeinden[0].GemeindeKennziffer.ToString(),
                    Postleitzahl =DRow.lGemeinden[0].PLZ,
                    Gemeinde = DRow.lGemeinden[0].Gemeinde,
                    Bemessungsgrundlage = DRow.lGemeinden[0].Bemessungsgrundlage,
                    Kommunalsteuer = DRow.lGemeinden[0].Steuer
                };
                if (cbVertretung.Checked) feld.Steuerliche_Vertretung = txtVertretung.Text;
                feld.Datum = _KommSt.Erstellungsdatum;
                // The template is read from the embedded resource named after this form's
                // namespace plus ".PDF.KommSt2.pdf".
                PDF.PDF_einfügen(this.GetType().Assembly, this.GetType().Namespace + ".PDF.KommSt2.pdf", feld);
            }
            else
            {
                // Without the all flag exactly one municipality is printed. It is the selected one
                // (AktGemeinde) for the selection run; otherwise, or if that ID is not found, it
                // is the first in the list.
                KommSt_Meldung_Gemeinde_Collection lGemeinden = new KommSt_Meldung_Gemeinde_Collection();
                if (!bAlleDrucken)
                {
                    clsKommSt_Meldung_Gemeinde gDr = null;
                    if (bAuswahlDrucken)
                        gDr = DRow.lGemeinden[AktGemeinde];
                    if (gDr == null) gDr = DRow.lGemeinden[0];
                    lGemeinden.Add(gDr);
                }
                // Each printed municipality becomes the main entry of its own form. The totals
                // start with its own base and tax, and the other municipalities of the Meldung
                // fill the list below.
                foreach (var g in bAlleDrucken ? DRow.lGemeinden : lGemeinden)
                {
                    var feld = new clsKommSt_PDF.KommSt1
                        {
                            Unternehmen =DRow.Mandant_Name + "\r" + DRow.Mandant_Zusatz + "\r" + DRow.Mandant_Strasse + "\r" + DRow.Mandant_Land + "-" + DRow.Mandant_PLZ + " " + DRow.Mandant_Ort,
                            FinanzamtsNr=DRow.FinanzamtNummer,
                            Steuernummer_1 =DRow.SteuerNummer.Length > 3 ? DRow.SteuerNummer.Substring(0, 3):DRow.SteuerNummer,
                            Steuernummer_2 =DRow.SteuerNummer.Length > 3 ? DRow.SteuerNummer.Substring(3):"",
                            Gemeinde_mit_Anschrift= g.Gemeinde + "\r" + g.Straße + "\r" + g.PLZ + " " + g.Ort,
                            Kalenderjahr = DRow.Jahr,
                            Gemeindekennziffer =g.GemeindeKennziffer.ToString(),
                            Gemeinde = g.Gemeinde,
                            Postleitzahl =g.PLZ,
                            Bemessungsgrundlage = g.Bemessungsgrundlage,
                            Kommunalsteuer = g.Steuer,
                            Beilagenanzahl=0, 
                            Summe_Bemessungsgrundlage = g.Bemessungsgrundlage,
                            Summe_Kommunalsteuer = g.Steuer
                        };

                    var feldA = new clsKommSt_PDF.KommSt1a();
                    int zaehler = 0;

                    List <clsKommSt_PDF.KommSt1a> pdfA = new List<clsKommSt_PDF.KommSt1a>();
                    
                    // i counts the other municipalities. Numbers 1 to 7 go into the form fields
                    // ending "_1" to "_7" and are added to the form totals; from the 8th on,
                    // entries go to attachment sheets.
                    int i = 0;
                    foreach (var gl in DRow.lGemeinden)
                    {
                        if (!gl.GemeindeID.Equals(g.GemeindeID))
                        {
                            i++;
                            if (i < 8)
                            {
                                feld.Feld("Gemeindekennziffer_" + i.ToString()).Value = gl.GemeindeKennziffer;
                                feld.Feld("Postleitzahl_" + i.ToString()).Value = gl.PLZ;
                                feld.Feld("Gemeinde_" + i.ToString()).Value = gl.Gemeinde;
                                feld.Feld("Bemessungsgrundlage_" + i.ToString()).Value = gl.Bemessungsgrundlage;
                                feld.Feld("Kommunalsteuer_" + i.ToString()).Value = gl.Steuer;
                                feld.Summe_Bemessungsgrundlage = feld.Summe_Bemessungsgrundlage + gl.Bemessungsgrundlage;
                                feld.Summe_Kommunalsteuer = feld.Summe_Kommunalsteuer + gl.Steuer;
                            }
                            else
                            {
                                // A new attachment sheet starts at the 8th other municipality and
                                // whenever the current sheet holds 23 entries. Sheet one holds
                                // others 8 to 30 in fields "_01" to "_23", and the next sheet
                                // starts at 31. Each sheet raises Beilagenanzahl and gets Blatt =
                                // Beilagenanzahl + 1, so the first attachment is Blatt 2.
                                if (i == 8 || zaehler == 23)
                                {
                                    
                                    zaehler = 0;
                                    feld.Beilagenanzahl++;
                                    feldA = new clsKommSt_PDF.KommSt1a();
                                    feldA.FinanzamtsNr = DRow.FinanzamtNummer;
                                    feldA.Steuernummer_1 = DRow.SteuerNummer.Length > 3 ? DRow.SteuerNummer.Substring(0, 3) : DRow.SteuerNummer;
                                    feldA.Steuernummer_2 = DRow.SteuerNummer.Length > 3 ? DRow.SteuerNummer.Substring(3) : "";
                                    feldA.Blatt = feld.Beilagenanzahl +1;

                                    // Attachment totals carry forward: the first sheet starts from
                                    // the form totals (main municipality plus the first seven
                                    // others), and later sheets start from the previous sheet's
                                    // totals, each adding its own rows. With ten municipalities,
                                    // the form lists seven others, one sheet lists the last two,
                                    // and Beilagenanzahl is 1.
                                    if (pdfA.Count > 0)
                                    {
                                        feldA.Summe_Bemessungsgrundlage = pdfA.Last().Summe_Bemessungsgrundlage;
                                        feldA.Summe_Kommunalsteuer = pdfA.Last().Summe_Kommunalsteuer;
                                    }
                                    else
                                    {
                                        feldA.Summe_Bemessungsgrundlage = feld.Summe_Bemessungsgrundlage;
                                        feldA.Summe_Kommunalsteuer = feld.Summe_Kommunalsteuer;
                                    }
                                    pdfA.Add(feldA);
                                }
                                zaehler++;
                                feldA.Feld("Gemeindekennziffer_" + zaehler.ToString("00")).Value = gl.GemeindeKennziffer;
                                feldA.Feld("Postleitzahl_" + zaehler.ToString("00")).Value = gl.PLZ;
                                feldA.Feld("Gemeinde_" + zaehler.ToString("00")).Value = gl.Gemeinde;
                                feldA.Feld("Bemessungsgrundlage_" + zaehler.ToString("00")).Value = gl.Bemessungsgrundlage;
                                feldA.Feld("Kommunalsteuer_" + zaehler.ToString("00")).Value = gl.Steuer;
                                feldA.Summe_Bemessungsgrundlage = feldA.Summe_Bemessungsgrundlage + gl.Bemessungsgrundlage;
                                feldA.Summe_Kommunalsteuer = feldA.Summe_Kommunalsteuer + gl.Steuer;
                            }
                        }
                    }

                    if (cbVertretung.Checked)
                        feld.Steuerliche_Vertretung = txtVertretung.Text;

                    feld.Datum = _KommSt.Erstellungsdatum;
                    // The main form is added before its attachments, so the pages follow in that
                    // order.
                    PDF.PDF_einfügen(this.GetType().Assembly, this.GetType().Namespace + ".PDF.KommSt1.pdf", feld);

                    foreach (var aFeld in pdfA)
                    {
                        PDF.PDF_einfügen(this.GetType().Assembly, this.GetType().Namespace + ".PDF.KommSt1a.pdf", aFeld);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the return as XML. With an XML target name, each file in dicDateien receives the
        /// Meldungen matching it; otherwise all checked Meldungen are saved by XML_speichern
        /// without a name.
        /// </summary>
        private void cmdSpeichern_Click(object sender, EventArgs e)
        {
            JGrid.UpdateData();

            if (_KommSt.DateiNameGesetzt.ToLower().EndsWith("xml"))
            {
                bool bStarten = false;
                foreach (var da in _KommSt.dicDateien)
                {
                    foreach (TreeNode tn in tView.Nodes)
                    {
                        Kommst_Senden(tn,da);
                    }
                    string sDR1, sWA1;
                    // XML_prüfen returns errors and warnings. The message lists warnings first and
                    // errors second, each under its heading, and is shown only when one of them
                    // has text; in a template run it goes through RaiseVB6MsgBox instead of a
                    // message box.
                    if (!_KommSt.XML_prüfen(out sDR1, out sWA1))
                    {
                        _KommSt.bFehler = true;
                        if (!sWA1.IsNullOrEmpty())
                        {
                            sWA1 = "Warnungen:" + Environment.NewLine + sWA1;
                            if (!sDR1.IsNullOrEmpty())
                                sWA1 = sWA1 + Environment.NewLine + Environment.NewLine + "Fehler:" + Environment.NewLine + sDR1;
                        }
                        else if (!sDR1.IsNullOrEmpty())
                            sWA1 = "Fehler:" + Environment.NewLine + sDR1;
                        if (!sWA1.IsNullOrEmpty())
                        {
                            if (_KommSt.bArbeitsSchablone_aktiv) _KommSt.RaiseVB6MsgBox(sWA1, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                            else MessageBox.Show(sWA1, cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    else
                    {
                        if (_KommSt.XML_speichern(da))
                        {
                            // A saved file counts as success only when saving is the configured
                            // default; only then are files mailed and the form closed.
                            if (_KommSt.DefaultAuswahl == ENUM_KommSt_DefaultAuswahl.eSpeichern)
                            {
                                bOK = true;
                                bStarten = true;
                            }
                        }
                        else _KommSt.bFehler = true;
                    }
                }
                if (_KommSt.bArbeitsSchablone_aktiv && bStarten)
                {
                    _KommSt.RaiseDateienMailen();
                    if (!bAutoRun) this.Close();
                }
            }
            else
            {
                foreach (TreeNode tn in tView.Nodes)
                {
                    Kommst_Senden(tn);
                }

                string sDR2, sWA2;
                if (!_KommSt.XML_prüfen(out sDR2, out sWA2))
                {
                    if (!sWA2.IsNullOrEmpty())
                    {
                        sWA2 = "Warnungen:" + Environment.NewLine + sWA2;
                        if (!sDR2.IsNullOrEmpty())
                            sWA2 = sWA2 + Environment.NewLine + Environment.NewLine + "Fehler:" + Environment.NewLine + sDR2;
                    }
                    else if (!sDR2.IsNullOrEmpty())
                        sWA2 = "Fehler:" + Environment.NewLine + sDR2;
                    if (!sWA2.IsNullOrEmpty())
                    {
                        if (_KommSt.bArbeitsSchablone_aktiv) _KommSt.RaiseVB6MsgBox(sWA2, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                        else MessageBox.Show(sWA2, cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                else
                    _KommSt.XML_speichern();
                
            }
        }

       
    

    /// <summary>
    /// Sends the return through the web service. Windows versions before Vista are refused with a
    /// hint to save the XML and upload it manually. The per-file and single-file paths follow
    /// cmdSpeichern_Click but call XML_senden, and any file sent counts as a success.
    /// </summary>
    private void pbSenden_Click(object sender, EventArgs e)
        {
            JGrid.UpdateData();

            if (!FrameWork.SystemInfos.OSVersionInfo.IsWindowsVistaOrGreater)
            {
                MessageBox.Show("Das Web-Service von FinanzONLINE ist mit Ihrem Betriebsystem nicht kompatibel." + Environment.NewLine
                    + "Es benötigt mindestens Windows VISTA!" + Environment.NewLine + Environment.NewLine
                    + "Speichen Sie die XML-Datei und laden Sie diese manuell über \"https://finanzonline.bmf.gv.at/fon/\" hoch!",
                        cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            
            if (_KommSt.DateiNameGesetzt.ToLower().EndsWith("xml"))
            {
                bool bStarten = false;
                foreach (var da in _KommSt.dicDateien)
                {
                    foreach (TreeNode tn in tView.Nodes)
                    {
                        Kommst_Senden(tn,da);
                    }
                    string sDR, sWA;
                    if (!_KommSt.XML_prüfen(out sDR, out sWA))
                    {
                        if (!sWA.IsNullOrEmpty())
                        {
                            sWA = "Warnungen:" + Environment.NewLine + sWA;
                            if (!sDR.IsNullOrEmpty())
                                sWA = sWA + Environment.NewLine + Environment.NewLine + "Fehler:" + Environment.NewLine + sDR;
                        }
                        else if (!sDR.IsNullOrEmpty())
                            sWA = "Fehler:" + Environment.NewLine + sDR;
                        if (!sWA.IsNullOrEmpty())
                        {
                            if (_KommSt.bArbeitsSchablone_aktiv) _KommSt.RaiseVB6MsgBox(sWA, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                            else MessageBox.Show(sWA, cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        _KommSt.bFehler = true;
                    }
                    else
                    {
                        if (_KommSt.XML_senden(da))
                        {
                            bOK = true;
                            bStarten = true;
                        }
                        else _KommSt.bFehler = true;
                    }
                }

                if (_KommSt.bArbeitsSchablone_aktiv && bStarten)
                {
                    _KommSt.RaiseDateienMailen();
                    if (!bAutoRun) this.Close();
                }
            }
            else
            {
                foreach (TreeNode tn in tView.Nodes)
                {
                    Kommst_Senden(tn);
                }

                string sDR, sWA;
                if (!_KommSt.XML_prüfen(out sDR, out sWA))
                {
                    if (!sWA.IsNullOrEmpty())
                    {
                        sWA = "Warnungen:" + Environment.NewLine + sWA;
                        if (!sDR.IsNullOrEmpty())
                            sWA = sWA + Environment.NewLine + Environment.NewLine + "Fehler:" + Environment.NewLine + sDR;
                    }
                    else if (!sDR.IsNullOrEmpty())
                        sWA = "Fehler:" + Environment.NewLine + sDR;
                    if (!sWA.IsNullOrEmpty())
                    {
                        if (_KommSt.bArbeitsSchablone_aktiv) _KommSt.RaiseVB6MsgBox(sWA, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                        else MessageBox.Show(sWA, cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    _KommSt.bFehler = true;
                }
                else _KommSt.XML_senden();
            }
        }

        /// <summary>
        /// Sends nothing itself. It marks each leaf's Meldung bAusgewählt when the leaf is checked
        /// and, if pDatei is given, when its ASExportDatei equals pDatei, and marks it not selected
        /// otherwise; the XML calls that follow run after this marking.
        /// </summary>
        private void Kommst_Senden(TreeNode tn,string pDatei ="")
        {
            if (tn.Nodes.Count > 0)
            {
                foreach (TreeNode tc in tn.Nodes)
                {
                    Kommst_Senden(tc, pDatei);
                }
            }
            else
            {
                if (!tn.Checked)
                {
                    _KommSt.Meldungen[tn.Name].bAusgewählt = false;
                    return;
                }
                else if (!pDatei.IsNullOrEmpty() && _KommSt.Meldungen[tn.Name].ASExportDatei != pDatei)
                {
                    _KommSt.Meldungen[tn.Name].bAusgewählt = false;
                    return;
                }
                _KommSt.Meldungen[tn.Name].bAusgewählt = true;
            }
        }
        
        /// <summary>
        /// Saves the XML for manual upload to FinanzOnline and opens the portal in the browser.
        /// With several target files, the portal opens once on the first saved file, each saved
        /// file's name is put on the clipboard in turn, and after each one the user chooses whether
        /// to go on; Cancel ends the loop.
        /// </summary>
        private void cmdFinanzOnline_Click(object sender, EventArgs e)
        {
            JGrid.UpdateData();

            if (_KommSt.DateiNameGesetzt.ToLower().EndsWith("xml"))
            {
                bool bSenden = false;
                 
                foreach (var da in _KommSt.dicDateien)
                {
                    foreach (TreeNode tn in tView.Nodes)
                    {
                        Kommst_Senden(tn, da);
                    }
                    string sDR, sWA;
                    if (!_KommSt.XML_prüfen(out sDR, out sWA))
                    {
                        _KommSt.bFehler = true;
                        if (!sWA.IsNullOrEmpty())
                        {
                            sWA = "Warnungen:" + Environment.NewLine + sWA;
                            if (!sDR.IsNullOrEmpty())
                                sWA = sWA + Environment.NewLine + Environment.NewLine + "Fehler:" + Environment.NewLine + sDR;
                        }
                        else if (!sDR.IsNullOrEmpty())
                            sWA = "Fehler:" + Environment.NewLine + sDR;
                        if (!sWA.IsNullOrEmpty())
                        {
                            if (_KommSt.bArbeitsSchablone_aktiv) _KommSt.RaiseVB6MsgBox(sWA, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                            else MessageBox.Show(sWA, cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    else if (_KommSt.XML_speichern(da))
                    {
                        bOK = true;
                        if (!bSenden)
                            Process.Start("https://finanzonline.bmf.gv.at/fon/");
                        bSenden = true;
                        Clipboard.Clear();
                        Clipboard.SetText(da);
                        string sNachricht = "Die Datei " + da + " wurde in die Zwischenablage kopiert." + Environment.NewLine + "Sie können diese bei \"https://finanzonline.bmf.gv.at/fon/\" einfügen.";
                        // Only files before the last one ask whether to continue; the last one
                        // gets a plain information box.
                        if (da != _KommSt.dicDateien.Last())
                        {
                            sNachricht = sNachricht + Environment.NewLine + Environment.NewLine + "Soll die nächste Datei in die Zwischenablage kopiert werden?";
                            if (MessageBox.Show(sNachricht, cProjekt.Bezeichnung, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                                continue;
                            break;
                        }
                        else
                        {
                            MessageBox.Show(sNachricht, cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }
                    else _KommSt.bFehler = true;
                }
                // bSenden is true once at least one file was saved. It also triggers mailing and
                // closing in template runs.
                if (bSenden)
                {
                    MessageBox.Show("Es ist keine weitere Datei mehr vorhanden!", cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                if (_KommSt.bArbeitsSchablone_aktiv && bSenden)
                {
                    _KommSt.RaiseDateienMailen();
                    if (!bAutoRun) this.Close();
                }
            }
            else
            {
                foreach (TreeNode tn in tView.Nodes)
                {
                    Kommst_Senden(tn);
                }

                string sDR, sWA;
                {
                    if (!_KommSt.XML_prüfen(out sDR, out sWA))
                    {
                        _KommSt.bFehler = true;
                        if (!sWA.IsNullOrEmpty())
                        {
                            sWA = "Warnungen:" + Environment.NewLine + sWA;
                            if (!sDR.IsNullOrEmpty())
                                sWA = sWA + Environment.NewLine + Environment.NewLine + "Fehler:" + Environment.NewLine + sDR;
                        }
                        else if (!sDR.IsNullOrEmpty())
                            sWA = "Fehler:" + Environment.NewLine + sDR;
                        if (!sWA.IsNullOrEmpty())
                        {
                            if (_KommSt.bArbeitsSchablone_aktiv) _KommSt.RaiseVB6MsgBox(sWA, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                            else MessageBox.Show(sWA, cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        // When validation fails, nothing is saved and the portal is not opened.
                        return;
                    }
                    {
                        if (_KommSt.XML_speichern())
                        {
                            Process.Start("https://finanzonline.bmf.gv.at/fon/");
                            MessageBox.Show("Die Datei " + _KommSt.XMLDatei + " wurde in die Zwischenablage kopiert." + Environment.NewLine + "Sie können diese bei \"https://finanzonline.bmf.gv.at/fon/\" einfügen.", cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }
                }
            }
        }

        private void cmdExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion

        private void panGemeinde_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Opens the Hersteller editor for the current AktHersteller. After a confirmed edit, the
        /// first combo entry is stored through HerstellerDaten_speichern, and the combo box is
        /// rebound to bs so it shows the changed ComboText with AktHersteller still selected.
        /// </summary>
        private void cmdHersteller_Click(object sender, EventArgs e)
        {
            frmHerstellerDaten frm = new frmHerstellerDaten();
            if (frm.Anzeigen(_KommSt.AktHersteller))
            {
                if (ComboHersteller.ComboBox.SelectedIndex == 0) _KommSt.HerstellerDaten_speichern(_KommSt.AktHersteller);

                ComboHersteller.ComboBox.DataSource= null;
                ComboHersteller.ComboBox.DataSource = bs;
                this.ComboHersteller.ComboBox.DisplayMember = "ComboText";
                this.ComboHersteller.ComboBox.DataSource = bs;
                this.ComboHersteller.ComboBox.SelectedItem = _KommSt.AktHersteller;
                ComboHersteller.ComboBox.Invalidate();
            }

        }

        /// <summary>
        /// Reads the per-user registry value AlwaysOpenReader and returns true for "wahr", "true",
        /// "ja" or "yes" in any letter case. Any other text gives false, as do a missing key
        /// (GetValue returns null), a missing value (the false default comes back) and any
        /// exception.
        /// </summary>
        private bool PDFExternStarten()
        {
            bool bStarten = false;

            try
            {
                object item;

                item = Registry.GetValue(@"HKEY_CURRENT_USER\Software\VB and VBA Program Settings\Win1A-LOHN PLUS\PDFVorschau",
                                      "AlwaysOpenReader", bStarten);

                if (item == null)
                    return bStarten;

                switch (item.ToString().ToLower())
                {
                    case "wahr":
                        return true;
                    case "true":
                        return true;
                    case "ja":
                        return true;
                    case "yes":
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception)
            {
                return bStarten;
            }
        }
        /// <summary>
        /// Attached by the designer; the constructor adds cmdFinanzOnline_Click to the same Click
        /// event, and that handler does the work.
        /// </summary>
        private void cmdFinanzOnline_Click_1(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Attached by the designer; the constructor adds pbSenden_Click to the same Click event,
        /// and that handler sends.
        /// </summary>
        private void pbSenden_Click_1(object sender, EventArgs e)
        {

        }

        private void pbDruckenAuswahl_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Click of the drop-down button itself; printing is started from its menu items, which all
        /// route to pbDrucken_Click.
        /// </summary>
        private void pbDrucken_Click_1(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
