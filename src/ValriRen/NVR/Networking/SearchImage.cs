/*
 * Data contract for one image returned by a search: the image bytes, a timestamp, a connection ID,
 * an ImageState and a text copy of the time.
 */
using System;

using System.Runtime.Serialization;

namespace ValriRen.NVR.Networking {
    [DataContract]
    public class SearchImage {
        private byte[] _Data;
        private DateTime _Time;
        private int _ConnectionID;
        private ImageState _State;
        private string _sTime;

        [DataMember]
        public byte[] Data { get { return _Data; } set { _Data = value; } }
        [DataMember]
        public DateTime Time { get { return _Time; } set { _Time = value; sTime = _Time.ToString("yyyy MM dd HH:mm:ss.fff"); } }
        [DataMember]
        public int ConnectionID { get { return _ConnectionID; } set { _ConnectionID = value; } }
        [DataMember]
        public ImageState State { get { return _State; } set { _State = value; } }

        /// <summary>
        /// Data starts as an empty array and State as ImageData. Time keeps its default value and
        /// sTime stays null until Time or sTime is assigned.
        /// </summary>
        public SearchImage() {
            _Data = new byte[0];
            _State = ImageState.ImageData;
        }

        [DataMember]
        public string sTime { get { return _sTime; } set { _sTime = value; } }
    }
}
