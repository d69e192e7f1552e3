#pragma warning disable 1591

namespace WelnoVex.uidService {
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="uidAbfrageBinding", Namespace="https://finanzonline.bmf.gv.at/fon/ws/uidAbfrage")]
    public partial class uidAbfrageService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public uidAbfrageService() {
            this.Url = global::WelnoVex.Properties.Settings.Default.WelnoVex_uidService_uidAbfrageService;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("uidAbfrage", RequestElementName="uidAbfrageServiceRequest", RequestNamespace="https://finanzonline.bmf.gv.at/fon/ws/uidAbfrage", ResponseElementName="uidAbfrageServiceResponse", ResponseNamespace="https://finanzonline.bmf.gv.at/fon/ws/uidAbfrage", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("rc")]
        public int uidAbfrage(string tid, string benid, string id, string uid_tn, string uid, uidAbfrageServiceRequestStufe stufe, out string msg, out string name, out string adrz1, out string adrz2, out string adrz3, out string adrz4, out string adrz5, out string adrz6) {
            object[] results = this.Invoke("uidAbfrage", new object[] {
                        tid,
                        benid,
                        id,
                        uid_tn,
                        uid,
                        stufe});
            msg = ((string)(results[1]));
            name = ((string)(results[2]));
            adrz1 = ((string)(results[3]));
            adrz2 = ((string)(results[4]));
            adrz3 = ((string)(results[5]));
            adrz4 = ((string)(results[6]));
            adrz5 = ((string)(results[7]));
            adrz6 = ((string)(results[8]));
            return ((int)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://finanzonline.bmf.gv.at/fon/ws/uidAbfrage")]
    public enum uidAbfrageServiceRequestStufe {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("2")]
        Item2,
    }
}

#pragma warning restore 1591
