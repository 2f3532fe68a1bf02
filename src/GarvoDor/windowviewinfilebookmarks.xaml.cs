/*
 * Lists the in-file bookmarks of a recording in a grid and lets the user jump to, rename, delete,
 * edit or copy them. The caller provides Bookmarks and subscribes to GotoBookmark and
 * BookmarkModified; before either event is raised SelectedBookmark is set to the affected
 * bookmark, so handlers read it from there. Deletions remove the bookmark from the shared
 * Bookmarks collection, so the caller's copy of the list changes too.
 */
namespace GarvoDor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using static GarvoDor.LocalSearchFilePlayer;

    /// <summary>
    /// Interaction logic for WindowViewInFileBookmarks.xaml
    /// </summary>
    public partial class WindowViewInFileBookmarks : Window
    {
        public ObservableCollection<InFileBookmark> Bookmarks
        {
            get; set;
        }

        public InFileBookmark SelectedBookmark
        {
            get;
            set;
        }

        /// <summary>
        /// Neither event carries data; handlers must read SelectedBookmark, which is set just
        /// before each event is raised.
        /// </summary>
        public event EventHandler<EventArgs> GotoBookmark;
        public event EventHandler<EventArgs> BookmarkModified;

        public WindowViewInFileBookmarks()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(WindowViewInFileBookmarks_Loaded);
            this.Closed += new EventHandler(WindowViewInFileBookmarks_Closed);
        }

        /// <summary>
        /// DataGrid.CommitEdit commits the cell being edited, or the row if no cell is, so two
        /// calls end both a pending cell edit and its row edit before the window closes.
        /// </summary>
        void WindowViewInFileBookmarks_Closed(object sender, EventArgs e)
        {
            this.listboxinFileBookmarks.CommitEdit();
            this.listboxinFileBookmarks.CommitEdit();
        }

        private void WindowViewInFileBookmarks_Loaded(object sender, RoutedEventArgs e)
        {
            this.mainGrid.DataContext = Bookmarks;
            this.listboxinFileBookmarks.DataContext = Bookmarks;
        }

        private void btnGoTo_Click(object sender, RoutedEventArgs e)
        {
            InFileBookmark bookmark = _SelectedItem(listboxinFileBookmarks);
            if (bookmark != null)
            {
                SelectedBookmark = bookmark;
                this.GotoBookmark?.Invoke(this, new EventArgs());
                // A null check state counts as unchecked, so the window closes unless "keep open"
                // is explicitly ticked.
                if (checkBoxKeepOpen.IsChecked != true)
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Takes the row of the first selected cell, so with several cells selected only one
        /// bookmark is used; returns null when nothing is selected.
        /// </summary>
        private InFileBookmark _SelectedItem(DataGrid datagrid)
        {
            InFileBookmark bookmark = null;
            if (datagrid.SelectedCells.Count > 0)
            {
                bookmark = (InFileBookmark)datagrid.SelectedCells[0].Item;
            }

            return bookmark;
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            InFileBookmark bookmark = _SelectedItem(listboxinFileBookmarks);
            if (bookmark != null)
            {
                var rename = new WindowRenameBookmark();
                rename.Bookmark = bookmark;
                rename.Owner = this;
                rename.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                if (rename.ShowDialog().Value)
                {
                    this.SelectedBookmark = bookmark;
                    this.BookmarkModified?.Invoke(this, new EventArgs());
                }
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            InFileBookmark bookmark = _SelectedItem(listboxinFileBookmarks);
            if (bookmark != null)
            {
                // Names longer than 119 characters are cut to their first 120 characters plus
                // "..."; a 150-character name, for example, shows 120 of them.
                if (MessageBox.Show("Delete : \r\n" + bookmark.DisplayTime + "\r\n" + (bookmark.DisplayName.Length < 120 ? bookmark.DisplayName : bookmark.DisplayName.Substring(0, 120) + "..."), "Title Text", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Bookmarks.Remove(bookmark);
                    // SelectedBookmark points at the bookmark already removed from the list, so
                    // handlers learn which one was deleted.
                    SelectedBookmark = bookmark;
                    this.BookmarkModified?.Invoke(this, new EventArgs());
                }
            }
        }

        private void listboxinFileBookmarks_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Double-clicking behaves exactly like the Go To button, which ignores its arguments.
            btnGoTo_Click(null, null);
        }

        /// <summary>
        /// Raised while an edit is ending, reporting the selected row's bookmark as modified.
        /// </summary>
        private void listboxinFileBookmarks_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            InFileBookmark bookmark = _SelectedItem(listboxinFileBookmarks);
            if (bookmark != null)
            {
                this.SelectedBookmark = bookmark;
                this.BookmarkModified?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Builds one line per bookmark in list order; when the list is empty or yields only
        /// whitespace, the clipboard is left untouched.
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            string text = string.Empty;
            foreach (var bookmark in Bookmarks)
            {
                text += bookmark.ToDisplayString() + Environment.NewLine;
            }
            if (!string.IsNullOrWhiteSpace(text))
            {
                Clipboard.SetText(text);
            }
        }
    }
}
