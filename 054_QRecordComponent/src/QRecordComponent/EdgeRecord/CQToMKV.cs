/*
 * Downloads a recorded time range from a device into MKV files listed in a play-file database.
 * Download opens the database, connects a TCP socket, sends CQEdge_record's recover command and
 * feeds received chunks to its Parse, which calls edge_record_OnNewFrame for each frame. That
 * handler picks the stream whose resolution matches, waits for a key frame at Begin, buffers each
 * GOP in m_GOPs and writes it once the next key frame gives its duration, with CreateWriter
 * starting files. AddLast flushes and closes at the end, and OutMessgae reports progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
//
using QSQLite;
using QCommon;
using JalbeRen;
using JalbeRen.Tool;
using JalbeRen.MKV;
using QRecordComponent.DB;
using QRecordComponent.DB.Define;
//
namespace QRecordComponent.EdgeRecord
{
    public class CQToMKV
    {
        public delegate void OutMessageDelegate(CQEdgeMessage msg);
        public event OutMessageDelegate OnOutMessage;
        /// <summary>
        /// CheckType picks the stream type, WaitTime waits for a key frame at or after Begin, Write
        /// buffers and writes frames, End stops writing.
        /// </summary>
        enum Flows { CheckType = 0, WaitTime, Write, End }
        //硬碟錄影
        CQPlayFileManager m_PlayFileManager = new CQPlayFileManager();
        CQEdge_record m_Edgerecord = new CQEdge_record();
        CQMKVWriter m_MkvWriter;
        CQEdgeParam m_Param;
        BackgroundWorker m_Thread;
        /// <summary>
        /// One instance is reused for every report, so listeners get the same object each time.
        /// </summary>
        CQEdgeMessage m_Messgae = new CQEdgeMessage();
        AutoResetEvent m_Thread_ExitEvent = new AutoResetEvent(false);
        object m_Object;
        FileStream m_WriterFile;
        DateTime m_BeginTime_File;
        int m_Width, m_Height;
        bool m_IsNewFile;
        byte m_WriteType;
        Flows m_Flow;
        bool m_IsFirst = true;
        CQH264Tool m_H264Tool = new CQH264Tool();
        CQMediaSample m_Sample = new CQMediaSample();
        int m_GOPCount = 0;
        DateTime m_LastFrameTime = DateTime.MinValue;
        DateTime m_DB_Begin;
        DateTime m_DB_End;
        MemoryStream m_PreviewFrame = new MemoryStream();
        /// <summary>
        /// Frames of the current GOP awaiting write; entries are reused and the list only grows,
        /// with m_GOPCount telling how many are in use.
        /// </summary>
        private List<CQMediaSample> m_GOPs = new List<CQMediaSample>();
        public CQToMKV()
        {

        }
        /// <summary>
        /// Updates the shared message and raises OnOutMessage according to the current state. From
        /// Connect, Wait, Complete or Fail, any new state and percent are sent. From Download,
        /// another Download is sent only after a rise of at least 1 point, capped at 100, e.g. 12.4
        /// then 13.1 is skipped but 13.5 is sent; Complete sends 100 and other states keep the last
        /// percent. From Re_Edging or Pause nothing is sent.
        /// </summary>
        public void OutMessgae(EdgeStates state,double percent=0)
        {
            switch (m_Messgae.State)
            {
                case EdgeStates.Connect:
                case EdgeStates.Wait:
                case EdgeStates.Complete:
                case EdgeStates.Fail:
                    m_Messgae.Time = DateTime.Now;
                    m_Messgae.State = state;
                    m_Messgae.Percent = percent;
                    m_Messgae.Param = m_Object;
                    if (OnOutMessage != null)
                    {
                        OnOutMessage(m_Messgae);
                    }
                    break;
                case EdgeStates.Download:
                    switch (state)
                    {
                        case EdgeStates.Download:
                            if (percent - m_Messgae.Percent >= 1)
                            {
                                m_Messgae.Percent = percent;
                                m_Messgae.Time = DateTime.Now;
                                if (m_Messgae.Percent > 100)
                                {
                                    m_Messgae.Percent = 100;
                                }
                                if (OnOutMessage != null)
                                {
                                    m_Messgae.Param = m_Object;
                                    OnOutMessage(m_Messgae);
                                }
                            }
                            break;
                        case EdgeStates.Complete:
                            m_Messgae.Time = DateTime.Now;
                            m_Messgae.State = state;
                            m_Messgae.Percent = 100;
                            m_Messgae.Param = m_Object;
                            if (OnOutMessage != null)
                            {
                                OnOutMessage(m_Messgae);
                            }
                            break;
                        default:
                            m_Messgae.Time = DateTime.Now;
                            m_Messgae.State = state;
                            m_Messgae.Param = m_Object;
                            if (OnOutMessage != null)
                            {
                                OnOutMessage(m_Messgae);
                            }
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Runs the whole download on the calling thread; m_Thread stays null, so Stop will not
        /// wait.
        /// </summary>
        public bool Start(CQEdgeParam param,object obj)
        {
            m_Param = param;
            m_Object = obj;
            return Download();
        }
        /// <summary>
        /// Setting IsEnd ends the receive loop after its current Receive returns; with a worker,
        /// Stop then blocks until Download has finished.
        /// </summary>
        public bool Stop()
        {
            bool result = true;
            m_Edgerecord.IsEnd = true;
            if (m_Thread != null)
            {
                m_Thread_ExitEvent.WaitOne();
            }
            return result;
        }
        /// <summary>
        /// Runs Download on a BackgroundWorker; m_Object is not set here, so messages carry the
        /// value from an earlier Start, or null.
        /// </summary>
        public bool Start_Thread(CQEdgeParam param)
        {
            bool result = true;
            m_Param = param;
            m_Thread = new BackgroundWorker();
            m_Thread.DoWork += new DoWorkEventHandler(m_Thread_DoWork);
            m_Thread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_Thread_RunWorkerCompleted);
            m_Thread.RunWorkerAsync();
            return result;
        }
        void m_Thread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        void m_Thread_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Download();
            }
            finally
            {
                m_Thread_ExitEvent.Set();
            }
        }
        /// <summary>
        /// Returns false and reports Fail when anything throws, including a receive timeout; a
        /// closed connection or IsEnd ends it as Complete. The socket is closed in every case
        /// before AddLast flushes the last file.
        /// </summary>
        private bool Download()
        {
            bool result = true;
            Socket socket = null;
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                m_PlayFileManager.Open(m_Param.SQLiteDB);
                OutMessgae(EdgeStates.Connect);
                socket.Connect(new IPEndPoint(IPAddress.Parse(m_Param.IP),m_Param.Port));
                string cmd;
                m_Edgerecord.Account = m_Param.Account;
                m_Edgerecord.Password = m_Param.Password;
                m_Edgerecord.BuildRecoverCommand(m_Param.Begin,out cmd);
                Trace.WriteLine(cmd);
                socket.Send(Encoding.ASCII.GetBytes(cmd));
                // A Receive waiting more than 20 seconds throws, which ends the download as Fail.
                socket.ReceiveTimeout = 20000;
                byte[] buffer = new byte[socket.ReceiveBufferSize];
                m_Edgerecord.OnNewFrame += new CQEdge_record.NewFrameDelegate(edge_record_OnNewFrame);
                DateTime lasttime = DateTime.Now;
                int recvsize = 0;
                while (m_Edgerecord.IsEnd==false)
                {
                    int len = socket.Receive(buffer);
                    if (m_Messgae.State == EdgeStates.Connect)
                    {
                        OutMessgae(EdgeStates.Wait);
                    }
                    if (len == 0)
                    {
                        break;
                    }
                    recvsize += len;
                    m_Edgerecord.Parse(buffer, len);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                result = false;
            }
            finally
            {
                if (socket != null)
                {
                    socket.Close();
                    socket = null;
                }
            }
            // If the End check in the frame handler already ran AddLast, the writer and file are
            // null and this call does nothing.
            this.AddLast(m_LastFrameTime);
            if (result == false)
            {
                OutMessgae(EdgeStates.Fail);
            }
            else
            {
                OutMessgae(EdgeStates.Complete, 100);
            }
            return result;
        }
        /// <summary>
        /// Handles one frame from Parse and always returns true; isend is set only when the End
        /// time is reached.
        /// </summary>
        bool edge_record_OnNewFrame(CQEdge_record.FrameTypes frametype, MemoryStream frame, DateTime time, byte type,out bool isend)
        {
            isend = false;
            List<byte[]> buffers;
            bool key = false;
            m_H264Tool.Split(frame, out buffers);
            //檢查類型
            if (buffers.Count==3)
            {
                // Exactly 3 parts mark a key frame, with the SPS first and the PPS second; width
                // and height come from the SPS.
                key = true;
                m_H264Tool.ParseSPS(buffers[0], out m_Width, out m_Height);
                // Locks onto the type byte of the first key frame within 50 px of the requested
                // size, e.g. 1920x1088 for 1920x1080 passes (8 px), while 1280x720 fails.
                if (m_Flow == Flows.CheckType && Math.Abs(m_Width - this.m_Param.Width) < 50 && Math.Abs(m_Height - this.m_Param.Height)<50)
                {
                    m_WriteType = type;
                    m_Flow = Flows.WaitTime;
                }
            }
            //尋找時間點
            if (type == m_WriteType && m_Flow == Flows.WaitTime)
            {
                if (key && (time >= m_Param.Begin))
                {
                    m_Flow = Flows.Write;
                }
            }
            if (type == m_WriteType && m_Flow == Flows.Write)
            {
                //索引開始
                if (key)
                {
                    // The key frame closes the GOP buffered before it. Progress is its time's
                    // share of Begin to End, e.g. Begin 10:00, End 10:10 and a key frame at
                    // 10:02:30 give 25.
                    if (m_GOPCount > 0)
                    {
                        TimeSpan span2 = time - m_Param.Begin;
                        TimeSpan span3 = this.m_Param.End - this.m_Param.Begin;
                        double prein = 100.0*span2.TotalSeconds;
                        prein /= span3.TotalSeconds;
                        this.OutMessgae(EdgeStates.Download, prein);
                        if (m_MkvWriter == null)
                        {
                            this.CreateWriter((uint)m_Width, (uint)m_Height, m_GOPs[0].Index.FrameDateTime, buffers[0], buffers[1]);
                        }
                        else if (((time - this.m_DB_Begin).TotalSeconds >= this.m_Param.MaxSize_PlayFile))
                        {
                            // A new file starts when the current one spans at least
                            // MaxSize_PlayFile seconds from m_DB_Begin. It begins at the first
                            // buffered frame's time, and its codec data comes from this key
                            // frame's SPS and PPS.
                            this.CreateWriter((uint)m_Width, (uint)m_Height, m_GOPs[0].Index.FrameDateTime, buffers[0], buffers[1]);
                        }
                        // Each buffered frame gets an equal share of the time up to this key
                        // frame, e.g. 25 frames from 10:00:00 with the key at 10:00:01 get 40 ms
                        // each.
                        TimeSpan span = time - m_GOPs[0].Index.FrameDateTime;
                        double gopspan = span.TotalMilliseconds / m_GOPCount;
                        for (int i = 0; i < m_GOPCount; i++)
                        {
                            m_GOPs[i].Index.Duration = TimeSpan.FromMilliseconds(gopspan);
                            m_MkvWriter.WriteNextSample(m_GOPs[i]);
                        }
                    }
                    m_GOPCount = 0;
                }
                //檢查時間
                if (time >= m_Param.End)
                {
                    // At or past End, AddLast writes any pending frames up to the last stored
                    // frame's time and closes the file. This frame is not stored, and isend makes
                    // Parse set IsEnd.
                    AddLast(m_LastFrameTime);

                    m_Flow = Flows.End;
                    isend = true;
                }
                //索引結束

                if (m_Flow == Flows.Write)
                {
                    // Stores the frame in the next GOP slot, adding a slot when the list is too
                    // short.
                    int nGop = m_GOPCount + 1;
                    if (m_GOPs.Count < nGop)
                    {
                        m_GOPs.Add(new CQMediaSample());
                    }
                    m_GOPs[m_GOPCount].Frame.SetLength(0);
                    for (int i = 0; i < buffers.Count; i++)
                    {
                        // Each NAL unit is prefixed with its 4-byte length, reversed from
                        // BitConverter order, which gives big-endian on little-endian hosts.
                        byte[] bbb = BitConverter.GetBytes(buffers[i].Length);
                        Array.Reverse(bbb);
                        m_GOPs[m_GOPCount].Frame.Write(bbb, 0, bbb.Length);
                        m_GOPs[m_GOPCount].Frame.Write(buffers[i], 0, buffers[i].Length);
                    }
                    m_GOPs[m_GOPCount].Frame.Position = 0;
                    m_GOPs[m_GOPCount].Index.SampleType = QSampleTypes.Video;
                    m_GOPs[m_GOPCount].Index.IsKeyFrame = key;
                    m_GOPs[m_GOPCount].Index.StreamIndex = 1;
                    m_GOPs[m_GOPCount].Index.FrameDateTime = time;
                    m_GOPs[m_GOPCount].Index.Size = (int)m_GOPs[m_GOPCount].Frame.Length;
                    m_GOPCount = nGop;
                    m_LastFrameTime = time;
                }
            }
            return true;
        }
        /// <summary>
        /// Records the current file in the play-file database from m_DB_Begin to endtime;
        /// m_WriterFile must not be null.
        /// </summary>
        private bool AddDB(DateTime endtime)
        {
            bool result = true;
            this.m_DB_End = endtime;
            this.m_PlayFileManager.AddNewPlayFile_Edge(this.m_Param.StreamKey, this.m_DB_Begin, this.m_DB_End, this.m_WriterFile.Name, this.m_Param.BeginFileName);
            return result;
        }
        /// <summary>
        /// Writes any buffered frames, records the file in the database and closes writer and file;
        /// with no writer nothing is written or recorded. Durations run from the first buffered
        /// frame to time, e.g. 3 frames at 0, 40 and 80 ms with time at 80 ms get 26.7 ms each.
        /// </summary>
        private void AddLast(DateTime time)
        {
            if (this.m_MkvWriter != null)
            {
                if (m_GOPCount > 0)
                {
                    double gopspan = (time - m_GOPs[0].Index.FrameDateTime).TotalMilliseconds / m_GOPCount;
                    for (int i = 0; i < m_GOPCount; i++)
                    {
                        m_GOPs[i].Index.Duration = TimeSpan.FromMilliseconds(gopspan);
                        m_MkvWriter.WriteNextSample(m_GOPs[i]);
                    }
                    m_GOPCount = 0;
                }
                AddDB(time);
            }
            if (this.m_MkvWriter != null)
            {
                this.m_MkvWriter.Close();
                this.m_MkvWriter = null;
            }
            if (this.m_WriterFile != null)
            {
                this.m_WriterFile.Close();
                this.m_WriterFile.Dispose();
                this.m_WriterFile = null;
            }
        }
        /// <summary>
        /// Closes any open file after recording it as ending at time, then opens a new MKV file
        /// starting at time with an H.264 track built from sps and pps.
        /// </summary>
        private void CreateWriter(uint width, uint height, DateTime time, byte[] sps, byte[] pps)
        {
            if (this.m_MkvWriter != null)
            {
                AddDB(time);
            }
            if (this.m_MkvWriter != null)
            {
                this.m_MkvWriter.Close();
                this.m_MkvWriter = null;
            }
            if (this.m_WriterFile != null)
            {
                this.m_WriterFile.Close();
                this.m_WriterFile.Dispose();
                this.m_WriterFile = null;
            }
            this.m_DB_Begin = time;
            this.m_MkvWriter = new CQMKVWriter();
            TimeSpan span = new TimeSpan();
            m_MkvWriter.AddVideo_H264(width, height, span
                , JalbeRen.MKV.CQMKVWriter.BuildH264Codecdata(sps, pps));
            string folder = String.Format(@"{0}\", m_Param.StreamFolder);
            if (Directory.Exists(folder) == false)
            {
                Directory.CreateDirectory(folder);
            }
            // Named after the start time, e.g. 10:05:30.250 gives a name ending in
            // _100530_250_edge_record.mkv.
            string file = String.Format(@"{0}{1}_edge_record.mkv", folder, time.ToString("yyyyMMdd_HHmmss_fff", DateTimeFormatInfo.InvariantInfo));
            // FileShare.ReadWrite lets other processes open the file while it is being written.
            this.m_WriterFile = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            this.m_MkvWriter.Open(this.m_WriterFile);
            m_BeginTime_File = time;
        }
    }
}
