// Stand-in for the ManagedUPnP library (not served): SSDP M-SEARCH discovery raising DeviceAdded for each root device description found; the target address is settable.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ManagedUPnP
{
    [Flags]
    public enum AddressFamilyFlags { IPv4 = 1, IPv6 = 2, IPvBoth = 3 }

    public delegate void DeviceAddedEventHandler(object sender, DeviceAddedEventArgs e);
    public delegate void SearchCompleteEventHandler(object sender, SearchCompleteEventArgs e);

    public class SearchCompleteEventArgs : EventArgs
    {
    }

    public class DeviceAddedEventArgs : EventArgs
    {
        public DeviceAddedEventArgs(Device device)
        {
            Device = device;
        }

        public Device Device { get; private set; }
    }

    /// <summary>
    /// A root device read from its description document.
    /// </summary>
    public class Device
    {
        public IPAddress[] RootHostAddresses { get; set; }
        public string FriendlyName { get; set; }
        public string PresentationURL { get; set; }
        public string ModelName { get; set; }
        public string ModelNumber { get; set; }
        public string ManufacturerName { get; set; }
        public string ManufacturerURL { get; set; }
        public string SerialNumber { get; set; }
        public string UniqueDeviceName { get; set; }
    }

    public class Discovery : IDisposable
    {
        /// <summary>
        /// Where the M-SEARCH goes; the SSDP multicast group unless set (e.g. a loopback responder).
        /// </summary>
        public static IPEndPoint TargetAddress { get; set; } = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

        /// <summary>
        /// How long answers are collected before SearchComplete.
        /// </summary>
        public static TimeSpan SearchTime { get; set; } = TimeSpan.FromSeconds(3);

        public event DeviceAddedEventHandler DeviceAdded;
        public event SearchCompleteEventHandler SearchComplete;

        private string _search_target;
        private UdpClient _client;
        private Thread _thread;

        public Discovery(string searchURI, AddressFamilyFlags addressFamily, bool autoStart)
        {
            _search_target = searchURI ?? "upnp:rootdevice";
            if (autoStart)
            {
                Start();
            }
        }

        public void Start()
        {
            _client = new UdpClient(0);
            string request = "M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: 1\r\nST: " + _search_target + "\r\n\r\n";
            byte[] data = Encoding.ASCII.GetBytes(request);
            _client.Send(data, data.Length, TargetAddress);
            _thread = new Thread(_Receive) { IsBackground = true };
            _thread.Start(_client);
        }

        public void Stop()
        {
            UdpClient client = _client;
            _client = null;
            if (client != null)
            {
                client.Close();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void _Receive(object state)
        {
            UdpClient client = (UdpClient)state;
            HashSet<string> seen = new HashSet<string>();
            DateTime end = DateTime.UtcNow + SearchTime;
            try
            {
                while (DateTime.UtcNow < end)
                {
                    client.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.UtcNow).TotalMilliseconds);
                    IPEndPoint from = null;
                    string answer = Encoding.ASCII.GetString(client.Receive(ref from));
                    string location = answer.Split(new[] { "\r\n" }, StringSplitOptions.None)
                        .Where(l => l.StartsWith("LOCATION:", StringComparison.OrdinalIgnoreCase))
                        .Select(l => l.Substring(9).Trim()).FirstOrDefault();
                    if (location != null && seen.Add(location))
                    {
                        Device device = _ReadDescription(location);
                        if (device != null && DeviceAdded != null)
                        {
                            DeviceAdded(this, new DeviceAddedEventArgs(device));
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            if (_client == client && SearchComplete != null)
            {
                SearchComplete(this, new SearchCompleteEventArgs());
            }
        }

        private static Device _ReadDescription(string location)
        {
            try
            {
                Uri uri = new Uri(location);
                XDocument doc = XDocument.Parse(new WebClient().DownloadString(uri));
                XNamespace ns = "urn:schemas-upnp-org:device-1-0";
                XElement d = doc.Root.Element(ns + "device");
                Func<string, string> get = name => (string)d.Element(ns + name);
                return new Device
                {
                    RootHostAddresses = new[] { IPAddress.Parse(uri.Host) },
                    FriendlyName = get("friendlyName"),
                    PresentationURL = get("presentationURL"),
                    ModelName = get("modelName"),
                    ModelNumber = get("modelNumber"),
                    ManufacturerName = get("manufacturer"),
                    ManufacturerURL = get("manufacturerURL"),
                    SerialNumber = get("serialNumber"),
                    UniqueDeviceName = get("UDN")
                };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
