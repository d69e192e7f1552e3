using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// The one UI thread of the test process: every test that makes windows or controls runs its body here.
    /// Mono's Windows Forms reads the X events of all threads through one display connection; windows made on
    /// several threads (xunit runs successive tests on different pool threads) hang it or crash it in XFilterEvent.
    /// </summary>
    internal static class UiThread
    {
        private static readonly Lazy<Control> marshal = new Lazy<Control>(Starten, LazyThreadSafetyMode.ExecutionAndPublication);

        private static Control Starten()
        {
            Control control = null;
            ManualResetEvent bereit = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                bereit.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Name = "UI";
            thread.Start();
            bereit.WaitOne();
            return control;
        }

        /// <summary>Calls f on the UI thread and returns its result (for a test that drives a window from outside).</summary>
        public static T Invoke<T>(Func<T> f)
        {
            return (T)marshal.Value.Invoke(f);
        }

        /// <summary>
        /// Runs a test body on the UI thread; its exception is thrown here. False when it hasn't ended within the time.
        /// Windows the body leaves open are closed after it, so that none is left for the next test.
        /// </summary>
        public static bool Run(Action body, int millisekunden)
        {
            ExceptionDispatchInfo fehler = null;
            IAsyncResult ende = marshal.Value.BeginInvoke(new Action(() =>
            {
                try { body(); }
                catch (Exception ex) { fehler = ExceptionDispatchInfo.Capture(ex); }
                finally
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
                }
            }));
            if (!ende.AsyncWaitHandle.WaitOne(millisekunden)) return false;
            if (fehler != null) fehler.Throw();
            return true;
        }

        public static void Run(Action body)
        {
            Xunit.Assert.True(Run(body, 120000), "UI thread still busy after 2 minutes");
        }
    }
}
