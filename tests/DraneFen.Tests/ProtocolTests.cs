using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DraneFen.Protocol.Http;
using DraneFen.Protocol.Http.Define;
using DraneFen.Protocol.RTP;
using DraneFen.Protocol.RTP.Parse;
using Xunit;

namespace DraneFen.Tests
{
    public class ProtocolTests
    {
        private static CQRTPPacket Packet(bool marker, params byte[] payload)
        {
            CQRTPPacket packet = new CQRTPPacket() { Marker = marker };
            packet.Content.Write(payload, 0, payload.Length);
            return packet;
        }

        [Fact]
        public void RtpPayloadsBecomeFramesWithTheKeyFlag()
        {
            // H.264: an SPS as a single NAL unit, then an IDR slice in three FU-A fragments.
            CQRTP_H264Parse h264 = new CQRTP_H264Parse();
            MemoryStream frame = new MemoryStream();
            Assert.True(h264.Parse(Packet(false, 0x67, 0x42, 0x00), frame));
            Assert.False(h264.HasFrame);
            h264.Parse(Packet(false, 0x7C, 0x85, 1, 2), frame);
            h264.Parse(Packet(false, 0x7C, 0x05, 3), frame);
            h264.Parse(Packet(true, 0x7C, 0x45, 4), frame);
            Assert.True(h264.HasFrame);
            Assert.True(h264.LastFrameIsKey);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0, 0, 0, 1, 0x65, 1, 2, 3, 4 }, frame.ToArray());
            h264.StartSuffix = StartSuffixs.Start3;
            h264.Parse(Packet(true, 0x41, 9), frame);
            Assert.False(h264.LastFrameIsKey);
            Assert.Equal(new byte[] { 0, 0, 1, 0x41, 9 }, frame.ToArray());
            Assert.False(h264.Parse(Packet(true, 0x78, 0, 1), frame));

