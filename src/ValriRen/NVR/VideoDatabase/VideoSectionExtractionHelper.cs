/*
 * Runs a two-stage clip extraction on a thread-pool thread and funnels both stages into one
 * ExtractionProgress event. Start queues the work and returns at once; the worker first raises a
 * "Starting..." event, then builds a catalog of recorded files for the camera and time range,
 * loads their file information, and only if both succeed hands the catalog to a
 * VideoSegmentExtractor. Catalog progress is remapped so that only the extractor's final event
 * shows 100% and Completed. Cancel forwards to whichever stage objects exist.
 */
namespace ValriRen.NVR.VideoDatabase
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections;
    using System.Threading;

    using ValriRen.Utilities;
    using ValriRen.NVR.VideoCapture.VideoIndexing;
    using ValriRen.NVR.VideoDatabase;
    using static ValriRen.NVR.Database.LowLevel.IndexIO;
    using ValriRen.NVR.Database;
    using ValriRen.Utilities.UI;
    using ValriRen.Utilities.XML.Binary;
    using ValriRen.NVR.Utilities;

    public class VideoSectionExtractionHelper : LoggingBase //Facade for _ViseoCatalogBuilder and _VideoSegmentExtractor, to provide background thread operation and common event notification
    {
        public string ID { get; set; }
        /// <summary>
        /// May be null; the constructor then leaves DatabaseAccessMethod null unless the caller
        /// assigns it.
        /// </summary>
        private Database.IORequestGroup _iorequest_group = null;
        private VideoCatalogBuilder _catalog_builder = null;
        /// <summary>
        /// Created only inside the worker in _Start, so members that delegate to it are usable only
        /// after the catalog stages have succeeded.
        /// </summary>
        private VideoSegmentExtractor _video_extractor = null;
        private VideoBookmark _bookmark = null;

        //source file information
        public VideoBookmark Bookmark
        {
            get
            {
                return _bookmark;
            }
        }

        /// <summary>
        /// Reads and writes go straight to the extractor, so this property needs the worker to have
        /// created it first.
        /// </summary>
        public string OutputFolder
        {
            get
            {
                return _video_extractor.OutputFolder;
            }
            set
            {
                _video_extractor.OutputFolder = value;
            }
        }

        public string VideoOutputFile
        {
            get
            {
                return _video_extractor.VideoOutputFile;
            }
        }

        public IVideoDatabaseAccess DatabaseAccessMethod { get; set; }
        
        public event EventHandler<VideoSegmentExtractor.ExtractionProgressEventArgs> ExtractionProgress;

        public VideoSectionExtractionHelper(string reference_id, ValriRen.NVR.Database.IORequestGroup iorequest_group)
        {
            ID = reference_id;
            _iorequest_group = iorequest_group;

            if (iorequest_group != null)
            {
                this.DatabaseAccessMethod = new VideoDatabaseDefaultAccess(iorequest_group);
            }
        }

        public void Start(VideoBookmark bookmark) //fast forward start
        {
            _bookmark = bookmark;
            Start(_bookmark.CameraID, bookmark.StartDate, bookmark.EndDate);
        }

        /// <summary>
        /// Returns as soon as the work is queued; results arrive only through ExtractionProgress.
        /// The Hashtable keys 1, 2 and 3 must match the casts in _Start(object).
        /// </summary>
        public void Start(int camera_id, DateTime start, DateTime end) //fast forward start
        {
            Hashtable start_parameters = new Hashtable();
            start_parameters[1] = camera_id;
            start_parameters[2] = start;
            start_parameters[3] = end;

            ThreadPool.QueueUserWorkItem(new WaitCallback(_Start), start_parameters);
        }

        private void _Start(object state)
        {
            VideoSegmentExtractor.ExtractionProgressEventArgs e = new VideoSegmentExtractor.ExtractionProgressEventArgs();
            e.Count = 0;
            e.CurrentTime = DateTime.Now;
            e.EndTime = DateTime.Now;
            e.ID = ID;
            e.Message = "Starting...";
            e.Percentage = 1;
            if (e.Percentage == 100)
            {
                e.Percentage = 99;
            }
            e.StartTime = DateTime.Now;
            e.Success = true;
            e.Total = 0;
            e.Completed = false;
            // Sent before any catalog work so listeners see activity at once; it passes through
            // vse_ExtractionProgress like every other event.
            vse_ExtractionProgress(this, e);

            Hashtable start_parameters = (Hashtable)state;

            _Start((int)start_parameters[1], (DateTime)start_parameters[2], (DateTime)start_parameters[3]);
        }

        /// <summary>
        /// Each stage runs only when the previous returned true; when a catalog step fails the run
        /// ends here without creating the extractor, and this method raises no event of its own.
        /// </summary>
        private void _Start(int camera_id, DateTime start, DateTime end)
        {
            _catalog_builder = new VideoCatalogBuilder(ID, _iorequest_group);
            _catalog_builder.DatabaseAccessMethod = this.DatabaseAccessMethod;
            _catalog_builder.CatalogProgress += new EventHandler<VideoCatalogBuilder.CatalogProgressEventArgs>(_catalog_builder_CatalogProgress);
            Dictionary<Int64, CameraRecordCatalog> catalog;
            bool loaded = _catalog_builder.CreateCatalogIndex(camera_id, start, end, out catalog);

            if (loaded)
            {
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "_Start", "CreateCatalogIndex completed successfully, catalogs found " + catalog.Count);
                foreach (CameraRecordCatalog datafile in catalog.Values)
                {
                    _WriteToLog(LoggingBase.LogActivityType.DebugData, "_Start", "Catalog : " + datafile.ToString());
                }

                loaded = _catalog_builder.GetFileInformation(catalog);
            }

            if (loaded)
            {
                _video_extractor = new VideoSegmentExtractor(catalog, _bookmark);
                _video_extractor.ID = ID;
                _video_extractor.ExtractionProgress += new EventHandler<VideoSegmentExtractor.ExtractionProgressEventArgs>(vse_ExtractionProgress);
                loaded = _video_extractor.Start(start, end);
            }
        }

        /// <summary>
        /// Converts catalog progress into extraction progress: 0% is raised to 1% and 100% lowered
        /// to 99%, and Completed is forced false whenever the catalog step succeeded, so a listener
        /// cannot take a finished catalog for a finished clip. A failed catalog event keeps its own
        /// Completed value.
        /// </summary>
        private void _catalog_builder_CatalogProgress(object sender, VideoCatalogBuilder.CatalogProgressEventArgs e)
        {
            VideoSegmentExtractor.ExtractionProgressEventArgs v = new VideoSegmentExtractor.ExtractionProgressEventArgs();
            v.Count = e.Count;
            v.CurrentTime = e.CurrentTime;
            v.EndTime = e.EndTime;
            v.ID = e.ID;
            v.Message = e.Message;
            v.Percentage = e.Percentage;
            if (v.Percentage == 0)
            {
                v.Percentage = 1;
            }

            if (v.Percentage == 100)
            {
                v.Percentage = 99;
            }
            v.StartTime = e.StartTime;
            v.Success = e.Success;
            v.Total = e.Total;
            v.Completed = e.Completed;

            if (e.Success)
            {
                v.Completed = false;
            }

            vse_ExtractionProgress(this, v);
        }

        /// <summary>
        /// Passes true to the extractor so its completion event reads "Cancelled By User."; that
        /// event is raised from the extractor's frame handlers, not from this call.
        /// </summary>
        public void Cancel()
        {
            if (_catalog_builder != null)
            {
                _catalog_builder.Cancel();
            }
            if (_video_extractor != null)
            {
                _video_extractor.SignalStopExtraction(true);
            }
        }

        /// <summary>
        /// Every event from both stages ends here: a 0% value becomes 1%, the sender is replaced by
        /// this helper, and the handler is copied to a local before the null check so an
        /// unsubscribe in between cannot leave a null delegate to invoke.
        /// </summary>
        private void vse_ExtractionProgress(object sender, VideoSegmentExtractor.ExtractionProgressEventArgs e)
        {
            if (e.Percentage == 0)
            {
                e.Percentage = 1;
            }
            EventHandler<VideoSegmentExtractor.ExtractionProgressEventArgs> handler = ExtractionProgress;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
