using System;
using System.Linq;

namespace ValriRen.NVR.UI.InternalScheduler
{
    /// <summary>
    /// Holds one schedule's timing conditions and its tracked state. The processor reads the
    /// conditions and writes CurrentScheduleState on every timer pass.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class ScheduleParameters
    {
        #region Fields

        private TimeSpan? _StartTimeSpan;
        // Stored as the field: the property's setter needs StartDate, which loads after it.
        [System.Runtime.Serialization.DataMemberAttribute(Name = "EndTimeSpan")]
        private TimeSpan? _EndTimeSpan;

        #endregion


        #region Properties

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets the start.
        /// optional
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public StartDateTime StartDate { get; set; }

        /// <summary>
        /// Gets the start time wait.
        /// optional
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public TimeSpan? StartTimeSpan
        {
            get
            {
                return _StartTimeSpan;
            }
            set
            {
                _StartTimeSpan = value;
            }
        }

        /// <summary>
        /// Gets the end.
        /// optional
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public EndDateTime EndDate { get; set; }

        /// <summary>
        /// Gets the end time span measured from the start.
        /// optional
        /// </summary>
        public TimeSpan? EndTimeSpan
        {
            get
            {
                return _EndTimeSpan;
            }
            set
            {
                _EndTimeSpan = value;

                // Setting this always replaces EndDate with StartDate plus the span. StartDate
                // must therefore be set first and be non-null, and the value must be non-null. For
                // example, a start of 08:00 and a span of 2 hours gives an end of 10:00.
                this.EndDate = new EndDateTime();

                // this is set to the EndDate - timestamp compare modifies this to a valid value
                // shows UTC date time stamp becuase it has not been vaildated
                this.EndDate.DateAndTime = this.StartDate.DateAndTime.Add(this.EndTimeSpan.Value);
            }
        }


        /// <summary>
        /// Gets the recurring time.
        /// if DayOfWeek == null or StartTime, EndTime == null then there can be no Recurring Time Dependency
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public Recurring RecurringTime { get; set; }

        /// <summary>
        /// Gets the interval.
        /// optional
        /// if Interval == null then there can be no Interval Dependency
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public ScheduleInterval Interval { get; set; }


        /// <summary>
        /// Gets the state of the current schedule. This is an informative switch
        /// that shows where this schedule is currently.
        /// </summary>
        /// <value>
        /// The state of the current schedule.
        /// </value>
        [System.Runtime.Serialization.DataMemberAttribute]
        public ScheduleStateSwitch CurrentScheduleState { get; set; }


        /// <summary>
        /// Gets the trigger on. This is the state that will 
        /// cause the schedule to send the event.
        /// </summary>
        /// <value>
        /// The trigger on.
        /// </value>
        [System.Runtime.Serialization.DataMemberAttribute]
        public ScheduleStateSwitch TriggerOn { get; set; }

        #endregion

        
        #region data members

        /// <summary>
        /// This is true until the first InitialStart call. It is not a data member, so it is not
        /// serialized.
        /// </summary>
        private bool _initial_start = true;

        [System.Runtime.Serialization.OnDeserializing]
        private void OnDeserializing(System.Runtime.Serialization.StreamingContext context)
        {
            _initial_start = true;
        }

        #endregion


        #region Constructors

        public ScheduleParameters()
        {
            // The default name is the first 8 characters of a new GUID, which are the hex digits
            // before its first hyphen.
            this.Name = Guid.NewGuid().ToString().Substring(0, 8);

            // Starting at Ended lets the first in-range pass count as a start transition.
            this.CurrentScheduleState = ScheduleStateSwitch.Ended;
            this.StartDate = new StartDateTime();
        }

        #endregion


        #region Methods

        /// <summary>
        /// Returns true only on the first call. On that call a start delay moves StartDate to now
        /// plus the delay, so a 30 second delay at 12:00:00 gives 12:00:30. EndDate is not
        /// recomputed, so an end set through EndTimeSpan stays relative to the old start.
        /// </summary>
        public bool InitialStart()
        {
            var retval = _initial_start;

            _initial_start = false;

            // this should set the start index to at least get the start dependency 
            // started if there is a wait time span and get the offset idea with maint
            // ive.ned to the scheduler.
            if (retval)
            {
                if (this.StartTimeSpan.HasValue)
                {
                    // just to be safe, set the start date to Now + SetTimeSpan
                    // per user request where the event actually starts
                    this.StartDate.DateAndTime = DateTime.Now.Add(this.StartTimeSpan.Value);
                }
            }

            return retval;
        }

        #region overrides

        public override string ToString()
        {
            string retval = string.Empty;

            if (StartDate != null)
            {
                retval = StartDate.ToString() + (EndDate == null ? string.Empty : " to " + EndDate.ToString());

                if (StartTimeSpan.HasValue)
                {
                    // With a start delay the text is replaced rather than appended, so the date
                    // range is dropped.
                    retval = "On Start Wait " + ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.SecondsToString((int)StartTimeSpan.Value.TotalSeconds);
                }

                if (this.RecurringTime != null)
                {
                    string rec_to_s = this.RecurringTime.ToString();
                    if (!string.IsNullOrEmpty(rec_to_s))
                    {
                        retval += ", " + rec_to_s;
                    }
                }

                if (this.Interval != null)
                {
                    string i_to_s = this.Interval.ToString();
                    if (!string.IsNullOrEmpty(i_to_s))
                    {
                        retval += ", " + i_to_s;
                    }
                }
            }
            else
            {
                retval = "No schedule set.";
            }

            return retval;
        }

        #endregion 

        #region Validation

        public bool IsValid()
        {
            string msg; return IsValid(out msg);
        }

        /// <summary>
        /// Each failing check overwrites message, so it holds the last failure found. With a start
        /// delay the start/end comparison is skipped, and only now plus the delay is checked
        /// against the end.
        /// </summary>
        public bool IsValid(out string message)
        {
            bool retval = true;

            message = string.Empty;


            if (EndDate != null)
            {
                // when date is not valid because of start delay covering entire date run
                if (StartTimeSpan.HasValue)
                {
                    // The result depends on when this is called. With a 10 minute delay, an end 5
                    // minutes from now fails and an end 15 minutes from now passes.
                    if (DateTime.Now.Add(StartTimeSpan.Value) >= EndDate.DateAndTime)
                    {
                        retval = false;
                        message = "Start delay will end after end time";
                    }
                }
                else
                {
                    // When dates are not valid
                    if (EndDate.DateAndTime < StartDate.DateAndTime)
                    {
                        retval = false;
                        message = "End date is before start date";
                    }


                    // When start and end are the same
                    if (EndDate.DateAndTime == StartDate.DateAndTime)
                    {
                        retval = false;
                        message = "Start date and end time cannot be the same";
                    }
                }
            }

            if (this.RecurringTime != null)
            {
               // Start and end times are compared only when IsDayOfWeekSelected returns true.
               if (this.RecurringTime.IsDayOfWeekSelected())
                {
                    if (RecurringTime.EndTime <= RecurringTime.StartTime)
                    {
                        retval = false;
                        message = "Recurring end time must be greater than start time";
                    }
                }
            }

            return retval;
        }

        #endregion

        #endregion

    }
}
