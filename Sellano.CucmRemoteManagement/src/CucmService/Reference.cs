namespace Sellano.CucmRemoteManagement.CucmService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CDRonDemandSoapBinding", Namespace="http://schemas.cisco.com/ast/soap/")]
    public partial class CDRonDemandService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback get_file_listOperationCompleted;
        
        private System.Threading.SendOrPostCallback get_fileOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public CDRonDemandService() {
            this.Url = global::Sellano.CucmRemoteManagement.Properties.Settings.Default.Sellano_CucmRemoteManagement_CucmService_CDRonDemandService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event get_file_listCompletedEventHandler get_file_listCompleted;
        
        /// <remarks/>
        public event get_fileCompletedEventHandler get_fileCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.cisco.com/ast/soap/action/#CDRonDemand#get_file_list", RequestNamespace="http://schemas.cisco.com/ast/soap/", ResponseNamespace="http://schemas.cisco.com/ast/soap/")]
        [return: System.Xml.Serialization.SoapElementAttribute("get_file_listReturn")]
        public object get_file_list(string in0, string in1, bool in2) {
            object[] results = this.Invoke("get_file_list", new object[] {
                        in0,
                        in1,
                        in2});
            return ((object)(results[0]));
        }
        
        /// <remarks/>
        public void get_file_listAsync(string in0, string in1, bool in2) {
            this.get_file_listAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void get_file_listAsync(string in0, string in1, bool in2, object userState) {
            if ((this.get_file_listOperationCompleted == null)) {
                this.get_file_listOperationCompleted = new System.Threading.SendOrPostCallback(this.Onget_file_listOperationCompleted);
            }
            this.InvokeAsync("get_file_list", new object[] {
                        in0,
                        in1,
                        in2}, this.get_file_listOperationCompleted, userState);
        }
        
        private void Onget_file_listOperationCompleted(object arg) {
            if ((this.get_file_listCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.get_file_listCompleted(this, new get_file_listCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.cisco.com/ast/soap/action/#CDRonDemand#get_file", RequestNamespace="urn:CDRonDemand", ResponseNamespace="http://schemas.cisco.com/ast/soap/")]
        public void get_file(string in0, string in1, string in2, string in3, string in4, bool in5) {
            this.Invoke("get_file", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5});
        }
        
        /// <remarks/>
        public void get_fileAsync(string in0, string in1, string in2, string in3, string in4, bool in5) {
            this.get_fileAsync(in0, in1, in2, in3, in4, in5, null);
        }
        
        /// <remarks/>
        public void get_fileAsync(string in0, string in1, string in2, string in3, string in4, bool in5, object userState) {
            if ((this.get_fileOperationCompleted == null)) {
                this.get_fileOperationCompleted = new System.Threading.SendOrPostCallback(this.Onget_fileOperationCompleted);
            }
            this.InvokeAsync("get_file", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5}, this.get_fileOperationCompleted, userState);
        }
        
        private void Onget_fileOperationCompleted(object arg) {
            if ((this.get_fileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.get_fileCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://schemas.cisco.com/ast/soap/")]
    public partial class ArrayOfFileName {
        
        private string[] fileNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string[] FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class get_file_listCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal get_file_listCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public ArrayOfFileName Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ArrayOfFileName)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    public delegate void get_file_listCompletedEventHandler(object sender, get_file_listCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    public delegate void get_fileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
