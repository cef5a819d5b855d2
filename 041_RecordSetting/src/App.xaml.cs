/*
 * Starts the RecordSetting WPF app as a single instance. Main first asks IsProcessRunning whether
 * another copy is running and exits if so. Otherwise it reads optional command-line arguments,
 * builds the database or config file path, and runs MainWindow with them.
 */
namespace RecordSetting
{
    using System;
    using System.IO;
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static MainWindow mainWindow = null;

        private App()
        {
            this.InitializeComponent();
        }

        [STAThread]
        private static void Main(string[] args)
        {
            if (IsProcessRunning("RecordSetting") == false)
            {
                string isLite = "lite";
                string dbProvider = "SQLite";
                string configFile = "avm600system.db3";
                string countryCode = "English";

                bool dbLite = true;
                // Arguments are read from index 1 onward, and each missing one keeps its default,
                // so with no arguments the app uses lite SQLite mode, avm600system.db3 and
                // English.
                if (args.Length > 1)
                {
                    isLite = args[1];
                }

                if (args.Length > 2)
                {
                    dbProvider = args[2];
                }

                if (args.Length > 3)
                {
                    countryCode = args[3];
                }

                dbLite = isLite == "lite";
                // Only lite mode with the SQLite provider uses the .db3 file; for example,
                // arguments "x full SQLite" set dbLite false and select
                // MainControlPanel.exe.config.
                if (dbLite == false) configFile = "MainControlPanel.exe.config";
                else if (dbProvider != "SQLite") configFile = "MainControlPanel.exe.config";
                string currentPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                // The file is looked up in the parent of the executable's folder.
                currentPath = Directory.GetParent(currentPath).ToString();
                System.Diagnostics.Debug.WriteLine(dbProvider + " : " + currentPath + @"\" + configFile);
                
                App app = new App();
                mainWindow = new MainWindow(dbProvider, currentPath + @"\" + configFile, countryCode, dbLite);
                app.Run(mainWindow);
            }
            else
            {
                Environment.Exit(0);
            }
        }
        
        public static bool IsProcessRunning(string strProcessName)
        {
            int processCount = 0;
            System.Diagnostics.Process[] prArr = System.Diagnostics.Process.GetProcesses();
            for (int p = 0; p < prArr.Length; p++)
            {
                try
                {
                    // A process whose name cannot be read is logged and not counted.
                    if (prArr[p].ProcessName == strProcessName)
                    {
                        processCount++;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
            }

            // The calling process matches its own name, so only a count above one means another
            // copy exists.
            if (processCount > 1) return true;
            return false;
        }

    }
}
