/*
 * Caches the latest sample image bytes per id and turns them, or bytes fetched live through a
 * callback, into WPF bitmaps scaled to a requested width. When no bytes exist for an id, a black
 * placeholder reading "No Image" is drawn at the requested size instead. Samples are kept in a
 * concurrent dictionary, so updates and reads may come from different threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ValriRen.WPF.Utilities;

namespace ValriRen.NVR.VideoCapture
{
    public class SampleImageRenderer
    {
        /// <summary>
        /// Supplied by the caller; GetLiveImage calls it with the id to obtain the bytes to show.
        /// </summary>
        private Func<int, byte[]> _getlive_cb;

        private Dictionary<int, DateTime> _last_updated = new Dictionary<int, DateTime>();

        private ConcurrentDictionary<int, byte[]> _image_sample_data = new ConcurrentDictionary<int, byte[]>();

        public SampleImageRenderer( Func<int, byte[]> get_liveimage_cb )
        {
            this._getlive_cb = get_liveimage_cb;
        }

        public void UpdateSample( int id, MemoryStream msdata )
        {
            bool update_queue = false;

            // Both branches set update_queue, so every call overwrites the stored sample.
            if ( _last_updated.ContainsKey( id ) && ( DateTime.Now.Subtract( _last_updated[id] ).TotalMinutes > 5 ) )
            {
                update_queue = true;
            }
            else
            {
                // always update, don't need queue or defer method
                update_queue = true;
            }

            if ( update_queue )
            {
                // Copies the stream's contents into an array, so the cached sample is held apart
                // from msdata.
                _image_sample_data[id] = msdata.ToArray();
            }
        }

        public BitmapSource GetSample( int id )
        {
            // Uses a default display size of 320x240.
            BitmapSource retVal = GetSample( id, new Size( 320, 240 ) );

            return retVal;
        }

        /// <summary>
        /// Get the resized sample to match the control
        /// </summary>
        public BitmapSource GetSample( int id, Size image_size )
        {
            byte[] _ms = new byte[0];
            BitmapSource _image_source = null;

            if ( _image_sample_data.TryGetValue( id, out _ms ) )
            {
                BitmapImage bimg = new BitmapImage();

                bimg.BeginInit();

                // Only the width is set, so WPF keeps the aspect ratio when decoding; a width of
                // short.MaxValue or more decodes the image at its own size.
                if ( image_size.Width < short.MaxValue )
                {
                    bimg.DecodePixelWidth = (int)image_size.Width;
                }

                bimg.StreamSource = new MemoryStream( _ms );
                bimg.EndInit();

                _image_source = bimg;
            }
            else
            {
                // draw a null image
                GraphicsHelper graphics = new GraphicsHelper();
                // Placeholder path for ids with no cached sample, drawn at the exact requested
                // size.
                _image_source = graphics.CreateImageSource( image_size, Brushes.Black );
                _image_source = graphics.WriteOnBitmapSource( _image_source, "No Image", new Point( 10, 10 ), new Typeface( "Arial" ), 12, Brushes.White );
            }

            return _image_source;
        }

        public byte[] GetSampleBytes( int id )
        {
            byte[] retVal = new byte[0];

            // When the id is absent, TryGetValue writes null into retVal, so callers get null
            // rather than an empty array.
            _image_sample_data.TryGetValue( id, out retVal );

            return retVal;
        }

        public void Clear( int id )
        {
            byte[] _ms = new byte[0];
            _image_sample_data.TryRemove( id, out _ms );

            try
            {
                _last_updated.Remove( id );
            }
            catch ( Exception )
            {
            }
        }

        public void Clear()
        {
            _image_sample_data.Clear();

            try
            {
                _last_updated.Clear();
            }
            catch ( Exception )
            {
            }
        }

        public BitmapSource GetLiveImage( int id, Size image_size )
        {
            BitmapSource retVal = null;

            // The callback's bytes go through the same decode-or-placeholder path as cached
            // samples.
            byte[] img_data = this._getlive_cb( id );

            retVal = _ProcessImageData( img_data, image_size );

            return retVal;
        }

        private BitmapSource _ProcessImageData( byte[] data, Size image_size )
        {
            BitmapSource retVal = null;

            // An empty array yields the black "No Image" bitmap at the requested size instead of a
            // decoded image.
            if ( data.Length != 0 )
            {
                BitmapImage bimg = new BitmapImage();

                bimg.BeginInit();

                if ( image_size.Width < short.MaxValue )
                {
                    bimg.DecodePixelWidth = (int)image_size.Width;
                }

                bimg.StreamSource = new MemoryStream( data );
                bimg.EndInit();

                retVal = bimg;
            }
            else
            {
                // draw a null image
                GraphicsHelper graphics = new GraphicsHelper();
                retVal = graphics.CreateImageSource( image_size, Brushes.Black );
                retVal = graphics.WriteOnBitmapSource( retVal, "No Image", new Point( 10, 10 ), new Typeface( "Arial" ), 12, Brushes.White );
            }

            return retVal;
        }
    }
}
