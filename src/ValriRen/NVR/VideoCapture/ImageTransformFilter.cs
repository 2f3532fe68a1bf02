/*
 * Rotates and masks captured video frames, and builds virtual frames (cropped regions or
 * multi-camera grids) from stored copies of those captured frames. Execute sends ordinary captured
 * frames through _DoCapturedImageExecute, which rotates them by _rotations and masks them by
 * _mask_areas, and then through _SaveForVirtulization, which copies the result into _grid_images
 * and into every TransformSource whose SourceImageKey matches the frame's key. A captured frame on
 * a virtual channel first registers a TransformSource built from its "virtual" property
 * dictionary. Later frames on that channel produce a crop or grid JPEG from the latest stored
 * source data, and that JPEG goes through the same rotate, mask and save path. The static helpers
 * build and parse the crop and mask command strings that carry these settings. All shared state
 * lives in concurrent dictionaries keyed by image key or camera id.
 */
using System ; 
using System.Collections.Concurrent ; 
using System.Collections.Generic ;  
using System.Drawing ; 
using System.IO ; 
using System.Linq ; 
using System.Windows.Media.Imaging ; 
using ValriRen.NVR.Networking ; 
using ValriRen.NVR.Utilities ; 
using ValriRen.Utilities.UI ; 
using ValriRen.WPF.Utilities ; 

using size = System.Windows.Size ; 
using rect = System.Windows.Rect ;

namespace ValriRen.NVR.VideoCapture
{
    public class ImageTransformFilter : ImageOperationBase
    {
        /// <summary>
        /// Keys and values read from the "virtual" string dictionary carried on virtual channel
        /// frames. KEY_ACTION_CROP is compared as a value of the "action" entry, while
        /// KEY_CROPRECT, with the same text, is looked up as a key.
        /// </summary>
        String KEY_ACTION = "action" ;
        String KEY_ACTION_CROP = "crop" ;
        String KEY_ACTION_GRID = "grid" ;

        /// <summary>
        /// KEY_VIRTUAL names the property that holds the string-to-string dictionary. The *_STRUCT
        /// keys hold the already parsed size and rect, so the parsing happens once, when the
        /// TransformSource entry is created.
        /// </summary>
        String KEY_VIRTUAL = "virtual" ;
        String KEY_CROPRECT = "crop" ;
        String KEY_CROPRECT_STRUCT = "crop_struct" ;
        String KEY_RESOLUTION_DECODED = "resolution_decoded" ; 
        String KEY_SOURCESIZE = "source_size" ;
        String KEY_SOURCESIZE_STRUCT = "sourcesize_struct" ;
        String KEY_CAMERA_IDS = "cameras" ;

        object _sync = new object ( ) ;

        /// <summary>
        /// One entry per virtual image key in _transforms. It holds the latest copy of the captured
        /// frame from SourceImageKey, with that frame's merged properties and receive time.
        /// _SaveForVirtulization refreshes the entry, and Execute reads it to build virtual frames.
        /// </summary>
        class TransformSource
        {
            public int SourceImageKey { get; set; }

            public byte [ ] Data { get; set; }

            public DateTime TimeReceived { get; set; }

            public BasicPropertyBag Properties { get; set; }

            /// <summary>
            /// Starts with an empty array and the default DateTime, so Execute builds no virtual
            /// frame until _SaveForVirtulization has stored a source frame (Data.Length &gt; 0).
            /// </summary>
            public TransformSource ( )
            {
                Data = new byte [ 0 ] ; 
                Properties = new BasicPropertyBag ( ) ;
                TimeReceived = new DateTime ( ) ; 
            }
        }

        /// <summary>
        /// key = channel.ImageKey, value = TransformSource structure 
        /// </summary>
        ConcurrentDictionary < int , TransformSource > _transforms = new ConcurrentDictionary<int, TransformSource> ( ) ; 

        /// <summary>
        /// Gets or sets the last transform date and time for each image source 
        /// </summary>
        ConcurrentDictionary < int , DateTime > _last_source_transformed = new ConcurrentDictionary<int, DateTime> ( ) ;
        
        /// <summary>
        /// key = image key, value = rotation 
        /// </summary>
        ConcurrentDictionary < int , Rotation > _rotations = new ConcurrentDictionary<int, Rotation>( ) ; 

        /// <summary>
        /// key = image key, value = tuple of source_size and list of rectangles 
        /// </summary>
        ConcurrentDictionary < int , Tuple <size, List< rect > >> _mask_areas = 
            new ConcurrentDictionary< int , Tuple< size, List<rect> > > ( ) ;

        /// <summary>
        /// key = camerd id, value = byte[]
        /// This set of raw images are used byt the grid maker to create a grid of images. 
        /// This dictionary there is updated on the execute method 
        /// </summary>
        ConcurrentDictionary< int , byte [ ] > _grid_images = new ConcurrentDictionary<int, byte[]> ( ) ; 

        /// <summary>
        /// The interface to pull images from the filter for the grid maker
        /// </summary>
        GridImageSources _gridmaker_imagesources = null ;

        /// <summary>
        /// The image / frame grid making class, used for grid virtual frames
        /// </summary>
        ImageGridMaker _grid_maker = null ;

        /// <summary>
        /// GridImageSources wraps the same _grid_images instance rather than a copy, so arrays
        /// written by Execute and _SaveForVirtulization are what ImageGridMaker reads when it
        /// builds a grid.
        /// </summary>
        public ImageTransformFilter ( )
        {
            FilterName = "ImageTransformFilter" ;
            _gridmaker_imagesources = new GridImageSources ( _grid_images); 
            _grid_maker = new ImageGridMaker ( _gridmaker_imagesources ) ;
        }
        

