/*
 * Builds the item lists for a local file and folder browser and performs delete, create-folder and
 * rename on disk. GetItems is the main entry: it may split a wildcard off the path, then gathers a
 * parent entry, drive entries, subfolders and matching files from the helper methods in that order
 * and stamps each item with the current directory. File-system failures while listing are
 * swallowed and yield fewer or no items, while the edit operations report failure through a bool
 * and an out message. Icon names stored on items are resolved to embedded images by GetIconImage.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ValriRen.Utilities;

using System.Windows.Media.Imaging;

namespace ValriRen.NVR.UI.FileFolderBrowser
{
    public class LocalFileBrowserUIHelper : IFileBrowserUIHelper
    {
        /// <summary>
        /// The file search pattern used by GetItems; GetItems overwrites it whenever a path carries
        /// a wildcard, and that value stays in effect for later calls with a plain folder path.
        /// </summary>
        public string Pattern
        {
            get
            {
                return _Pattern;
            }
            set
            {
                _Pattern = value;
            }
        }

        /// <summary>
        /// When true, GetItems omits the parent entry, alongside the per-call HideNavigateBack
        /// flag.
        /// </summary>
        public bool HideNavigateBack
        {
            get { return _HideNavigateBack; }
            set { _HideNavigateBack = value; }
        }

        /// <summary>
        /// Icon names stored in ItemIcon; GetIconImage matches them against the end of embedded
        /// resource names, so a new value needs a resource whose name ends with it.
        /// </summary>
        public string ICON_DRIVE = "drive_image.jpg";
        public string ICON_FILE = "file_image.jpg";
        public string ICON_FOLDER = "folder_image.jpg";
        public string ICON_BACK = "back_image.jpg";

        private string _Pattern = "*.*";
        private bool _HideNavigateBack = false;

        /// <summary>
        /// item_type is read as a combination of FileBrowserDisplayItemType flags; path may be a
        /// folder or a folder followed by a wildcard pattern.
        /// </summary>
        public List<FileBrowserDataItem> GetItems(int item_type, string path)
        {
            // A path containing * or ? that does not end in a backslash is split: for
            // C:\Logs\*.txt the pattern becomes *.txt and the path C:\Logs. A path ending in a
            // backslash is used as is.
            if (!string.IsNullOrWhiteSpace(path) && (!path.EndsWith("\\")))
            {
                if (path.Contains("*") || path.Contains("?"))
                {
                    _Pattern = System.IO.Path.GetFileName(path);
                    path = System.IO.Path.GetDirectoryName(path);
                }
            }
            var _items = new List<FileBrowserDataItem>();

            // The back item is added only when neither this flag in item_type nor the
            // HideNavigateBack property hides it.
            if ((!string.IsNullOrWhiteSpace(path)) && !_HideNavigateBack && (!((FileBrowserDisplayItemType)item_type).HasFlag(FileBrowserDisplayItemType.HideNavigateBack)))
            {
                _items.AddRange(GetBackItem(path));
            }

            // Drives are listed whenever the flag is set, even with a blank path, which gives a
            // view of drives only.
            if (((FileBrowserDisplayItemType)item_type).HasFlag(FileBrowserDisplayItemType.Drives))
            {
                _items.AddRange(GetDrives());
            }

            if (!string.IsNullOrWhiteSpace(path))
            {
                if (((FileBrowserDisplayItemType)item_type).HasFlag(FileBrowserDisplayItemType.Folders))
                {
                    _items.AddRange(GetFolders(path));
                }
                if (((FileBrowserDisplayItemType)item_type).HasFlag(FileBrowserDisplayItemType.Files))
                {
                    _items.AddRange(GetFiles(path, _Pattern));
                }
            }

            // Every item, drives included, is tagged with the directory being shown, after any
            // wildcard was split off.
            foreach (var item in _items)
            {
                item.CurrentDirectory = path;
            }

            return _items;
        }
        /// <summary>
        /// Ignores the display flags and the HideNavigateBack property: returns the parent entry
        /// when path is not blank, then all drives, then subfolders, and no files.
        /// </summary>
        public List<FileBrowserDataItem> GetFolderItems(string path)
        {
            var _items = new List<FileBrowserDataItem>();

            if (!string.IsNullOrWhiteSpace(path))
            {
                _items.AddRange(GetBackItem(path));
            }

            _items.AddRange(GetDrives());

            if (!string.IsNullOrWhiteSpace(path))
            {
                _items.AddRange(GetFolders(path));
            }


            foreach (var item in _items)
            {
                item.CurrentDirectory = path;
            }

            return _items;
        }
        public List<FileBrowserDataItem> GetDrives()
        {
            var _items = new List<FileBrowserDataItem>();
            DriveInfo[] drives = new DriveInfo[0];
            // If enumerating drives fails, the empty array stays and an empty list is returned.
            try
            {
                drives = DriveInfo.GetDrives();
            }
            catch (Exception)
            {
            }

            foreach (DriveInfo di in drives)
            {
                FileBrowserDataItem _item = new FileBrowserDataItem();

                _item.Path = di.Name;
                string lbl = string.Empty;
                // Reading the label can throw, for example on a drive that is not ready; the entry
                // is then kept without a label. For C:\ labelled Data the name becomes two spaces
                // then C:\[Data].
                try
                {
                    lbl = di.VolumeLabel;
                }
                catch (Exception) { }
                _item.DisplayName = "  " + _item.Path + (!string.IsNullOrWhiteSpace(lbl) ? "[" + lbl + "]" : string.Empty);
                _item.ItemIcon = ICON_DRIVE;
                _item.AllowEdit = false;
                _item.ItemType = 16;
                // The 1900 date marks the entry as having no real date; DateTimeConverter shows it
                // blank.
                _item.ModifiedDate = new DateTime(1900, 1, 1);
                _items.Add(_item);
            }
            return _items;
        }
        public List<FileBrowserDataItem> GetFiles(string path, string pattern)
        {
            var _items = new List<FileBrowserDataItem>();

            string[] files = new string[0];
            // A missing folder, denied access or a bad pattern yields an empty list instead of an
            // exception.
            try
            {
                files = System.IO.Directory.GetFiles(path, pattern);
            }
            catch (Exception)
            {
            }

            foreach (string file in files)
            {
                System.IO.FileInfo _fi = new System.IO.FileInfo(file);
                // File entries get no DisplayName here, unlike drives, folders and the parent
                // entry.
                FileBrowserDataItem _item = new FileBrowserDataItem();
                _item.Path = _fi.FullName;
                _item.ItemIcon = ICON_FILE;
                _item.IsFile = true;
                _item.FileSize = _fi.Length;
                _item.ModifiedDate = _fi.LastWriteTime;
                _item.ModifiedDate = _fi.LastWriteTime;
                _item.AllowEdit = true;
                _item.ItemType = 8;
                _items.Add(_item);
            }
            foreach (var item in _items)
            {
                item.CurrentDirectory = path;
            }
            return _items;
        }
        public List<FileBrowserDataItem> GetFolders(string path)
        {
            var _items = new List<FileBrowserDataItem>();

            string[] folders = new string[0];
            // Any failure to list subfolders likewise leaves the list empty.
            try
            {
                folders = System.IO.Directory.GetDirectories(path);
            }
            catch (Exception)
            {
            }

            foreach (string folder in folders)
            {
                System.IO.DirectoryInfo _fi = new System.IO.DirectoryInfo(folder);

                FileBrowserDataItem _item = new FileBrowserDataItem();
                _item.Path = _fi.FullName;
                // Display names get leading spaces by kind: three for the parent entry, two for
                // drives, one for folders.
                _item.DisplayName = " " + _fi.Name;
                _item.ItemIcon = ICON_FOLDER;
                _item.ModifiedDate = _fi.LastWriteTime;
                _item.ModifiedDate = _fi.LastWriteTime;
                _item.AllowEdit = true;
                _item.ItemType = 2;
                _items.Add(_item);
            }
            foreach (var item in _items)
            {
                item.CurrentDirectory = path;
            }
            return _items;
        }
        public List<FileBrowserDataItem> GetBackItem(string path)
        {
            var _items = new List<FileBrowserDataItem>();

            // GetParent returns null for a root such as C:\, so no parent entry is made there; for
            // C:\Logs the parent is C:\.
            var _parent = System.IO.Directory.GetParent(path);
            if (_parent != null)
            {
                FileBrowserDataItem _item = new FileBrowserDataItem();
                _item.Path = _parent.FullName;
                _item.DisplayName = "   " + _parent.Name;
                _item.ItemIcon = ICON_BACK;
                _item.AllowEdit = false;
                _item.ModifiedDate = new DateTime(1900, 1, 1);
                _items.Add(_item);
            }
            return _items;
        }
        public BitmapImage GetIconImage(string match)
        {
            // Returns null when no resource matches; otherwise the first resource name, in the
            // order the assembly lists them, that ends with match is loaded.
            BitmapImage logo = null;
            System.IO.Stream stream;
            if (_GetImageFromResource(match, out stream))
            {
                logo = new BitmapImage();
                logo.BeginInit();
                logo.StreamSource = stream;
                logo.EndInit();
            }

            return logo;
        }
        private bool _GetImageFromResource(string match, out System.IO.Stream stream)
        {
            stream = null;

            System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            string[] resources = thisExe.GetManifestResourceNames();

            foreach (string _resource in resources)
            {
                // A suffix test, so match can be a bare file name while manifest resource names
                // carry a namespace prefix.
                if (_resource.EndsWith(match))
                {
                    stream = thisExe.GetManifestResourceStream(_resource);
                    break;
                }
            }

            return stream != null;
        }
        public bool Delete(string path, out string message)
        {
            bool _result = false;
            message = string.Empty;
            // Directory.Delete without the recursive argument fails on a non-empty folder, and
            // that exception's text comes back in message with false. File.Delete does not throw
            // for a missing file, so such a call returns true.
            try
            {
                if (Folder.IsFolder(path))
                {
                    Directory.Delete(path);
                    _result = true;
                }
                else
                {
                    System.IO.File.Delete(path);
                    _result = true;
                }
            }
            catch (Exception ex)
            {
                _result = false;
                message = ex.Message;
            }
            return _result;
        }
        public bool CreateFolder(string path, string name, out string message)
        {
            bool _result = false;
            message = string.Empty;
            try
            {
                // An existing folder with that name gives false and a fixed message rather than an
                // exception.
                if (!System.IO.Directory.Exists(System.IO.Path.Combine(path, name)))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(path, name));
                    _result = true;
                }
                else
                {
                    message = "Folder Name Already Exists.";
                }

            }
            catch (Exception ex)
            {
                _result = false;
                message = ex.Message;
            }

            return _result;
        }
        public bool Rename(string path, string new_name, out string message)
        {
            bool _result = false;
            message = string.Empty;
            try
            {
                // The new name is combined with the item's own parent directory, so only the name
                // changes. Failures such as an existing target come back as false with the
                // exception text.
                if (Folder.IsFolder(path))
                {
                    var _path = System.IO.Directory.GetParent(path).FullName;
                    System.IO.Directory.Move(path, System.IO.Path.Combine(_path, new_name));
                    _result = true;
                }
                else
                {
                    var _path = System.IO.Path.GetDirectoryName(path);
                    System.IO.File.Move(path, System.IO.Path.Combine(_path, new_name));
                    _result = true;
                }

            }
            catch (Exception ex)
            {
                _result = false;
                message = ex.Message;
            }

            return _result;
        }
    }
}
