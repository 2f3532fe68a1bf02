namespace WebServices {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Xml;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEventPropertiesResponse", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
    public class GetEventPropertiesResponse {
        
        [System.Xml.Serialization.XmlElementAttribute("TopicNamespaceLocation", DataType="anyURI")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
        public string[] TopicNamespaceLocation;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=1)]
        public bool FixedTopicSet;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/t-1", Order=2)]
        public WebServices.TopicSetType TopicSet;
        
        [System.Xml.Serialization.XmlElementAttribute("TopicExpressionDialect", DataType="anyURI")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=3)]
        public string[] TopicExpressionDialect;
        
        [System.Xml.Serialization.XmlElementAttribute("MessageContentFilterDialect", DataType="anyURI")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=4)]
        public string[] MessageContentFilterDialect;
        
        [System.Xml.Serialization.XmlElementAttribute("ProducerPropertiesFilterDialect", DataType="anyURI")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=5)]
        public string[] ProducerPropertiesFilterDialect;
        
        [System.Xml.Serialization.XmlElementAttribute("MessageContentSchemaLocation", DataType="anyURI")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=6)]
        public string[] MessageContentSchemaLocation;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=7)]
        public System.Xml.XmlElement[] Any;
        
        public GetEventPropertiesResponse() {
        }
        
        public GetEventPropertiesResponse(string[] TopicNamespaceLocation, bool FixedTopicSet, WebServices.TopicSetType TopicSet, string[] TopicExpressionDialect, string[] MessageContentFilterDialect, string[] ProducerPropertiesFilterDialect, string[] MessageContentSchemaLocation, System.Xml.XmlElement[] Any) {
            this.TopicNamespaceLocation = TopicNamespaceLocation;
            this.FixedTopicSet = FixedTopicSet;
            this.TopicSet = TopicSet;
            this.TopicExpressionDialect = TopicExpressionDialect;
            this.MessageContentFilterDialect = MessageContentFilterDialect;
            this.ProducerPropertiesFilterDialect = ProducerPropertiesFilterDialect;
            this.MessageContentSchemaLocation = MessageContentSchemaLocation;
            this.Any = Any;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class EventPortTypeClient : System.ServiceModel.ClientBase<WebServices.EventPortType>, WebServices.EventPortType {
        
        public EventPortTypeClient() {
        }
        
        public EventPortTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public EventPortTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public EventPortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public EventPortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WebServices.CreatePullPointSubscriptionResponse WebServices.EventPortType.CreatePullPointSubscription(WebServices.CreatePullPointSubscriptionRequest request) {
            return base.Channel.CreatePullPointSubscription(request);
        }
        
        public WebServices.EndpointReferenceType CreatePullPointSubscription(WebServices.FilterType Filter, string InitialTerminationTime, WebServices.CreatePullPointSubscriptionSubscriptionPolicy SubscriptionPolicy, ref System.Xml.XmlElement[] Any, out System.DateTime CurrentTime, out System.Nullable<System.DateTime> TerminationTime) {
            WebServices.CreatePullPointSubscriptionRequest inValue = new WebServices.CreatePullPointSubscriptionRequest();
            inValue.Filter = Filter;
            inValue.InitialTerminationTime = InitialTerminationTime;
            inValue.SubscriptionPolicy = SubscriptionPolicy;
            inValue.Any = Any;
            WebServices.CreatePullPointSubscriptionResponse retVal = ((WebServices.EventPortType)(this)).CreatePullPointSubscription(inValue);
            CurrentTime = retVal.CurrentTime;
            TerminationTime = retVal.TerminationTime;
            Any = retVal.Any;
            return retVal.SubscriptionReference;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WebServices.GetEventPropertiesResponse WebServices.EventPortType.GetEventProperties(WebServices.GetEventPropertiesRequest request) {
            return base.Channel.GetEventProperties(request);
        }
        
        public string[] GetEventProperties(out bool FixedTopicSet, out WebServices.TopicSetType TopicSet, out string[] TopicExpressionDialect, out string[] MessageContentFilterDialect, out string[] ProducerPropertiesFilterDialect, out string[] MessageContentSchemaLocation, out System.Xml.XmlElement[] Any) {
            WebServices.GetEventPropertiesRequest inValue = new WebServices.GetEventPropertiesRequest();
            WebServices.GetEventPropertiesResponse retVal = ((WebServices.EventPortType)(this)).GetEventProperties(inValue);
            FixedTopicSet = retVal.FixedTopicSet;
            TopicSet = retVal.TopicSet;
            TopicExpressionDialect = retVal.TopicExpressionDialect;
            MessageContentFilterDialect = retVal.MessageContentFilterDialect;
            ProducerPropertiesFilterDialect = retVal.ProducerPropertiesFilterDialect;
            MessageContentSchemaLocation = retVal.MessageContentSchemaLocation;
            Any = retVal.Any;
            return retVal.TopicNamespaceLocation;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="PullMessages", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
    public class PullMessagesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
        public string Timeout;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=1)]
        public int MessageLimit;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public System.Xml.XmlElement[] Any;
        
        public PullMessagesRequest() {
        }
        
        public PullMessagesRequest(string Timeout, int MessageLimit, System.Xml.XmlElement[] Any) {
            this.Timeout = Timeout;
            this.MessageLimit = MessageLimit;
            this.Any = Any;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="PullMessagesResponse", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
    public class PullMessagesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
        public System.DateTime CurrentTime;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=1)]
        public System.DateTime TerminationTime;
        
        [System.Xml.Serialization.XmlElementAttribute("NotificationMessage")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=2)]
        public WebServices.NotificationMessageHolderType[] NotificationMessage;
        
        public PullMessagesResponse() {
        }
        
        public PullMessagesResponse(System.DateTime CurrentTime, System.DateTime TerminationTime, WebServices.NotificationMessageHolderType[] NotificationMessage) {
            this.CurrentTime = CurrentTime;
            this.TerminationTime = TerminationTime;
            this.NotificationMessage = NotificationMessage;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class PullPointSubscriptionClient : System.ServiceModel.ClientBase<WebServices.PullPointSubscription>, WebServices.PullPointSubscription {
        
        public PullPointSubscriptionClient() {
        }
        
        public PullPointSubscriptionClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public PullPointSubscriptionClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PullPointSubscriptionClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PullPointSubscriptionClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WebServices.PullMessagesResponse WebServices.PullPointSubscription.PullMessages(WebServices.PullMessagesRequest request) {
            return base.Channel.PullMessages(request);
        }
        
        public System.DateTime PullMessages(string Timeout, int MessageLimit, System.Xml.XmlElement[] Any, out System.DateTime TerminationTime, out WebServices.NotificationMessageHolderType[] NotificationMessage) {
            WebServices.PullMessagesRequest inValue = new WebServices.PullMessagesRequest();
            inValue.Timeout = Timeout;
            inValue.MessageLimit = MessageLimit;
            inValue.Any = Any;
            WebServices.PullMessagesResponse retVal = ((WebServices.PullPointSubscription)(this)).PullMessages(inValue);
            TerminationTime = retVal.TerminationTime;
            NotificationMessage = retVal.NotificationMessage;
            return retVal.CurrentTime;
        }
        
        public void SetSynchronizationPoint() {
            base.Channel.SetSynchronizationPoint();
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ImagingPortClient : System.ServiceModel.ClientBase<WebServices.ImagingPort>, WebServices.ImagingPort {
        
        public ImagingPortClient() {
        }
        
        public ImagingPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ImagingPortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ImagingPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ImagingPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public ImagingSettings20 GetImagingSettings(string VideoSourceToken) {
            return base.Channel.GetImagingSettings(VideoSourceToken);
        }

        public void SetImagingSettings(string VideoSourceToken, ImagingSettings20 ImagingSettings, bool ForcePersistence) {
            base.Channel.SetImagingSettings(VideoSourceToken, ImagingSettings, ForcePersistence);
        }

        public ImagingOptions20 GetOptions(string VideoSourceToken) {
            return base.Channel.GetOptions(VideoSourceToken);
        }

        public void Move(string VideoSourceToken, FocusMove Focus) {
            base.Channel.Move(VideoSourceToken, Focus);
        }

        public MoveOptions20 GetMoveOptions(string VideoSourceToken) {
            return base.Channel.GetMoveOptions(VideoSourceToken);
        }

        public void Stop(string VideoSourceToken) {
            base.Channel.Stop(VideoSourceToken);
        }

        public ImagingStatus20 GetStatus(string VideoSourceToken) {
            return base.Channel.GetStatus(VideoSourceToken);
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVideoSourcesResponse", WrapperNamespace="http://www.onvif.org/ver10/media/wsdl", IsWrapped=true)]
    public class GetVideoSourcesResponse1 {
        
        [System.Xml.Serialization.XmlElementAttribute("VideoSources")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/media/wsdl", Order=0)]
        public VideoSource[] VideoSources;
        
        public GetVideoSourcesResponse1() {
        }
        
        public GetVideoSourcesResponse1(VideoSource[] VideoSources) {
            this.VideoSources = VideoSources;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAudioOutputsResponse", WrapperNamespace="http://www.onvif.org/ver10/media/wsdl", IsWrapped=true)]
    public class GetAudioOutputsResponse1 {
        
        [System.Xml.Serialization.XmlElementAttribute("AudioOutputs")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/media/wsdl", Order=0)]
        public AudioOutput[] AudioOutputs;
        
        public GetAudioOutputsResponse1() {
        }
        
        public GetAudioOutputsResponse1(AudioOutput[] AudioOutputs) {
            this.AudioOutputs = AudioOutputs;
        }
    }
}
