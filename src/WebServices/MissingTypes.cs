// Parts of the generated ONVIF proxy that the other Reference files use but do not define: the
// XmlSerializer types, in the namespaces the proxy's attributes name, with only the members used.
namespace WebServices {
    using System.ServiceModel;
    using System.Xml.Serialization;

    // ONVIF schema (tt)
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class ExtensibleDocumented { }
    /// <summary>
    /// token is written as an XML attribute, not a child element. VideoSource and PTZNode inherit
    /// it in the same form.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class DeviceEntity { [XmlAttribute] public string token; }
    /// <summary>
    /// Name is an element and token an attribute. XmlSerializer writes base members before derived
    /// ones, so in VideoEncoderConfiguration and PTZConfiguration, Name comes before their own
    /// elements.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class ConfigurationEntity { public string Name; [XmlAttribute] public string token; }

    /// <summary>
    /// Fields without attributes become child elements named after the field, in declaration order.
    /// A category missing from the reply leaves its field null, so a non-null field means the
    /// device sent that element.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")]
    public class Capabilities {
        public AnalyticsCapabilities Analytics;
        public DeviceCapabilities Device;
        public EventCapabilities Events;
        public ImagingCapabilities Imaging;
        public MediaCapabilities Media;
        public PTZCapabilities PTZ;
        public CapabilitiesExtension Extension;
    }
    /// <summary>
    /// Classes with no members read the content of their element as nothing, because XmlSerializer
    /// ignores unknown child nodes. Only the element's presence is kept.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class AnalyticsCapabilities { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class DeviceCapabilities { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class EventCapabilities { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class ImagingCapabilities { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class CapabilitiesExtension { }
    /// <summary>
    /// XAddr is read as plain text. The anyURI data type changes the schema type, not the C#
    /// string.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class MediaCapabilities { [XmlElement(DataType="anyURI")] public string XAddr; }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class PTZCapabilities { [XmlElement(DataType="anyURI")] public string XAddr; }

    /// <summary>
    /// Only UTCDateTime is kept from the reply's date and time. XmlSerializer skips any other child
    /// element.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class SystemDateTime { public DateTime1 UTCDateTime; }
    // tt:DateTime; named apart so that it does not hide System.DateTime in this namespace
    [XmlType("DateTime", Namespace="http://www.onvif.org/ver10/schema")] public class DateTime1 { public Time Time; public Date Date; }
    /// <summary>
    /// Date and Time hold the numbers exactly as sent. No conversion or range check is made here.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class Date { public int Year; public int Month; public int Day; }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class Time { public int Hour; public int Minute; public int Second; }

    /// <summary>
    /// A profile without a video encoder or PTZ child leaves that field null. token is the
    /// attribute that names the profile.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")]
    public class Profile {
        public string Name;
        public VideoEncoderConfiguration VideoEncoderConfiguration;
        public PTZConfiguration PTZConfiguration;
        [XmlAttribute] public string token;
    }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")]
    public class VideoEncoderConfiguration : ConfigurationEntity {
        /// <summary>
        /// The encoding text must match one of the three enum names. Any other value makes
        /// XmlSerializer fail on the whole response.
        /// </summary>
        public VideoEncoding Encoding;
        public VideoResolution Resolution;
        public VideoRateControl RateControl;
    }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public enum VideoEncoding { JPEG, MPEG4, H264 }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class VideoResolution { public int Width; public int Height; }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class VideoRateControl { public int FrameRateLimit; }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class VideoEncoderConfigurationOptions { public H264Options H264; }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")]
    public class H264Options {
        /// <summary>
        /// Each resolution is a repeated ResolutionsAvailable element directly under the H264
        /// element, collected into this array.
        /// </summary>
        [XmlElement("ResolutionsAvailable")] public VideoResolution[] ResolutionsAvailable;
        /// <summary>
        /// Min and Max bound the frame rate. The class does not check that Min is at most Max.
        /// </summary>
        public IntRange FrameRateRange;
    }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class IntRange { public int Min; public int Max; }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class FloatRange { public float Min; public float Max; }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class MediaUri { [XmlElement(DataType="anyURI")] public string Uri; }
    /// <summary>
    /// Stream and Transport are written as child elements in that order.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class StreamSetup { public StreamType Stream; public Transport Transport; }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class Transport { public TransportProtocol Protocol; }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class VideoSource : DeviceEntity { }

