namespace Sellano.VidyoRemoteManagement.VidyoPortalSuper {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    public class RouterPool {
        
        private string routerIDField;
        
        private string routerNameField;
        
        /// <remarks/>
        public string routerID {
            get {
                return this.routerIDField;
            }
            set {
                this.routerIDField = value;
            }
        }
        
        /// <remarks/>
        public string routerName {
            get {
                return this.routerNameField;
            }
            set {
                this.routerNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    public class IpcAccessControl {
        private IpcAccessControlLevel levelField;

        private System.Nullable<IpcAccessControlAccessMode> accessModeField;

        private bool accessModeFieldSpecified;

        private string routerIDField;

        /// <remarks/>
        public IpcAccessControlLevel level {
            get {
                return this.levelField;
            }
            set {
                this.levelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<IpcAccessControlAccessMode> accessMode {
            get {
                return this.accessModeField;
            }
            set {
                this.accessModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool accessModeSpecified {
            get {
                return this.accessModeFieldSpecified;
            }
            set {
                this.accessModeFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string routerID {
            get {
                return this.routerIDField;
            }
            set {
                this.routerIDField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TenantDataExtType))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    public class TenantDataType {
        private string tenantNameField;

        private string tenantUrlField;

        private string extensionPrefixField;

        private string dialinNumberField;

        private string vidyoReplayUrlField;

        private string descriptionField;

        private string vidyoGatewayControllerDnsField;

        private int numOfInstallsField;

        private int numOfSeatsField;

        private int numOfLinesField;

        private int numOfExecutivesField;

        private int numOfPanoramasField;
        
        private System.Nullable<bool> enableGuestLoginField;        

        private System.Nullable<int>[] allowedTenantListField;

        private int vidyoManagerField;

        private System.Nullable<int>[] vidyoProxyListField;

        private System.Nullable<int>[] allowedVidyoGatewayListField;

        private System.Nullable<int>[] allowedVidyoReplayRecorderListField;

        private System.Nullable<int>[] allowedVidyoRepalyListField;

        private int[] allowedLocationTagListField;

        private System.Nullable<bool> vidyoMobileAllowedField;
        
        private System.Nullable<bool> ipcAllowOutboundField;  
        
        private System.Nullable<bool> ipcAllowInboundField;        


        public TenantDataType() {
            this.enableGuestLoginField = true;
            this.vidyoMobileAllowedField = true;
            this.ipcAllowOutboundField = true;
            this.ipcAllowInboundField = true;
        }
        
        /// <remarks/>
        public string tenantName {
            get {
                return this.tenantNameField;
            }
            set {
                this.tenantNameField = value;
            }
        }
        
        /// <remarks/>
        public string tenantUrl {
            get {
                return this.tenantUrlField;
            }
            set {
                this.tenantUrlField = value;
            }
        }
        
        /// <remarks/>
        public string extensionPrefix {
            get {
                return this.extensionPrefixField;
            }
            set {
                this.extensionPrefixField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string dialinNumber {
            get {
                return this.dialinNumberField;
            }
            set {
                this.dialinNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string vidyoReplayUrl {
            get {
                return this.vidyoReplayUrlField;
            }
            set {
                this.vidyoReplayUrlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string vidyoGatewayControllerDns {
            get {
                return this.vidyoGatewayControllerDnsField;
            }
            set {
                this.vidyoGatewayControllerDnsField = value;
            }
        }
        
        /// <remarks/>
        public int numOfInstalls {
            get {
                return this.numOfInstallsField;
            }
            set {
                this.numOfInstallsField = value;
            }
        }
        
        /// <remarks/>
        public int numOfSeats {
            get {
                return this.numOfSeatsField;
            }
            set {
                this.numOfSeatsField = value;
            }
        }
        
        /// <remarks/>
        public int numOfLines {
            get {
                return this.numOfLinesField;
            }
            set {
                this.numOfLinesField = value;
            }
        }
        
        /// <remarks/>
        public int numOfExecutives {
            get {
                return this.numOfExecutivesField;
            }
            set {
                this.numOfExecutivesField = value;
            }
        }
        
        /// <remarks/>
        public int numOfPanoramas {
            get {
                return this.numOfPanoramasField;
            }
            set {
                this.numOfPanoramasField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> enableGuestLogin {
            get {
                return this.enableGuestLoginField;
            }
            set {
                this.enableGuestLoginField = value;
            }
        }
        /// <remarks/>

        [System.Xml.Serialization.XmlElementAttribute("allowedTenantList", IsNullable=true)]
        public System.Nullable<int>[] allowedTenantList {
            get {
                return this.allowedTenantListField;
            }
            set {
                this.allowedTenantListField = value;
            }
        }
        
        /// <remarks/>
        public int vidyoManager {
            get {
                return this.vidyoManagerField;
            }
            set {
                this.vidyoManagerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("vidyoProxyList", IsNullable=true)]
        public System.Nullable<int>[] vidyoProxyList {
            get {
                return this.vidyoProxyListField;
            }
            set {
                this.vidyoProxyListField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("allowedVidyoGatewayList", IsNullable=true)]
        public System.Nullable<int>[] allowedVidyoGatewayList {
            get {
                return this.allowedVidyoGatewayListField;
            }
            set {
                this.allowedVidyoGatewayListField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("allowedVidyoReplayRecorderList", IsNullable=true)]
        public System.Nullable<int>[] allowedVidyoReplayRecorderList {
            get {
                return this.allowedVidyoReplayRecorderListField;
            }
            set {
                this.allowedVidyoReplayRecorderListField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("allowedVidyoRepalyList", IsNullable=true)]
        public System.Nullable<int>[] allowedVidyoRepalyList {
            get {
                return this.allowedVidyoRepalyListField;
            }
            set {
                this.allowedVidyoRepalyListField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("allowedLocationTagList")]
        public int[] allowedLocationTagList {
            get {
                return this.allowedLocationTagListField;
            }
            set {
                this.allowedLocationTagListField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> vidyoMobileAllowed {
            get {
                return this.vidyoMobileAllowedField;
            }
            set {
                this.vidyoMobileAllowedField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> ipcAllowOutbound {
            get {
                return this.ipcAllowOutboundField;
            }
            set {
                this.ipcAllowOutboundField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> ipcAllowInbound {
            get {
                return this.ipcAllowInboundField;
            }
            set {
                this.ipcAllowInboundField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    public class TenantDataExtType : TenantDataType {
        private int tenantIDField;
        
        /// <remarks/>
        public int tenantID {
            get {
                return this.tenantIDField;
            }
            set {
                this.tenantIDField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    public class SingleTenantDataType {
         private int tenantIdField;
        
        private string tenantNameField;

        private string tenantURLField;

        private string extensionPrefixField;

        private string dialinNumberField;

        private string vidyoReplayUrlField;

        private string descriptionField;

        private int vidyoMobileAllowedField;
        /// <remarks/>
        public int tenantId {
            get {
                return this.tenantIdField;
            }
            set {
                this.tenantIdField = value;
            }
        }
        
        /// <remarks/>
        public string tenantName {
            get {
                return this.tenantNameField;
            }
            set {
                this.tenantNameField = value;
            }
        }
        
        /// <remarks/>
        public string tenantURL {
            get {
                return this.tenantURLField;
            }
            set {
                this.tenantURLField = value;
            }
        }
        
        /// <remarks/>
        public string extensionPrefix {
            get {
                return this.extensionPrefixField;
            }
            set {
                this.extensionPrefixField = value;
            }
        }
        
        /// <remarks/>
        public string dialinNumber {
            get {
                return this.dialinNumberField;
            }
            set {
                this.dialinNumberField = value;
            }
        }
        
        /// <remarks/>
        public string vidyoReplayUrl {
            get {
                return this.vidyoReplayUrlField;
            }
            set {
                this.vidyoReplayUrlField = value;
            }
        }
        
        /// <remarks/>
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }

        /// <remarks/>
        public int vidyoMobileAllowed {
            get {
                return this.vidyoMobileAllowedField;
            }
            set {
                this.vidyoMobileAllowedField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    public class SingleComponentDataType {
        private string identifierField;

        private string displayNameField;

        private SystemComponentType componentTypeField;

        private string ipAddressField;

        private int runningVersionField;
        
        private bool runningVersionFieldSpecified;

        private int versionField;

        private bool versionFieldSpecified;

        private string alarmField;

        private string swVerField;

        private ComponentStatus componentStatusField;
        
        /// <remarks/>
        public string identifier {
            get {
                return this.identifierField;
            }
            set {
                this.identifierField = value;
            }
        }
        
        /// <remarks/>
        public string displayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
            }
        }
        
        /// <remarks/>
        public SystemComponentType componentType {
            get {
                return this.componentTypeField;
            }
            set {
                this.componentTypeField = value;
            }
        }
        
        /// <remarks/>
        public string ipAddress {
            get {
                return this.ipAddressField;
            }
            set {
                this.ipAddressField = value;
            }
        }
        
        /// <remarks/>
        public int runningVersion {
            get {
                return this.runningVersionField;
            }
            set {
                this.runningVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool runningVersionSpecified {
            get {
                return this.runningVersionFieldSpecified;
            }
            set {
                this.runningVersionFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool versionSpecified {
            get {
                return this.versionFieldSpecified;
            }
            set {
                this.versionFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string alarm {
            get {
                return this.alarmField;
            }
            set {
                this.alarmField = value;
            }
        }
        
        /// <remarks/>
        public string swVer {
            get {
                return this.swVerField;
            }
            set {
                this.swVerField = value;
            }
        }
        
        /// <remarks/>
        public ComponentStatus componentStatus {
            get {
                return this.componentStatusField;
            }
            set {
                this.componentStatusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    public class ComponentData {
        private ServiceComponentType componentTypeField;

        private string identifierField;

        private string displayNameField;
        
        /// <remarks/>
        public ServiceComponentType componentType {
            get {
                return this.componentTypeField;
            }
            set {
                this.componentTypeField = value;
            }
        }
        
        /// <remarks/>
        public string identifier {
            get {
                return this.identifierField;
            }
            set {
                this.identifierField = value;
            }
        }
        
        /// <remarks/>
        public string displayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
            }
        }
    }
}
