namespace WebServices {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class DiscoveryLookupPortClient : System.ServiceModel.ClientBase<DiscoveryLookupPort>, DiscoveryLookupPort {
        
        public DiscoveryLookupPortClient() {
        }
        
        public DiscoveryLookupPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DiscoveryLookupPortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DiscoveryLookupPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DiscoveryLookupPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ProbeResponse DiscoveryLookupPort.Probe(ProbeRequest request) {
            return base.Channel.Probe(request);
        }
        
        public ProbeMatchType[] Probe(string Types, ScopesType Scopes, ref System.Xml.XmlElement[] Any, ref System.Xml.XmlAttribute[] AnyAttr) {
            ProbeRequest inValue = new ProbeRequest();
            inValue.Types = Types;
            inValue.Scopes = Scopes;
            inValue.Any = Any;
            inValue.AnyAttr = AnyAttr;
            ProbeResponse retVal = ((DiscoveryLookupPort)(this)).Probe(inValue);
            Any = retVal.Any;
            AnyAttr = retVal.AnyAttr;
            return retVal.ProbeMatch;
        }
    }
}
