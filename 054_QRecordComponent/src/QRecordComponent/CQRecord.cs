using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DraneFen.Protocol.RTP;
using DraneFen.Protocol.RTP.Parse;
using DraneFen.Protocol.RTSP;
using DraneFen.Protocol.RTSP.Define;
using DraneFen.Protocol.SDP;
using JalbeRen;
using JalbeRen.MKV;
using JalbeRen.Tool;
using QCommon.Log;
using QRecord_sd;
using QRecordComponent.DB;
using QRecordComponent.DB.Define;

namespace QRecordComponent
{
    /// <summary>
    /// The recorder of one camera stream (QRecord_sd hosts one per process). Start opens the camera at the param's
    /// Url with the RTSP client and cuts its H.264 video (and mu-law audio) into GOPs, from key frame to key frame; a
    /// writer thread puts them into MKV files of MaxSize_PlayFile seconds in StreamFolder, each registered in the
    /// play-file database as it grows. The camera's MELBETRA RTP header extension names its events (triggers): each new
    /// one is stored as an event, with the last key frame as its picture (made a JPEG by ffmpeg) when the command asks
    /// for event snapshots. In event recording each file is kept only when an event falls within its PreTime/PostTime
    /// window. A status message goes out every second: Wait while connecting, Recording, Disconnected (reconnecting),
    /// Fail when the camera cannot be opened at all, RecordEnd once stopped with the last file closed.
    /// </summary>
    public class CQRecord
    {
        public delegate void OutMessageDelegate(CQMessgae msg);
        public event OutMessageDelegate OnOutMessage;

        private CQRecordParam m_Param;
        private CQRecordCommand m_Command = new CQRecordCommand();
        private readonly CQPlayFileManager m_PlayFileManager = new CQPlayFileManager();
        private readonly CQPreviewSnapshotSetting m_PreviewSetting = new CQPreviewSnapshotSetting();
        private readonly CQH264Tool m_H264Tool = new CQH264Tool();
        private readonly object m_Lock = new object();
        private readonly object m_ClientLock = new object();
        private readonly ManualResetEvent m_StopEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent m_ErrorEvent = new ManualResetEvent(false);
        private readonly AutoResetEvent m_GOPEvent = new AutoResetEvent(false);
        private CQRTSPClient m_Client;
        private Thread m_ConnectThread, m_WriteThread, m_MessageThread;
        private volatile bool m_IsStop;

        private RecordStates m_State = RecordStates.Wait;
        private string m_Text = "";
        private DateTime m_FirstRecordTime;
        private CQTransportPort m_Port = new CQTransportPort();
        private readonly CQWriteDiskMessag m_WriteDisk = new CQWriteDiskMessag();
        private readonly List<CQEventManagerData> m_Events = new List<CQEventManagerData>();
        private readonly List<CQEventManagerData> m_Pending = new List<CQEventManagerData>();
        private readonly Queue<CQEventManagerData> m_Snapshots = new Queue<CQEventManagerData>();
        private HashSet<string> m_Triggers = new HashSet<string>();

        // The tracks written (video 1, audio 2 as in the MKV files), the GOP being gathered, the GOPs waiting for the
        // writer, and the last key frame with its SPS and PPS.
        private CQRTPStream_TCP m_Video, m_Audio;
        private CQMKVGOPBuffer m_GOP;
        private readonly Queue<CQMKVGOPBuffer> m_GOPs = new Queue<CQMKVGOPBuffer>();
        private bool m_WriteEnd;
        private readonly CQTempExtensionData m_KeyFrame = new CQTempExtensionData() { StartSuffix = StartSuffixs.Start4 };
        private byte[] m_SPS, m_PPS;

        private CQMKVWriter m_Writer;
        private FileStream m_File;
        private DateTime m_FileBegin, m_FileEnd;
        private bool m_FileIsEvent, m_NewFile;
        private readonly List<CQPlayFileMangerData> m_EventFiles = new List<CQPlayFileMangerData>();

