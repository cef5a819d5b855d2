using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DraneFen.Protocol.Http.Define;
using DraneFen.Protocol.RTCP;
using DraneFen.Protocol.RTP;
using DraneFen.Protocol.RTP.Parse;
using DraneFen.Protocol.RTSP.Define;
using DraneFen.Protocol.SDP;

namespace DraneFen.Protocol.RTSP
{
    /// <summary>
    /// The RTSP client of one camera stream. Open connects to URL (the credentials in its user part), asks OPTIONS
    /// and DESCRIBE (answering a Basic or Digest challenge), sets up each video and audio medium of the SDP, over
    /// TCP interleaved or, when OverType is UDP, over a pair of UDP ports, and PLAYs; a thread then receives the RTP
    /// packets, gathers them into frames through the medium's parser and raises OnGetRTPFrame per frame, sending
    /// RTCP receiver reports when UseRTCP is set. Each step is told through OnOutMessgae with its state.
    /// </summary>
    public class CQRTSPClient : IDisposable
    {
        public enum ClinetStates
        {
            Close,
            Connect,
            Handshake,
            RecvData,
            Error
        }

        /// <summary>
        /// One frame: a video frame (and whether it is a key frame) or an audio frame; the other stream is null.
        /// </summary>
        public delegate void GetRTPFrameDelegate(CQRTSPClient sender, MemoryStream video, bool key, MemoryStream audio);
        public delegate void OutMessgaeDelegate(CQRTSPClinetMessgae msg);
        public event GetRTPFrameDelegate OnGetRTPFrame;
        public event OutMessgaeDelegate OnOutMessgae;
        /// <summary>
        /// A packet that carries an RTP header extension (ExtContent), before it is added to its frame.
        /// </summary>
        public delegate void GetRTPExtensionDelegate(CQRTSPClient sender, CQRTPPacket_Recv packet);
        public event GetRTPExtensionDelegate OnGetRTPExtension;

        private class CQTrack
        {
            public CQMediaData Media = new CQMediaData();
            public CQFrameData Data = new CQFrameData();
            public string Control;
            public IQRTP_Parser Parser;
            public CQRTPPacket_Recv Packet = new CQRTPPacket_Recv();
            public CQRTCP_RR RR = new CQRTCP_RR();
            public CQOverTCP Channel = new CQOverTCP();
            public CQTransportPort ClientPort = new CQTransportPort();
            public CQTransportPort ServerPort = new CQTransportPort();
            public Socket RTP;
            public Socket RTCP;
        }

        private Socket m_Socket;
        private BufferedStream m_Stream;
        private readonly object m_SendLock = new object();
        private CQAuthBuilder m_Auth;
        private string m_Challenge;
        private int m_CSeq;
        private string m_Session;
        private string m_Url;
        private IPAddress m_Server;
        private List<CQTrack> m_Tracks = new List<CQTrack>();
        private Thread m_Thread;
        private volatile bool m_Closing;
        private Stopwatch m_Clock;

        public CQRTSPClient()
        {
            UserAgent = "QQ";
            TimeOut = 60;
            UDPBufferSize = 1024 * 800;
            Medias = new List<CQMediaData>();
        }

        /// <summary>
        /// rtsp://[user:password@]host[:port]/path
        /// </summary>
        public string URL { get; set; }
        public string UserAgent { get; set; }
        /// <summary>
        /// UDP sets the media up over UDP; any other value over TCP interleaved.
        /// </summary>
        public OverTypes OverType { get; set; }
        /// <summary>
        /// The receive buffer of each UDP socket, in bytes.
        /// </summary>
        public int UDPBufferSize { get; set; }
        public bool UseRTCP { get; set; }
        /// <summary>
        /// Seconds to wait for the camera's answers and, once playing, for its data.
        /// </summary>
        public int TimeOut { get; set; }
        public StartSuffixs StartSuffix { get; set; }
        public ClinetStates State { get; private set; }
        /// <summary>
        /// The media of the last DESCRIBE that are received.
        /// </summary>
        public List<CQMediaData> Medias { get; private set; }
        /// <summary>
        /// The UDP ports here of the first medium (0 over TCP).
        /// </summary>
        public CQTransportPort ClientPort { get { return m_Tracks.Count > 0 ? m_Tracks[0].ClientPort : new CQTransportPort(); } }

