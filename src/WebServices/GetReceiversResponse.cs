namespace WebServices {
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReceiversResponse", WrapperNamespace="http://www.onvif.org/ver10/receiver/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class GetReceiversResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/receiver/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Receivers")]
        public Receiver[] Receivers;
        
        public GetReceiversResponse() {
        }
        
        public GetReceiversResponse(Receiver[] Receivers) {
            this.Receivers = Receivers;
        }
    }
}
