using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DraneFen.Protocol.Http.Define;
using DraneFen.Protocol.RTP;
using DraneFen.Protocol.RTSP.Define;

namespace DraneFen.Protocol.RTSP.Session
{
    /// <summary>
    /// The server side of one RTSP client connection. Open answers the requests that came with the connection, then
    /// those that follow, on a thread of its own: OPTIONS, DESCRIBE (the SDP of Describe, which sets the Tracks), SETUP
    /// of a track over TCP interleaved or a pair of UDP ports, PLAY (RTP-Info), GET_PARAMETER and TEARDOWN; every
    /// request but OPTIONS must carry Account and Password as AuthType asks. While playing, SendRTP sends a track's
    /// packets. TEARDOWN, the client going or Close ends it; each new State is told through OnStateChange.
    /// </summary>
    public abstract class CQRTSPSession : IDisposable
    {
        public enum States
        {
            Init,
            Ready,
            Playing,
            Close
        }
        public delegate void StateChangeDelegate(CQRTSPSession sender);
        public event StateChangeDelegate OnStateChange;

        /// <summary>
        /// One medium of the SDP (Control: the last part of its URL) as the client set it up.
        /// </summary>
        protected class CQTrack
        {
            public string Control;
            public bool IsSetup;
            public CQOverTCP Channel = new CQOverTCP();
            public CQTransportPort ClientPort = new CQTransportPort();
            public Socket RTP;
            public Socket RTCP;
            public CQRTPInfo Info = new CQRTPInfo();
        }

        // One character a byte, so that lengths in characters are lengths in bytes.
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private Socket m_Socket;
        private readonly object m_SendLock = new object();
        private readonly MemoryStream m_Recv = new MemoryStream();
        private readonly string m_Session = Guid.NewGuid().ToString("N").Substring(0, 16);
        private readonly string m_Nonce = Guid.NewGuid().ToString("N");
        private readonly int m_SSRC = new Random(Guid.NewGuid().GetHashCode()).Next();

        protected CQRTSPSession(Socket socket)
        {
            m_Socket = socket;
            m_Socket.SendTimeout = 5000;
            RemoteEnd = (IPEndPoint)socket.RemoteEndPoint;
            Tracks = new List<CQTrack>();
        }