        /// <summary>
        /// Connects and plays; false (after an Error message) when the camera cannot be reached or refuses a step.
        /// </summary>
        public bool Open()
        {
            Close();
            m_Closing = false;
            string step = "Connect";
            bool ok = false;
            try
            {
                Uri uri = new Uri(URL);
                int port = uri.Port > 0 ? uri.Port : 554;
                m_Auth = new CQAuthBuilder();
                if (uri.UserInfo.Length > 0)
                {
                    m_Auth.SetUserInfo(Uri.UnescapeDataString(uri.UserInfo));
                }
                m_Url = uri.GetComponents(UriComponents.SchemeAndServer | UriComponents.PathAndQuery, UriFormat.UriEscaped);
                m_Challenge = m_Session = null;
                Out(ClinetStates.Connect, step, uri.Host + ":" + port);
                m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IAsyncResult connect = m_Socket.BeginConnect(uri.Host, port, null, null);
                if (!connect.AsyncWaitHandle.WaitOne(TimeOut * 1000))
                {
                    throw new SocketException((int)SocketError.TimedOut);
                }
                m_Socket.EndConnect(connect);
                m_Socket.ReceiveTimeout = TimeOut * 1000;
                m_Server = ((IPEndPoint)m_Socket.RemoteEndPoint).Address;
                m_Stream = new BufferedStream(new NetworkStream(m_Socket), 65536);

                Dictionary<string, string> headers;
                string body;
                step = "OPTIONS";
                if (Request(step, m_Url, "", out headers, out body) != 200)
                {
                    return false;
                }
                step = "DESCRIBE";
                if (Request(step, m_Url, "Accept: application/sdp\r\n", out headers, out body) != 200)
                {
                    return false;
                }
                string contentBase;
                if (!headers.TryGetValue("Content-Base", out contentBase) && !headers.TryGetValue("Content-Location", out contentBase))
                {
                    contentBase = m_Url;
                }
                string aggregate = ParseSDP(body, contentBase);
                step = "SETUP";
                for (int i = 0; i < m_Tracks.Count; i++)
                {
                    if (Request(step, m_Tracks[i].Control, Transport(m_Tracks[i], i), out headers, out body) != 200)
                    {
                        return false;
                    }
                    string value;
                    if (headers.TryGetValue("Session", out value))
                    {
                        m_Session = value.Split(';')[0].Trim();
                    }
                    if (headers.TryGetValue("Transport", out value))
                    {
                        foreach (string item in value.Split(';'))
                        {
                            if (item.StartsWith("server_port=", StringComparison.Ordinal))
                            {
                                m_Tracks[i].ServerPort.Parse(item.Substring(12));
                            }
                            else if (item.StartsWith("interleaved=", StringComparison.Ordinal))
                            {
                                CQTransportPort channels = new CQTransportPort();
                                channels.Parse(item.Substring(12));
                                m_Tracks[i].Channel.ID = (byte)channels.RTP;
                            }
                        }
                    }
                }
                step = "PLAY";
                if (Request(step, aggregate, "Range: npt=0.000-\r\n", out headers, out body) != 200)
                {
                    return false;
                }
                ok = true;
            }
            catch (Exception ex)
            {
                Out(ClinetStates.Error, step == "Connect" ? "Connect fail" : step, ex.Message);
                return false;
            }
            finally
            {
                if (!ok)
                {
                    Release();
                }
            }
            m_Clock = Stopwatch.StartNew();
            m_Thread = new Thread(Receive) { IsBackground = true, Name = "RTSP " + m_Url };
            m_Thread.Start();
            Out(ClinetStates.RecvData, "PLAY", m_Url);
            return true;
        }

