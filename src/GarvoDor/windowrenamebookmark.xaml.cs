/*
 * Lets the user change the description of an in-file bookmark in a modal dialog, showing its
 * current display name as the starting text.
 */
namespace GarvoDor
{
    using System.Windows;
    using static GarvoDor.LocalSearchFilePlayer;

    /// <summary>
    /// Interaction logic for WindowRenameBookmark.xaml
    /// </summary>
    public partial class WindowRenameBookmark : Window
    {
        public InFileBookmark Bookmark
        {
            get;
            set;
        }

        public WindowRenameBookmark()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(WindowRenameBookmark_Loaded);
        }

        private void WindowRenameBookmark_Loaded(object sender, RoutedEventArgs e)
        {
            this.textboxDescription.Text = Bookmark.DisplayName;
        }

        /// <summary>
        /// Empty text keeps the existing description, yet the dialog still returns true, so the
        /// caller treats it as confirmed.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(textboxDescription.Text))
            {
                Bookmark.Description = textboxDescription.Text;
            }
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

    }
}
