/*
 * Turns the blocking M4VSequenceParser into a queued, event-based decoder. StreamBuildVOPAdd only
 * enqueues a plane with a caller state object. A 1 ms timer takes one item per tick, decodes it
 * synchronously and raises M4VParseResult on the timer's thread. An Interlocked busy flag lets one
 * tick at a time use the parser, matching the parser's single shared result slot. Close stops the
 * timer, waits to claim that flag, then closes the parser.
 */
using System;
using System.Threading;
using System.Collections.Concurrent;

namespace ValriRen.NVR.FFMPEG.RawVideo
{
    /// <summary>
    /// Queued version - does not block and do not rely on thread safe instances.
    /// </summary>
    public class M4VSequenceParserQueued
    {
        public class M4VParseResultEventArgs : EventArgs
        {
            public FFMPEGResult Result { get; set; }

            public byte[] FrameData { get; set; }

            public object State { get; set; }

            public byte[] VOPData { get; set; }

            public int QueueCount { get; set; }

            public string ErrorMessage { get; set; }
        }

        private class IncomingData
        {
            public object State { get; set; }

            public byte[] Data { get; set; }

            public IncomingData() { }
            public IncomingData(byte[] data, object state)
            {
                Data = data;
                State = state;
            }
        }
        M4VSequenceParser _parser = new M4VSequenceParser();

        public string ErrorMessage { get; set; }

        Timer _t_incoming;

        /// <summary>
        /// 0 when idle, 1 while a tick or Close holds the parser. It is claimed only through
        /// CompareExchange and released by a plain write of 0.
        /// </summary>
        int _is_busy = 0;
        ConcurrentQueue<IncomingData> _incoming_queue = new ConcurrentQueue<IncomingData>();

        public event EventHandler<M4VParseResultEventArgs> M4VParseResult;

        public void Initialize(string ffmpeg_exe)
        {
            _parser.Initialize(ffmpeg_exe);
            // The first tick comes after 1 ms, then one every 1 ms; a tick that finds the flag
            // taken returns at once.
            _t_incoming = new Timer(_t_cb, null, 1, 1);

        }


        public void StreamBuildVOPAdd(byte[] data, object state)
        {
            IncomingData incoming = new IncomingData(data, state);

            _incoming_queue.Enqueue(incoming);


        }
        private void _t_cb(object state)
        {


            if (Interlocked.CompareExchange(ref this._is_busy, 1, 0) == 0)
            {
                IncomingData incoming = null;
                if (_incoming_queue.TryDequeue(out incoming))
                {
                    byte[] frame_data;
                    // Blocks for up to the parser's ParseTimeout.
                    var result = _parser.StreamBuildVOPAdd(incoming.Data, out frame_data);


                    var handler = M4VParseResult;
                    // With no subscriber the item is still decoded, but its result is dropped.
                    if (handler != null)
                    {
                        M4VParseResultEventArgs arg = new M4VParseResultEventArgs();
                        arg.FrameData = frame_data;
                        arg.Result = result;
                        arg.State = incoming.State;
                        arg.VOPData = incoming.Data;
                        // Items still waiting after this one was taken.
                        arg.QueueCount = _incoming_queue.Count;
                        arg.ErrorMessage = _parser.ErrorMessage;

                        // The handler runs while the flag is held, so a slow handler delays the
                        // next item and also Close.
                        handler(this, arg);

                    }

                }



                this._is_busy = 0;

            }
        }

        public void Close()
        {
            // Change(-1, -1) stops further ticks from being scheduled.
            _t_incoming.Change(-1, -1);

            // Waits for a tick that is already inside the parser to finish.
            while (Interlocked.CompareExchange(ref this._is_busy, 1, 0) != 0)
                Thread.Sleep(1);

            _parser.Close();

            this._is_busy = 0;
        }

    }
}
