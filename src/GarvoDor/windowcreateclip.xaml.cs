/*
 * Asks the user for a clip length and clip options for a video bookmark, and stores the result
 * back on that bookmark. The caller sets Bookmark, FastClip and FilePlayer before showing the
 * window; Loaded applies them to the controls, and Start turns the chosen hours, minutes and
 * seconds into the bookmark's end time. In fast mode the image-layout button is disabled and the
 * bookmark's layout is reset with every caption hidden; otherwise the user can open the layout
 * dialog to choose captions.
 */
namespace GarvoDor
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using static GarvoDor.LocalSearchFilePlayer;

    /// <summary>
    /// Interaction logic for WindowCreateClip.xaml
    /// </summary>
    public partial class WindowCreateClip : Window
    {
        /// <summary>
        /// Only used to decide whether the layout dialog starts with its caption items unchecked.
        /// </summary>
        public bool FilePlayer
        {
            get;
            set;
        }

        public bool FastClip
        {
            get;
            set;
        }

        public ValriRen.NVR.VideoDatabase.VideoBookmark Bookmark
        {
            get;
            set;
        }

        /// <summary>
        /// Hours range 0–12 and minutes and seconds 0–59, stored as boxed ints so btnStart_Click
        /// can cast SelectedItem back to int. The default duration is 0 h 2 min 0 s.
        /// </summary>
        public WindowCreateClip()
        {
            InitializeComponent();
            for (int i = 0; i < 13; i++)
            {
                cmbHours.Items.Add(i);
            }
            for (int i = 0; i < 60; i++)
            {
                cmbMinutes.Items.Add(i);
                cmbSeconds.Items.Add(i);
            }
            cmbHours.SelectedItem = 0;
            cmbMinutes.SelectedItem = 2;
            cmbSeconds.SelectedItem = 0;
            FastClip = true;

            this.Loaded += new RoutedEventHandler(WindowCreateClip_Loaded);
        }

        private void WindowCreateClip_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after the caller has had a chance to set FastClip, so the constructor's default
            // of true can be overridden before the window shows.
            if (FastClip)
            {
                this.btnImagelayout.IsEnabled = false;
                if (Bookmark != null)
                {
                    var layout = new ValriRen.NVR.Utilities.ImageLayoutParameters();
                    layout.ShowCameraName = false;
                    layout.ShowCameraNumber = false;
                    layout.ShowDateTime = false;
                    layout.ShowNotes = false;
                    layout.ShowSiteName = false;
                    Bookmark.SetImageLayoutParameters(layout);
                }
            }
            else
            {
                checkBoxFast.IsChecked = false;
                this.btnImagelayout.IsEnabled = true;
            }

            if (Bookmark != null)
            {
                textblockCameraName.Text = Bookmark.CameraName;
                textblockStartTime.Text = Bookmark.StartDate.ToString();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// A zero duration is rejected and the dialog stays open. For 0 h, 2 min, 0 s the end date
        /// becomes StartDate plus two minutes. Bookmark must be set, since it is dereferenced here
        /// without a check.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            int hours = (int)cmbHours.SelectedItem;
            int minutes = (int)cmbMinutes.SelectedItem;
            int seconds = (int)cmbSeconds.SelectedItem;
            if (hours > 0 || minutes > 0 || seconds > 0)
            {
                Bookmark.EndDate = Bookmark.StartDate.Add(new TimeSpan(hours, minutes, seconds));
                // The "fastclip" property follows the checkbox, which the user may have changed
                // after load, rather than the FastClip property.
                Bookmark.Properties.Set("fastclip", checkBoxFast.IsChecked.Value);
                this.DialogResult = true;
            }
            else
            {
                MessageBox.Show("Please select a valid duration.");
            }
        }

        private void btnImagelayout_Click(object sender, RoutedEventArgs e)
        {
            var layout = new ValriRen.NVR.Utilities.UI.ImageLayoutConfiguration();
            layout.Owner = this;
            layout.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            layout.Bookmark = Bookmark;
            layout.ShowSaveAsDialog = false;
            layout.ShowSpecialTab = false;
            layout.ShowCopyToClipboard = false;
            layout.StartWithCaptionItemsUnchecked = this.FilePlayer;
            if (layout.ShowDialog().Value)
            {
                // The layout dialog edits the Bookmark reference it was given; the chosen
                // parameters are read back and the custom layout is switched on only when it
                // returns true.
                Bookmark.SetImageLayoutParameters(layout.Bookmark.GetImageLayoutParameters());
                Bookmark.UseCustomImageLayout = true;
            }

        }

        /// <summary>
        /// Layout settings are only offered when fast mode is off.
        /// </summary>
        private void checkBoxFast_Click(object sender, RoutedEventArgs e)
        {
            this.btnImagelayout.IsEnabled = !checkBoxFast.IsChecked.Value;
        }
    }
}
