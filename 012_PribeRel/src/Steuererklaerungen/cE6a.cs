/*
 * Holds the data for an E6a return of one Mandant and turns it into a filled clsTypeE6a for PDF
 * output or for display. The constructor registers every settings key with its default. Laden then
 * copies master data from the cMandant and reads the stored form choices, and Speichern writes
 * changed master data and all choices back. Kennziffern values come from
 * cSteuererklaerungShared.KennziffernErmitteln and are looked up by code when the form is filled.
 * E6a_PDF and SteuererklaerungAnzeigen both go through e6aFuellen, so each sees the property
 * values as they stand at the moment of the call.
 */
namespace PribeRel.Steuererklaerungen {
    using QuavoLix;
    using ZalsaNix;
    using RalvaFen;
    using PribeRel.Settings;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Threading.Tasks;
    using System.Linq;
    /// <summary>
    /// An instance is bound to one cMandant and one system user for its lifetime. Category and
    /// DisplayName attributes let the public properties be edited in a property grid, and
    /// Browsable(false) hides the ones set only by code.
    /// </summary>
    public sealed class cE6a
    {
        /// <summary>
        /// Keys under which the form choices are stored in the settings section. Each key string
        /// equals its constant name, and a key is registered in initSettings before Laden or
        /// Speichern read or change it.
        /// </summary>
        const string E6a_Bilanzierung = "E6a_Bilanzierung";
        const string E6a_Mischbetrieb = "E6a_Mischbetrieb";
        const string E6a_EAPar4 = "E6a_EAPar4";
        const string E6a_Basispauschalierung = "E6a_Basispauschalierung";
        const string E6a_Gastgewerbepauschalierung = "E6a_Gastgewerbepauschalierung";
        const string E6a_Drogistenpauschalierung = "E6a_Drogistenpauschalierung";
        const string E6a_Kuenstlerpauschalierung = "E6a_Kuenstlerpauschalierung";
        const string E6a_Handelsvertreterpauschalierung = "E6a_Handelsvertreterpauschalierung";
        const string E6a_Sportlerpauschalierung = "E6a_Sportlerpauschalierung";
        const string E6a_NichtbuchfuehrendeGewerbePauschalierung = "E6a_NichtbuchfuehrendeGewerbePauschalierung";
        const string E6a_Fortfuehrungsoption = "E6a_Fortfuehrungsoption";
        const string E6a_FortfuehrungsoptionWiederrufen = "E6a_FortfuehrungsoptionWiederrufen";
        const string E6a_Gewinnermittlungszeitraum = "E6a_Gewinnermittlungszeitraum";
        const string E6a_WechselGewinnermittlungsart = "E6a_WechselGewinnermittlungsart";
        const string E6a_BetriebAufgegeben = "E6a_BetriebAufgegeben";
        const string E6a_UmgruendungVeranlagungszeitraum = "E6a_UmgruendungVeranlagungszeitraum";
        const string E6a_BildungZuschreibungsruecklage = "E6a_BildungZuschreibungsruecklage";
        const string E6a_Teilbetriebveraeussert = "E6a_Teilbetriebveraeussert";

        /// <summary>
        /// Stored in the settings as its integer value, so Par4Abs1 is 0 and Par5 is 1. Renumbering
        /// these members would change the meaning of settings that are already saved.
        /// </summary>
        public enum enBilanzierung
        {
            Par4Abs1 = 0,
            Par5 = 1
        }

        /// <summary>
        /// Created once in initSettings from the constructor; Laden and Speichern both use this
        /// instance.
        /// </summary>
        cMandantSettings settings;
        /// <summary>
        /// Source of master data, connection details and the Finanzamt address; it is not replaced
        /// after construction.
        /// </summary>
        cMandant mandant;
        int systembenutzerNr;


        /// <summary>
        /// Financial-year bounds set by the caller. e6aFuellen writes them to the form as short
        /// date strings in the current culture.
        /// </summary>
        [Browsable(false)]
        public DateTime WJVon { get; set; }
        [Browsable(false)]
        public DateTime WJBis { get; set; }
        [Browsable(false)]
        public string Formularverzeichnis { get; set; }

