/*
 * Edits a ScheduleParameters in a dialog. When shown, the form loads Schedule into the controls
 * through UIConvertFrom, creating a default Schedule if none was given. A one-second timer then
 * rebuilds a fresh ScheduleParameters from the controls with UIConvertTo and shows its text, green
 * when IsValid passes and red otherwise. The checkbox and radio handlers enable or disable the
 * matching group boxes. Ok stores the controls' values in Schedule and closes with DialogResult.OK
 * only when IsValid(out error) passes; otherwise it shows the error and the dialog stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;

namespace ValriRen.NVR.UI.InternalScheduler
{
    public partial class SchedulerUserInterface : Form
    {
        /// <summary>
        /// Drives the live preview in labelSchedule. It is a WinForms timer, so Tick runs on the UI
        /// thread and may read the controls directly.
        /// </summary>
        System.Windows.Forms.Timer _t = new System.Windows.Forms.Timer();


        /// <summary>
        /// Set it before showing the dialog and read it after DialogResult.OK. Ok replaces it with
        /// the values read from the controls before validation runs.
        /// </summary>
        public ScheduleParameters Schedule { get; set; }

        public SchedulerUserInterface()
        {
            InitializeComponent();

            // Stops the preview timer so no tick reads the controls after the form starts closing.
            this.FormClosing += new FormClosingEventHandler(Form1_FormClosing);

            //DefaultSettings
            this.checkBoxEndDate.Checked = false;
            // checkBoxEndDate is already unchecked by default, so setting Checked to false raises
            // no CheckedChanged event and the group must be disabled explicitly here.
            this.groupBoxEndDate.Enabled = false;
            this.checkBoxRecurring.Checked = true;
            this.checkBoxEndTime.Checked = true;
            // Index 2 in the list Milliseconds, Seconds, Minutes, Hours.
            this.comboBoxInterval.SelectedIndex = 2; //Minutes
            // A one-minute default delay. Only the hour, minute and second are read back, so the
            // 1900-01-01 date part is ignored.
            this.dateTimePickerStartDelay.Value = new DateTime(1900, 1, 1, 0, 1, 0);

            // Loading waits for Shown so that a Schedule assigned after construction, but before
            // the form is shown, is the one displayed.
            Shown += SchedulerUserInterface_Shown;
        }

        void SchedulerUserInterface_Shown(object sender, EventArgs e)
        {
            if (this.Schedule == null)
            {
                this.Schedule = new ScheduleParameters();
            }

            this.UIConvertFrom(this.Schedule);

            _t.Tick += new EventHandler(_t_Tick);
            _t.Interval = 1000;
            _t.Start();
        }

        void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            _t.Stop();
        }

        void _t_Tick(object sender, EventArgs e)
        {
            // Builds a separate object on every tick and leaves Schedule untouched, so the preview
            // never changes what the caller gets back.
            ScheduleParameters tmpSchedule = this.UIConvertTo();
            labelSchedule.Text = tmpSchedule.ToString();
            if (tmpSchedule.IsValid())
            {
                labelSchedule.ForeColor = System.Drawing.Color.Green;
            }
            else
            {
                labelSchedule.ForeColor = System.Drawing.Color.Red;
            }
        }

        private void checkBoxRecurring_CheckedChanged(object sender, EventArgs e)
        {
            this.groupBoxRecurring.Enabled = this.checkBoxRecurring.Checked;
        }

        private void checkBoxEndDate_CheckedChanged(object sender, EventArgs e)
        {
            this.groupBoxEndDate.Enabled = this.checkBoxEndDate.Checked;
        }

        private void checkBoxEndTime_CheckedChanged(object sender, EventArgs e)
        {
            this.dateTimePickerEndTime.Enabled = this.checkBoxEndTime.Checked;
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            // Schedule is replaced even when validation then fails and the dialog stays open.
            this.Schedule = UIConvertTo();

            string error;
            if (!this.Schedule.IsValid(out error))
            {
                System.Windows.Forms.MessageBox.Show(error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();
            }
        }

        private void UIConvertFrom(ScheduleParameters sp)
        {
            // A start delay takes precedence over a start date. Only Hours, Minutes and Seconds
            // are copied, so a span of 1 day 2 hours shows as 02:00:00.
            if (sp.StartTimeSpan != null)
            {
                this.radioButtonStartDelay.Checked = true;
                this.radioButtonStartdate.Checked = false;
                this.dateTimePickerStartDelay.Value = new DateTime(1900, 1, 1, sp.StartTimeSpan.Value.Hours, sp.StartTimeSpan.Value.Minutes, sp.StartTimeSpan.Value.Seconds);
            }
            else
            {
                this.radioButtonStartDelay.Checked = false;
                this.radioButtonStartdate.Checked = true;

                // This branch needs sp.StartDate to be set whenever StartTimeSpan is null. The
                // same DateAndTime goes to both pickers; one shows its date part and the other its
                // time part.
                this.dateTimePickerStartDate.Value = sp.StartDate.DateAndTime;
                this.dateTimePickerStartTime.Value = sp.StartDate.DateAndTime;
            }

            // Set explicitly because assigning a radio button the value it already has raises no
            // CheckedChanged event.
            this.dateTimePickerStartDelay.Enabled = this.radioButtonStartDelay.Checked;
            this.groupBoxStartDate.Enabled = this.radioButtonStartdate.Checked;

            // With no EndDate, the end-date controls keep the state the constructor gave them.
            if (sp.EndDate != null)
            {
                checkBoxEndDate.Checked = true;
                checkBoxEndTime.Checked = true;

                dateTimePickerEndDate.Value = sp.EndDate.DateAndTime;
                dateTimePickerEndTime.Value = sp.EndDate.DateAndTime;
            }

            // Cleared first so a schedule without RecurringTime leaves the recurring group
            // disabled. Setting it back to true raises CheckedChanged, which re-enables the group.
            checkBoxRecurring.Checked = false;
            if (sp.RecurringTime != null)
            {
                checkBoxRecurring.Checked = true;

                checkBoxFriday.Checked = sp.RecurringTime.DayOfTheWeek[DayOfWeek.Friday];
                checkBoxMonday.Checked = sp.RecurringTime.DayOfTheWeek[DayOfWeek.Monday];
                checkBoxSaturday.Checked = sp.RecurringTime.DayOfTheWeek[DayOfWeek.Saturday];
                checkBoxSunday.Checked = sp.RecurringTime.DayOfTheWeek[DayOfWeek.Sunday];
                checkBoxThursday.Checked = sp.RecurringTime.DayOfTheWeek[DayOfWeek.Thursday];
                checkBoxTuesday.Checked = sp.RecurringTime.DayOfTheWeek[DayOfWeek.Tuesday];
                checkBoxWednesday.Checked = sp.RecurringTime.DayOfTheWeek[DayOfWeek.Wednesday];

                dateTimePickerRecurTimeStart.Value = sp.RecurringTime.StartTime;
                dateTimeRecurTimeEnd.Value = sp.RecurringTime.EndTime;
            }

            checkBoxInterval.Checked = false;
            if (sp.Interval != null)
            {
                checkBoxInterval.Checked = true;
                Tuple<string, Double> tmp = sp.Interval.GetInterval();
                textBoxIntervalValue.Text = tmp.Item2.ToString();
                // The unit name is lowered and then title-cased to match the combo items; for
                // example, "MINUTES" becomes "Minutes".
                comboBoxInterval.SelectedItem = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(tmp.Item1.ToLower());
            }
        }

        /// <summary>
        /// Builds a new ScheduleParameters from the controls. Each part is assigned only when its
        /// checkbox or radio button is selected; any other part keeps the value a new
        /// ScheduleParameters starts with.
        /// </summary>
        private ScheduleParameters UIConvertTo()
        {
            ScheduleParameters sp = new ScheduleParameters();

            if (this.radioButtonStartDelay.Checked)
            {
                // The picker's date part is ignored, so the delay ranges from 00:00:00 to
                // 23:59:59.
                sp.StartTimeSpan = new TimeSpan(dateTimePickerStartDelay.Value.Hour, dateTimePickerStartDelay.Value.Minute, dateTimePickerStartDelay.Value.Second);
            }
            if (this.radioButtonStartdate.Checked)
            {
                sp.StartDate = new StartDateTime();
                // Takes the date from the date picker and the time of day from the time picker.
                sp.StartDate.DateAndTime = new DateTime(dateTimePickerStartDate.Value.Year, dateTimePickerStartDate.Value.Month, dateTimePickerStartDate.Value.Day,
                    dateTimePickerStartTime.Value.Hour, dateTimePickerStartTime.Value.Minute, dateTimePickerStartTime.Value.Second);
            }

            if (checkBoxEndDate.Checked)
            {
                sp.EndDate = new EndDateTime();
                // Without an end time the end falls on the last second of the chosen day, for
                // example 5 March 23:59:59. The year 2000 date only carries the time of day.
                DateTime time = new DateTime(2000, 1, 1, 23, 59, 59);
                if (checkBoxEndTime.Checked)
                {
                    time = new DateTime(2000, 1, 1, this.dateTimePickerEndTime.Value.Hour, this.dateTimePickerEndTime.Value.Minute, this.dateTimePickerEndTime.Value.Second);
                }
                sp.EndDate.DateAndTime = new DateTime(this.dateTimePickerEndDate.Value.Year, this.dateTimePickerEndDate.Value.Month, this.dateTimePickerEndDate.Value.Day, 
                    time.Hour, time.Minute, time.Second);
            }

            if (checkBoxRecurring.Checked)
            {
                sp.RecurringTime = new Recurring();

                sp.RecurringTime.DayOfTheWeek[DayOfWeek.Friday] = checkBoxFriday.Checked;
                sp.RecurringTime.DayOfTheWeek[DayOfWeek.Monday] = checkBoxMonday.Checked;
                sp.RecurringTime.DayOfTheWeek[DayOfWeek.Saturday] = checkBoxSaturday.Checked;
                sp.RecurringTime.DayOfTheWeek[DayOfWeek.Sunday] = checkBoxSunday.Checked;
                sp.RecurringTime.DayOfTheWeek[DayOfWeek.Thursday] = checkBoxThursday.Checked;
                sp.RecurringTime.DayOfTheWeek[DayOfWeek.Tuesday] = checkBoxTuesday.Checked;
                sp.RecurringTime.DayOfTheWeek[DayOfWeek.Wednesday] = checkBoxWednesday.Checked;

                // Only the time of day matters for the recurring window. The fixed date keeps the
                // start and end comparable.
                sp.RecurringTime.StartTime = new DateTime(2000, 1, 1, dateTimePickerRecurTimeStart.Value.Hour, dateTimePickerRecurTimeStart.Value.Minute, dateTimePickerRecurTimeStart.Value.Second);
                sp.RecurringTime.EndTime = new DateTime(2000, 1, 1, dateTimeRecurTimeEnd.Value.Hour, dateTimeRecurTimeEnd.Value.Minute, dateTimeRecurTimeEnd.Value.Second);
            }

            if (checkBoxInterval.Checked)
            {
                int value = 0;
                // Empty or non-numeric text leaves the interval unset. For example, "90" with
                // Seconds gives a TimeSpan of 00:01:30.
                if (int.TryParse(textBoxIntervalValue.Text, out value))
                {
                    sp.Interval = new ScheduleInterval();

                    if (((string)comboBoxInterval.SelectedItem).ToLower() == "milliseconds")
                    {
                        sp.Interval.OccuranceInterval = new TimeSpan(0, 0, 0, 0, value);
                    }
                    if (((string)comboBoxInterval.SelectedItem).ToLower() == "seconds")
                    {
                        sp.Interval.OccuranceInterval = new TimeSpan(0, 0, 0, value);
                    }
                    if (((string)comboBoxInterval.SelectedItem).ToLower() == "minutes")
                    {
                        sp.Interval.OccuranceInterval = new TimeSpan(0, 0, value, 0);
                    }
                    if (((string)comboBoxInterval.SelectedItem).ToLower() == "hours")
                    {
                        sp.Interval.OccuranceInterval = new TimeSpan(0, value, 0, 0);
                    }
                }
                else
                {
                    sp.Interval = null;
                }
            }

            return sp;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Makes the schedule cover the whole start day: 00:00:00 on the start date through
        /// 23:59:59 on the same date. Checking the boxes raises their handlers, which enable the
        /// end-date controls.
        /// </summary>
        private void buttonAllDay_Click(object sender, EventArgs e)
        {
            this.checkBoxEndDate.Checked = true;
            this.checkBoxEndTime.Checked = true;
            this.dateTimePickerEndDate.Value = this.dateTimePickerStartDate.Value;
            this.dateTimePickerStartTime.Value = new DateTime(2000, 1, 1, 0, 0, 0);
            this.dateTimePickerEndTime.Value = new DateTime(2000, 1, 1, 23, 59, 59);
        }

        /// <summary>
        /// Sets the recurring window to span the full day.
        /// </summary>
        private void buttonRecurAllDay_Click(object sender, EventArgs e)
        {
            this.dateTimePickerRecurTimeStart.Value = new DateTime(2000, 1, 1, 0, 0, 0);
            this.dateTimeRecurTimeEnd.Value = new DateTime(2000, 1, 1, 23, 59, 59);
        }

        private void checkBoxInterval_CheckedChanged(object sender, EventArgs e)
        {
            this.groupBoxInterval.Enabled = this.checkBoxInterval.Checked;
        }

        /// <summary>
        /// Both radio buttons sit in groupBox1, so they are mutually exclusive and one selection
        /// raises this handler and the start-date handler.
        /// </summary>
        private void radioButtonStartDelay_CheckedChanged(object sender, EventArgs e)
        {
            this.dateTimePickerStartDelay.Enabled = this.radioButtonStartDelay.Checked;
        }

        private void radioButtonStartdate_CheckedChanged_1(object sender, EventArgs e)
        {
            this.groupBoxStartDate.Enabled = this.radioButtonStartdate.Checked;
        }

        private void buttonAllDay_Click_1(object sender, EventArgs e)
        {
            // This handler is the one the designer wires to buttonAllDay. It forwards to
            // buttonAllDay_Click.
            buttonAllDay_Click(sender, e);
        }
    }
}
