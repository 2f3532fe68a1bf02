/*
 * Data contract carrying audio format settings: the sample rate, the bits and the channel count,
 * each 0 until set.
 */
using System.Runtime.Serialization;

namespace ValriRen.NVR.Networking {
    [DataContract]
    public class WavePlayerSpecifications {

        private int _SampleRate = 0;
        private int _Bits = 0;
        private int _Channels = 0;

        [DataMember]
        public int SampleRate { get { return _SampleRate; } set { _SampleRate = value; } }
        [DataMember]
        public int Bits { get { return _Bits; } set { _Bits = value; } }
        [DataMember]
        public int Channels { get { return _Channels; } set { _Channels = value; } }
    }
}
