/*
 * Holds the site, host, port, camera and user details for one connection and derives string keys
 * and serial numbers from them. GetKey builds the base key, and the other key methods add to it or
 * trim it. The host string decides whether it is a serial number or a gateway. The client helper
 * is kept out of both binary and data contract serialization, so a deserialized copy has no
 * client.
 */
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.Utilities;
using ValriRen.WCF.Utilities;
using System;
using System.Runtime.Serialization;


namespace ValriRen.NVR.Networking
{
    [Serializable]
    [DataContractAttribute()]
    public class ConnectionInformation
    {
        string _SiteName = string.Empty;
        string _Host = string.Empty;
        int _Port = 0;
        /// <summary>
        /// Camera number, camera position and device ID start at -1 until they are set.
        /// </summary>
        int _CameraNumber = -1;
        int _CameraPosition = -1;
        int _DeviceID = -1;
        UserInformation _User = null;
        /// <summary>
        /// Marked NonSerialized here and IgnoreDataMember on the property, so the client is left
        /// out of both kinds of serialization.
        /// </summary>
        [NonSerialized()]
        private WCFClientHelper<IDataRequest> _Client = null;



        [DataMemberAttribute()]
        public string SiteName
        {
            get { return _SiteName; }
            set { _SiteName = value; }
        }

        [DataMemberAttribute()]
        public string Host
        {
            get { return _Host; }
            set { _Host = value; }
        }

        [DataMemberAttribute()]
        public int Port
        {
            get { return _Port; }
            set { _Port = value; }
        }

        [DataMemberAttribute()]
        public int CameraNumber
        {
            get { return _CameraNumber; }
            set { _CameraNumber = value; }
        }

        [DataMemberAttribute()]
        public int CameraPosition
        {
            get { return _CameraPosition; }
            set { _CameraPosition = value; }
        }

        [DataMemberAttribute()]
        public int DeviceID
        {
            get { return _DeviceID; }
            set { _DeviceID = value; }
        }

        [DataMemberAttribute()]
        public UserInformation User
        {
            get { return _User; }
            set { _User = value; }
        }

        [IgnoreDataMember]
        public WCFClientHelper<IDataRequest> Client
        {
            get { return _Client; }
            set { _Client = value; }
        }


        public ConnectionInformation()
        {
            _User = new UserInformation();
        }

        /// <summary>
        /// Copies site, host, port, user, camera number and client. CameraPosition and DeviceID
        /// keep their -1 defaults. The copy shares the same User and Client objects.
        /// </summary>
        public ConnectionInformation(ConnectionInformation connection_info)
        {
            this._SiteName = connection_info.SiteName;
            this._Host = connection_info.Host;
            this._Port = connection_info.Port;
            this._User = connection_info.User;
            this._CameraNumber = connection_info.CameraNumber;
            this._Client = connection_info.Client;
        }

        public string GetKey()
        {
            string key = (string.IsNullOrWhiteSpace(this._SiteName) ? string.Empty : _SiteName + ":") + _Host + ":" + _Port.ToString();
            // A serial number is keyed by the host alone
            if (this.IsSerialNumber())
            {
                // For host "XYZ123", a serial number, the key is just "XYZ123" and has no port.
                key = this._Host;
            }
            return key;
        }

        public string GetKeyNoPortIfDefault()
        {
            var constants = new Constants();
            string key = this.GetKey();            
            if (this.Port == constants.APPLICATION.WCFSERVICE.DEFAULT_NETWORK_PORT)
            {
                key = key.Replace(":" + constants.APPLICATION.WCFSERVICE.DEFAULT_NETWORK_PORT.ToString(), string.Empty);
            }
            return key;
        }

        public string GetKeyByUser()
        {
            string key = this.GetKey();
            if (this.User != null)
            {
                // Username and password are joined straight onto the key with no separator.
                key += this.User.Username + this.User.Password;
            }
            return key;
        }

        public bool IsSerialNumber()
        {
            return IsSerialNumber(this._Host);
        }

        public static bool IsSerialNumber(string host)
        {
            var result = false;
            if (!string.IsNullOrWhiteSpace(host))
            {
                result = !host.Contains(".") && !host.Contains("@");
            }
            return result;
        }

        public bool IsGateWay()
        {
            return IsGateWay(this._Host);
        }

        public static bool IsGateWay(string host)
        {
            var result = false;
            if (!string.IsNullOrWhiteSpace(host))
            {
                // The host is upper-cased before the suffix check. Unlike a serial number, a
                // gateway host may contain "@".
                result = !host.Contains(".") && host.ToUpper().Contains(new Constants().APPLICATION.WCFSERVICE.GATEWAY_SUFFIX);
            }
            return result;
        }

        public bool GetSerialNumber(out string serial_number)
        {
            serial_number = string.Empty;
            // Check if it is a gateway or a serial number
            if (this.IsGateWay() || this.IsSerialNumber())
            {
                if (this.IsSerialNumber())
                {
                    serial_number = this._Host;
                }
                else
                {
                    // For a gateway host, the text before "@" is the serial number, but only when
                    // "@" splits the host into exactly two parts.
                    string[] parts = this._Host.Split('@');
                    if (parts.Length == 2)
                    {
                        serial_number = parts[0];
                    }
                }
                
            }          
            // Returns true only when a non-empty serial number was found. Otherwise serial_number
            // stays empty.
            return !string.IsNullOrEmpty(serial_number);
        }
    }
}
