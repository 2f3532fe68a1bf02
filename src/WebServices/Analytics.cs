namespace WebServices
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.ServiceModel;
    
    [Serializable()]
    [DesignerCategory("code")]
    [GeneratedCode("svcutil", "3.0.4506.2152")]
    [DebuggerStepThrough()]
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")]
    public class SupportedAnalyticsModules {
        
        private string[] analyticsModuleContentSchemaLocationField;
        
        private ConfigDescription[] analyticsModuleDescriptionField;
        
        private SupportedAnalyticsModulesExtension extensionField;
        
        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement("AnalyticsModuleContentSchemaLocation", DataType="anyURI", Order=0)]
        public string[] AnalyticsModuleContentSchemaLocation {
            get {
                return this.analyticsModuleContentSchemaLocationField;
            }
            set {
                this.analyticsModuleContentSchemaLocationField = value;
            }
        }

        [XmlElement("AnalyticsModuleDescription", Order=1)]
        public ConfigDescription[] AnalyticsModuleDescription {
            get {
                return this.analyticsModuleDescriptionField;
            }
            set {
                this.analyticsModuleDescriptionField = value;
            }
        }
        
        [XmlElement(Order=2)]
        public SupportedAnalyticsModulesExtension Extension {
            get {
                return this.extensionField;
            }
            set {
                this.extensionField = value;
            }
        }
        
        [XmlAnyAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
            }
        }
    }
    
    [Serializable()]
    [DesignerCategory("code")]
    [GeneratedCode("svcutil", "3.0.4506.2152")]
    [DebuggerStepThrough()]
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")]
    public class SupportedRulesExtension {
        
        private System.Xml.XmlElement[] anyField;

        [XmlAnyElement(Order=0)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }
    
    [Serializable()]
    [DesignerCategory("code")]
    [GeneratedCode("svcutil", "3.0.4506.2152")]
    [DebuggerStepThrough()]
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")]
    public class MessageDescriptionExtension {
        
        private System.Xml.XmlElement[] anyField;

        [XmlAnyElement(Order=0)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }
    
    [Serializable()]
    [DesignerCategory("code")]
    [GeneratedCode("svcutil", "3.0.4506.2152")]
    [DebuggerStepThrough()]
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")]
    public class MessageDescription {
        
        private ItemListDescription sourceField;
        
        private ItemListDescription keyField;
        
        private ItemListDescription dataField;
        
        private MessageDescriptionExtension extensionField;
        
        private bool isPropertyField;
        
        private bool isPropertyFieldSpecified;
        
        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement(Order=0)]
        public ItemListDescription Source {
            get {
                return this.sourceField;
            }
            set {
                this.sourceField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public ItemListDescription Key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        [XmlElement(Order=2)]
        public ItemListDescription Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
        
        [XmlElement(Order=3)]
        public MessageDescriptionExtension Extension {
            get {
                return this.extensionField;
            }
            set {
                this.extensionField = value;
            }
        }
        
        [XmlAttribute()]
        public bool IsProperty {
            get {
                return this.isPropertyField;
            }
            set {
                this.isPropertyField = value;
            }
        }
        
        [XmlIgnore()]
        public bool IsPropertySpecified {
            get {
                return this.isPropertyFieldSpecified;
            }
            set {
                this.isPropertyFieldSpecified = value;
            }
        }
        
        [XmlAnyAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
            }
        }
    }
    
    [Serializable()]
    [DesignerCategory("code")]
    [GeneratedCode("svcutil", "3.0.4506.2152")]
    [DebuggerStepThrough()]
    [XmlType(AnonymousType=true, Namespace="http://www.onvif.org/ver10/schema")]
    public class ItemListDescriptionElementItemDescription {
        
        private string nameField;
        
        private System.Xml.XmlQualifiedName typeField;

        [XmlAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [XmlAttribute()]
        public System.Xml.XmlQualifiedName Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
    
    [Serializable()]
    [DesignerCategory("code")]
    [GeneratedCode("svcutil", "3.0.4506.2152")]
    [DebuggerStepThrough()]
    [XmlType(AnonymousType=true, Namespace="http://www.onvif.org/ver10/schema")]
    public class ConfigDescriptionMessages : MessageDescription {
        
        private string parentTopicField;

        [XmlElement(Order=0)]
        public string ParentTopic {
            get {
                return this.parentTopicField;
            }
            set {
                this.parentTopicField = value;
            }
        }
    }
    
    [MessageContract(WrapperName="CreateRules", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)]
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class CreateRulesRequest {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=0)]
        public string ConfigurationToken;
        
        [XmlElement("Rule")]
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=1)]
        public Config[] Rule;
        
        public CreateRulesRequest() {
        }
        
        public CreateRulesRequest(string ConfigurationToken, Config[] Rule) {
            this.ConfigurationToken = ConfigurationToken;
            this.Rule = Rule;
        }
    }
    
    [MessageContract(WrapperName="CreateRulesResponse", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)]
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class CreateRulesResponse {
        
        public CreateRulesResponse() {
        }
    }
    
    [MessageContract(WrapperName="DeleteRules", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)]
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class DeleteRulesRequest {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=0)]
        public string ConfigurationToken;
        
        [XmlElement("RuleName")]
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=1)]
        public string[] RuleName;
        
        public DeleteRulesRequest() {
        }
        
        public DeleteRulesRequest(string ConfigurationToken, string[] RuleName) {
            this.ConfigurationToken = ConfigurationToken;
            this.RuleName = RuleName;
        }
    }
    
    [MessageContract(WrapperName="DeleteRulesResponse", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)]
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class DeleteRulesResponse {
        
        public DeleteRulesResponse() {
        }
    }
    
    [MessageContract(WrapperName="GetRules", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)]
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class GetRulesRequest {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=0)]
        public string ConfigurationToken;
        
        public GetRulesRequest() {
        }
        
        public GetRulesRequest(string ConfigurationToken) {
            this.ConfigurationToken = ConfigurationToken;
        }
    }
    
    [MessageContract(WrapperName="GetRulesResponse", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)]
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class GetRulesResponse {
        
        [XmlElement("Rule")]
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=0)]
        public Config[] Rule;
        
        public GetRulesResponse() {
        }
        
        public GetRulesResponse(Config[] Rule) {
            this.Rule = Rule;
        }
    }
    
    [MessageContract(WrapperName="ModifyRules", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)]
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class ModifyRulesRequest {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=0)]
        public string ConfigurationToken;
        
        [XmlElement("Rule")]
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=1)]
        public Config[] Rule;
        
        public ModifyRulesRequest() {
        }
        
        public ModifyRulesRequest(string ConfigurationToken, Config[] Rule) {
            this.ConfigurationToken = ConfigurationToken;
            this.Rule = Rule;
        }
    }
    
    [MessageContract(WrapperName="ModifyRulesResponse", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)]
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class ModifyRulesResponse {
        
        public ModifyRulesResponse() {
        }
    }
    
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class RuleEnginePortClient : System.ServiceModel.ClientBase<RuleEnginePort>, RuleEnginePort {
        
        public RuleEnginePortClient() {
        }
        
        public RuleEnginePortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public RuleEnginePortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RuleEnginePortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RuleEnginePortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public SupportedRules GetSupportedRules(string ConfigurationToken) {
            return base.Channel.GetSupportedRules(ConfigurationToken);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CreateRulesResponse RuleEnginePort.CreateRules(CreateRulesRequest request) {
            return base.Channel.CreateRules(request);
        }
        
        public void CreateRules(string ConfigurationToken, Config[] Rule) {
            CreateRulesRequest inValue = new CreateRulesRequest();
            inValue.ConfigurationToken = ConfigurationToken;
            inValue.Rule = Rule;
            CreateRulesResponse retVal = ((RuleEnginePort)(this)).CreateRules(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        DeleteRulesResponse RuleEnginePort.DeleteRules(DeleteRulesRequest request) {
            return base.Channel.DeleteRules(request);
        }
        
        public void DeleteRules(string ConfigurationToken, string[] RuleName) {
            DeleteRulesRequest inValue = new DeleteRulesRequest();
            inValue.ConfigurationToken = ConfigurationToken;
            inValue.RuleName = RuleName;
            DeleteRulesResponse retVal = ((RuleEnginePort)(this)).DeleteRules(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetRulesResponse RuleEnginePort.GetRules(GetRulesRequest request) {
            return base.Channel.GetRules(request);
        }
        
        public Config[] GetRules(string ConfigurationToken) {
            GetRulesRequest inValue = new GetRulesRequest();
            inValue.ConfigurationToken = ConfigurationToken;
            GetRulesResponse retVal = ((RuleEnginePort)(this)).GetRules(inValue);
            return retVal.Rule;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        ModifyRulesResponse RuleEnginePort.ModifyRules(ModifyRulesRequest request) {
            return base.Channel.ModifyRules(request);
        }
        
        public void ModifyRules(string ConfigurationToken, Config[] Rule) {
            ModifyRulesRequest inValue = new ModifyRulesRequest();
            inValue.ConfigurationToken = ConfigurationToken;
            inValue.Rule = Rule;
            ModifyRulesResponse retVal = ((RuleEnginePort)(this)).ModifyRules(inValue);
        }
    }
    
    [MessageContract(WrapperName="CreateAnalyticsModules", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)]
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class CreateAnalyticsModulesRequest {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=0)]
        public string ConfigurationToken;
        
        [XmlElement("AnalyticsModule")]
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=1)]
        public Config[] AnalyticsModule;
        
        public CreateAnalyticsModulesRequest() {
        }
        
        public CreateAnalyticsModulesRequest(string ConfigurationToken, Config[] AnalyticsModule) {
            this.ConfigurationToken = ConfigurationToken;
            this.AnalyticsModule = AnalyticsModule;
        }
    }
    
    [MessageContract(WrapperName="DeleteAnalyticsModules", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)]
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class DeleteAnalyticsModulesRequest {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=0)]
        public string ConfigurationToken;
        
        [XmlElement("AnalyticsModuleName")]
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=1)]
        public string[] AnalyticsModuleName;
        
        public DeleteAnalyticsModulesRequest() {
        }
        
        public DeleteAnalyticsModulesRequest(string ConfigurationToken, string[] AnalyticsModuleName) {
            this.ConfigurationToken = ConfigurationToken;
            this.AnalyticsModuleName = AnalyticsModuleName;
        }
    }
    
    [MessageContract(WrapperName="DeleteAnalyticsModulesResponse", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)]
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class DeleteAnalyticsModulesResponse {
        
        public DeleteAnalyticsModulesResponse() {
        }
    }
    
    [MessageContract(WrapperName="GetAnalyticsModules", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)]
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class GetAnalyticsModulesRequest {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=0)]
        public string ConfigurationToken;
        
        public GetAnalyticsModulesRequest() {
        }
        
        public GetAnalyticsModulesRequest(string ConfigurationToken) {
            this.ConfigurationToken = ConfigurationToken;
        }
    }
    
    [MessageContract(WrapperName="GetAnalyticsModulesResponse", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)]
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class GetAnalyticsModulesResponse {
        
        [XmlElement("AnalyticsModule")]
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=0)]
        public Config[] AnalyticsModule;
        
        public GetAnalyticsModulesResponse() {
        }
        
        public GetAnalyticsModulesResponse(Config[] AnalyticsModule) {
            this.AnalyticsModule = AnalyticsModule;
        }
    }
    
    [MessageContract(WrapperName="ModifyAnalyticsModules", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)]
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class ModifyAnalyticsModulesRequest {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=0)]
        public string ConfigurationToken;
        
        [XmlElement("AnalyticsModule")]
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Order=1)]
        public Config[] AnalyticsModule;
        
        public ModifyAnalyticsModulesRequest() {
        }
        
        public ModifyAnalyticsModulesRequest(string ConfigurationToken, Config[] AnalyticsModule) {
            this.ConfigurationToken = ConfigurationToken;
            this.AnalyticsModule = AnalyticsModule;
        }
    }
    
    [MessageContract(WrapperName="ModifyAnalyticsModulesResponse", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)]
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class ModifyAnalyticsModulesResponse {
        
        public ModifyAnalyticsModulesResponse() {
        }
    }
    
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class AnalyticsEnginePortClient : System.ServiceModel.ClientBase<AnalyticsEnginePort>, AnalyticsEnginePort {
        
        public AnalyticsEnginePortClient() {
        }
        
        public AnalyticsEnginePortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AnalyticsEnginePortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AnalyticsEnginePortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AnalyticsEnginePortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public SupportedAnalyticsModules GetSupportedAnalyticsModules(string ConfigurationToken) {
            return base.Channel.GetSupportedAnalyticsModules(ConfigurationToken);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CreateAnalyticsModulesResponse AnalyticsEnginePort.CreateAnalyticsModules(CreateAnalyticsModulesRequest request) {
            return base.Channel.CreateAnalyticsModules(request);
        }
        
        public void CreateAnalyticsModules(string ConfigurationToken, Config[] AnalyticsModule) {
            CreateAnalyticsModulesRequest inValue = new CreateAnalyticsModulesRequest();
            inValue.ConfigurationToken = ConfigurationToken;
            inValue.AnalyticsModule = AnalyticsModule;
            CreateAnalyticsModulesResponse retVal = ((AnalyticsEnginePort)(this)).CreateAnalyticsModules(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        DeleteAnalyticsModulesResponse AnalyticsEnginePort.DeleteAnalyticsModules(DeleteAnalyticsModulesRequest request) {
            return base.Channel.DeleteAnalyticsModules(request);
        }
        
        public void DeleteAnalyticsModules(string ConfigurationToken, string[] AnalyticsModuleName) {
            DeleteAnalyticsModulesRequest inValue = new DeleteAnalyticsModulesRequest();
            inValue.ConfigurationToken = ConfigurationToken;
            inValue.AnalyticsModuleName = AnalyticsModuleName;
            DeleteAnalyticsModulesResponse retVal = ((AnalyticsEnginePort)(this)).DeleteAnalyticsModules(inValue);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetAnalyticsModulesResponse AnalyticsEnginePort.GetAnalyticsModules(GetAnalyticsModulesRequest request) {
            return base.Channel.GetAnalyticsModules(request);
        }
        
        public Config[] GetAnalyticsModules(string ConfigurationToken) {
            GetAnalyticsModulesRequest inValue = new GetAnalyticsModulesRequest();
            inValue.ConfigurationToken = ConfigurationToken;
            GetAnalyticsModulesResponse retVal = ((AnalyticsEnginePort)(this)).GetAnalyticsModules(inValue);
            return retVal.AnalyticsModule;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        ModifyAnalyticsModulesResponse AnalyticsEnginePort.ModifyAnalyticsModules(ModifyAnalyticsModulesRequest request) {
            return base.Channel.ModifyAnalyticsModules(request);
        }
        
        public void ModifyAnalyticsModules(string ConfigurationToken, Config[] AnalyticsModule) {
            ModifyAnalyticsModulesRequest inValue = new ModifyAnalyticsModulesRequest();
            inValue.ConfigurationToken = ConfigurationToken;
            inValue.AnalyticsModule = AnalyticsModule;
            ModifyAnalyticsModulesResponse retVal = ((AnalyticsEnginePort)(this)).ModifyAnalyticsModules(inValue);
        }
    }
}
