namespace Sellano.vAnalytics.RDS {
    
    /// <summary>
    /// The back-end server's room service: the rooms it knows and the rooms the collector found.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RoomServicePortBinding", Namespace="http://van.webservice.sellano.com/")]
    public class RoomService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public RoomService() {
            this.Url = "http://localhost/vdp/services/roomService";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://van.webservice.sellano.com/", ResponseNamespace="http://van.webservice.sellano.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Room[] getRooms([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionId) {
            object[] results = this.Invoke("getRooms", new object[] {
                        sessionId});
            return ((Room[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://van.webservice.sellano.com/", ResponseNamespace="http://van.webservice.sellano.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void syncRooms([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionId, [System.Xml.Serialization.XmlElementAttribute("rooms", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] Room[] rooms) {
            this.Invoke("syncRooms", new object[] {
                        sessionId,
                        rooms});
        }
    }
}
