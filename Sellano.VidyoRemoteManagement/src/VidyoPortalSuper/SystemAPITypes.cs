namespace Sellano.VidyoRemoteManagement.VidyoPortalSuper {

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    public enum OK {
        
        /// <remarks/>
        OK,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    public enum SystemComponentType {
        
        /// <remarks/>
        VidyoManager,
        
        /// <remarks/>
        VidyoRouter,
        
        /// <remarks/>
        VidyoGateway,
        
        /// <remarks/>
        VidyoReplay,
        
        /// <remarks/>
        VidyoRecorder,
        
        /// <remarks/>
        VidyoProxy,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    public enum ComponentStatus {
        
        /// <remarks/>
        ACTIVE,
        
        /// <remarks/>
        INACTIVE,
        
        /// <remarks/>
        DOWN,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    public enum ServiceComponentType {
        
        /// <remarks/>
        VidyoManager,
        
        /// <remarks/>
        VidyoRouter,
        
        /// <remarks/>
        VidyoGateway,
        
        /// <remarks/>
        VidyoReplay,
        
        /// <remarks/>
        VidyoRecorder,
        
        /// <remarks/>
        VidyoProxy,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    public enum TenantSortingField {
        
        /// <remarks/>
        tenantName,
        
        /// <remarks/>
        tenantURL,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    public enum SortingDirection {
        
        /// <remarks/>
        ASC,
        
        /// <remarks/>
        DESC,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    public enum IpcAccessControlLevel {
        
        /// <remarks/>
        SYSTEM,
        
        /// <remarks/>
        TENANT,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    public enum IpcAccessControlAccessMode {
        
        /// <remarks/>
        ALLOW,
        
        /// <remarks/>
        BLOCK,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    public class LicenseFeatureData {
        
        private string NameField;
        
        /// <remarks/>
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        private string MaxValueField;
        
        /// <remarks/>
        public string MaxValue {
            get {
                return this.MaxValueField;
            }
            set {
                this.MaxValueField = value;
            }
        }
        
        private string CurrentValueField;
        
        /// <remarks/>
        public string CurrentValue {
            get {
                return this.CurrentValueField;
            }
            set {
                this.CurrentValueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://portal.vidyo.com/superapi/")]
    public class LocationTag {
        
        private int locationIDField;
        
        /// <remarks/>
        public int locationID {
            get {
                return this.locationIDField;
            }
            set {
                this.locationIDField = value;
            }
        }
        
        private string locationTagField;
        
        /// <remarks/>
        public string locationTag {
            get {
                return this.locationTagField;
            }
            set {
                this.locationTagField = value;
            }
        }
    }
    
}
