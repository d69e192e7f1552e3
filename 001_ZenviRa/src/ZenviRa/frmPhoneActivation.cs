using Embedded;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZenviRa
{
    /// <summary>
    /// Telefonische Aktivierung: zeigt den Hinweistext und den Anforderungscode des Servers, den der Kunde
    /// am Telefon durchgibt, und nimmt den dreiteiligen Aktivierungscode entgegen, den er dafür erhält.
    /// </summary>
    public class frmPhoneActivation : Form
    {
        public string Vendor = string.Empty;
        public string ProgramId = string.Empty;
        public List<string> ModuleList;
        public int Major;
        public int Minor;
        public string ServiceHostName = string.Empty;

        Label lblInfo = new Label();
        TextBox tbAnforderungscode = new TextBox();
        TextBox tbCode1 = new TextBox();
        TextBox tbCode2 = new TextBox();
        TextBox tbCode3 = new TextBox();
        Button btnAktivieren = new Button();
        Button btnClose = new Button();

        public frmPhoneActivation()
        {
            Text = "Telefonische Aktivierung - TALTANOR";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 200);
            lblInfo.SetBounds(12, 12, 376, 60);
            tbAnforderungscode.SetBounds(12, 80, 376, 20);
            tbAnforderungscode.ReadOnly = true;
            tbCode1.SetBounds(12, 115, 120, 20);
            tbCode2.SetBounds(140, 115, 120, 20);
            tbCode3.SetBounds(268, 115, 120, 20);
            btnAktivieren.SetBounds(12, 160, 180, 28);
            btnAktivieren.Text = "Aktivieren";
            btnAktivieren.Click += new EventHandler(btnAktivieren_Click);
            btnClose.SetBounds(208, 160, 180, 28);
            btnClose.Text = "Schließen";
            btnClose.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { lblInfo, tbAnforderungscode, tbCode1, tbCode2, tbCode3, btnAktivieren, btnClose });
            Load += new EventHandler(frmPhoneActivation_Load);
        }

        /// <summary>
        /// Shows the dialog modally for the program and its modules; ModuleList[0] is the module the
        /// request code is made for.
        /// </summary>
        public static void ShowPhoneActivation(string vendor, string programId, List<string> moduleList, int major, int minor, string serviceHostName)
        {
            var frm = new frmPhoneActivation();
            frm.Vendor = vendor;
            frm.ProgramId = programId;
            frm.ModuleList = moduleList;
            frm.Major = major;
            frm.Minor = minor;
            frm.ServiceHostName = serviceHostName;
            frm.ShowDialog();
        }

        private void frmPhoneActivation_Load(object sender, EventArgs e)
        {
            lblInfo.Text = RemoteGateway.FetchText(Vendor, ProgramId, Major, Minor, ModuleList[0], ServiceHostName);
            tbAnforderungscode.Text = RemoteGateway.QueryDetails(Vendor, ProgramId, Major, Minor, ModuleList[0], ServiceHostName);
        }

        private void btnAktivieren_Click(object sender, EventArgs e)
        {
            if (!RemoteGateway.RegisterClient(tbCode1.Text, tbCode2.Text, tbCode3.Text, ServiceHostName))
            {
                MessageBox.Show("Der Aktivierungscode wurde nicht angenommen.", "Lizenzen - TALTANOR");
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
