using System;
using System.Windows.Forms;
using Dorririo.VelreNor.FrameWork;

namespace Dorririo.VelreNor.PersonalVerrechnung.KommSt
{
    /// <summary>
    /// Edits the FinanzOnline web-service login (participant, user, PIN; stored encrypted) and the
    /// test-transmission flag. Senden shows it before an upload and is true when the user chose to transmit.
    /// </summary>
    public class frmFinanzOnline : Form
    {
        private TextBox txtTeilnehmerID = new TextBox { Name = "txtTeilnehmerID", Width = 200 };
        private TextBox txtBenutzerID = new TextBox { Name = "txtBenutzerID", Width = 200 };
        private TextBox txtPIN = new TextBox { Name = "txtPIN", Width = 200, UseSystemPasswordChar = true };
        private CheckBox cbTestÜbermittlung = new CheckBox { Name = "cbTestÜbermittlung", Text = "Testübermittlung", AutoSize = true };
        private Button cmdÜbermittlung = new Button { Name = "cmdÜbermittlung", Text = "&Übermitteln", AutoSize = true };
        private Button cmdSpeichern = new Button { Name = "cmdSpeichern", Text = "&Speichern", AutoSize = true };
        private Button cmdAbbrechen = new Button { Name = "cmdAbbrechen", Text = "&Abbrechen", AutoSize = true, DialogResult = DialogResult.Cancel };

        public frmFinanzOnline()
        {
            this.Text = "FinanzOnline Web-Service";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = cmdAbbrechen;

            TableLayoutPanel tab = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(10) };
            tab.Controls.Add(new Label { Text = "Teilnehmer-ID:", AutoSize = true });
            tab.Controls.Add(txtTeilnehmerID);
            tab.Controls.Add(new Label { Text = "Benutzer-ID:", AutoSize = true });
            tab.Controls.Add(txtBenutzerID);
            tab.Controls.Add(new Label { Text = "PIN:", AutoSize = true });
            tab.Controls.Add(txtPIN);
            tab.Controls.Add(new Label());
            tab.Controls.Add(cbTestÜbermittlung);
            FlowLayoutPanel flp = new FlowLayoutPanel { AutoSize = true };
            flp.Controls.AddRange(new Control[] { cmdÜbermittlung, cmdSpeichern, cmdAbbrechen });
            tab.Controls.Add(flp);
            tab.SetColumnSpan(flp, 2);
            this.Controls.Add(tab);

            txtTeilnehmerID.Text = Properties.Settings.Default.TeilnehmerID.Entschlüsseln();
            txtBenutzerID.Text = Properties.Settings.Default.BenutzerID.Entschlüsseln();
            txtPIN.Text = Properties.Settings.Default.PIN.Entschlüsseln();
            cbTestÜbermittlung.Checked = Properties.Settings.Default.TestÜbermittlung;

            cmdÜbermittlung.Click += new EventHandler(cmdÜbermittlung_Click);
            cmdSpeichern.Click += new EventHandler(cmdSpeichern_Click);
        }

        /// <summary>
        /// Shows the login data; true when the user confirmed them with "Übermitteln".
        /// </summary>
        public bool Senden()
        {
            return this.ShowDialog() == DialogResult.Yes;
        }

        public void cmdÜbermittlung_ausblenden()
        {
            cmdÜbermittlung.Visible = false;
        }

        private void cmdÜbermittlung_Click(object sender, EventArgs e)
        {
            if (Werte_speichern())
                this.DialogResult = DialogResult.Yes;
        }

        private void cmdSpeichern_Click(object sender, EventArgs e)
        {
            if (Werte_speichern())
                this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// All three login values are needed; they are stored encrypted.
        /// </summary>
        private bool Werte_speichern()
        {
            foreach (TextBox txt in new[] { txtTeilnehmerID, txtBenutzerID, txtPIN })
            {
                if (txt.Text.Trim().Length == 0)
                {
                    MessageBox.Show("Bitte geben Sie Teilnehmer-ID, Benutzer-ID und PIN an.", cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    txt.Focus();
                    return false;
                }
            }
            Properties.Settings.Default.TeilnehmerID = txtTeilnehmerID.Text.Trim().Verschlüsseln();
            Properties.Settings.Default.BenutzerID = txtBenutzerID.Text.Trim().Verschlüsseln();
            Properties.Settings.Default.PIN = txtPIN.Text.Verschlüsseln();
            Properties.Settings.Default.TestÜbermittlung = cbTestÜbermittlung.Checked;
            Properties.Settings.Default.Save();
            return true;
        }
    }
}
