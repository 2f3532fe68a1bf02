namespace ValriRen.NVR.UI.ImageSourceSettings
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for WindowImageProperties.xaml
    /// </summary>
    public partial class WindowImageProperties : Window
	{
        public IImageSourceSettingsUIHelper ImageSourceSettingsUIHelper { get; set; }

        // The data being shown in the settings items list box.
        ObservableCollection<ImageSourceSettingDataItem> _data;

        // Class constructor, just do Init and create this.
        public WindowImageProperties()
		{
            this._data = new ObservableCollection<ImageSourceSettingDataItem>();
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(WindowImageProperties_Loaded);
        }

        /// <summary>
        /// ImageSourceSettingsUIHelper must be set before the window is shown, or this handler
        /// fails.
        /// </summary>
        private void WindowImageProperties_Loaded(object sender, RoutedEventArgs e)
        {
            // Set the text that shows the setting saved status invisble.
            this.textSaveStatus.Opacity = 0;

            // Get the list of setting items the image source has.
            List<string> _imageSourceSettings = this.ImageSourceSettingsUIHelper.GetOptions();

            // Create a data entry corresponding to each setting the image source has.
            foreach (string setting in _imageSourceSettings)
            {
                ImageSourceSettingDataItem _item = new ImageSourceSettingDataItem();

                // set the properties of the data item
                _item.Name          = setting;
                // The first and last entries of the range become the slider limits. An empty range
                // gives the default value of the element type for both.
                _item.MinimumValue  = this.ImageSourceSettingsUIHelper.GetRange(setting).FirstOrDefault();
                _item.MaximumValue  = this.ImageSourceSettingsUIHelper.GetRange(setting).LastOrDefault();
                _item.CurrentValue  = this.ImageSourceSettingsUIHelper.GetSetting(setting);
                // Reset goes to half the maximum, not the midpoint of the range. For example,
                // 20..100 gives 60 as the midpoint, but this gives 50.
                _item.DefaultValue  = _item.MaximumValue/2;

                // Add it to the list of items being displayed.
                this._data.Add(_item);
            }

            // Finally assig the data context.
            this.listBoxProperties.DataContext = this._data;
        }

        // Event handler to handle the Apply button click - Apply the setting changes to the camera.
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // Apply each changed value to the image source using the ImageSource helper interface
            foreach (ImageSourceSettingDataItem setting in this._data )
            {
                // Every setting is sent, changed or not, before the single ApplySettings commit.
                this.ImageSourceSettingsUIHelper.SetSetting(setting.Name, setting.CurrentValue);
            }

            // commit changes.
            if (this.ImageSourceSettingsUIHelper.ApplySettings())
            {
                this.textSaveStatus.Content = "SAVED";
                this.textSaveStatus.Foreground = Brushes.Green;
                this.ToggleControlFade(this.textSaveStatus, TransitionSpeed.Slow);
            }
            else
            {
                this.textSaveStatus.Content = "ERROR, NOT SAVED";
                this.textSaveStatus.Foreground = Brushes.Red;
                this.ToggleControlFade(this.textSaveStatus, TransitionSpeed.Slow);
            }
        }

        // Close Button clicked
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // reset button clicked. - reset all sliders to default values.
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in this._data)
            {
                // Only the sliders move here. The camera is unchanged until Apply is pressed.
                item.CurrentValue = item.DefaultValue;
            }
        }

        // Method to fade away label or control.
        private void ToggleControlFade(Control control, TransitionSpeed speed)
        {
            // The status label fades from fully visible to hidden. The TransitionSpeed value is
            // taken as milliseconds.
            Storyboard storyboard   = new Storyboard();
            System.TimeSpan _time   = new System.TimeSpan(0, 0, 0, 0, (int)speed);

            DoubleAnimation animation = new DoubleAnimation
            {
                From        = 1,
                To          = 0,
                Duration    = new Duration(_time)
            };

            // The animation targets the control by name, so the control needs an x:Name in this
            // window's name scope.
            Storyboard.SetTargetName(animation, control.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity", 0));
            storyboard.Children.Add(animation);
            storyboard.Begin(control);
        }
	}
}
