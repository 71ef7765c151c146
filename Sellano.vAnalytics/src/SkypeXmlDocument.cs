using System.Xml.Serialization;


[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute("LyncDiagnostics", Namespace="", IsNullable=false)]
public class MessageType {
    
    private ConnectionInfoType connectionInfoField;
    
    private object[] itemsField;

    private ItemsChoiceType1[] itemsElementNameField;

    private HopType[] routeField;
    
    private MessageProperties propertiesField;
    
    private string rawSDPField;
    
    private ThisVersion versionField;
    
    public ConnectionInfoType ConnectionInfo {
        get {
            return this.connectionInfoField;
        }
        set {
            this.connectionInfoField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("QualityUpdate", typeof(QualityType))]
    [System.Xml.Serialization.XmlElementAttribute("Error", typeof(ErrorType))]
    [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
    [System.Xml.Serialization.XmlElementAttribute("Invite", typeof(InviteType))]
    [System.Xml.Serialization.XmlElementAttribute("Update", typeof(StartOrUpdateType))]
    [System.Xml.Serialization.XmlElementAttribute("Bye", typeof(ByeType))]
    [System.Xml.Serialization.XmlElementAttribute("InCallQuality", typeof(QualityType))]
    [System.Xml.Serialization.XmlElementAttribute("Ended", typeof(EndedType))]
    [System.Xml.Serialization.XmlElementAttribute("Start", typeof(StartOrUpdateType))]
    public object[] Items {
        get {
            return this.itemsField;
        }
        set {
            this.itemsField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
    public ItemsChoiceType1[] ItemsElementName {
        get {
            return this.itemsElementNameField;
        }
        set {
            this.itemsElementNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlArrayItemAttribute("Hop", IsNullable=false)]
    public HopType[] Route {
        get {
            return this.routeField;
        }
        set {
            this.routeField = value;
        }
    }
    
    public MessageProperties Properties {
        get {
            return this.propertiesField;
        }
        set {
            this.propertiesField = value;
        }
    }
    
    public string RawSDP {
        get {
            return this.rawSDPField;
        }
        set {
            this.rawSDPField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public ThisVersion Version {
        get {
            return this.versionField;
        }
        set {
            this.versionField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class ConnectionInfoType {
    
    private string callIdField;
    
    private string correlationIdField;
    
    private uint cSEQField;
    
    private bool cSEQFieldSpecified;

    private string conversationIdField;
    
    private string conferenceIdField;
    
    private System.DateTime timeStampField;
    
    private bool timeStampFieldSpecified;
    
    private ConnectivityModalities connectivityField;
    
    private bool connectivityFieldSpecified;
    
    private System.DateTime startTimeField;
    
    private bool startTimeFieldSpecified;
    
    private System.DateTime endTimeField;
    
    private bool endTimeFieldSpecified;
    
    private string conferenceURIField;
    
    private bool mediaBypassField;
    
    private bool mediaBypassFieldSpecified;
    
    private string mediationServerLegPositionField;
    
    private string sourcePoolField;
    
    private string frontEndsField;
    
    private string poolsField;
    
    private string originatorField;
    
    public string CallId {
        get {
            return this.callIdField;
        }
        set {
            this.callIdField = value;
        }
    }
    
    public string CorrelationId {
        get {
            return this.correlationIdField;
        }
        set {
            this.correlationIdField = value;
        }
    }
    
    public uint CSEQ {
        get {
            return this.cSEQField;
        }
        set {
            this.cSEQField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CSEQSpecified {
        get {
            return this.cSEQFieldSpecified;
        }
        set {
            this.cSEQFieldSpecified = value;
        }
    }

    public string ConversationId {
        get {
            return this.conversationIdField;
        }
        set {
            this.conversationIdField = value;
        }
    }
    
    public string ConferenceId {
        get {
            return this.conferenceIdField;
        }
        set {
            this.conferenceIdField = value;
        }
    }
    
    public System.DateTime TimeStamp {
        get {
            return this.timeStampField;
        }
        set {
            this.timeStampField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool TimeStampSpecified {
        get {
            return this.timeStampFieldSpecified;
        }
        set {
            this.timeStampFieldSpecified = value;
        }
    }
    
    public ConnectivityModalities Connectivity {
        get {
            return this.connectivityField;
        }
        set {
            this.connectivityField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ConnectivitySpecified {
        get {
            return this.connectivityFieldSpecified;
        }
        set {
            this.connectivityFieldSpecified = value;
        }
    }
    
    public System.DateTime StartTime {
        get {
            return this.startTimeField;
        }
        set {
            this.startTimeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool StartTimeSpecified {
        get {
            return this.startTimeFieldSpecified;
        }
        set {
            this.startTimeFieldSpecified = value;
        }
    }
    
    public System.DateTime EndTime {
        get {
            return this.endTimeField;
        }
        set {
            this.endTimeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool EndTimeSpecified {
        get {
            return this.endTimeFieldSpecified;
        }
        set {
            this.endTimeFieldSpecified = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
    public string ConferenceURI {
        get {
            return this.conferenceURIField;
        }
        set {
            this.conferenceURIField = value;
        }
    }
    
    public bool MediaBypass {
        get {
            return this.mediaBypassField;
        }
        set {
            this.mediaBypassField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MediaBypassSpecified {
        get {
            return this.mediaBypassFieldSpecified;
        }
        set {
            this.mediaBypassFieldSpecified = value;
        }
    }

    public string MediationServerLegPosition {
        get {
            return this.mediationServerLegPositionField;
        }
        set {
            this.mediationServerLegPositionField = value;
        }
    }
    
    public string SourcePool {
        get {
            return this.sourcePoolField;
        }
        set {
            this.sourcePoolField = value;
        }
    }
    
    public string FrontEnds {
        get {
            return this.frontEndsField;
        }
        set {
            this.frontEndsField = value;
        }
    }
    
    public string Pools {
        get {
            return this.poolsField;
        }
        set {
            this.poolsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Originator {
        get {
            return this.originatorField;
        }
        set {
            this.originatorField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class ResponseCodeType {
    
    private ushort codeField;
    
    private string valueField;
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public ushort Code {
        get {
            return this.codeField;
        }
        set {
            this.codeField = value;
        }
    }
    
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
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class MessageProperties {
    
    private ResponseCodeType responseCodeField;
    
    private string mSDiagnosticsField;
    
    private string mSDiagnosticsClientField;
    
    private string mSDiagnosticsPublicField;
    
    public ResponseCodeType ResponseCode {
        get {
            return this.responseCodeField;
        }
        set {
            this.responseCodeField = value;
        }
    }
    
    public string MSDiagnostics {
        get {
            return this.mSDiagnosticsField;
        }
        set {
            this.mSDiagnosticsField = value;
        }
    }
    
    public string MSDiagnosticsClient {
        get {
            return this.mSDiagnosticsClientField;
        }
        set {
            this.mSDiagnosticsClientField = value;
        }
    }
    
    public string MSDiagnosticsPublic {
        get {
            return this.mSDiagnosticsPublicField;
        }
        set {
            this.mSDiagnosticsPublicField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class BandwidthType {
    
    private long averageField;
    
    private bool averageFieldSpecified;
    
    private long maximumField;
    
    private bool maximumFieldSpecified;
    
    private int multiplexedField;
    
    private bool multiplexedFieldSpecified;
    
    public long Average {
        get {
            return this.averageField;
        }
        set {
            this.averageField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool AverageSpecified {
        get {
            return this.averageFieldSpecified;
        }
        set {
            this.averageFieldSpecified = value;
        }
    }
    
    public long Maximum {
        get {
            return this.maximumField;
        }
        set {
            this.maximumField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaximumSpecified {
        get {
            return this.maximumFieldSpecified;
        }
        set {
            this.maximumFieldSpecified = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int Multiplexed {
        get {
            return this.multiplexedField;
        }
        set {
            this.multiplexedField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MultiplexedSpecified {
        get {
            return this.multiplexedFieldSpecified;
        }
        set {
            this.multiplexedFieldSpecified = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class StartPropertiesType {
    
    private ProtocolTypes protocolField;
    
    private BandwidthType bandwidthField;
    
    private CodecType[] codecField;
    
    private string referredByField;
    
    private string replacesField;
    
    private string[] viaField;
    
    public ProtocolTypes Protocol {
        get {
            return this.protocolField;
        }
        set {
            this.protocolField = value;
        }
    }
    
    public BandwidthType Bandwidth {
        get {
            return this.bandwidthField;
        }
        set {
            this.bandwidthField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("Codec")]
    public CodecType[] Codec {
        get {
            return this.codecField;
        }
        set {
            this.codecField = value;
        }
    }
    
    public string ReferredBy {
        get {
            return this.referredByField;
        }
        set {
            this.referredByField = value;
        }
    }
    
    public string Replaces {
        get {
            return this.replacesField;
        }
        set {
            this.replacesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("Via")]
    public string[] Via {
        get {
            return this.viaField;
        }
        set {
            this.viaField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class CodecType {
    
    private int bandwidthField;
    
    private bool bandwidthFieldSpecified;
    
    private int maxBandwidthField;
    
    private bool maxBandwidthFieldSpecified;
    
    private string nameField;
    
    private int payLoadTypeField;
    
    private bool payLoadTypeFieldSpecified;
    
    public int Bandwidth {
        get {
            return this.bandwidthField;
        }
        set {
            this.bandwidthField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool BandwidthSpecified {
        get {
            return this.bandwidthFieldSpecified;
        }
        set {
            this.bandwidthFieldSpecified = value;
        }
    }
    
    public int MaxBandwidth {
        get {
            return this.maxBandwidthField;
        }
        set {
            this.maxBandwidthField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxBandwidthSpecified {
        get {
            return this.maxBandwidthFieldSpecified;
        }
        set {
            this.maxBandwidthFieldSpecified = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int PayLoadType {
        get {
            return this.payLoadTypeField;
        }
        set {
            this.payLoadTypeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PayLoadTypeSpecified {
        get {
            return this.payLoadTypeFieldSpecified;
        }
        set {
            this.payLoadTypeFieldSpecified = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class StartOrUpdateType {
    
    private EndPointType fromField;
    
    private EndPointType toField;
    
    private StartPropertiesType propertiesField;
    
    private string typeField;
    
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
    
    public StartPropertiesType Properties {
        get {
            return this.propertiesField;
        }
        set {
            this.propertiesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Type {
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
public class EndPointType {
    
    private string idField;
    
    private string ePIdField;
    
    private string uRIField;
    
    private string contactField;
    
    private string ipField;
    
    private string portField;
    
    private string ePTypeField;
    
    private string relayField;
    
    private string relayPortField;
    
    private string reflexiveIPField;
    
    private string reflexivePortField;
    
    private UserAgentType userAgentField;
    
    private bool incallEnabledField;
    
    private bool incallEnabledFieldSpecified;
    
    private string tenantIdField;

    private string trunkField;

    private string hostIPField;

    private string hostPortField;

    private bool wirelessField;
    
    private bool wirelessFieldSpecified;

    private string pAIField;
    
    public string Id {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
    
    public string EPId {
        get {
            return this.ePIdField;
        }
        set {
            this.ePIdField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
    public string URI {
        get {
            return this.uRIField;
        }
        set {
            this.uRIField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
    public string Contact {
        get {
            return this.contactField;
        }
        set {
            this.contactField = value;
        }
    }
    
    public string IP {
        get {
            return this.ipField;
        }
        set {
            this.ipField = value;
        }
    }
    
    public string Port {
        get {
            return this.portField;
        }
        set {
            this.portField = value;
        }
    }
    
    public string EPType {
        get {
            return this.ePTypeField;
        }
        set {
            this.ePTypeField = value;
        }
    }
    
    public string Relay {
        get {
            return this.relayField;
        }
        set {
            this.relayField = value;
        }
    }
    
    public string RelayPort {
        get {
            return this.relayPortField;
        }
        set {
            this.relayPortField = value;
        }
    }
    
    public string ReflexiveIP {
        get {
            return this.reflexiveIPField;
        }
        set {
            this.reflexiveIPField = value;
        }
    }
    
    public string ReflexivePort {
        get {
            return this.reflexivePortField;
        }
        set {
            this.reflexivePortField = value;
        }
    }
    
    public UserAgentType UserAgent {
        get {
            return this.userAgentField;
        }
        set {
            this.userAgentField = value;
        }
    }
    
    public bool IncallEnabled {
        get {
            return this.incallEnabledField;
        }
        set {
            this.incallEnabledField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool IncallEnabledSpecified {
        get {
            return this.incallEnabledFieldSpecified;
        }
        set {
            this.incallEnabledFieldSpecified = value;
        }
    }
    
    public string TenantId {
        get {
            return this.tenantIdField;
        }
        set {
            this.tenantIdField = value;
        }
    }

    public string Trunk {
        get {
            return this.trunkField;
        }
        set {
            this.trunkField = value;
        }
    }

    public string HostIP {
        get {
            return this.hostIPField;
        }
        set {
            this.hostIPField = value;
        }
    }

    public string HostPort {
        get {
            return this.hostPortField;
        }
        set {
            this.hostPortField = value;
        }
    }

    public bool Wireless {
        get {
            return this.wirelessField;
        }
        set {
            this.wirelessField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool WirelessSpecified {
        get {
            return this.wirelessFieldSpecified;
        }
        set {
            this.wirelessFieldSpecified = value;
        }
    }

    public string PAI {
        get {
            return this.pAIField;
        }
        set {
            this.pAIField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class UserAgentType {
    
    private uint typeField;
    
    private bool typeFieldSpecified;
    
    private string valueField;
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint Type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool TypeSpecified {
        get {
            return this.typeFieldSpecified;
        }
        set {
            this.typeFieldSpecified = value;
        }
    }
    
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
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class EndedType {
    
    private EndPointType[] endPointField;
    
    private EndPointType fromField;
    
    private EndPointType toField;
    
    private EndedProperties propertiesField;
    
    private ConnectionModalities typeField;
    
    [System.Xml.Serialization.XmlElementAttribute("EndPoint")]
    public EndPointType[] EndPoint {
        get {
            return this.endPointField;
        }
        set {
            this.endPointField = value;
        }
    }
    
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
    
    public EndedProperties Properties {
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
public class EndedProperties {
    
    private string mSDiagnosticsField;
    
    private string mSDiagnosticsClientField;
    
    private string mSDiagnosticsPublicField;
    
    public string MSDiagnostics {
        get {
            return this.mSDiagnosticsField;
        }
        set {
            this.mSDiagnosticsField = value;
        }
    }
    
    public string MSDiagnosticsClient {
        get {
            return this.mSDiagnosticsClientField;
        }
        set {
            this.mSDiagnosticsClientField = value;
        }
    }
    
    public string MSDiagnosticsPublic {
        get {
            return this.mSDiagnosticsPublicField;
        }
        set {
            this.mSDiagnosticsPublicField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class ErrorProperties {
    
    private int responseCodeField;

    private bool responseCodeFieldSpecified;
    
    private string responsePhraseField;
    
    private string mSDiagnosticsField;
    
    private string mSDiagnosticsClientField;
    
    private string mSDiagnosticsPublicField;
    
    public int ResponseCode {
        get {
            return this.responseCodeField;
        }
        set {
            this.responseCodeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ResponseCodeSpecified {
        get {
            return this.responseCodeFieldSpecified;
        }
        set {
            this.responseCodeFieldSpecified = value;
        }
    }
    
    public string ResponsePhrase {
        get {
            return this.responsePhraseField;
        }
        set {
            this.responsePhraseField = value;
        }
    }
    
    public string MSDiagnostics {
        get {
            return this.mSDiagnosticsField;
        }
        set {
            this.mSDiagnosticsField = value;
        }
    }
    
    public string MSDiagnosticsClient {
        get {
            return this.mSDiagnosticsClientField;
        }
        set {
            this.mSDiagnosticsClientField = value;
        }
    }
    
    public string MSDiagnosticsPublic {
        get {
            return this.mSDiagnosticsPublicField;
        }
        set {
            this.mSDiagnosticsPublicField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class ErrorEndPointType {
    
    private string idField;
    
    private string ePIdField;
    
    private string uRIField;
    
    private string contactField;
    
    private string ipField;
    
    private string portField;
    
    private string ePTypeField;
    
    private string relayField;
    
    private string relayPortField;
    
    private string reflexiveIPField;
    
    private string reflexivePortField;
    
    private UserAgentType userAgentField;
    
    private bool incallEnabledField;
    
    private bool incallEnabledFieldSpecified;
    
    private string tenantIdField;

    private string trunkField;

    private string hostIPField;

    private string hostPortField;

    private bool wirelessField;
    
    private bool wirelessFieldSpecified;

    private string pAIField;
    
    public string Id {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
    
    public string EPId {
        get {
            return this.ePIdField;
        }
        set {
            this.ePIdField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
    public string URI {
        get {
            return this.uRIField;
        }
        set {
            this.uRIField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
    public string Contact {
        get {
            return this.contactField;
        }
        set {
            this.contactField = value;
        }
    }
    
    public string IP {
        get {
            return this.ipField;
        }
        set {
            this.ipField = value;
        }
    }
    
    public string Port {
        get {
            return this.portField;
        }
        set {
            this.portField = value;
        }
    }
    
    public string EPType {
        get {
            return this.ePTypeField;
        }
        set {
            this.ePTypeField = value;
        }
    }
    
    public string Relay {
        get {
            return this.relayField;
        }
        set {
            this.relayField = value;
        }
    }
    
    public string RelayPort {
        get {
            return this.relayPortField;
        }
        set {
            this.relayPortField = value;
        }
    }
    
    public string ReflexiveIP {
        get {
            return this.reflexiveIPField;
        }
        set {
            this.reflexiveIPField = value;
        }
    }
    
    public string ReflexivePort {
        get {
            return this.reflexivePortField;
        }
        set {
            this.reflexivePortField = value;
        }
    }
    
    public UserAgentType UserAgent {
        get {
            return this.userAgentField;
        }
        set {
            this.userAgentField = value;
        }
    }
    
    public bool IncallEnabled {
        get {
            return this.incallEnabledField;
        }
        set {
            this.incallEnabledField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool IncallEnabledSpecified {
        get {
            return this.incallEnabledFieldSpecified;
        }
        set {
            this.incallEnabledFieldSpecified = value;
        }
    }
    
    public string TenantId {
        get {
            return this.tenantIdField;
        }
        set {
            this.tenantIdField = value;
        }
    }

    public string Trunk {
        get {
            return this.trunkField;
        }
        set {
            this.trunkField = value;
        }
    }

    public string HostIP {
        get {
            return this.hostIPField;
        }
        set {
            this.hostIPField = value;
        }
    }

    public string HostPort {
        get {
            return this.hostPortField;
        }
        set {
            this.hostPortField = value;
        }
    }

    public bool Wireless {
        get {
            return this.wirelessField;
        }
        set {
            this.wirelessField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool WirelessSpecified {
        get {
            return this.wirelessFieldSpecified;
        }
        set {
            this.wirelessFieldSpecified = value;
        }
    }

    public string PAI {
        get {
            return this.pAIField;
        }
        set {
            this.pAIField = value;
        }
    }
}
