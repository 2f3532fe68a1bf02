// Stand-in for an ONVIF camera: a SOAP 1.2 responder on an HttpListener (127.0.0.x) answering the device, media, PTZ and imaging calls ValriRen makes, from its own settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ValriRen.Tests
{
    public class OnvifCameraStandIn : IDisposable
    {
        public string Manufacturer = "StandInMaker", Model = "SC-1", Firmware = "1.0", Serial = "SN123", HardwareId = "HW9";
        public DateTime UtcTime = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc);
        public int Width = 640, Height = 480, FrameRateLimit = 10, FrameRateMin = 1, FrameRateMax = 25;
        public string[] Resolutions = { "320x240", "640x480", "1280x720" };
        public float Brightness = 50, ColorSaturation = 40, Contrast = 30, Sharpness = 20;
        public bool HttpStream = true;
        public Dictionary<string, string> Presets = new Dictionary<string, string>();
        public List<string> Calls = new List<string>();
        public XElement LastRequest;

        private HttpListener _listener = new HttpListener();
        public string BaseUrl { get; private set; }
        public string DeviceUrl { get { return BaseUrl + "onvif/device_service"; } }

        const string TDS = "http://www.onvif.org/ver10/device/wsdl", TRT = "http://www.onvif.org/ver10/media/wsdl",
            TPTZ = "http://www.onvif.org/ver20/ptz/wsdl", TIMG = "http://www.onvif.org/ver20/imaging/wsdl", TT = "http://www.onvif.org/ver10/schema";

        public OnvifCameraStandIn(string host, int port)
        {
            BaseUrl = "http://" + host + ":" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(_Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void _Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); } catch (Exception) { return; }
                string reply;
                int status = 200;
                try
                {
                    XElement op = XDocument.Load(context.Request.InputStream).Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
                    lock (Calls) { Calls.Add(op.Name.LocalName); LastRequest = op; }
                    reply = _Answer(op);
                }
                catch (Exception e)
                {
                    status = 500;
                    reply = "<s:Fault><s:Code><s:Value>s:Receiver</s:Value></s:Code><s:Reason><s:Text xml:lang=\"en\">" + SecurityElement(e.Message) + "</s:Text></s:Reason></s:Fault>";
                }
                byte[] data = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:tds=\"" + TDS +
                    "\" xmlns:trt=\"" + TRT + "\" xmlns:tptz=\"" + TPTZ + "\" xmlns:timg=\"" + TIMG + "\" xmlns:tt=\"" + TT + "\"><s:Body>" + reply + "</s:Body></s:Envelope>");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/soap+xml; charset=utf-8";
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        private static string SecurityElement(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }

        private static string V(XElement op, string name)
        {
            XElement e = op.Descendants().FirstOrDefault(d => d.Name.LocalName == name);
            return e == null ? null : e.Value;
        }

        private string _Range(string name, float min, float max)
        {
            return string.Format("<tt:{0}><tt:Min>{1}</tt:Min><tt:Max>{2}</tt:Max></tt:{0}>", name, min, max);
        }

        private string _Answer(XElement op)
        {
            string name = op.Name.LocalName;
            string host = new Uri(BaseUrl).Host;
            switch (name)
            {
                case "GetDeviceInformation":
                    return string.Format("<tds:GetDeviceInformationResponse><tds:Manufacturer>{0}</tds:Manufacturer><tds:Model>{1}</tds:Model><tds:FirmwareVersion>{2}</tds:FirmwareVersion><tds:SerialNumber>{3}</tds:SerialNumber><tds:HardwareId>{4}</tds:HardwareId></tds:GetDeviceInformationResponse>",
                        Manufacturer, Model, Firmware, Serial, HardwareId);
                case "GetDiscoveryMode":
                    return "<tds:GetDiscoveryModeResponse><tds:DiscoveryMode>Discoverable</tds:DiscoveryMode></tds:GetDiscoveryModeResponse>";
                case "GetCapabilities":
                    return "<tds:GetCapabilitiesResponse><tds:Capabilities><tt:Device><tt:XAddr>" + DeviceUrl + "</tt:XAddr></tt:Device><tt:Imaging><tt:XAddr>" + BaseUrl + "onvif/Imaging</tt:XAddr></tt:Imaging><tt:Media><tt:XAddr>" + BaseUrl +
                        "onvif/Media</tt:XAddr></tt:Media><tt:PTZ><tt:XAddr>" + BaseUrl + "onvif/PTZ</tt:XAddr></tt:PTZ></tds:Capabilities></tds:GetCapabilitiesResponse>";
                case "GetSystemDateAndTime":
                    return string.Format("<tds:GetSystemDateAndTimeResponse><tds:SystemDateAndTime><tt:UTCDateTime><tt:Time><tt:Hour>{0}</tt:Hour><tt:Minute>{1}</tt:Minute><tt:Second>{2}</tt:Second></tt:Time><tt:Date><tt:Year>{3}</tt:Year><tt:Month>{4}</tt:Month><tt:Day>{5}</tt:Day></tt:Date></tt:UTCDateTime></tds:SystemDateAndTime></tds:GetSystemDateAndTimeResponse>",
                        UtcTime.Hour, UtcTime.Minute, UtcTime.Second, UtcTime.Year, UtcTime.Month, UtcTime.Day);
                case "GetProfiles":
                    return "<trt:GetProfilesResponse><trt:Profiles token=\"profile1\"><tt:Name>main</tt:Name>" + _EncoderConfig("tt:VideoEncoderConfiguration") + "</trt:Profiles></trt:GetProfilesResponse>";
                case "GetVideoEncoderConfigurations":
                    return "<trt:GetVideoEncoderConfigurationsResponse>" + _EncoderConfig("trt:Configurations") + "</trt:GetVideoEncoderConfigurationsResponse>";
                case "SetVideoEncoderConfiguration":
                    Width = int.Parse(V(op, "Width"));
                    Height = int.Parse(V(op, "Height"));
                    FrameRateLimit = int.Parse(V(op, "FrameRateLimit"));
                    return "<trt:SetVideoEncoderConfigurationResponse/>";
                case "GetVideoEncoderConfigurationOptions":
                    return "<trt:GetVideoEncoderConfigurationOptionsResponse><trt:Options><tt:H264>" +
                        string.Concat(Resolutions.Select(r => string.Format("<tt:ResolutionsAvailable><tt:Width>{0}</tt:Width><tt:Height>{1}</tt:Height></tt:ResolutionsAvailable>", r.Split('x')[0], r.Split('x')[1]))) +
                        _Range("FrameRateRange", FrameRateMin, FrameRateMax) + "</tt:H264></trt:Options></trt:GetVideoEncoderConfigurationOptionsResponse>";
                case "GetStreamUri":
                    if (V(op, "Protocol") == "HTTP" && !HttpStream)
                    {
                        throw new InvalidOperationException("HTTP streaming not supported");
                    }
                    return "<trt:GetStreamUriResponse><trt:MediaUri><tt:Uri>" + (V(op, "Protocol") == "HTTP" ? "http://" + host + "/stream/mjpeg" : "rtsp://" + host + ":554/stream1") + "</tt:Uri></trt:MediaUri></trt:GetStreamUriResponse>";
                case "GetSnapshotUri":
                    return "<trt:GetSnapshotUriResponse><trt:MediaUri><tt:Uri>http://" + host + "/snapshot.jpg</tt:Uri></trt:MediaUri></trt:GetSnapshotUriResponse>";
                case "GetVideoSources":
                    return "<trt:GetVideoSourcesResponse><trt:VideoSources token=\"source1\"/></trt:GetVideoSourcesResponse>";
                case "GetImagingSettings":
                    return string.Format("<timg:GetImagingSettingsResponse><timg:ImagingSettings><tt:Brightness>{0}</tt:Brightness><tt:ColorSaturation>{1}</tt:ColorSaturation><tt:Contrast>{2}</tt:Contrast><tt:Sharpness>{3}</tt:Sharpness></timg:ImagingSettings></timg:GetImagingSettingsResponse>",
                        Brightness, ColorSaturation, Contrast, Sharpness);
                case "GetOptions":
                    return "<timg:GetOptionsResponse><timg:ImagingOptions>" + _Range("Brightness", 0, 100) + _Range("ColorSaturation", 0, 100) + _Range("Contrast", 0, 100) + _Range("Sharpness", 0, 100) + "</timg:ImagingOptions></timg:GetOptionsResponse>";
                case "SetImagingSettings":
                    Brightness = float.Parse(V(op, "Brightness"));
                    ColorSaturation = float.Parse(V(op, "ColorSaturation"));
                    Contrast = float.Parse(V(op, "Contrast"));
                    Sharpness = float.Parse(V(op, "Sharpness"));
                    return "<timg:SetImagingSettingsResponse/>";
                case "GetNodes":
                    return "<tptz:GetNodesResponse><tptz:PTZNode token=\"node1\"><tt:Name>node</tt:Name><tt:SupportedPTZSpaces><tt:ContinuousPanTiltVelocitySpace><tt:URI>http://www.onvif.org/ver10/tptz/PanTiltSpaces/VelocityGenericSpace</tt:URI>" +
                        _Range("XRange", -1, 1) + _Range("YRange", -1, 1) + "</tt:ContinuousPanTiltVelocitySpace><tt:ContinuousZoomVelocitySpace><tt:URI>http://www.onvif.org/ver10/tptz/ZoomSpaces/VelocityGenericSpace</tt:URI>" +
                        _Range("XRange", -1, 1) + "</tt:ContinuousZoomVelocitySpace></tt:SupportedPTZSpaces></tptz:PTZNode></tptz:GetNodesResponse>";
                case "GetConfigurations":
                    return "<tptz:GetConfigurationsResponse><tptz:PTZConfiguration token=\"ptz1\"><tt:Name>ptz</tt:Name><tt:NodeToken>node1</tt:NodeToken></tptz:PTZConfiguration></tptz:GetConfigurationsResponse>";
                case "GetConfigurationOptions":
                    return "<tptz:GetConfigurationOptionsResponse><tptz:PTZConfigurationOptions><tt:Spaces><tt:ContinuousPanTiltVelocitySpace><tt:URI>http://www.onvif.org/ver10/tptz/PanTiltSpaces/VelocityGenericSpace</tt:URI>" +
                        _Range("XRange", -1, 1) + _Range("YRange", -1, 1) + "</tt:ContinuousPanTiltVelocitySpace></tt:Spaces></tptz:PTZConfigurationOptions></tptz:GetConfigurationOptionsResponse>";
                case "GetPresets":
                    return "<tptz:GetPresetsResponse>" + string.Concat(Presets.Select(p => "<tptz:Preset token=\"" + p.Key + "\"><tt:Name>" + p.Value + "</tt:Name></tptz:Preset>")) + "</tptz:GetPresetsResponse>";
                case "SetPreset":
                    string token = V(op, "PresetToken") ?? (Presets.Count + 1).ToString();
                    Presets[token] = V(op, "PresetName");
                    return "<tptz:SetPresetResponse><tptz:PresetToken>" + token + "</tptz:PresetToken></tptz:SetPresetResponse>";
                case "RemovePreset":
                    Presets.Remove(V(op, "PresetToken"));
                    return "<tptz:RemovePresetResponse/>";
                case "GetStatus":
                    return "<tptz:GetStatusResponse><tptz:PTZStatus/></tptz:GetStatusResponse>";
                case "GotoPreset":
                case "ContinuousMove":
                case "Stop":
                    return "<tptz:" + name + "Response/>";
            }
            throw new NotSupportedException(name);
        }

        private string _EncoderConfig(string element)
        {
            return string.Format("<{0} token=\"encoder1\"><tt:Name>enc</tt:Name><tt:Encoding>H264</tt:Encoding><tt:Resolution><tt:Width>{1}</tt:Width><tt:Height>{2}</tt:Height></tt:Resolution><tt:RateControl><tt:FrameRateLimit>{3}</tt:FrameRateLimit></tt:RateControl></{4}>",
                element, Width, Height, FrameRateLimit, element);
        }
    }
}
