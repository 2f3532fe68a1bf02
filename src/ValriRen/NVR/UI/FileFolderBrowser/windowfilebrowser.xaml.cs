/*
 * Provides a modal file and folder picker for WPF. A design-time collection fills the designer
 * with five sample entries, and WindowFileBrowser lists entries from an IFileBrowserUIHelper in a
 * data grid. Callers set FileBrowserUIHelper and the display and button options before the window
 * loads, because the Loaded handler reads them once to set up the buttons and fill the list. Every
 * listing goes through the helper's GetItems into the single _items collection the grid is bound
 * to, including each refresh after a create, rename, delete or folder double-click. The OK path
 * records SelectedItem and, when SaveAs is non-empty, an updated SaveAs, then closes with a true
 * DialogResult.
 */
namespace ValriRen.NVR.UI.FileFolderBrowser
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    // Collection of file browser data items that auto generates some dummy data
    // for the designer.
    public class FileBrowserDataItemDesignTimeData : ObservableCollection<FileBrowserDataItem>
    {
        /// <summary>
        /// Builds five sample items so the designer has rows to show: for i from 0 to 4 the path
        /// ends in file0001.doc up to file0005.doc, and each item has the same folder icon name.
        /// </summary>
        public FileBrowserDataItemDesignTimeData()
        {
            for(int i=0; i<5; ++i)
            {
                FileBrowserDataItem _dataItem   = new FileBrowserDataItem();
                _dataItem.ItemIcon              = "folder_image.jpg";
                _dataItem.Path                  = "c:\\windows\\file000"+(i+1)+".doc";
                this.Add(_dataItem);
            }
        }

        // Get a stream from our assembly resources.
        bool _GetImageFromResource(string match, out Stream stream)
        {
            // Starts as null, so a false return always comes with a null stream.
            stream = null;

            // Get all of the names of the embedded resources
            Assembly _thisExe           = System.Reflection.Assembly.GetExecutingAssembly();
            string[] _arrayOfResources  = _thisExe.GetManifestResourceNames();

            // Takes the first manifest resource whose full name ends with match, so a short name
            // such as "folder_image.jpg" can find a resource stored under a namespace-qualified
            // name; later matches are ignored.
            foreach (string resource in _arrayOfResources)
            {
                if (resource.EndsWith(match))
                {
                    stream = _thisExe.GetManifestResourceStream(resource);
                    break;
                }
            }
            // True only when a matching resource was found and opened; the caller receives the
            // open stream.
            return stream != null;
        }
    }

    /// <summary>
    /// Interaction logic for WindowFileBrowser.xaml
    /// </summary>
    public partial class WindowFileBrowser : Window
	{

        /// <summary>
        /// Supplies the listing, create, rename and delete operations; it must be assigned before
        /// the window loads, because the Loaded handler calls GetItems on it without a null check.
        /// </summary>
        public IFileBrowserUIHelper FileBrowserUIHelper {get; set;}
        
        // Display type - see FileBrowserDisplayItemType enum for possible values. Default is All.
        public FileBrowserDisplayItemType DisplayMode { get; set; }
        // Whether of not to show the create folder button.
        public bool ShowCreateFolderButton { get; set; }
        // whether or not to show the rename button.
        public bool ShowRenameButton { get; set;} 
        // whether or not to show the delete button.
        public bool ShowDeleteButton { get; set; }
        // the text that will appear on the action button that selects a file or folder.
        public string SelectButtonText { get; set; }
        // custom text for the action button, overrides the select button text.
        public string UserButtonText { get; set; }
        // the path the view shows when the window is loaded.
        public string InitialPath { get; set; }
        // The initial text show and selected in the save as box.
        public string SaveAs { get; set; }
        // get the file browser selected item.
        public FileBrowserDataItem SelectedItem { get; set; }

        // The items to be displayed in the listbox.
        ObservableCollection<FileBrowserDataItem> _items;

        /// <summary>
        /// Creates _items before InitializeComponent and sets the defaults: all item types, all
        /// three edit buttons visible and empty texts; callers override these after construction
        /// and before showing the window.
        /// </summary>
        public WindowFileBrowser()
		{
            this._items = new ObservableCollection<FileBrowserDataItem>();
			this.InitializeComponent();

            this.DisplayMode            = FileBrowserDisplayItemType.All;
            this.ShowCreateFolderButton = true;
            this.ShowRenameButton       = true;
            this.ShowDeleteButton       = true;
            this.UserButtonText         = string.Empty;
            this.SaveAs                 = string.Empty;
            this.InitialPath            = string.Empty;
            Loaded                      += new RoutedEventHandler(WindowFileBrowser_Loaded);
        }

        // Window loaded event handler, do window Init.
        void WindowFileBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            // The visibility flags are read only here, so changing them after the window has
            // loaded has no effect.
            this.buttonCreateFolder.Visibility  = ShowCreateFolderButton?Visibility.Visible:Visibility.Collapsed;
            this.buttonRename.Visibility        = ShowRenameButton?Visibility.Visible:Visibility.Collapsed;
            this.buttonDelete.Visibility        = ShowDeleteButton?Visibility.Visible:Visibility.Collapsed;
            // The caption falls back to "Ok" when SelectButtonText is null or empty, and a
            // non-empty UserButtonText replaces either; e.g. SelectButtonText "Open" with
            // UserButtonText "Import" shows "Import".
            this.buttonOK.Content               = !string.IsNullOrEmpty(SelectButtonText)?SelectButtonText:"Ok";
            
            if(!string.IsNullOrEmpty(UserButtonText) )
            {
                this.buttonOK.Content = UserButtonText;
            }

            // The grid binds to this one collection instance; refreshes clear and refill it rather
            // than replacing it, so the binding stays in place.
            this.dataGridFiles.DataContext      = this._items;

            // get the file and folder items.
            var _list   = FileBrowserUIHelper.GetItems((int)this.DisplayMode, this.InitialPath);
            // The initial listing used DisplayMode passed as its int value together with
            // InitialPath, which is empty unless the caller set it.
            foreach(var _item in _list)
            {
                this._items.Add(_item);
            }
        }

        // double clicking on a file folder value - go inside the folder, close the dialog if it is a file.
        private void dataGridFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click that leaves no row selected does nothing.
            if(this.dataGridFiles.SelectedItem != null)
            {
                FileBrowserDataItem _item    = (FileBrowserDataItem)this.dataGridFiles.SelectedItem;

                // A folder becomes the current folder: its path goes into
                // textBlockCurrentSelection, which create-folder later uses as the parent, and the
                // grid is refilled with its contents.
                if(!_item.IsFile)
                {
                    this.textBlockCurrentSelection.Text    = _item.Path;
                    _RefreshView(_item.Path);
                }
                else
                {
                    // A file is handled like pressing OK, which records it as SelectedItem and,
                    // when SaveAs is set, first prompts for a name.
                    this.buttonOK_Click(buttonOK, new RoutedEventArgs());
                }

            }
        }

        // the createfolder button pressed
        private void buttonCreateFolder_Click(object sender, RoutedEventArgs e)
        {
           // New folders are created inside the folder shown in textBlockCurrentSelection; while
           // that text is blank the button does nothing.
           if(!string.IsNullOrWhiteSpace(this.textBlockCurrentSelection.Text))
           {
               var _dialog  = new WindowNamePrompt();
               _dialog.Title               = "Create New Folder";
               _dialog.TextBoxContents     = "New Folder";
               _dialog.Owner               = this;
               _dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

               // A folder is created only when the prompt is confirmed with a non-blank name,
               // which is passed as typed; the helper returns false plus a reason when it cannot
               // create it.
               if( _dialog.ShowDialog().Value && !string.IsNullOrWhiteSpace(_dialog.TextBoxContents) )
               {
                   string _reason = string.Empty;

                   bool  _c = this.FileBrowserUIHelper.CreateFolder(this.textBlockCurrentSelection.Text, _dialog.TextBoxContents, out _reason);
                   if(_c)
                   {
                       // On success the current folder is listed again so the new folder appears.
                       _RefreshView(this.textBlockCurrentSelection.Text);
                   }
                   else
                   {
                       MessageBox.Show("Failed To Create Folder : " + _dialog.TextBoxContents + "\r\nin " + this.textBlockCurrentSelection.Text + "\r\n" + _reason, "Error");
                   }
               }
           }
        }

        private void textBlockCurrentSelection_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            if(this.dataGridFiles.SelectedItem != null)
            {
                FileBrowserDataItem _item    = (FileBrowserDataItem)this.dataGridFiles.SelectedItem;
                // Items whose AllowEdit is false are ignored without any confirmation or message.
                if(_item.AllowEdit)
                {
                    if(MessageBox.Show("Delete : " + _item.DisplayName + "\r\n" + _item.Path, "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        string _reason = string.Empty;

                        bool  _c = this.FileBrowserUIHelper.Delete(_item.Path, out _reason);
                        if(_c)
                        {
                            // After a delete, the listing is rebuilt from the item's
                            // CurrentDirectory rather than from textBlockCurrentSelection.
                            _RefreshView(_item.CurrentDirectory);
                        }
                        else
                        {
                            MessageBox.Show("Failed To Delete : " + _item.DisplayName + "\r\n" + _item.Path + "\r\n" + _reason, "Error");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the grid's contents with the helper's listing of path, filtered by DisplayMode;
        /// clearing and re-adding raise collection notifications, so the bound grid updates in
        /// place.
        /// </summary>
        void _RefreshView(string path)
        {
            this._items.Clear();
            var _list   = FileBrowserUIHelper.GetItems((int)this.DisplayMode, path);
            foreach(var _item in _list)
            {
                this._items.Add(_item);
            }
        }

        private void dataGridFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void buttonRename_Click(object sender, RoutedEventArgs e)
        {
	    if(this.dataGridFiles.SelectedItem != null)
            {
                FileBrowserDataItem  _item  = (FileBrowserDataItem)this.dataGridFiles.SelectedItem;

                if(_item.AllowEdit)
                {
                    var _dialog  = new WindowNamePrompt();
                    _dialog.Title               = "Rename";
					// The prompt starts with the trimmed display name, but the new name is sent to
					// Rename as typed, without trimming.
					_dialog.TextBoxContents     = _item.DisplayName.Trim();
                    _dialog.Owner               = this;
                    _dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    if(_dialog.ShowDialog().Value && !string.IsNullOrWhiteSpace(_dialog.TextBoxContents) )
                    {
                        string _reason = string.Empty;

                        bool  _c = this.FileBrowserUIHelper.Rename(_item.Path, _dialog.TextBoxContents, out _reason);
                        if(_c)
                        {
                            _RefreshView(_item.CurrentDirectory);
                        }
                        else
                        {
                            MessageBox.Show("Failed To Rename : " + _item.DisplayName.Trim() + "\r\n" + _item.Path + "\r\n" + _reason, "Error");
                        }
                    }
                }
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false closes the dialog and makes ShowDialog return false.
            this.DialogResult = false;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            if(this.dataGridFiles.SelectedItem != null)
            {
                this.SelectedItem    = (FileBrowserDataItem)this.dataGridFiles.SelectedItem;
                bool _cancel    = false;
                // A non-empty SaveAs turns OK into a save flow, in which the user confirms a name
                // before the dialog closes.
                if(!string.IsNullOrEmpty(this.SaveAs))
                {
                    // Choosing a file replaces SaveAs with that file's name, e.g. a path ending in
                    // file0001.doc proposes file0001.doc; choosing a folder keeps the caller's
                    // text.
                    if(this.SelectedItem.IsFile)
                    {
                        this.SaveAs  = System.IO.Path.GetFileName(this.SelectedItem.Path);
                    }
                    var _dialog     = new WindowNamePrompt();
                    _dialog.Title               = "Save As";
					_dialog.TextBoxContents     = this.SaveAs.Trim();
                    _dialog.Owner               = this;
                    _dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    if(_dialog.ShowDialog().Value && !string.IsNullOrWhiteSpace(_dialog.TextBoxContents) )
                    {
                        this.SaveAs  = _dialog.TextBoxContents;
                    }
                    else
                    {
                        // cancel needed.
                        _cancel     = true;
                    }
                }
                
                // Cancelling the prompt or leaving it blank sets _cancel, so the browser stays
                // open, although SelectedItem has already been recorded.
                if(!_cancel)
                {
                    // Setting DialogResult to true closes the dialog; the caller then reads
                    // SelectedItem and SaveAs.
                    this.DialogResult = true;
                }
            }
            else
            {
                // With no row selected the dialog stays open and only shows an alert.
                MessageBox.Show("Please Select An Item.", "Alert");
            }
        }

        private void buttonUserButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
