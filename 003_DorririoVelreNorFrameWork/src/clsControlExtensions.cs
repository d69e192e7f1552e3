/*
 * Adds WinForms helpers built on two user32 imports. SynchronizedInvoke runs an action on the
 * thread that owns an ISynchronizeInvoke target, calling it directly when no marshaling is needed.
 * AllowWindowlessMove hooks one shared MouseMove handler onto a form and its given controls, so a
 * left-button drag on any of them moves the form.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork
{
    public static class clsControlExtensions
    {
        #region Dlls

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        #endregion

        public static void SynchronizedInvoke(this System.ComponentModel.ISynchronizeInvoke sync, Action action)
        {
            // If the invoke is not required, then invoke here and get out.
            if (false == sync.InvokeRequired)
            {
                // Execute action.
                action();

                // Get out.
                return;
            }

            // Marshal to the required context.
            sync.Invoke(action, new object[] { });
        }

        public static void AllowWindowlessMove(this Form frm, params Control[] controls)
        {
            // Each call adds another subscription, so calling it twice for the same form runs the
            // handler twice per move.
            frm.MouseMove += frm_MouseMove;
            foreach (var control in controls)
            {
                control.MouseMove += frm_MouseMove;
            }
        }

        static void frm_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Capture is released before SendMessage so the form's window can take over the
                // pressed mouse; a control must sit on a form, since FindForm's result is used
                // directly.
                ReleaseCapture();
                IntPtr? handle = null;
                if (sender is Form)
                    handle = ((Form)sender).Handle;
                else if (sender is Control)
                    handle = ((Control)sender).FindForm().Handle;
                // http://www.pinvoke.net/default.aspx/user32/SendMessage.html?diff=y

                if (handle.HasValue)
                    SendMessage(handle.Value, 0xA1, 0x2, 0);
            }
        }


    }
}
