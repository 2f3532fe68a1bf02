/*
 * Dialog that chooses when a bookmark clip is created and when it is downloaded or uploaded,
 * recording the choices in the caller's CreateParameters property bag. Creation can be Now or
 * Later, and download can be Now, Later or Never. A Later choice combines a date picker with a
 * time picker and must lie in the future. Never is stored as a download delay a hundred years
 * ahead. On a client, a download that is not upload-only also asks for a save location. Cancelling
 * that prompt, or choosing an invalid time, keeps the dialog open. IsServer and the flags in
 * CreateParameters must be set before Loaded.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using Xceed.Wpf.Toolkit;

using ValriRen.NVR.DeviceDiscovery;
using System.IO;
using Microsoft.Win32;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities;
using System.Windows.Interop;

#endregion

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowCreateTime.xaml
    /// </summary>
    public partial class WindowCreateTime : Window
    {
        /// <summary>
        /// Supplies the key names used to read and write CreateParameters.
        /// </summary>
        private Constants _constants;

        #region Constructor
        public WindowCreateTime()
            : base()
        {
            this._constants = new Constants();
            
            this.InitializeComponent();

            this.CreateParameters = new BasicPropertyBag();
            // Defaults to server mode, which hides the download options and skips the save prompt.
            this.IsServer = true;

            this.Loaded += WindowCreateTime_Loaded;
        }

        #endregion

        #region Accessors

        public BasicPropertyBag CreateParameters { get; set; }
        public bool IsServer { get; set; }

        #endregion

        #region Window Callbacks
        void WindowCreateTime_Loaded(object sender, RoutedEventArgs e)
        {
            RadioCreateNow.IsChecked = true;
            RadioDownloadNow.IsChecked = true;
            if (this.IsServer)
            {
                // Download options do not apply on a server, so their panel is hidden and the
                // window shortened.
                GridDownloadOptions.Visibility = System.Windows.Visibility.Hidden;
                this.Height = 205;
            }

            // In download-only or upload-only mode, only the transfer timing is asked for: create
            // options and Never are hidden. In upload mode the same radio buttons are relabelled
            // and still drive DOWNLOAD_DELAY.
            if (this.CreateParameters.Get<bool>(_constants.BOOKMARKING.DOWNLOAD_ONLY,false) || this.CreateParameters.Get<bool>(_constants.BOOKMARKING.UPLOAD_ONLY,false))
            {
                GridCreateOptions.Visibility = System.Windows.Visibility.Hidden;
                labelThen.Visibility            = System.Windows.Visibility.Hidden;
                RadioDownloadNever.Visibility = System.Windows.Visibility.Hidden;

                this.Height = 235;

                if (this.CreateParameters.Get<bool>(_constants.BOOKMARKING.UPLOAD_ONLY, false))
                {
                    RadioDownloadNow.Content = "Upload Now";
                    RadioDownloadLater.Content = "Upload Later";
                }
                // DOWNLOAD_ONLY is removed once applied. UPLOAD_ONLY stays, because ButtonOk_Click
                // reads it to skip the save prompt.
                this.CreateParameters.Remove(_constants.BOOKMARKING.DOWNLOAD_ONLY);
            }

            // The pickers start at the current moment, so choosing Later without editing gives a
            // time that is not in the future.
            PickerCreateStartDate.DisplayDate = System.DateTime.Now;
            PickerCreateStartDate.Text = System.DateTime.Now.ToString();
            PickerCreateStartTime.Value = System.DateTime.Now;

            PickerDownloadStartDate.DisplayDate = System.DateTime.Now;
            PickerDownloadStartDate.Text = System.DateTime.Now.ToString();
            PickerDownloadStartTime.Value = System.DateTime.Now;

        }
        #endregion

        #region Button Callbacks
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {

            bool cancel_add = false;

            // Old delays are cleared first, so that choosing Now leaves no delay from an earlier
            // run in the bag.
            this.CreateParameters.Remove(this._constants.BOOKMARKING.CREATE_DELAY);
            this.CreateParameters.Remove(this._constants.BOOKMARKING.DOWNLOAD_DELAY);

            // create
            if (RadioCreateLater.IsChecked.Value)
            {

                if (!PickerCreateStartTime.Value.HasValue)
                {
                    PickerCreateStartTime.Value = System.DateTime.Now;
                }

                if (!PickerCreateStartDate.SelectedDate.HasValue)
                {
                    PickerCreateStartDate.SelectedDate = System.DateTime.Now;
                }

                // Takes the date from the date picker and only the hour and minute from the time
                // picker, passing 0 as the last argument. The picker's seconds are not used.
                DateTime create_time = DateAndTime.DateTimeTime(PickerCreateStartDate.SelectedDate.Value,
                                                                        PickerCreateStartTime.Value.Value.Hour,
                                                                        PickerCreateStartTime.Value.Value.Minute,
                                                                        0);
                                                  

                // The time must be strictly later than now. Otherwise the dialog stays open, and
                // the download check below still runs, so both messages may appear.
                if (create_time > System.DateTime.Now)
                {
                    this.CreateParameters.Set(this._constants.BOOKMARKING.CREATE_DELAY, create_time);
                }
                else
                {
                    cancel_add = true;
                    System.Windows.Forms.MessageBox.Show("Create delay time invalid.\r\nMust be greater than present time.", "Invalid Time");
                }
            }

            // download
            if (RadioDownloadLater.IsChecked.Value)
            {

                if (!PickerDownloadStartTime.Value.HasValue)
                {
                    PickerDownloadStartTime.Value = System.DateTime.Now;
                }

                if (!PickerDownloadStartDate.SelectedDate.HasValue)
                {
                    PickerDownloadStartDate.SelectedDate = System.DateTime.Now;
                }

                DateTime download_time = DateAndTime.DateTimeTime(PickerDownloadStartDate.SelectedDate.Value,
                                                                        PickerDownloadStartTime.Value.Value.Hour,
                                                                        PickerDownloadStartTime.Value.Value.Minute,
                                                                        0);
                                                  
                // Same check for the download time, with its own message.
                if (download_time > System.DateTime.Now)
                {
                    this.CreateParameters.Set(this._constants.BOOKMARKING.DOWNLOAD_DELAY, download_time);
                }
                else
                {
                    cancel_add = true;
                    System.Windows.Forms.MessageBox.Show("Download delay time invalid.\r\nMust be greater than present time.", "Invalid Time");
                }
            }


            if (RadioDownloadNever.IsChecked.Value)
            {
                // Never is stored as a download delay a hundred years ahead rather than as a
                // separate flag.
                this.CreateParameters.Set(_constants.BOOKMARKING.DOWNLOAD_DELAY, System.DateTime.Now.AddYears(100));    
            }


            // The save location is asked for only when the times are valid and a download will
            // happen.
            if (!cancel_add && 
                !RadioDownloadNever.IsChecked.Value)
            {
                // Only a client doing a real download needs a local file. Servers and upload-only
                // runs skip the prompt.
                if (!this.IsServer && !this.CreateParameters.Get<bool>(this._constants.BOOKMARKING.UPLOAD_ONLY, false))
                {
                    string client_local_filename = this.GetSaveAsFilename();
                    // A cancelled prompt or a blank name leaves DialogResult unset, so the dialog
                    // stays open.
                    cancel_add = (string.IsNullOrWhiteSpace(client_local_filename));
                }
            }
     
            if (!cancel_add)
            {
                this.DialogResult = true;
            }

        }

        /// <summary>
        /// Shows a save dialog prefilled with OUTPUT_FILENAME and picks the filter from its
        /// extension. For example, "clip.MP4" lowercases to ".mp4" and selects filter 1 (MPEG4),
        /// while "clip.avi" or a name with no extension selects filter 2 (All Files). Returns the
        /// cleaned file name, or empty if the user cancels.
        /// </summary>
        public string GetSaveAsFilename()
        {
            string temp_filename = string.Empty;
            SaveFileDialog sfd = new SaveFileDialog();

            sfd.CheckFileExists = false;
            sfd.CheckPathExists = false;
            sfd.FileName = this.CreateParameters.Get<string>(_constants.BOOKMARKING.OUTPUT_FILENAME, string.Empty);

            string ext = System.IO.Path.GetExtension(sfd.FileName);
            if (string.IsNullOrEmpty(ext))
            {
                ext = ".*";
            }

            ext = ext.ToLower();

            if (ext.Contains("mp4"))
            {
                sfd.DefaultExt = "*.mp4";
                sfd.FilterIndex = 1;
            }
            else
            {
                sfd.DefaultExt = "*.*";
                sfd.FilterIndex = 2;
            }

            sfd.Filter = "MPEG4 Video Files (.mp4)|*.mp4|All Files (.*)|*.*";
            sfd.OverwritePrompt = true;

            if (sfd.ShowDialog() == true)
            {
                // Only the file name is kept and cleaned; the directory is stored separately under
                // LOCAL_PATH. If cleaning leaves nothing, no keys are set and an empty name is
                // returned.
                temp_filename = System.IO.Path.GetFileName(sfd.FileName);
                temp_filename = ValriRen.Utilities.File.FileTools.RemoveInvalidFileNameChars(temp_filename);

                if (!string.IsNullOrWhiteSpace(temp_filename))
                {
                    this.CreateParameters.Set(this._constants.BOOKMARKING.OUTPUT_FILENAME, temp_filename);
                    this.CreateParameters.Set(this._constants.BOOKMARKING.LOCAL_PATH, System.IO.Path.GetDirectoryName(sfd.FileName));
                }
            }


            return temp_filename;
        }
        #endregion
    }
}
