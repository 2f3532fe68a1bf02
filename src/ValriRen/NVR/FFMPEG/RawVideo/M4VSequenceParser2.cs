/*
 * Decodes MPEG-4 planes into JPEG images through ffmpeg without blocking the caller. AddVOP only
 * writes a plane to ffmpeg's stdin. A reader thread cuts stdout into images at the JPEG start and
 * end markers and enqueues them, and GetImage takes the oldest queued image. The ConcurrentQueue
 * is the only state the caller and the reader share, and GetImage trims it so a slow consumer does
 * not fall ever further behind. Close sets a volatile stop flag and closes the pipes.
 */
using System;
using System.IO;
using System.Timers;
using System.Diagnostics;
using System.Threading;
using System.Collections.Concurrent;

namespace ValriRen.NVR.FFMPEG.RawVideo
{
    public class M4VSequenceParser2 : LoggingBase
    {

        /// <summary>
        /// Set by Close and checked by both reading loops; volatile so those threads see the
        /// change.
        /// </summary>
        volatile bool _stop_called = false;

        Process nprocess = new Process();

        StreamReader _error_stream;
        BinaryWriter _binary_writer;
        BinaryReader _binary_reader;

        /// <summary>
        /// Decoded images in arrival order, enqueued by the reader thread and drained by GetImage.
        /// </summary>
        ConcurrentQueue<byte[]> _data = new ConcurrentQueue<byte[]>();

        /// <summary>
        /// Number of images GetImage leaves in the queue after a normal call; older ones beyond it
        /// are dropped.
        /// </summary>
        int _max_images_to_queue = 30;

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

        public void Initialize(string ffmpeg_exe)
        {

            string CommandLine = string.Empty;
            bool result = true;
            _stop_called = false;
            // Same pipeline as M4VSequenceParser, but with -q:v 2 for the images written to
            // stdout.
            CommandLine = " -vcodec mpeg4 -i pipe: -vsync 2 -q:v 2 -f image2pipe -";



            FFMPEGResource resource = new FFMPEGResource();
            // A blank path extracts the bundled executable. On failure nothing starts and the
            // stream fields stay null.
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
                    _error_stream = nprocess.StandardError;
                    _binary_writer = new BinaryWriter(nprocess.StandardInput.BaseStream);
                    _binary_reader = new BinaryReader(nprocess.StandardOutput.BaseStream);

                    Thread _thread = new Thread(_ReadBinaryData);
                    _thread.Start(_binary_reader);

                    ThreadPool.QueueUserWorkItem(_ReadConsoleOutput, _error_stream);
                }
            }

        }

        /// <summary>
        /// Returns the oldest image, or an empty array if none is queued, and then drops the oldest
        /// entries until at most the limit remain. Example: with 40 queued, one is returned and 9
        /// are dropped, leaving 30. With clear_buffer, 37 are dropped, leaving 2.
        /// </summary>
        public byte[] GetImage(bool clear_buffer = false)
        {
            byte[] image;

            if (!_data.TryDequeue(out image))
            {
                image = new byte[0];
            }


            int remove_count = _max_images_to_queue;
            if (clear_buffer)
            {
                remove_count = 2;
            }

            while (_data.Count > remove_count)
            {
                byte[] dump;
                _data.TryDequeue(out dump);
            }

            return image;
        }

        /// <summary>
        /// Returns true once the write and flush succeed. Any exception gives false, including the
        /// null writer before Initialize. The decoded image appears later through GetImage.
        /// </summary>
        public bool AddVOP(byte[] data)
        {
            bool result = false;

            try
            {
                _binary_writer.Write(data);
                _binary_writer.Flush();

                result = true;

            }
            catch (Exception )
            {
            }

            return result;
        }

        public bool Close()
        {
            _stop_called = true;

            bool result = true;

            // A null writer means Initialize never started the process; only the error text is
            // set.
            if (_binary_writer != null)
            {
                //serves as EOF
                _binary_writer.Close();
                if (_binary_reader != null)
                {
                    // Closing stdout also releases the reader thread if it is blocked in Read.
                    _binary_reader.Close();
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
                // These flags persist across reads, so an image split between reads keeps
                // accumulating.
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

                    // Carried bytes, either a partial image or a trailing FF, are rescanned
                    // together with the new read.
                    incoming = memory_stream.ToArray();
                    memory_stream = new MemoryStream();

                    for (int i = 0; i < incoming.Length; i++)
                    {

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
                        else if (!found_start_marker && incoming[i] == 0xff)
                        {
                            // Keep a trailing 0xff so a start marker split across reads is still found.
                            memory_stream.WriteByte(incoming[i]);
                        }

                        if (found_start_marker)
                        {
                            memory_stream.WriteByte(incoming[i]);
                        }
                        else
                            if (found_end_marker)
                        {
                            memory_stream.WriteByte(incoming[i]);
                            memory_stream.WriteByte(incoming[i + 1]);

                            if (memory_stream.Length > 2)
                            {

                                // Each complete image longer than two bytes is queued. A lone end
                                // marker is skipped, and no signal is raised; GetImage polls.
                                _data.Enqueue(memory_stream.ToArray());


                            }

                            memory_stream = new MemoryStream();
                            // Skips the second end-marker byte, which was already written.
                            i++;
                            found_end_marker = false;
                        }
                    }


                } while (incoming.Length != 0 && !_stop_called);
            }
            catch (Exception )
            {
            }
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

                    // stderr is only echoed to debug output.
                    Debug.WriteLine(line);

                }
                while (!ErrorStream.EndOfStream && !_stop_called);

                ErrorStream.Close();
            }
            catch (Exception)
            {

            }
          
        }
    }
}
