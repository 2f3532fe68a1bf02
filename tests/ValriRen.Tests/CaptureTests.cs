/*
 * Integration tests that drive capture engines, pipeline filters, motion detection, recording,
 * video indexing and the ffmpeg-based video tools end to end. Each test gets its own temporary
 * folder, created in the constructor and deleted in Dispose. Clips come from running
 * /usr/bin/ffmpeg on a synthetic source, and single frames come from the Jpeg helper. Engines,
 * pipelines and builders deliver results on other threads, so Wait and NextFrame poll with a
 * timeout instead of reading once. The L-numbered tests each follow one feature, and the later
 * tests pin narrower rules such as command-line text, VOP type bits and index validation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using ValriRen.NVR;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.FFMPEG;
using ValriRen.NVR.VideoCapture;
using ValriRen.NVR.FFMPEG.RawVideo;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using Xunit;

namespace ValriRen.Tests
{
    public class CaptureTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own
        /// folder; the "N" format gives 32 hex digits with no dashes.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "capturetests_" + Guid.NewGuid().ToString("N"));

        public CaptureTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The folder is deleted recursively, and any exception is swallowed so that cleanup
            // can never turn a passing test into a failure.
            try { Directory.Delete(_folder, true); } catch (Exception) { }
        }

        /// <summary>
        /// Draws a solid blue frame with a 40x40 white square at x = (i*16) mod (width-40). For
        /// example, i=1 at width 320 puts it at x=16, and i=0 at x=0. Equal i gives the same
        /// picture, and different i moves the square, which is what the motion tests rely on. The
        /// width must be larger than 40 for the modulus to be positive.
        /// </summary>
        static byte[] Jpeg(int i, int width = 320, int height = 240)
        {
            using (Bitmap bm = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(bm))
            {
                g.Clear(Color.FromArgb(40, 80, 160));
                g.FillRectangle(Brushes.White, (i * 16) % (width - 40), height / 3, 40, 40);
                MemoryStream ms = new MemoryStream();
                bm.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Fails the test unless the bundled ffmpeg could be extracted, and returns the path it was
        /// written to.
        /// </summary>
        static string Ffmpeg()
        {
            Assert.True(new FFMPEGResource().ExtractFFMPEG(out string exe));
            return exe;
        }

        // A stand-in camera recording: Debian's ffmpeg test pattern, 10 frames a second.
        string TestClip(string name, int seconds, string codec = "mpeg4")
        {
            string file = Path.Combine(_folder, name);
            // The lavfi testsrc source gives seconds*10 frames at 320x240, so 2 seconds gives 20
            // frames. The output path is quoted so a temporary path with spaces stays one
            // argument, and UseShellExecute false starts the executable directly.
            Process p = Process.Start(new ProcessStartInfo("/usr/bin/ffmpeg",
                "-v error -f lavfi -i testsrc=duration=" + seconds + ":size=320x240:rate=10 -vcodec " + codec + " -pix_fmt yuv420p \"" + file + "\"") { UseShellExecute = false });
            // The encode has to finish before the file's existence is checked.
            p.WaitForExit();
            Assert.True(File.Exists(file));
            return file;
        }

        static bool IsJpeg(byte[] data)
        {
            // 0xFF 0xD8 is the JPEG start-of-image marker, and the length check rejects buffers
            // too small to be a real frame.
            return data.Length > 100 && data[0] == 0xFF && data[1] == 0xD8;
        }

        /// <summary>
        /// Calls done every 20 ms until it returns true or ms milliseconds pass. It returns the
        /// last result of done, so a condition that never came true gives false. The default allows
        /// 20 seconds.
        /// </summary>
        static bool Wait(Func<bool> done, int ms = 20000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            bool result;
            while (!(result = done()) && sw.ElapsedMilliseconds < ms) Thread.Sleep(20);
            return result;
        }

        // The last stage of a test pipeline: keeps every frame that reaches it.
        class Sink : ImageOperationBase
        {
            /// <summary>
            /// A concurrent queue, because Execute runs on pipeline threads while the test thread
            /// counts and reads the frames.
            /// </summary>
            public ConcurrentQueue<ImageData> Frames = new ConcurrentQueue<ImageData>();

            protected override void Execute(ImageData image_data)
            {
                Frames.Enqueue(image_data);
            }
        }

        /// <summary>
        /// DeviceURI is a fixed loopback address. The engine reads the url of media stream 0, and
        /// the capture type set on that stream decides which engine the handler builds.
        /// </summary>
        static CaptureDevice Device(int id, string url, ICaptureType type)
        {
            CaptureDevice device = new CaptureDevice { ID = id, DeviceURI = new Uri("http://127.0.0.1") };
            device.MediaStreams.Add(CaptureDevice.CreateMediaStream(url));
            device.MediaStreams[0].CaptureType = type;
            return device;
        }

        /// <summary>
        /// Each poll drains the engine's thread-safe queue and keeps the first frame that wanted
        /// accepts; frames it rejects are dequeued and dropped. It returns null when nothing
        /// matches before the timeout.
        /// </summary>
        static ImageData NextFrame(ImageCaptureBase engine, Func<ImageData, bool> wanted, int ms = 20000)
        {
            ImageData found = null;
            Wait(() =>
            {
                ImageData data;
                while ((data = engine.GetImageThreadSafe()) != null)
                {
                    if (wanted(data)) { found = data; return true; }
                }
                return false;
            }, ms);
            return found;
        }

        // L6
        [Fact]
        public void L6_CapturesJpegFramesFromAStreamUrlAndReconnects()
        {
            // One second at 10 frames a second is 10 frames, so the stream ends quickly and the
            // engine is forced to reconnect.
            string clip = TestClip("camera.mp4", 1);
            FFMPEGCaptureType type = new FFMPEGCaptureType();
            type.FPS = 10;
            DeviceHandler handler = new DeviceHandler();
            handler.Add(Device(7, new Uri(clip).AbsoluteUri, type));
            ImageCaptureBase engine = handler.GetCaptureEngine(7);
            // Short reconnect timeouts let the second connection happen well inside NextFrame's
            // 20-second wait.
            engine.InitialReconnectTimeoutSeconds = 5;
            engine.ReconnectTimeoutSeconds = 1;
            Assert.True(handler.Start(7));
            try
            {
                ImageData frame = NextFrame(engine, d => d.Data != null);
                Assert.NotNull(frame);
                Assert.True(IsJpeg(frame.Data.ToArray()));
                // The source resolution is read from the stream itself, which matches the clip's
                // 320x240.
                Assert.Equal("320x240", engine.SourceResolution);

                // The clip ends after a second; the engine connects again and frames come back.
                ImageData again = NextFrame(engine, d => d.Data != null && d.Properties.Get<int>("connectionattempts_all", 0) > 1);
                Assert.NotNull(again);
            }
            finally
            {
                handler.Stop(7);
            }
        }

        // L7
        [Fact]
        public void L7_PollsSnapshotsFromAnHttpCamera()
        {
            // The server sends 640x480, so the 320-pixel width checked below shows the engine
            // resized to its Resolution setting.
            byte[] snapshot = Jpeg(1, 640, 480);
            HttpListener listener = new HttpListener();
            // A random port in a high range makes a clash with another listener on the same
            // machine less likely.
            int port = new Random().Next(20000, 40000);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            int requests = 0;
            // Serves the same JPEG to every request and counts the requests. Stopping the listener
            // makes GetContext throw, and the catch ends the loop.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context = listener.GetContext();
                        Interlocked.Increment(ref requests);
                        context.Response.ContentType = "image/jpeg";
                        context.Response.OutputStream.Write(snapshot, 0, snapshot.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            });

            FrameGrabberType type = new FrameGrabberType { FPS = 10, Resolution = "320x240", InitialReconnectTimeoutSeconds = 10, ReconnectTimeoutSeconds = 10 };
            DeviceHandler handler = new DeviceHandler();
            handler.Add(Device(8, "http://127.0.0.1:" + port + "/snapshot.jpg", type));
            Assert.True(handler.Start(8));
            try
            {
                ImageCaptureBase engine = handler.GetCaptureEngine(8);
                ImageData first = NextFrame(engine, d => d.Data != null);
                ImageData second = NextFrame(engine, d => d.Data != null);
                Assert.NotNull(second);
                // The width is 320, not the served 640, so the frame was scaled to the capture
                // type's Resolution.
                using (Bitmap bm = new Bitmap(first.Data))
                {
                    Assert.Equal(320, bm.Width);
                }
                // At least two requests shows that snapshots are polled again for later frames
                // rather than fetched once.
                Assert.True(requests >= 2);
            }
            finally
            {
                handler.Stop(8);
                listener.Stop();
            }
        }

        // L8
        [Fact]
        public void L8_RunsVirtualChannelFramesThroughThePipelineFilters()
        {
            DeviceHandler handler = new DeviceHandler();
            // The virtual scheme selects the virtual channel. The test then expects the URI's
            // host, 3, as the command's "id" and the query's action, grid, as its "action".
            handler.Add(Device(9, "virtual://3/?action=grid&split=4&cameras=1,2", new VirtualCaptureType { FPS = 20, Resolution = "640x480" }));

            // A persistent property is added to every frame of camera 9, while a volatile one is
            // meant to be added only once.
            PropertyInjectorFilter injector = new PropertyInjectorFilter();
            injector.AddPersistant(9, "site", "gate");
            injector.AddVolatile(9, "note", "once");
            Sink sink = new Sink();
            // Operations are chained in the order they are registered: the FPS filter, then the
            // injector, then statistics, and last the sink that collects frames.
            Pipeline pipeline = new Pipeline();
            pipeline.RegisterOperation(new FPSFilter());
            pipeline.RegisterOperation(injector);
            pipeline.RegisterOperation(new ImageStatisticsFilter());
            pipeline.RegisterOperation(sink);
            pipeline.AddSource(handler.GetCaptureEngine());
            Assert.True(handler.Start(9));
            pipeline.Start();
            try
            {
                // Only frames carrying the "virtual" command property are counted, so frames
                // without the command do not count toward the five.
                Assert.True(Wait(() => sink.Frames.Count(f => f.Properties.Exists("virtual")) >= 5, 10000));
                List<ImageData> frames = sink.Frames.Where(f => f.Properties.Exists("virtual")).ToList();
                Dictionary<string, string> command = frames[0].Properties.Get<Dictionary<string, string>>("virtual", null);
                Assert.Equal("3", command["id"]);
                Assert.Equal("grid", command["action"]);
                Assert.True(frames.All(f => f.Properties.Get<string>("site", "") == "gate"));
                // Exactly one frame across the whole sink carries "note", which shows the volatile
                // property is used once and then removed.
                Assert.Equal(1, sink.Frames.Count(f => f.Properties.Exists("note")));
                // The fps property is checked on the last frame, by which time the FPS filter has
                // timed several frames.
                Assert.True(frames.Last().Properties.Get<float>("fps", 0) > 0);
                Assert.True(frames.All(f => f.Properties.Exists("buffercount_StatisticsFilter")));

                // Started again after a stop, the pipeline passes frames on again
                pipeline.Stop();
                // The count is taken at the stop, so the wait after the restart needs more than
                // two frames beyond it.
                int stopped = sink.Frames.Count;
                pipeline.Start();
                Assert.True(Wait(() => sink.Frames.Count > stopped + 2, 10000));
            }
            finally
            {
                pipeline.Stop();
                handler.Stop(9);
            }
        }

        // L9
        [Fact]
        public void L9_MarksFramesWithMotionForRecording()
        {
            MotionFilter motion = new MotionFilter();
            // An 8x8 motion grid with an empty trigger list and a threshold of 0.05, plus 2
            // seconds of post-record and 500 ms of pre-record, all for camera key 1.
            motion.MotionGridDimension = new System.Drawing.Size(8, 8);
            motion.UpdateMotionTriggers(1, new List<System.Windows.Point>(), 0.05f);
            motion.UpdatePostRecordSeconds(1, 2);
            motion.UpdatePreRecordMilliseconds(1, 500);
            Sink sink = new Sink();
            motion.RegisterNext(sink);

            // The first four frames are identical. The next four use Jpeg(16), Jpeg(20), Jpeg(24)
            // and Jpeg(28), which put the square at x=256, 40, 104 and 168, so each of those
            // frames differs from the one before.
            byte[] still = Jpeg(0);
            for (int i = 0; i < 8; i++)
            {
                byte[] jpeg = i < 4 ? still : Jpeg(i * 4);
                motion.Process(new ImageData { ImageKey = 1, Data = new MemoryStream(jpeg), TimeReceived = DateTime.Now });
                // The 40 ms pause spaces out TimeReceived, which the filter's pre- and post-record
                // timing is measured against.
                Thread.Sleep(40);
            }

            // Frames carrying "highlightedmotion" are left out, so the count matches the eight
            // frames that were fed in.
            Assert.True(Wait(() => sink.Frames.Count(f => !f.Properties.Exists("highlightedmotion")) == 8, 10000));
            List<ImageData> frames = sink.Frames.Where(f => !f.Properties.Exists("highlightedmotion")).ToList();
            // Frame 2 is the same as frame 1, so no motion is found and the frame is not marked
            // for saving.
            Assert.False(frames[2].Properties.Get<bool>("motion_detected", true));
            Assert.False(frames[2].Properties.Get<bool>("save_image", true));
            // Frame 6's square is at x=104, while frame 5's is at x=40, so motion is found and the
            // frame is marked for saving.
            Assert.True(frames[6].Properties.Get<bool>("motion_detected", false));
            Assert.True(frames[6].Properties.Get<bool>("save_image", false));
            Assert.True(motion.GetHighlightedMotionImage(1).Length > 0);

            // Recording: save_image switches it on, post-record keeps it on, then a later frame
            // ends the file; the second file starts with its pre-recorded frames.
            VideoBuildCompartment recorder = new VideoBuildCompartment { VideoOutputPath = _folder, PreRecordMilliseconds = 300, PostRecordSeconds = 5 };
            DateTime t0 = new DateTime(2024, 3, 4, 5, 6, 7);
            // With 300 ms of pre-record and 5 s of post-record, saving starts at 0.3 and
            // post-record runs to 5.4. The frame at 3 falls inside that, and the frame at 20 is
            // the later frame that ends the first file. Frames 20.1 and 20.2 are then held as
            // pre-record, 20.3 starts the second file, and 40 ends it.
            double[] times = { 0, 0.3, 0.4, 3, 20, 20.1, 20.2, 20.3, 20.4, 40 };
            foreach (double t in times)
            {
                ImageData frame = new ImageData { ImageKey = 1, Data = new MemoryStream(still), TimeReceived = t0.AddSeconds(t) };
                // The doubles compare exactly because each one is the same literal as in the times
                // array.
                frame.Properties.Set("save_image", t == 0.3 || t == 0.4 || t == 20.3 || t == 20.4);
                recorder.InputQueue.Enqueue(frame);
            }
            List<string> files = new List<string>();
            Assert.True(Wait(() =>
            {
                ImageData d;
                // Frames that complete a file carry vfile_outputname, so the test collects names
                // until both files have been reported.
                while (recorder.OutputQueue.TryDequeue(out d))
                    if (d.Properties.Exists("vfile_outputname")) files.Add(d.Properties.Get<string>("vfile_outputname", ""));
                return files.Count == 2;
            }));
            VideoFileIndexer indexer = new VideoFileIndexer();
            Assert.True(indexer.ExtractIndex(files[0], out VideoFileFrameIndexTable first));
            // Only times from 0.3 onward are compared, which leaves open whether the pre-record
            // frame at 0 is in the first file.
            Assert.Equal(new[] { 0.3, 0.4, 3, 20 }.Select(t => t0.AddSeconds(t)), first.TimeIndex.Where(t => t >= t0.AddSeconds(0.3)));
            Assert.True(indexer.ExtractIndex(files[1], out VideoFileFrameIndexTable second));
            Assert.Equal(new[] { 20.1, 20.2, 20.3, 20.4, 40 }.Select(t => t0.AddSeconds(t)), second.TimeIndex);
        }

        // L10
        [Fact]
        public void L10_BuildsIndexedVideoFromJpegsAndReadsFrameTimesBack()
        {
            string file = Path.Combine(_folder, "clip.mp4");
            VideoBuilder builder = new VideoBuilder();
            builder.VideoOutputFile = file;
            builder.FrameRate = 10;
            Assert.True(builder.BeginStreamBuild(out string id), builder.ErrorMessage);

            // The index uses the builder's 10 fps, and CameraID 3 is checked again after reading
            // the index back.
            VideoFileFrameIndexTable index = new VideoFileFrameIndexTable { FPS = 10, CameraID = 3 };
            DateTime start = new DateTime(2024, 5, 6, 7, 8, 9, 100);
            // Twenty frames 100 ms apart match 10 fps and span 2 seconds.
            for (int i = 0; i < 20; i++)
            {
                Assert.True(builder.StreamBuildImagesAdd(Jpeg(i), out int count));
                index.TimeIndex.Add(start.AddMilliseconds(100 * i));
            }
            Assert.True(builder.StreamBuildComplete(out string message), message);

            // The values are consistent: 20 frames at 10 fps is 2 seconds. The index test further
            // down shows that Validate rejects a duration that doesn't match.
            index.TotalFrames = 20;
            index.DurationInSeconds = 2;
            // The index is appended to the finished video file, and ExtractIndex later reads it
            // back from that file.
            Assert.True(new VideoFileIndexer().AppendIndex(file, index));

            Assert.True(new VideoFileIndexer().ExtractIndex(file, out VideoFileFrameIndexTable read));
            Assert.Equal(index.TimeIndex, read.TimeIndex);
            Assert.Equal(3, read.CameraID);
            // Asks for one 160x120 frame at position 1.5 from the 2-second clip, using the mpeg4
            // decoder.
            Assert.True(FrameExtractor.ExtractFrames(Ffmpeg(), file, "mpeg4", 1.5m, 160, 120, 1, out byte[] frame, out string log), log);
            Assert.True(IsJpeg(frame));
        }

        // L11
        [Fact]
        public void L11_EncodesJpegsToVopsServesThemPerConnectionAndDecodesThemBack()
        {
            MP4StreamServer server = new MP4StreamServer();
            byte[] header = new byte[0];
            List<byte[]> vops = new List<byte[]>();
            // -2 is the starting connection id for both viewers. viewer2's id has to become
            // positive before the loop is allowed to end.
            int id = -2, other = -2;
            for (int i = 0; i < 400 && (vops.Count < 16 || other <= 0); i++)
            {
                // Until a header arrives, viewer1's id is set back to -2 before each call. The
                // first non-empty result's first entry is taken as the header, and everything
                // returned after that is collected as VOPs.
                if (header.Length == 0) id = -2;
                List<byte[]> got = server.GetNextVOPs("viewer1", Jpeg(i), ref id, 3);
                if (header.Length == 0) header = got.FirstOrDefault() ?? new byte[0];
                else vops.AddRange(got);
                // A second viewer with different frames is fed alongside, to check that the server
                // keeps separate state for each connection.
                server.GetNextVOPs("viewer2", Jpeg(i + 40), ref other, 3);
                Thread.Sleep(30);
            }
            Assert.Equal(new ObjectPlaneParser().GOPHeaderLength(), header.Length);
            Assert.True(other > 0);
            Assert.True(vops.Count >= 16);
            // The first plane after the header has to be an I-VOP so a decoder can start from it.
            Assert.Equal(ObjectPlaneParser.VOPType.I_VOP, new ObjectPlaneParser().GetVOPType(vops[0]));

            // The header goes in first, then the planes, and GetImage is polled because decoding
            // finishes later.
            M4VSequenceParser2 decoder = new M4VSequenceParser2();
            decoder.Initialize(null);
            decoder.AddVOP(header);
            vops.ForEach(v => decoder.AddVOP(v));
            byte[] image = new byte[0];
            Assert.True(Wait(() => (image = decoder.GetImage()).Length > 0));
            Assert.True(IsJpeg(image));
            decoder.Close();

            // The ffmpeg path gets the header followed by the planes and is asked for plane 3, and
            // it must produce a JPEG.
            M4VParser.AutoResetData frame = new M4VParser.AutoResetData { FFMPEGFileName = Ffmpeg() };
            Assert.True(new M4VParser().MemoryBufferedGetFrame(new[] { header }.Concat(vops).ToList(), 3, frame), frame.DataString);
            Assert.True(IsJpeg(frame.Data));
        }

        // L12
        [Fact]
        public void L12_ExtractsFramesFromARecording()
        {
            // Two seconds at 10 frames a second is 20 frames.
            string clip = TestClip("a.mp4", 2);

            // Three 160x120 frames starting at position 0.5 are returned in one buffer, which
            // ParseFrames splits apart.
            Assert.True(FrameExtractor.ExtractFrames(Ffmpeg(), clip, "mpeg4", 0.5m, 160, 120, 3, out byte[] data, out string log), log);

            List<byte[]> frames = FrameExtractor.ParseFrames(data);
            Assert.Equal(3, frames.Count);
            using (Bitmap bm = new Bitmap(new MemoryStream(frames[0])))
            {
                Assert.Equal(160, bm.Width);
            }
            // A frame's position is sought at its recording's own rate
            Assert.Equal(2m, FrameExtractor.ConvertPositionToSeconds(25, 50));
        }

        [Fact]
        public void L12_JoinsSplitsAndEmbedsSubtitles()
        {
            // The clips have 10 and 20 frames, so joined they have the 30 frames given as the
            // known total.
            string a = TestClip("a.mp4", 1), b = TestClip("b.mp4", 2);

            FFMPEGJoinVideoFiles join = new FFMPEGJoinVideoFiles();
            join.InputVideoFiles.AddRange(new[] { a, b });
            join.VideoOutputFile = Path.Combine(_folder, "joined.mp4");
            join.KnownTotalFramesofInputSource = 30;
            VideoBuilder.BuildProgressEventArgs joined = null;
            // BeginJoin returns at once, and completion arrives through BuildComplete. The event's
            // RequestID must equal the id that BeginJoin gave out.
            join.BuildComplete += (s, e) => joined = e;
            Assert.True(join.BeginJoin(out string id), join.ErrorMessage);
            Assert.True(Wait(() => joined != null));
            Assert.True(joined.Success, join.ErrorMessage);
            Assert.Equal(id, joined.RequestID);

            FFMPEGSplitVideoFile split = new FFMPEGSplitVideoFile();
            split.VideoInputFile = join.VideoOutputFile;
            split.VideoOutputFile = Path.Combine(_folder, "part.mp4");
            // Frames 5 to 14 of the joined file are cut into part.mp4.
            split.StartFrame = 5;
            split.EndFrame = 14;
            VideoBuilder.BuildProgressEventArgs parted = null;
            split.BuildComplete += (s, e) => parted = e;
            Assert.True(split.BeginSplit(out id), split.ErrorMessage);
            Assert.True(Wait(() => parted != null));
            Assert.True(parted.Success, split.ErrorMessage);

            string srt = Path.Combine(_folder, "notes.srt");
            // A single subtitle cue running from 0 to 0.9 seconds.
            File.WriteAllText(srt, "1\n00:00:00,000 --> 00:00:00,900\nCamera 3 front door\n\n");
            FFMPEGEmbedSubtitleFile embed = new FFMPEGEmbedSubtitleFile();
            embed.VideoInputFile = split.VideoOutputFile;
            embed.SubTitleFilename = srt;
            embed.VideoOutputFile = Path.Combine(_folder, "captioned.mp4");
            VideoBuilder.BuildProgressEventArgs embedded = null;
            embed.BuildComplete += (s, e) => embedded = e;
            Assert.True(embed.BeginEmbed(out id), embed.ErrorMessage);
            Assert.True(Wait(() => embedded != null));
            Assert.True(embedded.Success, embed.ErrorMessage);

            // The whole file is decoded as ASCII so its bytes can be searched. tx3g is the MP4
            // sample entry type for timed text, and the cue text is stored in the file as plain
            // bytes.
            string captioned = Encoding.ASCII.GetString(File.ReadAllBytes(embed.VideoOutputFile));
            Assert.Contains("tx3g", captioned);
            Assert.Contains("Camera 3 front door", captioned);
        }

        // L13
        [Fact]
        public void L13_ReadsAudioSamplesFromAStream()
        {
            WaveCapturePlayer audio = new WaveCapturePlayer();
            // Started off the test's synchronization context, so NAudio needs no window for its callbacks.
            bool started = false;
            // -re reads the 440 Hz sine at real-time speed for 5 seconds, so samples arrive
            // gradually while the test polls.
            Thread starter = new Thread(() => started = audio.Start("-re -f lavfi -i sine=frequency=440:duration=5"));
            starter.Start();
            starter.Join();
            Assert.True(started, audio.ErrorMessage);
            byte[] sample = new byte[0];
            try
            {
                Assert.True(Wait(() => (sample = audio.GetNextSample()).Length > 0));
                // Audio runs a little longer before Stop, so Stop is called on a player that is
                // still receiving data.
                Thread.Sleep(500);
            }
            finally
            {
                audio.Stop();
            }
            // Each sample returned holds SampleRate bytes.
            Assert.Equal(audio.SampleRate, sample.Length);
            Assert.Contains(sample, b => b != 0);
            Assert.Equal(16, audio.GetWavePlayerSpecifications().Bits);
            // An ffmpeg that cannot be started is reported
            Assert.False(new WaveCapturePlayer().Start("-f lavfi -i sine", Path.Combine(_folder, "missing.exe")));
        }

        // Rules
        [Fact]
        public void VideoBuilderToBuffer_CompletesWhenEveryFramePipedWasEncoded()
        {
            // GOP length 5 with eight JPEGs piped in. The test then waits up to 5 s for at least
            // seven planes from GetQueue.
            VideoBuilderToBuffer builder = new VideoBuilderToBuffer { GOPlength = 5 };
            Assert.True(builder.BeginStreamBuild(out string id), builder.ErrorMessage);
            for (int i = 0; i < 8; i++)
            {
                Assert.True(builder.StreamBuildImagesAdd(Jpeg(i), out int count));
            }
            Assert.True(builder.StreamBuildComplete(out string message), message);
            List<byte[]> vops = new List<byte[]>();
            Assert.True(Wait(() => { vops.AddRange(builder.GetQueue()); return vops.Count >= 7; }, 5000));
            Assert.Equal(new ObjectPlaneParser().GOPHeaderLength(), builder.GetGOPHeader().Length);
        }

        [Fact]
        public void M4VParser_DecodesThePlaneAskedForFromItsNearestIVop()
        {
            string m4v = Path.Combine(_folder, "clip.m4v");
            // A raw MPEG-4 stream with a keyframe every 15 frames. Its 20 frames split into a
            // header followed by planes, so vops[6] falls inside the first GOP and is a P-VOP.
            Process.Start(new ProcessStartInfo("/usr/bin/ffmpeg", "-v error -f lavfi -i testsrc=duration=2:size=320x240:rate=10 -f rawvideo -vcodec mpeg4 -g 15 \"" + m4v + "\"") { UseShellExecute = false }).WaitForExit();
            ObjectPlaneParser parser = new ObjectPlaneParser();
            List<byte[]> vops = parser.ReadM4VData(m4v);
            Assert.Equal(parser.GOPHeaderLength(), vops[0].Length);
            Assert.Equal(ObjectPlaneParser.VOPType.P_VOP, parser.GetVOPType(vops[6]));

            M4VParser.AutoResetData frame = new M4VParser.AutoResetData { FFMPEGFileName = Ffmpeg() };
            // Plane 5 is a P-VOP, which cannot be decoded alone, so the parser has to decode from
            // an earlier I-VOP to produce a JPEG.
            Assert.True(new M4VParser().MemoryBufferedGetFrame(vops, 5, frame), frame.DataString);
            Assert.True(IsJpeg(frame.Data));
        }

        [Fact]
        public void FrameExtractor_DecodesH264RecordingsNamedByCodec()
        {
            string clip = TestClip("h264.mp4", 1, "libx264");

            // The codec is named "H264" here instead of "mpeg4", with a position of 0.2 and size
            // arguments of 0.
            Assert.True(FrameExtractor.ExtractFrames(Ffmpeg(), clip, "H264", 0.2m, 0, 0, 1, out byte[] data, out string log), log);
            Assert.True(IsJpeg(data));
        }

        [Fact]
        public void ParseFrameNumber_ReadsOnlyProgressLines()
        {
            // Only text after "frame=" is read, so the first line gives 660. The stream
            // description has no frame= field, and null is rejected without throwing.
            Assert.True(Utility.ParseFrameNumber("frame=  660 fps=134 q=-0.0 size=N/A time=00:00:23.00 bitrate=N/A dup=630 drop=0 speed= 4.7x", out int number));
            Assert.Equal(660, number);
            Assert.False(Utility.ParseFrameNumber("Stream #0:0: Video: mpeg4, yuv420p, 320x240, 10 fps", out number));
            Assert.False(Utility.ParseFrameNumber(null, out number));
        }

        [Fact]
        public void VopTypes_AreReadFromTheCodingTypeBits()
        {
            ObjectPlaneParser parser = new ObjectPlaneParser();
            // After the start code 00 00 01 B6, the top two bits of the next byte are the coding
            // type. 0x10 is 00, an I-VOP; 0x51 is 01, a P-VOP; 0x80 is 10, a B-VOP; and 0xC0 is
            // 11, an S-VOP.
            Assert.Equal(ObjectPlaneParser.VOPType.I_VOP, parser.GetVOPType(new byte[] { 0, 0, 1, 0xB6, 0x10, 0 }));
            Assert.Equal(ObjectPlaneParser.VOPType.P_VOP, parser.GetVOPType(new byte[] { 0, 0, 1, 0xB6, 0x51, 0 }));
            Assert.Equal(ObjectPlaneParser.VOPType.B_VOP, parser.GetVOPType(new byte[] { 0, 0, 1, 0xB6, 0x80, 0 }));
            Assert.Equal(ObjectPlaneParser.VOPType.S_VOP, parser.GetVOPType(new byte[] { 0, 0, 1, 0xB6, 0xC0, 0 }));
            // 0x40 would read as a P-VOP, but a five-byte plane is too short and gives
            // UNKNOWN_VOP.
            Assert.Equal(ObjectPlaneParser.VOPType.UNKNOWN_VOP, parser.GetVOPType(new byte[] { 0, 0, 1, 0xB6, 0x40 }));
        }

        [Fact]
        public void CommandLine_QuotesPathsAndLeavesEmptyOptionsBare()
        {
            // Each modifier becomes "-key value", an empty value leaves the key bare ("-an"), and
            // the output path with a space is quoted. The input "pipe:" stays unquoted in the
            // expected string.
            FFMPEGParams p = new FFMPEGParams();
            p.InputModifier["f"] = "image2pipe";
            p.InputSource = "pipe:";
            p.OutputModifier["an"] = "";
            p.OutputTarget = "out dir/out.avi";
            Assert.Equal("-f image2pipe -i pipe: -an \"out dir/out.avi\"", p.GetCommandLine());
        }

        [Fact]
        public void Motion_AfterADetectionWaitsOutThePreAndPostRecordTimeBeforeCheckingAgain()
        {
            // No pre-record, 2 seconds of post-record, no check on every frame and no
            // highlighting, all for key 1.
            MotionFilter motion = new MotionFilter();
            motion.UpdatePostRecordSeconds(1, 2);
            motion.UpdatePreRecordMilliseconds(1, 0);
            motion.CheckEveryFrameForMotion(1, false);
            motion.HighLightMotion(1, false);
            Sink sink = new Sink();
            motion.RegisterNext(sink);

            // Frames arrive at about 0, 1.15 and 2.3 seconds. The first has nothing to compare
            // with, and the second has moved its square from x=0 to x=64.
            foreach (int i in new[] { 0, 4, 8 })
            {
                if (i > 0) Thread.Sleep(1150);
                motion.Process(new ImageData { ImageKey = 1, Data = new MemoryStream(Jpeg(i)), TimeReceived = DateTime.Now });
            }

            Assert.True(Wait(() => sink.Frames.Count == 3, 5000));
            List<ImageData> frames = sink.Frames.ToList();
            Assert.False(frames[0].Properties.Get<bool>("motion_detected", true));
            Assert.True(frames[1].Properties.Get<bool>("motion_detected", false));
            // The third frame arrives within 2 seconds of the detection at 1.15, so it is not
            // checked and has no motion_detected property at all.
            Assert.False(frames[2].Properties.Exists("motion_detected"));
        }

        [Fact]
        public void CaptureCommandLine_KeepsTheSecondOutputOnEveryConnection()
        {
            FFMPEGCaptureType type = new FFMPEGCaptureType();
            type.InputModifier["rtsp_transport"] = "tcp";
            // The "output2" value is inserted as it stands, without a dash prefix, ahead of the
            // image pipe output.
            type.OutputModifier["output2"] = "-map 0:a \"audio.wav\"";
            // The expected command line contains the stream URL, so after this call the capture
            // type knows its stream.
            Device(1, "rtsp://127.0.0.1/live", type).GetSelectedMediaStream();

            string first = type.GetCommandLine();
            Assert.Equal("-rtsp_transport tcp -i \"rtsp://127.0.0.1/live\" -map 0:a \"audio.wav\" -an  -q:v 0 -f image2pipe -vsync 2 -", first);
            // Building the command line a second time gives the same text, so the second output is
            // neither lost nor added twice.
            Assert.Equal(first, type.GetCommandLine());
        }

        [Fact]
        public void Index_ValidatesDurationAndRoundTripsBookmarksAndExtendedData()
        {
            // Three frames at 30 fps is 0.1 seconds, which matches the duration, so Validate
            // passes. At 0.11 it fails.
            VideoFileFrameIndexTable index = new VideoFileFrameIndexTable { FPS = 30, TotalFrames = 3, DurationInSeconds = 0.1m };
            index.TimeIndex.AddRange(new[] { new DateTime(2024, 1, 1, 0, 0, 0, 0), new DateTime(2024, 1, 1, 0, 0, 0, 33), new DateTime(2024, 1, 1, 0, 0, 0, 66) });
            index.AddBookmarks(new List<string> { "front door", "yard" });
            index.ExtendedData["notes"] = "checked";
            Assert.True(index.Validate());
            // Bookmarks, ExtendedData and TimeIndex are all expected to survive ToByteArray and
            // FromByteArray.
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
            // 5000 bytes of the repeating pattern 0 to 255 serve as the video data, so the bytes
            // can be compared exactly after the index is removed.
            byte[] video = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(file, video);
            VideoFileFrameIndexTable index = new VideoFileFrameIndexTable { FPS = 10, TotalFrames = 6000, DurationInSeconds = 600 };
            Random random = new Random(4);
            DateTime time = new DateTime(2024, 2, 3, 4, 5, 6);
            // The fixed seed 4 makes the 6000 gaps of 90 to 110 ms the same on every run, and 6000
            // frames at 10 fps matches the 600-second duration.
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
            // Removing the index gives back exactly the original bytes, and afterwards no index
            // can be extracted.
            Assert.Equal(video, File.ReadAllBytes(file));
            Assert.False(indexer.ExtractIndex(file, out read));
        }
    }
}
