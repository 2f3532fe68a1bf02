using ValriRen.NVR.ActionItems;
using ValriRen.NVR.EventItems;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// One scheduled job as listed by WindowScheduleManager: an event and the action it starts.
    /// The Title is taken when the source is made, so an edited job is listed through a new source.
    /// </summary>
    public class ScheduledItemDataSource
    {
        public string Title { get; set; }

        public EventItem Eventitem { get; set; }

        public ActionItem ActionItem
        {
            get { return Eventitem.ActionItem; }
        }

        public ScheduledItemDataSource(EventItem event_item)
        {
            Eventitem = event_item;
            Title = event_item.Title + (event_item.ActionItem != null ? " : " + event_item.ActionItem.Title : string.Empty);
        }
    }
}
