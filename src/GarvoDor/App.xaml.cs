using System.Windows;

namespace GarvoDor
{
    /// <summary>
    /// The player's start: shows MainWindow (App.xaml StartupUri).
    /// </summary>
    public partial class App : Application
    {
    }
}
