/*
 * Confirmation dialog for a VideoBookmark. It shows the bookmark's snapshot and details and lets
 * the user edit the notes and private flag. The caller sets Bookmark and EnableEndTimeButton
 * before showing the dialog. Afterwards it reads DialogResult together with CreateNewBookmark,
 * which stays true unless Set End Time was clicked. Without a Bookmark, Create New is disabled.
 */
#region Using Directives

using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using ValriRen.NVR.Utilities;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.VideoDatabase;

using Microsoft.Win32;

using Xceed.Wpf.Toolkit;


#endregion

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowConfirmBookmark.xaml
    /// </summary>
    public partial class WindowConfirmBookmark : Window
    {
        #region Constructor

        public WindowConfirmBookmark() : base()
        {
            InitializeComponent();

            // By default the end-time button is off and a confirmed dialog means "create new".
            this.EnableEndTimeButton = false;
            this.CreateNewBookmark = true;

            buttonCancel.Click += buttonCancel_Click;
            buttonCreateNew.Click += buttonCreateNew_Click;
            buttonSetEndTime.Click += buttonSetEndTime_Click;
            this.Loaded += WBookmarkConfirm_Loaded;
        }


        #endregion

        #region Accessors
        public bool EnableEndTimeButton { get; set; }

        public bool CreateNewBookmark { get; set; }

        public VideoBookmark Bookmark { get; set; }


        #endregion

        #region Helpers
        void WBookmarkConfirm_Loaded(object sender, RoutedEventArgs e)
        {

            if(this.Bookmark != null)
            {
                // The end-time button is configured only when a bookmark exists.
                buttonSetEndTime.IsEnabled = this.EnableEndTimeButton;
                imageStill.Source = this.Bookmark.Snapshot;
                labelCameraName.Content = this.Bookmark.CameraName;
                // Shown as CameraNumber + 1, so a stored 0 displays as 1.
                labelCameraNumber.Content = this.Bookmark.CameraNumber + 1;
                // Displays the weekday, month, day and year, then the 24-hour time with
                // milliseconds.
                labelDate.Content = this.Bookmark.StartDate.ToString("ddd, MMM dd, yyyy") +", "+ this.Bookmark.StartDate.ToString("HH:mm:ss.fff");
                labelCreatedBy.Content = this.Bookmark.CreatedbyUsername;
                CheckBoxPrivate.IsChecked = this.Bookmark.PrivateView;
                textBoxNotes.Text = this.Bookmark.Notes;

            }
            else
            {
                buttonCreateNew.IsEnabled = false;
            }
        }


        #region Button Events
        void buttonSetEndTime_Click(object sender, RoutedEventArgs e)
        {
            // Both confirm buttons return DialogResult true. This flag is how the caller tells Set
            // End Time apart from Create New.
            this.CreateNewBookmark = false;
            // Edits are written back into the same Bookmark object the caller passed in, so the
            // caller sees them after the dialog closes.
            this.Bookmark.Notes = textBoxNotes.Text;
            // IsChecked is nullable, and this cast expects the box to be either checked or
            // unchecked.
            this.Bookmark.PrivateView = (bool)this.CheckBoxPrivate.IsChecked;

            this.DialogResult = true;
        }

        void buttonCreateNew_Click(object sender, RoutedEventArgs e)
        {
            this.Bookmark.Notes = textBoxNotes.Text;
            this.Bookmark.PrivateView = (bool)this.CheckBoxPrivate.IsChecked;
            this.DialogResult = true;
        }

        void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        #endregion

        #endregion

    }
}
