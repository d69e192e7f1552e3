/*
 * Holds the data for one Mandant's E1c declaration and moves it between the Mandant's stored tax
 * master data, a per-Mandant settings store, a list of figures and the external form components.
 * The constructor sets up the figures list and registers ten flag settings. Laden then copies
 * master data and stored flags into the properties, the user edits them, and Speichern writes them
 * back. KennziffernErmitteln, or its async twin, replaces Kennziffern with computed figures, which
 * e1cFuellen reads by code when it builds the form object. E1c_PDF renders that object to a
 * temporary PDF, while SteuererklaerungAnzeigen hands it, together with personal and address data,
 * to a cNETStarter for display.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using PribeRel.Settings;
using ZalsaNix;
using System.ComponentModel;

namespace PribeRel.Steuererklaerungen
{
    /// <summary>
    /// Each instance is tied to the Mandant and user passed to the constructor and keeps them for
    /// every later load, save and render.
    /// </summary>
    public sealed class cE1c
    {
        /// <summary>
        /// Settings store for the ten E1c flags. initSettings builds it for this Mandant and user,
        /// Laden fills it through LoadFromDB, and Speichern persists it.
        /// </summary>
        private cMandantSettings settings;
        private cMandant mandant;
        /// <summary>
        /// User number, used only as the settings store's BenutzerNr.
        /// </summary>
        private int systembenutzerNr;


        /// <summary>
        /// Veranlagung für WJVon
        /// </summary>
        [Browsable(false)]
        public DateTime WJVon { get; set; }

        /// <summary>
        /// Veranlagung für WJBis
        /// </summary>
        [Browsable(false)]
        public DateTime WJBis { get; set; }

        /// <summary>
        /// Geschlecht, 0 = männlich, 1 = weiblich
        /// </summary>
        [Browsable(false)]
        public int Geschlecht { get; set; }

        /// <summary>
        /// Category groups these properties in a property grid, and the Browsable(false) members
        /// above stay hidden there.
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

        /// <summary>
        /// akadem. Titel
        /// </summary>
        [Category("Allgemeines")]
        public string Titel { get; set; }

        /// <summary>
        /// PLZ gem Betriebsitz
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



        /// <summary>
        /// The E1c flags below are kept as 0/1 integers in the settings store under the same names,
        /// not in the master data. For example, E1c_WBSCH true is saved as 1, and any non-zero
        /// stored value reads back as true.
        /// </summary>
        [Category("E1c")]
        [DisplayName("Beitragsgrundlagen der SVA der Bauern ausgeübt")]
        public bool E1c_SVAOPT { get; set; }

        [Category("E1c")]
        [DisplayName("Antrag auf Teilpauschalierung wird gestellt")]
        public bool E1c_ANTR_TP { get; set; }

        [Category("E1c")]
        [DisplayName("Antrag auf Teilpauschalierung wurde in den letzten 4 Jahren gestellt")]
        public bool E1c_ANTR_VJ { get; set; }


        [Category("E1c")]
        [DisplayName("Wechsel der Gewinnermittlungsart vorgenommen")]
        public bool E1c_GWAWECHS { get; set; }

        [Category("E1c")]
        [DisplayName("(Teil-)Betrieb wurde veräußert oder aufgegeben")]
        public bool E1c_TBAUFG { get; set; }

        [Category("E1c")]
        [DisplayName("Ein Antrag gemäß § 24 Abs. 6 wird gestellt")]
        public bool E1c_ANTR246 { get; set; }

        [Category("E1c")]
        [DisplayName("Einkünfte aus Weinbuschenschank liegen vor")]
        public bool E1c_WBSCH { get; set; }

        [Category("E1c")]
        [DisplayName("Auf den Grundfreibetrag wird verzichtet")]
        public bool E1c_GRUNDFB { get; set; }

        [Category("E1c")]
        [DisplayName("Ich erkläre, dass die selbst bewirtschaftete reduzierte Nutzfläche 60 Hekatar nicht überstiegen hat")]
        public bool E1c_FLAECHE { get; set; }

        [Category("E1c")]
        [DisplayName("Ich erkläre, dass die Zahl der gehaltenen Vieheinheiten nicht nachhaltig 120 überstiegen hat")]
        public bool E1c_VIEH_EH { get; set; }

        /// <summary>
        /// Date printed on the form. When null, e1cFuellen uses today's date instead. Both are
        /// formatted with ToShortDateString, so the current culture's short date pattern applies.
        /// </summary>
        [Category("E1c")]
        public DateTime? Datum { get; set; }


        /// <summary>
        /// The three representation lines are passed unchanged to the form object and are neither
        /// loaded nor saved by this class.
        /// </summary>
        [DisplayName("Steuerliche Vertretung 1")]
        [Category("Steuerliche Vertretung")]
        public string SteuerlicheVertretung1 { get; set; }

        [DisplayName("Steuerliche Vertretung 2")]
        [Category("Steuerliche Vertretung")]
        public string SteuerlicheVertretung2 { get; set; }
        [DisplayName("Steuerliche Vertretung 3")]
        [Category("Steuerliche Vertretung")]
        public string SteuerlicheVertretung3 { get; set; }





        #region davon abweichende Wohnanschrift im E1
        /// <summary>
        /// When true, e1StammdatenFuellen sends these fields as the E1 address; when false it sends
        /// the Mandant's own address fields. e1cFuellen does not use them at all and takes PLZ and
        /// Betriebsanschrift instead.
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

        /// <summary>
        /// Family status code, converted with cHelper.VarToInt on load. The date below is stored in
        /// the master data as VerwitwetSeit.
        /// </summary>
        [Category("Allgemeines")]
        public int Personenstand { get; set; }
        /// <summary>
        /// Laden fills this only when a VerwitwetSeit date exists and Personenstand is not 2.
        /// Otherwise the property keeps its previous value, which is null on a fresh object.
        /// </summary>
        [Category("Allgemeines")]
        public DateTime? PersonenstandSeit { get; set; }

        #region Ehegattendaten
        /// <summary>
        /// The partner fields map one to one onto the master data's Partner...E1 fields in Laden,
        /// Speichern and e1StammdatenFuellen.
        /// </summary>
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
        /// Figures by code, read by findeKennzifferWert. KennziffernErmitteln replaces this list
        /// whole, so the AddingNew subscription made in the constructor stays on the first list,
        /// and a list assigned later gets no subscription from this class.
        /// </summary>
        [Browsable(false)]
        public BindingList<cSteuererklaerungKennziffer> Kennziffern { get; set; }

        /// <summary>
        /// The Mandant and user number are stored before initSettings runs, because that method
        /// reads both; a null Mandant makes it throw. Nothing is loaded here, so the properties
        /// stay empty until Laden runs.
        /// </summary>
        public cE1c(cMandant aktuellerMandant, int systembenutzer)
        {
            mandant = aktuellerMandant;
            systembenutzerNr = systembenutzer;

            Kennziffern = new BindingList<cSteuererklaerungKennziffer>();

            Kennziffern.AddingNew += kennziffern_AddingNew;

            initSettings();
        }

        /// <summary>
        /// Supplies a new cSteuererklaerungKennziffer when a bound control calls AddNew on the
        /// list.
        /// </summary>
        private void kennziffern_AddingNew(object sender, AddingNewEventArgs e)
        {
            var k = new cSteuererklaerungKennziffer();
            e.NewObject = k;
        }

        /// <summary>
        /// Registers the ten flag keys, each with default 0, under section frmSteuererklaerungen,
        /// version 1. Laden and Speichern use the same key strings, so a key renamed here must be
        /// renamed there as well.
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
            settings.AddSetting_Int("E1c_SVAOPT", 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1c_ANTR_TP", 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1c_ANTR_VJ", 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1c_GWAWECHS", 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1c_TBAUFG", 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1c_ANTR246", 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1c_WBSCH", 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1c_GRUNDFB", 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1c_FLAECHE", 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int("E1c_VIEH_EH", 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
        }

        /// <summary>
        /// Builds the form object, hands it to clsTaxforms by reference, and asks it to render the
        /// preview for the given year from the templates in formularverzeichnis. The target is a
        /// new GUID-named .pdf in the temp folder, so repeated calls do not collide. The method
        /// returns that path when PDF_VorschauE1c reports true and an empty string when it reports
        /// false, so callers must test for empty before opening the file.
        /// </summary>
        public string E1c_PDF(string formularverzeichnis, int jahr)
        {
            string result = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".pdf");

            var taxF = new clsTaxforms();

            // The form object is built fresh on each call, so it reflects the properties and
            // Kennziffern as they are at that moment.
            clsTypeE1c e1c = e1cFuellen();

            // The data must be handed over before PDF_VorschauE1c is called, because the render
            // call takes only the year and the paths.
            taxF.set_UebergabeE1cClass(ref e1c);

            if (taxF.PDF_VorschauE1c(jahr, formularverzeichnis, result))
            {
                return result;
            }
            else
            {
                return string.Empty;
            }

        }

        /// <summary>
        /// Maps this object onto a clsTypeE1c: tax office lines from the Mandant, then personal
        /// data, flags and figures. Every KZ field goes through findeKennzifferWert, so a code
        /// missing from Kennziffern prints as 0. Geburtsdatum is set only when present; otherwise
        /// the form object keeps its default.
        /// </summary>
        private clsTypeE1c e1cFuellen()
        {
            var result = new clsTypeE1c();

            result.Uebergabe_Famt1 = mandant.FinanzamtObjekt.Finanzamt;
            result.Uebergabe_Famt2 = mandant.FinanzamtObjekt.Strasse;
            // The third tax office line joins postcode and town with one space; for example, Plz
            // 1234 and Ort X give 1234 X.
            result.Uebergabe_Famt3 = mandant.FinanzamtObjekt.Plz + " " + mandant.FinanzamtObjekt.Ort;

            result.E1C_NACHNAME = this.Familienname;
            result.E1C_VORNAME = this.Vorname;
            result.E1C_Versicherungsnummer = this.Sozialversicherungsnummer;
            if (this.Geburtsdatum.HasValue)
            {
                result.E1C_Geburtsdatum = this.Geburtsdatum.Value;
            }
            result.E1C_STEUERNUMMER = this.Steuernummer;
            result.E1C_TITEL = this.Titel;
            result.E1C_PLZ = this.PLZ;
            // The street line gets the complete business address that Laden built, not the
            // separate Wohnadresse fields.
            result.E1C_STRASSE = this.Betriebsanschrift;
            
            result.E1C_ANTRAG_TEILPAUSCHALIERUNG = this.E1c_ANTR_TP;
            result.E1C_ANTRAG_TEILPAUSCHALIERUNG4JAHRE = this.E1c_ANTR_VJ;
            result.E1C_WECHSEL_GEWINNERMITTLUNGSART = this.E1c_GWAWECHS;
            result.E1C_TEIL_BETRIEB_AUFGEGEBEN = this.E1c_TBAUFG;

            result.E1C_Flaeche = this.E1c_FLAECHE;
            result.E1C_Vieh_EH = this.E1c_VIEH_EH;
            
            result.E1C_ANTRAG_TEILPAUSCHALIERUNG = this.E1c_ANTR_TP;
            result.E1C_ANTRAG_TEILPAUSCHALIERUNG4JAHRE = this.E1c_ANTR_VJ;

            // Figures are looked up one at a time by their form code, and each lookup scans the
            // list from the start.
            result.E1C_KZ9010 = findeKennzifferWert("9010");
            result.E1C_KZ9020 = findeKennzifferWert("9020");
            result.E1C_KZ9021 = findeKennzifferWert("9021");
            result.E1C_KZ9242 = findeKennzifferWert("9242");
            
            result.E1C_ANTRAG_GEBAEUDEBEGUENSTIGUNG_BETRIEBSAUSGABE = this.E1c_ANTR246;

            result.E1C_KZ9030 = findeKennzifferWert("9030");

            // JA and NEIN are set as complements, so exactly one of the two boxes is ticked: true
            // gives JA true and NEIN false, and false gives the reverse.
            result.E1C_BETRAGSGRUNDLAGENOPTION_JA = this.E1c_SVAOPT;
            result.E1C_BETRAGSGRUNDLAGENOPTION_NEIN = !this.E1c_SVAOPT;
            
            result.E1C_Einkuenfte_Weinbuschenschank = this.E1c_WBSCH;
            
            result.E1C_KZ9610 = findeKennzifferWert("9610");
            result.E1C_KZ9620 = findeKennzifferWert("9620");
            result.E1C_KZ9630 = findeKennzifferWert("9630");
            result.E1C_KZ9640 = findeKennzifferWert("9640");
            result.E1C_KZ9650 = findeKennzifferWert("9650");
            result.E1C_KZ9660 = findeKennzifferWert("9660");
            result.E1C_KZ9670 = findeKennzifferWert("9670");
            result.E1C_KZ9671 = findeKennzifferWert("9671");
            result.E1C_KZ9680 = findeKennzifferWert("9680");
            result.E1C_KZ9690 = findeKennzifferWert("9690");
            result.E1C_KZ9691 = findeKennzifferWert("9691");
            result.E1C_KZ9700 = findeKennzifferWert("9700");
            result.E1C_KZ9710 = findeKennzifferWert("9710");
            result.E1C_KZ9720 = findeKennzifferWert("9720");
            result.E1C_KZ9730 = findeKennzifferWert("9730");
            result.E1C_KZ9739 = findeKennzifferWert("9739");
            result.E1C_KZ9740 = findeKennzifferWert("9740");
            result.E1C_KZ9741 = findeKennzifferWert("9741");
            result.E1C_KZ9742 = findeKennzifferWert("9742");
            result.E1C_KZ9744 = findeKennzifferWert("9744");
            result.E1C_KZ9743 = findeKennzifferWert("9743");
            result.E1C_KZ9750 = findeKennzifferWert("9750");
            result.E1C_KZ9745 = findeKennzifferWert("9745");
            result.E1C_KZ9746 = findeKennzifferWert("9746");
            result.E1C_KZ9760 = findeKennzifferWert("9760");
            result.E1C_KZ9770 = findeKennzifferWert("9770");
            result.E1C_KZ9326 = findeKennzifferWert("9326");
            result.E1C_KZ9780 = findeKennzifferWert("9780");
            result.E1C_KZ9790 = findeKennzifferWert("9790");
            result.E1C_KZ9800 = findeKennzifferWert("9800");
            result.E1C_KZ9810 = findeKennzifferWert("9810");
            result.E1C_KZ9820 = findeKennzifferWert("9820");
            result.E1C_KZ9830 = findeKennzifferWert("9830");
            result.E1C_KZ9835 = findeKennzifferWert("9835");
            result.E1C_KZ9840 = findeKennzifferWert("9840");
            result.E1C_KZ9221 = findeKennzifferWert("9221");
            
            result.E1C_AufGrundfreibetragVerzichtet = this.E1c_GRUNDFB;
            
            result.E1C_STEUERL_VERTRETUNG_1 = this.SteuerlicheVertretung1;
            result.E1C_STEUERL_VERTRETUNG_2 = this.SteuerlicheVertretung2;
            result.E1C_STEUERL_VERTRETUNG_3 = this.SteuerlicheVertretung3;

            if (this.Datum != null)
            {
                result.E1C_DATUM = this.Datum.Value.ToShortDateString();
            }
            else
            {
                result.E1C_DATUM = DateTime.Now.ToShortDateString();
            }

            return result;
        }

        /// <summary>
        /// Takes the first entry in a copy of the list whose Kennziffer equals kz, so any
        /// duplicates after it are ignored. The match uses Equals, so the stored code must equal
        /// kz, for example "9010". With no match the result is 0, which makes an absent figure look
        /// the same as a zero one.
        /// </summary>
        private double findeKennzifferWert(string kz)
        {
            double result = 0;
            var kk = Kennziffern.ToList().Find(x => x.Kennziffer.Equals(kz));
            if(kk != null)
            {
                result = kk.Wert;
            }                

            return result;
        }

        /// <summary>
        /// Copies the Mandant's current master data into the properties, then loads the flag
        /// settings from the database. Each call overwrites any unsaved edits on this object.
        /// </summary>
        public void Laden()
        {
            // The tax number is taken without special characters through the Mandant's own helper.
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
            Personenstand = cHelper.VarToInt(mandant.SteuerStammdaten.Personenstand);
            if (mandant.SteuerStammdaten.VerwitwetSeit.HasValue && mandant.SteuerStammdaten.Personenstand != 2)
            {
                PersonenstandSeit = cHelper.VarToDate(mandant.SteuerStammdaten.VerwitwetSeit);
            }

            // Geschlecht is held inverted relative to the master data: stored 0 becomes 1, and any
            // other stored value becomes 0. Speichern reverses this, so 0 and 1 round-trip
            // unchanged, while a stored 5 would come back as 1.
            if (mandant.SteuerStammdaten.Geschlecht == 0)
            {
                Geschlecht = 1;
            }
            else
            {
                Geschlecht = 0;
            }

            // LoadFromDB runs before the reads below so that they see stored values. Each flag is
            // true for any non-zero stored integer.
            settings.LoadFromDB();

            E1c_SVAOPT = settings.GetSetting_Int("E1c_SVAOPT") == 0 ? false : true;
            E1c_ANTR_TP = settings.GetSetting_Int("E1c_ANTR_TP") == 0 ? false : true;
            E1c_ANTR_VJ = settings.GetSetting_Int("E1c_ANTR_VJ") == 0 ? false : true;
            E1c_GWAWECHS = settings.GetSetting_Int("E1c_GWAWECHS") == 0 ? false : true;
            E1c_TBAUFG = settings.GetSetting_Int("E1c_TBAUFG") == 0 ? false : true;
            E1c_ANTR246 = settings.GetSetting_Int("E1c_ANTR246") == 0 ? false : true;
            E1c_WBSCH = settings.GetSetting_Int("E1c_WBSCH") == 0 ? false : true;
            E1c_GRUNDFB = settings.GetSetting_Int("E1c_GRUNDFB") == 0 ? false : true;
            E1c_FLAECHE = settings.GetSetting_Int("E1c_FLAECHE") == 0 ? false : true;
            E1c_VIEH_EH = settings.GetSetting_Int("E1c_VIEH_EH") == 0 ? false : true;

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
        /// Writes the editable personal, address, status and partner data to the Mandant's master
        /// data and saves it. It then writes the ten flags as 1 or 0 and saves the settings. The
        /// two saves are separate, so if the master data save throws, the flags are not saved.
        /// Steuernummer, PLZ, Betriebsanschrift, Hausnummer, Tuernummer, Stiege and Staat are not
        /// written back, so edits to them last only for this object.
        /// </summary>
        public void Speichern()
        {
            mandant.SteuerStammdaten.VersicherungsnummerE1 = Sozialversicherungsnummer;
            mandant.SteuerStammdaten.GeburtsdatumE1 = Geburtsdatum;
            mandant.SteuerStammdaten.FamiliennameE1 = Familienname;
            mandant.SteuerStammdaten.VornameE1 = Vorname;
            mandant.SteuerStammdaten.TitelE1 = Titel;

            // The alternative address and its on/off flag are saved together, so Laden restores
            // the same choice.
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
            // PersonenstandSeit goes back into the VerwitwetSeit field through
            // cHelper.VarToDateNull.
            mandant.SteuerStammdaten.VerwitwetSeit = cHelper.VarToDateNull(PersonenstandSeit);

            mandant.SteuerStammdaten.PartnerFamiliennameE1 = PartnerFamilienname;
            mandant.SteuerStammdaten.PartnerVornameE1 = PartnerVorname;
            mandant.SteuerStammdaten.PartnerAkadTitelE1 = PartnerTitel;
            mandant.SteuerStammdaten.PartnerGeburtsdatumE1 = PartnerGeburtsdatum;
            mandant.SteuerStammdaten.PartnerSozialversicherungsnummerE1 = PartnerSozialversicherungsnummer;

            // Reverses the inversion from Laden: Geschlecht 1 is stored as 0, and any other value
            // as 1.
            mandant.SteuerStammdaten.Geschlecht = Geschlecht == 1 ? 0 : 1;

            mandant.SteuerStammdaten.SaveToDB();

            settings.ChangeSetting_Int("E1c_SVAOPT", E1c_SVAOPT ? 1 : 0);
            settings.ChangeSetting_Int("E1c_ANTR_TP", E1c_ANTR_TP ? 1 : 0);
            settings.ChangeSetting_Int("E1c_ANTR_VJ", E1c_ANTR_VJ ? 1 : 0);
            settings.ChangeSetting_Int("E1c_GWAWECHS", E1c_GWAWECHS ? 1 : 0);
            settings.ChangeSetting_Int("E1c_TBAUFG", E1c_TBAUFG ? 1 : 0);
            settings.ChangeSetting_Int("E1c_ANTR246", E1c_ANTR246 ? 1 : 0);
            settings.ChangeSetting_Int("E1c_WBSCH", E1c_WBSCH ? 1 : 0);
            settings.ChangeSetting_Int("E1c_GRUNDFB", E1c_GRUNDFB ? 1 : 0);
            settings.ChangeSetting_Int("E1c_FLAECHE", E1c_FLAECHE ? 1 : 0);
            settings.ChangeSetting_Int("E1c_VIEH_EH", E1c_VIEH_EH ? 1 : 0);
            settings.SaveToDB();
        }

        /// <summary>
        /// Runs the shared figure calculation on a thread-pool thread and, once it finishes,
        /// assigns the resulting list to Kennziffern, replacing the previous list whole. The
        /// connection, the period von to bis and the Mehr-Weniger-Rechnung flag are passed through
        /// together with the group GKZ_E1c and this Mandant's number.
        /// </summary>
        public async Task KennziffernErmittelnAsync(string connectionstring, RalvaFen.cConnection.enProvider provider,
          DateTime von, DateTime bis, bool steuerlicheMehrWenigerRechnung)
        {
            await Task.Run(() => Kennziffern = cSteuererklaerungShared.KennziffernErmitteln(connectionstring, provider, von,
              bis, steuerlicheMehrWenigerRechnung, "GKZ_E1c",
                mandant.Nr, true));
        }

        /// <summary>
        /// Synchronous twin of KennziffernErmittelnAsync with the same arguments; it blocks the
        /// caller until the list has been computed.
        /// </summary>
        public void KennziffernErmitteln(string connectionstring, RalvaFen.cConnection.enProvider provider,
          DateTime von, DateTime bis, bool steuerlicheMehrWenigerRechnung)
        {
            Kennziffern = cSteuererklaerungShared.KennziffernErmitteln(connectionstring, provider, von,
              bis, steuerlicheMehrWenigerRechnung, "GKZ_E1c",
                mandant.Nr, true);
        }

        /// <summary>
        /// Lists the E1c figure definitions that ErmittleKennzahlenAusXML returns for a sole
        /// proprietorship, one string each, in the form Kennzahl;Beschreibung, with ;EKR appended
        /// when an EKR value is present. For example, Kennzahl 9010 with Beschreibung A and no EKR
        /// gives 9010;A. It reads neither Kennziffern nor the Mandant.
        /// </summary>
        public List<string> KennziffernAuflistung()
        {
            List<string> result = new List<string>();

            var delimiter = ";";

            var kzl = new cSteuererklaerungKennzahlen();
            kzl.Unternehmensform = cMandant.enUnternehmensform.Einzelunternehmen;
            kzl.EinkommensteuerArt = cSteuererklaerungKennzahlen.enEinkommensteuer.E1c;

            var xmlliste = kzl.ErmittleKennzahlenAusXML();

            foreach (var kz in xmlliste)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(kz.Kennzahl);
                sb.Append(delimiter);
                sb.Append(kz.Beschreibung);
                if (!string.IsNullOrEmpty(kz.EKR))
                {
                    sb.Append(delimiter);
                    sb.Append(kz.EKR);
                }

                result.Add(sb.ToString());
            }

            return result;
        }

        /// <summary>
        /// Fills a cNETStarter with the given paths, identifiers and title, the checked Mandant
        /// match code, the E1c form object and the personal data, then opens the E1 display for the
        /// year as an E1c form. The display call comes last, after all of the starter's properties
        /// are set.
        /// </summary>
        public void SteuererklaerungAnzeigen(int jahr, string steuerGUID, string programmPfad, string datenPfad, string hilfeDatei,
  string finanzonlinePfad, string finanzaemterDatei, string basisPDF, string steuernummerUebermittler, string programmTitel,
  string finanzamtNummer)
        {
            var st = new ZalsaNix.cNETStarter();
            // The match code goes through cSteuererklaerungShared.MandantMatchcodePruefen rather
            // than being taken raw from the Mandant.
            st.MatchcodeMandant = cSteuererklaerungShared.MandantMatchcodePruefen(mandant);
            st.AppTitle = programmTitel;
            st.BasisPDF = basisPDF;
            st.Datenpfad = datenPfad;
            st.FinanzaemterDatei = finanzaemterDatei;
            st.Finanzamtnummer = finanzamtNummer;
            st.Finanzonlinepfad = finanzonlinePfad;
            st.HelpFile = hilfeDatei;
            st.ProgrammPfad = programmPfad;
            st.SteuerGUID = steuerGUID;
            st.SteuernummerUebermittler = steuernummerUebermittler;
            // This builds the same form object that E1c_PDF renders, so both paths show the same
            // figures and flags.
            st.cE1c = e1cFuellen();
            e1StammdatenFuellen(st);
            st.SteuererklaerungE1Anzeigen(jahr, enE1Formular.E1c);

        }

        /// <summary>
        /// Copies personal, address, family and partner data into the starter, formatting dates
        /// with ToShortDateString. The address comes from the Wohnadresse fields when
        /// E1WohnadresseVerwenden is true, and otherwise straight from the Mandant rather than from
        /// the Hausnummer, Stiege or Tuernummer properties. Null dates are skipped, so the starter
        /// keeps whatever it already held for them.
        /// </summary>
        private void e1StammdatenFuellen(cNETStarter netStarter)
        {
            netStarter.SteuernummerE1 = Steuernummer;
            netStarter.FamiliennameE1 = Familienname;
            netStarter.VornameE1 = Vorname;
            netStarter.TitelE1 = Titel;
            netStarter.SozialversicherugsnummerE1 = Sozialversicherungsnummer;
            if (Geburtsdatum != null)
            {
                netStarter.GeburtsdatumE1 = cHelper.VarToDate(Geburtsdatum).ToShortDateString();
            }
            netStarter.AbweichendeWohnadresseE1 = E1WohnadresseVerwenden;
            // Only the flag decides the source; when it is true, empty Wohnadresse fields are sent
            // exactly as they are.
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
                netStarter.StrasseE1 = mandant.Strasse;
                netStarter.HausnummerE1 = mandant.Hausnummer;
                netStarter.StiegeE1 = mandant.Stiege;
                netStarter.TuernummerE1 = mandant.Tuernummer;
                netStarter.LandE1 = mandant.Land;
                netStarter.OrtE1 = mandant.Ort;
                netStarter.PLZE1 = mandant.PLZ;
                netStarter.TelefonnummerE1 = mandant.Telefon;
            }

            // Geschlecht goes out in this object's encoding, which is the inverse of the stored
            // one, as set up in Laden.
            netStarter.GeschlechtE1 = Geschlecht;
            netStarter.FamilienstandE1 = Personenstand;
            if (mandant.SteuerStammdaten.VerwitwetSeit != null)
            {
                netStarter.GeschiedenSeitE1 = cHelper.VarToDate(PersonenstandSeit).ToShortDateString();
            }
            netStarter.PartnerFamiliennameE1 = PartnerFamilienname;
            netStarter.PartnerVornameE1 = PartnerVorname;
            netStarter.PartnerTitelE1 = PartnerTitel;
            netStarter.PartnerSozialversicherungsnummerE1 = PartnerSozialversicherungsnummer;
            if (PartnerGeburtsdatum != null)
            {
                netStarter.PartnerGeburtsdatumE1 = cHelper.VarToDate(PartnerGeburtsdatum).ToShortDateString();
            }
        }
    }
}
