/*
 * Builds a municipal tax return as XML from a producer record (clsHersteller) and the selected
 * KommSt messages, checks it against an embedded XSD schema, then saves it to disk or uploads it
 * through a web service client, writing a text protocol next to the XML file. Anzeigen stores the
 * optional IKommStEvents callback in clEvents and opens frmKommst with this instance. The Raise
 * helpers and the save and send paths read clEvents later, so Anzeigen has to run first for
 * callbacks to take effect. When bArbeitsSchablone_aktiv is set and a callback is present, message
 * boxes, the countdown, too-long file names and created-file notices go to the callback. The Test
 * methods fill embedded PDF templates with generated numbers and show the combined result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Runtime.InteropServices;
using System.Xml;
using Dorririo.VelreNor.FrameWork;
using Dorririo.VelreNor.FrameWork.PDF;
using WelnoVex;

namespace Dorririo.VelreNor.PersonalVerrechnung.KommSt {
    /// <summary>
    /// AutoDual with ComVisible exposes the public members to COM clients through a dual interface.
    /// Members marked ComVisible(false), such as the XML property, are left out of it.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class clsKommSt {
        /// <summary>
        /// Calls each IKommStEvents callback once, in a fixed order, and shows a message box naming
        /// the callback before each call. lRetwert is passed by ref to both VB6MsgBox and
        /// FormFensterCountdownAnzeigen, so the second call starts from whatever value the first
        /// one wrote.
        /// </summary>
        public void RunTest(IKommStEvents pKlasse) {
            MessageBox.Show("DateienMailen");
            pKlasse.DateienMailen();

            // Starts as DialogResult.OK, which is 1. The callbacks receive and return button
            // results as short values.
            short lRetwert = (short)DialogResult.OK;

            MessageBox.Show("VB6MsgBox");
            pKlasse.VB6MsgBox("Dies ist ein Test", (short)MessageBoxButtons.OKCancel, (short)MessageBoxIcon.Error, ref lRetwert, (short)MessageBoxDefaultButton.Button1);

            MessageBox.Show("VB6MsgBoxLog");
            pKlasse.VB6MsgBoxLog("Dies ist ein Test");


            MessageBox.Show("DateiNameZuLang");
            String sTemp = "TestDatei.txt";
            // sTemp is passed by ref, so a name changed by DateiNameZuLang is the one reported to
            // DateiErstellt together with the number 99.
            pKlasse.DateiNameZuLang(ref sTemp);

            MessageBox.Show("DateiErstellt");
            pKlasse.DateiErstellt(sTemp, 99);

            MessageBox.Show("FormFensterCountdownAnzeigen");
            pKlasse.FormFensterCountdownAnzeigen(ref lRetwert);
        }

        /// <summary>
        /// The list of producers. Anzeigen inserts the active producer at index 0, which is the
        /// slot AktHersteller falls back to.
        /// </summary>
        public Hersteller_Collection Hersteller = new Hersteller_Collection();
        /// <summary>
        /// The messages to export. XML, DateiName and the protocol only use the Ausgewählte subset
        /// of this collection.
        /// </summary>
        public KommSt_Meldung_Collection Meldungen = new KommSt_Meldung_Collection();
        /// <summary>
        /// An explicit override for AktHersteller. It stays null until something assigns it through
        /// the setter.
        /// </summary>
        private clsHersteller _Hersteller;
        /// <summary>
        /// Resolves the producer in three steps: the explicitly set one, then the first entry in
        /// Hersteller, then a new object. The new object is built fresh on every read and is not
        /// cached.
        /// </summary>
        public clsHersteller AktHersteller {
            get {
                if (_Hersteller != null)
                    return _Hersteller;
                else if (Hersteller.Count > 0)
                    return Hersteller[0];
                else {
                    clsHersteller clHersteller = new clsHersteller();
                    // When the stored name is "Steuerliche Vertretung", the fields are not copied
                    // from the settings. The object is returned as clsHersteller's constructor
                    // leaves it.
                    if (Properties.Settings.Default.Hersteller_Name != "Steuerliche Vertretung") {
                        clHersteller.Name = Properties.Settings.Default.Hersteller_Name;
                        clHersteller.Zusatz = Properties.Settings.Default.Hersteller_Zusatz;
                        clHersteller.Strasse = Properties.Settings.Default.Hersteller_Strasse;
                        clHersteller.Land = Properties.Settings.Default.Hersteller_Land;
                        clHersteller.PLZ = Properties.Settings.Default.Hersteller_PLZ;
                        clHersteller.Ort = Properties.Settings.Default.Hersteller_Ort;
                        clHersteller.FANr = Properties.Settings.Default.Hersteller_FANr;
                        clHersteller.StNr = Properties.Settings.Default.Hersteller_StNr;
                        clHersteller.Telefon = Properties.Settings.Default.Hersteller_Telefon;
                    }
                    return clHersteller;
                }
            }
            set { _Hersteller = value; }
        }

        /// <summary>
        /// Opens frmHerstellerDaten for the given producer and passes back whatever its Anzeigen
        /// returns.
        /// </summary>
        public bool Hersteller_anzeigen(clsHersteller Hersteller) {
            frmHerstellerDaten frm = new frmHerstellerDaten();
            return frm.Anzeigen(Hersteller);
        }

        /// <summary>
        /// Export files taken from the messages when the work template is active. Anzeigen adds
        /// each path only once.
        /// </summary>
        internal List<String> dicDateien = new List<string>();
        private String _DefaultPfad = String.Empty;

        public int PaketNummer { get; set; }
        /// <summary>
        /// Set when the object is created and refreshed each time DateiName generates a name.
        /// Protokoll_erstellen prints it as the export date.
        /// </summary>
        private DateTime _Zeitpunkt = DateTime.Now;
        public DateTime Erstellungsdatum { get; set; }

        private String _DateiName = String.Empty;
        /// <summary>
        /// Mirrors the last value passed to the DateiName setter. The getter never reads it.
        /// </summary>
        public String DateiNameGesetzt = String.Empty;

        public bool bArbeitsSchablone_aktiv { get; set; }
        public bool bVorschau { get; set; }
        public bool bDateiÜberschreiben { get; set; }
        public bool bFehler { get; set; }
        public bool bAbgebrochen { get; set; }
        public int PasswortVergabeTyp { get; set; }
        public String Passwort { get; set; }
        public bool PasswortEingabe_anzeigen { get; set; }
        public ENUM_KommSt_DefaultAuswahl DefaultAuswahl { get; set; }

        /// <summary>
        /// With overwriting on by default, Datei_prüfen recycles an existing file without asking
        /// the user.
        /// </summary>
        public clsKommSt() {
            bDateiÜberschreiben = true;
            Erstellungsdatum = DateTime.Now;
        }

        public string DefaultPfad {
            get {
                // Filled lazily. Assigning an empty value therefore brings back this default path
                // on the next read.
                if (_DefaultPfad == String.Empty)
                    _DefaultPfad = System.IO.Path.Combine(cProjekt.SMS_Shared, @"Win1A-LOHN Plus & Profi\Senden");
                return _DefaultPfad;
            }
            set {
                // A directory that cannot be created is ignored, and the value is stored anyway,
                // so DefaultPfad can name a path that does not exist.
                if (!System.IO.Directory.Exists(value)) {
                    try {
                        System.IO.Directory.CreateDirectory(value);
                    } catch (Exception) {
                    }
                }
                _DefaultPfad = value;
            }
        }
        public string DateiName {
            get {
                // A name is generated only when none was set. Layout: prefix, a space, a
                // 15-character "yyyyMMdd HHmmss" stamp, and ".xml". The prefix goes through
                // Left(30), so it stays within 30 characters, which keeps the whole name within
                // the 50-character limit enforced when saving.
                if (_DateiName.IsNullOrEmpty()) {
                    // The first selected message decides the prefix. With nothing selected the
                    // result is an empty string.
                    clsKommSt_Meldung clM = Meldungen.Ausgewählte.FirstOrDefault();
                    if (clM == null)
                        return "";
                    string sTemp = clM.bKommSt2 ? "KommSt2 " : "KommSt ";
                    // The client name appears only when exactly one message is selected. With two
                    // KommSt1 messages the prefix is just "KommSt " plus the four-digit year, 11
                    // characters.
                    if (Meldungen.Ausgewählte.Count == 1)
                        sTemp += clsFunktionen.toDateiName(clM.Mandant_Name) + " ";
                    if (clM.bKommSt2)
                        sTemp += clsFunktionen.toMonatsBezeichnung(clM.Monat, true) + " " + clM.Jahr.ToString();
                    else
                        sTemp += clM.Jahr.ToString();
                    sTemp = sTemp.Left(30);
                    // Every read of a generated name moves _Zeitpunkt forward, so two reads can
                    // give different names. The protocol's export time follows the most recent
                    // read.
                    _Zeitpunkt = DateTime.Now;
                    sTemp = sTemp + " " + _Zeitpunkt.ToString("yyyyMMdd HHmmss");
                    return sTemp + ".xml";
                }

                return _DateiName;
            }
            // Setting a value stops the generation above. Setting an empty value turns it back on.
            set {
                _DateiName = value;
                DateiNameGesetzt = value;
            }
        }

        /// <summary>
        /// Depends only on the operating system version check. Credentials and connectivity are not
        /// considered here.
        /// </summary>
        public bool bWebService_möglich {
            get {
                return FrameWork.SystemInfos.OSVersionInfo.IsWindowsVistaOrGreater;
            }
        }
        public clsHersteller Hersteller_einfügen() {
            clsHersteller clH = new clsHersteller();
            Hersteller.Add(clH);
            return clH;
        }

        /// <summary>
        /// A month of -1 is what this method passes for an annual KommSt1 message. KommSt2_einfügen
        /// passes the real month instead.
        /// </summary>
        public clsKommSt_Meldung KommSt1_einfügen(int pJahr) {
            clsKommSt_Meldung clM = new clsKommSt_Meldung(pJahr, -1);
            Meldungen.Add(clM);
            return clM;
        }
        public clsKommSt_Meldung KommSt2_einfügen(int pJahr, int pMonat) {
            clsKommSt_Meldung clM = new clsKommSt_Meldung(pJahr, pMonat);
            Meldungen.Add(clM);
            return clM;
        }

        /// <summary>
        /// Set by Anzeigen. The Raise helpers, XML_speichern and XML_senden check it for null
        /// before each call.
        /// </summary>
        internal IKommStEvents clEvents;
        /// <summary>
        /// If the stored producer name is still "Steuerliche Vertretung", the caller's data are
        /// saved to settings once Name, FANr or StNr is non-empty. Otherwise the caller's object is
        /// discarded and rebuilt from settings. In both cases the producer is inserted at index 0,
        /// and each call inserts again.
        /// </summary>
        public bool Anzeigen(clsHersteller HerstellerDaten, IKommStEvents pKlasse = null) {
            clEvents = pKlasse;

            if (Properties.Settings.Default.Hersteller_Name == "Steuerliche Vertretung") {
                // After HerstellerDaten_speichern stores a different name, later calls take the
                // else branch and ignore the producer data passed in.
                if (HerstellerDaten.Name.Length > 0 || HerstellerDaten.FANr.Length > 0 || HerstellerDaten.StNr.Length > 0)
                    HerstellerDaten_speichern(HerstellerDaten);
            } else {
                HerstellerDaten = new clsHersteller();
                HerstellerDaten.Name = Properties.Settings.Default.Hersteller_Name;
                HerstellerDaten.Zusatz = Properties.Settings.Default.Hersteller_Zusatz;
                HerstellerDaten.Strasse = Properties.Settings.Default.Hersteller_Strasse;
                HerstellerDaten.Land = Properties.Settings.Default.Hersteller_Land;
                HerstellerDaten.PLZ = Properties.Settings.Default.Hersteller_PLZ;
                HerstellerDaten.Ort = Properties.Settings.Default.Hersteller_Ort;
                HerstellerDaten.FANr = Properties.Settings.Default.Hersteller_FANr;
                HerstellerDaten.StNr = Properties.Settings.Default.Hersteller_StNr;
                HerstellerDaten.Telefon = Properties.Settings.Default.Hersteller_Telefon;
            }

            Hersteller.Insert(0, HerstellerDaten);

            if (bArbeitsSchablone_aktiv) {
                foreach (clsKommSt_Meldung clM in Meldungen) {
                    if (!dicDateien.Contains(clM.ASExportDatei))
                        dicDateien.Add(clM.ASExportDatei);
                }
            }

            // The result of the whole dialog is whatever frmKommst.Anzeigen returns for this
            // instance.
            frmKommst frm = new frmKommst();
            return frm.Anzeigen(this);
        }

        /// <summary>
        /// Copies every producer field into the application settings and persists them with Save.
        /// This changes which branch Anzeigen takes from then on.
        /// </summary>
        public void HerstellerDaten_speichern(clsHersteller clH) {
            Properties.Settings.Default.Hersteller_Name = clH.Name;
            Properties.Settings.Default.Hersteller_Zusatz = clH.Zusatz;
            Properties.Settings.Default.Hersteller_Strasse = clH.Strasse;
            Properties.Settings.Default.Hersteller_Land = clH.Land;
            Properties.Settings.Default.Hersteller_PLZ = clH.PLZ;
            Properties.Settings.Default.Hersteller_Ort = clH.Ort;
            Properties.Settings.Default.Hersteller_FANr = clH.FANr;
            Properties.Settings.Default.Hersteller_StNr = clH.StNr;
            Properties.Settings.Default.Hersteller_Telefon = clH.Telefon;
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// When pOhneSenden is true, the transmission button is hidden before the settings dialog
        /// opens modally.
        /// </summary>
        public void FinanzOnline_Einstellungen(bool pOhneSenden = false) {
            frmFinanzOnline frm = new frmFinanzOnline();
            if (pOhneSenden)
                frm.cmdÜbermittlung_ausblenden();
            frm.ShowDialog();
        }

        /// <summary>
        /// The countdown is shown only through the callback, and only when the template is active.
        /// Every other case answers Cancel.
        /// </summary>
        internal DialogResult RaiseFormFenster_Countdown_anzeigen() {
            if (bArbeitsSchablone_aktiv) {
                // The value starts at Cancel, so a callback that leaves it untouched counts as a
                // cancel.
                short lRetwert = (short)DialogResult.Cancel;
                if (clEvents != null) {
                    clEvents.FormFensterCountdownAnzeigen(ref lRetwert);
                    return (DialogResult)lRetwert;
                } else {
                    return DialogResult.Cancel;
                }
            } else {
                return DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Goes through the callback only when the template is active and a callback exists.
        /// Otherwise it shows a normal MessageBox titled with cProjekt.Bezeichnung.
        /// </summary>
        internal DialogResult RaiseVB6MsgBox(string pText, MessageBoxButtons pButtons, MessageBoxIcon pIcon, MessageBoxDefaultButton pDefaultButton = MessageBoxDefaultButton.Button1) {
            if (bArbeitsSchablone_aktiv) {
                if (clEvents != null) {
                    short lRetwert = (short)DialogResult.Cancel;
                    // Enums travel to the callback as short values. The callback must write back a
                    // numeric DialogResult value, which is cast back here.
                    clEvents.VB6MsgBox(pText, (short)pButtons, (short)pIcon, ref lRetwert, (short)pDefaultButton);
                    return (DialogResult)lRetwert;
                } else {
                    return MessageBox.Show(pText, cProjekt.Bezeichnung, pButtons, pIcon, pDefaultButton);
                }
            } else {
                return MessageBox.Show(pText, cProjekt.Bezeichnung, pButtons, pIcon, pDefaultButton);
            }
        }
        /// <summary>
        /// Only forwards the notice. Without an active template or a callback, nothing happens.
        /// </summary>
        internal void RaiseDateiErstellt(string pDatei, int pMandantNr) {
            if (bArbeitsSchablone_aktiv) {
                if (clEvents != null)
                    clEvents.DateiErstellt(pDatei, pMandantNr);
            }
        }
        internal void RaiseDateienMailen() {
            if (bArbeitsSchablone_aktiv) {
                if (clEvents != null)
                    clEvents.DateienMailen();
            }
        }

        /// <summary>
        /// String form for COM callers, since XML itself is hidden from COM. Each read builds a new
        /// document.
        /// </summary>
        public string XMLText {
            get {
                return clsFunktionen.toMLString(XML);
            }
        }
        [ComVisible(false)]
        public XmlDocument XML {
            // Builds a new document on every access, so the date and time elements reflect the
            // moment of the call. XML_speichern and XML_senden each save such a fresh copy.
            get {
                XmlDocument d = new XmlDocument();
                // XmlDocument.Save writes the file in the encoding named by this declaration.
                XmlDeclaration dec = d.CreateXmlDeclaration("1.0", "iso-8859-1", null);
                d.InsertBefore(dec, d.DocumentElement);

                XmlElement erklaerung_uebermittlung = d.CreateElement("ERKLAERUNGS_UEBERMITTLUNG");

                XmlElement info_daten = d.CreateElement("INFO_DATEN");

                XmlElement art_IDBegriff = d.CreateElement("ART_IDENTIFIKATIONSBEGRIFF");
                art_IDBegriff.InnerText = "FASTNR";
                info_daten.AppendChild(art_IDBegriff);

                XmlElement IDBegriff = d.CreateElement("IDENTIFIKATIONSBEGRIFF");
                // The number is FANr and StNr joined without a separator. For example, "12" and
                // "3456789" give "123456789". The protocol prints the same pair with a hyphen.
                IDBegriff.InnerText = AktHersteller.FANr + AktHersteller.StNr;
                info_daten.AppendChild(IDBegriff);

                XmlElement paketNr = d.CreateElement("PAKET_NR");
                paketNr.InnerText = PaketNummer.ToString();
                info_daten.AppendChild(paketNr);

                XmlElement datumErstellung = d.CreateElement("DATUM_ERSTELLUNG");
                XmlAttribute datumErstellungType = d.CreateAttribute("type");
                datumErstellungType.Value = "datum";
                datumErstellung.Attributes.Append(datumErstellungType);
                datumErstellung.InnerText = clsFunktionen.fmtDatum(DateTime.Today);
                info_daten.AppendChild(datumErstellung);

                XmlElement uhrzeitErstellung = d.CreateElement("UHRZEIT_ERSTELLUNG");
                XmlAttribute uhrzeitErstellungType = d.CreateAttribute("type");
                uhrzeitErstellungType.Value = "uhrzeit";
                uhrzeitErstellung.Attributes.Append(uhrzeitErstellungType);
                uhrzeitErstellung.InnerText = clsFunktionen.fmtUhrzeit(DateTime.Now);
                info_daten.AppendChild(uhrzeitErstellung);

                XmlElement anzahl_Erklaerungen = d.CreateElement("ANZAHL_ERKLAERUNGEN");
                // This count equals the number of children appended to KOMMUNALSTEUERERKLAERUNG
                // below, one per selected message.
                anzahl_Erklaerungen.InnerText = Meldungen.Ausgewählte.Count.ToString();
                info_daten.AppendChild(anzahl_Erklaerungen);

                erklaerung_uebermittlung.AppendChild(info_daten);

                XmlElement kommunalsteuererklaerung = d.CreateElement("KOMMUNALSTEUERERKLAERUNG");
                XmlAttribute art = d.CreateAttribute("art");
                art.Value = "KOMU";
                kommunalsteuererklaerung.Attributes.Append(art);


                foreach (clsKommSt_Meldung clM in Meldungen.Ausgewählte) {
                    // Each message builds its own subtree, using the same document d so the nodes
                    // can be appended.
                    kommunalsteuererklaerung.AppendChild(clM.XML(d));
                }

                erklaerung_uebermittlung.AppendChild(kommunalsteuererklaerung);

                d.AppendChild(erklaerung_uebermittlung);
                return d;
            }
        }

        /// <summary>
        /// Collected by ValidationEventHandler during one XML_prüfen run.
        /// </summary>
        private string XMLFehler = String.Empty;
        private string XMLWarnung = String.Empty;
        /// <summary>
        /// Set by XML_speichern to the path that was finally written.
        /// </summary>
        internal string XMLDatei = "";
        /// <summary>
        /// Prüft die XML-Datei auf ihre Gültigkeit gemäß XSD-Schema
        /// </summary>
        public bool XML_prüfen(out string Fehler, out string Warnung) {
            // Any exception from loading the schema or validating, for example a resource that is
            // not found (GetManifestResourceStream then returns null), ends up in the catch. That
            // path returns false.
            try {
                string sXSDSchema = "BMF_XSD_Schema_KommSt1_KommSt2_2013.xsd";
                // The resource name is the class namespace plus ".XSD." plus the schema file name.
                System.IO.Stream stream = this.GetType().Assembly.GetManifestResourceStream(GetType().Namespace + ".XSD." + sXSDSchema);

                // Cleared first because the handler appends. Without this, messages from an
                // earlier check would carry over.
                XMLFehler = String.Empty;
                XMLWarnung = String.Empty;
                // einlesen des Schemas
                XmlDocument d = this.XML;
                d.Schemas.Add(XmlSchema.Read(stream, null));
                // With a handler supplied, Validate reports each problem to it and keeps going
                // instead of stopping at the first error.
                d.Validate(new ValidationEventHandler(this.ValidationEventHandler));
                Fehler = this.XMLFehler;
                Warnung = this.XMLWarnung;
                // Warnings alone never fail the check. Only error messages do.
                return XMLFehler.Length == 0;
            } catch (Exception ex) {
                // The exception message is appended to any validation errors gathered before the
                // failure.
                Fehler = XMLFehler.Anfügen(ex.Message);
                Warnung = this.XMLWarnung;
                return false;
            }
        }
        /// <summary>
        /// Sorts each validation message into the error or warning text by severity. Other
        /// severities are ignored.
        /// </summary>
        private void ValidationEventHandler(object sender, ValidationEventArgs e) {
            switch (e.Severity) {
                case XmlSeverityType.Error:
                    this.XMLFehler = this.XMLFehler.Anfügen(e.Message);
                    break;
                case XmlSeverityType.Warning:
                    this.XMLWarnung = this.XMLWarnung.Anfügen(e.Message);
                    break;
            }
        }

        /// <summary>
        /// Saves the fresh XML, copies the path to the clipboard and writes the protocol. It then
        /// either notifies the callback or offers to open the protocol. Returns false if the user
        /// cancels, a callback clears the name, or the target check fails.
        /// </summary>
        public bool XML_speichern(string pDatei = "") {
            bool bArbeitsSchablone = !pDatei.IsNullOrEmpty() & bArbeitsSchablone_aktiv; //Parameter ist Vorraussetzung dafür, daß Funktion korrekt durchlaufen werden kann!!!

            // With no path given, the user picks one in a dialog that repeats until the file name
            // has at most 50 characters, counting ".xml". Cancel returns false.
            if (pDatei.IsNullOrEmpty()) {
                SaveFileDialog fd = new SaveFileDialog();
                fd.InitialDirectory = DefaultPfad;
                fd.Filter = "XML-Dateien (*.xml)|*.xml";
                fd.FileName = DateiName;
                do {
                    if (fd.ShowDialog() != DialogResult.OK)
                        return false;
                    if (System.IO.Path.GetFileName(fd.FileName).Length > 50)
                        MessageBox.Show("Der Dateiname darf nicht mehr als 50 Zeichen (inkl. Dateiendung .xml) lang sein. Bitte ändern Sie diesen.", cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else
                        break;
                } while (true);
                pDatei = fd.FileName;
                // In this branch an existing file is passed to Recycle(false) before writing.
                // Datei_prüfen is not called here.
                if (System.IO.File.Exists(pDatei)) {
                    pDatei.Recycle(false);
                }
            } else {
                if (System.IO.Path.GetFileName(pDatei).Length > 50) {
                    // The callback is asked repeatedly until it returns a name of at most 50
                    // characters. An empty name aborts. Only the file name is replaced; the
                    // directory is kept.
                    if (bArbeitsSchablone && clEvents != null) {
                        string sTemp = System.IO.Path.GetFileName(pDatei);
                        do {
                            clEvents.DateiNameZuLang(ref sTemp);
                            if (sTemp.IsNullOrEmpty()) {
                                return false;
                            }
                        } while (sTemp.Length > 50);
                        pDatei = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(pDatei), sTemp);
                    } else {
                        // Without a callback, a save dialog opens on the given directory and name,
                        // with the same 50-character loop.
                        SaveFileDialog fd = new SaveFileDialog();
                        fd.Filter = "XML-Dateien (*.xml)|*.xml";
                        fd.FileName = System.IO.Path.GetFileName(pDatei);
                        fd.InitialDirectory = System.IO.Path.GetDirectoryName(pDatei);
                        do {
                            if (fd.ShowDialog() != DialogResult.OK)
                                return false;
                            if (System.IO.Path.GetFileName(fd.FileName).Length > 50)
                                MessageBox.Show("Der Dateiname darf nicht mehr als 50 Zeichen (inkl. Dateiendung .xml) lang sein. Bitte ändern Sie diesen.", cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            else
                                break;
                        } while (true);
                        pDatei = fd.FileName;
                    }
                }
                // Decides whether an existing file may be replaced, and creates a missing
                // directory.
                if (!Datei_prüfen(pDatei)) return false;
            }
            XMLDatei = pDatei;
            XML.Save(pDatei);
            // Leaves the saved path on the clipboard.
            Clipboard.Clear();
            Clipboard.SetText(pDatei);

            // Writes a .txt file with the same base name beside the XML and keeps its path, in
            // case the user chooses to open it.
            String sProtokollDatei = Protokoll_erstellen(pDatei, false);

            // The notice carries the client number of the first selected message. The message box
            // below is shown only when no path was passed or the template is off.
            if (bArbeitsSchablone && bArbeitsSchablone_aktiv) {
                if (clEvents != null)
                    clEvents.DateiErstellt(pDatei, Meldungen.Ausgewählte.FirstOrDefault().Mandant_Nr);
            } else {
                if (MessageBox.Show("Der FINANZOnline Export wurde fehlerlos beendet." + Environment.NewLine + Environment.NewLine + "Möchten Sie das Protokoll dazu ansehen?", cProjekt.Bezeichnung, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    Progokoll_anzeigen(sProtokollDatei);
            }
            return true;
        }
        /// <summary>
        /// Returns true only after a successful login and a successful upload. If
        /// frmFinanzOnline.Senden reports false, nothing is written and the result is false.
        /// </summary>
        public bool XML_senden(string pDatei = "") {
            bool bArbeitsSchablone = pDatei.IsNullOrEmpty() ? false : bArbeitsSchablone_aktiv;
            frmFinanzOnline WSA = new frmFinanzOnline();

            if (WSA.Senden()) //Werte eingeben und prüfen
            {
                var FonWSV2Service = new WelnoVex.cFonWSV2();

                // Without a path, the file goes to DefaultPfad under the generated DateiName.
                if (pDatei.IsNullOrEmpty())
                    pDatei = System.IO.Path.Combine(DefaultPfad, DateiName);

                if (System.IO.Path.GetFileName(pDatei).Length > 50) {
                    // Here the callback path depends on bArbeitsSchablone_aktiv alone. The
                    // DateiErstellt notice below also requires that a path was passed in.
                    if (bArbeitsSchablone_aktiv && clEvents != null) {
                        string sTemp = System.IO.Path.GetFileName(pDatei);
                        do {
                            clEvents.DateiNameZuLang(ref sTemp);
                            if (sTemp.IsNullOrEmpty()) {
                                return false;
                            }
                        } while (sTemp.Length > 50);
                        pDatei = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(pDatei), sTemp);
                    } else {
                        SaveFileDialog fd = new SaveFileDialog();
                        fd.Filter = "XML-Dateien (*.xml)|*.xml";
                        fd.FileName = System.IO.Path.GetFileName(pDatei);
                        fd.InitialDirectory = System.IO.Path.GetDirectoryName(pDatei);
                        do {
                            if (fd.ShowDialog() != DialogResult.OK)
                                return false;
                            if (System.IO.Path.GetFileName(fd.FileName).Length > 50)
                                MessageBox.Show("Der Dateiname darf nicht mehr als 50 Zeichen (inkl. Dateiendung .xml) lang sein. Bitte ändern Sie diesen.", cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            else
                                break;
                        } while (true);
                        pDatei = fd.FileName;
                    }
                }
                // Unlike the dialog branch of XML_speichern, the target is always checked here
                // before writing.
                if (!Datei_prüfen(pDatei)) return false;

                XML.Save(pDatei);
                if (bArbeitsSchablone && clEvents != null)
                    clEvents.DateiErstellt(pDatei, Meldungen.Ausgewählte.FirstOrDefault().Mandant_Nr);

                String sSessionID = String.Empty;
                String sReturnMessage = String.Empty;

                bool bFehlerUploadRückmeldung = false;

                // Credentials come from settings and are decrypted with Entschlüsseln right before
                // login. The session ID is filled by the call.
                if (FonWSV2Service.LoginToSession(Properties.Settings.Default.TeilnehmerID.Entschlüsseln(), Properties.Settings.Default.BenutzerID.Entschlüsseln(),
                                                    Properties.Settings.Default.PIN.Entschlüsseln(), false, out sSessionID, out sReturnMessage) == cFonWSV2.enSessionLoginReturnCodes.ok) {
                    // Submission type KOMU. The test flag T is used when the test-transfer setting
                    // or cProjekt.DebugModus is on; otherwise P is used.
                    if (FonWSV2Service.UploadDataFile(cFonWSV2.enUploadSubmissionType.KOMU, Properties.Settings.Default.TestÜbermittlung || cProjekt.DebugModus ? cFonWSV2.enUploadSubmissionProductionType.T : cFonWSV2.enUploadSubmissionProductionType.P,
                                                        pDatei, out sReturnMessage) == cFonWSV2.enUploadReturnCodes.ok) {
                        bFehlerUploadRückmeldung = false;
                        // Rewrites the protocol written earlier, now marked as sent by web
                        // service. With no error text it keeps the success wording.
                        Protokoll_erstellen(pDatei, true);
                        RaiseVB6MsgBox(sReturnMessage, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    } else {
                        bFehlerUploadRückmeldung = true;
                        Protokoll_erstellen(pDatei, true, sReturnMessage);
                        RaiseVB6MsgBox("Fehler bei der Übermittlung der Datei!" + Environment.NewLine + Environment.NewLine + sReturnMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    // Logout runs after every upload attempt, whether it succeeded or failed.
                    FonWSV2Service.LogOutFromSession(out sReturnMessage);

                    // Returns true only when the upload call returned ok.
                    return !bFehlerUploadRückmeldung;
                } else {
                    // After a failed login there is no session, so only the protocol and a warning
                    // follow, and there is no logout.
                    Protokoll_erstellen(pDatei, true, sReturnMessage);
                    RaiseVB6MsgBox("Fehler beim Anmelden am Webservice!" + Environment.NewLine + Environment.NewLine + sReturnMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when pDatei can be written. An existing file is recycled: without asking
        /// when bDateiÜberschreiben is set, otherwise only after the user answers Yes, with No
        /// preselected. A missing directory is created. Any recycle or create failure shows a stop
        /// message and returns false.
        /// </summary>
        internal bool Datei_prüfen(String pDatei) {
            String sTemp = String.Empty;
            if (System.IO.File.Exists(pDatei)) {
                if (bDateiÜberschreiben) {
                    if (!pDatei.Recycle(true)) {
                        sTemp = "Die Datei" + Environment.NewLine + pDatei + Environment.NewLine + "existiert bereits und kann nicht überschrieben werden!";
                        RaiseVB6MsgBox(sTemp, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        return false;
                    } else {
                        return true;
                    }
                } else {
                    sTemp = "Die angegebene Datei \"" + pDatei + "\" existiert bereits." + Environment.NewLine + "Soll diese Datei überschrieben werden?";
                    // Button2 makes No the default. No and Cancel both return false.
                    if (RaiseVB6MsgBox(sTemp, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
                        if (!pDatei.Recycle(true)) {
                            sTemp = "Die Datei" + Environment.NewLine + pDatei + Environment.NewLine +
                                  "existiert bereits und kann nicht überschrieben werden!";
                            RaiseVB6MsgBox(sTemp, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            return false;
                        } else {
                            return true;
                        }
                    } else {
                        return false;
                    }
                }
            } else if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pDatei))) {
                // A creation error is swallowed, and the directory is checked again below. That
                // second check decides the result.
                try {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(pDatei));
                } catch (Exception) {
                }
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pDatei))) {
                    sTemp = "Das folgende Verzeichnis konnte nicht erstellt werden:" + Environment.NewLine +
                          System.IO.Path.GetDirectoryName(pDatei);
                    RaiseVB6MsgBox(sTemp, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return false;
                } else {
                    return true;
                }
            } else {
                return true;
            }
        }

        /// <summary>
        /// Writes a protocol next to pDatei, so "x.xml" becomes "x.txt". CreateText replaces an
        /// existing file. Returns the protocol path.
        /// </summary>
        private string Protokoll_erstellen(String pDatei, bool bWebService, String pWebserviceMsg = "") {
            string sTxtDatei = System.IO.Path.ChangeExtension(pDatei, "txt");
            System.IO.StreamWriter SW = System.IO.File.CreateText(sTxtDatei);
            SW.WriteLine("FINANZOnline-Export " + (Meldungen.Ausgewählte.FirstOrDefault().bKommSt2 ? "KommSt2" : "KommSt"));
            SW.WriteLine();
            SW.WriteLine("Exportdatum              : " + _Zeitpunkt.ToShortDateString() + " " + _Zeitpunkt.ToLongTimeString());
            SW.WriteLine("Dateiname                : " + System.IO.Path.GetFileName(pDatei));
            SW.WriteLine("Zielpfad                 : " + System.IO.Path.GetDirectoryName(pDatei));
            SW.WriteLine("Steuernummer Übermittler : " + AktHersteller.FANr + "-" + AktHersteller.StNr);
            SW.WriteLine("Paketnr.                 : " + PaketNummer.ToString());
            if (bWebService)
                SW.WriteLine("Übermittlung via Webservice");
            // The separator line is 50 dashes long.
            SW.WriteLine(new string('-', 50));
            SW.WriteLine();
            // The success wording is used for file exports, and for web service runs that report
            // no error text.
            if (!bWebService || string.IsNullOrEmpty(pWebserviceMsg)) {
                if (Meldungen.Ausgewählte.Count > 1)
                    SW.WriteLine("Folgende " + Meldungen.Ausgewählte.Count.ToString() + " Meldungen wurden erfolgreich exportiert:");
                else
                    SW.WriteLine("Folgende Meldung wurde erfolgreich exportiert:");
            } else {
                if (Meldungen.Ausgewählte.Count > 1)
                    SW.WriteLine("Diese " + Meldungen.Ausgewählte.Count.ToString() + "Meldungen konnten NICHT übermittelt werden, da folgender FEHLER auftrat:" + Environment.NewLine + Environment.NewLine + pWebserviceMsg);
                else
                    SW.WriteLine("Die Meldung konnte NICHT übermittelt werden, da folgender FEHLER auftrat:" + Environment.NewLine + Environment.NewLine + pWebserviceMsg);
            }
            // Sums cover only municipalities that are not withdrawn; withdrawn ones are only
            // counted. For example, 1000/30 and 500/15 plus one withdrawn entry give 1500 and 45
            // with one withdrawal.
            foreach (clsKommSt_Meldung clM in Meldungen.Ausgewählte) {
                decimal dSummeBem;
                decimal dSummeSt;
                dSummeBem = 0;
                dSummeSt = 0;
                int iAnzRückzieh = 0;
                foreach (clsKommSt_Meldung_Gemeinde clG in clM.lGemeinden) {
                    if (clG.bRückziehung) {
                        iAnzRückzieh += 1;
                    } else {
                        dSummeBem += clG.Bemessungsgrundlage;
                        dSummeSt += clG.Steuer;
                    }
                }
                SW.WriteLine();
                SW.WriteLine("Mandant:".PadRight(40) + clM.Mandant_Name + (clM.Mandant_Zusatz.Length > 0 ? " " + clM.Mandant_Zusatz : ""));
                SW.WriteLine("Finanzamt-Steuernummer:".PadRight(40) + clM.FinanzamtNummer + "-" + clM.SteuerNummer);
                SW.WriteLine("Meldung:".PadRight(40) + (clM.bKommSt2 ? "KommSt2 " + clsFunktionen.toMonatsBezeichnung(clM.Monat, false) + " " : "KommSt ") + clM.Jahr.ToString());
                // The "n" format follows the current culture's number format, with group
                // separators.
                SW.WriteLine("Summe der Bemessungsgrundlagen:".PadRight(40) + dSummeBem.ToString("n"));
                SW.WriteLine("Summe der Kommunalsteuer:".PadRight(40) + dSummeSt.ToString("n"));
                // The withdrawal line appears only when at least one municipality was withdrawn.
                if (iAnzRückzieh > 0)
                    SW.WriteLine("Anzahl der zurückgezogenen Gemeinden:".PadRight(40) + iAnzRückzieh.ToString());
            }

            SW.WriteLine();

            // The protocol is finished and closed before its path is returned, so it can be opened
            // right away.
            SW.Flush();
            SW.Close();
            return sTxtDatei;
        }
        /// <summary>
        /// Opens the protocol with the program associated with its extension. Any failure is shown
        /// as a warning and not rethrown.
        /// </summary>
        private void Progokoll_anzeigen(String pDatei) {
            try {
                System.Diagnostics.Process.Start(pDatei);
            } catch (Exception ex) {
                MessageBox.Show("Beim Anzeigen der Protokoll-Datei trat folgender Fehler auf:" + Environment.NewLine + ex.Message, cProjekt.Bezeichnung, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Fills the KommSt1, KommSt1a and KommSt2 templates embedded under the namespace's PDF
        /// folder, appends each to one clsPDF, and shows the result if saving succeeds. Field
        /// values come from the counter iInstanz. For example, with iInstanz 1: FinanzamtsNr "11",
        /// Gemeindekennziffer "11000", Postleitzahl "1100".
        /// </summary>
        public void Test() {

            // Testfunktion zum Befüllen des PDF's
            clsPDF clPDF = new clsPDF();

            int iInstanz = 1;

            string sTemp = "KommSt1";
            var pdf_KommSt1 = new clsKommSt_PDF.KommSt1();

            pdf_KommSt1.Unternehmen = sTemp + "\rZusatz\rStraße 1\rA-4910 Unternehmerort";
            pdf_KommSt1.FinanzamtsNr = (10 + iInstanz).ToString("00");
            pdf_KommSt1.Steuernummer_1 = (100 + iInstanz).ToString("000");
            pdf_KommSt1.Steuernummer_2 = (1000 + iInstanz).ToString("0000");
            pdf_KommSt1.Gemeinde_mit_Anschrift = "Gemeinde " + "\r" + sTemp + "\r" + "Ried im Innkreis\rHauptplatz " + iInstanz.ToString() + "\r4910 Ried im Innkreis";
            pdf_KommSt1.Kalenderjahr = 2010 + iInstanz;
            pdf_KommSt1.Gemeindekennziffer = (10000 + iInstanz * 1000).ToString("00000");
            pdf_KommSt1.Postleitzahl = (1000 + iInstanz * 100).ToString("0000");
            pdf_KommSt1.Gemeinde = sTemp;
            pdf_KommSt1.Bemessungsgrundlage = 100000.01m + iInstanz * 1000;
            pdf_KommSt1.Kommunalsteuer = 10000.555m + iInstanz * 100;

            for (int I = 1; I <= 7; I++) {
                pdf_KommSt1.Feld("Gemeindekennziffer_" + I.ToString()).Value = (10000 + iInstanz * 1000 + I).ToString("00000");
                pdf_KommSt1.Feld("Postleitzahl_" + I.ToString()).Value = (1000 + iInstanz * 100 + I).ToString("0000");
                pdf_KommSt1.Feld("Gemeinde_" + I.ToString()).Value = "Gemeinde " + sTemp + " " + I.ToString();
                pdf_KommSt1.Feld("Bemessungsgrundlage_" + I.ToString()).Value = 100000m + iInstanz * 1000 + I;
                pdf_KommSt1.Feld("Kommunalsteuer_" + I.ToString()).Value = 10000m + iInstanz * 100 + I;
            }

            pdf_KommSt1.Beilagenanzahl = iInstanz;
            pdf_KommSt1.Steuerliche_Vertretung = "Musterkanzlei " + sTemp + "\rBeispielweg 9\r4000 Musterstadt\rTel. 0000/0000000";
            pdf_KommSt1.Datum = DateTime.Today.AddDays(iInstanz);

            clPDF.PDF_einfügen(this.GetType().Assembly, GetType().Namespace + ".PDF.KommSt1.pdf", pdf_KommSt1);
            iInstanz += 1;

            sTemp = "KommSt1a";
            var pdf_KommSt1a = new clsKommSt_PDF.KommSt1a();
            pdf_KommSt1a.FinanzamtsNr = (10 + iInstanz).ToString("00");
            pdf_KommSt1a.Steuernummer_1 = (100 + iInstanz).ToString("000");
            pdf_KommSt1a.Steuernummer_2 = (1000 + iInstanz).ToString("0000");
            pdf_KommSt1a.Blatt = iInstanz;

            // KommSt1a rows are addressed with two digits, "_01" to "_23", matching its field
            // names.
            for (int I = 1; I <= 23; I++) {
                pdf_KommSt1a.Feld("Gemeindekennziffer_" + I.ToString("00")).Value = (10000 + iInstanz * 1000 + I).ToString("00000");
                pdf_KommSt1a.Feld("Postleitzahl_" + I.ToString("00")).Value = (1000 + iInstanz * 100 + I).ToString("0000");
                pdf_KommSt1a.Feld("Gemeinde_" + I.ToString("00")).Value = "Gemeinde " + sTemp + " " + I.ToString();
                pdf_KommSt1a.Feld("Bemessungsgrundlage_" + I.ToString("00")).Value = 100000m + iInstanz * 1000 + I;
                pdf_KommSt1a.Feld("Kommunalsteuer_" + I.ToString("00")).Value = 10000m + iInstanz * 100 + I;
            }

            // The sheet sums are set directly from iInstanz. They are not computed from the rows.
            pdf_KommSt1a.Summe_Bemessungsgrundlage = iInstanz * 100000.0m;
            pdf_KommSt1a.Summe_Kommunalsteuer = iInstanz * 10000.0m;

            clPDF.PDF_einfügen(this.GetType().Assembly, GetType().Namespace + ".PDF.KommSt1a.pdf", pdf_KommSt1a);
            iInstanz += 1;

            sTemp = "KommSt2";
            clsKommSt_PDF.KommSt2 pdf_KommSt2 = new clsKommSt_PDF.KommSt2();
            pdf_KommSt2.Unternehmen = sTemp + "\rZusatz\rStraße 1\rA-4910 Unternehmerort";
            pdf_KommSt2.FinanzamtsNr = (10 + iInstanz).ToString("00");
            pdf_KommSt2.Steuernummer_1 = (100 + iInstanz).ToString("00");
            pdf_KommSt2.Steuernummer_2 = (1000 + iInstanz).ToString("00");
            pdf_KommSt2.Gemeinde_mit_Anschrift = "Gemeinde " + "\r" + sTemp + "\r" + "Ried im Innkreis\rHauptplatz " + iInstanz.ToString() + "\r4910 Ried im Innkreis";
            pdf_KommSt2.Monat = "02-" + 2000.ToString() + iInstanz.ToString();
            pdf_KommSt2.Gemeindekennziffer = (10000 + iInstanz * 1000).ToString("00000");
            pdf_KommSt2.Postleitzahl = (1000 + iInstanz * 100).ToString("0000");
            pdf_KommSt2.Gemeinde = sTemp;
            pdf_KommSt2.Bemessungsgrundlage = 100000m + iInstanz * 1000;
            pdf_KommSt2.Kommunalsteuer = 10000m + iInstanz * 100;

            pdf_KommSt2.Steuerliche_Vertretung = "Musterkanzlei " + sTemp + "\rBeispielweg 1\r4000 Musterstadt\rTel. 0000/0000000";
            pdf_KommSt2.Datum = DateTime.Today.AddDays(iInstanz);

            clPDF.PDF_einfügen(this.GetType().Assembly, GetType().Namespace + ".PDF.KommSt2.pdf", pdf_KommSt2);

            // The combined PDF is shown only if Speichern reports success.
            if (clPDF.Speichern("")) {
                clPDF.PDF_anzeigen();
            }
        }

        /// <summary>
        /// Runs two rounds. Each round adds one KommSt1, two KommSt1a and one KommSt2 page to a
        /// single clsPDF. iInstanz rises before every page, so round one uses 1 to 4 and round two
        /// uses 5 to 8. Everything is saved once at the end.
        /// </summary>
        public void Test_Combine() {
            int iInstanz = 0;
            var clPDF = new clsPDF();

            for (int i = 1; i <= 2; i++) {
                iInstanz += 1;

                string sTemp = "KommSt1 (" + iInstanz.ToString() + ")";
                clsKommSt_PDF.KommSt1 pdf_KommSt1 = new clsKommSt_PDF.KommSt1();
                pdf_KommSt1.Unternehmen = sTemp + "\rZusatz\rStraße 1\rA-4910 Unternehmerort";
                pdf_KommSt1.FinanzamtsNr = (10 + iInstanz).ToString("00");
                pdf_KommSt1.Steuernummer_1 = (100 + iInstanz).ToString("00");
                pdf_KommSt1.Steuernummer_2 = (1000 + iInstanz).ToString("00");
                pdf_KommSt1.Gemeinde_mit_Anschrift = "Gemeinde " + "\r" + sTemp + "\r" + "Ried im Innkreis\rHauptplatz " + iInstanz.ToString() + "\r4910 Ried im Innkreis";
                pdf_KommSt1.Kalenderjahr = 2010 + iInstanz;
                pdf_KommSt1.Gemeindekennziffer = (10000 + iInstanz * 1000).ToString("00000");
                pdf_KommSt1.Postleitzahl = (1000 + iInstanz * 100).ToString("0000");
                pdf_KommSt1.Gemeinde = sTemp;
                pdf_KommSt1.Bemessungsgrundlage = 100000 + iInstanz * 1000;
                pdf_KommSt1.Kommunalsteuer = 10000 + iInstanz * 100;

                for (int I = 1; I <= 7; I++) {
                    pdf_KommSt1.Feld("Gemeindekennziffer_" + I.ToString()).Value = (10000 + iInstanz * 1000 + I).ToString("00000");
                    pdf_KommSt1.Feld("Postleitzahl_" + I.ToString()).Value = (1000 + iInstanz * 100 + I).ToString("0000");
                    pdf_KommSt1.Feld("Gemeinde_" + I.ToString()).Value = "Gemeinde " + sTemp + " " + I.ToString();
                    pdf_KommSt1.Feld("Bemessungsgrundlage_" + I.ToString()).Value = 100000m + iInstanz * 1000 + I;
                    pdf_KommSt1.Feld("Kommunalsteuer_" + I.ToString()).Value = 10000m + iInstanz * 100 + I;
                }

                pdf_KommSt1.Beilagenanzahl = iInstanz;
                pdf_KommSt1.Steuerliche_Vertretung = "Musterkanzlei " + sTemp + "\rBeispielweg 9\r4000 Musterstadt\rTel. 0000/0000000";
                pdf_KommSt1.Datum = DateTime.Today.AddDays(iInstanz);

                clPDF.PDF_einfügen(this.GetType().Assembly, GetType().Namespace + ".PDF.KommSt1.pdf", pdf_KommSt1);

                // The inner loop adds the two KommSt1a sheets that follow each KommSt1 page.
                for (int ii = 1; ii <= 2; ii++) {
                    iInstanz += 1;

                    sTemp = "KommSt1a (" + iInstanz.ToString() + ")";
                    clsKommSt_PDF.KommSt1a pdf_KommSt1a = new clsKommSt_PDF.KommSt1a();

                    pdf_KommSt1a.FinanzamtsNr = (10 + iInstanz).ToString("00");
                    pdf_KommSt1a.Steuernummer_1 = (100 + iInstanz).ToString("00");
                    pdf_KommSt1a.Steuernummer_2 = (1000 + iInstanz).ToString("00");
                    pdf_KommSt1a.Blatt = iInstanz;

                    for (int I = 1; I <= 23; I++) {
                        pdf_KommSt1a.Feld("Gemeindekennziffer_" + I.ToString("00")).Value = (10000 + iInstanz * 1000 + I).ToString("00000");
                        pdf_KommSt1a.Feld("Postleitzahl_" + I.ToString("00")).Value = (1000 + iInstanz * 100 + I).ToString("0000");
                        pdf_KommSt1a.Feld("Gemeinde_" + I.ToString("00")).Value = "Gemeinde " + sTemp + " " + I.ToString();
                        pdf_KommSt1a.Feld("Bemessungsgrundlage_" + I.ToString("00")).Value = 100000m + iInstanz * 1000 + I;
                        pdf_KommSt1a.Feld("Kommunalsteuer_" + I.ToString("00")).Value = 10000m + iInstanz * 100 + I;
                    }

                    pdf_KommSt1a.Summe_Bemessungsgrundlage = iInstanz * 100000.0m;
                    pdf_KommSt1a.Summe_Kommunalsteuer = iInstanz * 10000.0m;

                    clPDF.PDF_einfügen(this.GetType().Assembly, GetType().Namespace + ".PDF.KommSt1a.pdf", pdf_KommSt1a);

                }

                // The KommSt2 page takes the next counter value after the two KommSt1a sheets, for
                // example 4 in the first round.
                iInstanz += 1;
                sTemp = "KommSt2 (" + iInstanz.ToString() + ")";
                var pdf_KommSt2 = new clsKommSt_PDF.KommSt2();
                pdf_KommSt2.Unternehmen = sTemp + "\rZusatz\rStraße 1\rA-4910 Unternehmerort";
                pdf_KommSt2.FinanzamtsNr = (10 + iInstanz).ToString("00");
                pdf_KommSt2.Steuernummer_1 = (100 + iInstanz).ToString("00");
                pdf_KommSt2.Steuernummer_2 = (1000 + iInstanz).ToString("00");
                pdf_KommSt2.Gemeinde_mit_Anschrift = "Gemeinde " + "\r" + sTemp + "\r" + "Ried im Innkreis\rHauptplatz " + iInstanz.ToString() + "\r4910 Ried im Innkreis";
                pdf_KommSt2.Monat = "02-" + (2000 + iInstanz).ToString();
                pdf_KommSt2.Gemeindekennziffer = (10000 + iInstanz * 1000).ToString("00000");
                pdf_KommSt2.Postleitzahl = (1000 + iInstanz * 100).ToString("0000");
                pdf_KommSt2.Gemeinde = sTemp;
                pdf_KommSt2.Bemessungsgrundlage = 100000 + iInstanz * 1000;
                pdf_KommSt2.Kommunalsteuer = 10000 + iInstanz * 100;

                pdf_KommSt2.Steuerliche_Vertretung = "Musterkanzlei " + sTemp + "\rBeispielweg 1\r4000 Musterstadt\rTel. 0000/0000000";
                pdf_KommSt2.Datum = DateTime.Today.AddDays(iInstanz);

                clPDF.PDF_einfügen(this.GetType().Assembly, GetType().Namespace + ".PDF.KommSt2.pdf", pdf_KommSt2);

            }

            if (clPDF.Speichern("")) {
                clPDF.PDF_anzeigen();
            }
        }
    }
}
