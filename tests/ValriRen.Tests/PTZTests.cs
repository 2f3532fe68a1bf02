/*
 * Tests pan-tilt-zoom control from the Pelco-D frame bytes up to the WinForms panel. Each protocol
 * test first stores a config as a private device property and then a protocol name, before it
 * selects or starts a protocol. The HTTP tests point the device at a local HttpListener that
 * records each request path, so the URLs sent can be compared. The panel tests raise protected
 * mouse handlers by reflection and read private fields by name, then check the events or helper
 * calls that result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ValriRen.NVR;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.UI.PTZ;
using ValriRen.NVR.UI.PTZ.RS485Protocols;
using Xunit;
using static ValriRen.NVR.DeviceDiscovery.PTZCommands;

namespace ValriRen.Tests
{
    // L22: Pelco-D over RS485, HTTP generic, ONVIF PTZ, the WinForms panel and its controller.
    public class PTZTests
    {
        /// <summary>
        /// One Constants instance is shared by every test; it supplies the property keys and
        /// protocol names.
        /// </summary>
        static readonly Constants C = new Constants();

        [Fact]
        public void PelcoD_FramesByteForByte()
        {
            // By the Pelco-D standard, each frame has seven bytes: sync 0xFF, address, two command
            // bytes, pan speed, tilt speed and a checksum. The checksum is the sum of bytes two to
            // six, so the first frame gives 0x01+0x00+0x08+0x00+0x20 = 0x29.
            var p = new PelcoD();
            Assert.Equal(new byte[] { 0xFF, 0x01, 0x00, 0x08, 0x00, 0x20, 0x29 }, p.CameraTilt(1, PelcoD.Tilt.Up, 0x20));
            Assert.Equal(new byte[] { 0xFF, 0x02, 0x00, 0x10, 0x00, 0x3F, 0x51 }, p.CameraTilt(2, PelcoD.Tilt.Down, 0x3F));
            Assert.Equal(new byte[] { 0xFF, 0x01, 0x00, 0x04, 0x10, 0x00, 0x15 }, p.CameraPan(1, PelcoD.Pan.Left, 0x10));
            Assert.Equal(new byte[] { 0xFF, 0x01, 0x00, 0x02, 0x10, 0x00, 0x13 }, p.CameraPan(1, PelcoD.Pan.Right, 0x10));
            // The combined command byte 0x0A is Right (0x02) plus Up (0x08), with pan speed 5 and
            // tilt speed 6, so the checksum is 1+0x0A+5+6 = 0x16.
            Assert.Equal(new byte[] { 0xFF, 0x01, 0x00, 0x0A, 0x05, 0x06, 0x16 }, p.CameraPanTilt(1, PelcoD.Pan.Right, 5, PelcoD.Tilt.Up, 6));
            Assert.Equal(new byte[] { 0xFF, 0x01, 0x00, 0x20, 0x00, 0x00, 0x21 }, p.CameraZoom(1, PelcoD.Zoom.Tele));
            Assert.Equal(new byte[] { 0xFF, 0x01, 0x00, 0x40, 0x00, 0x00, 0x41 }, p.CameraZoom(1, PelcoD.Zoom.Wide));
            // Focus near is the only command here carried in the first command byte; the checksum
            // is 1+1 = 2.
            Assert.Equal(new byte[] { 0xFF, 0x01, 0x01, 0x00, 0x00, 0x00, 0x02 }, p.CameraFocus(1, PelcoD.Focus.Near));
            Assert.Equal(new byte[] { 0xFF, 0x01, 0x00, 0x80, 0x00, 0x00, 0x81 }, p.CameraFocus(1, PelcoD.Focus.Far));
            // Presets carry the preset number in the last data byte: 0x03 sets the preset and 0x07
            // goes to it, so the checksums are 1+3+5 and 1+7+5.
            Assert.Equal(new byte[] { 0xFF, 0x01, 0x00, 0x03, 0x00, 0x05, 0x09 }, p.Preset(1, 5, PelcoD.PresetAction.Set));
            Assert.Equal(new byte[] { 0xFF, 0x01, 0x00, 0x07, 0x00, 0x05, 0x0D }, p.Preset(1, 5, PelcoD.PresetAction.Goto));
            // Stop has all command and data bytes zero, so its checksum equals the address.
            Assert.Equal(new byte[] { 0xFF, 0x01, 0x00, 0x00, 0x00, 0x00, 0x01 }, p.CameraStop(1));
            // the checksum wraps modulo 256
            Assert.Equal(new byte[] { 0xFF, 0xFE, 0x00, 0x80, 0x00, 0x00, 0x7E }, p.CameraFocus(0xFE, PelcoD.Focus.Far));
        }

        // The serial port is a device (Mono cannot open a pseudo-terminal as one: its DTR ioctl
        // fails), so the session does not start; the address each frame is built for is followed.
        [Fact]
        public void RS485PelcoD_FramesGoToTheConfiguredAddress()
        {
            var device = new CaptureDevice();
            device.Properties.SetPrivate(C.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new RS485Config { ComPort = 7, Address = 5 });
            device.Properties.Set(C.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, C.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOD);
            IPTZProtocol protocol = PTZProtocolSelector.SelectProtocol(device);
            // Start fails because the port cannot open, yet the later calls must still build
            // frames and must not throw.
            Assert.False(protocol.PTZStartSession(device, 0));
            protocol.MoveContinous(device, PTZDirection.NorthEast, PTZDirection.None, 3);
            // The private field named addr holds 5, the Address from RS485Config; the ComPort
            // plays no part in this check.
            Assert.Equal(5u, Field<uint>(protocol, "addr"));
            protocol.PTZStop();
            protocol.PTZEndSession(device);
        }

        /// <summary>
        /// The RS485 Pelco-D speed range is fixed at 1 to 7 with a default of 5, and no session is
        /// needed to set presets.
        /// </summary>
        [Fact]
        public void RS485PelcoD_SpeedRangeAndPresetsAbove255Throw()
        {
            var device = new CaptureDevice();
            var protocol = new RS485PelcoDControl();
            Assert.Equal(new[] { 1, 7, 5 }, new[] { protocol.MinimumSpeed, protocol.MaximumSpeed, protocol.DefaultSpeed });
            Assert.False(protocol.PTZStartSession(device, 0));
            protocol.SetPreset(device, 255);
            // Preset 255 is accepted and 256 raises OverflowException, so preset numbers must fit
            // the range 0 to 255.
            Assert.Throws<OverflowException>(() => protocol.SetPreset(device, 256));
            // Without a session this protocol returns null rather than an empty preset list.
            Assert.Null(protocol.GetPresets(device));
        }

        /// <summary>
        /// Stands in for a camera's HTTP endpoint. A background thread stores each request's
        /// RawUrl, that is its path and query, and answers with an empty response.
        /// </summary>
        sealed class CameraListener : IDisposable
        {
            readonly HttpListener _listener = new HttpListener();
            public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();
            public readonly int Port = DiscoveryTests.FreeTcpPort();

            public CameraListener()
            {
                _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                _listener.Start();
                // The thread is a background thread so it never keeps the test process alive. Any
                // exception, including the one GetContext raises once Dispose closes the listener,
                // ends the loop.
                new Thread(() =>
                {
                    while (_listener.IsListening)
                    {
                        try
                        {
                            var context = _listener.GetContext();
                            Requests.Add(context.Request.RawUrl);
                            context.Response.Close();
                        }
                        catch (Exception) { return; }
                    }
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Waits up to 20 s for each URL and stops at the first timeout. The list can therefore
            /// come back short, which makes the assertion fail instead of hanging.
            /// </summary>
            public List<string> Take(int count)
            {
                var list = new List<string>();
                for (int i = 0; i < count && Requests.TryTake(out string url, 20000); i++) list.Add(url);
                return list;
            }

            public void Dispose() { _listener.Close(); }
        }

        /// <summary>
        /// The device URI names the listener's port. The config goes in as a private property, and
        /// the protocol name routes SelectProtocol to the HTTP generic control.
        /// </summary>
        static CaptureDevice HttpDevice(CameraListener camera, HttpGenericConfig config)
        {
            var device = new CaptureDevice { DeviceURI = new Uri("http://127.0.0.1:" + camera.Port + "/") };
            device.Properties.SetPrivate(C.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, config);
            device.Properties.Set(C.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, C.PTZ.PROTOCOLS.PTZ_PROTOCOL_HTTP_GENERIC);
            return device;
        }

        static HttpGenericConfig Templates(int port)
        {
            // Templates use the #host# and #speed# placeholders. The requests reach the listener
            // with #speed# replaced by the move's speed, for example /up?s=37.
            string root = "http://#host#:" + port;
            // Only five templates are filled in. Moves whose template is left unset, such as East,
            // send nothing, and the speed range here is 1 to 100 with a default of 50.
            return new HttpGenericConfig
            {
                Username = "u", Password = "p", MinimumSpeed = 1, MaximumSpeed = 100, DefaultSpeed = 50,
                SetSpeed = root + "/speed?v=#speed#", PANUp = root + "/up?s=#speed#", PANLeftDown = root + "/leftdown",
                ZoomIn = root + "/zoomin", MoveStop = root + "/stop"
            };
        }

        [Fact]
        public void HTTPGeneric_SendsTheTemplatedRequests()
        {
            using (var camera = new CameraListener())
            {
                var device = HttpDevice(camera, Templates(camera.Port));
                IPTZProtocol protocol = PTZProtocolSelector.SelectProtocol(device);
                Assert.True(protocol.PTZStartSession(device, 0));
                // Speed 37 differs from the default of 50, so one move yields three requests:
                // SetSpeed, PANUp for North and ZoomIn.
                protocol.MoveContinous(device, PTZDirection.North, PTZDirection.ZoomIn, 37);
                // The URLs are sorted so the assertion does not depend on the order in which the
                // requests arrive.
                Assert.Equal(new[] { "/speed?v=37", "/up?s=37", "/zoomin" }, camera.Take(3).OrderBy(u => u));
                protocol.PTZStop();
                Assert.Equal(new[] { "/stop" }, camera.Take(1));
            }
        }

        [Fact]
        public void HTTPGeneric_StopRightAfterTheSessionStarts()
        {
            using (var camera = new CameraListener())
            {
                var device = HttpDevice(camera, Templates(camera.Port));
                var protocol = new HTTPGenericControl();
                Assert.True(protocol.PTZStartSession(device, 0));
                // Stop sends the MoveStop template even when no move came before it.
                protocol.PTZStop();
                Assert.Equal(new[] { "/stop" }, camera.Take(1));
            }
        }

        [Fact]
        public void HTTPGeneric_BlankTemplateSendsNothingAndSameSpeedNoSetSpeed()
        {
            using (var camera = new CameraListener())
            {
                var device = HttpDevice(camera, Templates(camera.Port));
                var protocol = new HTTPGenericControl();
                Assert.True(protocol.PTZStartSession(device, 0));
                // East has no template, so nothing is sent. Speed 50 equals the default, so no
                // SetSpeed request goes out either.
                protocol.MoveContinous(device, PTZDirection.East, PTZDirection.None, 50);
                // SouthWest maps to the PANLeftDown template, which is the only request expected.
                protocol.MoveContinous(device, PTZDirection.SouthWest, PTZDirection.None, 50);
                Assert.Equal(new[] { "/leftdown" }, camera.Take(1));
                // Waits 300 ms so that any stray SetSpeed or East request would have time to show
                // up.
                Assert.False(camera.Requests.TryTake(out string extra, 300));
            }
        }

        [Fact]
        public void HTTPGeneric_SpeedRangeRules()
        {
            var protocol = new HTTPGenericControl();
            var device = new CaptureDevice();
            // A device with no HttpGenericConfig cannot start a session.
            Assert.False(protocol.PTZStartSession(device, 0));
            // A range with minimum equal to maximum is rejected: start still succeeds, but the
            // speeds fall back to 1, 100 and 50.
            device.Properties.SetPrivate(C.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new HttpGenericConfig { MinimumSpeed = 10, MaximumSpeed = 10, DefaultSpeed = 10 });
            Assert.True(protocol.PTZStartSession(device, 0));
            Assert.Equal(new[] { 1, 100, 50 }, new[] { protocol.MinimumSpeed, protocol.MaximumSpeed, protocol.DefaultSpeed });
            // A default of 250 lies outside 10 to 200, so only the default falls back to 50 and
            // the minimum and maximum are kept.
            device.Properties.SetPrivate(C.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new HttpGenericConfig { MinimumSpeed = 10, MaximumSpeed = 200, DefaultSpeed = 250 });
            protocol.PTZStartSession(device, 0);
            Assert.Equal(new[] { 10, 200, 50 }, new[] { protocol.MinimumSpeed, protocol.MaximumSpeed, protocol.DefaultSpeed });
            // A default inside the range, such as 120, is kept as given.
            device.Properties.SetPrivate(C.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new HttpGenericConfig { MinimumSpeed = 10, MaximumSpeed = 200, DefaultSpeed = 120 });
            protocol.PTZStartSession(device, 0);
            Assert.Equal(120, protocol.DefaultSpeed);
        }

        [Fact]
        public void Selector_MapsEachProtocolName()
        {
            var device = new CaptureDevice();
            var p = C.PTZ.PROTOCOLS;
            var expected = new Dictionary<string, Type>
            {
                { p.PTZ_PROTOCOL_ONVIF, typeof(ValriRen.NVR.ONVIF.PTZControl) }, { p.PTZ_PROTOCOL_RS485PELCOD, typeof(RS485PelcoDControl) },
                { p.PTZ_PROTOCOL_RS485PELCOP, typeof(NullPTZProtocol) }, { p.PTZ_PROTOCOL_ACTI_IP, typeof(ACTiIPControl) },
                { p.PTZ_PROTOCOL_HTTP_GENERIC, typeof(HTTPGenericControl) }
            };
            // The same device is reused and its PTZ property is overwritten on each pass, so each
            // pass checks only the current name.
            foreach (var pair in expected)
            {
                device.Properties.Set(C.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, pair.Key);
                Assert.IsType(pair.Value, PTZProtocolSelector.SelectProtocol(device));
            }
            // The name for no protocol yields null, and NullPTZProtocol refuses to start a session
            // whatever its second argument is.
            device.Properties.Set(C.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, p.PTZ_PROTOCOL_NONE);
            Assert.Null(PTZProtocolSelector.SelectProtocol(device));
            Assert.False(new NullPTZProtocol().PTZStartSession(device, 5));
        }

        /// <summary>
        /// Calls a protected Control handler such as OnMouseDown by reflection, picking the
        /// overload by the runtime type of the event args. The form's handlers then run without a
        /// message loop or a real click.
        /// </summary>
        static void Raise(Control c, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
        }

        /// <summary>
        /// Reads a private instance field by name from the object's runtime type, for example a
        /// form's PictureBox or the controller's form.
        /// </summary>
        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// A single left click at (1,1); only the button and the event itself matter to the
        /// handlers.
        /// </summary>
        static readonly MouseEventArgs Click = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);

        [Fact]
        public void FormPTZControl_ShowsAndRaisesDirectionChange()
        {
            using (var form = new FormPTZControl(7, "Gate"))
            {
                var events = new List<FormPTZControl.DirectionChangedEventArgs>();
                form.DirectionChange += (s, e) => events.Add(e);
                // UpdateSpeed takes minimum, maximum and default; the default of 5 is the Speed
                // carried by each direction event.
                form.UpdateSpeed(1, 7, 5);
                form.Show();
                Assert.Equal("Gate", form.Text);
                var north = Field<PictureBox>(form, "pictureBox_N");
                Raise(north, "OnMouseDown", Click);
                Raise(north, "OnMouseUp", Click);
                // Mouse down sends Enable True and mouse up sends Enable False for the same
                // direction. Direction moves carry Preset -1, and the camera ID comes from the
                // constructor.
                Assert.Equal(new[] { "7 North True -1 5", "7 North False -1 5" }, events.Select(e => e.CameraID + " " + e.Direction + " " + e.Enable + " " + e.Preset + " " + e.Speed));
            }
        }

        [Fact]
        public void FormPTZControl_PresetButtonsAndSpeedRules()
        {
            // A title of only whitespace is replaced by "PTZ Control", as the check on form.Text
            // shows.
            using (var form = new FormPTZControl(2, " "))
            {
                var events = new List<FormPTZControl.DirectionChangedEventArgs>();
                form.DirectionChange += (s, e) => events.Add(e);
                form.UpdatePresets(new Dictionary<int, string> { { 3, "door" }, { 1, "gate" } });
                // The default of 9 lies above the maximum of 7, and the events that follow carry
                // speed 1, the minimum.
                form.UpdateSpeed(1, 7, 9);
                form.Show();
                Assert.Equal("PTZ Control", form.Text);
                // Showing the form and updating presets or speed raise no events.
                Assert.Empty(events);
                Raise(Field<PictureBox>(form, "pictureBox_3"), "OnMouseDown", Click);
                Raise(Field<PictureBox>(form, "pictureBox_4"), "OnMouseDown", Click);
                // Preset 3 carries its stored name, door. Preset 4 has no entry, so its name is
                // empty, which leaves two spaces in the second string.
                Assert.Equal(new[] { "Preset 3 door 1", "Preset 4  1" }, events.Select(e => e.Direction + " " + e.Preset + " " + e.PresetName + " " + e.Speed));
                // With minimum, maximum and default all 4, the next event carries speed 0.
                form.UpdateSpeed(4, 4, 4);
                Raise(Field<PictureBox>(form, "pictureBox_ZoomPlus"), "OnMouseDown", Click);
                Assert.Equal(PTZDirection.ZoomIn, events.Last().Direction);
                Assert.Equal(0, events.Last().Speed);
            }
        }

        /// <summary>
        /// Records session, move, zoom, focus, goto and stop calls as strings. It reports a speed
        /// range of 1 to 7 with default 5, and its preset storage does nothing.
        /// </summary>
        class RecordingHelper : IPTZControllerUIHelper
        {
            public List<string> Calls = new List<string>();
            public bool StartSession(CaptureDevice device) { Calls.Add("start"); return true; }
            public void EndSession(CaptureDevice device) { Calls.Add("end"); }
            public void MoveContinous(CaptureDevice device, PTZDirection direction, int speed) { Calls.Add("move " + direction + " " + speed); }
            public void ZoomContinous(CaptureDevice device, PTZDirection zoom, int speed) { Calls.Add("zoom " + zoom + " " + speed); }
            public void FocusContinous(CaptureDevice device, PTZDirection focus, int speed) { Calls.Add("focus " + focus + " " + speed); }
            public void GotoPreset(CaptureDevice device, int preset_number, string preset_name, int speed) { Calls.Add("goto " + preset_number + " " + preset_name); }
            public void Stop(CaptureDevice device) { Calls.Add("stop"); }
            public int SetPreset(CaptureDevice device, string preset_name) { return 0; }
            public void SavePresets(CaptureDevice device, Dictionary<int, string> presets) { }
            public Dictionary<int, string> LoadPresets(CaptureDevice device) { return new Dictionary<int, string>(); }
            public void DeletePreset(CaptureDevice device, int preset_number) { }
            public int GetMinimumSpeed(CaptureDevice device) { return 1; }
            public int GetMaximumSpeed(CaptureDevice device) { return 7; }
            public int GetDefaultSpeed(CaptureDevice device) { return 5; }
        }

        [Fact]
        public void PTZController_PanelCommandsReachTheHelper()
        {
            var device = new CaptureDevice { ID = 4 };
            device.Properties.Set(C.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NAME, "Yard");
            var helper = new RecordingHelper();
            var controller = new PTZController(device) { PTZControllerUIHelper = helper };
            // A default of 6 overrides the helper's 5 in every recorded call.
            controller.UpdateSpeed(1, 7, 6);
            controller.UpdatePresets(new Dictionary<int, string> { { 2, "porch" } });
            // The controller builds its panel at construction, and the title shown comes from the
            // device's CAMERA_NAME property.
            var form = Field<FormPTZControl>(controller, "_fptz");
            Assert.Equal("Yard", form.Text);
            // Mouse down on the west button gives "move West 6" and mouse up gives "stop".
            Raise(Field<PictureBox>(form, "pictureBox_W"), "OnMouseDown", Click);
            Raise(Field<PictureBox>(form, "pictureBox_W"), "OnMouseUp", Click);
            // FocusMinus maps to FocusOut. With no mouse up raised afterwards, no stop follows it.
            Raise(Field<PictureBox>(form, "pictureBox_FocusMinus"), "OnMouseDown", Click);
            // Pressing preset 2 calls goto with the stored name porch. Releasing it adds no stop,
            // and no start call is recorded on this path.
            Raise(Field<PictureBox>(form, "pictureBox_2"), "OnMouseDown", Click);
            Raise(Field<PictureBox>(form, "pictureBox_2"), "OnMouseUp", Click);
            Assert.Equal(new[] { "move West 6", "stop", "focus FocusOut 6", "goto 2 porch" }, helper.Calls);
            // After Close the controller reports that it is no longer open.
            controller.Close();
            Assert.False(controller.IsOpen());
        }
    }
}
