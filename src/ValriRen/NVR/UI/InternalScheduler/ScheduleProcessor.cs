using ValriRen.Utilities.StringManipulation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;


namespace ValriRen.NVR.UI.InternalScheduler
{
    /// <summary>
    /// this needs heavy testing.
    /// Running, End, and start issues
    /// each one of these can happen on any server or detection
    /// event even while, each schedule is running.
    /// so with this, the transtion needs to be interjected here
    /// with the requirements of how the system should react.
    /// 
    /// Options:
    /// -switch fires items determined by schedule, so all:
    ///     server connections
    ///     server disconnections
    ///     detection video initialization
    ///     detection response items
    /// -start is an entire process as well as end with running as an ongoing event
    /// -video controls and other stuff to handle selection methods onStart and onEnd to fire targets
    /// </summary>
    public class ScheduleProcessor
    {
        #region Constructors

        /// <summary>
        /// The one-argument Timer constructor leaves the timer disabled, so no pass runs until
        /// Start is called.
        /// </summary>
        public ScheduleProcessor()
        {
            _t = new Timer(this._t_callback);
        }

        #endregion


        #region Timer Methods

        /// <summary>
        /// This is the default time between schedule passes, in milliseconds.
        /// </summary>
        const int TIMER_CHECK_INTERVAL = 200;

        private Timer _t;
        private object _sync = new object();
        private List<SchedulerItem> _scheduled_items = new List<SchedulerItem>();

        public void Start()
        {
            Start(TIMER_CHECK_INTERVAL);
        }


        /// Start the schedulers from the given timer interval.
        public void Start(int check_interval_milliseconds)
        {
            lock (_sync) // guarantees that nothing can enter until out of start.
            {
                // A due time of 0 runs the first pass at once, then one every interval. Taking
                // _sync makes this wait for a pass already in progress.
                _t.Change(0, check_interval_milliseconds);
            }
        }


        /// Stop the scheduler so no timer entry occurs
        public void Stop()
        {
            lock (_sync) // guarantees that nothing else can enter until the stop is complete
            {
                // -1 is Timeout.Infinite for both due time and period, which disables the timer.
                _t.Change(-1, -1);
            }
        }


        /// <summary>
        /// There is no duplicate check, so an item added twice is checked twice per pass.
        /// </summary>
        public void Add(SchedulerItem item)
        {
            lock (_sync) // guarantees that when an item is added nothing else can take it over
            {
                _scheduled_items.Add(item);
            }
        }


        /// <summary>
        /// Removes only the first item with a matching ID. An unknown ID changes nothing.
        /// </summary>
        public void Remove(string id)
        {
            lock (_sync) // guarantees that when an item is removed nothing else can take it over
            {
                int remove_idx = -1;
                for (int i = 0; i < _scheduled_items.Count; i++)
                {
                    if (_scheduled_items[i].ID == id)
                    {
                        remove_idx = i;
                        break;
                    }
                }

                if (remove_idx > -1)
                {
                    _scheduled_items.RemoveAt(remove_idx);
                }
            }
        }

        #endregion


        #region Scheduler thread methods

        /// <summary>
        /// This is kept as an int so Interlocked.CompareExchange can test and set it in one step.
        /// </summary>
        private int _is_busy = 0; // 0 == free, 1 == busy



        /// <summary>
        /// Timer callback - This callback will track the server as a whole all on its own during the 
        /// timer interval. So, because this can be intesive, we do the following
        /// 
        /// * get interlocked on the _is_busy. If that interlock already exists go back out and do nothing.
        ///     when the _is_busy is done, reset it back to 0 to free it for another timer pass.
        ///     (This ensures no overlapping events)
        /// </summary>


        private void _t_callback(object state)
        {
            // only allow 1 thread here
            if (0 == Interlocked.CompareExchange(ref _is_busy, 1, 0))
            {
                // A tick that finds _is_busy already 1 returns at once, so overlapping ticks are
                // skipped, not queued. Holding _sync for the whole loop keeps Add and Remove from
                // changing the list during foreach, which would throw.
                lock (_sync)
                {
                    foreach (SchedulerItem item in _scheduled_items)
                    {
                        _DoScheduleCheck(item);
                    }
                }

                // This is reset only after the lock is released, so the next tick can start a
                // pass.
                _is_busy = 0;
            }
        }


