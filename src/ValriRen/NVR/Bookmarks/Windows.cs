/*
 * Three modal dialogs for bookmarks: one collects when a bookmark is created and what happens to
 * its video afterwards, one edits a notes string, and one asks how to handle an existing file.
 * Each takes its inputs through public properties set before it is shown and applies them in its
 * Loaded handler. Each reports back through DialogResult plus properties the caller reads
 * afterwards. The creation dialog shares its settings with the caller in the CreateParameters bag,
 * keyed by names from Constants. Flags in the bag reshape the form on load, and OK writes delay
 * times, a copy folder or an output file location back into it.
 */
using Microsoft.Win32;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities;
using ValriRen.Utilities.File;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Shapes;
using Xceed.Wpf.Toolkit;

namespace ValriRen.NVR.Bookmarks
{
    /// <summary>
    /// Interaction logic for WindowCreateTime.xaml
    /// </summary>
    public partial class WindowCreateTime : Window
    {
        /// <summary>
        /// Read on load for the DOWNLOAD_ONLY and UPLOAD_ONLY flags and the seed output filename,
        /// and filled by OK with the delays and destination. A caller can replace it before showing
        /// the window.
        /// </summary>
        public BasicPropertyBag CreateParameters { get; set; }

        /// <summary>
        /// Supplies the key names used for every CreateParameters entry.
        /// </summary>
        private Constants _constants;

        private bool _ShowDownloadOptions { get; set; }
        /// <summary>
        /// Download mode and copy mode exclude each other: turning one on turns the other off.
        /// Turning one off leaves the other unchanged, so both may be off.
        /// </summary>
        public bool ShowDownloadOptions
        {
            get
            {
                return _ShowDownloadOptions;
            }
            set
            {
                _ShowDownloadOptions = value;

                if(_ShowDownloadOptions)
                {
                    _ShowCopyOptions = false;
                }
            }
        }

        private bool _ShowCopyOptions { get; set; } 
        public bool ShowCopyOptions
        {
            get
            {
                return _ShowCopyOptions;
            }
            set
            {
                _ShowCopyOptions = value;

                if (_ShowCopyOptions)
                {
                    _ShowDownloadOptions = false;
                }
            }
        }

        public WindowCreateTime()
        {
            // Constructor

            _constants = new Constants();

            _ShowDownloadOptions = false;
            // Copy mode is the default until the caller changes the flags before the window loads.
            _ShowCopyOptions = true;

            InitializeComponent();

            CreateParameters = new BasicPropertyBag();

            ShowDownloadOptions = false;
            ShowCopyOptions = true;

            Loaded += WindowCreateTime_Loaded;
        }

        private void WindowCreateTime_Loaded(object sender, RoutedEventArgs e)
        {
            // Event handler: Window Load Event
            //   Initialize date picker controls

            RadioCreateNow.IsChecked = true;
            RadioDownloadNow.IsChecked = true;

            // In copy mode the 'later' choice and its pickers are hidden, and the remaining two
            // radios are relabelled for saving for later or copying to a removable drive.
            if (ShowCopyOptions)
            {
                RadioDownloadLater.Visibility = Visibility.Hidden;
                PickerDownloadStartDate.Visibility = Visibility.Hidden;
                PickerDownloadStartTime.Visibility = Visibility.Hidden;
                RadioDownloadNow.Content = "Save For Later";
                RadioDownloadNever.Content = "Copy To Removable Drive";
            }
            else if(ShowDownloadOptions == false && ShowCopyOptions == false)
            {
                // With neither mode on, the whole download section is hidden and the window
                // shrinks to fit.
                GridDownloadOptions.Visibility = Visibility.Hidden;
                this.Height = 205;
            }

            // Either flag hides the creation choices, so only the download or upload timing is
            // asked for; UPLOAD_ONLY also relabels the radios.
            if (CreateParameters.Get(_constants.BOOKMARKING.DOWNLOAD_ONLY, false) || CreateParameters.Get(_constants.BOOKMARKING.UPLOAD_ONLY, false))
            {
                GridCreateOptions.Visibility = Visibility.Hidden;
                labelThen.Visibility = Visibility.Hidden;
				RadioDownloadNever.Visibility = Visibility.Hidden;
                this.Height = 235;

                if(CreateParameters.Get(_constants.BOOKMARKING.UPLOAD_ONLY, false))
                {
                    RadioDownloadNow.Content = "Upload Now";
                    RadioDownloadLater.Content = "Upload Later";
                }

                // DOWNLOAD_ONLY is consumed here, so it is no longer in the bag the caller reads
                // back. UPLOAD_ONLY stays because OK checks it again.
                CreateParameters.Remove(_constants.BOOKMARKING.DOWNLOAD_ONLY);
            }


            // Both date and time pickers start at the current moment.
            PickerCreateStartDate.DisplayDate = DateTime.Now;
            PickerCreateStartDate.Text = DateTime.Now.ToString();
            PickerCreateStartTime.Value = DateTime.Now;

            PickerDownloadStartDate.DisplayDate = DateTime.Now;
            PickerDownloadStartDate.Text = DateTime.Now.ToString();
            PickerDownloadStartTime.Value = DateTime.Now;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Event handler: Click Event
            //   Cancel button

            this.DialogResult = false;
        }