        [CategoryAttribute("Unternehmen"), DisplayName("Bezeichnung der Personengesellschaft")]
        public string BezeichnungPersonengesellschaft { get; set; }
        [CategoryAttribute("Unternehmen")]
        public string Steuernummer { get; set; }
        [CategoryAttribute("Unternehmen")]
        public string PLZ { get; set; }
        [CategoryAttribute("Unternehmen")]
        public string Betriebsanschrift { get; set; }
        [CategoryAttribute("Unternehmen")]
        public string Staat { get; set; }
        [CategoryAttribute("Unternehmen")]
        public string Branchenkennziffer { get; set; }
        /// <summary>
        /// Only Gewerbebetrieb, LandForstwirtschaft and SelbststaendigeArbeit set a flag on the
        /// form; any other value leaves all three income flags unset.
        /// </summary>
        [CategoryAttribute("E6")]
        public cMandant.enEinkunftsart Einkunftsart { get; set; }
        [CategoryAttribute("E6"), DisplayName("Bilanzierung gemäß")]
        public enBilanzierung BilanzierungGemaess { get; set; }
        [CategoryAttribute("E6")]
        public bool Mischbetrieb { get; set; }
        /// <summary>
        /// When true, e6aFuellen clears both balance-sheet flags whatever BilanzierungGemaess
        /// holds.
        /// </summary>
        [CategoryAttribute("E6"), DisplayName("Vollständiger Einnahmen-Ausgaben-Rechner gemäß § 4 Abs. 3")]
        public bool VollstaendigeEARechnungGemPar4Abs3 { get; set; }
        [CategoryAttribute("E6")]
        public bool Basispauschalierung { get; set; }
        [CategoryAttribute("E6")]
        public bool Gastgewerbepauschalierung { get; set; }
        [CategoryAttribute("E6")]
        public bool Drogistenpauschalierung { get; set; }
        [CategoryAttribute("E6"), DisplayName("Künstlerpauschalierung")]
        public bool Kuenstlerpauschalierung { get; set; }
        [CategoryAttribute("E6")]
        public bool Handelsvertreterpauschalierung { get; set; }
        [CategoryAttribute("E6")]
        public bool Sportlerpauschalierung { get; set; }
        [CategoryAttribute("E6"), DisplayName("Pauschalierung für nicht buchführende Gewerbebetriebe")]
        public bool PauschalierungNichtBuchfuehrenderGewerbebetrieb { get; set; }
        [CategoryAttribute("E6"), DisplayName("Antrag gemäß § 5 Abs. 2 gestellt (Fortführungsoption)")]
        public bool FortfuehrungsoptionGestellt { get; set; }
        [CategoryAttribute("E6"), DisplayName("Antrag gemäß § 5 Abs. 2 wiederrufen (Fortführungsoption)")]
        public bool FortfuehrungsoptionWiederrufen { get; set; }
        /// <summary>
        /// Written to the form as Monate_Gewinnermittlungszeitraum; the registered default is 12.
        /// </summary>
        [CategoryAttribute("E6")]
        public int Gewinnermittlungszeitraum { get; set; }
        [CategoryAttribute("E6"), DisplayName("Wechsel der Gewinnermittlungsart")]
        public bool WechselGewinnermittlungsart { get; set; }
        [CategoryAttribute("E6"), DisplayName("Teilbetrieb veräußert")]
        public bool TeilbetriebVeraeussert { get; set; }
        [CategoryAttribute("E6"), DisplayName("Im Veranlagungszeitraum erfolgt eine Umgründung")]
        public bool Umgruendung { get; set; }
        [CategoryAttribute("E6"), DisplayName("Ein Antrag auf Bildung einer Zuschreibungsrücklage wird gestellt")]
        public bool Zuschreibungsruecklage { get; set; }
        /// <summary>
        /// When null, e6aFuellen uses today's date instead.
        /// </summary>
        [CategoryAttribute("E6")]
        public DateTime? Ausstellungsdatum { get; set; }
        [CategoryAttribute("Steuerliche Vertretung"), DisplayName("Steuerliche Vertretung 1")]
        public string SteuerlicheVertretung1 { get; set; }
        [CategoryAttribute("Steuerliche Vertretung"), DisplayName("Steuerliche Vertretung 2")]
        public string SteuerlicheVertretung2 { get; set; }
        [CategoryAttribute("Steuerliche Vertretung"), DisplayName("Steuerliche Vertretung 3")]
        public string SteuerlicheVertretung3 { get; set; }
        /// <summary>
        /// KennziffernErmitteln replaces this list as a whole. e6aFuellen reads values from
        /// whichever list is assigned at the time it runs.
        /// </summary>
        [Browsable(false)]
        public BindingList<cSteuererklaerungKennziffer> Kennziffern { get; set; }


