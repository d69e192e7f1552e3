/*
 * Provides a nullable double input field on the Infragistics numeric editor, whose edit mask and
 * display format follow two settings: the number of decimals and whether negatives are allowed.
 * The constructor and both setters go through MaskInput_zuweisen, which rebuilds MaskInput and
 * FormatString from the private fields. Return and Down move focus forward and Up moves it back;
 * entering selects the text, and value changes raise ControlChanged. Prüfe_Inhalt checks the value
 * against MinValue and MaxValue.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinEditors;

namespace Dorririo.VelreNor.FrameWork.Komponenten
{
    public class ctrlZahlen : UltraNumericEditor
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

        /// <summary>
        /// The setter rebuilds the mask at once, so assigning 3 with negatives allowed gives
        /// '{double:-18.3}'.
        /// </summary>
        private int _Kommastellen = 2;
        /// <summary>
        /// Gibt die Anzahl der Nachkommastellen an
        /// </summary>
        [Description("Gibt die Anzahl der Nachkommastellen an.")]
        [System.ComponentModel.Category("Quaviro")]
        public int Kommastellen
        {
            get
            {
                return _Kommastellen;
            }
            set
            {
                _Kommastellen = value;
                MaskInput_zuweisen();
            }
        }

        /// <summary>
        /// Stored as the mask fragment itself, '-' or empty, so MaskInput_zuweisen can splice it in
        /// directly. The initializer leaves it empty, but the constructor sets '-', so a new
        /// control allows negatives.
        /// </summary>
        private string _Negativ = "";
        /// <summary>
        /// Gibt an, ob negative Werte erlaubt sind.
        /// </summary>
        [Description("Gibt an, ob Negative Werte erlaubt sind.")]
        [System.ComponentModel.Category("Quaviro")]
        public bool Negativ
        {
            get
            {
                return string.IsNullOrEmpty(_Negativ) ? false : true;
            }
            set
            {
                _Negativ = (value == true ? "-" : string.Empty).ToString();
                MaskInput_zuweisen();
            }
        }
        private clDatenFeld_Double _DataField = new clDatenFeld_Double();
        [Description("Bestimmt das Datenfeld mit dem das Steuerelement befüllt wird."), System.ComponentModel.Category("Quaviro"), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        public clDatenFeld_Double DataField
        {
            get
            {
                return _DataField;
            }
            set
            {
                _DataField = value;
            }
        }

        #endregion

        #region Konstruktor

        public ctrlZahlen()
        {
            Font = cKonst.StandardSchrift;
            // Nullable lets the field hold no value instead of forcing 0.
            Nullable = true;
            NumericType = NumericType.Double;
            PromptChar = cKonst.NullChar;
            // Sets the fields directly rather than through the properties, so the mask is built
            // once, by the explicit call below.
            _Negativ = "-";
            _Kommastellen = 2;
            SpinButtonDisplayStyle = ButtonDisplayStyle.OnMouseEnter;
            MaskInput_zuweisen();
            // NextControl makes Tab leave the editor instead of stepping between mask sections.
            TabNavigation = Infragistics.Win.UltraWinMaskedEdit.MaskedEditTabNavigation.NextControl;
        }

        #endregion

        #region MaskInput

        private void MaskInput_zuweisen()
        {
            // With '-' and 2 decimals this gives '{double:-18.2}': up to 18 integer digits and 2
            // decimals, sign allowed. With Negativ false and 0 decimals it gives '{double:18.0}'.
            MaskInput = "{double:" + _Negativ + "18." + _Kommastellen.ToString() + "}";
            // The display format is taken from cKonst.cFormate.Zahlen for the same decimal count,
            // so it is refreshed together with the mask.
            base.FormatString = cKonst.cFormate.Zahlen(_Kommastellen);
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
        /// Prüft ob MinValue und MaxValue zutreffen
        /// </summary>
        public bool Prüfe_Inhalt(string pMsgText = "", bool pFocus = true)
        {
            // All three values go through toDec before comparing; the bounds are inclusive, so a
            // value equal to MinValue or MaxValue passes.
            if (Value.toDec() < MinValue.toDec() || Value.toDec() > MaxValue.toDec())
            {
                // The default message shows both bounds formatted with this control's
                // FormatString.
                if (string.IsNullOrEmpty(pMsgText))
                    MsgBox.Info_anzeigen("Die angegebene Zahl befindet sich außerhalb des gültigen Bereiches (" + string.Format(this.FormatString, MinValue) + " - " + string.Format(this.FormatString, MaxValue) + ")!");
                else
                    MsgBox.Info_anzeigen(pMsgText);
                // Calls the new Focus of this class, so CheckTabControl runs first.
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

        #endregion

        #region OnEnter

        /// <summary>
        /// Löst das Enter-Ereignis aus.
        /// </summary>
        protected override void OnEnter(System.EventArgs e)
        {
            // Base Enter runs first, so the selection set afterwards is the one left in place.
            base.OnEnter(e);
            try
            {
                if (!string.IsNullOrEmpty(Text))
                {
                    // Selects all but leading blanks: for Text '   12,50' (8 chars) the trimmed
                    // length is 5, giving SelectionStart 3 and SelectionLength 5; exceptions while
                    // selecting are ignored.
                    int iAnzahl = Text.TrimStart().Length;
                    SelectionStart = this.Text.Length - iAnzahl;
                    SelectionLength = iAnzahl;
                }
            }
            catch (Exception)
            {
            }

        }

        #endregion

        #region Keyboard ready

        /// <summary>
        /// Löst das OnKeyDown-Ereignis aus
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Left and Right are not handled, so they keep moving the caret inside the number.
            if (_bKeyDown && !e.Control && !e.Shift && !e.Alt)
                switch (e.KeyCode)
                {
                    case Keys.Return:
                        // e.Control is false inside this block, so SuppressKeyPress is always set
                        // to true and no KeyPress follows.
                        e.SuppressKeyPress = !e.Control;
                        Form.ActiveForm.SelectNextControl(this, true, true, true, true);  // vor- 
                        break;
                    case Keys.Down:
                        e.SuppressKeyPress = !e.Control;
                        Form.ActiveForm.SelectNextControl(this, true, true, true, true);  // vor- 
                        break;
                    case Keys.Up:
                        e.SuppressKeyPress = !e.Control;
                        // Up goes backwards (forward=false); all three cases wrap around the tab
                        // order.
                        Form.ActiveForm.SelectNextControl(this, false, true, true, true);
                        break;
                }
            base.OnKeyDown(e);
        }

        #endregion

        #region OnValueChanged

        protected override void OnValueChanged(EventArgs e)
        {
            // Raised before base.OnValueChanged, so these handlers run ahead of ValueChanged
            // subscribers.
            if (ControlChanged != null)
                ControlChanged(this);
            base.OnValueChanged(e);
        }
        #endregion
    }

    #region clDatenfeld

    /// <summary>
    /// Verknüpft die Control mit dem Datenfeld
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(clDatenFeld_DoubleConverter))]

    public class clDatenFeld_Double : clDatenFeld
    {
        private double _Standardwert;
        /// <summary>
        /// Der Standardwert, der jedesmal angezeigt wird, wenn das Cusomer_ID geändert wird
        /// </summary>
        [Description("Bestimmt den Standardwert, der im Zahlenfeld angezeigt wird.\r\nDieser Wert wird bei EingabeFelder_leeren verwendet!")]
        [System.ComponentModel.DefaultValue(0f)]
        public double Standardwert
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
    /// Returns the type's properties no matter what value or attribute filter is passed, so
    /// DataField expands in the property grid.
    /// </summary>
    public class clDatenFeld_DoubleConverter:System.ComponentModel.TypeConverter
    {
        #region Constructor
        public clDatenFeld_DoubleConverter()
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
            return System.ComponentModel.TypeDescriptor.GetProperties(typeof(clDatenFeld_Double));
        }
        #endregion
    }
    #endregion
}
