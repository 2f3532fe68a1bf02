using System;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Windows.Input;
using System.ServiceModel;
using System.Collections.Concurrent;
using System.Management;
using System.Runtime.CompilerServices;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowCameraNames.xaml
    /// </summary>
    public partial class WindowCameraNames : Window
    {
        private ObservableCollection<SampleImageDisplay> _cameras;

        /// <summary>
        /// Stays null until OK is pressed. After that it maps each camera ID to its edited name.
        /// </summary>
        public Dictionary<Int32, String> Names
        {
            get;
            set;
        }

        public WindowCameraNames()
        {
            _cameras = new ObservableCollection<SampleImageDisplay>();
            InitializeComponent();

            Loaded += WindowCameraSelection_Loaded;
        }

        /// <summary>
        /// _cameras is observable, so cameras added after the window loads still appear. The name
        /// text box writes back to the item on every keystroke.
        /// </summary>
        public void AddCameraImage(Int32 id, BitmapSource bs, String name, String description)
        {
            SampleImageDisplay camera = new SampleImageDisplay();
            camera.ID = id;
            camera.SampleImage = bs;
            camera.Name = name;
            camera.Description = description;
            _cameras.Add(camera);
        }

        private void WindowCameraSelection_Loaded(object sender, RoutedEventArgs e)
        {
            listBoxSamples.DataContext = _cameras;
        }

        void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // A new dictionary is built on each OK, so it only holds cameras currently in the
            // list.
            Names = new Dictionary<int, string>();
            foreach(var camera in _cameras)
            {
                // With duplicate IDs the later camera's name wins instead of throwing.
                Names[camera.ID] = camera.Name;
            }

            DialogResult = true;
        }

        void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void listBoxSamples_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
