// Parts of the generated ONVIF proxy that the other Reference files use but do not define: the
// service contracts and their wrapped message contracts, only the operations called.
namespace WebServices {
    using System.ServiceModel;
    using System.Xml.Serialization;

    /// <summary>
    /// ConfigurationName is the contract name that a client endpoint in the configuration file must
    /// give. Namespace is the default namespace for the messages and their elements. Every
    /// operation below sets ReplyAction to star, so a reply with any action header is accepted.
    /// </summary>
    [ServiceContract(Namespace="http://www.onvif.org/ver10/device/wsdl", ConfigurationName="WebServices.Device")]
    public interface Device {
        /// <summary>
        /// XmlSerializerFormat makes WCF use XmlSerializer, so the XmlType and XmlElement
        /// attributes on the schema types decide the names on the wire. The return value is read
        /// from the reply's Manufacturer element. Each out parameter is read from the reply element
        /// of the same name.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver10/device/wsdl/GetDeviceInformation", ReplyAction="*")]
        [XmlSerializerFormat]
        [return: MessageParameter(Name="Manufacturer")]
        string GetDeviceInformation(out string Model, out string FirmwareVersion, out string SerialNumber, out string HardwareId);

        /// <summary>
        /// Bare parameters. The request is a GetDiscoveryMode wrapper with no children, and the
        /// reply's DiscoveryMode element becomes the result.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver10/device/wsdl/GetDiscoveryMode", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="DiscoveryMode")]
        DiscoveryMode GetDiscoveryMode();

        /// <summary>
        /// Takes and returns message contracts rather than bare parameters, so the wrapper elements
        /// come from the two classes below.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver10/device/wsdl/GetCapabilities", ReplyAction="*")]

        [XmlSerializerFormat]
        GetCapabilitiesResponse GetCapabilities(GetCapabilitiesRequest request);

        [OperationContract(Action="http://www.onvif.org/ver10/device/wsdl/GetSystemDateAndTime", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="SystemDateAndTime")]
        SystemDateTime GetSystemDateAndTime();
    }

