using static ValriRen.NVR.VideoCapture.Pipeline;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;

namespace ValriRen.NVR.VideoCapture
{
    /// <summary>
    /// Pipeline stage that checks captured frames for motion, tags each frame with the result and a
    /// "save_image" flag, and passes every frame on. When highlighting is on, it also passes on an
    /// extra highlighted copy.
    /// </summary>
    public class MotionSensingCompartment : ImageProcessingCompartmentBase
    {
        /// <summary>
        /// Pairs an AForge two-frame difference detector with a grid area processor. After each
        /// processed frame, MotionArea.MotionGrid holds the per-cell motion amounts that the checks
        /// below compare against the trigger amount.
        /// </summary>
        private class MotionSensor
        {
            public AForge.Vision.Motion.MotionDetector MotionDetector { get; set; }
            public AForge.Vision.Motion.GridMotionAreaProcessing MotionArea { get; set; }
            public AForge.Vision.Motion.TwoFramesDifferenceDetector DetectorType { get; set; }

            private List<Point> _motion_trigger_points = new List<Point>();

            private object _sync = new object();

            private float _motion_trigger_amount = 0.06f;

            /// <summary>
            /// The grid size comes from the argument. The highlight threshold takes the starting
            /// trigger amount of 0.06. A later UpdateMotionTriggerPoints changes only the amount
            /// used by the checks below, not this highlight threshold.
            /// </summary>
            public MotionSensor( Size grid_dimension )
            {
                MotionArea = new AForge.Vision.Motion.GridMotionAreaProcessing();

                MotionArea.GridHeight = grid_dimension.Height;
                MotionArea.GridWidth = grid_dimension.Width;
                MotionArea.HighlightMotionGrid = true;
                MotionArea.MotionAmountToHighlight = _motion_trigger_amount;
                MotionArea.HighlightColor = System.Drawing.Color.Red;
                

                DetectorType = new AForge.Vision.Motion.TwoFramesDifferenceDetector();
                DetectorType.SuppressNoise = true;


                // The detector drives both objects, so the grid is only valid for the frame most
                // recently given to ProcessFrame.
                MotionDetector = new AForge.Vision.Motion.MotionDetector( DetectorType, MotionArea );
            }


            /// <summary>
            /// Copies the points so later changes to the caller's list do not affect detection.
            /// Points and amount are replaced under one lock, so a check never sees a new list with
            /// an old amount. An empty list switches ProcessImage to whole-grid detection.
            /// </summary>
            public void UpdateMotionTriggerPoints( List<Point> points, float motion_trigger_amount )
            {
                lock ( _sync )
                {
                    _motion_trigger_points.Clear();

                    foreach ( var point in points )
                    {
                        _motion_trigger_points.Add( new Point( point.X, point.Y ) );
                    }

                    _motion_trigger_amount = motion_trigger_amount;
                }
            }

            /// <summary>
            /// Returns a copy so callers can enumerate it without holding the lock.
            /// </summary>
            public List<Point> GetMotionTriggerPoints()
            {
                List<Point> points = new List<Point>();

                lock ( _sync )
                {
                    foreach ( var point in _motion_trigger_points )
                    {
                        points.Add( new Point( point.X, point.Y ) );
                    }
                }

                return points;
            }

            /// <summary>
            /// True once at least one trigger point is set; ProcessImage then counts motion only in
            /// those cells.
            /// </summary>
            public bool IsMotionTriggerPointsSet()
            {
                bool retVal = false;

                if ( _motion_trigger_points != null )
                {
                    retVal = _motion_trigger_points.Count > 0;
                }

                return retVal;
            }

            public float GetMotionTriggerAmount()
            {
                float retVal = 0;

                lock ( _sync )
                {
                    retVal = _motion_trigger_amount;
                }

                return retVal;
            }

