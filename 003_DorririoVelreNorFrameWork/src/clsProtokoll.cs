/*
 * Keeps a rolling XML event log: callers use clsProtokoll, which prefixes the program title with
 * the Solution value and hands the entry to clsDaten. clsDaten holds the rows in a DataSet, writes
 * the whole set to Protokoll.xml after every entry, and rotates it into numbered archive files
 * once 1000 rows are reached. Repeated ZeitID values are tracked to record the seconds between
 * entries. Reading merges the current file with all archives into one DataSet, which is formatted
 * as strings, exported to a file or shown in a form.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dorririo.VelreNor.FrameWork
{
    /// <summary>
    /// Owns the in-memory log table and the file it is mirrored to; the same DataSet instance is
    /// reused across rotations.
    /// </summary>
    internal class clsDaten
    {
        /// <summary>
        /// Maximum archive number; archives run from name1.xml (newest) to name50.xml (oldest).
        /// </summary>
        private const byte cDateiAnzahl = 50;
        public string XMLDatei;
        private readonly object _lock = new object();
        /// <summary>
        /// Last time each ZeitID was logged, held only in memory, so durations restart after the
        /// process ends.
        /// </summary>
        private Dictionary<string, DateTime> lstDauerIDs = new Dictionary<string, DateTime>();
        public DataSet dsXML = new DataSet("dsProtokoll");
        /// <summary>
        /// Builds the schema before loading, because ReadXml with IgnoreSchema keeps only data that
        /// matches existing columns. A missing or unreadable file is ignored and the log starts
        /// empty.
        /// </summary>
        public clsDaten(string pXMLDatei)
        {
            XMLDatei = pXMLDatei;
            DataTable dtProtokoll = dsXML.Tables.Add("tblProtokoll");
            dtProtokoll.Columns.Add("ID", typeof(Guid));
            dtProtokoll.Columns.Add("Typ", typeof(byte));
            dtProtokoll.Columns.Add("Datum", typeof(DateTime));
            dtProtokoll.Columns.Add("Millisek", typeof(double));
            dtProtokoll.Columns.Add("Programm", typeof(string));
            dtProtokoll.Columns.Add("Teilprogramm", typeof(string)).AllowDBNull = true;
            dtProtokoll.Columns.Add("Datei", typeof(string)).AllowDBNull = true;
            dtProtokoll.Columns.Add("Prozedur", typeof(string)).AllowDBNull = true;
            dtProtokoll.Columns.Add("Parameter", typeof(string)).AllowDBNull = true;
            dtProtokoll.Columns.Add("Zeile", typeof(string)).AllowDBNull = true;
            dtProtokoll.Columns.Add("Benutzer", typeof(string)).AllowDBNull = true;
            dtProtokoll.Columns.Add("Text", typeof(string)).AllowDBNull = true;
            dtProtokoll.Columns.Add("ZeitID", typeof(string)).AllowDBNull = true;
            dtProtokoll.Columns.Add("Dauer_in_Sek", typeof(decimal)).AllowDBNull = true;
            // Affects only views of the table; rows are physically ordered by InsertAt at index 0.
            dtProtokoll.DefaultView.Sort = "Datum DESC";

            try
            {
                if (System.IO.File.Exists(XMLDatei))
                {
                    dsXML.ReadXml(XMLDatei, XmlReadMode.IgnoreSchema);
                }
            }
            catch (Exception)
            {
            }
        }
        #region Methoden
        /// <summary>
        /// Stored as a byte in the Typ column and turned back into its name by Einträge.
        /// </summary>
        public enum Typen : int
        {
            Hinweis = 0,
            Fehler = 1,
            Warnung = 2
        }
        public void Eintrag(string pAppTitel, string pEintrag, string pZeitID)
        {
            Protokoll(pAppTitel, Typen.Hinweis, pEintrag, pZeitID);
        }
        public void Fehler(string pAppTitel, string pFehlerText)
        {
            Protokoll(pAppTitel, Typen.Fehler, pFehlerText);
        }
        /// <summary>
        /// The lock covers adding the row, writing the file and rotating, so calls through the same
        /// clsDaten instance cannot interleave. Any exception is swallowed and only shown in debug
        /// or development mode.
        /// </summary>
        public void Protokoll(string pAppTitel, Typen pTyp, string pText, string pZeitID = null)
        {
            lock(_lock)
            try
            {
                using (DataTable dtTab = dsXML.Tables["tblProtokoll"])
                {
                    DataRow neueZeile = dtTab.NewRow();
                    // Static per process, so every row written in one session carries the same ID.
                    neueZeile["ID"] = clsProtokoll.ProtokollID;
                    neueZeile["Typ"] = pTyp;
                    neueZeile["Datum"] = DateTime.Now.ToLocalTime();
                    // Milliseconds since midnight, e.g. 01:00:00.500 gives 3600500.
                    neueZeile["Millisek"] = (DateTime.Now - new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day)).TotalMilliseconds;
                    neueZeile["Programm"] = pAppTitel;
                    neueZeile["Text"] = pText;
                    neueZeile["Benutzer"] = Environment.UserName;
                    if (pZeitID != null && pZeitID.Trim().Length > 0)
                    {
                        neueZeile["ZeitID"] = pZeitID;

                        // A ZeitID may hold several keys separated by '|'. For each known key the
                        // gap since its last use is stored and its timestamp reset; unknown keys
                        // are only registered. With "A|B", A last seen 2.5 s ago and B new,
                        // Dauer_in_Sek becomes 2.5; if several keys are known, the last one's gap
                        // wins.
                        foreach (string id in pZeitID.Split('|'))
                        {
                            //Falls es die ID bereits gibt
                            if (lstDauerIDs.ContainsKey(id))
                            {
                                TimeSpan dif = DateTime.Now - lstDauerIDs[id];
                                lstDauerIDs[id] = DateTime.Now;
                                neueZeile["Dauer_in_Sek"] = Math.Round(dif.TotalMilliseconds/ 1000d, 3);
                            }
                            else
                            {
                                lstDauerIDs.Add(id, DateTime.Now);
                            }
                        }
                    }

                    // Newest rows sit at the top, so each file reads newest first.
                    dtTab.Rows.InsertAt(neueZeile, 0);
                    dtTab.AcceptChanges();
                }
                // The whole set is rewritten on every entry, before rotation, so the row that
                // reaches 1000 lands in the archive.
                dsXML.WriteXml(XMLDatei, XmlWriteMode.IgnoreSchema);

                #region Protokoll-Dateien erstellen
                {
                    if (dsXML.Tables["tblProtokoll"].Rows.Count >= 1000)
                    {
                        // Shifts archives from the highest number down (49 to 50, then 48 to 49,
                        // ... 1 to 2), so no file is overwritten before it has moved. A target
                        // that exists is deleted first because File.Move fails on an existing
                        // destination; the old 50th file is dropped this way.
                        for (int i = cDateiAnzahl - 1; i > 0; i--)
                        {
                            var protDateiAkt = Path.Combine(Path.GetDirectoryName(XMLDatei), Path.GetFileNameWithoutExtension(XMLDatei) + i + ".xml");
                            var protNewDatei = Path.Combine(Path.GetDirectoryName(XMLDatei), Path.GetFileNameWithoutExtension(XMLDatei) + (i + 1) + ".xml");

                            if (System.IO.File.Exists(protDateiAkt) && System.IO.File.Exists(protNewDatei))
                                System.IO.File.Delete(protNewDatei);

                            if (System.IO.File.Exists(protDateiAkt))
                                System.IO.File.Move(protDateiAkt, protNewDatei);
                        }

                        // After the shift, slot 1 is free and takes the current file.
                        var protDatei = Path.Combine(Path.GetDirectoryName(XMLDatei), Path.GetFileNameWithoutExtension(XMLDatei) + "1.xml");
                        if (System.IO.File.Exists(XMLDatei) && System.IO.File.Exists(protDatei))
                            System.IO.File.Delete(protDatei);

                        if (System.IO.File.Exists(XMLDatei))
                            System.IO.File.Move(XMLDatei, protDatei);

                        // Empties the rows but keeps the schema, so the next entry starts a new
                        // Protokoll.xml.
                        dsXML.Clear();
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                if (cProjekt.DebugModus || clsProtokoll.Entwicklunsgmodus() >= 3)
                    MessageBox.Show("Fehler in der Funktion \"Eintrag\":" + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.ToString());
            }
        }
        /// <summary>
        /// Returns a separate DataSet: a schema clone is filled from the current file and then from
        /// archives 1 to 50. Each ReadXml appends, so rows come out roughly newest first. Unlike
        /// the constructor, read errors propagate to the caller.
        /// </summary>
        public DataSet ProtokollEinträge()
        {
            var x = dsXML.Clone();
            x.Clear();

            if (System.IO.File.Exists(XMLDatei))
            {
                x.ReadXml(XMLDatei, XmlReadMode.IgnoreSchema);
            }

            for (int i = 1; i <= cDateiAnzahl; i++)
            {
                var protDatei = Path.Combine(Path.GetDirectoryName(XMLDatei), Path.GetFileNameWithoutExtension(XMLDatei) + i + ".xml");

                if (System.IO.File.Exists(protDatei))
                {
                    x.ReadXml(protDatei, XmlReadMode.IgnoreSchema);
                }
            }

            return x;
        }
        #endregion
    }

    /// <summary>
    /// Process-wide shared instance plus the name of the assembly that holds this code.
    /// </summary>
    public static class EProtokoll
    {
        #region Felder und Konstanten
        public static string AssemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
        public static clsProtokoll Protokoll = new clsProtokoll();
        #endregion
    }

    /// <summary>
    /// Exposed to COM with an automatically generated dual interface under a fixed GUID.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("2d1280aa-5689-4e0a-8d7d-af00eced0414")]
    public class clsProtokoll
    {
        #region Felder und Konstanten
        internal static Guid ProtokollID = Guid.NewGuid();
        #endregion

        #region Variablen und Properties
        /// <summary>
        /// Reads the development level from the current user's registry; a missing key or value
        /// yields 0. A level of 3 or more turns on error message boxes throughout.
        /// </summary>
        internal static int Entwicklunsgmodus()
        {
            RegistryKey rKeyEntw = Registry.CurrentUser.OpenSubKey(@"Software\VB and VBA Program Settings\Win1A-LOHN PLUS\Einstellungen");

            if (rKeyEntw != null)
            {
                return Convert.ToInt16(rKeyEntw.GetValue("Entwicklungsmodus", 0));
            }

            return 0;
        }
        private string mySolution;
        public string Solution
        {
            get
            {
                return mySolution;
            }

            // '&' is replaced by '/'. Assigning null throws inside the try, is caught, and leaves
            // the previous value in place.
            set
            {
                try
                {
                    mySolution = value.Replace("&", "/");
                }
                catch (Exception ex)
                {
                    if (Entwicklunsgmodus() >= 3)
                        MessageBox.Show("Fehler in der Funktion \"Solution\":" + Environment.NewLine + ex.Message);
                }
            }
        }
        #endregion

        #region Konstruktoren und Initialisierung
        public clsProtokoll()
        {
        }
        #endregion

        #region Hilfsroutinen
        #region AppTitel_zusammensetzen
        /// <summary>
        /// Solution "S" with title "App&amp;X" gives "S.App/X"; an empty title gives "S"; an empty
        /// Solution leaves the title unchanged, including any '&amp;'.
        /// </summary>
        private void AppTitel_zusammensetzen(ref string pAppTitel)
        {
            try
            {
                if (!string.IsNullOrEmpty(mySolution) && !string.IsNullOrEmpty(pAppTitel))
                {
                    pAppTitel = mySolution + "." + pAppTitel.Replace("&", "/");
                }
                else if (!string.IsNullOrEmpty(mySolution))
                {
                    pAppTitel = mySolution; 
                }
            }
            catch (Exception ex)
            {
                if (Entwicklunsgmodus() >= 3)
                    MessageBox.Show("Fehler in der Funktion \"AppTitel_zusammensetzen\":" + Environment.NewLine + ex.Message);
            }
        }
    #endregion
    #endregion

    #region Methoden    
    /// <summary>
    /// Each clsProtokoll gets its own clsDaten and lock, but all instances write the same file
    /// under the common program files folder.
    /// </summary>
    private clsDaten clDaten = new clsDaten(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"SMS Shared\Win1A-LOHN Plus & Profi\Protokolle\Protokoll.xml"));
        #region öffentliche Methoden
        /// <summary>
        /// The default ZeitID "Standard" means successive EintragZ calls without an ID record the
        /// seconds between them.
        /// </summary>
        public void EintragZ(string pAppTitel, string pEintrag, string pZeitID = "Standard")
        {
            try
            {
                AppTitel_zusammensetzen(ref pAppTitel);

                clDaten.Eintrag(pAppTitel, pEintrag, pZeitID);
            }
            catch (Exception ex)
            {
                if (Entwicklunsgmodus() >= 3)
                    MessageBox.Show("Fehler in der Funktion \"EintragZ\":" + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// The empty default ZeitID leaves ZeitID and Dauer empty, so no timing is tracked.
        /// </summary>
        public void Eintrag(string pAppTitel, string pEintrag, string pZeitID = "")
        {
            try
            {
                AppTitel_zusammensetzen(ref pAppTitel);

                clDaten.Eintrag(pAppTitel, pEintrag, pZeitID);
            }
            catch (Exception ex)
            {
                if (Entwicklunsgmodus() >= 3)
                    MessageBox.Show("Fehler in der Funktion \"Eintrag\":" + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Logged as type Fehler, without a ZeitID.
        /// </summary>
        public void Fehler(string pAppTitel, string pFehlerText)
        {
            try
            {
                AppTitel_zusammensetzen(ref pAppTitel);

                clDaten.Fehler(pAppTitel, pFehlerText);
            }
            catch (Exception ex)
            {
                if (Entwicklunsgmodus() >= 3)
                    MessageBox.Show("Fehler in der Funktion \"Fehler\":" + Environment.NewLine + ex.Message);
            }
        }
        public bool Liste_leeren()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                if (Entwicklunsgmodus() >= 3)
                    MessageBox.Show("Fehler beim Löschen der Ereinisliste \"Nordwind-Software\":" + Environment.NewLine + ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Builds one string per row: "Typ|Programm|date|time|Millisek|Text", then a user line. A
        /// DBNull field converts to an empty string, so the trim checks skip empty ZeitID and
        /// Dauer. On error, the entries collected so far are returned.
        /// </summary>
        public string[] Einträge()
        {
            List<string> lstAusgabe = new List<string>();

            try
            {
                foreach (DataRow dr in clDaten.ProtokollEinträge().Tables["tblProtokoll"].Rows)
                {
                    DateTime prDatum = (DateTime)dr["Datum"];
                    string eintrag = ((clsDaten.Typen)((byte)dr["Typ"])).ToString() + "|" + dr["Programm"].ToString() + "|" + prDatum.ToShortDateString() + "|" +
                                    prDatum.ToLongTimeString() + "|" + dr["Millisek"].ToString() + "|" + dr["Text"].ToString() + Environment.NewLine + "Benutzer: " + dr["Benutzer"].ToString();

                    if (dr["ZeitID"] != null && dr["ZeitID"].ToString().Trim().Length > 0)
                    {                        
                        eintrag += Environment.NewLine + Environment.NewLine + "Zeit-ID: " + dr["ZeitID"].ToString();
                    }

                    if (dr["Dauer_in_Sek"] != null && dr["Dauer_in_Sek"].ToString().Trim().Length > 0)
                    {
                        eintrag += Environment.NewLine + "Dauer: " + dr["Dauer_in_Sek"].ToString();
                        // Dauer is added twice: once on its own line and once appended after a
                        // '|'.
                        eintrag += ("|" + dr["Dauer_in_Sek"].ToString());
                    }

                    lstAusgabe.Add(eintrag);
                }
            }
            catch (Exception ex)
            {
                if (cProjekt.DebugModus || Entwicklunsgmodus() >= 3)
                    MessageBox.Show("Fehler in der Funktion \"Einträge\":" + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.ToString());
            }

            return lstAusgabe.ToArray();
        }

        /// <summary>
        /// A failed delete is ignored; WriteXml then overwrites the file or fails. Returns true
        /// only if the merged log was written.
        /// </summary>
        public bool Protokolle_exportieren(string pDatei)
        {
            try
            {                
                #region Vorhandene Datei entfernen
                if (System.IO.File.Exists(pDatei))
                    System.IO.File.Delete(pDatei);
                #endregion
            }
            catch (Exception) { }

            #region Neue Datei erstellen
            try
            {
                var x = clDaten.ProtokollEinträge();
                x.WriteXml(pDatei, XmlWriteMode.IgnoreSchema);
                return true;
            }
            catch (Exception) { }               
            #endregion

            return false;
        }
        
        /// <summary>
        /// Passes the merged current and archived entries to the form's Anzeigen method.
        /// </summary>
        public void Protokoll_anzeigen()
        {
            frmProtokoll frmPro = new frmProtokoll();
            frmPro.Anzeigen(clDaten.ProtokollEinträge());
        }
        #endregion
    #endregion
    }
}
