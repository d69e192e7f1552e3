using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Tests.QuavoLix
{
    /// <summary>
    /// Runs a window on its own UI thread under Xvfb and drives it with real X key presses (xdotool),
    /// as a user would; screenshots go to the test output folder.
    /// </summary>
    internal sealed class Fenster : IDisposable
    {
        private Form form;

        /// <summary>Shows the window on the UI thread of the tests (one for all windows of the test process, as in an application).</summary>
        public Fenster(Func<Form> erstellen)
        {
            ManualResetEvent gezeigt = new ManualResetEvent(false);
            UiThread.Invoke(() =>
            {
                form = erstellen();
                form.Shown += (s, e) => gezeigt.Set();
                form.Show();
                return form;
            });
            Assert(gezeigt.WaitOne(30000), "window not shown");
            Thread.Sleep(300);
        }

        public T Invoke<T>(Func<T> f)
        {
            return (T)form.Invoke(f);
        }

        /// <summary>The caption of the form shown above the window (a message box or dialog), or null.</summary>
        public string Dialog()
        {
            return Invoke(() => Application.OpenForms.Cast<Form>().Where(x => x != form && x.Visible && !x.InvokeRequired).Select(x => x.GetType().Name + ":" + x.Text).FirstOrDefault());
        }

        /// <summary>Presses keys in the window with this title once it is on screen (xdotool key syntax, e.g. "F5", "Delete", "Return").</summary>
        public static void Taste(string fenstertitel, string taste)
        {
            string suche = "search --onlyvisible --name \"^" + fenstertitel + "$\"";
            Warten(() => Xdotool(suche).Length > 0, "window " + fenstertitel);
            Thread.Sleep(200);
            Xdotool(suche + " windowfocus --sync key " + taste);
        }

        /// <summary>Clicks the middle of the window (a button of a dialog) with this text once it is on screen.</summary>
        public static void Klicken(string fenstertext)
        {
            string suche = "search --onlyvisible --name \"^" + fenstertext + "$\"";
            Warten(() => Xdotool(suche).Length > 0, "window " + fenstertext);
            Thread.Sleep(200);
            Xdotool(suche + " mousemove --sync --window %1 8 8 click 1");
        }

        /// <summary>Clicks a cell of a grid.</summary>
        public void Klicken(DataGridView grid, int zeile, int spalte)
        {
            Klicken(Invoke(() =>
            {
                System.Drawing.Rectangle r = grid.GetCellDisplayRectangle(spalte, zeile, true);
                return grid.PointToScreen(new System.Drawing.Point(r.X + r.Width / 2, r.Y + r.Height / 2));
            }));
        }

        /// <summary>Clicks a point of the screen.</summary>
        public void Klicken(System.Drawing.Point punkt)
        {
            Xdotool("mousemove --sync " + punkt.X + " " + punkt.Y + " click 1");
            Thread.Sleep(300);
        }

        private static string Xdotool(string argumente)
        {
            using (Process p = Process.Start(new ProcessStartInfo("xdotool", argumente) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string ausgabe = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit(10000);
                return ausgabe;
            }
        }

        public static void Warten(Func<bool> bedingung, string was)
        {
            DateTime bis = DateTime.Now.AddSeconds(15);
            while (!bedingung())
            {
                Assert(DateTime.Now < bis, "timed out waiting for " + was);
                Thread.Sleep(100);
            }
        }

        public static void Bildschirmfoto(string name)
        {
            string datei = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".png");
            using (Process p = Process.Start(new ProcessStartInfo("import", "-window root \"" + datei + "\"") { UseShellExecute = false }))
            {
                p.WaitForExit(10000);
            }
        }

        private static void Assert(bool bedingung, string meldung)
        {
            if (!bedingung)
                throw new TimeoutException(meldung);
        }

        public void Dispose()
        {
            form.Invoke(new Action(() => form.Dispose()));
        }
    }
}
