/*
 * Collects the data for a K1 tax form and turns it into a filled form object for PDF output or for
 * display. Laden fills the company fields from the current mandant and reads the yes/no options
 * from per-mandant settings. The user can then edit the values, and Speichern writes the options
 * and some master data back. KennziffernErmitteln replaces the list of code values. k1Fuellen maps
 * all fields and code values into a clsTypeK1, which K1_PDF and SteuererklaerungAnzeigen both use.
 * WJBis must be set before Laden, because Bilanzstichtag is copied from it, and k1Fuellen needs
 * that date to be present.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Text;

using System.Threading.Tasks;

using RalvaFen;
using System.Runtime.InteropServices;
using ZalsaNix;
using PribeRel.Settings;

namespace PribeRel.Steuererklaerungen
{
    /// <summary>
    /// Keeps its state in public properties, which the Browsable, DisplayName and Category
    /// attributes group for a property editor, plus the private settings, mandant and user fields
    /// set up in the constructor.
    /// </summary>
    public sealed class cK1
    {
        // Settings
        const string K1_Mischbetrieb = "K1_Mischbetrieb";
        /// <summary>
        /// Together with the key above, these are the setting names that initSettings registers and
        /// that Laden and Speichern read and write; the boolean options are stored as the integers
        /// 0 and 1.
        /// </summary>
        const string K1_AbschlussGenehmigt = "K1_AbschlussGenehmigt";
        const string K1_Umgruendung = "K1_Umgruendung";
        const string K1_OptionZugunstenSteuerwirksamkeit = "K1_OptionZugunstenSteuerwirksamkeit";
        const string K1_OptionBehandlungPar7 = "K1_OptionBehandlungPar7";
        const string K1_LiqZeitraumVon = "K1_LiqZeitraumVon";
        const string K1_LiqZeitraumBis = "K1_LiqZeitraumBis";

        /// <summary>
        /// Not shown in the editor; Laden copies WJBis into Bilanzstichtag, so WJBis must be
        /// assigned before Laden is called.
        /// </summary>
        [Browsable(false)]
        public DateTime WJVon { get; set; }
        [Browsable(false)]
        public DateTime WJBis { get; set; }

        /// <summary>
        /// Loaded from the int SteuerStammdaten.UnternehmensartK1 by a cast, and written back the
        /// same way in Speichern; k1Fuellen turns it into three separate form flags.
        /// </summary>
        [DisplayName("Unternehmen ist")]
        [Category("Unternehmensdaten")]
        public cMandant.enUnternehmenK1 UnternehmenIst { get; set; }
        [Category("Unternehmensdaten")]
        public string Steuernummer { get; set; }
        [DisplayName("Bezeichnung der Gesellschaft")]
        [Category("Unternehmensdaten")]
        public string BezeichnungGesellschaft { get; set; }
        [DisplayName("Sitz der Gesellschaft")]
        [Category("Unternehmensdaten")]
        public string SitzderGesellschaft { get; set; }
        /// <summary>
        /// k1Fuellen joins Staat, PLZ and Anschrift as "Staat-PLZ Anschrift", so Staat "AT", PLZ
        /// "1010" and Anschrift "Main St 1" give "AT-1010 Main St 1".
        /// </summary>
        [Category("Anschrift und Telefonnummer der Geschäftsleitung")]
        public string Staat { get; set; }
        [Category("Anschrift und Telefonnummer der Geschäftsleitung")]
        public string PLZ { get; set; }
        [Category("Anschrift und Telefonnummer der Geschäftsleitung")]
        public string Anschrift { get; set; }
        [Category("Anschrift und Telefonnummer der Geschäftsleitung")]
        public string Telefonnummer { get; set; }

        [Category("K1")]
        public string Branchenkennzahl { get; set; }
        /// <summary>
        /// This and the next four booleans are persisted through settings as 0 or 1; Laden treats
        /// any nonzero stored value as true.
        /// </summary>
        [Category("K1")]
        public bool Mischbetrieb { get; set; }
        /// <summary>
        /// Printed as a pair of JA/NEIN boxes, exactly one of which k1Fuellen sets.
        /// </summary>
        [DisplayName("Der Abschluss ist von den zuständigen Organen genehmigt")]
        [Category("K1")]
        public bool AbschlussGenehmigt { get; set; }
        [DisplayName("Im Veranlagungszeitraum erfolgte eine Umgründung")]
        [Category("K1")]
        public bool Umgruendung { get; set; }
        [DisplayName("Option zugunsten der Steuerwirksamkeit (§ 10 Abs. 3")]
        [Category("K1")]
        public bool OptionSteuerwirksamkeitPar10 { get; set; }
        [DisplayName("Option zur Behandlung als § 7 Abs. 3")]
        [Category("K1")]
        public bool OptionBehandlungPar7 { get; set; }
        /// <summary>
        /// k1Fuellen reads .Value here, so a null date throws InvalidOperationException during
        /// mapping.
        /// </summary>
        [Category("K1")]
        public Nullable<DateTime> Bilanzstichtag { get; set; }
        /// <summary>
        /// A value of 0 leaves the form's period field untouched in k1Fuellen.
        /// </summary>
        [DisplayName("Dauer des Einkünfteermittlungszeitraumes")]
        [Category("K1")]
        public int EinkuenfteErmittlungszeitraum { get; set; }
        /// <summary>
        /// When null, k1Fuellen prints the current date as the issue date.
        /// </summary>
        [Category("K1")]
        public Nullable<DateTime> Ausstellungsdatum { get; set; }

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
        /// The code values read by findeKennzifferWert; KennziffernErmitteln and its async form
        /// replace the whole list rather than adding to it.
        /// </summary>
        [Browsable(false)]
        public BindingList<cSteuererklaerungKennziffer> Kennziffern { get; set; }

        /// <summary>
        /// Created by initSettings with the mandant's connection and the current user number; Laden
        /// must call LoadFromDB on it before the Get calls return stored values.
        /// </summary>
        private cMandantSettings settings;
        private cMandant mandant;
        private int systembenutzerNr;

        /// <summary>
        /// mandant and systembenutzerNr must be assigned before initSettings, which reads both.
        /// </summary>
        public cK1(cMandant aktuellerMandant, int systembenutzer)
        {
            mandant = aktuellerMandant;
            systembenutzerNr = systembenutzer;

            Kennziffern = new BindingList<cSteuererklaerungKennziffer>();
            // Hooks the initial list so that rows added through the binding list get a new
            // cSteuererklaerungKennziffer.
            Kennziffern.AddingNew += kennziffern_AddingNew;

            initSettings();
        }

        /// <summary>
        /// Supplies the object for BindingList.AddNew, for example when a bound grid adds a row;
        /// the new entry starts with a null Kennziffer and a Wert of 0.
        /// </summary>
        private void kennziffern_AddingNew(object sender, AddingNewEventArgs e)
        {
            cSteuererklaerungKennziffer kennziffer = new cSteuererklaerungKennziffer();
            e.NewObject = kennziffer;
        }

        /// <summary>
        /// Registers each setting with its default value under section "frmSteuererklaerungen".
        /// Reads and writes in Laden and Speichern go through these registered names.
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

            // Five integer flags default to 0, so an option with no stored value loads as false.
            settings.AddSetting_Int(K1_Mischbetrieb, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(K1_AbschlussGenehmigt, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(K1_Umgruendung, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(K1_OptionZugunstenSteuerwirksamkeit, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Int(K1_OptionBehandlungPar7, 0, cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);

            // The two date settings are registered with DateTime.FromOADate(0) as their default.
            settings.AddSetting_Date(K1_LiqZeitraumVon, DateTime.FromOADate(0), cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
            settings.AddSetting_Date(K1_LiqZeitraumBis, DateTime.FromOADate(0), cMandantSettings.enGueltigkeit.SettingGueltigkeit_Benutzer_alle_UND_Mandant);
        }

        /// <summary>
        /// Writes the preview to a new file in the temp folder, named with a GUID so that repeated
        /// calls do not collide. Returns the file path on success. Returns an empty string when
        /// PDF_VorschauK1 reports false or anything in the try block throws, so callers must check
        /// for empty. The file is not deleted here.
        /// </summary>
        public string K1_PDF(string formularverzeichnis, int jahr)
        {
            string pdfDatei = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".pdf");
            clsTaxforms inst = new clsTaxforms();

            try
            {
                // Mapping happens inside the try, so a missing Bilanzstichtag also ends in an
                // empty return value.
                clsTypeK1 k1Klasse = k1Fuellen();
                // The ref argument matches the signature of set_UebergabeK1Class; k1Klasse is a
                // local, so a reassignment by the callee does not affect this object.
                inst.set_UebergabeK1Class(ref k1Klasse);

                if (inst.PDF_VorschauK1(jahr, formularverzeichnis, pdfDatei))
                {
                    return pdfDatei;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }

        }

        /// <summary>
        /// Builds a new clsTypeK1 from the tax office of the mandant, the current property values
        /// and the Kennziffern list. It is called again for each PDF or display, so edits made
        /// between calls are picked up.
        /// </summary>
        private clsTypeK1 k1Fuellen()
        {
            clsTypeK1 k1Klasse = new clsTypeK1();

            // Finanzamt
            k1Klasse.Finanzamt_1 = mandant.FinanzamtObjekt.Finanzamt;
            k1Klasse.Finanzamt_2 = mandant.FinanzamtObjekt.Strasse;
            // Combines postcode and town into one line, for example "1010" and "Wien" give "1010
            // Wien".
            k1Klasse.Finanzamt_3 = mandant.FinanzamtObjekt.Plz + " " + mandant.FinanzamtObjekt.Ort;
            // The two tax office checkboxes are always opposite, driven by the single
            // FamtGrossbetrieb flag.
            k1Klasse.FinanzamtOE = !mandant.FinanzamtObjekt.FamtGrossbetrieb;
            k1Klasse.FinanzamtGB = mandant.FinanzamtObjekt.FamtGrossbetrieb;

            // 2 Unternehmensdaten

            k1Klasse.Steuernummer = Steuernummer;
            k1Klasse.BezeichnungGesellschaft = BezeichnungGesellschaft;
            k1Klasse.SitzGesellschaft = SitzderGesellschaft;

            k1Klasse.AnschriftGeschaeftsleitung_1 = Staat + "-" + PLZ + " " + Anschrift;
            k1Klasse.AnschriftGeschaeftsleitung_2 = Telefonnummer;

            k1Klasse.Branchenkennzahl = Branchenkennzahl;
            k1Klasse.Mischbetrieb = Mischbetrieb;

            if (AbschlussGenehmigt)
            {
                k1Klasse.AbschlussGenehmigt_JA = true;
                k1Klasse.AbschlussGenehmigt_NEIN = false;
            }
            else
            {
                k1Klasse.AbschlussGenehmigt_JA = false;
                k1Klasse.AbschlussGenehmigt_NEIN = true;
            }

            // Each handled case sets all three role flags explicitly. A value outside these four
            // cases sets none of them and leaves the clsTypeK1 defaults.
            switch (UnternehmenIst)
            {
                case cMandant.enUnternehmenK1.Gruppentraeger:
                    k1Klasse.Gruppentraeger = true;
                    k1Klasse.Gruppenmitglied = false;
                    k1Klasse.Mitbeteiligter_Beteiligungsgemeinschaft = false;
                    break;

                case cMandant.enUnternehmenK1.Gruppenmitglied:
                    k1Klasse.Gruppenmitglied = true;
                    k1Klasse.Gruppentraeger = false;
                    k1Klasse.Mitbeteiligter_Beteiligungsgemeinschaft = false;
                    break;

                case cMandant.enUnternehmenK1.Mitbeteiligter:
                    k1Klasse.Mitbeteiligter_Beteiligungsgemeinschaft = true;
                    k1Klasse.Gruppentraeger = false;
                    k1Klasse.Gruppenmitglied = false;
                    break;

                case cMandant.enUnternehmenK1.KeinAuswahl:
                    k1Klasse.Mitbeteiligter_Beteiligungsgemeinschaft = false;
                    k1Klasse.Gruppentraeger = false;
                    k1Klasse.Gruppenmitglied = false;
                    break;
            }

            k1Klasse.UMGRUENDUNG = Umgruendung;
            k1Klasse.Steuerwirksamkeit = OptionSteuerwirksamkeitPar10;
            k1Klasse.BehandlungPar7Abs3 = OptionBehandlungPar7;
            // ToShortDateString formats with the current culture, so the printed date follows the
            // machine's regional settings.
            k1Klasse.Bilanzstichtag = Bilanzstichtag.Value.ToShortDateString();
            // Zero is treated as "not entered" and leaves the field on the form empty.
            if (EinkuenfteErmittlungszeitraum != 0)
            {
                k1Klasse.EinkuenfteErmittlungszeitraum = cHelper.VarToString(EinkuenfteErmittlungszeitraum);
            }

            // Wert


            k1Klasse.KZ_9341 = findeKennzifferWert("9341");
            // Each code is looked up separately. A code missing from Kennziffern is printed as 0,
            // so a missing code and a real zero look the same on the form.
            k1Klasse.KZ_9342 = findeKennzifferWert("9342");
            k1Klasse.KZ_9310 = findeKennzifferWert("9310");
            k1Klasse.KZ_9320 = findeKennzifferWert("9320");
            k1Klasse.KZ_9330 = findeKennzifferWert("9330");
            k1Klasse.KZ_9340 = findeKennzifferWert("9340");
            k1Klasse.KZ_9350 = findeKennzifferWert("9350");
            k1Klasse.KZ_9360 = findeKennzifferWert("9360");
            k1Klasse.KZ_9363 = findeKennzifferWert("9363");
            k1Klasse.KZ_9370 = findeKennzifferWert("9370");
            k1Klasse.KZ_9040 = findeKennzifferWert("9040");
            k1Klasse.KZ_9060 = findeKennzifferWert("9060");
            k1Klasse.KZ_9070 = findeKennzifferWert("9070");
            k1Klasse.KZ_9080 = findeKennzifferWert("9080");
            k1Klasse.KZ_9090 = findeKennzifferWert("9090");
            k1Klasse.KZ_9100 = findeKennzifferWert("9100");
            k1Klasse.KZ_9110 = findeKennzifferWert("9110");
            k1Klasse.KZ_9120 = findeKennzifferWert("9120");
            k1Klasse.KZ_9130 = findeKennzifferWert("9130");
            k1Klasse.KZ_9134 = findeKennzifferWert("9134");
            k1Klasse.KZ_9135 = findeKennzifferWert("9135");
            k1Klasse.KZ_9140 = findeKennzifferWert("9140");
            k1Klasse.KZ_9142 = findeKennzifferWert("9142");
            k1Klasse.KZ_9150 = findeKennzifferWert("9150");
            k1Klasse.KZ_9160 = findeKennzifferWert("9160");
            k1Klasse.KZ_9170 = findeKennzifferWert("9170");
            k1Klasse.KZ_9180 = findeKennzifferWert("9180");
            k1Klasse.KZ_9190 = findeKennzifferWert("9190");
            k1Klasse.KZ_9200 = findeKennzifferWert("9200");
            k1Klasse.KZ_9210 = findeKennzifferWert("9210");
            k1Klasse.KZ_9220 = findeKennzifferWert("9220");
            k1Klasse.KZ_9258 = findeKennzifferWert("9258");
            k1Klasse.KZ_9248 = findeKennzifferWert("9248");
            k1Klasse.KZ_9243 = findeKennzifferWert("9243");
            k1Klasse.KZ_9244 = findeKennzifferWert("9244");
            k1Klasse.KZ_9245 = findeKennzifferWert("9245");
            k1Klasse.KZ_9246 = findeKennzifferWert("9246");
            k1Klasse.KZ_9261 = findeKennzifferWert("9261");
            k1Klasse.KZ_9262 = findeKennzifferWert("9262");
            k1Klasse.KZ_9263 = findeKennzifferWert("9263");
            k1Klasse.KZ_9264 = findeKennzifferWert("9264");
            k1Klasse.KZ_9265 = findeKennzifferWert("9265");
            k1Klasse.KZ_9266 = findeKennzifferWert("9266");
            k1Klasse.KZ_9230 = findeKennzifferWert("9230");
            k1Klasse.KZ_9236 = findeKennzifferWert("9236");
            k1Klasse.KZ_9238 = findeKennzifferWert("9238");
            k1Klasse.KZ_9240 = findeKennzifferWert("9240");
            k1Klasse.KZ_9250 = findeKennzifferWert("9250");
            k1Klasse.KZ_9268 = findeKennzifferWert("9268");
            k1Klasse.KZ_9269 = findeKennzifferWert("9269");
            k1Klasse.KZ_9273 = findeKennzifferWert("9273");
            k1Klasse.KZ_9260 = findeKennzifferWert("9260");
            k1Klasse.KZ_9270 = findeKennzifferWert("9270");
            k1Klasse.KZ_9280 = findeKennzifferWert("9280");
            k1Klasse.KZ_9317 = findeKennzifferWert("9317");
            k1Klasse.KZ_9322 = findeKennzifferWert("9322");
            k1Klasse.KZ_9325 = findeKennzifferWert("9325");
            k1Klasse.KZ_9282 = findeKennzifferWert("9282");
            k1Klasse.KZ_9284 = findeKennzifferWert("9284");
            k1Klasse.KZ_9274 = findeKennzifferWert("9274");
            k1Klasse.KZ_9286 = findeKennzifferWert("9286");
            k1Klasse.KZ_9292 = findeKennzifferWert("9292");
            k1Klasse.KZ_9293 = findeKennzifferWert("9293");
            k1Klasse.KZ_9294 = findeKennzifferWert("9294");
            k1Klasse.KZ_9257 = findeKennzifferWert("9257");
            k1Klasse.KZ_9295 = findeKennzifferWert("9295");
            k1Klasse.KZ_9318 = findeKennzifferWert("9318");
            k1Klasse.KZ_9333 = findeKennzifferWert("9333");
            k1Klasse.KZ_9334 = findeKennzifferWert("9334");
            k1Klasse.KZ_9296 = findeKennzifferWert("9296");
            k1Klasse.KZ_9297 = findeKennzifferWert("9297");
            k1Klasse.KZ_9298 = findeKennzifferWert("9298");
            k1Klasse.KZ_9313 = findeKennzifferWert("9313");
            k1Klasse.KZ_9314 = findeKennzifferWert("9314");
            k1Klasse.KZ_9302 = findeKennzifferWert("9302");
            k1Klasse.KZ_9303 = findeKennzifferWert("9303");
            k1Klasse.KZ_9247 = findeKennzifferWert("9247");
            k1Klasse.KZ_9304 = findeKennzifferWert("9304");
            k1Klasse.KZ_9306 = findeKennzifferWert("9306");

            // Falls back to the current date at mapping time, which differs between calls on
            // different days.
            if (Ausstellungsdatum.HasValue)
            {
                k1Klasse.Datum_K1 = Ausstellungsdatum.Value.ToShortDateString();
            }
            else
            {
                k1Klasse.Datum_K1 = DateTime.Now.ToShortDateString();
            }

            k1Klasse.Steuerliche_Vertretung_1 = SteuerlicheVertretung1;
            k1Klasse.Steuerliche_Vertretung_2 = SteuerlicheVertretung2;
            k1Klasse.Steuerliche_Vertretung_3 = SteuerlicheVertretung3;

            return k1Klasse;
        }

        /// <summary>
        /// Searches a copy of Kennziffern for the first entry whose Kennziffer equals kz exactly
        /// (ordinal, case-sensitive), so with duplicates the earliest wins. For example, "9040"
        /// with Wert 1250.5 returns 1250.5, and an absent "9040" returns 0. Equals is called on
        /// each entry's Kennziffer, so entries checked before a match need a non-null code.
        /// </summary>
        private double findeKennzifferWert(string kz)
        {
            double ergebnis = 0;
            var kennziffer = Kennziffern.ToList().Find(x => x.Kennziffer.Equals(kz));

            if (kennziffer != null)
            {
                ergebnis = kennziffer.Wert;
            }

            return ergebnis;
        }

        /// <summary>
        /// Overwrites the editable fields from the mandant master data and the stored settings.
        /// Fields the user edited earlier are replaced. Kennziffern, Ausstellungsdatum and the tax
        /// representative fields are not touched.
        /// </summary>
        public void Laden()
        {
            UnternehmenIst = (cMandant.enUnternehmenK1)mandant.SteuerStammdaten.UnternehmensartK1;
            Steuernummer = mandant.SteuernummerKomplettOhneSonderzeichen();
            BezeichnungGesellschaft = mandant.Firmenname;
            // The same AnschriftKomplett result fills both the company seat and the management
            // address.
            SitzderGesellschaft = mandant.AnschriftKomplett();

            Staat = mandant.Land;
            PLZ = mandant.PLZ;
            Anschrift = mandant.AnschriftKomplett();
            Telefonnummer = mandant.Telefon;
            Branchenkennzahl = cHelper.VarToString(mandant.SteuerStammdaten.BKZK1);

            // Takes the fiscal year end as the balance sheet date, which is why WJBis has to be
            // set first.
            Bilanzstichtag = WJBis;

            // Must run before the Get calls below so that stored values replace the registered
            // defaults.
            settings.LoadFromDB();
            Mischbetrieb = settings.GetSetting_Int(K1_Mischbetrieb) != 0;
            AbschlussGenehmigt = settings.GetSetting_Int(K1_AbschlussGenehmigt) != 0;
            Umgruendung = settings.GetSetting_Int(K1_Umgruendung) != 0;
            OptionSteuerwirksamkeitPar10 = settings.GetSetting_Int(K1_OptionZugunstenSteuerwirksamkeit) != 0;
            OptionBehandlungPar7 = settings.GetSetting_Int(K1_OptionBehandlungPar7) != 0;
        }

        /// <summary>
        /// Writes back only the company role, the industry code and the five flags. Other fields
        /// such as Steuernummer or the address stay unchanged in the mandant. Only SaveToDB
        /// persists the settings; the SteuerStammdaten changes are made on the in-memory mandant
        /// object.
        /// </summary>
        public void Speichern()
        {
            mandant.SteuerStammdaten.UnternehmensartK1 = (int)UnternehmenIst;
            mandant.SteuerStammdaten.BKZK1 = Branchenkennzahl;

            settings.ChangeSetting_Int(K1_Mischbetrieb, Mischbetrieb ? 1 : 0);
            settings.ChangeSetting_Int(K1_AbschlussGenehmigt, AbschlussGenehmigt ? 1 : 0);
            settings.ChangeSetting_Int(K1_Umgruendung, Umgruendung ? 1 : 0);
            settings.ChangeSetting_Int(K1_OptionZugunstenSteuerwirksamkeit, OptionSteuerwirksamkeitPar10 ? 1 : 0);
            settings.ChangeSetting_Int(K1_OptionBehandlungPar7, OptionBehandlungPar7 ? 1 : 0);

            settings.SaveToDB();
        }

        /// <summary>
        /// Runs the same query as KennziffernErmitteln on a thread-pool thread, so the assignment
        /// to Kennziffern happens off the caller's thread. The list returned by the lambda is
        /// discarded; callers read Kennziffern after awaiting.
        /// </summary>
        public async Task KennziffernErmittelnAsync(string connectionstring, cConnection.enProvider provider, DateTime von, DateTime bis, bool steuerlicheMehrWenigerRechnung)
        {
            await Task.Run(() =>
            {
                return Kennziffern = cSteuererklaerungShared.KennziffernErmitteln(connectionstring, provider, von, bis, steuerlicheMehrWenigerRechnung, "GKZ_K1", mandant.Nr, true);
            });
        }

        /// <summary>
        /// Replaces Kennziffern with the result for the given period, using "GKZ_K1" and the
        /// mandant number. The previous list and its entries are dropped.
        /// </summary>
        public void KennziffernErmitteln(string connectionstring, cConnection.enProvider provider, DateTime von, DateTime bis, bool steuerlicheMehrWenigerRechnung)
        {
            Kennziffern = cSteuererklaerungShared.KennziffernErmitteln(connectionstring, provider, von, bis, steuerlicheMehrWenigerRechnung, "GKZ_K1", mandant.Nr, true);
        }

        /// <summary>
        /// Lists the code definitions for a Kapitalgesellschaft from ErmittleKennzahlenAusXML, one
        /// semicolon-separated line each, independent of the current Kennziffern values.
        /// </summary>
        public List<string> KennziffernAuflistung()
        {
            List<string> ausgabe = new List<string>();
            string trennzeichen = ";";

            cSteuererklaerungKennzahlen erstKlasse = new cSteuererklaerungKennzahlen();
            erstKlasse.Unternehmensform = cMandant.enUnternehmensform.Kapitalgesellschaft;
            var kennzahlen = erstKlasse.ErmittleKennzahlenAusXML();

            foreach (cSteuerKennzahl kennzahl in kennzahlen)
            {
                StringBuilder zeile = new StringBuilder();
                zeile.Append(kennzahl.Kennzahl);
                zeile.Append(trennzeichen);
                zeile.Append(kennzahl.Beschreibung);

                // The third column is only added when EKR has text, so lines have two or three
                // fields. For example, Kennzahl "9040", Beschreibung "Umsatz" and an empty EKR
                // give "9040;Umsatz".
                if (!string.IsNullOrEmpty(kennzahl.EKR))
                {
                    zeile.Append(trennzeichen);
                    zeile.Append(kennzahl.EKR);
                }

                ausgabe.Add(zeile.ToString());
            }

            return ausgabe;
        }

        /// <summary>
        /// Sets up a cNETStarter with the paths, files and identifiers passed in, hands it the
        /// mapped form and the master data, then shows the declaration for the given year. Unlike
        /// K1_PDF there is no catch here, so mapping errors reach the caller.
        /// </summary>
        public void SteuererklaerungAnzeigen(int jahr, string steuerGUID,
                                             string programmPfad,
                                             string datenPfad,
                                             string hilfeDatei,
                                             string finanzonlinePfad,
                                             string finanzaemterDatei,

                                             string basisPDF,
                                             string steuernummerUebermittler,
                                             string programmTitel,
                                             string finanzamtNummer)
        {
            cNETStarter netClassStarter = new cNETStarter();
            // The mandant matchcode goes through MandantMatchcodePruefen before it is handed over.
            netClassStarter.MatchcodeMandant = cSteuererklaerungShared.MandantMatchcodePruefen(mandant);

            netClassStarter.AppTitle = programmTitel;
            netClassStarter.BasisPDF = basisPDF;
            netClassStarter.Datenpfad = datenPfad;
            netClassStarter.FinanzaemterDatei = finanzaemterDatei;
            netClassStarter.Finanzamtnummer = finanzamtNummer;
            netClassStarter.Finanzonlinepfad = finanzonlinePfad;
            netClassStarter.HelpFile = hilfeDatei;
            netClassStarter.ProgrammPfad = programmPfad;
            netClassStarter.SteuerGUID = steuerGUID;
            netClassStarter.SteuernummerUebermittler = steuernummerUebermittler;

            // Both the form object and the master data must be on the starter before
            // SteuererklaerungK1Anzeigen runs.
            netClassStarter.cK1 = k1Fuellen();
            k1StammdatenFuellen(netClassStarter);
            netClassStarter.SteuererklaerungK1Anzeigen(jahr);
        }

        /// <summary>
        /// Copies the company fields to the starter's separate K1 properties. Staat is passed
        /// through cHelper.VarToString, then "at" in any case becomes "A"; any other value passes
        /// through unchanged.
        /// </summary>
        private void k1StammdatenFuellen(cNETStarter netStarter)
        {
            netStarter.SteuernummerK1 = Steuernummer;
            netStarter.BezeichnungGesellschaftK1 = BezeichnungGesellschaft;
            netStarter.SitzGesellschaftK1 = SitzderGesellschaft;

            string land = cHelper.VarToString(Staat);

            if (land.ToLower().Equals("at"))
            {
                land = "A";
            }

            netStarter.StaatK1 = land;
            netStarter.AnschriftK1 = Anschrift;
            netStarter.TelefonnummerK1 = Telefonnummer;
        }
    }

    /// <summary>
    /// One tax code with its amount. Only Kennziffer and Wert are read in this file; Ermittelt,
    /// Sollbetrag and Habenbetrag are carried along for other users of the list.
    /// </summary>
    public sealed class cSteuererklaerungKennziffer
    {
        public string Kennziffer { get; set; }
        public double Wert { get; set; }

        public bool Ermittelt { get; set; }
        public double Sollbetrag { get; set; }
        public double Habenbetrag { get; set; }
    }
}
