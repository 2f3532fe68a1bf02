using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.NVR.VideoCapture
{
    /// <summary>
    /// The kind of capture engine a media stream uses; VIRTUAL is also the scheme of a virtual
    /// channel's stream URI.
    /// </summary>
    public enum CaptureTypeName
    {
        FFMPEG,
        REMOTE,
        VIRTUAL,
        WEBCLIENT
    }

    /// <summary>
    /// Capture settings of a media stream, and the engine that captures it.
    /// </summary>
    public interface ICaptureType
    {
        CaptureTypeName Name { get; set; }

        int FPS { get; set; }

        string Resolution { get; set; }

        void AssignDevice(CaptureDevice capturedevice);

        ImageCaptureBase GetCaptureEngine();
    }
}
