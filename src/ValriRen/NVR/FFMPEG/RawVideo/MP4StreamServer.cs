/*
 * Serves MPEG-4 video to several connections, each identified by a connection id, by keeping one
 * M4VStreamBuffer per connection. GetNextVOPs feeds a new image to that connection's buffer and
 * returns either its header or the frames after the caller's last packet id, updating that id
 * through the ref parameter. A change in the requested resolution closes the connection's buffer
 * and builds a new one. One lock serializes every call across all connections.
 */
using ValriRen.NVR.Utilities;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

namespace ValriRen.NVR.FFMPEG.RawVideo
{
    /// <summary>
    /// Creates partial mp4 data from frames and can reassemble a partial mp4 stream to various resolutions
    /// </summary>
    public class MP4StreamServer
    {
        private object _sync_packet_request = new object();

        /// <summary>
        /// Resolution each connection's buffer was last built for; -1 until the first build.
        /// </summary>
        private Dictionary<string, int> _last_transmit_resolution = new Dictionary<string, int>();


        /// <summary>
        /// Copied into each buffer when it is built, so a change affects only buffers built later.
        /// </summary>
        public int GOPLength { get; set; }

        private Dictionary <string,M4VStreamBuffer > _m4builder = new Dictionary <string,M4VStreamBuffer>();

        public MP4StreamServer()
        {
            GOPLength = 15;


        }


        /// <summary>
        /// Packet id protocol: -2 requests the header, and only the header is returned, with the id
        /// set to -1. Any other value is passed to GetFrame and replaced with the ID of the last
        /// frame returned, or left as is when none are returned. An empty image returns an empty
        /// list and changes no state.
        /// </summary>
        public List<byte[]> GetNextVOPs(string connectionid, byte[] image_to_add, ref int last_packetid, int resolution)
        {

            Debug.WriteLine("packet id received " + last_packetid.ToString());
            Debug.WriteLine("MP4Streamer connection id : " + connectionid + ",  last packet id : " + last_packetid.ToString());

            List<byte[]> result_vops = new List<byte[]>();

            if (image_to_add.Length != 0)
            {

                lock (_sync_packet_request)
                {
                    if (!_last_transmit_resolution.ContainsKey(connectionid))
                    {
                        //-1 is not a resolution so it will not exist.
                        _last_transmit_resolution[connectionid] = -1;
                    }
                    

                    // A first call creates a buffer here. Because the stored resolution is -1, any
                    // other resolution closes it at once and rebuilds it below with GOPLength and
                    // OutputSize set.
                    if (!_m4builder.ContainsKey(connectionid))
                    {
                        _m4builder[connectionid] = new M4VStreamBuffer();
                    }
                    if (resolution != _last_transmit_resolution[connectionid])
                    {
                        if (_m4builder[connectionid] != null)
                        {
                            _m4builder[connectionid].Close();
                            _m4builder[connectionid] = null;

                        }
                    }

                    if (_m4builder[connectionid] == null)
                    {
                        _m4builder[connectionid] = new M4VStreamBuffer();
                        _m4builder[connectionid].GOPLength = GOPLength;

                        _last_transmit_resolution[connectionid] = resolution;

                        // The size comes from the General helpers, given the supported resolution
                        // for the code and 640x480 as the second argument.
                        _m4builder[connectionid].OutputSize = General.ParseResolution(General.GetSupportedResolution(resolution), new Size(640, 480));
                    }


                    // The image is added on every call, before the header or frames are read.
                    _m4builder[connectionid].AddImage(image_to_add);

                    if (last_packetid == -2)
                    {
                        var header = _m4builder[connectionid].GetHeader();

                        result_vops.Add(header);

                        Debug.WriteLine(" header length " + header.Length.ToString());

                        last_packetid = -1;
                    }
                    else
                    {
                        var frame_to_send = _m4builder[connectionid].GetFrame(last_packetid);

                        for (int i = 0; i < frame_to_send.Count; i++)
                        {
                            result_vops.Add(frame_to_send[i].Data);

                        }

                        if (frame_to_send.Count > 0)
                        {
                            last_packetid = frame_to_send[frame_to_send.Count - 1].ID;
                        }


                        Debug.WriteLine("VOPs sent " + frame_to_send.Count.ToString());
                        Debug.WriteLine("last packet id send " + last_packetid.ToString());
                    }
                }

            }


            return result_vops;

        }

    }
}
