using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using ValriRen.NVR.EventItems;
using ValriRen.NVR.ActionItems;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowScheduleManager.xaml
    /// </summary>
    public partial class WindowScheduleManager : Window
    {
        /// <summary>
        /// Must be set before the window loads; every handler calls into it.
        /// </summary>
        public IScheduleManagerUIHelper ScheduleManagerUIHelper
        {
            get;
            set;
        }

        ObservableCollection<ScheduledItemDataSource> _data; //observable collection for automatic updating on the UI

        public WindowScheduleManager()
        {
            //init
            _data = new ObservableCollection<ScheduledItemDataSource>();
            InitializeComponent();
            this.Loaded += WindowScheduleManager_Loaded;
        }
        private void WindowScheduleManager_Loaded(object sender, RoutedEventArgs e)
        {
            // Bound before filling; the ObservableCollection shows each later add or remove
            // without rebinding.
            ListBoxSchedules.DataContext = _data; //set the data

            //fill with the existing scheduled items
            List<EventItem> existing = ScheduleManagerUIHelper.GetExistingEvents();
            foreach (EventItem item in existing)
            {
                // Existing events bypass _AdddataSource, so they keep their job names and are not
                // added to the scheduler again.
                ScheduledItemDataSource ds = new ScheduledItemDataSource(item);
                _data.Add(ds);
            }
        }
        private void buttonAddSchedule_Click(object sender, RoutedEventArgs e)
        {
            //add a schedule
            EventItem event_item = _GetEvent(); //first get an event for adding to the system
            // A job is registered only when both an event and an action were obtained. Cancelling
            // the action discards the event, even if it was already configured.
            if (event_item != null)
            {
                ActionItem action_item = _GetAction(); //next get an action item for doing what it needs to do
                if (action_item != null)
                {
                    event_item.ActionItem = action_item; //set the action to this event: the event shall initiate the action

                    ScheduledItemDataSource ds = new ScheduledItemDataSource(event_item); //create the datasource
                    _AdddataSource(ds); //add data source
                }
                else //we need both
                {
                    event_item = null;
                }
            }
        }
        private EventItem _GetEvent()
        {
            EventItem ret = null;

            /*add event*/
            List<string> event_items = new List<string>();
            event_items = ScheduleManagerUIHelper.GetEventNames(); //get the list of event names
            // -1 is the cancel result; any other value indexes event_items.
            int selection = UI.SelectionMenuHelper.ShowDialogA(this, "Select Event", -1, "Cancel", event_items.ToArray()); //display to the user
            if (selection != -1) //make sure they didnt cancel
            {
                ret = ScheduleManagerUIHelper.CreateEvent(event_items[selection]); //get a configured event to the user's choice
                // Cancelling the configuration dialog discards the created event, and null is
                // returned.
                if (ret.HasConfigutationDialog)
                {
                    if (!ret.ShowConfigurationDialog(this)) //make sure the configuration didnt get cancelled
                    {
                        ret = null;
                    }
                }
            }

            return ret;
        }
        private ActionItem _GetAction()
        {
            ActionItem ret = null;

            /*add action*/
            List<string> action_items = new List<string>();
            action_items = ScheduleManagerUIHelper.GetActionNames(); //get the list of action names
            int selection = UI.SelectionMenuHelper.ShowDialogA(this, "Select Action", -1, "Cancel", action_items.ToArray()); //display to the user
            if (selection != -1) //make sure they didnt cancel
            {
                ret = ScheduleManagerUIHelper.CreateAction(action_items[selection]); //get a configured action to the user's choice
                if (ret.HasConfigutationDialog)
                {
                    if (!ret.ShowConfigurationDialog(this)) //make sure the configuration didnt get cancelled
                    {
                        ret = null;
                    }
                }
            }

            return ret;
        }
        private void ListBoxSchedules_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //allow for changing things like the event and action item metadata and others
            if (ListBoxSchedules.SelectedItem != null)
            {
                ScheduledItemDataSource item = (ScheduledItemDataSource)ListBoxSchedules.SelectedItem; //get the item
                int selection = -1;
                selection = UI.SelectionMenuHelper.ShowDialogA(this, "Scheduled Job:" + Environment.NewLine + item.Title, -1, "Cancel", new string[] //menu for tweaking
                {
                    "Change To New Event",
                    "Modify Existing Event Properties",
                    "Change To New Action",
                    "Modify Existing Action Properties"
                });
                
                // In every branch below, the old job is removed before the new one is added.
                // _AdddataSource renames the job, and RemoveJob needs the old name.
                if (selection == 0) //change the item to new event
                {
                    EventItem new_event = _GetEvent();
                    if (new_event != null)
                    {
                        // The existing action carries over; only the event is replaced.
                        new_event.ActionItem = item.ActionItem; //pass on the old action to the new item

                        _RemoveDataSource(item); //remove the old item

                        item = new ScheduledItemDataSource(new_event);

                        _AdddataSource(item); //add the new item
                    }
                }
                else if (selection == 1) //modfiy existing event
                {
                    if (item.Eventitem.HasConfigutationDialog)
                    {
                        if (item.Eventitem.ShowConfigurationDialog(this))
                        {
                            // The same edited event is removed and re-added, so the scheduler
                            // picks up the changes and the list shows the new Title.
                            _RemoveDataSource(item); //remove the old item

                            item = new ScheduledItemDataSource(item.Eventitem);

                            _AdddataSource(item); //add the new item
                        }
                    }
                    else
                    {
                        UI.SelectionMenuHelper.ShowDialogA(this, "This Event Has No Modifiable Properties", -1, "Ok");
                    }
                }
                else if (selection == 2) //change to new action
                {
                    ActionItem new_action = _GetAction();
                    if (new_action != null)
                    {
                        // Removed before the action is swapped, while the job still holds its
                        // current name.
                        _RemoveDataSource(item); //remove the old item
                        
                        item.Eventitem.ActionItem = new_action; //assign the new action item
                        item = new ScheduledItemDataSource(item.Eventitem); //make sure to create a new one for updating

                        _AdddataSource(item); //add the new item
                    }
                }
                else if (selection == 3) //modify existing action
                {
                    if (item.ActionItem.HasConfigutationDialog)
                    {
                        if (item.ActionItem.ShowConfigurationDialog(this))
                        {
                            _RemoveDataSource(item); //remove the old item
                            item = new ScheduledItemDataSource(item.Eventitem); //make sure to create a new one for updating

                            _AdddataSource(item); //add the new item
                        }
                    }
                    else
                    {
                        UI.SelectionMenuHelper.ShowDialogA(this, "This Action Has No Modifiable Properties", -1, "Ok");
                    }
                }
            }
        }
        void _AdddataSource(ScheduledItemDataSource ds)
        {
            // Every add gets a fresh GUID name, overwriting any name the event already had.
            // Re-added events therefore never reuse a removed job's name, and RemoveJob finds jobs
            // by this name.
            ds.Eventitem.EventCheckSchedule.Name = Guid.NewGuid().ToString(); //create a new name for the job

            _data.Add(ds); //add event to the collection

            // The scheduler changes immediately, not on close.
            ScheduleManagerUIHelper.AddJob(ds.Eventitem); //add to the scheduler
        }
        void _RemoveDataSource(ScheduledItemDataSource ds)
        {
            _data.Remove(ds);
            ScheduleManagerUIHelper.RemoveJob(ds.Eventitem.EventCheckSchedule.Name);
        }
        private void buttonRemoveSchedule_Click(object sender, RoutedEventArgs e)
        {
            //remove a schedule
            if (ListBoxSchedules.SelectedItem != null)
            {
                ScheduledItemDataSource item = (ScheduledItemDataSource)ListBoxSchedules.SelectedItem; //get the item
                int selection = -1;
                // Only index 0 ("Yes") removes; "No" and Cancel leave the job in place.
                selection = UI.SelectionMenuHelper.ShowDialogA(this, "Permanently Remove Selected Event?", -1, "Cancel", new string[] //Yes = 0
                {
                    "Yes",
                    "No"
                });
                if (selection == 0)
                {
                    _RemoveDataSource(item);
                }
            }
            else //no selection, inform user
            {
                UI.SelectionMenuHelper.ShowDialogA(this, "Select An Event", -1, "Ok");
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing undoes nothing; every add, change and removal has already reached the
            // scheduler.
            this.Close();
        }
    }
}
