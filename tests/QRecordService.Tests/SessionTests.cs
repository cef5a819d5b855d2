using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DraneFen.Protocol.Http;
using QRecordComponent.DB;
using QRecordComponent.DB.Define;
using QRecordUIDB.Define;
using Xunit;

namespace QRecordService.Tests
{
    /// <summary>
    /// The streaming sessions behind the listener: the binary frames of PLAYBACK2 and of the NetworkBk download. The
    /// clients read with a small buffer, so that the sessions wait on them and a command takes effect before the end.
    /// </summary>
    [Collection("Recorder")]
    public class SessionTests
    {
        private readonly Recorder r;
        private static readonly DateTime T0 = Recorder.T0;

        public SessionTests(Recorder recorder)
        {
            r = recorder;
        }

        private class Frame
        {
            public int Kind;
            public DateTime Time;
            public bool Key;
        }

        /// <summary>
        /// One PLAYBACK2 record: the kind (1 video, 2 audio, 0xFF end) and a little-endian header (8-byte codec name,
        /// ticks, duration, offset, size, key flag, ...) before the frame.
        /// </summary>
        private static Frame Playback(Client c)
        {
            int kind = c.Read(1)[0];
            if (kind == 0xFF)
            {
                c.Read(52);
                return new Frame() { Kind = kind };
            }
            byte[] h = c.Read(53);
            c.Read(Client.Int(h, 24));
            return new Frame() { Kind = kind, Time = new DateTime(BitConverter.ToInt64(h, 8)), Key = h[28] != 0 };
        }

        [Fact]
        public void Playback2StreamsFromTheKeyFrameBeforeTheTimeAndObeysPauseAudioKeyOnlyAndRewindLines()
        {
            using (Client c = r.Connect(4096))
            {
                c.Send("GET", "/PLAYBACK2.CGI?Key=11,BeginTime=2017/04/19 10:00:01");
                Assert.True(c.ReadHeader().Headers.ContainsKey("X-ID"));
                // From the key frame before 1 s, video only: NOAUDIO is true unless the client asks for audio.
                List<Frame> frames = Enumerable.Range(0, 20).Select(i => Playback(c)).ToList();
                Assert.Equal(Enumerable.Range(0, 20).Select(i => T0.AddSeconds(0.84 + 0.04 * i)), frames.Select(x => x.Time));
                Assert.True(frames[0].Key && frames.All(x => x.Kind == 1));

                c.Send("TYPE=Pause\r\n");
                Frame last = frames.Last();
                while (!c.IsSilent(1000))
                {
                    last = Playback(c);
                }
                Assert.Equal(1, last.Kind);
                c.Send("TYPE=Play\r\nNOAUDIO=0\r\n");
                frames = Enumerable.Range(0, 40).Select(i => Playback(c)).ToList();
                Assert.Equal(last.Time.AddSeconds(0.04), frames[0].Time);
                Assert.Contains(frames, x => x.Kind == 2);

                // Key-only: once the frames on their way are read, one key frame a GOP.
                c.Send("ONLYEKYFRAME=1\r\n");
                Frame previous = frames.Last(), frame = Playback(c);
                while (!(previous.Key && frame.Key && frame.Time - previous.Time == TimeSpan.FromSeconds(0.4)))
                {
                    previous = frame.Kind == 1 ? frame : previous;
                    frame = Playback(c);
                }
                frames = Enumerable.Range(0, 5).Select(i => Playback(c)).ToList();
                Assert.Equal(Enumerable.Range(1, 5).Select(i => frame.Time.AddSeconds(0.4 * i)), frames.Select(x => x.Time));
                Assert.True(frames.All(x => x.Key));

                // Rewinding, it goes back a GOP a frame to the first key frame of the recordings, then ends.
                c.Send("ORIENTATION=Rewind\r\n");
                frames.Clear();
                while ((frame = Playback(c)).Kind != 0xFF)
                {
                    frames.Add(frame);
                }
                // (The last frame comes twice, before the end.)
                List<DateTime> times = frames.Select(x => x.Time).Distinct().ToList();
                Assert.Equal(Enumerable.Range(0, 5).Select(i => T0.AddSeconds(1.64 - 0.4 * i)), times.Skip(times.Count - 5));
                Assert.Throws<EndOfStreamException>(() => c.Read(1));
            }
        }

