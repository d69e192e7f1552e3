using System;
using System.Windows.Forms;

namespace Dorririo.VelreNor.PersonalVerrechnung.KommSt
{
    /// <summary>
    /// Shows a maker's data for editing; Anzeigen writes the changes back and is true when confirmed.
    /// </summary>
    public class frmHerstellerDaten : Form
    {
        private TextBox txtName = new TextBox { Name = "txtName", Width = 250 };
        private TextBox txtZusatz = new TextBox { Name = "txtZusatz", Width = 250 };
        private TextBox txtStrasse = new TextBox { Name = "txtStrasse", Width = 250 };
        private TextBox txtLand = new TextBox { Name = "txtLand", Width = 40 };
        private TextBox txtPLZ = new TextBox { Name = "txtPLZ", Width = 60 };
        private TextBox txtOrt = new TextBox { Name = "txtOrt", Width = 250 };
        private TextBox txtTelefon = new TextBox { Name = "txtTelefon", Width = 250 };
        private TextBox txtFANr = new TextBox { Name = "txtFANr", Width = 40 };
        private TextBox txtStNr = new TextBox { Name = "txtStNr", Width = 100 };
        private Button cmdOK = new Button { Name = "cmdOK", Text = "&OK", DialogResult = DialogResult.OK };
        private Button cmdAbbrechen = new Button { Name = "cmdAbbrechen", Text = "&Abbrechen", DialogResult = DialogResult.Cancel };

        public frmHerstellerDaten()
        {
            this.Text = "Herstellerdaten";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.AcceptButton = cmdOK;
            this.CancelButton = cmdAbbrechen;

            TableLayoutPanel tab = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(10) };
            string[] sBeschriftung = { "Name:", "Zusatz:", "Straße:", "Land:", "PLZ:", "Ort:", "Telefon:", "Finanzamtsnummer:", "Steuernummer:" };
            TextBox[] txtFelder = { txtName, txtZusatz, txtStrasse, txtLand, txtPLZ, txtOrt, txtTelefon, txtFANr, txtStNr };
            for (int i = 0; i < txtFelder.Length; i++)
            {
                tab.Controls.Add(new Label { Text = sBeschriftung[i], AutoSize = true });
                tab.Controls.Add(txtFelder[i]);
            }
            FlowLayoutPanel flp = new FlowLayoutPanel { AutoSize = true };
            flp.Controls.AddRange(new Control[] { cmdOK, cmdAbbrechen });
            tab.Controls.Add(flp);
            tab.SetColumnSpan(flp, 2);
            this.Controls.Add(tab);
        }

        public bool Anzeigen(clsHersteller pHersteller)
        {
            txtName.Text = pHersteller.Name;
            txtZusatz.Text = pHersteller.Zusatz;
            txtStrasse.Text = pHersteller.Strasse;
            txtLand.Text = pHersteller.Land;
            txtPLZ.Text = pHersteller.PLZ;
            txtOrt.Text = pHersteller.Ort;
            txtTelefon.Text = pHersteller.Telefon;
            txtFANr.Text = pHersteller.FANr;
            txtStNr.Text = pHersteller.StNr;

            if (this.ShowDialog() != DialogResult.OK)
                return false;

            pHersteller.Name = txtName.Text;
            pHersteller.Zusatz = txtZusatz.Text;
            pHersteller.Strasse = txtStrasse.Text;
            pHersteller.Land = txtLand.Text;
            pHersteller.PLZ = txtPLZ.Text;
            pHersteller.Ort = txtOrt.Text;
            pHersteller.Telefon = txtTelefon.Text;
            pHersteller.FANr = txtFANr.Text;
            pHersteller.StNr = txtStNr.Text;
            return true;
        }
    }
}
