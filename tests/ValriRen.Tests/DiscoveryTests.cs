using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel.Discovery;
using System.Text;
using System.Threading;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.Utilities.Net.IPAddress;
using Xunit;

namespace ValriRen.Tests
{
    public class DiscoveryTests
    {
        // L15 ping sweep over an explicit loopback list
        [Fact]
        public void Ping_FindsTheListedLoopbackHosts()
        {
            var ping = new ValriRen.NVR.DeviceDiscovery.Ping { IPAddresses = new List<IPAddress> { IPAddress.Parse("127.0.0.1"), IPAddress.Parse("127.0.0.2") }, CheckForWebserver = false };
            Assert.True(RunToCompletion(ping, 20));
            // Hosts are sorted before comparing so the assertion does not depend on which reply
            // arrives first.
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, ping.DiscoveredDevices.Select(d => d.DeviceURI.Host).OrderBy(h => h));
        }

        // L15 ONVIF direct probe: ping, then the device service on :80 of the listed host
        [Fact]
        public void OnvifDirect_FindsTheStandInCameraAndCompletesBeforeItsTimeout()
        {
            using (new OnvifCameraStandIn("127.0.0.36", 80))
            {
                // MAC lookup and the web server check are off, leaving the ping and the device
                // service call as the only steps that decide the result.
                var direct = new ONVIFDirect { IPAddresses = new List<IPAddress> { IPAddress.Parse("127.0.0.36") }, GetMACAddress = false, CheckForWebserver = false };
                Assert.True(RunToCompletion(direct, 40));
                CaptureDevice device = direct.DiscoveredDevices.Single();
                Assert.Equal(DeviceStandard.ONVIF, device.Standard);
                // The expected URI is the listed host with no port, since 80 is the HTTP default,
                // followed by the ONVIF device service path.
                Assert.Equal("http://127.0.0.36/onvif/device_service", device.DeviceURI.ToString());
                Assert.True(device.HasCapability("media"));
            }
        }

        // L15 analog encoders: the web page of each listed host is matched against the templates
        [Fact]
        public void AnalogEncoder_MatchesTheTemplateAndCompletesWithHostsWithoutEncoder()
        {
            // The same free port is given to the page server and to the template, so the encoder
            // queries the port the page is served on.
            int port = FreeTcpPort();
            using (var page = new PageServer("http://127.0.0.37:" + port + "/", "<html>AcmeVideo Encoder 4CH</html>"))
            {
                var template = new AnalogEncoder.EncoderTemplate { Name = "Acme 4CH", WebServerPort = port, MustContain = new List<string> { "AcmeVideo", "4CH" }, URLTemplate = "rtsp://[ipaddress]/ch[channel]", Channels = 4 };
                var encoder = new AnalogEncoder { IPAddressesToQuery = new List<IPAddress> { IPAddress.Parse("127.0.0.37"), IPAddress.Parse("127.0.0.38") }, EncoderTemplates = new List<AnalogEncoder.EncoderTemplate> { template }, CheckForWebserver = false };
                Assert.True(RunToCompletion(encoder, 30));
                CaptureDevice device = encoder.DiscoveredDevices.Single();
                Assert.Equal(DeviceStandard.Encoder, device.Standard);
                Assert.Equal("Acme 4CH", device.Properties.Get<string>("name", null));
                Assert.Equal("rtsp://127.0.0.37/ch2", device.Properties.Get<AnalogEncoder.EncoderTemplate>("encoder", null).GetURL(2));
                // A finished discovery starts again
                Assert.True(RunToCompletion(encoder, 30));
            }
        }