        [Theory]
        [InlineData("/PLAYBACK1.CGI", "TYPE=Pause")]
        [InlineData("/PLAYBACK2.CGI", "TYPE=Pause\r\n")]
        public void PausedPlaybackEndsWhenTheClientLeaves(string cgi, string pause)
        {
            // The session on a connection of its own, without the service that closes the connections of ended
            // sessions: only its worker ends it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (Client c = new Client(((IPEndPoint)listener.LocalEndpoint).Port, 4096))
            {
                Socket socket = listener.AcceptSocket();
                CQHttpRequest request = new CQHttpRequest() { RawUrl = cgi + "?Key=11,BeginTime=2017/04/19 10:00:01" };
                List<CameraData> devices = new List<CameraData>() { r.Camera };
                IQHttpSession session = cgi == "/PLAYBACK1.CGI"
                    ? (IQHttpSession)new QRecordService.HTTP.Playback2.CQHttpSessionRecordPlayback2(socket, request) { Devices = devices }
                    : new QRecordService.HTTP.Playback3.CQHttpSessionRecordPlayback3(socket, request) { Devices = devices };
                Assert.True(session.Open());
                c.ReadHeader();
                // The stream waits on the client while the session takes the command.
                c.Send(pause);
                System.Threading.Thread.Sleep(1000);
                byte[] buffer = new byte[65536];
                while (!c.IsSilent(1000))
                {
                    c.Socket.Receive(buffer);
                }

                // The client closes its side; the paused session then closes the stream.
                c.Socket.Shutdown(SocketShutdown.Send);
                Assert.Throws<EndOfStreamException>(() => c.Read(1));
            }
            listener.Stop();
        }

        /// <summary>
        /// One download frame: 00 00 00 01, the kind (0x1F video, 0x1E audio) and its header (for video the key flag,
        /// the size and, for a key frame, an IP text), its time in seconds and microseconds since 1970.
        /// </summary>
        private static Frame Download(Client c, bool prefixread = false)
        {
            int kind = c.Read(prefixread ? 1 : 5).Last();
            byte[] h = c.Read(kind == 0x1F ? 39 : 37);
            int at = kind == 0x1F ? 19 : 7;
            Frame frame = new Frame() { Kind = kind, Key = kind == 0x1F && h[3] == 0x80 };
            frame.Time = new DateTime(1970, 1, 1).AddSeconds(Client.Int(h, at)).AddMilliseconds(Client.Int(h, at + 4) / 1000);
            if (frame.Key)
            {
                c.Read(Client.Int(c.Read(4), 0));
            }
            c.Read(Client.Int(h, kind == 0x1F ? 6 : 3));
            return frame;
        }

        /// <summary>
        /// Starts a download; its answer begins "0\nOK\nSESSION-ID:" and the id, then the frames.
        /// </summary>
        private static string StartDownload(Client c)
        {
            c.Send("GET", "/cgi-bin/power/NetworkBk.cgi?action=download&start_time=2017 4 19 10 0 1&end_time=2017 4 19 10 0 30&ch=1");
            Assert.Equal(200, c.ReadHeader().Code);
            Assert.Equal("0\nOK\nSESSION-ID:", System.Text.Encoding.ASCII.GetString(c.Read(16)));
            string id = "";
            for (byte b = c.Read(1)[0]; b != 0; b = c.Read(1)[0])
            {
                id += (char)b;
            }
            c.Read(3);
            return id;
        }

        private string Control(string session, string action)
        {
            return r.Request("/cgi-bin/power/DownloadCtrl.cgi", "", "POST", "session=" + session + "&action=" + action).Text;
        }

