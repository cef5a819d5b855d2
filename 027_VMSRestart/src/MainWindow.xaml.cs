/*
 * Runs as a hidden WPF window that checks every 10 seconds for a process named "CMS" and starts
 * CMS.exe when none is found. The constructor sets up and starts a DispatcherTimer, so its Tick
 * handler runs on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;


namespace VMSRestart
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {      

        DispatcherTimer tAppMonitor;

        public MainWindow()
        {
            InitializeComponent();

            tAppMonitor = new DispatcherTimer();
            // With a 10-second interval, CMS is relaunched within about 10 seconds of
            // disappearing.
            tAppMonitor.Interval = new TimeSpan(0, 0, 10);
            tAppMonitor.Tick += new EventHandler(TAppMonitor_Tick);
            StartMonitor();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hiding the window leaves the timer running, since it lives on the dispatcher and not
            // on the window's visibility.
            this.Hide();
        }

        void StartMonitor()
        {
            if (tAppMonitor != null)
            {
                tAppMonitor.Start();
            }
        }

        private void TAppMonitor_Tick(object sender, EventArgs e)
        {
            DoCheckVMS();
        }
        
        void DoCheckVMS()
        {

            bool bStart = DoFindOuterProcessByProcessName("CMS");

            if (!bStart)//미기동 일 경우
            {
                try
                {
                    Process proc = new Process();
                    proc.StartInfo.FileName = "CMS.exe";
                    proc.Start();
                    // Blocks the UI thread for at most 2 seconds, and the result is ignored.
                    proc.WaitForExit(2000);

                    System.Diagnostics.Debug.WriteLine("[Process] Start VMS.");

                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.ToString());
                }

            }

        }
        public bool DoFindOuterProcessByProcessName(string strProcessName)
        {
            bool bFind = false;
            Process[] myProcesses = Process.GetProcesses();
            foreach (Process item in myProcesses)
            {
                try
                {
                    // ProcessName has no ".exe" extension, and the comparison is case-sensitive.
                    // Reading the name of a process that has already exited can throw, so the
                    // catch logs it and moves on to the next process.
                    if (item.ProcessName == strProcessName)
                    {
                        bFind = true;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.ToString());
                }
            }
            return bFind;
        }





    }
}
