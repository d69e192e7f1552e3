/*
 * Collects the data for an E1b tax declaration for one client (cMandant) and moves it between
 * three places: the client's tax master data plus a settings store, a set of editable properties
 * grouped for a property grid, and the ZalsaNix form objects that render a PDF or open the
 * declaration. The constructor registers every settings key with its default, Laden then fills the
 * properties from the client and the loaded settings, and Speichern writes them back to both
 * stores. KennziffernErmitteln or its async variant replaces the Kennziffern list with figures for
 * a date range. e1bFuellen copies the properties and those figures into the form object used by
 * E1b_PDF and SteuererklaerungAnzeigen.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PribeRel.Steuererklaerungen {
    public sealed class cE1b {
        /// <summary>
        /// Created once in initSettings from the constructor, so every key read in Laden and
        /// written in Speichern is already registered with its default before any load or save.
        /// </summary>
        private PribeRel.Settings.cMandantSettings settings;
        /// <summary>
        /// Client whose master data, finance office and connection details feed loading, saving and
        /// form building; the constructor never checks it for null, so a null client fails in
        /// initSettings.
        /// </summary>
        private cMandant mandant;
        /// <summary>
        /// User number handed to the settings store so that settings can be scoped to this user as
        /// well as to the client.
        /// </summary>
        private int systembenutzerNr;

        /// <summary>
        /// Browsable(false) keeps this property out of a property grid, while the Category and
        /// DisplayName attributes below set the group and caption it shows there.
        /// </summary>
        [Browsable(false)]
        public DateTime WJVon { get; set; }

        [Browsable(false)]
        public DateTime WJBis { get; set; }

        [Browsable(false)]
        public int Geschlecht { get; set; }

        /// <summary>
        /// Filled in Laden from the client's tax number with special characters stripped; Speichern
        /// never writes it back.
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
        /// The current address block is read from the client's own address fields in Laden and is
        /// not saved by Speichern.
        /// </summary>
        [Category("Derzeitige Wohnanschrift")]
        public string PLZ { get; set; }

        [Category("Derzeitige Wohnanschrift")]
        public string Ort { get; set; }

        [Category("Derzeitige Wohnanschrift")]
        public string Strasse { get; set; }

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

        /// <summary>
        /// The property address of the rented object lives only in the settings store under the
        /// E1b_* keys, not in the client's master data.
        /// </summary>
        [Category("E1b")]
        [DisplayName("Ort")]
        public string OrtE1b { get; set; }

        [Category("E1b")]
        [DisplayName("Straße, Platz")]
        public string StrassePlatzE1b { get; set; }

        [Category("E1b")]
        [DisplayName("PLZ")]
        public string PLZE1b { get; set; }

        [Category("E1b")]
        [DisplayName("Hausnummer")]
        public string HausnummerE1b { get; set; }

        [Category("E1b")]
        [DisplayName("Stiege")]
        public string StiegeE1b { get; set; }

        [Category("E1b")]
        [DisplayName("Türnummer")]
        public string TuernummerE1b { get; set; }

        [Category("E1b")]
        [DisplayName("Grundstück")]
        public enGrundstueck GrundstueckE1b { get; set; }

        /// <summary>
        /// Each E1b flag below is stored in the settings as an int, 1 for true and 0 for false, and
        /// Laden reads any non-zero value back as true.
        /// </summary>
        [Category("E1b")]
        [DisplayName("Vermieter ist (zivilrechtlicher) Eigentümer")]
        public bool E1b_EIGEN { get; set; }

        [Category("E1b")]
        [DisplayName("Vermieter ist Fruchtgenussberechtigter")]
        public bool E1b_FRUCHT_G { get; set; }

        [Category("E1b")]
        [DisplayName("Vermieter ist sonstiger Nutzungsberechtigter")]
        public bool E1b_SO_BER { get; set; }

        [Category("E1b")]
        [DisplayName("Ich beanspruche eine Entlastung von der Doppelbesteuerung")]
        public bool E1b_ENTDOPP { get; set; }

        [Category("E1b")]
        [DisplayName("Das vermietete Objekt war zum 31.12.2012 steuerverfangen oder wurde danach erworben")]
        public bool E1b_NEU_V { get; set; }

        [Category("E1b")]
        [DisplayName("Antrag auf AfA-Bemessung von fiktiven AK")]
        public bool E1b_AFAFIKT { get; set; }

        [Category("E1b")]
        [DisplayName("Zehntel-/Fünfzehntelabsetzungen vom Rechtsvorgänger übernommen")]
        public bool E1b_AUF28VG { get; set; }

        [Category("E1b")]
        [DisplayName("Vermietung wieder aufgenommen, AFA-Fortsetzung")]
        public bool E1b_AFA_FORT { get; set; }

        [Category("E1b")]
        [DisplayName("Anpassung der AfA aufgrund geänderten Anteils an Anschaffungskosten")]
        public bool E1b_TATS_AK { get; set; }

        [Category("E1b")]
        [DisplayName("Das Objekt wurde aus einem Betriebsvermögen entnommen")]
        public bool E1b_AUS_BV { get; set; }

        [Category("E1b")]
        [DisplayName("fiktive Anschaffungskosten")]
        public bool E1b_AKFIKTIV { get; set; }

        [Category("E1b")]
        [DisplayName("historische Anschaffungskosten")]
        public bool E1b_AKHIST { get; set; }

        [Category("E1b")]
        [DisplayName("Die Einkunftsquelle wurde zur Gänze oder teilweise veräußert")]
        public bool E1b_VERKFT { get; set; }

        [Category("E1b")]
        [DisplayName("Die Einkunftsquelle wurde zur Gänze oder teilweise unentgeltlich übertragen")]
        public bool E1b_VERSCH { get; set; }

        [Category("E1b")]
        [DisplayName("Die Vermietung wurde beendet")]
        public bool E1b_VUENDE { get; set; }

        [Category("E1b")]
        [DisplayName("Antrag auf Verteilung von Aufwendungen gem. § 28 Abs. 2")]
        public bool E1b_AUFT282 { get; set; }

        [Category("E1b")]
        [DisplayName("Antrag auf Verteilung von Aufwendungen gem. § 28 Abs. 3")]
        public bool E1b_AUFT283 { get; set; }

        [Category("E1b")]
        [DisplayName("Antrag auf Verteilung von Aufwendungen gem. § 28 Abs. 4")]
        public bool E1b_AUFT284 { get; set; }

        /// <summary>
        /// Stored as a plain int and passed to the form unchanged; the default of 0 comes from
        /// initSettings.
        /// </summary>
        [Category("E1b")]
        [DisplayName("Verteilungszeitraum, Anzahl Jahre")]
        public int E1b_VERTZR { get; set; }

        [Category("E1b")]
        [DisplayName("Auf das Gebäude entfallende Anteil an den Anschaffungskosten beträgt 60 %")]
        public bool E1b_AKGEB_60 { get; set; }

        [Category("E1b")]
        [DisplayName("Auf das Gebäude entfallende Anteil an den Anschaffungskosten beträgt 70 %")]
        public bool E1b_AKGEB_70 { get; set; }

        [Category("E1b")]
        [DisplayName("Auf das Gebäude entfallende Anteil an den Anschaffungskosten beträgt 80 %")]
        public bool E1b_AKGEB_80 { get; set; }

        /// <summary>
        /// The only E1b field kept as a double, through the _Dbl setting calls, so fractional
        /// percentages survive a save and reload.
        /// </summary>
        [Category("E1b")]
        [DisplayName("Auf das Gebäude entfallende Anteil an den Anschaffungskosten in %")]
        public double E1b_AKGEB_AN { get; set; }

        [DisplayName("Steuerliche Vertretung 1")]
        [Category("Steuerliche Vertretung")]
        public string SteuerlicheVertretung1 { get; set; }

        [DisplayName("Steuerliche Vertretung 2")]
        [Category("Steuerliche Vertretung")]
        public string SteuerlicheVertretung2 { get; set; }

        [DisplayName("Steuerliche Vertretung 3")]
        [Category("Steuerliche Vertretung")]
        public string SteuerlicheVertretung3 { get; set; }

        /// <summary>
        /// When true, e1StammdatenFuellen sends the Wohnadresse fields below; when false it sends
        /// the client's own address and phone number instead.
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

        /// <summary>
        /// Whole-number marital status code, converted with cHelper.VarToInt in Laden and written
        /// back unchanged in Speichern.
        /// </summary>
        [Category("Allgemeines")]
        public int Personenstand { get; set; }

        /// <summary>
        /// Mapped to the master data's VerwitwetSeit; Laden only sets it under the condition
        /// checked there, so otherwise it keeps its previous value.
        /// </summary>
        [Category("Allgemeines")]
        public DateTime? PersonenstandSeit { get; set; }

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

        /// <summary>
        /// Figures keyed by code string; e1bFuellen reads them through findeKennzifferWert, and
        /// KennziffernErmitteln replaces the whole list.
        /// </summary>
        [Browsable(false)]
        public BindingList<cSteuererklaerungKennziffer> Kennziffern { get; set; }

        /// <summary>
        /// Order matters: the client and user number must be stored before initSettings, because
        /// initSettings copies the connection string, provider, client number and user number from
        /// them.
        /// </summary>
        public cE1b(cMandant aktuellerMandant, int systembenutzer) {
            mandant = aktuellerMandant;
            systembenutzerNr = systembenutzer;
            Kennziffern = new BindingList<cSteuererklaerungKennziffer>();
            // A bound grid that adds a row through the BindingList gets its new item from this
            // handler, since the list raises AddingNew to obtain the object to add.
            Kennziffern.AddingNew += kennziffern_AddingNew;
            initSettings();
        }

        private void kennziffern_AddingNew(object sender, AddingNewEventArgs e) {
            e.NewObject = new cSteuererklaerungKennziffer();
        }

        /// <summary>
        /// Points the settings store at the client database under the section
        /// "frmSteuererklaerungen", version 1, and registers each E1b key with its default: empty
        /// strings for the address, 0 for the flags and counts, 0d for the percentage. Every key
        /// uses the same validity scope, SettingGueltigkeit_Benutzer_alle_UND_Mandant. A key added
        /// to Laden or Speichern also needs registering here.
        /// </summary>
        private void initSettings() {
            settings = new PribeRel.Settings.cMandantSettings();
            settings.MandantConnectionString = mandant.ConnectionString;
            settings.Provider = mandant.Provider;
            settings.Section = "frmSteuererklaerungen";
            settings.MandantNr = mandant.Nr;
            settings.BenutzerNr = systembenutzerNr;
            settings.Version = 1;
            settings.AddSetting_Str("E1b_Lageadresse", "", PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Str("E1b_PLZ", "", PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Str("E1b_Strasse", "", PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Str("E1b_Hausnummer", "", PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Str("E1b_Stiege", "", PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Str("E1b_Tuernummer", "", PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            // GrundstueckE1b is stored under "E1b_Bebaut" as the enum's int value, so the default
            // 0 loads as enGrundstueck.Bebaut.
            settings.AddSetting_Int("E1b_Bebaut", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_EIGEN", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_FRUCHT_G", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_SO_BER", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_ENTDOPP", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_NEU_V", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_AFA_FORT", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_TATS_AK", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_AUS_BV", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_AFAFIKT", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_AUF28VG", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_AKFIKTIV", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_AKHIST", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_VERKFT", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_VERSCH", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_VUENDE", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_AUFT282", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_AUFT283", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_AUFT284", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_VERTZR", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_AKGEB_60", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_AKGEB_70", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1b_AKGEB_80", 0, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Dbl("E1b_AKGEB_AN", 0d, PribeRel.Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
        }

        /// <summary>
        /// Writes the form to a uniquely named .pdf in the system temp folder and returns that
        /// path, or string.Empty if PDF_VorschauE1b reports failure. The form object has to be
        /// handed over through set_UebergabeE1bClass before the preview call. Each call creates a
        /// new file and leaves it in place.
        /// </summary>
        public string E1b_PDF(string formularverzeichnis, int jahr) {
            string pdfDatei = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".pdf");
            ZalsaNix.clsTaxforms taxForms = new ZalsaNix.clsTaxforms();
            ZalsaNix.clsTypeE1b e1b = e1bFuellen();
            taxForms.set_UebergabeE1bClass(ref e1b);
            if (taxForms.PDF_VorschauE1b(jahr, formularverzeichnis, pdfDatei)) {
                return pdfDatei;
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the form object from the current property values and Kennziffern, so Laden or
        /// manual edits and any KennziffernErmitteln call have to come first. Every figure comes
        /// from findeKennzifferWert, which yields 0 for a code that is not in the list.
        /// </summary>
        private ZalsaNix.clsTypeE1b e1bFuellen() {
            ZalsaNix.clsTypeE1b e1b = new ZalsaNix.clsTypeE1b();
            e1b.Uebergabe_Famt1 = mandant.FinanzamtObjekt.Finanzamt;
            e1b.Uebergabe_Famt2 = mandant.FinanzamtObjekt.Strasse;
            // Third finance office line joins postcode and town with one space, so "1010" and a
            // town name give "1010 " followed by the name.
            e1b.Uebergabe_Famt3 = mandant.FinanzamtObjekt.Plz + " " + mandant.FinanzamtObjekt.Ort;
            e1b.E1B_FAMILIENNAME = Familienname;
            e1b.E1B_VORNAME = Vorname;
            e1b.E1B_TITEL = Titel;
            e1b.E1B_Versicherungsnummer = Sozialversicherungsnummer;
            // With no birth date, E1B_Geburtsdatum keeps whatever value a new clsTypeE1b starts
            // with.
            if (Geburtsdatum.HasValue) {
                e1b.E1B_Geburtsdatum = Geburtsdatum.Value;
            }
            e1b.E1B_STEUERNUMMER = Steuernummer;
            e1b.E1B_ANSCHRIFT = OrtE1b;
            e1b.E1B_PLZ = PLZE1b;
            e1b.E1B_Strasse = StrassePlatzE1b;
            e1b.E1B_Hausnummer = HausnummerE1b;
            e1b.E1B_Stiege = StiegeE1b;
            e1b.E1B_Tuernummer = TuernummerE1b;
            // Always set to true; no property of this class controls it.
            e1b.E1B_NETTO = true;
            // The switch sets both flags explicitly. A stored int other than 0 or 1 casts to an
            // enum value that matches neither case, so both flags then keep the defaults of the
            // new object.
            switch (GrundstueckE1b) {
                case enGrundstueck.Bebaut:
                    e1b.E1B_BEBAUT = true;
                    e1b.E1B_UNBEBAUT = false;
                    break;
                case enGrundstueck.Unbebaut:
                    e1b.E1B_BEBAUT = false;
                    e1b.E1B_UNBEBAUT = true;
                    break;
            }
            e1b.Entlastung_Doppelbesteuerung = E1b_ENTDOPP;
            e1b.E1b_Eigen = E1b_EIGEN;
            e1b.E1B_NEU_V = E1b_NEU_V;
            e1b.E1B_AFA_FORT = E1b_AFA_FORT;
            e1b.E1B_TATS_AK = E1b_TATS_AK;
            e1b.E1B_AUS_BV = E1b_AUS_BV;
            e1b.E1B_VERKFT = E1b_VERKFT;
            e1b.E1b_Frucht_G = E1b_FRUCHT_G;
            e1b.E1b_SO_BER = E1b_SO_BER;
            // Each figure is looked up by its code string; codes must match
            // cSteuererklaerungKennziffer.Kennziffer exactly, because Equals does an ordinal,
            // case-sensitive comparison.
            e1b.E1B_KZ9030 = findeKennzifferWert("9030");
            e1b.E1B_KZ9407 = findeKennzifferWert("9407");
            e1b.E1B_KZ9409 = findeKennzifferWert("9409");
            e1b.E1B_KZ9410 = findeKennzifferWert("9410");
            e1b.E1B_KZ9412 = findeKennzifferWert("9412");
            e1b.E1B_KZ9414 = findeKennzifferWert("9414");
            e1b.E1B_KZ9415 = findeKennzifferWert("9415");
            e1b.E1B_KZ9416 = findeKennzifferWert("9416");
            e1b.E1B_KZ9417 = findeKennzifferWert("9417");
            e1b.E1B_ANTRAG_AFA_BEMESSUNG = E1b_AFAFIKT;
            e1b.E1B_ZEHNTELABSETZUNG = E1b_AUF28VG;
            e1b.E1B_AKFIKTIV = E1b_AKFIKTIV;
            e1b.E1B_AKHIST = E1b_AKHIST;
            e1b.E1B_VERMIETUNGBEENDET = E1b_VUENDE;
            e1b.E1B_KZ9420 = findeKennzifferWert("9420");
            e1b.E1B_EINKUNFTSQUELLE_VERSCHENKT = E1b_VERSCH;
            e1b.E1B_VERKFT = E1b_VERKFT;
            e1b.E1B_ANTRAG_VERTEILUNG2 = E1b_AUFT282;
            e1b.E1B_KZ9430 = findeKennzifferWert("9430");
            e1b.E1B_ANTRAG_VERTEILUNG3 = E1b_AUFT283;
            e1b.E1B_KZ9440 = findeKennzifferWert("9440");
            e1b.E1B_VERTEILUNGSZEITRAUM = E1b_VERTZR;
            e1b.E1B_ANTRAG_VERTEILUNG4 = E1b_AUFT284;
            e1b.E1b_AKGEB_60 = E1b_AKGEB_60;
            e1b.E1b_AKGEB_70 = E1b_AKGEB_70;
            e1b.E1b_AKGEB_80 = E1b_AKGEB_80;
            e1b.E1b_AKGEB_AN = E1b_AKGEB_AN;
            e1b.E1B_KZ9450 = findeKennzifferWert("9450");
            e1b.E1b_KZ9460 = findeKennzifferWert("9460");
            e1b.E1B_KZ9955 = findeKennzifferWert("9955");
            e1b.E1b_KZ9470 = findeKennzifferWert("9470");
            e1b.E1b_KZ9480 = findeKennzifferWert("9480");
            e1b.E1b_KZ9490 = findeKennzifferWert("9490");
            e1b.E1b_KZ9500 = findeKennzifferWert("9500");
            e1b.E1b_KZ9134 = findeKennzifferWert("9134");
            e1b.E1b_KZ9135 = findeKennzifferWert("9135");
            e1b.E1b_KZ9505 = findeKennzifferWert("9505");
            e1b.E1b_KZ9510 = findeKennzifferWert("9510");
            e1b.E1b_KZ9520 = findeKennzifferWert("9520");
            e1b.E1b_KZ9530 = findeKennzifferWert("9530");
            e1b.E1b_STEUERL_VERTRETUNG_1 = SteuerlicheVertretung1;
            e1b.E1b_STEUERL_VERTRETUNG_2 = SteuerlicheVertretung2;
            e1b.E1b_STEUERL_VERTRETUNG_3 = SteuerlicheVertretung3;
            return e1b;
        }

        /// <summary>
        /// Copies Kennziffern into a List and returns the Wert of the first entry whose code equals
        /// kz. With no match it returns 0d, and with duplicate codes only the first one counts.
        /// Because the whole list is copied on every call, each call in e1bFuellen walks the full
        /// list again.
        /// </summary>
        private double findeKennzifferWert(string kz) {
            double wert = 0d;
            cSteuererklaerungKennziffer kennziffer = Kennziffern.ToList().Find(x => x.Kennziffer.Equals(kz));
            if (kennziffer != null) {
                wert = kennziffer.Wert;
            }
            return wert;
        }

        /// <summary>
        /// Fills every property for editing. It has to run before Speichern, or Speichern writes
        /// default property values over the stored data. It reads client master data first, then
        /// reloads the settings from the database and then reads the E1b keys. LoadFromDB has to
        /// run before the GetSetting calls so they return stored values instead of the defaults
        /// registered in initSettings.
        /// </summary>
        public void Laden() {
            Steuernummer = mandant.SteuernummerKomplettOhneSonderzeichen();
            Sozialversicherungsnummer = mandant.SteuerStammdaten.VersicherungsnummerE1;
            Geburtsdatum = mandant.SteuerStammdaten.GeburtsdatumE1;
            Familienname = mandant.SteuerStammdaten.FamiliennameE1;
            Vorname = mandant.SteuerStammdaten.VornameE1;
            Titel = mandant.SteuerStammdaten.TitelE1;
            PLZ = mandant.PLZ;
            Ort = mandant.Ort;
            Strasse = mandant.Strasse;
            Tuernummer = mandant.Tuernummer;
            Hausnummer = mandant.Hausnummer;
            Stiege = mandant.Stiege;
            Staat = mandant.Land;
            Personenstand = cHelper.VarToInt(mandant.SteuerStammdaten.Personenstand);
            // The date is taken only when the master data has one and its marital status is not 2.
            // Otherwise PersonenstandSeit is left as it was, which is null on a fresh instance.
            if (mandant.SteuerStammdaten.VerwitwetSeit.HasValue && mandant.SteuerStammdaten.Personenstand != 2) {
                PersonenstandSeit = cHelper.VarToDate(mandant.SteuerStammdaten.VerwitwetSeit);
            }
            // Gender is inverted on the way in: stored 0 becomes 1 and any other stored value
            // becomes 0. Speichern reverses this, so stored 0 and 1 round-trip unchanged, while a
            // stored 2 would be saved back as 1.
            if (mandant.SteuerStammdaten.Geschlecht == 0) {
                Geschlecht = 1;
            } else {
                Geschlecht = 0;
            }

            settings.LoadFromDB();
            OrtE1b = settings.GetSetting_Str("E1b_Lageadresse");
            PLZE1b = settings.GetSetting_Str("E1b_PLZ");
            StrassePlatzE1b = settings.GetSetting_Str("E1b_Strasse");
            HausnummerE1b = settings.GetSetting_Str("E1b_Hausnummer");
            StiegeE1b = settings.GetSetting_Str("E1b_Stiege");
            TuernummerE1b = settings.GetSetting_Str("E1b_Tuernummer");
            // Direct cast from the stored int with no range check; see the switch in e1bFuellen
            // for what an unknown value leads to.
            GrundstueckE1b = (enGrundstueck)settings.GetSetting_Int("E1b_Bebaut");
            E1b_EIGEN = settings.GetSetting_Int("E1b_EIGEN") != 0;
            E1b_FRUCHT_G = settings.GetSetting_Int("E1b_FRUCHT_G") != 0;
            E1b_SO_BER = settings.GetSetting_Int("E1b_SO_BER") != 0;
            E1b_ENTDOPP = settings.GetSetting_Int("E1b_ENTDOPP") != 0;
            E1b_NEU_V = settings.GetSetting_Int("E1b_NEU_V") != 0;
            E1b_AFA_FORT = settings.GetSetting_Int("E1b_AFA_FORT") != 0;
            E1b_TATS_AK = settings.GetSetting_Int("E1b_TATS_AK") != 0;
            E1b_AUS_BV = settings.GetSetting_Int("E1b_AUS_BV") != 0;
            E1b_AFAFIKT = settings.GetSetting_Int("E1b_AFAFIKT") != 0;
            E1b_AUF28VG = settings.GetSetting_Int("E1b_AUF28VG") != 0;
            E1b_AKFIKTIV = settings.GetSetting_Int("E1b_AKFIKTIV") != 0;
            E1b_AKHIST = settings.GetSetting_Int("E1b_AKHIST") != 0;
            E1b_VERKFT = settings.GetSetting_Int("E1b_VERKFT") != 0;
            E1b_VERSCH = settings.GetSetting_Int("E1b_VERSCH") != 0;
            E1b_VUENDE = settings.GetSetting_Int("E1b_VUENDE") != 0;
            E1b_AUFT282 = settings.GetSetting_Int("E1b_AUFT282") != 0;
            E1b_AUFT283 = settings.GetSetting_Int("E1b_AUFT283") != 0;
            E1b_AUFT284 = settings.GetSetting_Int("E1b_AUFT284") != 0;
            E1b_VERTZR = settings.GetSetting_Int("E1b_VERTZR");
            E1b_AKGEB_60 = settings.GetSetting_Int("E1b_AKGEB_60") != 0;
            E1b_AKGEB_70 = settings.GetSetting_Int("E1b_AKGEB_70") != 0;
            E1b_AKGEB_80 = settings.GetSetting_Int("E1b_AKGEB_80") != 0;
            E1b_AKGEB_AN = settings.GetSetting_Dbl("E1b_AKGEB_AN");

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
        /// Writes the editable personal, residence and partner data into the client's tax master
        /// data and saves it, then writes the E1b fields into the settings and saves those. The two
        /// saves are separate calls, so if the second one fails the master data is already stored.
        /// Steuernummer and the current address block are not written anywhere.
        /// </summary>
        public void Speichern() {
            mandant.SteuerStammdaten.VersicherungsnummerE1 = Sozialversicherungsnummer;
            mandant.SteuerStammdaten.GeburtsdatumE1 = Geburtsdatum;
            mandant.SteuerStammdaten.FamiliennameE1 = Familienname;
            mandant.SteuerStammdaten.VornameE1 = Vorname;
            mandant.SteuerStammdaten.TitelE1 = Titel;
            mandant.SteuerStammdaten.WohnanschriftE1Verwenden = E1WohnadresseVerwenden;
            mandant.SteuerStammdaten.StrasseWohnanschriftE1 = StrasseWohnanschrift;
            mandant.SteuerStammdaten.HausnummerWohnanschriftE1 = HausnummerWohnanschrift;
            mandant.SteuerStammdaten.StiegeWohnanschriftE1 = StiegeWohnanschrift;
            mandant.SteuerStammdaten.TuernummerWohnanschriftE1 = TuernummerWohnanschrift;
            mandant.SteuerStammdaten.OrtWohnanschriftE1 = OrtWohnanschrift;
            mandant.SteuerStammdaten.PLZWohnanschriftE1 = PLZWohnanschrift;
            mandant.SteuerStammdaten.LandWohnanschriftE1 = LandWohnanschrift;
            mandant.SteuerStammdaten.TelefonnummerWohnanschriftE1 = TelefonnummerWohnanschrift;
            mandant.SteuerStammdaten.Personenstand = Personenstand;
            // PersonenstandSeit goes through cHelper.VarToDateNull before it is stored as
            // VerwitwetSeit, so a null value stays null in the master data.
            mandant.SteuerStammdaten.VerwitwetSeit = cHelper.VarToDateNull(PersonenstandSeit);
            mandant.SteuerStammdaten.PartnerFamiliennameE1 = PartnerFamilienname;
            mandant.SteuerStammdaten.PartnerVornameE1 = PartnerVorname;
            mandant.SteuerStammdaten.PartnerAkadTitelE1 = PartnerTitel;
            mandant.SteuerStammdaten.PartnerGeburtsdatumE1 = PartnerGeburtsdatum;
            mandant.SteuerStammdaten.PartnerSozialversicherungsnummerE1 = PartnerSozialversicherungsnummer;
            // Inverse of the mapping in Laden: property value 1 is stored as 0, and any other
            // value is stored as 1.
            mandant.SteuerStammdaten.Geschlecht = Geschlecht == 1 ? 0 : 1;
            mandant.SteuerStammdaten.SaveToDB(null, null, null);

            // ChangeSetting only updates the values held by the settings store; nothing reaches
            // the database until SaveToDB below.
            settings.ChangeSetting_Str("E1b_Lageadresse", OrtE1b);
            settings.ChangeSetting_Str("E1b_PLZ", PLZE1b);
            settings.ChangeSetting_Str("E1b_Strasse", StrassePlatzE1b);
            settings.ChangeSetting_Str("E1b_Hausnummer", HausnummerE1b);
            settings.ChangeSetting_Str("E1b_Stiege", StiegeE1b);
            settings.ChangeSetting_Str("E1b_Tuernummer", TuernummerE1b);
            // Saved as the enum's int value under the key "E1b_Bebaut", matching the cast in
            // Laden.
            settings.ChangeSetting_Int("E1b_Bebaut", (int)GrundstueckE1b);
            settings.ChangeSetting_Int("E1b_EIGEN", E1b_EIGEN ? 1 : 0);
            settings.ChangeSetting_Int("E1b_FRUCHT_G", E1b_FRUCHT_G ? 1 : 0);
            settings.ChangeSetting_Int("E1b_SO_BER", E1b_SO_BER ? 1 : 0);
            settings.ChangeSetting_Int("E1b_ENTDOPP", E1b_ENTDOPP ? 1 : 0);
            settings.ChangeSetting_Int("E1b_NEU_V", E1b_NEU_V ? 1 : 0);
            settings.ChangeSetting_Int("E1b_AFA_FORT", E1b_AFA_FORT ? 1 : 0);
            settings.ChangeSetting_Int("E1b_TATS_AK", E1b_TATS_AK ? 1 : 0);
            settings.ChangeSetting_Int("E1b_AUS_BV", E1b_AUS_BV ? 1 : 0);
            settings.ChangeSetting_Int("E1b_AFAFIKT", E1b_AFAFIKT ? 1 : 0);
            settings.ChangeSetting_Int("E1b_AUF28VG", E1b_AUF28VG ? 1 : 0);
            settings.ChangeSetting_Int("E1b_AKFIKTIV", E1b_AKFIKTIV ? 1 : 0);
            settings.ChangeSetting_Int("E1b_AKHIST", E1b_AKHIST ? 1 : 0);
            settings.ChangeSetting_Int("E1b_VERKFT", E1b_VERKFT ? 1 : 0);
            settings.ChangeSetting_Int("E1b_VERSCH", E1b_VERSCH ? 1 : 0);
            settings.ChangeSetting_Int("E1b_VUENDE", E1b_VUENDE ? 1 : 0);
            settings.ChangeSetting_Int("E1b_AUFT282", E1b_AUFT282 ? 1 : 0);
            settings.ChangeSetting_Int("E1b_AUFT283", E1b_AUFT283 ? 1 : 0);
            settings.ChangeSetting_Int("E1b_AUFT284", E1b_AUFT284 ? 1 : 0);
            settings.ChangeSetting_Int("E1b_VERTZR", E1b_VERTZR);
            settings.ChangeSetting_Int("E1b_AKGEB_60", E1b_AKGEB_60 ? 1 : 0);
            settings.ChangeSetting_Int("E1b_AKGEB_70", E1b_AKGEB_70 ? 1 : 0);
            settings.ChangeSetting_Int("E1b_AKGEB_80", E1b_AKGEB_80 ? 1 : 0);
            settings.ChangeSetting_Dbl("E1b_AKGEB_AN", E1b_AKGEB_AN);
            settings.SaveToDB();
        }

        /// <summary>
        /// Runs the same shared query as KennziffernErmitteln on a thread-pool thread, with section
        /// key "GKZ_E1b" and the client number. The Kennziffern property is replaced from that
        /// thread before the awaited task completes, so a grid bound to the old list keeps showing
        /// the old list until it is rebound.
        /// </summary>
        public async System.Threading.Tasks.Task KennziffernErmittelnAsync(string connectionstring, RalvaFen.cConnection.enProvider provider, DateTime von, DateTime bis, bool steuerlicheMehrWenigerRechnung) {
            await System.Threading.Tasks.Task.Run(() => Kennziffern = cSteuererklaerungShared.KennziffernErmitteln(connectionstring, provider, von, bis, steuerlicheMehrWenigerRechnung, "GKZ_E1b", mandant.Nr, true));
        }

        /// <summary>
        /// Synchronous form of the query: Kennziffern is replaced with a new list, not filled in
        /// place, so any binding or event subscription on the old list does not carry over.
        /// </summary>
        public void KennziffernErmitteln(string connectionstring, RalvaFen.cConnection.enProvider provider, DateTime von, DateTime bis, bool steuerlicheMehrWenigerRechnung) {
            Kennziffern = cSteuererklaerungShared.KennziffernErmitteln(connectionstring, provider, von, bis, steuerlicheMehrWenigerRechnung, "GKZ_E1b", mandant.Nr, true);
        }

        /// <summary>
        /// Returns one semicolon-separated line for each figure definition that
        /// cSteuererklaerungKennzahlen reads for a sole proprietorship and the E1b tax type. Each
        /// line holds the code and its description, plus the EKR value as a third field only when
        /// that value is non-empty. A code 9030 with description D and no EKR therefore gives
        /// "9030;D".
        /// </summary>
        public List<string> KennziffernAuflistung() {
            List<string> liste = new List<string>();
            string trenner = ";";
            cSteuererklaerungKennzahlen kennzahlen = new cSteuererklaerungKennzahlen();
            kennzahlen.Unternehmensform = cMandant.enUnternehmensform.Einzelunternehmen;
            kennzahlen.EinkommensteuerArt = cSteuererklaerungKennzahlen.enEinkommensteuer.E1b;
            foreach (cSteuerKennzahl kennzahl in kennzahlen.ErmittleKennzahlenAusXML()) {
                System.Text.StringBuilder zeile = new System.Text.StringBuilder();
                zeile.Append(kennzahl.Kennzahl);
                zeile.Append(trenner);
                zeile.Append(kennzahl.Beschreibung);
                if (!string.IsNullOrEmpty(kennzahl.EKR)) {
                    zeile.Append(trenner);
                    zeile.Append(kennzahl.EKR);
                }
                liste.Add(zeile.ToString());
            }
            return liste;
        }

        /// <summary>
        /// Opens the E1 declaration in the E1b variant through cNETStarter. All starter properties,
        /// the form object from e1bFuellen and the master data from e1StammdatenFuellen have to be
        /// set before SteuererklaerungE1Anzeigen is called, because that call reads them. The
        /// client's match code goes through cSteuererklaerungShared.MandantMatchcodePruefen before
        /// it is handed over.
        /// </summary>
        public void SteuererklaerungAnzeigen(int jahr, string steuerGUID, string programmPfad, string datenPfad, string hilfeDatei, string finanzonlinePfad, string finanzaemterDatei, string basisPDF, string steuernummerUebermittler, string programmTitel, string finanzamtNummer) {
            ZalsaNix.cNETStarter starter = new ZalsaNix.cNETStarter();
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
            starter.cE1b = e1bFuellen();
            e1StammdatenFuellen(starter);
            starter.SteuererklaerungE1Anzeigen(jahr, ZalsaNix.enE1Formular.E1b);
        }

        /// <summary>
        /// Copies the personal data into the starter, choosing between the separate residence
        /// address and the client's own address based on E1WohnadresseVerwenden. Dates are passed
        /// as strings formatted with ToShortDateString, so their text depends on the current
        /// culture. Optional dates that have no value are skipped and keep the starter's own
        /// defaults.
        /// </summary>
        private void e1StammdatenFuellen(ZalsaNix.cNETStarter netStarter) {
            netStarter.SteuernummerE1 = Steuernummer;
            netStarter.FamiliennameE1 = Familienname;
            netStarter.VornameE1 = Vorname;
            netStarter.TitelE1 = Titel;
            netStarter.SozialversicherugsnummerE1 = Sozialversicherungsnummer;
            if (Geburtsdatum.HasValue) {
                netStarter.GeburtsdatumE1 = cHelper.VarToDate(Geburtsdatum).ToShortDateString();
            }
            netStarter.AbweichendeWohnadresseE1 = E1WohnadresseVerwenden;
            // Both branches set the same eight fields, so the starter always gets a complete
            // address from one source and never a mix of the two.
            if (E1WohnadresseVerwenden) {
                netStarter.StrasseE1 = StrasseWohnanschrift;
                netStarter.HausnummerE1 = HausnummerWohnanschrift;
                netStarter.StiegeE1 = StiegeWohnanschrift;
                netStarter.TuernummerE1 = TuernummerWohnanschrift;
                netStarter.LandE1 = LandWohnanschrift;
                netStarter.OrtE1 = OrtWohnanschrift;
                netStarter.PLZE1 = PLZWohnanschrift;
                netStarter.TelefonnummerE1 = TelefonnummerWohnanschrift;
            } else {
                netStarter.StrasseE1 = mandant.Strasse;
                netStarter.HausnummerE1 = mandant.Hausnummer;
                netStarter.StiegeE1 = mandant.Stiege;
                netStarter.TuernummerE1 = mandant.Tuernummer;
                netStarter.LandE1 = mandant.Land;
                netStarter.OrtE1 = mandant.Ort;
                netStarter.PLZE1 = mandant.PLZ;
                netStarter.TelefonnummerE1 = mandant.Telefon;
            }
            // Passes the gender value as the property holds it, which is the inverted value Laden
            // produced from the master data.
            netStarter.GeschlechtE1 = Geschlecht;
            netStarter.FamilienstandE1 = Personenstand;
            // This check reads the client's VerwitwetSeit, but the date sent is PersonenstandSeit
            // converted by cHelper.VarToDate.
            if (mandant.SteuerStammdaten.VerwitwetSeit.HasValue) {
                netStarter.GeschiedenSeitE1 = cHelper.VarToDate(PersonenstandSeit).ToShortDateString();
            }
            netStarter.PartnerFamiliennameE1 = PartnerFamilienname;
            netStarter.PartnerVornameE1 = PartnerVorname;
            netStarter.PartnerTitelE1 = PartnerTitel;
            netStarter.PartnerSozialversicherungsnummerE1 = PartnerSozialversicherungsnummer;
            if (PartnerGeburtsdatum.HasValue) {
                netStarter.PartnerGeburtsdatumE1 = cHelper.VarToDate(PartnerGeburtsdatum).ToShortDateString();
            }
        }

        /// <summary>
        /// Stored as its int value in the "E1b_Bebaut" setting, so the numeric values 0 and 1 must
        /// stay unchanged to keep saved settings meaningful.
        /// </summary>
        public enum enGrundstueck {
            Bebaut = 0,
            Unbebaut = 1,
        }
    }
}
