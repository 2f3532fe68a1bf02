using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.ONVIF;
using Xunit;

namespace ValriRen.Tests
{
    public class OnvifTests
    {
        static CaptureDevice Device(OnvifCameraStandIn camera)
        {
            var device = new CaptureDevice { DeviceURI = new Uri(camera.BaseUrl) };
            device.Properties.Set(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.ONVIF_URI, camera.DeviceUrl);
            return device;
        }

        static OnvifCameraStandIn Camera(string host)
        {
            return new OnvifCameraStandIn(host, DiscoveryTests.FreeTcpPort());
        }

        // L16 device information
        [Fact]
        public void DeviceInformation_IsWrittenIntoTheProperties()
        {
            using (var camera = Camera("127.0.0.50"))
            {
                var device = Device(camera);
                Assert.True(new ONVIFTools().GetDeviceInformation(device));
                Assert.Equal(new[] { "StandInMaker", "SC-1", "1.0", "SN123", "HW9" },
                    new[] { "manufacturer", "model", "firmware", "serialnumber", "hardwareid" }.Select(k => device.Properties.Get<string>(k, null)));
            }
        }

        // L16 capabilities
        [Fact]
        public void Capabilities_AreListedAsServices()
        {
            using (var camera = Camera("127.0.0.51"))
            {
                var device = Device(camera);
                Assert.True(new ONVIFTools().GetDeviceCapabilities(device));
                Assert.Equal(new[] { "device", "imaging", "media", "ptz" }, device.Properties.Get<List<string>>("services", null));
            }
        }

        // L16 stream and snapshot URIs
        [Fact]
        public void MediaStreams_SnapshotRtspAndHttpPerProfile()
        {
            using (var camera = Camera("127.0.0.52"))
            {
                var device = Device(camera);
                var tools = new ONVIFTools();
                Assert.True(tools.GetDeviceCapabilities(device));
                Assert.True(tools.GetDeviceMediaStreams(device));
                Assert.Equal(new[] { DeviceScheme.SNAPSHOT, DeviceScheme.RTSP, DeviceScheme.HTTP }, device.MediaStreams.Select(s => s.Scheme).ToArray());
                Assert.Equal("rtsp://127.0.0.52:554/stream1", device.MediaStreams[1].MediaStream.ToString());
                Assert.Equal("http://127.0.0.52/snapshot.jpg", device.MediaStreams[0].MediaStream.ToString());
                Assert.Equal(new System.Drawing.Size(640, 480), device.MediaStreams[1].Resolution);
                Assert.Equal("H264", device.MediaStreams[1].Encoding);
            }
        }

        // L16 video settings: the request is snapped to what the camera offers
        [Fact]
        public void VideoSettings_AreSnappedToTheOffersAndSent()
        {
            using (var camera = Camera("127.0.0.53"))
            {
                var device = Device(camera);
                Assert.True(new ONVIFTools().GetDeviceCapabilities(device));
                Assert.True(new Video().SetConfiguration(device, 30, "1280x700"));
                Assert.Equal(new[] { 1280, 720, 25 }, new[] { camera.Width, camera.Height, camera.FrameRateLimit });
            }
        }

        // L16 date/time sync: later channels are stamped with the camera's clock
        [Fact]
        public void DateTimeSync_TakesTheCameraTime()
        {
            using (var camera = Camera("127.0.0.54"))
            {
                var tools = new ONVIFTools();
                Assert.True(tools.IsReady(Device(camera), false));
                Assert.Contains("GetSystemDateAndTime", camera.Calls);
                Assert.Equal(camera.UtcTime, typeof(ONVIFTools).GetField("_datetime_sync", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tools));
            }
        }

        // L16 imaging settings (secured channel, fixed at :80 of the device host)
        [WindowsFact]
        public void ImagingSettings_AreReadAndWritten()
        {
            using (var camera = new OnvifCameraStandIn("127.0.0.55", 80))
            {
                var device = Device(camera);
                var imaging = new Imaging();
                Assert.True(new ONVIFTools().GetDeviceCapabilities(device));
                List<Dictionary<string, List<int>>> options;
                List<Dictionary<string, int>> settings;
                Assert.True(imaging.GetImagingSettings(device, out options, out settings));
                Assert.Equal(50, settings[0]["Brightness"]);
                Assert.True(imaging.SetImagingSettings(device, new List<Dictionary<string, int>> { new Dictionary<string, int> { { "Brightness", 70 } } }));
                Assert.Equal(70, camera.Brightness);
            }
        }

