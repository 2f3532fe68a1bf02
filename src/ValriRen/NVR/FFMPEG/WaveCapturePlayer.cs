/*
 * Captures audio with ffmpeg and hands it out as raw 16-bit mono PCM, optionally playing it
 * locally. Start launches ffmpeg with caller-supplied input arguments plus fixed WAV output
 * options, then queues two pool work items. One reads stdout in chunks of SampleRate bytes, and
 * the other logs every stderr line. Each chunk goes into a small queue that GetNextSample drains
 * and, while local audio is on, into the nested WavePlayer, which feeds an NAudio WaveOut from a
 * timer. Stop halts playback, asks ffmpeg to quit with q, and kills the process if it does not
 * exit.
 */
using NAudio.Wave;
using ValriRen.NVR.Networking;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ValriRen.NVR.FFMPEG
{
    public class WaveCapturePlayer:LoggingBase
    {
        #region Public Properties
        public string ErrorMessage { get; set; }
        
        /// <summary>
        /// Used for the ffmpeg -ar option, for the player's format and for the read chunk size, so
        /// it must be set before Start.
        /// </summary>
        public int SampleRate { get; set; }

        public string ID { get; set; }
        /// <summary>
        /// Maximum number of chunks kept for GetNextSample; the default is 5.
        /// </summary>
        public int StreamSampleBufferSize { get; set; }

        /// <summary>
        /// Plays byte chunks through NAudio. AddSamples queues them, and a 100 ms timer moves at
        /// most one chunk per tick into a BufferedWaveProvider, starting WaveOut once data is
        /// present.
        /// </summary>
        public class WavePlayer
        {



            #region Private Fields

            private BufferedWaveProvider bufferedWaveProvider;

            #endregion

            #region Constructor
            public WavePlayer(int rate, int bits, int channels)
            {
                // Field initializers have already created the WaveOut and the queue, so this Stop
                // halts the idle device and clears the queue. The timer is still null here and is
                // skipped. The flags are then reset for playback.
                this.Stop();
                _stop = false;
                _playing = false;
                // SampleSize is a byte count: the free space below which the provider counts as
                // nearly full.
                SampleSize = rate;
                this.waveFormat = new WaveFormat(rate, bits, channels);
                bufferedWaveProvider = new BufferedWaveProvider(waveFormat);
                // At 8000 Hz, 16 bits, mono, 20 seconds is 20 × 16000 = 320000 bytes.
                bufferedWaveProvider.BufferDuration = TimeSpan.FromSeconds(20); // allow us to get well ahead of ourselves
                // as buffer is full will skip over anyway. 
                     _t = new System.Threading.Timer(_t_play, null, 100, 100);
            }
            #endregion

            #region public Methods
            public void Stop()
            {
                _stop = true;
                if (_t != null)
                {
                    // Change(-1, -1) disables the timer without disposing it.
                    _t.Change(-1, -1);
                }
                if (_waveout != null)
                {
                    _waveout.Stop();
                }
                lock (_sync)
                {
                    _buffer.Clear();
                }
            }

            public void AddSamples(byte[] array)
            {
                if (!_stop)
                {

                    lock (_sync)
                    {
                        _buffer.Enqueue(array);
                        // Once more than 500 chunks are waiting, the whole queue is dropped, not
                        // just the oldest chunk.
                        if (_buffer.Count > 500)
                        {
                            _buffer.Clear();
                        }
                    }
                }
            }
            #endregion
            #region "Private Methods"
            private bool IsBufferNearlyFull()
            {
                // Nearly full means less than SampleSize bytes of free space. With 320000 bytes of
                // capacity and SampleSize 8000, that is more than 312000 buffered bytes.
                bool result = (bufferedWaveProvider != null &&
                             bufferedWaveProvider.BufferLength - bufferedWaveProvider.BufferedBytes
                             < SampleSize);
                return result;
            }

            private void _t_play(object state)
            {
                // Only one callback runs at a time. A tick that arrives while the previous one is
                // still working skips entirely instead of waiting.
                if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
                {


                    if (!IsBufferNearlyFull())
                    {
                        // Checked without the lock as a quick test.
                        if (_buffer.Count > 0)
                        {
                            byte[] inside = new byte[0];
                            lock (_sync)
                            {


                                // Counted again under the lock: Stop may have cleared the queue
                                // since the check above.
                                if (_buffer.Count > 0)
                                    inside = _buffer.Dequeue();

                            }
                            // At most one chunk moves per tick. With 8000-byte chunks (half a
                            // second of audio at 8000 Hz) and 10 ticks a second, intake can outrun
                            // playback, and the nearly-full check holds it back.
                            bufferedWaveProvider.AddSamples(inside, 0, inside.Length);

                        }
                    }

                    // The output device is initialized once the first samples are buffered (they
                    // come only with local audio on). Later chunks play as they arrive.
                    if (!_playing && bufferedWaveProvider.BufferedBytes > 0)
                    {
                        _waveout.Init(bufferedWaveProvider);
                        _waveout.Play();
                        _playing = true;
                    }

                    _is_busy = 0;

                }

            }

            public int SampleSize { get; set; }
            private WaveFormat waveFormat = null;


            /// <summary>
            /// Created with the player. Init is called once, on the first tick that finds buffered
            /// data.
            /// </summary>
            private WaveOut _waveout = new WaveOut();
            private System.Threading.Timer _t;
            private int _is_busy = 0;
            private bool _playing = false;
            private Queue<byte[]> _buffer = new Queue<byte[]>();
            private  object  _sync = new object();
            private bool _stop = false;

            #endregion


        }
        #endregion
        





        #region Private Fields
        private WavePlayer _player = null;
        private Process _nprocess = null;
        private  object _sync = new object();

        private bool _local_audio = false;
        #endregion

        #region Private Methods

        #endregion

        /// <summary>
        /// Chunks waiting for GetNextSample. They are guarded by _sync because the reader thread
        /// and callers use the queue from different threads.
        /// </summary>
        private Queue<byte[]> _stream_samples = new Queue<byte[]>();
        /// <summary>
        /// Bits and channels must match the ffmpeg output options in Start: pcm_s16le is 16 bits
        /// and -ac 1 is one channel. GetWavePlayerSpecifications reports them together with
        /// SampleRate.
        /// </summary>
        private int _waveplayer_bits = 16;
        private int _waveplayer_channels = 1;
        #region Constructors
        public WaveCapturePlayer()
        {

            SampleRate = 8000;
            StreamSampleBufferSize = 5;
        }
       
        #endregion
        #region Public Methods

        /// <summary>
        /// Returns the oldest queued chunk, or an empty array when none is waiting, without
        /// blocking.
        /// </summary>
        public byte [] GetNextSample ()
        {
            byte[] result = new byte[0];
            lock (_sync)
            {
               if  ( _stream_samples.Count > 0)
                {
                    result = _stream_samples.Dequeue();
                }
            }

            return result;
        }

        public void TurnOnLocalAudio()
        {
            _local_audio = true;
        }

        public void TurnOffLocalAudio()
        {
            _local_audio = false;
        }

        public bool IsLocalAudioOn()
        {
            bool result = _local_audio;
            return result;
        }

        public WavePlayerSpecifications GetWavePlayerSpecifications()
        {
            WavePlayerSpecifications result = new WavePlayerSpecifications { SampleRate = this.SampleRate, Bits = this._waveplayer_bits, Channels = _waveplayer_channels };
            return result;
        }

        public bool Start(string input_args, string ffmpeg_exe = "")
        {
            _WriteToLog(LogActivityType.Information, "Input Args : " + input_args);
            bool result = true;
            // A new player, with its own timer, is created on every Start whether or not local
            // audio is on.
            _player = new WavePlayer(this.SampleRate, this._waveplayer_bits, this._waveplayer_channels);

            FFMPEGResource ff_res = new FFMPEGResource();
            // A caller-supplied executable path skips extraction.
            if ( string.IsNullOrWhiteSpace (ffmpeg_exe))
            {
                result = ff_res.ExtractFFMPEG(out ffmpeg_exe);

            }
            if (result)
            {
                try
                {
                    _nprocess = new Process();
                    _nprocess.StartInfo.FileName = (ffmpeg_exe);
                    // Fixed output: WAV container, one channel, SampleRate Hz, signed 16-bit
                    // little-endian PCM, no video, written to stdout (-). With SampleRate 8000 the
                    // appended text is -f wav -ac 1 -ar 8000 -acodec pcm_s16le -vn -.
                    _nprocess.StartInfo.Arguments = input_args + " -f wav -ac 1 -ar " + this.SampleRate.ToString() + " -acodec pcm_s16le -vn -";
                    _WriteToLog(LogActivityType.DebugData, "ffmpeg command : " + _nprocess.StartInfo.Arguments);
                    _nprocess.EnableRaisingEvents = false;
                    _nprocess.StartInfo.UseShellExecute = false;
                    _nprocess.StartInfo.CreateNoWindow = true;
                    // stdin is redirected so that Stop can send ffmpeg the q command.
                    _nprocess.StartInfo.RedirectStandardInput = true;
                    _nprocess.StartInfo.RedirectStandardOutput = true;
                    _nprocess.StartInfo.RedirectStandardError = true;

                    result = _nprocess.Start();


                    if (result)
                    {
                        StreamReader reader = _nprocess.StandardError;

                        BinaryReader binaryreader = new BinaryReader(_nprocess.StandardOutput.BaseStream);
                        BinaryWriter binarywriter = new BinaryWriter(_nprocess.StandardInput.BaseStream);

                        // Both readers run on pool threads and end when their stream ends.
                        ThreadPool.QueueUserWorkItem(_StreamBuildReadERROR, reader);
                        ThreadPool.QueueUserWorkItem(_ReadBinaryData, binaryreader);


                    }
                    else
                    {                        
                        ErrorMessage = "Failed to start ffmpeg.exe process";
                        _WriteToLog(LogActivityType.Error, ErrorMessage);
                    }

                }
                catch (Exception ex)
                {
                    result = false;
                    ErrorMessage = ex.Message;
                    _WriteToLog(LogActivityType.Error, ErrorMessage);
                }
            }
            else
            {
                
                ErrorMessage = "Failed to create ffmpeg.exe instance.";
                _WriteToLog(LogActivityType.Error, ErrorMessage);
            }
            return result;
        }

        public bool Stop()
        {
            this.TurnOffLocalAudio();
            _WriteToLog(LogActivityType.Information, "Stop() called");
            bool result = false;

            if (_player != null)
            {
                this._player.Stop();
            }


            _WriteToLog(LogActivityType.DebugData, "Stop() called, sending quit command q");
            // "q" asks ffmpeg to quit and finish its output. After 50 ms, up to five more attempts
            // are made 500 ms apart, about 2.55 s in all. When all five retries are used, the
            // process is killed. A write that finds ffmpeg's input already closed (it has quit) is
            // ignored.
            try { _nprocess.StandardInput.WriteLine("q\n"); } catch (IOException) { }
            int tryNumber = 0;
            Thread.Sleep(50);
            while (!_nprocess.HasExited && tryNumber < 5)
            {
                tryNumber++;
                try { _nprocess.StandardInput.WriteLine("q\n"); } catch (IOException) { }
                Thread.Sleep(500);
            }
            if ( tryNumber >= 5)
            {
                _nprocess.Kill();
                _WriteToLog(LogActivityType.DebugData, "Stop() called, quit command failed, terminating process");
            }
            _nprocess.Close();
            return result;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Reads stdout in chunks of SampleRate bytes, which is half a second of 16-bit mono audio.
        /// ReadBytes returns a shorter array at end of stream, and an empty one ends the loop.
        /// Because the output format is WAV, the first chunk begins with the WAV header bytes,
        /// which are passed on like samples.
        /// </summary>
        private void _ReadBinaryData(object state)
        {
            BinaryReader reader = (BinaryReader)state;
            byte[] buffer = new byte[0];
            int samplesize = this.SampleRate;
            try
            {
                do
                {
                    buffer = reader.ReadBytes(samplesize);
                    if (_local_audio)
                    {
                        if (buffer.Length > 0)
                        {
                            _player.AddSamples(buffer);
                        }

                    }
                    // Stream Build 
                    if (buffer.Length > 0)
                    {
                        //Lock required due to ad-hoc queries 
                        lock (_sync)
                        {
                            // Once StreamSampleBufferSize chunks are waiting, the queue is emptied
                            // before the new chunk goes in. A slow consumer therefore loses all
                            // waiting chunks at once, and at most that many chunks are held.
                            if ( _stream_samples.Count >= StreamSampleBufferSize)
                            {
                                _stream_samples.Clear(); // should be able to keep up
                                
                            }

                            _stream_samples.Enqueue(buffer);
                        }
                    }


                


                } while (buffer.Length > 0);

            }
            catch (Exception ex)
            {
                _WriteToLog(LogActivityType.Error, "_ReadBinaryData", ex.Message);
            }

            // Closing the BinaryReader also closes ffmpeg's stdout stream beneath it.
            reader.Close();
        }
       
        /// <summary>
        /// Logs every stderr line with no line cap and ends when ffmpeg closes stderr.
        /// </summary>
        private void _StreamBuildReadERROR(object state)
        {
            string ErrorBucket = string.Empty;
            StreamReader reader = (StreamReader)state;
            string outputdataline;
            do
            {
                outputdataline = reader.ReadLine();
                _WriteToLog( LogActivityType.DebugData, "_StreamBuildReadERROR" , outputdataline);
            } while (!reader.EndOfStream);


        }

        #endregion
    }
}
