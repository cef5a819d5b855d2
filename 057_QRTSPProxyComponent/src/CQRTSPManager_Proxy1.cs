using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DraneFen.Protocol.RTP.Packeted;
using DraneFen.Protocol.RTSP;
using DraneFen.Protocol.RTSP.Session;
using DraneFen.Protocol.SDP;
using QRTSPProxyComponent.Command;

namespace QRTSPProxyComponent
{
    /// <summary>
    /// The RTSP proxy of one NVR (Param): OpenSource opens an RTSP client on each of its sources, on a thread of the
    /// manager's (again 5 s after one fails), and the clients handed over with their first request (AddTarget) are
    /// served the frames of the source that their URL finds, until they go or RemoveTarget drops them. Each step of a
    /// source and each client that comes, changes or goes is told through OnOutMessage.
    /// </summary>
    public class CQRTSPManager_Proxy1
    {
        public delegate void OutMessageDelegate(CQRTSPManager_Proxy_Messgae msg);
        public event OutMessageDelegate OnOutMessage;

        /// <summary>
        /// A source: its parameters and next open time, its client, and the packeting of its frames.
        /// </summary>
        private class CQSource
        {
            public CQParam_NVR Param;
            public CQRTSPClient Client = new CQRTSPClient();
            public CQRTP_DefaultPacketed H264 = new CQRTP_H264Packeted();
            public CQRTP_DefaultPacketed Default = new CQRTP_DefaultPacketed();
        }

        private readonly List<CQSource> m_Sources = new List<CQSource>();
        private readonly List<CQRTSPSession_Proxy> m_Targets = new List<CQRTSPSession_Proxy>();
        private CQRTSPPorxyParam_NVR m_Opened;
        private Thread m_Thread;
        private volatile bool m_Stop;

        public CQRTSPPorxyParam_NVR Param { get; set; }

        /// <summary>
        /// Opens every source of Param, or opens them again.
        /// </summary>
        public void OpenSource()
        {
            lock (m_Sources)
            {
                if (m_Opened != Param)
                {
                    CloseSources();
                    m_Opened = Param;
                    foreach (CQRTSPPorxyParam_NVRData data in Param.Sources)
                    {
                        CQSource source = new CQSource() { Param = new CQParam_NVR(data) };
                        source.Client.URL = string.IsNullOrEmpty(data.ProxySourceURL_L) ? data.ProxySourceURL_H : data.ProxySourceURL_L;
                        source.Client.OverType = data.OverType;
                        source.Client.UDPBufferSize = data.UDPBufferSize;
                        source.Client.UserAgent = data.UserAgent;
                        source.Client.OnGetRTPFrame += (sender, video, key, audio) => Relay(source, video, key, audio);
                        source.Client.OnOutMessgae += msg => SourceMessage(source, msg);
                        m_Sources.Add(source);
                    }
                }
                m_Sources.ForEach(s => s.Param.NextOpenTime = DateTime.Now);
            }
            if (m_Thread == null)
            {
                m_Thread = new Thread(Run) { IsBackground = true, Name = "RTSP proxy" };
                m_Thread.Start();
            }
        }

        /// <summary>
        /// Opens each source when its time has come.
        /// </summary>
        private void Run()
        {
            while (!m_Stop)
            {
                CQSource[] due;
                lock (m_Sources)
                {
                    due = m_Sources.Where(s => s.Param.NextOpenTime <= DateTime.Now && !m_Stop).ToArray();
                }
                foreach (CQSource source in due)
                {
                    source.Param.NextOpenTime = DateTime.MaxValue;
                    source.Client.Open();
                }
                Thread.Sleep(200);
            }
        }

        private void SourceMessage(CQSource source, CQRTSPClinetMessgae msg)
        {
            if (msg.State == CQRTSPClient.ClinetStates.Error && !m_Stop)
            {
                source.Param.NextOpenTime = DateTime.Now.AddSeconds(5);
            }
            Out(new CQRTSPManager_Proxy_Messgae() { SourceMessage = msg });
        }

        /// <summary>
        /// Packets a frame of a source once and sends it to the clients that play that source.
        /// </summary>
        private void Relay(CQSource source, MemoryStream video, bool key, MemoryStream audio)
        {
            CQRTSPSession_Proxy[] targets;
            lock (m_Targets)
            {
                targets = m_Targets.Where(t => t.Source == source.Client).ToArray();
            }
            media_data.types type = video != null ? media_data.types.video : media_data.types.audio;
            int index = source.Client.Medias.FindIndex(m => m.Type == type);
            if (targets.Length == 0 || index < 0)
            {
                return;
            }
            CQRTP_DefaultPacketed packeted = "H264".Equals(source.Client.Medias[index].RTPmap.Codec, StringComparison.OrdinalIgnoreCase) ? source.H264 : source.Default;
            packeted.Packet(video ?? audio);
            foreach (CQRTSPSession_Proxy target in targets)
            {
                target.SendFrame(index, video != null, key, packeted.Payloads);
            }
        }

