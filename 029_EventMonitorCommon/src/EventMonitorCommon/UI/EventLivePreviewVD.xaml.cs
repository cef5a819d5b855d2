/*
 * Opens an event's live camera stream just long enough to save one snapshot, then closes it and
 * reports the image path. On load it configures the decoder from NewLiveData.Live and opens the
 * stream. The first login-success report saves the current frame to the PreviewLive snapshot file
 * and starts a worker that waits a few seconds and closes the stream. When the worker finishes,
 * the control hides itself, stores the path on NewLiveData.SnapshotPath and raises OnSnapshotOK.
 * The worker, the unload handler and the property callback share m_Lock, so only one of them
 * closes the decoder at a time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EventMonitorCommon.Define;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.IO;
using AxVideoDecoderLib;

namespace EventMonitorCommon.UI
{
    #region EventLivePreviewVD
    
    /// <summary>
    /// EventLivePreviewVD.xaml 的互動邏輯
    /// </summary>
    public partial class EventLivePreviewVD : UserControl
    {
        #region var
        /// <summary>
        /// The property is registered under the name NewLiveData. Its callback acts only when the
        /// new value is null, and then it closes the stream.
        /// </summary>
        public static readonly DependencyProperty NewLiveDataPoperty = DependencyProperty.Register("NewLiveData", typeof(EventData), typeof(EventLivePreviewVD),
                                     new PropertyMetadata(null, new PropertyChangedCallback(NewLiveDataPopertyChange)));
        /// <summary>
        /// UserControl_Loaded copies these from NewLiveData.PreviewLive. The login handler uses
        /// them later to save the frame, and the completion handler uses them to check for the
        /// file.
        /// </summary>
        private string m_FullFileName;
        private string m_Folder;
        /// <summary>
        /// Its completion handler changes Visibility, so it runs on the context of whichever thread
        /// called RunWorkerAsync.
        /// </summary>
        private BackgroundWorker m_ThreadClose;
        private DateTime m_CloseTime;
        /// <summary>
        /// Each user takes the lock with TryEnter, so a path that finds it held skips its close
        /// instead of waiting.
        /// </summary>
        private object m_Lock;
        /// <summary>
        /// Set on the first login success and never cleared in this class. Each control therefore
        /// saves at most one snapshot and starts the worker at most once, because calling
        /// RunWorkerAsync while it is busy would throw.
        /// </summary>
        private bool m_IsOpen;
        #endregion

        public delegate void SnapshotOKDelegate(EventLivePreviewVD sender);

        #region property
        public EventData NewLiveData
        {
            get{ return (EventData)GetValue(NewLiveDataPoperty);}
            set {SetValue(NewLiveDataPoperty, value);}
        }
        public event SnapshotOKDelegate OnSnapshotOK;
        #endregion
        
        public EventLivePreviewVD()
        {
            InitializeComponent();
            m_Lock = new object();
            m_ThreadClose = new BackgroundWorker();
            m_ThreadClose.DoWork += new DoWorkEventHandler(m_ThreadClose_DoWork);
            m_ThreadClose.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ThreadClose_RunWorkerCompleted);
        }

        #region Thread  
        /// <summary>
        /// Hides the control even when no snapshot exists. The path and OnSnapshotOK are given out
        /// only if NewLiveData is still set and the file was written.
        /// </summary>
        private void m_ThreadClose_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Visibility = Visibility.Hidden;
            if (NewLiveData != null && File.Exists(m_FullFileName))
            {
                NewLiveData.SnapshotPath = m_FullFileName;
                if (OnSnapshotOK != null)
                    OnSnapshotOK(this);
            }      
        }

        private void m_ThreadClose_DoWork(object sender, DoWorkEventArgs e)
        {
            DateTime t = DateTime.Now;
            // Waits 3000 ms when the tick count is even and 4000 ms when it is odd; for example,
            // ticks ending in 6 give 3000.
            Thread.Sleep(t.ToLocalTime().Ticks % 2 == 0 ? 3000 : 4000);
            try
            {
                // If the unload handler or the property callback holds the lock, this close is
                // skipped.
                if (Monitor.TryEnter(m_Lock))
                {
                    try
                    {
                        this.vd.get_LiveClose(0);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("EventMonitor " + ex.Message);
                        Trace.WriteLine("EventMonitor " + ex.StackTrace.ToString());
                    }
                    finally
                    {
                        Monitor.Exit(m_Lock);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("EventMonitor " + ex.Message);
                Trace.WriteLine("EventMonitor " + ex.StackTrace.ToString());
            }
        }
        #endregion

        #region vd event 
        private void vd_OnLiveInfo(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e)
        {
            try
            {
                // m_IsOpen stops a later login-success report, such as one after the auto-relogin
                // enabled on load, from saving again or restarting the busy worker.
                if (!m_IsOpen && e.theInfo.Contains("Status=Login success"))
                {
                    m_IsOpen = true;
                    this.vd.get_SetFolderPath(0, 0, m_Folder);
                    this.vd.get_SaveCurrentImage(0, m_FullFileName, 0);
                    m_ThreadClose.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("EventMonitor " + ex.Message);
                Trace.WriteLine("EventMonitor " + ex.StackTrace.ToString());
            }
        }
        #endregion

        #region UI event
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Trace.WriteLine("EventMonitor UserControl_Loaded " + DateTime.Now.ToLocalTime().Ticks);
                if (this.NewLiveData != null)
                {

                    // CanOpen is cleared before opening, so a second control given the same
                    // PreviewLive stays hidden and opens no second stream.
                    if(this.NewLiveData.PreviewLive.CanOpen)
                    {
                        this.NewLiveData.PreviewLive.CanOpen = false;
                        m_Folder = this.NewLiveData.PreviewLive.SnapshotFolder;
                        m_FullFileName = this.NewLiveData.PreviewLive.SnapshotFullname;
                        // Builds the path from Live.IP with the channel number appended; for
                        // example, Channel 2 gives a path ending in /pc/ch2.
                        string path = "rtsp://" + NewLiveData.Live.IP + "/live/video/h264/pc/ch" + NewLiveData.Live.Channel; ;


                        // Closes any earlier session before the new settings are applied.
                        this.vd.get_LiveClose(0);
                        this.vd.get_SetTransferMethod(0, "TCP");
                        this.vd.get_SetStreamFormat(0, NewLiveData.Live.Format);
                        this.vd.get_SetResolution(0, NewLiveData.Live.Resolution);
                        this.vd.get_SetMobilePath(0, 0);
                        this.vd.get_SetAutoRelogin(0, 3, 3000);
                        this.vd.get_ShowErrorMsg(0, 0, 0);
                        this.vd.get_SetRtspPath(0, path);
                        this.vd.get_SetOverlayFlag(0, 0);
                        this.vd.get_SetTimeout(0, 1, 5000);
                        this.vd.get_SetSingleChannel(0, NewLiveData.Live.Channel);

                        // The snapshot is not taken here. vd_OnLiveInfo takes it once the decoder
                        // reports login success.
                        this.vd.get_LiveOpen(0, "", NewLiveData.Live.Port, NewLiveData.Live.Account, NewLiveData.Live.Password);
                    }
                    else
                        this.Visibility = Visibility.Hidden;
                }
                else
                    this.Visibility = Visibility.Hidden;

                Trace.WriteLine("EventMonitor UserControl_Loaded 1 "  + DateTime.Now.ToLocalTime().Ticks);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("EventMonitor " + ex.Message);
                Trace.WriteLine("EventMonitor " + ex.StackTrace.ToString());
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Trace.WriteLine("EventMonitor UserControl_Unloaded 1 " +DateTime.Now.ToLocalTime().ToString());
                bool locked = false;
                try
                {
                    // The decoder is disposed only when the lock was free. locked records whether
                    // finally must release it.
                    if (locked = Monitor.TryEnter(m_Lock))
                    {
                        this.vd.get_LiveClose(0);
                        this.vd.Dispose();
                        Trace.WriteLine("EventMonitor UserControl_Unloaded 2 " +DateTime.Now.ToLocalTime().ToString());
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("EventMonitor " + ex.Message);
                    Trace.WriteLine("EventMonitor " + ex.StackTrace.ToString());
                }
                finally
                {
                    if (locked)
                        Monitor.Exit(m_Lock);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("EventMonitor " + ex.Message);
                Trace.WriteLine("EventMonitor " + ex.StackTrace.ToString());
            }
         }


        /// <summary>
        /// Acts only when the value changes to null, and then closes the stream if no other path
        /// holds the lock. A new non-null value does not reopen anything, because opening happens
        /// only in UserControl_Loaded.
        /// </summary>
        private static void NewLiveDataPopertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            EventLivePreviewVD edit = (EventLivePreviewVD)obj;

            if (edit != null)
            {
                if (edit.NewLiveData == null)
                {
                    if (Monitor.TryEnter(edit.m_Lock))
                    {
                        try
                        {
                            edit.vd.get_LiveClose(0);
                            Trace.WriteLine("EventMonitor aa.NewLiveData == null");
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("EventMonitor " + ex.Message);
                            Trace.WriteLine("EventMonitor " + ex.StackTrace.ToString());
                        }
                        finally
                        {
                            Monitor.Exit(edit.m_Lock);
                        }
                    }  
                }

            }
        }

        #endregion

    }
    

    #endregion
}
