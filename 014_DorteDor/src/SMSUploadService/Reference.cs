#pragma warning disable 1591

namespace DorteDor.SMSUploadService {
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    /// <summary>
    /// Proxy for the support-upload web service (three operations); the URL comes from the settings
    /// (DorteDor_SMSUploadService_SMSUpload).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.42000")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SMSUploadSoap", Namespace="http://tempuri.org/")]
    public partial class SMSUpload : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public SMSUpload() {
            this.Url = global::DorteDor.Properties.Settings.Default.DorteDor_SMSUploadService_SMSUpload;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AddSupportRequestPackage", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string AddSupportRequestPackage([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] data, string programKey, string customerKey, string supportId, int packageNumber) {
            object[] results = this.Invoke("AddSupportRequestPackage", new object[] {
                        data,
                        programKey,
                        customerKey,
                        supportId,
                        packageNumber});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/FinishSupportRequestPackage", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string FinishSupportRequestPackage(string programKey, string customerKey, string supportId, string fileName, int packageCount) {
            object[] results = this.Invoke("FinishSupportRequestPackage", new object[] {
                        programKey,
                        customerKey,
                        supportId,
                        fileName,
                        packageCount});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SendMailAfterSupportRequest", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendMailAfterSupportRequest(string customerKey, string programKey, string supportId, string mailText, string subject, string recipients, string[] omitErrorsFrom) {
            object[] results = this.Invoke("SendMailAfterSupportRequest", new object[] {
                        customerKey,
                        programKey,
                        supportId,
                        mailText,
                        subject,
                        recipients,
                        omitErrorsFrom});
            return ((string)(results[0]));
        }
    }
}

#pragma warning restore 1591
