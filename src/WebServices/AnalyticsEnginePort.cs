namespace WebServices {
    using System;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum CapabilityCategory {
        
        /// <remarks/>
        All,
        
        /// <remarks/>
        Analytics,
        
        /// <remarks/>
        Device,
        
        /// <remarks/>
        Events,
        
        /// <remarks/>
        Imaging,
        
        /// <remarks/>
        Media,
        
        /// <remarks/>
        PTZ,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum AutoFocusMode {
        
        /// <remarks/>
        AUTO,
        
        /// <remarks/>
        MANUAL,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum BacklightCompensationMode {
        
        /// <remarks/>
        OFF,
        
        /// <remarks/>
        ON,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum AudioEncoding {
        
        /// <remarks/>
        G711,
        
        /// <remarks/>
        G726,
        
        /// <remarks/>
        AAC,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver20/analytics/wsdl", ConfigurationName="WebServices.AnalyticsEnginePort")]
    public interface AnalyticsEnginePort {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/GetSupportedAnalyticsModules", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.MessageDescription))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="SupportedAnalyticsModules")]
        WebServices.SupportedAnalyticsModules GetSupportedAnalyticsModules(string ConfigurationToken);
        
        // CODEGEN: Generating message contract since message AnalyticsEnginePort_CreateAnalyticsModules_InputMessage has more than one message part.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/CreateAnalyticsModules", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.MessageDescription))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        CreateAnalyticsModulesResponse CreateAnalyticsModules(CreateAnalyticsModulesRequest request);
        
        // CODEGEN: Generating message contract since message AnalyticsEnginePort_DeleteAnalyticsModules_InputMessage has more than one message part.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/DeleteAnalyticsModules", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.MessageDescription))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        DeleteAnalyticsModulesResponse DeleteAnalyticsModules(DeleteAnalyticsModulesRequest request);
        
        // CODEGEN: Generating message contract since message AnalyticsEnginePort_GetAnalyticsModules_InputMessage has more than one message part.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/GetAnalyticsModules", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.MessageDescription))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="AnalyticsModule")]
        GetAnalyticsModulesResponse GetAnalyticsModules(GetAnalyticsModulesRequest request);
        
        // CODEGEN: Generating message contract since message AnalyticsEnginePort_ModifyAnalyticsModules_InputMessage has more than one message part.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/ModifyAnalyticsModules", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.MessageDescription))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        ModifyAnalyticsModulesResponse ModifyAnalyticsModules(ModifyAnalyticsModulesRequest request);
    }
}
