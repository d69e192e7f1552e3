/*
 * Provides a radio button that moves focus through the form with Return and the arrow keys, and
 * raises its own ControlChanged event whenever Checked changes. The constructor sets the shared
 * standard font and a transparent background. It also hooks PreviewKeyDown, which flags those keys
 * as input keys so that OnKeyDown receives them and calls SelectNextControl on the active form.
 * Datenfeld holds a clDatenFeld_RadioButton, which the designer edits as nested properties through
 * clDatenFeld_RadioButtonConverter.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork.Komponenten
{
    public class ctrlOption : RadioButton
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
        /// Content serialization makes the designer write this object's properties into the form
        /// code instead of assigning a new instance.
        /// </summary>
        private clDatenFeld_RadioButton _Datenfeld = new clDatenFeld_RadioButton();
        [Description("Bestimmt die Anbindung an ein Datenfeld."), System.ComponentModel.Category("Quaviro"), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        public clDatenFeld_RadioButton Datenfeld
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

        public ctrlOption()
        {
            Font = cKonst.StandardSchrift;
            // Transparent lets the parent's background show behind the button.
            BackColor = System.Drawing.Color.Transparent;
            PreviewKeyDown += Control_PreviewKeyDown;
        }

        #endregion

        #region Focus

        /// <summary>
        /// Setzt den Focus und begrenzt ihn nur auf dieses Feld :) (also alles andere wird vorher gesetzt!)
        /// </summary>
        public new bool Focus()
        {
            // Focus is declared with new, not override, so this step runs only when Focus is
            // called through a ctrlOption reference; a call through a Control reference goes
            // straight to base Focus.
            cControlExtensions.CheckTabControl(this);
            return base.Focus();
        }

        #endregion

        #region ControlChanged

        public delegate void ControlChangedEventHandler(Control ctrl); // Delegat fürs Event

        /// <summary>
        /// Wird beim Ändern des Inhaltes ausgeworft.
        /// </summary>
        public event ControlChangedEventHandler ControlChanged;

        protected override void OnCheckedChanged(System.EventArgs e)
        {
            // Raised before base.OnCheckedChanged, so these handlers run ahead of CheckedChanged
            // subscribers; it fires on every change of Checked, also when the button becomes
            // unchecked.
            if (ControlChanged != null)
                ControlChanged(this);
            base.OnCheckedChanged(e);
        }
        #endregion

        #region Keyboard ready

        /// <summary>
        /// Marking Return and the four arrows as input keys delivers them to OnKeyDown instead of
        /// having them handled first as dialog navigation keys.
        /// </summary>
        private void Control_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            Keys key = e.KeyCode;
            if (key == Keys.Return || (key == Keys.Left || key == Keys.Up || key == Keys.Right || key == Keys.Down))
                e.IsInputKey = true;
        }

        /// <summary>
        /// Löst das OnKeyDown-Ereignis aus
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Any held modifier bypasses navigation, so Shift+Down reaches base.OnKeyDown
            // untouched.
            if (_bKeyDown && !e.Control && !e.Shift && !e.Alt)
                switch (e.KeyCode)
                {
                    case Keys.Left:
                    case Keys.Up:
                        e.SuppressKeyPress = true;
                        // Backwards (forward=false) with tabStopOnly, nested and wrap all true, so
                        // from the first tab stop focus wraps to the last.
                        Form.ActiveForm.SelectNextControl((Control)this, false, true, true, true);
                        break;
                    case Keys.Return:
                    case Keys.Right:
                    case Keys.Down:
                        e.SuppressKeyPress = true;
                        Form.ActiveForm.SelectNextControl((Control)this, true, true, true, true);  // vor- 
                        break;
                }
            base.OnKeyDown(e);
        }

        #endregion
    }
    #region clDatenfeld

    /// <summary>
    /// Verknüpft die Control mit dem Datenfeld
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(clDatenFeld_RadioButtonConverter))]
    public class clDatenFeld_RadioButton : clDatenFeld
    {
        private bool _Standardwert;
        /// <summary>
        /// Der Standardwert, der jedesmal angezeigt wird, wenn das Cusomer_ID geändert wird
        /// </summary>
        [Description("Bestimmt den Standardwert, der in der Option angezeigt wird.\r\nDieser Wert wird bei EingabeFelder_leeren verwendet!")]
        [System.ComponentModel.DefaultValue("")]
        public bool Standardwert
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



        private string _Bedingung = string.Empty;
        /// <summary>
        /// Die Bedingung bei welcher die Option aktiviert wird
        /// </summary>
        [Description("Bestimmt bei welchem Wert diese Option aktiviert wird.")]
        [System.ComponentModel.DefaultValue("")]
        public string Bedingung
        {
            get
            {
                return _Bedingung;
            }
            set
            {
                _Bedingung = value;
            }
        }



    }

    /// <summary>
    /// With GetPropertiesSupported true, the property grid can expand Datenfeld into the properties
    /// of clDatenFeld_RadioButton, including the inherited ones.
    /// </summary>
    public class clDatenFeld_RadioButtonConverter:System.ComponentModel.TypeConverter
    {
        #region Constructor
        public clDatenFeld_RadioButtonConverter()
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
            // The value and attribute filter are ignored; the list comes from the type alone, so
            // every instance shows the same entries.
            return System.ComponentModel.TypeDescriptor.GetProperties(typeof(clDatenFeld_RadioButton));
        }
        #endregion
    }


    #endregion
}
