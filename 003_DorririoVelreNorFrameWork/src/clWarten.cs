/*
 * Drives the progress form frmWarten_ALT (percentage or bar, info text, title, picture, optional
 * Abbruch button) and exposes it to COM through a dual interface. Each property keeps its value in
 * a field and forwards it to the form only while the form's Abbruch is false. Show disables the
 * owner form. Close, or a read of Abbruch once it is set, enables and activates the owner again.
 * After a Close that ends the form, the form reference is null, so properties and Abbruch must not
 * be used any more.
 */
using System;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork
{
    [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class clWarten
    {
        private frmWarten_ALT _frmWarten;
        private double _Prozent;
        private string _InfoText;
        private ENUM_WartenTyp _WartenTyp;
        private string _Titel;
        private Form _OwnerForm;
        private bool _bMitAbbrechen;
        private System.Drawing.Image _Picture;
        public System.Drawing.Image Picture
        {
            set
            {
                _Picture = value;
                // Once the form reports Abbruch, nothing more is pushed to it, but the value is
                // still kept in the field.
                if (_frmWarten.Abbruch == false)
                {
                    _frmWarten.Picture = value;
                }
            }
            get { return _Picture; }
        }
        public bool bmitAbbrechen
        {
            get { return _bMitAbbrechen; }
            set
            {
                // Exceptions from setting the form are caught and shown in a message box instead
                // of propagating.
                try
                {
                    _bMitAbbrechen = value;
                    if (_frmWarten.Abbruch == false)
                    {
                        _frmWarten.bMitAbbrechen = value;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }
        public string Titel
        {
            get { return _Titel; }
            set
            {
                _Titel = value;
                if (_frmWarten.Abbruch == false)
                {
                    _frmWarten.Titel = value;
                }
            }
        }
        public ENUM_WartenTyp WartenTyp
        {
            get { return _WartenTyp; }
            set
            {
                _WartenTyp = value;
                if (_frmWarten.Abbruch == false)
                {
                    _frmWarten.WartenTyp = value;
                }
            }
        }
        public string InfoText
        {
            get { return _InfoText; }
            set
            {
                _InfoText = value;
                if (_frmWarten.Abbruch == false)
                {
                    _frmWarten.SetInfoText(value);
                }
            }
        }
        public double Prozent
        {
            get { return _Prozent; }
            set
            {
                _Prozent = value;
                if (_frmWarten.Abbruch == false)
                {
                    _frmWarten.SetProzent(value);
                }
            }
        }
        public bool Abbruch
        {
            // Reading this has a side effect: once Abbruch is set it re-enables and activates the
            // owner form, which Close no longer does in that state.
            get
            {
                if (_frmWarten.Abbruch && _OwnerForm != null)
                {
                    _OwnerForm.Activate();
                    _OwnerForm.Enabled = true;
                }
                return _frmWarten.Abbruch;
            }
        }
        /// <summary>
        /// this() runs first and creates the form, so its null owner is overwritten here with
        /// ownerForm.
        /// </summary>
        public clWarten(Form ownerForm) : this()
        {
            _OwnerForm = ownerForm;
        }

        public clWarten()
        {
            _OwnerForm = null;
            _frmWarten = new frmWarten_ALT();
        }
        public enum ENUM_WartenTyp
        {
            Prozent,
            Balken,
        }
        /// <summary>
        /// The owner stays disabled until Close, or until Abbruch is read after it has been set.
        /// </summary>
        public void Show()
        {
            if (_OwnerForm != null && _OwnerForm.Enabled)
            {
                _OwnerForm.Enabled = false;
            }
            _frmWarten.Anzeigen();
        }
        public void Close()
        {
            // An InvalidOperationException from ending or disposing the form is swallowed.
            try
            {
                // When Abbruch is set, the form is neither ended nor disposed here.
                if (!_frmWarten.Abbruch)
                {
                    _frmWarten.Beenden();
                    if (_OwnerForm != null)
                    {
                        _OwnerForm.Activate();
                        _OwnerForm.Enabled = true;
                    }
                    _frmWarten.Dispose();
                    _frmWarten = null;
                }
            }
            catch (InvalidOperationException) { }
        }
    }
}
