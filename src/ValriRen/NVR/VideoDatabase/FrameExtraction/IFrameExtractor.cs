/*
 * Declares extraction of one frame from a video data file at a position in its frame index, scaled
 * to width by height.
 */
using ValriRen.NVR.VideoCapture.VideoIndexing;

namespace ValriRen.NVR.VideoDatabase.FrameExtraction
{
    public interface IFrameExtractor
    {
        bool GetFrame(string request_id, int camera_id, string ffmpeg_exe_path, string video_filename, VideoFileFrameIndexTable vindex, FramePlayer.PlayDirection direction, int framerate, string codec, int position, int width, int height, out byte[] image_data, out string ffmpeg_message);
    }
}