    [XmlType(Namespace="http://www.onvif.org/ver10/schema")]
    public class ImagingSettings20 {
        /// <summary>
        /// Each value is paired with an XmlIgnore flag, following the XmlSerializer Specified
        /// pattern. The value is written only when its flag is true, and the flag is set on reading
        /// when the element is present. For example, Brightness 50 with BrightnessSpecified false
        /// sends no Brightness at all.
        /// </summary>
        public float Brightness; [XmlIgnore] public bool BrightnessSpecified;
        public float ColorSaturation; [XmlIgnore] public bool ColorSaturationSpecified;
        public float Contrast; [XmlIgnore] public bool ContrastSpecified;
        public float Sharpness; [XmlIgnore] public bool SharpnessSpecified;
    }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")]
    public class ImagingOptions20 { public FloatRange Brightness; public FloatRange ColorSaturation; public FloatRange Contrast; public FloatRange Sharpness; }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class ImagingStatus20 { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class MoveOptions20 { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class FocusMove { }

    /// <summary>
    /// Inherits the token attribute from DeviceEntity. Name and SupportedPTZSpaces follow as
    /// elements.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")]
    public class PTZNode : DeviceEntity { public string Name; public PTZSpaces SupportedPTZSpaces; }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")]
    public class PTZSpaces {
        /// <summary>
        /// Each list is a run of repeated elements of the field's name, collected into its array.
        /// Pan/tilt spaces have X and Y ranges, and zoom and speed spaces only X.
        /// </summary>
        [XmlElement("AbsolutePanTiltPositionSpace")] public Space2DDescription[] AbsolutePanTiltPositionSpace;
        [XmlElement("AbsoluteZoomPositionSpace")] public Space1DDescription[] AbsoluteZoomPositionSpace;
        [XmlElement("RelativePanTiltTranslationSpace")] public Space2DDescription[] RelativePanTiltTranslationSpace;
        [XmlElement("RelativeZoomTranslationSpace")] public Space1DDescription[] RelativeZoomTranslationSpace;
        [XmlElement("ContinuousPanTiltVelocitySpace")] public Space2DDescription[] ContinuousPanTiltVelocitySpace;
        [XmlElement("ContinuousZoomVelocitySpace")] public Space1DDescription[] ContinuousZoomVelocitySpace;
        [XmlElement("PanTiltSpeedSpace")] public Space1DDescription[] PanTiltSpeedSpace;
        [XmlElement("ZoomSpeedSpace")] public Space1DDescription[] ZoomSpeedSpace;
    }
    /// <summary>
    /// URI names the space, and XRange and YRange bound its two coordinates.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class Space2DDescription { [XmlElement(DataType="anyURI")] public string URI; public FloatRange XRange; public FloatRange YRange; }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class Space1DDescription { [XmlElement(DataType="anyURI")] public string URI; public FloatRange XRange; }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")]
    public class PTZConfiguration : ConfigurationEntity {
        /// <summary>
        /// Starts with Name and the token attribute from ConfigurationEntity, then NodeToken, the
        /// default space URIs and the default speed, in that order.
        /// </summary>
        public string NodeToken;
        [XmlElement(DataType="anyURI")] public string DefaultAbsolutePantTiltPositionSpace;
        [XmlElement(DataType="anyURI")] public string DefaultAbsoluteZoomPositionSpace;
        [XmlElement(DataType="anyURI")] public string DefaultRelativePanTiltTranslationSpace;
        [XmlElement(DataType="anyURI")] public string DefaultRelativeZoomTranslationSpace;
        [XmlElement(DataType="anyURI")] public string DefaultContinuousPanTiltVelocitySpace;
        [XmlElement(DataType="anyURI")] public string DefaultContinuousZoomVelocitySpace;
        /// <summary>
        /// The default speed has the same PTZSpeed shape that the move calls take.
        /// </summary>
        public PTZSpeed DefaultPTZSpeed;
    }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class PTZConfigurationOptions { public PTZSpaces Spaces; }
    /// <summary>
    /// PTZSpeed and PTZVector have the same shape, a pan/tilt pair plus a zoom value, and differ
    /// only in name and use.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class PTZSpeed { public Vector2D PanTilt; public Vector1D Zoom; }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class PTZVector { public Vector2D PanTilt; public Vector1D Zoom; }
    /// <summary>
    /// All three are attributes on one element. For example, x 0.5 and y -0.5 are written as
    /// x="0.5" y="-0.5", and a null space adds no attribute.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class Vector2D { [XmlAttribute] public float x; [XmlAttribute] public float y; [XmlAttribute(DataType="anyURI")] public string space; }
    /// <summary>
    /// The one-axis form of Vector2D, used for zoom.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class Vector1D { [XmlAttribute] public float x; [XmlAttribute(DataType="anyURI")] public string space; }
    /// <summary>
    /// Name is an element and token an attribute. GotoPreset and RemovePreset take the token, not
    /// the name.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class PTZPreset { public string Name; [XmlAttribute] public string token; }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class PTZStatus { }

