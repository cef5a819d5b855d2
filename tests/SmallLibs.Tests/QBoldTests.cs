using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SmallLibs.Tests
{
    // QBold starts the BoldDownload.exe stand-in by its bare name, so from the working directory, where the build puts
    // it beside the tests; the request and result files go there too.
    [Collection("Working directory")]
    public class QBoldTests : IDisposable
    {
        /// <summary>
        /// A recorder on 127.0.0.1 answering the backup CGI as the stand-in asks it: 401 until Basic credentials come,
        /// then the status and body the test gives (status 0: it never answers).
        /// </summary>
        sealed class Recorder : IDisposable
        {
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Clients are kept so Dispose can close connections that were never answered, as with
            /// status 0.
            /// </summary>
            readonly List<TcpClient> clients = new List<TcpClient>();
            public string Target, Authorization;

            public Recorder(int status, byte[] body)
            {
                listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            TcpClient client = listener.AcceptTcpClient();
                            lock (clients) clients.Add(client);
                            var reader = new StreamReader(client.GetStream());
                            // The request target is the second word of the request line. Header
                            // lines are read up to the blank line that ends them.
                            string target = reader.ReadLine().Split(' ')[1], line, authorization = null;
                            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                            {
                                // 14 is the length of "Authorization:".
                                if (line.StartsWith("Authorization:")) authorization = line.Substring(14).Trim();
                            }
                            // A request without credentials gets a Basic challenge so that the
                            // tool retries with them. Target and Authorization are recorded only
                            // from the retried request.
                            if (authorization == null) Reply(client, "401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"recorder\"", new byte[0]);
                            else
                            {
                                Target = Uri.UnescapeDataString(target);
                                Authorization = authorization;
                                // The reason phrase is the HttpStatusCode name, for example "404
                                // NotFound". Status 0 leaves the connection open, so the tool
                                // waits until it gives up.
                                if (status != 0) Reply(client, status + " " + (HttpStatusCode)status, body);
                            }
                        }
                    }
                    catch (SocketException)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

            static void Reply(TcpClient client, string status, byte[] body)
            {
                // Content-Length and "Connection: close" tell the tool where the body ends.
                byte[] head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0}\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n", status, body.Length));
                client.GetStream().Write(head, 0, head.Length);
                client.GetStream().Write(body, 0, body.Length);
                client.Close();
            }

            public void Dispose()
            {
                // Stopping the listener makes AcceptTcpClient throw a SocketException, which ends
                // the accept thread.
                listener.Stop();
                lock (clients) clients.ForEach(x => x.Close());
            }
        }

        readonly string dir = Path.Combine(Path.GetTempPath(), "QBoldTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A fixed start time lets the expected request target spell out the range. The range ends
        /// one minute later.
        /// </summary>
        static readonly DateTime Begin = new DateTime(2024, 5, 6, 7, 8, 9);

        public QBoldTests()
        {
            // Tests in the same collection change the working folder, so each test sets it again
            // before QBold starts its tool.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        string Download(Recorder recorder)
        {
            // Channel 3, user admin and password 1234 must all appear in the recorded request.
            return new QBold.QBold().Downlad(Path.Combine(dir, "out.avi"), "127.0.0.1", recorder.Port, 3, "admin", "1234", Begin, Begin.AddMinutes(1));
        }

        [Fact]
        public void DownladFetchesTheRangeOfTheChannelIntoTheAVI()
        {
            // The recorder serves this AVI as the body. The written file must equal it byte for
            // byte.
            byte[] avi = AVC2AVITests.Run("-f lavfi -i testsrc=size=320x180:rate=25 -frames:v 25 -c:v libx264 -f avi -");
            using (var recorder = new Recorder(200, avi))
            {
                Assert.Equal("OK", Download(recorder));
                Assert.Equal("/Backup.cgi?CH=3,BEGIN=2024/05/06 07:08:09,END=2024/05/06 07:09:09", recorder.Target);
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:1234")), recorder.Authorization);
                Assert.Equal(avi, File.ReadAllBytes(Path.Combine(dir, "out.avi")));
            }
            // After a successful download the tool leaves no result file in the working folder.
            Assert.Empty(Directory.GetFiles(".", "retunr_*.txt"));
        }

        [Fact]
        public void DownladGivesTheToolsErrorLineAndKeepsItsResultFile()
        {
            using (var recorder = new Recorder(404, new byte[0]))
            {
                string result = Download(recorder);
                Assert.Contains("404", result);
                string[] kept = Directory.GetFiles(".", "retunr_*.txt");
                // The returned text is the first line of the kept result file. The file is deleted
                // because it would otherwise stay in the shared working folder.
                Assert.Equal(result, File.ReadAllLines(kept.Single())[0]);
                File.Delete(kept[0]);
            }
        }

        [Fact]
        public void DownladGivesUpOnAToolStillRunningAfterAMinute()
        {
            string[] before = Directory.GetFiles(".", "*.txt");
            using (var recorder = new Recorder(0, null))
            {
                // A recorder with status 0 never answers, so only the time limit ends the
                // download.
                Assert.Equal("Download Timeout", Download(recorder));
            }
            // The tool fails once the recorder has gone, and leaves its result beside the request file.
            for (int i = 0; i < 100 && !Directory.GetFiles(".", "retunr_*.txt").Any(); i++) Thread.Sleep(100);
            // Only the text files this test created are deleted, found by comparing with the
            // listing taken before.
            foreach (string file in Directory.GetFiles(".", "*.txt").Except(before)) File.Delete(file);
        }
    }
}
