namespace WebServices {
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLayout", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class GetLayoutRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public GetLayoutRequest() {
        }
        
        public GetLayoutRequest(string VideoOutput, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.Any = Any;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLayoutResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class GetLayoutResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public WebServices.Layout Layout;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public GetLayoutResponse() {
        }
        
        public GetLayoutResponse(WebServices.Layout Layout, System.Xml.XmlElement[] Any) {
            this.Layout = Layout;
            this.Any = Any;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetLayout", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class SetLayoutRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=1)]
        public WebServices.Layout Layout;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public SetLayoutRequest() {
        }
        
        public SetLayoutRequest(string VideoOutput, WebServices.Layout Layout, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.Layout = Layout;
            this.Any = Any;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetLayoutResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class SetLayoutResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public SetLayoutResponse() {
        }
        
        public SetLayoutResponse(System.Xml.XmlElement[] Any) {
            this.Any = Any;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDisplayOptions", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class GetDisplayOptionsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public GetDisplayOptionsRequest() {
        }
        
        public GetDisplayOptionsRequest(string VideoOutput, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.Any = Any;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDisplayOptionsResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class GetDisplayOptionsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public WebServices.LayoutOptions LayoutOptions;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=1)]
        public WebServices.CodingCapabilities CodingCapabilities;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public GetDisplayOptionsResponse() {
        }
        
        public GetDisplayOptionsResponse(WebServices.LayoutOptions LayoutOptions, WebServices.CodingCapabilities CodingCapabilities, System.Xml.XmlElement[] Any) {
            this.LayoutOptions = LayoutOptions;
            this.CodingCapabilities = CodingCapabilities;
            this.Any = Any;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPaneConfigurations", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class GetPaneConfigurationsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public GetPaneConfigurationsRequest() {
        }
        
        public GetPaneConfigurationsRequest(string VideoOutput, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.Any = Any;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPaneConfigurationsResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class GetPaneConfigurationsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("PaneConfiguration")]
        public WebServices.PaneConfiguration[] PaneConfiguration;
        
        public GetPaneConfigurationsResponse() {
        }
        
        public GetPaneConfigurationsResponse(WebServices.PaneConfiguration[] PaneConfiguration) {
            this.PaneConfiguration = PaneConfiguration;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPaneConfiguration", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class GetPaneConfigurationRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=1)]
        public string Pane;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public GetPaneConfigurationRequest() {
        }
        
        public GetPaneConfigurationRequest(string VideoOutput, string Pane, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.Pane = Pane;
            this.Any = Any;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPaneConfigurationResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class GetPaneConfigurationResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public WebServices.PaneConfiguration PaneConfiguration;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public GetPaneConfigurationResponse() {
        }
        
        public GetPaneConfigurationResponse(WebServices.PaneConfiguration PaneConfiguration, System.Xml.XmlElement[] Any) {
            this.PaneConfiguration = PaneConfiguration;
            this.Any = Any;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetPaneConfigurations", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class SetPaneConfigurationsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("PaneConfiguration")]
        public WebServices.PaneConfiguration[] PaneConfiguration;
        
        public SetPaneConfigurationsRequest() {
        }
        
        public SetPaneConfigurationsRequest(string VideoOutput, WebServices.PaneConfiguration[] PaneConfiguration) {
            this.VideoOutput = VideoOutput;
            this.PaneConfiguration = PaneConfiguration;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetPaneConfigurationsResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class SetPaneConfigurationsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public SetPaneConfigurationsResponse() {
        }
        
        public SetPaneConfigurationsResponse(System.Xml.XmlElement[] Any) {
            this.Any = Any;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetPaneConfiguration", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class SetPaneConfigurationRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=1)]
        public WebServices.PaneConfiguration PaneConfiguration;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public SetPaneConfigurationRequest() {
        }
        
        public SetPaneConfigurationRequest(string VideoOutput, WebServices.PaneConfiguration PaneConfiguration, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.PaneConfiguration = PaneConfiguration;
            this.Any = Any;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetPaneConfigurationResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class SetPaneConfigurationResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public SetPaneConfigurationResponse() {
        }
        
        public SetPaneConfigurationResponse(System.Xml.XmlElement[] Any) {
            this.Any = Any;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="CreatePaneConfiguration", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class CreatePaneConfigurationRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=1)]
        public WebServices.PaneConfiguration PaneConfiguration;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public CreatePaneConfigurationRequest() {
        }
        
        public CreatePaneConfigurationRequest(string VideoOutput, WebServices.PaneConfiguration PaneConfiguration, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.PaneConfiguration = PaneConfiguration;
            this.Any = Any;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="CreatePaneConfigurationResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class CreatePaneConfigurationResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public CreatePaneConfigurationResponse() {
        }
        
        public CreatePaneConfigurationResponse(System.Xml.XmlElement[] Any) {
            this.Any = Any;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="DeletePaneConfiguration", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class DeletePaneConfigurationRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=1)]
        public string PaneToken;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public DeletePaneConfigurationRequest() {
        }
        
        public DeletePaneConfigurationRequest(string VideoOutput, string PaneToken, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.PaneToken = PaneToken;
            this.Any = Any;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="DeletePaneConfigurationResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class DeletePaneConfigurationResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public DeletePaneConfigurationResponse() {
        }
        
        public DeletePaneConfigurationResponse(System.Xml.XmlElement[] Any) {
            this.Any = Any;
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class DisplayPortClient : System.ServiceModel.ClientBase<WebServices.DisplayPort>, WebServices.DisplayPort {
        
        public DisplayPortClient() {
        }
        
        public DisplayPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DisplayPortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DisplayPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DisplayPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WebServices.GetLayoutResponse WebServices.DisplayPort.GetLayout(WebServices.GetLayoutRequest request) {
            return base.Channel.GetLayout(request);
        }
        
        public WebServices.Layout GetLayout(string VideoOutput, ref System.Xml.XmlElement[] Any) {
            WebServices.GetLayoutRequest inValue = new WebServices.GetLayoutRequest();
            inValue.VideoOutput = VideoOutput;
            inValue.Any = Any;
            WebServices.GetLayoutResponse retVal = ((WebServices.DisplayPort)(this)).GetLayout(inValue);
            Any = retVal.Any;
            return retVal.Layout;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WebServices.SetLayoutResponse WebServices.DisplayPort.SetLayout(WebServices.SetLayoutRequest request) {
            return base.Channel.SetLayout(request);
        }
        
        public void SetLayout(string VideoOutput, WebServices.Layout Layout, ref System.Xml.XmlElement[] Any) {
            WebServices.SetLayoutRequest inValue = new WebServices.SetLayoutRequest();
            inValue.VideoOutput = VideoOutput;
            inValue.Layout = Layout;
            inValue.Any = Any;
            WebServices.SetLayoutResponse retVal = ((WebServices.DisplayPort)(this)).SetLayout(inValue);
            Any = retVal.Any;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WebServices.GetDisplayOptionsResponse WebServices.DisplayPort.GetDisplayOptions(WebServices.GetDisplayOptionsRequest request) {
            return base.Channel.GetDisplayOptions(request);
        }
        
        public WebServices.LayoutOptions GetDisplayOptions(string VideoOutput, ref System.Xml.XmlElement[] Any, out WebServices.CodingCapabilities CodingCapabilities) {
            WebServices.GetDisplayOptionsRequest inValue = new WebServices.GetDisplayOptionsRequest();
            inValue.VideoOutput = VideoOutput;
            inValue.Any = Any;
            WebServices.GetDisplayOptionsResponse retVal = ((WebServices.DisplayPort)(this)).GetDisplayOptions(inValue);
            CodingCapabilities = retVal.CodingCapabilities;
            Any = retVal.Any;
            return retVal.LayoutOptions;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WebServices.GetPaneConfigurationsResponse WebServices.DisplayPort.GetPaneConfigurations(WebServices.GetPaneConfigurationsRequest request) {
            return base.Channel.GetPaneConfigurations(request);
        }
        
        public WebServices.PaneConfiguration[] GetPaneConfigurations(string VideoOutput, System.Xml.XmlElement[] Any) {
            WebServices.GetPaneConfigurationsRequest inValue = new WebServices.GetPaneConfigurationsRequest();
            inValue.VideoOutput = VideoOutput;
            inValue.Any = Any;
            WebServices.GetPaneConfigurationsResponse retVal = ((WebServices.DisplayPort)(this)).GetPaneConfigurations(inValue);
            return retVal.PaneConfiguration;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WebServices.GetPaneConfigurationResponse WebServices.DisplayPort.GetPaneConfiguration(WebServices.GetPaneConfigurationRequest request) {
            return base.Channel.GetPaneConfiguration(request);
        }
        
        public WebServices.PaneConfiguration GetPaneConfiguration(string VideoOutput, string Pane, ref System.Xml.XmlElement[] Any) {
            WebServices.GetPaneConfigurationRequest inValue = new WebServices.GetPaneConfigurationRequest();
            inValue.VideoOutput = VideoOutput;
            inValue.Pane = Pane;
            inValue.Any = Any;
            WebServices.GetPaneConfigurationResponse retVal = ((WebServices.DisplayPort)(this)).GetPaneConfiguration(inValue);
            Any = retVal.Any;
            return retVal.PaneConfiguration;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WebServices.SetPaneConfigurationsResponse WebServices.DisplayPort.SetPaneConfigurations(WebServices.SetPaneConfigurationsRequest request) {
            return base.Channel.SetPaneConfigurations(request);
        }
        
        public System.Xml.XmlElement[] SetPaneConfigurations(string VideoOutput, WebServices.PaneConfiguration[] PaneConfiguration) {
            WebServices.SetPaneConfigurationsRequest inValue = new WebServices.SetPaneConfigurationsRequest();
            inValue.VideoOutput = VideoOutput;
            inValue.PaneConfiguration = PaneConfiguration;
            WebServices.SetPaneConfigurationsResponse retVal = ((WebServices.DisplayPort)(this)).SetPaneConfigurations(inValue);
            return retVal.Any;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WebServices.SetPaneConfigurationResponse WebServices.DisplayPort.SetPaneConfiguration(WebServices.SetPaneConfigurationRequest request) {
            return base.Channel.SetPaneConfiguration(request);
        }
        
        public void SetPaneConfiguration(string VideoOutput, WebServices.PaneConfiguration PaneConfiguration, ref System.Xml.XmlElement[] Any) {
            WebServices.SetPaneConfigurationRequest inValue = new WebServices.SetPaneConfigurationRequest();
            inValue.VideoOutput = VideoOutput;
            inValue.PaneConfiguration = PaneConfiguration;
            inValue.Any = Any;
            WebServices.SetPaneConfigurationResponse retVal = ((WebServices.DisplayPort)(this)).SetPaneConfiguration(inValue);
            Any = retVal.Any;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WebServices.CreatePaneConfigurationResponse WebServices.DisplayPort.CreatePaneConfiguration(WebServices.CreatePaneConfigurationRequest request) {
            return base.Channel.CreatePaneConfiguration(request);
        }
        
        public void CreatePaneConfiguration(string VideoOutput, WebServices.PaneConfiguration PaneConfiguration, ref System.Xml.XmlElement[] Any) {
            WebServices.CreatePaneConfigurationRequest inValue = new WebServices.CreatePaneConfigurationRequest();
            inValue.VideoOutput = VideoOutput;
            inValue.PaneConfiguration = PaneConfiguration;
            inValue.Any = Any;
            WebServices.CreatePaneConfigurationResponse retVal = ((WebServices.DisplayPort)(this)).CreatePaneConfiguration(inValue);
            Any = retVal.Any;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WebServices.DeletePaneConfigurationResponse WebServices.DisplayPort.DeletePaneConfiguration(WebServices.DeletePaneConfigurationRequest request) {
            return base.Channel.DeletePaneConfiguration(request);
        }
        
        public void DeletePaneConfiguration(string VideoOutput, string PaneToken, ref System.Xml.XmlElement[] Any) {
            WebServices.DeletePaneConfigurationRequest inValue = new WebServices.DeletePaneConfigurationRequest();
            inValue.VideoOutput = VideoOutput;
            inValue.PaneToken = PaneToken;
            inValue.Any = Any;
            WebServices.DeletePaneConfigurationResponse retVal = ((WebServices.DisplayPort)(this)).DeletePaneConfiguration(inValue);
            Any = retVal.Any;
        }
    }
}
