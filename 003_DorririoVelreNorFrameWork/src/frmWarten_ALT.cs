/*
 * Shows a modal wait dialog on its own thread, with an info text, a progress bar, an optional
 * image and an optional cancel button. Anzeigen starts a new thread that calls ShowDialog, so that
 * thread owns the form and its controls. SetInfoText, SetProzent and Beenden check InvokeRequired
 * and, when called from another thread, pass themselves through Invoke to run on the dialog
 * thread. The cancel button sets Abbruch to true and then closes the dialog through Beenden, so
 * callers read Abbruch to see whether the user cancelled. The layout properties bMitAbbrechen,
 * Picture and WartenTyp change the controls directly, without Invoke.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using Dorririo.VelreNor.FrameWork.Komponenten;

namespace Dorririo.VelreNor.FrameWork
{
    public class frmWarten_ALT : Form
    {
        #region Declarations

        /// <summary>
        /// These three delegates match SetInfoText, Beenden and SetProzent, so each of those
        /// methods can wrap itself and be re-run on the dialog thread.
        /// </summary>
        private delegate void SetInfoTextCallback(string Info);
        private delegate void ExecBeenden();
        private delegate void SetProzentCallback(double Prozent);

        private System.ComponentModel.IContainer components;
        internal ctrlLabel lblInfoText;
        internal System.Windows.Forms.ProgressBar prgBarPercent;
        internal ctrlPanel panelFill;
        internal ctrlSchaltfläche btnAbbrechen;
        internal cltrlBild picImage;

        /// <summary>
        /// This field is static, so all instances share one thread reference, and each call to
        /// Anzeigen overwrites it.
        /// </summary>
        static Thread _waitThread;
        
        private string _Titel;
        /// <summary>
        /// Only the cancel click or the Abbruch setter turns this on; nothing here resets it to
        /// false.
        /// </summary>
        private bool _Abbrechen;
        private clWarten.ENUM_WartenTyp _WartenTyp;
        /// <summary>
        /// The default is true, but the window size is only changed when the property is actually
        /// assigned.
        /// </summary>
        private bool _bMitAbbrechen = true;
        private Image _Picture;
        #endregion

        public frmWarten_ALT()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblInfoText = new ctrlLabel();
            this.prgBarPercent = new System.Windows.Forms.ProgressBar();
            this.panelFill = new ctrlPanel();
            this.picImage = new cltrlBild();
            this.btnAbbrechen = new ctrlSchaltfläche();
            this.panelFill.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picImage)).BeginInit();
            this.SuspendLayout();
            // 
            // lblInfoText
            // 
            this.lblInfoText.BackColor = System.Drawing.Color.Transparent;
            this.lblInfoText.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.lblInfoText.Location = new System.Drawing.Point(12, 9);
            this.lblInfoText.Name = "lblInfoText";
            this.lblInfoText.Size = new System.Drawing.Size(346, 54);
            this.lblInfoText.TabIndex = 0;
            this.lblInfoText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // prgBarPercent
            // 
            this.prgBarPercent.Location = new System.Drawing.Point(72, 66);
            this.prgBarPercent.Name = "prgBarPercent";
            this.prgBarPercent.Size = new System.Drawing.Size(213, 23);
            this.prgBarPercent.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.prgBarPercent.TabIndex = 1;
            // 
            // panelFill
            // 
            this.panelFill.BackColor = System.Drawing.Color.Transparent;
            this.panelFill.Controls.Add(this.picImage);
            this.panelFill.Controls.Add(this.btnAbbrechen);
            this.panelFill.Controls.Add(this.prgBarPercent);
            this.panelFill.Controls.Add(this.lblInfoText);
            this.panelFill.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelFill.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.panelFill.Location = new System.Drawing.Point(0, 0);
            this.panelFill.Name = "panelFill";
            this.panelFill.Size = new System.Drawing.Size(370, 126);
            this.panelFill.TabIndex = 2;
            // 
            // picImage
            // 
            this.picImage.BackColor = System.Drawing.Color.Transparent;
            this.picImage.Location = new System.Drawing.Point(22, 22);
            this.picImage.Name = "picImage";
            this.picImage.Size = new System.Drawing.Size(32, 32);
            this.picImage.TabIndex = 3;
            this.picImage.TabStop = false;
            this.picImage.Visible = false;
            // 
            // btnAbbrechen
            // 
            this.btnAbbrechen.BackColor = System.Drawing.Color.Transparent;
            this.btnAbbrechen.bKeyDown = true;
            this.btnAbbrechen.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.btnAbbrechen.Location = new System.Drawing.Point(283, 95);
            this.btnAbbrechen.Name = "btnAbbrechen";
            this.btnAbbrechen.Size = new System.Drawing.Size(75, 23);
            this.btnAbbrechen.TabIndex = 2;
            this.btnAbbrechen.Text = "Abbrechen";
            this.btnAbbrechen.UseVisualStyleBackColor = true;
            this.btnAbbrechen.Click += new System.EventHandler(this.btnAbbrechen_Click);
            // 
            // frmWarten_ALT
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(370, 126);
            this.ControlBox = false;
            this.Controls.Add(this.panelFill);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.IsMdiContainer = true;
            this.MaximizeBox = false;
            this.Name = "frmWarten_ALT";
            this.Text = "clsFormWarten";
            this.Load += new System.EventHandler(this.frmWarten_Load);
            this.panelFill.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picImage)).EndInit();
            this.ResumeLayout(false);
        }

        
        #region Eigenschaften

        public bool bMitAbbrechen
        {
            get { return this._bMitAbbrechen; }
            set
            {
                this._bMitAbbrechen = value;
                if (this._bMitAbbrechen	)
                {
                    //Fensterdimension wird mit Einblendung Abbrechen-Taste angepasst
                    btnAbbrechen.Visible = true;
                    // The taller window leaves room for the button row, which starts at y 95; at a
                    // height of 120 the form ends below the progress bar.
                    this.Size = new Size(376, 150);
                }
                else
                {
                    btnAbbrechen.Visible = false;
                    this.Size = new Size(376, 120);
                }
            }
        }

        public Image Picture
        {
            get { return _Picture ;}
            set
            {
                _Picture = value;
                if (_Picture != null)
                {
                    this.picImage.Image = value;
                    this.picImage.Visible = true;

                    // Die Infotext-InfoText-Position wird verschoben
                    this.lblInfoText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                    // The image sits at x 22 with width 32, so the label moves from 12 to 72 and
                    // shrinks by 60. Its right edge stays at 358 (72 + 286 = 12 + 346).
                    this.lblInfoText.Location = new System.Drawing.Point(72, 9);
                    this.lblInfoText.Size = new System.Drawing.Size(286, 54);

                }
                else
                {
                    // Die Infotext-InfoText-Position wird verschoben
                    this.picImage.Visible = false;
                    this.lblInfoText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    this.lblInfoText.Location = new System.Drawing.Point(12, 9);
                    this.lblInfoText.Size = new System.Drawing.Size(346, 54);
                }
            
            }
        }


        /// <summary>
        /// Kurzbeschreibung des gerade durchzuführenden Vorgangs.
        /// </summary>
        public string Titel
        {
            get { return this._Titel; }
            set
            {
                this._Titel = value;
                // The title also becomes the window caption.
                this.Text = value;
            }
        }

        /// <summary>
        /// Lässt den Benutzer den Vorgang manuell abbrechen.
        /// </summary>
        public bool Abbruch
        {
            get { return this._Abbrechen; }
            set { this._Abbrechen = value; }
        }

        /// <summary>
        /// Art der Fortschrittsanzeige.
        /// </summary>
        public clWarten.ENUM_WartenTyp WartenTyp
        {
            get { return this._WartenTyp; }
            set
            {
                this._WartenTyp = value;
                // Any other enum value leaves the current bar style as it is.
                switch (value)
                {
                    case clWarten.ENUM_WartenTyp.Prozent:
                        this.prgBarPercent.Style = ProgressBarStyle.Continuous;
                        break;
                    case clWarten.ENUM_WartenTyp.Balken:
                        this.prgBarPercent.Style = ProgressBarStyle.Marquee;
                        break;
                }
            }
        }
    #endregion


    #region Ereignisse
        private void frmWarten_Load(object sender, EventArgs e)
        {
            //Fenster wird im Bildschirmmitte ausgerichtet.
            CenterToScreen();
        }

        #endregion 
        
        #region Methode
        //Fenster wird durch ein anderes Thread angezeigt.
        public void Anzeigen()
        {
            // Each call creates and starts a fresh thread, whose message loop then hosts the
            // dialog.
            _waitThread = new Thread(new ThreadStart(Fenster_Anzeigen));
            _waitThread.Start();
        }

        //Fenster wird angezeigt
        private void Fenster_Anzeigen()
        {
            // ShowDialog blocks this worker thread until the form closes, and then the thread
            // ends.
            ShowDialog();
        }

        //InfoTexte werden ins Fenster eingetragen
        public void SetInfoText(string Info)
        {
            try
            {
                //An infotext at label Infotext
                if (this.lblInfoText.InvokeRequired == true)
                {
                    // On the dialog thread InvokeRequired is false, so the re-invoked call takes
                    // the else branch. Invoke waits until the text has been set.
                    SetInfoTextCallback d = new SetInfoTextCallback(SetInfoText);
                    this.Invoke(d, new object[] { Info });
                }
                else
                {
                    this.lblInfoText.Text = Info;
                }
            }
            catch (ObjectDisposedException)
            {
                // If the form is already disposed because the dialog has closed, the text is
                // silently dropped.
                return;
            }
        }

        //Fortschritt wird in der Fortschrittsanzeige gesetzt
        public void SetProzent(double Prozent)
        {
            try
            {
                if (this.prgBarPercent.InvokeRequired == true)
                {
                    SetProzentCallback d = new SetProzentCallback(SetProzent);
                    this.Invoke(d, new object[] { Prozent });
                }
                else
                {
                    // Convert.ToInt32 rounds half to even, so 42.5 gives 42 and 42.6 gives 43. The
                    // rounded value must lie within the bar's Minimum and Maximum, 0 to 100 by
                    // default, because only ObjectDisposedException is caught here.
                    this.prgBarPercent.Value = Convert.ToInt32(Prozent);
                }
            }
            catch (ObjectDisposedException)
            {
                return;
            }
        }

        //Fenster wird geschlossen
        public void Beenden()
        {
            if (this.InvokeRequired == true)
            {
                ExecBeenden d = new ExecBeenden(Beenden);
                // This call runs Beenden again on the dialog thread, where the else branch closes
                // the form.
                base.Invoke(d, new object[] { });
            }
            else
            {
                // Closing on the owning thread ends ShowDialog, so Fenster_Anzeigen returns and
                // the wait thread finishes.
                this.Close();
            }
        }

        #endregion

        #region Ereigniss
        private void btnAbbrechen_Click(object sender, EventArgs e)
        {
            //Abbruch wird auf TRUE gesetzt.
            this.Abbruch = true;
 
            // Abbruch is set before the close, so anyone who sees the dialog gone also sees the
            // cancel flag.
            this.Beenden();
        }
        #endregion
    }


}
