/*
 * Base settings class for event items; it adds the schedule that governs when the event is
 * checked.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using ValriRen.NVR.UI.InternalScheduler;
namespace ValriRen.NVR.ActionsEvents
{
    [DataContract]
    [System.Serializable]
    public class EventItemSettings : ApplicationConfigurationObject
    {
        /// <summary>
        /// Hidden from the property grid. A null value is what EventItem.ModifyEventCheckSchedule
        /// treats as running all the time.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public ScheduleParameters EventCheckSchedule
        { get; set; }
    }
}
