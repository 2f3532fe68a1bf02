/*
 * Creates a video clip for a bookmark's camera and time range while an asynchronous progress
 * dialog is shown. Both entry points hand their parameters to the dialog, whose worker callback
 * builds a camera record catalog from the day tables and data file references. The worker then
 * runs either a segment extractor or a fast clip extractor over that catalog. Progress from
 * catalog building and extraction is shown as text through the dialog callback kept in a shared
 * field. The segment path waits on an AutoResetEvent until the extractor reports completion and
 * moves its output to the bookmark's target, while the fast path returns Start's result directly.
 */
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.VideoDatabase.Search;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;

namespace GarvoDor
{
    /// <summary>
    /// Keeps the dialog callback, wait event and result in fields, so one instance runs one
    /// extraction at a time.
    /// </summary>
    public class PlayerClipExtractionHelper
    {
        /// <summary>
        /// Inputs for one extraction: the owner for the dialog, the database lookups the catalog
        /// builder needs, and the bookmark whose camera id, start date and end date select the
        /// recordings.
        /// </summary>
        public class PlayerClipExtractionHelperParams
        {
            public Window OwnerWindow { get; set; }

            public ValriRen.NVR.Database.DayTableCollection DaytableCollection { get; set; }

            public Dictionary<long, ValriRen.NVR.Database.DayTable> DayTableRecords { get; set; }
            public Dictionary<long, DataFileReference> DataFileReferences { get; set; }

            public VideoBookmark Bookmark { get; set; }
        }

        /// <summary>
        /// The dialog runs _AsyncExtractClip with extraction_params as its state and shows the
        /// configured message for success, failure or cancellation.
        /// </summary>
        public void ExtractClip(PlayerClipExtractionHelperParams extraction_params)
        {
            ValriRen.NVR.UI.ProgressUI.AsyncProgressDialog.ShowDialog(

                new ProgressDialogInitArgs()
                {
                    SupportsCancellation = true,
                    State = extraction_params,
                    WindowSize = new Size(280, 280),
                    Owner = extraction_params.OwnerWindow,
                    DisplayFailureMessage = true,
                    FailureMessage = "Failed To Process Folder",
                    DisplaySuccessMessage = true,
                    SuccessMessage = "Clip Created Successfully.",
                    CancellationMessage = "Operation cancelled by user.",
                    Callback = _AsyncExtractClip,
                    DisplayCancellationMessage = true,

                }
            );

        }

        /// <summary>
        /// Dialog update callback for the running extraction; every progress handler writes through
        /// it.
        /// </summary>
        private ProgressUIUpdateCallbackDelegate _catalog_async_cb;
        private AutoResetEvent _autoreset;
        /// <summary>
        /// Set from the Completed progress event and read by the worker after its wait; it becomes
        /// false if moving the clip to its target fails.
        /// </summary>
        private bool _clip_created = false;

        private bool _AsyncExtractClip(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            _catalog_async_cb = async_cb;
            PlayerClipExtractionHelperParams extraction_params = (PlayerClipExtractionHelperParams)state;

            string[] locations = new String[] { "na" };
            CatalogBuilder AccessRecordCatalogBuilder = new CatalogBuilder(locations);
            AccessRecordCatalogBuilder.CatalogProgress += cb_CatalogProgress;

            Dictionary<long, CameraRecordCatalog> cameraCatalog;
            // Builds a per-camera catalog of the recordings between the bookmark's start and end,
            // reporting through cb_CatalogProgress.
            bool success = AccessRecordCatalogBuilder.CreateCatalogIndex(extraction_params.Bookmark.CameraID, extraction_params.Bookmark.StartDate, extraction_params.Bookmark.EndDate, out cameraCatalog, extraction_params.DaytableCollection, extraction_params.DayTableRecords, extraction_params.DataFileReferences);


            if (success)
            {

                // Created before Start, so the progress handler has an event to signal even if
                // completion arrives quickly.
                _autoreset = new AutoResetEvent(false);


                extraction_params.Bookmark.CreatedbyUsername = "ValriRen Player";
                VideoSegmentExtractor vse = new VideoSegmentExtractor(cameraCatalog, extraction_params.Bookmark);
                vse.ExtractionProgress += vse_ExtractionProgress;
                
                success = vse.Start(extraction_params.Bookmark.StartDate, extraction_params.Bookmark.EndDate);

                // When Start began, blocks the worker until the progress event reports Completed,
                // then returns whether the clip was created and moved to its target.
                if (success)
                {
                    _autoreset.WaitOne();
                    success = _clip_created;
                }
                
            }

            return success;
        }

