using System;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork.Komponenten
{
    /// <summary>
    /// Diese Klasse orientiert sich am LinkLabel mit dem Verbindende Elemente erstellt werden können.
    /// </summary>
    public class ctrlLinkLabel : LinkLabel
    {
        // Variable zur Speicherung des Wertes aus bKeyDown
        bool _bKeyDown = true;

        #region Eigenschaften
        /// <summary>
        /// Bestimmt ob mit Return, Key-Up und Key-Down das Control verlassen werden soll.
        /// </summary>
        public bool bKeyDown
        {
            get { return _bKeyDown; }
            set { _bKeyDown = value; }
        }
        #endregion

        #region Konstruktor remastern
        /// <summary>
        /// LinkLabel, das Schriftart, Hintergrundfarbe anpasst...
        /// </summary>
        public ctrlLinkLabel() : base()
        {
            //
            // ctrlLinkLabel
            //
            this.Font = cKonst.StandardSchrift;
            this.BackColor = System.Drawing.Color.Transparent;

            //
            // Eventhandler
            //
            this.PreviewKeyDown += new PreviewKeyDownEventHandler(Control_PreviewKeyDown);
        }
        #endregion

        #region die .Focus-Methode wird überschrieben, das das Tabcontrol berücksichtigt
        /// <summary>
        /// Hilfsroutine, die versucht, den Fokus für das LinkLabel zu setzen 
        /// </summary>
        public new bool Focus()
        {
            // Declared with new, so calls through a Control or LinkLabel reference bypass this
            // method.
            this.CheckTabControl();

            return base.Focus();
        }
        #endregion

        /// <summary>
        /// Teilt dem Steuerelement mit, dass durch betätigen bestimmter Tasten der Fokus verändert wird...
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.EventArgs</param>
        private void Control_PreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Enter:
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                    // The form would otherwise consume Enter and the arrow keys for dialog
                    // navigation before they reach OnKeyDown. Marking them as input keys routes
                    // them to OnKeyDown.
                    e.IsInputKey = true;
                    break;
            }
        }

        #region Tastaturbedienung
        /// <summary>
        /// Ereignis, bei Eingabe wird das nächste Element angesprochen, Enter.
        /// </summary>
        /// <param name="e">System.Windows.Forms.KeyEventArgs</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // With bKeyDown off, or with Ctrl, Shift or Alt held, keys pass through unchanged.
            if (_bKeyDown && !e.Control && !e.Shift && !e.Alt)
            {
                switch (e.KeyCode)
                {
                    case Keys.Enter:
                    case Keys.Right:
                    case Keys.Down:
                        // Enter, Right and Down move to the next control; Left and Up move to the
                        // previous one.
                        e.SuppressKeyPress = true;
                        Form.ActiveForm.SelectNextControl(this, true, true, true, true);
                        break;
                    case Keys.Left:
                    case Keys.Up:
                        e.SuppressKeyPress = true;
                        // Only the backward keys also set Handled.
                        e.Handled = true;
                        Form.ActiveForm.SelectNextControl(this, false, true, true, true);
                        break;
                }
            }

            // This is called for every key, so KeyDown subscribers still see the key after focus
            // has moved.
            base.OnKeyDown(e);
        }
        #endregion
    }
}
