/*
 * Defines an event item whose only configuration is its schedule. Unlike the other event items, it
 * stores a serialized ScheduleParameters under the "settings" key rather than an EventItemSettings
 * object. It copies the edited schedule into EventCheckSchedule and builds the Title from it.
 */
using System.Runtime.Serialization;
using System.Windows;
using ValriRen.NVR.UI.InternalScheduler;
using ValriRen.Utilities.XML.Binary;

namespace ValriRen.NVR.EventItems.Implementations
{
    [DataContract]
    [System.Serializable]
    public class ScheduleTimedEventItem : EventItem
    {

        public ScheduleTimedEventItem() :
            base()
        {
            this.Name = "Scheduled";

            this.EventCheckSchedule = new ScheduleParameters();

            this.HasConfigutationDialog = true;
            // Bypasses the schedule menu; the schedule dialog below is the whole configuration.
            EventCheckScheduleModifiable = false;
        }

        public override bool ShowConfigurationDialog(Window owner)
        {
            string key = "settings";
            ScheduleParameters param = new ScheduleParameters();
            Serialize ser = new Serialize();

            if (this.State == null)
                this.State = new ValriRen.NVR.Utilities.BasicPropertyBag();

            byte[] data = new byte[] { };

            // With no stored bytes, an empty ScheduleParameters is serialized and stored first, so
            // the key exists even if the user cancels.
            data = this.State.Get<byte[]>(key, new byte[] { });
            if (data.Length != 0)
            {
                param = (ScheduleParameters)ser.FromArray(data);
            }
            else
            {
                this.State.Set(key, ser.ToArray(param));
            }

            bool result = false;

            ScheduleParameters schedule = SchedulerUI.Show(owner, param);
            if (schedule != null)
            {
                result = true;

                // Keeps the existing schedule Name across the replacement.
                string name = this.EventCheckSchedule.Name;
                this.EventCheckSchedule = schedule;
                this.EventCheckSchedule.Name = name;  //this is the name of the event

                data = ser.ToArray(this.EventCheckSchedule);
                this.State.Set(key, data);

                // The Title is the schedule's string form. A cancelled dialog leaves Title and
                // EventCheckSchedule unchanged and returns false.
                this.Title = schedule.ToString();
            }


            return result;
        }
    }
}