    // ONVIF schema types that only the generated proxy names
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class AudioOutput { }
    /// <summary>
    /// Like every class from here to the addressing group, it is an empty type in the ONVIF schema
    /// namespace. Whatever element it maps to is read as nothing beyond its presence.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class AudioOutputConfiguration { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class AudioOutputConfigurationOptions { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class AudioSourceConfiguration { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class AudioSourceConfigurationOptions { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class VideoOutput { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class VideoOutputConfiguration { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class VideoOutputConfigurationOptions { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class VideoSourceConfiguration { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class VideoSourceConfigurationOptions { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class RelayOutput { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class CodingCapabilities { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class Layout { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class LayoutOptions { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class PaneConfiguration { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class Config { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class ConfigDescription { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class ItemListDescription { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class SupportedRules { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class SupportedAnalyticsModulesExtension { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class Receiver { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class ReceiverConfiguration { }
    /// <summary>
    /// Written and read as the member names, so a device value outside these four fails
    /// deserialization.
    /// </summary>
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public enum ReceiverMode { AutoConnect, AlwaysConnect, NeverConnect, Unknown }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class ReceiverStateInformation { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class RecordingConfiguration { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class RecordingInformation { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class RecordingSummary { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class RecordingJobConfiguration { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class RecordingJobStateInformation { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class GetRecordingsResponseItem { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class GetRecordingJobsResponseItem { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class TrackConfiguration { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class ReplayConfiguration { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class SearchScope { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class EventFilter { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class MetadataFilter { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class PTZPositionFilter { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class MediaAttributes { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class FindEventResultList { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class FindMetadataResultList { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class FindPTZPositionResultList { }
    [XmlType(Namespace="http://www.onvif.org/ver10/schema")] public class FindRecordingResultList { }

    // WS-Addressing, WS-BaseNotification, WS-Topics, WS-Discovery
    [XmlType(Namespace="http://www.w3.org/2005/08/addressing")] public class EndpointReferenceType { }
    /// <summary>
    /// Carries the same XML type name as EndpointReferenceType but in a second WS-Addressing
    /// namespace. The C# name takes a 1 so that both can exist in one namespace.
    /// </summary>
    [XmlType("EndpointReferenceType", Namespace="http://schemas.xmlsoap.org/ws/2004/08/addressing")] public class EndpointReferenceType1 { }
    /// <summary>
    /// The WS-Discovery, WS-Topics and WS-BaseNotification types below are empty as well, each
    /// placed in the namespace its XmlType names.
    /// </summary>
    [XmlType(Namespace="http://schemas.xmlsoap.org/ws/2005/04/discovery")] public class ScopesType { }
    [XmlType(Namespace="http://schemas.xmlsoap.org/ws/2005/04/discovery")] public class ProbeMatchType { }
    [XmlType(Namespace="http://docs.oasis-open.org/wsn/t-1")] public class TopicSetType { }
    /// <summary>
    /// Filter and notification types, followed by the fault types, all in the base notification
    /// namespace.
    /// </summary>
    [XmlType(Namespace="http://docs.oasis-open.org/wsn/b-2")] public class FilterType { }
    [XmlType(Namespace="http://docs.oasis-open.org/wsn/b-2")] public class NotificationMessageHolderType { }
    [XmlType(Namespace="http://docs.oasis-open.org/wsn/b-2")] public class InvalidFilterFaultType { }
    [XmlType(Namespace="http://docs.oasis-open.org/wsn/b-2")] public class InvalidMessageContentExpressionFaultType { }
    [XmlType(Namespace="http://docs.oasis-open.org/wsn/b-2")] public class InvalidProducerPropertiesExpressionFaultType { }
    [XmlType(Namespace="http://docs.oasis-open.org/wsn/b-2")] public class InvalidTopicExpressionFaultType { }
    [XmlType(Namespace="http://docs.oasis-open.org/wsn/b-2")] public class NotifyMessageNotSupportedFaultType { }
    [XmlType(Namespace="http://docs.oasis-open.org/wsn/b-2")] public class SubscribeCreationFailedFaultType { }
    [XmlType(Namespace="http://docs.oasis-open.org/wsn/b-2")] public class TopicExpressionDialectUnknownFaultType { }
    [XmlType(Namespace="http://docs.oasis-open.org/wsn/b-2")] public class TopicNotSupportedFaultType { }
    [XmlType(Namespace="http://docs.oasis-open.org/wsn/b-2")] public class UnacceptableInitialTerminationTimeFaultType { }
    [XmlType(Namespace="http://docs.oasis-open.org/wsn/b-2")] public class UnrecognizedPolicyRequestFaultType { }
    [XmlType(Namespace="http://docs.oasis-open.org/wsn/b-2")] public class UnsupportedPolicyRequestFaultType { }

    // message contracts of the DeviceIO and Analytics ports
    [MessageContract(WrapperName="GetAudioSources", WrapperNamespace="http://www.onvif.org/ver10/deviceIO/wsdl", IsWrapped=true)] public class GetAudioSourcesRequest { }
    /// <summary>
    /// Empty wrapped message contracts: each body is only the wrapper element named by WrapperName
    /// in the DeviceIO namespace.
    /// </summary>
    [MessageContract(WrapperName="GetAudioSourcesResponse", WrapperNamespace="http://www.onvif.org/ver10/deviceIO/wsdl", IsWrapped=true)] public class GetAudioSourcesResponse { }
    [MessageContract(WrapperName="GetAudioOutputs", WrapperNamespace="http://www.onvif.org/ver10/deviceIO/wsdl", IsWrapped=true)] public class GetAudioOutputsRequest { }
    [MessageContract(WrapperName="GetAudioOutputsResponse", WrapperNamespace="http://www.onvif.org/ver10/deviceIO/wsdl", IsWrapped=true)] public class GetAudioOutputsResponse { }
    /// <summary>
    /// Same element name as the media GetVideoSources wrapper but in the DeviceIO namespace. That
    /// is why the media request class carries the 1.
    /// </summary>
    [MessageContract(WrapperName="GetVideoSources", WrapperNamespace="http://www.onvif.org/ver10/deviceIO/wsdl", IsWrapped=true)] public class GetVideoSourcesRequest { }
    /// <summary>
    /// Belongs to the ver20 analytics namespace rather than DeviceIO, and is likewise empty.
    /// </summary>
    [MessageContract(WrapperName="CreateAnalyticsModulesResponse", WrapperNamespace="http://www.onvif.org/ver20/analytics/wsdl", IsWrapped=true)] public class CreateAnalyticsModulesResponse { }
}
