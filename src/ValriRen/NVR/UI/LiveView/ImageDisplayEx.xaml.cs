/*
 * Raises ScrollChangeStoppedEvent once scrolling has paused: every scroll change restarts a
 * DispatcherTimer, and the event fires when the timer finally ticks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ValriRen.NVR.UI.LiveView
{
    public class ScrollChangedStoppedHelper
    {
        public event EventHandler<ScrollChangedEventArgs> ScrollChangeStoppedEvent;
        System.Windows.Threading.DispatcherTimer timer;
        ScrollViewer _scroll_viewer = null;
        double _last_vertical_offset, _last_horizontal_offset;
        ScrollChangedEventArgs _e;
        public bool Enabled { get; set; }
        public bool MonitorVertical { get; set; }
        public bool MonitorHorizontal { get; set; }
        private void scroll_viewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only the latest args are kept, and each change restarts the countdown, so a burst of
            // scroll events yields one notification.
            _e = e;
            if (timer.IsEnabled)
                timer.Stop();

            timer.Start();

        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            // Nothing is raised while disabled or when both scroll bars are Disabled, but the last
            // offsets are still recorded.
            if ((Enabled) && ((_scroll_viewer.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled) || (_scroll_viewer.HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled)))
            {
                if (ScrollChangeStoppedEvent != null)
                {
                    ScrollChangeStoppedEvent(_scroll_viewer, _e);
                }
            }
            _last_vertical_offset = _e.VerticalOffset;
            _last_horizontal_offset = _e.HorizontalOffset;
        }
    }
}
