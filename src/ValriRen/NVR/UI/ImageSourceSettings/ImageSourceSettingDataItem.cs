namespace ValriRen.NVR.UI.ImageSourceSettings
{
    using System.Collections.Generic;
    using System.ComponentModel;

    // Reads and writes the image settings (brightness, contrast, ...) of an image source.
    public interface IImageSourceSettingsUIHelper
    {
        List<string> GetOptions();
        List<int> GetRange(string option);
        int GetSetting(string option);
        void SetSetting(string option, int setting);
        bool ApplySettings();
    }

    // One setting shown as a slider; notifies so Reset moves the slider.
    public class ImageSourceSettingDataItem : INotifyPropertyChanged
    {
        private int _CurrentValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public int MinimumValue { get; set; }
        public int MaximumValue { get; set; }
        public int DefaultValue { get; set; }
        public int CurrentValue
        {
            get { return _CurrentValue; }
            set
            {
                _CurrentValue = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("CurrentValue"));
            }
        }
    }

    // Fade durations in milliseconds.
    public enum TransitionSpeed
    {
        Slow = 2000
    }
}
