/*
 * Collects the inputs for a WA1 tax form for one Mandant, stores part of them as Mandant settings
 * and renders the filled form to a temporary PDF. The constructor binds a settings object to the
 * Mandant's connection and registers five keys. Laden reads those keys into the properties, and
 * Speichern writes the properties back. WA1_PDF merges the properties with the Mandant's tax
 * office, tax number, address and taxation mode in wa1Fuellen, then passes the result to the
 * tax-form library. Only the five registered values are stored by this class; the other properties
 * live only in the object.
 */
using System;
using System.ComponentModel;

namespace PribeRel.Steuererklaerungen
{
    public sealed class cWA1
    {
        /// <summary>
        /// Created once by initSettings and shared by Laden and Speichern, so both work on the same
        /// registered keys.
        /// </summary>
        Settings.cMandantSettings settings;

        cMandant mandant;
        private int systembenutzerNr;

        /// <summary>
        /// Setting keys. initSettings, Laden and Speichern must use the same constant for each
        /// value, or a read or write hits a different key.
        /// </summary>
        private const string WA1_ArtUnternehmen = "WA1_ArtUnternehmen";
        private const string WA1_WerbeeinschaltungenDruckwerke = "WA1_WerbeeinschaltungenDruckwerke";
        private const string WA1_WerbeeinschaltungenHoerfunk = "WA1_WerbeeinschaltungenHoerfunk";
        private const string WA1_VerbreitungWerbebotschaften = "WA1_VerbreitungWerbebotschaften";
        private const string WA1_BereitsEntrichtet = "WA1_BereitsEntrichtet";


        /// <summary>
        /// Category and DisplayName let a PropertyGrid group these properties under "WA1" and show
        /// the German captions.
        /// </summary>
        [Category("WA1")]
        [DisplayName("Art des Unternehmens")]
        public string ArtUnternehmen { get; set; }

        [Category("WA1")]
        [DisplayName("Entgelte für die Veröffentlichung von Werbeeinschaltungen in Druckwerken")]
        public double WerbeeinschaltungDruckwerke { get; set; }

        [Category("WA1")]
        [DisplayName("Entgelte für die Veröffentlichung von Werbeeinschaltungen in Hörfunk und Fernsehen")]
        public double WerbeeinschaltungHoerfunk { get; set; }

        [Category("WA1")]
        [DisplayName("Entgelte für die Duldung der Benutzung von Werbeflächen")]
        public double VerbreitungWerbebotschaften { get; set; }

        [Category("WA1")]
        [DisplayName("Bereits entrichtet")]
        public double Entrichtet { get; set; }

        [Category("WA1")]
        [DisplayName("Steuerliche Vertretung 1")]
        public string SteuerlicheVertretung1 { get; set; }


        [Category("WA1")]
        [DisplayName("Steuerliche Vertretung 2")]
        public string SteuerlicheVertretung2 { get; set; }


        [Category("WA1")]
        [DisplayName("Steuerliche Vertretung 3")]
        public string SteuerlicheVertretung3 { get; set; }


        [Category("WA1")]
        public DateTime? Ausstellungsdatum { get; set; }




        /// <summary>
        /// Mandant and user number are stored before initSettings runs, because initSettings reads
        /// both to bind the settings.
        /// </summary>
        public cWA1(cMandant aktuellerMandant, int systembenutzer)
        {
            mandant = aktuellerMandant;
            systembenutzerNr = systembenutzer;
            initSettings();
        }

