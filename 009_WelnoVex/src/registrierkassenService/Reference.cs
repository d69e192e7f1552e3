#pragma warning disable 1591

namespace WelnoVex.registrierkassenService {
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="rkdbBinding", Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class rkdbService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public rkdbService() {
            this.Url = global::WelnoVex.Properties.Settings.Default.WelnoVex_registrierkassenService_rkdbService;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("rkdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("rkdbResponse", Namespace="https://finanzonline.bmf.gv.at/rkdb")]
        public rkdbResponse rkdb([System.Xml.Serialization.XmlElementAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")] rkdbRequest rkdbRequest) {
            object[] results = this.Invoke("rkdb", new object[] {
                        rkdbRequest});
            return ((rkdbResponse)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class rkdbRequest {
        public string tid { get; set; }
        public string benid { get; set; }
        public string id { get; set; }
        public art_uebermittlung art_uebermittlung { get; set; }
        public rkdb rkdb { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public enum art_uebermittlung {
        T,
        P,
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public enum art_se {
        SIGNATURKARTE,
        HSM,
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class rkdb {
        public string fastnr { get; set; }
        public string paket_nr { get; set; }
        public System.DateTime ts_erstellung { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("registrierung_kasse", typeof(registrierung_kasse))]
        [System.Xml.Serialization.XmlElementAttribute("registrierung_se", typeof(registrierung_se))]
        [System.Xml.Serialization.XmlElementAttribute("ausfall_kasse", typeof(ausfall_kasse))]
        [System.Xml.Serialization.XmlElementAttribute("ausfall_se", typeof(ausfall_se))]
        [System.Xml.Serialization.XmlElementAttribute("wiederinbetriebnahme_kasse", typeof(wiederinbetriebnahme_kasse))]
        [System.Xml.Serialization.XmlElementAttribute("wiederinbetriebnahme_se", typeof(wiederinbetriebnahme_se))]
        [System.Xml.Serialization.XmlElementAttribute("belegpruefung", typeof(belegpruefung))]
        public object[] Items { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class registrierung_kasse {
        public string satznr { get; set; }
        public string kundeninfo { get; set; }
        public string kassenidentifikationsnummer { get; set; }
        public string benutzerschluessel { get; set; }
        public string anmerkung { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class registrierung_se {
        public string satznr { get; set; }
        public string kundeninfo { get; set; }
        public art_se art_se { get; set; }
        public string vda_id { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("zertifikatsseriennummer", typeof(zertifikatsseriennummer))]
        public object Item { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class zertifikatsseriennummer {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool hex { get; set; }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool hexSpecified { get; set; }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class ausfall {
        public System.DateTime beginn_ausfall { get; set; }
        public int begruendung { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class ausserbetriebnahme {
        public int begruendung { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class ausfall_kasse {
        public string satznr { get; set; }
        public string kundeninfo { get; set; }
        public string kassenidentifikationsnummer { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ausfall", typeof(ausfall))]
        [System.Xml.Serialization.XmlElementAttribute("ausserbetriebnahme", typeof(ausserbetriebnahme))]
        public object Item { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class ausfall_se {
        public string satznr { get; set; }
        public string kundeninfo { get; set; }
        public zertifikatsseriennummer zertifikatsseriennummer { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ausfall", typeof(ausfall))]
        [System.Xml.Serialization.XmlElementAttribute("ausserbetriebnahme", typeof(ausserbetriebnahme))]
        public object Item { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class wiederinbetriebnahme_kasse {
        public string satznr { get; set; }
        public string kundeninfo { get; set; }
        public string kassenidentifikationsnummer { get; set; }
        public System.DateTime ende_ausfall { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class wiederinbetriebnahme_se {
        public string satznr { get; set; }
        public string kundeninfo { get; set; }
        public zertifikatsseriennummer zertifikatsseriennummer { get; set; }
        public System.DateTime ende_ausfall { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class belegpruefung {
        public string satznr { get; set; }
        public string kundeninfo { get; set; }
        public string beleg { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class rkdbResponse {
        [System.Xml.Serialization.XmlElementAttribute("result")]
        public result[] result { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class result {
        public string satznr { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("rkdbMessage")]
        public rkdbMessage[] rkdbMessage { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("verificationResultList")]
        public verificationResult[] verificationResultList { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class rkdbMessage {
        public string rc { get; set; }
        public string msg { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public partial class verificationResult {
        public verificationState verificationState { get; set; }
        public string verificationResultDetailedMessage { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/rkdb")]
    public enum verificationState {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("0")]
        Item0,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,
    }
}

#pragma warning restore 1591