        /// <summary>
        /// The source for a client's URL: its path must be Param.Suffix (when set); the first source that plays.
        /// </summary>
        internal CQRTSPClient FindSource(Uri url)
        {
            if (!string.IsNullOrEmpty(Param.Suffix) && !url.AbsolutePath.TrimEnd('/').Equals(Param.Suffix.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            lock (m_Sources)
            {
                CQSource source = m_Sources.Find(s => s.Client.State == CQRTSPClient.ClinetStates.RecvData);
                return source != null ? source.Client : null;
            }
        }

        /// <summary>
        /// True when the request that came with the connection is not RTSP: the proxy serves RTSP alone, so it is
        /// answered 404 and the connection closed.
        /// </summary>
        public bool CheckHttpTarget(Socket socket, byte[] data, int len)
        {
            string line = Encoding.ASCII.GetString(data, 0, len).Split('\n')[0];
            if (line.Contains(" RTSP/"))
            {
                return false;
            }
            try
            {
                socket.Send(Encoding.ASCII.GetBytes("HTTP/1.0 404 Not Found\r\nContent-Length: 0\r\n\r\n"));
            }
            catch (SocketException)
            {
            }
            socket.Close();
            return true;
        }

        /// <summary>
        /// Serves a client: data (len bytes) is what was read of its connection. Param's account, password and
        /// authorization type are asked of it.
        /// </summary>
        public void AddTarget(CQRTSPSession_Proxy target, byte[] data, int len)
        {
            target.Manager = this;
            target.Account = Param.Account;
            target.Password = Param.Password;
            target.AuthType = Param.AuthType;
            target.OnStateChange += TargetStateChange;
            lock (m_Targets)
            {
                m_Targets.Add(target);
            }
            OutClient(target, CQRTSPManager_Proxy_ClientOP.OPs.Add);
            target.Open(data, len);
        }

        private void TargetStateChange(CQRTSPSession sender)
        {
            CQRTSPSession_Proxy target = (CQRTSPSession_Proxy)sender;
            if (target.State == CQRTSPSession.States.Close)
            {
                lock (m_Targets)
                {
                    m_Targets.Remove(target);
                }
            }
            OutClient(target, target.State == CQRTSPSession.States.Close ? CQRTSPManager_Proxy_ClientOP.OPs.Remove : CQRTSPManager_Proxy_ClientOP.OPs.Update);
        }

        private void OutClient(CQRTSPSession_Proxy target, CQRTSPManager_Proxy_ClientOP.OPs op)
        {
            CQRTSPManager_Proxy_Messgae msg = new CQRTSPManager_Proxy_Messgae();
            (op == CQRTSPManager_Proxy_ClientOP.OPs.Remove ? msg.RemoveClient : msg.AddClient).CopyFrom(new CQRTSPManager_Proxy_ClientOP()
            {
                Option = op,
                IP = target.RemoteEnd.Address.ToString(),
                Port = target.RemoteEnd.Port,
                OverType = target.OverType,
                SessionState = target.State
            });
            Out(msg);
        }

        /// <summary>
        /// Drops the clients at the address and port given.
        /// </summary>
        public void RemoveTarget(CQRemoveClientData data)
        {
            CQRTSPSession_Proxy[] targets;
            lock (m_Targets)
            {
                targets = m_Targets.Where(t => t.RemoteEnd.Port == data.Port && t.RemoteEnd.Address.ToString() == data.IP).ToArray();
            }
            foreach (CQRTSPSession_Proxy target in targets)
            {
                target.Close();
            }
        }

        /// <summary>
        /// Drops every client and closes the sources.
        /// </summary>
        public void Stop()
        {
            m_Stop = true;
            CQRTSPSession_Proxy[] targets;
            lock (m_Targets)
            {
                targets = m_Targets.ToArray();
            }
            foreach (CQRTSPSession_Proxy target in targets)
            {
                target.Close();
            }
            lock (m_Sources)
            {
                CloseSources();
            }
        }

        private void CloseSources()
        {
            m_Sources.ForEach(s => s.Client.Close());
            m_Sources.Clear();
            m_Opened = null;
        }

        private void Out(CQRTSPManager_Proxy_Messgae msg)
        {
            OutMessageDelegate handler = OnOutMessage;
            if (handler != null)
            {
                handler(msg);
            }
        }
    }
}
