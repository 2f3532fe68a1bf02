/*
 * Builds design-time data for the remote NVR channel assignment view. Eight sample camera sources
 * with solid red 320 by 240 images are gathered into one list. A single
 * RemoteNVRChannelAssigmentDataSource is then created from that list and the supported
 * resolutions, and it becomes the collection's only item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ValriRen.WPF.Utilities;
using ValriRen.NVR.Utilities;
using System.Windows.Media;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// design time data for the RemoteNVRChannelAssignment datasource
    /// </summary>
    public class RemoteNVRChannelAssignmentDesignTimeData : ObservableCollection<RemoteNVRChannelAssigmentDataSource>
    {
        public RemoteNVRChannelAssignmentDesignTimeData()
        {
            //create some design time data 
            GraphicsHelper gh = new GraphicsHelper();

            //designtime REMOTE cameras 
            List<SampleImageSource> camerasList = new List<SampleImageSource>(); 

            RemoteNVRChannelAssigmentDataSource rChannelAssignment;

            for (int ix = 0; ix < 8; ix++)
            {
                SampleImageSource source = new SampleImageSource(gh.CreateImageSource(new System.Windows.Size(320, 240), Brushes.IndianRed));
                // ID and CameraNumber are zero-based while the shown name is one-based, so the
                // first source has ID 0 and the name "Camera # 1".
                source.ID = ix;
                source.CameraNumber = ix;
                source.Name = String.Concat("Camera # ", (ix + 1).ToString());
                camerasList.Add(source); 
            } 

            rChannelAssignment = new RemoteNVRChannelAssigmentDataSource(camerasList, General.GetSupportedResolutions(false));

            rChannelAssignment.NVRCameraNumber = "NVR Camera 1";

            this.Add(rChannelAssignment); 
        }
    }
}