        // L15 UPnP: an SSDP search answered on loopback, the description read over HTTP
        [Fact]
        public void Upnp_ReadsTheDescriptionOfADeviceThatAnswersTheSearch()
        {
            int http_port = FreeTcpPort();
            string description = "<root xmlns=\"urn:schemas-upnp-org:device-1-0\"><device><friendlyName>Loop Cam</friendlyName><manufacturer>Acme</manufacturer><modelName>LC</modelName><modelNumber>7</modelNumber>" +
                "<serialNumber>S1</serialNumber><UDN>uuid:1</UDN><presentationURL>http://127.0.0.39:" + http_port + "/</presentationURL></device></root>";
            // PageServer answers every path with the same text, so the /desc.xml named in the
            // LOCATION header gets this description.
            using (new PageServer("http://127.0.0.39:" + http_port + "/", description))
            using (var ssdp = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.39"), 0)))
            {
                // Answers exactly one datagram: it takes the searcher's endpoint from Receive and
                // replies there with a minimal SSDP 200 OK whose LOCATION points at the page
                // server.
                new Thread(() =>
                {
                    IPEndPoint from = null;
                    ssdp.Receive(ref from);
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nST: upnp:rootdevice\r\nLOCATION: http://127.0.0.39:" + http_port + "/desc.xml\r\n\r\n");
                    ssdp.Send(answer, answer.Length, from);
                }) { IsBackground = true }.Start();
                // Sends the search to the socket bound above, so the thread receives it. This is a
                // static setting, so it stays in effect for any later UPnP use in the same
                // process.
                ManagedUPnP.Discovery.TargetAddress = (IPEndPoint)ssdp.Client.LocalEndPoint;
                var upnp = new UPNP { CheckForWebserver = false, TimeOut = TimeSpan.FromSeconds(30) };
                var found = new ManualResetEvent(false);
                // The test waits on DeviceDiscovered rather than on completion, because the 30
                // second TimeOut would outlast the 20 second wait; Stop then ends the search.
                upnp.DeviceDiscovered += (s, e) => found.Set();
                Assert.True(upnp.Start());
                Assert.True(found.WaitOne(TimeSpan.FromSeconds(20)));
                upnp.Stop();
                CaptureDevice device = upnp.DiscoveredDevices.Single();
                Assert.Equal(DeviceStandard.UPNP, device.Standard);
                Assert.Equal("Loop Cam", device.Properties.Get<string>("name", null));
                // The hardware value joins modelName and modelNumber with a space, LC and 7 here.
                Assert.Equal("LC 7", device.Properties.Get<string>("hardware", null));
            }
        }

        // L15 NVR discovery: the client's start signal answered by the project's UDPBroadcastServer
        [Fact]
        public void NvrDiscovery_ClientIsAnsweredByTheServerOnLoopback()
        {
            var loopback = new List<IPAddress> { IPAddress.Loopback };
            // Two separate free ports, one for signals and one for announcements; the server and
            // the client below are given the same pair.
            int signal = FreeUdpPort(), announce = FreeUdpPort();
            var server = new UDPBroadcastServer { SignalPort = signal, AnnouncePort = announce, BroadcastIPAddresses = loopback, BroadcastInterval = 200 };
            server.GetMessageToBroadcast += (s, e) => e.Message = new ValriRen.Utilities.XML.Binary.Serialize().ToArray(new CaptureDevice { DeviceURI = new Uri("http://nvr-host:8080/") });
            Assert.True(server.Start());
            // The finally stops the server even when an assertion throws.
            try
            {
                var nvr = new NVRDiscovery { TimeOut = TimeSpan.FromSeconds(3) };
                nvr.Client.SignalPort = signal;
                nvr.Client.AnnouncePort = announce;
                nvr.Client.BroadcastIPAddresses = loopback;
                Assert.True(RunToCompletion(nvr, 20));
                Assert.Equal("http://127.0.0.1:8080/", nvr.DiscoveredDevices.Single().DeviceURI.ToString());
            }
            finally
            {
                server.Stop();
            }
        }

        // L15 ONVIF WS-Discovery, the probe sent to a loopback responder (Mono's discovery client takes no answers)
        [WindowsFact]
        public void OnvifWsDiscovery_FindsTheTransmitterThatAnswersTheProbe()
        {
            using (var responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // The responder thread answers one probe with a ProbeMatch for this XAddr and two
                // scopes, from which the name Loop is expected.
                new Thread(() => AnswerProbe(responder, "http://127.0.0.40/onvif/device_service", "onvif://www.onvif.org/name/Loop onvif://www.onvif.org/hardware/HW1")) { IsBackground = true }.Start();
                // The soap.udp address sends the probe straight to the responder's OS-assigned
                // loopback port.
                var onvif = new ValriRen.NVR.DeviceDiscovery.ONVIF { DiscoveryAddress = new Uri("soap.udp://127.0.0.1:" + ((IPEndPoint)responder.Client.LocalEndPoint).Port), GetMACAddress = false, CheckForWebserver = false, TimeOut = TimeSpan.FromSeconds(3) };
                Assert.True(RunToCompletion(onvif, 20));
                CaptureDevice device = onvif.DiscoveredDevices.Single();
                Assert.Equal("Loop", device.Properties.Get<string>("name", null));
            }
        }

        // L15 manufacturer URL database from an XML file
        [Fact]
        public void ManufacturerUrlDatabase_ReadsUrlsWithTheirDefaults()
        {
            string file = Path.GetTempFileName();
            // The third url element has no attributes and is expected to be dropped, leaving two
            // entries. The first entry shows the defaults, and the second, with Source jpeg, is
            // expected to get SourceType SNAPSHOT.
            File.WriteAllText(file, "<Manufacturers><Manufacturer name=\"Acme\"><url url=\"/live.sdp\"/><url url=\"/snap.jpg\" Source=\"jpeg\" prefix=\"http://\" version=\"2\"/><url/></Manufacturer></Manufacturers>");
            try
            {
                var urls = ManufacturerDeviceURLDatabase.LoadManufacturerCameraData(file);
                Assert.Equal(2, urls.Count);
                Assert.Equal(new[] { "Acme", "Other", "rtsp://", "FFMPEG", "ENCODED STREAM" }, new[] { urls[0].Manufacturer, urls[0].Version, urls[0].Prefix, urls[0].Source, urls[0].SourceType });
                Assert.Equal("SNAPSHOT", urls[1].SourceType);
            }
            finally
            {
                // The temp file is deleted whether or not the assertions pass.
                File.Delete(file);
            }
        }

        // Rule: ONVIF scopes "onvif://www.onvif.org/<key>/<value>" become device properties
        [Fact]
        public void WsDiscoveryScopes_BecomeDeviceProperties()
        {
            var metadata = new EndpointDiscoveryMetadata();
            metadata.ListenUris.Add(new Uri("http://127.0.0.41/onvif/device_service"));
            metadata.ContractTypeNames.Add(new System.Xml.XmlQualifiedName("NetworkVideoTransmitter", "http://www.onvif.org/ver10/network/wsdl"));
            metadata.Scopes.Add(new Uri("onvif://www.onvif.org/name/Loop"));
            metadata.Scopes.Add(new Uri("onvif://www.onvif.org/hardware/HW1"));
            metadata.Scopes.Add(new Uri("onvif://www.onvif.org/Profile/Streaming/extra"));
            // The event args are built without running a constructor, and their metadata is set
            // through the non-public setter. This feeds the private handler a hand-made discovery
            // result without any network probe.
            var args = (FindProgressChangedEventArgs)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(FindProgressChangedEventArgs));
            typeof(FindProgressChangedEventArgs).GetProperty("EndpointDiscoveryMetadata").GetSetMethod(true).Invoke(args, new object[] { metadata });
            var onvif = new ValriRen.NVR.DeviceDiscovery.ONVIF { GetMACAddress = false, CheckForWebserver = false };
            // The handler is invoked by name through reflection, with a null sender, so renaming
            // it breaks this test at run time rather than at compile time.
            typeof(ValriRen.NVR.DeviceDiscovery.ONVIF).GetMethod("discoveryClient_FindProgressChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(onvif, new object[] { null, args });
            CaptureDevice device = onvif.DiscoveredDevices.Single();
            Assert.Equal(new[] { "Loop", "HW1" }, new[] { device.Properties.Get<string>("name", null), device.Properties.Get<string>("hardware", null) });
            // The Profile scope has more than one segment after its key and is expected to yield
            // no property, while the two-segment name and hardware scopes do.
            Assert.False(device.Properties.Exists("Profile"));
        }

        // Rule: an IP segment's hosts leave out the network and broadcast addresses
        [Fact]
        public void IPSegment_HostsExcludeNetworkAndBroadcast()
        {
            var hosts = new IPSegment("10.1.2.77", "255.255.255.248").Hosts().Select(IpHelpers.ToIpString).ToList();
            Assert.Equal(Enumerable.Range(73, 6).Select(i => "10.1.2." + i), hosts);
        }

        // Rule: encoder and manufacturer URL templates fill in address, channel and credentials
        [Fact]
        public void UrlTemplates_FillAddressChannelAndCredentials()
        {
            var encoder = new AnalogEncoder.EncoderTemplate { URLTemplate = "rtsp://[ipaddress]:554/[channel]/main", IPAddress = "10.0.0.9" };
            Assert.Equal("rtsp://10.0.0.9:554/3/main", encoder.GetURL(3));
            var tagged = new ManufacturerDeviceURLDatabase.ManufacturerDevice { URL = "/cgi?user=[USERNAME]&pwd=[PASSWORD]", Prefix = "http://" };
            tagged.UpdateConnectionInfo("10.0.0.9", "bob", "pw");
            Assert.Equal("http://10.0.0.9/cgi?user=bob&pwd=pw", tagged.URLFull);
            var plain = new ManufacturerDeviceURLDatabase.ManufacturerDevice { URL = "/live.sdp", Prefix = "rtsp://" };
            plain.UpdateConnectionInfo("10.0.0.9", "bob", "pw");
            Assert.Equal("rtsp://bob:pw@10.0.0.9:554/live.sdp", plain.URLFull);
        }

        // Slip: the server reports itself running once it listens
        [Fact]
        public void UdpBroadcastServer_IsRunningAfterStart()
        {
            // An empty broadcast list is enough for Start to succeed; IsRunning is checked only
            // while the server is started.
            var server = new UDPBroadcastServer { SignalPort = FreeUdpPort(), BroadcastIPAddresses = new List<IPAddress>() };
            Assert.True(server.Start());
            try
            {
                Assert.True(server.IsRunning());
            }
            finally
            {
                server.Stop();
            }
        }

        // Slip: without any broadcast address the client still closes its listener on Stop
        [Fact]
        public void UdpClient_WithoutBroadcastAddresses_StopsListening()
        {
            int port = FreeUdpPort();
            // With no broadcast addresses, a datagram sent to the announce port after Stop must
            // not raise AnnounceDataReceived within 500 ms.
            var client = new UPDBroadcastClient { AnnouncePort = port, BroadcastIPAddresses = new List<IPAddress>() };
            var heard = new ManualResetEvent(false);
            client.AnnounceDataReceived += (s, e) => heard.Set();
            Assert.True(client.Start());
            client.Stop();
            using (var sender = new UdpClient())
            {
                sender.Send(new byte[] { 1 }, 1, new IPEndPoint(IPAddress.Loopback, port));
            }
            Assert.False(heard.WaitOne(500));
        }

        /// <summary>
        /// Subscribes before Start, so a finder that completes at once cannot raise the event
        /// unobserved. Returns false when the wait runs out. Each call adds another handler to the
        /// same object.
        /// </summary>
        internal static bool RunToCompletion(DeviceDiscoveryBase discovery, int seconds)
        {
            var done = new ManualResetEvent(false);
            discovery.DeviceDiscoveryCompleted += (s, e) => done.Set();
            Assert.True(discovery.Start());
            return done.WaitOne(TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose a free port; the listener is stopped before
        /// returning so the caller can bind that number itself.
        /// </summary>
        internal static int FreeTcpPort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// The same approach for UDP, bound on all interfaces; the socket is disposed on return so
        /// the number can be bound again.
        /// </summary>
        static int FreeUdpPort()
        {
            using (var u = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                return ((IPEndPoint)u.Client.LocalEndPoint).Port;
            }
        }

        /// <summary>
        /// Reads one probe and takes the text of its MessageID element with a regex. It echoes that
        /// ID in RelatesTo, so the client can match this ProbeMatches reply to its probe, and sends
        /// the reply back to the probe's source endpoint.
        /// </summary>
        static void AnswerProbe(UdpClient responder, string xaddr, string scopes)
        {
            IPEndPoint from = null;
            string probe = Encoding.UTF8.GetString(responder.Receive(ref from));
            string id = System.Text.RegularExpressions.Regex.Match(probe, "MessageID[^>]*>([^<]+)<").Groups[1].Value;
            string match = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\" xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\" xmlns:dn=\"http://www.onvif.org/ver10/network/wsdl\">" +
                "<s:Header><a:MessageID>uuid:" + Guid.NewGuid() + "</a:MessageID><a:RelatesTo>" + id + "</a:RelatesTo><a:To>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</a:To>" +
                "<a:Action>http://schemas.xmlsoap.org/ws/2005/04/discovery/ProbeMatches</a:Action><d:AppSequence InstanceId=\"1\" MessageNumber=\"1\"/></s:Header><s:Body><d:ProbeMatches><d:ProbeMatch>" +
                "<a:EndpointReference><a:Address>urn:uuid:" + Guid.NewGuid() + "</a:Address></a:EndpointReference><d:Types>dn:NetworkVideoTransmitter</d:Types><d:Scopes>" + scopes + "</d:Scopes>" +
                "<d:XAddrs>" + xaddr + "</d:XAddrs><d:MetadataVersion>1</d:MetadataVersion></d:ProbeMatch></d:ProbeMatches></s:Body></s:Envelope>";
            byte[] data = Encoding.UTF8.GetBytes(match);
            responder.Send(data, data.Length, from);
        }

        /// <summary>
        /// Answers every GET with one fixed page.
        /// </summary>
        internal class PageServer : IDisposable
        {
            private HttpListener _listener = new HttpListener();

            public PageServer(string prefix, string page)
            {
                _listener.Prefixes.Add(prefix);
                _listener.Start();
                // The loop ends when GetContext throws after Dispose closes the listener. Any
                // exception returns from the thread, so a failed write also stops serving.
                new Thread(() =>
                {
                    while (_listener.IsListening)
                    {
                        try
                        {
                            var context = _listener.GetContext();
                            // Every request gets the same bytes, whatever its path or method.
                            byte[] data = Encoding.UTF8.GetBytes(page);
                            context.Response.OutputStream.Write(data, 0, data.Length);
                            context.Response.Close();
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }
    }

    /// <summary>
    /// A test that needs WCF parts Mono lacks (message security, the WS-Discovery client's answers).
    /// </summary>
    public sealed class WindowsFactAttribute : FactAttribute
    {
        public WindowsFactAttribute()
        {
            // The Mono.Runtime type resolves only under Mono, so the test is skipped there and
            // runs elsewhere.
            if (Type.GetType("Mono.Runtime") != null)
            {
                Skip = "needs WCF parts that Mono does not implement";
            }
        }
    }
}
