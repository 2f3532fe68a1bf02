/*
 * Data contract for the first reply of a chunked file read. It adds the total file size, the chunk
 * count and the handle used by the later chunk reads and the close.
 */
using System;
using System.Runtime.Serialization;

namespace ValriRen.NVR.Networking {
    [DataContract]
    public class FindFirstInformation : FindNextInformation {
        private long _FileSize = 0;
        private int _Chunks = 0;
        private string _FindID = String.Empty;

        [DataMember]
        public long FileSize { get { return _FileSize; } set { _FileSize = value; } }
        [DataMember]
        public int Chunks { get { return _Chunks; } set { _Chunks = value; } }
        [DataMember]
        public string FindID { get { return _FindID; } set { _FindID = value; } }


        public FindFirstInformation() {

        }
    }
}
