// Stand-in for the Hardcodet WPF tray icon (assembly and namespace Hardcodet.Wpf.TaskbarNotification), which no package
// registry serves; 023 imports its namespace. The served package H.NotifyIcon.Wpf does the work: its TaskbarIcon
// (icon, tool tip, menu, balloon and mouse events in the notification area) stands here under the Hardcodet name.
namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
    }
}
