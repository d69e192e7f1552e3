using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork.Upload
{
    /// <summary>
    /// Progress window of the support upload: a title, an info line, a progress bar with its byte text,
    /// and a cancel button that raises Abbrechen. The upload runs on the window's thread, so every
    /// change is drawn at once.
    /// </summary>
    public class frmFortschritt : Form
    {
        public event EventHandler Abbrechen;
        public bool bAbgebrochen;

        private Label lblTitel = new Label();
        private Label lblInfo = new Label();
        private Label lblMB = new Label();
        private ProgressBar prgFortschritt = new ProgressBar();
        private Button cmdAbbrechen = new Button();

        public frmFortschritt()
        {
            this.Text = "Supportanfrage";
            this.Font = cKonst.StandardSchrift;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(420, 150);
            this.TopMost = true;

            lblTitel.SetBounds(12, 10, 396, 20);
            lblTitel.Font = new Font(this.Font, FontStyle.Bold);
            lblInfo.SetBounds(12, 34, 396, 32);
            prgFortschritt.SetBounds(12, 70, 396, 20);
            lblMB.SetBounds(12, 94, 396, 18);
            cmdAbbrechen.SetBounds(318, 118, 90, 25);
            cmdAbbrechen.Text = "Abbrechen";
            cmdAbbrechen.Click += cmdAbbrechen_Click;
            this.Controls.AddRange(new Control[] { lblTitel, lblInfo, prgFortschritt, lblMB, cmdAbbrechen });
        }

        /// <summary>Shows title and text without cancel button, e.g. while connecting.</summary>
        public void Info_anzeigen(string pTitel, string pInfo)
        {
            Zeigen(pTitel, pInfo, false);
        }

        /// <summary>Shows title and text with cancel button.</summary>
        public void Anzeigen(string pTitel, string pInfo)
        {
            Zeigen(pTitel, pInfo, true);
        }

        private void Zeigen(string pTitel, string pInfo, bool bMitAbbrechen)
        {
            lblTitel.Text = pTitel;
            lblInfo.Text = pInfo;
            cmdAbbrechen.Visible = bMitAbbrechen;
            if (!this.Visible) this.Show();
            Aktualisieren();
        }

        public void Fortschritt_Titel(string pTitel)
        {
            lblTitel.Text = pTitel;
            Aktualisieren();
        }

        public void Fortschritt_Info(string pInfo)
        {
            lblInfo.Text = pInfo;
            Aktualisieren();
        }

        public void Fortschritt_Prozent(int pProzent)
        {
            prgFortschritt.Value = Math.Max(0, Math.Min(100, pProzent));
            Aktualisieren();
        }

        /// <summary>
        /// Shows the bytes done of all bytes in MB ("1,50 MB von 3,00 MB", with the percentage when
        /// bProzent is set, which also moves the bar) and returns that text.
        /// </summary>
        public string Fortschritt_MB(long pBytes, long pGesamtBytes, bool bProzent = false)
        {
            string text = (pBytes / 1048576d).ToString("n2") + " MB von " + (pGesamtBytes / 1048576d).ToString("n2") + " MB";
            if (bProzent && pGesamtBytes > 0)
            {
                int prozent = (int)Math.Floor(pBytes * 100d / pGesamtBytes);
                text += " (" + prozent + " %)";
                prgFortschritt.Value = Math.Max(0, Math.Min(100, prozent));
            }
            lblMB.Text = text;
            Aktualisieren();
            return text;
        }

        public void Fortschritt_Schließen()
        {
            this.Close();
        }

        private void cmdAbbrechen_Click(object sender, EventArgs e)
        {
            bAbgebrochen = true;
            if (Abbrechen != null) Abbrechen(this, EventArgs.Empty);
        }

        private void Aktualisieren()
        {
            if (!this.Visible) return;
            this.Refresh();
            Application.DoEvents();
        }
    }
}
