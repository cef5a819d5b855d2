using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DraneFen.Protocol.RTSP;
using DraneFen.Protocol.RTSP.Define;
using Xunit;

namespace DraneFen.Tests
{
    /// <summary>
    /// The RTSP client against the camera stand-in (Camera.exe), started with credentials on a free port.
    /// </summary>
    public class RtspClientTests
    {
        private sealed class Camera : IDisposable
        {
            public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
            public readonly int Port;
            private readonly Process m_Process;

            public Camera(string auth)
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Camera.exe");
                m_Process = Process.Start(new ProcessStartInfo(exe, "0 User=admin Password=pw Auth=" + auth) { UseShellExecute = false, RedirectStandardOutput = true });
                // Its own thread reads the lines (not the thread pool, which a busy machine may starve).
                new Thread(() => { string read; while ((read = m_Process.StandardOutput.ReadLine()) != null) Lines.Add(read); }) { IsBackground = true }.Start();
                string line;
                Assert.True(Lines.TryTake(out line, 60000));
                Port = int.Parse(line.Substring(line.LastIndexOf(':') + 1));
            }

            public void Dispose()
            {
                m_Process.Kill();
                m_Process.Dispose();
            }
        }

        private static void WaitUntil(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 60000)
            {
                Thread.Sleep(20);
            }
        }

        [Theory]
        [InlineData(OverTypes.None, "Digest")]
        [InlineData(OverTypes.UDP, "Basic")]
        public void OpenReceivesKeyFrameWithSpsPpsThenFramesAtTheirRateAndAudio(OverTypes over, string auth)
        {
            using (Camera camera = new Camera(auth))
            using (CQRTSPClient client = new CQRTSPClient() { URL = "rtsp://admin:pw@127.0.0.1:" + camera.Port + "/live/ch1", OverType = over, UseRTCP = true })
            {
                Stopwatch watch = Stopwatch.StartNew();
                List<Tuple<byte[], bool, long>> video = new List<Tuple<byte[], bool, long>>();
                List<long> audio = new List<long>();
                List<CQRTSPClinetMessgae> messages = new List<CQRTSPClinetMessgae>();
                client.OnOutMessgae += msg => messages.Add(msg);
                client.OnGetRTPFrame += (sender, v, key, a) =>
                {
                    Assert.Same(client, sender);
                    lock (video)
                    {
                        if (v != null) video.Add(Tuple.Create(v.ToArray(), key, watch.ElapsedMilliseconds));
                        else audio.Add(a.Length);
                    }
                };

                Assert.True(client.Open());
                Assert.Equal(CQRTSPClient.ClinetStates.RecvData, messages.Last().State);
                Assert.Equal(new[] { "H264", "PCMU" }, client.Medias.Select(m => m.RTPmap.Codec));
                WaitUntil(() => { lock (video) return video.Count >= 25 && audio.Count >= 10; });
                lock (video)
                {
                    Assert.True(video.Count >= 25 && audio.Count >= 10);
                    // NAL unit types after each 00 00 00 01: SPS, PPS and an IDR slice in the first frame.
                    byte[] first = video[0].Item1;
                    List<int> types = Enumerable.Range(0, first.Length - 4).Where(i => first[i] == 0 && first[i + 1] == 0 && first[i + 2] == 0 && first[i + 3] == 1).Select(i => first[i + 4] & 0x1F).ToList();
                    Assert.True(video[0].Item2);
                    Assert.Subset(new HashSet<int>(types), new HashSet<int>() { 7, 8, 5 });
                    Assert.False(video[1].Item2);
                    // 25 frames a second: 25 frames span 960 ms (half of it allows for a busy machine), not a burst.
                    Assert.True(video[24].Item3 - video[0].Item3 >= 480, "frames came at once");
                    Assert.All(audio, size => Assert.Equal(160, size));
                }
                string line;
                while (camera.Lines.TryTake(out line, 30000) && !line.StartsWith("RTCP RR", StringComparison.Ordinal)) { }
                Assert.StartsWith("RTCP RR", line);

                client.Close();
                Assert.Equal(CQRTSPClient.ClinetStates.Close, messages.Last().State);
            }
        }

        [Fact]
        public void WrongCredentialsOrAClosedPortGiveTheErrorMessageAndNoFrames()
        {
            using (Camera camera = new Camera("Digest"))
            using (CQRTSPClient client = new CQRTSPClient() { URL = "rtsp://admin:wrong@127.0.0.1:" + camera.Port + "/live/ch1" })
            {
                List<CQRTSPClinetMessgae> messages = new List<CQRTSPClinetMessgae>();
                int frames = 0;
                client.OnOutMessgae += msg => messages.Add(msg);
                client.OnGetRTPFrame += (sender, v, key, a) => frames++;

                Assert.False(client.Open());
                CQRTSPClinetMessgae last = messages.Last();
                Assert.Equal(CQRTSPClient.ClinetStates.Error, last.State);
                Assert.Equal("DESCRIBE", last.Msg);
                Assert.Contains(" 401 ", last.Msg1);

                client.URL = "rtsp://admin:pw@127.0.0.1:" + HttpServerTests.FreePort() + "/live/ch1";
                Assert.False(client.Open());
                last = messages.Last();
                Assert.Equal(CQRTSPClient.ClinetStates.Error, last.State);
                Assert.Equal("Connect fail", last.Msg);
                Thread.Sleep(500);
                Assert.Equal(0, frames);
            }
        }
    }
}
