using System.Collections.Generic;
using System.ComponentModel;
using ValriRen.NVR.UI.ClientServerCommon;
using Xunit;

namespace ValriRen.Tests
{
    // The rules under the camera setup and admin windows (L23); the windows themselves are WPF.
    // RemoteNVRChannelAssigmentDataSource holds SampleImageSource (a BitmapSource): not under Mono.
    public class ClientServerCommonTests
    {
        // Sources made as WindowCameraSetup._DisplayEncoderSetup makes them, pruned as
        // WindowAnalogEncoderManager's Loaded handler prunes them.
        [Fact]
        public void EncoderChannelAssignment_OffersEachChannelToOneCameraOnly()
        {
            var data = new List<ChannelAssigmentDataSource>();
            for (int nvr_channel = 0; nvr_channel < 3; nvr_channel++)
            {
                var cads = new ChannelAssigmentDataSource(4);
                cads.ID = nvr_channel;
                cads.SetNVRCameraNumber(nvr_channel);
                data.Add(cads);
            }
            data[0].SetSelectedEncoderChannel(2);
            data[2].SetSelectedEncoderChannel(4);

            for (int i = 0; i < data.Count; i++)
                for (int j = 0; j < data.Count; j++)
                    if (data[i].ID != data[j].ID)
                        data[j].RemmoveEncoderChannels(new List<int> { data[i].GetSelectedEncoderChannel() });

            Assert.Equal(new List<string> { "Not Assigned", "1", "3" }, data[1].EncoderChannels);
            Assert.Equal(new List<string> { "Not Assigned", "1", "2", "3" }, data[0].EncoderChannels);
            Assert.Equal(0, data[1].GetSelectedEncoderChannel());
            Assert.Equal(2, data[0].GetSelectedEncoderChannel());

            // The combo box writes the chosen text; the window hands the previous one back.
            data[0].EncoderChannel = "3";
            Assert.Equal(3, data[0].GetSelectedEncoderChannel());
            Assert.Equal("2", data[0].PreviousEncodeChannel);
            data[0].EncoderChannel = "Not Assigned";
            Assert.Equal(0, data[0].GetSelectedEncoderChannel());
            Assert.Equal("3", data[0].PreviousEncodeChannel);
        }

        // Rows as UserInterface fills them (row number = camera key + 1) and reads them back.
        [Fact]
        public void CameraPermissions_RowsMapBackToCameraKeysAndNotify()
        {
            var rows = new List<CameraPermissionsDisplaySource>();
            for (int loop = 0; loop < 3; loop++)
                rows.Add(new CameraPermissionsDisplaySource(loop + 1, true, "Camera #" + (loop + 1)));
            var changed = new List<string>();
            ((INotifyPropertyChanged)rows[2]).PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            foreach (var permission in rows)
                if (permission.CameraNumber == (2 + 1).ToString())
                    permission.Permitted = false;

            var camera_perms = new Dictionary<int, bool>();
            foreach (var permission in rows)
                camera_perms[System.Convert.ToInt32(permission.CameraNumber) - 1] = permission.Permitted;

            Assert.Equal(new Dictionary<int, bool> { { 0, true }, { 1, true }, { 2, false } }, camera_perms);
            Assert.Equal(new List<string> { "Permitted" }, changed);
            Assert.Equal("Camera #3", rows[2].CameraName);
        }
    }
}
