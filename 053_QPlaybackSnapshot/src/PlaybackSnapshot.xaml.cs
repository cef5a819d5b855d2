/*
 * Lets the user choose a time range, captures a snapshot every ten seconds of it through
 * NVRRecordSnapshot, saves each one as a JPEG and lists thumbnails for browsing. The search button
 * fills m_SnapshotTimes on the UI thread and then starts the background worker. The worker reads
 * that list, writes files into m_SnapshotDir and adds each success to PlaybackSnapshotUIdata.List
 * through the dispatcher. The connection properties and PlaybackSnapshotUIdata must be set before
 * a search starts.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.IO;

using System.Windows.Controls;
using System.Windows.Media.Effects;

using System.Windows.Markup;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit;
using QPlaybackSnapshot.UIData;
using RecordSnapshot_Interop;

using QPlaybackSnapshot.Define;

namespace QPlaybackSnapshot
{
    //播放畫面截圖
    public partial class PlaybackSnapshot : UserControl
    {
        //截圖的網路IP
        public string IP { get; set; }
        //截圖的網路Account
        public string Account { get; set; }
        //截圖的網路Password
        public string Password { get; set; }
        //截圖的網路Port
        public int Port { get; set; }
        //截圖的Channel
        public int Channel { get; set;}

        //多線程處理截圖
        BackgroundWorker m_SnapshotWorker;
        //存放已經截圖的時間
        List<DateTime> m_SnapshotTimes;

        // 截圖儲存的資料夾
        string m_SnapshotDir;

        public PlaybackSnapshotUIData PlaybackSnapshotUIdata { get; set; }

        public delegate void CurrentDateTimeDelegate(DateTime time);
        public event CurrentDateTimeDelegate OnCurrentDateTime;

        public PlaybackSnapshot()
        {
            InitializeComponent();

            // Sits under the application base directory; the trailing backslash lets file names be
            // appended directly.
            m_SnapshotDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"playbacksnapshot\";

            m_SnapshotTimes = new List<DateTime>();

            m_SnapshotWorker = new BackgroundWorker();
            m_SnapshotWorker.DoWork += new DoWorkEventHandler(m_SnapshotWorker_DoWork);
            m_SnapshotWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_SnapshotWorker_RunWorkerCompleted);
        }

        public void Open()
        {
            this.Visibility = Visibility.Visible;
            childwindow_searchtime.WindowState = Xceed.Wpf.Toolkit.WindowState.Open;
        }



        /// <summary>
        /// Runs after DoWork ends and hides the busy indicator, however many snapshots succeeded.
        /// </summary>
        void m_SnapshotWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            busy_snapshot.Visibility = Visibility.Collapsed;
        }

        //多線程 執行截圖
        void m_SnapshotWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Enumerates the list built by button_searchsave_Click; a List changed during
            // enumeration throws, so it must not change while the worker runs.
            foreach (var time in m_SnapshotTimes)
            {
                NVRRecordSnapshot snapshot = new NVRRecordSnapshot();
                snapshot.IP = IP;
                snapshot.Port = Port;
                snapshot.Account = Account;
                snapshot.Password = Password;
                snapshot.Channel = Channel;

                // Second-level names stay distinct because the times are ten seconds apart; a time
                // of 13:05:20 yields a name ending in _130520.jpeg.
                string filename = m_SnapshotDir + time.ToString("yyyyMMdd_HHmmss") + ".jpeg";
                if(!snapshot.Snapshot(time, filename))
                {
                    System.Diagnostics.Trace.WriteLine("NVRRecordSnapshot Error:" + snapshot.Error);
                }
                else
                    Dispatcher.Invoke(new Action(() => 
                    {
                        // Runs on the UI thread, where the bound list lives and where the
                        // thumbnail BitmapImage must be created to be shown; Invoke blocks the
                        // worker until the item is added.
                        PlaybackSnapshotUIdata.List.Add(new SnapshotData(filename, time));
                    }));

                // Counts failed captures too, so the progress reaches SnapshotCount when the loop
                // ends.
                PlaybackSnapshotUIdata.SnapshotProgress++;
            }
        }

        //搜尋相關事件
        private void button_searchsave_Click(object sender, RoutedEventArgs e)
        {
            // With an empty or reversed range nothing is captured and the window just closes.
            if (PlaybackSnapshotUIdata.End > PlaybackSnapshotUIdata.Begin)
            {
                try
                {
                    image_show.Source = null;
                    PlaybackSnapshotUIdata.List.Clear();
                    m_SnapshotTimes.Clear();
                    PlaybackSnapshotUIdata.SnapshotProgress = 0;

                    // Old JPEGs are deleted so the folder holds only this search; any error here
                    // is only traced and the capture still goes ahead.
                    if (Directory.Exists(m_SnapshotDir))
                    {
                        string[] files = Directory.GetFiles(m_SnapshotDir, "*jpeg");
                        foreach (string file in files)
                        {
                            File.Delete(file);
                        }
                    }
                    Directory.CreateDirectory(m_SnapshotDir);

                }
                catch (System.Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }

                // Begin is always included and End only if it falls on a ten-second step: 10:00:00
                // to 10:00:25 gives 10:00:00, 10:00:10 and 10:00:20.
                for (DateTime time = PlaybackSnapshotUIdata.Begin; time <= PlaybackSnapshotUIdata.End; time = time.AddSeconds(10))
                {
                    m_SnapshotTimes.Add(time);
                }

                busy_snapshot.Visibility = Visibility.Visible;

                PlaybackSnapshotUIdata.SnapshotCount = m_SnapshotTimes.Count;
                m_SnapshotWorker.RunWorkerAsync();
            }

            childwindow_searchtime.Close();
        }

        private void button_searchcancel_Click(object sender, RoutedEventArgs e)
        {
            childwindow_searchtime.Close();
        }

        private void listbox_snapshot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SnapshotData data = listbox_snapshot.SelectedItem as SnapshotData;

            if (data != null)
            {
                // Decodes at full size, unlike the 200-pixel thumbnail built in SnapshotData.
                MemoryStream stream = new MemoryStream();
                BitmapImage bitmapimage = new BitmapImage();
                byte[] bytes = File.ReadAllBytes(data.FullName);
                stream.Write(bytes, 0, bytes.Length);
                stream.Position = 0;
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = stream;
                bitmapimage.EndInit(); 

                image_show.Source = bitmapimage;
            }

        }

        //關閉
        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            // The time is reported only when there is a subscriber and a selected snapshot; the
            // control hides either way.
            if(OnCurrentDateTime != null)
            {
                SnapshotData data = listbox_snapshot.SelectedItem as SnapshotData;

                if (data != null)
                {
                    OnCurrentDateTime(data.Time);
                }
            }
            this.Visibility = Visibility.Collapsed;
        }

        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            childwindow_searchtime.Show();
        }


    }
}
