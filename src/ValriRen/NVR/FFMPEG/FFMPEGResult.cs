
/*
 * Four outcome values; an unassigned FFMPEGResult defaults to Timeout, the zero member.
 */
namespace ValriRen.NVR.FFMPEG
{
    public enum FFMPEGResult
    {
        Timeout,
        Error,
        Success,
        NoFrameParsed
    }
}
