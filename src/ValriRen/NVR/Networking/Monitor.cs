/*
 * Talks to a remote monitor service over HTTP. It registers a device by POSTing its JSON, asks for
 * the caller's IP, and fetches verbose or basic device records by serial number. Every request URL
 * is built from the shared static _domain, which SetDomain changes for all later calls. Each call
 * starts from a preset default: a failed DeviceInformation with an error message, an empty
 * BasicDeviceInformation, or an empty string. Most network steps catch their exceptions and fall
 * back to that default, so callers detect failure from the returned value. Response bodies are
 * read as text and deserialized with JavaScriptSerializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Runtime.Serialization;
using System.Net;
using System.IO;
using System.Web.Script.Serialization;

namespace ValriRen.NVR.Networking
{
    public static class Monitor
    {
        /// <summary>
        /// Host, optionally with port, prefixed to each API path. It is read on every call, so a
        /// change made through SetDomain applies to the next request.
        /// </summary>
        private static string _domain = "monitor.vendor.example";

        public static string GetDomain()
        {
            return _domain;
        }

        /// <summary>
        /// Points registration at another monitor host ("host:port").
        /// </summary>
        public static void SetDomain(string domain)
        {
            _domain = domain;
        }

        /// <summary>
        /// Device record used both as the POST body and as the parsed reply. It is marked for
        /// data-contract and binary serialization, while the HTTP calls here go through
        /// JavaScriptSerializer, which uses the public properties.
        /// </summary>
        [Serializable]
        [DataContract]
        public class DeviceInformation
        {
            [DataMember]
            public int ID { get; set; }
            [DataMember]
            public bool Success { get; set; }
            [DataMember]
            public string ErrorMessage { get; set; }

            [DataMember]
            public string SerialNumber { get; set; }
            [DataMember]
            public string InternalIP { get; set; }
            [DataMember]
            public string ExternalIP { get; set; }
            [DataMember]
            public string Port { get; set; }
            [DataMember]
            public string Version { get; set; }
            [DataMember]
            public string LastUpdateTime { get; set; }
            [DataMember]
            public int MaximumCamerasSupported { get; set; }
            [DataMember]
            public string MachineKey { get; set; }

            [DataMember]
            public Dictionary<string,string> Data { get; set; }

            /// <summary>
            /// Parses LastUpdateTime as a DateTimeOffset and converts it to local time. A null or
            /// unparseable string gives default(DateTime), which is DateTime.MinValue. A value
            /// carrying offset +02:00, read on a machine at UTC+00:00, comes back two hours
            /// earlier.
            /// </summary>
            public DateTime LastUpdateLocalTime()
            {
                DateTime dt;
                dt = new DateTime();
                DateTimeOffset dto;
                if (DateTimeOffset.TryParse(this.LastUpdateTime, out dto))
                {
                    dt = dto.LocalDateTime;
                }

                return dt;
            }

            /// <summary>
            /// One-line status summary. Blank IPs show as N/A, and when Success is false the Last
            /// Update slot shows ErrorMessage instead of a time.
            /// </summary>
            public override string ToString()
            {
                string s = "Internet Connection : " + (this.Success ? "OK" : "Not OK") +
                    " | Serial Number : " + this.SerialNumber +
                    " | External IP : " + (string.IsNullOrWhiteSpace(this.ExternalIP) ? "N/A" : this.ExternalIP) +
                    " | Internal IP : " + (string.IsNullOrWhiteSpace(this.InternalIP) ? "N/A" : this.InternalIP) +
                    " | Last Update : " + (this.Success ? this.LastUpdateLocalTime().ToString() : ErrorMessage ) +
                    " | Version : " + this.Version +
                    " | Total Cameras Supported : " + this.MaximumCamerasSupported.ToString();

                return s;
            }
        }

        /// <summary>
        /// Posts device_info as JSON to /api/devices/postdevice and returns the reply deserialized
        /// as a new DeviceInformation; the argument is not changed. Nothing is sent when
        /// device_info is null or has a blank SerialNumber, and each caught failure returns the
        /// preset object with Success false.
        /// </summary>
        public static DeviceInformation UpdateDeviceInformation(DeviceInformation device_info)
        {
            // Preset failure result, returned unchanged unless a non-empty reply deserializes.
            DeviceInformation dif = new DeviceInformation();
            dif.Success = false;
            dif.ErrorMessage = @"[ERROR] 404 Page Not Found";

            string url_path = _domain + @"/api/devices/postdevice";

            UriBuilder builder = null;
            try
            {
                // Prefixing the scheme lets UriBuilder split host, port and path out of _domain.
                // If construction throws, builder stays null and no request is made.
                builder = new UriBuilder(Uri.UriSchemeHttp + Uri.SchemeDelimiter + url_path);
            } catch( Exception )
            {
            }

            if (builder != null && device_info != null && string.IsNullOrWhiteSpace(device_info.SerialNumber) == false)
            {
                string result = string.Empty;

                HttpWebRequest wwr = (HttpWebRequest)WebRequest.Create(builder.Uri);
                wwr.UserAgent = "BeldaZa NVR";
                wwr.Method = "POST";
                wwr.ContentType = "application/json";
                wwr.Accept = "application/json";

                JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
                // Serializes the public properties, including the Data dictionary, into the
                // request body.
                string device_json = js.Serialize(device_info);

                if(string.IsNullOrWhiteSpace(device_json) == false )
                { 
                    Stream requestStream = null;
                    try
                    {
                        // Opening the request stream starts the connection. If that fails, no
                        // response is requested and the preset result is returned.
                        requestStream = wwr.GetRequestStream();
                    }
                    catch( Exception ) { }

                    if( requestStream != null ) { 
                        try { 
                            var data = Encoding.UTF8.GetBytes(device_json);
                            requestStream.Write(data, 0, data.Length);
                            requestStream.Flush();
                            requestStream.Close();
                        } catch( Exception )
                        {
                        }

                        HttpWebResponse webResponse = null;
                        try
                        {
                            // HttpWebRequest.GetResponse throws WebException for non-success
                            // status codes as well as network errors, so those cases also end with
                            // the preset result.
                            webResponse = (HttpWebResponse)wwr.GetResponse();
                        }
                        catch (Exception exe)
                        {
                            webResponse = null;
                        }

                        // The variable is reused for the response stream. Here it only serves as a
                        // null check, and the reader below asks for the response stream again.
                        requestStream = null;
                        if( webResponse != null )
                        {
                            try
                            {
                                requestStream = webResponse.GetResponseStream();
                            }
                            catch( Exception )
                            { 
                            }
                        }

                        if( requestStream != null )
                        {
                            try
                            {
                                using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
                                {
                                    result = sr.ReadToEnd();
                                }
                            }
                            catch (Exception exe)
                            {
                                result = string.Empty;
                            }

                            if (string.IsNullOrEmpty(result) == false)
                            {
                                try
                                {
                                    // Replaces the preset entirely, so Success and ErrorMessage
                                    // come from the reply. A reply that fails to deserialize keeps
                                    // the preset.
                                    dif = js.Deserialize<DeviceInformation>(result);
                                } catch( Exception ex )
                                {
                                }
                            }
                        }

                    }
                }
               
            }
            return dif;
        }

        /// <summary>
        /// Fetches /api/devices/getip and returns the body as-is, without trimming or parsing. A
        /// failure before reading yields an empty string.
        /// </summary>
        public static string GetIP()
        {
            string ip = string.Empty;

            string url_path = _domain + @"/api/devices/getip";

            UriBuilder builder = null;
            try
            {
                builder = new UriBuilder(Uri.UriSchemeHttp + Uri.SchemeDelimiter + url_path);
            }catch( Exception )
            {
            }

            if( builder != null)
            {
                HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(builder.Uri);
                wr.UserAgent = "BeldaZa NVR";
                wr.Method = "GET";

                HttpWebResponse wresponse = null;
                try
                {
                    wresponse = (HttpWebResponse)wr.GetResponse();
                }
                catch( Exception )
                {
                    wresponse = null;
                }

                Stream stream = null;
                if( wresponse != null)
                {
                    try { stream = wresponse.GetResponseStream(); } catch( Exception ) { }
                }

                if( stream != null )
                {
                    // Reading the body sits outside any try, so an I/O error during the read
                    // propagates to the caller.
                    using (StreamReader sr = new StreamReader(wresponse.GetResponseStream()))
                    {
                        ip = sr.ReadToEnd();
                    }
                }
            }

            return ip;
        }

        /// <summary>
        /// Requests the verbose record for one serial number. serialnumber is inserted into the
        /// query as given, and the access, version and data parameters are fixed.
        /// </summary>
        public static DeviceInformation GetDeviceVerbose(string serialnumber)
        {
            DeviceInformation pd = new DeviceInformation();
            pd.Success = false;
            // Preset failure result, kept when the request fails or the body does not deserialize.
            pd.ErrorMessage = @"[ERROR] 404 Page Not Found";

            string pl = string.Empty;

            string url_path = _domain + @"/api/devices/GetVerbose?serialnumber=" + serialnumber + @"&access=x&version=x&data=x";

            UriBuilder builder = null;
            try
            {
                builder = new UriBuilder(Uri.UriSchemeHttp + Uri.SchemeDelimiter + url_path);
            }
            catch (Exception)
            {
            }

            if (builder != null)
            {
                HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(builder.Uri);
                wr.UserAgent = "BeldaZa NVR";
                wr.Method = "GET";

                HttpWebResponse wresponse = null;
                try
                {
                    wresponse = (HttpWebResponse)wr.GetResponse();
                }
                catch (Exception)
                {
                    wresponse = null;
                }

                Stream stream = null;
                if (wresponse != null)
                {
                    try { stream = wresponse.GetResponseStream(); } catch (Exception) { }
                }

                if (stream != null)
                {
                    using (StreamReader sr = new StreamReader(wresponse.GetResponseStream()))
                    {
                        pl = sr.ReadToEnd();

                        // The raw body stays in pl; only the deserialized object is returned.
                        try
                        {
                            JavaScriptSerializer js = new JavaScriptSerializer();
                            pd = js.Deserialize<DeviceInformation>(pl);
                        }
                        catch( Exception )
                        {
                        }
                    }
                }
            }

            return pd;
        }

        /// <summary>
        /// Short reply shape from GetBasic, carrying no DataContract attributes.
        /// JavaScriptSerializer maps it through its public properties.
        /// </summary>
        [Serializable]
        public class BasicDeviceInformation
        {
            public string IP { get; set; }
            public string Port { get; set; }
            public string Data { get; set; }

            /// <summary>
            /// Success is judged from IP alone: true only when IP is non-blank and lacks the
            /// [ERROR] marker. An IP of "[ERROR] not found" gives false, and so does a default
            /// instance whose IP is null.
            /// </summary>
            public bool IsSuccess()
            {
                bool s = false;
                if( string.IsNullOrWhiteSpace( this.IP ) == false )
                {
                    if( this.IP.Contains("[ERROR]") == false )
                    {
                        s = true;
                    }
                }

                return s;
            }
        }

        /// <summary>
        /// Same request pattern as GetDeviceVerbose against GetBasic. On failure the result is a
        /// fresh instance with every property null, which IsSuccess reports as false.
        /// </summary>
        public static BasicDeviceInformation GetDeviceBasic(string serialnumber)
        {
            BasicDeviceInformation pd = new BasicDeviceInformation();
            string pl = string.Empty;

            string url_path = _domain + @"/api/devices/GetBasic?serialnumber=" + serialnumber + @"&access=x&version=x&data=x";

            UriBuilder builder = null;
            try
            {
                builder = new UriBuilder(Uri.UriSchemeHttp + Uri.SchemeDelimiter + url_path);
            }
            catch (Exception)
            {
            }

            if (builder != null)
            {
                HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(builder.Uri);
                wr.UserAgent = "BeldaZa NVR";
                wr.Method = "GET";

                HttpWebResponse wresponse = null;
                try
                {
                    wresponse = (HttpWebResponse)wr.GetResponse();
                }
                catch (Exception)
                {
                    wresponse = null;
                }

                Stream stream = null;
                if (wresponse != null)
                {
                    try { stream = wresponse.GetResponseStream(); } catch (Exception) { }
                }

                if (stream != null)
                {
                    using (StreamReader sr = new StreamReader(wresponse.GetResponseStream()))
                    {
                        pl = sr.ReadToEnd();

                        // A body that fails to deserialize leaves pd as the empty default.
                        try
                        {
                            JavaScriptSerializer js = new JavaScriptSerializer();
                            pd = js.Deserialize<BasicDeviceInformation>(pl);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            return pd;
        }
    }
}
