/*
 * Resolves the path of the project's PDF help file and opens it in an external viewer process. The
 * Datei getter fills cProjekt.HilfeDatei lazily whenever the stored path is empty or points to no
 * existing file, so every read may recompute it, while the setter writes straight through.
 * PDFHilfe_anzeigen waits briefly for the file, shows a warning box when it is missing or the
 * viewer cannot start, and otherwise launches the viewer with the quoted path and an optional
 * named destination.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Threading;

namespace Dorririo.VelreNor.FrameWork
{
    static public class Hilfe
    {
        static public string Datei
        {
            get
            {
                // Recomputed on each read while the stored path is empty or its file is absent; an
                // existing file keeps the stored value.
                if ((cProjekt.HilfeDatei.IsNullOrEmpty() || !File.Exists(cProjekt.HilfeDatei)))
                {
                    // Debug mode uses a fixed path, whether or not that file exists.
                    if (cProjekt.DebugModus)
                    {
                        cProjekt.HilfeDatei = @"P:\Win1A-LOHN Plus und Profi\Handbuch\Handbuch.pdf";
                    }
                    else if (!cProjekt.Pfad.IsNullOrEmpty())
                    {
                        try
                        {
                            // Builds the path from cProjekt.Pfad, a Hilfe subfolder and
                            // cProjekt.Bezeichnung plus ".pdf"; if Path.Combine throws, for
                            // example on invalid path characters, the path becomes empty.
                            cProjekt.HilfeDatei = Path.Combine(cProjekt.Pfad, "Hilfe\\" + cProjekt.Bezeichnung + ".pdf");
                        }
                        catch (Exception)
                        {
                            cProjekt.HilfeDatei = "";
                        }
                    }
                    else
                        cProjekt.HilfeDatei = string.Empty;
                }
                return cProjekt.HilfeDatei;
            }
            set
            {
                cProjekt.HilfeDatei = value;
            }
        }

        static public bool PDFHilfe_anzeigen(string pKontext = "")
        {
            // Polls up to 20 times with 100 ms pauses, so it waits at most about 2 seconds for the
            // file to appear.
            for (int i = 0; i < 20; i++)
            {
                if (System.IO.File.Exists(Datei))
                    break;

                Thread.Sleep(100);
            }

            if (!System.IO.File.Exists(Datei))
            {
                System.Windows.Forms.MessageBox.Show("Die benötigte Datei:" + Environment.NewLine + Environment.NewLine + Datei + Environment.NewLine + Environment.NewLine + "konnte nicht gefunden werden!", cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            string pfad = Datei;
            // Adds a leading and a trailing quote when they are absent, so a path containing
            // spaces reaches the viewer as one argument.
            if (pfad.Left(1) != "\"")
                pfad = '\"' + pfad;

            if (pfad.Right(1) != "\"")
                pfad += '\"';

            Process p = new Process();
            // With a context the viewer is asked to open at the named destination of that name.
            if (!pKontext.IsNullOrEmpty())
                p.StartInfo.Arguments = pfad + " -esc-to-exit -nameddest \"" + pKontext.ToString() + "\"";
            else
                p.StartInfo.Arguments = pfad + " -esc-to-exit";

            p.StartInfo.FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Quaviro\SumatraPDF.exe");

            if (SystemInfos.OSVersionInfo.IsWindows7OrGreater)
            {
                p.StartInfo.Verb = "runas";
            }

            p.StartInfo.UseShellExecute = false;
            // A start failure, such as a missing viewer executable, is shown as a warning and
            // reported by returning false.
            try
            {
                p.Start();
                return true;
            }
            catch (Exception oErr)
            {
                System.Windows.Forms.MessageBox.Show("Beim Aufruf der Hilfe trat folgen der Fehler auf:" + Environment.NewLine + Environment.NewLine + oErr.Message, cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }
    }
}
