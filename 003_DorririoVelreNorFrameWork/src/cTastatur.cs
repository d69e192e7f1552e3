/*
 * Reports whether Shift or Ctrl is held at the moment of the call by masking the flags in
 * Control.ModifierKeys.
 */
namespace Dorririo.VelreNor.FrameWork
{
    public static class cTastatur
    {
        public static bool Shift_gedrückt
        {
            get { return ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift); }
        }

        public static bool Ctrl_gedrückt
        {
            get { return ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control); }
        }
    }
}
