using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;

namespace LorvoLio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
