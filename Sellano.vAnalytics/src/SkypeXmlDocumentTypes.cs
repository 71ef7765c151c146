// The other half of the xsd-generated LyncDiagnostics types of SkypeXmlDocument.cs (Skype for
// Business SDN Interface, schema "D"): the types that SkypeXmlDocument.cs and
// SkypeRealTimeCollector name, with the elements and attributes the collector reads. XmlSerializer
// skips the elements that are not mapped here.
using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class QualityType {
    
    private EndPointType fromField;
    
    private EndPointType toField;
    
    private QualityPropertiesType propertiesField;
    
    private ConnectionModalities typeField;
    
    public EndPointType From {
        get {
            return this.fromField;
        }
        set {
            this.fromField = value;
        }
    }
    
    public EndPointType To {
        get {
            return this.toField;
        }
        set {
            this.toField = value;
        }
    }
    
    public QualityPropertiesType Properties {
        get {
            return this.propertiesField;
        }
        set {
            this.propertiesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public ConnectionModalities Type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class QualityPropertiesType {
    
    private object[] itemsField;
    
    private ItemsChoiceType[] itemsElementNameField;
    
    [System.Xml.Serialization.XmlElementAttribute("BitRateAvg", typeof(string))]
    [System.Xml.Serialization.XmlElementAttribute("Codec", typeof(CodecType))]
    [System.Xml.Serialization.XmlElementAttribute("FrameRate", typeof(decimal))]
    [System.Xml.Serialization.XmlElementAttribute("JitterInterArrival", typeof(string))]
    [System.Xml.Serialization.XmlElementAttribute("PacketLossRate", typeof(string))]
    [System.Xml.Serialization.XmlElementAttribute("RoundTrip", typeof(string))]
    [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
    public object[] Items {
        get {
            return this.itemsField;
        }
        set {
            this.itemsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public ItemsChoiceType[] ItemsElementName {
        get {
            return this.itemsElementNameField;
        }
        set {
            this.itemsElementNameField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false)]
public enum ItemsChoiceType {
    
    BitRateAvg,
    
    Codec,
    
    FrameRate,
    
    JitterInterArrival,
    
    PacketLossRate,
    
    RoundTrip,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false)]
public enum ItemsChoiceType1 {
    
    QualityUpdate,
    
    Error,
    
    Invite,
    
    Update,
    
    Bye,
    
    InCallQuality,
    
    Ended,
    
    Start,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class InviteType {
    
    private EndPointType callerField;
    
    private EndPointType calleeField;
    
    public EndPointType Caller {
        get {
            return this.callerField;
        }
        set {
            this.callerField = value;
        }
    }
    
    public EndPointType Callee {
        get {
            return this.calleeField;
        }
        set {
            this.calleeField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class ByeType {
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class ErrorType {
    
    private ErrorProperties propertiesField;
    
    public ErrorProperties Properties {
        get {
            return this.propertiesField;
        }
        set {
            this.propertiesField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class HopType {
    
    private string valueField;
    
    [System.Xml.Serialization.XmlTextAttribute()]
    public string Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
public enum ConnectionModalities {
    
    audio,
    
    video,
    
    data,
    
    applicationsharing,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
public enum ConnectivityModalities {
    
    DIRECT,
    
    RELAY,
    
    HTTPPROXY,
    
    [System.Xml.Serialization.XmlEnumAttribute("HTTP-PROXY")]
    HTTPPROXY1,
    
    FAILED,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
public enum ProtocolTypes {
    
    UDP,
    
    [System.Xml.Serialization.XmlEnumAttribute("tcp-pass")]
    tcppass,
    
    [System.Xml.Serialization.XmlEnumAttribute("TCP-PASS")]
    TCPPASS,
    
    [System.Xml.Serialization.XmlEnumAttribute("tcp-act")]
    tcpact,
    
    [System.Xml.Serialization.XmlEnumAttribute("TCP-ACT")]
    TCPACT,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
public enum ThisVersion {
    
    D,
}
