namespace WebServices {
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRecordingsResponse", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class GetRecordingsResponse {
        
        [System.Xml.Serialization.XmlElementAttribute("RecordingItem")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public GetRecordingsResponseItem[] RecordingItem;
        
        public GetRecordingsResponse() {
        }
        
        public GetRecordingsResponse(GetRecordingsResponseItem[] RecordingItem) {
            this.RecordingItem = RecordingItem;
        }
    }
}
