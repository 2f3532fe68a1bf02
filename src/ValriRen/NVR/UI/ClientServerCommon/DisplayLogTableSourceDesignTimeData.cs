/*
 * Supplies a fixed three-entry collection of DisplayLogTableSource items for the designer, each
 * built from one key and value string pair, so a bound log table shows sample rows without a
 * running system.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static ValriRen.NVR.LoggingBase;
namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// designtime sample data for the DisplayLogTableSource
    /// </summary>
    public class DisplayLogTableSourceDesignTimeData : ObservableCollection<DisplayLogTableSource>
    {
        public DisplayLogTableSourceDesignTimeData()
        {   
            this.Add(new DisplayLogTableSource(new KeyValuePair<string, string>("buffer_count", "24")));
            this.Add(new DisplayLogTableSource(new KeyValuePair<string, string>("display_count", "234"))); 
            this.Add(new DisplayLogTableSource(new KeyValuePair<string, string>("windw_size", "640x480"))); 
        }
    }
}