        public bool Start(CQRecordParam param)
        {
            m_Param = param;
            m_Command = param.RecordCommand ?? new CQRecordCommand();
            m_PreviewSetting.EnableSnapshot = param.IsEnablePreviewSnapshot;
            m_PlayFileManager.Open(param.PlayFileManagerDBName);
            m_ConnectThread = new Thread(Connect) { IsBackground = true, Name = "Record connect" };
            m_WriteThread = new Thread(Write) { IsBackground = true, Name = "Record write" };
            m_MessageThread = new Thread(Message) { IsBackground = true, Name = "Record message" };
            m_ConnectThread.Start();
            m_WriteThread.Start();
            m_MessageThread.Start();
            return true;
        }

        /// <summary>
        /// Takes the new command; a switch between continuous and event recording starts a new file.
        /// </summary>
        public bool RecordChange(CQRecordCommand command)
        {
            lock (m_Lock)
            {
                m_NewFile |= command.IsEnableEventRecord != m_Command.IsEnableEventRecord;
                m_Command = command;
            }
            return true;
        }

        /// <summary>
        /// Closes the camera, writes the GOPs still waiting, closes the last file and tells RecordEnd (Fail when the
        /// camera was never opened).
        /// </summary>
        public bool Stop()
        {
            if (m_Param == null)
            {
                return false;
            }
            m_IsStop = true;
            m_StopEvent.Set();
            lock (m_ClientLock)
            {
                if (m_Client != null)
                {
                    m_Client.Close();
                }
            }
            m_ConnectThread.Join();
            lock (m_Lock)
            {
                EndGOP();
                m_WriteEnd = true;
                // Events whose key frame never came are told without a picture.
                m_Events.AddRange(m_Pending);
                m_Pending.Clear();
            }
            m_GOPEvent.Set();
            m_WriteThread.Join();
            m_MessageThread.Join();
            ConvertSnapshots();
            OutMessage(m_State == RecordStates.Fail ? RecordStates.Fail : RecordStates.RecordEnd);
            m_PlayFileManager.Close();
            return true;
        }

        #region Camera
        /// <summary>
        /// Opens the camera and waits until it fails or the recorder stops; once it has been opened, a lost camera is
        /// opened again every 5 s (Disconnected); one that cannot be opened the first time is Fail.
        /// </summary>
        private void Connect()
        {
            bool connected = false;
            while (!m_IsStop)
            {
                CQRTSPClient client = new CQRTSPClient()
                {
                    URL = m_Param.Url,
                    UserAgent = m_Param.UserAgent,
                    OverType = m_Param.OverType,
                    UDPBufferSize = m_Param.UDPBufferSize,
                    UseRTCP = m_Param.UseRTCP,
                    TimeOut = m_Param.TimeOut,
                    StartSuffix = m_KeyFrame.StartSuffix
                };
                client.OnOutMessgae += Client_OnOutMessgae;
                client.OnGetRTPExtension += Client_OnGetRTPExtension;
                client.OnGetRTPFrame += Client_OnGetRTPFrame;
                lock (m_ClientLock)
                {
                    if (m_IsStop)
                    {
                        break;
                    }
                    m_Client = client;
                }
                m_ErrorEvent.Reset();
                bool opened = false;
                try
                {
                    opened = client.Open();
                }
                catch (Exception ex)
                {
                    // Stop closes the client while it opens.
                    ErrorLog.WriteErrorLog(ex, "CQRecord-Connect");
                }
                if (opened)
                {
                    connected = true;
                    m_Video = m_Audio = null;
                    foreach (CQMediaData media in client.Medias)
                    {
                        string codec = (media.RTPmap.Codec ?? "").ToUpperInvariant();
                        if (codec == "H264" && m_Video == null)
                        {
                            m_Video = new CQRTPStream_TCP() { ID = 1, Track = codec };
                        }
                        else if (codec == "PCMU" && m_Audio == null)
                        {
                            m_Audio = new CQRTPStream_TCP() { ID = 2, Track = codec };
                        }
                    }
                    m_Port = client.ClientPort;
                    m_State = RecordStates.Recording;
                    WaitHandle.WaitAny(new WaitHandle[] { m_StopEvent, m_ErrorEvent });
                }
                else if (!connected && !m_IsStop)
                {
                    m_State = RecordStates.Fail;
                    break;
                }
                lock (m_ClientLock)
                {
                    client.Close();
                }
                if (m_IsStop)
                {
                    break;
                }
                // A new file after the gap; the GOP gathered so far ends here.
                lock (m_Lock)
                {
                    EndGOP();
                    m_NewFile = true;
                }
                m_State = RecordStates.Disconnected;
                m_StopEvent.WaitOne(5000);
            }
        }

