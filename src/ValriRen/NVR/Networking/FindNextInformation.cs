/*
 * Data contract for one block of a chunked transfer, used for both server replies and local write
 * results. A new instance has empty data, Success false and no message, so it reads as a failure
 * until filled in.
 */
using System;
using System.Runtime.Serialization;

namespace ValriRen.NVR.Networking {
    [DataContract]
       public class FindNextInformation {
           private byte[] _FileData = new byte[0];
           private bool _Success = false;
           private string _ErrorMessage = String.Empty;

           [DataMember]
           public byte[] FileData { get { return _FileData; } set { _FileData = value; } }
           [DataMember]
           public bool Success { get { return _Success; } set { _Success = value; } }
           [DataMember]
           public string ErrorMessage { get { return _ErrorMessage; } set { _ErrorMessage = value; } }

        public FindNextInformation() {

        }
    }
}
