/*
 * Models one capture device: its address, its credentials and other settings in a property bag,
 * and a list of media streams of which one is selected. The device URI, FPS, decode resolution and
 * scheme members all go through _GetSelectedMediaStream. That method resolves the selected ID
 * through _GetMediaStream and otherwise falls back to the first RTSP stream, then the first HTTP
 * stream, then any stream. These reads have side effects: looking up a stream by ID moves
 * credentials between Properties and the stream URI, and reading DeviceURI rewrites the stored
 * host and port to those of the selected stream. The static factories build a device from a single
 * stream URL, optionally with an FFMPEG capture type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoCapture;

namespace ValriRen.NVR.DeviceDiscovery
{
    [Serializable]
    public class CaptureDevice
    {
        /// <summary>
        /// Backing field that ChangeIPAddress reads directly; a blank value makes the getter fall
        /// back to the device host.
        /// </summary>
        private string _FriendlyName = string.Empty;
        private string _SelectedMediaStreamID = string.Empty;
        private Uri _DeviceURI;

        public int ID { get; set; }
        public string FriendlyName
        {
            get
            {
                // Reading DeviceURI here can trigger stream selection and the host/port rewrite,
                // so a blank name follows the selected stream's host.
                string name = !string.IsNullOrWhiteSpace(_FriendlyName) ? _FriendlyName : this.DeviceURI.Host;
                return name;
            }
            set
            {
                this._FriendlyName = value;
            }
        }
        public DeviceStandard Standard { get; set; }
        public bool HasHTTPServer { get; set; }

        /// <summary>
        /// Holds credentials under "username" and "password", and the "services" list that
        /// HasCapability checks.
        /// </summary>
        public BasicPropertyBag Properties { get; set; }
        public List<DeviceMediaStream> MediaStreams { get; set; }

        public Uri DeviceURI 
        { 
            get
            {
                if(_DeviceURI == null)
                {
                    _DeviceURI = new Uri("http://127.0.0.1");
                }

                if (_GetSelectedMediaStream() != null)
                {
                    Uri mediastream = _GetSelectedMediaStream().MediaStream;

                    if (mediastream != null)
                    {
                        try
                        {
                            // If UriBuilder rejects the host or port, the exception is dropped and
                            // the previous URI is returned unchanged.
                            UriBuilder ub = new UriBuilder(_DeviceURI);
                            ub.Host = mediastream.Host;
                            ub.Port = mediastream.Port;
                            _DeviceURI = ub.Uri;
                        }
                        catch(Exception)
                        {
                        }
                    }
                }

                return _DeviceURI;
            }
            set
            {
                _DeviceURI = value;
            }
        }

        public string SelectedMediaStreamID
        {
            get
            {
                string selected_mediastream_id = _SelectedMediaStreamID;
                return selected_mediastream_id;
            }
            set
            {
                this._SelectedMediaStreamID = value;
                // Assigning runs the lookup for its side effect: if the ID matches a stream, that
                // stream's URI and the stored credentials are synchronised as _GetMediaStream
                // does.
                DeviceMediaStream media_stream = _GetMediaStream(this._SelectedMediaStreamID);
            }
        }

        /// <summary>
        /// Delegates to _GetFPS and _SetFPS, which act on the selected stream's capture type; the
        /// getter gives 0 when there is none, and the setter is ignored then.
        /// </summary>
        public int FPS
        {
            get
            {
                int fps = this._GetFPS();
                return fps;
            }
            set
            {
                this._SetFPS(value);
            }
        }

        /// <summary>
        /// Reads and writes the selected stream's capture-type resolution; with no stream or no
        /// capture type the getter returns an empty string and the setter does nothing.
        /// </summary>
        public string DecodeResolution
        {
            get
            {
                string resolution = string.Empty;
                DeviceMediaStream stream = this.GetSelectedMediaStream();
                if (stream != null && stream.CaptureType != null)
                {
                    resolution = stream.CaptureType.Resolution;
                }

                return resolution;
            }
            set
            {
                DeviceMediaStream stream = this.GetSelectedMediaStream();
                if (stream != null && stream.CaptureType != null)
                {
                    stream.CaptureType.Resolution = value;
                }
            }
        }

        /// <summary>
        /// Order matters here. Setting SelectedMediaStreamID runs _GetMediaStream before the
        /// "services" list exists, so that lookup finds no "media" capability and returns null. The
        /// default "services" list then holds only "media", which _GetMediaStream, HasRTSPStream
        /// and HasHTTPStream require.
        /// </summary>
        public CaptureDevice()
        {
            this.FriendlyName = string.Empty;
            this.Standard = DeviceStandard.Other;
            this.HasHTTPServer = false;
            this.Properties = new BasicPropertyBag();
            this.MediaStreams = new List<DeviceMediaStream>();
            this.SelectedMediaStreamID = string.Empty;

            this.ID = -1;

            List<string> defaults = new List<string>();
            defaults.Add("media");
            this.Properties.Set("services", defaults);
        }

        public void ChangeIPAddress(string ipaddress)
        {
            System.Net.IPAddress ip = null;
            if (IPAddress.TryParse(ipaddress, out ip))
            {
                if (this._DeviceURI != null)
                {
                    string old_ip = _DeviceURI.Host;

                    UriBuilder ub = new UriBuilder(this._DeviceURI);
                    ub.Host = ipaddress;
                    this._DeviceURI = ub.Uri;

                    if (!string.IsNullOrWhiteSpace(this._FriendlyName) && this._FriendlyName.Contains(old_ip))
                    {
                        this._FriendlyName = this._FriendlyName.Replace(old_ip, ipaddress);
                    }

                    if (this.MediaStreams != null)
                    {
                        foreach(DeviceMediaStream stream in this.MediaStreams)
                        {
                            if(stream.MediaStream != null)
                            {
                                // Each stream URI gets the new host whatever its old host was; its
                                // port, path and credentials stay.
                                ub = new UriBuilder(stream.MediaStream);
                                ub.Host = ipaddress;
                                stream.MediaStream = ub.Uri;
                            }
                        }
                    }

                    if (this.Properties != null)
                    {
                        this.Properties.ReplaceIfString(old_ip, ipaddress);
                    }
                }
            }
        }


        /// <summary>
        /// Returns Unknown unless a stream is selected and has a capture type, even when the stream
        /// itself has a known scheme.
        /// </summary>
        public DeviceScheme GetDeviceScheme()
        {
            DeviceScheme scheme = DeviceScheme.Unknown;

            DeviceMediaStream stream = this.GetSelectedMediaStream();
            if (stream != null && stream.CaptureType != null)
            {
                scheme = stream.Scheme;
            }

            return scheme;
        }

        /// <summary>
        /// Goes through the DeviceURI getter, so printing a device can change its stored URI and
        /// its selection.
        /// </summary>
        public override string ToString()
        {
            string str = this.DeviceURI.ToString();
            return str;
        }

        private int _GetFPS()
        {
            int _fps = 0;

            DeviceMediaStream stream = this.GetSelectedMediaStream();
            if (stream != null && stream.CaptureType != null)
            {
                _fps = stream.CaptureType.FPS;
            }

            return _fps;
        }
        private void _SetFPS(int fps)
        {
            DeviceMediaStream stream = this.GetSelectedMediaStream();
            if (stream != null && stream.CaptureType != null)
            {
                stream.CaptureType.FPS = fps;
            }
        }

        /// <summary>
        /// Looks the name up in the "services" list; when that list is absent an empty default is
        /// used and the answer is false.
        /// </summary>
        public bool HasCapability(string name)
        {
            bool has = this.Properties.Get<List<string>>("services", new List<string>()).Contains(name);
            return has;
        }

        /// <summary>
        /// Both stream checks need the "media" capability and at least one stream with the matching
        /// scheme.
        /// </summary>
        public bool HasRTSPStream()
        {
            bool has = this.HasCapability("media");
            if(has)
            {
                has = this._GetMediaStreams(DeviceScheme.RTSP).Count > 0;
            }
            return has;
        }
        public bool HasHTTPStream()
        {
            bool has = this.HasCapability("media");
            if (has)
            {
                has = this._GetMediaStreams(DeviceScheme.HTTP).Count > 0;
            }
            return has;
        }

        public DeviceMediaStream GetSelectedMediaStream()
        {
            DeviceMediaStream stream = this._GetSelectedMediaStream();
            return stream;
        }
        /// <summary>
        /// Returns null without searching when the device lacks "media" or the ID is blank;
        /// otherwise returns the first stream whose ID matches exactly.
        /// </summary>
        private DeviceMediaStream _GetMediaStream(string stream_id)
        {
            DeviceMediaStream stream = null;
            if (this.HasCapability("media"))
            {
                if (!string.IsNullOrWhiteSpace(stream_id))
                {
                    foreach (DeviceMediaStream s in this.MediaStreams)
                    {
                        if (s.ID == stream_id)
                        {
                            stream = s;
                            // Credentials flow both ways. When both stored properties are
                            // non-empty they are written into the stream URI. Otherwise, if the
                            // URI already carries a user name and a password, these are copied
                            // into Properties, so later lookups of other streams get them too.
                            if (!string.IsNullOrEmpty(this.Properties.Get<string>("username", string.Empty)) &&
                                !string.IsNullOrEmpty(this.Properties.Get<string>("password", string.Empty)))
                            {
                                System.UriBuilder ub = new UriBuilder(s.MediaStream);
                                ub.UserName = this.Properties.Get<string>("username", string.Empty);
                                ub.Password = this.Properties.Get<string>("password", string.Empty);
                                stream.MediaStream = ub.Uri;
                            }
                            else
                            {
                                System.UriBuilder ub = new UriBuilder(s.MediaStream);
                                if (!string.IsNullOrEmpty(ub.UserName) && !string.IsNullOrEmpty(ub.Password))
                                {
                                    this.Properties.Set("username", ub.UserName);
                                    this.Properties.Set("password", ub.Password);
                                }
                            }

                            break;
                        }
                    }
                }
            }
            return stream;
        }
        /// <summary>
        /// Fallback order when the selected ID matches nothing: clear the ID, then take the first
        /// RTSP stream, else the first HTTP stream, else the first stream in the list. None of the
        /// fallback steps consult the "media" capability.
        /// </summary>
        private DeviceMediaStream _GetSelectedMediaStream()
        {
            DeviceMediaStream stream = null;
            stream = this._GetMediaStream(this.SelectedMediaStreamID);
            if (stream == null)
            {
                this.SelectedMediaStreamID = string.Empty;

                //get any rtsp stream
                if (this._GetMediaStreams(DeviceScheme.RTSP).Count > 0)
                {
                    stream = this._GetMediaStreams(DeviceScheme.RTSP)[0];
                    // Setting the ID re-runs _GetMediaStream on the chosen stream, which applies
                    // the credential step and makes the choice stick for later reads.
                    this.SelectedMediaStreamID = stream.ID;
                }

                //get any http stream
                if (stream == null)
                {
                    if (this._GetMediaStreams(DeviceScheme.HTTP).Count > 0)
                    {
                        stream = this._GetMediaStreams(DeviceScheme.HTTP)[0];
                        this.SelectedMediaStreamID = stream.ID;
                    }
                }

                //just get the first in the list
                if (stream == null)
                {
                    if (this.MediaStreams.Count > 0)
                    {
                        // This last choice leaves SelectedMediaStreamID empty, so every later read
                        // repeats the fallback.
                        stream = this.MediaStreams[0];
                    }
                }
            }

            if (stream != null)
            {
                if (stream.CaptureType != null)
                {
                    // Every read of the selected stream re-links its capture type to this device.
                    stream.CaptureType.AssignDevice(this);
                }
            }

            return stream;
        }
        /// <summary>
        /// Builds a new list in list order on each call, so index 0 is the first stream with that
        /// scheme.
        /// </summary>
        private List<DeviceMediaStream> _GetMediaStreams(DeviceScheme scheme)
        {
            List<DeviceMediaStream> found = new List<DeviceMediaStream>();
            foreach (DeviceMediaStream s in this.MediaStreams)
            {
                if (s.Scheme == scheme)
                {
                    found.Add(s);
                }
            }

            return found;
        }

        public bool SelectNonMjpegRTSPStream()
        {
            bool selected = false;

            List<DeviceMediaStream> rtsp = this._GetMediaStreams(DeviceScheme.RTSP);

            foreach (DeviceMediaStream s in rtsp)
            {
                if (!s.MediaStream.PathAndQuery.ToLower().Contains("mjpeg") && !s.MediaStream.PathAndQuery.ToLower().Contains("mjpg"))
                {
                    this.SelectedMediaStreamID = s.ID;
                    selected = true;
                    break;
                }
            }

            return selected;
        }

        
        /// <summary>
        /// The stream is looked up after CreateStandardDevice has added the single stream, so the
        /// fallback selection finds it. Output modifier "r" carries the frame limit as text
        /// (max_fps 15 gives "15") and "threads" is fixed at "1". If no stream is found, the
        /// capture type is not attached.
        /// </summary>
        public static CaptureDevice CreateStandardFFMPEGDevice(int id, string stream_url, string username, string password, int max_fps)
        {
            var device = CaptureDevice.CreateStandardDevice(id, stream_url, username, password);


            ValriRen.NVR.VideoCapture.FFMPEGCaptureType capture = new FFMPEGCaptureType();

            capture.OutputModifier["r"] = max_fps.ToString();
            capture.OutputModifier["threads"] = "1";

            var stream =device.GetSelectedMediaStream();
            if(stream != null)
            {
                stream.CaptureType = capture;
            }
            return device;
        }

        public static CaptureDevice CreateStandardDevice(int id, string stream_url, string username, string password)
        {
            System.UriBuilder stream_uri = new UriBuilder(stream_url);
            stream_uri.UserName = username;
            stream_uri.Password = password;

            CaptureDevice device = new CaptureDevice();

            device.ID = id;
            device.DeviceURI = new Uri("http://" + stream_uri.Host);

            device.Properties.Set("username", username);
            device.Properties.Set("password", password);
            device.MediaStreams.Add(CaptureDevice.CreateMediaStream(stream_url));

            return device;
        }

        /// <summary>
        /// The scheme is set to Unknown first, then replaced by whatever ParseScheme returns for
        /// the URI's scheme text.
        /// </summary>
        public static DeviceMediaStream CreateMediaStream(string url)
        {
            UriBuilder ub = new UriBuilder(url);
            DeviceMediaStream mediastream = new DeviceMediaStream();
            mediastream.MediaStream = ub.Uri;
            mediastream.Scheme = DeviceScheme.Unknown;
            mediastream.Scheme = mediastream.ParseScheme(ub.Scheme);

            return mediastream;
        }
    }
}