    /// <summary>
    /// IsWrapped with WrapperName puts the body members inside a GetCapabilities element in the
    /// device namespace. That is the same wrapper a bare call of this operation would produce.
    /// </summary>
    [MessageContract(WrapperName="GetCapabilities", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public class GetCapabilitiesRequest {
        /// <summary>
        /// XmlElement("Category") writes each array item as its own Category element, with no
        /// element around the array. For example, two categories become two sibling Category
        /// elements directly under the wrapper.
        /// </summary>
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElement("Category")]
        public CapabilityCategory[] Category;
        public GetCapabilitiesRequest() { }
        public GetCapabilitiesRequest(CapabilityCategory[] Category) { this.Category = Category; }
    }

    [MessageContract(WrapperName="GetCapabilitiesResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public class GetCapabilitiesResponse {
        /// <summary>
        /// The only body member. It is read from the Capabilities child of the
        /// GetCapabilitiesResponse wrapper.
        /// </summary>
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        public Capabilities Capabilities;
    }

    /// <summary>
    /// Follows the same pattern as Device, in the media namespace. The three calls that return
    /// lists use message contracts, and the others use bare parameters.
    /// </summary>
    [ServiceContract(Namespace="http://www.onvif.org/ver10/media/wsdl", ConfigurationName="WebServices.Media")]
    public interface Media {
        /// <summary>
        /// GetProfilesRequest has no members, so the request body is just an empty GetProfiles
        /// element.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver10/media/wsdl/GetProfiles", ReplyAction="*")]
        [XmlSerializerFormat]
        GetProfilesResponse GetProfiles(GetProfilesRequest request);

        /// <summary>
        /// Uses the numbered request class because GetVideoSourcesRequest is the DeviceIO wrapper
        /// of the same element name in another namespace.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver10/media/wsdl/GetVideoSources", ReplyAction="*")]

        [XmlSerializerFormat]
        GetVideoSourcesResponse1 GetVideoSources(GetVideoSourcesRequest1 request);

        [OperationContract(Action="http://www.onvif.org/ver10/media/wsdl/GetVideoEncoderConfigurations", ReplyAction="*")]

        [XmlSerializerFormat]
        GetVideoEncoderConfigurationsResponse GetVideoEncoderConfigurations(GetVideoEncoderConfigurationsRequest request);

        /// <summary>
        /// Sends the whole configuration back along with ForcePersistence. It returns nothing, so a
        /// fault from the device surfaces as an exception from the channel.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver10/media/wsdl/SetVideoEncoderConfiguration", ReplyAction="*")]

        [XmlSerializerFormat]
        void SetVideoEncoderConfiguration(VideoEncoderConfiguration Configuration, bool ForcePersistence);

        /// <summary>
        /// Both tokens are written as request elements of those names, in parameter order. The
        /// reply's Options element is the result.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver10/media/wsdl/GetVideoEncoderConfigurationOptions", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="Options")]
        VideoEncoderConfigurationOptions GetVideoEncoderConfigurationOptions(string ConfigurationToken, string ProfileToken);

        /// <summary>
        /// StreamSetup and ProfileToken are written in that order. The reply's MediaUri element
        /// holds the address in its Uri member.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver10/media/wsdl/GetStreamUri", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="MediaUri")]
        MediaUri GetStreamUri(StreamSetup StreamSetup, string ProfileToken);

        /// <summary>
        /// Takes only the profile token. The result has the same MediaUri shape as GetStreamUri's.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver10/media/wsdl/GetSnapshotUri", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="MediaUri")]
        MediaUri GetSnapshotUri(string ProfileToken);
    }

    [MessageContract(WrapperName="GetProfiles", WrapperNamespace="http://www.onvif.org/ver10/media/wsdl", IsWrapped=true)]
    public class GetProfilesRequest { }

    [MessageContract(WrapperName="GetProfilesResponse", WrapperNamespace="http://www.onvif.org/ver10/media/wsdl", IsWrapped=true)]
    public class GetProfilesResponse {
        /// <summary>
        /// Each profile arrives as a repeated Profiles element directly under the response wrapper.
        /// XmlElement collects them into this array.
        /// </summary>
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/media/wsdl", Order=0)]
        [XmlElement("Profiles")]
        public Profile[] Profiles;
    }

    [MessageContract(WrapperName="GetVideoSources", WrapperNamespace="http://www.onvif.org/ver10/media/wsdl", IsWrapped=true)]
    public class GetVideoSourcesRequest1 { }

    [MessageContract(WrapperName="GetVideoEncoderConfigurations", WrapperNamespace="http://www.onvif.org/ver10/media/wsdl", IsWrapped=true)]
    public class GetVideoEncoderConfigurationsRequest { }

    [MessageContract(WrapperName="GetVideoEncoderConfigurationsResponse", WrapperNamespace="http://www.onvif.org/ver10/media/wsdl", IsWrapped=true)]
    public class GetVideoEncoderConfigurationsResponse {
        /// <summary>
        /// The same flattened-array pattern, with one Configurations element per encoder
        /// configuration.
        /// </summary>
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/media/wsdl", Order=0)]
        [XmlElement("Configurations")]
        public VideoEncoderConfiguration[] Configurations;
    }

    /// <summary>
    /// The PTZ contract lives in the ver20 PTZ namespace, while the device and media contracts are
    /// in ver10. The action strings follow the same namespace.
    /// </summary>
    [ServiceContract(Namespace="http://www.onvif.org/ver20/ptz/wsdl", ConfigurationName="WebServices.PTZ")]
    public interface PTZ {
        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/GetNodes", ReplyAction="*")]
        [XmlSerializerFormat]
        GetNodesResponse GetNodes(GetNodesRequest request);

        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/GetNode", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="PTZNode")]
        PTZNode GetNode(string NodeToken);

        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/GetConfiguration", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="PTZConfiguration")]
        PTZConfiguration GetConfiguration(string PTZConfigurationToken);

        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/GetConfigurations", ReplyAction="*")]

        [XmlSerializerFormat]
        GetConfigurationsResponse GetConfigurations(GetConfigurationsRequest request);

        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/SetConfiguration", ReplyAction="*")]

        [XmlSerializerFormat]
        void SetConfiguration(PTZConfiguration PTZConfiguration, bool ForcePersistence);

        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/GetConfigurationOptions", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="PTZConfigurationOptions")]
        PTZConfigurationOptions GetConfigurationOptions(string ConfigurationToken);

        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/SendAuxiliaryCommand", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="AuxiliaryResponse")]
        string SendAuxiliaryCommand(string ProfileToken, string AuxiliaryData);

        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/GetPresets", ReplyAction="*")]

        [XmlSerializerFormat]
        GetPresetsResponse GetPresets(GetPresetsRequest request);

        /// <summary>
        /// PresetToken is ref, so the caller's value is written in the request and then replaced by
        /// the reply's PresetToken element.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/SetPreset", ReplyAction="*")]

        [XmlSerializerFormat]
        void SetPreset(string ProfileToken, string PresetName, ref string PresetToken);

        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/RemovePreset", ReplyAction="*")]

        [XmlSerializerFormat]
        void RemovePreset(string ProfileToken, string PresetToken);

        /// <summary>
        /// Takes a profile token, a preset token and an optional speed. It returns nothing, so an
        /// unknown token can only surface as a fault.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/GotoPreset", ReplyAction="*")]

        [XmlSerializerFormat]
        void GotoPreset(string ProfileToken, string PresetToken, PTZSpeed Speed);

        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/GotoHomePosition", ReplyAction="*")]

        [XmlSerializerFormat]
        void GotoHomePosition(string ProfileToken, PTZSpeed Speed);

        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/SetHomePosition", ReplyAction="*")]

        [XmlSerializerFormat]
        void SetHomePosition(string ProfileToken);

        /// <summary>
        /// The only movement call made through a message contract. That lets Timeout carry the
        /// duration type, and the empty response class reads an empty reply wrapper.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/ContinuousMove", ReplyAction="*")]

        [XmlSerializerFormat]
        ContinuousMoveResponse ContinuousMove(ContinuousMoveRequest request);

        /// <summary>
        /// Translation is a PTZVector, the same shape as the position passed to AbsoluteMove. Which
        /// is meant depends only on the operation.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/RelativeMove", ReplyAction="*")]

        [XmlSerializerFormat]
        void RelativeMove(string ProfileToken, PTZVector Translation, PTZSpeed Speed);

        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/GetStatus", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="PTZStatus")]
        PTZStatus GetStatus(string ProfileToken);

        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/AbsoluteMove", ReplyAction="*")]

        [XmlSerializerFormat]
        void AbsoluteMove(string ProfileToken, PTZVector Position, PTZSpeed Speed);

        /// <summary>
        /// PanTilt and Zoom choose which axes to stop. The imaging contract's Stop has the same
        /// method name but is a separate operation with its own action.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver20/ptz/wsdl/Stop", ReplyAction="*")]

        [XmlSerializerFormat]
        void Stop(string ProfileToken, bool PanTilt, bool Zoom);
    }

    [MessageContract(WrapperName="GetNodes", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public class GetNodesRequest { }

    [MessageContract(WrapperName="GetNodesResponse", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public class GetNodesResponse {
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=0)]
        [XmlElement("PTZNode")]
        public PTZNode[] PTZNode;
    }

    [MessageContract(WrapperName="GetConfigurations", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public class GetConfigurationsRequest { }

    [MessageContract(WrapperName="GetConfigurationsResponse", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public class GetConfigurationsResponse {
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=0)]
        [XmlElement("PTZConfiguration")]
        public PTZConfiguration[] PTZConfiguration;
    }

    [MessageContract(WrapperName="GetPresets", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public class GetPresetsRequest {
        /// <summary>
        /// The profile token is the only body member, so the request is a GetPresets wrapper with
        /// one ProfileToken child.
        /// </summary>
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=0)]
        public string ProfileToken;
    }

    [MessageContract(WrapperName="GetPresetsResponse", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public class GetPresetsResponse {
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=0)]
        [XmlElement("Preset")]
        public PTZPreset[] Preset;
    }

    /// <summary>
    /// Order sets the element sequence in the body: ProfileToken, then Velocity, then Timeout.
    /// </summary>
    [MessageContract(WrapperName="ContinuousMove", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public class ContinuousMoveRequest {
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=0)]
        public string ProfileToken;
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=1)]
        public PTZSpeed Velocity;
        /// <summary>
        /// DataType duration marks the string as an XML Schema duration, so the caller must already
        /// format it, for example PT1S for one second.
        /// </summary>
        [MessageBodyMember(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=2)]
        [XmlElement(DataType="duration")]
        public string Timeout;
        public ContinuousMoveRequest() { }
        /// <summary>
        /// Copies the three values as given. Any of them can be null here.
        /// </summary>
        public ContinuousMoveRequest(string ProfileToken, PTZSpeed Velocity, string Timeout) {
            this.ProfileToken = ProfileToken;
            this.Velocity = Velocity;
            this.Timeout = Timeout;
        }
    }

    /// <summary>
    /// Has no members, so the reply is read only as an empty ContinuousMoveResponse wrapper.
    /// </summary>
    [MessageContract(WrapperName="ContinuousMoveResponse", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public class ContinuousMoveResponse { }

    /// <summary>
    /// The imaging contract is keyed by video source token, not profile token, and uses the ver20
    /// imaging namespace.
    /// </summary>
    [ServiceContract(Namespace="http://www.onvif.org/ver20/imaging/wsdl", ConfigurationName="WebServices.ImagingPort")]
    public interface ImagingPort {
        [OperationContract(Action="http://www.onvif.org/ver20/imaging/wsdl/GetImagingSettings", ReplyAction="*")]
        [XmlSerializerFormat]
        [return: MessageParameter(Name="ImagingSettings")]
        ImagingSettings20 GetImagingSettings(string VideoSourceToken);

        /// <summary>
        /// ImagingSettings20 uses Specified flags, so only the settings whose flag is true reach
        /// the device.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver20/imaging/wsdl/SetImagingSettings", ReplyAction="*")]

        [XmlSerializerFormat]
        void SetImagingSettings(string VideoSourceToken, ImagingSettings20 ImagingSettings, bool ForcePersistence);

        [OperationContract(Action="http://www.onvif.org/ver20/imaging/wsdl/GetOptions", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="ImagingOptions")]
        ImagingOptions20 GetOptions(string VideoSourceToken);

        /// <summary>
        /// FocusMove has no members, so Focus is sent as an empty element.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver20/imaging/wsdl/Move", ReplyAction="*")]

        [XmlSerializerFormat]
        void Move(string VideoSourceToken, FocusMove Focus);

        [OperationContract(Action="http://www.onvif.org/ver20/imaging/wsdl/GetMoveOptions", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="MoveOptions")]
        MoveOptions20 GetMoveOptions(string VideoSourceToken);

        [OperationContract(Action="http://www.onvif.org/ver20/imaging/wsdl/Stop", ReplyAction="*")]

        [XmlSerializerFormat]
        void Stop(string VideoSourceToken);

        [OperationContract(Action="http://www.onvif.org/ver20/imaging/wsdl/GetStatus", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="Status")]
        ImagingStatus20 GetStatus(string VideoSourceToken);
    }

    /// <summary>
    /// Receiver, ReceiverConfiguration and ReceiverStateInformation have no members, so these calls
    /// send and read empty elements of those names.
    /// </summary>
    [ServiceContract(Namespace="http://www.onvif.org/ver10/receiver/wsdl", ConfigurationName="WebServices.ReceiverPort")]
    public interface ReceiverPort {
        [OperationContract(Action="http://www.onvif.org/ver10/receiver/wsdl/GetReceivers", ReplyAction="*")]
        [XmlSerializerFormat]
        GetReceiversResponse GetReceivers(GetReceiversRequest request);

        [OperationContract(Action="http://www.onvif.org/ver10/receiver/wsdl/GetReceiver", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="Receiver")]
        Receiver GetReceiver(string ReceiverToken);

        [OperationContract(Action="http://www.onvif.org/ver10/receiver/wsdl/CreateReceiver", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="Receiver")]
        Receiver CreateReceiver(ReceiverConfiguration Configuration);

        [OperationContract(Action="http://www.onvif.org/ver10/receiver/wsdl/DeleteReceiver", ReplyAction="*")]

        [XmlSerializerFormat]
        void DeleteReceiver(string ReceiverToken);

        [OperationContract(Action="http://www.onvif.org/ver10/receiver/wsdl/ConfigureReceiver", ReplyAction="*")]

        [XmlSerializerFormat]
        void ConfigureReceiver(string ReceiverToken, ReceiverConfiguration Configuration);

        /// <summary>
        /// Mode is written as the enum member's name, for example AutoConnect.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver10/receiver/wsdl/SetReceiverMode", ReplyAction="*")]

        [XmlSerializerFormat]
        void SetReceiverMode(string ReceiverToken, ReceiverMode Mode);

        [OperationContract(Action="http://www.onvif.org/ver10/receiver/wsdl/GetReceiverState", ReplyAction="*")]

        [XmlSerializerFormat]
        [return: MessageParameter(Name="ReceiverState")]
        ReceiverStateInformation GetReceiverState(string ReceiverToken);
    }

    /// <summary>
    /// Unlike the other contracts, these actions include the port name and a Request suffix. WCF
    /// sends them exactly as written, so they must match what the device expects.
    /// </summary>
    [ServiceContract(Namespace="http://www.onvif.org/ver10/events/wsdl", ConfigurationName="WebServices.PullPointSubscription")]
    public interface PullPointSubscription {
        [OperationContract(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessagesRequest", ReplyAction="*")]
        [XmlSerializerFormat]
        PullMessagesResponse PullMessages(PullMessagesRequest request);

        /// <summary>
        /// Takes nothing and returns nothing. The request is an empty wrapper element.
        /// </summary>
        [OperationContract(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SetSynchronizationPointRequest", ReplyAction="*")]

        [XmlSerializerFormat]
        void SetSynchronizationPoint();
    }
}
