/*
 * Shows DisplayText in a text box when the window loads and closes on OK. DisplayText must be set
 * before Loaded fires, because later changes are not copied to the box.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowTextDisplay.xaml
    /// </summary>
    public partial class WindowTextDisplay : Window
    {
        public string DisplayText
        {
            get;
            set;
        }
        public WindowTextDisplay()
        {
            InitializeComponent();
            this.Loaded += WindowTextDisplay_Loaded;
        }
        private void WindowTextDisplay_Loaded(object sender, RoutedEventArgs e)
        {
            TextBoxDisplay.Text = DisplayText;
        }
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
