/*
 * Collects files and folders under unique names inside the archive, then writes them into a ZIP
 * archive with DotNetZip while a clsWarten dialog shows progress and offers cancelling.
 * Datei_hinzufügen and Verzeichnis_hinzufügen fill dictionaries keyed by the archive name and
 * valued by the source path. Zip_erstellen checks the target file, builds the dialog, passes this
 * object to its Anzeigen and returns that result as a bool. Start, one of the IWarten members,
 * adds all collected entries and saves. During the save, zip_SaveProgress feeds byte progress to
 * the dialog and turns a cancel request into a cancelled save.
 */
using Ionic.Zip;
using Ionic.Zlib;
using Dorririo.VelreNor.FrameWork.Warten;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork.ZIP
{
    /// <summary>
    /// ClassInterfaceType.None generates no class interface, so COM clients reach the object only
    /// through the interfaces it implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class clsZip : System.IDisposable, IWarten
    {
        //	intern
        private clsWarten _Warten;
        #region öffentliche Eigenschaften
        //	öffentliche Eigenschaft
        public string ZIPDatei = string.Empty;
        //	öffentliche Eigenschaft
        public string InfoText = string.Empty;
        //	öffentliche Eigenschaft
        public string Passwort = string.Empty;
        /// <summary>
        /// Archive-wide comment, applied only when non-empty.
        /// </summary>
        public string Anmerkung = string.Empty;
        #endregion
        //	intern
        private Dictionary<string, string> Anhänge = new Dictionary<string, string>();
        //	intern
        private Dictionary<string, string> Kommentare = new Dictionary<string, string>();
        /// <summary>
        /// Maps a folder name in the archive to the folder path without trailing backslashes; Start
        /// stores each folder's files under that name.
        /// </summary>
        private Dictionary<string, string> VAnhänge = new Dictionary<string, string>();
        #region öffentliche Funktionen
        /// <summary>
        /// Fügt eine Datei zur Liste hinzu
        /// </summary>
        /// <param name="pDatei">vollständiger Pfad</param>
        public void Datei_hinzufügen(string pDatei, string pKommentar = "")
        {
            // Dateiexistenz prüfen
            if (File.Exists(pDatei))
            {
                // Name korregieren
                string sDateiname = Path.GetFileName(pDatei);

                // Name im Archiv schon vorhanden?
                if (Anhänge.ContainsKey(sDateiname))
                {
                    // andere Datei?
                    if (!Anhänge[sDateiname].Equals(pDatei, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // Zähler
                        int z = 0;

                        // "Datei (1).txt" erzeugen bis kein Doppelname mehr im Archiv
                        do
                        {
                            // If "Bericht.txt" already maps to a different path (ignoring case),
                            // this tries "Bericht (1).txt", then "Bericht (2).txt", and so on
                            // until the name is free. The same path added again is not stored a
                            // second time.
                            z++;
                            sDateiname = Path.GetFileNameWithoutExtension(pDatei)
                                + " (" + z.ToString() + ")"
                                + Path.GetExtension(pDatei);
                        } while (Anhänge.ContainsKey(sDateiname));

                        // Anhang zur Liste hinzufügen
                        Anhänge.Add(sDateiname, pDatei);
                    }
                }
                else
                {
                    // Anhang zur Liste hinzufügen
                    Anhänge.Add(sDateiname, pDatei);
                }

                // Kommentar vorhanden?
                if (pKommentar.Length > 0)
                {
                    // The comment is keyed by the final archive name, so it follows any counter
                    // renaming.
                    Kommentare.Add(sDateiname, pKommentar);
                }
            }
            else if (Directory.Exists(pDatei))
            {
                // A folder path goes to Verzeichnis_hinzufügen and pKommentar is not used; a path
                // that is neither file nor folder adds nothing.
                Verzeichnis_hinzufügen(pDatei);
            }
        }

        public void Verzeichnis_hinzufügen(string pPfad)
        {
            // Trailing backslashes are removed so the last segment is the folder name:
            // "D:\a\Export\" becomes "D:\a\Export" and sName becomes "Export".
            pPfad = pPfad.TrimEnd('\\');
            if (Directory.Exists(pPfad))
            {
                string sName = pPfad.Substring(pPfad.LastIndexOf('\\') + 1);

                // Name im Archiv schon vorhanden?
                if (VAnhänge.ContainsKey(sName))
                {
                    // andere Datei?
                    if (!VAnhänge[sName].Equals(pPfad, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // Zähler
                        int z = 0;

                        // "Datei (1).txt" erzeugen bis kein Doppelname mehr im Archiv
                        do
                        {
                            // The counter is appended without an extension: a second, different
                            // folder named "Export" becomes "Export (1)".
                            z++;
                            sName = pPfad.Substring(pPfad.LastIndexOf('\\') + 1)
                                + " (" + z.ToString() + ")";
                        } while (VAnhänge.ContainsKey(sName));

                        // Anhang zur Liste hinzufügen
                        VAnhänge.Add(sName, pPfad);
                    }
                }
                else
                {
                    // Anhang zur Liste hinzufügen
                    VAnhänge.Add(sName, pPfad);
                }
            }
        }
        /// <summary>
        /// Startet den Export der Daten öffnet den Warten-Dialog
        /// und erstellt die ZIP-Datei im Hintergrund.
        /// </summary>
        /// <returns>Erfolg</returns>
        public bool Zip_erstellen()
        {
            // keine Datei
            if (ZIPDatei.IsNullOrEmpty())
                return false;

            // vorhandene Datei löschen
            if (File.Exists(ZIPDatei))
            {
                // Any answer other than Yes, including Cancel, keeps the existing file and returns
                // false.
                if (MessageBox.Show("Die ausgewählte Zip-Datei existiert bereits.\n\rSoll die Datei überschrieben werden?", "ZIP-Datei erstellen", MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Hand) != DialogResult.Yes)
                    return false;

                // The existence check right after returns false if the old file is still there.
                File.Delete(ZIPDatei);
                //	Problem beim Löschen
                if (File.Exists(ZIPDatei))
                    return false;
            }
            //	Wartendialog erstellen
            _Warten = new clsWarten
            {
                bMitAbbrechen = true,
                bMitFortschritt = true,
                Titel = "Zip-Datei wird erstellt",
                InfoText = "Die Dateien werden komprimiert!",
                MinFortschritt = 0,
            };
            //	und Zip im Hintergrund ausführen
            return (bool)_Warten.Anzeigen(this);
        }
        #endregion
        //	Interface-Funktion
        public object Start(clsWarten clWarten)
        {
            // *****************
            #region Create the zip
            // *****************

            // neues Zip-File
            using (ZipFile zip = new ZipFile())
            {
                // Passwort zuweisen
                if (Passwort.Length > 0)
                    zip.Password = Passwort;

                // Anmerkung zuweisen
                if (Anmerkung.Length > 0)
                    zip.Comment = Anmerkung;

                // InfoText löschen
                int i = 0;
                // InfoText is rebuilt as a numbered list with blank lines between items, e.g.
                // Anhang 1: "a.txt", Anhang 2: "a (1).txt". The numbering continues through the
                // folders.
                InfoText = string.Empty;
                foreach (KeyValuePair<string, string> sKVP in Anhänge)
                {
                    i = i + 1;
                    if (InfoText.Length > 0)
                        InfoText = InfoText + System.Environment.NewLine + System.Environment.NewLine;
                    InfoText = InfoText + "Anhang " + i.ToString() + ": \"" + sKVP.Key + "\"";

                    // AddFile stores the file under its directory path; setting FileName to the
                    // key puts it at the archive root under its possibly counter-suffixed name.
                    ZipEntry zeNeu = zip.AddFile(sKVP.Value);

                    // verkürzter Name verwenden
                    zeNeu.FileName = sKVP.Key;

                    // hat die Datei einen Kommentar?
                    if (Kommentare.ContainsKey(sKVP.Key))
                        zeNeu.Comment = Kommentare[sKVP.Key];
                }
                foreach (KeyValuePair<string, string> sKVP in VAnhänge)
                {
                    i = i + 1;

                    if (InfoText.Length > 0)
                        InfoText = InfoText + System.Environment.NewLine + System.Environment.NewLine;

                    InfoText = InfoText + "Anhang " + i.ToString() + ": \"" + sKVP.Key + "\"";

                    // With "*" and recursion on, every file below the folder is added under a
                    // directory in the archive named by the key.
                    zip.AddSelectedFiles("*", sKVP.Value, sKVP.Key, true);
                }

                // Standard-Komprimierung
                zip.CompressionLevel = CompressionLevel.Default;

                // Save-Event registrieren
                zip.SaveProgress += new System.EventHandler<SaveProgressEventArgs>(zip_SaveProgress);

                // speichern
                zip.Save(ZIPDatei);

                // Zip-Handle freigeben
                zip.Dispose();

                // hat der Anwender abgebrochen?
                if (_Warten.bAbgebrochen && File.Exists(ZIPDatei))
                    File.Delete(ZIPDatei);

                // Wartendialog schließen
                _Warten.Close();
                // zip_SaveProgress reads this field, so it is cleared only after the save has
                // finished.
                _Warten = null;
            }

            // Success is judged only by the file's existence, so a cancelled save whose file was
            // deleted returns false.
            return File.Exists(ZIPDatei);

            #endregion
        }
        //	Interface-Funktion
        public void Abbruch(clsWarten clWarten)
        {
        }
        //	Interface-Funktion
        public void Ende(clsWarten clWarten)
        {
        }
        //	Funktion
        private void zip_SaveProgress(object sender, SaveProgressEventArgs e)
        {
            // Label mit den Namen der aktuellen Datei versehen
            if (e.CurrentEntry != null)
                _Warten.InfoText = e.CurrentEntry.FileName;

            //	Progressbar auf die Bytes setzen
            if (e.TotalBytesToTransfer > 0)
            {
                // The byte counts refer to the current entry and are cast to int: an entry of 5000
                // bytes halfway through gives MaxFortschritt 5000 and Fortschritt 2500.
                _Warten.MaxFortschritt = (int)e.TotalBytesToTransfer;
                _Warten.Fortschritt = (int)e.BytesTransferred;
            }

            //	zwischendurch den Abbruch-Status von der GUI abrufen
            if (_Warten.bAbgebrochen)
                e.Cancel = true;
        }
        /// <summary>
        /// Holds no resources of its own; the ZipFile is disposed inside Start.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
