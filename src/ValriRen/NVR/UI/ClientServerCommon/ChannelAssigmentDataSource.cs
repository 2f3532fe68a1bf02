using System.Collections.Generic;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Assignment of one NVR camera number to a channel of an analog encoder. The choices are
    /// "Not Assigned" and the channel numbers 1 to the encoder's channel count, as text; a channel
    /// of 0 means not assigned.
    /// </summary>
    public class ChannelAssigmentDataSource
    {
        private const string NOT_ASSIGNED = "Not Assigned";

        private int _nvr_camera_number = -1;
        private string _encoder_channel = NOT_ASSIGNED;

        public int ID { get; set; }

        /// <summary>
        /// The channels this camera may still choose. "Not Assigned" is always one of them.
        /// </summary>
        public List<string> EncoderChannels { get; set; }

        /// <summary>
        /// The channel chosen before the current one, so it can be offered again to the others.
        /// </summary>
        public string PreviousEncodeChannel { get; set; }

        public string EncoderChannel
        {
            get { return _encoder_channel; }
            set
            {
                if (value != _encoder_channel)
                {
                    PreviousEncodeChannel = _encoder_channel;
                    _encoder_channel = value;
                }
            }
        }

        public ChannelAssigmentDataSource(int channels)
        {
            EncoderChannels = new List<string>();
            EncoderChannels.Add(NOT_ASSIGNED);
            for (int channel = 1; channel <= channels; channel++)
            {
                EncoderChannels.Add(channel.ToString());
            }
        }

        public void SetNVRCameraNumber(int camera_number)
        {
            _nvr_camera_number = camera_number;
        }

        public int GetNVRCameraNumber()
        {
            return _nvr_camera_number;
        }

        public void SetSelectedEncoderChannel(int channel)
        {
            EncoderChannel = (channel > 0 ? channel.ToString() : NOT_ASSIGNED);
        }

        public int GetSelectedEncoderChannel()
        {
            int channel = 0;
            int.TryParse(EncoderChannel, out channel);
            return channel;
        }

        /// <summary>
        /// Takes the given channels out of the choices; "Not Assigned" (0) stays.
        /// </summary>
        public void RemmoveEncoderChannels(List<int> channels)
        {
            foreach (int channel in channels)
            {
                if (channel > 0)
                {
                    EncoderChannels.Remove(channel.ToString());
                }
            }
        }
    }
}
