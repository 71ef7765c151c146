namespace Sellano.VidyoRemoteManagement.VidyoPortalAdmin {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="VidyoPortalAdminServiceBinding", Namespace="http://portal.vidyo.com/admin/v1_1")]
    public class VidyoPortalAdminService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public VidyoPortalAdminService() {
        }
    }
}
