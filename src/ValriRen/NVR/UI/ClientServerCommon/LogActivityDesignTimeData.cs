/*
 * Gives the designer a collection holding one LogActivity entry, stamped with the current time at
 * construction, so controls bound to log activity show a sample row.
 */
using System;
using System.Collections.ObjectModel;
using static ValriRen.NVR.LoggingBase;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Description of LogActivityDesignTimeData.
    /// </summary>
    public class LogActivityDesignTimeData : ObservableCollection<LoggingBase.LogActivity>
    {
        public LogActivityDesignTimeData()
        {
            LogActivity log = new LogActivity("SomeClassBase", DateTime.Now, "DebugData", "Activity Key", "This is the message that will be displayed");
            
            this.Add(log);
        }
    }
}