        /// <summary>
        /// Settings registration happens here, so a new instance can go straight to Laden. The
        /// AddingNew handler is attached only to the list created in this constructor.
        /// </summary>
        public cE6a(cMandant aktuellerMandant, int systembenutzer)
        {
            mandant = aktuellerMandant;
            systembenutzerNr = systembenutzer;
            Kennziffern = new BindingList<cSteuererklaerungKennziffer>();
            Kennziffern.AddingNew += Kennziffern_AddingNew;
            initSettings();
        }

        /// <summary>
        /// Lets BindingList.AddNew, for example from a grid's new-row line, create an empty
        /// cSteuererklaerungKennziffer.
        /// </summary>
        private void Kennziffern_AddingNew(object sender, AddingNewEventArgs e)
        {
            cSteuererklaerungKennziffer neueKZ = new cSteuererklaerungKennziffer();
            e.NewObject = neueKZ;
        }

        /// <summary>
        /// Connects the settings to the Mandant's database under section "frmSteuererklaerungen"
        /// for this user, then registers each key with its default. All defaults are 0, meaning
        /// false or Par4Abs1, except Gewinnermittlungszeitraum.
        /// </summary>
        private void initSettings()
        {
            settings = new cMandantSettings();
            settings.MandantConnectionString = mandant.ConnectionString;
            settings.Provider = mandant.Provider;
            settings.Section = "frmSteuererklaerungen";
            settings.MandantNr = mandant.Nr;
            settings.BenutzerNr = systembenutzerNr;
            settings.Version = 1;

            settings.AddSetting_Int(E6a_Bilanzierung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_Mischbetrieb, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_EAPar4, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_Basispauschalierung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_Gastgewerbepauschalierung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_Drogistenpauschalierung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_Kuenstlerpauschalierung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_Handelsvertreterpauschalierung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_Sportlerpauschalierung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_NichtbuchfuehrendeGewerbePauschalierung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_Fortfuehrungsoption, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_FortfuehrungsoptionWiederrufen, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            // The default is 12 rather than 0 because this value is used as a count and not as an
            // on/off flag.
            settings.AddSetting_Int(E6a_Gewinnermittlungszeitraum, 12, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_WechselGewinnermittlungsart, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_BetriebAufgegeben, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_UmgruendungVeranlagungszeitraum, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_BildungZuschreibungsruecklage, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(E6a_Teilbetriebveraeussert, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
        }


        /// <summary>
        /// erstellt E6a
        /// </summary>
        public string E6a_PDF(string formularverzeichnis, int jahr)
        {
            // A fresh GUID file name in the temp folder, so repeated calls never write to the same
            // file. This method does not delete the file; the caller receives its path.
            string tempDatei = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".pdf");
            clsTaxforms steuerform = new clsTaxforms();
            {
                // The form is filled from the current properties and Kennziffern. Laden and
                // KennziffernErmitteln must therefore run first if stored choices and computed
                // values should appear.
                clsTypeE6a e6a = e6aFuellen(jahr);
                steuerform.set_UebergabeE6aClass(ref e6a);

                // The temp path is returned only when the form library reports success. On false
                // the caller gets an empty string and has to check for it.
                if (steuerform.PDF_VorschauE6(jahr, formularverzeichnis, tempDatei) == true)
                {
                    return tempDatei;
                }
                else
                {
                    return string.Empty;
                }
            }
        }


        /// <summary>
        /// erstellt Inhalt für E6a
        /// </summary>
        private clsTypeE6a e6aFuellen(int jahr)
        {
            // Builds the form object field by field from the Mandant's Finanzamt, this instance's
            // properties and the Kennziffern list. It only reads state and changes nothing on this
            // instance.
            clsTypeE6a e6a = new clsTypeE6a();
            e6a.Finanzamt1 = mandant.FinanzamtObjekt.Finanzamt;
            e6a.Finanzamt2 = mandant.FinanzamtObjekt.Strasse;
            // Postal code and town are joined with one space into the third address line.
            e6a.Finanzamt3 = mandant.FinanzamtObjekt.Plz + " " + mandant.FinanzamtObjekt.Ort;
            switch (Einkunftsart)
            {
                case cMandant.enEinkunftsart.Gewerbebetrieb:
                    e6a.Einkuenfte_Gewerbebetrieb = true;
                    break;
                case cMandant.enEinkunftsart.LandForstwirtschaft:
                    e6a.Einkuenfte_LandForstwirtschaft = true;
                    break;
                case cMandant.enEinkunftsart.SelbststaendigeArbeit:
                    e6a.Einkuenfte_SelbstaendigeArbeit = true;
                    break;
            }
            e6a.Jahr = jahr;
            e6a.Bezeichnung_der_Gesellschaft = BezeichnungPersonengesellschaft;
            e6a.Steuernummer = Steuernummer;
            e6a.PLZ = PLZ;
            e6a.Betriebsanschrift = Betriebsanschrift;
            string land = cHelper.VarToString(Staat);
            // The match ignores case, so "AT" or "at" becomes "A". Any other value, for example
            // "DE", passes through unchanged.
            if (land.ToLower().Equals("at")) { land = "A"; }
            e6a.Staat = land;
            e6a.Branchenkennzahl = Branchenkennziffer;
            e6a.Mischbetrieb = Mischbetrieb;
            // The form keeps balance-sheet and cash-basis choices apart. With EA-Rechnung false,
            // exactly one paragraph flag is set from BilanzierungGemaess, and with it true both
            // are cleared. A stored value outside the enum, such as 2, matches no case and leaves
            // both flags as the new object has them.
            if (VollstaendigeEARechnungGemPar4Abs3 == false)
            {
                switch (BilanzierungGemaess)
                {
                    case enBilanzierung.Par4Abs1:
                        e6a.BilanzierungParagraph4 = true;
                        break;
                    case enBilanzierung.Par5:
                        e6a.BilanzierungParagraph5 = true;
                        break;
                }
            }
            else
            {
                e6a.BilanzierungParagraph4 = false;
                e6a.BilanzierungParagraph5 = false;
            }
            e6a.EARechnung = VollstaendigeEARechnungGemPar4Abs3;
            // The VAT system is fixed to net on every form; no property controls it.
            e6a.UStBruttosystem = false;
            e6a.UStNettosystem = true;
            e6a.Basispauschalierung = Basispauschalierung;
            e6a.Gastgewerbepauschalierung = Gastgewerbepauschalierung;
            e6a.Drogistenpauschalierung = Drogistenpauschalierung;
            e6a.Handelpauschalierung = Handelsvertreterpauschalierung;
            e6a.GWASP = Sportlerpauschalierung;
            e6a.Kuenstlerpauschalierung = Kuenstlerpauschalierung;
            e6a.SonstigePauschalierung = PauschalierungNichtBuchfuehrenderGewerbebetrieb;
            // The int is converted to short for the form field.
            e6a.Monate_Gewinnermittlungszeitraum = cHelper.VarToShort(Gewinnermittlungszeitraum);
            e6a.Wechsel_Gewinnermittlungsart = WechselGewinnermittlungsart;
            e6a.Teilbetrieb_veraeussertVollpausch = TeilbetriebVeraeussert;
            e6a.UmgruendungVeranlagungszeitraum = Umgruendung;
            e6a.ANTR_270 = Zuschreibungsruecklage;
            e6a.Fortfuehrungsoption = FortfuehrungsoptionGestellt;
            e6a.FortfuehrungsoptionWiederrufen = FortfuehrungsoptionWiederrufen;
            e6a.WJ1_A = WJVon.ToShortDateString();
            e6a.WJ1_E = WJBis.ToShortDateString();
            // Both branches format the date as a short date string in the culture of the current
            // thread.
            if (!Ausstellungsdatum.HasValue)
            {
                e6a.Datum = DateTime.Now.ToShortDateString();
            }
            else
            {
                e6a.Datum = Ausstellungsdatum.Value.ToShortDateString();
            }
            // Each form field gets the value of the Kennziffer with the same code, or 0.0 when the
            // list has no such entry.
            e6a.KZ9341 = findeKennzifferWert("9341");
            e6a.KZ9342 = findeKennzifferWert("9342");
            e6a.KZ9027 = findeKennzifferWert("9027");
            e6a.KZ9039 = findeKennzifferWert("9039");
            e6a.KZ9040 = findeKennzifferWert("9040");
            e6a.KZ9050 = findeKennzifferWert("9050");
            e6a.KZ9060 = findeKennzifferWert("9060");
            e6a.KZ9070 = findeKennzifferWert("9070");
            e6a.KZ9080 = findeKennzifferWert("9080");
            e6a.KZ9090 = findeKennzifferWert("9090");
            e6a.KZ9093 = findeKennzifferWert("9093");
            e6a.KZ9100 = findeKennzifferWert("9100");
            e6a.KZ9110 = findeKennzifferWert("9110");
            e6a.KZ9120 = findeKennzifferWert("9120");
            e6a.KZ9130 = findeKennzifferWert("9130");
            e6a.KZ9134 = findeKennzifferWert("9134");
            e6a.KZ9135 = findeKennzifferWert("9135");
            e6a.KZ9140 = findeKennzifferWert("9140");
            e6a.KZ9142 = findeKennzifferWert("9142");
            e6a.KZ9150 = findeKennzifferWert("9150");
            e6a.KZ9160 = findeKennzifferWert("9160");
            e6a.KZ9165 = findeKennzifferWert("9165");
            e6a.KZ9170 = findeKennzifferWert("9170");
            e6a.KZ9180 = findeKennzifferWert("9180");
            e6a.KZ9190 = findeKennzifferWert("9190");
            e6a.KZ9200 = findeKennzifferWert("9200");
            e6a.KZ9210 = findeKennzifferWert("9210");
            e6a.KZ9220 = findeKennzifferWert("9220");
            e6a.KZ9258 = findeKennzifferWert("9258");
            e6a.KZ9243 = findeKennzifferWert("9243");
            e6a.KZ9244 = findeKennzifferWert("9244");
            e6a.KZ9245 = findeKennzifferWert("9245");
            e6a.KZ9246 = findeKennzifferWert("9246");
            e6a.KZ9261 = findeKennzifferWert("9261");
            e6a.KZ9262 = findeKennzifferWert("9262");
            e6a.KZ9226 = findeKennzifferWert("9226");
            e6a.KZ9227 = findeKennzifferWert("9227");
            e6a.KZ9229 = findeKennzifferWert("9229");
            e6a.KZ9234 = findeKennzifferWert("9234");
            e6a.KZ9230 = findeKennzifferWert("9230");
            e6a.KZ9233 = findeKennzifferWert("9233");
            e6a.KZ9259 = findeKennzifferWert("9259");
            e6a.KZ9237 = findeKennzifferWert("9237");
            e6a.KZ9249 = findeKennzifferWert("9249");
            e6a.KZ9240 = findeKennzifferWert("9240");
            e6a.KZ9268 = findeKennzifferWert("9268");
            e6a.KZ9269 = findeKennzifferWert("9269");
            e6a.KZ9250 = findeKennzifferWert("9250");
            e6a.KZ9273 = findeKennzifferWert("9273");
            e6a.KZ9274 = findeKennzifferWert("9274");
            e6a.KZ9260 = findeKennzifferWert("9260");
            e6a.KZ9270 = findeKennzifferWert("9270");
            e6a.KZ9280 = findeKennzifferWert("9280");
            e6a.KZ9317 = findeKennzifferWert("9317");
            e6a.KZ9322 = findeKennzifferWert("9322");
            e6a.KZ9325 = findeKennzifferWert("9325");
            e6a.KZ9228 = findeKennzifferWert("9228");
            e6a.KZ9257 = findeKennzifferWert("9257");
            e6a.KZ9319 = findeKennzifferWert("9319");
            e6a.KZ9223 = findeKennzifferWert("9223");
            e6a.KZ9224 = findeKennzifferWert("9224");
            e6a.KZ9290 = findeKennzifferWert("9290");
            e6a.KZ9305 = findeKennzifferWert("9305");
            e6a.KZ9289 = findeKennzifferWert("9289");
            e6a.KZ9247 = findeKennzifferWert("9247");
            e6a.KZ9043 = findeKennzifferWert("9043");
            e6a.KZ9044 = findeKennzifferWert("9044");
            e6a.KZ9051 = findeKennzifferWert("9051");
            e6a.KZ9052 = findeKennzifferWert("9052");
            e6a.KZ9045 = findeKennzifferWert("9045");
            e6a.KZ9046 = findeKennzifferWert("9046");
            e6a.KZ9047 = findeKennzifferWert("9047");
            e6a.KZ9048 = findeKennzifferWert("9048");
            e6a.KZ9049 = findeKennzifferWert("9049");
            e6a.KZ9300 = findeKennzifferWert("9300");
            e6a.KZ9310 = findeKennzifferWert("9310");
            e6a.KZ9320 = findeKennzifferWert("9320");
            e6a.KZ9330 = findeKennzifferWert("9330");
            e6a.KZ9340 = findeKennzifferWert("9340");
            e6a.KZ9350 = findeKennzifferWert("9350");
            e6a.KZ9360 = findeKennzifferWert("9360");
            e6a.KZ9363 = findeKennzifferWert("9363");
            e6a.KZ9370 = findeKennzifferWert("9370");
            e6a.KZ9005 = findeKennzifferWert("9005");
            e6a.KZ9006 = findeKennzifferWert("9006");
            e6a.KZ9007 = findeKennzifferWert("9007");
            e6a.KZ9010 = findeKennzifferWert("9010");
            e6a.KZ9242 = findeKennzifferWert("9242");
            e6a.KZ9020 = findeKennzifferWert("9020");
            e6a.KZ9021 = findeKennzifferWert("9021");
            e6a.KZ9030 = findeKennzifferWert("9030");
            // The representation lines are copied as entered.
            e6a.SteuerlicheVertretung_1 = SteuerlicheVertretung1;
            e6a.SteuerlicheVertretung_2 = SteuerlicheVertretung2;
            e6a.SteuerlicheVertretung_3 = SteuerlicheVertretung3;
            return e6a;
        }

        /// <summary>
        /// Searches a copy of the list and returns the Wert of the first entry whose Kennziffer
        /// equals the code. With no match, including on an empty list, it returns 0.0. For example,
        /// with entries "9040"=100 and "9040"=50 in that order, the result for "9040" is 100.
        /// </summary>
        private double findeKennzifferWert(string kz)
        {
            double wert = 0.0;
            cSteuererklaerungKennziffer tempKZ = Kennziffern.ToList().Find(x => x.Kennziffer.Equals(kz));
            if (tempKZ != null)
            {
                wert = tempKZ.Wert;
            }
            return wert;
        }

        /// <summary>
        /// Fills the company fields from the Mandant each time, which overwrites earlier edits, and
        /// then loads the stored choices.
        /// </summary>
        public void Laden()
        {
            BezeichnungPersonengesellschaft = mandant.Firmenname;
            Steuernummer = mandant.SteuernummerKomplettOhneSonderzeichen();
            PLZ = mandant.PLZ;
            Betriebsanschrift = mandant.AnschriftKomplett();
            Staat = mandant.Land;
            Branchenkennziffer = cHelper.VarToString(mandant.SteuerStammdaten.BKZE6);
            // The stored int is cast directly to the enum.
            Einkunftsart = (cMandant.enEinkunftsart)mandant.SteuerStammdaten.EinkunftsartE6;


            // LoadFromDB runs before the GetSetting calls below so that they read stored values
            // rather than only the registered defaults.
            settings.LoadFromDB();
            BilanzierungGemaess = (enBilanzierung)settings.GetSetting_Int(E6a_Bilanzierung);
            // Any nonzero stored value counts as true; Speichern itself writes only 0 or 1.
            Mischbetrieb = settings.GetSetting_Int(E6a_Mischbetrieb) == 0 ? false : true;
            VollstaendigeEARechnungGemPar4Abs3 = settings.GetSetting_Int(E6a_EAPar4) == 0 ? false : true;
            Basispauschalierung = settings.GetSetting_Int(E6a_Basispauschalierung) == 0 ? false : true;
            Gastgewerbepauschalierung = settings.GetSetting_Int(E6a_Gastgewerbepauschalierung) == 0 ? false : true;
            Drogistenpauschalierung = settings.GetSetting_Int(E6a_Drogistenpauschalierung) == 0 ? false : true;
            Kuenstlerpauschalierung = settings.GetSetting_Int(E6a_Kuenstlerpauschalierung) == 0 ? false : true;
            Handelsvertreterpauschalierung = settings.GetSetting_Int(E6a_Handelsvertreterpauschalierung) == 0 ? false : true;
            Sportlerpauschalierung = settings.GetSetting_Int(E6a_Sportlerpauschalierung) == 0 ? false : true;
            PauschalierungNichtBuchfuehrenderGewerbebetrieb = settings.GetSetting_Int(E6a_NichtbuchfuehrendeGewerbePauschalierung) == 0 ? false : true;
            FortfuehrungsoptionGestellt = settings.GetSetting_Int(E6a_Fortfuehrungsoption) == 0 ? false : true;
            FortfuehrungsoptionWiederrufen = settings.GetSetting_Int(E6a_FortfuehrungsoptionWiederrufen) == 0 ? false : true;
            // Read as a plain number, not converted to a flag.
            Gewinnermittlungszeitraum = settings.GetSetting_Int(E6a_Gewinnermittlungszeitraum);
            WechselGewinnermittlungsart = settings.GetSetting_Int(E6a_WechselGewinnermittlungsart) == 0 ? false : true;
            TeilbetriebVeraeussert = settings.GetSetting_Int(E6a_Teilbetriebveraeussert) == 0 ? false : true;
            Umgruendung = settings.GetSetting_Int(E6a_UmgruendungVeranlagungszeitraum) == 0 ? false : true;
            Zuschreibungsruecklage = settings.GetSetting_Int(E6a_BildungZuschreibungsruecklage) == 0 ? false : true;
        }

        /// <summary>
        /// Writes the two master-data fields back only when they differ from the Mandant's values,
        /// and saves the master data only in that case. The form choices are always written to the
        /// settings and saved in a single SaveToDB call at the end.
        /// </summary>
        public void Speichern()
        {
            bool mandantDatenGeaendert = false;
            // The stored code goes through cHelper.VarToString before it is compared with the
            // edited value.
            if (!cHelper.VarToString(mandant.SteuerStammdaten.BKZE6).Equals(Branchenkennziffer))
            {
                mandant.SteuerStammdaten.BKZE6 = Branchenkennziffer;
                mandantDatenGeaendert = true;
            }
            // The enum is compared by its int value with the stored int.
            if (!mandant.SteuerStammdaten.EinkunftsartE6.Equals((int)Einkunftsart))
            {
                mandant.SteuerStammdaten.EinkunftsartE6 = (int)Einkunftsart;
                mandantDatenGeaendert = true;
            }
            if (mandantDatenGeaendert)
            {
                mandant.SteuerStammdaten.SaveToDB();
            }
            // Each flag is stored as 0 or 1, matching how Laden reads it back.
            settings.ChangeSetting_Int(E6a_Bilanzierung, (int)BilanzierungGemaess);
            settings.ChangeSetting_Int(E6a_Mischbetrieb, Mischbetrieb == false ? 0 : 1);
            settings.ChangeSetting_Int(E6a_EAPar4, VollstaendigeEARechnungGemPar4Abs3 == false ? 0 : 1);
            settings.ChangeSetting_Int(E6a_Basispauschalierung, Basispauschalierung == false ? 0 : 1);
            settings.ChangeSetting_Int(E6a_Gastgewerbepauschalierung, Gastgewerbepauschalierung == false ? 0 : 1);
            settings.ChangeSetting_Int(E6a_Drogistenpauschalierung, Drogistenpauschalierung == false ? 0 : 1);
            settings.ChangeSetting_Int(E6a_Kuenstlerpauschalierung, Kuenstlerpauschalierung == false ? 0 : 1);
            settings.ChangeSetting_Int(E6a_Handelsvertreterpauschalierung, Handelsvertreterpauschalierung == false ? 0 : 1);
            settings.ChangeSetting_Int(E6a_Sportlerpauschalierung, Sportlerpauschalierung == false ? 0 : 1);
            settings.ChangeSetting_Int(E6a_NichtbuchfuehrendeGewerbePauschalierung, PauschalierungNichtBuchfuehrenderGewerbebetrieb == false ? 0 : 1);
            settings.ChangeSetting_Int(E6a_Fortfuehrungsoption, FortfuehrungsoptionGestellt == false ? 0 : 1);
            settings.ChangeSetting_Int(E6a_FortfuehrungsoptionWiederrufen, FortfuehrungsoptionWiederrufen == false ? 0 : 1);
            settings.ChangeSetting_Int(E6a_Gewinnermittlungszeitraum, Gewinnermittlungszeitraum);
            settings.ChangeSetting_Int(E6a_WechselGewinnermittlungsart, WechselGewinnermittlungsart == false ? 0 : 1);
            settings.ChangeSetting_Int(E6a_Teilbetriebveraeussert, TeilbetriebVeraeussert == false ? 0 : 1);
            settings.ChangeSetting_Int(E6a_UmgruendungVeranlagungszeitraum, Umgruendung == false ? 0 : 1);
            settings.ChangeSetting_Int(E6a_BildungZuschreibungsruecklage, Zuschreibungsruecklage == false ? 0 : 1);

            // The ChangeSetting calls above reach the database only through this call.
            settings.SaveToDB();
        }


        /// <summary>
        /// Does the same work as KennziffernErmitteln, but on the thread pool. The assignment to
        /// Kennziffern happens on the worker thread when the computation finishes, so code that
        /// reads the list should await this task first.
        /// </summary>
        public async Task KennziffernErmittelnAsync(string connectionstring, cConnection.enProvider provider, DateTime von, DateTime bis, bool steuerlicheMehrWenigerRechnung)
        {
            await Task.Run(() =>
            {
                // "GKZ_E6a" and the Mandant number are passed to the shared computation, and the
                // list it returns replaces the property.
                return Kennziffern = cSteuererklaerungShared.KennziffernErmitteln(connectionstring, provider, von, bis, steuerlicheMehrWenigerRechnung, "GKZ_E6a", mandant.Nr, true);
            });
        }

        /// <summary>
        /// Blocking variant. von and bis give the period, and steuerlicheMehrWenigerRechnung is
        /// passed through unchanged.
        /// </summary>
        public void KennziffernErmitteln(string connectionstring, cConnection.enProvider provider, DateTime von, DateTime bis, bool steuerlicheMehrWenigerRechnung)
        {
            Kennziffern = cSteuererklaerungShared.KennziffernErmitteln(connectionstring, provider, von, bis, steuerlicheMehrWenigerRechnung, "GKZ_E6a", mandant.Nr, true);
        }

        /// <summary>
        /// Lists each Kennzahl loaded for partnerships as a text line, independent of this
        /// instance's properties and of Kennziffern. A line is Kennzahl;Beschreibung, with ;EKR
        /// added only when EKR is non-empty. For example, Kennzahl K with description B and EKR E
        /// gives "K;B;E", and without EKR gives "K;B".
        /// </summary>
        public List<string> KennziffernAuflistung()
        {
            List<string> retVal = new List<string>();
            string trennzeichen = ";";
            cSteuererklaerungKennzahlen kz = new cSteuererklaerungKennzahlen();
            // Set before ErmittleKennzahlenAusXML so that the partnership set is loaded.
            kz.Unternehmensform = cMandant.enUnternehmensform.Personengesellschaft;

            List<cSteuerKennzahl> ergebnisKennzahlen = kz.ErmittleKennzahlenAusXML();
            foreach (cSteuerKennzahl kzKlasse in ergebnisKennzahlen)
            {
                // A new builder per entry keeps the lines independent of each other.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(kzKlasse.Kennzahl);
                sb.Append(trennzeichen);
                sb.Append(kzKlasse.Beschreibung);

                if (!string.IsNullOrEmpty(kzKlasse.EKR))
                {
                    sb.Append(trennzeichen);
                    sb.Append(kzKlasse.EKR);
                }
                retVal.Add(sb.ToString());
            }
            return retVal;
        }

        /// <summary>
        /// Passes paths, identifiers and the title to cNETStarter, attaches a form filled from the
        /// current state, and shows it. The form is built for the given year, while WJVon and WJBis
        /// still come from the properties.
        /// </summary>
        public void SteuererklaerungAnzeigen(int jahr, string steuerGUID, string programmPfad, string datenPfad, string hilfeDatei, string finanzonlinePfad
            , string finanzaemterDatei, string basisPDF, string steuernummerUebermittler, string programmTitel, string finanzamtNummer)
        {
            cNETStarter netStarter = new cNETStarter();
            // The Mandant's match code goes through
            // cSteuererklaerungShared.MandantMatchcodePruefen before cNETStarter uses it.
            netStarter.MatchcodeMandant = cSteuererklaerungShared.MandantMatchcodePruefen(mandant);
            netStarter.AppTitle = programmTitel;
            netStarter.BasisPDF = basisPDF;
            netStarter.Datenpfad = datenPfad;
            netStarter.FinanzaemterDatei = finanzaemterDatei;
            netStarter.Finanzamtnummer = finanzamtNummer;
            netStarter.Finanzonlinepfad = finanzonlinePfad;
            netStarter.HelpFile = hilfeDatei;
            netStarter.ProgrammPfad = programmPfad;
            netStarter.SteuerGUID = steuerGUID;
            netStarter.SteuernummerUebermittler = steuernummerUebermittler;
            // This is the same form content that E6a_PDF produces for the same year and state.
            netStarter.cE6a = e6aFuellen(jahr);

            // Called last, after every cNETStarter property and the form content have been set.
            netStarter.SteuererklaerungE6Anzeigen(jahr);
        }


    }
}
