/*
 * Registers the four event item types instead of the action types. The override does not call the
 * base list, so Create and GetNames see only these types.
 */
using ValriRen.NVR.ActionItems;
namespace ValriRen.NVR.EventItems
{
    public class EventItemFactory : ActionItemFactory
    {
        protected override void _MasterList()
        {
            items.Add(new EventItems.Implementations.ScheduleTimedEventItem());
            items.Add(new EventItems.Implementations.BufferOverrunEventItem());
            items.Add(new EventItems.Implementations.WatchForEventSignalEventItem());
            items.Add(new EventItems.Implementations.MotionDetectedEventItem());
        }
    }
}
