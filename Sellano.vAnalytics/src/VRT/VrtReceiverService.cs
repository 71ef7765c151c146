namespace Sellano.vAnalytics.VRT {
    
    /// <summary>
    /// The back-end server's real-time receiver: JSON frames of systems, endpoints and monitors, and
    /// short messages.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="VrtReceiverServicePortBinding", Namespace="http://van.webservice.sellano.com/")]
    public class VrtReceiverService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public VrtReceiverService() {
            this.Url = "http://localhost/adr/services/vrtReceiverService";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://van.webservice.sellano.com/", ResponseNamespace="http://van.webservice.sellano.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void updateSystem([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string rtDoc) {
            this.Invoke("updateSystem", new object[] {
                        sessionId,
                        rtDoc});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://van.webservice.sellano.com/", ResponseNamespace="http://van.webservice.sellano.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void updateEndpoint([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string rtDoc) {
            this.Invoke("updateEndpoint", new object[] {
                        sessionId,
                        rtDoc});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://van.webservice.sellano.com/", ResponseNamespace="http://van.webservice.sellano.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void updateByVmon([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string rtDoc) {
            this.Invoke("updateByVmon", new object[] {
                        sessionId,
                        rtDoc});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://van.webservice.sellano.com/", ResponseNamespace="http://van.webservice.sellano.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void message([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string message) {
            this.Invoke("message", new object[] {
                        sessionId,
                        message});
        }
    }
}
