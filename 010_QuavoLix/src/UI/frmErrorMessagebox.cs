using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuavoLix.UI
{
    /// <summary>
    /// Dialog zum Anzeigen einer Fehlermeldung mit den Details der behandelten Exception
    /// </summary>
    public class frmErrorMessagebox : Form
    {
        private readonly Label lblFehlermeldung = new Label();
        private readonly TextBox txtDetails = new TextBox();
        private readonly Button cmdOK = new Button();

        public frmErrorMessagebox()
        {
            Text = "Fehler";
            ClientSize = new Size(520, 300);
            StartPosition = FormStartPosition.CenterScreen;
            lblFehlermeldung.SetBounds(12, 12, 496, 60);
            txtDetails.SetBounds(12, 78, 496, 176);
            txtDetails.Multiline = true;
            txtDetails.ReadOnly = true;
            txtDetails.ScrollBars = ScrollBars.Both;
            cmdOK.SetBounds(433, 264, 75, 25);
            cmdOK.Text = "OK";
            cmdOK.DialogResult = DialogResult.OK;
            AcceptButton = cmdOK;
            Controls.AddRange(new Control[] { cmdOK, lblFehlermeldung, txtDetails });
        }

        /// <summary>
        /// Angezeigte Fehlermeldung
        /// </summary>
        public string Fehlermeldung
        {
            get { return lblFehlermeldung.Text; }
            set { lblFehlermeldung.Text = value; }
        }

        private Exception behandelteException;

        /// <summary>
        /// Exception deren Details angezeigt werden
        /// </summary>
        public Exception BehandelteException
        {
            get { return behandelteException; }
            set
            {
                behandelteException = value;
                txtDetails.Text = value == null ? string.Empty : value.ToString();
            }
        }
    }
}