        [Fact]
        public void DownloadSessionsStreamTheirRangeAndEachObeysItsOwnDownloadCtrl()
        {
            using (Client a = r.Connect(4096))
            using (Client b = r.Connect(4096))
            {
                string ida = StartDownload(a), idb = StartDownload(b);
                Assert.NotEqual(ida, idb);
                List<Frame> frames = new List<Frame>() { Download(b, true) };
                frames.AddRange(Enumerable.Range(0, 20).Select(i => Download(b)));

                // The second session takes its own control, though the first was registered before it.
                Assert.Equal("0\nOK\n", Control(idb, "pause"));
                while (!b.IsSilent(1500))
                {
                    frames.Add(Download(b));
                }
                Assert.Equal("0\nOK\n", Control(idb, "play"));
                Assert.Equal("", Control("0", "play"));
                try
                {
                    while (true)
                    {
                        frames.Add(Download(b));
                    }
                }
                catch (EndOfStreamException)
                {
                }

                // Every frame from the key frame before the start to the GOP that passes the end by 2 s, once each.
                List<DateTime> video = frames.Where(x => x.Kind == 0x1F).Select(x => x.Time).ToList();
                Assert.Equal(Enumerable.Range(0, video.Count).Select(i => T0.AddSeconds(0.84 + 0.04 * i)), video);
                Assert.Equal(T0.AddSeconds(32.4), video.Last());
                Assert.Contains(frames, x => x.Kind == 0x1E);
            }
        }

        [Fact]
        public void PlaybackSplitIsTimedAtItsFirstFrameAndLastsAllItsGroups()
        {
            QRecordService.HTTP.Playback1.CQPlaybackMediaData1 data = new QRecordService.HTTP.Playback1.CQPlaybackMediaData1();
            data.Open(r.Camera, 101, new Dictionary<string, string>() { { "TIME", "2017/04/19 10:00:01" } });
            data.GetSplit();
            // Ten GOPs of 0.4 s from the key frame before 1 s (frame 20, at 0.84 s).
            Assert.Equal(T0.AddSeconds(0.84), data.MKV_SplitTime);
            Assert.Equal(TimeSpan.FromSeconds(4), data.MKV_SplitDuration);
        }

        [Fact]
        public void ForwardPlaybackGoesOnToTheDaysNextRangeBeforeTheNextDay()
        {
            // The main stream (102) records from 0 s to 10 s, the sub stream's file runs from 5 s to 15 s, so the day's
            // second range is the sub stream's 10 s to 15 s; the main stream records again the next day.
            string dir = JalbeRen.Tests.Media.NewFolder();
            CameraData camera = new CameraData() { Channel = 1, DB_PlayFileManager = Path.Combine(dir, "PlayFileManger.db") };
            camera.Streams.Add(new CameraStreamData() { Key = 101, Channel = 1, Camera_Parent = camera });
            camera.Streams.Add(new CameraStreamData() { Key = 102, Channel = 2, Camera_Parent = camera });
            using (CQPlayFileManager pm = new CQPlayFileManager())
            {
                pm.Open(camera.DB_PlayFileManager);
                pm.AddNewPlayFile(102, T0, T0.AddSeconds(10), Path.Combine(r.Dir, "0.mkv"), CQPlayFileMangerData.EventRecordStates.None, 0, 0, "", CQPlayFileMangerData.MelbetraEdgeTypes.None);
                pm.AddNewPlayFile(101, T0.AddSeconds(5), T0.AddSeconds(15), Path.Combine(r.Dir, "1.mkv"), CQPlayFileMangerData.EventRecordStates.None, 0, 0, "", CQPlayFileMangerData.MelbetraEdgeTypes.None);
                pm.AddNewPlayFile(102, T0.AddDays(1), T0.AddDays(1).AddSeconds(10), Path.Combine(r.Dir, "2.mkv"), CQPlayFileMangerData.EventRecordStates.None, 0, 0, "", CQPlayFileMangerData.MelbetraEdgeTypes.None);
                pm.ClearIsRecording();
            }

            QRecordService.HTTP.CQGetRecordFile file = new QRecordService.HTTP.CQGetRecordFile();
            file.Open(camera, T0.AddSeconds(9));
            do
            {
                file.GetMediaData();
            } while (file.FrameTime < T0.AddSeconds(10.5) && !file.IsEnd);
            Assert.InRange(file.FrameTime, T0.AddSeconds(10.5), T0.AddSeconds(15));
            Directory.Delete(dir, true);
        }
    }
}
