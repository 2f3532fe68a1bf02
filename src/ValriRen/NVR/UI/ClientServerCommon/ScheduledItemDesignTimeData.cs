using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ValriRen.NVR.UI.InternalScheduler;
using ValriRen.NVR.EventItems;
using ValriRen.NVR.ActionItems;
using ValriRen.NVR.EventItems.Implementations;
using ValriRen.NVR.ActionItems.Implementations;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Design-time sample data: one timed schedule item whose action restarts capture.
    /// </summary>
    public class ScheduledItemDesignTimeData : ObservableCollection<ScheduledItemDataSource>
    {
        public ScheduledItemDesignTimeData()
        {
            ScheduleParameters SP = new ScheduleParameters();

            SP.StartDate = new StartDateTime();

            SP.Interval = new ScheduleInterval();

            // Ten-second occurrence interval.
            SP.Interval.OccuranceInterval = new TimeSpan(0, 0, 10);

            SP.RecurringTime = new Recurring();

            SP.RecurringTime.DayOfTheWeek = new Dictionary<DayOfWeek, bool>();

            // Recurs only on Friday.
            SP.RecurringTime.DayOfTheWeek.Add(DayOfWeek.Friday, true);

            ScheduleTimedEventItem item = new ScheduleTimedEventItem();

            // that ScheduleCheck property is the actual schedule parameters that need to execute
            // EventCheckSchedule
            // the ScheduleParameters class is inherited from (or implements  ScheduleCheck) hence it is used for 
            // regular condition checking 

            item.EventCheckSchedule = new ScheduleParameters();

            item.ActionItem = new RestartCaptureActionItem();

            
            // The data source wraps the timed event item, carrying its schedule and its action
            // into the view.
            ScheduledItemDataSource dataSource = new ScheduledItemDataSource(item); 

            this.Add(dataSource);
        }
    }
}
