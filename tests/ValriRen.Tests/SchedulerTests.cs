/*
 * Checks the internal scheduler in three ways: ScheduleParameters and item settings survive
 * serialization, the scheduler dialog returns an edited copy, and a ScheduleProcessor fires items
 * only when their schedules allow. Fired is the shared harness. It registers the schedules under
 * test as one item beside a control item, polls until the control has counted eight processor
 * passes, stops the processor and returns how often the tested item fired. From builds a schedule
 * from a start and an optional end. Now drops the milliseconds, so each date it yields lies on a
 * whole second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using ValriRen.NVR.ActionItems;
using ValriRen.NVR.ActionItems.Implementations;
using ValriRen.NVR.EventItems.Implementations;
using ValriRen.NVR.UI.InternalScheduler;
using ValriRen.NVR.Utilities;
using Xunit;
using Binary = ValriRen.Utilities.XML.Binary.Serialize;

namespace ValriRen.Tests
{
    public class SchedulerTests
    {
        /// <summary>
        /// Writes obj with a DataContractSerializer for the static type T into memory and reads it
        /// back, giving a new instance built only from what the contract stores.
        /// </summary>
        static T RoundTrip<T>(T obj)
        {
            var ser = new DataContractSerializer(typeof(T));
            using (var ms = new MemoryStream())
            {
                ser.WriteObject(ms, obj);
                // Rewinds the stream; without this ReadObject would start at the end of the
                // written data.
                ms.Position = 0;
                return (T)ser.ReadObject(ms);
            }
        }

        // Runs a ScheduleProcessor as a caller would (Add items, Start, Stop) and counts the item's
        // callbacks over the passes a second item counts: TriggerOn Running fires on every pass.
        static int Fired(params ScheduleParameters[] schedules)
        {
            int count = 0, passes = 0;
            // The control schedule started a minute ago and has no end, so it is running from the
            // first pass.
            var control = From(Now.AddMinutes(-1));
            control.TriggerOn = ScheduleStateSwitch.Running;
            var processor = new ScheduleProcessor();
            // All schedules under test go into one SchedulerItem; the counters use Interlocked
            // because callbacks may run on other threads.
            processor.Add(new SchedulerItem(schedules.ToList(), s => Interlocked.Increment(ref count), null) { ID = "t" });
            processor.Add(new SchedulerItem(control, s => Interlocked.Increment(ref passes), null) { ID = "c" });
            processor.Start(20);
            // Waits at most 1000 × 10 ms = 10 s, leaving early once eight passes are counted;
            // Volatile.Read sees increments made on other threads.
            for (int i = 0; i < 1000 && Volatile.Read(ref passes) < 8; i++) Thread.Sleep(10);
            processor.Stop();
            // Gives callbacks that are already running 100 ms to finish before count is read.
            Thread.Sleep(100);
            // A run with fewer than eight passes could not show that an item fires only once, so
            // the test fails here.
            Assert.True(passes >= 8);
            return count;
        }

        static ScheduleParameters From(DateTime start, DateTime? end = null)
        {
            var sp = new ScheduleParameters { StartDate = new StartDateTime(start) };
            // With no end given, EndDate is left as the constructor set it.
            if (end.HasValue) sp.EndDate = new EndDateTime(end.Value);
            return sp;
        }

        /// <summary>
        /// For example, 10:15:42.731 becomes 10:15:42.000.
        /// </summary>
        static DateTime Now { get { var n = DateTime.Now; return new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, n.Second); } }

        [Fact] // L20
        public void ScheduleParametersSurviveADataContractRoundTrip()
        {
            var sp = From(Now.AddDays(1));
            sp.EndTimeSpan = TimeSpan.FromHours(2);
            // The dates 2000-01-01 only carry the times of day, 9:00 and 17:00.
            sp.RecurringTime = new Recurring { StartTime = new DateTime(2000, 1, 1, 9, 0, 0), EndTime = new DateTime(2000, 1, 1, 17, 0, 0) };
            sp.RecurringTime.DayOfTheWeek[DayOfWeek.Monday] = true;
            sp.Interval = new ScheduleInterval { OccuranceInterval = TimeSpan.FromMinutes(90) };
            sp.TriggerOn = ScheduleStateSwitch.Running;

            var copy = RoundTrip(sp);

            Assert.Equal(sp.Name, copy.Name);
            Assert.Equal(sp.StartDate.DateAndTime, copy.StartDate.DateAndTime);
            Assert.Equal(sp.StartDate.DateAndTime.AddHours(2), copy.EndDate.DateAndTime);
            Assert.Equal(sp.EndTimeSpan, copy.EndTimeSpan);
            Assert.Equal(ScheduleStateSwitch.Running, copy.TriggerOn);
            Assert.Equal(sp.ToString(), copy.ToString());
            // Ninety minutes is rendered in minutes, not as hours.
            Assert.Equal("repeat every 90 minutes", copy.Interval.ToString());
            Assert.True(copy.IsValid());
            Assert.True(copy.InitialStart());
        }

        [Fact] // L20
        public void SchedulerUserInterfaceShowsTheScheduleAndOkReturnsIt()
        {
            var sp = From(Now.AddDays(1), Now.AddDays(2));
            sp.RecurringTime = new Recurring { StartTime = new DateTime(2000, 1, 1, 8, 0, 0), EndTime = new DateTime(2000, 1, 1, 18, 0, 0) };
            sp.RecurringTime.DayOfTheWeek[DayOfWeek.Friday] = true;
            sp.Interval = new ScheduleInterval { OccuranceInterval = TimeSpan.FromSeconds(30) };

            // The form is shown without a modal loop; DoEvents pumps pending messages so Visible
            // reflects the Show call.
            using (var w = new SchedulerUserInterface { Schedule = sp })
            {
                w.Show();
                System.Windows.Forms.Application.DoEvents();
                Assert.True(w.Visible);
                ((System.Windows.Forms.Button)w.Controls.Find("buttonOk", true)[0]).PerformClick();

                Assert.Equal(System.Windows.Forms.DialogResult.OK, w.DialogResult);
                // OK hands back a new ScheduleParameters that prints like the one passed in, not
                // the same instance.
                Assert.NotSame(sp, w.Schedule);
                Assert.Equal(sp.ToString(), w.Schedule.ToString());
            }
        }

        [Fact] // L20: an event item's schedule drives its action through the processor, as a caller joins them
        public void ProcessorFiresAnEventItemAtItsIntervals()
        {
            var ev = new BufferOverrunEventItem { ActionItem = new RestartCaptureActionItem() };
            // The schedule has only a 200 ms interval and no start date.
            ev.EventCheckSchedule = new ScheduleParameters { Interval = new ScheduleInterval { OccuranceInterval = TimeSpan.FromMilliseconds(200) } };
            var bags = new List<BasicPropertyBag>();
            var times = new List<DateTime>();
            // The lock is needed because the callback runs on processor threads while the test
            // thread reads the lists.
            ev.DoActionCallback = s => { lock (bags) { bags.Add((BasicPropertyBag)s); times.Add(DateTime.Now); } };

            var processor = new ScheduleProcessor();
            processor.Add(new SchedulerItem(ev.EventCheckSchedule, ev.DoAction, new BasicPropertyBag()) { ID = ev.ID });
            DateTime started = DateTime.Now;
            processor.Start(20);
            // Waits up to 500 × 10 ms = 5 s for four firings.
            for (int i = 0; i < 500 && bags.Count < 4; i++) Thread.Sleep(10);
            processor.Stop();

            lock (bags)
            {
                Assert.True(bags.Count >= 4);
                // 3 intervals of 200 ms after the first firing; the callbacks themselves may run late, back to back, on a busy thread pool
                Assert.True(times[3] - started >= TimeSpan.FromMilliseconds(600));
                Assert.Same(ev, bags[0].Get<ActionItem>("source", null));
                Assert.Same(ev.ActionItem, bags[0].Get<ActionItem>("action", null));
            }
            // The action item's own State also keeps the event item under "source".
            Assert.Same(ev, ev.ActionItem.State.Get<ActionItem>("source", null));
        }

        // L21. The factories build a prototype of every item, and the items override
        // ShowConfigurationDialog(Window): under Mono (no WPF) these types cannot be loaded or
        // serialized. Tested here: what an item keeps in its State, as its dialogs store it.
        [Fact]
        public void ItemSettingsKeptInStateSurviveStorage()
        {
            var recurring = From(Now.AddDays(1), Now.AddDays(2));
            recurring.RecurringTime = new Recurring { StartTime = new DateTime(2000, 1, 1, 8, 0, 0), EndTime = new DateTime(2000, 1, 1, 9, 0, 0) };
            // One instance of each settings type, most with values other than their defaults.
            var all = new object[]
            {
                new CameraConfigurationActionItem.CameraConfigurationActionItemSettings { CameraID = { 1, 2 }, Property1 = { "Zoom", "2" } },
                new ChangeScreenSplitActionItem.ChangeScreenSplitActionItemSettings { ScreenSplit = "4" },
                new EventSignalActionItem.EventSignalActionItemSettings { EventName = "door", KeepAlive = 5 },
                new CameraFullScreenActionItem.CameraFullScreenActionItemSettings { CameraID = 2, Duration = 30 },
                new RestartSystemServiceActionItem.RestartSystemServiceActionItemSettings { ServiceName = "Software" },
                new SendEmailActionItem.SendEmailActionItemSettings { SendTo = { "nvr@127.0.0.1" }, FrameGrabs = 3 },
                new MotionDetectedEventItem.MotionDetectedEventItemSettings { CameraID = { 3 }, Delay = 4, EventCheckSchedule = recurring },
                new WatchForEventSignalEventItem.WatchForEventSignalEventItemSettings { TriggerEventItem = "door" },
                recurring, // ScheduleTimedEventItem keeps its schedule as its settings
            };
            foreach (var settings in all)
            {
                var state = new BasicPropertyBag();
                // Settings are packed to bytes by the project's Binary serializer and kept under
                // "settings".
                state.Set("settings", new Binary().ToArray(settings));

                // The bag itself then goes through DataContract serialization, as stored state
                // would.
                var loaded = RoundTrip(state);

                var back = new Binary().FromArray(loaded.Get<byte[]>("settings", null));
                Assert.IsType(settings.GetType(), back);
                // Comparing the re-serialized bytes checks every serialized field, not only the
                // type.
                Assert.Equal(new Binary().ToArray(settings), new Binary().ToArray(back));
            }
        }

        [Fact]
        public void ScheduleFiresOnlyInsideItsDateWindowOncePerStart()
        {
            // The window closed an hour ago, so the item never fires.
            Assert.Equal(0, Fired(From(Now.AddHours(-2), Now.AddHours(-1))));
            // The start lies an hour ahead, so the item never fires.
            Assert.Equal(0, Fired(From(Now.AddHours(1))));
            // The schedule is running on every one of at least eight passes, yet it fires once.
            Assert.Equal(1, Fired(From(Now.AddMinutes(-1), Now.AddHours(1))));
            // A schedule that triggers on its end fires once the switch trips into Ended, not on every pass before
            var on_end = From(Now.AddHours(1));
            on_end.TriggerOn = ScheduleStateSwitch.Ended;
            // The end is never reached during the run, so the item never fires.
            Assert.Equal(0, Fired(on_end));
        }

        [Fact]
        public void RecurringScheduleFiresOnlyOnSelectedDaysInsideItsTimes()
        {
            var now = DateTime.Now;
            Func<bool, ScheduleParameters> recurring = today =>
            {
                var sp = From(now.AddDays(-1));
                // The daily window covers the whole day, 00:00:00 to 23:59:59.
                sp.RecurringTime = new Recurring { StartTime = now.Date, EndTime = now.Date.AddDays(1).AddSeconds(-1) };
                foreach (DayOfWeek d in Enum.GetValues(typeof(DayOfWeek)))
                    sp.RecurringTime.DayOfTheWeek[d] = (d == now.DayOfWeek) == today;
                return sp;
            };
            Assert.Equal(1, Fired(recurring(true)));
            Assert.Equal(0, Fired(recurring(false)));

            var outside = recurring(true);
            // An end equal to the start leaves an empty daily window: the item never fires, and
            // validation rejects it.
            outside.RecurringTime.EndTime = outside.RecurringTime.StartTime;
            Assert.Equal(0, Fired(outside));
            Assert.False(outside.IsValid());
        }

        [Fact]
        public void EachScheduleOfAnItemKeepsItsOwnState()
        {
            var running = From(Now.AddMinutes(-1));
            var later = From(Now.AddDays(1));

            // The item fires once through running, while each schedule object keeps its own
            // CurrentScheduleState.
            Assert.Equal(1, Fired(running, later));
            Assert.Equal(ScheduleStateSwitch.Running, running.CurrentScheduleState);
            Assert.Equal(ScheduleStateSwitch.Ended, later.CurrentScheduleState);
        }

        [Fact]
        public void ValidationRejectsBadDateRangesAndStartDelays()
        {
            var start = Now.AddDays(1);
            // An end before the start or equal to it is rejected; one hour after the start passes.
            Assert.False(From(start, start.AddHours(-1)).IsValid());
            Assert.False(From(start, start).IsValid());
            Assert.True(From(start, start.AddHours(1)).IsValid());

            var delayed = From(Now, Now.AddMinutes(5));
            // A 10-minute start delay runs past the end, five minutes after the start.
            delayed.StartTimeSpan = TimeSpan.FromMinutes(10);
            string message;
            Assert.False(delayed.IsValid(out message));
            Assert.Equal("Start delay will end after end time", message);
        }
    }
}
