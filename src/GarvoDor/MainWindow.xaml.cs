/*
 * Hosts a video player window that lets a user open a single MP4 or data file, or a folder (plain
 * or database backup), and play it through the SearchUI control. On load it sets the window icon
 * and wires SearchUI's events. It then opens a file or folder named by the Filename or Folder
 * properties, or by the "file" command-line argument. Drag and drop and the Open button reuse the
 * same load paths. Each successful load installs a player helper in SearchUI.Player, refills the
 * shared _bookmarks collection from it and starts the search view at the first recorded day. The
 * bookmark, clip, details and slider handlers cast SearchUI.Player to IFileOrFolderPlayerActions
 * and hand their work to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using static GarvoDor.LocalSearchFilePlayer;

using ValriRen.NVR.UI;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;

using ValriRen.Utilities;

using vd = ValriRen.NVR.VideoDatabase;
using WinForms = System.Windows.Forms;

namespace GarvoDor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Properties (2) 

        public string Filename { get; set; }

        public string Folder { get; set; }

        #endregion Properties 

        #region Fields

        /// <summary>
        /// Bookmarks of the currently loaded file or folder; the same instance is handed to the
        /// bookmarks window, so edits made there are visible here and are saved back through the
        /// player.
        /// </summary>
        private ObservableCollection<InFileBookmark> _bookmarks;
        /// <summary>
        /// Folder of the last file chosen in the Open file dialog; empty means the dialog starts in
        /// General.GetServerMyDocumentsFolder().
        /// </summary>
        private string _last_filesfolder;
        /// <summary>
        /// Last folder chosen in the folder browser, with the same empty fallback.
        /// </summary>
        private string _last_folderfolder;
        /// <summary>
        /// One-based WinForms filter index remembered between Open dialogs: 1 selects MP4 files, 2
        /// selects Data files.
        /// </summary>
        private int _last_filter;

        #endregion Fields

        #region Constructors (1) 

        /// <summary>
        /// The constructor.
        /// </summary>
        public MainWindow()
        {
            _bookmarks = new ObservableCollection<InFileBookmark>();
            _last_filesfolder = string.Empty;
            _last_folderfolder = string.Empty;
            _last_filter = 1;

            InitializeComponent();
            Title = "ValriRen Player v10.0";
            AllowDrop = true; // drag & drop
            Drop += MainWindow_Drop;
            Loaded += MainWindow_Loaded;
            Closed += MainWindow_Closed;
        }

        #endregion Constructors 

        #region Methods (18) 

        // Private Methods (18) 

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Stops playback on close if a player has been created.
            if (SearchUI.Player != null)
            {
                SearchUI.Player.Play(FramePlayer.PlayDirection.Stop);
            }
        }

        /// <summary>
        /// Handles drag & drop in player window.
        /// </summary>
        private void MainWindow_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Only the first dropped path is used; a folder goes through the folder loader,
                // and anything else is treated as a file.
                var data = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (data.Length > 0)
                {
                    if (data[0].IsFolder())
                    {
                        Folder = data[0];
                        _LoadFolder(Folder);
                    }
                    else
                    {
                        Filename = data[0];
                        _LoadFile(Filename);
                    }
                }
            }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            System.Reflection.Assembly thisExe;
            // The icon comes from the first embedded resource whose name ends in "sg.ico"; if none
            // matches, the default icon stays.
            thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            foreach (string resourceName in thisExe.GetManifestResourceNames())
            {
                if (resourceName.EndsWith("sg.ico"))
                {
                    System.IO.Stream file = thisExe.GetManifestResourceStream(resourceName);
                    Icon = BitmapFrame.Create(file);
                    break;
                }
            }

            // SearchUI must be set up and its events wired before any file or folder is loaded.
            _ShowSearch();
            // A Filename set before the window loads wins; only otherwise is the "file"
            // command-line argument read.
            if (string.IsNullOrEmpty(Filename))
            {
                const string argument_name = "file";
                Commandline args = new Commandline();
                if (args.Arguments.ContainsKey(argument_name))
                {
                    Filename = args.GetArgument(argument_name, string.Empty);
                }
            }

            // A file takes precedence over a folder when both are set.
            if (string.IsNullOrEmpty(Filename) == false)
            {
                _LoadFile(Filename);
            }
            else if (string.IsNullOrEmpty(Folder) == false)
            {
                _LoadFolder(Folder);
            }
        }

        private void _ShowSearch()
        {
            // Starts with an empty file player and the current date, so the interface is usable
            // before anything is opened.
            SearchUI.Player = new FilePlayerUIHelper();
            SearchUI.Initialize();
            SearchUI.LocalSearchInterface = true;
            SearchUI.Player.CurrentUser = null;
            SearchUI.InitSearch(DateTime.Now);
            SearchUI.SetSearchInterfaceVisible = true;
            SearchUI.ShowOpenFileButton = true;
            SearchUI.ShowInfileBookmarksPanel = true;
            SearchUI.ShowSelectCameraButton = false;
            SearchUI.ShowSetupButton = false;
            SearchUI.SliderEnabled = true;
            SearchUI.ShowInfoButton = true;
            SearchUI.ShowCreateClipButton = false;
            // Handlers are attached once, here on Loaded; later loads only swap SearchUI.Player,
            // so each handler acts on whichever player is current.
            SearchUI.OpenFile += SearchUI_OpenFile;
            SearchUI.BookmarkClicked += SearchUI_BookmarkClicked;
            SearchUI.ViewInFileBookmarks += SearchUI_ViewInFileBookmarks;
            SearchUI.SecondsSliderValueChanged += SearchUI_SecondsSliderValueChanged;
            SearchUI.InformationButtonClicked += SearchUI_InformationButtonClicked;
            SearchUI.CreateClipButtonClicked += SearchUI_CreateClipButtonClicked;
        }

        private void SearchUI_CreateClipButtonClicked(object sender, ValriRen.NVR.UI.ClientServerCommon.SearchInterface2.ImageInformationEventArgs e)
        {
            // The clip starts at the time and camera reported by the event and carries that
            // frame's snapshot.
            var bookmark = new VideoBookmark();
            bookmark.StartDate = e.Time.Value;
            bookmark.CameraID = e.CameraID;
            bookmark.Snapshot = e.Snapshot;

            var popup = new WindowCreateClip();
            popup.Bookmark = bookmark;
            popup.Owner = this;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Tells the clip window whether the current source is a single-file player.
            popup.FilePlayer = (SearchUI.Player is FilePlayerUIHelper);
            if (popup.ShowDialog().Value)
            {
                var openFileDialog = new Microsoft.Win32.SaveFileDialog();
                // Only the Open file dialog updates _last_filesfolder; the folder picked in this
                // save dialog is not remembered.
                openFileDialog.InitialDirectory = string.IsNullOrEmpty(_last_filesfolder) ? General.GetServerMyDocumentsFolder() : _last_filesfolder;
                openFileDialog.Filter = "MP4 files (*.mp4)|*.mp4";
                openFileDialog.FileName = bookmark.GetDefaulVideoFileName();
                openFileDialog.CheckPathExists = true;
                if (openFileDialog.ShowDialog().Value)
                {
                    // ExtractClip receives the bookmark carrying the start time, camera and output
                    // path.
                    bookmark.OutputFilename = openFileDialog.FileName;
                    (SearchUI.Player as IFileOrFolderPlayerActions).ExtractClip(this, bookmark);
                }
            }
        }

        private void SearchUI_InformationButtonClicked(object sender, ValriRen.NVR.UI.ClientServerCommon.SearchInterface2.ImageInformationEventArgs e)
        {
            var details = (SearchUI.Player as IFileOrFolderPlayerActions).GetExtendedData();
            // "Selected Time" is added only when the event has a time and the player returned some
            // details; the time is written with millisecond precision.
            if (e.Time.HasValue && details.Count > 0)
            {
                details["Selected Time"] = e.Time.Value.ToString("yyyy MMM dd, HH:mm:ss.fff");
            }
            // The "notespopup" flag is passed on every time so the details window can show and
            // edit it; it is the same flag _DoNotesPopup reads.
            details["notespopup"] = (SearchUI.Player as IFileOrFolderPlayerActions).GetExtendedData("notespopup");

            var detailsDlg = new SystemDetailsView();
            detailsDlg.AddDetails(details);
            detailsDlg.Owner = this;
            detailsDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            detailsDlg.ShowDialog();
            // Only keys the dialog reports as changed are written back, with one SetExtendedData
            // call per key.
            if (detailsDlg.ModifiedData.Count > 0)
            {
                foreach (string modified_key in detailsDlg.ModifiedData.Keys)
                {
                    (SearchUI.Player as IFileOrFolderPlayerActions).SetExtendedData(modified_key, detailsDlg.ModifiedData[modified_key]);
                }
            }
        }

        private void SearchUI_SecondsSliderValueChanged(object sender, ValriRen.NVR.UI.ClientServerCommon.SearchInterface2.SecondsSliderValueChangedEventArgs e)
        {
            // A minute image is requested only when GotLastMinuteImage reports true; otherwise the
            // slider move is ignored.
            if ((SearchUI.Player as IFileOrFolderPlayerActions).GotLastMinuteImage())
            {
                // The slider's Tag must hold the camera ID as a boxed int; Convert.ToInt32 rounds
                // the slider value to the nearest whole second.
                int hd_camera_id = (int)((Slider)sender).Tag;
                (SearchUI.Player as IFileOrFolderPlayerActions).GetMinuteImage(hd_camera_id, e.Time, Convert.ToInt32(e.SecondsSliderValue));
            }
        }

        private void SearchUI_ViewInFileBookmarks(object sender, EventArgs e)
        {
            // Reuses an already open bookmarks window instead of opening a second one.
            WindowViewInFileBookmarks w = IsWindowOpen<WindowViewInFileBookmarks>();
            if (w == null)
            {
                w = new WindowViewInFileBookmarks();
            }

            w.Owner = this;
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            w.Bookmarks = _bookmarks;
            w.Show();
            // Detaching before attaching keeps each handler subscribed once when an open window is
            // reused; otherwise every click would add another call.
            w.GotoBookmark -= b_GotoBookmark;
            w.BookmarkModified -= b_BookmarkModified;
            w.GotoBookmark += b_GotoBookmark;
            w.BookmarkModified += b_BookmarkModified;
        }

        /// <summary>
        /// Returns the first open window of type T, or the first whose Name equals name when one is
        /// given; null when none matches.
        /// </summary>
        private T IsWindowOpen<T>(string name = null) where T : Window
        {
            var windows = Application.Current.Windows.OfType<T>();

            return string.IsNullOrEmpty(name) ? windows.FirstOrDefault()
                                              : windows.FirstOrDefault(w => w.Name.Equals(name));
        }

        /// <summary>
        /// Saves the whole list, not just the changed entry.
        /// </summary>
        private void b_BookmarkModified(object sender, EventArgs e)
        {
            (SearchUI.Player as IFileOrFolderPlayerActions).SaveBookmarks(_bookmarks.ToList());
        }

        private void b_GotoBookmark(object sender, EventArgs e)
        {
            // The sender must be the bookmarks window; its selected bookmark gives the camera and
            // frame time to jump to.
            InFileBookmark selectedBookmark = (sender as WindowViewInFileBookmarks).SelectedBookmark;
            SearchUI.SelectTime(selectedBookmark.CameraID, selectedBookmark.FrameInformation.Time);
        }

        private void SearchUI_BookmarkClicked(object sender, ValriRen.NVR.VideoDatabase.BookmarkEventArgs e)
        {
            // A null result adds nothing; otherwise the full list is saved again with the new
            // entry.
            InFileBookmark new_bookmark = (SearchUI.Player as IFileOrFolderPlayerActions).GetBookmarkFromCurrentPotition();
            if (new_bookmark != null)
            {
                _bookmarks.Add(new_bookmark);
                (SearchUI.Player as IFileOrFolderPlayerActions).SaveBookmarks(_bookmarks.ToList());
            }
        }

        private void SearchUI_OpenFile(object sender, EventArgs e)
        {
            // The menu keys "file" and "folder" are compared against menu.Selection below.
            SelectionMenu menu = new SelectionMenu(
                new List<SelectionMenu.ConfigurationMenuiItem>() { new SelectionMenu.ConfigurationMenuiItem("file", "Open ValriRen MP4 File"),
                                                                   new SelectionMenu.ConfigurationMenuiItem("folder", "Open ValriRen Database Backup") },
                false,
                "Menu");
            menu.Owner = this;
            menu.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            menu.Height = 300;
            menu.Width = 400;
            menu.Title = "ValriRen Player - Open Video";

            if (menu.ShowDialog().Value)
            {
                string selection = (string)menu.Selection;
                if (selection == "file")
                {
                    var openFileDialog = new WinForms.OpenFileDialog();
                    // Opens where the last file was chosen, or in the My Documents folder from
                    // General on first use.
                    openFileDialog.InitialDirectory = string.IsNullOrEmpty(_last_filesfolder) ? General.GetServerMyDocumentsFolder() : _last_filesfolder;
                    openFileDialog.Filter = "MP4 files (*.mp4)|*.mp4|Data files (*.data)|*.data";
                    openFileDialog.FilterIndex = _last_filter;
                    if (openFileDialog.ShowDialog() == WinForms.DialogResult.OK)
                    {
                        // Folder and filter index are remembered only when a file is actually
                        // picked.
                        _last_filesfolder = System.IO.Path.GetDirectoryName(openFileDialog.FileName);
                        _last_filter = openFileDialog.FilterIndex;
                        _LoadFile(openFileDialog.FileName);
                        SearchUI.ShowCreateClipButton = true;
                    }
                }
                else if (selection == "folder")
                {
                    var openFolderDialog = new WinForms.FolderBrowserDialog();
                    openFolderDialog.SelectedPath = string.IsNullOrEmpty(_last_folderfolder) ? General.GetServerMyDocumentsFolder() : _last_folderfolder;
                    // Any result other than Cancel loads the selected path.
                    if (openFolderDialog.ShowDialog() != WinForms.DialogResult.Cancel)
                    {
                        SearchUI.ShowCreateClipButton = true;
                        _last_folderfolder = openFolderDialog.SelectedPath;
                        _LoadFolder(openFolderDialog.SelectedPath);
                    }
                }
            }
        }

        private void _LoadFile(string filename)
        {
            // A fresh file helper replaces the current player before loading, so after a failed
            // load this helper stays in place with the interface cleared.
            SearchUI.Player = new FilePlayerUIHelper();
            SearchUI.ShowOpenFileButton = true;
            SearchUI.ShowInfileBookmarksPanel = true;
            SearchUI.ShowSelectCameraButton = false;
            SearchUI.ShowSetupButton = false;
            SearchUI.SliderEnabled = true;
            SearchUI.ShowInfoButton = true;
            // Hidden until the load succeeds.
            SearchUI.ShowCreateClipButton = false;

            if ((SearchUI.Player as FilePlayerUIHelper).LoadFile(this, filename))
            {
                // Bookmarks from the previous source are dropped and replaced by the file's own.
                _bookmarks.Clear();
                foreach (InFileBookmark b in (SearchUI.Player as FilePlayerUIHelper).GetBookmarks())
                {
                    _bookmarks.Add(b);
                }
                // Search starts at the file's first day on the first camera ID the player lists.
                SearchUI.InitSearch((SearchUI.Player as FilePlayerUIHelper).GetFirstDay(), (SearchUI.Player as FilePlayerUIHelper).GetAllCameraIDs(string.Empty)[0]);
                // Shown for a loaded file however it was opened: Open button, drop or command line.
                SearchUI.ShowCreateClipButton = true;
                _DoNotesPopup();
            }
            else
            {
                _ClearInterface();
            }
        }

        private void _DoNotesPopup()
        {
            // Notes are shown only when the "notespopup" value is exactly "true", compared
            // case-sensitively.
            string popup = (SearchUI.Player as IFileOrFolderPlayerActions).GetExtendedData("notespopup");
            if (!string.IsNullOrEmpty(popup) && popup == "true")
            {
                var data = (SearchUI.Player as IFileOrFolderPlayerActions).GetExtendedData();
                // "notes" is checked before "Notes"; the first non-blank one is shown in a modal
                // alert and the method returns, so at most one alert appears.
                foreach (string key in new string[] { "notes", "Notes" })
                {
                    if (data.ContainsKey(key) && !string.IsNullOrWhiteSpace(data[key]))
                    {
                        var alertMessage = new WindowAlert();
                        alertMessage.Notes = data[key];
                        alertMessage.Owner = this;
                        alertMessage.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        alertMessage.ShowDialog();
                        return;
                    }
                }
            }
        }

        private void _LoadFolder(string folder)
        {
            // A folder with a DAYTABLES subfolder is read as a database backup; any other folder
            // goes to the generic folder player.
            if (System.IO.Directory.Exists(System.IO.Path.Combine(folder, "DAYTABLES")))
            {
                _LoadFolder(folder, new DatabaseFolderPlayerUIHelper());
            }
            else
            {
                _LoadFolder(folder, new FolderPlayerUIHelper());
            }
        }

        private void _LoadFolder(string folder, vd.IPlayerUIHelper player_uihelper)
        {
            // Unlike _LoadFile, the helper becomes SearchUI.Player only after the folder loads; on
            // failure the previous player stays and the interface is cleared.
            if ((player_uihelper as IFolderPlayerUIHelperActions).LoadFolder(this, folder))
            {
                SearchUI.Player = player_uihelper;
                SearchUI.SetSearchInterfaceVisible = true;
                SearchUI.ShowOpenFileButton = true;
                SearchUI.ShowInfileBookmarksPanel = true;
                SearchUI.ShowSelectCameraButton = false;
                SearchUI.ShowSetupButton = false;
                // The seconds slider is disabled for folders, while file loads enable it.
                SearchUI.SliderEnabled = false;
                SearchUI.ShowInfoButton = true;
                SearchUI.ShowCreateClipButton = true;

                _bookmarks.Clear();
                foreach (InFileBookmark b in (player_uihelper as IFolderPlayerUIHelperActions).GetBookmarks())
                {
                    _bookmarks.Add(b);
                }
                var firstday = (player_uihelper as IFolderPlayerUIHelperActions).GetFirstDay();
                // GetFirstDay pairs the first day with its camera IDs; with no cameras listed,
                // camera 0 is used.
                SearchUI.InitSearch(firstday.Key, firstday.Value.Count > 0 ? firstday.Value[0] : 0);
                _DoNotesPopup();
            }
            else
            {
                _ClearInterface();
            }
        }

        private void _ClearInterface()
        {
            SearchUI.ClearInterface();
        }

        #endregion Methods 
    }
}
