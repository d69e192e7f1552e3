/*
 * Holds the input for an E1a income-tax form and turns it into output for that form. Laden fills
 * the properties from the client's tax master data and from per-user option settings. Speichern
 * writes them back to both stores. Kennziffern are computed by cSteuererklaerungShared, or typed
 * in through the bound list. e1aFuellen then maps properties and Kennziffer values into a
 * clsTypeE1a, which is used either for a PDF preview or for the interactive form. The constructor
 * has to register the settings before Laden or Speichern can read or write them.
 */
using QuavoLix;
using System;
using System.Threading.Tasks;
using RalvaFen;
using PribeRel.Settings;
using System.Collections.Generic;
using System.Text;
using ZalsaNix;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace PribeRel.Steuererklaerungen
{
    /// <summary>
    /// Each instance is tied to one client (mandant) and one system user. Public properties carry
    /// Category and DisplayName attributes so a PropertyGrid can group and label them.
    /// Browsable(false) hides a property from the grid while leaving it usable in code.
    /// </summary>
    public sealed class cE1a
    {
        #region Variablen

        /// <summary>
        /// These constants are setting keys. The same string must appear in initSettings
        /// (registration), Laden (read) and Speichern (write), or the value will not round-trip.
        /// </summary>
        private const string E1a_Bilanzierung = "E1a_Bilanzierung";
        private const string E1a_EARGemPar4Abs3 = "E1a_EARGemPar4Abs3";
        private const string E1a_Basispauschalierung = "E1a_Basispauschalierung";
        private const string E1a_Gastgewerbepauschalierung = "E1a_Gastgewerbepauschalierung";
        private const string E1a_Drogistenpauschalierung = "E1a_Drogistenpauschalierung";
        private const string E1a_Kuenstlerpauschalierung = "E1a_Kuenstlerpauschalierung";
        private const string E1a_Handelsvertreterpauschalierung = "E1a_Handelsvertreterpauschalierung";
        private const string E1a_Sportlerpauschalierung = "E1a_Sportlerpauschalierung";
        private const string E1a_PauschalierungGewerbetreibende = "E1a_PauschalierungGewerbetreibende";
        private const string E1a_Mischbetrieb = "E1a_Mischbetrieb";
        private const string E1a_Fortfuehrungsoption = "E1a_Fortfuehrungsoption";
        private const string E1a_FortfuehrungsoptionWiederrufen = "E1a_FortfuehrungsoptionWiederrufen";
        private const string E1a_GebaeudebeguenstigungBetriebsaufgabe = "E1a_GebaeudebeguenstigungBetriebsaufgabe";
        private const string E1a_EntlastungDoppelbesteuerung = " E1a_EntlastungDoppelbesteuerung";        
        private const string E1a_Umgruendung = "E1a_Umgruendung";
        private const string E1a_WechselGewinnermittlungsart = "E1a_WechselGewinnermittlungsart";
        private const string E1a_GrundfreibetragWirdVerzichtet = "E1a_GrundfreibetragWirdVerzichtet";
        private const string E1a_TeilbetriebVeraeussert = "E1a_TeilbetriebVeraeussert";

        /// <summary>
        /// This is the settings store for the option checkboxes. It is created once in initSettings
        /// and reused by Laden and Speichern.
        /// </summary>
        private cMandantSettings settings;
        /// <summary>
        /// This client supplies the master data, the tax office, the address and the connection
        /// details. Speichern writes back into its SteuerStammdaten.
        /// </summary>
        private cMandant mandant;
        /// <summary>
        /// The system user number is passed into the settings store so that settings are scoped to
        /// this user.
        /// </summary>
        private int systembenutzerNr;

        #endregion

        #region Properties

        /// <summary>
        /// The fiscal-year start is hidden from the grid and never loaded here. The caller must set
        /// it before output, or e1aFuellen formats the DateTime default.
        /// </summary>
        [Browsable(false)]
        public DateTime WJVon { get; set; }

        /// <summary>
        /// The fiscal-year end has the same rule as WJVon: the caller sets it, and e1aFuellen
        /// formats it into WJ_E.
        /// </summary>
        [Browsable(false)]
        public DateTime WJBis { get; set; }

        /// <summary>
        /// This value is inverted against the master data. Laden maps a stored 0 to 1 and any other
        /// value to 0. Speichern maps 1 back to 0 and anything else to 1. So a stored 0 returns as
        /// 0, and a stored 1 or 2 is saved back as 1.
        /// </summary>
        [Browsable(false)]
        public int Geschlecht { get; set; }

        /// <summary>
        /// Laden fills the tax number from the client's number with special characters removed.
        /// Speichern does not write it back.
        /// </summary>
        [Category("Allgemeines")]
        public string Steuernummer { get; set; }

        [Category("Allgemeines")]
        public string Sozialversicherungsnummer { get; set; }
        
        [Category("Allgemeines")]
        public DateTime? Geburtsdatum { get; set; }

        [Category("Allgemeines")]
        public string Familienname { get; set; }

        [Category("Allgemeines")]
        public string Vorname { get; set; }

        [Category("Allgemeines")]
        public string Titel { get; set; }
        
        /// <summary>
        /// PLZ, Betriebsanschrift, Hausnummer, Tuernummer, Stiege and Staat are read from the
        /// client in Laden but not written by Speichern. Edits to them reach only this instance's
        /// output.
        /// </summary>
        [Category("Derzeitige Wohnanschrift")]
        public string PLZ { get; set; }
        
        [Category("Derzeitige Wohnanschrift")]
        public string Betriebsanschrift { get; set; }

        [Category("Derzeitige Wohnanschrift")]
        [DisplayName("Hausnummer")]
        public string Hausnummer { get; set; }
        
        [Category("Derzeitige Wohnanschrift")]
        [DisplayName("Türnummer")]
        public string Tuernummer { get; set; }
        
        [Category("Derzeitige Wohnanschrift")]
        public string Stiege { get; set; }
        
        [Category("Derzeitige Wohnanschrift")]
        public string Staat { get; set; }
        #endregion

        #region Einkommensteuererklaerung

        /// <summary>
        /// e1aFuellen switches on this value to set exactly one of the three income-type flags. Any
        /// other enum value sets none of them.
        /// </summary>
        [Category("E1a")]
        public cMandant.enEinkunftsart Einkunftsart { get; set; }

        /// <summary>
        /// This choice is stored as an int setting. e1aFuellen only uses it when
        /// VollstaendigeEARechnungGemPar4Abs3 is false.
        /// </summary>
        [DisplayName("Bilanzierung gemäß")]
        [Category("E1a")]
        public enBilanzierung BilanzierungGemaess { get; set; }

        /// <summary>
        /// When true, this option overrides the Bilanzierung choice in e1aFuellen and clears both
        /// of its flags. Laden forces it to true for clients flagged EAMandant.
        /// </summary>
        [DisplayName("Vollständiger Einnahmen-Ausgaben-Rechner gemäß § 4 Abs. 3")]
        [Category("E1a")]
        public bool VollstaendigeEARechnungGemPar4Abs3 { get; set; }

        /// <summary>
        /// This option is neither loaded nor saved here, so it stays false unless the caller sets
        /// it. While false, e1aFuellen marks EAR_BRUTTO.
        /// </summary>
        [Category("E1a")]
        public bool Nettomethode { get; set; }


        /// <summary>
        /// This and the following pauschalierung flags are persisted as 0/1 int settings. Laden
        /// treats any non-zero stored value as true.
        /// </summary>
        [Category("E1a")]
        public bool Basispauschalierung { get; set; }

        [Category("E1a")]
        public bool Gastgewerbepauschalierung { get; set; }

        [Category("E1a")]
        public bool Drogistenpauschalierung { get; set; }

        [DisplayName("Künstlerpauschalierung")]
        [Category("E1a")]
        public bool Kuenstlerpauschalierung { get; set; }

        [Category("E1a")]        
        public bool Handelsvertreterpauschalierung { get; set; }

        [Category("E1a")]
        public bool Sportlerpauschalierung { get; set; }

        [DisplayName("Pauschalierung für nicht buchführende Gewerbebetriebe")]
        [Category("E1a")]
        public bool PauschalierungNichtBuchfuehrenderGewerbebetrieb { get; set; }

        /// <summary>
        /// The industry code is kept as a string. Laden converts the master-data value with
        /// cHelper.VarToString, and e1aFuellen passes it to KENNZAHL_E2.
        /// </summary>
        [Category("E1a")]
        public string Branchenkennzahl { get; set; }

        [Category("E1a")]
        public bool Mischbetrieb { get; set; }

        /// <summary>
        /// The application flag and the revocation flag below are stored and mapped independently.
        /// The code does not link one to the other.
        /// </summary>
        [DisplayName("Antrag gemäß § 5 Abs. 2 gestellt (Fortführungsoption)")]
        [Category("E1a")]
        public bool FortfuehrungsoptionGestellt { get; set; }

        [DisplayName("Antrag gemäß § 5 Abs. 2 wiederrufen (Fortführungsoption)")]
        [Category("E1a")]
        public bool FortfuehrungsoptionWiederrufen { get; set; }

        [DisplayName("Ein Antrag gemäß § 24 Abs. 6 wird gestellt")]
        [Category("E1a")]
        public bool GebaeudebeguenstigungBetriebsaufgabe { get; set; }

        [DisplayName("Ich beanspruche eine Entlastung von der Doppelbesteuerung")]
        [Category("E1a")]
        public bool EntlastungDoppelbesteuerung { get; set; }

        [DisplayName("Wechsel der Gewinnermittlungsart")]
        [Category("E1a")]
        public bool WechselGewinnermittlungsart { get; set; }

        [DisplayName("Auf den Grundfreibetrag wird verzichtet")]
        [Category("E1a")]
        public bool GrundfreibetragVerzichtet { get; set; }

        [DisplayName("(Teil-)Betrieb wurde veräußert oder aufgegeben")]
        [Category("E1a")]
        public bool TeilbetriebVeraeussert { get; set; }

        [DisplayName("Im Veranlagungszeitraum erfolgt eine Umgründung")]
        [Category("E1a")]
        public bool Umgruendung { get; set; }

        /// <summary>
        /// The issue date is optional. When it is null, e1aFuellen uses today's date.
        /// </summary>
        [Category("E1a")]
        public DateTime? Ausstellungsdatum { get; set; }

        [DisplayName("Steuerliche Vertretung 1")]
        [Category("Steuerliche Vertretung")]
        public string SteuerlicheVertretung1 { get; set; }

        [DisplayName("Steuerliche Vertretung 2")]
        [Category("Steuerliche Vertretung")]
        public string SteuerlicheVertretung2 { get; set; }

        [DisplayName("Steuerliche Vertretung 3")]
        [Category("Steuerliche Vertretung")]
        public string SteuerlicheVertretung3 { get; set; }
        #endregion

        #region E1 Wohnadresse / Telefonnummer laut E1

        /// <summary>
        /// When true, e1StammdatenFuellen sends the address fields below. When false, it sends the
        /// client's own address and phone number.
        /// </summary>
        [Category("Wohnadresse")]
        [DisplayName("abweichende Wohnadresse für E1 verwenden")]
        public bool E1WohnadresseVerwenden { get; set; }

        [Category("Wohnadresse")]
        [DisplayName("Strasse")]
        public string StrasseWohnanschrift { get; set; }

        [Category("Wohnadresse")]
        [DisplayName("Hausnummer")]
        public string HausnummerWohnanschrift { get; set; }

        [Category("Wohnadresse")]
        [DisplayName("Stiege")]
        public string StiegeWohnanschrift { get; set; }

        [Category("Wohnadresse")]
        [DisplayName("Türnummer")]
        public string TuernummerWohnanschrift { get; set; }

        [Category("Wohnadresse")]
        [DisplayName("Ort")]
        public string OrtWohnanschrift { get; set; }

        [Category("Wohnadresse")]
        [DisplayName("PLZ")]
        public string PLZWohnanschrift { get; set; }

        [Category("Wohnadresse")]
        [DisplayName("Land")]
        public string LandWohnanschrift { get; set; }

        [Category("Wohnadresse")]
        [DisplayName("Telefonnummer")]
        public string TelefonnummerWohnanschrift { get; set; }
        #endregion

        #region Weitere Stammdaten laut E1

        /// <summary>
        /// The marital-status code is hidden from the grid. It round-trips with
        /// SteuerStammdaten.Personenstand and is passed to the form as FamilienstandE1.
        /// </summary>
        [Category("Allgemeines")]
        [Browsable(false)]
        public int Personenstand { get; set; }


        /// <summary>
        /// This date is filled from VerwitwetSeit in Laden only when that value is set and
        /// Personenstand is not 2. Speichern writes it back through cHelper.VarToDateNull.
        /// </summary>
        [Category("Allgemeines")]
        [Browsable(false)]
        public DateTime? PersonenstandSeit { get; set; }
        #endregion

        #region Partner

        [Category("Partner")]
        [DisplayName("Familienname")]
        public string PartnerFamilienname { get; set; }

        [Category("Partner")]
        [DisplayName("Vorname")]
        public string PartnerVorname { get; set; }

        [Category("Partner")]
        [DisplayName("akad. Titel")]
        public string PartnerTitel { get; set; }

        [Category("Partner")]
        [DisplayName("Geburtsdatum")]
        public DateTime? PartnerGeburtsdatum { get; set; }

        [Category("Partner")]
        [DisplayName("Sozialversicherungsnummer")]
        public string PartnerSozialversicherungsnummer { get; set; }
        #endregion

        /// <summary>
        /// These are the Kennziffer rows (code plus value) that e1aFuellen reads. Either
        /// KennziffernErmitteln replaces the whole list, or a grid adds rows to it.
        /// </summary>
        [Browsable(false)]
        public BindingList<cSteuererklaerungKennziffer> Kennziffern { get; set; }
        /// <summary>
        /// The numeric values are what the settings store keeps. e1aFuellen treats 0 as §4(1) and
        /// any other value as §5.
        /// </summary>
        public enum enBilanzierung
        {
            Par4Abs1 = 0,
            Par5 = 1
        }

        #region Methoden

        /// <summary>
        /// The constructor assigns the client and user before initSettings, because initSettings
        /// copies the connection, the client number and the user number from them.
        /// </summary>
        public cE1a(cMandant aktuellerMandant, int systembenutzer)
        {
            mandant = aktuellerMandant;
            systembenutzerNr = systembenutzer;
            Kennziffern = new BindingList<cSteuererklaerungKennziffer>();
            // A bound grid that adds a row receives a fresh cSteuererklaerungKennziffer from this
            // handler.
            Kennziffern.AddingNew += kennziffern_AddingNew;
            // Setting registration must happen here, before Laden or Speichern, because both read
            // or change these keys.
            initSettings();
        }

        /// <summary>
        /// This handler supplies a new, empty Kennziffer object for each row that a bound control
        /// adds.
        /// </summary>
        private void kennziffern_AddingNew(object sender, AddingNewEventArgs e)
        {
            var k = new cSteuererklaerungKennziffer();
            e.NewObject = k;
        }

        /// <summary>
        /// The method builds the settings store for this client and user and registers every option
        /// key with a default of 0. The scope is set for all users and the client.
        /// </summary>
        private void initSettings()
        {
            settings = new cMandantSettings();
            settings.MandantConnectionString = mandant.ConnectionString;
            settings.Provider = mandant.Provider;
            // Section and Version become part of how the store identifies these settings. Changing
            // them would leave previously saved values behind under the old identity.
            settings.Section = "frmSteuererklaerungen";
            settings.MandantNr = mandant.Nr;
            settings.BenutzerNr = systembenutzerNr;
            settings.Version = 1;
            // Each key registered here gets a default of 0, so any unset option reads back as
            // false, or as Par4Abs1 for Bilanzierung.
            settings.AddSetting_Int(E1a_Bilanzierung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_EARGemPar4Abs3, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_Basispauschalierung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_Gastgewerbepauschalierung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_Drogistenpauschalierung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_Kuenstlerpauschalierung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_Handelsvertreterpauschalierung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_Sportlerpauschalierung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_PauschalierungGewerbetreibende, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_Mischbetrieb, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_Fortfuehrungsoption, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_FortfuehrungsoptionWiederrufen, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_GebaeudebeguenstigungBetriebsaufgabe, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_EntlastungDoppelbesteuerung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_Umgruendung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_WechselGewinnermittlungsart, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_GrundfreibetragWirdVerzichtet, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E1a_TeilbetriebVeraeussert, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
        }

        /// <summary>
        /// The method writes a preview PDF of the form for the given year. It uses the form
        /// templates in formularverzeichnis and returns the file path, or an empty string if
        /// PDF_VorschauE1a reports failure.
        /// </summary>
        public string E1a_PDF(string formularverzeichnis, int jahr)
        {
            // A GUID file name in the temp folder keeps each preview unique. The file is left for
            // the caller to use.
            string PdfDateiName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".pdf");
            var clsTaxforms = new clsTaxforms();

            // The small-business flag is given to the form generator here and is also copied into
            // E1aK inside e1aFuellen.
            clsTaxforms.KleinunternehmenE1 = mandant.SteuerStammdaten.E1Kleinbetrieb;

            // The local variable shadows the class name. It is the filled clsTypeE1a transfer
            // object, handed over by ref.
            var cE1a = e1aFuellen();
            clsTaxforms.set_UebergabeE1aClass(ref cE1a);

            // Callers must check for an empty return value instead of assuming the file exists.
            if (clsTaxforms.PDF_VorschauE1a(jahr, formularverzeichnis, PdfDateiName))
            {
                return PdfDateiName;
            }
            return string.Empty;
        }

        /// <summary>
        /// The method maps every property and Kennziffer value of this instance into a new
        /// clsTypeE1a. E1a_PDF and SteuererklaerungAnzeigen both use it, so changes here affect
        /// both outputs.
        /// </summary>
        private clsTypeE1a e1aFuellen()
        {
            clsTypeE1a cE1a = new clsTypeE1a();

            // The tax office name, street, and "PLZ Ort" fill three address lines. For example,
            // PLZ "1010" and Ort "Wien" give "1010 Wien".
            cE1a.Uebergabe_Famt1 = mandant.FinanzamtObjekt.Finanzamt;
            cE1a.Uebergabe_Famt2 = mandant.FinanzamtObjekt.Strasse;
            cE1a.Uebergabe_Famt3 = mandant.FinanzamtObjekt.Plz + " " + mandant.FinanzamtObjekt.Ort;
            cE1a.E1aK = mandant.SteuerStammdaten.E1Kleinbetrieb;

            // Only the matching flag is set true. The others keep the default of the new
            // clsTypeE1a.
            switch (Einkunftsart)
            {
                case cMandant.enEinkunftsart.Gewerbebetrieb:
                    cE1a.EINKUENFTE_GEWERBE = true;
                    break;
                case cMandant.enEinkunftsart.LandForstwirtschaft:
                    cE1a.EINKUENFTE_LANDFORST = true;
                    break;
                case cMandant.enEinkunftsart.SelbststaendigeArbeit:
                    cE1a.EINKUENFTE_SELBSTAENDIG = true;
                    break;
            }
            cE1a.name = Familienname;
            cE1a.Vorname = Vorname;
            cE1a.Versicherungsnummer = Sozialversicherungsnummer;
            // The birth date is copied only when it is set. Otherwise the transfer object keeps
            // its own default.
            if (Geburtsdatum.HasValue)
            {
                cE1a.Geburtsdatum = Geburtsdatum.Value;
            }
                
            cE1a.Steuernummer = Steuernummer;
            cE1a.PLZ = PLZ;
            cE1a.ANSCHRIFT = Betriebsanschrift;
            cE1a.Titel = Titel;
            // Country is compared case-insensitively against "at" and then replaced by "A". So
            // "AT" becomes "A", while "DE" passes unchanged.
            string stf = cHelper.VarToString(Staat);
            if (stf.ToLower().Equals("at"))
            {
                stf = "A";
            }
            cE1a.Staat = stf;
            // Exactly one of EAR_NETTO or EAR_BRUTTO is set.
            if (Nettomethode)
            {
                cE1a.EAR_NETTO = true;
            }
            else
            {
                cE1a.EAR_BRUTTO = true;
            }

            // Either one Bilanzierung flag is set, or both are cleared and EAR_4 below carries the
            // full-EAR choice. The two never appear together.
            if (!VollstaendigeEARechnungGemPar4Abs3)
            {
                if ((int)BilanzierungGemaess == 0)
                {
                    cE1a.BILANZIERUNG_4 = true;
                }
                else
                {
                    cE1a.BILANZIERUNG_5 = true;
                }
            }
            else
            {
                cE1a.BILANZIERUNG_4 = false;
                cE1a.BILANZIERUNG_5 = false;
            }
                
            // EAR_4 mirrors the option directly, whichever Bilanzierung branch ran above.
            cE1a.EAR_4 = VollstaendigeEARechnungGemPar4Abs3;
            cE1a.PAUSCHALIERUNG_17 = Basispauschalierung;
            cE1a.Gastgewerbepauschalierung = Gastgewerbepauschalierung;
            cE1a.PAUSCHALIERUNG_DROGISTEN = Drogistenpauschalierung;
            cE1a.Handelspauschalierung = Handelsvertreterpauschalierung;
            cE1a.PAUSCHALIERUNG_KUENSTLER = Kuenstlerpauschalierung;
            cE1a.GWASP = Sportlerpauschalierung;
            cE1a.PAUSCHALIERUNG_SONSTIGE = PauschalierungNichtBuchfuehrenderGewerbebetrieb;
            cE1a.KENNZAHL_E2 = Branchenkennzahl;
            cE1a.Mischbetrieb = Mischbetrieb;
            // The fiscal-year dates are formatted as a two-digit day, a two-digit month and a
            // four-digit year, with no separators.
            cE1a.WJ_A = string.Format("{0:ddMMyyyy}", WJVon);
            cE1a.WJ_E = string.Format("{0:ddMMyyyy}", WJBis);
            cE1a.Wechsel_Gewinnermittlung = WechselGewinnermittlungsart;

            cE1a.TEILBETRIEB_AUFGEGEBEN = TeilbetriebVeraeussert;
            cE1a.ANTRAG_24 = GebaeudebeguenstigungBetriebsaufgabe;
            cE1a.Entlastung_Doppelbesteuerung = EntlastungDoppelbesteuerung;
            cE1a.UMGRUENDUNG = Umgruendung;
            cE1a.ANTRAG_5Abs2 = FortfuehrungsoptionGestellt;
            cE1a.WRANTRAG_5Abs2 = FortfuehrungsoptionWiederrufen;
            cE1a.E1a_GrundFBVerzicht = GrundfreibetragVerzichtet;


            // Each KZ field is looked up by its code in Kennziffern. A code with no row yields 0.
            cE1a.KZ_9010 = findeKennzifferWert("9010");
            cE1a.KZ_9020 = findeKennzifferWert("9020");
            cE1a.KZ_9021 = findeKennzifferWert("9021");
            cE1a.KZ_9030 = findeKennzifferWert("9030");
            cE1a.KZ_9341 = findeKennzifferWert("9341");
            cE1a.KZ_9342 = findeKennzifferWert("9342");
            cE1a.KZ_9040 = findeKennzifferWert("9040");
            cE1a.KZ_9050 = findeKennzifferWert("9050");
            cE1a.KZ_9060 = findeKennzifferWert("9060");
            cE1a.KZ_9070 = findeKennzifferWert("9070");
            cE1a.KZ_9080 = findeKennzifferWert("9080");
            cE1a.KZ_9090 = findeKennzifferWert("9090");
            cE1a.KZ_9093 = findeKennzifferWert("9093");
            cE1a.KZ_9100 = findeKennzifferWert("9100");
            cE1a.KZ_9110 = findeKennzifferWert("9110");
            cE1a.KZ_9120 = findeKennzifferWert("9120");
            cE1a.KZ_9130 = findeKennzifferWert("9130");
            cE1a.KZ_9134 = findeKennzifferWert("9134");
            cE1a.KZ_9135 = findeKennzifferWert("9135");
            cE1a.KZ_9140 = findeKennzifferWert("9140");
            cE1a.KZ_9142 = findeKennzifferWert("9142");
            cE1a.KZ_9150 = findeKennzifferWert("9150");
            cE1a.KZ_9160 = findeKennzifferWert("9160");
            cE1a.KZ_9165 = findeKennzifferWert("9165");
            cE1a.KZ_9170 = findeKennzifferWert("9170");
            cE1a.KZ_9180 = findeKennzifferWert("9180");
            cE1a.KZ_9190 = findeKennzifferWert("9190");
            cE1a.KZ_9200 = findeKennzifferWert("9200");
            cE1a.KZ_9210 = findeKennzifferWert("9210");
            cE1a.KZ_9220 = findeKennzifferWert("9220");
            cE1a.KZ_9258 = findeKennzifferWert("9258");
            cE1a.KZ_9225 = findeKennzifferWert("9225");
            cE1a.KZ_9243 = findeKennzifferWert("9243");
            cE1a.KZ_9244 = findeKennzifferWert("9244");
            cE1a.KZ_9245 = findeKennzifferWert("9245");
            cE1a.KZ_9246 = findeKennzifferWert("9246");
            cE1a.KZ_9261 = findeKennzifferWert("9261");
            cE1a.KZ_9262 = findeKennzifferWert("9262");
            cE1a.KZ_9226 = findeKennzifferWert("9226");
            cE1a.KZ_9227 = findeKennzifferWert("9227");
            cE1a.KZ_9221 = findeKennzifferWert("9221");
            cE1a.KZ_9229 = findeKennzifferWert("9229");
            cE1a.KZ_9230 = findeKennzifferWert("9230");
            cE1a.KZ_9233 = findeKennzifferWert("9233");
            cE1a.KZ_9259 = findeKennzifferWert("9259");
            cE1a.KZ_9237 = findeKennzifferWert("9237");
            cE1a.KZ_9249 = findeKennzifferWert("9249");
            cE1a.KZ_9242 = findeKennzifferWert("9242");
            cE1a.KZ_9240 = findeKennzifferWert("9240");
            cE1a.KZ_9268 = findeKennzifferWert("9268");
            cE1a.KZ_9269 = findeKennzifferWert("9269");
            cE1a.KZ_9250 = findeKennzifferWert("9250");
            cE1a.KZ_9273 = findeKennzifferWert("9273");
            cE1a.KZ_9274 = findeKennzifferWert("9274");
            cE1a.KZ_9260 = findeKennzifferWert("9260");
            cE1a.KZ_9270 = findeKennzifferWert("9270");
            cE1a.KZ_9275 = findeKennzifferWert("9275");
            cE1a.KZ_9215 = findeKennzifferWert("9215");
            cE1a.KZ_9216 = findeKennzifferWert("9216");
            cE1a.KZ_9217 = findeKennzifferWert("9217");
            cE1a.KZ_9280 = findeKennzifferWert("9280");
            cE1a.KZ_9317 = findeKennzifferWert("9317");
            cE1a.KZ_9322 = findeKennzifferWert("9322");
            cE1a.KZ_9325 = findeKennzifferWert("9325");
            cE1a.KZ_9228 = findeKennzifferWert("9228");
            cE1a.KZ_9257 = findeKennzifferWert("9257");
            cE1a.KZ_9319 = findeKennzifferWert("9319");
            cE1a.KZ_9223 = findeKennzifferWert("9223");
            cE1a.KZ_9224 = findeKennzifferWert("9224");
            cE1a.KZ_9281 = findeKennzifferWert("9281");
            cE1a.KZ_9290 = findeKennzifferWert("9290");
            cE1a.KZ_9247 = findeKennzifferWert("9247");
            cE1a.KZ_9283 = findeKennzifferWert("9283");
            cE1a.KZ_9305 = findeKennzifferWert("9305");
            cE1a.KZ_9289 = findeKennzifferWert("9289");
            cE1a.KZ_9285 = findeKennzifferWert("9285");
            cE1a.KZ_9316 = findeKennzifferWert("9316");
            cE1a.KZ_9234 = findeKennzifferWert("9234");
            cE1a.KZ_9300 = findeKennzifferWert("9300");
            cE1a.KZ_9310 = findeKennzifferWert("9310");
            cE1a.KZ_9320 = findeKennzifferWert("9320");
            cE1a.KZ_9330 = findeKennzifferWert("9330");
            cE1a.KZ_9340 = findeKennzifferWert("9340");
            cE1a.KZ_9350 = findeKennzifferWert("9350");
            cE1a.KZ_9360 = findeKennzifferWert("9360");
            cE1a.KZ_9363 = findeKennzifferWert("9363");
            cE1a.KZ_9370 = findeKennzifferWert("9370");
            cE1a.KZ_9005 = findeKennzifferWert("9005");
            cE1a.KZ_9006 = findeKennzifferWert("9006");
            cE1a.KZ_9007 = findeKennzifferWert("9007");
            // The Vollpausch fields read rows stored under their own 999x codes, not under 9010,
            // 9020, 9021 or 9242. Those rows must be present under exactly these codes.
            cE1a.KZ_9010_Vollpausch = findeKennzifferWert("9999");
            cE1a.KZ_9020_Vollpausch = findeKennzifferWert("9998");
            cE1a.KZ_9021_Vollpausch = findeKennzifferWert("9996");
            cE1a.KZ_9242_Vollpausch = findeKennzifferWert("9997");

            // The time is discarded by going through a short date string, so the date carries no
            // time-of-day.
            cE1a.Datum = Ausstellungsdatum == null ? cHelper.VarToDate(DateTime.Now.ToShortDateString()) : Ausstellungsdatum.Value;

            cE1a.STEUERL_VERTRETUNG_1 = SteuerlicheVertretung1;
            cE1a.STEUERL_VERTRETUNG_2 = SteuerlicheVertretung2;
            cE1a.STEUERL_VERTRETUNG_3 = SteuerlicheVertretung3;

            return cE1a;
        }

        /// <summary>
        /// The method returns the value of the first row whose Kennziffer equals kz exactly, using
        /// an ordinal and case-sensitive comparison. If no row matches, it returns 0.
        /// </summary>
        private double findeKennzifferWert(string kz)
        {
            double dKZWert = 0;
            
            // The list is copied with ToList so that List.Find can be used. A row whose Kennziffer
            // is null makes the Equals call throw.
            cSteuererklaerungKennziffer k = Kennziffern.ToList().Find(x => x.Kennziffer.Equals(kz));

            // A missing code leaves the default of 0, so an absent row and a zero value look the
            // same to callers.
            if (k != null)
            {
                dKZWert = k.Wert;
            }

            return dKZWert;
        }

        /// <summary>
        /// The method fills the properties from the client's master data first, then loads the
        /// settings store and reads the option flags, and finally reads the E1 address and partner
        /// data. Run it after construction and before editing or output.
        /// </summary>
        public void Laden()
        {
            Steuernummer = mandant.SteuernummerKomplettOhneSonderzeichen();            
            Sozialversicherungsnummer = mandant.SteuerStammdaten.VersicherungsnummerE1;
            Geburtsdatum = mandant.SteuerStammdaten.GeburtsdatumE1;
            Familienname = mandant.SteuerStammdaten.FamiliennameE1;
            Vorname = mandant.SteuerStammdaten.VornameE1;
            Titel = mandant.SteuerStammdaten.TitelE1;
            PLZ = mandant.PLZ;
            Betriebsanschrift = mandant.AnschriftKomplett();
            Tuernummer = mandant.Tuernummer;
            Hausnummer = mandant.Hausnummer;
            Stiege = mandant.Stiege;
            Staat = mandant.Land;
            // The stored int is cast straight to the enum. An out-of-range number gives an enum
            // value that matches none of the cases in e1aFuellen.
            Einkunftsart = (cMandant.enEinkunftsart)mandant.SteuerStammdaten.EinkunftsartE1;
            Branchenkennzahl = cHelper.VarToString(mandant.SteuerStammdaten.BKZE1);

            Personenstand = cHelper.VarToInt(mandant.SteuerStammdaten.Personenstand);
            // PersonenstandSeit is only overwritten when the condition holds. Otherwise it keeps
            // whatever value it had before.
            if (mandant.SteuerStammdaten.VerwitwetSeit != null && mandant.SteuerStammdaten.Personenstand != 2)
                PersonenstandSeit = cHelper.VarToDate(mandant.SteuerStammdaten.VerwitwetSeit);

            if(mandant.SteuerStammdaten.Geschlecht == 0)
                Geschlecht = 1;
            else
                Geschlecht = 0;

            // The store must be loaded before any GetSetting_Int call, or those calls return the
            // registered defaults.
            settings.LoadFromDB();
            BilanzierungGemaess = (enBilanzierung)settings.GetSetting_Int(E1a_Bilanzierung);

            // Clients flagged EAMandant always get full EAR, whatever the stored setting says.
            if (mandant.EAMandant)
            {
                VollstaendigeEARechnungGemPar4Abs3 = true;
            }
            else
            {
                VollstaendigeEARechnungGemPar4Abs3 = settings.GetSetting_Int(E1a_EARGemPar4Abs3) == 0 ? false : true;
            }

            // Any non-zero stored value counts as true. Speichern writes back only 1 or 0.
            Basispauschalierung = settings.GetSetting_Int(E1a_Basispauschalierung) == 0 ? false : true;
            Gastgewerbepauschalierung = settings.GetSetting_Int(E1a_Gastgewerbepauschalierung) == 0 ? false : true;
            Drogistenpauschalierung = settings.GetSetting_Int(E1a_Drogistenpauschalierung) == 0 ? false : true;
            Kuenstlerpauschalierung = settings.GetSetting_Int(E1a_Kuenstlerpauschalierung) == 0 ? false : true;
            Handelsvertreterpauschalierung = settings.GetSetting_Int(E1a_Handelsvertreterpauschalierung) == 0 ? false : true;
            Sportlerpauschalierung = settings.GetSetting_Int(E1a_Sportlerpauschalierung) == 0 ? false : true;
            PauschalierungNichtBuchfuehrenderGewerbebetrieb = settings.GetSetting_Int(E1a_PauschalierungGewerbetreibende) == 0 ? false : true;
            Mischbetrieb = settings.GetSetting_Int(E1a_Mischbetrieb) == 0 ? false : true;
            FortfuehrungsoptionGestellt = settings.GetSetting_Int(E1a_Fortfuehrungsoption) == 0 ? false : true;
            FortfuehrungsoptionWiederrufen = settings.GetSetting_Int(E1a_FortfuehrungsoptionWiederrufen) == 0 ? false : true;
            GebaeudebeguenstigungBetriebsaufgabe = settings.GetSetting_Int(E1a_GebaeudebeguenstigungBetriebsaufgabe) == 0 ? false : true;
            EntlastungDoppelbesteuerung = settings.GetSetting_Int(E1a_EntlastungDoppelbesteuerung) == 0 ? false : true;
            WechselGewinnermittlungsart = settings.GetSetting_Int(E1a_WechselGewinnermittlungsart) == 0 ? false : true;
            GrundfreibetragVerzichtet = settings.GetSetting_Int(E1a_GrundfreibetragWirdVerzichtet) == 0 ? false : true;
            TeilbetriebVeraeussert = settings.GetSetting_Int(E1a_TeilbetriebVeraeussert) == 0 ? false : true;
            Umgruendung = settings.GetSetting_Int(E1a_Umgruendung) == 0 ? false : true;
            // The alternative E1 address and phone number come from separate master-data fields,
            // not from the client's main address.
            E1WohnadresseVerwenden = mandant.SteuerStammdaten.WohnanschriftE1Verwenden;
            StrasseWohnanschrift = mandant.SteuerStammdaten.StrasseWohnanschriftE1;
            HausnummerWohnanschrift = mandant.SteuerStammdaten.HausnummerWohnanschriftE1;
            StiegeWohnanschrift = mandant.SteuerStammdaten.StiegeWohnanschriftE1;
            TuernummerWohnanschrift = mandant.SteuerStammdaten.TuernummerWohnanschriftE1;
            OrtWohnanschrift = mandant.SteuerStammdaten.OrtWohnanschriftE1;
            PLZWohnanschrift = mandant.SteuerStammdaten.PLZWohnanschriftE1;
            LandWohnanschrift = mandant.SteuerStammdaten.LandWohnanschriftE1;
            TelefonnummerWohnanschrift = mandant.SteuerStammdaten.TelefonnummerWohnanschriftE1;

            PartnerFamilienname = mandant.SteuerStammdaten.PartnerFamiliennameE1;
            PartnerVorname = mandant.SteuerStammdaten.PartnerVornameE1;
            PartnerTitel = mandant.SteuerStammdaten.PartnerAkadTitelE1;
            PartnerGeburtsdatum = mandant.SteuerStammdaten.PartnerGeburtsdatumE1;
            PartnerSozialversicherungsnummer = mandant.SteuerStammdaten.PartnerSozialversicherungsnummerE1;
        }

        /// <summary>
        /// The method writes the E1 master data to the client and saves it, then writes the option
        /// flags into the settings store and saves that. Fields read only from the client in Laden
        /// are not written back.
        /// </summary>
        public void Speichern()
        {
            mandant.SteuerStammdaten.VersicherungsnummerE1 = Sozialversicherungsnummer;
            mandant.SteuerStammdaten.GeburtsdatumE1 = Geburtsdatum;
            mandant.SteuerStammdaten.FamiliennameE1 = Familienname;
            mandant.SteuerStammdaten.VornameE1 = Vorname;
            mandant.SteuerStammdaten.TitelE1 = Titel;
            mandant.SteuerStammdaten.EinkunftsartE1 = (int)Einkunftsart;
            mandant.SteuerStammdaten.BKZE1 = Branchenkennzahl;

            mandant.SteuerStammdaten.WohnanschriftE1Verwenden = E1WohnadresseVerwenden;
            mandant.SteuerStammdaten.StrasseWohnanschriftE1 = StrasseWohnanschrift;
            mandant.SteuerStammdaten.HausnummerWohnanschriftE1 = HausnummerWohnanschrift;
            mandant.SteuerStammdaten.StiegeWohnanschriftE1 = StiegeWohnanschrift;
            mandant.SteuerStammdaten.TuernummerWohnanschriftE1 = TuernummerWohnanschrift;
            mandant.SteuerStammdaten.OrtWohnanschriftE1 = OrtWohnanschrift;
            mandant.SteuerStammdaten.PLZWohnanschriftE1 = PLZWohnanschrift;
            mandant.SteuerStammdaten.LandWohnanschriftE1 = LandWohnanschrift;
            mandant.SteuerStammdaten.TelefonnummerWohnanschriftE1 = TelefonnummerWohnanschrift;

            // Personenstand and PersonenstandSeit are saved into VerwitwetSeit, which is the field
            // Laden reads them from.
            mandant.SteuerStammdaten.Personenstand = Personenstand;
            mandant.SteuerStammdaten.VerwitwetSeit = cHelper.VarToDateNull(PersonenstandSeit);

            mandant.SteuerStammdaten.PartnerFamiliennameE1 = PartnerFamilienname;
            mandant.SteuerStammdaten.PartnerVornameE1 = PartnerVorname;
            mandant.SteuerStammdaten.PartnerAkadTitelE1 = PartnerTitel;
            mandant.SteuerStammdaten.PartnerGeburtsdatumE1 = PartnerGeburtsdatum;
            mandant.SteuerStammdaten.PartnerSozialversicherungsnummerE1 = PartnerSozialversicherungsnummer;

            // This reverses the mapping from Laden. Geschlecht 1 is stored as 0, and any other
            // value is stored as 1.
            mandant.SteuerStammdaten.Geschlecht = Geschlecht == 1 ? 0 : 1;

            // The master data is saved before the settings. If this call throws, the settings
            // below are neither changed nor saved.
            mandant.SteuerStammdaten.SaveToDB();

            // Bilanzierung is stored as its enum number, and every bool is stored as 1 or 0.
            settings.ChangeSetting_Int(E1a_Bilanzierung, (int)BilanzierungGemaess);
            settings.ChangeSetting_Int(E1a_EARGemPar4Abs3, VollstaendigeEARechnungGemPar4Abs3 ? 1 : 0);
            settings.ChangeSetting_Int(E1a_Basispauschalierung, Basispauschalierung ? 1 : 0);
            settings.ChangeSetting_Int(E1a_Gastgewerbepauschalierung, Gastgewerbepauschalierung ? 1 : 0);
            settings.ChangeSetting_Int(E1a_Drogistenpauschalierung, Drogistenpauschalierung ? 1 : 0);
            settings.ChangeSetting_Int(E1a_Kuenstlerpauschalierung, Kuenstlerpauschalierung ? 1 : 0);
            settings.ChangeSetting_Int(E1a_Handelsvertreterpauschalierung, Handelsvertreterpauschalierung ? 1 : 0);
            settings.ChangeSetting_Int(E1a_Sportlerpauschalierung, Sportlerpauschalierung ? 1 : 0);
            settings.ChangeSetting_Int(E1a_PauschalierungGewerbetreibende, PauschalierungNichtBuchfuehrenderGewerbebetrieb ? 1 : 0);
            settings.ChangeSetting_Int(E1a_Mischbetrieb, Mischbetrieb ? 1 : 0);
            settings.ChangeSetting_Int(E1a_Fortfuehrungsoption, FortfuehrungsoptionGestellt ? 1 : 0);
            settings.ChangeSetting_Int(E1a_FortfuehrungsoptionWiederrufen, FortfuehrungsoptionWiederrufen ? 1 : 0);
            settings.ChangeSetting_Int(E1a_GebaeudebeguenstigungBetriebsaufgabe, GebaeudebeguenstigungBetriebsaufgabe ? 1 : 0);
            settings.ChangeSetting_Int(E1a_EntlastungDoppelbesteuerung, EntlastungDoppelbesteuerung ? 1 : 0);
            settings.ChangeSetting_Int(E1a_WechselGewinnermittlungsart, WechselGewinnermittlungsart ? 1 : 0);
            settings.ChangeSetting_Int(E1a_GrundfreibetragWirdVerzichtet, GrundfreibetragVerzichtet ? 1 : 0);
            settings.ChangeSetting_Int(E1a_TeilbetriebVeraeussert, TeilbetriebVeraeussert ? 1 : 0);
            settings.ChangeSetting_Int(E1a_Umgruendung, Umgruendung ? 1 : 0);

            // The settings changes take effect only once they are persisted here.
            settings.SaveToDB();
        }

        /// <summary>
        /// The Kennziffern for the period are computed on a thread-pool thread using the GKZ_E1a
        /// key and this client's number. The computed list replaces the Kennziffern object, so
        /// bindings and the AddingNew handler on the old list do not carry over.
        /// </summary>
        public async Task KennziffernErmittelnAsync(string connectionstring, cConnection.enProvider provider, DateTime von, DateTime bis, bool steuerlicheMehrWenigerRechnung, bool nettomethode = true)
        {
            // The assignment runs on the worker thread. A UI bound to Kennziffern should re-bind
            // after the await.
            await Task.Run(() => Kennziffern = cSteuererklaerungShared.KennziffernErmitteln(connectionstring, provider, von, bis, steuerlicheMehrWenigerRechnung, "GKZ_E1a", mandant.Nr, nettomethode));
        }
        /// <summary>
        /// This synchronous variant always passes true for the netto option.
        /// </summary>
        public void KennziffernErmitteln(string connectionstring, cConnection.enProvider provider, DateTime von, DateTime bis, bool steuerlicheMehrWenigerRechnung)
        {
            Kennziffern = cSteuererklaerungShared.KennziffernErmitteln(connectionstring, provider, von, bis, steuerlicheMehrWenigerRechnung, "GKZ_E1a", mandant.Nr, true);
        }

        /// <summary>
        /// The method returns one line per E1a Kennzahl defined for sole proprietorships, in the
        /// form "Kennzahl;Beschreibung" with ";EKR" appended when EKR is present. For example, a
        /// row with Kennzahl 9040 and an EKR value yields "9040;&lt;Beschreibung&gt;;&lt;EKR&gt;".
        /// </summary>
        public List<string> KennziffernAuflistung()
        {
            var rueckgabe = new List<string>();
            var trenner = ";";

            // Setting the company form and tax type selects which Kennzahlen
            // ErmittleKennzahlenAusXML returns.
            var kzHelper = new cSteuererklaerungKennzahlen();
            kzHelper.Unternehmensform = cMandant.enUnternehmensform.Einzelunternehmen;
            kzHelper.EinkommensteuerArt = cSteuererklaerungKennzahlen.enEinkommensteuer.E1a;
            foreach (var x in kzHelper.ErmittleKennzahlenAusXML())
            {
                var zeile = new StringBuilder();
                zeile.Append(x.Kennzahl);
                zeile.Append(trenner);
                zeile.Append(x.Beschreibung);
                // The third column is omitted, not left empty, when EKR is null or empty. Lines
                // can therefore have two or three fields.
                if (!string.IsNullOrEmpty(x.EKR))
                {
                    zeile.Append(trenner);
                    zeile.Append(x.EKR);
                }
                rueckgabe.Add(zeile.ToString());
            }
            return rueckgabe;
        }

        /// <summary>
        /// The method opens the E1a form for the year through cNETStarter. It passes the paths,
        /// identifiers and title given by the caller, the filled transfer object, and the E1 master
        /// data.
        /// </summary>
        public void SteuererklaerungAnzeigen(int jahr, string steuerGUID, string programmPfad, string datenPfad, string hilfeDatei, string finanzonlinePfad, string finanzaemterDatei, string basisPDF, string steuernummerUebermittler, string programmTitel, string finanzamtNummer)
        {
            var starter = new cNETStarter();
            // The client's match code goes through cSteuererklaerungShared.MandantMatchcodePruefen
            // before it is handed to the starter.
            starter.MatchcodeMandant = cSteuererklaerungShared.MandantMatchcodePruefen(mandant);
            starter.AppTitle = programmTitel;
            starter.BasisPDF = basisPDF;
            starter.Datenpfad = datenPfad;
            starter.FinanzaemterDatei = finanzaemterDatei;
            starter.Finanzamtnummer = finanzamtNummer;
            starter.Finanzonlinepfad = finanzonlinePfad;
            starter.HelpFile = hilfeDatei;
            starter.ProgrammPfad = programmPfad;
            starter.SteuerGUID = steuerGUID;
            starter.SteuernummerUebermittler = steuernummerUebermittler;
            // The same mapping that E1a_PDF uses fills the form data, so both outputs show the
            // same values.
            starter.cE1a = e1aFuellen();

            // The master data must be on the starter before the form opens.
            e1StammdatenFuellen(starter);

            // All starter properties are set before this call, which displays the E1a variant of
            // the form.
            starter.SteuererklaerungE1Anzeigen(jahr, ZalsaNix.enE1Formular.E1a);
        }

        /// <summary>
        /// The method copies the E1 personal data, the address, marital status and partner details
        /// onto the starter. Dates are converted to short date strings and are only sent when
        /// present.
        /// </summary>
        private void e1StammdatenFuellen(cNETStarter netStarter)
        {
            netStarter.SteuernummerE1 = Steuernummer;
            netStarter.FamiliennameE1 = Familienname;
            netStarter.VornameE1 = Vorname;
            netStarter.TitelE1 = Titel;
            netStarter.SozialversicherugsnummerE1 = Sozialversicherungsnummer;
            // The birth date stays unset on the starter when Geburtsdatum is null.
            if (Geburtsdatum.HasValue)
                netStarter.GeburtsdatumE1 = cHelper.VarToDate(Geburtsdatum).ToShortDateString();

            netStarter.AbweichendeWohnadresseE1 = E1WohnadresseVerwenden;
            // The override address is used as a whole set, including the phone number. Fields are
            // never mixed with the client's address.
            if (E1WohnadresseVerwenden)
            {
                netStarter.StrasseE1 = StrasseWohnanschrift;
                netStarter.HausnummerE1 = HausnummerWohnanschrift;
                netStarter.StiegeE1 = StiegeWohnanschrift;
                netStarter.TuernummerE1 = TuernummerWohnanschrift;
                netStarter.LandE1 = LandWohnanschrift;
                netStarter.OrtE1 = OrtWohnanschrift;
                netStarter.PLZE1 = PLZWohnanschrift;
                netStarter.TelefonnummerE1 = TelefonnummerWohnanschrift;
            }
            else
            {
                // Without the override, the client's own street, number, staircase, door, country,
                // town, postal code and phone number are sent.
                netStarter.StrasseE1 = mandant.Strasse;
                netStarter.HausnummerE1 = mandant.Hausnummer;
                netStarter.StiegeE1 = mandant.Stiege;
                netStarter.TuernummerE1 = mandant.Tuernummer;
                netStarter.LandE1 = mandant.Land;
                netStarter.OrtE1 = mandant.Ort;
                netStarter.PLZE1 = mandant.PLZ;
                netStarter.TelefonnummerE1 = mandant.Telefon;
            }

            netStarter.GeschlechtE1 = Geschlecht;
            netStarter.FamilienstandE1 = Personenstand;
            // The date is sent when the client's stored VerwitwetSeit is set, and its value comes
            // from PersonenstandSeit.
            if (mandant.SteuerStammdaten.VerwitwetSeit != null)
                netStarter.GeschiedenSeitE1 = cHelper.VarToDate(PersonenstandSeit).ToShortDateString();

            netStarter.PartnerFamiliennameE1 = PartnerFamilienname;
            netStarter.PartnerVornameE1 = PartnerVorname;
            netStarter.PartnerTitelE1 = PartnerTitel;
            netStarter.PartnerSozialversicherungsnummerE1 = PartnerSozialversicherungsnummer;
            // The partner birth date is only sent when it has a value.
            if (PartnerGeburtsdatum.HasValue)
                netStarter.PartnerGeburtsdatumE1 = cHelper.VarToDate(PartnerGeburtsdatum).ToShortDateString();
        }
        #endregion
    }
}