        /// <summary>
        /// Builds a sourcesize and a collection of mask commands for the Virtual channel system
        /// to add masked areas to a captured image 
        /// </summary>
        public static string BuildMaskCommand ( size source_image_size, List< rect > rects )
        {
            // The size and each rect are written in their own ToString form, which
            // ParseMaskCommand reads back with size.Parse and rect.Parse after splitting on '&'
            // and '='.
            String ret = "source_size=" + source_image_size.ToString() ; 
            

            // Rectangles with zero or negative width or height are left out. If none remain, the
            // string holds only the source size, and ParseMaskCommand reports it as invalid.
            foreach ( var item in rects )
            {
                if ( item.Height > 0d && item.Width > 0d )
                {
                    ret += "&mask=" + item.ToString() ;
                }
            }
            return ret ; 
        }

        /// <summary>
        /// Builds a Uri command the virtual system would accept
        /// </summary>
        /// <param name="id">camera id</param> 
        public static Uri BuildCropCommand ( int id, size source_image_size, rect crop_rectangle )
        {
            var ret = new Uri ( "virtual://" + id.ToString() + "?action=crop&source_size=" + 
                source_image_size.ToString() + "&crop=" + crop_rectangle.ToString() ) ;
            return ret ;
        }

        /// <summary>
        /// Returns (true, size, rect) only when action is exactly "crop" and both source_size and
        /// crop are present and parse. In every other case it returns (false, empty size, empty
        /// rect), and parse exceptions are swallowed by the catch.
        /// </summary>
        public static Tuple < bool, size , rect > ParseCropCommand ( Uri command )
        {
            var ret = new Tuple < bool,size,rect > ( false, new size ( ), new rect ( ) ) ; 
            // Splitting the Uri into key/value pairs is done by
            // VirtualCaptureType.ParseCropCommand. This method only checks the keys and converts
            // the values.
            var cmd_coll = VirtualCaptureType.ParseCropCommand ( command ) ; 
            
            if ( cmd_coll.ContainsKey ( "action" ) && cmd_coll.ContainsKey ( "source_size" ) && 
                cmd_coll.ContainsKey ( "crop" ) )
            {
                if ( cmd_coll [ "action" ] == "crop" )
                {
                    try
                    {
                        var s = size.Parse ( cmd_coll [ "source_size" ] ) ;
                        var r = rect.Parse ( cmd_coll [ "crop" ] ) ;
                        ret = new Tuple < bool, size, rect > ( true, s, r ) ;
                    }
                    catch ( Exception )
                    {
                    }
                }
            }
            return ret ; 
        }

        /// <summary>
        /// Parses a mask command command
        /// </summary>
        public static Tuple < bool, size, List< rect >> ParseMaskCommand ( String command )
        {
            // The result is valid only when at least one mask rect was read and the source size
            // has positive width and height. The parsed size and list are returned even when the
            // flag is false.
            bool is_valid = false ; 
            List<rect> source = new List<rect>() ; 
            size source_size = new size();

            if ( !String.IsNullOrWhiteSpace ( command ) )
            { 
                // Each '&' piece is classified by substring. The "mask" test runs first, so a
                // piece containing both words counts as a mask.
                String [ ] settings = command.Split ( '&' ) ; 
            
                // One unparsable value ends the whole loop through the catch. Earlier results are
                // kept and later pieces are skipped. For example,
                // "source_size=...&mask=bad&mask=..." keeps the size but reads no masks, so the
                // result is invalid.
                try
                {
                    foreach ( String item in settings )
                    {
                        // mask=10x80 
                        if ( item.Contains ( "mask" ) )
                        {
                            String [ ] split = item.Split ( '=' ) ; 
                            // A piece with no '=' or with more than one '=' is ignored rather than
                            // treated as an error.
                            if ( split.Length == 2 )
                            {
                                var f = rect.Parse( split[1] ) ; 
                                source.Add ( f ) ;
                            
                            }
                        }
                        // source_size=1280x720 
                        else if ( item.Contains( "source_size") )
                        {
                            String [ ] split = item.Split ( '=' ) ; 
                            if ( split.Length == 2 )
                            {
                                source_size = size.Parse ( split [ 1 ] ) ; 
                            }
                        }
                    }
                }
                catch ( Exception)
                {
                }
            }
            // An empty, null or whitespace command reaches here with no rects and so is reported
            // invalid.
            is_valid = source.Count > 0 ; 

            if ( is_valid )
            {
                is_valid = source_size.Width > 0 && source_size.Height > 0 ;
            }

            var ret = new Tuple < bool, size , List<rect> > ( is_valid, source_size, source ) ; 
            
            return ret ; 
        }

        /// <summary>
        /// Updates the rotation setting of an image key 
        /// </summary>
        public void UpdateRotation ( int id , Rotation rotation ) 
        {
            // The indexer adds or overwrites the entry. Storing Rotate0 keeps the entry, but
            // _DoCapturedImageExecute then skips rotation for that key.
            _rotations[id] = rotation ; 
        }

        /// <summary>
        /// Removes an image key from the rotation setting 
        /// </summary>
        public void RemoveRotation ( int id )
        {
            Rotation rot ; 
            // Removing an id that has no entry is silently ignored.
            _rotations.TryRemove ( id , out rot ) ; 
        }

