/*
 * Runs video database jobs on real recordings of synthetic frames. Record encodes numbered JPEG
 * frames at 10 a second into an indexed video and renames it to its V2 data file name.
 * DatabaseFolder lays out two such recordings and their day table the way a backup folder looks,
 * and Catalog builds the player's in-memory catalogue over given files. Database and Add build a
 * server database through VideoDatabaseHandler and commit DayTableCache. The cache is
 * process-wide, so ServerDatabase is created once and shared, and the "database" collection keeps
 * these tests from running in parallel. Frame and clip tests use the ffmpeg that FFMPEGResource
 * extracts, and Wait polls background jobs for up to 30 s.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRen.NVR.Database;
using ValriRen.NVR.FFMPEG;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.VideoDatabase.DataFileLenses;
using ValriRen.NVR.VideoDatabase.Search;
using Xunit;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.Tests
{
    /// <summary>
    /// Video database jobs (L3 day table files, L14 reading, extracting, backing up) on recordings
    /// made by the project's own writers: VideoBuilderAndIndexer builds an indexed video, named as a
    /// V2 data file by V2DataFileFormat; day tables are saved by DayTableFileManager.
    /// </summary>
    [Collection("database")]
    public class VideoDatabaseTests
    {
        /// <summary>
        /// Fixed start time; its date appears in the expected day table file names.
        /// </summary>
        static readonly DateTime T0 = new DateTime(2026, 2, 3, 10, 0, 0);
        const int CAM = 2;

        /// <summary>
        /// Draws a 160×120 blue frame with a white 30×30 square whose x moves 7 px per frame modulo
        /// 120, so frames differ; for example, i = 20 gives x = 140 % 120 = 20.
        /// </summary>
        internal static byte[] Jpeg(int i)
        {
            using (Bitmap bm = new Bitmap(160, 120))
            using (Graphics g = Graphics.FromImage(bm))
            {
                g.Clear(Color.FromArgb(30, 90, 150));
                g.FillRectangle(Brushes.White, (i * 7) % 120, 40, 30, 30);
                MemoryStream ms = new MemoryStream();
                bm.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        // A recording of CAM: frames at 10 a second from start, as the recorder leaves it in a datapath.
        internal static DatafileInfo Record(string folder, int record_id, DateTime start, int frames, int camera = CAM)
        {
            VideoBuilderAndIndexer builder = new VideoBuilderAndIndexer();
            Assert.True(builder.Start(camera, new System.Windows.Size(160, 120), false, folder));
            for (int i = 0; i < frames; i++)
            {
                int count;
                // Frame i is stamped start + 100 ms × i.
                Assert.True(builder.AddFrameToVideoBuild(Jpeg(i), start.AddMilliseconds(100 * i), out count));
            }
            Assert.True(builder.EndVideoBuild());
            // EndTime is the last frame's stamp: 20 frames end at start + 1900 ms.
            DatafileInfo dfi = new DatafileInfo { DBRecordID = record_id, FileType = DatafileTypes.Video, CameraNumber = camera, Codec = 0, StartTime = start, EndTime = start.AddMilliseconds(100 * (frames - 1)), FrameSize = "160x120", TotalFrames = frames };
            // Lenses and catalogues find a recording by this V2 file name, so the builder's output
            // is moved to it.
            File.Move(builder.VideoFileCreatorWorkingSet.VideoFileBuilder.VideoOutputFile, Path.Combine(folder, new V2DataFileFormat().CreateDatafilename(dfi)));
            return dfi;
        }

        // A database folder (the layout of a backup): two recordings back to back and their day table.
        static string DatabaseFolder()
        {
            return DatabaseFolder(T0, CAM);
        }

        internal static string DatabaseFolder(DateTime start, int camera)
        {
            string folder = TestFolders.NewFolder();
            DayTable dt = new DayTable();
            // Records 7 and 8; the first covers 0 to 1.9 s and the second starts at 2 s, so they
            // follow each other with one frame step between.
            foreach (DatafileInfo f in new[] { Record(folder, 7, start, 20, camera), Record(folder, 8, start.AddSeconds(2), 20, camera) })
            {
                List<DayTable> remainder;
                // The day table stores General.ConvertToDataID(1, record id), whereas Catalog
                // stores the raw record id.
                dt.Add(camera, f.StartTime, f.EndTime, General.ConvertToDataID(1, f.DBRecordID), out remainder);
            }
            // DataID names the day table file that is saved.
            dt.DataID = 1;
            new DayTableFileManager(folder).SaveDayTable(new List<DayTable> { dt });
            return folder;
        }

        // The player's clip path: its folder's recordings as references and day tables, catalogued by CatalogBuilder.
        static Dictionary<long, CameraRecordCatalog> Catalog(string folder, DateTime start, DateTime end, params DatafileInfo[] files)
        {
            Dictionary<long, DataFileReference> references = new Dictionary<long, DataFileReference>();
            DayTable dt = new DayTable();
            foreach (DatafileInfo f in files)
            {
                string file = Path.Combine(folder, new V2DataFileFormat().CreateDatafilename(f));
                VideoFileFrameIndexTable index;
                // The index is read back from the file, so the catalogue uses the times actually
                // recorded.
                Assert.True(VideoDatabaseBackup.GetIndexFromFile(file, out index));
                references[f.DBRecordID] = new DataFileReference { ReferenceID = f.DBRecordID, CameraID = index.CameraID, Filename = file, Index = index };
                List<DayTable> remainder;
                dt.Add(index.CameraID, index.TimeIndex[0], index.TimeIndex.Last(), f.DBRecordID, out remainder);
            }
            DayTableCollection collection = new DayTableCollection();
            collection.Add(1, dt);
            Dictionary<long, CameraRecordCatalog> catalog;
            // The day table goes in under id 1, both in the collection and in the dictionary
            // passed alongside it.
            Assert.True(new CatalogBuilder(new[] { "na" }).CreateCatalogIndex(CAM, start, end, out catalog, collection, new Dictionary<long, DayTable> { { 1, dt } }, references));
            return catalog;
        }

        // VideoBookmark's constructor sets its WPF Snapshot, which cannot run under Mono: the bookmark's data is set directly.
        static VideoBookmark Bookmark(string handler, DateTime start, DateTime end, string output)
        {
            // GetUninitializedObject skips every constructor, so each field the handlers read must
            // be set below; any field left out stays null or zero.
            VideoBookmark bookmark = (VideoBookmark)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(VideoBookmark));
            bookmark.ID = Guid.NewGuid().ToString();
            bookmark.CameraID = CAM;
            bookmark.CameraName = bookmark.SiteName = bookmark.CreatedbyUsername = string.Empty;
            bookmark.StartDate = start;
            bookmark.EndDate = end;
            bookmark.OutputFilename = output;
            bookmark.Properties = new BasicPropertyBag();
            // The handler type is stored under the constants' key, for example "backup" or "fast
            // clip".
            bookmark.Properties.Set(new ValriRen.NVR.Constants().BOOKMARKING.HANDLER_TYPE, handler);
            bookmark.SetImageLayoutParameters(new ImageLayoutParameters());
            return bookmark;
        }

        // A server database: one datapath, recordings at T0, T0+2s and T0+5min added the way the recorder adds them
        // (VideoDatabaseHandler.Add). One per test run: DayTableCache, which serves its day tables, is process-wide.
        static readonly Lazy<IORequestGroup> ServerDatabase = new Lazy<IORequestGroup>(() => Database(T0, T0.AddSeconds(2), T0.AddMinutes(5)));

        static IORequestGroup Database(params DateTime[] starts)
        {
            // Each call gets its own group name from a fresh Guid.
            IORequestGroup io = new IORequestGroup("VDB" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string datapath;
            // The data path is created with a 500 MB size.
            Assert.True(new SynchronousDatabaseHandler(io).CreateDataPath(TestFolders.NewFolder(), 500L * 1024 * 1024, out datapath).IsSuccess);
            VideoDatabaseHandler handler = new VideoDatabaseHandler(io);
            for (int i = 0; i < starts.Length; i++)
            {
                // Record ids are 100, 101, 102 and so on, one per start.
                Add(handler, 100 + i, starts[i]);
            }
            // Add only queues a recording for the day tables; Commit merges the queue, as a reader needs.
            DayTableCache.Commit();
            return io;
        }

        static void Add(VideoDatabaseHandler handler, int record_id, DateTime start)
        {
            ValriRen.NVR.Constants c = new ValriRen.NVR.Constants();
            string work = TestFolders.NewFolder();
            // The recording is made in its own work folder, and handler.Add is given the file from
            // there.
            DatafileInfo made = Record(work, record_id, start, 20);
            string file = Path.Combine(work, new V2DataFileFormat().CreateDatafilename(made));
            BasicPropertyBag bag = new BasicPropertyBag();
            // The bag carries what the recorder supplies for a finished recording; its values come
            // from the DatafileInfo just made.
            bag.Set(c.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME, file);
            bag.Set(c.DATABASE.VIDEO_BUFFERING.STARTTIME, made.StartTime);
            bag.Set(c.DATABASE.VIDEO_BUFFERING.ENDTIME, made.EndTime);
            bag.Set(c.DATABASE.VIDEO_BUFFERING.TOTAL_FRAMES, made.TotalFrames);
            bag.Set(c.DATABASE.VIDEO_BUFFERING.RESOLUTION, made.FrameSize);
            bag.Set(c.DATABASE.VIDEO_BUFFERING.CAMERAID, CAM);
            // The codec is given as the string "mpeg4" here, while the DatafileInfo holds 0.
            bag.Set(c.DATABASE.VIDEO_BUFFERING.CODEC, "mpeg4");
            bag.Set(c.DATABASE.VIDEO_BUFFERING.FILESIZE, new FileInfo(file).Length);
            Assert.True(handler.Add(bag).IsSuccess);
        }

        static string Ffmpeg()
        {
            string exe;
            Assert.True(new FFMPEGResource().ExtractFFMPEG(out exe));
            return exe;
        }

        /// <summary>
        /// Polls every 20 ms until done or ms elapses, then asks once more, so a condition met
        /// right at the timeout still counts.
        /// </summary>
        static bool Wait(Func<bool> done, int ms = 30000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < ms) Thread.Sleep(20);
            return done();
        }

        // L3
        [Fact]
        public void L3_DayTablesSavedAndLoadedByTheFileManagerAnswerDaysHoursMinutes()
        {
            string folder = TestFolders.NewFolder();
            DayTable first = new DayTable(), second = new DayTable();
            List<DayTable> remainder;
            // Record 11 spans 10:05 to 10:07 on T0's day in table 4; record 12 spans 30 s after
            // 03:00 the next day in table 5.
            first.Add(CAM, T0.AddMinutes(5), T0.AddMinutes(7), 11, out remainder);
            first.DataID = 4;
            second.Add(CAM, T0.AddDays(1).AddHours(3), T0.AddDays(1).AddHours(3).AddSeconds(30), 12, out remainder);
            second.DataID = 5;
            new DayTableFileManager(folder).SaveDayTable(new List<DayTable> { first, second });
            // The file name is built from the DataID and the date.
            Assert.True(File.Exists(Path.Combine(folder, "DAYTABLES", "Daytable_4_20260203.idx")));

            DayTableFileManager manager = new DayTableFileManager(folder);
            DayTableCollection collection;
            Assert.True(manager.LoadDayTableCollection(out collection));
            Assert.Equal(new[] { T0.Date, T0.Date.AddDays(1) }, collection.GetDates().OrderBy(d => d));
            DayTable loaded;
            Assert.True(manager.LoadDayTable(collection.GetDayTableID(T0)[0], out loaded));
            // Hour 10 holds a recording and hour 11 does not.
            Assert.True(loaded.GetHours(CAM)[10]);
            Assert.False(loaded.GetHours(CAM)[11]);
            bool[] minutes = loaded.GetMinutes(CAM, 10);
            // The minutes include the end minute: 10:05 to 10:07 marks 5, 6 and 7.
            Assert.Equal(new[] { 5, 6, 7 }, Enumerable.Range(0, 60).Where(m => minutes[m]));
            Assert.Equal(new List<long> { 11 }, loaded.GetDataIDs(CAM, 10, 6));

            // A recording that ends where the next begins is the one before the next
            first.Add(CAM, T0.AddMinutes(7), T0.AddMinutes(9), 13, out remainder);
            // Record 13 starts at 10:07, where record 11 ends, so the recording before 10:07 is
            // 11.
            Assert.Equal(new List<long> { 11 }, first.GetPreviousDataID(CAM, T0.AddMinutes(7)));
        }

        // Rule: two day table files of one date are merged into the one listed first on load; the other file goes
        [Fact]
        public void DayTableFilesOfOneDateAreMergedOnLoad()
        {
            string folder = TestFolders.NewFolder();
            DayTable first = new DayTable(), second = new DayTable();
            List<DayTable> remainder;
            first.Add(CAM, T0, T0.AddMinutes(1), 11, out remainder);
            first.DataID = 1;
            // The second table has the same date but another camera, so only the merge can bring
            // records 11 and 12 together.
            second.Add(CAM + 1, T0.AddHours(2), T0.AddHours(2).AddMinutes(1), 12, out remainder);
            second.DataID = 2;
            new DayTableFileManager(folder).SaveDayTable(new List<DayTable> { first, second });

            DayTableFileManager manager = new DayTableFileManager(folder);
            DayTableCollection collection;
            Assert.True(manager.LoadDayTableCollection(out collection));
            List<long> ids = collection.GetDayTableID(T0);
            Assert.Single(ids);
            DayTable merged;
            Assert.True(manager.LoadDayTable(ids[0], out merged));
            Assert.Equal(new long[] { 11, 12 }, merged.GetDataIDs().OrderBy(i => i));
            // Only one file is left on disk, named with the surviving table id.
            Assert.Equal(new[] { "Daytable_" + ids[0] + "_20260203.idx" }, manager.GetAllDayTableFiles().Select(Path.GetFileName));
        }

        // L14: catalogue a camera's time span (the player's in-memory day tables and data file references)
        [Fact]
        public void L14_CatalogBuilderCataloguesACamerasTimeSpan()
        {
            string folder = TestFolders.NewFolder();
            DatafileInfo first = Record(folder, 1, T0, 10), second = Record(folder, 2, T0.AddSeconds(5), 10);
            // The first recording covers 0 to 0.9 s and the second 5 to 5.9 s; the span from 0.3 s
            // to 6 s touches both.
            Dictionary<long, CameraRecordCatalog> catalog = Catalog(folder, T0.AddMilliseconds(300), T0.AddSeconds(6), first, second);
            List<CameraRecordCatalog> sorted = new VideoCatalogBuilder(string.Empty, null).SortAscending(catalog);
            // SortAscending puts the recordings in time order, record 1 before record 2.
            Assert.Equal(new[] { first, second }.Select(f => Path.Combine(folder, new V2DataFileFormat().CreateDatafilename(f))), sorted.Select(c => c.DataFilePath));
            Assert.All(sorted, c => Assert.Equal(CAM, c.DataFileInformation.CameraNumber));
        }

        // L14: frames through a data file lens and FrameExtraction.FrameExtractor, on into the next data file
        [Fact]
        public void L14_LensAndFrameExtractorReadFramesAcrossTwoDataFiles()
        {
            string folder = DatabaseFolder();
            IDatafileLens lens = new DatabaseFolderDatafileLens(folder);
            long id; string name; DatafileInfo dfi; VideoFileFrameIndexTable vindex; int position;
            // T0 + 1 s falls in record 7, which covers 0 to 1.9 s.
            Assert.True(lens.GetDatafile("r", CAM, T0.AddSeconds(1), out id, out name, out dfi, out vindex, out position));
            Assert.Equal(7, dfi.DBRecordID);
            // At 100 ms per frame, 1 s is frame index 10.
            Assert.Equal(10, position);

            ValriRen.NVR.VideoDatabase.FrameExtraction.IFrameExtractor extractor = new ValriRen.NVR.VideoDatabase.FrameExtraction.FrameExtractor();
            string ffmpeg = Ffmpeg();
            byte[] image; string message;
            Assert.True(extractor.GetFrame("r", CAM, ffmpeg, name, vindex, FramePlayer.PlayDirection.Forward, vindex.FPS, "mpeg4", position, 160, 120, out image, out message), message);
            // A JPEG starts with the bytes FF D8, so the second byte shows a JPEG came back.
            Assert.Equal(0xD8, image[1]);

            bool past_end;
            // Stepping forward from record 7's last stamp reaches record 8.
            Assert.True(lens.GetNextDatafile("r", CAM, vindex.TimeIndex.Last(), FramePlayer.PlayDirection.Forward, out vindex, out id, out name, out dfi, out past_end));
            Assert.Equal(8, dfi.DBRecordID);
            Assert.True(extractor.GetFrame("r", CAM, ffmpeg, name, vindex, FramePlayer.PlayDirection.Forward, vindex.FPS, "mpeg4", 0, 160, 120, out image, out message), message);
            // Nothing follows record 8: the call fails and reports past_end.
            Assert.False(lens.GetNextDatafile("r", CAM, vindex.TimeIndex.Last(), FramePlayer.PlayDirection.Forward, out vindex, out id, out name, out dfi, out past_end));
            Assert.True(past_end);
        }
    

        // L14: a segment across two data files extracted to a new indexed video (as VideoSectionExtractionHelper
        // runs it, with no bookmark: VideoBookmark's WPF snapshot cannot be serialized under Mono)
        [Fact]
        public void L14_SegmentExtractorWritesTheSpanToAnIndexedVideo()
        {
            string folder = TestFolders.NewFolder();
            // Record 1 covers 0 to 1.9 s and record 2 covers 2 to 3.9 s.
            DatafileInfo first = Record(folder, 1, T0, 20), second = Record(folder, 2, T0.AddSeconds(2), 20);
            DateTime start = T0.AddSeconds(1), end = T0.AddSeconds(3);
            VideoSegmentExtractor extractor = new VideoSegmentExtractor(Catalog(folder, start, end, first, second), null);
            extractor.ID = "segment";
            extractor.OutputFolder = TestFolders.NewFolder();
            VideoSegmentExtractor.ExtractionProgressEventArgs done = null;
            // Progress may be raised on another thread; only the completing event is kept.
            extractor.ExtractionProgress += (s, e) => { if (e.Completed) done = e; };

            Assert.True(extractor.Start(start, end));
            Assert.True(Wait(() => done != null), "no completion");
            Assert.True(done.Success, done.Message);
            VideoFileFrameIndexTable index;
            Assert.True(new VideoFileIndexer().ExtractIndex(extractor.VideoOutputFile, out index));
            Assert.Equal(start, index.TimeIndex[0]);
            Assert.Equal(end, index.TimeIndex.Last());
            // From 1 s to 3 s inclusive: frames 1.0 to 1.9 s give 10, and 2.0 to 3.0 s give 11, so
            // 21 in all.
            Assert.Equal(21, index.TotalFrames);
        }
    

        // L3: Commit hands the cache's busy flags back: a recording added after one (the server database's) still reaches its day-table file, and a second Commit returns
        [Fact]
        public void L3_RecordingAddedAfterACommitReachesItsDayTableFile()
        {
            IORequestGroup io = ServerDatabase.Value;
            // Three days after T0 is a date the shared database has no table for yet.
            DateTime day = T0.AddDays(3);
            Add(new VideoDatabaseHandler(io), 200, day);

            // Day table files live under VIDEO_DATABASE_FOLDER, which TestFolders points at the
            // run's temp folder, in a subfolder named by the group's DatabaseID.
            DayTableFileManager files = new DayTableFileManager(Path.Combine(new ValriRen.NVR.Constants().DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER, io.DatabaseID));
            DayTableCollection collection = null;
            // The file may be written after Add returns, so the test polls for it.
            Assert.True(Wait(() => files.LoadDayTableCollection(out collection) && collection.HasDayTableID(day.Date)), "no day-table file for the new day");
            // Commit runs on its own long-running task with a 10 s limit, so a Commit that never
            // returns fails the test instead of stopping the run.
            Assert.True(System.Threading.Tasks.Task.Factory.StartNew(() => DayTableCache.Commit(), System.Threading.Tasks.TaskCreationOptions.LongRunning).Wait(10000), "a second Commit never returned");
        }

        // Rule (DayTableCache merges each queued recording on its own): one whose day has a registered table that
        // cannot be loaded, queued with table creation off, is passed over, and the next in the batch reaches its table
        [Fact]
        public void DayTableCachePassesOverARecordingWhoseDayTableCannotLoad()
        {
            // Forces the shared database into being before the cache is used.
            Assert.NotNull(ServerDatabase.Value);
            DateTime lost = T0.AddDays(-30), next = T0.AddDays(-29);
            DayTableCollection collection;
            Assert.True(DayTableCache.GetDayTableCollection(out collection));
            // The lost date gets an empty table under a new id that is only added to the
            // collection; no file is written for it here.
            collection.Add(DayTableCache.GetNewDayTableID(), new DayTable { Date = lost });
            DayTableCache.SetDayTableCollection(collection);
            // The trailing false turns table creation off for this recording.
            DayTableCache.AddDataFileInfo(1, new DatafileInfo { CameraNumber = CAM, StartTime = lost, EndTime = lost.AddSeconds(1) }, string.Empty, false);
            DayTableCache.AddDataFileInfo(2, new DatafileInfo { CameraNumber = CAM, StartTime = next, EndTime = next.AddSeconds(1) });
            DayTableCache.Commit();
            DayTable dt;
            // The next recording's day still gets its table after the same Commit.
            Assert.True(DayTableCache.GetDayTable(next, out dt));
        }

        // L14: a database backed up to a folder by the backup bookmark handler; the player opens that folder
        [Fact]
        public void L14_BackupHandlerCopiesTheSpanToADatabaseFolder()
        {
            IORequestGroup io = ServerDatabase.Value;
            string output = TestFolders.NewFolder();
            VideoDatabaseBackupBookmarkExportHandler handler = new VideoDatabaseBackupBookmarkExportHandler { IOGroup = io };
            ValriRen.NVR.Networking.BookmarkProgress progress = new ValriRen.NVR.Networking.BookmarkProgress();
            VideoBookmark bookmark = Bookmark("backup", T0.AddSeconds(1), T0.AddSeconds(3), output);

            // The backup is polled with Wait, so it is not assumed to be finished when Start
            // returns.
            handler.Start(bookmark, progress);
            Assert.True(Wait(() => !handler.IsBusy() && !progress.IsBusy), "backup still running");
            Assert.True(progress.IsCompleted, progress.StatusMessage);
            Assert.True(handler.ExportedDataExists(bookmark));
            // The span from 1 s to 3 s touches the recordings at T0 and T0 + 2 s but not the one
            // at T0 + 5 min, so two data files are copied.
            Assert.Equal(2, Directory.GetFiles(output, "DF*.data").Length);

            IDatafileLens lens = new DatabaseFolderDatafileLens(output);
            long id; string name; DatafileInfo dfi; VideoFileFrameIndexTable vindex; int position;
            Assert.True(lens.GetDatafile("b", CAM, T0.AddSeconds(1), out id, out name, out dfi, out vindex, out position));
            // Whole files are copied, so the first index stamp is T0, not the span start.
            Assert.Equal(T0, vindex.TimeIndex[0]);
        }
    

        // L14: a clip joined from the database's files without re-encoding, with time subtitles and an index (fast clip handler)
        [Fact]
        public void L14_FastClipHandlerJoinsTheSpanIntoOneIndexedClip()
        {
            IORequestGroup io = ServerDatabase.Value;
            FastVideoClipBookmarkHandler handler = new FastVideoClipBookmarkHandler { IOGroup = io };
            handler.Adorner.DefaultOutputFolder = TestFolders.NewFolder();
            ValriRen.NVR.Networking.BookmarkProgress progress = new ValriRen.NVR.Networking.BookmarkProgress();
            List<int> reported = new List<int>();
            VideoBookmark bookmark = Bookmark("fast clip", T0.AddSeconds(1), T0.AddSeconds(3), "clip.mp4");

            handler.Start(bookmark, progress);
            // Completion is checked right after Start, so this handler finishes within Start.
            Assert.True(progress.IsCompleted, progress.StatusMessage);
            Assert.InRange(progress.Progress, 0, 100);
            VideoFileFrameIndexTable index;
            Assert.True(new VideoFileIndexer().ExtractIndex(Path.Combine(handler.Adorner.DefaultOutputFolder, "clip.mp4"), out index));
            // Forty frames are the two whole 20-frame recordings joined without re-encoding,
            // starting at T0 rather than at the 1 s span start.
            Assert.Equal(40, index.TotalFrames);
            Assert.Equal(T0, index.TimeIndex[0]);
        }
    

        // Rule: the player's one-based position names the frame shown, also at the last frame (bookmarks are taken from it)
        [Fact]
        public void FramePlayerPositionAtTheLastFrameNamesTheLastFrame()
        {
            FramePlayer player = new FramePlayer();
            player.FrameIndextable = new VideoFileFrameIndexTable();
            player.FrameIndextable.TimeIndex.AddRange(Enumerable.Range(0, 5).Select(i => T0.AddMilliseconds(100 * i)));
            // With five frames at 100 ms steps, position 4 gives 400 ms and position 1 gives 100
            // ms.
            player.SetCurrentPosition(4);
            Assert.Equal(T0.AddMilliseconds(400), player.GetFrameInformation(player.GetCurrentPosition()).Time);
            player.SetCurrentPosition(1);
            Assert.Equal(T0.AddMilliseconds(100), player.GetFrameInformation(player.GetCurrentPosition()).Time);
        }
    

        // Rule: in reverse the lens steps back to the previous data file, and attempts past the first one report the end
        [Fact]
        public void LensStepsBackToThePreviousDataFileInReverse()
        {
            IDatafileLens lens = new DatabaseFolderDatafileLens(DatabaseFolder());
            long id; string name; DatafileInfo dfi; VideoFileFrameIndexTable vindex; int position; bool past_end;
            // T0 + 3 s falls in record 8, which covers 2 to 3.9 s.
            Assert.True(lens.GetDatafile("r", CAM, T0.AddSeconds(3), out id, out name, out dfi, out vindex, out position));
            Assert.Equal(8, dfi.DBRecordID);
            Assert.True(lens.GetNextDatafile("r", CAM, vindex.TimeIndex[0], FramePlayer.PlayDirection.Reverse, out vindex, out id, out name, out dfi, out past_end));
            Assert.Equal(7, dfi.DBRecordID);
            // Nothing comes before record 7: the call fails and reports past_end.
            Assert.False(lens.GetNextDatafile("r", CAM, vindex.TimeIndex[0], FramePlayer.PlayDirection.Reverse, out vindex, out id, out name, out dfi, out past_end));
            Assert.True(past_end);
        }
    

        // Rule: a cancel given while the fast clip is still cataloguing ends the clip there
        [Fact]
        public void FastClipCancelledWhileCataloguingStopsThere()
        {
            VideoDatabaseFastClipExtractor extractor = new VideoDatabaseFastClipExtractor("cancel", ServerDatabase.Value);
            List<string> messages = new List<string>();
            // The handler cancels on every progress message, so the first message, sent while
            // cataloguing, stops the job.
            extractor.VideoDatabaseFastClipExtractorProgress += (s, e) => { messages.Add(e.Message); e.Cancel = true; };
            extractor.Start(Bookmark("fast clip", T0.AddSeconds(1), T0.AddSeconds(3), TestFolders.NewFolder()));
            Assert.DoesNotContain("Sorting Catalog..", messages);
            // The job stops before sorting, and its last message reports that cataloguing failed.
            Assert.Equal("Failed To Catalog Files ", messages.Last());
        }
    }
}
