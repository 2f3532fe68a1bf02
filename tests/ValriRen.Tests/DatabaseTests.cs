/*
 * Tests the database layer on temp folders: datapaths and their records through
 * SynchronousDatabaseHandler, serialized objects, the video buffer and its purge, day tables built
 * from data file names, the V2 file name format, placeholders, record id allocation, and the
 * master index and system table across reloads. Info and WriteDataFile build records and
 * zero-filled files whose names come from V2DataFileFormat, so code that reads records from names
 * can find them. NewDatabase gives each test its own database id, an empty master index and one
 * new datapath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRen.NVR;
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.Utilities;
using Xunit;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.Tests
{
    /// <summary>
    /// The database jobs (L1, L2, L3) and the rules they rest on, on temp folders (TestFolders points
    /// the folders of Constants that the static caches read at the run's own folder).
    /// </summary>
    // The database caches (master index, system table, record ids) are process-wide: the two database
    // classes take turns.
    [Collection("database")]
    public class DatabaseTests
    {
        /// <summary>
        /// Starts at 10:15, so the 90-second clip built from it in L3 covers minutes 15 and 16 of
        /// hour 10 and leaves minute 17 empty.
        /// </summary>
        static readonly DateTime T0 = new DateTime(2026, 3, 4, 10, 15, 0);

        /// <summary>
        /// Every record is camera 3, codec 1, 640x480 and 25 frames; only id, type and times vary.
        /// EndTime is start plus seconds, e.g. Info(1, Video, T0, 90) ends at 10:16:30.
        /// </summary>
        static DatafileInfo Info(int id, DatafileTypes type, DateTime start, int seconds)
        {
            return new DatafileInfo { DBRecordID = id, FileType = type, CameraNumber = 3, Codec = 1, StartTime = start, EndTime = start.AddSeconds(seconds), FrameSize = "640x480", TotalFrames = 25 };
        }

        static string WriteDataFile(string folder, DatafileInfo dfi, int size)
        {
            // Only the name carries the record; the contents are size zero bytes.
            string name = new V2DataFileFormat().CreateDatafilename(dfi);
            File.WriteAllBytes(Path.Combine(folder, name), new byte[size]);
            return name;
        }

        [Serializable]
        public class Note { public string Text; }

        /// <summary>
        /// A database with an empty master index of its own (the cache keeps the last database's
        /// datapaths when a database has none on disk) and one new datapath of the minimum size.
        /// </summary>
        static SynchronousDatabaseHandler NewDatabase(out string datapath)
        {
            // A fresh id per call keeps each test's datapaths out of the other databases' master
            // indexes.
            string database_id = "DB" + Guid.NewGuid().ToString("N").ToUpper();
            new MasterIndexReaderWriter().Save(database_id, new List<DatapathInformation>());
            var db = new SynchronousDatabaseHandler(new IORequestGroup(database_id));
            db.TemporaryWorkFolder = TestFolders.NewFolder();
            // The datapath is created at the minimum free space, which L1 then reads back as the
            // total size.
            Assert.True(db.CreateDataPath(TestFolders.NewFolder(), (long)new Constants().DATABASE.DATAPATH_MINIMUM_FREE_SPACE, out datapath).IsSuccess);
            return db;
        }

        [Fact]
        public void L1_DatapathCreateAddFindListDeleteSpaceAndSerializedData()
        {
            string datapath;
            var db = NewDatabase(out datapath);
            long max = new Constants().DATABASE.DATAPATH_MINIMUM_FREE_SPACE;

            // The clip starts in the work folder; AddData takes it by this full path, and
            // afterwards it is looked up inside the datapath under found.Datafilename.
            string source = Path.Combine(db.TemporaryWorkFolder, "clip.mp4");
            File.WriteAllBytes(source, new byte[1000]);
            DatafileInfo clip = Info(0, DatafileTypes.Video, T0, 60);
            clip.Datafilename = source;
            IOResult added = db.AddData(clip);
            Assert.True(added.IsSuccess, added.Message);
            // The new record's id comes back in the result's properties; 0 is the default if it is
            // missing.
            long data_id = added.Properties.Get<long>("data_id", 0);

            DatafileInfo found;
            Assert.True(db.FindData(data_id, out found).IsSuccess);
            Assert.Equal(1000, found.FileSize);
            Assert.Equal(T0, found.StartTime);
            // A list of ids with one that has no record fails wherever that id stands
            int datapath_id, record_id;
            // A data id packs the datapath id and record id; the list form of FindData needs them
            // apart. Record ids 1000 past this one are absent in a fresh datapath.
            General.ConvertFromDataID(data_id, out datapath_id, out record_id);
            List<DatafileInfo> several;
            Assert.False(db.FindData(datapath_id, new[] { record_id, record_id + 1000 }, out several).IsSuccess);
            Assert.False(db.FindData(datapath_id, new[] { record_id + 1000, record_id }, out several).IsSuccess);

            long total, free;
            // Total is the size the datapath was made with; free falls by exactly the 1000-byte
            // clip.
            db.GetDatabaseSpaceInformation(out total, out free);
            Assert.Equal(max, total);
            Assert.Equal(max - 1000, free);

            long note_id = db.SaveSerializedData(new Note { Text = "first" }).Properties.Get<long>("data_id", 0);
            Note note;
            Assert.True(db.LoadSerializedData(note_id, out note).IsSuccess);
            Assert.Equal("first", note.Text);

            DatafileInfo[] listed;
            // The listing holds the clip and the saved note, which comes back typed Other; sorting
            // makes the check independent of listing order.
            Assert.True(db.FindData(datapath, out listed).IsSuccess);
            Assert.Equal(new[] { DatafileTypes.Video, DatafileTypes.Other }, listed.Select(f => f.FileType).OrderBy(t => t).ToArray());

            // With true the file is removed from the datapath as well as the record.
            Assert.True(db.DeleteData(data_id, true).IsSuccess);
            Assert.False(File.Exists(Path.Combine(datapath, found.Datafilename)));
            Assert.False(db.FindData(data_id, out found).IsSuccess);

            // With two placeholders the long validation passes, and fails once one other than the last checked is not blank
            var io = new FileSystemIO();
            for (int i = 0; i < 2; i++)
            {
                // A placeholder takes a start time far in the past and zero length;
                // GetNextDataFileName names it.
                Assert.True(io.CreateEmptyDataFile(Path.Combine(datapath, io.GetNextDataFileName(datapath, Info(0, DatafileTypes.Placeholder, new DateTime(1900, 1, 1), 0)))));
            }
            IOResult valid = db.LongDataPathValidation(datapath);
            Assert.True(valid.IsSuccess, valid.Message);
            DatafileInfo[] placeholders;
            Assert.True(db.FindPlaceholders(datapath, out placeholders).IsSuccess);
            // One non-zero byte written into the first placeholder found is enough to fail
            // validation.
            using (var f = File.OpenWrite(Path.Combine(datapath, placeholders[0].Datafilename)))
            {
                f.WriteByte(7);
            }
            Assert.False(db.LongDataPathValidation(datapath).IsSuccess);
        }

        [Fact]
        public void L1_UpdateSerializedDataReplacesTheOldRecord()
        {
            string datapath;
            var db = NewDatabase(out datapath);
            long old_id = db.SaveSerializedData(new Note { Text = "old" }).Properties.Get<long>("data_id", 0);

            // The replacement gets a new data id, read from the result rather than reusing old_id.
            IOResult updated = db.UpdateSerializedData(old_id, new Note { Text = "new" });
            Assert.True(updated.IsSuccess);
            Note note;
            db.LoadSerializedData(updated.Properties.Get<long>("data_id", 0), out note);
            Assert.Equal("new", note.Text);
            // The old record's file may still be present when the call returns, so the test polls
            // up to 100 times 20 ms, two seconds in all, before asserting a single .data file.
            for (int i = 0; i < 100 && Directory.GetFiles(datapath, "*.data").Length > 1; i++)
            {
                Thread.Sleep(20);
            }
            Assert.Single(Directory.GetFiles(datapath, "*.data"));
        }

        [Fact]
        public void L2_VideoBufferAddFindNextDeleteCount()
        {
            string folder = TestFolders.NewFolder();
            // The property bag keys used both to add records and to read found ones.
            var keys = new Constants().DATABASE.VIDEO_BUFFERING;
            var buffer = new FileNameIndexedVideoBuffering();
            var ids = new List<long>();
            // Two one-minute recordings back to back, same camera and codec.
            for (int i = 0; i < 2; i++)
            {
                string recording = Path.Combine(folder, "rec" + i + ".mp4");
                File.WriteAllBytes(recording, new byte[10]);
                var bag = new BasicPropertyBag();
                bag.Set(keys.OUTPUT_FILENAME, recording);
                bag.Set(keys.STARTTIME, T0.AddMinutes(i));
                bag.Set(keys.ENDTIME, T0.AddMinutes(i + 1));
                bag.Set(keys.CAMERAID, 5);
                bag.Set(keys.RESOLUTION, "640x480");
                bag.Set(keys.CODEC, "MPEG4");
                ids.Add(buffer.Add(bag));
            }
            Assert.Equal(2, buffer.GetRecordCount());

            var first = buffer.FindNext();
            var second = buffer.FindNext();
            // FindNext's order is not assumed: both sides are sorted before they are compared.
            Assert.Equal(ids.OrderBy(i => i), new[] { first, second }.Select(b => b.Get<long>(keys.BUFFER_DB_ID, 0)).OrderBy(i => i));
            Assert.Equal(5, first.Get<int>(keys.CAMERAID, 0));
            Assert.Equal("MPEG4", first.Get<string>(keys.CODEC, ""));

            buffer.Delete(ids[0]);
            Assert.Equal(1, buffer.GetRecordCount());
        }

        [Fact]
        public void L2_PurgeDeletesTheOldestOverTheLimit()
        {
            string folder = TestFolders.NewFolder();
            // Purge only looks at registered buffer paths.
            VideoBufferPathsCache.AddPath(folder);
            var files = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                files.Add(Path.Combine(folder, "old" + i + ".bin"));
                using (var f = File.Create(files[i]))
                {
                    f.SetLength(20L * 1024 * 1024 * 1024); // sparse: 60 GB stored against the 50 GB limit
                }
                // Spaces the files' times apart so the first one is clearly the oldest.
                Thread.Sleep(50);
            }
            string message = new VideoBufferMaintainance().Purge(m => false);
            // Deleting one 20 GB file brings 60 GB down to 40 GB, under the limit, so the other
            // two stay.
            Assert.Contains("over limit files deleted :1", message);
            Assert.Equal(new[] { false, true, true }, files.Select(File.Exists));
            // Removes the large files so they do not stay in the temp folder.
            files.ForEach(File.Delete);
        }

        [Fact]
        public void L3_DayTablesFromTheDatabaseDates()
        {
            string folder = TestFolders.NewFolder();
            WriteDataFile(folder, Info(1, DatafileTypes.Video, T0, 90), 10);
            // Starts 30 seconds before midnight and runs 60 seconds, so it ends on the next day.
            WriteDataFile(folder, Info(2, DatafileTypes.Video, new DateTime(2026, 3, 6, 23, 59, 30), 60), 10);
            // The placeholder's date is not among the distinct dates asserted below.
            WriteDataFile(folder, Info(3, DatafileTypes.Placeholder, new DateTime(1900, 1, 1), 0), 10);
            var format = new V2DataFileFormat();
            List<DateTime> dates;
            Assert.True(format.GetDistinctDates(folder, out dates));
            // Only start dates are listed; the second clip's end day is not.
            Assert.Equal(new[] { T0.Date, new DateTime(2026, 3, 6) }, dates.OrderBy(d => d));

            DatafileInfo[] video;
            format.FindDataFile(folder, new[] { DatafileTypes.Video }, out video);
            var collection = new DayTableCollection();
            var tables = new List<DayTable>();
            foreach (DatafileInfo f in video.OrderBy(f => f.StartTime))
            {
                var table = new DayTable();
                List<DayTable> remainder;
                // Data id built from datapath 1 and the record id. Add returns any part of the
                // clip past the table's day in remainder, so the midnight clip yields a second
                // table.
                table.Add(f.CameraNumber, f.StartTime, f.EndTime, General.ConvertToDataID(1, f.DBRecordID), out remainder);
                foreach (DayTable t in new[] { table }.Concat(remainder))
                {
                    // Each table, remainder included, gets its own id so GetDays sees all of them.
                    collection.Add(collection.GetNewDaytableID(), t);
                    tables.Add(t);
                }
            }
            // Day 7 appears only through the remainder table of the midnight clip.
            Assert.Equal(new[] { 4, 6, 7 }, Enumerable.Range(1, 31).Where(d => collection.GetDays(2026, 3)[d - 1]));
            Assert.True(tables[0].MinuteHasData(3, 10, 16));
            Assert.False(tables[0].MinuteHasData(3, 10, 17));
            // Camera 3, hour 10, minute 15 holds just the first clip's data id.
            Assert.Equal(new[] { General.ConvertToDataID(1, 1) }, tables[0].GetDataIDs(3, 10, 15));
            // tables[2] is the remainder, covering 00:00:00 to 00:00:30 of the next day.
            Assert.True(tables[2].MinuteHasData(3, 0, 0));
            // Both halves of the split clip carry the same data id.
            Assert.Equal(tables[1].GetDataIDs(3), tables[2].GetDataIDs(3));
        }

        [Fact]
        public void V2FileNamePayloadRoundTrip()
        {
            var format = new V2DataFileFormat();
            DatafileInfo written = Info(1234567, DatafileTypes.Other, new DateTime(2026, 12, 31, 23, 59, 58, 123), 1);
            string name = format.CreateDatafilename(written);
            Assert.Equal(58, Path.GetFileNameWithoutExtension(name).Length - 2);

            DatafileInfo read;
            Assert.True(format.ParseDataFilename(name, out read));
            // Every field comes back, start time to the millisecond and codec as a byte.
            Assert.Equal(new object[] { 1234567, DatafileTypes.Other, 3, (byte)1, written.StartTime, written.EndTime, "640x480", 25 },
                new object[] { read.DBRecordID, read.FileType, read.CameraNumber, read.Codec, read.StartTime, read.EndTime, read.FrameSize, read.TotalFrames });
            // Removing three characters from position 50 makes the name unparseable.
            Assert.False(format.ParseDataFilename(name.Remove(50, 3), out read));
        }

        [Fact]
        public void PlaceholderDetection()
        {
            string folder = TestFolders.NewFolder();
            var io = new FileSystemIO();
            string placeholder = Path.Combine(folder, io.GetNextDataFileName(folder, Info(0, DatafileTypes.Placeholder, new DateTime(1900, 1, 1), 0)));
            // A data file created empty counts as a placeholder.
            Assert.True(io.CreateEmptyDataFile(placeholder));
            Assert.True(io.IsDataFilePlaceHolder(placeholder));
            DatafileInfo first;
            // GetFirstPlaceholderDataFile finds it by name in the folder.
            Assert.True(new V2DataFileFormat().GetFirstPlaceholderDataFile(folder, out first));
            Assert.Equal(Path.GetFileName(placeholder), first.Datafilename);

            using (var f = File.OpenWrite(placeholder))
            {
                // A single non-zero byte stops it being a placeholder.
                f.WriteByte(7);
            }
            Assert.False(io.IsDataFilePlaceHolder(placeholder));
        }

        [Fact]
        public void RecordIDAllocationSkipsIDsOnDisk()
        {
            string folder = TestFolders.NewFolder();
            // Ids 1, 2 and 4 already exist as files, leaving 3 as the only gap.
            foreach (int id in new[] { 1, 2, 4 })
            {
                WriteDataFile(folder, Info(id, DatafileTypes.Video, T0, 1), 1);
            }
            var ids = new List<int>();
            for (int i = 0; i < 3; i++)
            {
                int id;
                Assert.True(RecordIDCache.GetNextRecordID(folder, out id));
                ids.Add(id);
            }
            // The gap 3 is handed out first, then ids after the highest on disk, 4.
            Assert.Equal(new[] { 3, 5, 6 }, ids);
            // Exists reports id 4 from the file on disk though the cache never allocated it.
            Assert.True(RecordIDCache.Exists(folder, 4));
        }

        [Fact]
        public void MasterIndexSurvivesAReload()
        {
            string database = "M" + Guid.NewGuid().ToString("N");
            string datapath = TestFolders.NewFolder();
            // The new datapath id comes back as data property 0; Commit then writes the pending
            // index.
            IOResult added = new MasterIndexWriter(database).AddNewDataPath(datapath);
            Assert.True(added.IsSuccess);
            int id = added.GetDataProperty<int>(0);
            MasterIndexWriter.Commit();

            string other = "OTHER" + database.ToUpper();
            // The other database gets an empty index of its own, so it does not keep the first
            // database's datapaths.
            new MasterIndexReaderWriter().Save(other, new List<DatapathInformation>());
            string name;
            // Loading the other database first means the original's entry must come back from what
            // was committed.
            Assert.False(new MasterIndexReader(other).GetDatapathFromID(id, out name).IsSuccess);
            Assert.True(new MasterIndexReader(database).GetDatapathFromID(id, out name).IsSuccess);
            Assert.Equal(datapath, name);
        }

        [Fact]
        public void SystemTableSurvivesAReloadAndALostFile()
        {
            string datapath = TestFolders.NewFolder();
            var st = new SystemTable { DatabaseID = "DB1", DatapathID = 42, MaximumSize = new Constants().DATABASE.DATAPATH_MINIMUM_SIZE };
            // The table is written with the minimum datapath size.
            Assert.True(new SystemTableReadWriteConfigFile().Write(datapath, st));

            SystemTable read = new SystemTableReadWriteConfigFile().Read(datapath);
            Assert.Equal(new object[] { "DB1", 42, st.MaximumSize }, new object[] { read.DatabaseID, read.DatapathID, read.MaximumSize });

            // Only the id fields are checked once the system file is gone.
            File.Delete(Path.Combine(datapath, new Constants().DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME));
            read = new SystemTableReadWriteConfigFile().Read(datapath);
            Assert.Equal(new object[] { "DB1", 42 }, new object[] { read.DatabaseID, read.DatapathID });
        }
    }
}
