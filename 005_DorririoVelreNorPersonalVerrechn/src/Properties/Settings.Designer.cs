namespace Dorririo.VelreNor.PersonalVerrechnung.KommSt.Properties {
    
    
    /// <summary>
    /// The maker's data shown on the returns, the FinanzOnline login (participant, user and PIN, stored
    /// encrypted) and whether uploads go to the test system. Hersteller_Name "Steuerliche Vertretung" marks
    /// maker data not yet stored: clsKommSt.Anzeigen then stores the data the host passes.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Steuerliche Vertretung")]
        public string Hersteller_Name {
            get { return ((string)(this["Hersteller_Name"])); }
            set { this["Hersteller_Name"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Hersteller_Zusatz {
            get { return ((string)(this["Hersteller_Zusatz"])); }
            set { this["Hersteller_Zusatz"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Hersteller_Strasse {
            get { return ((string)(this["Hersteller_Strasse"])); }
            set { this["Hersteller_Strasse"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Hersteller_Land {
            get { return ((string)(this["Hersteller_Land"])); }
            set { this["Hersteller_Land"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Hersteller_PLZ {
            get { return ((string)(this["Hersteller_PLZ"])); }
            set { this["Hersteller_PLZ"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Hersteller_Ort {
            get { return ((string)(this["Hersteller_Ort"])); }
            set { this["Hersteller_Ort"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Hersteller_FANr {
            get { return ((string)(this["Hersteller_FANr"])); }
            set { this["Hersteller_FANr"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Hersteller_StNr {
            get { return ((string)(this["Hersteller_StNr"])); }
            set { this["Hersteller_StNr"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Hersteller_Telefon {
            get { return ((string)(this["Hersteller_Telefon"])); }
            set { this["Hersteller_Telefon"] = value; }
        }
        
        /// <summary>Encrypted with Verschlüsseln.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TeilnehmerID {
            get { return ((string)(this["TeilnehmerID"])); }
            set { this["TeilnehmerID"] = value; }
        }
        
        /// <summary>Encrypted with Verschlüsseln.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BenutzerID {
            get { return ((string)(this["BenutzerID"])); }
            set { this["BenutzerID"] = value; }
        }
        
        /// <summary>Encrypted with Verschlüsseln.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PIN {
            get { return ((string)(this["PIN"])); }
            set { this["PIN"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TestÜbermittlung {
            get { return ((bool)(this["TestÜbermittlung"])); }
            set { this["TestÜbermittlung"] = value; }
        }
    }
}