        // L16 PTZ moves and presets (the PTZ channel is always secured)
        [WindowsFact]
        public void Ptz_MovesStopsAndPresets()
        {
            using (var camera = Camera("127.0.0.57"))
            {
                var device = Device(camera);
                var ptz = new PTZControl();
                Assert.True(ptz.PTZStartSession(device, 50f));
                ptz.MoveContinous(device, PTZCommands.PTZDirection.North, PTZCommands.PTZDirection.None, 50f);
                ptz.PTZStop();
                ptz.SetPreset(device, 3);
                ptz.GotoPreset(device, 50f, 3);
                Assert.Equal(new[] { "ContinuousMove", "Stop", "SetPreset", "GotoPreset" }, camera.Calls.Where(c => c == "ContinuousMove" || c == "Stop" || c == "SetPreset" || c == "GotoPreset").ToArray());
                Assert.Contains("preset3", camera.Presets.Values);
            }
        }

        // Rule: a stream filter asks for that scheme only; a scheme the camera refuses is skipped
        [Fact]
        public void StreamFilter_AndRefusedSchemes()
        {
            using (var camera = Camera("127.0.0.56"))
            {
                camera.HttpStream = false;
                var device = Device(camera);
                var tools = new ONVIFTools();
                Assert.True(tools.GetDeviceCapabilities(device));
                Assert.True(tools.GetDeviceMediaStreams(device));
                Assert.Equal(new[] { DeviceScheme.SNAPSHOT, DeviceScheme.RTSP }, device.MediaStreams.Select(s => s.Scheme).ToArray());
                device.MediaStreams.Clear();
                tools.StreamFilter = DeviceScheme.RTSP;
                Assert.True(tools.GetDeviceMediaStreams(device));
                Assert.Equal(new[] { DeviceScheme.RTSP }, device.MediaStreams.Select(s => s.Scheme).ToArray());
            }
        }

        // Rule: the selected stream is the first RTSP one, else the first HTTP one
        [Fact]
        public void SelectedStream_PrefersRtspThenHttp()
        {
            var device = new CaptureDevice();
            device.Properties.Set("services", new List<string> { "media" });
            device.MediaStreams.Add(new DeviceMediaStream { ID = "s", Scheme = DeviceScheme.SNAPSHOT, MediaStream = new Uri("http://10.0.0.9/snap.jpg") });
            device.MediaStreams.Add(new DeviceMediaStream { ID = "h", Scheme = DeviceScheme.HTTP, MediaStream = new Uri("http://10.0.0.9/video") });
            Assert.Equal("h", device.GetSelectedMediaStream().ID);
            device.MediaStreams.Add(new DeviceMediaStream { ID = "r", Scheme = DeviceScheme.RTSP, MediaStream = new Uri("rtsp://10.0.0.9/live") });
            device.SelectedMediaStreamID = string.Empty;
            Assert.Equal("r", device.GetSelectedMediaStream().ID);
        }

        // Rule: the device's login is merged into the selected stream's address, or taken from it
        [Fact]
        public void SelectedStream_MergesCredentials()
        {
            var device = new CaptureDevice();
            device.Properties.Set("services", new List<string> { "media" });
            device.MediaStreams.Add(new DeviceMediaStream { ID = "r", Scheme = DeviceScheme.RTSP, MediaStream = new Uri("rtsp://10.0.0.9/live") });
            device.SelectedMediaStreamID = "r";
            device.Properties.Set("username", "bob");
            device.Properties.Set("password", "pw");
            Assert.Equal("rtsp://bob:pw@10.0.0.9/live", device.GetSelectedMediaStream().MediaStream.ToString());

            var other = new CaptureDevice();
            other.Properties.Set("services", new List<string> { "media" });
            other.MediaStreams.Add(new DeviceMediaStream { ID = "r", Scheme = DeviceScheme.RTSP, MediaStream = new Uri("rtsp://ann:secret@10.0.0.9/live") });
            other.SelectedMediaStreamID = "r";
            other.GetSelectedMediaStream();
            Assert.Equal(new[] { "ann", "secret" }, new[] { other.Properties.Get<string>("username", null), other.Properties.Get<string>("password", null) });
        }
    }
}