        /// <summary>
        /// A failed check sets abort and shows a message but does not stop the later steps, so more
        /// than one error can appear. The dialog closes with true only when nothing aborted.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Event handler: Click Event
            //   Ok button

            bool abort = false;

            // ----> Get Bookmark Dates

            // Bookmark Creation Date

            CreateParameters.Remove(_constants.BOOKMARKING.CREATE_DELAY);

            // CREATE_DELAY was removed just above, so choosing 'now' returns a bag without it
            // rather than a leftover time.
            if (RadioCreateLater.IsChecked.Value)
            {
                // Empty pickers fall back to the current date and time.
                if(PickerCreateStartTime.Value.HasValue == false)
                    PickerCreateStartTime.Value = DateTime.Now;

                if (PickerCreateStartDate.SelectedDate.HasValue == false)
                    PickerCreateStartDate.SelectedDate = DateTime.Now;

                // Only the hour and minute come from the time picker; the day comes from the date
                // picker.
                DateTime Create_DateTime = DateAndTime.DateTimeTime(
                    PickerCreateStartDate.SelectedDate.Value,
                    PickerCreateStartTime.Value.Value.Hour,
                    PickerCreateStartTime.Value.Value.Minute,
                    0);

                // Only a time later than now is stored as CREATE_DELAY; an equal or earlier time
                // aborts with a message.
                if (Create_DateTime > DateTime.Now)
                {
                    CreateParameters.Set(_constants.BOOKMARKING.CREATE_DELAY, Create_DateTime);
                }
                else
                {
                    abort = true;
                    System.Windows.Forms.MessageBox.Show("Create delay time invalid.\r\nMust be greater than present time.", "Invalid Time");
                }
            }

            //Bookmark Download Date
            CreateParameters.Set(_constants.BOOKMARKING.DOWNLOAD_DELAY, DateTime.Now);

            // DOWNLOAD_DELAY was set to now just above, so 'now' means immediately. The later
            // choice overwrites it only when the chosen time is in the future.
            if (RadioDownloadLater.IsChecked.Value)
            {
                if (PickerDownloadStartTime.Value.HasValue == false)
                    PickerDownloadStartTime.Value = DateTime.Now;

                if (PickerDownloadStartDate.SelectedDate.HasValue == false)
                    PickerDownloadStartDate.SelectedDate = DateTime.Now;

                DateTime Download_DateTime = DateAndTime.DateTimeTime(
                    PickerDownloadStartDate.SelectedDate.Value,
                    PickerDownloadStartTime.Value.Value.Hour,
                    PickerDownloadStartTime.Value.Value.Minute,
                    0);

                if (Download_DateTime > DateTime.Now)
                {
                    CreateParameters.Set(_constants.BOOKMARKING.DOWNLOAD_DELAY, Download_DateTime);
                }

                else
                {
                    abort = true;
                    System.Windows.Forms.MessageBox.Show("Download delay time invalid.\r\nMust be greater than present time.", "Invalid Time");
                }
            }

            // Outside copy mode, 'never' is stored as a download time a hundred years ahead rather
            // than as a missing value.
            if(RadioDownloadNever.IsChecked.Value == true && ShowCopyOptions == false)
            {
                CreateParameters.Set(_constants.BOOKMARKING.DOWNLOAD_DELAY, DateTime.Now.AddYears(100));
            }

            // In copy mode the same radio means copy to a removable drive, so a folder is asked
            // for. Cancelling the folder picker leaves COPY_TO_PATH unset and does not abort.
            if (RadioDownloadNever.IsChecked.Value == true && ShowCopyOptions == true)
            {
                System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                dlg.ShowNewFolderButton = true;

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    CreateParameters.Set(_constants.BOOKMARKING.COPY_TO_PATH, dlg.SelectedPath);
                }

            }

            // ----> Get Output Filename

            if (abort == false && RadioDownloadNever.IsChecked.Value == false)
            {
                // Get Filename From Save As Dialog

                if (ShowDownloadOptions && !CreateParameters.Get(_constants.BOOKMARKING.UPLOAD_ONLY, false))
                {
                    // Only download mode without UPLOAD_ONLY asks for a file name; an empty or
                    // blank result, such as from a cancelled Save As, aborts.
                    string filename = GetSaveAsFilename();
                    abort = string.IsNullOrWhiteSpace(filename);
                }
            }

            // ----> Return Dialog Result