        /// <summary>
        /// Updates source size and mask values of an image key 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="mask_command"></param>
        public void UpdateMaskAreas ( int id, String mask_command )
        {
            // An invalid or empty command leaves any existing mask entry for the id unchanged.
            // Only RemoveMaskAreas clears an entry.
            var data = ParseMaskCommand( mask_command ) ; 

            if ( data.Item1 )
            {
                // The size and rect list are replaced together as one tuple, so
                // _DoCapturedImageExecute reads either the old pair or the new pair, never a mix.
                _mask_areas[id] = new Tuple < size , List<rect>> (data.Item2, data.Item3 ) ; 
            }
        }

        /// <summary>
        /// Removes the entry from the mask dictionary by image key 
        /// </summary>
        public void RemoveMaskAreas ( int id )
        {
            Tuple< size, List<rect> > dummy = null ; 
            _mask_areas.TryRemove ( id , out dummy ) ; 
        }

        /// <summary>
        /// Called by the handler to transform for the frame. 
        /// Used by the base class for either reusing of the same instance of this class 
        /// applying a transform to the same frame
        /// </summary>
        protected override void Execute ( ImageData image_data )
        {
            
            // The queue count is read once and compared with BufferLimit here and again in
            // _DoCapturedImageExecute, so both decisions use the same value.
            var buffer = _GetQueueCount ( ) ;

            // not a virtual frame 
            if ( !image_data.IsVirtualChannel ( ) )
            {
                // Rotation and masking run before saving, so virtual crops and grids are built
                // from the already rotated and masked frame data.
                _DoCapturedImageExecute ( image_data , buffer ) ;
                // This runs even when the buffer is over the limit and the frame was not passed
                // on. Virtual sources still receive the newest captured frame.
                _SaveForVirtulization ( image_data ) ; 
            }
            // just virtual frame s
            else if ( buffer <= BufferLimit)
            {
                // this block will deal with captured raw images and manufacture 
                // virtual images 
                if ( image_data.IsCapturedImage ( ) )
                {
                    // The value is matched against the ImageKey of captured frames in
                    // _SaveForVirtulization. A virtual frame without it is neither registered nor
                    // answered.
                    int? virtual_source = image_data.GetVirtualSourceID ( ) ;

                    if ( virtual_source.HasValue )
                    {
                        int virtual_key = virtual_source.Value ;

                        if ( !_last_source_transformed.ContainsKey(image_data.ImageKey))
                        {
                            // The default DateTime starting value is replaced by the source
                            // frame's receive time each time a frame is emitted.
                            _last_source_transformed [ image_data.ImageKey ] = new DateTime( ) ; 
                        }

                        // key exists and the key values match and it is not restarting, 
                        // we can reuse the property collection established in the transform dictionary
                        bool can_reuse = _transforms.ContainsKey ( image_data.ImageKey ) &&
                            _transforms [ image_data.ImageKey ].SourceImageKey == virtual_key && 
                            !_IsVirtualRestart(image_data) ; 
                        // An entry is reused only if it exists, still points at the same source
                        // key and the frame carries no restart property. Otherwise a new entry is
                        // built from this frame's properties, which picks up changed crop or grid
                        // settings.
                        if ( can_reuse )
                        {
                            // Until a source frame has been saved for this entry, the call emits
                            // nothing.
                            if ( _transforms[image_data.ImageKey].Data.Length > 0 )
                            {
                                // creat a vitual frame ImageData 
                                var virtual_image = new ImageData ( ) ;
                                virtual_image.ImageKey = image_data.ImageKey ; 
                                
                                bool is_cropping = _IsActionCrop ( _transforms [ image_data.ImageKey ].Properties ) ; 

                                // crop function 
                                if ( is_cropping )
                                {
                                    // A crop is produced only when the stored source frame's
                                    // receive time differs from the one last emitted. Calls
                                    // between two source frames set no crop data, and nothing is
                                    // sent.
                                    bool trans_latest = 
                                        _last_source_transformed [ image_data.ImageKey ] != 
                                        _transforms [ image_data.ImageKey ].TimeReceived && 
                                        _IsActionCrop ( _transforms [ image_data.ImageKey ].Properties) ;

                                    if (trans_latest )
                                    {
                                        virtual_image.Data = _TransformCrop( _transforms [ image_data.ImageKey ] ); 
                                    }
                                }

                                // grid function 
                                if ( _IsActionGrid ( _transforms [ image_data.ImageKey ].Properties ) )
                                {
                                    // A grid is rebuilt on every call without the time check,
                                    // because it combines images from several cameras rather than
                                    // one source.
                                    virtual_image.Data = _TransformGrid(  _transforms [ image_data.ImageKey ]) ; 
                                }

                                // final check for decode 
                                if ( virtual_image.Data != null )
                                {
                                    // The output starts from the incoming virtual frame's
                                    // properties. The decoded resolution, source resolution and
                                    // frame size are then overwritten with the values that
                                    // _TransformCrop or _TransformGrid recorded on the
                                    // TransformSource.
                                    virtual_image.TimeReceived = DateTime.Now ;
                                    virtual_image.Properties.Add ( image_data.Properties ) ;
                                    virtual_image.Properties.Set ( KEY_RESOLUTION_DECODED , 
                                        _transforms[image_data.ImageKey].Properties.Get(KEY_RESOLUTION_DECODED ) ) ; 
                                    virtual_image.Properties.Set("resolution_source",
                                        _transforms [ image_data.ImageKey ].Properties.Get<size>("resolution_source" , new size ( ) ).ToString ( )) ;
                                    virtual_image.Properties.Set ( 
                                        _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE , _transforms[image_data.ImageKey].Properties.Get < int > (
                                        _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE , 0 ) ) ; 

                                    // Storing the source's receive time here is what makes
                                    // trans_latest false until a newer source frame arrives.
                                    _last_source_transformed [ image_data.ImageKey ] = _transforms [ image_data.ImageKey ].TimeReceived ; 

                                    // The built frame goes through rotation and masking under the
                                    // virtual image key, then is saved, so it can in turn feed any
                                    // TransformSource whose source key is this virtual key.
                                    _DoCapturedImageExecute ( virtual_image , buffer ) ;
                                    _SaveForVirtulization ( virtual_image);
                                }
                            }

                        }
                        // otherwise create a new entry into the set
                        else {
                            // A new entry is built only from this frame's properties, and no frame
                            // is output on this call. The entry is stored at the end only if it
                            // passes validation.
                            var ts = new TransformSource ( ) ; 
                            ts.SourceImageKey = virtual_key ; 
                            ts.Properties.Add ( image_data.Properties ) ;

                            // check for crop function, if crop was the function 
                            if ( _IsActionCrop ( ts.Properties ) )
                            {
                                var virtual_props = ts.Properties.Get ( KEY_VIRTUAL , new Dictionary < String , String >( ) ) ; 

                                // (1,1) and (1,1,1,1) act as "not parsed" markers. If a height is
                                // still 1 after parsing, the entry is rejected. For example, a
                                // missing crop key makes the indexer throw, the catch restores the
                                // marker, and ts becomes null. A genuine height of exactly 1 is
                                // rejected as well.
                                var source_size = new size ( 1 , 1 ) ; 
                                var crop_rect = new rect ( 1 , 1 , 1 , 1 ) ; 

                                if ( virtual_props.ContainsKey ( KEY_SOURCESIZE ) )
                                    General.TryParseResolution ( virtual_props [ KEY_SOURCESIZE] , out source_size ) ;
                                
                                try
                                {
                                    crop_rect = rect.Parse ( virtual_props [ KEY_CROPRECT ] ) ;
                                }
                                catch ( Exception )
                                {
                                    crop_rect = new rect ( 1 , 1 , 1 , 1 ) ; 
                                }

                                if ( source_size.Height > 1 )
                                {
                                    ts.Properties.Set ( KEY_SOURCESIZE_STRUCT , source_size ) ;
                                }

                                if ( crop_rect.Height > 1 )
                                {
                                    ts.Properties.Set ( KEY_CROPRECT_STRUCT , crop_rect ) ;
                                }
                                
                                // something was wrong with crop or source size, do not insert this transform source ...
                                if ( source_size.Height == 1 || crop_rect.Height == 1 )
                                {
                                    ts = null ; 
                                }

                                // Copying RESOLUTION_VIRTUAL_DECODED onto the entry is what makes
                                // _TransformCrop resize the cropped image to that resolution
                                // later.
                                if (ts != null && virtual_props.Keys.Contains(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.RESOLUTION_VIRTUAL_DECODED))
                                {
                                    ts.Properties.Set ( _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.RESOLUTION_VIRTUAL_DECODED , 
                                                        virtual_props[_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.RESOLUTION_VIRTUAL_DECODED]) ; 
                                }
                            }

                            // check for grid settings instead 
                            // grid function - this function uses all the relevant images that were 
                            // previously stored by the raw channels 
                            if ( ts != null && _IsActionGrid ( ts.Properties ) )
                            {
                                // The grid path runs only if the crop path did not reject the
                                // entry.
                                var virtual_props = ts.Properties.Get ( KEY_VIRTUAL , new Dictionary < String , String > ( ) ) ;

                                var source_size = new size ( 1 , 1 ) ;
                                                        
                                if ( virtual_props.ContainsKey ( KEY_SOURCESIZE ) )
                                    General.TryParseResolution( virtual_props [ KEY_SOURCESIZE ] , out source_size ) ;

                                List<int> camera_ids = new List<int> ( ) ; 
                                
                                if ( virtual_props.ContainsKey ( KEY_CAMERA_IDS ) && !String.IsNullOrEmpty(virtual_props[KEY_CAMERA_IDS]))
                                {
                                    // Camera ids are comma separated, so "3,7,9" becomes [3, 7,
                                    // 9].
                                    camera_ids = virtual_props [ KEY_CAMERA_IDS ].Split ( ',' ).Select ( int.Parse ).ToList() ; 
                                }

                                // A grid needs a parsed source size and at least one camera id.
                                if ( source_size.Height == 1 || camera_ids.Count == 0 )
                                {
                                    ts = null ; 
                                }

                                // clear the image grid bitmap collection 
                                _grid_images.Clear() ; 

                                // set the grid parameters up 
                                if ( ts != null )
                                {
                                    // _grid_images was cleared just above, even when ts is null,
                                    // so it holds only the cameras of the most recently registered
                                    // grid. The empty arrays mark those ids so that
                                    // _SaveForVirtulization starts storing their frames.
                                    ts.Properties.Set ( KEY_CAMERA_IDS , camera_ids ) ; 
                                    foreach ( var item in camera_ids )
                                    {
                                        _grid_images [ item ] = new byte [ 0 ] ; 
                                    }

                                    // The grid's decoded resolution is the raw source_size string
                                    // from the virtual dictionary, which the checks above
                                    // guarantee is present here.
                                    ts.Properties.Set ( 
                                            _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.RESOLUTION_VIRTUAL_DECODED , 
                                            virtual_props [ KEY_SOURCESIZE ] ); 

                                }
                            }

                            if ( ts != null )
                            {
                                // A rejected entry is not stored, so any earlier entry for this
                                // key stays in _transforms.
                                _transforms [ image_data.ImageKey ] = ts ; 
                            }
                        }
                    }
                }
                // not a captured image, pass on to the base class 
                else {
                    // Non-captured frames on a virtual channel pass to the base class unchanged.
                    base.Execute ( image_data ) ; 
                }
            }
            else {
                // When the buffer is over the limit, non-captured frames still pass on, while
                // captured frames are counted as dropped.
                if ( !image_data.IsCapturedImage ( ) )
                {
                    base.Execute ( image_data ) ; 
                }
                else {
                    AddFrameDropped ( image_data ) ; 
                }
            }
        }


