/*
 * Reads up to three optional command-line arguments in order (an int, a bool, an int), defaulting
 * to 0, true and 0, and passes them to a new MainWindow, which is shown after base startup.
 */
using System;
using System.Windows;

namespace CMS_SpecificLiveMonitor
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            string[] args = e.Args;
            int firstValue = 0;
            bool secondValue = true;
            int thirdValue = 0;
            if (args.Length != 0)
            {
                // Convert throws on text that is not a number or boolean, so a bad argument stops
                // startup before any window is created.
                firstValue = Convert.ToInt32(args[0]);
            }
            if (args.Length > 1)
            {
                secondValue = Convert.ToBoolean(args[1]);
            }
            if (args.Length > 2)
            {
                thirdValue = Convert.ToInt32(args[2]);
            }
            base.OnStartup(e);
            MainWindow window = new MainWindow(firstValue, secondValue, thirdValue);
            window.Show();
        }
    }
}
