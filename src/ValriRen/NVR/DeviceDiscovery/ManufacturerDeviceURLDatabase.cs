/*
 * Turns an XML list of camera makers and their stream URL templates into device records, and
 * builds a full connection URL from each record. The loader makes one ManufacturerDevice per url
 * element that has a url attribute. It fills in a default version, prefix and source where the
 * element gives none. Once UpdateConnectionInfo has supplied a host and credentials, URLFull
 * combines them with the record's scheme and template path.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace ValriRen.NVR.DeviceDiscovery
{
    public class ManufacturerDeviceURLDatabase
    {

        /// <summary>
        /// Looks at every Manufacturer element at any depth, and then at every url element beneath
        /// each one. Elements with no url attribute are skipped, so a file with no usable entries
        /// returns an empty list rather than null.
        /// </summary>
        public static List<ManufacturerDevice> LoadManufacturerCameraData(string xml_data_filename)
        {
            List<ManufacturerDevice> urls = new List<ManufacturerDevice>();

            System.Xml.Linq.XDocument xdoc = System.Xml.Linq.XDocument.Load(xml_data_filename);
            List<System.Xml.Linq.XElement> manufacturers = xdoc == null ? null : xdoc.Descendants("Manufacturer").ToList();

            if (manufacturers != null)
            {
                foreach (System.Xml.Linq.XElement manufacturer in manufacturers)
                {
                    string manufacturer_name = manufacturer?.Attribute("name").Value;
                    List<System.Xml.Linq.XElement> manufacturer_urls = manufacturer == null ? null : manufacturer.Descendants("url").ToList();

                    if (manufacturer_urls != null && manufacturer_urls.Count > 0)
                    {
                        foreach (System.Xml.Linq.XElement manufacturer_url in manufacturer_urls)
                        {
                            ManufacturerDevice uri = new ManufacturerDevice();
                            uri.Manufacturer = manufacturer_name;
                            uri.Version = manufacturer_url.Attribute("version")?.Value ?? "Other";
                            uri.Prefix = manufacturer_url.Attribute("prefix")?.Value ?? "rtsp://";
                            uri.Source = manufacturer_url.Attribute("Source")?.Value ?? "FFMPEG";

                            if (manufacturer_url.Attribute("url") != null)
                            {
                                uri.URL = manufacturer_url.Attribute("url").Value;

                                urls.Add(uri);
                            }
                        }
                    }
                }
            }

            return urls;
        }

        [Serializable]
        public class ManufacturerDevice
        {
            /// <summary>
            /// Placeholder tokens searched for in the URL template. They can be changed through the
            /// Tag properties, and every check below uses their current values.
            /// </summary>
            private string TAG_USERNAME = "[USERNAME]";
            private string TAG_PASSWORD = "[PASSWORD]";
            private string TAG_HEIGHT = "[HEIGHT]";
            private string TAG_WIDTH = "[WIDTH]";
            private string TAG_CHANNEL = "[CHANNEL]";
            private string SOURCETYPE_SNAPSHOT = "SNAPSHOT";
            private string SOURCETYPE_ENCODED = "ENCODED STREAM";
            private string SOURCETYPE_MJPEG = "MJPEG STREAM";


            private string _ipaddress = string.Empty, _user = string.Empty, _pass = string.Empty;
            private string _URLFull = string.Empty;
            public string TagUsername {  get { return TAG_USERNAME; } set { TAG_USERNAME = value; }}
            public string TagPassword { get { return TAG_PASSWORD; } set { TAG_PASSWORD = value; } }
            public string TagHeight { get { return TAG_HEIGHT; } set { TAG_HEIGHT = value; } }
            public string TagWidth { get { return TAG_WIDTH; } set { TAG_WIDTH = value; } }
            public string TagChannel { get { return TAG_CHANNEL; } set { TAG_CHANNEL = value; } }
            public string Manufacturer { get; set; }
            public string URL { get; set; }

            public string Source { get; set; }

            private string _SourceType;
            public string SourceType
            {
                get
                {
                    // The checks run one after another, so a later match overrides an earlier one.
                    // A source containing "ffmpeg" or "vlc" gives the encoded type. Exactly "jpeg"
                    // or "jpg", in any case, gives snapshot, and exactly "mjpeg" gives MJPEG.
                    // Anything else, including blank, stays "VIDEO".
                    string result = "VIDEO";
                    if (!string.IsNullOrWhiteSpace(Source))
                    {
                        if (Source.ToLower().Contains("ffmpeg") || Source.ToLower().Contains("vlc"))
                        {
                            result = SOURCETYPE_ENCODED;
                        }
                        if (Source.ToLower() == "jpeg" || Source.ToLower() == "jpg")
                        {
                            result = SOURCETYPE_SNAPSHOT;
                        }
                        if (Source.ToLower() == "mjpeg")
                        {
                            result = SOURCETYPE_MJPEG;
                        }
                    }
                    return result;
                }
                set { _SourceType = value; }
            }
            public string Prefix { get; set; }
            public string Version { get; set; }
            public string URLFull
            {
                get
                {
                    UriBuilder builder = new UriBuilder();
                    // With no address supplied yet, the host is the literal placeholder
                    // "[IPADDRESS]".
                    builder.Host = string.IsNullOrWhiteSpace(_ipaddress) ? "[IPADDRESS]" : _ipaddress;
                    builder.Scheme = SourceType == SOURCETYPE_SNAPSHOT ? (Prefix = SOURCETYPE_SNAPSHOT) : Prefix;
                    if (!string.IsNullOrWhiteSpace(URL))
                    {
                        string path = URL;
                        // If the template carries username or password tags, the credentials are
                        // written into the path. Otherwise they go into the URI's user-info, but
                        // only when both are non-blank, so they never appear in both places.
                        if (URL.Contains(TAG_USERNAME) || URL.Contains(TAG_PASSWORD))
                        {
                            path = URL.Replace(TAG_USERNAME, _user).Replace(TAG_PASSWORD, _pass).Trim();
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(_user) && !string.IsNullOrWhiteSpace(_pass))
                            {
                                builder.UserName = _user;
                                builder.Password = _pass;
                            }
                        }
                        builder.Path = path.Trim();
                    }
                    // The port is set only for rtsp; other schemes keep UriBuilder's default for
                    // that scheme.
                    if (builder.Scheme.ToLower() == "rtsp")
                    {
                        builder.Port = 554;
                    }

                    // Assigning Path makes UriBuilder escape '?' as %3F. Turning it back restores
                    // any query string in the template, e.g. "/live?ch=1".
                    return builder.ToString().Replace("%3F", "?");
                }

                set
                {
                    _URLFull = value;
                }
            }

            /// <summary>
            /// Stores the values URLFull reads each time it is built. Until this is called, the
            /// host is a placeholder and no credentials are added.
            /// </summary>
            public void UpdateConnectionInfo(string ipaddress, string user, string pass)
            {
                _ipaddress = ipaddress;
                _user = user;
                _pass = pass;
            }

            /// <summary>
            /// Reports the width, height and channel tags. URLFull never substitutes these, so they
            /// stay in its output for the caller to fill in.
            /// </summary>
            public bool ContainsAdditionalTag()
            {
                bool status = false;
                if (!string.IsNullOrWhiteSpace(URL))
                {
                    status = URL.Contains(TAG_WIDTH) || URL.Contains(TAG_HEIGHT) || URL.Contains(TAG_CHANNEL);
                }
                return status;
            }
            public bool ContainsWidthTag()
            {
                return string.IsNullOrEmpty(URL) ? false : URL.Contains(TAG_WIDTH);
            }
            public bool ContainsHeightTag()
            {
                return string.IsNullOrEmpty(URL) ? false : URL.Contains(TAG_HEIGHT);
            }
            public bool ContainsChannelTag()
            {
                return string.IsNullOrEmpty(URL) ? false : URL.Contains(TAG_CHANNEL);
            }
        }
    }
}
