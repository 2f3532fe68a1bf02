using System;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.ServiceModel;
using System.Collections.Concurrent;
using System.Management;
using System.Runtime.CompilerServices;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowCameraBackupSelector.xaml
    /// </summary>
    public partial class WindowCameraBackupSelector : Window
    {
        public enum BackupSelection
        {
            None,
            Single,
            All
        }

        /// <summary>
        /// Set this before the window loads. It changes only the button captions, so backup and
        /// restore return the same Selection values.
        /// </summary>
        public Boolean Restore
        {
            get;
            set;
        }

        /// <summary>
        /// Single or All comes with DialogResult true, and None with Cancel. Closing from the title
        /// bar leaves Selection as it was.
        /// </summary>
        public BackupSelection Selection
        {
            get;
            set;
        }

        public WindowCameraBackupSelector()
        {
            InitializeComponent();

            Restore = false;
            Loaded += WindowCameraBackupSelector_Loaded;
        }
        private void WindowCameraBackupSelector_Loaded(object sender, RoutedEventArgs e)
        {
            if (Restore)
            {
                buttonBackupSingle.Content = "Restore Single Camera";
                buttonBackupAll.Content = "Restore Multiple Cameras";
            }
        }

        void buttonBackupSingle_Click(object sender, RoutedEventArgs e)
        {
            Selection = BackupSelection.Single;
            DialogResult = true;
        }

        void buttonBackupAll_Click(object sender, RoutedEventArgs e)
        {
            Selection = BackupSelection.All;
            DialogResult = true;
        }
        void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Selection = BackupSelection.None;
            DialogResult = false;
        }
    }
}
