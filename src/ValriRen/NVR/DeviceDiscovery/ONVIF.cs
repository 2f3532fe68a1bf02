/*
 * Discovers ONVIF cameras and encoders with a WS-Discovery probe over UDP. Start sends an
 * asynchronous find limited by TimeOut and MaximumResults. Each reply arrives in
 * discoveryClient_FindProgressChanged, which filters it, builds a CaptureDevice from the listen
 * address and scope URIs, optionally matches an encoder template, and raises the discovered event;
 * FindCompleted raises the completion event. Stop cancels the find using the same user-state token
 * that was passed to FindAsync. IsONVIF separately checks a single address by ping and an ONVIF
 * capabilities query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel.Discovery;
using System.Net;
using ValriRen.NVR.ONVIF;

namespace ValriRen.NVR.DeviceDiscovery
{
    public class ONVIF : DeviceDiscoveryBase
    {
        /// <summary>
        /// Compared against the lower-cased listen address, so this constant must stay lower case;
        /// the same holds for the NVT name, which is compared against lower-cased contract names.
        /// </summary>
        private const string ONVIF_STANDARD_URI = "/onvif/device_service";
        private const string ONVIF_STANDARD_NVT_NAME = "networkvideotransmitter";

        public bool GetMACAddress { get; set; }
        /// <summary>
        /// Templates matched against each discovered device's name and hardware properties; when
        /// null, template matching is skipped.
        /// </summary>
        public List<AnalogEncoder.EncoderTemplate> EncoderTemplates { get; set; }
        public bool EncodersOnly { get; set; }
        /// <summary>
        /// Where the probe is sent (soap.udp://host:port); null sends it to the WS-Discovery multicast group.
        /// </summary>
        public Uri DiscoveryAddress { get; set; }

        private DiscoveryEndpoint endPoint = null;
        private DiscoveryClient discoveryClient = null;
        /// <summary>
        /// The single token passed to both FindAsync and CancelAsync; cancelling needs the same
        /// object that started the find.
        /// </summary>
        private object _user_state = new object();

        public ONVIF()
        {
            this.EncodersOnly = false;
            this.GetMACAddress = true;
        }

        public override bool Start()
        {
            bool started = base.Start();
            if (started)
            {
                // A new endpoint and client are built on every Start; without DiscoveryAddress the
                // probe uses the default endpoint of the April 2005 discovery version.
                endPoint = DiscoveryAddress == null ? new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005) : new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005, DiscoveryAddress);
                discoveryClient = new DiscoveryClient(endPoint);
                // Removing the handlers before adding them keeps each one subscribed once on this
                // client.
                discoveryClient.FindProgressChanged -= new EventHandler<FindProgressChangedEventArgs>(discoveryClient_FindProgressChanged);
                discoveryClient.FindCompleted -= new EventHandler<FindCompletedEventArgs>(discoveryClient_FindCompleted);
                discoveryClient.FindProgressChanged += new EventHandler<FindProgressChangedEventArgs>(discoveryClient_FindProgressChanged);
                discoveryClient.FindCompleted += new EventHandler<FindCompletedEventArgs>(discoveryClient_FindCompleted);
                var criteria = new FindCriteria();
                criteria.Duration = this.TimeOut;
                criteria.MaxResults = this.MaximumResults;
                discoveryClient.FindAsync(criteria, _user_state);
            }

            return started;
        }
        /// <summary>
        /// Needs a prior successful Start, because discoveryClient is only created there.
        /// </summary>
        public override void Stop()
        {
            discoveryClient.CancelAsync(this._user_state);

            discoveryClient.FindProgressChanged -= new EventHandler<FindProgressChangedEventArgs>(discoveryClient_FindProgressChanged);
            discoveryClient.FindCompleted -= new EventHandler<FindCompletedEventArgs>(discoveryClient_FindCompleted);
            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Information, "User Cancelled Device Discovery");
            base.Stop();
        }

        /// <summary>
        /// Logs the timeout message whenever the find completes, then raises the completion event.
        /// </summary>
        private void discoveryClient_FindCompleted(object sender, FindCompletedEventArgs e)
        {
            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Information, "Device Discovery Timed Out, " + this.TimeOut.ToString());
            base.OnDeviceDiscoveryCompleted(new EventArgs());
        }
        /// <summary>
        /// Called for each endpoint found while the find runs. A listen address is accepted only if
        /// all of these hold: the endpoint has contract names, the address contains
        /// /onvif/device_service in any letter case, a contract name equals networkvideotransmitter
        /// ignoring case, and the address was not already found.
        /// </summary>
        private void discoveryClient_FindProgressChanged(object sender, FindProgressChangedEventArgs e)
        {
            Constants constants = new Constants();

            // Each listen address is checked against all contract type names. An endpoint with no
            // contract type names is logged and skipped.
            for (int i = 0; i < e.EndpointDiscoveryMetadata.ListenUris.Count; i++)
            {
                if (e.EndpointDiscoveryMetadata.ContractTypeNames.Count > 0)
                {
                    _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Information, "Device discovered : Contract Type Name : " +
                        string.Join(", ", e.EndpointDiscoveryMetadata.ContractTypeNames) + ", Device URI : " + e.EndpointDiscoveryMetadata.ListenUris[i].AbsoluteUri);

                    if (e.EndpointDiscoveryMetadata.ListenUris[i].AbsoluteUri.ToLower().Contains(ONVIF_STANDARD_URI))
                    {
                        if (e.EndpointDiscoveryMetadata.ContractTypeNames.Any(n => n.Name.ToLower() == ONVIF_STANDARD_NVT_NAME))
                        {
                            if (IsDeviceAlreadyFound(e.EndpointDiscoveryMetadata.ListenUris[i]) == false)
                            {
                                _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Information, "Device is an ONVIF Network Video Transmitter");

                                CaptureDevice d = new CaptureDevice();
                                d.DeviceURI = e.EndpointDiscoveryMetadata.ListenUris[i];
                                d.Standard = DeviceStandard.ONVIF;
                                // The device URI is the discovered service address itself, which
                                // is also stored as the ONVIF URI property.
                                d.Properties.Set(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ONVIF_URI, d.DeviceURI.ToString());
                                d.HasHTTPServer = this.HasHTTPServer(d.DeviceURI.Host, 0);
                                if (d.HasHTTPServer)
                                {
                                    // The presentation URL is the bare host over http, without the
                                    // service path or port.
                                    d.Properties.Set("presentationurl", "http://" + d.DeviceURI.Host);
                                }
                                System.Net.IPAddress ip = null;
                                // The MAC is looked up only when enabled and the host is a literal
                                // IP address; host names are skipped.
                                if (this.GetMACAddress && System.Net.IPAddress.TryParse(d.DeviceURI.Host, out ip))
                                {
                                    d.Properties.Set(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.MAC_ADDRESS, ValriRen.Utilities.Networking.GetMacAddress(ip).ToString());
                                }

                                foreach (Uri datum in e.EndpointDiscoveryMetadata.Scopes)
                                {
                                    if (datum.Segments.Length == 3)
                                    {
                                        if (!string.IsNullOrWhiteSpace(datum.Segments[1]))
                                        {
                                            string key = datum.Segments[1].Replace("/", string.Empty);
                                            if (!string.IsNullOrWhiteSpace(key))
                                            {
                                                d.Properties.Set(key, datum.Segments[2].Replace("/", string.Empty));
                                            }
                                        }
                                    }
                                }

                                if (this.EncoderTemplates != null)
                                {
                                    // Picks the first template whose MustContain holds both the
                                    // device's "name" and "hardware" values. A missing value
                                    // defaults to UNKNOWN001, which matches only if a template
                                    // lists that exact text.
                                    int template_index = this.EncoderTemplates.FindIndex(t => t.MustContain.Contains(d.Properties.Get<string>("name", "UNKNOWN001")) && t.MustContain.Contains(d.Properties.Get<string>("hardware", "UNKNOWN001")));
                                    if (template_index != -1)
                                    {
                                        // Entries shaped ONVIF:key:value override device
                                        // properties, so "ONVIF:hardware:X100" sets hardware to
                                        // X100; entries that split into anything other than three
                                        // parts are skipped.
                                        List<string> onvifMustOverride = this.EncoderTemplates[template_index].MustContain.FindAll(f => f.StartsWith("ONVIF:"));
                                        foreach (string test in onvifMustOverride)
                                        {
                                            if (!string.IsNullOrEmpty(test))
                                            {
                                                string[] parts = test.Split(":".ToCharArray());
                                                if (parts.Length == 3)
                                                {
                                                    d.Properties.Set(parts[1], parts[2]);
                                                }
                                            }
                                        }
                                        d.Standard = DeviceStandard.Encoder;
                                        // Each device stores its own copy of the template, so
                                        // devices matching the same template keep their own MAC
                                        // and IP.
                                        AnalogEncoder.EncoderTemplate encoder = new ValriRen.Utilities.XML.Serialize().CloneObject(this.EncoderTemplates[template_index]);
                                        encoder.MACAddress = d.Properties.Get<string>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.MAC_ADDRESS, string.Empty);
                                        encoder.IPAddress = d.DeviceURI.Host;
                                        d.Properties.Set("encoder", encoder);
                                    }
                                }

                                // With EncodersOnly set, only template-matched devices are
                                // reported; otherwise every accepted device is.
                                if ((d.Standard == DeviceStandard.Encoder && this.EncodersOnly) ||
                                    this.EncodersOnly == false)
                                {
                                    DeviceDiscoveredEventArgs args = new DeviceDiscoveredEventArgs();
                                    args.Device = d;
                                    base.OnDeviceDiscovered(args);
                                }
                            }
                        }
                        else
                        {
                            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Error, "ONVIF device not a Network Video Transmitter");
                        }
                    }
                    else
                    {
                        _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Error, "Device not ONVIF. URI does not match : /onvif/device_service");
                    }
                }
                else
                {
                    _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Error, "Device discovered : Contract Type Name : No Crontract Name, skipping, Device URI : " +
                        e.EndpointDiscoveryMetadata.ListenUris[i].AbsoluteUri);
                }
            }
        }

        /// <summary>
        /// Builds an http URI with the bare address as host and checks it with admin/admin unless
        /// other credentials are given.
        /// </summary>
        public bool IsONVIF(string ipaddress, string username = "admin", string password = "admin")
        {
            System.UriBuilder ub = new UriBuilder("http", ipaddress);

            CaptureDevice device = new CaptureDevice();
            device.DeviceURI = ub.Uri;
            device.Properties.Set("username", username);
            device.Properties.Set("password", password);

            bool is_onvif = this.IsONVIF(device);

            return is_onvif;
        }

        public bool IsONVIF(CaptureDevice device)
        {
            bool result = false;

            // Existing credentials are kept even when empty; only missing keys get defaults.
            if (!device.Properties.Exists("username"))
            {
                device.Properties.Set("username", "admin");
            }
            if (!device.Properties.Exists("password"))
            {
                device.Properties.Set("password", "notset");
            }

            ONVIFTools onvif = new ONVIFTools();
            bool ping_result = true;
            // Ping.SendPing accepts only a literal IP address, so a host name fails here and the
            // result stays false without any ONVIF call.
            if (new Ping().SendPing(device.DeviceURI.Host))
            {
                // The capabilities query decides the result; the ping outcome only feeds the debug
                // trace.
                var channel = onvif._CreateDeviceChannel(device, true);
                 result = onvif.GetDeviceCapabilities(device);
            }
            else
            {
                ping_result = false;
            }

            if (result)
            {
                // On success, a device without a name is labelled "Possible ONVIF"; an existing
                // name is kept.
                device.Properties.Set("name", string.IsNullOrEmpty(device.Properties.Get<string>("name", string.Empty)) ? "Possible ONVIF" : device.Properties.Get<string>("name", string.Empty));
            }

            System.Diagnostics.Debug.WriteLine(string.Format("IsONVIF {0} result {1}, ping result {2}", device.DeviceURI.ToString(), result.ToString(), ping_result.ToString()));

            return result;
        }
    }
}
