using System.Collections.Generic;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Assignment of one NVR camera number to a camera of a remote NVR. SampleImages holds a
    /// "Not Assigned" entry (ID -1) followed by the remote cameras; RemoteNVRCameras holds the
    /// choices still open to this camera.
    /// </summary>
    public class RemoteNVRChannelAssigmentDataSource
    {
        private int _nvr_camera_number = -1;
        private SampleImageSource _remote_nvr_camera;

        public int ID { get; set; }

        /// <summary>
        /// The NVR camera number as shown, one-based.
        /// </summary>
        public string NVRCameraNumber { get; set; }

        public List<SampleImageSource> SampleImages { get; set; }

        public List<SampleImageSource> RemoteNVRCameras { get; set; }

        /// <summary>
        /// The camera chosen before the current one, so it can be offered again to the others.
        /// </summary>
        public SampleImageSource PreviousRemoteNVRCamera { get; set; }

        public SampleImageSource RemoteNVRCamera
        {
            get { return _remote_nvr_camera; }
            set
            {
                if (value != _remote_nvr_camera)
                {
                    PreviousRemoteNVRCamera = _remote_nvr_camera;
                    _remote_nvr_camera = value;
                }
            }
        }

        /// <summary>
        /// The resolutions are not kept per camera: the transmit resolution is chosen once for the
        /// remote NVR (WindowRemoteNVRManager.RemoteNVRTransmitResolution).
        /// </summary>
        public RemoteNVRChannelAssigmentDataSource(List<SampleImageSource> sample_images, List<string> resolutions)
        {
            SampleImageSource not_assigned = new SampleImageSource(null);
            not_assigned.ID = -1;
            not_assigned.CameraNumber = -1;
            not_assigned.Name = "Not Assigned";

            SampleImages = new List<SampleImageSource>();
            SampleImages.Add(not_assigned);
            SampleImages.AddRange(sample_images);
            RemoteNVRCameras = new List<SampleImageSource>(SampleImages);
            _remote_nvr_camera = not_assigned;
        }

        public void SetNVRCameraNumber(int camera_number)
        {
            _nvr_camera_number = camera_number;
            NVRCameraNumber = "NVR Camera " + (camera_number + 1).ToString();
        }

        public int GetNVRCameraNumber()
        {
            return _nvr_camera_number;
        }

        /// <summary>
        /// An ID not among the choices selects "Not Assigned".
        /// </summary>
        public void SetSelectedRemoteNVRCameraID(int id)
        {
            SampleImageSource camera = RemoteNVRCameras.Find(c => c.ID == id);
            RemoteNVRCamera = (camera != null ? camera : SampleImages[0]);
        }

        public int GetSelectedRemoteNVRCameraID()
        {
            return (RemoteNVRCamera != null ? RemoteNVRCamera.ID : -1);
        }

        /// <summary>
        /// Takes the given remote cameras out of the choices; "Not Assigned" (-1) stays.
        /// </summary>
        public void RemoveRemoteNVRCameraID(List<int> ids)
        {
            RemoteNVRCameras.RemoveAll(c => (c.ID != SampleImages[0].ID) && ids.Contains(c.ID));
        }
    }
}
