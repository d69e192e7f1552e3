// Stand-in for DevExpress.Utils (DevExpress WinForms suite): appearance, format and mouse-argument
// types used by the QuavoLix grid controls.
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }

    public enum FormatType { None, Numeric, DateTime, Custom }

    public enum HorzAlignment { Default, Near, Center, Far }

    /// <summary>Display format of a column: a composite format such as "{0:n2} %".</summary>
    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; } = string.Empty;

        public string Format(object value)
        {
            if (value == null || string.IsNullOrEmpty(FormatString))
                return value?.ToString();
            return FormatString.Contains("{0") ? string.Format(FormatString, value) : string.Format("{0:" + FormatString + "}", value);
        }
    }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
    }

    public class AppearanceOptions
    {
        public bool UseTextOptions { get; set; }
    }

    public class AppearanceObject
    {
        private Font font;
        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();

        /// <summary>Null falls back to the default control font.</summary>
        public Font Font
        {
            get { return font ?? Control.DefaultFont; }
            set { font = value; }
        }
    }

    /// <summary>Mouse arguments that a handler can mark as handled.</summary>
    public class DXMouseEventArgs : MouseEventArgs
    {
        public DXMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta) : base(button, clicks, x, y, delta) { }

        public bool Handled { get; set; }

        public static DXMouseEventArgs GetMouseArgs(MouseEventArgs e)
        {
            return e as DXMouseEventArgs ?? new DXMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
        }
    }
}
