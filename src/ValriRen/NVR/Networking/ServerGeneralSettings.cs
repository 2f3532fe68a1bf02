using System;
using System.Runtime.Serialization;

namespace ValriRen.NVR.Networking
{
    /// <summary>
    /// The NVR server's general settings, read and written through DataRequest. No caller in this
    /// tree reads a member of it.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ServerGeneralSettings
    {
    }
}
