/*
 * Runs a local HTTP/RTSP listener, routes each new connection by URL path to a record-query,
 * playback, download or push session, and keeps those sessions in a shared list guarded by
 * m_SessionsLock. A background worker polls every 300 ms: it closes and drops ended sessions,
 * checks cache timeouts, and sends an XML status message (disk space, record status, events) to
 * push sessions. RTSP and HTTP requests for the live path are handed to a separate proxy process
 * started by CreateEagleEyesLive; that process gets the client socket and the raw request through
 * its standard input. Device and FOS data arrive through the IQDeviceChange methods and are copied
 * onto the record service on each HTTP request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using DraneFen.Protocol.Http;
using DraneFen.Protocol.Http.Define;
using DraneFen.Protocol.RTSP;
using Microsoft.Xml.Serialization.GeneratedAssembly;
using System.ComponentModel;
using System.IO;
using System.Net.NetworkInformation;
using System.Xml;
using System.Xml.Serialization;
using QRecordService.HTTP;
using QRecordService.Define;
using QRTSPProxyComponent.Command;
using IQRecordService;
using QRecordService.HTTP.MELBETRA;
namespace QRecordUI_CMS
{    
    /// <summary>
    /// Owns the listener, the session list and the proxy processes; the constructor starts
    /// listening and starts the worker, so one instance is live as soon as it is created.
    /// </summary>
    public class CQHttpService : IQDeviceChange
    {                       
        /// <summary>
        /// Seconds between unconditional pushes; a push also goes out sooner whenever BuildPushData
        /// reports a change.
        /// </summary>
        private const double SESSION_PUSH_TIMEOUT = 5;

        /// <summary>
        /// Accepts connections and raises OnNewSession with the socket and the parsed request; its
        /// address can be changed later by Open.
        /// </summary>
        private CQHttpListen m_HttpListen;

        /// <summary>
        /// Runs m_Thread_DoWork, which never returns, so the worker lives as long as the process.
        /// </summary>
        private BackgroundWorker m_Thread;
        /// <summary>
        /// Every opened session, added in m_HttpListen_OnNewSession and removed by the worker once
        /// IsEnd is true; read and written only while m_SessionsLock is held.
        /// </summary>
        private List<IQHttpSession> m_Sessions;
        private object m_SessionsLock;

        /// <summary>
        /// One message object reused on every pass; BuildPushData clears and refills its lists each
        /// time.
        /// </summary>
        private CQHttpPushMessage m_HttpPushData;
        /// <summary>
        /// Time of the last send, compared with SESSION_PUSH_TIMEOUT to force a periodic push.
        /// </summary>
        private DateTime m_LastPushTime;
        private XmlSerializer m_Xml_HttpPushData;
        /// <summary>
        /// Free-space total from the last reported disk list, in HDDFree_Real units; starts at 0,
        /// so the first pass reports once the total exceeds the threshold.
        /// </summary>
        private long m_LastDiskFreeSum = 0;

        /// <summary>
        /// Shared with RecordService in the constructor; download sessions are added here and the
        /// worker calls IsTimeOut on it every pass.
        /// </summary>
        private IQHttpCacheManager m_Caches = new CQHttpCaches();
        
        public QRecordService.HTTP.CQRecordService RecordService { get; set; }
        public QRecordService.HTTP.CQRecordPushService RecordPushService { get; set; }
        private XmlSerializer m_Xml_ProxyCommand = new XmlSerializer(typeof(CQRTSPProxyCommand));
        private QRecordUIDB.Define.CQFOS_TargetData m_FOS_Target;
        private List<QRecordUIDB.Define.CQFos_Source> m_FOSs;
        public string EagleEyeMAC { get; set; }
        //  eagleeye
        Dictionary<string, Process> m_EagleEyesLives = new Dictionary<string, Process>();

        XmlSerializer m_Xml_AddClient = new XmlSerializer(typeof(CQRTSPProxyCommand));

        private object m_DevicesLock = new object();
        /// <summary>
        /// Camera list kept by the IQDeviceChange methods under m_DevicesLock; the same list
        /// instance is assigned to the record service on each HTTP request.
        /// </summary>
        private List<QRecordUIDB.Define.CameraData> m_Devices = new List<QRecordUIDB.Define.CameraData>();
        public CQHttpService()
        {
            try
            {
                // A serializer typed for CQHttpPushMessage, used to write m_HttpPushData into each
                // push packet.
                m_Xml_HttpPushData = new CQHttpPushMessageSerializer();

                RecordService = new QRecordService.HTTP.CQRecordService();
                RecordService.Caches = m_Caches;
                RecordPushService = new QRecordService.HTTP.CQRecordPushService();
                m_LastPushTime = DateTime.Now;

                m_HttpPushData = new CQHttpPushMessage();

                m_SessionsLock = new object();
                m_Sessions = new List<IQHttpSession>();
                m_HttpListen = new CQHttpListen();
                // Starts bound to loopback port 3333; Open can move it to another address, by
                // default port 33333.
                m_HttpListen.Address = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 3333);
                m_HttpListen.OnNewSession += m_HttpListen_OnNewSession;
                // Listening begins before the worker starts, so sessions may be added before the
                // first cleanup pass.
                m_HttpListen.Open();

                m_Thread = new BackgroundWorker();
                m_Thread.DoWork += m_Thread_DoWork;
                m_Thread.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts one proxy process for the live path, passing every device's low and high source
        /// URLs as one serialized command. Returns true even when an exception was caught and
        /// traced.
        /// </summary>
        public bool CreateEagleEyesLive(List<QRecordUIDB.Define.CQEagleEyesDeviceData> datas)
        {
            bool result = true;
            try
            {

                string args = "";
                using (MemoryStream ms = new MemoryStream())
                using (XmlWriter writer = XmlWriter.Create(ms))
                {
                    CQRTSPPorxyParam_NVR nvrParam = new CQRTSPPorxyParam_NVR();
                    // The same path is passed on the command line and used as the dictionary key
                    // and as the routing path in m_HttpListen_OnNewSession.
                    nvrParam.Suffix = "/live/video/ch1";
                    for (int i = 0; i < datas.Count; i++)
                    {
                        CQRTSPPorxyParam_NVRData source = new CQRTSPPorxyParam_NVRData();
                        source.ProxySourceURL_L = datas[i].SourceURL_L;
                        source.ProxySourceURL_H = datas[i].SourceURL_H;
                        // Each source uses UDP transport with a receive buffer of 81920 and
                        // carries its single channel number.
                        source.UDPBufferSize = 81920;
                        source.OverType = DraneFen.Protocol.RTSP.Define.OverTypes.UDP;
                        source.Channels.Add(datas[i].Channel);
                        nvrParam.Sources.Add(source);
                    }

                    CQRTSPProxyCommand cmd = new CQRTSPProxyCommand();
                    cmd.Param_NVR = nvrParam;
                    m_Xml_ProxyCommand.Serialize(writer, cmd);
                    // The argument is one quoted string of three space-separated tokens: a mode
                    // word, the path, and the Base64 of the XML command, so the XML needs no
                    // escaping on the command line.
                    args = String.Format("\"{0} {1} {2}\"", "eagleeyes_live","/live/video/ch1", 
                        Convert.ToBase64String(ms.ToArray()));
                }
                    
                Process process = null;           
            
            
                if (string.IsNullOrEmpty(args) == false)
                {


                    process = new Process();

                    // The proxy executable must sit in the application base directory.
                    ProcessStartInfo info = new ProcessStartInfo(
                            AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "QRTSPProxySession_sd_Lanviza.exe");
                    info.CreateNoWindow = true;
                    info.RedirectStandardOutput = true;
                    // Standard input is redirected because AddEagleEyesChild sends each new client
                    // to this process as a line on its stdin.
                    info.RedirectStandardInput = true;

                    info.UseShellExecute = false;
                    info.Arguments = args;
                    process.OutputDataReceived += process_OutputDataReceived;
                    process.StartInfo = info;
                    process.Start();
                    // Starts asynchronous reading of the redirected stdout; each line goes to
                    // process_OutputDataReceived.
                    process.BeginOutputReadLine();

                    // A second call still starts a process, but the dictionary keeps the first
                    // one, so clients only ever reach the first process.
                    if (m_EagleEyesLives.ContainsKey("/live/video/ch1") == false)
                    {                        
                        m_EagleEyesLives.Add("/live/video/ch1", process);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Returns in both branches, so every line the proxy writes is read and discarded.
        /// </summary>
        private void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data) == false)
            {
                return;
            }
        }


        /// <summary>
        /// Worker loop: every 300 ms it cleans up sessions and caches, then builds and, when due,
        /// sends the push message. Each pass has its own try/catch, so one failure is traced and
        /// the loop goes on.
        /// </summary>
        private void m_Thread_DoWork(object sender, DoWorkEventArgs e)
        {            
            while (true)
            {
                System.Threading.Thread.Sleep(300);
                try
                {
                    //  session timeout
                    List<IQHttpSession> sessions_remove = new List<IQHttpSession>();
                    try
                    {
                        Monitor.Enter(m_SessionsLock);
                        // Ended sessions are collected first and removed in a second loop, because
                        // removing from m_Sessions inside this foreach would throw
                        // InvalidOperationException.
                        foreach (IQHttpSession s in m_Sessions)
                        {
                            if (s.IsEnd())
                            {
                                s.Close();
                                sessions_remove.Add(s);
                            }
                        }

                        for (int i = 0; i < sessions_remove.Count; i++)
                        {
                            m_Sessions.Remove(sessions_remove[i]);
                            sessions_remove[i] = null;
                        }
                        List<IQHttpCache> cache;
                        // Lets the cache manager expire timed-out entries such as download
                        // sessions; the list it returns is not used here.
                        m_Caches.IsTimeOut(out cache);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                        Trace.WriteLine(ex.StackTrace);
                    }
                    finally
                    {
                        Monitor.Exit(m_SessionsLock);
                    }

                    //  push data
                    //  list all session need push data
                    List<IQHttpSession> sessions_pushs = null;
                    try
                    {
                        Monitor.Enter(m_SessionsLock);
                        // Snapshot of push sessions, taken under the lock, so packets can be
                        // queued after the lock is released without blocking new sessions.
                        sessions_pushs = m_Sessions.Where(x => x is CQHttpSessionPush).ToList();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                        Trace.WriteLine(ex.StackTrace);
                    }
                    finally
                    {
                        Monitor.Exit(m_SessionsLock);
                    }
                    // With no push session, nothing is built and m_LastPushTime is not advanced.
                    if (sessions_pushs.Count() > 0)
                    {
                        // Time is set before m_LastPushTime is updated, so each sent packet
                        // carries the time of the previous send.
                        m_HttpPushData.Time = m_LastPushTime;
                        // BuildPushData runs on every pass while a push session exists, even when
                        // nothing is sent. It clears the HDD, record status and event lists and
                        // refills them from what RecordPushService.Pop returns.
                        bool change = BuildPushData();
                        // Example: last send at 10:00:00 and no change; passes at 10:00:03 skip,
                        // and the pass at 10:00:05.1 sends, since 5.1 seconds is at least 5.
                        if ((DateTime.Now - m_LastPushTime).TotalSeconds >= SESSION_PUSH_TIMEOUT ||
                            change == true)
                        {
                            m_LastPushTime = DateTime.Now;
                            CQHttpPushPacket packet = new CQHttpPushPacket();
                            // One packet is built and the same object is queued on every push
                            // session.
                            BuildPaushPacket_From_Xml(m_Xml_HttpPushData, packet, m_HttpPushData);

                            foreach (IQHttpSession s in sessions_pushs)
                            {
                                CQHttpSessionPush pushSession = s as CQHttpSessionPush;
                                if (pushSession != null)
                                {
                                    pushSession.AddPacket(packet);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                }
            }
        }        

        /// <summary>
        /// Moves the listener to a new address only when the IP text or port differs; if opening
        /// the new address fails, it restores and reopens the old one and returns false. An
        /// unchanged address returns true without reopening.
        /// </summary>
        public bool Open(string ip="127.0.0.1", int port=33333)
        {
            bool result = true;
            IPEndPoint addr_new = new IPEndPoint(IPAddress.Parse(ip),port);
            Trace.WriteLine(string.Format("CQHttpService-Open IP:{0} Port:{1}",ip,port));
            IPEndPoint addr_bak = m_HttpListen.Address;
            if (m_HttpListen.Address.Address.ToString() != addr_new.Address.ToString() ||
                m_HttpListen.Address.Port != addr_new.Port)
            {
                m_HttpListen.Address = addr_new;

                if (!m_HttpListen.Open())
                {
                    m_HttpListen.Address = addr_bak;
                    m_HttpListen.Open();
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Closes the listener only; open sessions and the worker keep running.
        /// </summary>
        public bool Close()
        {
            bool result = true;
            m_HttpListen.Close();
            return result;
        }

        /// <summary>
        /// Build Push Data
        /// </summary>
        /// <returns></returns>
        private bool BuildPushData()
        {
            // Returns true if any disk, record status or event entry was added, which makes the
            // worker send at once.
            bool result = false;

            m_HttpPushData.HDDs.Clear();

            List<QRecordUIDB.Define.HDDStatus> hdds;
            this.RecordPushService.Pop(out hdds);
            long HDD_Free_Sum = hdds.Sum(x => x.HDDFree_Real);
            // Disks are reported only when total free space moved by more than 5 × 1024 × 1024 =
            // 5,242,880. Example: last sum 100,000,000, new sum 94,000,000, difference 6,000,000,
            // so every disk is listed and the sum stored; with a difference of 4,000,000 the HDD
            // list stays empty.
            if (Math.Abs(m_LastDiskFreeSum - HDD_Free_Sum) > 1024 * 1024 * 5)
            {
                m_LastDiskFreeSum = HDD_Free_Sum;
                foreach (QRecordUIDB.Define.HDDStatus hdd in hdds)
                {
                    // Set inside the loop, so an empty disk list never counts as a change even
                    // when the sum moves.
                    result = true;
                    CQHDDStatusChange_PushData data = new CQHDDStatusChange_PushData();
                    data.Name = hdd.HDDName;
                    data.Free = hdd.HDDFree_Real;
                    data.Total = hdd.HDDTotal_Real;
                    m_HttpPushData.HDDs.Add(data);
                }
            }

            List<QRecordUIDB.Define.CameraStreamData> datas;
            RecordPushService.Pop(out datas);            

            m_HttpPushData.RecordStatusChanges.Clear();
            // Streams are grouped by their parent camera: one entry per camera, with that camera's
            // IPData.Key as ID and one status per stream.
            foreach (var camera in datas.GroupBy(x => { return x.Camera_Parent; }))
            {
                result = true;
                CQCameraRecordStatus_Push cameraStatus = new CQCameraRecordStatus_Push();
                cameraStatus.ID = camera.Key.IPData.Key;
                foreach (QRecordUIDB.Define.CameraStreamData stream in camera)
                {
                    CQStreamRecordStatus_Push streamStatus = new CQStreamRecordStatus_Push();
                    streamStatus.ID = stream.Key;
                    streamStatus.Status = stream.RecordStatus;
                    cameraStatus.Streams.Add(streamStatus);
                }
                m_HttpPushData.RecordStatusChanges.Add(cameraStatus);
            }

            Dictionary<QRecordUIDB.Define.CameraData, List<QRecordComponent.DB.Define.CQEventManagerData>> events;
            m_HttpPushData.Events.Clear();
            RecordPushService.Pop(out events);
            // New events set result, so they go out with the push on this same pass.
            foreach (var cameraEvents in events)
            {
                foreach (var e in cameraEvents.Value)
                {
                    result = true;
                    CQEventTrigger_PushData data = new CQEventTrigger_PushData();
                    data.EvenKey = e.Key;
                    data.ID = cameraEvents.Key.IPData.Key;
                    data.Name = e.Name;
                    data.Time = e.Time;
                    m_HttpPushData.Events.Add(data);
                }
            }

            return result;
        }

        /// <summary>
        /// Serializes obj to XML, appends a CRLF CRLF blank line after it, and stores the bytes as
        /// UTF-8 text/plain content on the packet.
        /// </summary>
        private void BuildPaushPacket_From_Xml(XmlSerializer xml, CQHttpPushPacket packet, object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                xml.Serialize(ms, obj);          

                byte[] end = Encoding.UTF8.GetBytes("\r\n\r\n");
                ms.Write(end, 0, end.Length);

                packet.Content = ms.ToArray();
            }
            packet.Type.Charset = "utf-8";
            packet.Type.Type = "text/plain";
        }



        /// <summary>
        /// Hands the connection to the first live proxy process: the raw request bytes and a socket
        /// duplicated for that process id are sent as a Base64 XML AddClient command on one stdin
        /// line. With no live process nothing is done and the connection gets no session.
        /// </summary>
        private void AddEagleEyesChild(CQHttpListenData data)
        {
            if (m_EagleEyesLives.Count > 0)
            {
                using (MemoryStream ms = new MemoryStream())
                using (XmlWriter writer = XmlWriter.Create(ms))
                {
                    CQRTSPProxyCommand cmd = new CQRTSPProxyCommand();
                    cmd.CommandType = CQRTSPProxyCommand.CommmandTypes.AddClient;
                    cmd.ChildData = new CQRTSPProxyChildData();
                    cmd.ChildData.Data = data.Raw;
                    cmd.ChildData.DataSize = data.Raw.Length;
                    Trace.WriteLine(m_EagleEyesLives.ElementAt(0).Value.Id);
                    // DuplicateAndClose also closes the socket here, so this process must not use
                    // data.ClientSocket afterwards; callers return or break without creating a
                    // session.
                    cmd.ChildData.SocketInfo = data.ClientSocket.DuplicateAndClose(m_EagleEyesLives.ElementAt(0).Value.Id);

                    m_Xml_AddClient.Serialize(writer, cmd);

                    m_EagleEyesLives.ElementAt(0).Value.StandardInput.WriteLine(Convert.ToBase64String(ms.ToArray()));
                }
            }
        }

        /// <summary>
        /// Routes a new connection. RTSP requests are parsed only to check the live path; other
        /// RTSP paths get no session. HTTP requests are matched on the path before '?', ignoring
        /// case.
        /// </summary>
        private void m_HttpListen_OnNewSession(CQHttpListenData data)
        {
            if (data.Request.Protocol.Contains("RTSP"))
            {
                CQRTSPCommon common = new CQRTSPCommon();
                CQRTSPRequest request = new CQRTSPRequest() 
                { 
                    CommonData = common 
                };

                string data_s = Encoding.UTF8.GetString(data.Raw);
                request.Parse(data_s);

                if (request.URL.AbsolutePath == "/live/video/ch1")
                {
                    AddEagleEyesChild(data);
                    return;
                }
            }
            else
            {
                string[] path = data.Request.RawUrl.Split(new string[] { "?" }, StringSplitOptions.None);
                // A URL with more than one '?' splits into three or more parts and is dropped
                // without a session.
                if (path.Length != 0 && path.Length <= 2)
                {
                    if (path.Length == 2)
                    {
                        // Only "%20" in the query is decoded to a space; other escapes are left as
                        // they are.
                        path[1] = path[1].Replace("%20", " ");
                    }

                    IQHttpSession session = null;
                    // The record service gets the current device list and FOS data on every HTTP
                    // request, so changes from the IQDeviceChange methods apply from the next
                    // request.
                    this.RecordService.m_Devices = m_Devices;
                    this.RecordService.FOS_Target = this.m_FOS_Target;
                    this.RecordService.FOSs = this.m_FOSs;
                    Trace.WriteLine(path[0].ToUpper());
                    switch (path[0].ToUpperInvariant())
                    {
                        case "/LIVE/VIDEO/CH1":
                            AddEagleEyesChild(data);
                            break;
                        case "/CGI-BIN/POWER/NETWORKBK.CGI":
                        case "/CGI-BIN/SUPERVISOR/NETWORKBK.CGI":
                            string post_str = "";
                            if (data.Request.Method == "POST")
                            {
                                // The body length is clamped to the smaller of the declared length
                                // and the stream length, and never below 0. Example: declared 500,
                                // stream 300, so 300 bytes are read.
                                long content_length = Math.Max(0L, Math.Min((long)data.Request.ConentLength, data.Request.Content.Length));
                                byte[] buffer = new byte[content_length];
                                data.Request.Content.Seek(0, SeekOrigin.Begin);
                                data.Request.Content.Read(buffer, 0, buffer.Length);
                                post_str = Encoding.UTF8.GetString(buffer);
                            }
                            else if(path.Length > 1)
                            {
                                post_str = path[1];
                            }
                            Dictionary<string, string> args;
                            QRecordService.HTTP.CQRecordService.Parseargs_MELBETRA(post_str, out args, true);
                            if (args.ContainsKey("ACTION") && args["ACTION"] == "DOWNLOAD")
                            {
                                // Download sessions are also registered in m_Caches, so the
                                // worker's IsTimeOut pass covers them.
                                CDraneFenBk_DownloadFile file = new CDraneFenBk_DownloadFile(data.ClientSocket, data.Request);
                                file.Devices = this.RecordService.m_Devices;
                                m_Caches.Add(file);
                                session = file;
                            }
                            else
                            {
                                // The queries (record days and minutes, event lists) are the record service's.
                                session = new DraneFen.Protocol.Http.CQHttpSession(data.ClientSocket, data.Request) { HttpProcess = this.RecordService };
                            }
                            break;
                        case "/PLAYBACK.CGI":
                            // Each playback path gets its own session type, all given the device
                            // list taken from the record service.
                            session = new QRecordService.HTTP.Playback1.CQHttpSessionRecordPlayback1(data.ClientSocket, data.Request) { Devices = this.RecordService.m_Devices };
                            break;
                        case "/PLAYBACK1.CGI":
                            Trace.WriteLine("CQHttpSessionRecordPlayback2");
                            session = new QRecordService.HTTP.Playback2.CQHttpSessionRecordPlayback2
                                    (data.ClientSocket, data.Request) 
                                    { 
                                        Devices = this.RecordService.m_Devices
                                    };
                            break;
                        case "/PLAYBACK1_ALL.CGI":
                            Trace.WriteLine("CQHttpSessionRecordPlayback2");
                            session = new QRecordService.HTTP.Playback2.CQHttpSessionRecordPlayback2
                                    (data.ClientSocket, data.Request) 
                                    { 
                                        Devices = this.RecordService.m_Devices
                                    };
                            break;
                        // The FOS variants also carry the FOS target and sources taken from the
                        // record service.
                        case "/PLAYBACK1_FOS.CGI":
                            Trace.WriteLine("CQHttpSessionRecordPlayback2_FOS");
                            session = new QRecordService.HTTP.Playback2.CQHttpSessionRecordPlayback2
                            (data.ClientSocket, data.Request)
                            {
                                Devices = this.RecordService.m_Devices,
                                FOS_Target = this.RecordService.FOS_Target,
                                FOSs = this.RecordService.FOSs
                            };
                            break;
                        case "/PLAYBACK2.CGI":
                            Trace.WriteLine("CQHttpSessionRecordPlayback3");
                            session = new QRecordService.HTTP.Playback3.CQHttpSessionRecordPlayback3
                                    (data.ClientSocket, data.Request) 
                                    { 
                                        Devices = this.RecordService.m_Devices
                                    };
                            break;
                        case "/PLAYBACK2_FOS.CGI":
                            Trace.WriteLine("CQHttpSessionRecordPlayback2_FOS");
                            session = new QRecordService.HTTP.Playback2.CQHttpSessionRecordPlayback2
                                    (data.ClientSocket, data.Request) 
                                    { 
                                        Devices = this.RecordService.m_Devices,
                                        FOS_Target = this.RecordService.FOS_Target,
                                        FOSs = this.RecordService.FOSs
                                    };
                            break;
                        case "/PUSH.CGI":
                            // Push sessions get no content here; the worker finds them by type and
                            // queues packets on them.
                            session = new CQHttpSessionPush(data.ClientSocket, data.Request);
                            break;
                        default:
                            DraneFen.Protocol.Http.CQHttpSession httpSession = new DraneFen.Protocol.Http.CQHttpSession(data.ClientSocket, data.Request);
                            httpSession.HttpProcess = RecordService;
                            // The MAC is copied to the record service just before the generic
                            // session is created.
                            RecordService.EagleEyeMAC = this.EagleEyeMAC;
                            session = httpSession;
                            break;
                    }
                    // The live-path case leaves session null, so the handed-off socket is never
                    // opened or listed here.
                    if (session != null)
                    {
                        // Opened before being added, so the worker can check IsEnd on it once it
                        // is in the list.
                        session.Open();                        
                        Monitor.Enter(m_SessionsLock);
                        m_Sessions.Add(session);
                        Monitor.Exit(m_SessionsLock);
                    }
                }
            }
        }

        #region IQDeviceChange member

        /// <summary>
        /// Adds the camera under m_DevicesLock; the same object added twice appears twice. Always
        /// returns true.
        /// </summary>
        public bool DeviceChange_Add(QRecordUIDB.Define.CameraData data)
        {
            try
            {
                Monitor.Enter(m_DevicesLock);
                m_Devices.Add(data);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                Monitor.Exit(m_DevicesLock);
            }
            return true;
        }

        /// <summary>
        /// Removes only the first matching entry, by the list's equality; a missing camera is
        /// ignored. Always returns true.
        /// </summary>
        public bool DeviceChange_Remove(QRecordUIDB.Define.CameraData data)
        {
            try
            {
                Monitor.Enter(m_DevicesLock);
                m_Devices.Remove(data);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                Monitor.Exit(m_DevicesLock);
            }
            return true;
        }

        public bool DeviceChange_Clear()
        {
            try
            {
                Monitor.Enter(m_DevicesLock);
                m_Devices.Clear();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                Monitor.Exit(m_DevicesLock);
            }
            return true;
        }

        #region query
        /// <summary>
        /// get cameInfo from  channel
        /// </summary>
        /// <param name="channels">query device channels</param>
        /// <param name="cameras">return value</param>
        /// <returns></returns>
        public bool DeviceChange_GetCameraDataFromChannel(List<int> channels, out List<QRecordUIDB.Define.CameraData> cameras)
        {
            // Always returns an empty list and true; channels are not looked at.
            cameras = new List<QRecordUIDB.Define.CameraData>();            
            return true;
        }

        /// <summary>
        /// get CameraInfo from COD_KEY
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="cameras"></param>
        /// <returns></returns>
        public bool DeviceChange_GetCameraDataFromKey(List<int> keys, out List<QRecordUIDB.Define.CameraData> cameras)
        {
            cameras = new List<QRecordUIDB.Define.CameraData>();
            try
            {
                Monitor.Enter(m_DevicesLock);
                // Keeps cameras whose IPData.Key is in keys, in m_Devices order; a key given twice
                // still yields each camera once.
                cameras.AddRange(m_Devices.Where(x => keys.Any(y => y == x.IPData.Key)));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                Monitor.Exit(m_DevicesLock);
            }
            return true;
        }
        #endregion
        #endregion

        /// <summary>
        /// Stores the target reference; it reaches the record service on the next HTTP request.
        /// </summary>
        public bool DeviceCahnge_AddFOS_Server(QRecordUIDB.Define.CQFOS_TargetData fos)
        {
            m_FOS_Target = fos;
            return true;
        }

        public bool DeviceChange_FOS(List<QRecordUIDB.Define.CQFos_Source> data)
        {
            // Replaces the source list reference; the list is not copied.
            m_FOSs = data;
            return true;
        }

        /// <summary>
        /// Clears the target whatever fos is passed.
        /// </summary>
        public bool DeviceCahnge_RemoveFOS_Server(QRecordUIDB.Define.CQFOS_TargetData fos)
        {
            m_FOS_Target = null;
            return true;
        }
    }
}
