using System.Drawing;

namespace ZenviRa
{
    /// <summary>
    /// The dialog's icon and vendor logos; blank placeholders.
    /// </summary>
    internal static class Resources
    {
        internal static Icon SoftwareCenter
        {
            get { return Icon.FromHandle(new Bitmap(16, 16).GetHicon()); }
        }

        internal static Bitmap logo_sms_neu
        {
            get { return new Bitmap(236, 50); }
        }

        internal static Bitmap Logo_gs
        {
            get { return new Bitmap(236, 50); }
        }
    }
}