        /// <summary>
        /// Sends TEARDOWN and closes the connection and the media sockets.
        /// </summary>
        public void Close()
        {
            m_Closing = true;
            if (m_Socket == null)
            {
                return;
            }
            if (m_Session != null)
            {
                try
                {
                    Send(Head("TEARDOWN", m_Url) + "\r\n");
                }
                catch (Exception)
                {
                }
            }
            Release();
            if (m_Thread != null && m_Thread != Thread.CurrentThread)
            {
                m_Thread.Join(2000);
            }
            m_Thread = null;
            Out(ClinetStates.Close, "TEARDOWN", m_Url);
        }

        public void Dispose()
        {
            Close();
        }

        private void Release()
        {
            if (m_Socket != null)
            {
                m_Socket.Close();
                m_Socket = null;
            }
            foreach (CQTrack track in m_Tracks)
            {
                if (track.RTP != null)
                {
                    track.RTP.Close();
                    track.RTCP.Close();
                }
                if (track.Parser != null)
                {
                    track.Parser.Dispose();
                }
            }
            m_Session = null;
        }

        private void Out(ClinetStates state, string msg, string msg1)
        {
            State = state;
            OutMessgaeDelegate handler = OnOutMessgae;
            if (handler != null)
            {
                handler(new CQRTSPClinetMessgae() { Time = DateTime.Now, State = state, Msg = msg, Msg1 = msg1 });
            }
        }

        #region RTSP requests
        private string Head(string method, string url)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(method).Append(' ').Append(url).Append(" RTSP/1.0\r\n");
            sb.Append("CSeq: ").Append(++m_CSeq).Append("\r\n");
            if (m_Challenge != null)
            {
                // Digest answers are made per method and URL.
                string hr;
                m_Auth.Method = method;
                m_Auth.Uri = url;
                m_Auth.Build(m_Challenge, out hr);
                sb.Append(m_Auth.ToString());
            }
            if (!string.IsNullOrEmpty(UserAgent))
            {
                sb.Append("User-Agent: ").Append(UserAgent).Append("\r\n");
            }
            if (m_Session != null)
            {
                sb.Append("Session: ").Append(m_Session).Append("\r\n");
            }
            return sb.ToString();
        }

        private void Send(string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            lock (m_SendLock)
            {
                m_Socket.Send(data);
            }
        }

        /// <summary>
        /// Sends a request and reads its answer (once more with credentials after a 401 challenge); returns its code.
        /// </summary>
        private int Request(string method, string url, string extra, out Dictionary<string, string> headers, out string body)
        {
            for (int attempt = 0; ; attempt++)
            {
                Send(Head(method, url) + extra + "\r\n");
                string status = ReadLine();
                string[] vs = status.Split(' ');
                int code = (vs.Length > 1 && vs[0].StartsWith("RTSP/", StringComparison.Ordinal)) ? int.Parse(vs[1]) : 0;
                body = ReadMessage(out headers);
                string challenge;
                if (code == 401 && attempt == 0 && m_Auth.UserName != null && headers.TryGetValue("WWW-Authenticate", out challenge))
                {
                    m_Challenge = challenge;
                    continue;
                }
                Out(code == 200 ? ClinetStates.Handshake : ClinetStates.Error, method, status);
                return code;
            }
        }

        /// <summary>
        /// Reads the headers and the body of a message whose first line is read.
        /// </summary>
        private string ReadMessage(out Dictionary<string, string> headers)
        {
            headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string line;
            while ((line = ReadLine()).Length > 0)
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                // Of several challenges, Digest is kept.
                if (!(headers.ContainsKey(name) && value.StartsWith("Basic", StringComparison.OrdinalIgnoreCase)))
                {
                    headers[name] = value;
                }
            }
            string length;
            byte[] body = new byte[headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
            ReadFully(body, body.Length);
            return Encoding.UTF8.GetString(body);
        }

