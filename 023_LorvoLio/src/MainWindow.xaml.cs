using System;
using System.Configuration;
using System.Threading;
using System.Windows;

namespace LorvoLio
{
    /// <summary>
    /// The program's only window: hidden, with the tray icon. It runs the ALPR listener on a background thread, on the
    /// address and port of the settings ListenIP and ListenPort (LorvoLio.exe.config).
    /// </summary>
    public partial class MainWindow : Window
    {
        private AsynchronousSocketListener Listener;

        public MainWindow()
        {
            InitializeComponent();
            Listener = new AsynchronousSocketListener();
            string strIP = ConfigurationManager.AppSettings["ListenIP"];
            int iPort = int.Parse(ConfigurationManager.AppSettings["ListenPort"]);
            // StartListening blocks while it listens.
            new Thread(() => Listener.StartListening(strIP, iPort)) { IsBackground = true }.Start();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Listener.IsListening = false;
            TrayIcon.Dispose();
            Application.Current.Shutdown();
        }
    }
}
