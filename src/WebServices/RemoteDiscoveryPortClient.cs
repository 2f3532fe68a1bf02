namespace WebServices {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class RemoteDiscoveryPortClient : System.ServiceModel.ClientBase<RemoteDiscoveryPort>, RemoteDiscoveryPort {
        
        public RemoteDiscoveryPortClient() {
        }
        
        public RemoteDiscoveryPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public RemoteDiscoveryPortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RemoteDiscoveryPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RemoteDiscoveryPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        HelloResponse RemoteDiscoveryPort.Hello(HelloRequest request) {
            return base.Channel.Hello(request);
        }
        
        public void Hello(ref EndpointReferenceType1 EndpointReference, string Types, ScopesType Scopes, string XAddrs, uint MetadataVersion, ref System.Xml.XmlElement[] Any, ref System.Xml.XmlAttribute[] AnyAttr) {
            HelloRequest inValue = new HelloRequest();
            inValue.EndpointReference = EndpointReference;
            inValue.Types = Types;
            inValue.Scopes = Scopes;
            inValue.XAddrs = XAddrs;
            inValue.MetadataVersion = MetadataVersion;
            inValue.Any = Any;
            inValue.AnyAttr = AnyAttr;
            HelloResponse retVal = ((RemoteDiscoveryPort)(this)).Hello(inValue);
            EndpointReference = retVal.EndpointReference;
            Any = retVal.Any;
            AnyAttr = retVal.AnyAttr;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ByeResponse RemoteDiscoveryPort.Bye(ByeRequest request) {
            return base.Channel.Bye(request);
        }
        
        public void Bye(ref EndpointReferenceType1 EndpointReference, string Types, ScopesType Scopes, string XAddrs, uint MetadataVersion, ref System.Xml.XmlElement[] Any, ref System.Xml.XmlAttribute[] AnyAttr) {
            ByeRequest inValue = new ByeRequest();
            inValue.EndpointReference = EndpointReference;
            inValue.Types = Types;
            inValue.Scopes = Scopes;
            inValue.XAddrs = XAddrs;
            inValue.MetadataVersion = MetadataVersion;
            inValue.Any = Any;
            inValue.AnyAttr = AnyAttr;
            ByeResponse retVal = ((RemoteDiscoveryPort)(this)).Bye(inValue);
            EndpointReference = retVal.EndpointReference;
            Any = retVal.Any;
            AnyAttr = retVal.AnyAttr;
        }
    }
}
