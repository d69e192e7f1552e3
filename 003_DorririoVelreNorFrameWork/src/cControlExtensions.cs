/*
 * Extension helpers for WinForms controls: they bring forward the tab page that holds a control,
 * run delegates on a control's UI thread, raise an event that may have no handlers, and list all
 * nested child controls. The tab lookup climbs the Parent chain. The child lookups recurse down
 * the Controls collections and run lazily, only when the result is enumerated.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Win.UltraWinTabControl;

namespace Dorririo.VelreNor.FrameWork
{
    public static class cControlExtensions
    {
        /// <summary>
        /// Selects the tab of the nearest enclosing UltraTabPageControl, so a control on a hidden
        /// page becomes visible; with no such ancestor nothing happens.
        /// </summary>
        public static void CheckTabControl(this Control referenceControl)
        {
            var controlTabPage = TabPageControl_von_Control(referenceControl);
            if (controlTabPage != null)
                controlTabPage.Tab.Selected = true;
        }
        /// <summary>
        /// Climbs one Parent per call, and the first UltraTabPageControl ancestor wins, so with
        /// nested tab controls only the innermost page is found.
        /// </summary>
        private static UltraTabPageControl TabPageControl_von_Control(Control pControl)
        {
            if (pControl.Parent != null)
            {
                if (pControl.Parent is UltraTabPageControl)
                {
                    return (UltraTabPageControl)pControl.Parent;
                }
                else
                {
                    return TabPageControl_von_Control(pControl.Parent);
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Invoke is synchronous: a worker thread waits until the UI thread has run the action.
        /// </summary>
        public static void ExecuteThreadSafe(this Control control, Action action)
        {
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }
        public static void InvokeIfRequired(this Control control, MethodInvoker action)
        {
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }
        public static void SafeInvoke<T>(this EventHandler<T> evt, object sender, T e) where T : EventArgs
        {
            evt?.Invoke(sender, e);
        }

        /// <summary>
        /// Each child's own descendants come before the direct children, e.g. a form with panel P
        /// holding button B yields B, then P.
        /// </summary>
        public static IEnumerable<Control> GetChildControls(this Control control)
        {
            var controls = control.Controls.Cast<Control>();

            return controls.SelectMany(ctrl => GetChildControls(ctrl)).Concat(controls);
        }
        /// <summary>
        /// Compares exact runtime types, so subclasses of type are left out.
        /// </summary>
        public static IEnumerable<Control> GetChildControls(this Control control, System.Type type)
        {
            var controls = control.Controls.Cast<Control>();

            return controls.SelectMany(ctrl => GetChildControls(ctrl, type)).Concat(controls).Where(c => c.GetType() == type);
        }        
    }
}
