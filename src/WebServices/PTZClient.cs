namespace WebServices {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class PTZClient : System.ServiceModel.ClientBase<PTZ>, PTZ {
        
        public PTZClient() {
        }
        
        public PTZClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public PTZClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PTZClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PTZClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetNodesResponse PTZ.GetNodes(GetNodesRequest request) {
            return base.Channel.GetNodes(request);
        }
        
        public PTZNode[] GetNodes() {
            GetNodesRequest inValue = new GetNodesRequest();
            GetNodesResponse retVal = ((PTZ)(this)).GetNodes(inValue);
            return retVal.PTZNode;
        }
        
        public PTZNode GetNode(string NodeToken) {
            return base.Channel.GetNode(NodeToken);
        }
        
        public PTZConfiguration GetConfiguration(string PTZConfigurationToken) {
            return base.Channel.GetConfiguration(PTZConfigurationToken);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetConfigurationsResponse PTZ.GetConfigurations(GetConfigurationsRequest request) {
            return base.Channel.GetConfigurations(request);
        }
        
        public PTZConfiguration[] GetConfigurations() {
            GetConfigurationsRequest inValue = new GetConfigurationsRequest();
            GetConfigurationsResponse retVal = ((PTZ)(this)).GetConfigurations(inValue);
            return retVal.PTZConfiguration;
        }
        
        public void SetConfiguration(PTZConfiguration PTZConfiguration, bool ForcePersistence) {
            base.Channel.SetConfiguration(PTZConfiguration, ForcePersistence);
        }
        
        public PTZConfigurationOptions GetConfigurationOptions(string ConfigurationToken) {
            return base.Channel.GetConfigurationOptions(ConfigurationToken);
        }
        
        public string SendAuxiliaryCommand(string ProfileToken, string AuxiliaryData) {
            return base.Channel.SendAuxiliaryCommand(ProfileToken, AuxiliaryData);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPresetsResponse PTZ.GetPresets(GetPresetsRequest request) {
            return base.Channel.GetPresets(request);
        }
        
        public PTZPreset[] GetPresets(string ProfileToken) {
            GetPresetsRequest inValue = new GetPresetsRequest();
            inValue.ProfileToken = ProfileToken;
            GetPresetsResponse retVal = ((PTZ)(this)).GetPresets(inValue);
            return retVal.Preset;
        }
        
        public void SetPreset(string ProfileToken, string PresetName, ref string PresetToken) {
            base.Channel.SetPreset(ProfileToken, PresetName, ref PresetToken);
        }
        
        public void RemovePreset(string ProfileToken, string PresetToken) {
            base.Channel.RemovePreset(ProfileToken, PresetToken);
        }
        
        public void GotoPreset(string ProfileToken, string PresetToken, PTZSpeed Speed) {
            base.Channel.GotoPreset(ProfileToken, PresetToken, Speed);
        }
        
        public void GotoHomePosition(string ProfileToken, PTZSpeed Speed) {
            base.Channel.GotoHomePosition(ProfileToken, Speed);
        }
        
        public void SetHomePosition(string ProfileToken) {
            base.Channel.SetHomePosition(ProfileToken);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ContinuousMoveResponse PTZ.ContinuousMove(ContinuousMoveRequest request) {
            return base.Channel.ContinuousMove(request);
        }

        public void ContinuousMove(string ProfileToken, PTZSpeed Velocity, string Timeout) {
            ContinuousMoveRequest inValue = new ContinuousMoveRequest();
            inValue.ProfileToken = ProfileToken;
            inValue.Velocity = Velocity;
            inValue.Timeout = Timeout;
            ContinuousMoveResponse retVal = ((PTZ)(this)).ContinuousMove(inValue);
        }
        
        public void RelativeMove(string ProfileToken, PTZVector Translation, PTZSpeed Speed) {
            base.Channel.RelativeMove(ProfileToken, Translation, Speed);
        }
        
        public PTZStatus GetStatus(string ProfileToken) {
            return base.Channel.GetStatus(ProfileToken);
        }
        
        public void AbsoluteMove(string ProfileToken, PTZVector Position, PTZSpeed Speed) {
            base.Channel.AbsoluteMove(ProfileToken, Position, Speed);
        }
        
        public void Stop(string ProfileToken, bool PanTilt, bool Zoom) {
            base.Channel.Stop(ProfileToken, PanTilt, Zoom);
        }
    }
}
