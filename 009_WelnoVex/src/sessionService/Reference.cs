#pragma warning disable 1591

namespace WelnoVex.sessionService {
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="sessionBinding", Namespace="https://finanzonline.bmf.gv.at/fon/ws/session")]
    public partial class sessionService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public sessionService() {
            this.Url = global::WelnoVex.Properties.Settings.Default.WelnoVex_sessionService_sessionService;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("login", RequestElementName="loginRequest", RequestNamespace="https://finanzonline.bmf.gv.at/fon/ws/session", ResponseElementName="loginResponse", ResponseNamespace="https://finanzonline.bmf.gv.at/fon/ws/session", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("id")]
        public string login(string tid, string benid, string pin, string herstellerid, out int rc, out string msg) {
            object[] results = this.Invoke("login", new object[] {
                        tid,
                        benid,
                        pin,
                        herstellerid});
            rc = ((int)(results[1]));
            msg = ((string)(results[2]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("logout", RequestElementName="logoutRequest", RequestNamespace="https://finanzonline.bmf.gv.at/fon/ws/session", ResponseElementName="logoutResponse", ResponseNamespace="https://finanzonline.bmf.gv.at/fon/ws/session", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("rc")]
        public int logout(string tid, string benid, string id, out string msg) {
            object[] results = this.Invoke("logout", new object[] {
                        tid,
                        benid,
                        id});
            msg = ((string)(results[1]));
            return ((int)(results[0]));
        }
    }
}

#pragma warning restore 1591