            /// <summary>
            /// True when any cell reaches the trigger amount; a cell exactly equal to it counts.
            /// Stops at the first such cell. An empty grid gives false.
            /// </summary>
            public bool GridHasMotion( float[,] grid )
            {
                bool retVal = false;

                for ( int x = 0; x < grid.GetLength( 0 ); x++ )
                {
                    for ( int y = 0; y < grid.GetLength( 1 ); y++ )
                    {
                        // check if the motion amount is trigerable
                        retVal = grid[x, y] >= _motion_trigger_amount;

                        // if yes, break out of loop
                        if ( retVal )
                        {
                            break;
                        }
                    }

                    // if yes, break out of loop
                    if ( retVal )
                    {
                        break;
                    }
                }

                return retVal;
            }

            /// <summary>
            /// Reads the points and the amount under the same lock, so both come from one update.
            /// </summary>
            public bool GridContainsTriggerPoints( float[,] grid )
            {
                bool retVal = false;

                lock ( _sync )
                {
                    retVal = _GridContainsTriggerPoints( grid, _motion_trigger_points, _motion_trigger_amount );
                }

                return retVal;
            }

            /// <summary>
            /// This method checks the grid's motion amount for all grid locations. If there are matches to any grid location where motion amount is above the limit, it
            /// will then compare the grid location and check if the grid location exists in the trigger points.
            /// 
            /// There is a more efficient method for doing this by checking the trigger points first and getting only the grid motion locations that matches the trigger points
            /// see _GridContainsTriggerPoints2
            /// </summary>
            /// <param name="grid"></param>
            /// <param name="points"></param>
            /// <param name="trigger_motion_amount"></param>
            /// <returns></returns>
            private bool _GridContainsTriggerPoints3( float[,] grid, List<Point> points, float trigger_motion_amount )
            {
                bool retVal = false;

                if ( points.Count > 0 )
                {
                    for ( int x = 0; x < grid.GetLength( 0 ); x++ )
                    {
                        for ( int y = 0; y < grid.GetLength( 1 ); y++ )
                        {
                            // check in the loop if this point is in the trigger point list
                            foreach ( var point in points )
                            {
                                if ( point.X == x && point.Y == y)
                                {
                                    // check if the motion amount is trigerable
                                    retVal = grid[x, y] >= trigger_motion_amount;
                                }

                                // if it matches, break out of loop
                                if ( retVal )
                                {
                                    break;
                                }
                            }

                            // if it matches, break out of loop
                            if ( retVal )
                            {
                                break;
                            }
                        }

                        // if it matches, break out of loop
                        if ( retVal )
                        {
                            break;
                        }
                    }
                }

                return retVal;
            }

            /// <summary>
            /// X indexes the first grid dimension and Y the second. A cell counts only if it is at
            /// or above the amount and listed as a point. Example: point (3,5) matches when
            /// grid[3,5] &gt;= amount. An empty list gives false, and points outside the grid never
            /// match.
            /// </summary>
            private bool _GridContainsTriggerPoints( float[,] grid, List<Point> points, float trigger_motion_amount )
            {
                bool retVal = false;

                if ( points.Count > 0 )
                {
                    for ( int x = 0; x < grid.GetLength( 0 ); x++ )
                    {
                        for ( int y = 0; y < grid.GetLength( 1 ); y++ )
                        {
                            // check if the motion amount is trigerable
                            if ( grid[x, y] >= trigger_motion_amount )
                            {
                                // check in the list if this grid location is present in the list
                                retVal = points.Contains( new Point( x, y ) );
                            }

                            // if it matches, break out of loop
                            if ( retVal )
                            {
                                break;
                            }
                        }

                        // if it matches, break out of loop
                        if ( retVal )
                        {
                            break;
                        }
                    }
                }

                return retVal;
            }

