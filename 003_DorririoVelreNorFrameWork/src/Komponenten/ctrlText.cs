using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork.Komponenten
{
    /// <summary>
    /// TextBox with Enter, Up and Down navigation. In multiline mode it gives way to normal line
    /// movement whenever there is a line to move to.
    /// </summary>
    public class ctrlText : TextBox
    {
        #region Properties

        private bool _bKeyDown = true;
        /// <summary>
        /// Gibt an, ob das Control Keyboard-ready ist.
        /// </summary>
        [Description("Bestimmt ob mit Return, Key-Up und Key-Down das Control verlassen werden soll.")]
        [System.ComponentModel.Category("Quaviro")]
        public bool bKeyDown
        {
            get
            {
                return _bKeyDown;
            }
            set
            {
                _bKeyDown = value;
            }
        }

        private bool _bTextChangeEvent = true;
        /// <summary>
        /// Gibt an, ob das TextChange-Ereignis ausgeworfen werden soll.
        /// </summary>	
        [Description("Bestimmt, ob das TextChange-Ereignis ausgeworfen werden soll.")]
        [System.ComponentModel.Category("Quaviro")]
        public bool bTextChangeEvent
        {
            get
            {
                return _bTextChangeEvent;
            }
            set
            {
                _bTextChangeEvent = value;
            }
        }

        private clDatenFeld_Text _Datenfeld = new clDatenFeld_Text();
        [Description("Bestimmt die Anbindung an ein Datenfeld."), System.ComponentModel.Category("Quaviro"), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        public clDatenFeld_Text Datenfeld
        {
            get
            {
                return _Datenfeld;
            }
            set
            {
                _Datenfeld = value;
            }
        }
        #endregion

        #region Konstruktor

        public ctrlText()
        {
            Font = cKonst.StandardSchrift;
        }

        #endregion

        #region Focus

        /// <summary>
        /// Setzt den Focus und begrenzt ihn nur auf dieses Feld :) (also alles andere wird vorher gesetzt!)
        /// </summary>
        public new bool Focus()
        {
            cControlExtensions.CheckTabControl(this);
            return base.Focus();
        }

        #endregion

        #region Prüfung

        /// <summary>
        /// Prüft ob der Text eingegeben wurde
        /// </summary>
        public bool Prüfe_Inhalt(string pMsgText = "", bool pFocus = true)
        {
            // Only empty text fails; text consisting only of spaces passes.
            if (string.IsNullOrEmpty(this.Text))
            {
                if (string.IsNullOrEmpty(pMsgText))
                    MsgBox.Info_anzeigen("Geben Sie einen gültigen Text an!");
                else
                    MsgBox.Info_anzeigen(pMsgText);
                if (pFocus)
                    Focus();
                return false;
            }
            return true;
        }

        #endregion

        #region ControlChanged

        public delegate void ControlChangedEventHandler(Control ctrl); // Delegat fürs Event

        /// <summary>
        /// Wird beim Ändern des Inhaltes ausgeworft.
        /// </summary>
        public event ControlChangedEventHandler ControlChanged;

        /// <summary>
        /// Raised before TextChanged handlers. It also fires for changes made in code, including
        /// the trim in OnLostFocus.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            if (ControlChanged != null)
                ControlChanged(this);
            base.OnTextChanged(e);
        }

        /// <summary>
        /// The selection is made before base so Enter handlers already see the whole text selected.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            this.SelectAll();
            base.OnEnter(e);
        }

        #endregion

        #region Keyboard ready

        /// <summary>
        /// Löst das OnKeyDown-Ereignis aus
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (_bKeyDown && !e.Control && !e.Shift && !e.Alt)
                switch (e.KeyCode)
                {
                    // Single-line: Return always moves on. Multiline: it moves on only when the
                    // text is empty or fully selected; otherwise the key is left to the TextBox.
                    case Keys.Return:
                        if (!Multiline)
                            e.SuppressKeyPress = true;
                        else if (this.Text.Length == 0)  //Bei leerem Inhalt nie einen Return ausführen
                            e.SuppressKeyPress = true;
                        else if (SelectionLength == this.Text.Length) //Wenn der gesamte Text markiert wird nie einen Return ausführen
                            e.SuppressKeyPress = true;
                        // The suppression flag doubles as the decision to leave the field.
                        if (e.SuppressKeyPress)
                            Form.ActiveForm.SelectNextControl(this, true, true, true, true);  // vor- 
                        break;
                    // In multiline mode this moves on only from the last line, meaning the caret
                    // is at the end or no "\r" lies at or after it. Example: "ab\r\ncd" with the
                    // caret at 1 finds "\r" at 2 and stays; with the caret at 4 it finds none and
                    // moves on.
                    case Keys.Down:
                        if (!Multiline)
                            e.SuppressKeyPress = true;
                        else if (this.Text.Length == 0)  //Bei leerem Inhalt nie einen Return ausführen
                            e.SuppressKeyPress = true;
                        else if (SelectionLength == this.Text.Length) //Wenn der gesamte Text markiert wird nie einen Return ausführen
                            e.SuppressKeyPress = true;
                        else if (SelectionStart == this.Text.Length)
                            e.SuppressKeyPress = true;
                        else if (this.Text.IndexOf("\r", this.SelectionStart) < 0) // Down drücken geht nur ab wenn es einen weiteren Returnschritt gibt (siehe ctrlTextZeichen zu SingleLine)
                            e.SuppressKeyPress = true;
                        if (e.SuppressKeyPress)
                            Form.ActiveForm.SelectNextControl(this, true, true, true, true);  //vor- 
                        break;
                    // In multiline mode this moves back only from the first line. The
                    // SelectionStart == 0 test must come before the search, because its count of
                    // SelectionStart - 1 would otherwise be -1 and throw. Example: "ab\r\ncd" with
                    // the caret at 4 searches indices 1 to 3, finds "\r" at 2 and stays; with the
                    // caret at 2 it searches index 1 only and moves back.
                    case Keys.Up:
                        if (!Multiline)
                            e.SuppressKeyPress = true;
                        else if (this.Text.Length == 0)  //Bei leerem Inhalt nie einen Return ausführen
                            e.SuppressKeyPress = true;
                        else if (SelectionLength == this.Text.Length) //Wenn der gesamte Text markiert wird nie einen Return ausführen
                            e.SuppressKeyPress = true;
                        else if (SelectionStart == 0)
                            e.SuppressKeyPress = true;
                        else if (this.Text.IndexOf("\r", 1, this.SelectionStart - 1) < 0)  // Uo drücken geht nur ab wenn es einen weiteren Returnschritt gibt
                            e.SuppressKeyPress = true;
                        if (e.SuppressKeyPress)
                            Form.ActiveForm.SelectNextControl(this, false, true, true, true);  //zurück 
                        break;
                }
            // Runs after navigation, so KeyDown subscribers see the key after focus has moved.
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Löst das OnLostFocus-Ereignis aus.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            // Trailing line breaks, NUL characters and spaces are removed before LostFocus
            // handlers run, while leading whitespace is kept. If the trim changes the text,
            // ControlChanged fires.
            Text = Text.TrimEnd('\n', '\r', '\0', ' ');
            base.OnLostFocus(e);
        }

        #endregion
    }
    #region clDatenfeld
    /// <summary>
    /// Verknüpft die Control mit dem Datenfeld
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(clDatenFeld_TextConverter))]
    public class clDatenFeld_Text : clDatenFeld
    {
        private string _Standardwert;
        /// <summary>
        /// Der Standardwert, der jedesmal angezeigt wird, wenn das Cusomer_ID geändert wird
        /// </summary>
        [Description("Bestimmt den Standardwert, der in der Textbox angezeigt wird.\r\nDieser Wert wird bei EingabeFelder_leeren verwendet!")]
        [System.ComponentModel.DefaultValue("")]
        public string Standardwert
        {
            get
            {
                return _Standardwert;
            }
            set
            {
                _Standardwert = value;
            }
        }

    }

    /// <summary>
    /// Lets the property grid expand Datenfeld. The property list always comes from
    /// clDatenFeld_Text, whatever value or attribute filter is passed.
    /// </summary>
    public class clDatenFeld_TextConverter:System.ComponentModel.TypeConverter
    {
        #region Constructor
        public clDatenFeld_TextConverter()
        {
        }
        #endregion

        #region GetPropertiesSupported
        public override bool GetPropertiesSupported(System.ComponentModel.ITypeDescriptorContext context)
        {
            return true;
        }
        #endregion

        #region GetProperties
        public override System.ComponentModel.PropertyDescriptorCollection GetProperties(System.ComponentModel.ITypeDescriptorContext context, object value, System.Attribute[] attributes)
        {
            return System.ComponentModel.TypeDescriptor.GetProperties(typeof(clDatenFeld_Text));
        }
        #endregion
    }

    #endregion
}