        public IPEndPoint RemoteEnd { get; private set; }
        public States State { get; private set; }
        /// <summary>
        /// UDP when the client set its media up over UDP, else None (TCP interleaved).
        /// </summary>
        public OverTypes OverType { get; private set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public CQAuthorization.Types AuthType { get; set; }
        protected List<CQTrack> Tracks { get; private set; }

        /// <summary>
        /// The SDP of what the request's URL names, with a CQTrack in Tracks for each medium in it; null when there is none.
        /// </summary>
        protected abstract string Describe(CQRTSPRequest request);

        /// <summary>
        /// Answers the requests in data (what was read of the connection), then those that follow.
        /// </summary>
        public void Open(byte[] data, int size)
        {
            m_Recv.Write(data, 0, size);
            new Thread(Receive) { IsBackground = true, Name = "RTSP session " + RemoteEnd }.Start();
        }

        private void Receive()
        {
            byte[] buffer = new byte[8192];
            try
            {
                int size;
                while (Answer() && (size = m_Socket.Receive(buffer)) > 0)
                {
                    m_Recv.Write(buffer, 0, size);
                }
            }
            catch (Exception)
            {
            }
            Close();
        }

        /// <summary>
        /// Takes the whole messages off the bytes received: the client's interleaved packets (its RTCP reports) are
        /// passed over, requests answered. False once the session has ended.
        /// </summary>
        private bool Answer()
        {
            while (State != States.Close && m_Recv.Length > 0)
            {
                byte[] data = m_Recv.GetBuffer();
                int size = (int)m_Recv.Length;
                int used;
                CQRTSPRequest request = null;
                CQOverTCP head = new CQOverTCP();
                if (data[0] == head.Key)
                {
                    if (size < 4)
                    {
                        break;
                    }
                    head.Parse(new byte[] { data[0], data[1], data[2], data[3] });
                    used = 4 + head.Size;
                }
                else
                {
                    request = new CQRTSPRequest() { CommonData = new CQRTSPCommon() };
                    used = request.Parse(Latin1.GetString(data, 0, size)) ? request.Length : int.MaxValue;
                }
                if (used > size)
                {
                    break;
                }
                byte[] rest = new byte[size - used];
                Array.Copy(data, used, rest, 0, rest.Length);
                m_Recv.SetLength(0);
                m_Recv.Write(rest, 0, rest.Length);
                if (request != null)
                {
                    Answer(request);
                }
            }
            return State != States.Close;
        }

        private void Answer(CQRTSPRequest request)
        {
            int code = 200;
            string extra = "";
            string body = "";
            States next = State;
            if (request.Method != "OPTIONS" && !Authorized(request))
            {
                code = 401;
                extra = AuthType == CQAuthorization.Types.Basic ? "WWW-Authenticate: Basic realm=\"RTSP\"\r\n"
                    : "WWW-Authenticate: Digest realm=\"RTSP\", nonce=\"" + m_Nonce + "\"\r\n";
            }
            else if (request.URL == null && request.Method != "OPTIONS")
            {
                code = 400;
            }
            else
            {
                switch (request.Method)
                {
                    case "OPTIONS":
                        extra = "Public: OPTIONS, DESCRIBE, SETUP, PLAY, GET_PARAMETER, TEARDOWN\r\n";
                        break;
                    case "DESCRIBE":
                        body = Describe(request);
                        code = body == null ? 404 : 200;
                        extra = body == null ? "" : "Content-Base: " + request.URL.AbsoluteUri.TrimEnd('/') + "/\r\nContent-Type: application/sdp\r\n";
                        break;
                    case "SETUP":
                        code = Setup(request, out extra);
                        next = (code == 200 && State == States.Init) ? States.Ready : State;
                        break;
                    case "PLAY":
                        if (State == States.Init)
                        {
                            code = 455;
                            break;
                        }
                        foreach (CQTrack track in Tracks.FindAll(t => t.IsSetup))
                        {
                            track.Info.URL = request.URL.AbsoluteUri.TrimEnd('/') + "/" + track.Control;
                            extra += track.Info.ToString();
                        }
                        next = States.Playing;
                        break;
                    case "GET_PARAMETER":
                        break;
                    case "TEARDOWN":
                        next = States.Close;
                        break;
                    default:
                        code = 501;
                        break;
                }
            }
            request.CommonData.Session = next == States.Init ? null : m_Session;
            string reason = code == 200 ? "OK" : code == 400 ? "Bad Request" : code == 401 ? "Unauthorized" : code == 404 ? "Not Found"
                : code == 455 ? "Method Not Valid in This State" : code == 461 ? "Unsupported Transport" : "Not Implemented";
            Send(Latin1.GetBytes(string.Format("RTSP/1.0 {0} {1}\r\n{2}{3}Content-Length: {4}\r\n\r\n{5}", code, reason, request.CommonData, extra, (body ?? "").Length, body)));
            if (next == States.Close)
            {
                Close();
            }
            else if (next != State)
            {
                SetState(next);
            }
        }

        /// <summary>
        /// Sets up the track that the URL names over the Transport asked for (interleaved=a-b, or client_port=a-b with a
        /// pair of UDP ports here); the answer's code and Transport header.
        /// </summary>
        private int Setup(CQRTSPRequest request, out string transport)
        {
            transport = "";
            string path = request.URL.AbsolutePath;
            CQTrack track = Tracks.Find(t => path.EndsWith("/" + t.Control, StringComparison.Ordinal));
            if (track == null)
            {
                return 404;
            }
            string value;
            request.CommonData.Headers.TryGetValue("Transport", out value);
            foreach (string item in (value ?? "").Split(';'))
            {
                if (item.StartsWith("interleaved=", StringComparison.Ordinal))
                {
                    CQTransportPort channels = new CQTransportPort();
                    channels.Parse(item.Substring(12));
                    track.Channel.ID = (byte)channels.RTP;
                    OverType = OverTypes.None;
                    transport = "Transport: RTP/AVP/TCP;unicast;" + item + "\r\n";
                }
                else if (item.StartsWith("client_port=", StringComparison.Ordinal))
                {
                    track.ClientPort.Parse(item.Substring(12));
                    if (track.RTP == null)
                    {
                        IPAddress local = ((IPEndPoint)m_Socket.LocalEndPoint).Address;
                        track.RTP = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        track.RTCP = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        track.RTP.Bind(new IPEndPoint(local, 0));
                        track.RTCP.Bind(new IPEndPoint(local, 0));
                    }
                    OverType = OverTypes.UDP;
                    transport = string.Format("Transport: RTP/AVP;unicast;client_port={0};server_port={1}-{2};ssrc={3:X8}\r\n", track.ClientPort,
                        ((IPEndPoint)track.RTP.LocalEndPoint).Port, ((IPEndPoint)track.RTCP.LocalEndPoint).Port, m_SSRC);
                }
                else
                {
                    continue;
                }
                track.IsSetup = true;
                return 200;
            }
            return 461;
        }

        /// <summary>
        /// Basic: the user and password; Digest: the user and the response to this session's nonce (045's checker).
        /// </summary>
        private bool Authorized(CQRTSPRequest request)
        {
            string value;
            if (AuthType == CQAuthorization.Types.Anonymous)
            {
                return true;
            }
            if (!request.CommonData.Headers.TryGetValue("Authorization", out value))
            {
                return false;
            }
            CQAuthChecker checker = new CQAuthChecker();
            checker.Parse(value);
            if (AuthType == CQAuthorization.Types.Basic)
            {
                return checker.Auth_Type == AuthTypes.Basic && checker.UserName == Account && checker.Password == Password;
            }
            string response = checker.Response;
            checker.Method = request.Method;
            checker.Password = Password;
            return checker.Auth_Type == AuthTypes.Digest && checker.UserName == Account && checker.Nonce == m_Nonce && checker.BuildResponse() == response;
        }

        private void Send(byte[] data)
        {
            lock (m_SendLock)
            {
                m_Socket.Send(data);
            }
        }

        /// <summary>
        /// Sends one RTP packet of a track that is set up, while playing: this session's SSRC, the track's next
        /// sequence number (from the one RTP-Info gave). A failed send ends the session.
        /// </summary>
        protected void SendRTP(CQTrack track, int payloadType, bool marker, int timestamp, byte[] payload)
        {
            if (State != States.Playing || !track.IsSetup)
            {
                return;
            }
            byte[] packet = new byte[16 + payload.Length];
            ushort seq = track.Info.SeqNo++;
            packet[4] = 0x80;
            packet[5] = (byte)((marker ? 0x80 : 0) | payloadType);
            packet[6] = (byte)(seq >> 8);
            packet[7] = (byte)seq;
            for (int i = 0; i < 4; i++)
            {
                packet[8 + i] = (byte)(timestamp >> (24 - 8 * i));
                packet[12 + i] = (byte)(m_SSRC >> (24 - 8 * i));
            }
            Array.Copy(payload, 0, packet, 16, payload.Length);
            try
            {
                if (track.RTP != null)
                {
                    track.RTP.SendTo(packet, 4, packet.Length - 4, SocketFlags.None, new IPEndPoint(RemoteEnd.Address, track.ClientPort.RTP));
                }
                else
                {
                    Array.Copy(new CQOverTCP() { ID = track.Channel.ID, Size = packet.Length - 4 }.ToByte(), packet, 4);
                    Send(packet);
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        private void SetState(States state)
        {
            State = state;
            StateChangeDelegate handler = OnStateChange;
            if (handler != null)
            {
                handler(this);
            }
        }

        /// <summary>
        /// Closes the connection and the media sockets; the session ends (once).
        /// </summary>
        public void Close()
        {
            lock (m_SendLock)
            {
                if (m_Socket == null)
                {
                    return;
                }
                m_Socket.Close();
                m_Socket = null;
                foreach (CQTrack track in Tracks)
                {
                    if (track.RTP != null)
                    {
                        track.RTP.Close();
                        track.RTCP.Close();
                    }
                }
            }
            SetState(States.Close);
        }

        public void Dispose()
        {
            Close();
        }
    }
}
