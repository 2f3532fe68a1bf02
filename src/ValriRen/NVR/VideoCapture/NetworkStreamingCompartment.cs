/*
 * Holds the most recent frame from the capture pipeline so network clients can poll for it.
 * ProcessImage stores each captured frame's bytes and bumps a packet id, or substitutes a
 * generated video-loss picture, then signals a reset event. Callers poll IsReady to learn that a
 * new frame arrived. They then call GetNextImage with the packet id they last saw and get the
 * frame only when that id is out of date, optionally resized to an explicit size or to a size
 * looked up from a resolution code.
 */
using System;
using System.Drawing;
using System.Threading;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities;
using LoggingBase = ValriRen.NVR.LoggingBase;

namespace ValriRen.NVR.VideoCapture
{
    public class NetworkStreamingCompartment : ImageProcessingCompartmentBase
    {
        public bool Streaming { get; set; }

        private byte[] _last_image = new byte[0];

        /// <summary>
        /// Marks that _last_image already holds the generated video-loss picture, so a run of
        /// video-loss frames builds that picture only once.
        /// </summary>
        private bool _last_image_videoloss = false;

        /// <summary>
        /// Incremented only for captured frames; clients compare it against the id they last
        /// received.
        /// </summary>
        private int _last_packet_id = 0;

        private object _sync = new object();

        private object _sync_display = new object();

        /// <summary>
        /// Created signaled, so the first IsReady call returns true even before any frame has
        /// arrived.
        /// </summary>
        private ManualResetEvent _manual_reset = null;

        private Size _remotedisplay_size = new Size( 320, 240 );

        public NetworkStreamingCompartment()
        {
            this.Streaming = false;

            this._manual_reset = new ManualResetEvent( true );
        }

        public void SetRemoteDisplaySize( Size size )
        {
            lock ( _sync_display )
            {
                // A non-positive width leaves the previous size in place; the height is not
                // checked.
                if ( size.Width > 0 )
                {
                    this._remotedisplay_size = new Size( size.Width, size.Height );
                }
            }
        }

        public bool IsReady()
        {
            // The zero timeout makes this a non-blocking test, and resetting on success means each
            // signal from ProcessImage is reported to only one IsReady call.
            bool retVal = _manual_reset.WaitOne( 0 );

            if ( retVal )
            {
                _manual_reset.Reset();
            }

            return retVal;
        }

        protected override void ProcessImage( ImageData image_data )
        {
            image_data.Properties.Set( "buffercount_NetworkStreamingCompartmentINPUT", this.InputQueue.Count );

            lock ( _sync )
            {
                if ( image_data.IsCapturedImage() )
                {
                    _last_image_videoloss = false;
                    _last_image = image_data.Data.ToArray();
                    _last_packet_id++;
                }
                else if ( image_data.IsVideoLoss() )
                {
                    // Video loss leaves the packet id unchanged, so a client already holding the
                    // current id is not sent the video-loss picture but sees VideoLoss set
                    // instead.
                    if ( !_last_image_videoloss )
                    {
                        _last_image = General.CreateVideoLossImage();
                        _last_image_videoloss = true;
                    }
                }

                // Signaled after every frame, including frames that are neither captured nor video
                // loss.
                _manual_reset.Set();
            }
        }

        public FrameData GetNextImage( int last_packetid, int resolution, Size? size = default( Size? ) )
        {
            FrameData _data = new FrameData();

            lock ( _sync )
            {
                // make sure image packet is new by checking last packet id
                if ( last_packetid != _last_packet_id )
                {
                    // For example, a client passing 5 while the current id is 7 receives the
                    // stored image tagged 7, and passing 7 on the next call returns no data.
                    if ( _last_image.Length != 0 )
                    {
                        Size new_size = new Size();

                        // A resolution of -1 or lower sends the stored bytes untouched, and Width
                        // and Height then stay 0 because new_size is only filled by the resize.
                        if ( resolution > -1 )
                        {
                            // An explicit size takes precedence over the resolution code.
                            _data.Data.Add( General.ResizeImage( _last_image, ( size.HasValue ? size.Value : this._GetDisplayResolution( resolution ) ), true, out new_size, true ) );
                        }
                        else
                        {
                            _data.Data.Add( _last_image );
                        }

                        _data.Width = new_size.Width;
                        _data.Height = new_size.Height;
                    }

                    _data.PacketID = _last_packet_id;
                    _WriteToLog( LoggingBase.LogActivityType.DebugData, "GetNextImage", "last image id : " + _data.PacketID.ToString() + ", image size : " + ( _data.Data.Count == 1 ? _data.Data[0].Length.ToString() : "0" ) );
                }
                else
                {
                    if ( _last_image_videoloss )
                    {
                        _data.VideoLoss = _last_image_videoloss;
                        _WriteToLog( LoggingBase.LogActivityType.DebugData, "GetNextImage", "last image id : " + _data.PacketID.ToString() + ", image in video loss" );
                    }
                    else
                    {
                        _WriteToLog( LoggingBase.LogActivityType.DebugData, "GetNextImage", "last image id : " + _data.PacketID.ToString() + ", image id unchanged no image sent" );
                    }
                }
            }

            return _data;
        }

        public FrameData GetNextPackets( ref int last_packetid, int resolution )
        {
            FrameData retVal = null;

            return retVal;
        }

        private Size _GetDisplayResolution( int resolution )
        {
            Size retVal = new Size( this._remotedisplay_size.Width, this._remotedisplay_size.Height );

            lock ( _sync_display )
            {
                // The code is mapped to a resolution string and parsed; if parsing fails, the
                // remote display size is used, which is 320x240 unless SetRemoteDisplaySize
                // changed it.
                string res = General.GetSupportedResolution( resolution );

                if ( !General.TryParseResolution( res, out retVal ) )
                {
                    retVal = new Size( this._remotedisplay_size.Width, this._remotedisplay_size.Height );
                }
            }

            return retVal;
        }
    }
}
