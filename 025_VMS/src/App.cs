using System;
using System.Windows;

namespace VMS
{
    /// <summary>
    /// CMS.exe. The watchdog (VMSRestart) starts it by bare file name, without arguments or working folder, and the
    /// parts it starts and hosts find dbclass, the database and their files in the working folder: so it works in its
    /// own folder, the install's VMS folder.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            App app = new App();
            app.ShutdownMode = ShutdownMode.OnMainWindowClose;
            app.Run(new MainWindow());
        }
    }
}
