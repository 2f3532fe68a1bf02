using System;

namespace ValriRen.NVR.UserAccess
{
    /// <summary>
    /// Permission flags of a UserInformation; All holds every flag.
    /// </summary>
    [Flags]
    public enum UserAuthority
    {
        LiveView = 1,
        SearchView = 2,
        ExportVideo = 4,
        PTZControl = 8,
        RemoteAccess = 16,
        SetupCameras = 32,
        SetupUsers = 64,
        Shutdown = 128,
        All = LiveView | SearchView | ExportVideo | PTZControl | RemoteAccess | SetupCameras | SetupUsers | Shutdown
    }
}
