/*
 * Runs and watches the recorder child processes for one camera stream. Start and Start_edge
 * serialize a parameter object to XML and pass it Base64-encoded on the command line. The child's
 * standard output is then read asynchronously, one Base64 XML message per line. Each decoded
 * message replaces Messgae or Message_Edge, and recorder event records are buffered under a lock
 * until GetTempEvents drains them. IsHealhty judges the latest recorder message, Stop asks the
 * recorder to exit through its standard input, and Dispose kills both children and releases the
 * play-file manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using QRecord_sd;
using System.Threading;
using QRecordComponent.DB.Define;
using QRecordComponent.DB;
using QCommon.Log;
using System.Globalization;
using System.Diagnostics;
using QRecordComponent.EdgeRecord;

namespace QServer_Interop.Define
{
    /// <summary>
    /// Holds the state for one stream and its recorder processes. The output handlers run on a
    /// separate thread from the callers, so the event buffer they share is guarded by
    /// m_TempEventsLock.
    /// </summary>
    public class MangerData : IDisposable
    {
        public MangerData()
        { 
            // Sets the invariant culture on whichever thread constructs the instance, so later
            // culture-sensitive formatting on that thread does not depend on the machine's
            // regional settings.
            System.Threading.Thread.CurrentThread.CurrentCulture =
            System.Globalization.CultureInfo.InvariantCulture;

            m_TempEvents = new List<CQEventManagerData>();
            Args = new CQRecordParam();
            Args_Edge = new CQEdgeParam();
            IsEnablePreviewSnapshot = false;

            // Each serializer is built once here and reused for every start and for every output
            // line the children write.
            m_Xml_OutMessage = new XmlSerializer(typeof(CQMessgae));
            m_Xml_OutMessage_Edge = new XmlSerializer(typeof(CQEdgeMessage));
            m_Xml_EventMessage = new XmlSerializer(typeof(CQEventManagerData));
            m_Xml_QArgs = new XmlSerializer(typeof(CQRecordParam));
            m_Xml_QArgs_Edge = new XmlSerializer(typeof(CQEdgeParam));
        }

        /// <summary>
        /// Chains to the default constructor first, so the serializers, buffer and parameter
        /// objects exist before the stream-specific fields are set.
        /// </summary>
        public MangerData(QRecordUIDB.Define.CameraStreamData stream)
            :this()
        {//預設模式為讀取設定值
            LastCheckHasEventTime = DateTime.Now;
            TimerRecord = TimerRecords.None;
            TimeOut = TimeOuts.None;
            Stream = stream;
            // Starts at the current time, so a check of whether DateTime.Now has reached it
            // succeeds straight away.
            NextConnectTime = DateTime.Now;
        }
        /// <summary>
        /// Looks the child up again by its Id before killing it. If it has already exited or never
        /// started, the lookup or the Id access throws, and the exception is only traced.
        /// </summary>
        private void KillProcess_Edge()
        {
            if (m_EdgeProcess != null)
            {
                try
                {
                    Process.GetProcessById(m_EdgeProcess.Id).Kill();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                }
            }
        }
        private void KillProcess()
        {
            if (m_RecordPorcess != null)
            {
                try
                {
                    Process.GetProcessById(m_RecordPorcess.Id).Kill();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                }
            }
        }
        /// <summary>
        /// EdgeRecord
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool Start_edge(CQEdgeParam args)
        {
            bool bResult = true;
            try
            {
                // Kills any edge process left from an earlier call, so that at most one edge child
                // is tracked by this instance.
                KillProcess_Edge();
                Messgae = new CQMessgae();

                string strBase64 = "";
                using (MemoryStream stream = new MemoryStream())
                {
                    using (XmlWriter writer = XmlWriter.Create(stream))
                    {
                        m_Xml_QArgs_Edge.Serialize(writer, args);
                        string str = System.Text.Encoding.UTF8.GetString(stream.ToArray());
                        // Base64 output has no spaces or quotes, so wrapping it in quotes gives
                        // the child exactly one command-line argument holding the serialized
                        // parameters.
                        strBase64 = "\"" + Convert.ToBase64String(stream.ToArray()) + "\"";
                    }
                }
                if (!String.IsNullOrEmpty(strBase64))
                {
                    m_EdgeProcess = new Process();
                    // Expects the edge executable in the host application's base directory.
                    ProcessStartInfo processStartInfo = new ProcessStartInfo(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "QRecord_sd_Edge.exe");
                    processStartInfo.CreateNoWindow = true;
                    processStartInfo.RedirectStandardOutput = true;
                    processStartInfo.RedirectStandardInput = true;
                    processStartInfo.UseShellExecute = false;
                    processStartInfo.Arguments = strBase64;
                    m_EdgeProcess.StartInfo = processStartInfo;
                    m_EdgeProcess.Start();
                    // The handler is attached before BeginOutputReadLine, because asynchronous
                    // line events are raised only after that call. Lines read earlier would have
                    // no handler.
                    m_EdgeProcess.OutputDataReceived += new DataReceivedEventHandler(m_EdgeProcess_OutputDataReceived);
                    m_EdgeProcess.BeginOutputReadLine();
                }

            }
            catch (Exception ex)
            {
                // Failures are only traced, and the method still returns the initial true.
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            return bResult;
        }

        /// <summary>
        /// Runs on the asynchronous reader's thread for every line of the edge child's output. An
        /// empty line, or a line that fails to decode, leaves Message_Edge unchanged.
        /// </summary>
        void m_EdgeProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                CQEdgeMessage msg = null;
                try
                {
                    using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(e.Data)))
                    {
                        msg = (CQEdgeMessage)m_Xml_OutMessage_Edge.Deserialize(stream);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }
                if (msg != null)
                {
                    Message_Edge = msg;
                }
            }
        }

        /// <summary>
        /// 開始錄影
        /// </summary>
        /// <param name="args">開啟錄影的參數</param>
        public bool Start(QRecord_sd.CQRecordParam args, string playfilemanager_name)
        {
            bool bResult = true;
            try
            {
                // Replaces any recorder already running for this instance.
                KillProcess();
                // Resets the status so IsHealhty sees a fresh message object until the new child
                // reports.
                Messgae = new CQMessgae();

                string strBase64 = "";
                using (MemoryStream stream = new MemoryStream())
                {
                    using (XmlWriter writer = XmlWriter.Create(stream))
                    {
                        m_Xml_QArgs.Serialize(writer, args);
                        string str = System.Text.Encoding.UTF8.GetString(stream.ToArray());
                        // The URL goes in front of the Base64 data inside a single pair of quotes.
                        // Its quotes are escaped first so they cannot end the outer quoting early.
                        strBase64 = "\"" + EscapeArgument(args.Url) + " " + Convert.ToBase64String(stream.ToArray()) + "\"";
                    }
                }
                if (!String.IsNullOrEmpty(strBase64))
                {
                    m_RecordPorcess = new Process();
                    ProcessStartInfo processStartInfo = new ProcessStartInfo(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "QRecord_sd.exe");
                    processStartInfo.CreateNoWindow = true;
                    processStartInfo.RedirectStandardOutput = true;
                    processStartInfo.RedirectStandardInput = true;
                    processStartInfo.UseShellExecute = false;
                    processStartInfo.Arguments = strBase64;
                    m_RecordPorcess.StartInfo = processStartInfo;
                    m_RecordPorcess.Start();
                    // Recorders is static and shared by all instances, so it is locked during the
                    // add.
                    lock (Recorders)
                    {
                        Recorders.Add(m_RecordPorcess);
                    }
                    m_RecordPorcess.OutputDataReceived += new DataReceivedEventHandler(m_RecordPorcess_OutputDataReceived);
                    m_RecordPorcess.BeginOutputReadLine();
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            return bResult;
        }

        /// <summary>
        /// 跳脫命令列引數中的引號
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (String.IsNullOrEmpty(value))
                return value;
            // Uses the Windows command-line rule that backslashes before a quote are doubled and
            // the quote is escaped. For example, a"b becomes a\"b, and a\"b becomes a\\\"b. Null
            // or empty input is returned as it is.
            return Regex.Replace(value, @"(\\*)""", @"$1$1\""");
        }

        /// <summary>
        /// 結束錄影
        /// </summary>
        public void Stop()
        {
            // Sends the line "Exit" to the recorder and closes its input stream. The process
            // object is kept, and Dispose kills it later.
            try
            {
                if (m_RecordPorcess != null)
                {
                    StreamWriter sw = m_RecordPorcess.StandardInput;
                    if (sw != null)
                    {
                        if (sw.BaseStream != null)
                        {
                            sw.WriteLine("Exit");
                            sw.Close();
                            sw = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors, such as input not being available, go to the error log rather than to
                // the caller.
                ErrorLog.WriteErrorLog(ex, "MangerData-Stop");
            }
        }

        /// <summary>
        /// 檢驗錄影伺服器是否還健康
        /// </summary>
        /// <returns>是否健康</returns>
        public bool IsHealhty()
        {
            // Messgae must already be set by Start or by the output handler. The constructors
            // leave it unassigned. The checks run in order and the first failing one decides the
            // result. For example, a message stamped 61 seconds ago fails, as do a Fail state, 101
            // pending GOPs, a last GOP write 6 minutes old, or 101 untransformed events.
            bool bResult = true;
            if (DateTime.Now - Messgae.Time >= TimeSpan.FromMinutes(1))
            {
                bResult = false;
            }
            else if (Messgae.State == RecordStates.Fail )
            {
                bResult = false;
            }
            else if (Messgae.WriteDiskMessgae.GOPCount > 100)
            {
                Trace.WriteLine(Stream.URL + " GOPCOunt Over:" + Messgae.WriteDiskMessgae.GOPCount.ToString());
                bResult = false;
            }
            else if (DateTime.Now - Messgae.WriteDiskMessgae.LastWriteGOPTime > TimeSpan.FromMinutes(5))
            {
                Trace.WriteLine(Stream.URL + " GOPTime Over:" + Messgae.WriteDiskMessgae.LastWriteGOPTime.ToString());
                bResult = false;
            }
            else if (Messgae.WriteDiskMessgae.NonTransformEventCount > 100)
            {
                Trace.WriteLine(Stream.URL + " EventCount Over: " + Messgae.WriteDiskMessgae.NonTransformEventCount);
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// 程序讀取QRecord訊息
        /// </summary>
        void m_RecordPorcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                CQMessgae msg = null;
                // A line that is not valid Base64 or XML is traced and skipped.
                try
                {
                    using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(e.Data)))
                    {
                        msg = (CQMessgae)m_Xml_OutMessage.Deserialize(stream);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }
                if (msg != null)
                {
                    // The whole message is replaced, not merged, so IsHealhty always reads the
                    // most recently decoded status.
                    Messgae = msg;


                    // Events are copied into the shared buffer under the lock, because
                    // GetTempEvents may be draining it from another thread.
                    if (Messgae.EventDatas.Count > 0)
                    {
                        try
                        {
                            Monitor.Enter(m_TempEventsLock);
                            m_TempEvents.AddRange(msg.EventDatas);

                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.Message);
                        }
                        finally
                        {
                            Monitor.Exit(m_TempEventsLock);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Moves all buffered events into the caller's list and empties the buffer, so each event
        /// is handed out once. A null list makes AddRange throw. That exception is traced, and the
        /// buffer keeps its events for the next call.
        /// </summary>
        public void GetTempEvents(ref List<CQEventManagerData> datas)
        {
            try
            {
                Monitor.Enter(m_TempEventsLock);
                if (m_TempEvents.Count > 0)
                {
                    Trace.WriteLine("");
                }
                datas.AddRange(m_TempEvents);
                m_TempEvents.Clear();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                // The lock is released in finally, so an exception cannot leave the output handler
                // blocked.
                Monitor.Exit(m_TempEventsLock);
            }
        }
        /// <summary>
        /// 錄影伺服器使用的設定參數
        /// </summary>
        public QRecordUIDB.Define.CameraStreamData Stream { get; set; }
        #region ====Record's member====
        /// <summary>
        /// 指定時錄影的時間
        /// </summary>
        public TimerRecords TimerRecord { get; set; }

        /// <summary>
        /// Describes the timed-recording phase of the stream. The second constructor sets it to
        /// None.
        /// </summary>
        public enum TimerRecords
        {
            /// <summary>
            /// Zero is both the default value and the value assigned at construction.
            /// </summary>
            None = 0,
            /// <summary>
            /// 未啟動錄製
            /// </summary>
            Standby = 1,
            /// <summary>
            /// 開啟錄製
            /// </summary>
            Record = 2,
        }

        /// <summary>
        /// 上次錄影狀態
        /// </summary>
        public RecordStates LastRecordState { get; set; }
        /// <summary>
        /// 送出的訊息
        /// </summary>
        public CQMessgae Messgae { get; set; }

        /// <summary>
        /// The latest status decoded from the edge child's output. It stays null until the first
        /// valid line arrives.
        /// </summary>
        public CQEdgeMessage Message_Edge { get; set; }
        /// <summary>
        /// 影片資料庫
        /// </summary>
        public CQPlayFileManager PlayFileManager { get; set; }
        /// <summary>
        /// 錄影伺服器使用的設定參數
        /// </summary>
        public CQRecordParam Args { get; set; }

        /// <summary>
        /// Created empty by the constructor. Start_edge serializes the argument it is given, not
        /// this property.
        /// </summary>
        public CQEdgeParam Args_Edge { get; set; }

        /// <summary>
        /// 是否啟動預覽截圖
        /// </summary>

        public bool IsEnablePreviewSnapshot { get; set; }

        /// <summary>
        /// 是否啟動事件截圖
        /// </summary>

        public bool IsEnableEventSnaphsot { get; set; }

        /// <summary>
        /// 是否停止正在錄影的檔案
        /// </summary>
        public bool IsDeleteRecordFile { get; set; }

        /// <summary>
        /// M-JPEG根目錄資料路徑
        /// </summary>
        public string CameraDir { get; set; }

        /// <summary>
        /// Stream的資料保存路徑
        /// </summary>
        public string StreamDir { get; set; }

        /// <summary>
        /// Preview's Snapshot save path
        /// </summary>
        public string PrevewSnapshotDir { get; set; }

        /// <summary>
        /// 最後一次檢查Stream是否有事件資料
        /// </summary>
        public DateTime LastCheckHasEventTime { get; set; }

        /// <summary>
        /// 檢查FOS sdp是否ready
        /// </summary>
        public bool CheckFOS { get; set; }

        /// <summary>
        /// 最後儲存EventTag的Lock區
        /// </summary>
        object m_TempEventsLock = new object();

        #endregion
        /// <summary>
        /// 設定下次的連線時間
        /// </summary>
        public DateTime NextConnectTime { get; set; }

        /// <summary>
        /// TimerRecord時超時原因
        /// </summary>
        public TimeOuts TimeOut { get; set; }

        /// <summary>
        /// The reason a timed recording is waiting. The second constructor resets it to None.
        /// </summary>
        public enum TimeOuts
        {
            None = 0,
            /// <summary>
            /// 連線超時
            /// </summary>
            Wait = 1,
            /// <summary>
            /// 一般錄檔目錄碟滿
            /// </summary>
            HDDFullWait = 2
        }
        #region IDisposable 成員
        /// <summary>
        /// 是否一般錄檔目錄碟滿
        /// </summary>
        public bool IsHDDFull { get; set; }

        /// <summary>
        /// 關閉MangerData
        /// </summary>
        public void Dispose()
        {
            // Kills both children before releasing the recorder's handle. Only the recorder
            // process object is closed and cleared here.
            KillProcess();
            KillProcess_Edge();
            if (m_RecordPorcess != null)
            {
                m_RecordPorcess.Close();
                m_RecordPorcess.Dispose();
                m_RecordPorcess = null;
            }
            // The play-file manager is disposed and cleared, so a second Dispose call skips it.
            if (PlayFileManager != null)
            {
                PlayFileManager.Dispose();
                PlayFileManager = null;
            }
        }
        #endregion


        #region==錄影伺服器使用的程序==
        /// <summary>
        /// 輸出訊息的Serialize
        /// </summary>
        XmlSerializer m_Xml_OutMessage;

        /// <summary>
        /// Decodes the edge child's output lines into CQEdgeMessage.
        /// </summary>
        XmlSerializer m_Xml_OutMessage_Edge;
        /// <summary>
        /// 事件的序列化
        /// </summary>
        XmlSerializer m_Xml_EventMessage;
        /// <summary>
        /// 啟動參數的Serialize
        /// </summary>
        XmlSerializer m_Xml_QArgs;

        /// <summary>
        /// Encodes the CQEdgeParam that Start_edge passes to the edge child.
        /// </summary>
        XmlSerializer m_Xml_QArgs_Edge;
        /// <summary>
        /// Events taken from recorder messages and waiting for GetTempEvents. It is guarded by
        /// m_TempEventsLock.
        /// </summary>
        List<CQEventManagerData> m_TempEvents;
        #endregion

        #region==Process mamber==
        /// <summary>
        /// The recorders started here, for QServer.KillAllReocord.
        /// </summary>
        internal static readonly List<Process> Recorders = new List<Process>();

        /// <summary>
        /// The recorder started by the latest Start call. KillProcess, Stop and Dispose act on it.
        /// </summary>
        System.Diagnostics.Process m_RecordPorcess;

        /// <summary>
        /// The edge child started by the latest Start_edge call. Only KillProcess_Edge acts on it.
        /// </summary>
        System.Diagnostics.Process m_EdgeProcess;
        #endregion
    }
}