            /// <summary>
            /// Want to see how long this would take when the grid resolution is high, and when the number of trigger points are high
            /// </summary>
            /// <param name="grid"></param>
            /// <param name="points"></param>
            /// <param name="trigger_motion_amount"></param>
            /// <returns></returns>
            private bool _GridContainsTriggerPoints2( float[,] grid, List<Point> points, float trigger_motion_amount )
            {
                // Except removes the hot cells that are trigger points, so the count drops only if
                // at least one matched. Example: 3 hot cells, 1 of them a trigger point, leaves 2;
                // 2 != 3 gives true.
                bool retVal = false;

                List<Point> retrieved_points = new List<Point>();

                // this should not take so long, check first if there are points in the grid that is above the motion trigger amount
                if ( points.Count > 0 )
                {
                    for ( int x = 0; x < grid.GetLength( 0 ); x++ )
                    {
                        for ( int y = 0; y < grid.GetLength( 1 ); y++ )
                        {
                            // check if the motion amount is trigerable
                            if ( grid[x, y] >= trigger_motion_amount )
                            {
                                retrieved_points.Add( new Point(x,y));
                            }
                        }
                    }

                    // check if there are any items in the points retrieved that is not part of the trigger points, returns zero count if all exist, or send back the extra points
                    retVal = ( from x in retrieved_points.Except( points ) select x ).ToList().Count != retrieved_points.Count;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Remembers the last check, so that when every-frame checking is off, frames between
        /// checks skip the detector. The interval and record settings are copied in from the
        /// compartment before each use.
        /// </summary>
        private class LastMotionCheckResult
        {
            public int MotionCheckIntervalMilliseconds { get; set; }
            public bool MotionDetected { get; set; }
            public DateTime TimeChecked { get; set; }


            public int PostRecordSeconds { get; set; }
            public int PreRecordMilliseconds { get; set; }
            public bool CheckEveryFrameForMotion { get; set; }

            public LastMotionCheckResult( bool motion_detected, DateTime time )
            {
                this.MotionDetected = motion_detected;
                this.TimeChecked = time;
                this.CheckEveryFrameForMotion = true;
            }

            public LastMotionCheckResult()
            {
                CheckEveryFrameForMotion = true;
                MotionDetected = false;
                TimeChecked = DateTime.MinValue;
            }

            /// <summary>
            /// Always true while CheckEveryFrameForMotion is set. Otherwise it waits
            /// MotionCheckIntervalMilliseconds after the last check. After a detection with nonzero
            /// pre/post record values, it waits the longer interval built from them. A TimeChecked
            /// of DateTime.MinValue always makes the check due.
            /// </summary>
            public bool IsTimeToCheckAgain()
            {
                bool retVal = true;

                if ( !CheckEveryFrameForMotion )
                {
                    // performance improvement, don't check everytime, only check in intervals
                    int check_interval = MotionDetected ? ( PreRecordMilliseconds + PostRecordSeconds ) == 0 ? this.MotionCheckIntervalMilliseconds : ( PreRecordMilliseconds + ( PostRecordSeconds * 1000 ) ) : MotionCheckIntervalMilliseconds;
                    retVal = ( DateTime.Now.Subtract( TimeChecked ).TotalMilliseconds ) >= check_interval;
                }

                return retVal;
            }
        }

        private MotionSensor _motion_sensor = null;
        private LastMotionCheckResult _last_result = new LastMotionCheckResult();

        private MotionFilter.ImageSaveType _image_savesetting = MotionFilter.ImageSaveType.SaveOnMotion;

        private object _sync = new object();

        private Size MotionGridDimension;

        /// <summary>
        /// Last state reported through events. Starting at false means the first detection raises
        /// an event, but an initial "no motion" does not.
        /// </summary>
        private bool _previous_motion_state = false;

        /// <summary>
        /// Latest highlighted frame, guarded by _sync_last_highlighted_image together with the two
        /// ids below.
        /// </summary>
        private MemoryStream _last_highlighted_image = null;

        private byte[] _last_highlighted_image_resized = new byte[0];

        private object _sync_last_highlighted_image = new object();

        /// <summary>
        /// The id grows with each new highlighted frame, and the resized id records which frame the
        /// resized bytes came from. Starting at 0 and -1 keeps them unequal before any resize.
        /// </summary>
        private int _last_highlighted_image_id = 0;
        
        private int _last_highlighted_image_resized_id = -1;

        private int _PostRecordSeconds;
        public int PreRecordMilliseconds
        {
            get
            {
                int retVal = _PreRecordMilliseconds;
                return retVal;
            }
            set
            {
                _PreRecordMilliseconds = value;
            }
        }
        private int _PreRecordMilliseconds;

        private Constants _constants = new Constants();

        public int PostRecordSeconds
        {
            get
            {
                int retVal = _PostRecordSeconds;
                return retVal;
            }
            set
            {
                _PostRecordSeconds = value;
            }
        }

        private bool _CheckEveryFrameForMotion;
        public bool CheckEveryFrameForMotion
        {
            get
            {
                bool retVal = _CheckEveryFrameForMotion;
                return retVal;
            }
            set
            {
                _CheckEveryFrameForMotion = value;
            }
        }

        /// <summary>
        /// The sensor grid uses the argument. Every frame is checked until CheckEveryFrameForMotion
        /// is turned off.
        /// </summary>
        public MotionSensingCompartment( Size motion_grid_dimension )
        {
            this._CheckEveryFrameForMotion = true;
            this.MotionGridDimension = new Size( 32, 32 );
            this._motion_sensor = new MotionSensor( motion_grid_dimension );
        }

        /// <summary>
        /// Takes effect on the next checked frame. An empty list switches to whole-grid detection.
        /// </summary>
        public void UpdateMotionTriggers( List<Point> points, float motion_amount )
        {
            this._motion_sensor.UpdateMotionTriggerPoints( points, motion_amount );
        }

        public MotionFilter.ImageSaveType ImageSaveSetting
        {
            get
            {
                MotionFilter.ImageSaveType retVal = MotionFilter.ImageSaveType.SaveOnMotion;

                lock ( _sync )
                {
                    retVal = this._image_savesetting;
                }

                return retVal;
            }
            set
            {
                lock ( _sync )
                {
                    this._image_savesetting = value;
                    // Resets the detector's stored frame state, so detection under the new save
                    // setting does not compare against a frame from before the change.
                    _motion_sensor.MotionDetector.Reset();
                }
            }
        }

        public bool HighLightMotion
        {
            get
            {
                bool retVal = _motion_sensor.MotionArea.HighlightMotionGrid;

                return retVal;
            }
            set
            {
                // Resetting both ids marks the cached resized preview as stale.
                _motion_sensor.MotionArea.HighlightMotionGrid = value;

                lock ( _sync_last_highlighted_image )
                {
                    _last_highlighted_image_id = 0;
                    _last_highlighted_image_resized_id = -1;
                }
            }
        }

        /// <summary>
        /// Processes image data, checks for motion, saves the result in the properties of the image data
        /// Resizing the image to 320 and 240 keeps it logirthimically peformant. The bigger the resolation
        /// the worse this image compartment becomes. No need for a 720p or 1080p resolution sample image in
        /// this type of analysis.
        ///
        /// This compartment also checks if highlight motion is enabled to highlight the motion area in the 
        /// sample image if detected.
        /// 
        /// Finally, the image is enqueued on the the output queue for other compartments to process using the 
        /// data in the properties.
        /// 
        /// This method will skip the motion check if the InputQueue is ridiculously high
        /// </summary>
        /// <param name="image_data"></param>
        protected override void ProcessImage( ImageData image_data )
        {
            // Queue depths are written into the frame's properties for diagnostics.
            image_data.Properties.Set( "buffercount_motionsensingcompartmentINPUT", this.InputQueue.Count );

            // initialize
            if ( _last_result == null )
            {
                _last_result = new LastMotionCheckResult();
            }

            // only process valid image frames and if the image buffer limit isn't reached, pass other frames forward
            if ( image_data.IsCapturedImage() && InputQueue.Count <= 10 )
            {
                // Only captured frames are checked, and only while no more than 10 frames wait. A
                // skipped frame is still passed on, just without motion properties.
                try
                {
                    // Settings are copied on every frame, so property changes apply from the next
                    // frame.
                    _last_result.MotionCheckIntervalMilliseconds = 1000;
                    _last_result.PostRecordSeconds = this._PostRecordSeconds;
                    _last_result.PreRecordMilliseconds = this._PreRecordMilliseconds;
                    _last_result.CheckEveryFrameForMotion = this.CheckEveryFrameForMotion;

                    // check or no check for motion
                    if ( _last_result.IsTimeToCheckAgain() || _motion_sensor.MotionArea.HighlightMotionGrid )
                    {
                        MemoryStream ms = new MemoryStream( image_data.Data.ToArray() );
                        Bitmap BM = new Bitmap( ms );

                        // With highlighting on, every frame is checked regardless of the interval,
                        // keeping the highlighted preview current.
                        int new_width = 320;
                        
                        // resize image to reduce processing requirements, for all high resolution image sources this becomes the best thing to do
                        // motion detection doesn't need to be THAT accurate to detect for general motion
                        if ( BM.Width > new_width )
                        {
                            ValriRen.Utilities.UI.Graphics helper = new ValriRen.Utilities.UI.Graphics();
                            // Keeps the aspect ratio. Example: 1920x1080 gives divider 6.0 and
                            // height 180, so 320x180. Frames 320 wide or narrower are used
                            // unscaled.
                            double divider = ( BM.Width / (double)new_width );
                            int new_height = Convert.ToInt32( Math.Round( ( BM.Height / divider ) ) );
                            Bitmap resized = helper.ResizeImage( BM, new Size( new_width, new_height ) );
                            if ( !ReferenceEquals( resized, BM ) )
                            {
                                BM.Dispose();
                            }
                            BM = resized;
                        }

                        // get motion amount
                        float motion_amount = _motion_sensor.MotionDetector.ProcessFrame( BM );
                        // The amount comes from the detector's frame comparison; trigger decisions
                        // use the grid instead.
                        image_data.Properties.Set( "motion_amount", motion_amount );

                        // check if there are motion trigger points
                        bool motion_detected = false;

                        // if there are motion trigger points set, then check a grid for trigerable motion amount, a lot better positive motion detection
                        // that goes in sync with the motion trigger points defined
                        if ( _motion_sensor.IsMotionTriggerPointsSet() )
                        {
                            // Only cells listed as trigger points can set the flag.
                            motion_detected = _motion_sensor.GridContainsTriggerPoints( _motion_sensor.MotionArea.MotionGrid );
                        }
                        // if there are no trigger points, but there are triggerable motion amounts, check the whole grid for motion amount
                        else
                        {
                            // adjust the motion trigger level
                            image_data.Properties.Set( "motion_level", _motion_sensor.DetectorType.MotionLevel );
                            // Any cell at or above the trigger amount sets the flag.
                            motion_detected = _motion_sensor.GridHasMotion( _motion_sensor.MotionArea.MotionGrid );
                        }

                        _last_result.MotionDetected = motion_detected;
                        // Recording the time restarts the interval used by IsTimeToCheckAgain.
                        _last_result.TimeChecked = DateTime.Now;

                        image_data.Properties.Set( _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.MOTION_DETECTED, motion_detected );

                        // An event is raised only when the state flips.
                        this._DoMotionEventNotification( image_data.ImageKey, motion_detected );

                        // this save image is used to get recording image every x milliseconds (if record every image is on)
                        // in essense, broadcast the image if frame recording is transmitted, instead of just the image when motion is tripped
                        string property_key = "save_image";

                        // SaveOnMotion copies the flag just set. A setting not listed here leaves
                        // save_image unset, and frames that were not checked get no save_image
                        // from this stage.
                        switch ( ImageSaveSetting )
                        {
                            case MotionFilter.ImageSaveType.SaveOnMotion:
                                image_data.Properties.Set( property_key, image_data.Properties.Get<bool>( _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.MOTION_DETECTED, false ) );
                                break;

                            case MotionFilter.ImageSaveType.SaveContinously:
                                image_data.Properties.Set( property_key, true );
                                break;

                            case MotionFilter.ImageSaveType.SaveNever:
                                image_data.Properties.Set( property_key, false );
                                break;
                        }

                        // this part is just for the image motion detection highlights, scales the image down, and load the image here directly to workaround the memory stream issue
                        if ( _motion_sensor.MotionArea.HighlightMotionGrid )
                        {
                            // The grid highlight was drawn onto BM during ProcessFrame. The copy
                            // carries the frame's key, time and properties plus a
                            // highlightedmotion flag, and it is queued before the original frame.
                            ImageFormat image_format = ImageFormat.Jpeg;

                            if ( BM.RawFormat.Equals( ImageFormat.Bmp ) )
                            {
                                image_format = ImageFormat.Bmp;
                            }

                            MemoryStream output = new MemoryStream();
                            BM.Save( output, image_format );

                            ImageData highlighted_image = new ImageData();
                            highlighted_image.Data = output;
                            highlighted_image.ImageKey = image_data.ImageKey;
                            highlighted_image.Properties.Add( image_data.Properties );
                            highlighted_image.TimeReceived = image_data.TimeReceived;
                            highlighted_image.Properties.Set( "highlightedmotion", true );
                            highlighted_image.Properties.Set( "resolution_highlightedimage", ( BM.Width.ToString() + "x" + BM.Height.ToString() ) );

                            lock ( _sync_last_highlighted_image )
                            {
                                // Keeps a separate stream so the queued copy and the cached
                                // preview never share a read position. Bumping the id marks the
                                // resized preview as out of date.
                                _last_highlighted_image = new MemoryStream( output.ToArray() );
                                _last_highlighted_image_id++;
                            }

                            OutputQueue.Enqueue( highlighted_image );
                        }

                        BM.Dispose();
                        ms.Dispose();
                    }
                }
                catch ( Exception )
                {
                }
            }
            else
            {
                // since this image was not used to check for motion, reset the last result to zero datetime
                if ( !image_data.IsCapturedImage() )
                {
                    // A non-captured frame sets TimeChecked to DateTime.MinValue, so the next
                    // captured frame is always checked. Captured frames skipped for backlog leave
                    // the time unchanged.
                    _last_result.TimeChecked = new DateTime();
                }
            }

            // pass the image forward
            OutputQueue.Enqueue( image_data );

            image_data.Properties.Set( "buffercount_motionsensingcompartmentOUTPUT", this.OutputQueue.Count );
        }

        /// <summary>
        /// Returns an empty array when highlighting is off or nothing has been highlighted yet.
        /// Otherwise it returns a 320x240 resize made under the lock, so the stream and ids stay
        /// consistent.
        /// </summary>
        public byte[] GetHighlightedImage()
        {
            byte[] retVal = new byte[0];

            if ( _motion_sensor.MotionArea.HighlightMotionGrid )
            {
                lock ( _sync_last_highlighted_image )
                {
                    if ( ( retVal.Length != 0 ) && ( _last_highlighted_image_resized_id == _last_highlighted_image_id ) )
                    {
                        retVal = _last_highlighted_image_resized;
                    }
                    else if ( _last_highlighted_image != null )
                    {
                        retVal = General.ResizeImage( this._last_highlighted_image, new Size( 320, 240 ) );
                        _last_highlighted_image_resized_id = _last_highlighted_image_id;
                    }
                }
            }

            return retVal;
        }

        private void _DoMotionEventNotification( int image_key, bool motion_detected )
        {
            // only push event when state changed from detection to no detection and vice versa
            if ( motion_detected != _previous_motion_state )
            {
                _previous_motion_state = motion_detected;

                // Event data pairs the frame's key with the new state.
                KeyValuePair<int, bool> data = new KeyValuePair<int, bool>( image_key, motion_detected );
                PipelineEvents.AddEvent( new PipelineEvent( PipelineEventType.MotionDetection, data ) );
            }
        }
    }
}
