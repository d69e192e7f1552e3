/*
 * Lets the keyboard leave a ListBox: while bKeyDown is true, unmodified Return or Down moves focus
 * to the next control of the active form and Up moves it to the previous one, with the key
 * suppressed. The font comes from cKonst.StandardSchrift, and Focus calls
 * cControlExtensions.CheckTabControl before focusing.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork.Komponenten.EingabeFelder
{
    /// <summary>
    /// Steuerelement: Listenfeld mit Image
    /// </summary>
   public class ctrlListe : ListBox  
    {
        #region Variablendefinitionen
        bool _bKeyDown = true;
        bool _bTextChangeEvent = true;
        #endregion

        public ctrlListe()
        {
            this.Font = cKonst.StandardSchrift;
        }
        #region Properties

        #region bKeyDown
        [Description("Bestimmt ob mit Return, Key-Up und Key-Down das Control verlassen werden soll.")]
        public bool bKeyDown
        {
            set { _bKeyDown = value; }
            get { return _bKeyDown; }
        }
        #endregion

        #region bTextChangeEvent
        [Description("Bestimmt, ob das TextChange-Ereignis ausgeworfen werden soll.")]
        public bool bTextChangeEvent
        {
            set { _bTextChangeEvent = value; }
            get { return _bTextChangeEvent; }
        }
        #endregion

        #endregion

        #region Methoden

        #region Focus ()
        /// <summary>
        /// Setzt den Fokus auf das gesamte Control
        /// </summary>
        public new bool Focus()
        {
            cControlExtensions.CheckTabControl(this);
            return base.Focus();
        }
        #endregion

        #region OnKeyDown
        /// <summary>
        /// Liste - OnKeyDown () 
        /// Return und Key-Down springen zum nächsten, Key-Up zum vorherigen Control.
        /// Tastenkombinationen mit Strg, Umschalt oder Alt werden nicht abgefangen.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            if (_bKeyDown)
            {
                // Any held Ctrl, Shift or Alt skips the navigation, so Shift+Down, for example,
                // reaches the ListBox unchanged.
                if ((e.Control == false) && (e.Shift == false) && (e.Alt == false))
                {
                    switch (e.KeyCode)
                    {
                        case Keys.Return:
                        case Keys.Down:
                            // SuppressKeyPress also marks the event as handled, which stops the
                            // ListBox from moving its selected item for the same key.
                            e.SuppressKeyPress = true;
                            // The arguments mean: go forward, stop only on tab stops, include
                            // nested controls, and wrap from the last control back to the first.
                            System.Windows.Forms.Form.ActiveForm.SelectNextControl(this, true, true, true, true);
                            break;
                        case Keys.Up:
                            e.SuppressKeyPress = true;
                            System.Windows.Forms.Form.ActiveForm.SelectNextControl(this, false, true, true, true);
                            break;
                    }
                }
            }
            // This runs in every case, so KeyDown subscribers still see Return, Up and Down, but
            // only after focus has already moved.
            base.OnKeyDown(e);
        }
        #endregion
        #endregion
    }
}
