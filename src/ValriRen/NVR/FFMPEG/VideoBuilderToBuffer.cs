/*
 * Encodes a stream of JPEG frames through a long-running ffmpeg process and hands the encoded
 * output back in pieces. A caller starts with BeginStreamBuild, writes each JPEG to ffmpeg's
 * standard input with StreamBuildImagesAdd, and drains encoded units with GetQueue and the latest
 * GOP header with GetGOPHeader. StreamBuildComplete ends the build. Two worker threads do the
 * reading: one splits standard output into units with ObjectPlaneParser and stores them under
 * _sync. The other collects standard error and signals an AutoResetEvent when ffmpeg closes it.
 * StreamBuildComplete waits on that event and reports success when ffmpeg's last reported frame
 * number equals the number of frames written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Drawing;

namespace ValriRen.NVR.FFMPEG
{
    using ValriRen.NVR.FFMPEG.RawVideo;




    public class VideoBuilderToBuffer
    {
        /// <summary>
        /// Only Width reaches the MPEG4 scaling argument; Height is checked against the 8000 limit
        /// and used in the H264 size string.
        /// </summary>
        public Size OutputSize { get; set; }
        public int FrameRate { get; set; }

        public string ErrorMessage { get; set; }
        public string OutputLog { get; set; }
        public int BitRate { get; set; }
        public int QualityMinimum { get; set; }
        public int QualityMaximum { get; set; }
        /// <summary>
        /// Selects between the two ffmpeg argument sets built in _BeginStreamBuild.
        /// </summary>
        public enum VideoBuilderCodec { MPEG4 = 0 , H264 = 1}
        public VideoBuilderCodec Codec { get; set; }

        /// <summary>
        /// Set to the argument string once a build's arguments are assembled.
        /// </summary>
        public string FFMPEGCommandLine { get; set; }
        /// <summary>
        /// When left empty, _BeginStreamBuild extracts the embedded executable and stores its path
        /// in the backing field, so later builds on this instance reuse it.
        /// </summary>
        public string FFMPEGEXEPath
        {
            get 
            {
                string result = _ffmpeg_exe_path;
                return result;
      
            }
            set
            {
                _ffmpeg_exe_path = value;
            }
        }
        /// <summary>
        /// Passed as -g in the MPEG4 branch, the number of frames between key frames.
        /// </summary>
        public Int32 GOPlength {get; set;}

        /// <summary>
        /// IsBuilding returns this flag.
        /// </summary>
        private bool _this_instance_busy = false;
        private String _request_id = string.Empty;
        /// <summary>
        /// Set by the standard error thread when that stream ends; StreamBuildComplete waits on it.
        /// </summary>
        private AutoResetEvent _auto_reset_error;
        
        /// <summary>
        /// The most recent GOP header unit from the parser, replaced each time a new one arrives;
        /// read and written under _sync.
        /// </summary>
        private byte[] _gop_header = new byte[0];
        private System.IO.BinaryWriter _bw;
        /// <summary>
        /// Encoded units in arrival order, filled by the output thread and drained by GetQueue,
        /// both under _sync.
        /// </summary>
        private Queue<byte[]> _queue = new Queue<byte[]>();
        private object _sync = new object();

        private Process _nprocess01 = null;
        /// <summary>
        /// Filled by the standard error thread before it sets _auto_reset_error, and read by
        /// StreamBuildComplete after the wait.
        /// </summary>
        private string _auto_reset_data_string = null;
        /// <summary>
        /// Frames written so far in this build, compared with ffmpeg's reported frame number.
        /// </summary>
        private int _auto_reset_data_framecount = 0;
        private bool _auto_reset_data_result = false;
        private string _ffmpeg_exe_path = string.Empty;

        public VideoBuilderToBuffer()
            : base()
        {
            this.FFMPEGCommandLine = string.Empty;
            // Defaults: 320x240 at 10 fps, BitRate 0 (fixed quality), quantizer bounds 16 and 31,
            // MPEG4 and a 15-frame GOP.
            this.OutputSize = new Size(320, 240);
            this.FrameRate = 10;
            this.BitRate = 0;
            this.QualityMaximum = 16;
            this.QualityMinimum = 31;
            this.Codec = VideoBuilderCodec.MPEG4;
            this.GOPlength = 15;
 
        }

        /// <summary>
        /// Starts an ffmpeg process. Raw mjpeg bytes from individual jpg frames
        /// are written to its input and the encoded output is collected in a queue.
        /// </summary>
        /// <param name="requstid"></param>
        /// <returns></returns>
        public bool BeginStreamBuild( out string requstid )
        {
            requstid = string.Empty;
            this.ErrorMessage = string.Empty;
            this.OutputLog = string.Empty;

            bool result = false;
            // The flag is set before validation and cleared on validation or start failure or by
            // StreamBuildComplete.
            if (this._this_instance_busy == false)
            {
                this._this_instance_busy = true;

                result = this._ValidateForStream();

                if (result)
                {
                    this._request_id = System.Guid.NewGuid().ToString().Substring(0, 8);
                    requstid = _request_id;

                    result = this._BeginStreamBuild();
                    if (!result)
                    {
                        this._this_instance_busy = false;
                    }
                }
                else
                {
                    this._this_instance_busy = false;

                    this.ErrorMessage +=" Videbuilder, Validation failed." ;
                }
            }
            else
                this.ErrorMessage = "Cannot process request, this instance is busy. Create a seperate instance for each request";

            return result;
        }
        private bool _ValidateForStream()
        {
            bool result = false;
          

            // Accepted ranges: width and height below 8000, frame rate 1 to 29, both quality
            // values 1 to 31 and bit rate 0 to 100000. Quality and bit rate are only checked once
            // size and frame rate pass, so only the first failure is reported.
            if (this.OutputSize.Width < 8000 && this.OutputSize.Height < 8000)
            {

                if (this.FrameRate > 0 && this.FrameRate < 30)
                {
                    result = true;
                    this.ErrorMessage = string.Empty;
                }
                else
                {
                    this.ErrorMessage = "Invalid frame rate , " + this.FrameRate.ToString();
                }
            }
            else
            {
                this.ErrorMessage = "Invalid output size, " + this.OutputSize.ToString();
            }

            if (result)
            {
                if (this.QualityMinimum < 1 || this.QualityMinimum > 31 || this.QualityMaximum < 1 || this.QualityMaximum > 31)
                {
                    result = false;
                    this.ErrorMessage = "Invalid Min or Max Quality setting";
                }
                else if (this.BitRate < 0 || this.BitRate > 100000)
                {
                    result = false;
                    this.ErrorMessage = "Invalid BitRate setting";
                }
            }

            return result;
        }
       

        private bool _BeginStreamBuild()
        {
            bool result = false;

            // A path set through FFMPEGEXEPath or by an earlier extraction is used without
            // checking that the file exists.
            result = !string.IsNullOrEmpty(this._ffmpeg_exe_path);

            if (result == false)
            {
                FFMPEGResource res = new FFMPEGResource();
                result = res.ExtractFFMPEG(out this._ffmpeg_exe_path);
            }

            if (result)
            {

                try
                {

                    // A fresh event per build keeps a signal left over from an earlier build from
                    // being seen.
                    _auto_reset_error = new AutoResetEvent(false);

                    _nprocess01 = new Process();

                    _nprocess01.StartInfo.FileName = this._ffmpeg_exe_path;

                    if (this.Codec == VideoBuilderCodec.H264)
                    {
                        // The H264 branch names its output test.mp4 in the working directory
                        // instead of standard output, and passes no bit rate, quality or GOP
                        // settings; the output reader thread is still started.
                        _nprocess01.StartInfo.Arguments = " -r " + this.FrameRate.ToString()  +
                                                            " -vcodec mjpeg" +
                                                            " -i pipe:" +
                                                            " -an" +
                                                            " -vcodec libx264"               +
                                                            (this.OutputSize.Width > 0 ? " -s " + this.OutputSize.Width.ToString() + "x" + this.OutputSize.Height.ToString() : string.Empty) +
                                                            " test.mp4";
                    }
                    else
                    {
                        // BitRate 0 means fixed quality: both quantizer bounds are set to 2, the
                        // properties keep that value afterwards, and -b:v is left out. With
                        // BitRate 500, " -b:v 500k" is added and the configured bounds are used.
                        bool manual_quality_test = this.BitRate < 1;
                        if (manual_quality_test)
                        {
                            this.QualityMinimum = 2;
                            this.QualityMaximum = 2;
                        }

                        // JPEG images come in on standard input and a raw MPEG-4 stream goes out
                        // on standard output. -qmin takes QualityMaximum and -qmax takes
                        // QualityMinimum, so the defaults give -qmin 16 -qmax 31.
                        _nprocess01.StartInfo.Arguments = " -r " + this.FrameRate.ToString() +
                                                            " -f image2pipe" +
                                                            " -vcodec mjpeg" +
                                                            " -i pipe:" +
                                                            " -an" +
                                                            " -f rawvideo" +
                                                            " -vcodec mpeg4" +
                                                            (manual_quality_test ? string.Empty : " -b:v " + this.BitRate.ToString() + "k") +
                                                            " -qmin " + this.QualityMaximum.ToString() +
                                                            " -qmax " + this.QualityMinimum.ToString() +

                                                            " -g " + this.GOPlength.ToString() +

                                                            (this.OutputSize.Width > 0 ? " -vf scale=" + this.OutputSize.Width.ToString() + ":-1" : string.Empty) +
                                                            " -";
                    }


                    this.FFMPEGCommandLine = _nprocess01.StartInfo.Arguments;

                    _nprocess01.EnableRaisingEvents = false;

                    _nprocess01.StartInfo.UseShellExecute = false;
                    _nprocess01.StartInfo.CreateNoWindow = true;
                    _nprocess01.StartInfo.RedirectStandardInput = true;
                    _nprocess01.StartInfo.RedirectStandardOutput = true;
                    _nprocess01.StartInfo.RedirectStandardError = true;

                    result = _nprocess01.Start();

                    if (result)
                    {
                        System.IO.StreamReader erroroutput = _nprocess01.StandardError;
                        System.IO.BinaryReader outputstream = new BinaryReader(_nprocess01.StandardOutput.BaseStream);

                        _bw = new System.IO.BinaryWriter(_nprocess01.StandardInput.BaseStream);
                        // Standard output and standard error each get their own thread so neither
                        // pipe fills and stalls ffmpeg while the caller keeps writing frames.
                        Thread errors = new Thread(new ParameterizedThreadStart(_StreamBuildReadERROR));
                        errors.Start(erroroutput);

                        Thread output = new Thread(new ParameterizedThreadStart(_ReadBinaryData));
                        output.Start(outputstream);

                        // The counter restarts after a successful start, so it only counts frames
                        // written to this process.
                        this._auto_reset_data_framecount = 0;
                    }
                    else
                    {
                        this.ErrorMessage = "Failed to start ffmpeg.exe process";
                    }
                }
                catch (Exception ex)
                {
                    this.ErrorMessage = ex.Message;
                    result = false;
                    // If the exception came after Start, stop ffmpeg rather than leave it running.
                    try
                    {
                        // Kill can throw, for example when the process never started; that is
                        // ignored.
                        _nprocess01.Kill();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                this.ErrorMessage = "Failed to create ffmpeg.exe instance.";
            }


            return result;
        }

        public bool StreamBuildImagesAdd(byte[] image_data, out int frame_count)
        {
            bool result = false;
            
            try
            {
                // Each call writes one complete JPEG and flushes it so ffmpeg receives it at once.
                // Before a build starts, _bw is null and the resulting exception only sets
                // ErrorMessage.
                _bw.Write(image_data);
                _bw.Flush();

                result = true;

                // The count rises only after a successful write; this total is what
                // _StreamBuildReadERROR compares with ffmpeg's frame number.
                this._auto_reset_data_framecount++;
            }
            catch (Exception ex)
            {
                result = false;
                this.ErrorMessage = "StreamBuildImagesAdd, error : " + ex.Message;
            }
            frame_count = _auto_reset_data_framecount;

            return result;
        }

        public bool StreamBuildComplete(out string message)
        {
            bool result = false;

            message = string.Empty;

            if ( this._bw != null)
            {
                // Closing the writer closes ffmpeg's standard input and ends its input. ffmpeg
                // then finishes and closes standard error, and the error thread sets the event.
                this._bw.Close();

                // Process.Close releases this object's handle to the process; it does not stop
                // ffmpeg.
                this._nprocess01.Close();

                //wait for the event to signal completion
                result = this._auto_reset_error.WaitOne(10000);
                // On a 10-second timeout, the frame check result and the error text are not read.
                if (!result)
                {
                    message = "StreamBuildComplete, Timeout";
                }
                else
                {
                    result = this._auto_reset_data_result;
                    message = this._auto_reset_data_string;
                }

                // The busy flag clears after a timeout as well, so the instance can start another
                // build.
                this._this_instance_busy = false;
            }
            else
                message = "StreamBuildComplete, Binary Writer Null";

            return result;
        }
        public bool IsBuilding()
        {
            bool result = this._this_instance_busy;

            return result;
        }
        /// <summary>
        /// Reads the encoder output in chunks of up to 2000 bytes. Bytes ReadM4VData leaves
        /// unparsed come back in vop_raw_overflow and are placed ahead of the next chunk, so a unit
        /// split across reads is finished on a later pass. The loop ends when a read returns 0 bytes.
        /// </summary>
        private void _ReadBinaryData(Object state)
        {
            // state is the BinaryReader over standard output passed in by _BeginStreamBuild.
            System.IO.BinaryReader _s = (System.IO.BinaryReader)state;
            MemoryStream accumulate_stream = new MemoryStream();


            byte[] data = new byte[0];
            ObjectPlaneParser vop_parser = new ObjectPlaneParser();

            byte[] vop_raw_overflow =  new byte[0];

            try
            {
                do
                {

                    if (vop_raw_overflow.Length > 0)
                    {
                        accumulate_stream.Write( vop_raw_overflow , 0, vop_raw_overflow.Length);
                    }


                    data = new byte[2000]; //read chunks to get around hanging
                    int read_count = _s.Read(data, 0, data.Length);
                    // Read returns 0 at end of stream, which shrinks data to empty and ends the
                    // loop after this pass.
                    Array.Resize(ref data, read_count);

                    accumulate_stream.Write(data, 0, data.Length);

                    // A new sequence list each pass keeps VOPSequence[x] aligned with
                    // vop_data_list[x].
                    vop_parser.VOPSequence = new List<ObjectPlaneParser.VOPType>();
           
                    List<byte[]> vop_data_list = vop_parser.ReadM4VData(accumulate_stream, out vop_raw_overflow);

                    if (vop_parser.VOPSequence .Count > 0)
                    {
                        for (int x = 0; x < vop_data_list.Count; x++)
                        {
                            // A type-0 unit whose length equals GOPHeaderLength replaces the
                            // stored GOP header instead of being queued; every other unit is
                            // queued in order.
                            if ((int)vop_parser.VOPSequence[x] == 0 && vop_data_list[x].Length == vop_parser.GOPHeaderLength())
                            {
                                lock (this._sync)
                                {
                                    this._gop_header = vop_data_list[x];
                                }
                            }
                            else
                            {
                                lock (this._sync)
                                {
                                    this._queue.Enqueue(vop_data_list[x]);
                                }
                            }

                        }
                    }

                    // Parsed bytes are dropped here; only vop_raw_overflow is carried into the
                    // next pass at the top of the loop.
                    accumulate_stream = new MemoryStream();
                } while (data.Length != 0);

            }
            catch (Exception)
            {
            }

            // Reached both after the last read and after an exception in the loop.
            _s.Close();
        }

        private void _StreamBuildReadERROR(Object state)
        {
            string err01 = string.Empty;
            int x = 0;
            System.IO.StreamReader sr = (System.IO.StreamReader)state;

            do
            {
                string line = sr.ReadLine();

                // x follows ffmpeg's frame count, compared with the frames piped below.
                int frame_number = 0;
                if (Utility.ParseFrameNumber(line, out frame_number))
                    x = frame_number;

                err01 += line + System.Environment.NewLine;

                // Once the text passes 2000 characters it is cleared, so the final message holds
                // only the lines since the last reset.
                if (err01.Length > 2000)
                    err01 = string.Empty;
            }
            while (sr.EndOfStream != true);
            
            _auto_reset_data_string = err01;
            
            // Example: 150 images written and a last parsed frame number of 150 give true; a last
            // frame of 149 gives false.
            if (x == this._auto_reset_data_framecount)
            {
                _auto_reset_data_result = true;
            }
            else
            {
                _auto_reset_data_result = false;
            }

            // Set only after the result fields are written, so StreamBuildComplete reads finished
            // values.
            _auto_reset_error.Set();
        }

        public List<byte[]> GetQueue()
        {
            List<byte[]> result = new List<byte[]>();

            lock (this._sync)
            {
                // Drains every queued unit at once, so each call returns only units added since
                // the previous call, or an empty list.
                while (_queue.Count > 0)
                {
                    byte[] q = _queue.Dequeue();
                    result.Add(q);
                }
            }

            return result;
        }

        public byte[] GetGOPHeader()
        {
            byte[] result = new byte[0];

            lock (this._sync)
            {
                // Returns the stored array itself, which is empty until the first GOP header
                // arrives.
                result = this._gop_header;
            }

            return result;
        }

    }
}
