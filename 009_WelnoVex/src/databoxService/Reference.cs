#pragma warning disable 1591

namespace WelnoVex.databoxService {
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="databoxBinding", Namespace="https://finanzonline.bmf.gv.at/fon/ws/databox")]
    public partial class databoxService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public databoxService() {
            this.Url = global::WelnoVex.Properties.Settings.Default.WelnoVex_databoxService_databoxService;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getDatabox", RequestElementName="getDatabox", RequestNamespace="https://finanzonline.bmf.gv.at/fon/ws/databox", ResponseElementName="getDataboxResponse", ResponseNamespace="https://finanzonline.bmf.gv.at/fon/ws/databox", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("rc")]
        public int getDatabox(string tid, string benid, string id, string erltyp, System.DateTime ts_zust_von, [System.Xml.Serialization.XmlIgnoreAttribute()] bool ts_zust_vonSpecified, System.DateTime ts_zust_bis, [System.Xml.Serialization.XmlIgnoreAttribute()] bool ts_zust_bisSpecified, out string msg, [System.Xml.Serialization.XmlElementAttribute("result")] out databoxListEntry[] result) {
            object[] results = this.Invoke("getDatabox", new object[] {
                        tid,
                        benid,
                        id,
                        erltyp,
                        ts_zust_von,
                        ts_zust_vonSpecified,
                        ts_zust_bis,
                        ts_zust_bisSpecified});
            msg = ((string)(results[1]));
            result = ((databoxListEntry[])(results[2]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getDataboxEntry", RequestElementName="getDataboxEntry", RequestNamespace="https://finanzonline.bmf.gv.at/fon/ws/databox", ResponseElementName="getDataboxEntryResponse", ResponseNamespace="https://finanzonline.bmf.gv.at/fon/ws/databox", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("rc")]
        public int getDataboxEntry(string tid, string benid, string id, string applkey, out string msg, out string result) {
            object[] results = this.Invoke("getDataboxEntry", new object[] {
                        tid,
                        benid,
                        id,
                        applkey});
            msg = ((string)(results[1]));
            result = ((string)(results[2]));
            return ((int)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://finanzonline.bmf.gv.at/fon/ws/databox")]
    public partial class databoxListEntry {
        
        /// <remarks/>
        public string stnr { get; set; }
        
        /// <remarks/>
        public string name { get; set; }
        
        /// <remarks/>
        public string anbringen { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime datbesch { get; set; }
        
        /// <remarks/>
        public string erltyp { get; set; }
        
        /// <remarks/>
        public string fileart { get; set; }
        
        /// <remarks/>
        public System.DateTime ts_zust { get; set; }
        
        /// <remarks/>
        public string applkey { get; set; }
        
        /// <remarks/>
        public string filebez { get; set; }
        
        /// <remarks/>
        public string appl { get; set; }
    }
}

#pragma warning restore 1591
