using System.ComponentModel;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// One row of the camera permissions grid: the 1-based camera number as text, the camera name
    /// and whether the user may view it.
    /// </summary>
    public class CameraPermissionsDisplaySource : INotifyPropertyChanged
    {
        private bool _permitted;

        public string CameraNumber { get; set; }

        public string CameraName { get; set; }

        /// <summary>
        /// Notifies, so rows ticked from code (select all, administrator) show the change.
        /// </summary>
        public bool Permitted
        {
            get { return _permitted; }
            set
            {
                _permitted = value;
                NotifyPropertyChanged("Permitted");
            }
        }

        public CameraPermissionsDisplaySource(int camera_number, bool permitted, string camera_name)
        {
            CameraNumber = camera_number.ToString();
            _permitted = permitted;
            CameraName = camera_name;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
