using System.Collections.Generic;
using System.ComponentModel;

namespace GarvoDor
{
    /// <summary>
    /// One row of the details view: a name and its details text (the grid follows changes to
    /// Details), or a list of lines when the value was a list.
    /// </summary>
    public class SystemDetailsDataItem : INotifyPropertyChanged
    {
        private string _details;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }

        public string Details
        {
            get { return _details; }
            set
            {
                _details = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("Details"));
                }
            }
        }

        public List<DetailsListItems> DetailsList { get; set; }
    }

    public class DetailsListItems
    {
        public string Details { get; set; }
    }
}
