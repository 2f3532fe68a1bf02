using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using GarvoDor;
using ValriRen.NVR.Database;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.VideoDatabase.Search;
using Xunit;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.Tests
{
    /// <summary>
    /// The player's jobs (P2-P10) through the layers below its windows (the UI helpers and windows name WPF
    /// types, which cannot load under Mono): LocalSearchFilePlayer with VideoFileTable as FilePlayerUIHelper
    /// joins them, LocalFolderPlayer, LocalDatabaseFolderPlayer with DatabaseFolderAccessMethod, and
    /// PlayerClipExtractionHelper's work. Files are made by the project's writers (VideoBuilderAndIndexer,
    /// V2DataFileFormat names, DayTableFileManager).
    /// </summary>
    public class PlayerTests
    {
        static readonly DateTime T0 = new DateTime(2026, 3, 4, 9, 30, 0);
        const int CAM = 3;

        // A recording of CAM at 10 frames a second, named as a V2 data file in folder.
        static string Record(string folder, int record_id, DateTime start, int frames)
        {
            return Path.Combine(folder, new V2DataFileFormat().CreateDatafilename(VideoDatabaseTests.Record(folder, record_id, start, frames, CAM)));
        }

        // A database backup folder: two recordings back to back and their day table.
        static string DatabaseFolder()
        {
            return VideoDatabaseTests.DatabaseFolder(T0, CAM);
        }

        // The next frame a database folder player hands its GotFrame listeners after act.
        static SearchImage Frame(LocalDatabaseFolderPlayer player, Action act)
        {
            SearchImage got = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                EventHandler<SearchFrameInformationArgs> h = (s, e) => { got = e.ImageData; done.Set(); };
                player.GotFrame += h;
                act();
                Assert.True(done.Wait(30000), "no frame");
                player.GotFrame -= h;
            }
            return got;
        }

        // The player's position is set on a pool thread, before its frame is fetched (under Mono the file and plain
        // folder players cannot fetch it: their call into FFMPEG.FrameExtractor crosses assemblies to an overload set
        // naming WPF types); a bookmark is taken once the position names the time.
        static LocalSearchFilePlayer.InFileBookmark BookmarkAt(Func<LocalSearchFilePlayer.InFileBookmark> take, DateTime time)
        {
            Stopwatch sw = Stopwatch.StartNew();
            LocalSearchFilePlayer.InFileBookmark bookmark = take();
            while ((bookmark == null || bookmark.FrameInformation == null || bookmark.FrameInformation.Time != time) && sw.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(20);
                bookmark = take();
            }
            Assert.Equal(time, bookmark.FrameInformation.Time);
            return bookmark;
        }

        static LocalSearchFilePlayer Open(string file)
        {
            LocalSearchFilePlayer player = new LocalSearchFilePlayer();
            player.SetDataFileName(file);
            player.GotFrame += (s, e) => { };
            return player;
        }

        // P2: an indexed file's days, hours, minutes, first day, camera and details (FilePlayerUIHelper._LoadFile)
        [Fact]
        public void P2_IndexedFileShowsItsDaysHoursMinutesCameraAndDetails()
        {
            string file = Record(TestFolders.NewFolder(), 1, T0.AddSeconds(55), 100);
            VideoFileFrameIndexTable index;
            Assert.True(new VideoFileIndexer().ExtractIndex(file, out index));
            VideoFileTable table = new VideoFileTable(index.CameraID);
            table.Convert(index.TimeIndex);

            Assert.Equal(CAM, index.CameraID);
            Assert.Equal(T0.Date, table.GetFirstDay().Date);
            Assert.Equal(new[] { T0.Day - 1 }, Enumerable.Range(0, 31).Where(d => table.GetDays(T0)[d]));
            Assert.Equal(new[] { 9 }, Enumerable.Range(0, 24).Where(h => table.GetHours(T0)[h]));
            Assert.Equal(new[] { 30, 31 }, Enumerable.Range(0, 60).Where(m => table.GetMinutes(T0)[m]));
            Assert.Equal("160x120", index.ExtendedData[new ValriRen.NVR.Constants().PLAYER.EXTENDEDDATAKEYS.RESOLUTION]);

            // Video over a new year: the first and last days are found in the months of their own years
            VideoFileTable years = new VideoFileTable(CAM);
            years.Convert(new List<DateTime> { new DateTime(2025, 12, 31, 23, 59, 0), new DateTime(2026, 1, 1, 0, 1, 0) });
            Assert.Equal(new DateTime(2025, 12, 31), years.GetFirstDay().Date);
            Assert.Equal(new DateTime(2026, 1, 1), years.GetLastDay().Date);
        }

        // P3: the frame at a chosen time through ffmpeg (FramePlayer and FrameExtractor as the database folder player
        // joins them), single steps both ways, then play on into the next data file
        [Fact]
        public void P3_FrameAtATimeStepsAndPlayOnIntoTheNextFile()
        {
            LocalDatabaseFolderPlayer player = new LocalDatabaseFolderPlayer(DatabaseFolder());
            SearchImage image = Frame(player, () => player.GetStartImage(CAM, T0.AddSeconds(1)));
            Assert.Equal(ImageState.ImageData, image.State);
            Assert.Equal(T0.AddSeconds(1), image.Time);
            using (Bitmap bm = new Bitmap(new MemoryStream(image.Data)))
            {
                Assert.Equal(160, bm.Width);
            }
            Assert.Equal(T0.AddMilliseconds(1100), Frame(player, () => player.Play(FramePlayer.PlayDirection.SingleForward)).Time);
            Assert.Equal(T0.AddMilliseconds(1000), Frame(player, () => player.Play(FramePlayer.PlayDirection.SingleReverse)).Time);

            List<DateTime> played = new List<DateTime>();
            using (ManualResetEventSlim next_file = new ManualResetEventSlim())
            {
                player.GotFrame += (s, e) => { lock (played) played.Add(e.ImageData.Time); if (e.ImageData.Time >= T0.AddSeconds(2)) next_file.Set(); };
                player.SetPlaySpeed(0);
                player.Play(FramePlayer.PlayDirection.Forward);
                Assert.True(next_file.Wait(30000), "play did not reach the next file");
                player.Stop();
            }
            lock (played)
            {
                Assert.Contains(T0.AddSeconds(2), played);
                Assert.True(played.Zip(played.Skip(1), (x, y) => y > x).All(b => b));
            }
        }

        // P4: a bookmark taken at the current position, renamed, saved into the file's index and found on reopening
        [Fact]
        public void P4_BookmarksAreSavedIntoTheFileAndFoundAfterReopening()
        {
            string file = Record(TestFolders.NewFolder(), 1, T0, 20);
            LocalSearchFilePlayer player = Open(file);
            player.GetStartImage(CAM, T0.AddMilliseconds(500));
            LocalSearchFilePlayer.InFileBookmark bookmark = BookmarkAt(player.GetBookmarkForCurrentPosition, T0.AddMilliseconds(500));
            bookmark.CameraID = CAM;
            bookmark.Description = "door";
            Assert.True(player.SaveBookmarks(new List<LocalSearchFilePlayer.InFileBookmark> { bookmark }));
            bookmark.Description = "front door";
            Assert.True(player.SaveBookmarks(new List<LocalSearchFilePlayer.InFileBookmark> { bookmark }));

            LocalSearchFilePlayer.InFileBookmark found = Open(file).GetBookmarks().Single();
            Assert.Equal("front door", found.Description);
            Assert.Equal(T0.AddMilliseconds(500), found.FrameInformation.Time);
        }

        // P5: notes edited in the file's index, a plain folder's index and a database folder are found after reopening
        [Fact]
        public void P5_ExtendedDataIsSavedAndFoundAfterReopening()
        {
            string folder = TestFolders.NewFolder();
            string file = Record(folder, 1, T0, 10);
            Assert.True(Open(file).UpdateExtendedData("notes", "gate left open"));
            VideoFileFrameIndexTable index;
            Assert.True(new VideoFileIndexer().ExtractIndex(file, out index));
            Assert.Equal("gate left open", index.ExtendedData["notes"]);

            LocalFolderPlayer folder_player = new LocalFolderPlayer();
            Assert.True(folder_player.LoadFolder(folder, m => false));
            folder_player.UpdateExtendedData("notes", "folder note");
            LocalFolderPlayer reopened = new LocalFolderPlayer();
            Assert.True(reopened.LoadFolder(folder, m => false));
            Assert.Equal("folder note", reopened.ExtendedData.GetAsString("notes", string.Empty));

            string database = DatabaseFolder();
            new LocalDatabaseFolderPlayer(database).UpdateExtendedData("notes", "database note");
            Assert.Equal("database note", new LocalDatabaseFolderPlayer(database).ExtendedData.GetAsString("notes", string.Empty));
        }

        // P6: a plain folder of data files is indexed (index saved), played, and its bookmarks saved as FolderPlayerUIHelper saves them
        [Fact]
        public void P6_PlainFolderIsIndexedAndItsBookmarksSaved()
        {
            string folder = TestFolders.NewFolder();
            Record(folder, 1, T0, 10);
            Record(folder, 2, T0.AddDays(1), 10);
            LocalFolderPlayer player = new LocalFolderPlayer();
            Assert.True(player.LoadFolder(folder, m => false));
            Assert.True(File.Exists(Path.Combine(folder, new ValriRen.NVR.Constants().PLAYER.FOLDERPLAYER.FILENAME_INDEX)));
            Assert.Equal(new[] { T0.Day - 1, T0.Day }, Enumerable.Range(0, 31).Where(d => player.DayTableCollection.GetDays(T0.Year, T0.Month)[d]));
            Assert.Equal(2, player.DataFileReferences.Count);
            LocalFolderPlayer reopened = new LocalFolderPlayer();
            Assert.True(reopened.LoadFolder(folder, m => false));
            Assert.Equal(2, reopened.DataFileReferences.Count);

            player.GotFrame += (s, e) => { };
            player.GetStartImage(CAM, T0.AddDays(1).AddMilliseconds(300));
            LocalSearchFilePlayer.InFileBookmark bookmark = BookmarkAt(player.GetBookmarkForCurrentPosition, T0.AddDays(1).AddMilliseconds(300));
            bookmark.Description = "second day";
            string list = Path.Combine(folder, "bookmarks.list");
            Assert.True(new ValriRen.Utilities.XML.Serialize().ToDisk(list, new List<LocalSearchFilePlayer.InFileBookmark> { bookmark }));
            LocalSearchFilePlayer.InFileBookmark found = new ValriRen.Utilities.XML.Serialize().FromDisk<List<LocalSearchFilePlayer.InFileBookmark>>(list).Single();
            Assert.Equal("second day", found.Description);
            Assert.Equal(T0.AddDays(1).AddMilliseconds(300), found.FrameInformation.Time);
        }

        // P7: a database backup folder: days, hours, minutes from its day tables, its data files and details found,
        // and the frame at a time in its second data file
        [Fact]
        public void P7_DatabaseFolderShowsItsDayTablesDetailsAndFrames()
        {
            string folder = DatabaseFolder();
            LocalDatabaseFolderPlayer player = new LocalDatabaseFolderPlayer(folder);
            DatabaseFolderAccessMethod access = new DatabaseFolderAccessMethod(player);
            DayTableCollection collection = access.GetDayTableCollection();
            Assert.Equal(new[] { T0.Day - 1 }, Enumerable.Range(0, 31).Where(d => collection.GetDays(T0.Year, T0.Month)[d]));
            DayTable dt;
            Assert.True(access.LoadDayTable(collection.GetDayTableID(T0)[0], out dt));
            Assert.True(dt.GetHours(CAM)[9]);
            Assert.Equal(new[] { 30 }, Enumerable.Range(0, 60).Where(m => dt.GetMinutes(CAM, 9)[m]));
            DatafileInfo info;
            IOResult found = access.FindData(General.ConvertToDataID(1, 8), out info);
            Assert.True(found.IsSuccess);
            Assert.Equal(T0.AddSeconds(2), info.StartTime);
            Assert.True(File.Exists(found.Properties.Get<string>("datapath", string.Empty)));
            Assert.Equal(folder, player.ExtendedData.GetAsString("Folder", string.Empty));

            SearchImage image = Frame(player, () => player.GetStartImage(CAM, T0.AddMilliseconds(2500)));
            Assert.Equal(ImageState.ImageData, image.State);
            Assert.Equal(T0.AddMilliseconds(2500), image.Time);
        }

        // P8: a clip from a database folder: its tables (DatabaseFolderPlayerUIHelper.ExtractClip), CatalogBuilder and
        // VideoSegmentExtractor (PlayerClipExtractionHelper's work) write an indexed MP4 that the player opens
        [Fact]
        public void P8_ClipExtractedFromADatabaseFolderOpensInThePlayer()
        {
            DateTime start = T0.AddSeconds(1), end = T0.AddSeconds(3);
            VideoSegmentExtractor extractor = new VideoSegmentExtractor(DatabaseFolderCatalog(start, end), null);
            extractor.ID = "clip";
            extractor.OutputFolder = TestFolders.NewFolder();
            VideoSegmentExtractor.ExtractionProgressEventArgs done = null;
            extractor.ExtractionProgress += (s, e) => { if (e.Completed) done = e; };
            Assert.True(extractor.Start(start, end));
            Stopwatch sw = Stopwatch.StartNew();
            while (done == null && sw.ElapsedMilliseconds < 60000) Thread.Sleep(20);
            Assert.True(done != null && done.Success, done == null ? "no completion" : done.Message);

            LocalSearchFilePlayer player = Open(extractor.VideoOutputFile);
            player.GetStartImage(CAM, end);
            Assert.Equal(end, BookmarkAt(player.GetBookmarkForCurrentPosition, end).FrameInformation.Time);
            VideoFileFrameIndexTable index;
            Assert.True(new VideoFileIndexer().ExtractIndex(extractor.VideoOutputFile, out index));
            Assert.Equal(start, index.TimeIndex[0]);

            // A recording of 25 frames a second (built as the README's example builds one) is sought at its own rate:
            // every frame of its second is found
            string file = Path.Combine(TestFolders.NewFolder(), "25fps.mp4");
            ValriRen.NVR.FFMPEG.VideoBuilder builder = new ValriRen.NVR.FFMPEG.VideoBuilder { VideoOutputFile = file, FrameRate = 25 };
            Assert.True(builder.BeginStreamBuild(out string request));
            index = new VideoFileFrameIndexTable { FPS = 25, CameraID = CAM, TotalFrames = 25, DurationInSeconds = 1 };
            for (int i = 0; i < 25; i++)
            {
                builder.StreamBuildImagesAdd(VideoDatabaseTests.Jpeg(i), out int count);
                index.TimeIndex.Add(T0.AddMilliseconds(40 * i));
            }
            Assert.True(builder.StreamBuildComplete(out string message), message);
            index.ExtendedData["resolution"] = "160x120";
            Assert.True(new VideoFileIndexer().AppendIndex(file, index));
            DatafileInfo info = new DatafileInfo { CameraNumber = CAM, StartTime = T0, EndTime = index.TimeIndex[24], TotalFrames = 25 };
            Dictionary<long, CameraRecordCatalog> catalog = new Dictionary<long, CameraRecordCatalog> { { 1, new CameraRecordCatalog(1, new DayTable.CameraRecord { CameraID = CAM, StartTime = T0, EndTime = info.EndTime }) { DataFilePath = file, DataFileInformation = info } } };
            VideoSegmentExtractor at_rate = new VideoSegmentExtractor(catalog, null) { ID = "fps", OutputFolder = TestFolders.NewFolder() };
            VideoSegmentExtractor.ExtractionProgressEventArgs at_rate_done = null;
            at_rate.ExtractionProgress += (s, e) => { if (e.Completed) at_rate_done = e; };
            Assert.True(at_rate.Start(T0, info.EndTime));
            sw.Restart();
            while (at_rate_done == null && sw.ElapsedMilliseconds < 60000) Thread.Sleep(20);
            Assert.True(at_rate_done != null && at_rate_done.Success, at_rate_done == null ? "no completion" : at_rate_done.Message);
            Assert.True(new VideoFileIndexer().ExtractIndex(at_rate.VideoOutputFile, out index));
            Assert.Equal(25, index.TotalFrames);
        }

        // A database folder's span catalogued as DatabaseFolderPlayerUIHelper.ExtractClip hands it to PlayerClipExtractionHelper.
        static Dictionary<long, CameraRecordCatalog> DatabaseFolderCatalog(DateTime start, DateTime end)
        {
            DayTableCollection collection; Dictionary<long, DayTable> records; Dictionary<long, DataFileReference> references;
            DatabaseFolderClipTables.Load(new DatabaseFolderAccessMethod(new LocalDatabaseFolderPlayer(DatabaseFolder())), CAM, start, end, out collection, out records, out references);
            Dictionary<long, CameraRecordCatalog> catalog;
            Assert.True(new CatalogBuilder(new[] { "na" }).CreateCatalogIndex(CAM, start, end, out catalog, collection, records, references));
            return catalog;
        }

        // P9: a fast clip (no re-encoding) of a plain folder's span, joined by ffmpeg with subtitles and an index
        [Fact]
        public void P9_FastClipOfAFolderSpanIsOneIndexedFile()
        {
            string folder = TestFolders.NewFolder();
            Record(folder, 1, T0, 20);
            Record(folder, 2, T0.AddSeconds(2), 20);
            LocalFolderPlayer player = new LocalFolderPlayer();
            Assert.True(player.LoadFolder(folder, m => false));
            VideoBookmark bookmark = Bookmark(T0.AddSeconds(1), T0.AddSeconds(3), Path.Combine(TestFolders.NewFolder(), "clip.mp4"));
            Dictionary<long, CameraRecordCatalog> catalog;
            Assert.True(new CatalogBuilder(new[] { "na" }).CreateCatalogIndex(CAM, bookmark.StartDate, bookmark.EndDate, out catalog, player.DayTableCollection, player.DayTableRecords, player.DataFileReferences));

            Assert.True(new VideoDatabaseFastClipExtractor("player", null).Start(bookmark, catalog));
            VideoFileFrameIndexTable index;
            Assert.True(new VideoFileIndexer().ExtractIndex(bookmark.OutputFilename, out index));
            Assert.Equal(40, index.TotalFrames);
            Assert.Equal(T0, index.TimeIndex[0]);
            // A first file whose index cannot be read is joined, and the clip's index starts at the next file
            CameraRecordCatalog first = catalog.Values.OrderBy(c => c.CameraRecord.StartTime).First();
            File.Copy(first.DataFilePath, first.DataFilePath = Path.Combine(TestFolders.NewFolder(), "bare.data"));
            Assert.True(new VideoFileIndexer().RemoveIndex(first.DataFilePath));
            Assert.True(new VideoDatabaseFastClipExtractor("player", null).Start(bookmark, catalog));
            Assert.True(new VideoFileIndexer().ExtractIndex(bookmark.OutputFilename, out index));
            Assert.Equal(T0.AddSeconds(2), index.TimeIndex[0]);

            // Trimmed: a span within one file is cut at both ends, and an end past the last file's last frame keeps
            // that file and its index whole
            foreach (var span in new[] { Tuple.Create(T0.AddSeconds(0.5), T0.AddSeconds(1), 6), Tuple.Create(T0.AddSeconds(1), T0.AddSeconds(5), 30) })
            {
                bookmark = Bookmark(span.Item1, span.Item2, Path.Combine(TestFolders.NewFolder(), "trimmed.mp4"));
                Assert.True(new CatalogBuilder(new[] { "na" }).CreateCatalogIndex(CAM, bookmark.StartDate, bookmark.EndDate, out catalog, player.DayTableCollection, player.DayTableRecords, player.DataFileReferences));
                Assert.True(new VideoDatabaseFastClipExtractor("player", null) { TrimVideo = true }.Start(bookmark, catalog));
                Assert.True(new VideoFileIndexer().ExtractIndex(bookmark.OutputFilename, out index));
                Assert.Equal(span.Item3, index.TotalFrames);
                Assert.Equal(span.Item1, index.TimeIndex[0]);
                // The trimmed copies that the join read are deleted
                Assert.All(catalog.Values, c => Assert.Equal(c.DataFilePath.StartsWith(folder), File.Exists(c.DataFilePath)));
            }

            // Trimmed, a last file that repeats earlier times is dropped with its end cut: the file before it is joined
            // whole, up to the last frame its index names
            folder = TestFolders.NewFolder();
            Record(folder, 1, T0, 20);
            Record(folder, 2, T0.AddSeconds(1), 20);
            player = new LocalFolderPlayer();
            Assert.True(player.LoadFolder(folder, m => false));
            bookmark = Bookmark(T0, T0.AddSeconds(2.5), Path.Combine(TestFolders.NewFolder(), "overlap.mp4"));
            Assert.True(new CatalogBuilder(new[] { "na" }).CreateCatalogIndex(CAM, bookmark.StartDate, bookmark.EndDate, out catalog, player.DayTableCollection, player.DayTableRecords, player.DataFileReferences));
            Assert.Equal(2, catalog.Count);
            Assert.True(new VideoDatabaseFastClipExtractor("player", null) { TrimVideo = true }.Start(bookmark, catalog));
            Assert.True(new VideoFileIndexer().ExtractIndex(bookmark.OutputFilename, out index));
            Assert.Equal(20, index.TotalFrames);
            Assert.True(new ValriRen.NVR.FFMPEG.FFMPEGResource().ExtractFFMPEG(out string ffmpeg));
            Assert.True(ValriRen.NVR.FFMPEG.FrameExtractor.ExtractFrames(ffmpeg, bookmark.OutputFilename, "mpeg4", ValriRen.NVR.FFMPEG.FrameExtractor.ConvertPositionToSeconds(index.FPS, 19), 0, 0, 1, out byte[] last, out string log), log);
        }

        // VideoBookmark's constructor sets its WPF Snapshot, which cannot run under Mono: its data is set directly.
        static VideoBookmark Bookmark(DateTime start, DateTime end, string output)
        {
            VideoBookmark bookmark = (VideoBookmark)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(VideoBookmark));
            bookmark.ID = Guid.NewGuid().ToString();
            bookmark.CameraID = CAM;
            bookmark.CameraName = bookmark.SiteName = bookmark.CreatedbyUsername = string.Empty;
            bookmark.StartDate = start;
            bookmark.EndDate = end;
            bookmark.OutputFilename = output;
            bookmark.Properties = new BasicPropertyBag();
            bookmark.SetImageLayoutParameters(new ImageLayoutParameters());
            return bookmark;
        }

        // Rule (PlayerClipExtractionHelper waits for the extractor's completion only when Start began): an extractor
        // that cannot start (its output folder is missing) returns false and never reports completion
        [Fact]
        public void SegmentExtractorThatCannotStartNeverReportsCompletion()
        {
            VideoSegmentExtractor extractor = new VideoSegmentExtractor(DatabaseFolderCatalog(T0, T0.AddSeconds(1)), null);
            extractor.ID = "clip";
            extractor.OutputFolder = Path.Combine(TestFolders.Root, "missing");
            bool reported = false;
            extractor.ExtractionProgress += (s, e) => reported = true;
            Assert.False(extractor.Start(T0, T0.AddSeconds(1)));
            Thread.Sleep(300);
            Assert.False(reported);
        }

        // Rule (FilePlayerUIHelper forwards frames that lie in no indexed minute, so its busy flag clears): the file
        // player's Error frame carries no time, and the file's minute table holds no frames for it
        [Fact]
        public void FilePlayerErrorFrameLiesInNoIndexedMinute()
        {
            string file = Record(TestFolders.NewFolder(), 1, T0, 10);
            VideoFileFrameIndexTable index;
            Assert.True(new VideoFileIndexer().ExtractIndex(file, out index));
            VideoFileTable table = new VideoFileTable(index.CameraID);
            table.Convert(index.TimeIndex);
            LocalSearchFilePlayer player = new LocalSearchFilePlayer();
            player.SetDataFileName(file + ".gone");
            SearchImage error = null;
            player.GotFrame += (s, e) => error = e.ImageData;
            player.GetStartImage(CAM, T0);
            Assert.Equal(ImageState.Error, error.State);
            Assert.Empty(table.GetFrames(error.Time));
        }
    }
}
