/*
 * Tree view that swallows left-button double-clicks (0x0203) instead of passing them on, so the
 * default double-click behaviour never runs; all other messages go through unchanged.
 */
using System.Windows.Forms;

namespace Dorririo.VelreNor.PersonalVerrechnung.KommSt
{
    public class NoClickTree : TreeView
    {
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x0203) //WM_LBUTTONDBLCLK
            {
                m.Result = System.IntPtr.Zero;
            }
            else
            {
                base.WndProc(ref m);
            }
        }
    }
}
