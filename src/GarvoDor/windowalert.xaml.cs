/*
 * Shows a simple message dialog with an optional header and a note text, closing with a positive
 * result when OK is pressed.
 */
namespace GarvoDor
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for WindowAlert.xaml
    /// </summary>
    public partial class WindowAlert : Window
    {
        public string Header { get; set; }
        public string Notes { get; set; }

        public WindowAlert()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(WindowAlert_Loaded);
        }

        private void WindowAlert_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty Header leaves the header text defined in XAML unchanged, while Notes is
            // always copied.
            if (!string.IsNullOrEmpty(Header))
            {
                this.textblockHeader.Text = Header;
            }
            this.textBlockNote.Text = Notes;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
