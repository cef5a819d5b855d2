using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using DraneFen.Protocol.Http;
using DraneFen.Protocol.RTSP;
using DraneFen.Protocol.RTSP.Define;
using QRTSPProxyComponent;
using QRTSPProxyComponent.Command;
using Xunit;

namespace QRTSPProxy.Tests
{
    /// <summary>
    /// The RTSP proxy on the camera stand-in (Camera.exe, with credentials, on a free port): the proxy process 058 as
    /// 040 starts it, and its manager in this process serving clients that 045's listener accepts, as 040 hands them on.
    /// </summary>
    public class ProxyTests
    {
        private sealed class Child : IDisposable
        {
            public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
            public readonly Process Process;

            public Child(string exe, string args)
            {
                Process = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe), args)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true });
                // Its own thread reads the lines (not the thread pool, which a busy machine may starve).
                new Thread(() => { string read; while ((read = Process.StandardOutput.ReadLine()) != null) Lines.Add(read); }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                if (!Process.HasExited) Process.Kill();
                Process.Dispose();
            }
        }

        private static string StartCamera(Child camera)
        {
            string line;
            Assert.True(camera.Lines.TryTake(out line, 60000));
            return "rtsp://admin:pw@127.0.0.1:" + line.Substring(line.LastIndexOf(':') + 1) + "/live/ch1";
        }

        private static CQRTSPPorxyParam_NVR Nvr(string source)
        {
            CQRTSPPorxyParam_NVR nvr = new CQRTSPPorxyParam_NVR() { Suffix = "/live/video/ch1" };
            // As 040's CreateEagleEyesLive gives it: a source over UDP for one channel.
            nvr.Sources.Add(new CQRTSPPorxyParam_NVRData() { ProxySourceURL_L = source, OverType = OverTypes.UDP, Channels = { 1 } });
            return nvr;
        }

        private static bool WaitUntil(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 60000)
            {
                Thread.Sleep(20);
            }
            return done();
        }

        [Fact]
        public void TheProcessOpensTheSourceOfItsStartCommandWritesStatusLinesAndStopsOnX()
        {
            using (Child camera = new Child("Camera.exe", "0 User=admin Password=pw"))
            {
                string args;
                using (MemoryStream ms = new MemoryStream())
                using (XmlWriter writer = XmlWriter.Create(ms))
                {
                    // As 040's CreateEagleEyesLive: no command type is set.
                    new XmlSerializer(typeof(CQRTSPProxyCommand)).Serialize(writer, new CQRTSPProxyCommand() { Param_NVR = Nvr(StartCamera(camera)) });
                    args = string.Format("\"{0} {1} {2}\"", "eagleeyes_live", "/live/video/ch1", Convert.ToBase64String(ms.ToArray()));
                }
                                using (Child proxy = new Child("QRTSPProxySession_sd_Lanviza.exe", args))
                {
                    XmlSerializer xml = new XmlSerializer(typeof(CQRTSPManager_Proxy_Messgae));
                    Func<CQRTSPManager_Proxy_Messgae> next = () =>
                    {
                        string line;
                        Assert.True(proxy.Lines.TryTake(out line, 60000), "no status line");
                        return (CQRTSPManager_Proxy_Messgae)xml.Deserialize(new MemoryStream(Convert.FromBase64String(line)));
                    };
                    CQRTSPManager_Proxy_Messgae msg;
                    while ((msg = next()).SourceMessage.State != CQRTSPClient.ClinetStates.RecvData)
                    {
                        Assert.NotEqual(CQRTSPClient.ClinetStates.Error, msg.SourceMessage.State);
                    }
                    Assert.Equal("PLAY", msg.SourceMessage.Msg);

                    proxy.Process.StandardInput.WriteLine("X");
                    Assert.True(proxy.Process.WaitForExit(30000));
                    msg = next();
                    Assert.Equal(CQRTSPClient.ClinetStates.Close, msg.SourceMessage.State);
                    Assert.Equal("TEARDOWN", msg.SourceMessage.Msg);
                }
            }
        }

        [Theory]
        [InlineData(OverTypes.None, CQAuthorization.Types.Anonymous)]
        [InlineData(OverTypes.UDP, CQAuthorization.Types.Digest)]
        public void AClientIsServedTheSourcesFramesUntilRemoveTarget(OverTypes over, CQAuthorization.Types auth)
        {
            using (Child camera = new Child("Camera.exe", "0 User=admin Password=pw"))
            using (CQRTSPClient reference = new CQRTSPClient() { URL = StartCamera(camera) })
            using (CQRTSPClient client = new CQRTSPClient() { OverType = over })
            {
                CQRTSPManager_Proxy1 manager = new CQRTSPManager_Proxy1() { Param = Nvr(reference.URL) };
                manager.Param.AuthType = auth;
                manager.Param.Password = "secret";
                List<CQRTSPManager_Proxy_Messgae> messages = new List<CQRTSPManager_Proxy_Messgae>();
                manager.OnOutMessage += msg => { lock (messages) messages.Add(msg); };
                manager.OpenSource();
                Assert.True(WaitUntil(() => { lock (messages) return messages.Any(m => m.SourceMessage.State == CQRTSPClient.ClinetStates.RecvData); }));

                // 040's listener, handing each RTSP client to the proxy (058's AddClient, in one process).
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                CQHttpListen listen = new CQHttpListen() { Address = new IPEndPoint(IPAddress.Loopback, port) };
                listen.OnNewSession += data =>
                {
                    if (!manager.CheckHttpTarget(data.ClientSocket, data.Raw, data.Raw.Length))
                    {
                        manager.AddTarget(new CQRTSPSession_Proxy(data.ClientSocket), data.Raw, data.Raw.Length);
                    }
                };
                Assert.True(listen.Open());
                try
                {
                    // The camera's frames, straight: a whole loop of its 4 s.
                    HashSet<string> frames = new HashSet<string>();
                    int count = 0;
                    reference.OnGetRTPFrame += (sender, v, key, a) => { if (v != null) lock (frames) { frames.Add(Convert.ToBase64String(v.ToArray())); count++; } };
                    Assert.True(reference.Open());

                    // Refused: a wrong password, or a path other than the Suffix.
                    client.URL = auth != CQAuthorization.Types.Anonymous ? "rtsp://admin:wrong@127.0.0.1:" + port + "/live/video/ch1" : "rtsp://127.0.0.1:" + port + "/live/video/ch2";
                    Assert.False(client.Open());
                    List<Tuple<byte[], bool>> video = new List<Tuple<byte[], bool>>();
                    List<long> audio = new List<long>();
                    client.OnGetRTPFrame += (sender, v, key, a) =>
                    {
                        lock (video)
                        {
                            if (v != null) video.Add(Tuple.Create(v.ToArray(), key));
                            else audio.Add(a.Length);
                        }
                    };
                    client.URL = "rtsp://admin:secret@127.0.0.1:" + port + "/live/video/ch1";
                    Assert.True(client.Open());
                    Assert.Equal(new[] { "H264", "PCMU" }, client.Medias.Select(m => m.RTPmap.Codec));
                    Assert.True(WaitUntil(() => { lock (frames) lock (video) return count > 100 && video.Count >= 25 && audio.Count >= 10; }));
                    lock (video)
                    {
                        // From a key frame (SPS, PPS and an IDR slice after each 00 00 00 01), each as the camera sends it.
                        byte[] first = video[0].Item1;
                        Assert.True(video[0].Item2);
                        Assert.Subset(new HashSet<int>(Enumerable.Range(0, first.Length - 4).Where(i => first[i] == 0 && first[i + 1] == 0 && first[i + 2] == 0 && first[i + 3] == 1).Select(i => first[i + 4] & 0x1F)), new HashSet<int>() { 7, 8, 5 });
                        lock (frames) Assert.All(video, f => Assert.Contains(Convert.ToBase64String(f.Item1), frames));
                        Assert.All(audio, size => Assert.Equal(160, size));
                    }

                    CQRTSPManager_Proxy_ClientOP playing;
                    lock (messages) playing = messages.Select(m => m.AddClient).Last(c => c.Option == CQRTSPManager_Proxy_ClientOP.OPs.Update);
                    Assert.Equal(CQRTSPSession_Proxy.States.Playing, playing.SessionState);
                    Assert.Equal(over, playing.OverType);
                    manager.RemoveTarget(new CQRemoveClientData() { IP = playing.IP, Port = playing.Port });
                    Assert.True(WaitUntil(() => { lock (messages) return messages.Any(m => m.RemoveClient.Option == CQRTSPManager_Proxy_ClientOP.OPs.Remove && m.RemoveClient.Port == playing.Port); }));
                    Thread.Sleep(300);
                    int served;
                    lock (video) served = video.Count;
                    Thread.Sleep(1000);
                    lock (video) Assert.Equal(served, video.Count);
                }
                finally
                {
                    listen.Close();
                    manager.Stop();
                }
            }
        }
    }
}
