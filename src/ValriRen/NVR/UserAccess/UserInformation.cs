/*
 * Holds one user's credentials, permission flags, per-camera access map and session data as a
 * data-contract object. Permissions combine an overall level with a flags value: a Disabled level
 * denies everything, while granting any flag or camera access lifts a Disabled user back to
 * Standard. Camera access is looked up by camera number, and Administrators bypass the map.
 * Username and password checks and a serialization-based Copy complete the class.
 */
using System;
using System.Collections.Generic;
using ValriRen.Utilities.StringManipulation.Parsing;
using ValriRen.Utilities.XML.Binary;

using System.Runtime.Serialization;

namespace ValriRen.NVR.UserAccess
{
    [SerializableAttribute, DataContract]
    public class UserInformation
    {
        private string _Username;
        private string _Password;
        private bool _DefaultUser;
        private UserLevel _AuthorityLevel;
        private UserAuthority _Authorization;

        /// <summary>
        /// Maps camera number to an allowed flag; for non-administrators, any number absent from
        /// the map is denied.
        /// </summary>
        private Dictionary<int, bool> _CameraAccess;

        private DateTime _LastLoginTime;
        private TimeSpan _LoginTimeout;
        private string _SessionID;

        [DataMember]
        public string Username
        {
            get { return _Username; }
            set { _Username = value; }
        }
        [DataMember]
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        [DataMember]
        public bool DefaultUser
        {
            get { return _DefaultUser; }
            set { _DefaultUser = value; }
        }
        [DataMember]
        public UserLevel AuthorityLevel
        {
            get { return _AuthorityLevel; }
            set { _AuthorityLevel = value; }
        }
        [DataMember]
        public UserAuthority Authorization
        {
            get { return _Authorization; }
            set { _Authorization = value; }
        }
        [DataMember]
        public Dictionary<int, bool> CameraAccess
        {
            get { return _CameraAccess; }
            set { _CameraAccess = value; }
        }
        [DataMember]
        public DateTime LastLoginTime
        {
            get { return _LastLoginTime; }
            set { _LastLoginTime = value; }
        }
        [DataMember]
        public TimeSpan LoginTimeout
        {
            get { return _LoginTimeout; }
            set { _LoginTimeout = value; }
        }

        [DataMember]
        public string SessionID
        {
            get { return _SessionID; }
            set { _SessionID = value; }
        }

        /// <summary>
        /// Length limits used by ValidateUsername and ValidatePassword: a 20-character value
        /// passes, and a 21-character one fails.
        /// </summary>
        private int MAX_LENGTH_USERNAME = 20;
        private int MAX_LENGTH_PASSWORD = 20;

        /// <summary>
        /// A new user starts at Standard level with only LiveView, a five-minute login timeout,
        /// empty credentials and session, and the last login set to the construction time.
        /// </summary>
        public UserInformation()
        {
            _LastLoginTime = DateTime.Now;
            _LoginTimeout = new TimeSpan(0, 5, 0);
            _Authorization = UserAuthority.LiveView;

            _Username = string.Empty;
            _Password = string.Empty;

            _DefaultUser = false;
            _AuthorityLevel = UserLevel.Standard;

            _CameraAccess = new Dictionary<int, bool>();
            // Grants cameras 0 through 63 up front, so a new user can view all 64 without calling
            // SetCameraAccess.
            for (int i = 0; i < 64; i++)
            {
                _CameraAccess[i] = true;
            }

            _SessionID = string.Empty;

        }

        public bool IsAuthorized(UserAuthority authority)
        {
            bool authorized = _AuthorityLevel != UserLevel.Disabled;
            if (authorized)
            {
                // Every requested flag must be held: asking for two flags when only one is set
                // returns false.
                authorized = ((_Authorization & authority) == authority);
            }
            return authorized;

        }

        public void SetAuthorization(UserAuthority authority)
        {

            // The flag is ORed in, so existing permissions are kept.
            _Authorization = _Authorization | authority;

            if (_AuthorityLevel == UserLevel.Disabled)
            {
                _AuthorityLevel = UserLevel.Standard;
            }
        }

        public void SetAuthorization(UserAuthority authority, bool enable)
        {
            if (enable)
            {
                SetAuthorization(authority);
            }
            else
            {
                RemoveAuthorization(authority);
            }
        }

        public void RemoveAuthorization(UserAuthority authority)
        {
            // Clears only the requested bits through an int mask. The level is left unchanged even
            // if no flags remain.
            _Authorization = ((UserAuthority)((int)_Authorization & ~((int)authority)));
        }

        public void SetCameraAccess(int camera_number, bool access)
        {
            _CameraAccess[camera_number] = access;

            if (_AuthorityLevel == UserLevel.Disabled)
            {
                _AuthorityLevel = UserLevel.Standard;
            }
        }

        public bool GetCameraAccess(int camera_number)
        {
            bool authorized = _AuthorityLevel != UserLevel.Disabled;
            if (authorized)
            {
                if (_AuthorityLevel != UserLevel.Administrator) // Admin users have full access to all devices
                {
                    // A camera number outside the map, such as 64 for a default user, is denied.
                    authorized = _CameraAccess.ContainsKey(camera_number);
                    if (authorized)
                    {
                        authorized = _CameraAccess[camera_number];
                    }
                }
            }
            return authorized;
        }

        public bool ValidateUsername()
        {
            bool valid = false;
            // Null, empty or whitespace names, and names over the limit, fail before the
            // alphanumeric check runs.
            if (!string.IsNullOrWhiteSpace(_Username) && _Username.Length <= MAX_LENGTH_USERNAME)
            {
                valid = _Username.IsAlphaNumeric();
            }
            return valid;
        }

        public bool ValidatePassword()
        {
            bool valid = false;
            // Follows the same rules as the username: non-blank, at most MAX_LENGTH_PASSWORD
            // characters, and passing IsAlphaNumeric.
            if (!string.IsNullOrWhiteSpace(_Password) && _Password.Length <= MAX_LENGTH_PASSWORD)
            {
                valid = _Password.IsAlphaNumeric();
            }
            return valid;
        }

        public UserInformation Copy()
        {
            Serialize serialize = new Serialize();
            // Returns the object that Serialize.CloneObject produces from this instance, cast back
            // to UserInformation.
            UserInformation information = (UserInformation)serialize.CloneObject(this);

            return (information);
        }
    }
}
