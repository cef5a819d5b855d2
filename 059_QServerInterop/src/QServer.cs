/*
 * Supervises one recorder session per stream URL and reports its state to listener lists.
 * AddRecord builds a session entry and fills its recorder arguments through InternalAddRecord,
 * then starts it. The entry is stored in a URL-keyed map that every public method and the
 * background loop share under one lock. A loop started by the constructor wakes about once a
 * second to do several jobs. It turns each recorder message into a status and restarts sessions
 * that are unhealthy, outside their timer window or blocked by a full disk. It also deletes old
 * files on overwrite partitions, forwards captured events and drops failed sessions. A resumed
 * session that reaches RecordEnd is queued into a second map, which a second worker drains by
 * converting the camera's own recording for the gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using QRecordComponent.DB.Define;
using IQRecordService;
using QReocrdDB.Fix;
using QRecordUIDB.Define;
using QRecordComponent.DB;
using System.Xml.Linq;
using System.Threading;
using System.IO;
using QCommon.Log;
using System.Diagnostics;

namespace QServer_Interop
{
    /// <summary>
    /// Public methods may be called from any thread. Each one takes m_RecordMapLock, so a call
    /// waits while the supervision loop is in the middle of a pass.
    /// </summary>
    public class QServer
    {
        /// <summary>
        /// Guards m_EdgaeMap, the queue of sessions waiting for gap recovery. The queue is keyed by
        /// stream URL, so a stream is queued at most once at a time. The loop fills it and the edge
        /// worker empties it.
        /// </summary>
        private object m_EdgaeMapLock = new object();
        private Dictionary<string, Define.MangerData> m_EdgaeMap = new Dictionary<string, Define.MangerData>();
        /// <summary>
        /// These lists are only read here, and each listener's Push is called. RecordStateEvents
        /// get the stream on each status change, HDDEvents get the drive status list,
        /// OverwriteEvents get the stream and file after a deletion, and DeviceTriggerEvents get
        /// the camera and its captured events.
        /// </summary>
        public List<IQRecordManager_RecordState> RecordStateEvents { get; set; }
        public List<IQRecordManager_HDD> HDDEvents { get; set; }
        public List<IQRecordManager_Overwrite> OverwriteEvents { get; set; }
        public List<IQRecordManager_Trigger> DeviceTriggerEvents { get; set; }

        /// <summary>
        /// Guards m_RecordMap and m_OverWritePartitions. The loop holds it for a whole pass, and
        /// CheckAllDisk takes it again inside that pass; Monitor allows this because the owning
        /// thread may re-enter.
        /// </summary>
        private Object m_RecordMapLock;
        /// <summary>
        /// Holds one session entry per stream URL. Entries leave only when the loop finds their
        /// status is Fail, or when FoceClearAllRecordStream empties the map.
        /// </summary>
        private Dictionary<string, Define.MangerData> m_RecordMap;

        /// <summary>
        /// A single BackgroundWorker that runs the supervision loop, not a pool of threads.
        /// </summary>
        private BackgroundWorker m_ThreadPool;
        private Object m_CurrentDataLock;

        private bool m_IsExit;
        /// <summary>
        /// The OnGetAllRecordSaveDir handler fills this with a count per drive root name. The count
        /// is used in place of the session count when CheckAllDisk works out how much space a drive
        /// needs.
        /// </summary>
        private Dictionary<string, int> m_AllSaveCount = new Dictionary<string, int>();

        /// <summary>
        /// The handler receives the dictionary by ref after CheckAllDisk has cleared it, and adds
        /// the counts to it.
        /// </summary>
        public delegate void GetAllRecordSaveDirDelegate(ref Dictionary<string, int> data);
        public event GetAllRecordSaveDirDelegate OnGetAllRecordSaveDir;

        public delegate void GetAllRecordSaveDir1Delegate(string root, out int count);
        public event GetAllRecordSaveDir1Delegate OnGetAllRecordSaveDir1;

        /// <summary>
        /// Space reserved per channel, in bytes. A drive counts as low when its real free space is
        /// at most the number of channels times this value.
        /// </summary>
        public long ChannelMinSpace { get; set; }

        /// <summary>
        /// Drive roots on which low space triggers deletion of old files instead of marking the
        /// drive full. The whole list is replaced by UpdateOverWritePartition.
        /// </summary>
        private List<string> m_OverWritePartitions;

        /// <summary>
        /// Raised by the loop with a camera and its new events. The same list object is cleared and
        /// refilled for the next entry, so a handler that keeps the events must copy them.
        /// </summary>
        public delegate void EventTriggerDelegate(CameraData stream,List<CQEventManagerData> datas );
        public event EventTriggerDelegate OnEventTrigger;

        /// <summary>
        /// The supervision loop starts at once. It can therefore run before the caller has added
        /// any listeners, and pushes made then reach no one.
        /// </summary>
        public QServer()
        {
            this.RecordStateEvents = new List<IQRecordManager_RecordState>();
            this.HDDEvents = new List<IQRecordManager_HDD>();
            this.OverwriteEvents = new List<IQRecordManager_Overwrite>();
            this.DeviceTriggerEvents = new List<IQRecordManager_Trigger>();
            m_OverWritePartitions = new List<string>();
            this.m_RecordMapLock = new object();
            this.m_CurrentDataLock = new object();
            ChannelMinSpace = 50;
            // 50 × 1,048,576 gives a default of 52,428,800 bytes per channel.
            ChannelMinSpace *= 1024 * 1024;
            this.m_RecordMap = new Dictionary<string, Define.MangerData>();
            this.m_ThreadPool = new BackgroundWorker();
            this.m_ThreadPool.DoWork += new DoWorkEventHandler(ThreadPool_DoWork);
            this.m_ThreadPool.RunWorkerAsync();

            // The edge worker is only wired here. The loop starts it when it queues an entry and
            // the worker is not busy.
            m_Thread_Edge = new BackgroundWorker();
            m_Thread_Edge.DoWork += new DoWorkEventHandler(m_Thread_Edge_DoWork);
        }

        private BackgroundWorker m_Thread_Edge;
        /// <summary>
        /// Pops one queued entry at a time. It holds the lock only while popping, so a long
        /// conversion never blocks the loop from queuing. It returns when the queue is empty, and
        /// the next enqueue starts it again.
        /// </summary>
        private void m_Thread_Edge_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                QServer_Interop.Define.MangerData data = null;
                System.Threading.Monitor.Enter(m_EdgaeMapLock);
                if (m_EdgaeMap.Count > 0)
                {
                    // Takes whichever entry the dictionary enumerates first; no particular order
                    // of streams is kept.
                    data = m_EdgaeMap.First().Value;
                    m_EdgaeMap.Remove(m_EdgaeMap.First().Key);
                }
                System.Threading.Monitor.Exit(m_EdgaeMapLock);

                if (data == null)
                {
                    break;
                }

                // A new converter is made for every entry. The entry is passed as the message
                // parameter so that mkv_OnOutMessage can find its stream, and Stop is called as
                // soon as Start returns.
                QRecordComponent.EdgeRecord.CQToMKV mkv = new QRecordComponent.EdgeRecord.CQToMKV();
                mkv.OnOutMessage += new QRecordComponent.EdgeRecord.CQToMKV.OutMessageDelegate(mkv_OnOutMessage);
                mkv.Start(data.Args_Edge, data);
                mkv.Stop();
            }
            
        }

        /// <summary>
        /// Maps converter states onto the stream's EdgeStatus. A state not listed leaves the status
        /// unchanged, but the percentage is still copied. A message whose Param is not a MangerData
        /// is ignored.
        /// </summary>
        void mkv_OnOutMessage(QRecordComponent.EdgeRecord.CQEdgeMessage msg)
        {
            QServer_Interop.Define.MangerData data = msg.Param as QServer_Interop.Define.MangerData;
            if (data != null)
            {
                switch (msg.State)
                {
                    case QRecordComponent.EdgeRecord.EdgeStates.Download: data.Stream.EdgeStatus = EdgeStatuss.Edging; break;
                    case QRecordComponent.EdgeRecord.EdgeStates.Complete: data.Stream.EdgeStatus = EdgeStatuss.Success; break;
                    case QRecordComponent.EdgeRecord.EdgeStates.Fail: data.Stream.EdgeStatus = EdgeStatuss.Fail; break;
                    case QRecordComponent.EdgeRecord.EdgeStates.Re_Edging: data.Stream.EdgeStatus = EdgeStatuss.ReEdging; break;
                    case QRecordComponent.EdgeRecord.EdgeStates.Pause: data.Stream.EdgeStatus = EdgeStatuss.Pause; break;
                }

                data.Stream.EdgePrecent = msg.Percent;
            }

        }

        /// <summary>
        /// Kills every recorder process by name, including the camera-recovery variant, and the
        /// recorders this program started (under Mono a recorder is a process named "mono"). A
        /// process that cannot be killed is only traced, so the other processes are still attempted.
        /// </summary>
        public static void KillAllReocord()
        {
            Process[] started;
            // The list of started processes is copied and cleared under its own lock. The kills
            // then run without holding that lock, and the same process objects are not killed
            // again on a later call.
            lock (Define.MangerData.Recorders)
            {
                started = Define.MangerData.Recorders.ToArray();
                Define.MangerData.Recorders.Clear();
            }
            // A started process that is also named QRecord_sd is met twice. Killing an exited
            // process throws, and that exception is only traced here.
            foreach (Process process in Process.GetProcessesByName("QRecord_sd").Concat(started))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception ec)
                {
                    Trace.WriteLine(ec.Message);
                }
            }

            foreach (Process process in Process.GetProcessesByName("QRecord_sd_Edge"))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception ec)
                {
                    Trace.WriteLine(ec.Message);
                }
            }
        }

        /// <summary>
        /// Drops every entry without calling Stop on it, so the loop no longer supervises those
        /// recorders. The edge queue is left unchanged.
        /// </summary>
        public void FoceClearAllRecordStream()
        {
            try
            {
                Monitor.Enter(this.m_RecordMapLock);
                
                this.m_RecordMap.Clear();
            }
            catch(Exception ec)
            {
                Trace.WriteLine(ec.Message);
            }
            finally
            {
                Monitor.Exit(this.m_RecordMapLock);
            }
        }

        /// <summary>
        /// Runs one supervision pass per second under m_RecordMapLock. The pass recomputes status
        /// with timeouts, runs deletions, removes failed entries, checks the disks and forwards
        /// events, and each stage feeds the next.
        /// </summary>
        private void ThreadPool_DoWork(object sender, DoWorkEventArgs e)
        {
            List<CQEventManagerData> datas = new List<CQEventManagerData>();
            DateTime last_checkalldisk = DateTime.MinValue;

            // Status is recomputed at most once every 500 ms. With the one-second sleep, a pass at
            // t=0 sets real_time, and the next pass at about t=1000 ms is over 500 ms later, so in
            // practice every pass recomputes.
            var real_time = DateTime.Now;
            // URLs to drop are gathered here and removed after the enumeration, because removing
            // from a Dictionary while enumerating it throws.
            List<string> clearurl = new List<string>();
            while (!m_IsExit)
            {
                var now = DateTime.Now;

                bool update_real_time = (now - real_time).TotalMilliseconds > 500;
                if (update_real_time)
                {
                    real_time = now;
                }

                //Revise Map Data
                clearurl.Clear();
                try
                {
                    Monitor.Enter(this.m_RecordMapLock);
                    foreach (KeyValuePair<string, Define.MangerData> item in this.m_RecordMap)
                    {
                        if (update_real_time)
                        {
                            // The status starts as Fail, so an entry with no recorder message yet,
                            // or with an unlisted state, is treated as failed. A Disconnected
                            // recorder still counts as Recording.
                            QRecordUIDB.Define.RecordStatuss real_record_status = QRecordUIDB.Define.RecordStatuss.Fail;
                            if (item.Value.Messgae != null)
                            {
                                switch (item.Value.Messgae.State)
                                {
                                    case QRecord_sd.RecordStates.Recording:
                                    case QRecord_sd.RecordStates.Disconnected:
                                        real_record_status = RecordStatuss.Recording;
                                        break;
                                    case QRecord_sd.RecordStates.Wait:
                                        real_record_status = RecordStatuss.Wait;
                                        break;
                                    case QRecord_sd.RecordStates.RecordEnd:
                                        real_record_status = RecordStatuss.RecordEnd;
                                        break;
                                    case QRecord_sd.RecordStates.Fail:
                                        real_record_status = RecordStatuss.Fail;
                                        break;
                                    default:
                                        Trace.WriteLine(item.Value.Stream.RecordStatus);
                                        break;
                                }
                            }

                            // For a stream removed by hand, Pause, Fail and HDDFullWait become
                            // Fail. A RecordEnd with a pending timeout is stopped and also becomes
                            // Fail. Other states stay as they are until the recorder ends.
                            if (item.Value.Stream.IsManualRemove == true)
                            {
                                switch (real_record_status)
                                {
                                    case RecordStatuss.Pause:
                                    case RecordStatuss.Fail:
                                    case RecordStatuss.HDDFullWait:
                                        real_record_status = RecordStatuss.Fail;
                                        break;
                                    case RecordStatuss.RecordEnd:
                                        if (item.Value.TimeOut != Define.MangerData.TimeOuts.None)
                                        {
                                            item.Value.Stop();
                                            real_record_status = RecordStatuss.Fail;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                // A pending timeout overrides the recorder's own state, so a
                                // stopped session shows Wait or HDDFullWait instead of its last
                                // message.
                                if (item.Value.TimeOut == Define.MangerData.TimeOuts.Wait)
                                {
                                    real_record_status = RecordStatuss.Wait;
                                }
                                else if (item.Value.TimeOut == Define.MangerData.TimeOuts.HDDFullWait)
                                {
                                    real_record_status = RecordStatuss.HDDFullWait;
                                }

                                // Timer mode on a drive that is not full. Inside the window, a
                                // Standby session is started and shows Pause for this pass.
                                // Outside the window, a Record session is stopped and reset to
                                // Standby, and the status is Pause either way.
                                if (item.Value.IsHDDFull == false && item.Value.Stream.RecordRecipe.RecordMode == RecordRecipeData.RecordModes.Timer)
                                {
                                    bool isok;

                                    if (item.Value.Stream.CheckTimerRecord(DateTime.Now, out isok))
                                    {
                                        if (item.Value.TimerRecord == Define.MangerData.TimerRecords.Standby)
                                        {
                                            // InternalAddRecord sets TimerRecord to Record, so
                                            // later passes inside the window do nothing more.
                                            InternalAddRecord(item.Value);
                                            real_record_status = RecordStatuss.Pause;
                                        }
                                        else if (item.Value.TimerRecord == Define.MangerData.TimerRecords.Record)
                                        {

                                        }
                                    }
                                    else
                                    {
                                        if (item.Value.TimerRecord == Define.MangerData.TimerRecords.Record)
                                        {
                                            item.Value.Stop();
                                            item.Value.TimeOut = Define.MangerData.TimeOuts.None;
                                            item.Value.TimerRecord = Define.MangerData.TimerRecords.Standby;
                                        }
                                        else
                                        {
                                        }
                                        real_record_status = RecordStatuss.Pause;
                                    }

                                }
                            }

                            // Fail and Pause skip health handling. With no timeout, a full disk
                            // leads to HDDFullWait and an unhealthy recorder leads to Wait, with a
                            // retry 30 s later. For example, a failure at 10:00:00 is retried on
                            // the first pass after 10:00:30.
                            if ((real_record_status != RecordStatuss.Fail) && (real_record_status != RecordStatuss.Pause))
                            {
                                if (item.Value.TimeOut == Define.MangerData.TimeOuts.None)
                                {
                                    if ((item.Value.IsHealhty() == false) || item.Value.IsHDDFull == true)
                                    {
                                        item.Value.Stop();
                                        if (item.Value.IsHDDFull == true)
                                        {
                                            item.Value.TimeOut = Define.MangerData.TimeOuts.HDDFullWait;
                                        }
                                        else
                                        {
                                            item.Value.TimeOut = Define.MangerData.TimeOuts.Wait;
                                            item.Value.NextConnectTime = DateTime.Now.AddSeconds(30);
                                        }
                                    }
                                }
                                else if (item.Value.TimeOut == Define.MangerData.TimeOuts.Wait)
                                {
                                    if (item.Value.IsHDDFull == true)
                                    {
                                        // A disk that fills during Wait switches the timeout to
                                        // HDDFullWait, so no retry runs until space returns.
                                        item.Value.TimeOut = Define.MangerData.TimeOuts.HDDFullWait;
                                        real_record_status = RecordStatuss.HDDFullWait;
                                    }
                                    else
                                    {
                                        if (DateTime.Now > item.Value.NextConnectTime)
                                        {
                                            // MaxValue blocks any further retry until a new Wait
                                            // sets a real time.
                                            item.Value.NextConnectTime = DateTime.MaxValue;
                                            item.Value.TimeOut = Define.MangerData.TimeOuts.None;
                                            InternalAddRecord(item.Value);
                                        }
                                    }
                                }
                                else if (item.Value.TimeOut == Define.MangerData.TimeOuts.HDDFullWait)
                                {
                                    // Restarts the session as soon as CheckAllDisk clears
                                    // IsHDDFull on its drive. Until then it stays stopped.
                                    if (item.Value.IsHDDFull == false)
                                    {
                                        item.Value.NextConnectTime = DateTime.MaxValue;
                                        item.Value.TimeOut = Define.MangerData.TimeOuts.None;
                                        InternalAddRecord(item.Value);
                                    }
                                    else
                                    {
                                    }
                                }
                            }
                            // Acting only on a change means listeners are pushed, and the
                            // recording marks cleared, once per transition rather than every pass.
                            if (item.Value.Stream.RecordStatus != real_record_status)
                            {
                                if (real_record_status == RecordStatuss.Fail && item.Value.Stream.IsManualRemove == false)
                                {
                                    Trace.WriteLine("this.m_CurrentData.Stream.IsManualRemove == false");
                                }

                                item.Value.Stream.RecordStatus = real_record_status;
                                UpdateRecordStatus(item.Value);
                                // CheckFOS is set by InternalAddRecord when a gap range was
                                // prepared. At the first RecordEnd, the range end moves to the
                                // recorder's FirstRecordTime, so the recovered footage runs from
                                // the previous file's end to where the new recording begins.
                                if(item.Value.CheckFOS &&  real_record_status == RecordStatuss.RecordEnd)
                                {
                                    item.Value.CheckFOS = false;
                                    item.Value.Args_Edge.End = item.Value.Messgae.FirstRecordTime;

                                    System.Threading.Monitor.Enter(this.m_EdgaeMapLock);
                                    if (!this.m_EdgaeMap.ContainsKey(item.Value.Stream.URL))
                                    {
                                        Trace.WriteLine("Add Edge " + item.Value.Stream.URL);
                                        this.m_EdgaeMap.Add(item.Value.Stream.URL, item.Value);
                                    }
                                    System.Threading.Monitor.Exit(this.m_EdgaeMapLock);
                                    // The worker is started only when idle. A running worker picks
                                    // up the new entry in its loop.
                                    if (m_Thread_Edge.IsBusy == false)
                                    {
                                        m_Thread_Edge.RunWorkerAsync();
                                    }
                                }

                            }
                            
                        }
                        // CheckAllDisk sets this flag for overwrite partitions. Deletion runs on
                        // every pass, not only on status passes. The flag is cleared after one
                        // round so that the next disk check can set it again if space is still
                        // low.
                        if (item.Value.IsDeleteRecordFile)
                        {
                            DeleteRecordFile(item.Value);
                            DeleteEventImage(item.Value);
                            item.Value.IsDeleteRecordFile = false;
                        }

                        // Failed entries are queued for removal and their manual-remove flag is
                        // reset. A failure that was not manual is traced first.
                        if (item.Value.Stream.RecordStatus == RecordStatuss.Fail)
                        {
                            if (item.Value.Stream.IsManualRemove == false)
                            {
                                Trace.WriteLine("this.m_CurrentData.Stream.IsManualRemove == false");
                            }
                            clearurl.Add(item.Value.Stream.URL);
                            item.Value.Stream.IsManualRemove = false;
                        }
                    }
                    // Checks the disks when more than 10 s have passed since the last check. The
                    // first pass always checks, because the last check time starts at MinValue.
                    if ((DateTime.Now - last_checkalldisk).TotalSeconds > 10)
                    {
                        CheckAllDisk();
                        last_checkalldisk = DateTime.Now;
                    }

                    try
                    {
                        foreach (var url in clearurl)
                        {
                            if (this.m_RecordMap.ContainsKey(url))
                            {
                                this.m_RecordMap.Remove(url);
                            }
                        }
                    }
                    catch (System.Exception ec)
                    {
                        ErrorLog.WriteErrorLog(ec, "QServer-m_ThreadPool_DoWork");
                    }

                    try
                    {

                        // Runs after removals, so dropped entries forward no events. The list is
                        // cleared before each entry is filled, so a listener only ever sees one
                        // camera's events.
                        foreach (KeyValuePair<string, Define.MangerData> item in this.m_RecordMap)
                        {
                            datas.Clear();
                            item.Value.GetTempEvents(ref datas);
                            if (datas.Count > 0)
                            {
                                foreach (var mgr in DeviceTriggerEvents)
                                {
                                    mgr.Push(item.Value.Stream.Camera_Parent, datas);
                                }
                            }

                            if (OnEventTrigger != null && datas.Count > 0)
                                OnEventTrigger(item.Value.Stream.Camera_Parent, datas);

                        }
                    }
                    catch (System.Exception ec)
                    {
                        ErrorLog.WriteErrorLog(ec, "QServer-m_ThreadPool_DoWork");
                    }
                }
                catch (Exception ec)
                {
                    ErrorLog.WriteErrorLog(ec, "QServer-m_ThreadPool_DoWork");
                }
                finally
                {
                    Monitor.Exit(this.m_RecordMapLock);
                }

                // Sleeps with the lock released, so public calls can run between passes.
                System.Threading.Thread.Sleep(1000);
            }
        }
        
        /// <summary>
        /// Only marks the stream and stops its recorder. The loop drops the entry once the
        /// resulting status turns Fail.
        /// </summary>
        private void ManualRemoveRecord(Define.MangerData data)
        {
            data.Stream.IsManualRemove = true;
            data.Stop();
        }

        /// <summary>
        /// Copies recipe and camera settings into Args for the recorder and Args_Edge for gap
        /// recovery, prepares recovery when it applies, and starts the recorder. Exceptions are
        /// logged, and the result is true on every path, including after a logged exception.
        /// </summary>
        private bool InternalAddRecord(Define.MangerData data)
        {
            bool ret = true;
            try
            {
                // The recipe's overwrite policy (Loop, SpaceFull) is kept here, by the overwrite
                // partitions; the recorder's OverType is its RTSP transport, which keeps its default (TCP).

                data.Args_Edge.MaxSize_PlayFile = data.Args.MaxSize_PlayFile = data.Stream.RecordRecipe.FileDuration;

                data.Args.UseRTCP = true;
                data.Args.UserAgent = "QQ";
                // The same camera key and stream key go into both argument sets. StreamKey is also
                // used below to look up the stream's last stored file.
                data.Args_Edge.Key = data.Args.Key = data.Stream.Camera_Parent.IPData.Key;
                data.Args_Edge.StreamKey = data.Args.StreamKey = data.Stream.Key;
                

                switch (data.Stream.RecordRecipe.RecordMode)
                {
                    case RecordRecipeData.RecordModes.Normal:
                        data.Args.IsEnableFOS = QRecord_sd.CQRecordParam.FosTypes.None;
                        break;
                    case RecordRecipeData.RecordModes.Timer:
                        data.Args.IsEnableFOS = QRecord_sd.CQRecordParam.FosTypes.None;
                        break;
                    case RecordRecipeData.RecordModes.EventRecord:
                        data.Args.IsEnableFOS = QRecord_sd.CQRecordParam.FosTypes.None;
                        break;
                }

                if (data.IsEnableEventSnaphsot || data.Stream.RecordRecipe.RecordMode == RecordRecipeData.RecordModes.EventRecord)
                {
                    data.Args.UserAgent = "MELBETRA Application";
                }

                // Event mode turns on event recording and takes the pre- and post-event times from
                // the recipe.
                if (data.Stream.RecordRecipe.RecordMode == RecordRecipeData.RecordModes.EventRecord)
                {
                    data.Args.RecordCommand.IsEnableEventRecord = true;
                    data.Args.PreTime = data.Stream.RecordRecipe.PreTime;
                    data.Args.PostTime = data.Stream.RecordRecipe.PostTime;

                }

                // The recorder's database name and the recovery database path both point at the
                // play-file database that AddRecord opened for this camera.
                data.Args_Edge.SQLiteDB = data.Args.PlayFileManagerDBName = data.PlayFileManager.FileName;
                data.Args.Url = data.Stream.URL;
                data.Args_Edge.IP = data.Stream.Camera_Parent.IPData.IP;
                data.Args_Edge.Port = data.Stream.Camera_Parent.IPData.Port;
                data.Args_Edge.Account = data.Stream.Camera_Parent.IPData.Account;
                data.Args_Edge.Password = data.Stream.Camera_Parent.IPData.Password;
                data.Args_Edge.StreamFolder = data.Args.StreamFolder = data.StreamDir;
                data.Args.CameraFolder = data.CameraDir;
                data.Args.PreviewSnaphshotFolder = data.PrevewSnapshotDir;
                data.Args.IsEnablePreviewSnapshot = data.IsEnablePreviewSnapshot;
                data.Args.RecordCommand.IsEnableEventSnapshot = data.IsEnableEventSnaphsot;

                // Marking the session as Record lets the loop stop it when the timer window
                // closes.
                if (data.Stream.RecordRecipe.RecordMode == RecordRecipeData.RecordModes.Timer)
                {
                    data.TimerRecord = Define.MangerData.TimerRecords.Record;
                }


                CQPlayFileManager playFiles = new CQPlayFileManager();
                // If the camera records itself and the last stored file for this stream is the
                // recorder's own (all-in-one) MKV, recovery is
                // prepared from that file's end up to now. Its video size is read so recovered
                // footage can match it. The End set here is replaced with the new session's first
                // record time when the recorder reaches RecordEnd.
                playFiles.Open(data.Args_Edge.SQLiteDB);
                CQPlayFileMangerData last_file;
                try
                {
                    playFiles.GetLastFile(data.Args_Edge.StreamKey, out last_file);
                }
                finally
                {
                    playFiles.Close();
                }
                if(data.Stream.Camera_Parent.IsEdgeRecord && last_file.MelbetraEdge == CQPlayFileMangerData.MelbetraEdgeTypes.MKVAllInOne)
                {
                    if (string.IsNullOrEmpty(last_file.File) == false)
                    {
                        JalbeRen.MKV.CQMKVReader mkv = new JalbeRen.MKV.CQMKVReader();
                        mkv.Open(last_file.File);
                        try
                        {
                            data.Args_Edge.Width = mkv.VideoForamt.biWidth;
                            data.Args_Edge.Height = mkv.VideoForamt.biHeight;
                        }
                        finally
                        {
                            mkv.Close();
                        }
                    }

                    data.Args_Edge.Begin = last_file.End;
                    data.CheckFOS = true;
                    data.Args_Edge.End = DateTime.Now;
                    data.Args_Edge.BeginFileName = last_file.File;
                }

                // The recorder is started with the full argument set and the play-file database
                // name. Any exception from here up is logged, not thrown.
                data.Start(data.Args, data.PlayFileManager.FileName);
            }
            catch (Exception ec)
            {
                QCommon.Log.ErrorLog.WriteErrorLog(ec, "QServer-InternalAddRecord");
            }

            return ret;
        }


        #region public

        /// <summary>
        /// As the three-argument form, for a camera that records itself (isEdgeRecord) or not: only
        /// then is the gap before a restart recovered from the camera's own recording.
        /// </summary>
        public bool AddRecord(QRecordUIDB.Define.CameraStreamData stream, bool iseventsnapshot, bool enablepreviewsnapshot, bool isEdgeRecord)
        {
            // The flag is stored on the camera object, so every stream that shares that camera
            // sees it.
            stream.Camera_Parent.IsEdgeRecord = isEdgeRecord;
            return AddRecord(stream, iseventsnapshot, enablepreviewsnapshot);
        }

        /// <summary>
        /// Adds one session per URL; a URL already present is traced and ignored. The play-file
        /// database is checked, repaired once if needed and checked again. If it is still bad, Fail
        /// is pushed and no entry is stored. The result is always true.
        /// </summary>
        public bool AddRecord(QRecordUIDB.Define.CameraStreamData stream, bool iseventsnapshot , bool enablepreviewsnapshot)
        {
            bool ret = true;
            try
            {
                System.Diagnostics.Trace.WriteLine("Enter AddRecord");
                Monitor.Enter(this.m_RecordMapLock);
                if (!this.m_RecordMap.ContainsKey(stream.URL))
                {
                    Define.MangerData cache = new Define.MangerData(stream);
                    cache.IsEnablePreviewSnapshot = enablepreviewsnapshot;
                    cache.IsEnableEventSnaphsot = iseventsnapshot;
                    cache.CameraDir = stream.Camera_Parent.RecordFolder;
                    cache.StreamDir = stream.StreamFolder;
                    // The strings are joined directly, so RecordFolder needs its trailing
                    // separator. For example, D:\Rec\ gives D:\Rec\PreviewSnapshot\.
                    cache.PrevewSnapshotDir = stream.Camera_Parent.RecordFolder + "PreviewSnapshot\\";

                    CQSQLite_Fix fix = new CQSQLite_Fix();
                    if (fix.CheckDB(stream.Camera_Parent.DB_PlayFileManager) == false)
                    {
                        fix.FixDB(stream.Camera_Parent.DB_PlayFileManager);
                    }

                    if (fix.CheckDB(stream.Camera_Parent.DB_PlayFileManager))
                    {
                        cache.PlayFileManager = new CQPlayFileManager();
                        cache.PlayFileManager.Open(stream.Camera_Parent.DB_PlayFileManager);
                        // A stream that is already HDDFullWait is stored without starting. The
                        // loop restarts it once CheckAllDisk finds room on its drive.
                        if (cache.Stream.RecordStatus == RecordStatuss.HDDFullWait)
                        {
                            cache.IsHDDFull = true;
                            cache.TimeOut = Define.MangerData.TimeOuts.HDDFullWait;
                            UpdateRecordStatus(cache);
                            this.m_RecordMap.Add(stream.URL, cache);
                        }
                        else
                        {

                            // Pause is pushed first, so listeners see the stream before the
                            // recorder reports anything.
                            cache.Stream.RecordStatus = RecordStatuss.Pause;
                            UpdateRecordStatus(cache);

                            if (cache.Stream.RecordRecipe.RecordMode == RecordRecipeData.RecordModes.Timer)
                            {
                                bool isok;
                                if (cache.Stream.CheckTimerRecord(DateTime.Now, out isok))
                                {
                                    if (InternalAddRecord(cache))
                                    {
                                        this.m_RecordMap.Add(stream.URL, cache);
                                    }
                                    else
                                    {
                                    }
                                }
                                else
                                {
                                    // Outside the timer window the entry is stored as Standby. The
                                    // loop starts it when the window opens.
                                    cache.TimerRecord = Define.MangerData.TimerRecords.Standby;
                                    this.m_RecordMap.Add(stream.URL, cache);
                                }
                            }
                            else
                            {
                                if (InternalAddRecord(cache))
                                {
                                    this.m_RecordMap.Add(stream.URL, cache);
                                }
                                else
                                {
                                }
                            }
                        }
                    }
                    else
                    {
                        // PlayFileManager is still null here, which UpdateRecordStatus allows for.
                        // The entry is not stored, so the stream is not supervised.
                        cache.TimeOut = Define.MangerData.TimeOuts.None;
                        cache.Stream.RecordStatus = RecordStatuss.Fail;
                        UpdateRecordStatus(cache);
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(stream.URL);
                }
            }
            catch (Exception ec)
            {
                QCommon.Log.ErrorLog.WriteErrorLog(ec, "Server-AddRecord");
            }
            finally
            {
                Monitor.Exit(this.m_RecordMapLock);
            }
            return ret;
        }

        /// <summary>
        /// An unknown URL is ignored. The result is always true, and the actual removal happens in
        /// the loop.
        /// </summary>
        public bool RemoveRecord(string url)
        {
            bool ret = true;
            try
            {

                Monitor.Enter(this.m_RecordMapLock);
                if (this.m_RecordMap.ContainsKey(url))
                {
                    ManualRemoveRecord(this.m_RecordMap[url]);
                }
            }
            catch (Exception ec)
            {
                QCommon.Log.ErrorLog.WriteErrorLog(ec, "Server-RemoveRecord");
            }
            finally
            {
                Monitor.Exit(this.m_RecordMapLock);
            }
            return ret;
        }
        /// <summary>
        /// Fail, Wait and HDDFullWait clear the stream's recording marks in its play-file database.
        /// DeleteRecordFile skips files that are still marked as recording. Every non-null state
        /// listener is then given the stream.
        /// </summary>
        private void UpdateRecordStatus(Define.MangerData data)
        {
            switch (data.Stream.RecordStatus)
            {
                case RecordStatuss.Fail:
                case RecordStatuss.Wait:
                case RecordStatuss.HDDFullWait:
                    // None when the stream's play-file database could not be opened.
                    if (data.PlayFileManager != null)
                    {
                        data.PlayFileManager.ClearIsRecording(data.Stream.Key);
                    }
                break;
            }

            foreach (var listener in RecordStateEvents)
            {
                if (listener != null)
                {
                    listener.Push(data.Stream);
                }
            }
        }

        /// <summary>
        /// Deletable event images are removed from disk, and their rows are then deleted in one
        /// DeleteEvents call. A null PlayFileManager throws inside the try and is only logged.
        /// </summary>
        private void DeleteEventImage(Define.MangerData data)
        {
            try
            {
                if (data != null)
                {
                    List<CQEventManagerData> events;
                    // At most 100 deletable events are handled per call. An image that cannot be
                    // deleted keeps its database row; the row of a missing image is removed.
                    data.PlayFileManager.GetEventFromCanDelete(out events, true, 100);
                    List<int> keys = new List<int>();
                    foreach (var eventData in events)
                    {
                        if (File.Exists(eventData.ImageL))
                        {
                            try
                            {
                                Trace.WriteLine(string.Format("Recorder DeleteEvent url:{0} ImageL:{1}", data.Stream.URL, eventData.ImageL));
                                File.Delete(eventData.ImageL);
                                keys.Add(eventData.Key);
                            }
                            catch (Exception ec)
                            {
                                ErrorLog.WriteErrorLog(ec, "Recorder Server-DeleteEvent");
                            }
                        }
                        else
                        {
                            keys.Add(eventData.Key);
                        }
                    }
                    if (keys.Count > 0)
                    {
                        data.PlayFileManager.DeleteEvents(keys);
                        keys.Clear();
                    }

                    keys = null;
                    events.Clear();
                    events = null;
                }
            }
            catch (Exception ec)
            {
                ErrorLog.WriteErrorLog(ec, "Recorder Server-DeleteEvent");
            }
        }
        /// <summary>
        /// Asks the play-file database for deletable files of this stream and skips files still
        /// marked as recording. For each remaining file it deletes the file and its preview
        /// snapshot folder, removes the row and notifies the overwrite listeners. Any failure marks
        /// the file CantBeDelete instead.
        /// </summary>
        private void DeleteRecordFile(Define.MangerData data)
        {
            try
            {
                if (data != null)
                {
                    Trace.WriteLine("Recorder delete url : " + data.Stream.URL);
                    List<CQPlayFileMangerData> datas = null;
                    data.PlayFileManager.GetDeleteFile(new TimeSpan(0, 30, 0), out datas, data.Stream.Key);
                    foreach (CQPlayFileMangerData file in datas)
                    {
                        if (file.IsRecording == false)
                        {
                            bool isdel = false;
                            try
                            {

                                Trace.WriteLine(string.Format("Record delete url={0} File={1} Begin={2} End={3}", data.Stream.URL, file.File, file.Begin.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo), file.End.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo)));

                                // A file already missing from disk is not an error, and its row is
                                // still removed.
                                if (File.Exists(file.File))
                                {
                                    File.Delete(file.File);
                                }

                                if(string.IsNullOrEmpty(file.PreviewSnapshotDB ) == false)
                                {
                                    FileInfo fi = new FileInfo(file.PreviewSnapshotDB);
                                    if(Directory.Exists(fi.DirectoryName))
                                    {
                                        // Deletes the whole directory that holds the snapshot
                                        // database, recursively.
                                        Directory.Delete(fi.DirectoryName , true);
                                    }
                                }
                                
                                data.PlayFileManager.DeleteFromPlayFile(file.File);
                                foreach (var mgr in this.OverwriteEvents)
                                {
                                    mgr.Push(data.Stream, file);
                                }
                                isdel = true;
                            }
                            catch (Exception ec)
                            {
                                Trace.WriteLine(ec.Message);
                            }

                            if (isdel == false)
                            {
                                data.PlayFileManager.UpdateCanDelete(file.File, CQPlayFileMangerData.CanDeleteStates.CantBeDelete);
                            }
                        }
                    }
                }
            }
            catch (Exception ec)
            {
                ErrorLog.WriteErrorLog(ec, "Recorder Server-DeleteRecordFile");
            }
        }

        /// <summary>
        /// Reports the free space of each drive used by these cameras' SaveDirs. Drive roots are
        /// upper-cased so that they match DriveInfo names, and a root with no matching drive is
        /// skipped. Only the report changes; IsHDDFull on the sessions is not touched.
        /// </summary>
        public void ChangeDiskMap(List<CameraData> data, bool calac_hddfull = false)
        {
            try
            {
                Monitor.Enter(this.m_RecordMapLock);
                var group_disk = data.GroupBy(x => System.IO.Directory.GetDirectoryRoot(x.SaveDir).ToUpperInvariant());
                var all_disk = System.IO.DriveInfo.GetDrives().ToDictionary(x => (x.Name.ToUpperInvariant()), x => x);

                List<HDDStatus> hdds = new List<HDDStatus>();

                foreach (var disk in group_disk)
                {
                    if (all_disk.ContainsKey(disk.Key))
                    {
                        HDDStatus hdd = new HDDStatus(disk.Key, all_disk[disk.Key].TotalFreeSpace, all_disk[disk.Key].TotalSize);

                        if (calac_hddfull )
                        {
                            if (m_OverWritePartitions.Contains(disk.Key) == false)
                            {
                                // The space needed is the total stream count on the drive times
                                // ChannelMinSpace. For example, cameras with 2, 2 and 4 streams
                                // need 8 × 52,428,800 = 419,430,400 bytes, and free space at or
                                // below that marks the drive full.
                                long needsapce = disk.Sum(x => x.Streams.Count) * ChannelMinSpace;

                                if (hdd.HDDFree_Real <= needsapce)
                                {
                                    hdd.HDDState = HDDStatus.HDDStates.HDDFull;
                                }
                            }
                        }

                        hdds.Add(hdd);
                    }
                }
                UpdateHDD(hdds);
                hdds.Clear();
            }
            catch (Exception ec)
            {
                ErrorLog.WriteErrorLog(ec, "Recorder Server-ChangeDiskMap");
            }
            finally
            {
                Monitor.Exit(this.m_RecordMapLock);
            }
        }



        /// <summary>
        /// Replaces the whole list under the map lock. Entries are compared with drive root names
        /// such as D:\, so they need that form.
        /// </summary>
        public void UpdateOverWritePartition(List<string> data)
        {
            try
            {
                Monitor.Enter(this.m_RecordMapLock);
                m_OverWritePartitions.Clear();
                m_OverWritePartitions.AddRange(data);
            }
            catch (Exception ec)
            {
                System.Diagnostics.Trace.WriteLine(ec.Message);
            }
            finally
            {
                Monitor.Exit(this.m_RecordMapLock);
            }
        }
        /// <summary>
        /// Called from the loop under its lock, and does nothing while the map is empty. It groups
        /// sessions by the drive root of CameraDir and decides per drive whether space is low. On
        /// low space it either marks the sessions for file deletion (overwrite partition) or flags
        /// them full; with enough space it clears their full flags.
        /// </summary>
        private void CheckAllDisk()
        {
            try
            {
                Monitor.Enter(this.m_RecordMapLock);
                if (this.m_RecordMap.Count > 0)
                {
                    m_AllSaveCount.Clear();
                    if (OnGetAllRecordSaveDir != null)
                    {
                        OnGetAllRecordSaveDir(ref m_AllSaveCount);
                    }

                    List<HDDStatus> hdds = new List<HDDStatus>();

                    var all_disk = System.IO.DriveInfo.GetDrives().ToDictionary(x => (x.Name.ToUpperInvariant()), x => x);


                    foreach (var disk in this.m_RecordMap.Values.GroupBy(x => Directory.GetDirectoryRoot(x.CameraDir).ToUpperInvariant()))
                    {
                        
                        if (all_disk.ContainsKey(disk.Key))
                        {
                            DriveInfo info = all_disk[disk.Key];
                            HDDStatus hdd = new HDDStatus(info.Name, info.TotalFreeSpace, info.TotalSize);

                            hdds.Add(hdd);
                            // While any session on the drive still has a deletion pending, the
                            // drive is reported with its initial state and its sessions are left
                            // unchanged.
                            if (disk.Any(x => x.IsDeleteRecordFile) == false)
                            {
                                int max = disk.Count();
                                if (m_AllSaveCount.ContainsKey(hdd.HDDName))
                                {
                                    max = m_AllSaveCount[hdd.HDDName];
                                }
                                // The handler's count for the drive overrides the session count.
                                // For example, 4 sessions on D:\ with a reported count of 10 need
                                // 10 × 52,428,800 = 524,288,000 bytes, so 400 MB free is low.
                                long needsapce = max * ChannelMinSpace;
                                if (hdd.HDDFree_Real <= needsapce)
                                {
                                    if (m_OverWritePartitions.Contains(hdd.HDDName))
                                    {
                                        foreach (var streamData in disk)
                                        {
                                            streamData.IsDeleteRecordFile = true;
                                        }

                                        hdd.HDDState = QRecordUIDB.Define.HDDStatus.HDDStates.Overwrite;
                                    }
                                    else
                                    {
                                        if (hdd.HDDState != QRecordUIDB.Define.HDDStatus.HDDStates.HDDFull)
                                        {
                                            hdd.HDDState = QRecordUIDB.Define.HDDStatus.HDDStates.HDDFull;

                                            for (int i = 0; i < disk.Count(); i++)
                                            {
                                                disk.ElementAt(i).IsHDDFull = true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Enough space clears the full flag on every session of the
                                    // drive, which lets the loop restart those waiting in
                                    // HDDFullWait.
                                    for (int i = 0; i < disk.Count(); i++)
                                    {
                                        disk.ElementAt(i).IsHDDFull = false;
                                    }
                                    hdd.HDDState = QRecordUIDB.Define.HDDStatus.HDDStates.None;
                                }
                            }
                            else
                            {
                                Trace.WriteLine("Overweite ing " + hdd.HDDName);
                            }
                        }
                    }
                    UpdateHDD(hdds);
                    hdds.Clear();
                }
            }
            catch (Exception ec)
            {
                ErrorLog.WriteErrorLog(ec, "Recorder Server-CheckAllDisk");
            }
            finally
            {
                Monitor.Exit(this.m_RecordMapLock);
            }
        }
        /// <summary>
        /// Every non-null HDD listener gets the same list. Callers clear it right after this
        /// returns, so a listener that keeps the reference will find it emptied.
        /// </summary>
        private void UpdateHDD(List<HDDStatus> data)
        {
            foreach (var listener in HDDEvents)
            {
                if (listener != null)
                {
                    listener.Push(data);
                }
            }
        }
        #endregion
    }
}
