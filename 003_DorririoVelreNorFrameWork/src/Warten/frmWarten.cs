using System.Drawing;
using System.Windows.Forms;


namespace Dorririo.VelreNor.FrameWork.Warten
{
    public partial class frmWarten : Form
    {
        /// <summary>
        /// Mit Hilfe des Layouts erfolgt die Dialogverwaltung.
        /// </summary>
        public frmWarten()
        {
            Application.EnableVisualStyles();
            Application.DoEvents();
            InitializeComponent();
            Titel = "Haben Sie etwas Geduld";
            InfoText = "Dieser Arbeitsschritt kein ein wenig Zeit in Anspruch nehmen.";
            this.BackColorChanged += frmWarten_BackColorChanged;

            this.Activated += frmWarten_Activated;
        }

        private void frmWarten_Activated(object sender, System.EventArgs e)
        {
            this.BringToFront();
        }

        /// <summary>
        /// Gibt den Titel oder setzt diesen, und die Überschrift im Dialog.
        /// </summary>
        public string Titel
        {
            get
            {
                return lblTitel.Text;
            }
            set
            {
                this.Text = value;
                lblTitel.Text = value;
            }
        }

        /// <summary>
        /// Gibt eine Ikone oder setzt dieser im Dialog.
        /// </summary>
        public Image Picture
        {
            get
            {
                return picImage.Image;
            }
            set
            {
                picImage.Image = value;
                if (picImage.Image != null)
                {
                    picImage.Visible = true;
                    // The info text starts 6 px right of the icon and ends at the right edge of
                    // the cancel button. With the designer values it starts at 14 + 32 + 6 = 52
                    // and is 315 + 16 - 52 = 279 wide.
                    lblInfoText.Left = picImage.Left + picImage.Width + 6;
                    lblInfoText.Width = cmdAbbrechen.Left + cmdAbbrechen.Width - lblInfoText.Left;
                }
                else
                {
                    picImage.Visible = false;
                    lblInfoText.Left = lblTitel.Left + 6;
                    lblInfoText.Width = cmdAbbrechen.Left + cmdAbbrechen.Width - lblInfoText.Left;
                }
            }
        }

        /// <summary>
        /// Gibt den Infotext oder setzt diesen im Dialog.
        /// </summary>
        public string InfoText
        {
            get
            {
                return lblInfoText.Text;
            }
            set
            {
                // The value must not be null, because Replace would throw. Every line break
                // becomes "\r\n", so "a\nb\rc" turns into "a\r\nb\r\nc".
                value = value.Replace("\r\n", "\r").Replace("\n", "\r").Replace("\r", "\r\n");
                using (System.Drawing.Graphics g = lblInfoText.CreateGraphics())
                {
                    var infoTextSize = g.MeasureString(value, lblInfoText.Font);
                    // The needed height is the label's top, the measured text, a 10 px gap, the
                    // progress bar and a 6 px bottom margin. With the designer values and a 44 px
                    // text this gives 21 + 44 + 10 + 14 + 6 = 95.
                    int height = lblInfoText.Top + infoTextSize.Height.toInt() + 10 + prBar.Height + 6;
                    int width = lblInfoText.Left + infoTextSize.Width.toInt();
                    // The dialog only grows and never shrinks when a shorter text follows.
                    if (ClientSize.Height < height || ClientSize.Width < width)
                    {
                        this.SuspendLayout();
                        // Keep the larger current size on each axis, so only the axis that is too
                        // small grows.
                        if (ClientSize.Height > height)
                        {
                            height = ClientSize.Height;
                        }

                        if (ClientSize.Width > width)
                        {
                            width = ClientSize.Width;
                        }

                        // Move the dialog by half the growth so it stays centred on its old
                        // position. A height change from 90 to 110 moves Top up by 10. This must
                        // run before ClientSize changes, because it reads the old size.
                        this.Top -= (height - ClientSize.Height).Division(2, 0).toInt();
                        this.Left -= (width - ClientSize.Width).Division(2, 0).toInt();
                        this.ClientSize = new Size(width, height);
                        this.Refresh();
                        this.ResumeLayout(true);
                    }
                }

                // The text is set after resizing. The label is anchored on all four sides, so it
                // has already grown with the form.
                lblInfoText.Text = value;

            }
        }

        /// <summary>
        /// Gibt ob der Dialog mit Abbrechen Option anzuzeigen ist;
        /// andernfalls gelöscht wird. Dies gibt den möglichen den Vorgang abzubrechen.
        /// </summary>
        public bool bMitAbbrechen
        {
            get
            {
                return cmdAbbrechen.Visible;
            }
            set
            {
                cmdAbbrechen.Visible = value;
                cmdAbbrechen.Refresh();
                if (value)
                {
                    // The bar stops 3 px before the cancel button: 315 - 3 - 6 = 306. Without the
                    // button it reaches the button's right edge.
                    prBar.Width = cmdAbbrechen.Left - 3 - prBar.Left;
                }
                else
                {
                    prBar.Width = cmdAbbrechen.Left + cmdAbbrechen.Width - prBar.Left;
                }
            }
        }

