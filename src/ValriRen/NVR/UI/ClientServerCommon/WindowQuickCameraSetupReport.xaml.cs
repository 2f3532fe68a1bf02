/*
 * Shows camera setup results in a data grid, with a Reports collection that can be filled before
 * the window loads. Add More closes the dialog with a false result and OK with true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowQuickCameraSetupReport.xaml
    /// </summary>
    public partial class WindowQuickCameraSetupReport : Window
    {
        public ObservableCollection<SetupReport> Reports { get; set; }

        public WindowQuickCameraSetupReport()
        {
            InitializeComponent();

            Reports = new ObservableCollection<SetupReport>();

            this.Loaded += new RoutedEventHandler(WindowQuickCameraSetupReport_Loaded);
        }

        private void WindowQuickCameraSetupReport_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid is bound on load, not in the constructor, so rows added beforehand appear.
            // It keeps this instance, so assigning a new collection to Reports afterwards doesn't
            // reach the grid.
            DataGridReports.DataContext = Reports;

            // An empty list gets one failed placeholder row instead of an empty grid.
            if (Reports.Count == 0)
            {
                SetupReport report = new SetupReport();
                report.Success = false;
                report.Result = "Nothing To Report";
                Reports.Add(report);
            }
        }

        private void buttonAddMore_Click(object sender, RoutedEventArgs e)
        {
            // In a window opened with ShowDialog, setting DialogResult closes it and becomes that
            // call's return value.
            this.DialogResult = false;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        public class SetupReport
        {
            public string IP { get; set; }
            public string Name { get; set; }
            public string MACAddress { get; set; }
            public string Result { get; set; }
            public bool Success { get; set; }
            public Brush ResultColour
            {
                get
                {
                    // This brush depends only on Success.
                    Brush result = Success ? Brushes.Green : Brushes.Red;
                    return result;
                }
            }

            public SetupReport()
            {
            }
        }
    }
}
