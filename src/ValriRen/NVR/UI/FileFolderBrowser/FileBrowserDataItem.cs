using System;
using System.Collections.Generic;

namespace ValriRen.NVR.UI.FileFolderBrowser
{
    /// <summary>
    /// One drive, folder, file or back entry of the file browser. ItemType: 2 folder, 8 file, 16 drive.
    /// </summary>
    public class FileBrowserDataItem
    {
        private string _DisplayName;

        public string Path { get; set; }
        // Without a display name (files), the file name of Path is shown.
        public string DisplayName
        {
            get { return _DisplayName ?? System.IO.Path.GetFileName(Path); }
            set { _DisplayName = value; }
        }
        public string ItemIcon { get; set; }
        public bool AllowEdit { get; set; }
        public int ItemType { get; set; }
        public DateTime ModifiedDate { get; set; }
        public bool IsFile { get; set; }
        // -1 (shown blank) for everything but files.
        public long FileSize { get; set; } = -1;
        public string CurrentDirectory { get; set; }
    }

    [Flags]
    public enum FileBrowserDisplayItemType
    {
        Drives = 1,
        Folders = 2,
        Files = 4,
        All = Drives | Folders | Files,
        HideNavigateBack = 8
    }

    public interface IFileBrowserUIHelper
    {
        List<FileBrowserDataItem> GetItems(int item_type, string path);
        bool Delete(string path, out string message);
        bool CreateFolder(string path, string name, out string message);
        bool Rename(string path, string new_name, out string message);
    }
}