        /// <summary>
        /// Indicates whether the command is a virtual channel restart 
        /// </summary>
        bool _IsVirtualRestart ( ImageData image_data )
        {
            bool ret = false ; 
            // Only the presence of the restart property matters; its value is not read.
            ret = image_data.Properties.Exists ( _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIRTUAL_CAMERA_RESTART ) ;
            return ret ;
        }


        /// <summary>
        /// Saves the captured image into the grid dictionary and 
        /// updates the raw image for a virtual channel.  
        /// </summary>
        void _SaveForVirtulization ( ImageData image_data )
        {
            var img = image_data ; 
            if ( img.IsCapturedImage ( ) )
            {
                if ( img.Data != null )
                {
                    // update the vitual sources to relevant caputured images 
                    if ( _grid_images.ContainsKey ( img.ImageKey ) )
                    {
                        // A frame is stored only for camera ids registered by a grid entry.
                        // MemoryStream.ToArray copies the whole stream regardless of Position, so
                        // each holder gets its own array.
                        _grid_images [ img.ImageKey ] = img.Data.ToArray ( ) ;
                    }

                    // Every TransformSource fed by this key receives its own copy of the data, has
                    // this frame's properties merged in and takes this frame's receive time, which
                    // drives the crop time check in Execute.
                    var copies = _transforms.Values.Where ( k => k.SourceImageKey == img.ImageKey ).ToList ( );

                    if ( copies.Count > 0 )
                    {
                        foreach ( var item in copies )
                        {
                            item.Data = img.Data.ToArray ( ) ;
                            item.Properties.Add ( img.Properties ) ;
                            item.TimeReceived = img.TimeReceived;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deals with captured images and rotation 
        /// </summary>
        void _DoCapturedImageExecute ( ImageData image_data , int buffer_count )
        {
            // Over the buffer limit the frame is neither transformed nor passed to the base class.
            if ( buffer_count <= BufferLimit )
            {
                // rotation on all captured images 
                if ( image_data.Data != null )
                {
                    var rotation = Rotation.Rotate0 ; 
                    // No entry, or an entry of Rotate0, leaves the frame unrotated.
                    if ( _rotations.TryGetValue ( image_data.ImageKey , out rotation ) ) 
                    {
                        if ( rotation != Rotation.Rotate0 )
                        {
                            // create a transform object 
                            var trans = new TransformSource ( ) ;
                            trans.Data = image_data.Data.ToArray ( ) ;
                            trans.SourceImageKey = image_data.ImageKey ; 
                            trans.TimeReceived = image_data.TimeReceived;

                            // The rotated JPEG replaces the frame data. The resolution that
                            // _TransformRotate recorded is copied across, so later stages see the
                            // rotated dimensions.
                            image_data.Data = _TransformRotate(trans, rotation);

                            if ( trans.Properties.Exists("resolution_decoded"))
                            {
                                image_data.Properties.Set ( "resolution_decoded" , 
                                    trans.Properties.Get < String > ( "resolution_decoded" , String.Empty ) ) ; 
                            }
                        }
                    }

                    // PRE MASKED IMAGES 
                    if ( _IsMaskedImage ( image_data ) )
                    {
                        // Masking runs after rotation, so mask rects are scaled against the
                        // rotated image size. The original data is kept under PRE_MASKED_IMAGE by
                        // _Mask.
                        var data = _mask_areas[image_data.ImageKey] ;
                        _Mask ( image_data , data.Item1 , data.Item2 ) ;
                    }
                }
                // The base class receives the frame only here, after any rotation and masking.
                base.Execute ( image_data );
            }
        }

        /// <summary>
        /// Indicates whether mask areas are set for the image key 
        /// </summary>
        bool _IsMaskedImage (ImageData image_data)
        {
            bool ret = false ;

            // True only when mask areas are stored for this frame's image key.
            ret= _mask_areas.Count > 0 && _mask_areas.ContainsKey ( image_data.ImageKey ) ;
            return ret;
        }

        /// <summary>
        /// Validates a TransformSource as having action virtual with action crop 
        /// </summary>
        bool _IsActionCrop ( BasicPropertyBag ts )
        {
            bool ret= false ;

            // A bag without the virtual dictionary yields an empty default dictionary, so the
            // method returns false rather than throwing.
            var d = ts.Get( KEY_VIRTUAL , new Dictionary<String , String>() ) ;

            if ( d.ContainsKey ( KEY_ACTION ) ) 
            {
                ret = d [ KEY_ACTION ] == KEY_ACTION_CROP ; 
            }
            return ret ;    
        }

        /// <summary>
        /// Validates a TransformSource as having action virtual and action grid 
        /// </summary>
        bool _IsActionGrid (BasicPropertyBag ts)
        {
            bool ret = false;

            // Same check as _IsActionCrop, but against "grid".
            var d = ts.Get ( KEY_VIRTUAL , new Dictionary<String , String> ( ) ) ;

            if ( d.ContainsKey ( KEY_ACTION ) )
            {
                ret = d [ KEY_ACTION ] == KEY_ACTION_GRID ;
            }
            return ret ;
        }

        /// <summary>
        /// private function to transform a captured to a virtual cropped section 
        /// </summary>
        MemoryStream _TransformCrop ( TransformSource ts )
        {
            MemoryStream ret = null ; 

            // Both struct values exist only on entries that Execute validated at creation;
            // otherwise the method returns null.
            if ( ts.Properties.Exists(KEY_CROPRECT_STRUCT) && ts.Properties.Exists ( KEY_SOURCESIZE_STRUCT ) )
            {
                var bmp = new System.Windows.Media.Imaging.BitmapImage ( ) ;
                bmp.BeginInit ( ) ;
                bmp.StreamSource = new MemoryStream ( ts.Data ) ; 
                bmp.EndInit ( ) ;

                try
                {
                    // The crop is scaled against the decoded pixel size of the frame, which is
                    // also recorded as resolution_source for the output frame.
                    var current_img_size = new size ( bmp.PixelWidth , bmp.PixelHeight ) ;
                    ts.Properties.Set ( "resolution_source" , current_img_size ) ;

                    // With a source size of 1920x1080 and a crop of (480,270,960,540) on a
                    // 1280x720 frame, both ratios are 2/3, so the crop becomes (320,180,640,360).
                    var crop = ScaleRect( 
                        current_img_size,
                        ts.Properties.Get < size > ( KEY_SOURCESIZE_STRUCT , new size() ) , 
                        ts.Properties.Get < rect > ( KEY_CROPRECT_STRUCT , new rect()) ) ; 

                    // Convert.ToInt32 rounds to the nearest integer, with halves going to even.
                    var bmp_cropped = new CroppedBitmap ( bmp , 
                        new System.Windows.Int32Rect ( Convert.ToInt32 ( crop.X ) , Convert.ToInt32 ( crop.Y ) , 
                            Convert.ToInt32 ( crop.Width ) , Convert.ToInt32 ( crop.Height  ) ) ) ;

                    JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder ( ) ;
                    jpgEncoder.Frames.Add ( BitmapFrame.Create ( bmp_cropped ) ) ; 
                        
                    // The JPEG is written to a stream that is returned to the caller, so it is not
                    // disposed here.
                    ret = new MemoryStream() ;
                    {
                        jpgEncoder.Save( ret );
                        ret.Position = 0 ;

                        // FRAMESIZE is the length of the cropped JPEG as encoded here, before any
                        // resize below.
                        ts.Properties.Set ( 
                            _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE , Convert.ToInt32 ( ret.Length ) ) ;

                        var decoded = ts.Properties.GetAsString(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.RESOLUTION_VIRTUAL_DECODED,
                            String.Empty ) ; 
                        // When a positive target resolution is set, the JPEG is resized and the
                        // measured size becomes resolution_decoded. Otherwise the rounded crop
                        // size is used, for example "640x360".
                        if (!String.IsNullOrEmpty(decoded) && General.TryParseResolution(decoded, out Size target) && target.Width > 0)
                        {
                            var resized = General.ResizeImage ( ret, target , out Size measure);
                            ret = new MemoryStream ( resized ) ; 

                            ts.Properties.Set ( KEY_RESOLUTION_DECODED , measure.Width.ToString () + "x" + measure.Height.ToString () ) ;
                        }
                        else
                        {
                            ts.Properties.Set ( KEY_RESOLUTION_DECODED , 
                            Convert.ToInt32 ( crop.Width ).ToString () + "x" + Convert.ToInt32 ( crop.Height ).ToString () ) ;
                        }
                    }
                }
                catch ( Exception )
                {
                    // Any decode, crop or encode failure returns null, so Execute's null check
                    // sends no frame.
                    ret = null ;
                }
            }
            return ret  ;
        }

        /// <summary>
        /// private function to transform the captured image into a grid image
        /// </summary>
        MemoryStream _TransformGrid ( TransformSource ts )
        {
            // The result starts as an empty stream, so when the grid maker returns no image the
            // caller gets an empty stream rather than null.
            var ret = new MemoryStream(); 

            var map = ts.Properties.Get< Dictionary < String , String > > ( KEY_VIRTUAL , new Dictionary< string , string > ( ) ) ;
            var camera_ids = ts.Properties.Get < List < int > >( KEY_CAMERA_IDS , new List < int > ( ) )  ; 

            // Defaults apply when the virtual dictionary omits a setting: 640x480, 4 blocks,
            // aspect on, black background.
            var total_res = "640x480" ; 
            int blocks = 4 ;
            bool aspect_on = true ; 
            var backcolour = "Black" ; 

            if ( map.ContainsKey ( "split" ) )
            {
                var cnt = map [ "split" ] ;
                // A non-numeric split value falls back to 4.
                if ( !Int32.TryParse ( cnt, out blocks))
                {
                    blocks = 4 ; 
                }
            }

            // not permitted 
            if ( blocks == 1 )
            {
                // Only a split of 1 is replaced; every other value goes to BuildGrid as given.
                blocks = 4 ; 
            }

            if ( map.ContainsKey ( "aspect" ) )
            {
                // Only the exact text "off" turns aspect keeping off; any other value leaves it
                // on.
                aspect_on = map [ "aspect" ] == "off" ? false : true ; 
            }

            if ( map.ContainsKey ( "background" ) )
            {
                backcolour = map [ "background" ] ; 
            }

            if ( map.ContainsKey ( KEY_SOURCESIZE ) )
            {
                total_res = map [ KEY_SOURCESIZE ] ; 
            }

            // This local named size only feeds resolution_source; BuildGrid receives the total_res
            // string itself.
            var size = General.ParseResolution ( total_res , "640x480" ) ; 

            ts.Properties.Set ( "resolution_source" , size ) ; 

            // The background is looked up by System.Drawing colour name, such as "Black" or
            // "White".
            var background_colour = System.Drawing.Color.FromName ( backcolour ) ; 


            // BuildGrid pulls each camera's image through GridImageSources, which reads
            // _grid_images.
            var bmp = _grid_maker.BuildGrid ( blocks , camera_ids , total_res , 
                aspect_on , background_colour ) ;

            if ( bmp.Data.Count > 0 )
            {
                // Only the first data buffer of the returned frame is used.
                ret = new MemoryStream ( bmp.Data [ 0 ] ) ; 

            }

            // The decoded resolution recorded here is the requested total resolution string, not a
            // measured size.
            ts.Properties.Set( KEY_RESOLUTION_DECODED , total_res ) ;

            return ret ;
        }

        /// <summary>
        /// Applies masking functions to remove pixels and fill with a colour 
        /// </summary>
        void _MaskOrig ( ImageData image_data, size source , List<rect> rects)
        {
            // WPF variant of masking. It draws a box for each scaled rect over the decoded image,
            // encodes the result as JPEG, stores the old data under PRE_MASKED_IMAGE and assigns
            // the stream the encoder wrote to Data.
            MemoryStream ret = null ;

            // source image 
            BitmapSource thumbnail ; 
            System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage ( ) ;
            bmp.BeginInit ( ) ; 
            bmp.StreamSource = new MemoryStream ( image_data.Data.ToArray()); 
            bmp.EndInit ( ) ;
            thumbnail = bmp;
            thumbnail.Freeze ( ) ;

            // image info
            var img_size = new size ( bmp.Width , bmp.Height ) ;
            // Stride is the row size in bytes rounded up to a whole byte. For example, 1280 pixels
            // at 24 bits per pixel gives (30720 + 7) / 8 = 3840.
            int stride = ( thumbnail.PixelWidth * thumbnail.Format.BitsPerPixel + 7 ) / 8 ;

            // graphic helper class 
            var ghelper = new GraphicsHelper ( ) ; 

            foreach ( var mask in rects )
            {
                // Rects with zero or negative size are skipped, as in _Mask.
                if ( mask.Width > 0 && mask.Height > 0 )
                {
                    var mask_shape = ScaleRect ( img_size , source , mask ) ;

                    // created black bitmap source 
                    BitmapSource mask_source = 
                        _CreateBlackBox ( 
                            mask_shape.Size , System.Windows.Media.Brushes.Black , thumbnail.Format , stride ,
                            thumbnail.Palette ) ;

                    // draws bitmap upon the bitmap container
                    thumbnail = ghelper.DrawOnBitmapSource ( 
                        thumbnail , 
                        (RenderTargetBitmap)mask_source , 
                        mask_shape.TopLeft ) ; 
                }
            }

            JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder ( ) ;
            jpgEncoder.Frames.Add ( BitmapFrame.Create (thumbnail)); 

            using ( ret = new MemoryStream() )
            {
                jpgEncoder.Save ( ret ) ; 
            }
            
            // The original data is kept in the properties before Data is replaced.
            image_data.Properties.Set ( _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.PRE_MASKED_IMAGE , image_data.Data ) ;
            image_data.Data = ret ;  
        }

        void _Mask ( ImageData image_data , size source , List < rect > rects )
        {
            MemoryStream ret = null ;

            // System.Drawing decodes the frame stream, and masks are drawn directly onto this
            // bitmap.
            var thumbnail = new System.Drawing.Bitmap ( image_data.Data ) ;
            var img_size = new size( thumbnail.Width , thumbnail.Height ) ; 

            // image helper class 
            var img_helper = new ValriRen.Utilities.UI.Graphics ( ) ;

            foreach ( var mask in rects )
            {
                if ( mask.Width > 0 && mask.Height > 0 )
                {
                    // The mask rect is scaled from source-size coordinates to the actual bitmap
                    // size. The (int) casts below truncate, so 100.9 becomes 100.
                    var mask_rect = ScaleRect ( img_size , source , mask ) ;
                    var mask_size = new System.Drawing.Size( (int)mask_rect.Width, (int)mask_rect.Height ) ; 

                    // create a black image 
                    var mask_shape = img_helper.CreateImage( mask_size , Color.Black ) ;

                    // draws image upon the bitmap container
                    img_helper.CopyImage ( thumbnail , mask_shape , new System.Drawing.Point( (int)mask_rect.X , (int)mask_rect.Y )) ;
                    mask_shape.Dispose ( ) ;
                    
                }
            }            

            // The masked bitmap is re-encoded as JPEG and wrapped in a new stream.
            ret = new MemoryStream(img_helper.BitmapToJpegToBuffer ( thumbnail ) ) ; 
            thumbnail.Dispose ( ) ;
                
            // The unmasked data stays reachable from the frame's properties under PRE_MASKED_IMAGE
            // after Data is replaced.
            image_data.Properties.Set ( _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.PRE_MASKED_IMAGE , image_data.Data ) ;
            image_data.Data = ret ;  
        }

        /// <summary>
        /// Creates a black image source 
        /// </summary>
        BitmapSource _CreateBlackBox ( size size , System.Windows.Media.Brush brush , 
            System.Windows.Media.PixelFormat pixel_format , int stride , BitmapPalette palette )
        {
            int width = ( int ) size.Width;
            int height = ( int ) size.Height ; 

            // A new byte array is zero-filled, so every pixel of the box has all-zero bytes. The
            // buffer size uses the stride supplied by the caller, which comes from the full image
            // width.
            var pixels = new byte [ height * stride ] ;

            BitmapSource ret = BitmapSource.Create ( width , height , 96 , 96 , 
                pixel_format , palette , pixels , stride ) ; 
            
            return ret ; 
        }

        /// <summary>
        /// returns a rendered, renders the rectange itself 
        /// </summary>
        public RenderTargetBitmap CreateImageSource ( size size ,
            double dpiX , double dpiY , System.Windows.Media.Brush fill_colour , System.Windows.Media.Brush border_colour , double border_thickness )
        {
            // The bitmap is created on the calling thread, but rendering runs through
            // Application.Current.Dispatcher.Invoke at Input priority. The call blocks until that
            // finishes and needs a running WPF application.
            RenderTargetBitmap r = new RenderTargetBitmap( 
                    (int)( size.Width ), 
                    (int)( size.Height ), 
                    dpiX , 
                    dpiY , 
                    System.Windows.Media.PixelFormats.Default);

            var p = System.Windows.Application.Current.Dispatcher.Invoke ( () =>
            {
                var rr = new System.Windows.Shapes.Rectangle ( ) ;

                rr.Fill = fill_colour ;
                rr.Stroke = border_colour ;
                rr.StrokeThickness = border_thickness ;

                // The rectangle is arranged at the origin with the bitmap's size, so fill and
                // stroke cover the whole image.
                rr.Arrange ( new rect ( size ) ) ; 
                
                r.Render ( rr );

                return r ; 
            } 
            , System.Windows.Threading.DispatcherPriority.Input);


            return p ;
        }

        /// <summary>
        /// rotates and image based on the rotation setting 
        /// </summary>
        MemoryStream _TransformRotate ( TransformSource ts , Rotation rotation )
        {
            // read image from data 
            System.Windows.Media.Imaging.BitmapSource image;
            System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage ( ) ;
            bmp.BeginInit ( ) ; 
            // The stored bytes are wrapped in a new stream, so ts.Data is not changed by decoding.
            bmp.StreamSource = new MemoryStream ( ts.Data ) ;
            // BitmapImage applies the rotation while decoding, and the WPF Rotation values are
            // quarter turns only.
            bmp.Rotation = rotation ; 
            bmp.EndInit ( ) ; 
            image = bmp ;

            // width and height 
            ts.Properties.Set ( "resolution_decoded" , image.PixelWidth.ToString() + "x" + image.PixelHeight.ToString() ) ;
            
            // prepare memory object 
            MemoryStream ret = null ;

            // create jpeg encoder 
            JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder();
            jpgEncoder.Frames.Add( BitmapFrame.Create ( image ) ) ; 

            ret = new MemoryStream() ;
            {
                jpgEncoder.Save ( ret ) ; 
                // Position is reset to 0 so readers of the returned stream start at the beginning.
                ret.Position = 0 ;
            }

            return ret ; 
        }
        
        /// <summary>
        /// Scales a crop rectangle to the current total image size 
        /// Crop rectangle was based on the original image size and
        /// the image size can change via the virtulation process  
        /// </summary>
        public static rect ScaleRect ( size current_image_size , size original_image_size , rect crop_rect )
        {
            // Each axis is scaled by its own ratio. For example, a 640x480 current size against a
            // 1280x960 original turns (100,50,200,100) into (50,25,100,50).
            double ratio_width = current_image_size.Width / original_image_size.Width ; 
            double ratio_height = current_image_size.Height / original_image_size.Height ; 

            var ret = new rect ( crop_rect.X * ratio_width  , crop_rect.Y * ratio_height , 
                crop_rect.Width * ratio_width  , crop_rect.Height * ratio_height  ) ;

            return ret ;
        }


        /// <summary>
        /// This is used by the ImageGridMaker to access camera images , stored in the filter 
        /// </summary>
        class GridImageSources : ImageGridMaker.IImagesSource 
        {
            /// <summary>
            /// Filter's grid image byte array located in _grid_images under camera id
            /// </summary>
            ConcurrentDictionary < int , byte [ ] > _grid_images = null ; 
            
            
            public GridImageSources ( ConcurrentDictionary < int , byte [ ] > grid_images )
            {
                // Keeps a reference to the filter's dictionary, so Clear and updates in the filter
                // are visible here.
                _grid_images = grid_images ; 
            }

            public bool ImageExists ( int camera_id )
            {
                // True for registered camera ids even while their array is still empty.
                bool ret = _grid_images.ContainsKey ( camera_id ) ;
                return ret;
            }

            public FrameData GetImage ( int camera_id , System.Drawing.Size image_size , bool maintain_aspect )
            {
                // For a camera whose stored array is empty, the returned FrameData has no data and
                // unset dimensions.
                var ret = new FrameData ( ) ; 

                byte [ ] buffer = new byte[0] ; 
                _grid_images.TryGetValue ( camera_id , out buffer ) ; 

                if ( buffer.Length > 0 )
                {
                    System.Drawing.Size measure ;

                    // The stored frame is resized to the requested cell size, and the measured
                    // output size becomes the frame's width and height.
                    ret.Data.Add ( General.ResizeImage(buffer, image_size, true, out measure, maintain_aspect));
                    ret.Height = measure.Height ; 
                    ret.Width = measure.Width ; 
                }

                return ret ; 
            }
        }

    }
}
