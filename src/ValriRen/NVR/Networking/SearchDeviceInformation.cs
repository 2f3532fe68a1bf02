/*
 * Data contract describing one camera in a device search: an ID, a camera number, a name, and
 * hidden and active flags.
 */
using System;

using System.Runtime.Serialization;

namespace ValriRen.NVR.Networking {
    [DataContract]
     public class SearchDeviceInformation {

         private int _ID;
         private int _CameraNumber;
         private string _CameraName;
         private bool _Hidden;
         private bool _Active;

         [DataMember]
         public bool Active { get { return _Active; } set {_Active = value; } }
        [DataMember]
        public bool Hidden { get { return _Hidden; } set { _Hidden = value; } }
        [DataMember]
        public string CameraName { get { return _CameraName; } set { _CameraName = value; } }
        [DataMember]
        public int CameraNumber { get { return _CameraNumber; } set { _CameraNumber = value; } }
        [DataMember]
        public int ID { get { return _ID; } set { _ID = value; } }

        /// <summary>
        /// ID and CameraNumber both start at -1 and keep that value until assigned. The name starts
        /// empty and both flags start false.
        /// </summary>
        public SearchDeviceInformation() {
            _ID = -1;
            _Active = false;
            _Hidden = false;
            _CameraName = String.Empty;
            _CameraNumber = -1;
        }
    }
}
