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
    public class VideoDatabaseTests
    {
        static readonly DateTime T0 = new DateTime(2026, 2, 3, 10, 0, 0);
        const int CAM = 2;

        // L3
        [Fact]
        public void L3_DayTablesSavedAndLoadedByTheFileManagerAnswerDaysHoursMinutes()
        {
            string folder = TestFolders.NewFolder();
            DayTable first = new DayTable(), second = new DayTable();
            List<DayTable> remainder;
            first.Add(CAM, T0.AddMinutes(5), T0.AddMinutes(7), 11, out remainder);
            first.DataID = 4;
            second.Add(CAM, T0.AddDays(1).AddHours(3), T0.AddDays(1).AddHours(3).AddSeconds(30), 12, out remainder);
            second.DataID = 5;
            new DayTableFileManager(folder).SaveDayTable(new List<DayTable> { first, second });
            Assert.True(File.Exists(Path.Combine(folder, "DAYTABLES", "Daytable_4_20260203.idx")));

            DayTableFileManager manager = new DayTableFileManager(folder);
            DayTableCollection collection;
            Assert.True(manager.LoadDayTableCollection(out collection));
            Assert.Equal(new[] { T0.Date, T0.Date.AddDays(1) }, collection.GetDates().OrderBy(d => d));
            DayTable loaded;
            Assert.True(manager.LoadDayTable(collection.GetDayTableID(T0)[0], out loaded));
            Assert.True(loaded.GetHours(CAM)[10]);
            Assert.False(loaded.GetHours(CAM)[11]);
            bool[] minutes = loaded.GetMinutes(CAM, 10);
            Assert.Equal(new[] { 5, 6, 7 }, Enumerable.Range(0, 60).Where(m => minutes[m]));
            Assert.Equal(new List<long> { 11 }, loaded.GetDataIDs(CAM, 10, 6));
        }

        // Rule: the player's one-based position names the frame shown, also at the last frame (bookmarks are taken from it)
        [Fact]
        public void FramePlayerPositionAtTheLastFrameNamesTheLastFrame()
        {
            FramePlayer player = new FramePlayer();
            player.FrameIndextable = new VideoFileFrameIndexTable();
            player.FrameIndextable.TimeIndex.AddRange(Enumerable.Range(0, 5).Select(i => T0.AddMilliseconds(100 * i)));
            player.SetCurrentPosition(4);
            Assert.Equal(T0.AddMilliseconds(400), player.GetFrameInformation(player.GetCurrentPosition()).Time);
            player.SetCurrentPosition(1);
            Assert.Equal(T0.AddMilliseconds(100), player.GetFrameInformation(player.GetCurrentPosition()).Time);
        }
    }
}
