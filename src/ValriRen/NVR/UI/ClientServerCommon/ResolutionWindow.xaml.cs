/*
 * Lets the user choose a remote-view resolution scaled down from a native resolution while keeping
 * its aspect ratio. The caller sets NativeResolution and ViewResolution as "WxH" strings before
 * showing the window. On load, these are parsed and the slider is mapped to widths above a
 * 160-pixel minimum. Each slider move recomputes the width and the matching height, and OK writes
 * the result back to ViewResolution.
 */
using System;
using System.Linq;
using System.Windows;

using System.Windows.Controls;


namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for ResolutionWindow.xaml
    /// </summary>
    public partial class ResolutionWindow : Window
    {
        public string NativeResolution { get; set; }
        public string ViewResolution { get; set; }

        /// <summary>
        /// Parsed sizes; _view_resolution follows the slider and is the value that OK returns.
        /// </summary>
        private Size _native_resolution;
        private Size _view_resolution;
        private Size _min_resolution = new Size(160, 120);

        public ResolutionWindow()
        {
            InitializeComponent();
            NativeResolution = "1920x1080";
            ViewResolution = "320x240";
            SliderRes.Maximum = 100;
            SliderRes.Minimum = 1;
            SliderRes.SmallChange = 1;
            SliderRes.LargeChange = 10;
            SliderRes.Value = 100;

            this.Loaded += new RoutedEventHandler(ResolutionWindow_Loaded);
        }


        void ResolutionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A width of 1, matching the "1x1" second argument, is treated as an unusable native
            // resolution, so the window closes instead of building a slider range.
            _native_resolution = ValriRen.NVR.Utilities.General.ParseResolution(NativeResolution, "1x1");
            if (_native_resolution.Width == 1)
            {
                System.Windows.Forms.MessageBox.Show("Invalid native Resolution");
                this.Close();
            }
            else
            {
                _view_resolution = ValriRen.NVR.Utilities.General.ParseResolution(ViewResolution, "320x240");

                LabelNativeRes.Content = "Native : " + NativeResolution;
                LabelViewRes.Content = "Remote View : " + ViewResolution;

                /*
                 * resolution width slider ranges from _min_resolution.Width to _native_resolution.Width
                 * so that the resolution height stays proportional
                 */
                double deltaWidth = _native_resolution.Width - _min_resolution.Width;
                // The step is one hundredth of the range: a native width of 1920 gives a range of
                // 1760 and steps of 17.6.
                double widthStep = deltaWidth / 100;
                SliderRes.Maximum = deltaWidth;
                SliderRes.Minimum = 0;
                SliderRes.SmallChange = widthStep;
                SliderRes.LargeChange = widthStep * 10;
                // The slider position is the width offset from the minimum, so a view width of 320
                // places it at 160.
                SliderRes.Value = _view_resolution.Width - _min_resolution.Width;
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, so callers should read ViewResolution only
            // after a true result.
            ViewResolution = _view_resolution.Width + "x" + _view_resolution.Height;
            this.DialogResult = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double ratio = _native_resolution.Width / _native_resolution.Height;
            _view_resolution.Width = _min_resolution.Width + Math.Round(e.NewValue);
            // The height follows the native aspect ratio: for 1920x1080 and a slider value of 160,
            // the width is 320 and the height is 320 / 1.777... = 180.
            _view_resolution.Height = Math.Round((_min_resolution.Width + Math.Round(e.NewValue)) / ratio);
            LabelViewRes.Content = "Remote View : " + _view_resolution.Width + "x" + _view_resolution.Height;
        }
    }
}
