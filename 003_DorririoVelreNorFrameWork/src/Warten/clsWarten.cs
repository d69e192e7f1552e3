/*
 * Runs a caller-supplied IWarten job behind a wait and progress form, frmWarten, that this class
 * owns. Anzeigen stores the job, attaches the cancel-button and Shown handlers, then either calls
 * Start and Ende directly (debug test) or shows the form and lets its Shown handler call them.
 * Property setters forward to the form and then call Application.DoEvents so changes are painted
 * while Start runs. Cancelling sets bAbgebrochen, may close the form and then calls the job's
 * Abbruch. Position and size properties convert between pixels and twips or millimetres.
 */
using System;


namespace Dorririo.VelreNor.FrameWork.Warten
{
    public class clsWarten
    {
#pragma warning disable CA1051, CS0108
        /// <summary>
        /// Owned by this instance: created in the constructor, then closed, disposed and set to
        /// null by Dispose.
        /// </summary>
        private frmWarten _Formular = null;

        /// <summary>
        /// When true, Abbrechen closes the form before it notifies the job through Abbruch.
        /// </summary>
        public bool bClose_on_Abbechen = true;
        /// <summary>
        /// When true, the form is closed after Ende returns, in both the debug-test path and the
        /// Shown handler.
        /// </summary>
        public bool bAutoClose = true;        
        /// <summary>
        /// Set by Abbrechen and reset to false at the start of each Anzeigen; the job can read it
        /// through the instance passed to Start.
        /// </summary>
        public bool bAbgebrochen = false;

        /// <summary>
        /// Switches Top, Left, Width and Height between pixels and twips; Width_in_MM and
        /// Height_in_MM ignore it.
        /// </summary>
        public bool inTwips = false;
        /// <summary>
        /// Anzeigen overwrites this: false outside debug mode, true in debug mode with Shift held,
        /// otherwise the caller's value stays.
        /// </summary>
        public bool bDebugTest = false;

        /// <summary>
        /// When true, the cancel button only closes the form instead of cancelling the job; Close
        /// and the Shown handler clear it.
        /// </summary>
        bool bDebugAbbruch = false;

        object _RetVal = null;
        IWarten _EKlasse = null;


        /// <summary>
        /// The form is created here, not in Anzeigen, so every property can be set before it is
        /// shown.
        /// </summary>
        public clsWarten()
        {
            _Formular = new frmWarten();
            
            _Formular.BackColor = System.Drawing.Color.White; 
        }
        ~clsWarten()
        {
            this.Dispose();
        }

        #region "Key zum einfachen Finden"

        /// <summary>
        /// Caller-assigned lookup key; nothing in this class reads it.
        /// </summary>
        public string Key { get; set; }

