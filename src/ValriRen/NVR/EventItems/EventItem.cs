/*
 * Wraps an action in an event: an event item is itself an ActionItem that also carries a check
 * schedule and a target ActionItem. When it runs, it records the target under "action" and itself
 * under "source" in the state bag, which ActionCallback's GetEventAction and GetSourceAction read
 * back. It also stores itself in the target's own State. Derived dialogs call
 * ModifyEventCheckSchedule to choose between always-on and scheduled checking, and the choice is
 * saved through SetSettings.
 */
using System.Runtime.Serialization;
using System.Windows;
using ValriRen.NVR.ActionItems;
using ValriRen.NVR.ActionsEvents;
using ValriRen.NVR.UI;
using ValriRen.NVR.UI.InternalScheduler;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.EventItems
{

    [DataContract]
    [System.Serializable]
    public class EventItem : ActionItem
    {
        [DataMember]
        public ScheduleParameters EventCheckSchedule { get; set; }

        /// <summary>
        /// The action to run when the event fires; DoAction requires it to be non-null.
        /// </summary>
        [DataMember]
        public ActionItem ActionItem { get; set; }

        /// <summary>
        /// Not a DataMember. When false, ModifyEventCheckSchedule skips its menu and reports
        /// success.
        /// </summary>
        public bool EventCheckScheduleModifiable
        { get; set; }


        public EventItem() :
            base()
        {
            _SetDefaulRunSchedule();
        }

        /// <summary>
        /// The default schedule is a one-second interval, which is also restored when the user
        /// picks always-on.
        /// </summary>
        private void _SetDefaulRunSchedule()
        {
            EventCheckSchedule = new ScheduleParameters();
            EventCheckSchedule.Interval = new ScheduleInterval(); EventCheckSchedule.Interval.OccuranceInterval = new System.TimeSpan(0, 0, 1);
        }

        /// <summary>
        /// The state must be a BasicPropertyBag. The keys are set before base.DoAction queues the
        /// callback, so the callback sees them.
        /// </summary>
        public override void DoAction(object state)
        {
            ((BasicPropertyBag)state).Set("action", ActionItem);
            ((BasicPropertyBag)state).Set("source", this);
            ActionItem.State.Set("source", this);

            if (string.IsNullOrEmpty(Title))
                Title = "Title Not Set";
            base.DoAction(state);
        }

        /// <summary>
        /// Returns false only when the user cancels the menu or the scheduler. On success, the
        /// settings, including the chosen schedule or null, are serialized into State.
        /// </summary>
        public bool ModifyEventCheckSchedule(Window owner, EventItemSettings settings)
        {
            int result = -1;
            if (EventCheckScheduleModifiable)
            {
                var current = "(Currently Selected)";
                // Marks the current choice: a null settings schedule means always-on, and any
                // other value means specific times.
                result = SelectionMenuHelper.ShowDialogA(owner, "Select One", -1, "Cancel", new string[]{
                 "This Event runs all the time. " + ((settings.EventCheckSchedule == null) ? current : string.Empty),
                 "This Event runs at specific times. " +((settings.EventCheckSchedule != null) ? current : string.Empty)});

                if (result != -1)
                {
                    if (result == 0)
                    {
                        // Example: choosing option 0 stores null in the settings, while
                        // EventCheckSchedule becomes a fresh one-second interval.
                        settings.EventCheckSchedule = null;
                        _SetDefaulRunSchedule();
                    }

                    if (result == 1)
                    {
                        var p = SchedulerUI.Show(owner, settings.EventCheckSchedule);
                        if (p != null)
                        {
                            // Keeps the existing schedule Name on the new parameters before they
                            // replace both copies.
                            p.Name = EventCheckSchedule.Name;
                            settings.EventCheckSchedule = p;
                            EventCheckSchedule = p;
                        }
                        else
                        {
                            // A cancelled scheduler turns the whole call into a cancel, so
                            // SetSettings is skipped.
                            result = -1;
                        }
                    }

                    if (result != -1)
                    {
                        SetSettings(this, settings);
                    }
                }
            }
            else
            {
                result = 0;
            }

            return (result != -1);
        }
    }
}
