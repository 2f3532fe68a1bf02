/*
 * Edits a notes text and a show-on-load flag in a modal dialog. The caller sets Notes and
 * PopupNotes before ShowDialog; OK copies the controls back into those properties and returns
 * true, while Cancel returns false and leaves them as they were.
 */
namespace GarvoDor
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for WindowNotes.xaml
    /// </summary>
    public partial class WindowNotes : Window
    {
        public bool PopupNotes
        {
            get;
            set;
        }
        public string Notes
        {
            get;
            set;
        }

        public WindowNotes()
        {
            InitializeComponent();
            PopupNotes = false;
            this.Loaded += new RoutedEventHandler(WindowNotes_Loaded);
        }

        private void WindowNotes_Loaded(object sender, RoutedEventArgs e)
        {
            textBoxNotes.Text = Notes;
            checkPopupOnLoad.IsChecked = PopupNotes;
        }

        /// <summary>
        /// The properties are written only here, so a caller should read them only after a true
        /// dialog result.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Notes = textBoxNotes.Text;
            PopupNotes = checkPopupOnLoad.IsChecked.Value;
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
