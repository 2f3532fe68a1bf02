/*
 * A modal WPF prompt for one line of text: the caller sets TextBoxContents before showing it, and
 * reads it back only when the dialog returns true.
 */
using System.Windows;
using System.Windows.Controls;


namespace ValriRen.NVR.UI.FileFolderBrowser
{
    /// <summary>
    /// Interaction logic for WindowNamePrompt.xaml
    /// </summary>
    public partial class WindowNamePrompt : Window
    {
        public string TextBoxContents { get; set; }

        public WindowNamePrompt()
        {
            InitializeComponent();
            // The copy waits for Loaded because callers set TextBoxContents after construction.
            Loaded += WindowNamePrompt_Loaded;
        }

        void WindowNamePrompt_Loaded(object sender, RoutedEventArgs e)
        {
            textboxName.Text = TextBoxContents;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves TextBoxContents at the caller's original value.
            this.DialogResult = false;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // The text is copied before DialogResult is set, because setting DialogResult closes
            // the window.
            TextBoxContents = textboxName.Text;
            this.DialogResult = true;
        }
    }
}
