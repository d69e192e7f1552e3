using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Dorririo.VelreNor.FrameWork
{
    /// <summary>
    /// COM callback interface for the events of TRFortschritt.
    /// It is exposed to COM through the ComSourceInterfaces attribute.
    /// </summary>
    [Guid("8B6BB928-1B64-423D-BC9C-C9CC00C35A07")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface ITRFortschrittEvents
    {
        /// <summary>
        /// DispId 7 follows the ids 1 to 6 used in ITRFortschritt, so no dispatch id is shared.
        /// </summary>
        [DispId(7)]
        void MouseDownEvent(short Button);
    };

    /// <summary>
    /// The ClassInterfaceAttribute.ClassInterfaceType.None flag tells the
    /// Type Library Exporter (TLBExp.exe) not to generate a dispinterface
    /// for this class. Instead, we use an explicitly defined interface,
    /// and point to it using ComSourceInterfaces.
    /// 
    /// The ComSourceInterfaces attribute is used, because if we didn't do
    /// this, Interop would create an events interface that was a dynamic
    /// interface - meaning late - bindable only. Note that you specify the
    /// clas type, not the interface type.
    /// </summary>

    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ITRFortschrittEvents))]
    [Guid("956D3E99-73A9-4992-92E6-C57F937F6649")]
    [ProgId("SMS17.TR.FW.TRFortschritt")]
    [ComVisible(true)]
    public class TRFortschritt : ProgressBar, ITRFortschritt
    {
        //Define the delegate - parameters must match delegate in C# client code.
        public delegate void OnMouseDownHandler(short Button);
        //Define COM event to alert listeners...
        //...in .NET
        public event OnMouseDownHandler MouseDownEvent;
       
        public TRFortschritt()
        {
            // Must be critical for COM embedded in native container.
            Application.EnableVisualStyles();
            // Starts in continuous mode so that Value shows the percentage text.
            MitFortschritt = true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            //Raise the event in .NET...
            if (MouseDownEvent != null)
            {
                // Only subscribers attached in .NET or through the COM source interface are
                // called. With none attached, nothing is raised.
                MouseDownEvent((short)e.Button);
            }
        }

        public bool MitFortschritt
        {
            get
            {
                return Style == ProgressBarStyle.Continuous;
            }
            set
            {
                Application.EnableVisualStyles();
                // False switches to marquee mode, where Value is not drawn as a percentage.
                Style = value ? ProgressBarStyle.Continuous : ProgressBarStyle.Marquee;
                Refresh();
            }
        }

        public new int Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;
                Refresh();
                // Refresh runs first so that the repaint does not wipe out the percentage text
                // drawn afterwards. The text is skipped at zero and in marquee mode.
                if (value != 0 && MitFortschritt == true)
                {
                    // The "n" format gives two decimals, so 25 becomes "25.00%". The offsets of 10
                    // and 7 pixels place the text near the centre.
                    CreateGraphics().DrawString(Prozent.ToString("n") + "%", new Font("Arial", (float)8.25, FontStyle.Regular), Brushes.Black, new PointF(Width / 2 - 10, Height / 2 - 7));
                }
            }
        }

        public bool SetRed
        {
            set
            {
                // Turning UserPaint on sends painting through OnPaint below, which fills the bar
                // red. Turning it off restores the native drawing.
                SetStyle(ControlStyles.UserPaint, value);
                Refresh();
            }
        }

        /// <summary>
        /// Gets the current position of the progress bar, 
        /// as a percentage of its whole range.
        /// </summary>
        public double Prozent
        {
            get
            {
                // With Minimum 0, Maximum 200 and Value 50 this returns 25. When Maximum equals
                // Minimum the floating-point division yields NaN or infinity and does not throw.
                return (double)(Value - Minimum) / (double)(Maximum - Minimum) * 100;
            }
        }

        /// <summary>
        /// See <see cref="Control.OnPaint"/>
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rec = e.ClipRectangle;

            // Scales the clip width by Value / Maximum and ignores Minimum. A 200-pixel clip with
            // Value 50 and Maximum 100 gives 100 - 4 = 96 pixels of red.
            rec.Width = (int)(rec.Width * ((double)Value / Maximum)) - 4;
            if (ProgressBarRenderer.IsSupported)
                ProgressBarRenderer.DrawHorizontalBar(e.Graphics, e.ClipRectangle);
            rec.Height = rec.Height - 4;
            e.Graphics.FillRectangle(Brushes.Red, 2, 2, rec.Width, rec.Height);
            if (Value != 0)
            {
                e.Graphics.DrawString(Prozent.ToString("n") + "%", new Font("Arial", (float)8.25, FontStyle.Regular), Brushes.Black, new PointF(Width / 2 - 10, Height / 2 - 7));
            }
            // The base paint runs after the custom drawing, so it sees the same Graphics once the
            // red bar and text are in place.
            base.OnPaint(e);
        }

        /// <summary>
        /// Calls the RegisterClass method to register the control as COM-creatable.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterControl(Type t)
        {
            GuardNullType(t, "t");
            GuardTypeIsControl(t);
            String keyname = "CLSID\\" + t.GUID.ToString("B");

            RegistryKey ckey = Registry.ClassesRoot.OpenSubKey(keyname, true);
            // InprocServer32 must already exist under the CLSID key. If it does not, OpenSubKey
            // returns null and the next call throws.
            RegistryKey newkey = ckey.OpenSubKey("InprocServer32", true);

            newkey.SetValue("CodeBase", Assembly.GetExecutingAssembly().CodeBase);
            // The default value names mscoree.dll, so COM loads the CLR, which then uses CodeBase
            // to find this assembly.
            newkey.SetValue(null, System.IO.Path.Combine(Environment.SystemDirectory, "mscoree.dll"));
            newkey.Close();

            ckey.CreateSubKey("Control").Close();

            using (RegistryKey key = ckey.CreateSubKey("MiscStatus"))
            {
                // The flags are combined and stored as a decimal string, which is the form
                // MiscStatus expects.
                const int opaqueReceivesActivate =
                    131072 |
                    256 |
                    128 |
                    16 |
                    1;

                key.SetValue("", opaqueReceivesActivate.ToString(), RegistryValueKind.String);
            }

            using (RegistryKey key = ckey.CreateSubKey("ToolBoxBitmap32"))
            {
                // The ", 101" suffix selects resource 101 in this assembly's file as the toolbox
                // bitmap.
                key.SetValue("", Assembly.GetExecutingAssembly().Location + ", 101", RegistryValueKind.String);
            }

            using (RegistryKey key = ckey.CreateSubKey("TypeLib"))
            {
                // The TypeLib and Version entries come from the assembly's type library identity,
                // so they stay in line with the exported type library.
                Guid g = Marshal.GetTypeLibGuidForAssembly(t.Assembly);
                key.SetValue("", g.ToString("B"), RegistryValueKind.String);
            }

            using (RegistryKey key = ckey.CreateSubKey("Version"))
            {
                Int32 major;
                Int32 minor;
                Marshal.GetTypeLibVersionForAssembly(t.Assembly, out major, out minor);
                key.SetValue("", String.Format("{0}.{1}", major, minor));
            }
            ckey.Close();
        }

        private static void GuardNullType(Type t, string param)
        {
            if (t == null) throw new ArgumentException("The CLR type must be specified.", param);
        }

        private static void GuardTypeIsControl(Type t)
        {
            if (!typeof(Control).IsAssignableFrom(t))
                throw new ArgumentException("Type argument must be a Windows Forms control.");
        }

        /// <summary>
        /// Calls UnregisterClass method to unregister the control and remove
        /// the Registry entries.
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterControl(Type t)
        {
            String keyname = "CLSID\\" + t.GUID.ToString("B");
            // Deletes the whole CLSID key, including the entries that RegisterControl did not
            // write itself.
            Registry.ClassesRoot.DeleteSubKeyTree(keyname);
        }

        /// <summary>
        /// The explicit implementations pass straight through to the ProgressBar members so that
        /// COM clients reach them by the fixed DispIds.
        /// </summary>
        ProgressBarStyle ITRFortschritt.Style
        {
            get
            {
                return Style;
            }
            set
            {
                Style = value;
            }
        }

        int ITRFortschritt.Maximum
        {
            get
            {
                return Maximum;
            }
            set
            {
                Maximum = value;
            }
        }

        int ITRFortschritt.Minimum
        {
            get
            {
                return Minimum;
            }
            set
            {
                Minimum = value;
            }
        }

    }

    /// <summary>
    /// Create a class interface that is visible from COM - we will use this
    /// interface, when we create our instance displayed in the VB.Net Form
    /// at runtime, @see https://msdn.microsoft.com/de-de/library/s3aceazz(v=vs.100).aspx
    /// </summary>
    [Guid("4563058F-401B-413F-8468-D9539CF4F327")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface ITRFortschritt
    {
        [DispId(1)]
        bool MitFortschritt { get; set; }
        [DispId(2)]
        bool SetRed { set; }
        [DispId(3)]
        ProgressBarStyle Style { get; set; }
        [DispId(4)]
        int Maximum { get; set; }
        [DispId(5)]
        int Minimum { get; set; }
        [DispId(6)]
        int Value { get; set; }

    }
}
