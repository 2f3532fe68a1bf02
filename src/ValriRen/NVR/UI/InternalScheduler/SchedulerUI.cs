/*
 * Shows the schedule editor dialog modally, centred over a WPF owner window. It returns the edited
 * schedule on OK and null otherwise. The owner's native handle is wrapped so the Windows Forms
 * dialog can be owned by the WPF window.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
namespace ValriRen.NVR.UI.InternalScheduler {
    public static class SchedulerUI {

        class Wpf32Window : IWin32Window {
            public IntPtr Handle {
                get;
                private set;
            }
            public Wpf32Window(System.Windows.Window wpfWindow) {
                Handle = new System.Windows.Interop.WindowInteropHelper(wpfWindow).Handle;
            }
        }
        public static ScheduleParameters Show(System.Windows.Window owner, ScheduleParameters schedule = null) {
            var w = new SchedulerUserInterface();
            // Centring example: owner Top 100, Height 600 and dialog Height 200 give 100 + 300 -
            // 100 = 300.
            var dy = Convert.ToInt32(owner.Top) + Convert.ToInt32(owner.Height / 2) - w.Height / 2;
            var dx = Convert.ToInt32(owner.Left) + Convert.ToInt32(owner.Width / 2) - w.Width / 2;
            w.Schedule = schedule;
            w.StartPosition = FormStartPosition.Manual;
            w.Location = new System.Drawing.Point(dx, dy);

            bool okPressed = w.ShowDialog(new Wpf32Window(owner)) == DialogResult.OK;

            if (okPressed) {
                // read values from the form
                return w.Schedule;
            }
            return null;
        }
    }
}
