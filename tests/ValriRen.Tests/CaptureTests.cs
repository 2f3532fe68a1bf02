using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ValriRen.NVR.FFMPEG;
using ValriRen.NVR.FFMPEG.RawVideo;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using Xunit;

namespace ValriRen.Tests
{
    public class CaptureTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "capturetests_" + Guid.NewGuid().ToString("N"));

        public CaptureTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (Exception) { }
        }

        // Rules
        [Fact]
        public void ParseFrameNumber_ReadsOnlyProgressLines()
        {
            Assert.True(Utility.ParseFrameNumber("frame=  660 fps=134 q=-0.0 size=N/A time=00:00:23.00 bitrate=N/A dup=630 drop=0 speed= 4.7x", out int number));
            Assert.Equal(660, number);
            Assert.False(Utility.ParseFrameNumber("Stream #0:0: Video: mpeg4, yuv420p, 320x240, 10 fps", out number));
            Assert.False(Utility.ParseFrameNumber(null, out number));
        }

        [Fact]
        public void VopTypes_AreReadFromTheCodingTypeBits()
        {
            ObjectPlaneParser parser = new ObjectPlaneParser();
            Assert.Equal(ObjectPlaneParser.VOPType.I_VOP, parser.GetVOPType(new byte[] { 0, 0, 1, 0xB6, 0x10, 0 }));
            Assert.Equal(ObjectPlaneParser.VOPType.P_VOP, parser.GetVOPType(new byte[] { 0, 0, 1, 0xB6, 0x51, 0 }));
            Assert.Equal(ObjectPlaneParser.VOPType.B_VOP, parser.GetVOPType(new byte[] { 0, 0, 1, 0xB6, 0x80, 0 }));
            Assert.Equal(ObjectPlaneParser.VOPType.S_VOP, parser.GetVOPType(new byte[] { 0, 0, 1, 0xB6, 0xC0, 0 }));
            Assert.Equal(ObjectPlaneParser.VOPType.UNKNOWN_VOP, parser.GetVOPType(new byte[] { 0, 0, 1, 0xB6, 0x40 }));
        }

        [Fact]
        public void CommandLine_QuotesPathsAndLeavesEmptyOptionsBare()
        {
            FFMPEGParams p = new FFMPEGParams();
            p.InputModifier["f"] = "image2pipe";
            p.InputSource = "pipe:";
            p.OutputModifier["an"] = "";
            p.OutputTarget = "out dir/out.avi";
            Assert.Equal("-f image2pipe -i pipe: -an \"out dir/out.avi\"", p.GetCommandLine());
        }

        [Fact]
        public void Index_ValidatesDurationAndRoundTripsBookmarksAndExtendedData()
        {
            VideoFileFrameIndexTable index = new VideoFileFrameIndexTable { FPS = 30, TotalFrames = 3, DurationInSeconds = 0.1m };
            index.TimeIndex.AddRange(new[] { new DateTime(2024, 1, 1, 0, 0, 0, 0), new DateTime(2024, 1, 1, 0, 0, 0, 33), new DateTime(2024, 1, 1, 0, 0, 0, 66) });
            index.AddBookmarks(new List<string> { "front door", "yard" });
            index.ExtendedData["notes"] = "checked";
            Assert.True(index.Validate());
            Assert.True(index.ToByteArray(out byte[] data));

            VideoFileFrameIndexTable read = new VideoFileFrameIndexTable();
            Assert.True(read.FromByteArray(data));
            Assert.Equal(new[] { "front door", "yard" }, read.GetBookmarks());
            Assert.Equal("checked", read.ExtendedData["notes"]);
            Assert.Equal(index.TimeIndex, read.TimeIndex);

            index.DurationInSeconds = 0.11m;
            Assert.False(index.Validate());
        }

        [Fact]
        public void Indexer_ReadsBackALargeIndexAndRemovesIt()
        {
            string file = Path.Combine(_folder, "video.data");
            byte[] video = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(file, video);
            VideoFileFrameIndexTable index = new VideoFileFrameIndexTable { FPS = 10, TotalFrames = 6000, DurationInSeconds = 600 };
            Random random = new Random(4);
            DateTime time = new DateTime(2024, 2, 3, 4, 5, 6);
            for (int i = 0; i < 6000; i++)
            {
                time = time.AddMilliseconds(random.Next(90, 110));
                index.TimeIndex.Add(time);
            }
            VideoFileIndexer indexer = new VideoFileIndexer();
            Assert.True(indexer.AppendIndex(file, index));

            Assert.True(indexer.ExtractIndex(file, out VideoFileFrameIndexTable read));
            Assert.Equal(index.TimeIndex, read.TimeIndex);

            Assert.True(indexer.RemoveIndex(file));
            Assert.Equal(video, File.ReadAllBytes(file));
            Assert.False(indexer.ExtractIndex(file, out read));
        }
    }
}