            // MPEG-4: an I-VOP over two packets, then a P-VOP.
            CQRTP_MP4VESParser mp4 = new CQRTP_MP4VESParser();
            frame = new MemoryStream();
            mp4.Parse(Packet(false, 0, 0, 1, 0xB6), frame);
            Assert.False(mp4.HasFrame);
            mp4.Parse(Packet(true, 0x10, 0x20, 0x30), frame);
            Assert.True(mp4.HasFrame);
            Assert.True(mp4.LastFrameIsKey);
            Assert.Equal(new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30 }, frame.ToArray());
            frame.SetLength(0);
            mp4.Parse(Packet(true, 0, 0, 1, 0xB6, 0x50, 0x60), frame);
            Assert.False(mp4.LastFrameIsKey);

            // mu-law: each packet is one audio frame.
            CQRTP_ULAWParse ulaw = new CQRTP_ULAWParse();
            Assert.Equal(StreamTypes.Audio, ulaw.StreamType);
            ulaw.Parse(Packet(false, 0xFF, 0x7F, 0x00, 0x80), frame);
            Assert.True(ulaw.HasFrame);
            Assert.Equal(new byte[] { 0xFF, 0x7F, 0x00, 0x80 }, frame.ToArray());
        }

        [Fact]
        public void MelbetraExtensionBuildThenParseKeepsStateTimeAndCameraInfo()
        {
            CQRTPExstension_Melbetra built = new CQRTPExstension_Melbetra();
            built.State = new CQRTPExstension_Melbetra.CQAVTECHData_State() { NumberOfClients = 2, ImageWidth = 1920, ImageHeight = 1080, ImageQuality = 3, Channel = 5, Profile = 7 };
            built.TimeStamp = new CQRTPExstension_Melbetra.CQAVTECHData_TimeStamp();
            built.TimeStamp.Build(new DateTime(2017, 6, 27, 9, 0, 18, 250));
            built.CameraInfo = new CQRTPExstension_Melbetra.CQAVTECHData_CameraInformation() { CameraInfo = "Gate camera" };
            MemoryStream ext = new MemoryStream();
            Assert.True(built.Build(ext));
            Assert.Equal(new byte[] { 0xFF, 0xFE, 0x00, 0x12, 15, 0, 2, 0x07, 0x80, 0x04, 0x38 }, ext.ToArray().Take(11));

            CQRTPExstension_Melbetra parsed = new CQRTPExstension_Melbetra();
            Assert.True(parsed.Parse(DateTime.Now, ext, new MemoryStream()));
            Assert.Equal(built.State.ToString(), parsed.State.ToString());
            Assert.Equal(1498554018u, parsed.TimeStamp.Sec);
            Assert.Equal(250000u, parsed.TimeStamp.uSec);
            Assert.Equal("Gate camera", parsed.CameraInfo.CameraInfo);
        }

        private class Cache : IQHttpCache
        {
            public QHttpCacheResults Result;
            public bool TimedOut;
            public int Calls;
            public QHttpCacheResults ProcessCache(CQHttpRequest request, CQHttpResponse response, object obj)
            {
                Calls++;
                return Result;
            }
            public bool IsTimeOut()
            {
                return TimedOut;
            }
        }

        [Fact]
        public void CacheRegistryHandsARequestToTheFirstCacheThatTakesItAndDropsTimedOutOnes()
        {
            CQHttpCaches caches = new CQHttpCaches();
            Assert.Equal(QHttpCacheResults.NoCache, caches.Process(new CQHttpRequest(), new CQHttpResponse(), null));
            Cache other = new Cache() { Result = QHttpCacheResults.Continue };
            Cache taker = new Cache() { Result = QHttpCacheResults.OK, TimedOut = true };
            Cache later = new Cache() { Result = QHttpCacheResults.OK };
            caches.Add(other);
            caches.Add(taker);
            caches.Add(later);
            Assert.Equal(QHttpCacheResults.OK, caches.Process(new CQHttpRequest(), new CQHttpResponse(), null));
            Assert.Equal(new[] { 1, 1, 0 }, new[] { other.Calls, taker.Calls, later.Calls });

            List<IQHttpCache> removed;
            Assert.True(caches.IsTimeOut(out removed));
            Assert.Equal(new IQHttpCache[] { taker }, removed);
            caches.Process(new CQHttpRequest(), new CQHttpResponse(), null);
            Assert.Equal(new[] { 2, 1, 1 }, new[] { other.Calls, taker.Calls, later.Calls });
        }

        [Fact]
        public void DigestAnswerToAQopChallengeHashesItsCountAndClientNonce()
        {
            // RFC 2617's example, with its client nonce.
            CQAuthBuilder auth = new CQAuthBuilder() { Method = "GET", Uri = "/dir/index.html", Cnonce = "0a4f113b" };
            auth.SetUserInfo("Mufasa:Circle Of Life");
            string hr;
            Assert.True(auth.Build("Digest realm=\"testrealm@host.com\", qop=\"auth,auth-int\", nonce=\"dcd98b7102dd2f0e8b11d0f600bfb0c093\"", out hr));
            Assert.Equal("6629fae49393a05397450978507c4ef1", hr);
            Assert.EndsWith("response=\"6629fae49393a05397450978507c4ef1\", qop=auth, nc=00000001, cnonce=\"0a4f113b\"\r\n", auth.ToString());
        }

        [Fact]
        public void HeaderBlockWithRangeAndAcceptEncodingParses()
        {
            CQHttpHeader header = new CQHttpHeader();
            object ok = typeof(CQHttpHeader).GetMethod("ParseHeader", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(header, new object[] { "GET /video.mp4 HTTP/1.1\r\nRange: bytes=10-19\r\nAccept-Encoding: gzip\r\nContent-Length: 5\r\n\r\n" });
            Assert.True((bool)ok);
            Assert.Equal(new long[] { 10, 19, 5 }, new[] { header.Range.Begin, header.Range.End, header.ConentLength });
            Assert.Equal(new[] { "gzip" }, header.Encode.EncodingTypes);
        }
    }
}
