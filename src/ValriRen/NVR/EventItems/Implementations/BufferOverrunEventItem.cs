/*
 * Defines an event item with a fixed check schedule. HasConfigutationDialog and
 * EventCheckScheduleModifiable are left at false, so it offers no configuration dialog.
 */
using System.Runtime.Serialization;
using System.Windows;
using ValriRen.NVR.ActionsEvents;
using ValriRen.NVR.UI.InternalScheduler;
using ValriRen.NVR.Utilities;
using System;

namespace ValriRen.NVR.EventItems.Implementations
{
    [DataContract]
    [System.Serializable]
    public class BufferOverrunEventItem : EventItem
    {

        public BufferOverrunEventItem() :
            base()
        {
            this.Name = "Buffer Overrun";
            // Replaces the one-second default from the base constructor: the first check comes
            // after one second, then every five minutes.
            this.EventCheckSchedule = new ScheduleParameters();
            this.EventCheckSchedule.StartTimeSpan = new TimeSpan?(new TimeSpan(0, 0, 1));
            this.EventCheckSchedule.Interval = new ScheduleInterval(); EventCheckSchedule.Interval.OccuranceInterval = new System.TimeSpan(0, 5, 0);
        }
    }
}
