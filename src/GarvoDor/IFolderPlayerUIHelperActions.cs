using System;
using System.Collections.Generic;

namespace GarvoDor
{
    /// <summary>
    /// What MainWindow asks of a folder player when it loads a folder.
    /// </summary>
    public interface IFolderPlayerUIHelperActions
    {
        bool LoadFolder(System.Windows.Window owner_window, string folder);
        List<LocalSearchFilePlayer.InFileBookmark> GetBookmarks();
        KeyValuePair<DateTime, List<int>> GetFirstDay();
    }
}
