/*
 * Data contract for one video frame packet: a packet ID, a list of byte arrays, a video-loss flag,
 * the width and height, and a metadata string.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;


namespace ValriRen.NVR.Networking {
    [DataContract]
    public class FrameData {
        private int _PacketID;
        private List<byte[]> _Data;
        private bool _VideoLoss;
        private int _Width;
        private int _Height;
        private String _MetaData;

        [DataMember]
        public int PacketID { get { return _PacketID; } set { _PacketID = value; } }
        [DataMember]
        public List<byte[]> Data { get { return _Data; } set { _Data = value; } }
        [DataMember]
        public bool VideoLoss { get { return _VideoLoss; } set { _VideoLoss = value; } }
        [DataMember]
        public int Width { get { return _Width; } set { _Width = value; } }
        [DataMember]
        public int Height { get { return _Height; } set { _Height = value; } }
        [DataMember]
        public string MetaData { get { return _MetaData; } set { _MetaData = value; } }

        /// <summary>
        /// Starts Data as an empty list and MetaData as an empty string, so neither is null.
        /// PacketID, Width and Height stay 0 until set.
        /// </summary>
        public FrameData() {
            _Data = new List<byte[]>();
            _VideoLoss = false;
            _MetaData = String.Empty;
        }
    }
}
