using System.Collections.Generic;
using ValriRen.NVR.ActionItems;
using ValriRen.NVR.EventItems;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Handed to WindowScheduleManager by the application that opens it, which owns the scheduler.
    /// </summary>
    public interface IScheduleManagerUIHelper
    {
        List<EventItem> GetExistingEvents();
        List<string> GetEventNames();
        EventItem CreateEvent(string name);
        List<string> GetActionNames();
        ActionItem CreateAction(string name);
        void AddJob(EventItem event_item);
        void RemoveJob(string name);
    }
}
