using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Tests.DorteDor
{
    /// <summary>
    /// Plays the user while the program shows its dialogs modally: start runs the click that opens them;
    /// a timer on the same thread hands each new top form to act (once per call, while act returns false
    /// it is called again on the next tick). Clicks that open a modal dialog go through Later.
    /// </summary>
    internal static class FormDriver
    {
        public static void Run(Action start, Func<Form, bool> act, int timeoutSeconds = 60)
        {
            DateTime until = DateTime.Now.AddSeconds(timeoutSeconds);
            HashSet<Form> done = new HashSet<Form>();
            bool busy = false;
            Exception failure = null;
            using (Timer timer = new Timer { Interval = 150 })
            {
                timer.Tick += (s, e) =>
                {
                    if (busy) return;
                    busy = true;
                    try
                    {
                        Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => !f.InvokeRequired && f.Visible && !done.Contains(f));
                        if (DateTime.Now > until)
                        {
                            failure = new TimeoutException("dialog left open: " + (top == null ? "-" : top.GetType().Name + " " + top.Text));
                            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) f.Close();
                        }
                        else if (top != null && act(top))
                        {
                            done.Add(top);
                        }
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) f.Close();
                    }
                    finally
                    {
                        busy = false;
                    }
                };
                timer.Start();
                start();
                timer.Stop();
            }
            if (failure != null) throw new Exception("FormDriver: " + failure.Message, failure);
        }

        /// <summary>Runs a click after the current tick, so a dialog it opens doesn't hold the timer.</summary>
        public static void Later(Control control, Action action)
        {
            control.BeginInvoke(action);
        }

        public static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>The text of a message box (Mono's MessageBoxForm keeps it in a private field).</summary>
        public static string MessageText(Form box)
        {
            var field = box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return field == null ? box.Text : (string)field.GetValue(box);
        }
    }
}

namespace Tests.DorteDor
{
    /// <summary>
    /// The DorteDor tests run alone: their windows share the thread-wide open-form list, and Mono's
    /// shell-execute (remote maintenance) is not safe beside other tests starting processes.
    /// </summary>
    [Xunit.CollectionDefinition("DorteDor", DisableParallelization = true)]
    public class DorteDorCollection
    {
    }
}
