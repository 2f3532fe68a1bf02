/*
 * Code-behind for a WPF window that only loads its XAML-defined content on construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaktionslogik für WindowSearchDiagnostics.xaml
    /// </summary>
    public partial class WindowSearchDiagnostics : Window
    {
        public WindowSearchDiagnostics()
        {
            // Builds the XAML-declared elements; named controls are unusable before this call.
            InitializeComponent();
        }
    }
}
