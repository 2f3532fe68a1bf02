/*
 * Builds one MP4 clip for a single camera from its recorded files over a bookmark's time range.
 * Start(bookmark) gets a catalog of files through VideoDatabaseBackup and passes it to the second
 * Start. That overload sorts the files, reads each file's frame index, and can trim the first and
 * last files with FFMPEG. It drops files whose times overlap earlier ones, joins the rest, writes
 * an SRT subtitle with a timestamp for every frame, embeds it, and appends a combined index to the
 * result. Each FFMPEG step starts asynchronously and blocks on the shared _autoreset until
 * f_BuildComplete sets it, and all progress goes through _DoProgress.
 */
using ValriRen.NVR.Database;
using ValriRen.NVR.FFMPEG;
using ValriRen.NVR.VideoCapture;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace ValriRen.NVR.VideoDatabase
{
    public class VideoDatabaseFastClipExtractor
    {
        /// <summary>
        /// Replaced with a fresh unsignalled event before each FFMPEG step, and set by
        /// f_BuildComplete. Because the field is shared, only one step can be awaited at a time.
        /// </summary>
        private AutoResetEvent _autoreset = null;

        /// <summary>
        /// Raised by _DoProgress for every stage. A subscriber that sets Cancel makes _DoProgress
        /// return true.
        /// </summary>
        public event EventHandler<VideoDatabaseBackup.DatabaseBackupProgressEventArgs> VideoDatabaseFastClipExtractorProgress;
        /// <summary>
        /// Set by the constructor only when an IORequestGroup is given, and handed on to
        /// VideoDatabaseBackup in Start(bookmark).
        /// </summary>
        public IVideoDatabaseAccess DatabaseAccessMethod { get; set; }


        /// <summary>
        /// Trim The Video To The Specified Time Range.
        /// </summary>
        public bool TrimVideo { get; set; }

        
        /// <summary>
        /// Gets The Server Reference ID
        /// </summary>
        public string ID
        {
            get
            {
                return _reference_id;
            }
            set
            {
                _reference_id = value;
            }
        }
            
        private string _reference_id = string.Empty;
        /// <summary>
        /// May be null, in which case DatabaseAccessMethod stays unset unless the caller assigns
        /// it.
        /// </summary>
        private IORequestGroup _iogroup = null;
        /// <summary>
        /// Maps an FFMPEG request ID to its progress message and the overall weight its percentages
        /// are scaled to. Entries are never removed.
        /// </summary>
        private Dictionary<string, Tuple<string, int>> _message_title = new Dictionary<string, Tuple<string, int>>();
        /// <summary>
        /// Starts at 60 and is raised by 10 before each split is registered, so the first trim
        /// reports against 70 and the last against 80. It is not reset, so a later Start on the
        /// same instance keeps counting up.
        /// </summary>
        private int _split_percentdone_rep_value = 60;

        public VideoDatabaseFastClipExtractor(string reference_id, IORequestGroup iogroup)
        {
            _reference_id = reference_id;
            _iogroup = iogroup;
            if (_iogroup != null)
            {
                DatabaseAccessMethod = new VideoDatabaseDefaultAccess(_iogroup);
            }

            TrimVideo = false;
        }


        /// <summary>
        /// Limits the catalog to the bookmark's own camera by writing a one-item camera list into
        /// its properties before cataloging.
        /// </summary>
        public void Start(VideoBookmark bookmark)
        {
            string error = string.Empty;
            VideoDatabaseBackup vdb = new VideoDatabaseBackup(_reference_id, _iogroup);
            vdb.DatabaseAccessMethod = DatabaseAccessMethod;
            vdb.DatabaseBackupProgress += vdb_DatabaseBackupProgress;
            //Catalog Files
            bookmark.Properties.Set(new Constants().PLAYER.FOLDERPLAYER.BACKUP_CAMERAID_LIST, new List<int>() { bookmark.CameraID } );
            Dictionary<long, CameraRecordCatalog> catalog;
            
            // Backup progress flows through vdb_DatabaseBackupProgress, which can cancel the
            // catalog step.
            bool success = vdb.GetCatalog(bookmark, out catalog);
            if (success)
            {
                success = Start(bookmark, catalog);
            }
            else
            {
                error += "Failed To Catalog Files ";
            }

            //Stop Backup Process
            if (!success)
            {
                // Weight 100 at 100 percent reports Progress 100, with Completed set and Success
                // cleared, so subscribers see a failed finish.
                _DoProgress(false, true, 100, 100, error);
            }

        }

        /// <summary>
        /// Returns false on any failure or cancellation. Cancellation is only honoured at the
        /// points where a _DoProgress result is checked, not during the FFMPEG steps themselves.
        /// </summary>
        public bool Start(VideoBookmark bookmark, Dictionary<long, CameraRecordCatalog> catalog_full )
        {
            bool result = true;
            string error = string.Empty;
            // Weight 20 at 0 percent reports Progress 0.
            _DoProgress(true, false, 20, 0, "Sorting Catalog..");
            //Sort
            VideoCatalogBuilder catalogger = new VideoCatalogBuilder(string.Empty, null);
            // The list order decides which file counts as first and last for trimming, the order
            // of duplicate checks and the join order.
            List<CameraRecordCatalog> catalog = catalogger.SortAscending(catalog_full);

            VideoFileIndexer idx = new VideoFileIndexer();
            // Frame times of every kept file, concatenated. Its count is the frame total used for
            // the join, the embed, the subtitles and the final index.
            List<DateTime> new_timeindex = new List<DateTime>();
            _DoProgress(true, false, 20, 20, "Reading Indexes From Files...");
            VideoFileFrameIndexTable index;
            
            //Split First File
            int split_startframe = -1;
            // Frame count of the first file after its head is cut off. It is passed to the split
            // as the known total.
            int first_file_total_frames = 0;

            //Split Last File
            int split_endframe = -1;

            //Read The Time Indexing
            VideoFileFrameIndexTable combined_index = null;
            // default(DateTime) is DateTime.MinValue, so the first readable file always passes the
            // overlap check below.
            DateTime last_file_time_index = default(DateTime);
            List<CameraRecordCatalog> duplicate_timeindex = new List<CameraRecordCatalog>();
            // A file whose index cannot be read is skipped here but stays in the catalog. It is
            // still joined, while none of its frames reach new_timeindex.
            for (int i = 0; i < catalog.Count; i++)
            {
                if( idx.ExtractIndex(catalog[i].DataFilePath, out index) )
                {
                    if( combined_index == null )
                    {
                        // The first index table that can be read becomes the header for the output
                        // clip. Its FPS drives the subtitle timing and the duration, and its TimeIndex
                        // is replaced once joining is done.
                        combined_index = index;
                    }
                    //If We Need To Trim This File
                    if (TrimVideo)
                    {
                        // Trimming is tied to catalog position 0, not to the first file whose
                        // index could be read.
                        if( i == 0)
                        {
                            //FIND START POSITION
                            if( !index.GetEqualOrGreaterThanPosition(bookmark.StartDate, out split_startframe) )
                            {
                                // 0 means no start split, since the split below only runs when
                                // split_startframe is greater than 0. The index is cut in either
                                // case.
                                split_startframe = 0;
                            }
                            index.RemoveBeginningToIndex(split_startframe);
                            first_file_total_frames = index.TimeIndex.Count;
                        }
                        // A lone file is both the first and the last, so it may be trimmed at
                        // both ends.
                        if (i == catalog.Count - 1)
                        {
                            //Find End Position
                            if (!index.GetEqualOrLessThanPosition(bookmark.EndDate, out split_endframe) )
                            {
                                // No frame at or before EndDate also yields 0, which means no end
                                // split.
                                split_endframe = 0;
                            }

                            // If the end position is already the last frame, nothing would be cut,
                            // so 0 marks "no end split", and the file and its index stay whole.
                            if( split_endframe == index.TimeIndex.Count - 1)
                            {
                                split_endframe = 0;
                            }

                            // For example, with 900 frames and EndDate matching frame 599, the
                            // index is cut at 599 and the file is split later. A match at 899 was
                            // already turned into 0 above.
                            if (split_endframe > 0)
                                index.RemoveAfterIndexToEnd(split_endframe);
                        }
                    }
                    //If We Haven't Already (or its a duplicate), Let's Add The New Time Index To The Array
                    if (index.TimeIndex[0] >= last_file_time_index)
                    {
                        // Kept only when the file starts at or after the last kept frame time;
                        // equal times pass. For example, if the previous file ends at 10:05:00 and
                        // this one starts at 10:04:30, this file is dropped.
                        new_timeindex.AddRange(index.TimeIndex); //O(n) Complexity
                        last_file_time_index = index.TimeIndex[index.TimeIndex.Count - 1]; //Track Time Of Last Added Record
                    }
                    else
                    {
                        //Remove File From Catalog So We Don't Wind Up With Duplicate Recordings (Sequences With Like Times).
                        duplicate_timeindex.Add(catalog[i]);
                        // A dropped last file takes its end split with it; the file then last is
                        // joined whole, as its frames were added above.
                        if (i == catalog.Count - 1)
                            split_endframe = 0;
                    }

                    //Calculate Percent Done And Report.
                    int percentdone = ValriRen.Utilities.Math.Percentage.CalculatePercentage(catalog.Count, i);
                    // Scaled to weight 40. _DoProgress returns true on cancel, so result turns
                    // false and the loop stops.
                    result = !_DoProgress(true, false, 40, percentdone, "Reading Index " + (i + 1).ToString() + " of " + catalog.Count);
                    if (!result)
                    {
                        break;
                    }
                }
            }

            // Removal waits until the loop ends so that the positions i, 0 and Count - 1 stay
            // stable while indexes are read.
            foreach(CameraRecordCatalog dupe in duplicate_timeindex)
            {
                catalog.Remove(dupe);
            }

            //Now Split Clip, Only If We're Supposed To.
            List<string> trimmed_files = new List<string>();
            // Skipped if index reading was cancelled. result then stays false and lands in the
            // "Split Failed" branch below.
            if (result && TrimVideo)
            {
                result = !_DoProgress(true, false, 60, 40, "Trimming Video Files...");
                if (result)
                {
                    string output_file = string.Empty;
                    //Split First File
                    if (split_startframe > 0)
                    {
                        // A start-only split: end frame 0, with the trimmed frame count as the
                        // known total.
                        result = _SplitFile(catalog[0].DataFilePath, split_startframe, 0, first_file_total_frames, out output_file);
                        if (result)
                        {
                            trimmed_files.Add(output_file);
                            // Repoints the catalog entry so the join reads the trimmed copy. The
                            // copy is recorded for deletion at the end.
                            catalog[0].DataFilePath = output_file;
                        }
                    }
                    //Split Last File
                    if (result && split_endframe > 0)
                    {
                        // Applies to whichever file is last after duplicates were removed.
                        // split_endframe was zeroed if the original last file was dropped.
                        result = _SplitFile(catalog[catalog.Count - 1].DataFilePath, 0, split_endframe, 0, out output_file);
                        if (result)
                        {
                            trimmed_files.Add(output_file);
                            catalog[catalog.Count - 1].DataFilePath = output_file;
                        }
                    }
                }
                else
                {
                    error += "Cancelled By User.";
                }
            }

            if (result)
            {
                // Weight 90 at 60 percent reports Progress 54.
                result = !_DoProgress(true, false, 90, 60, "Joining Video Files...");
                //Join The Clip Files
                string clip_outputfile = string.Empty;
                // A temporary clip in the server documents folder, named from the camera ID and
                // the first 12 characters of a new GUID, for example "7_xxxxxxxx-xxx.mp4".
                clip_outputfile = System.IO.Path.Combine(ValriRen.NVR.Utilities.General.GetServerMyDocumentsFolder(), bookmark.CameraID.ToString() + "_" + Guid.NewGuid().ToString().Substring(0, 12) + ".mp4");
                
                // If the subscriber cancelled, the join is skipped and result false leads to the
                // "Join Failed" branch.
                if (result)
                {
                    List<string> file_list = catalog.Select(cat => cat.DataFilePath).ToList();
                    // Files are joined in sorted catalog order. The total frame count is passed
                    // for progress.
                    result = _JoinFiles(file_list, clip_outputfile, new_timeindex.Count);
                }

                if (result)
                {
                    // Pass To Client : Timeindex And Frames, Generate SubTitle FIle
                    result = !_DoProgress(true, false, 100, 90, "Creating and Embedding Subtitles...");
                    
                    if (result)
                    {
                        string temp_subtitlevideoInput_path = string.Empty;
                        // The .srt sits beside the clip with the same base name.
                        string subtitle_filename = Path.Combine(Path.GetDirectoryName(clip_outputfile), Path.GetFileNameWithoutExtension(clip_outputfile) + ".srt");
                        if (CreateSubTitleFile(new_timeindex, combined_index.FPS, string.IsNullOrWhiteSpace(bookmark.CameraName) ? "Camera # " + bookmark.CameraNumber.ToString() : bookmark.CameraName , subtitle_filename))
                        {
                            //SubTitle It
                            string final_output_file = Path.Combine(Path.GetDirectoryName(clip_outputfile), bookmark.GetDefaulVideoFileName()); //For Storage Or Export
                            // A folder receives the bookmark's default file name inside it. Any
                            // other value is used as the full output path.
                            if (!string.IsNullOrEmpty(bookmark.OutputFilename))
                            {
                                if (ValriRen.Utilities.Folder.IsFolder(bookmark.OutputFilename))
                                {
                                    final_output_file = System.IO.Path.Combine(bookmark.OutputFilename, bookmark.GetDefaulVideoFileName());
                                }
                                else
                                {
                                    final_output_file = bookmark.OutputFilename;
                                }
                            }
                            //Delete If Exists
                            if (File.Exists(final_output_file))
                            {
                                try
                                {
                                    File.Delete(final_output_file);
                                }
                                catch (Exception)
                                { }
                            }
                            // If the subtitle write or the embed fails, clip_outputfile stays the
                            // joined file without subtitles, and the index below is appended to
                            // it.
                            if (_EmbedSubtitleFile(clip_outputfile, subtitle_filename, final_output_file, new_timeindex.Count))
                            {
                                temp_subtitlevideoInput_path = clip_outputfile; //Old File, Will Be Deleted Later
                                clip_outputfile = final_output_file; //New File, For Storage Or Export
                            }
                        }

                        //Continue Storage Or Export
                        combined_index.TimeIndex = new_timeindex;
                        combined_index.TotalFrames = new_timeindex.Count;
                        combined_index.DurationInSeconds = (decimal)combined_index.TotalFrames / combined_index.FPS;
                        Dictionary<string, string> extended_data = VideoBuilderAndIndexer.GetExtendedDataFromBookmark(bookmark);
                        foreach (var kvp in extended_data)
                        {
                            // Bookmark values overwrite existing keys of the same name.
                            combined_index.ExtendedData[kvp.Key] = kvp.Value;
                        }
                        
                        //Write The Index After The New File Is Created.
                        result = idx.AppendIndex(clip_outputfile, combined_index);

                        //Delete The Subtitle File, No Longer Needed.
                        try
                        {
                            File.Delete(subtitle_filename);
                            // Both deletes share one try block, so an exception from the first
                            // skips the second.
                            File.Delete(temp_subtitlevideoInput_path);
                        }
                        catch(Exception)
                        { }
                        // Reported with Completed set. Weight 100 at 90 percent gives Progress 90.
                        _DoProgress(true, true, 100, 90, "Completed");
                    }
                    else
                    {
                        error += "User Cancelled ";
                    }
                }
                else
                {
                    error += "Video File Join Failed ";
                }
            }
            else
            {
                error += "Video File Split Failed ";
            }

            //Delete The Trimmed Temporary Files, Only The Join Reads Them.
            foreach (string trimmed_file in trimmed_files)
            {
                // Runs whatever the outcome. The trimmed copies are only ever read by the join.
                try
                {
                    File.Delete(trimmed_file);
                }
                catch (Exception)
                { }
            }

            //DONE
            return result;
        }

        


        /// <summary>
        /// Writes one SRT cue per frame, each lasting 1000 / fps milliseconds with integer
        /// division. At 30 fps that is 33 ms, so 30 cues span 990 ms. fps must be positive. Returns
        /// false when there are no frames, since nothing is written, or when the write fails.
        /// </summary>
        private bool CreateSubTitleFile(List<DateTime> time_index, int fps, string message, string filename)
        {
            bool result = false;
            ValriRen.Utilities.File.TextFile file = new ValriRen.Utilities.File.TextFile();

            TimeSpan time = new TimeSpan(0, 0, 0, 0, 0);
            int milliseconds_per_frame = 1000 / fps;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < time_index.Count; i++)
            {
                // SRT timestamps use a comma before the milliseconds, as in 00:00:01,033.
                string starttime = time.ToString("hh\\:mm\\:ss\\,fff");
                time = time.Add(new TimeSpan(0, 0, 0, 0, milliseconds_per_frame));
                string endtime = time.ToString("hh\\:mm\\:ss\\,fff");

                // Each cue shows the message line, then that frame's recorded time.
                sb.Append((i+1).ToString() + Environment.NewLine + starttime + " --> " + endtime + Environment.NewLine + message + Environment.NewLine + time_index[i].ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING) + Environment.NewLine + Environment.NewLine);
            }

            if (sb.Length > 0)
            {
                result = file.WriteAll(filename, sb.ToString());
            }

            return result;
        }


        /// <summary>
        /// The return value only says whether the split started; success at completion is only
        /// reported through progress. outputfilename is set whenever the split started.
        /// </summary>
        private bool _SplitFile(string filename, int start_frame, int end_frame, int frame_total, out string outputfilename)
        {
            //Reset
            _autoreset = new AutoResetEvent(false);

            bool result = false;
            outputfilename = string.Empty;
            FFMPEGSplitVideoFile split = new FFMPEGSplitVideoFile();
            split.BuildProgress += f_BuildProgress;
            split.BuildComplete += f_BuildComplete;

            split.StartFrame = start_frame;
            split.EndFrame = end_frame;
            split.KnownTotalFramesofInputSource = frame_total;

            split.VideoInputFile = filename;
            // GetTempFileName creates an empty .tmp file. Because the extension says nothing about
            // the format, the output format is forced to mp4 on the next line.
            split.VideoOutputFile = System.IO.Path.GetTempFileName();
            split.FFMPEGParameters.OutputModifier["f"] = "mp4";
            string requestid;
            result = split.BeginSplit(out requestid);
            if (result)
            {
                _split_percentdone_rep_value += 10; //Increment By A Decent Amount.
                // Registered after BeginSplit returns, so earlier events for this ID are not
                // reported. A completion that arrives before WaitOne still leaves the
                // AutoResetEvent signalled, so the wait returns.
                _message_title[requestid] = new Tuple<string, int>("Trimming File : " + Path.GetFileName(filename), _split_percentdone_rep_value);
                _autoreset.WaitOne();
                outputfilename = split.VideoOutputFile;
            }
            return result;
        }


        /// <summary>
        /// Blocks until the join completes. Its progress is reported against weight 90.
        /// </summary>
        private bool _JoinFiles(List<string> files, string filename, int total_frames)
        {
            //Reset
            _autoreset = new AutoResetEvent(false);
            
            bool result = false;
            string requestid;

            FFMPEGJoinVideoFiles join = new FFMPEGJoinVideoFiles();
            join.KnownTotalFramesofInputSource = total_frames;
            join.BuildProgress += f_BuildProgress;
            join.BuildComplete += f_BuildComplete;

            join.VideoOutputFile = filename;
            join.InputVideoFiles = files;
            result = join.BeginJoin(out requestid);
            if (result)
            {
                _message_title[requestid] = new Tuple<string, int>("Joining Files", 90);
                _autoreset.WaitOne();
            }

            return result;
        }

        /// <summary>
        /// Blocks until the embed completes, writing to output_filename. Its progress is reported
        /// against weight 95.
        /// </summary>
        private bool _EmbedSubtitleFile(string video_filename, string subtitle_filename, string output_filename, int total_frames)
        {
            //Reset
            _autoreset = new AutoResetEvent(false);

            bool result = false;
            string requestid;

            FFMPEGEmbedSubtitleFile embed = new FFMPEGEmbedSubtitleFile();
            embed.VideoInputFile = video_filename;
            embed.VideoOutputFile = output_filename; //Default
            embed.SubTitleFilename = subtitle_filename;
            embed.KnownTotalFramesofInputSource = total_frames;
            embed.BuildProgress += f_BuildProgress;
            embed.BuildComplete += f_BuildComplete;
            result = embed.BeginEmbed(out requestid);
            if (result)
            {
                _message_title[requestid] = new Tuple<string, int>("Embedding Subtiltes", 95);
                _autoreset.WaitOne();
            }
            return result;
        }
        /// <summary>
        /// Reports success only when the build succeeded and reached 100 percent. The event is set
        /// even for unknown request IDs, which releases the waiting step. The cancel result of
        /// _DoProgress is ignored here.
        /// </summary>
        private void f_BuildComplete(object sender, VideoBuilder.BuildProgressEventArgs e)
        {
            if (_message_title.ContainsKey(e.RequestID))
            {
                _DoProgress((e.Success ? e.PercentDone >= 100 : false), false, _message_title[e.RequestID].Item2, e.PercentDone, _message_title[e.RequestID].Item1);
            }
            _autoreset.Set();
        }

        /// <summary>
        /// Scales FFMPEG percentages to the weight registered for the request. A cancel request
        /// from subscribers has no effect here.
        /// </summary>
        private void f_BuildProgress(object sender, VideoBuilder.BuildProgressEventArgs e)
        {
            if (_message_title.ContainsKey(e.RequestID))
            {
                _DoProgress(e.Success, false, _message_title[e.RequestID].Item2, e.PercentDone, _message_title[e.RequestID].Item1);
            }
        }



        ///
        /// PROGRESS
        /// 
        private void vdb_DatabaseBackupProgress(object sender, VideoDatabaseBackup.DatabaseBackupProgressEventArgs e)
        {
            // Maps backup progress onto weight 20 and passes a subscriber's cancel back to
            // VideoDatabaseBackup.
            e.Cancel = _DoProgress(e.Success, false, 20, e.Progress, e.Message);
            // A catalog step that reports failure cancels as well.
            e.Cancel = e.Cancel || !e.Success;
        }


        /// <summary>
        /// Converts a step's percent into the stage's share. For example, weight 40 at 50 percent
        /// reports 20. It then raises the event and returns the Cancel value the subscribers left
        /// on the args.
        /// </summary>
        private bool _DoProgress(bool success, bool completed, int overall_percentage_rep, int percent_done, string message)
        {
            //RETURN TRUE TO CANCEL, FALSE TO CONTINUE
            bool result = false;
            VideoDatabaseBackup.DatabaseBackupProgressEventArgs pea = new VideoDatabaseBackup.DatabaseBackupProgressEventArgs();
            pea.Success = success;
            pea.Completed = completed;
            // The step's share of its stage: percent_done percent of overall_percentage_rep; zero or less reports 0.
            pea.Progress = percent_done > 0 ? Convert.ToInt32(overall_percentage_rep * (percent_done / 100.00)) : 0;
            pea.Message = message;

            EventHandler<VideoDatabaseBackup.DatabaseBackupProgressEventArgs> handler = VideoDatabaseFastClipExtractorProgress;
            if (handler != null)
            {
                handler(this, pea);
            }
            result = pea.Cancel;

            return result;
        }
    }
}
