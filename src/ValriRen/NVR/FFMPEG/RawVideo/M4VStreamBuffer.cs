/*
 * Keeps a rolling in-memory buffer of encoded MPEG-4 planes for clients that poll for new video.
 * AddImage feeds images to a VideoBuilderToBuffer, created and started on first use, and a 1 ms
 * timer moves the planes it queues into the buffer, numbering each with an increasing ID. When a
 * batch holds an I-VOP the buffer restarts from the last one, so once one has arrived the buffer
 * always begins at the latest I-VOP. GetHeader and GetFrame let a client fetch the stream header
 * once and then only planes newer than the last ID it holds.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Threading;

namespace ValriRen.NVR.FFMPEG.RawVideo
{
    /// <summary>
    /// This class will create an in-memory m4v stream.
    /// The GOP header and VOP's are stored seperately.
    /// </summary>
    public class M4VStreamBuffer : LoggingBase
    {
        /// <summary>
        /// Created on the first AddImage; GetHeader and the timer callback use it, so GetHeader
        /// must not be called before then.
        /// </summary>
        private VideoBuilderToBuffer _vb = null;

        public int GOPLength { get; set; }

        public System.Drawing.Size OutputSize { get; set; }

        // measures how busy the timer callback is
        // 0 = not busy, 1 = busy
        private int _is_busy = 0;       

        // this is the buffer that holds the encoded vop 
        private List<VOPPacket> _vop_buffer = new List<VOPPacket>();
        /// <summary>
        /// Guards _vop_buffer between the timer thread, GetFrame and BufferCount.
        /// </summary>
        private object _sync = new object();

        // this will increment after every add
        private int _vop_id_count = 0;

        /// <summary>
        /// Started only after BeginStreamBuild succeeds, and disposed by Close.
        /// </summary>
        private Timer _t;

        public M4VStreamBuffer()
        {
            GOPLength = 15;
            OutputSize = new System.Drawing.Size(320, 240);
        }

        /// <summary>
        /// GOPLength and OutputSize are read only when the builder is created, so changing them
        /// after the first call does not alter the stream.
        /// </summary>
        public bool AddImage(byte[] image_data)
        {
            bool retval = true;
            if (_vb == null)
            {
                _vb = new VideoBuilderToBuffer();
                _vb.BitRate = 0;
                _vb.Codec = VideoBuilderToBuffer.VideoBuilderCodec.MPEG4;
                _vb.FrameRate = 1;
                _vb.GOPlength = GOPLength;
                _vb.OutputSize = OutputSize;

                string debug = string.Empty;
                retval = _vb.BeginStreamBuild(out debug);

                if (retval)
                {
                    // Due time and period are both 1 ms; the busy flag in _t_cb makes a tick that
                    // overlaps a running one return at once.
                    _t = new Timer(_t_cb, null, (int)1, (int)1);                    
                }
                else
                {
                    _WriteToLog(LoggingBase.LogActivityType.Error, "AddImage", "M4VStreamBuffer ERROR 1 " + _vb.ErrorMessage);
                }
            }

            if (retval)
            {
                int status = 0;
                retval = _vb.StreamBuildImagesAdd(image_data, out status);
                if (!retval)
                {
                    _WriteToLog(LoggingBase.LogActivityType.Error, "AddImage", "M4VStreamBuffer ERROR 2 " + _vb.ErrorMessage);
                }
            }

            
            return retval;
        }

        
        
        private void _t_cb(object state)
        {
            // Only a tick that moves _is_busy from 0 to 1 does any work, so batches are appended
            // in order by one thread at a time.
            bool do_something = (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0);
            if ( do_something )
            {
                List<byte[]> vop_queue = new List<byte[]>();
            
                vop_queue = _vb.GetQueue();
                Debug.WriteLine("build vop queue " + vop_queue.Count.ToString());

                bool append = (vop_queue.Count > 0);
                if (append)
                {
                    lock (_sync)
                    {
                        int idx_frame = _ContainsIFrame(vop_queue);

                        bool found = (idx_frame > -1);
                        if (found)
                        {
                            // burn the buffer
                            _vop_buffer.Clear();
                        }
                        else
                        {
                            // Without an I-VOP the whole batch is appended after what is already
                            // buffered.
                            idx_frame = 0;
                        }

                        for (int vop_idx = idx_frame; vop_idx < vop_queue.Count; ++vop_idx)
                        {
                            _vop_id_count++;
                            _vop_buffer.Add(new VOPPacket(_vop_id_count, vop_queue[vop_idx]));
                        }

                    }
                }

            
            
                // Returns the flag to 0 so the next tick can run.
                Interlocked.Decrement(ref _is_busy);
            }
        }

        public byte[] GetHeader()
        {
            byte[] retval = _vb.GetGOPHeader();
            return retval;
        }

        /// <summary>
        /// With last_id_got -1 every buffered plane is returned; otherwise only the planes after
        /// the one with that ID. Example: with IDs 5, 6, 7 buffered, 5 returns 6 and 7, 7 returns
        /// an empty list, and 3, gone after a restart, returns all three. The list is new but holds
        /// the same VOPPacket objects.
        /// </summary>
        public List<VOPPacket> GetFrame(int last_id_got)
        {
            // this is what we are returning 
            List<VOPPacket> return_list = new List<VOPPacket>();
            
            // attempt to lock the list of vop's
            lock (_sync)
            {
                Debug.WriteLine("GetFrame VOP buffer count " + _vop_buffer.Count.ToString());
                // find the index of the next VOP
                bool set_before_i_vop = (last_id_got == -1);
                for (int i = 0; i < _vop_buffer.Count; ++i)
                {
                    if (set_before_i_vop)
                    {
                        return_list.Add(_vop_buffer[i]);
                        continue;
                    }

                    // Once a match is found the flag stays true, since every later iteration takes
                    // the continue branch.
                    set_before_i_vop = (_vop_buffer[i].ID == last_id_got);
                }

                

                // sweet, add all these bad boys
                if (!set_before_i_vop)
                {
                    // we didnt not find the i frame !!!
                    for (int i = 0; i < _vop_buffer.Count; ++i)
                    {
                        return_list.Add(_vop_buffer[i]);
                    }
                }

                _WriteToLog(LoggingBase.LogActivityType.DebugData, "GetFrame", "VOP buffer count " + _vop_buffer.Count.ToString() + ", last id " + last_id_got.ToString() + ", vops returned to client : " + return_list.Count.ToString());

                if (_vop_buffer.Count > 0)
                {
                    _WriteToLog(LoggingBase.LogActivityType.DebugData, "GetFrame", "index 0 VOP size : " + _vop_buffer[0].Data.Length.ToString());
                }
            }


            return return_list;
        }

        /// <summary>
        /// A plane together with the sequence number the timer gave it; IDs start at 1.
        /// </summary>
        public class VOPPacket
        {
            public int ID { get; set; }
            public byte[] Data { get; set; }

            public VOPPacket(int id, byte[] data)
            {
                ID = id;
                Data = data;
            }
        }

        public int BufferCount()
        {
            int retval = 0;
            lock (_sync)
            {
                retval = _vop_buffer.Count;
            }

            return retval;
        }
        

        /// <summary>
        /// The timer is disposed before the build is completed, and the builder's debug text is
        /// logged.
        /// </summary>
        public void Close()
        {
            string debug = string.Empty;
            if (_t != null)
            {
                _t.Dispose();
                _t = null;
            }
            if (_vb != null)
            {                
                _vb.StreamBuildComplete(out debug);
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Close", debug);
            }
        }

        /// <summary>
        /// Returns the index of the last I-VOP in the list, not the first, or -1 when there is
        /// none.
        /// </summary>
        private int _ContainsIFrame(List<byte[]> vop)
        {
            int retval = -1;
            ObjectPlaneParser opp = new ObjectPlaneParser();
            for (int i = 0; i < vop.Count; ++i)
            {
                bool is_iframe = (opp.GetVOPType(vop[i]) == ObjectPlaneParser.VOPType.I_VOP);
                if (is_iframe)
                {
                    retval = i;
                }
            }

            return retval;
        }
    }
}
