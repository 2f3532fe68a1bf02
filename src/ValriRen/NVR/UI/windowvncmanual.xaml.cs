/*
 * Asks for a VNC port, showing the caller's VNCPort on load and writing the new value back only
 * when the dialog is accepted.
 */
using System.Windows;

namespace ValriRen.NVR.UI
{ 
    public partial class WindowVNCManual : Window
    {
        public int VNCPort { get; set; }
        public WindowVNCManual()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(WindowVNCManual_Loaded);
        }
        private void WindowVNCManual_Loaded(object sender, RoutedEventArgs e)
        {
            TextBoxVNCPort.Text = VNCPort.ToString();
        }
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            var p = 0;
            if (int.TryParse(TextBoxVNCPort.Text, out p) == true)
            {
                // Accepts 2 to 65535; text that does not parse or is out of range leaves the
                // dialog open with no message and VNCPort unchanged.
                if (p > 1 && p < 65536)
                {
                    VNCPort = p;
                    DialogResult = true;
                }
            }
        }
    }
}