        /// <summary>
        /// Gibt ob der Dialog der bis zum Schluss anzuzeigen ist;
        /// andernfalls gelöscht wird. Dies gibt eventuell den bereits abgelaufenen Teil des Vorganges an.
        /// </summary>
        public bool bMitFortschritt
        {
            get
            {
                return prBar.Style == ProgressBarStyle.Continuous;
            }
            set
            {
                prBar.Style = value ? ProgressBarStyle.Continuous : ProgressBarStyle.Marquee;
            }
        }

        /// <summary>
        /// Gibt das Minimum oder setzt dieses des <see cref="ProgressBar">Fortschrittsbalken</see>.
        /// </summary>
        public int MinFortschritt
        {
            get
            {
                return prBar.Minimum;
            }
            set
            {
                prBar.Minimum = value;
            }
        }

        /// <summary>
        /// Gibt das Maximum oder setzt dieses des <see cref="ProgressBar">Fortschrittsbalken</see>.
        /// </summary>
        public int MaxFortschritt
        {
            get
            {
                return prBar.Maximum;
            }
            set
            {
                prBar.Maximum = value;
            }
        }

        /// <summary>
        /// Gibt den aktuellen Fortschritt oder setzt diesen des <see cref="ProgressBar">Fortschrittsbalken</see>.
        /// </summary>
        public int Fortschritt
        {
            get
            {
                return prBar.Value;
            }
            set
            {
                prBar.Value = value;
                // The caption reads, for example, "3/10 Titel".
                this.Text = value + "/" + prBar.Maximum + " " + Titel;
            }
        }

        /// <summary>
        /// Gibt den aktuellen Fortschritt in Prozent des <see cref="ProgressBar">Fortschrittsbalkens</see>
        /// oder setzt dessen aktuellen Fortschritt.
        /// </summary>
        public decimal Prozent
        {
            get
            {
                // Percent is Value × 100 / (Maximum - Minimum), to 2 decimals. Value 2500 with
                // range 0 to 10000 gives 25.00.
                return (prBar.Value * 100m).Division(prBar.Maximum - prBar.Minimum, 2);
            }
            set
            {
                prBar.Value = (prBar.Maximum - prBar.Minimum).Prozentrechnung(value).AbRunden(0).toInt();
                this.Text = value.ToString("n") + " % " + Titel;
            }

        }

        /// <summary>
        /// Liefert die Hintergrundfarbe des Dialogs.
        /// </summary>
        public Color Hintergrund
        {
            get
            {
                return this.BackColor;
            }
            set
            {
                this.BackColor = value;
            }
        }

        private void frmWarten_BackColorChanged(object sender, System.EventArgs e)
        {
            var c = ((Form)sender).BackColor;
            lblTitel.BackColor = c;
            picImage.BackColor = c;
            lblInfoText.BackColor = c;
            prBar.BackColor = c;
            cmdAbbrechen.BackColor = c;
            // The flat button's border, hover and pressed colours follow the back colour, so the
            // button shows no frame or highlight.
            cmdAbbrechen.FlatAppearance.BorderColor = c;
            cmdAbbrechen.FlatAppearance.MouseOverBackColor = c;
            cmdAbbrechen.FlatAppearance.MouseDownBackColor = c;

        }

        public void Anzeigen()
        {
            // Sicherstellen, dass die Methode im UI-Thread ausgeführt wird
            if (this.InvokeRequired)
            {
                // Invoke waits for the call to finish, and ShowDialog is modal. So a caller on
                // another thread stays blocked until the dialog closes.
                this.Invoke(new MethodInvoker(() => this.Anzeigen())); // Rekursiver Aufruf im UI-Thread
                return;
            }

            if (this.bMitFortschritt)
            {
                this.AllowWindowlessMove(lblTitel, picImage, lblInfoText, prBar);
            }
            // This resets the caption to the plain title, dropping any count or percent set
            // before.
            this.Text = this.Titel;
            this.ShowDialog();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            base.OnPaint(e);
            // The border is drawn after the base paint so that it stays on top. The form has no
            // border style of its own.
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.Black, 1, ButtonBorderStyle.Solid, Color.Black, 1, ButtonBorderStyle.Solid, Color.Black, 1, ButtonBorderStyle.Solid, Color.Black, 1, ButtonBorderStyle.Solid);
        }


    }
}
