/*
 * Shows one image in a window whose zoom is driven by an ImageZoomHandler built over the slider,
 * scroll viewer, scale transform and grid. After the window loads it raises ImageSourceLoaded so
 * that a subscriber can supply the picture. The save button raises ZoomableImageSaveRequested with
 * the current image and the zoom controls. Subscribers must attach before the window loads to
 * receive the first event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public partial class WindowLiveZoom : Window
    {
        private ImageZoomHandler _zoom_handler;

        public ImageSource DisplaySource { set { imageDisplay.Source = value; } }

        public WindowLiveZoom()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the named XAML controls passed here are
            // assigned during that call.
            _zoom_handler = new ImageZoomHandler(slider, scrollViewer, scaleTransform, grid3);
            this.Loaded += new RoutedEventHandler(WindowLiveZoom_Loaded);
        }

        void WindowLiveZoom_Loaded(object sender, RoutedEventArgs e)
        {
            if (ImageSourceLoaded != null)
            {
                // The sender is the Image control, not the window, so a subscriber can set its
                // Source directly.
                ImageSourceLoaded(imageDisplay, new EventArgs());
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public class ZoomableImageSaveRequestedEventArgs : EventArgs
        {
            public ImageSource ZoomedImage          { get; set; }
            public Slider ZoomingSlider             { get; set; }
            public ScrollViewer ZoomingScrollViewer { get; set; }

            /// <summary>
            /// Passes the live slider and scroll viewer objects rather than their values, so a
            /// handler sees their state at the moment it reads them.
            /// </summary>
            public ZoomableImageSaveRequestedEventArgs(ImageSource zoomed_image, Slider zooming_slider, ScrollViewer zooming_scrollviewer)
            {
                ZoomedImage                         = zoomed_image;
                ZoomingSlider                       = zooming_slider;
                ZoomingScrollViewer                 = zooming_scrollviewer;
            }
        }

        /// <summary>
        /// Raised when the Save icon is clicked to save a zoomed image
        /// </summary>
        public event EventHandler<ZoomableImageSaveRequestedEventArgs> ZoomableImageSaveRequested;

        /// <summary>
        /// Raised when the ZoomableImage source has been loaded
        /// </summary>
        public event EventHandler<EventArgs> ImageSourceLoaded;
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is raised when no image is shown or nobody has subscribed.
            if ((this.imageDisplay.Source != null) && (ZoomableImageSaveRequested != null))
            {
                ZoomableImageSaveRequested(this, new ZoomableImageSaveRequestedEventArgs(this.imageDisplay.Source, this.slider, this.scrollViewer));
            }
        }
    }
}
