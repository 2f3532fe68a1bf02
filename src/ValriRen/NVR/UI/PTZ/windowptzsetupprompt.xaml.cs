/*
 * Modal dialog that asks which preset action to take: each button stores a code in Selection and
 * sets DialogResult true, which closes a window opened with ShowDialog, so the caller reads
 * Selection afterwards.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Interaction logic for WindowPTZSetupPrompt.xaml
    /// </summary>
    public partial class WindowPTZSetupPrompt : Window
    {
        public const int SELECTION_PRESET_CUSTOM = 0;
        public const int SELECTION_PRESET_ONVIF = 1;

        public int Selection { get; set; }
        public WindowPTZSetupPrompt()
        {
            InitializeComponent();
        }

        private void buttonSetPreset_Click(object sender, RoutedEventArgs e)
        {
            // 0 equals SELECTION_PRESET_CUSTOM; the other button's 1 equals
            // SELECTION_PRESET_ONVIF.
            this.Selection = 0;

            this.DialogResult = true;
        }

        private void buttonManagePresets_Click(object sender, RoutedEventArgs e)
        {
            this.Selection = 1;
            this.DialogResult = true;
        }
    }
}
