/*
 * Satisfies the frame-extractor interface by converting a frame position to seconds at the given
 * frame rate and asking the FFMPEG helper for the single frame at that time, at the requested
 * width and height.
 */
namespace ValriRen.NVR.VideoDatabase.FrameExtraction
{
    using ValriRen.NVR.FFMPEG;
    using ValriRen.NVR.VideoCapture.VideoIndexing;

    public class FrameExtractor : IFrameExtractor
    {
        public bool GetFrame(string request_id, int camera_id, string ffmpeg_exe_path, string video_filename, VideoFileFrameIndexTable vindex, FramePlayer.PlayDirection direction, int framerate, string codec, int position, int width, int height, out byte[] image_data, out string ffmpeg_message)
        {
            ffmpeg_message = string.Empty;
            decimal seconds = ValriRen.NVR.FFMPEG.FrameExtractor.ConvertPositionToSeconds(framerate, position);

            bool ok = ValriRen.NVR.FFMPEG.FrameExtractor.ExtractOneFrame(ffmpeg_exe_path, video_filename, codec, seconds, width, height, out image_data, out ffmpeg_message);
            return ok;
        }
    }
}