        private void initSettings()
        {
            settings = new Settings.cMandantSettings();
            settings.MandantConnectionString = mandant.ConnectionString;
            settings.Provider = mandant.Provider;
            settings.Section = "frmSteuererklaerungen";
            settings.MandantNr = mandant.Nr;
            settings.BenutzerNr = systembenutzerNr;
            settings.Version = 1;

            // Registers each key with its default (empty text or 0.0) and the same validity scope.
            // A key has to be registered here before Laden or Speichern uses it.
            settings.AddSetting_Str(WA1_ArtUnternehmen, string.Empty, Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Dbl(WA1_WerbeeinschaltungenDruckwerke, 0.0, Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Dbl(WA1_WerbeeinschaltungenHoerfunk, 0.0, Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Dbl(WA1_VerbreitungWerbebotschaften, 0.0, Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Dbl(WA1_BereitsEntrichtet, 0.0, Settings.cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
        }

        public void Laden()
        {
            // LoadFromDB runs before the Get calls so they read what was loaded.
            settings.LoadFromDB();
            ArtUnternehmen = settings.GetSetting_Str(WA1_ArtUnternehmen);
            WerbeeinschaltungDruckwerke = settings.GetSetting_Dbl(WA1_WerbeeinschaltungenDruckwerke);
            WerbeeinschaltungHoerfunk = settings.GetSetting_Dbl(WA1_WerbeeinschaltungenHoerfunk);
            VerbreitungWerbebotschaften = settings.GetSetting_Dbl(WA1_VerbreitungWerbebotschaften);
            Entrichtet = settings.GetSetting_Dbl(WA1_BereitsEntrichtet);
        }

        public void Speichern()
        {
            // All five values are changed first, and one SaveToDB call then writes them.
            settings.ChangeSetting_Str(WA1_ArtUnternehmen, ArtUnternehmen);
            settings.ChangeSetting_Dbl(WA1_WerbeeinschaltungenDruckwerke, WerbeeinschaltungDruckwerke);
            settings.ChangeSetting_Dbl(WA1_WerbeeinschaltungenHoerfunk, WerbeeinschaltungHoerfunk);
            settings.ChangeSetting_Dbl(WA1_VerbreitungWerbebotschaften, VerbreitungWerbebotschaften);
            settings.ChangeSetting_Dbl(WA1_BereitsEntrichtet, Entrichtet);
            settings.SaveToDB();

        }

        /// <summary>
        /// Builds the form object from the Mandant's master data plus the values entered here.
        /// SteuerlicheVertretung1–3 and Entrichtet are not copied into it.
        /// </summary>
        private ZalsaNix.clsTypeWA1 wa1Fuellen()
        {
            ZalsaNix.clsTypeWA1 wa1 = new ZalsaNix.clsTypeWA1();


            wa1.FAMT1 = mandant.FinanzamtObjekt.Finanzamt;
            wa1.FAMT2 = mandant.FinanzamtObjekt.Strasse;
            // Postcode and town are joined with one space. For example, Plz "1010" and Ort "Wien"
            // give "1010 Wien".
            wa1.FAMT3 = $"{mandant.FinanzamtObjekt.Plz} {mandant.FinanzamtObjekt.Ort}";
            wa1.Steuernummer = mandant.SteuernummerKomplettOhneSonderzeichen();
            wa1.NameSteuerzahler = mandant.Firmenname;
            wa1.Telefonnummer = mandant.Telefon;
            wa1.Telefaxnummer = mandant.Fax;
            wa1.ArtUnternehmen = ArtUnternehmen;
            wa1.OrtUndLeitung = mandant.AnschriftKomplett();
            // Both flags come from one boolean, so exactly one of them is true.
            wa1.Sollversteurer = !mandant.Istversteuerung;
            wa1.Istversteurer = mandant.Istversteuerung;
            wa1.WerbeeinschaltungDruckwerke = WerbeeinschaltungDruckwerke;
            wa1.WerbeeinschaltungHoerfunk = WerbeeinschaltungHoerfunk;
            wa1.VerbreitungWerbebotschaften = VerbreitungWerbebotschaften;


            // Tagesdatum is assigned only when a date was given; otherwise this method leaves it
            // as the new object has it.
            if (Ausstellungsdatum != null)
            {
                wa1.Tagesdatum = Ausstellungsdatum.Value;
            }

            return wa1;
        }




        public string WA1_PDF(string formularverzeichnis, int jahr)
        {

            // A GUID file name in the temp folder keeps parallel calls from writing to the same
            // file. Nothing here deletes the file later.
            string tmp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"{Guid.NewGuid().ToString()}.pdf");


            ZalsaNix.clsTaxforms tf = new ZalsaNix.clsTaxforms();


            ZalsaNix.clsTypeWA1 wa1 = wa1Fuellen();
            tf.set_UebergabeWA1Class(ref wa1);

            // Returns the PDF path on success, or an empty string when the library reports
            // failure, so callers must check for empty before opening the file.
            if (tf.PDF_VorschauWA1(jahr, formularverzeichnis, tmp))
            {
                return tmp;
            }
            else
            {
                return string.Empty;
            }

        }
    }
}
