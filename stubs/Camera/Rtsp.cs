// Stand-in (stubs/Camera): the camera's RTSP server (RFC 2326), one stream on every path: OPTIONS, DESCRIBE (an SDP of
// one H.264 video, trackID=1, and one mu-law audio medium, trackID=2), SETUP of each over TCP interleaved or UDP,
// PLAY, GET_PARAMETER (keep-alive) and TEARDOWN on one connection. With the setting User, every request but OPTIONS
// must carry User and Password: Digest, or Basic with Auth=Basic. From PLAY the media (RtspMedia) go out at their
// real rate until TEARDOWN or the client goes; each RTCP receiver report that comes in is written as one line. With the
// setting MaxUsers=N, a DESCRIBE while N other connections are open is refused (503, "Too many user login").
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Camera
{
    public sealed class Rtsp : CameraHandler
    {
        private const string Realm = "camera";
        private static readonly string Nonce = Guid.NewGuid().ToString("N");
        private static int connections;

        public override bool Accepts(CameraRequest request)
        {
            return request.Protocol.StartsWith("RTSP/", StringComparison.Ordinal);
        }

        public override void Answer(CameraRequest request)
        {
            RtspTrack[] tracks = new RtspTrack[2];
            string session = Guid.NewGuid().ToString("N").Substring(0, 12);
            bool playing = false;
            int others = Interlocked.Increment(ref connections) - 1;
            try
            {
                for (; request != null; request = Next(request))
                {
                    string cseq = "CSeq: " + (request.Headers.ContainsKey("CSeq") ? request.Headers["CSeq"] : "0");
                    if (!Authorized(request))
                    {
                        request.Reply(401, "", cseq, CameraServer.Settings.GetOrAdd("Auth", "Digest") == "Basic"
                            ? "WWW-Authenticate: Basic realm=\"" + Realm + "\""
                            : "WWW-Authenticate: Digest realm=\"" + Realm + "\", nonce=\"" + Nonce + "\"");
                        continue;
                    }
                    switch (request.Method)
                    {
                        case "OPTIONS":
                            request.Reply(200, "", cseq, "Public: OPTIONS, DESCRIBE, SETUP, PLAY, GET_PARAMETER, TEARDOWN");
                            break;
                        case "DESCRIBE":
                            string max;
                            if (CameraServer.Settings.TryGetValue("MaxUsers", out max) && others >= int.Parse(max))
                            {
                                request.Reply(503, "Too many user login\n", cseq);
                                break;
                            }
                            if (RtspMedia.Source.Frames.Count == 0)
                            {
                                request.Reply(404, "", cseq);
                                break;
                            }
                            request.Reply(200, "v=0\r\no=- " + session + " 1 IN IP4 127.0.0.1\r\ns=Camera\r\nc=IN IP4 0.0.0.0\r\nt=0 0\r\na=control:*\r\n"
                                + "m=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1\r\na=control:trackID=1\r\n"
                                + "m=audio 0 RTP/AVP 0\r\na=rtpmap:0 PCMU/8000\r\na=control:trackID=2\r\n",
                                cseq, "Content-Type: application/sdp", "Content-Base: " + request.Target.TrimEnd('/') + "/");
                            break;
                        case "SETUP":
                            int index = request.Target.EndsWith("trackID=1", StringComparison.Ordinal) ? 0 : request.Target.EndsWith("trackID=2", StringComparison.Ordinal) ? 1 : -1;
                            if (index < 0 || playing)
                            {
                                request.Reply(index < 0 ? 404 : 400, "", cseq);
                                break;
                            }
                            string transport = request.Headers.ContainsKey("Transport") ? request.Headers["Transport"] : "";
                            tracks[index] = Setup(request, ref transport);
                            request.Reply(tracks[index] == null ? 400 : 200, "", cseq, "Session: " + session + ";timeout=60", "Transport: " + transport);
                            break;
                        case "PLAY":
                            if (playing || (tracks[0] == null && tracks[1] == null))
                            {
                                request.Reply(400, "", cseq);
                                break;
                            }
                            request.Reply(200, "", cseq, "Session: " + session, "Range: npt=0.000-");
                            playing = true;
                            new Thread(() => RtspMedia.Source.Play(tracks[0], tracks[1], () => playing)) { IsBackground = true }.Start();
                            break;
                        case "GET_PARAMETER":
                            request.Reply(200, "", cseq, "Session: " + session);
                            break;
                        case "TEARDOWN":
                            playing = false;
                            request.Reply(200, "", cseq, "Session: " + session);
                            break;
                        default:
                            request.Reply(400, "", cseq);
                            break;
                    }
                }
            }
            finally
            {
                Interlocked.Decrement(ref connections);
                playing = false;
                foreach (RtspTrack track in tracks)
                {
                    if (track != null && track.Rtp != null)
                    {
                        track.Rtp.Close();
                        track.Rtcp.Close();
                    }
                }
            }
        }

        /// <summary>
        /// A track over the Transport that the client asks for (interleaved=a-b or client_port=a-b), and the Transport
        /// of the answer; null for another.
        /// </summary>
        private static RtspTrack Setup(CameraRequest request, ref string transport)
        {
            foreach (string item in transport.Split(';'))
            {
                string[] pair = item.Split('=');
                if (pair.Length != 2 || (pair[0] != "interleaved" && pair[0] != "client_port")) continue;
                int first = int.Parse(pair[1].Split('-')[0]);
                RtspTrack track = new RtspTrack();
                if (pair[0] == "interleaved")
                {
                    track.Stream = request.Stream;
                    track.Channel = first;
                    return track;
                }
                track.Client = new IPEndPoint(IPAddress.Loopback, first);
                track.Rtp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                track.Rtcp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                track.Rtp.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                track.Rtcp.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                transport = string.Format("RTP/AVP;unicast;client_port={0};server_port={1}-{2};ssrc={3:X8}", pair[1],
                    ((IPEndPoint)track.Rtp.LocalEndPoint).Port, ((IPEndPoint)track.Rtcp.LocalEndPoint).Port, track.Ssrc);
                Socket rtcp = track.Rtcp;
                new Thread(() =>
                {
                    byte[] buffer = new byte[1500];
                    try
                    {
                        while (true) Report(buffer, rtcp.Receive(buffer));
                    }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { }
                }) { IsBackground = true }.Start();
                return track;
            }
            return null;
        }

        /// <summary>
        /// The next request on the connection, after the RTCP packets that the client sends interleaved ('$', channel,
        /// length).
        /// </summary>
        private static CameraRequest Next(CameraRequest request)
        {
            int c;
            while ((c = request.Reader.Read()) == '$')
            {
                char[] head = ReadChars(request.Reader, 3);
                char[] data = ReadChars(request.Reader, (head[1] << 8) | head[2]);
                byte[] packet = Array.ConvertAll(data, ch => (byte)ch);
                Report(packet, packet.Length);
            }
            return c < 0 ? null : CameraRequest.Read(request.Reader, request.Stream, ((char)c).ToString());
        }

        private static char[] ReadChars(StreamReader reader, int count)
        {
            char[] chars = new char[count];
            for (int read = 0, n; read < count; read += n)
            {
                if ((n = reader.Read(chars, read, count - read)) <= 0) throw new IOException("closed");
            }
            return chars;
        }

        /// <summary>
        /// Writes the report block of an RTCP receiver report (PT 201): the source's SSRC, lost packets, highest sequence.
        /// </summary>
        private static void Report(byte[] packet, int size)
        {
            if (size < 32 || packet[1] != 201) return;
            Console.WriteLine("RTCP RR from {0:X8}: source {1:X8} lost {2} highest {3}", Word(packet, 4), Word(packet, 8),
                Word(packet, 12) & 0xFFFFFF, Word(packet, 16));
        }

        private static uint Word(byte[] data, int offset)
        {
            return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
        }

        private static bool Authorized(CameraRequest request)
        {
            string user, value;
            if (request.Method == "OPTIONS" || !CameraServer.Settings.TryGetValue("User", out user)) return true;
            string password = CameraServer.Settings.GetOrAdd("Password", "");
            if (CameraServer.Settings.GetOrAdd("Auth", "Digest") == "Basic") return request.User == user && request.Password == password;
            if (!request.Headers.TryGetValue("Authorization", out value) || !value.StartsWith("Digest ", StringComparison.Ordinal)) return false;
            Dictionary<string, string> digest = new Dictionary<string, string>();
            foreach (string item in value.Substring(7).Split(','))
            {
                int equals = item.IndexOf('=');
                if (equals > 0) digest[item.Substring(0, equals).Trim()] = item.Substring(equals + 1).Trim().Trim('"');
            }
            string[] need = { "username", "nonce", "uri", "response" };
            if (!Array.TrueForAll(need, digest.ContainsKey)) return false;
            string response = Md5(Md5(user + ":" + Realm + ":" + password) + ":" + Nonce + ":" + Md5(request.Method + ":" + digest["uri"]));
            return digest["username"] == user && digest["nonce"] == Nonce && digest["response"] == response;
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
