/*
 * Defines an event item that fires on a named event signal. Opening its dialog fills the static
 * EventWatchData list with signal names fetched through a temporary EventSignalActionItem, and the
 * TriggerEventItem dropdown reads that list through EventItemListItemsSource. The schedule menu
 * runs before the property grid, and the Title is set from the chosen signal name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using ValriRen.NVR.ActionItems;
using ValriRen.NVR.ActionItems.Implementations;
using ValriRen.NVR.ActionsEvents;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
namespace ValriRen.NVR.EventItems.Implementations
{
    [DataContract]
    [System.Serializable]
    public class WatchForEventSignalEventItem : EventItem
    {
        /// <summary>
        /// Shared by all instances and read by the items source; it is replaced each time the
        /// dialog opens.
        /// </summary>
        public static List<string> EventWatchData = new List<string>();
        public WatchForEventSignalEventItem() :
            base()
        {
            this.Name = "Event Signal Watch";
            base.HasConfigutationDialog = true;
            EventCheckScheduleModifiable = true;
        }

        public override bool ShowConfigurationDialog(Window owner)
        {
            // Creates a new EventSignalActionItem only to call GetEventSignalNames with this
            // item's accessor.
            EventWatchData = new EventSignalActionItem()
                .GetEventSignalNames(ServerSettingAccessor);

            WatchForEventSignalEventItemSettings settings = this.GetSettings<WatchForEventSignalEventItemSettings>(this);

            bool result = ModifyEventCheckSchedule
                (owner, settings);

            if (result)
            {
                // Runs only after the schedule step succeeds, and loads the settings that step
                // just saved.
                result = this.ShowConfigurationDialog<WatchForEventSignalEventItemSettings>
                    (owner, this);

                if (result)
                {
                    settings = this.GetSettings<WatchForEventSignalEventItemSettings>(this);
                    if (settings != null)
                    {
                        // A null name leaves the Title ending in the colon and space.
                        this.Title = "Watch For A Signal Named : " + settings.TriggerEventItem;
                    }
                }
            }

            return result;

        }




        [System.Serializable]
        [DataContract]
        public class WatchForEventSignalEventItemSettings : EventItemSettings
        {
            [System.ComponentModel.Description("The name of the event whose signal to watch for.")]
            [System.ComponentModel.Category("Trigger Action On")]
            [System.ComponentModel.DisplayName("Event Name")]
            [ItemsSource(typeof(EventItemListItemsSource))]
            [DataMember]
            public string TriggerEventItem
            { get; set; }


        }

        /// <summary>
        /// Supplies the dropdown values for TriggerEventItem, one per name in EventWatchData, in
        /// list order.
        /// </summary>
        public class EventItemListItemsSource : Xceed.Wpf.Toolkit.PropertyGrid.Attributes.IItemsSource
        {

            public ItemCollection GetValues()
            {
                var ic = new ItemCollection();
                var list = WatchForEventSignalEventItem.EventWatchData;

                for (var i = 0; i < list.Count; i++)
                {
                    ic.Add(list[i]);
                }

                return ic;
            }
        }
    }
}
