using System.Collections.Generic;
using System.ComponentModel;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// One row of a statistics table: the key as Category and the value as Information.
    /// </summary>
    public class DisplayLogTableSource : INotifyPropertyChanged
    {
        private string _information;

        public string Category { get; set; }

        /// <summary>
        /// Notifies, so a row updated in place shows its new value.
        /// </summary>
        public string Information
        {
            get { return _information; }
            set
            {
                _information = value;
                NotifyPropertyChanged("Information");
            }
        }

        public DisplayLogTableSource(KeyValuePair<string, string> data)
        {
            Category = data.Key;
            _information = data.Value;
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