        /// <summary>
        /// Evaluates every schedule of one SchedulerItem and moves each one's state. The item's
        /// callback is queued when a schedule's state equals its TriggerOn: on the switch into
        /// Started or Ended, and on every pass while Running.
        /// </summary>
        private void _DoScheduleCheck(object state)
        {
            /// 
            /// * Get the next schedule record in _scheduledItems with an ending that is AFTER the current time.
            /// * Move the start record down until its greater than NOW
            /// * 
            /// * (test -wait if on end)
            /// * (test -end if wait exceeds run time)
            /// 
            ///         With this we have the *ability* to have a gap in the scheduler
            /// 
            ///
            /// * Test if NOW() is between the start and EndDate
            /// * Test if we are using a start delay (timespan)
            ///         Determine if we are out of it
            /// * Test if we are using a recurring Date (dayofweek, with start time -> end time)
            /// * Test if we have a interval "tick" per X amount of timespan.
            /// 
            /// * Determine if there is FlipSwitch and toggle CurrentState as detected.
            /// 
            /// * if not Wait on End toggle to trigger target.
            /// * if start sets and expires. send back interval notice that it is running.
            /// 
            /// * * we needed to do this as the desire to have the instrument go on and off at will
            /// at the direction of this scheduler. A count and repeat will only effect that object and close 
            /// the fail loop if not met. For now, that is not what were trying to do. We can put a "boundry"
            /// on the scheduling of the event given


            SchedulerItem state_as_SchedulerItem = (SchedulerItem)state;

            List<ScheduleParameters> schedules = state_as_SchedulerItem.Schedules;

            // InitialStart is called on every pass. Only its first call shifts StartDate by the
            // start delay.
            foreach (ScheduleParameters schedule in schedules)
            {
                // Declared per schedule, so one schedule's Running is not passed to the next.
                var currentAction = ScheduleStateSwitch.Ended; // is this the best default?

                // this will shift this to a "valid state"
                schedule.InitialStart();

                bool is_within_dependancies = false; // set to false by default
                // Time Codependency (Layer 1) if we have it
                // Link to Interval (Layer 2) if we have it
                // Final to Recurring (Layer 3) if we have it
                // This stucture is Very Important to understand when modifying for future use

                if (schedule.StartDate.IsPast())
                {
                    // Layers apply in order: date range, then interval, then recurring window.
                    // Each layer can only turn the result off.
                    is_within_dependancies = true;

                    if (schedule.EndDate != null)
                    {
                        // if the ending date is not the past then we are okay
                        if (!schedule.EndDate.IsPast()) // not in the past date, stay where we are
                        {                                     // we are in the date range so for 
                            is_within_dependancies = true; // this is not a factor.
                        }
                        else // you we are within the valid dates turn off wait period if it's on
                        {    // the state is now Ended.
                            is_within_dependancies = false;
                        }
                    }

                    // if we do not have either interval of recurring scheduling within the start/stop
                    // then set the scheduled dependancy state to off
                    if (is_within_dependancies)
                    {
                        // if we are passed the start date then determine if "Date Dependancies" 
                        // need to be processed.

                        // Do Layer 1 and 2
                        if (schedule.Interval != null)
                        {
                            // Making a LastTick == null will set us running
                            if (schedule.Interval.LastTick.HasValue)
                            {
                                // This passes only once OccuranceInterval has elapsed since
                                // LastTick, then restarts the wait. With a 5 minute interval and
                                // LastTick at 10:00, 10:04:59 fails and 10:05:00 passes. A null
                                // LastTick always passes.
                                is_within_dependancies = DateTime.Now.Subtract(schedule.Interval.LastTick.Value) >= schedule.Interval.OccuranceInterval;
                                if (is_within_dependancies)
                                {
                                    schedule.Interval.LastTick = DateTime.Now;
                                }
                            }
                            else
                            {
                                is_within_dependancies = true;
                            }
                        }
                        
                        //Do Layer 3
                        if (is_within_dependancies)
                        {
                            if (schedule.RecurringTime != null)
                            {
                                // With a recurring time set, the schedule runs only on a matching
                                // day and inside its time window.
                                is_within_dependancies = false;
                                if (schedule.RecurringTime.IsToday())
                                {
                                    is_within_dependancies = schedule.RecurringTime.IsWithinTime();
                                }
                            }
                        }
                    }
                }
                
                if (is_within_dependancies)
                {
                    currentAction = ScheduleStateSwitch.Running;
                }

                // this will determine if stage "Switch" needs to flip.
                var switchHappened = FlipSwitch(schedule, currentAction);

                // NOTE:
                // Originally this was only going to work when the Trigger Switch was different from
                // the current state. So that would mean if its already started - don't restart it.
                // Combinations occur that make this effect an onStop as well. At the first toggle of the switch
                // "Entry Trigger" will execute. This the equivilant of a forced Trigger, so the
                // rest of the code arounds was made to force / skip end run timers and such to facilitate this
                // case. Because of this, this code will still work for onStart, onRunning, and onStop as they
                // can be changed "dynamically" at a whim. 

                // The current inherent system bug is having onStop have anything but Stop execute when managing 2 servers.
                // The current workaround is to add a dependency with this schedule if its needed.


                // .Started is the default action for when the Interval, EndTime, WithinRecurring are not required
                // which is the case for now.
                if (schedule.TriggerOn == schedule.CurrentScheduleState &&
                    (switchHappened || schedule.CurrentScheduleState == ScheduleStateSwitch.Running))
                {
                    // Started and Ended fire once, on the pass whose switch trips into them.
                    // Running is ongoing and matches on each pass for as long as it holds.
                    if (schedule.Interval != null)
                    {
                        // Firing restarts the interval wait, so the next interval is measured from
                        // this callback.
                        schedule.Interval.LastTick = DateTime.Now;
                    }

                    // The callback is queued on the thread pool so it runs outside _sync and does
                    // not delay the pass. It can overlap later passes and other callbacks.
                    ThreadPool.QueueUserWorkItem(state_as_SchedulerItem.CallBack.Invoke, state_as_SchedulerItem.Data);
                }
            }
        }

