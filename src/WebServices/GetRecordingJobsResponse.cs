namespace WebServices {
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRecordingJobsResponse", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class GetRecordingJobsResponse {
        
        [System.Xml.Serialization.XmlElementAttribute("JobItem")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public GetRecordingJobsResponseItem[] JobItem;
        
        public GetRecordingJobsResponse() {
        }
        
        public GetRecordingJobsResponse(GetRecordingJobsResponseItem[] JobItem) {
            this.JobItem = JobItem;
        }
    }
}
