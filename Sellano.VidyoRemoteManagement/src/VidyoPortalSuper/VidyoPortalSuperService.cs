namespace Sellano.VidyoRemoteManagement.VidyoPortalSuper {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="VidyoPortalSuperServiceBinding", Namespace="http://portal.vidyo.com/superapi/")]
    public class VidyoPortalSuperService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback getLicenseDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback getServiceComponentsDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback listNetworkComponentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback getListOfTenantsOperationCompleted;
        
        private System.Threading.SendOrPostCallback createTenantOperationCompleted;
        
        private System.Threading.SendOrPostCallback deleteTenantOperationCompleted;
        
        private System.Threading.SendOrPostCallback getTenantDetailsOperationCompleted;
        
        private System.Threading.SendOrPostCallback updateTenantOperationCompleted;
        
        private System.Threading.SendOrPostCallback setIpcAccessControlOperationCompleted;
        
        private System.Threading.SendOrPostCallback setIpcDomainsOperationCompleted;
        
        private System.Threading.SendOrPostCallback saveDbOperationCompleted;
        
        private System.Threading.SendOrPostCallback deleteDbOperationCompleted;
        
        private System.Threading.SendOrPostCallback getIpcAccessControlOperationCompleted;
        
        private System.Threading.SendOrPostCallback getIpcDomainListOperationCompleted;
        
        private System.Threading.SendOrPostCallback getRouterPoolListOperationCompleted;
        
        private System.Threading.SendOrPostCallback getLocationTagsOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public VidyoPortalSuperService() {
            this.Url = global::Sellano.VidyoRemoteManagement.Properties.Settings.Default.Sellano_VidyoRemoteManagement_VidyoPortalSuper_VidyoPortalSuperService;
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
        public event getLicenseDataCompletedEventHandler getLicenseDataCompleted;
        
        /// <remarks/>
        public event getServiceComponentsDataCompletedEventHandler getServiceComponentsDataCompleted;
        
        /// <remarks/>
        public event listNetworkComponentsCompletedEventHandler listNetworkComponentsCompleted;
        
        /// <remarks/>
        public event getListOfTenantsCompletedEventHandler getListOfTenantsCompleted;
        
        /// <remarks/>
        public event createTenantCompletedEventHandler createTenantCompleted;
        
        /// <remarks/>
        public event deleteTenantCompletedEventHandler deleteTenantCompleted;
        
        /// <remarks/>
        public event getTenantDetailsCompletedEventHandler getTenantDetailsCompleted;
        
        /// <remarks/>
        public event updateTenantCompletedEventHandler updateTenantCompleted;
        
        /// <remarks/>
        public event setIpcAccessControlCompletedEventHandler setIpcAccessControlCompleted;
        
        /// <remarks/>
        public event setIpcDomainsCompletedEventHandler setIpcDomainsCompleted;
        
        /// <remarks/>
        public event saveDbCompletedEventHandler saveDbCompleted;
        
        /// <remarks/>
        public event deleteDbCompletedEventHandler deleteDbCompleted;
        
        /// <remarks/>
        public event getIpcAccessControlCompletedEventHandler getIpcAccessControlCompleted;
        
        /// <remarks/>
        public event getIpcDomainListCompletedEventHandler getIpcDomainListCompleted;
        
        /// <remarks/>
        public event getRouterPoolListCompletedEventHandler getRouterPoolListCompleted;
        
        /// <remarks/>
        public event getLocationTagsCompletedEventHandler getLocationTagsCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getLicenseData", RequestElementName="GetLicenseDataRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseElementName="GetLicenseDataResponse", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("licenseFeature")]
        public LicenseFeatureData[] getLicenseData([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<int> tenantId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] [System.Xml.Serialization.XmlIgnoreAttribute()] bool tenantIdSpecified) {
            object[] results = this.Invoke("getLicenseData", new object[] {
                        tenantId,
                        tenantIdSpecified});
            return ((LicenseFeatureData[])(results[0]));
        }
        
        /// <remarks/>
        public void getLicenseDataAsync(System.Nullable<int> tenantId, bool tenantIdSpecified) {
            this.getLicenseDataAsync(tenantId, tenantIdSpecified, null);
        }
        
        /// <remarks/>
        public void getLicenseDataAsync(System.Nullable<int> tenantId, bool tenantIdSpecified, object userState) {
            if ((this.getLicenseDataOperationCompleted == null)) {
                this.getLicenseDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLicenseDataOperationCompleted);
            }
            this.InvokeAsync("getLicenseData", new object[] {
                        tenantId,
                        tenantIdSpecified}, this.getLicenseDataOperationCompleted, userState);
        }
        
        private void OngetLicenseDataOperationCompleted(object arg) {
            if ((this.getLicenseDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getLicenseDataCompleted(this, new getLicenseDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getServiceComponentsData", RequestElementName="GetServiceComponentsDataRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseElementName="GetServiceComponentsDataResponse", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("component")]
        public ComponentData[] getServiceComponentsData([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<ServiceComponentType> serviceComponentType, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] [System.Xml.Serialization.XmlIgnoreAttribute()] bool serviceComponentTypeSpecified) {
            object[] results = this.Invoke("getServiceComponentsData", new object[] {
                        serviceComponentType,
                        serviceComponentTypeSpecified});
            return ((ComponentData[])(results[0]));
        }
        
        /// <remarks/>
        public void getServiceComponentsDataAsync(System.Nullable<ServiceComponentType> serviceComponentType, bool serviceComponentTypeSpecified) {
            this.getServiceComponentsDataAsync(serviceComponentType, serviceComponentTypeSpecified, null);
        }
        
        /// <remarks/>
        public void getServiceComponentsDataAsync(System.Nullable<ServiceComponentType> serviceComponentType, bool serviceComponentTypeSpecified, object userState) {
            if ((this.getServiceComponentsDataOperationCompleted == null)) {
                this.getServiceComponentsDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetServiceComponentsDataOperationCompleted);
            }
            this.InvokeAsync("getServiceComponentsData", new object[] {
                        serviceComponentType,
                        serviceComponentTypeSpecified}, this.getServiceComponentsDataOperationCompleted, userState);
        }
        
        private void OngetServiceComponentsDataOperationCompleted(object arg) {
            if ((this.getServiceComponentsDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getServiceComponentsDataCompleted(this, new getServiceComponentsDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("listNetworkComponents", RequestElementName="ListNetworkComponentsRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseElementName="ListNetworkComponentsResponse", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("networkComponent")]
        public SingleComponentDataType[] listNetworkComponents(string componentName, SystemComponentType componentType, [System.Xml.Serialization.XmlIgnoreAttribute()] bool componentTypeSpecified, ComponentStatus status, [System.Xml.Serialization.XmlIgnoreAttribute()] bool statusSpecified) {
            object[] results = this.Invoke("listNetworkComponents", new object[] {
                        componentName,
                        componentType,
                        componentTypeSpecified,
                        status,
                        statusSpecified});
            return ((SingleComponentDataType[])(results[0]));
        }
        
        /// <remarks/>
        public void listNetworkComponentsAsync(string componentName, SystemComponentType componentType, bool componentTypeSpecified, ComponentStatus status, bool statusSpecified) {
            this.listNetworkComponentsAsync(componentName, componentType, componentTypeSpecified, status, statusSpecified, null);
        }
        
        /// <remarks/>
        public void listNetworkComponentsAsync(string componentName, SystemComponentType componentType, bool componentTypeSpecified, ComponentStatus status, bool statusSpecified, object userState) {
            if ((this.listNetworkComponentsOperationCompleted == null)) {
                this.listNetworkComponentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlistNetworkComponentsOperationCompleted);
            }
            this.InvokeAsync("listNetworkComponents", new object[] {
                        componentName,
                        componentType,
                        componentTypeSpecified,
                        status,
                        statusSpecified}, this.listNetworkComponentsOperationCompleted, userState);
        }
        
        private void OnlistNetworkComponentsOperationCompleted(object arg) {
            if ((this.listNetworkComponentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.listNetworkComponentsCompleted(this, new listNetworkComponentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getListOfTenants", RequestElementName="ListTenantsRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseElementName="ListTenantsResponse", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("tenant")]
        public SingleTenantDataType[] getListOfTenants(string tenantName, string tenantURL, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<int> start, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] [System.Xml.Serialization.XmlIgnoreAttribute()] bool startSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<int> limit, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] [System.Xml.Serialization.XmlIgnoreAttribute()] bool limitSpecified, TenantSortingField sortBy, [System.Xml.Serialization.XmlIgnoreAttribute()] bool sortBySpecified, SortingDirection dir, [System.Xml.Serialization.XmlIgnoreAttribute()] bool dirSpecified) {
            object[] results = this.Invoke("getListOfTenants", new object[] {
                        tenantName,
                        tenantURL,
                        start,
                        startSpecified,
                        limit,
                        limitSpecified,
                        sortBy,
                        sortBySpecified,
                        dir,
                        dirSpecified});
            return ((SingleTenantDataType[])(results[0]));
        }
        
        /// <remarks/>
        public void getListOfTenantsAsync(string tenantName, string tenantURL, System.Nullable<int> start, bool startSpecified, System.Nullable<int> limit, bool limitSpecified, TenantSortingField sortBy, bool sortBySpecified, SortingDirection dir, bool dirSpecified) {
            this.getListOfTenantsAsync(tenantName, tenantURL, start, startSpecified, limit, limitSpecified, sortBy, sortBySpecified, dir, dirSpecified, null);
        }
        
        /// <remarks/>
        public void getListOfTenantsAsync(string tenantName, string tenantURL, System.Nullable<int> start, bool startSpecified, System.Nullable<int> limit, bool limitSpecified, TenantSortingField sortBy, bool sortBySpecified, SortingDirection dir, bool dirSpecified, object userState) {
            if ((this.getListOfTenantsOperationCompleted == null)) {
                this.getListOfTenantsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetListOfTenantsOperationCompleted);
            }
            this.InvokeAsync("getListOfTenants", new object[] {
                        tenantName,
                        tenantURL,
                        start,
                        startSpecified,
                        limit,
                        limitSpecified,
                        sortBy,
                        sortBySpecified,
                        dir,
                        dirSpecified}, this.getListOfTenantsOperationCompleted, userState);
        }
        
        private void OngetListOfTenantsOperationCompleted(object arg) {
            if ((this.getListOfTenantsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getListOfTenantsCompleted(this, new getListOfTenantsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("createTenant", RequestElementName="CreateTenantRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseElementName="CreateTenantResponse", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("OK")]
        public OK createTenant(TenantDataType TenantData) {
            object[] results = this.Invoke("createTenant", new object[] {
                        TenantData});
            return ((OK)(results[0]));
        }
        
        /// <remarks/>
        public void createTenantAsync(TenantDataType TenantData) {
            this.createTenantAsync(TenantData, null);
        }
        
        /// <remarks/>
        public void createTenantAsync(TenantDataType TenantData, object userState) {
            if ((this.createTenantOperationCompleted == null)) {
                this.createTenantOperationCompleted = new System.Threading.SendOrPostCallback(this.OncreateTenantOperationCompleted);
            }
            this.InvokeAsync("createTenant", new object[] {
                        TenantData}, this.createTenantOperationCompleted, userState);
        }
        
        private void OncreateTenantOperationCompleted(object arg) {
            if ((this.createTenantCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.createTenantCompleted(this, new createTenantCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteTenant", RequestElementName="DeleteTenantRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseElementName="DeleteTenantResponse", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("OK")]
        public OK deleteTenant(int tenantId) {
            object[] results = this.Invoke("deleteTenant", new object[] {
                        tenantId});
            return ((OK)(results[0]));
        }
        
        /// <remarks/>
        public void deleteTenantAsync(int tenantId) {
            this.deleteTenantAsync(tenantId, null);
        }
        
        /// <remarks/>
        public void deleteTenantAsync(int tenantId, object userState) {
            if ((this.deleteTenantOperationCompleted == null)) {
                this.deleteTenantOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteTenantOperationCompleted);
            }
            this.InvokeAsync("deleteTenant", new object[] {
                        tenantId}, this.deleteTenantOperationCompleted, userState);
        }
        
        private void OndeleteTenantOperationCompleted(object arg) {
            if ((this.deleteTenantCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.deleteTenantCompleted(this, new deleteTenantCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getTenantDetails", RequestElementName="GetTenantDetailsRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseElementName="GetTenantDetailsResponse", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("tenantDetail")]
        public TenantDataExtType getTenantDetails(int tenantId) {
            object[] results = this.Invoke("getTenantDetails", new object[] {
                        tenantId});
            return ((TenantDataExtType)(results[0]));
        }
        
        /// <remarks/>
        public void getTenantDetailsAsync(int tenantId) {
            this.getTenantDetailsAsync(tenantId, null);
        }
        
        /// <remarks/>
        public void getTenantDetailsAsync(int tenantId, object userState) {
            if ((this.getTenantDetailsOperationCompleted == null)) {
                this.getTenantDetailsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetTenantDetailsOperationCompleted);
            }
            this.InvokeAsync("getTenantDetails", new object[] {
                        tenantId}, this.getTenantDetailsOperationCompleted, userState);
        }
        
        private void OngetTenantDetailsOperationCompleted(object arg) {
            if ((this.getTenantDetailsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getTenantDetailsCompleted(this, new getTenantDetailsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("updateTenant", RequestElementName="UpdateTenantRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseElementName="UpdateTenantResponse", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("OK")]
        public OK updateTenant(TenantDataExtType tenantData) {
            object[] results = this.Invoke("updateTenant", new object[] {
                        tenantData});
            return ((OK)(results[0]));
        }
        
        /// <remarks/>
        public void updateTenantAsync(TenantDataExtType tenantData) {
            this.updateTenantAsync(tenantData, null);
        }
        
        /// <remarks/>
        public void updateTenantAsync(TenantDataExtType tenantData, object userState) {
            if ((this.updateTenantOperationCompleted == null)) {
                this.updateTenantOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateTenantOperationCompleted);
            }
            this.InvokeAsync("updateTenant", new object[] {
                        tenantData}, this.updateTenantOperationCompleted, userState);
        }
        
        private void OnupdateTenantOperationCompleted(object arg) {
            if ((this.updateTenantCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.updateTenantCompleted(this, new updateTenantCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("setIpcAccessControl", RequestElementName="setIpcAccessControlRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("OK")]
        public OK setIpcAccessControl(IpcAccessControl ipcAccessControl) {
            object[] results = this.Invoke("setIpcAccessControl", new object[] {
                        ipcAccessControl});
            return ((OK)(results[0]));
        }
        
        /// <remarks/>
        public void setIpcAccessControlAsync(IpcAccessControl ipcAccessControl) {
            this.setIpcAccessControlAsync(ipcAccessControl, null);
        }
        
        /// <remarks/>
        public void setIpcAccessControlAsync(IpcAccessControl ipcAccessControl, object userState) {
            if ((this.setIpcAccessControlOperationCompleted == null)) {
                this.setIpcAccessControlOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetIpcAccessControlOperationCompleted);
            }
            this.InvokeAsync("setIpcAccessControl", new object[] {
                        ipcAccessControl}, this.setIpcAccessControlOperationCompleted, userState);
        }
        
        private void OnsetIpcAccessControlOperationCompleted(object arg) {
            if ((this.setIpcAccessControlCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setIpcAccessControlCompleted(this, new setIpcAccessControlCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("setIpcDomains", RequestElementName="setIpcDomainsRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("OK")]
        public OK setIpcDomains([System.Xml.Serialization.XmlElementAttribute("addIpcDomainList", IsNullable=true)] string[] addIpcDomainList, [System.Xml.Serialization.XmlElementAttribute("removeIpcDomainList", IsNullable=true)] string[] removeIpcDomainList, [System.Xml.Serialization.XmlElementAttribute("notAddedIpcDomainList", IsNullable=true)] out string[] notAddedIpcDomainList, [System.Xml.Serialization.XmlElementAttribute("notRemovedIpcDomainList", IsNullable=true)] out string[] notRemovedIpcDomainList) {
            object[] results = this.Invoke("setIpcDomains", new object[] {
                        addIpcDomainList,
                        removeIpcDomainList});
            notAddedIpcDomainList = ((string[])(results[1]));
            notRemovedIpcDomainList = ((string[])(results[2]));
            return ((OK)(results[0]));
        }
        
        /// <remarks/>
        public void setIpcDomainsAsync(string[] addIpcDomainList, string[] removeIpcDomainList) {
            this.setIpcDomainsAsync(addIpcDomainList, removeIpcDomainList, null);
        }
        
        /// <remarks/>
        public void setIpcDomainsAsync(string[] addIpcDomainList, string[] removeIpcDomainList, object userState) {
            if ((this.setIpcDomainsOperationCompleted == null)) {
                this.setIpcDomainsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetIpcDomainsOperationCompleted);
            }
            this.InvokeAsync("setIpcDomains", new object[] {
                        addIpcDomainList,
                        removeIpcDomainList}, this.setIpcDomainsOperationCompleted, userState);
        }
        
        private void OnsetIpcDomainsOperationCompleted(object arg) {
            if ((this.setIpcDomainsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setIpcDomainsCompleted(this, new setIpcDomainsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("saveDb", RequestElementName="saveDBRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseElementName="saveDBResponse", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("databaseName")]
        public string saveDb() {
            object[] results = this.Invoke("saveDb", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void saveDbAsync() {
            this.saveDbAsync(null);
        }
        
        /// <remarks/>
        public void saveDbAsync(object userState) {
            if ((this.saveDbOperationCompleted == null)) {
                this.saveDbOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveDbOperationCompleted);
            }
            this.InvokeAsync("saveDb", new object[0], this.saveDbOperationCompleted, userState);
        }
        
        private void OnsaveDbOperationCompleted(object arg) {
            if ((this.saveDbCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.saveDbCompleted(this, new saveDbCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteDb", RequestElementName="deleteDBRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseElementName="deleteDBResponse", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("OK")]
        public OK deleteDb(string databaseName) {
            object[] results = this.Invoke("deleteDb", new object[] {
                        databaseName});
            return ((OK)(results[0]));
        }
        
        /// <remarks/>
        public void deleteDbAsync(string databaseName) {
            this.deleteDbAsync(databaseName, null);
        }
        
        /// <remarks/>
        public void deleteDbAsync(string databaseName, object userState) {
            if ((this.deleteDbOperationCompleted == null)) {
                this.deleteDbOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteDbOperationCompleted);
            }
            this.InvokeAsync("deleteDb", new object[] {
                        databaseName}, this.deleteDbOperationCompleted, userState);
        }
        
        private void OndeleteDbOperationCompleted(object arg) {
            if ((this.deleteDbCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.deleteDbCompleted(this, new deleteDbCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getIpcAccessControl", RequestElementName="getIpcAccessControlRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ipcAccessControl")]
        public IpcAccessControl getIpcAccessControl() {
            object[] results = this.Invoke("getIpcAccessControl", new object[0]);
            return ((IpcAccessControl)(results[0]));
        }
        
        /// <remarks/>
        public void getIpcAccessControlAsync() {
            this.getIpcAccessControlAsync(null);
        }
        
        /// <remarks/>
        public void getIpcAccessControlAsync(object userState) {
            if ((this.getIpcAccessControlOperationCompleted == null)) {
                this.getIpcAccessControlOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetIpcAccessControlOperationCompleted);
            }
            this.InvokeAsync("getIpcAccessControl", new object[0], this.getIpcAccessControlOperationCompleted, userState);
        }
        
        private void OngetIpcAccessControlOperationCompleted(object arg) {
            if ((this.getIpcAccessControlCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getIpcAccessControlCompleted(this, new getIpcAccessControlCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getIpcDomainList", RequestElementName="getIpcDomainListRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ipcDomainList", IsNullable=true)]
        public string[] getIpcDomainList() {
            object[] results = this.Invoke("getIpcDomainList", new object[0]);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void getIpcDomainListAsync() {
            this.getIpcDomainListAsync(null);
        }
        
        /// <remarks/>
        public void getIpcDomainListAsync(object userState) {
            if ((this.getIpcDomainListOperationCompleted == null)) {
                this.getIpcDomainListOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetIpcDomainListOperationCompleted);
            }
            this.InvokeAsync("getIpcDomainList", new object[0], this.getIpcDomainListOperationCompleted, userState);
        }
        
        private void OngetIpcDomainListOperationCompleted(object arg) {
            if ((this.getIpcDomainListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getIpcDomainListCompleted(this, new getIpcDomainListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getRouterPoolList", RequestElementName="getRouterPoolListRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("routerPoolsList", IsNullable=true)]
        public RouterPool[] getRouterPoolList() {
            object[] results = this.Invoke("getRouterPoolList", new object[0]);
            return ((RouterPool[])(results[0]));
        }
        
        /// <remarks/>
        public void getRouterPoolListAsync() {
            this.getRouterPoolListAsync(null);
        }
        
        /// <remarks/>
        public void getRouterPoolListAsync(object userState) {
            if ((this.getRouterPoolListOperationCompleted == null)) {
                this.getRouterPoolListOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRouterPoolListOperationCompleted);
            }
            this.InvokeAsync("getRouterPoolList", new object[0], this.getRouterPoolListOperationCompleted, userState);
        }
        
        private void OngetRouterPoolListOperationCompleted(object arg) {
            if ((this.getRouterPoolListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRouterPoolListCompleted(this, new getRouterPoolListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getLocationTags", RequestElementName="getLocationTagsRequest", RequestNamespace="http://portal.vidyo.com/superapi/", ResponseNamespace="http://portal.vidyo.com/superapi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("locationTagsList", IsNullable=true)]
        public LocationTag[] getLocationTags() {
            object[] results = this.Invoke("getLocationTags", new object[0]);
            return ((LocationTag[])(results[0]));
        }
        
        /// <remarks/>
        public void getLocationTagsAsync() {
            this.getLocationTagsAsync(null);
        }
        
        /// <remarks/>
        public void getLocationTagsAsync(object userState) {
            if ((this.getLocationTagsOperationCompleted == null)) {
                this.getLocationTagsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLocationTagsOperationCompleted);
            }
            this.InvokeAsync("getLocationTags", new object[0], this.getLocationTagsOperationCompleted, userState);
        }
        
        private void OngetLocationTagsOperationCompleted(object arg) {
            if ((this.getLocationTagsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getLocationTagsCompleted(this, new getLocationTagsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
}
