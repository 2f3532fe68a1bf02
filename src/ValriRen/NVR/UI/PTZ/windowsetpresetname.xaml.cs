/*
 * Modal dialog that collects a preset name: OK accepts only text that is not empty or whitespace,
 * copies it to PresetName and closes with DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Interaction logic for WindowSetPresetName.xaml
    /// </summary>
    public partial class WindowSetPresetName : Window
    {
        public string PresetName { get; set; }
        public WindowSetPresetName()
        {
            InitializeComponent();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Blank input leaves the dialog open and PresetName unchanged.
            if (!string.IsNullOrWhiteSpace(this.textBoxPresetName.Text))
            {
                this.PresetName = this.textBoxPresetName.Text;
                this.DialogResult = true;
            }
        }
    }
}