        private void Client_OnOutMessgae(CQRTSPClinetMessgae msg)
        {
            m_Text = msg.ToString();
            if (msg.State == CQRTSPClient.ClinetStates.Error && msg.Msg == "Receive")
            {
                m_ErrorEvent.Set();
            }
        }

        /// <summary>
        /// A key frame ends the GOP gathered and starts the next one (frames before the first key frame are dropped);
        /// video goes into the GOP as MKV wants it (each NAL unit after its 4-byte length), audio as it comes.
        /// </summary>
        private void Client_OnGetRTPFrame(CQRTSPClient sender, MemoryStream video, bool key, MemoryStream audio)
        {
            lock (m_Lock)
            {
                if (video != null && m_Video != null)
                {
                    List<byte[]> nals;
                    m_H264Tool.Split(video, out nals);
                    if (key)
                    {
                        foreach (byte[] nal in nals)
                        {
                            switch (nal[0] & 0x1F)
                            {
                                case 7: m_SPS = nal; break;
                                case 8: m_PPS = nal; break;
                            }
                        }
                        if (m_SPS == null || m_PPS == null)
                        {
                            return;
                        }
                        EndGOP();
                        m_GOP = new CQMKVGOPBuffer();
                        m_KeyFrame.Time = m_GOP.Begin;
                        m_KeyFrame.Header.SetLength(0);
                        foreach (byte[] nal in new[] { m_SPS, m_PPS })
                        {
                            m_KeyFrame.Header.Write(new byte[] { 0, 0, 0, 1 }, 0, 4);
                            m_KeyFrame.Header.Write(nal, 0, nal.Length);
                        }
                        m_KeyFrame.KeyFrame.SetLength(0);
                        video.WriteTo(m_KeyFrame.KeyFrame);
                        foreach (CQEventManagerData data in m_Pending)
                        {
                            string raw = Path.ChangeExtension(data.ImageL, ".eraw");
                            Directory.CreateDirectory(Path.GetDirectoryName(raw));
                            using (FileStream file = new FileStream(raw, FileMode.Create))
                            {
                                m_KeyFrame.Header.WriteTo(file);
                                m_KeyFrame.KeyFrame.WriteTo(file);
                            }
                            m_Snapshots.Enqueue(data);
                        }
                        m_Pending.Clear();
                    }
                    if (m_GOP == null)
                    {
                        return;
                    }
                    MemoryStream frame = m_Video.Frame;
                    frame.SetLength(0);
                    foreach (byte[] nal in nals)
                    {
                        frame.Write(new byte[] { (byte)(nal.Length >> 24), (byte)(nal.Length >> 16), (byte)(nal.Length >> 8), (byte)nal.Length }, 0, 4);
                        frame.Write(nal, 0, nal.Length);
                    }
                    m_GOP.AddFrame(frame, m_Video.ID, key);
                }
                else if (audio != null && m_Audio != null && m_GOP != null)
                {
                    m_GOP.AddFrame(audio, m_Audio.ID, false);
                }
            }
        }

        /// <summary>
        /// Hands the GOP gathered to the writer.
        /// </summary>
        private void EndGOP()
        {
            if (m_GOP != null)
            {
                m_GOP.End = DateTime.Now;
                m_GOPs.Enqueue(m_GOP);
                m_GOP = null;
                m_GOPEvent.Set();
            }
        }

