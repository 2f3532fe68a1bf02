/*
 * Extracts one still image from an in-memory MPEG-4 elementary stream held as a list of planes,
 * where entry 0 is the stream header and entry n+1 is frame n. MemoryBufferedGetFrame picks the
 * planes needed to decode the requested frame, pipes them into an ffmpeg child process, and
 * collects its stdout and stderr on two worker threads. Those threads share one AutoResetData with
 * the caller. Each stores its result there and signals its own event, and the caller waits on both
 * events before it reads Data and DataResult.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.IO;

namespace ValriRen.NVR.FFMPEG.RawVideo
{
    /// <summary>
    /// This class will take the saved motino file and put it togther in a format acceptable for 
    /// the FFMPEG video encoder.
    /// </summary>
    public class M4VParser
    {
        #region get image

        /// <summary>
        /// Returns true only when ffmpeg's stderr ends on the expected frame count and its stdout
        /// gave a non-empty image. The image is left in ardata.Data and failure text in
        /// ardata.DataString. display_frame is zero-based and needs display_frame + 2 entries in
        /// the list, because the header sits at index 0.
        /// </summary>
        public bool MemoryBufferedGetFrame(List<byte[]> vop, int display_frame, AutoResetData ardata)
        {
            bool retval = false;
            // The stderr reader compares the last frame number ffmpeg reports against this value,
            // and one output frame is requested below.
            ardata.FrameCount = 1;
            string debug = string.Empty;
            bool selected_frame_found = (display_frame + 2 <= vop.Count);

            if (selected_frame_found)
            {
                // Number of decoded frames ffmpeg must skip before the wanted one; it stays 0 when
                // the selected plane is itself an I-VOP and is sent alone after the header.
                int timecode = 0;
                ObjectPlaneParser opp = new ObjectPlaneParser();

                // these are the vops needed to get the selected frame
                List<byte[]> vop_to_use = new List<byte[]>();

                // grab the header of the GOP 
                vop_to_use.Add(vop[0]);

                // grab the selected frame ( even if it is not a I-VOP )
                bool selected_frame_istype_iframe = (opp.GetVOPType(vop[display_frame + 1]) == ObjectPlaneParser.VOPType.I_VOP);
                if (selected_frame_istype_iframe)
                {
                    vop_to_use.Add(vop[display_frame + 1]);
                }
                else
                {
                    // GetNearestIVOPIndex searches the type list built here, so this call has to
                    // come first.
                    opp.GetVOPSequence(vop);
                    /// get the closest previous I-VOP
                    int i_vop = opp.GetNearestIVOPIndex(display_frame, out timecode);

                    bool i_frame_found = (i_vop > -1);

                    if (i_frame_found)
                    {
                        // Example: display_frame 5 with the nearest I-VOP at index 3 sends the
                        // header plus planes 3, 4, 5 and 6, and timecode is 6 - 3 = 3.
                        for (int i = i_vop; i < display_frame + 2; ++i)
                        {
                            vop_to_use.Add(vop[i]);
                        }
                    }
                }


                #region run ffmpeg encoder
                Process p = new Process();

                // ffmpeg reads the planes as raw m4v from stdin and writes one image2 frame to
                // stdout after the trim filter skips timecode frames. In the example above it
                // decodes from the I-VOP and keeps the fourth frame, which is plane 6.
                p.StartInfo.FileName = (string.IsNullOrEmpty(ardata.FFMPEGFileName)) ? "ffmpeg.exe" : ardata.FFMPEGFileName;
                // timecode counts planes after the I-VOP, so the frame is picked by number.
                p.StartInfo.Arguments = " -f m4v -vcodec mpeg4 -i pipe: -vf trim=start_frame=" + timecode.ToString() + " -vframes 1 -f image2 -";
                p.EnableRaisingEvents = false;
                // UseShellExecute must be false for .NET to redirect the streams, and all three
                // are redirected so planes go in and the image and log come back without touching
                // disk.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;

                // Only the time taken by Process.Start is measured, and it is written to debug
                // output in ticks.
                DateTime starttime = DateTime.UtcNow;
                retval = p.Start();
                TimeSpan elapsed = new TimeSpan();
                DateTime endtime = DateTime.UtcNow;
                elapsed = endtime - starttime;
                debug = elapsed.Ticks.ToString();
                Debug.WriteLine("Extract Frame Speed : " + debug);
                if (retval)
                {      
                    StreamReader err = p.StandardError;
                    BinaryWriter write = new BinaryWriter(p.StandardInput.BaseStream);

                    BinaryReader br_read = new BinaryReader(p.StandardOutput.BaseStream);
                    ardata.BinaryOutputStream = br_read;
                    ardata.ErrorOutputStream = err;

                    // stdout and stderr are drained on their own threads while this thread writes
                    // planes, so ffmpeg is not left blocked on a full output pipe while its input
                    // is still being fed.
                    Thread readbr = new Thread(readBR_Data_Threaded);
                    readbr.Start(ardata);

                    Thread readerr = new Thread(readERROR_Threaded);
                    readerr.Start(ardata);

                    // transfer data to file
                    for (int i = 0; i < vop_to_use.Count; ++i)
                    {
                        try
                        {
                            write.Write(vop_to_use[i]);
                        }
                        catch (Exception)
                        {
                            // A failed write stops sending further planes; stdin is still closed
                            // and the readers are still awaited below.
                            retval = false;
                            break;
                        }
                    }

                    write.Flush();
                    // Closing stdin gives ffmpeg end of input, which lets it finish and close its
                    // outputs so both reader threads reach end of stream.
                    write.Close();
                    p.Close();

                    // Each wait gives its reader up to 10 seconds; the value returned to the
                    // caller comes from DataResult and Data as the readers left them.
                    retval = ardata.BinaryAutoReset.WaitOne(10000);
                    retval = ardata.ErrorAutoReset.WaitOne(10000);

                    readbr = null;
                    readerr = null;

                    retval = ardata.DataResult;
                    if (retval)
                    {
                        // there was some data result
                        retval = (ardata.Data.Length != 0);
                    }
                }
                else
                {
                    ardata.DataString = "FFMPEG Failed to start.";
                }
                #endregion run ffmpeg encoder
            }
            else
            {
                ardata.DataString = "Selected frame not found, " + display_frame.ToString();
            }


            return retval;
        }

        /// <summary>
        /// Shared state between MemoryBufferedGetFrame and its two reader threads: the streams each
        /// reads, the event each sets when done, and the results they store.
        /// </summary>
        public class AutoResetData
        {
            public string DataString { get; set; }
            public bool DataResult { get; set; }
            public byte[] Data { get; set; }
            public AutoResetEvent BinaryAutoReset { get; set; }
            public AutoResetEvent ErrorAutoReset { get; set; }
            /// <summary>
            /// Frame number the stderr reader must see last for DataResult to become true.
            /// </summary>
            public int FrameCount { get; set; }

            public BinaryReader BinaryOutputStream { get; set; }
            public StreamReader ErrorOutputStream { get; set; }

            public string FFMPEGFileName { get; set; }

            public AutoResetData()
            {
                _AutoResetData(string.Empty);
            }

            /// <summary>
            /// Both events start unsignalled, so the caller's waits block until each reader calls
            /// Set. An empty FFMPEGFileName makes MemoryBufferedGetFrame launch ffmpeg.exe.
            /// </summary>
            private void _AutoResetData(string ffmpeg_filename)
            {
                FFMPEGFileName = ffmpeg_filename;

                DataString = string.Empty;
                DataResult = false;
                Data = new byte[0];
                BinaryAutoReset = new AutoResetEvent(false);
                ErrorAutoReset = new AutoResetEvent(false);
                FrameCount = 1;
            }
        }

        /// <summary>
        /// Reads ffmpeg's stdout in 8000-byte chunks until ReadBytes returns an empty array at end
        /// of stream; an exception stops reading but keeps what came before. Data is replaced only
        /// when at least one byte arrived, and the event is set in every case so the caller's wait
        /// ends.
        /// </summary>
        private void readBR_Data_Threaded(object state)
        {            
            AutoResetData dta = (AutoResetData)state;
            BinaryReader br = dta.BinaryOutputStream;
            MemoryStream ms = new MemoryStream();
           
            byte[] bufr = new byte[0];
            try
            {
                
                bool cont;
                do
                {
                    bufr = br.ReadBytes(8000);
                    ms.Write(bufr, 0, bufr.Length);
                    cont = (bufr.Length != 0);
                }
                while (cont);
            }
            catch ( Exception ex )
            {
                Debug.WriteLine("FFMPEG Erro : " + ex.Message );
            }

            br.Close();

            bool data_exists = (ms.Length > 0);
            if (data_exists)
            {
                dta.Data = ms.ToArray();
            }

            dta.BinaryAutoReset.Set();
        }

        /// <summary>
        /// Reads ffmpeg's stderr line by line to end of stream, keeping the last frame number
        /// Utility.ParseFrameNumber finds in a line.
        /// </summary>
        private void readERROR_Threaded(object state)
        {
            string err = string.Empty;
            int frame_number_result = 0;

            AutoResetData dta = (AutoResetData)state;
            StreamReader strerr = dta.ErrorOutputStream;

            string line;
            int result;
            bool found;
            bool len;
            bool cont;
            do
            {
                line = strerr.ReadLine();
                err += line + Environment.NewLine;

                result = 0;
                found = Utility.ParseFrameNumber(line, out result);

                if (found)
                {
                    frame_number_result = result;
                    // The text buffer restarts after each frame line and again whenever it passes
                    // 200 characters, so DataString ends up holding only a short tail of the log.
                    err = string.Empty;
                }

                len = (err.Length > 200);

                if (len)
                {
                    err = string.Empty;
                }

                cont = !strerr.EndOfStream;
            }
            while (cont);

            dta.DataString = err;

            // With no frame line parsed the number stays 0, which never equals a FrameCount of 1,
            // so DataResult is false.
            bool frame_match = (frame_number_result == dta.FrameCount);

            if (frame_match)
            {
                dta.DataResult = true;
            }
            else
            {
                dta.DataResult = false;
            }

            dta.ErrorAutoReset.Set();
        }

        #endregion get image
    }

    
}