        private string ReadLine()
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = m_Stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    sb.Append((char)b);
                }
            }
            if (b < 0)
            {
                throw new IOException("The camera closed the connection.");
            }
            return sb.ToString();
        }

        private void ReadFully(byte[] buffer, int size)
        {
            for (int read = 0, n; read < size; read += n)
            {
                if ((n = m_Stream.Read(buffer, read, size - read)) <= 0)
                {
                    throw new IOException("The camera closed the connection.");
                }
            }
        }

        /// <summary>
        /// Takes the video and audio media of the SDP as tracks, each with its parser; returns the URL of the
        /// aggregate control (for PLAY).
        /// </summary>
        private string ParseSDP(string sdp, string contentBase)
        {
            m_Tracks.Clear();
            Medias.Clear();
            string aggregate = contentBase;
            CQTrack track = null;
            foreach (string raw in sdp.Split('\n'))
            {
                string line = raw.Trim();
                if (line.StartsWith("m=", StringComparison.Ordinal))
                {
                    // m=<media> <port> <proto> <fmt>
                    string[] vs = line.Substring(2).Split(' ');
                    track = null;
                    media_data.types type;
                    int payload;
                    if (vs.Length > 3 && Enum.TryParse(vs[0], out type) && type != media_data.types.application && int.TryParse(vs[3], out payload))
                    {
                        track = new CQTrack();
                        track.Data.Type = type;
                        track.Media.Type = type;
                        track.Data.Payload = payload;
                        track.Control = contentBase;
                        if (payload == 0)
                        {
                            // The static type that needs no rtpmap (RFC 3551).
                            track.Media.RTPmap.Parse("0 PCMU/8000");
                        }
                        m_Tracks.Add(track);
                    }
                }
                else if (line.StartsWith("a=rtpmap:", StringComparison.Ordinal) && track != null)
                {
                    CQrtpmap_data map = new CQrtpmap_data();
                    if (map.Parse(line) && map.Payload == track.Data.Payload)
                    {
                        track.Media.RTPmap = map;
                    }
                }
                else if (line.StartsWith("a=control:", StringComparison.Ordinal))
                {
                    string control = line.Substring(10).Trim();
                    if (control != "*")
                    {
                        control = control.StartsWith("rtsp://", StringComparison.OrdinalIgnoreCase) ? control : contentBase.TrimEnd('/') + "/" + control;
                    }
                    else
                    {
                        control = contentBase;
                    }
                    if (track != null)
                    {
                        track.Control = control;
                    }
                    else if (m_Tracks.Count == 0)
                    {
                        aggregate = control;
                    }
                }
            }
            foreach (CQTrack t in m_Tracks)
            {
                string codec = (t.Media.RTPmap.Codec ?? "").ToUpperInvariant();
                t.Parser = codec == "H264" ? new CQRTP_H264Parse() : codec == "MP4V-ES" ? new CQRTP_MP4VESParser() : codec == "PCMU" ? (IQRTP_Parser)new CQRTP_ULAWParse() : new CQRTP_DefaultParse();
                t.Parser.StreamType = t.Data.Type == media_data.types.video ? StreamTypes.Video : StreamTypes.Audio;
                t.Parser.StartSuffix = StartSuffix;
                Medias.Add(t.Media);
            }
            return aggregate;
        }

        /// <summary>
        /// The Transport header of a SETUP: interleaved channels 2i and 2i+1, or a pair of UDP ports bound here.
        /// </summary>
        private string Transport(CQTrack track, int index)
        {
            if (OverType != OverTypes.UDP)
            {
                track.Channel.ID = (byte)(index * 2);
                return string.Format("Transport: RTP/AVP/TCP;unicast;interleaved={0}-{1}\r\n", index * 2, index * 2 + 1);
            }
            // An even RTP port and the next one for RTCP.
            while (track.RTP == null)
            {
                Socket rtp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                rtp.Bind(new IPEndPoint(IPAddress.Any, 0));
                int port = ((IPEndPoint)rtp.LocalEndPoint).Port;
                Socket rtcp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    if (port % 2 != 0)
                    {
                        throw new SocketException((int)SocketError.AddressAlreadyInUse);
                    }
                    rtcp.Bind(new IPEndPoint(IPAddress.Any, port + 1));
                    rtp.ReceiveBufferSize = UDPBufferSize;
                    track.RTP = rtp;
                    track.RTCP = rtcp;
                    track.ClientPort.RTP = port;
                    track.ClientPort.RTCP = port + 1;
                }
                catch (SocketException)
                {
                    rtp.Close();
                    rtcp.Close();
                }
            }
            return string.Format("Transport: RTP/AVP;unicast;client_port={0}\r\n", track.ClientPort);
        }
        #endregion

        #region Receive
        private void Receive()
        {
            byte[] buffer = new byte[65536];
            try
            {
                if (OverType != OverTypes.UDP)
                {
                    CQOverTCP head = new CQOverTCP();
                    while (!m_Closing)
                    {
                        ReadFully(buffer, 1);
                        if (buffer[0] != head.Key)
                        {
                            // An RTSP message from the camera (an answer or its own request): skipped.
                            ReadLine();
                            Dictionary<string, string> headers;
                            ReadMessage(out headers);
                            continue;
                        }
                        ReadFully(buffer, 3);
                        head.Parse(new byte[] { head.Key, buffer[0], buffer[1], buffer[2] });
                        ReadFully(buffer, head.Size);
                        CQTrack track = m_Tracks.Find(t => t.Channel.ID == head.ID);
                        if (track != null)
                        {
                            OnRTP(track, buffer, head.Size);
                        }
                    }
                }
                else
                {
                    List<Socket> sockets = new List<Socket>();
                    m_Tracks.ForEach(t => sockets.Add(t.RTP));
                    m_Tracks.ForEach(t => sockets.Add(t.RTCP));
                    long last = m_Clock.ElapsedMilliseconds;
                    while (!m_Closing)
                    {
                        List<Socket> ready = new List<Socket>(sockets);
                        Socket.Select(ready, null, null, 500000);
                        foreach (Socket socket in ready)
                        {
                            int size = socket.Receive(buffer);
                            CQTrack track = m_Tracks.Find(t => t.RTP == socket);
                            if (track != null)
                            {
                                last = m_Clock.ElapsedMilliseconds;
                                OnRTP(track, buffer, size);
                            }
                        }
                        if (m_Clock.ElapsedMilliseconds - last > TimeOut * 1000L)
                        {
                            throw new TimeoutException("No data for " + TimeOut + " s.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!m_Closing)
                {
                    Out(ClinetStates.Error, "Receive", ex.Message);
                    Release();
                }
            }
        }

        /// <summary>
        /// One RTP packet of a track: counted for the receiver report, added to the track's frame, and the frame
        /// handed on once complete.
        /// </summary>
        private void OnRTP(CQTrack track, byte[] data, int size)
        {
            if (!track.Packet.Parse(data, 0, size) || track.Packet.Payload != track.Data.Payload)
            {
                return;
            }
            if (UseRTCP)
            {
                track.RR.Update(track.Packet, (long)(m_Clock.Elapsed.TotalSeconds * track.Media.RTPmap.ClockRate));
                if (DateTime.Now - track.RR.LastSend > TimeSpan.FromSeconds(5))
                {
                    track.RR.LastSend = DateTime.Now;
                    SendRR(track, track.RR.ToByte());
                }
            }
            GetRTPExtensionDelegate extension = OnGetRTPExtension;
            if (extension != null && track.Packet.Extension == 1)
            {
                extension(this, track.Packet);
            }
            MemoryStream frame = track.Data.Frame;
            track.Parser.Parse(track.Packet, frame);
            if (!track.Parser.HasFrame)
            {
                return;
            }
            frame.Position = 0;
            GetRTPFrameDelegate handler = OnGetRTPFrame;
            if (handler != null)
            {
                if (track.Parser.StreamType == StreamTypes.Video)
                {
                    handler(this, frame, track.Parser.LastFrameIsKey, null);
                }
                else
                {
                    handler(this, null, false, frame);
                }
            }
            frame.SetLength(0);
        }

        private void SendRR(CQTrack track, byte[] rr)
        {
            if (OverType == OverTypes.UDP)
            {
                track.RTCP.SendTo(rr, new IPEndPoint(m_Server, track.ServerPort.RTCP));
                return;
            }
            byte[] packet = new byte[rr.Length + 4];
            Array.Copy(new CQOverTCP() { ID = (byte)(track.Channel.ID + 1), Size = rr.Length }.ToByte(), packet, 4);
            Array.Copy(rr, 0, packet, 4, rr.Length);
            lock (m_SendLock)
            {
                m_Socket.Send(packet);
            }
        }
        #endregion
    }
}