        /// <summary>
        /// The triggers of the MELBETRA extension (one or more names, separated by spaces or commas): each one that the
        /// previous extension did not name is a new event, stored at once; its picture, when asked for, is the next key
        /// frame (the one whose packet carries the extension), written raw (.eraw) and made a JPEG before the event is
        /// told.
        /// </summary>
        private void Client_OnGetRTPExtension(CQRTSPClient sender, CQRTPPacket_Recv packet)
        {
            CQRTPExstension_Melbetra extension = new CQRTPExstension_Melbetra();
            DateTime now = DateTime.Now;
            if (!extension.Parse(now, packet.ExtContent, m_KeyFrame.KeyFrame))
            {
                return;
            }
            HashSet<string> triggers = new HashSet<string>(extension.Trigger == null ? new string[0] : extension.Trigger.TriggerStr.Split(new[] { ' ', ',', '\0' }, StringSplitOptions.RemoveEmptyEntries));
            List<CQEventManagerData> events = triggers.Where(x => !m_Triggers.Contains(x)).Select(x => new CQEventManagerData() { Time = now, Name = x, ImageL = "" }).ToList();
            m_Triggers = triggers;
            if (events.Count == 0)
            {
                return;
            }
            bool snapshot = m_Command.IsEnableEventSnapshot;
            for (int i = 0; snapshot && i < events.Count; i++)
            {
                events[i].ImageL = Path.Combine(Path.Combine(m_Param.CameraFolder, "Event"), string.Format("{0}_{1}.jpg", now.ToString("yyyyMMdd_HHmmss_fff", DateTimeFormatInfo.InvariantInfo), i));
            }
            m_PlayFileManager.AddEvent(events);
            lock (m_Lock)
            {
                (snapshot ? m_Pending : m_Events).AddRange(events);
                m_WriteDisk.NonTransformEventCount = m_Pending.Count + m_Snapshots.Count;
            }
        }
        #endregion

        #region Files
        private void Write()
        {
            while (true)
            {
                CQMKVGOPBuffer gop = null;
                lock (m_Lock)
                {
                    if (m_GOPs.Count > 0)
                    {
                        gop = m_GOPs.Dequeue();
                    }
                    else if (m_WriteEnd)
                    {
                        break;
                    }
                    m_WriteDisk.GOPCount = m_GOPs.Count;
                }
                try
                {
                    if (gop != null)
                    {
                        WriteGOP(gop);
                    }
                    else
                    {
                        m_GOPEvent.WaitOne(500);
                    }
                    CheckEventFiles(false);
                }
                catch (Exception ex)
                {
                    ErrorLog.WriteErrorLog(ex, "CQRecord-Write");
                }
            }
            try
            {
                CloseFile();
                CheckEventFiles(true);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQRecord-Write");
            }
        }

        private void WriteGOP(CQMKVGOPBuffer gop)
        {
            bool newfile;
            lock (m_Lock)
            {
                newfile = m_NewFile;
                m_NewFile = false;
            }
            if (m_Writer == null || newfile || (gop.Begin - m_FileBegin).TotalSeconds >= m_Param.MaxSize_PlayFile)
            {
                NewFile(gop);
            }
            m_Writer.WriteGOP(gop.Data.ToArray(), gop.GOPs, gop.End - gop.Begin);
            m_FileEnd = gop.End;
            m_PlayFileManager.UpdateLastPlayFileEndTime(m_File.Name, m_FileEnd);
            if (m_FirstRecordTime == DateTime.MinValue)
            {
                m_FirstRecordTime = gop.Begin;
            }
            m_WriteDisk.LastWriteGOPTime = DateTime.Now;
        }

        /// <summary>
        /// Closes the file written and starts yyyyMMdd_HHmmss_fff.mkv (its first GOP's time) in the stream folder, with
        /// the camera's video size and tracks, registered as the stream's recording file (with its preview snapshot when
        /// they are enabled: the GOP's key frame, raw).
        /// </summary>
        private void NewFile(CQMKVGOPBuffer gop)
        {
            CloseFile();
            DateTime begin = gop.Begin;
            string name = begin.ToString("yyyyMMdd_HHmmss_fff", DateTimeFormatInfo.InvariantInfo);
            Directory.CreateDirectory(m_Param.StreamFolder);
            string file = Path.Combine(m_Param.StreamFolder, name + ".mkv");
            string preview = "";
            int width, height;
            m_Writer = new CQMKVWriter();
            lock (m_Lock)
            {
                m_H264Tool.ParseSPS(m_SPS, out width, out height);
                m_Writer.AddVideo_H264((uint)width, (uint)height, new TimeSpan(), CQMKVWriter.BuildH264Codecdata(m_SPS, m_PPS));
                if (m_Audio != null)
                {
                    m_Writer.AddAudio_ULAW(1, 8, 8000, null);
                }
                m_FileIsEvent = m_Command.IsEnableEventRecord;
            }
            if (m_PreviewSetting.EnableSnapshot)
            {
                using (CQPreviewSnapshotRaw snapshot = new CQPreviewSnapshotRaw() { Time = begin, HaveStartCode = true })
                {
                    snapshot.KeyFrame.Write(gop.Data.GetBuffer(), 0, (int)gop.GOPs[0].Size);
                    new CQMediaSample().AddStartCode(snapshot.KeyFrame);
                    string folder = Path.Combine(m_Param.PreviewSnaphshotFolder, name);
                    Directory.CreateDirectory(folder);
                    preview = Path.Combine(folder, name + ".eraw");
                    File.WriteAllBytes(preview, snapshot.KeyFrame.ToArray());
                }
            }
            m_File = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            m_Writer.Open(m_File);
            m_FileBegin = m_FileEnd = begin;
            m_PlayFileManager.AddNewPlayFile(m_Param.StreamKey, begin, begin, file,
                m_FileIsEvent ? CQPlayFileMangerData.EventRecordStates.EventRecord : CQPlayFileMangerData.EventRecordStates.None,
                m_Param.PreTime, m_Param.PostTime, preview, CQPlayFileMangerData.MelbetraEdgeTypes.MKVAllInOne);
        }

