/*
 * Lists a day's recorded events from a device and queues backup jobs for chosen events or a typed
 * time range, then downloads the queue one job at a time. Setting the address or changing the
 * calendar date starts m_Thread, which fills BackupEvents and then rebuilds the event-name filter.
 * Each add handler appends CQBackupListData items to BackupList and starts m_Thread_Download if it
 * is idle. That worker opens the head of the queue on ax and polls progress each second. It waits
 * until ax_OnPlaybackInfo moves the job into the Download state, and it removes the job once
 * progress reaches 100. m_Backup_1UI comes from the DataContext and must be set before any of this
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayBack.UIData;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;
using PlayBack.Define;
using PlayBack.CGI;
using System.Windows.Data;

namespace PlayBack
{
  public partial class Backup_1 : UserControl
  {
    /// <summary>
    /// One dialog instance is shared by all three add handlers.
    /// </summary>
    System.Windows.Forms.FolderBrowserDialog folder = new System.Windows.Forms.FolderBrowserDialog();
    
    Backup_1UI m_Backup_1UI;
    /// <summary>
    /// Loads the event list for the calendar's current date.
    /// </summary>
    BackgroundWorker m_Thread;
    /// <summary>
    /// Works through BackupList until it is empty; then it exits and is restarted by the next add.
    /// </summary>
    BackgroundWorker m_Thread_Download;
    /// <summary>
    /// The job currently open; written by the download worker and by ax_OnPlaybackInfo. Null means
    /// no job is open.
    /// </summary>
    CQBackupListData m_CurrentDownload;
    CGIFunction m_CGI = new CGIFunction();
    bool m_IsNVR;
    public Backup_1()
    {
      InitializeComponent();
      m_Thread = new BackgroundWorker();
      m_Thread.DoWork +=new DoWorkEventHandler(m_Thread_DoWork);
      m_Thread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_Thread_RunWorkerCompleted);

      m_Thread_Download = new BackgroundWorker();
      m_Thread_Download.DoWork += new DoWorkEventHandler(m_Thread_Download_DoWork);
    }
    

    /// <summary>
    /// Polling loop, one pass per second. With no open job, it opens the first queued job. With an
    /// open job, it reads progress, but only after the job reaches the Download state. When
    /// progress is 100, it closes the job and dequeues it. When there is no open job and the queue
    /// is empty, the loop ends. An exception is traced, and the loop retries after three seconds
    /// instead of ending.
    /// </summary>
    void m_Thread_Download_DoWork(object sender, DoWorkEventArgs e)
    {
      while (true)
      {
        try
        {

          if (m_CurrentDownload == null && m_Backup_1UI.BackupList.Count > 0)
          {
            m_CurrentDownload = m_Backup_1UI.BackupList.First();
            ax.get_SetDownloadPBConfig(0, 1, 1920, 1080, 0);
            System.IO.FileInfo info = new System.IO.FileInfo(m_CurrentDownload.File);
            // The directory, with a trailing backslash, and the bare file name are passed as
            // separate arguments.
            ax.get_SetFilePathName(0, 3, info.DirectoryName + @"\", info.Name);
            // Turns the channel number into a single-bit mask: channel 1 gives 1 and channel 3
            // gives 4.
            int channel = (int)Math.Pow(2, m_CurrentDownload.Channel - 1);
            ax.get_SetDownloadPBConfig(0, 4, 1, 0, 0);
            ax.get_BackupDataOpen(0, m_CurrentDownload.Account, m_CurrentDownload.Password, m_CurrentDownload.IP, m_CurrentDownload.Port, channel, 0xFF,
              m_CurrentDownload.Begin.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo),
              m_CurrentDownload.End.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo), 0);
          }
          else if (m_CurrentDownload != null)
          {
            if (m_CurrentDownload.State == CQBackupListData.States.Download)
            {
              m_CurrentDownload.DownloadProgress = ax.get_BackupDataPercent(0);
            }
            // The job stays at the head of the queue until this point, so the next pass cannot
            // reopen it.
            if (m_CurrentDownload.DownloadProgress == 100)
            {
              ax.get_BackupDataClose(0);
              // BackupList is bound to the UI, so removal runs on the dispatcher. Clearing
              // m_CurrentDownload afterwards lets the next pass take the new head.
              this.Dispatcher.Invoke(new Action(() => { m_Backup_1UI.BackupList.Remove(m_CurrentDownload); }));
              m_CurrentDownload = null;
             }
          }
          else 
          {
            m_CurrentDownload = null;
            break;
          }
          System.Threading.Thread.Sleep(1000);
        }
        catch (Exception ex)
        {
          System.Diagnostics.Trace.WriteLine(ex.Message);
          System.Diagnostics.Trace.WriteLine(ex.StackTrace);
          System.Threading.Thread.Sleep(3000);
        }
      }
    }

    /// <summary>
    /// Runs after the event list loads. The filter always holds "All". Distinct upper-cased names
    /// are added only when there are at least two, because with a single name filtering would
    /// change nothing. Selecting index 0 resets the view filter through SelectionChanged.
    /// </summary>
    void m_Thread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      combobox_eventsfilter.Items.Clear();
      combobox_eventsfilter.Items.Add("All");
      var names = m_Backup_1UI.BackupEvents.GroupBy(x => x.Name.ToUpperInvariant());
      if (names.Count() > 1)
      {
        foreach (var item in names)
        {
          combobox_eventsfilter.Items.Add(item.Key);
        }
      }
      combobox_eventsfilter.SelectedIndex = 0;
      m_Backup_1UI.IsBusy = false;
    }

    /// <summary>
    /// BackupEvents and the calendar are read and changed through Dispatcher.Invoke, so the worker
    /// never touches them directly. The device query itself runs off the UI thread.
    /// </summary>
    void m_Thread_DoWork(object sender, DoWorkEventArgs e)
    {
      List<CQEventData> ll;
      DateTime date = DateTime.MinValue;
      this.Dispatcher.Invoke(new Action(() => { m_Backup_1UI.BackupEvents.Clear(); }));
      this.Dispatcher.Invoke(new Action(() => { date = calendar.CurrentDate; }));
      m_CGI.GetEventDataOneDay(date, out ll,m_IsNVR);
      int i = 0;
      // The lambda captures i. Invoke is synchronous, so each call reads ll[i] before the loop
      // increments i.
      Action backup=()=>{m_Backup_1UI.BackupEvents.Add(ll[i]);};
      for (i = 0; i < ll.Count; i++)
      {
         this.Dispatcher.Invoke(backup);
      }
    }

    /// <summary>
    /// Copies the connection fields into this control's own CGIFunction rather than keeping cgi. If
    /// a load is already running, no new one starts, and the new address takes effect on the next
    /// load.
    /// </summary>
    public void SetAddress(CGIFunction cgi, bool isnvr, DateTime datetime)
    {
      this.Dispatcher.Invoke(new Action(() => { checkbox_backupevent_selectall.IsChecked = false; }));
      this.m_CGI.IP = cgi.IP;
      this.m_CGI.Port = cgi.Port;
      this.m_CGI.Password = cgi.Password;
      this.m_CGI.Username = cgi.Username;
      this.m_CGI.Channel = cgi.Channel;
      m_IsNVR = isnvr;
      m_Backup_1UI.CurrentDateTime = datetime;
      if(m_Thread.IsBusy==false)
      {
        m_Backup_1UI.IsBusy=true;
        m_Thread.RunWorkerAsync();
      }
    }
    /// <summary>
    /// Used as the output folder when the dialog returns OK with an empty path.
    /// </summary>
    public string DefaultBackupDir { get; set; }
    /// <summary>
    /// A message containing "Backup success" or "Backup No record data" moves the open job to
    /// Download, which lets the download worker start polling its progress. Any other message is
    /// only traced.
    /// </summary>
    void ax_OnPlaybackInfo(object sender, AxValteNex._IAMCCtrlEvents_OnPlaybackInfoEvent e)
    {
      System.Diagnostics.Trace.WriteLine("ax_OnPlaybackInfo: " + e.info);
      if (e.info.Contains("Backup success"))
      {
        m_CurrentDownload.State = CQBackupListData.States.Download;
      }
      else if(e.info.Contains("Backup No record data"))
        m_CurrentDownload.State = CQBackupListData.States.Download;
      else
      {
        System.Diagnostics.Trace.WriteLine(e.info);
      }
    }
    void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // The handler is attached on Loaded, so playback info arrives only after the control is
      // loaded.
      ax.OnPlaybackInfo += new AxValteNex._IAMCCtrlEvents_OnPlaybackInfoEventHandler(ax_OnPlaybackInfo);
    }

    /// <summary>
    /// A range is queued only if there are days with recordings, end is later than start, and the
    /// range overlaps those days. With recordings on the 19th only, a range on the 20th is rejected.
    /// </summary>
    private void button_manualbackup_add_Click(object sender, RoutedEventArgs e)
    {
      if (calendar.Blockouts.Count <= 0)
      {
        System.Windows.MessageBox.Show("No Record data");
        return;
      }
      if (m_Backup_1UI.ManulBackup_EndTime <= m_Backup_1UI.ManulBackup_StartTime)
      {
        System.Windows.MessageBox.Show("Backup time is not corrent");
        return;
      }

      // Adding one day to the latest recorded day covers that whole day. A start at or after that
      // point lies past every recording.
      if (calendar.Blockouts.Max().AddDays(1) <= m_Backup_1UI.ManulBackup_StartTime)
      {
        System.Windows.MessageBox.Show("Backup begin time is not corrent");
        return;   
      }
      if (calendar.Blockouts.Min() > m_Backup_1UI.ManulBackup_EndTime)
      {
        System.Windows.MessageBox.Show("Backup end time is not corrent");
        return;
      }
      
      // Each check returns early, so the folder dialog opens only for a range that passes all of
      // them.
      if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        CQBackupListData newone = new CQBackupListData();
        newone.Channel = m_CGI.Channel;
        newone.Begin = m_Backup_1UI.ManulBackup_StartTime;
        newone.End = m_Backup_1UI.ManulBackup_EndTime;
        newone.IP = m_CGI.IP;
        newone.Port = m_CGI.Port;
        if (string.IsNullOrEmpty(folder.SelectedPath))
        {
          // Names the file after the range as beginning_end in yyyyMMddHHmmss with invariant
          // digits, for example 20xx…_20xx….avc, inside the chosen or default folder.
          newone.File = string.Format("{0}\\{1}_{2}.avc", DefaultBackupDir, newone.Begin.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo), newone.End.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
        }
        else
          newone.File = string.Format("{0}\\{1}_{2}.avc", folder.SelectedPath, newone.Begin.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo), newone.End.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
        newone.Account = m_CGI.Username;
        newone.Password = m_CGI.Password;
        m_Backup_1UI.BackupList.Add(newone);
        // Starting the worker only when idle keeps a single consumer on the queue. A running
        // worker picks up the new item on its next pass.
        if (!m_Thread_Download.IsBusy)
        {
          m_Thread_Download.RunWorkerAsync();
        }
      }
    }

    private void calendar_OnCurrentDateChange(object sender, RoutedEventArgs e)
    {
      if (m_Thread.IsBusy==false)
      {
        m_Backup_1UI.IsBusy=true;
        m_Thread.RunWorkerAsync();
      }
    }

    /// <summary>
    /// Both sides are upper-cased, so names are matched case-insensitively. A non-string selection,
    /// such as null while the items are cleared, leaves the current filter in place.
    /// </summary>
    private void combobox_eventsfilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (combobox_eventsfilter.SelectedItem is string)
      {
        string filter = combobox_eventsfilter.SelectedItem as string;
        System.ComponentModel.ICollectionView view = CollectionViewSource.GetDefaultView(m_Backup_1UI.BackupEvents);
        view.Filter = (o) =>
            {
              CQEventData c = o as CQEventData;
              if (filter == "All")
                return true;
              return filter.ToUpperInvariant() == c.Name.ToUpperInvariant();
            };        
      }
    }

    /// <summary>
    /// Each button's DataContext is the event row it sits on.
    /// </summary>
    private void button_eventbackup_add_Click(object sender, RoutedEventArgs e)
    {
      Button btn = sender as Button;
      CQEventData evt = btn.DataContext as CQEventData;

      if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        CQBackupListData newone = new CQBackupListData();
        newone.IP = m_CGI.IP;
        newone.Port = m_CGI.Port;
        newone.Channel = m_CGI.Channel;
        // The job spans PreAlarm seconds before the event to PostAlram seconds after it. An event
        // at 10:00:00 with 5 and 10 gives 09:59:55 to 10:00:10.
        newone.Begin = evt.Time.AddSeconds(-m_Backup_1UI.PreAlarm);
        newone.End = evt.Time.AddSeconds(m_Backup_1UI.PostAlram);
        newone.Account = m_CGI.Username;
        newone.Password = m_CGI.Password;
        if (string.IsNullOrEmpty(folder.SelectedPath))
        {
          newone.File = string.Format("{0}\\{1}_{2}.avc", DefaultBackupDir, newone.Begin.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo), newone.End.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
        }
        else
          newone.File = string.Format("{0}\\{1}_{2}.avc", folder.SelectedPath, newone.Begin.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo), newone.End.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
        newone.IP = m_CGI.IP;
        m_Backup_1UI.BackupList.Add(newone);
        if (!m_Thread_Download.IsBusy)
        {
          m_Thread_Download.RunWorkerAsync();
        }
      }
    }

    private void checkbox_backupevent_selectall_Click(object sender, RoutedEventArgs e)
    {
      // An indeterminate check box counts as unchecked.
      CheckBox chk = sender as CheckBox;    
      for (int i = 0; i < m_Backup_1UI.BackupEvents.Count; i++)
      {
        m_Backup_1UI.BackupEvents[i].IsSelected = chk.IsChecked ?? false;
      }
    }

    private void button_backupevent_select_Click(object sender, RoutedEventArgs e)
    {
      // The && short-circuits, so the folder dialog opens only when at least one event is
      // selected.
      if (m_Backup_1UI.BackupEvents.Any(x => x.IsSelected) && folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        // Every selected event becomes its own job in the same folder. The worker starts once,
        // after all jobs are queued.
        for (int i = 0; i < m_Backup_1UI.BackupEvents.Count; i++)
        {
          CQEventData evt=m_Backup_1UI.BackupEvents[i];
          if(evt.IsSelected)
          {
            CQBackupListData newone = new CQBackupListData();
            newone.IP = m_CGI.IP;
            newone.Port = m_CGI.Port;
            newone.Channel = m_CGI.Channel;
            newone.Begin = evt.Time.AddSeconds(-m_Backup_1UI.PreAlarm);
            newone.End = evt.Time.AddSeconds(m_Backup_1UI.PostAlram);
            newone.Account = m_CGI.Username;
            newone.Password = m_CGI.Password;
            if (string.IsNullOrEmpty(folder.SelectedPath))
            {
              newone.File = string.Format("{0}\\{1}_{2}.avc", DefaultBackupDir, newone.Begin.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo), newone.End.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
            }
            else
              newone.File = string.Format("{0}\\{1}_{2}.avc", folder.SelectedPath, newone.Begin.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo), newone.End.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
            newone.IP = m_CGI.IP;
            m_Backup_1UI.BackupList.Add(newone);

          }
        }



        if (!m_Thread_Download.IsBusy)
        {
          m_Thread_Download.RunWorkerAsync();
        }
      }
    }

    private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Any DataContext that is not a Backup_1UI leaves the field null.
      m_Backup_1UI = e.NewValue as Backup_1UI;
    }
  }
}
