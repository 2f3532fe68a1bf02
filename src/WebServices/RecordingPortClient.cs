namespace WebServices {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class RecordingPortClient : System.ServiceModel.ClientBase<RecordingPort>, RecordingPort {
        
        public RecordingPortClient() {
        }
        
        public RecordingPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public RecordingPortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RecordingPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RecordingPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string CreateRecording(RecordingConfiguration RecordingConfiguration) {
            return base.Channel.CreateRecording(RecordingConfiguration);
        }
        
        public void DeleteRecording(string RecordingToken) {
            base.Channel.DeleteRecording(RecordingToken);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRecordingsResponse RecordingPort.GetRecordings(GetRecordingsRequest request) {
            return base.Channel.GetRecordings(request);
        }
        
        public GetRecordingsResponseItem[] GetRecordings() {
            GetRecordingsRequest inValue = new GetRecordingsRequest();
            GetRecordingsResponse retVal = ((RecordingPort)(this)).GetRecordings(inValue);
            return retVal.RecordingItem;
        }
        
        public void SetRecordingConfiguration(string RecordingToken, RecordingConfiguration RecordingConfiguration) {
            base.Channel.SetRecordingConfiguration(RecordingToken, RecordingConfiguration);
        }
        
        public RecordingConfiguration GetRecordingConfiguration(string RecordingToken) {
            return base.Channel.GetRecordingConfiguration(RecordingToken);
        }
        
        public string CreateTrack(string RecordingToken, TrackConfiguration TrackConfiguration) {
            return base.Channel.CreateTrack(RecordingToken, TrackConfiguration);
        }
        
        public void DeleteTrack(string RecordingToken, string TrackToken) {
            base.Channel.DeleteTrack(RecordingToken, TrackToken);
        }
        
        public TrackConfiguration GetTrackConfiguration(string RecordingToken, string TrackToken) {
            return base.Channel.GetTrackConfiguration(RecordingToken, TrackToken);
        }
        
        public void SetTrackConfiguration(string RecordingToken, string TrackToken, TrackConfiguration TrackConfiguration) {
            base.Channel.SetTrackConfiguration(RecordingToken, TrackToken, TrackConfiguration);
        }
        
        public string CreateRecordingJob(ref RecordingJobConfiguration JobConfiguration) {
            return base.Channel.CreateRecordingJob(ref JobConfiguration);
        }
        
        public void DeleteRecordingJob(string JobToken) {
            base.Channel.DeleteRecordingJob(JobToken);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRecordingJobsResponse RecordingPort.GetRecordingJobs(GetRecordingJobsRequest request) {
            return base.Channel.GetRecordingJobs(request);
        }
        
        public GetRecordingJobsResponseItem[] GetRecordingJobs() {
            GetRecordingJobsRequest inValue = new GetRecordingJobsRequest();
            GetRecordingJobsResponse retVal = ((RecordingPort)(this)).GetRecordingJobs(inValue);
            return retVal.JobItem;
        }
        
        public void SetRecordingJobConfiguration(string JobToken, ref RecordingJobConfiguration JobConfiguration) {
            base.Channel.SetRecordingJobConfiguration(JobToken, ref JobConfiguration);
        }
        
        public RecordingJobConfiguration GetRecordingJobConfiguration(string JobToken) {
            return base.Channel.GetRecordingJobConfiguration(JobToken);
        }
        
        public void SetRecordingJobMode(string JobToken, string Mode) {
            base.Channel.SetRecordingJobMode(JobToken, Mode);
        }
        
        public RecordingJobStateInformation GetRecordingJobState(string JobToken) {
            return base.Channel.GetRecordingJobState(JobToken);
        }
    }
}
