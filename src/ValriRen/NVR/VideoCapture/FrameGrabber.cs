/*
 * Repeatedly fetches a single still image over HTTP and enqueues each downloaded image as a
 * captured frame, pacing the requests to a configured frame rate. Start reads its settings from
 * the device's selected media stream, builds a WebClient with optional credentials, enqueues an
 * empty "connecting" frame and issues the first request. Each completion enqueues the image,
 * resized when a decode resolution is set, and calls _StartImageDownload again. That call either
 * requests at once or arms a one-shot timer for the rest of the interval, so requests form a
 * single chain. Stop unhooks the completion handler, cancels and disposes the client, and nulls it
 * so later timer ticks issue nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ValriRen.NVR.DeviceDiscovery;


namespace ValriRen.NVR.VideoCapture
{
    public class FrameGrabber : ImageCaptureBase
    {
        /// <summary>
        /// URI requested each cycle; placeholder substitution in _DoDownload works on a local copy,
        /// so the tokens stay here for the next request.
        /// </summary>
        private Uri _uri = null;
        private WebClient _webclient = null;

        /// <summary>
        /// Minimum gap between request starts; stays 500 ms when the configured FPS is not
        /// positive.
        /// </summary>
        private long _fps_delay_ms = 500;
        /// <summary>
        /// Null until the first request, so the first call to _StartImageDownload downloads
        /// immediately instead of waiting.
        /// </summary>
        private Stopwatch _sw = null;

        /// <summary>
        /// One-shot timer used when an image arrives before the frame interval has elapsed.
        /// </summary>
        private Timer _t_download_delay;

        /// <summary>
        /// Generated on first use after Start clears it, then reused for every request of this
        /// connection.
        /// </summary>
        private string _unique_connectionid = "";
        /// <summary>
        /// A width of 0 means frames are enqueued without resizing.
        /// </summary>
        private System.Drawing.Size _decode_resolution = new System.Drawing.Size(0, 0);

        public override bool Start()
        {
            Debug.WriteLine("start called FRAMEGRABBER");
            base.Start();

            bool success = false;
            SourceResolution = string.Empty;
            _unique_connectionid = string.Empty;

            // Created with no due time, so it stays idle until _StartImageDownload calls Change.
            _t_download_delay = new Timer(new TimerCallback(_t_cb));

            _WriteToLog(LogActivityType.Information, CaptureEngineKey.ToString(), "FrameCapture Started. arg : " + this.Device.DeviceURI.ToString());
            var p = this.Device.GetSelectedMediaStream();
            success = p != null;
            if (success)
            {
                base.InitialReconnectTimeoutSeconds = ((FrameGrabberType)p.CaptureType).InitialReconnectTimeoutSeconds;
                base.ReconnectTimeoutSeconds = ((FrameGrabberType)p.CaptureType).ReconnectTimeoutSeconds;

                _decode_resolution = ValriRen.NVR.Utilities.General.ParseResolution(
                                        ((FrameGrabberType)p.CaptureType).Resolution, _decode_resolution);

                _uri = ((FrameGrabberType)p.CaptureType).GetUri();
                // UriBuilder rewrites only the scheme to http, keeping host, path and query.
                UriBuilder b = new UriBuilder(_uri);
                b.Scheme = "http";
                _uri = b.Uri;


                if (((FrameGrabberType)p.CaptureType).FPS > 0)
                {
                    // Example: FPS 4 gives 1000/4 = 250 ms; FPS 3 gives 333.33, which rounds to
                    // 333.
                    _fps_delay_ms = Convert.ToInt64((double)1000 / (double)((FrameGrabberType)p.CaptureType).FPS);
                }

                string username = this.Device.Properties.Get<string>("username", string.Empty);
                string password = this.Device.Properties.Get<string>("password", string.Empty);

                _webclient = new WebClient();
                // Credentials are attached only when both username and password are non-empty.
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    _webclient.Credentials = new NetworkCredential(username, password);
                }

                // A frame with null Data, marked as connecting, is queued before any request so
                // consumers see a status right away.
                var data = new CapturedData();
                data.Data = null;
                _UpdateConnectingMessage(data);
                Enqueue(data);

                // Removing before adding keeps the handler subscribed exactly once.
                _webclient.DownloadDataCompleted -= new DownloadDataCompletedEventHandler(_webclient_DownloadDataCompleted);
                _webclient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(_webclient_DownloadDataCompleted);

                // Process-wide setting that raises the per-host limit on concurrent HTTP
                // connections.
                ServicePointManager.DefaultConnectionLimit = 1000;

                _StartImageDownload(_webclient, _uri);
            }

            return success;

        }

        private void _StartImageDownload(WebClient web_client, Uri uri)
        {
            bool download = false;
            if (_sw == null)
            {
                _sw = new Stopwatch();
                _sw.Start();
                download = true;
            }
            else
            {
                // Time left in the interval, measured from the previous request start. Example:
                // 500 ms delay and a 120 ms download give 380, so the timer fires in 380 ms; a 700
                // ms download gives -200 and downloads at once.
                int rem = Convert.ToInt32(_fps_delay_ms - _sw.ElapsedMilliseconds);
                if (rem > 0)
                {
                    download = false;
                    // A period of -1 makes the timer fire once.
                    _t_download_delay.Change(rem, -1);
                }
                else
                {
                    download = true;
                }
            }
            if (download)
            {
                // Restarted just before the request so the interval counts from request start, not
                // from completion.
                _sw.Restart();
                _DoDownload(uri);
            }
        }

        private void _t_cb(object state)
        {
            // Same restart-then-request step as the immediate branch of _StartImageDownload.
            _sw.Restart();
            _DoDownload(_uri);
        }

        private void _DoDownload(Uri uri)
        {
            // Tokens in the configured URL that are replaced by stopwatch timestamps.
            string field_search_connectid = "[uniqueconnectid]";
            string field_search_requestid = "[uniquerequestid]";
            string unique_request_ts = string.Empty;

            // Check for unique connection id replace
            if (uri.ToString().Contains(field_search_connectid))
            {
                if (string.IsNullOrEmpty(_unique_connectionid))
                {
                    _unique_connectionid = System.Diagnostics.Stopwatch.GetTimestamp().ToString();
                }

                uri = new Uri(uri.ToString().Replace(field_search_connectid, _unique_connectionid));
            }

            // Check for unique request id replace
            if (uri.ToString().Contains(field_search_requestid))
            {
                // A fresh timestamp each request, so every request URL differs.
                unique_request_ts = System.Diagnostics.Stopwatch.GetTimestamp().ToString();
                uri = new Uri(uri.ToString().Replace(field_search_requestid, unique_request_ts));
            }

            try
            {
                // _webclient is null after Stop, so a timer tick arriving afterwards requests
                // nothing.
                if (_webclient != null)
                {
                    _webclient.DownloadDataAsync(uri);
                }
            }
            catch (Exception)
            {

            }
        }

        void _webclient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            // Errors are logged and empty results skipped, but in both cases the next request is
            // still scheduled below.
            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    _WriteToLog(LogActivityType.Error, this.CaptureEngineKey.ToString(), e.Error.Message);
                }
                else if (e.Result.Length > 0)
                {
                    byte[] data;
                    data = e.Result;

                    var new_size = new System.Drawing.Size(0, 0);
                    if (_decode_resolution.Width > 0)
                    {
                        // new_size receives the resized dimensions, which are used below for
                        // SourceResolution.
                        data = ValriRen.NVR.Utilities.General.ResizeImage(e.Result, _decode_resolution, false, out new_size, true);
                    }

      
                    var ms = new MemoryStream(data);
                    var capture_data = new CapturedData();
                    capture_data.Data = ms;
                    // FRAMESIZE is the byte count of the data actually enqueued, after any resize.
                    capture_data.Properties.Set(new Constants().VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE, data.Length);
                    Enqueue(capture_data);

                    // Set once per Start, since Start clears it; a failed measurement leaves it
                    // empty and it is retried on the next frame.
                    if (string.IsNullOrEmpty(this.SourceResolution))
                    {
                        SourceResolution = new_size.Width > 0 ? 
                            (new_size.Width.ToString() + "x" + new_size.Height.ToString()) : 
                            _CalcImageResolution(data);
                        DecodedResolution = SourceResolution;
                    }
                }
            }
            
            // Only a cancelled request ends the chain; success and error both schedule the next
            // download.
            if (!e.Cancelled)
            {
                _StartImageDownload((WebClient)sender, _uri);
            }
            else
            {
                _WriteToLog(LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "_webclient_DownloadDataCompleted, Cancelled.");
            }
        }

        private string _CalcImageResolution(byte[] data)
        {
            var retVal = string.Empty;
            try
            {
                // Decodes the image with WPF only to read pixel dimensions; any decode failure
                // returns an empty string.
                var src = new System.Windows.Media.Imaging.BitmapImage();
                src.BeginInit();
                src.StreamSource = new System.IO.MemoryStream(data);
                src.EndInit();
                System.Windows.Media.Imaging.BitmapSource bitmap = src;
                retVal = bitmap.PixelWidth + "x" + bitmap.PixelHeight;
            }
            catch (Exception)
            {
                retVal = string.Empty;
            }

            return retVal;
        }

        public override void Stop()
        {
            // The base class is stopped before the client is torn down.
            base.Stop();
            if (_webclient != null)
            {
                try
                {
                    _webclient.DownloadDataCompleted -= new DownloadDataCompletedEventHandler(_webclient_DownloadDataCompleted);
                    _webclient.CancelAsync();
                    _webclient.Dispose();
                    _WriteToLog(LogActivityType.Information, this.CaptureEngineKey.ToString(), "Stop(), HTTP Requests Cancelled.");
                    _webclient = null;
                }
                catch (Exception) { }
            }
        }
    }
}