        #endregion

                
        #region "Formular-Eigenschaften"

        
        #region "Parameter"
        // https://stackoverflow.com/questions/2242018/how-can-i-use-objects-to-create-a-non-static-type-bound-dictionary-in-c-sharp
        [System.Runtime.InteropServices.ComVisible(true)]
        [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
        public class clsWarten_Parameter
        {
            /// <summary>
            /// Internal, so code outside the assembly cannot create one and must use the Parameter
            /// field.
            /// </summary>
            internal clsWarten_Parameter() { }

            System.Collections.Generic.Dictionary<string, object> _Parameter = new System.Collections.Generic.Dictionary<string, object>();
            /// <summary>
            /// Overwrites an existing key instead of throwing as Dictionary.Add would: Add("n", 1)
            /// then Add("n", 2) leaves 2.
            /// </summary>
            public void Add(string pKey, object pValue)
            {               

                if (_Parameter.ContainsKey(pKey))
                {
                    _Parameter[pKey] = pValue;
                }
                else
                {
                    _Parameter.Add(pKey, pValue);
                }
            }
            public bool Exists(string pKey)
            {
                return _Parameter.ContainsKey(pKey);
            }
            /// <summary>
            /// Returns null for a missing key, so a stored null and an absent key look alike;
            /// Exists tells them apart.
            /// </summary>
            public object Value(string pKey)
            {
                if (_Parameter.ContainsKey(pKey))
                    return _Parameter[pKey];
                else
                    return null;
            }

        }
        /// <summary>
        /// Filled by the caller before Anzeigen so the job can read its inputs from the clsWarten
        /// handed to Start.
        /// </summary>
        public clsWarten_Parameter Parameter = new clsWarten_Parameter();
        #endregion

        private string PTitel
        {
            get
            {
                return this.Titel + "\n";
            }
        }
        public string Titel
        {
            get
            {
                return _Formular.Titel;
            }
            set
            {
                _Formular.Titel = value;

                // Pumps pending window messages so the change is painted even while Start is
                // running in the Shown handler.
                System.Windows.Forms.Application.DoEvents();
            }
        }
        public System.Drawing.Image Picture
        {
            get
            {
                return _Formular.Picture;
            }
            set
            {
                _Formular.Picture = value;

                System.Windows.Forms.Application.DoEvents();
            }
        }
        public IntPtr PictureHandle
        {
            set
            {
                // Converts the icon handle to a bitmap and scales it to 32×32 when its width is
                // not 32; a 16×16 icon becomes 32×32, while only the width is checked.
                System.Drawing.Image pPic = System.Drawing.Icon.FromHandle(value).ToBitmap();
                if (pPic.Width != 32)
                    pPic = pPic.Resize(new System.Drawing.Size(32, 32), true);

                this.Picture = pPic;
            }
        }

        public string InfoText
        {
            get
            {
                return _Formular.InfoText;
            }
            set
            {
                // Unlike the other setters, this assignment goes through ExecuteThreadSafe.
                _Formular.ExecuteThreadSafe(() =>
                {
                    _Formular.InfoText = value;
                });



                System.Windows.Forms.Application.DoEvents();
            }
        }
        public bool bMitAbbrechen
        {
            get
            {
                return _Formular.bMitAbbrechen;
            }
            set
            {
                _Formular.bMitAbbrechen = value;

                System.Windows.Forms.Application.DoEvents();
            }
        }
        public bool bMitFortschritt
        {
            get
            {
                return _Formular.bMitFortschritt;
            }
            set
            {
                _Formular.bMitFortschritt = value;

                System.Windows.Forms.Application.DoEvents();
            }
        }
        public int MinFortschritt
        {
            get
            {
                return _Formular.MinFortschritt;
            }
            set
            {
                _Formular.MinFortschritt = value;

                System.Windows.Forms.Application.DoEvents();
            }
        }

        public int MaxFortschritt
        {
            get
            {
                return _Formular.MaxFortschritt;
            }
            set
            {
                _Formular.MaxFortschritt = value;

                System.Windows.Forms.Application.DoEvents();
            }
        }

        public int Fortschritt
        {
            get
            {
                return _Formular.Fortschritt;
            }
            set
            {
                // The null check lets progress updates after Dispose skip the form, while DoEvents
                // still runs.
                if (_Formular != null)
                {
                    _Formular.Fortschritt = value;
                }

                System.Windows.Forms.Application.DoEvents();
            }
        }

        public decimal Prozent
        {
            // Currency marshalling makes the decimal appear as a COM currency value through the
            // AutoDual interface.
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Currency)]
            get
            {
                return _Formular.Prozent;
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Currency)]
            set
            {
                if (_Formular != null)
                {
                    _Formular.Prozent = value;
                }

                System.Windows.Forms.Application.DoEvents();
            }
        }

        public System.Drawing.Color Hintergrund
        {
            get
            {
                return _Formular.Hintergrund;
            }
            set
            {
                _Formular.Hintergrund = value;

                System.Windows.Forms.Application.DoEvents();
            }
        }

        public int Top
        {
            get
            {
                if (this.inTwips)
                    return _Formular.Top.ScreenPixelY_to_Twips();
                else
                    return _Formular.Top;
            }
            set
            {
                // Setting Top or Left switches StartPosition to Manual so the assigned position is
                // kept when the form is shown; Width and Height do not change it.
                _Formular.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                if (this.inTwips)
                    _Formular.Top = value.Twips_to_ScreenPixelX();
                else
                    _Formular.Top = value;
            }
        }

        public virtual int Left
        {
            get
            {
                if (this.inTwips)
                    return _Formular.Left.ScreenPixelX_to_Twips();
                else
                    return _Formular.Left;
            }
            set
            {
                _Formular.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                if (this.inTwips)
                    _Formular.Left = value.Twips_to_ScreenPixelX();
                else
                    _Formular.Left = value;
            }
        }

        public virtual int Width
        {
            get
            {
                if (this.inTwips)
                    return _Formular.Width.ScreenPixelX_to_Twips();
                else
                    return _Formular.Width;
            }
            set
            {
                if (this.inTwips)
                    _Formular.Width = value.Twips_to_ScreenPixelX();
                else
                    _Formular.Width = value;
            }
        }

        /// <summary>
        /// Always millimetres, whatever inTwips says.
        /// </summary>
        public int Width_in_MM
        {
            get
            {
                return _Formular.Width.ScreenPixelX_to_MM();
            }
            set
            {
                _Formular.Width = value.MM_to_ScreenPixelX();
            }
        }

        public virtual int Height
        {
            get
            {
                if (this.inTwips)
                    return _Formular.Height.ScreenPixelY_to_Twips();
                else
                    return _Formular.Height;
            }
            set
            {
                if (this.inTwips)
                    _Formular.Height = value.Twips_to_ScreenPixelY();
                else
                    _Formular.Height = value;
            }
        }

        public int Height_in_MM
        {
            get
            {
                return _Formular.Height.ScreenPixelY_to_MM();
            }
            set
            {
                _Formular.Height = value.MM_to_ScreenPixelY();
            }
        }



        #endregion

        /// <summary>
        /// Returns _RetVal, the value Start produced; in the debug-test path that is this call's
        /// Start result.
        /// </summary>
        public Object Anzeigen(IWarten pEventKlasse)
        {
            _EKlasse = pEventKlasse;

            bAbgebrochen = false;
            // Handlers are attached on every call, so a second Anzeigen on the same instance adds
            // them again and each would run twice.
            _Formular.cmdAbbrechen.Click += cmdAbbrechen_Click;
            _Formular.Shown += _Formular_Shown;

            if (!cProjekt.DebugModus)
                this.bDebugTest = false;
            else
                if (cTastatur.Shift_gedrückt)
                this.bDebugTest = true;

            // In debug mode a cancel button is forced on when the caller asked for none, and
            // bDebugAbbruch makes clicking it just close the form.
            if (cProjekt.DebugModus && !this.bMitAbbrechen)
            {
                bDebugAbbruch = true;
                _Formular.bMitAbbrechen = true;
            }



            // The debug-test path calls Start and Ende directly without showing the form; property
            // setters still update the hidden form.
            if (bDebugTest == true)
            {
                _RetVal = _EKlasse.Start(this);
                _EKlasse.Ende(this);

                if (bAutoClose)
                    Close();
            }
            else
            {
                EProtokoll.Protokoll.Eintrag("F", "_Formular.Anzeigen();", "");
                _Formular.Anzeigen();
            }

            return _RetVal;
        }

        private void _Formular_Shown(Object sender, EventArgs e)
        {
            EProtokoll.Protokoll.Eintrag("F", "VOR _Formular.BringToFront();", "");

            _Formular.BringToFront();

            EProtokoll.Protokoll.Eintrag("F", "NACH _Formular.BringToFront();", "");


            // Blocks the thread raising Shown for 200 ms before the job starts.
            System.Threading.Thread.Sleep(200);

            EProtokoll.Protokoll.Eintrag("F", "Worker_DoWork: _RetVal = _EKlasse.Start(this)", "");
            // Start and Ende are called directly on the thread raising Shown, one after the other,
            // with _RetVal holding Start's result.
            _RetVal = _EKlasse.Start(this);
            EProtokoll.Protokoll.Eintrag("F", "Worker_DoWork: _RetVal = " + _RetVal?.ToString(), "");

            EProtokoll.Protokoll.Eintrag("F", "Worker_RunWorkerCompleted: _EKlasse.Ende(this);", "");
            _EKlasse.Ende(this);

            if (bAutoClose)
            {
                // Cleared before closing, as Close does.
                bDebugAbbruch = false;
                EProtokoll.Protokoll.Eintrag("F", "Worker_RunWorkerCompleted: _Formular.Close();", "");
                _Formular.Close();
            }
        }

        void cmdAbbrechen_Click(object sender, EventArgs e)
        {
            // A debug close, flagged or by Shift-click, closes the form without setting
            // bAbgebrochen or calling Abbruch.
            if (bDebugAbbruch || (cProjekt.DebugModus && cTastatur.Shift_gedrückt))
            {
                bDebugAbbruch = true;
                Close();
            }
            else
            {
                Abbrechen();
            }
        }

        /// <summary>
        /// Order is flag, optional close, then Abbruch; any exception from Abbruch is swallowed,
        /// including the one raised when no job has been set because Anzeigen never ran.
        /// </summary>
        public void Abbrechen()
        {
            this.bAbgebrochen = true;
            if (bClose_on_Abbechen)
                Close();

            try
            {
                _EKlasse.Abbruch(this);
            }
            catch
            {

            }

        }
        /// <summary>
        /// Closes the form but does not dispose it or null the field, so properties still reach the
        /// form afterwards.
        /// </summary>
        public void Close()
        {
            bDebugAbbruch = false;
            _Formular.Close();
        }

        /// <summary>
        /// Called only from the finalizer; nulling the field makes a second call do nothing.
        /// </summary>
        private void Dispose()
        {
           

            if (_Formular != null)
            {
                _Formular.Close();
                _Formular.Dispose();
                _Formular = null;
            }
        }
    }
}
#pragma warning restore CA1051, CS0108