        #region Switch Rules

        /// <summary>
        /// Calculates a ScheduleStateSwitch
        /// If the switch is tripped, this will return true.
        /// If it was not tripped, it will return false.
        /// </summary>
        /// <param name="schedule"></param>
        private bool FlipSwitch(ScheduleParameters schedule, ScheduleStateSwitch just_happened)
        {
            bool retval = false;

            // reality check the stage
            ScheduleStateSwitch currentState = schedule.CurrentScheduleState;

            switch (just_happened)
            {
                case ScheduleStateSwitch.Started:
                    // only trip on Start if we havent started yet
                    if (currentState == ScheduleStateSwitch.Ended)
                    {
                        retval = true;
                    }

                    // set state determined by stateTrigger
                    currentState = ScheduleStateSwitch.Started;
                    break;

                case ScheduleStateSwitch.Ended:
                    // only trip on end if there was a start
                    if(currentState == ScheduleStateSwitch.Running || currentState == ScheduleStateSwitch.Started)
                    {
                        // Ended trips only from Started or Running, so repeated out-of-range
                        // passes do not trip again.
                        retval = true;
                    }

                    // set state to none
                    currentState = ScheduleStateSwitch.Ended;
                    break;

                case ScheduleStateSwitch.Running:
                    // Start the scheduler if idle
                    if (currentState == ScheduleStateSwitch.Ended)
                    {
                        // we were ready but didnt start, start it
                        retval = true;
                        // Going to Started, not straight to Running, lets a Started trigger match
                        // on exactly this pass.
                        currentState = ScheduleStateSwitch.Started;
                    }
                    // continue on "Running"
                    else if(currentState == ScheduleStateSwitch.Started)
                    {
                        // continue on "Running!"
                        currentState = ScheduleStateSwitch.Running; 
                    }

                    // we dont need to do anything else here for running as the detection
                    // and extra settings will perform the indoctrination of the inner elements.
                    break;
            }

            // The state is written back on every call, even when it is unchanged.
            schedule.CurrentScheduleState = currentState;

            return retval;
        }

        #endregion

        #endregion
    }
}