        private void vse_ExtractionProgress(object sender, VideoSegmentExtractor.ExtractionProgressEventArgs e)
        {
            // A true return from the dialog callback is treated as a cancel request and stops the
            // extractor.
            if (_catalog_async_cb.Invoke("Creating Clip... " + e.Percentage.ToString() + "%"))
            {
                ((VideoSegmentExtractor)sender).SignalStopExtraction(true);
            }

            if (e.Percentage == 100)
            {
                _catalog_async_cb.Invoke("Finished creating Clip." + e.Percentage.ToString() + "%");
            }

          
            // The worker's result comes from Success here, unless the move below fails.
            if (e.Completed)
            {
                _clip_created = e.Success;

                if (e.Success)
                {
                   
                    VideoBookmark bookmark = ((VideoSegmentExtractor)sender).BookMark;
                    if (!String.IsNullOrWhiteSpace(bookmark.OutputFilename))
                    {

                        // Replaces any existing target, then moves the extractor's output there.
                        // An IO error here makes the dialog report failure.
                        try
                        {
                            if (File.Exists(bookmark.OutputFilename))
                            {
                                File.Delete(bookmark.OutputFilename);
                            }

                            File.Move(((VideoSegmentExtractor)sender).VideoOutputFile, bookmark.OutputFilename);

                            if (File.Exists(((VideoSegmentExtractor)sender).VideoOutputFile))
                            {
                                File.Delete(((VideoSegmentExtractor)sender).VideoOutputFile);
                            }
                        }
                        catch(Exception ex)
                        {
                            _clip_created = false;
                        }
                    }
                }

                // Signalled after the file move, so the worker returns its result.
                _autoreset.Set();
            }
        }

        /// <summary>
        /// Used by both extraction paths while the catalog is being built.
        /// </summary>
        private void cb_CatalogProgress(object sender, ValriRen.NVR.VideoDatabase.VideoCatalogBuilder.CatalogProgressEventArgs e)
        {
            _catalog_async_cb.Invoke("Searching... " + e.Percentage.ToString() + "%");
        }

        /// <summary>
        /// Shows the same dialog and messages as ExtractClip but runs _AsyncExtractClipFast.
        /// </summary>
        public void ExtractClipFast(PlayerClipExtractionHelperParams extraction_params)
        {
            ValriRen.NVR.UI.ProgressUI.AsyncProgressDialog.ShowDialog(

                new ProgressDialogInitArgs()
                {
                    SupportsCancellation = true,
                    State = extraction_params,
                    WindowSize = new Size(280, 280),
                    Owner = extraction_params.OwnerWindow,
                    DisplayFailureMessage = true,
                    FailureMessage = "Failed To Process Folder",
                    DisplaySuccessMessage = true,
                    SuccessMessage = "Clip Created Successfully.",
                    CancellationMessage = "Operation cancelled by user.",
                    Callback = _AsyncExtractClipFast,
                    DisplayCancellationMessage = true,

                }
            );
        }

        /// <summary>
        /// Performs the same catalog step as _AsyncExtractClip, then runs a
        /// VideoDatabaseFastClipExtractor. There is no wait or file move here, so the result is
        /// Start's return value.
        /// </summary>
        private bool _AsyncExtractClipFast(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            _catalog_async_cb = async_cb;
            PlayerClipExtractionHelperParams extraction_params = (PlayerClipExtractionHelperParams)state;

            string[] locations = new String[] { "na" };
            CatalogBuilder AccessRecordCatalogBuilder = new CatalogBuilder(locations);
            AccessRecordCatalogBuilder.CatalogProgress += cb_CatalogProgress;

            Dictionary<long, CameraRecordCatalog> cameraCatalog;
            bool success = AccessRecordCatalogBuilder.CreateCatalogIndex(extraction_params.Bookmark.CameraID, extraction_params.Bookmark.StartDate, extraction_params.Bookmark.EndDate, out cameraCatalog, extraction_params.DaytableCollection, extraction_params.DayTableRecords, extraction_params.DataFileReferences);
            if (success == true)
            {
                extraction_params.Bookmark.CreatedbyUsername = "ValriRen Player";
                VideoDatabaseFastClipExtractor vse = new VideoDatabaseFastClipExtractor("player", null);
                vse.VideoDatabaseFastClipExtractorProgress += vdfse_VideoDatabaseFastClipExtractorProgress;

                success = vse.Start(extraction_params.Bookmark, cameraCatalog);

            }

            return success;
        }

        private void vdfse_VideoDatabaseFastClipExtractorProgress(object sender, ValriRen.NVR.VideoDatabase.VideoDatabaseBackup.DatabaseBackupProgressEventArgs e)
        {
            // Caps the shown percentage at 100, so 104 shows as 100%; unlike
            // vse_ExtractionProgress, the callback's return value is not acted on here.
            _catalog_async_cb.Invoke(e.Message + " " + (e.Progress > 100 ? 100 : e.Progress) + "%");
        }
    }
}
