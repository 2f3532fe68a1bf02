/*
 * Lets the user pick how far a server restart should go and returns the choice through
 * RestartMethod. Loaded fills the combo box with three display strings and preselects the software
 * restart. OK maps the selected string back to the enum by comparing it against the same fields,
 * then closes with DialogResult true. Cancel closes with false, so callers should read
 * RestartMethod only after a true result.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowServerRestartOptions.xaml
    /// </summary>
    public partial class WindowServerRestartOptions : Window
    {
        public enum ServerRestartMethod
        {
            RestartCapture, //restart the capture client
            RestartSoftware, //restart the application server process
            RestartMachine //restart the machine running the server process
        }

        public ServerRestartMethod RestartMethod
        {
            get;
            set;
        }

        /// <summary>
        /// These strings serve both as combo box items and as keys matched in ButtonOk_Click, so
        /// editing one text changes what is shown and what is matched alike.
        /// </summary>
        string TEXT_RESTART_CAPTURE; //restart at the internal level
        string TEXT_RESTART_SOFTWARE; //restart at the application level
        string TEXT_RESTART_MACHINE; //restart at the operating system level

        public WindowServerRestartOptions()
        {
            //init
            TEXT_RESTART_CAPTURE = "Capturing";
            TEXT_RESTART_SOFTWARE = "Server Software";
            TEXT_RESTART_MACHINE = "Server Machine";

            InitializeComponent();
            this.Loaded += WindowServerRestartOptions_Loaded;
        }
        private void WindowServerRestartOptions_Loaded(object sender, RoutedEventArgs e)
        {
            // Any value a caller set before showing the window is overwritten here.
            RestartMethod = ServerRestartMethod.RestartCapture;

            ComboBoxSelection.Items.Add(TEXT_RESTART_CAPTURE);
            ComboBoxSelection.Items.Add(TEXT_RESTART_SOFTWARE);
            ComboBoxSelection.Items.Add(TEXT_RESTART_MACHINE);

            // The preselected item differs from the default above: pressing OK without changing it
            // yields RestartSoftware.
            ComboBoxSelection.SelectedItem = TEXT_RESTART_SOFTWARE;
        }
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (ComboBoxSelection.SelectedItem != null)
            {
                // Only strings were added, so the cast holds; string == compares by value.
                if ((string)ComboBoxSelection.SelectedItem == TEXT_RESTART_CAPTURE)
                {
                    RestartMethod = ServerRestartMethod.RestartCapture;
                }
                if ((string)ComboBoxSelection.SelectedItem == TEXT_RESTART_SOFTWARE)
                {
                    RestartMethod = ServerRestartMethod.RestartSoftware;
                }
                if ((string)ComboBoxSelection.SelectedItem == TEXT_RESTART_MACHINE)
                {
                    RestartMethod = ServerRestartMethod.RestartMachine;
                }

                // With nothing selected, OK does nothing and the dialog stays open.
                this.DialogResult = true;
            }
        }
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
