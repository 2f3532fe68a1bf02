/*
 * Decodes raw MPEG-4 video object planes back into JPEG images through an ffmpeg child process.
 * Initialize starts ffmpeg reading planes from stdin and writing images to stdout. It also starts
 * a thread that cuts stdout into images at the JPEG start and end markers, and a pool work item
 * that drains stderr. StreamBuildVOPAdd writes one plane and blocks until the reader signals
 * through the shared FFMPEGAutoResetData or ParseTimeout elapses. All calls share one event and
 * one Data slot, so each call assumes it is the only one waiting. Close sets a volatile stop flag
 * read by both loops, closes the pipes and wakes any waiter.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Timers;
using System.Threading;

namespace ValriRen.NVR.FFMPEG.RawVideo
{
    public class M4VSequenceParser : LoggingBase
    {
       /// <summary>
       /// Set by Close. It is volatile so the reader loops on other threads see the change without
       /// a lock.
       /// </summary>
       volatile bool _stop_called = false;

        /// <summary>
        /// One Process object for the life of the instance; Initialize configures and starts it.
        /// </summary>
        Process nprocess = new Process();

        FFMPEGAutoResetData _auto_reset_data = new FFMPEGAutoResetData();

        /// <summary>
        /// Milliseconds StreamBuildVOPAdd waits for an image; 1000 by default.
        /// </summary>
        int _ParseTimeout = 1000;


        public string ErrorMessage { get; set; }
        public int ParseTimeout
        {
            get
            {
                int x = _ParseTimeout;
                return x;
            }
            set
            {
                _ParseTimeout = value;
            }
        }

        public M4VSequenceParser()
        {


        }
        public void Initialize(string ffmpeg_exe)
        {
            string CommandLine = string.Empty;
            bool result = true;
            _stop_called = false;

             // Forces mpeg4 decoding of stdin and sends an image pipe to stdout ("-");
             // _ReadBinaryData splits that output into images at the JPEG markers.
             CommandLine = " -vcodec mpeg4 -i pipe: -vsync 2 -q:v 0 -f image2pipe -";
            
            FFMPEGResource resource = new FFMPEGResource();
            // A blank path extracts the bundled executable. If extraction or Start fails,
            // Initialize returns without setting ErrorMessage.
            if (string.IsNullOrWhiteSpace(ffmpeg_exe))
            {
                result = resource.ExtractFFMPEG(out ffmpeg_exe);
            }

            if (result)
            {


                nprocess.StartInfo.FileName = ffmpeg_exe;
                nprocess.StartInfo.Arguments = CommandLine;
                nprocess.EnableRaisingEvents = false;
                nprocess.StartInfo.UseShellExecute = false;
                nprocess.StartInfo.CreateNoWindow = true;
                nprocess.StartInfo.RedirectStandardInput = true;
                nprocess.StartInfo.RedirectStandardOutput = true;
                nprocess.StartInfo.RedirectStandardError = true;
                result = nprocess.Start();


                if (result)
                {

                    // The shared data is replaced only after a successful start, and before the
                    // threads that use it begin.
                    _auto_reset_data = new FFMPEGAutoResetData();

                    StreamReader errStream = nprocess.StandardError;
                    BinaryWriter inStream = new BinaryWriter(nprocess.StandardInput.BaseStream);
                    BinaryReader outStream = new BinaryReader(nprocess.StandardOutput.BaseStream);

                    _auto_reset_data.BinaryInputStream = inStream;
                    _auto_reset_data.BinaryOutputStream = outStream;
                    _auto_reset_data.ErrorOutputStream = errStream;

                    Thread _thread = new Thread(_ReadBinaryData);
                    _thread.Start(outStream);

                    // stderr is drained on a pool thread so ffmpeg does not stall on a full error
                    // pipe.
                    ThreadPool.QueueUserWorkItem(_ReadConsoleOutput, errStream);

                }
            }

        }
 
        public FFMPEGResult StreamBuildVOPAdd(byte[] data, out byte[] frame_data) 
        {

            FFMPEGResult result = FFMPEGResult.Error;

            frame_data = new byte[0];

            try
            {


                // Clearing the signal and DataResult before the write means only an image finished
                // after this write, or a wake-up from Close or reader exit, ends the wait.
                _auto_reset_data.BinaryAutoReset.Reset();
                _auto_reset_data.DataResult = false;

                _auto_reset_data.BinaryInputStream.Write(data);
                _auto_reset_data.BinaryInputStream.Flush();


                bool ok = _auto_reset_data.BinaryAutoReset.WaitOne(_ParseTimeout);

                if (ok)
                    result = FFMPEGResult.Success;
                else
                    result = FFMPEGResult.Timeout;


            }
            catch (Exception ex)
            {

                // The exception text goes into DataString, which is copied to ErrorMessage below.
                _auto_reset_data.DataString = "StreamBuildVOPAdd, ERROR : " + ex.Message;

                result = FFMPEGResult.Error;
            }

            if (result == FFMPEGResult.Success)
            {

                // A wake-up with no stored image, as from reader exit, Close or an end marker with
                // nothing to publish, becomes Error. An empty stored image becomes NoFrameParsed.
                if (!_auto_reset_data.DataResult)
                    result = FFMPEGResult.Error;
                else
                if (_auto_reset_data.Data.Length == 0)
                    result = FFMPEGResult.NoFrameParsed;
               
            }

            if (result == FFMPEGResult.Success)
            {

                frame_data = _auto_reset_data.Data;
            }


            ErrorMessage = _auto_reset_data.DataString;
            
            return result;

        }

        public bool Close()
        {
            // The stop flag is set before the streams close, so both loops end at their next
            // check.
            _stop_called = true;

            bool result = true;

            if (_auto_reset_data.BinaryInputStream != null)
            {
                //serves as EOF
                _auto_reset_data.BinaryInputStream.Close();
                if (_auto_reset_data.BinaryOutputStream != null)
                {
                    // Closing stdout also releases a reader blocked in Read; the reader then exits
                    // through its catch or a zero count.
                    _auto_reset_data.BinaryOutputStream.Close();
                }
                try
                {
                    nprocess.Close();
                }
                catch (Exception )
                { 
                
                }
            }
            else
                ErrorMessage = "StreamBuildComplete, Input stream unassugned.";

            // Wakes a StreamBuildVOPAdd still waiting; that caller gets Error unless an image had
            // already been stored.
            _auto_reset_data.ErrorAutoReset.Set();
            _auto_reset_data.BinaryAutoReset.Set();

            return result;
        }
        /// <summary>
        /// Reading thread for incoming buffers of binary data.
        /// </summary>
        private void _ReadBinaryData(object state)
        {
            BinaryReader stream = state as BinaryReader;

            MemoryStream memory_stream = new MemoryStream();

            byte[] incoming = new byte[0];
            try
            {
                // These flags persist across reads: the start flag stays true while an image is
                // incomplete, so its bytes keep accumulating.
                bool found_start_marker = false;
                bool found_end_marker = false;


                do
                {
                    incoming = new byte[2000];
                    // Reads up to 2000 bytes; Resize trims the array to the count read, which is 0
                    // at end of stream.
                    int read_count = stream.Read(incoming, 0, incoming.Length);
                    Array.Resize(ref incoming, read_count);

                    memory_stream.Write(incoming, 0, incoming.Length);

                    // Bytes carried from the previous pass come first and are rescanned from their
                    // first byte. Example: a 3000-byte image arriving as 2000 and then 1000 bytes
                    // is carried as 2000 bytes, then rescanned as 3000 bytes, and its end marker
                    // is found in the second pass.
                    incoming = memory_stream.ToArray();
                    memory_stream = new MemoryStream();

                    for (int i = 0; i < incoming.Length; i++)
                    {

                        // A marker needs two bytes, so the last byte is never tested as a marker
                        // start here; it is tested on a later pass once carried.
                        if (incoming.Length > (i + 1))
                        {
                            if (incoming[i] == 0xff && incoming[i + 1] == 0xD8)
                            {
                                found_start_marker = true;
                                found_end_marker = false;

                            }
                            else 
                                if (incoming[i] == 0xff &
                                    incoming[i + 1] == 0xd9)
                            {
                                found_start_marker = false;
                                found_end_marker = true;
                                

                            }
                            
                        }
                        
                        // Inside an image each byte is copied, starting with the FF of the start
                        // marker.
                        if (found_start_marker)
                        {
                            memory_stream.WriteByte(incoming[i]);
                        }
                        else
                        if (found_end_marker)
                        {
                            // Both end-marker bytes are written, and the i++ below skips the
                            // second byte so it is not scanned again.
                            memory_stream.WriteByte(incoming[i]);
                            memory_stream.WriteByte(incoming[i + 1]);

                            // A length of 2 means an end marker was seen with no start before it;
                            // such a two-byte buffer is not published.
                            if (memory_stream.Length > 2)
                            {

                                _auto_reset_data.Data = memory_stream.ToArray();
                                _auto_reset_data.DataResult = true;
                                
                            }

                            memory_stream = new MemoryStream();
                            i++;
                            found_end_marker = false;
                            // The event is set on every end marker, even when nothing was
                            // published, so a waiter may wake with DataResult false and report
                            // Error.
                            _auto_reset_data.BinaryAutoReset.Set();
                        }
                    }


                    // A trailing FF outside a frame may begin a start marker split across reads.
                    if (!found_start_marker && read_count > 0 && incoming[incoming.Length - 1] == 0xff)
                        memory_stream.WriteByte(0xff);

                } while (incoming.Length != 0 && !_stop_called);
            }
            catch (Exception ex)
            {
                // The message reaches the caller's ErrorMessage on the next StreamBuildVOPAdd,
                // which copies DataString.
                _auto_reset_data.DataString = "ERROR,  _ReadBinaryData Exception, " + ex.Message;
                _auto_reset_data.ErrorAutoReset.Set();
            }

            // On exit the event is set, so a caller waiting in StreamBuildVOPAdd returns at once
            // instead of at its timeout.
            _auto_reset_data.BinaryAutoReset.Set();
        }
        /// <summary>
        /// Reading error callback.
        /// </summary>
        private void _ReadConsoleOutput(object state)
        {


            string Error = string.Empty;
            StreamReader ErrorStream = state as StreamReader;

            string line = string.Empty;

            try
            {
                do
                {
                    line = ErrorStream.ReadLine();

                    // stderr is only echoed to debug output; no values are parsed from it here.
                    Debug.WriteLine(line);

                }
                while (!ErrorStream.EndOfStream && !_stop_called);

                ErrorStream.Close();
            }
            catch (Exception ex)
            {
                _auto_reset_data.DataString = "ERROR, " + ex.Message;
            }

            // Signalled when stderr ends, Close is called, or reading fails.
            _auto_reset_data.ErrorAutoReset.Set();
           
        }
    }
}
