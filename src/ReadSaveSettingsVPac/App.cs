using System.Windows;

namespace ReadSaveSettingsVPac
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