        private void CloseFile()
        {
            if (m_Writer == null)
            {
                return;
            }
            string file = m_File.Name;
            m_Writer.Close();
            m_File.Close();
            m_Writer = null;
            m_File = null;
            m_PlayFileManager.UpdateLastPlayFileEndTime(file, m_FileEnd);
            m_PlayFileManager.ClearIsRecording(file);
            if (m_FileIsEvent)
            {
                m_EventFiles.Add(new CQPlayFileMangerData(m_Param.StreamKey, m_FileBegin, m_FileEnd, file, false) { PreTime = m_Param.PreTime, PostTime = m_Param.PostTime });
            }
        }

        /// <summary>
        /// An event-recording file whose window has passed (all of them when stopping) and holds no event is marked
        /// NoEvent, which takes it out of playback.
        /// </summary>
        private void CheckEventFiles(bool all)
        {
            foreach (CQPlayFileMangerData data in m_EventFiles.Where(x => all || DateTime.Now > x.End.AddSeconds(x.PreTime)).ToList())
            {
                bool hasevent;
                if (m_PlayFileManager.HasEvent(data, out hasevent) && !hasevent)
                {
                    m_PlayFileManager.UpdateEventRecordStateFromPlayFile(CQPlayFileMangerData.EventRecordStates.NoEvent, data.File, data.StreamKey);
                }
                m_EventFiles.Remove(data);
            }
        }
        #endregion

        #region Messages
        private void Message()
        {
            do
            {
                ConvertSnapshots();
                OutMessage(m_State);
            }
            while (!m_StopEvent.WaitOne(1000));
        }

        /// <summary>
        /// Makes the JPEG of each event picture waiting (QFFmpeg), then the event can be told.
        /// </summary>
        private void ConvertSnapshots()
        {
            while (true)
            {
                CQEventManagerData data;
                lock (m_Lock)
                {
                    if (m_Snapshots.Count == 0)
                    {
                        return;
                    }
                    data = m_Snapshots.Peek();
                }
                string raw = Path.ChangeExtension(data.ImageL, ".eraw");
                using (QFFmpeg.FFmpeg ffmpeg = new QFFmpeg.FFmpeg() { EventFile = raw })
                {
                    ffmpeg.eraw2jpg(data.ImageL);
                }
                File.Delete(raw);
                lock (m_Lock)
                {
                    m_Snapshots.Dequeue();
                    m_Events.Add(data);
                    m_WriteDisk.LastTransEventTime = DateTime.Now;
                    m_WriteDisk.NonTransformEventCount = m_Pending.Count + m_Snapshots.Count;
                }
            }
        }

        private void OutMessage(RecordStates state)
        {
            CQMessgae msg = new CQMessgae() { State = state, Message = m_Text, FirstRecordTime = m_FirstRecordTime, RTP_Port = m_Port.RTP, RTCP_Port = m_Port.RTCP };
            lock (m_Lock)
            {
                msg.WriteDiskMessgae = m_WriteDisk;
                msg.EventDatas.AddRange(m_Events);
                m_Events.Clear();
            }
            OutMessageDelegate handler = OnOutMessage;
            if (handler != null)
            {
                handler(msg);
            }
        }
        #endregion
    }
}
