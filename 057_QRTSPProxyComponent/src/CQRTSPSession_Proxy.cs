using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using DraneFen.Protocol.RTSP;
using DraneFen.Protocol.RTSP.Session;
using DraneFen.Protocol.SDP;

namespace QRTSPProxyComponent
{
    /// <summary>
    /// One client of the proxy, on the connection handed over with its first request (CQRTSPManager_Proxy1.AddTarget).
    /// DESCRIBE answers with the media of the source that the manager finds for the URL; from PLAY the source's frames
    /// go out as RTP, the video from its next key frame, stamped with the time they come.
    /// </summary>
    public class CQRTSPSession_Proxy : CQRTSPSession
    {
        private Stopwatch m_Clock;
        private bool m_HasKey;

        public CQRTSPSession_Proxy(Socket socket) : base(socket)
        {
        }

        internal CQRTSPManager_Proxy1 Manager { get; set; }
        /// <summary>
        /// The source that DESCRIBE found.
        /// </summary>
        internal CQRTSPClient Source { get; private set; }

        protected override string Describe(CQRTSPRequest request)
        {
            CQRTSPClient source = Manager.FindSource(request.URL);
            if (source == null)
            {
                return null;
            }
            Source = source;
            Tracks.Clear();
            StringBuilder sdp = new StringBuilder("v=0\r\no=- 0 0 IN IP4 0.0.0.0\r\ns=QRTSPProxy\r\nc=IN IP4 0.0.0.0\r\nt=0 0\r\na=control:*\r\n");
            for (int i = 0; i < source.Medias.Count; i++)
            {
                CQMediaData media = source.Medias[i];
                Tracks.Add(new CQTrack() { Control = "trackID=" + (i + 1) });
                sdp.AppendFormat("m={0} 0 RTP/AVP {1}\r\n{2}\r\na=control:{3}\r\n", media.Type, media.RTPmap.Payload, media.RTPmap, Tracks[i].Control);
            }
            return sdp.ToString();
        }

        /// <summary>
        /// Sends the payloads of one frame of the source's medium index, the last with the marker.
        /// </summary>
        internal void SendFrame(int index, bool video, bool key, List<byte[]> payloads)
        {
            if (State != States.Playing || index >= Tracks.Count)
            {
                return;
            }
            m_HasKey |= video && key;
            if (video && !m_HasKey)
            {
                return;
            }
            if (m_Clock == null)
            {
                m_Clock = Stopwatch.StartNew();
            }
            CQTrack track = Tracks[index];
            CQrtpmap_data map = Source.Medias[index].RTPmap;
            int time = track.Info.RTP_Time + (int)(m_Clock.Elapsed.TotalSeconds * map.ClockRate);
            for (int i = 0; i < payloads.Count; i++)
            {
                SendRTP(track, map.Payload, i == payloads.Count - 1, time, payloads[i]);
            }
        }
    }
}