            if (abort == false)
            {
                // Create Bookmark

                this.DialogResult = true;
            }

        }

        /// <summary>
        /// Shows a Save As dialog seeded from OUTPUT_FILENAME and returns only the chosen file
        /// name, or an empty string if the user cancels. When the name is usable it also stores
        /// OUTPUT_FILENAME and LOCAL_PATH in CreateParameters.
        /// </summary>
        public string GetSaveAsFilename()
        {
            // Show Save As Dialog

            string output = string.Empty;

            Microsoft.Win32.SaveFileDialog dlg = new SaveFileDialog();
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = false;
            dlg.FileName = CreateParameters.Get(_constants.BOOKMARKING.OUTPUT_FILENAME, string.Empty);

            // The seed's extension picks the initial filter. 'clip.MP4' gives '.mp4' and filter 1
            // (MPEG4), while a name with no extension becomes '.*' and gets filter 2 (All Files).
            string ext = System.IO.Path.GetExtension(dlg.FileName);
            if (string.IsNullOrEmpty(ext))
            {
                ext = ".*";
            }
            ext = ext.ToLower();

            // Default file extension
            if (ext.Contains("mp4"))
            {
                dlg.DefaultExt = "*.mp4";
                dlg.FilterIndex = 1;
            }
            else {
                dlg.DefaultExt = "*.*";
                dlg.FilterIndex = 2;
            }

            // Filter files by extension
            dlg.Filter = "MPEG4 Video Files (.mp4)|*.mp4|All Files (.*)|*.*";

            // Enable input validation
            dlg.OverwritePrompt = true;
            
            // Show save file dialog box
            if (dlg.ShowDialog() == true)
            {
                // The chosen path is split: the name, with invalid characters removed, goes to
                // OUTPUT_FILENAME and the folder goes to LOCAL_PATH.
                output = System.IO.Path.GetFileName(dlg.FileName);

				output = FileTools.RemoveInvalidFileNameChars(output);

				// If cleaning leaves nothing usable, nothing is stored, and the blank result makes
				// ButtonOk_Click abort.
				if (!string.IsNullOrWhiteSpace(output))
                {
                    // Remember Save For Later Parameters

                    CreateParameters.Set(_constants.BOOKMARKING.OUTPUT_FILENAME, output);
                    CreateParameters.Set(_constants.BOOKMARKING.LOCAL_PATH, System.IO.Path.GetDirectoryName(dlg.FileName));
                }
            }

            // Create Bookmark With Requested Filename
            return output;
        }
    }
}

// ---------------------------------------------------------------------
// ---------------------------------------------------------------------
// ---------------------------------------------------------------------

namespace ValriRen.NVR.Bookmarks
{
    /// <summary>
    /// Interaction logic for WindowEditNotes.xaml
    /// </summary>
    public partial class WindowEditNotes : Window
    {
        /// <summary>
        /// Set before showing to prefill the text box. It changes only when OK is pressed, so
        /// Cancel leaves the caller's text as it was.
        /// </summary>
        public string Notes { get; set; }

        public WindowEditNotes()
        {
            InitializeComponent();

            Loaded += WindowEditNotes_Loaded;
        }

        private void WindowEditNotes_Loaded(object sender, RoutedEventArgs e)
        {
            TextBoxNotes.Text = this.Notes;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Notes = TextBoxNotes.Text;
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}

// ---------------------------------------------------------------------
// ---------------------------------------------------------------------
// ---------------------------------------------------------------------

namespace ValriRen.NVR.Bookmarks
{
    /// <summary>
    /// Interaction logic for WindowFileExists.xaml
    /// </summary>
    public partial class WindowFileExists : Window
    {
        /// <summary>
        /// The three Show flags are read once on load, so they must be set before the window is
        /// shown; a button whose flag is false is collapsed.
        /// </summary>
        public bool ShowOverwriteButton { get; set; }
        public bool ShowCreateNewButton { get; set; }
        public bool ShowDownloadExistingButton { get; set; }

        public FileExistsOption SelectedOption { get; set; }

        public WindowFileExists()
        {
            InitializeComponent();
            // Cancel is the default, so closing the window without pressing a button also reports
            // Cancel.
            SelectedOption = FileExistsOption.Cancel;

            Loaded += WindowFileExists_Loaded;
        }

        private void WindowFileExists_Loaded(object sender, RoutedEventArgs e)
        {
            // Set Button Visibility

            ButtonOverwrite.Visibility = ShowOverwriteButton ? Visibility.Visible : Visibility.Collapsed;
            ButtonDownload.Visibility = ShowDownloadExistingButton ? Visibility.Visible : Visibility.Collapsed;
            ButtonCreateNew.Visibility = ShowCreateNewButton ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ButtonOverwrite_Click(object sender, RoutedEventArgs e)
        {
            SelectedOption = FileExistsOption.Overwrite;
            DialogResult = true;
        }

        private void ButtonCreateNew_Click(object sender, RoutedEventArgs e)
        {
            SelectedOption = FileExistsOption.CreateNew;
            DialogResult = true;
        }

        private void ButtonDownload_Click(object sender, RoutedEventArgs e)
        {
            SelectedOption = FileExistsOption.DownloadExisting;
            DialogResult = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            SelectedOption = FileExistsOption.Cancel;
            DialogResult = false;
        }
    }
}
