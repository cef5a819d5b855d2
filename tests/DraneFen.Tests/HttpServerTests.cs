using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DraneFen.Protocol.Http;
using DraneFen.Protocol.Http.Define;
using Xunit;

namespace DraneFen.Tests
{
    /// <summary>
    /// The embedded HTTP server through its real listener on 127.0.0.1. The process and
    /// authorization below stand for the recording server, which hands them to the sessions.
    /// </summary>
    public class HttpServerTests : IQHttpProcess, IQHttpAuthorization, IDisposable
    {
        private readonly CQHttpListen m_Listen = new CQHttpListen();
        private readonly int m_Port;
        private Action<CQHttpListenData> m_OnSession;

        public HttpServerTests()
        {
            m_Port = FreePort();
            m_Listen.Address = new IPEndPoint(IPAddress.Loopback, m_Port);
            m_Listen.OnNewSession += data => m_OnSession(data);
            Assert.True(m_Listen.Open());
            m_OnSession = data => new CQHttpSession(data.ClientSocket, data.Request) { HttpProcess = this, HttpAuthorization = this }.Open();
        }

        public void Dispose()
        {
            m_Listen.Close();
        }

        public static int FreePort()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        // The recording server's part: the URL names the answer; a POST is echoed.
        public bool Process(CQHttpRequest request, CQHttpResponse response, object obj)
        {
            response.Set_200();
            byte[] body = new byte[100];
            for (int i = 0; i < body.Length; i++) body[i] = (byte)i;
            if (request.RawUrl != "/bytes")
            {
                string text = request.Method + " " + request.RawUrl + (request.Headers.ContainsKey("x-one") ? " one" : "");
                byte[] content = new byte[request.ConentLength];
                request.Content.Read(content, 0, content.Length);
                body = Encoding.UTF8.GetBytes(text + " " + Encoding.UTF8.GetString(content));
            }
            response.SetContent(body, new CQContentType() { Type = "text/plain" });
            response.Headers.Add("X-Test", "yes");
            return true;
        }

        public bool IsSupportMethod(string method, out CQHttpMethodData data, object argument)
        {
            AuthTypes auth = method == "/basic" ? AuthTypes.Basic : method == "/digest" ? AuthTypes.Digest : AuthTypes.Anonymous;
            data = new CQHttpMethodData() { Method = method, Account = "admin", Password = "secret", Auth = auth };
            return true;
        }
        public bool GetNonce(out string nonce)
        {
            nonce = "4e6f6e6365";
            return true;
        }
        public bool GetRealm(string realm)
        {
            return true;
        }
        public TimeSpan RefreshNonce { get; set; }

        [Fact]
        public void GetIsAnsweredAndAKeepAliveSecondRequestToo()
        {
            using (TcpClient client = Connect())
            {
                NetworkStream stream = client.GetStream();
                Send(stream, "GET /first HTTP/1.1\r\nHost: here\r\nX-One: 1\r\nConnection: keep-alive\r\n\r\n");
                string header;
                Assert.Equal("GET /first one ", ReadResponse(stream, out header));
                Assert.Equal("HTTP/1.1 200 OK", Status(header));
                Assert.Contains("\r\nContent-Type: text/plain\r\n", header);
                Assert.Contains("\r\nX-Test: yes\r\n", header);

                // The second request has no X-One and carries a body.
                Send(stream, "POST /second HTTP/1.1\r\nHost: here\r\nContent-Length: 5\r\n\r\nA=1&B");
                Assert.Equal("POST /second A=1&B", ReadResponse(stream, out header));
                Assert.Equal("HTTP/1.1 200 OK", Status(header));
            }
        }

        [Fact]
        public void BasicAndDigestProtectedProcessesAskForCredentialsAndAcceptTheRightOnes()
        {
            string header;
            Request("GET /basic HTTP/1.1\r\n\r\n", out header);
            Assert.Equal("HTTP/1.1 401 Unauthorized", Status(header));
            Assert.Contains("\r\nWWW-Authenticate: Basic realm=\"Server\"\r\n", header);
            Request("GET /basic HTTP/1.1\r\nAuthorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin")) + "\r\n\r\n", out header);
            Assert.Equal("HTTP/1.1 401 Unauthorized", Status(header));
            Request("GET /basic HTTP/1.1\r\nAuthorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:wrong")) + "\r\n\r\n", out header);
            Assert.Equal("HTTP/1.1 401 Unauthorized", Status(header));
            Assert.Equal("GET /basic ", Request("GET /basic HTTP/1.1\r\nAuthorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")) + "\r\n\r\n", out header));
            Assert.Equal("HTTP/1.1 200 OK", Status(header));

            Request("GET /digest HTTP/1.1\r\n\r\n", out header);
            Assert.Equal("HTTP/1.1 401 Unauthorized", Status(header));
            string challenge = "WWW-Authenticate: ";
            challenge = header.Substring(header.IndexOf(challenge) + challenge.Length);
            challenge = challenge.Substring(0, challenge.IndexOf("\r\n"));
            Assert.Equal("Digest realm=\"Server\", nonce=\"4e6f6e6365\"", challenge);
            Assert.Equal("HTTP/1.1 401 Unauthorized", Status(AnswerDigest(challenge, "admin:wrong")));
            Assert.Equal("HTTP/1.1 200 OK", Status(AnswerDigest(challenge, "admin:secret")));
        }

        private string AnswerDigest(string challenge, string account)
        {
            CQAuthBuilder auth = new CQAuthBuilder() { Method = "GET", Uri = "/digest" };
            auth.SetUserInfo(account);
            string hr;
            Assert.True(auth.Build(challenge, out hr));
            string header;
            Request("GET /digest HTTP/1.1\r\n" + auth + "\r\n", out header);
            return header;
        }

        [Fact]
        public void RangeRequestGetsTheAskedBytes()
        {
            string header;
            byte[] body = Encoding.GetEncoding(28591).GetBytes(Request("GET /bytes HTTP/1.1\r\nRange: bytes=10-19\r\n\r\n", out header));
            Assert.Equal("HTTP/1.1 206 Partial Content", Status(header));
            Assert.Contains("\r\nContent-Range: bytes 10-19/100\r\n", header);
            Assert.Equal(new byte[] { 10, 11, 12, 13, 14, 15, 16, 17, 18, 19 }, body);
            body = Encoding.GetEncoding(28591).GetBytes(Request("GET /bytes HTTP/1.1\r\nRange: bytes=95-\r\n\r\n", out header));
            Assert.Contains("\r\nContent-Range: bytes 95-99/100\r\n", header);
            Assert.Equal(new byte[] { 95, 96, 97, 98, 99 }, body);
        }

        [Fact]
        public void SuffixRangeIsNotServedFromItsLength()
        {
            string header;
            byte[] body = Encoding.GetEncoding(28591).GetBytes(Request("GET /bytes HTTP/1.1\r\nRange: bytes=-5\r\n\r\n", out header));
            Assert.Equal("HTTP/1.1 200 OK", Status(header));
            Assert.Equal(100, body.Length);
        }

        [Fact]
        public void PushSessionSendsItsPartsInOrder()
        {
            ManualResetEvent opened = new ManualResetEvent(false);
            CQHttpSessionPush push = null;
            m_OnSession = data =>
            {
                push = new CQHttpSessionPush(data.ClientSocket, data.Request);
                push.Open();
                opened.Set();
            };
            using (TcpClient client = Connect())
            {
                NetworkStream stream = client.GetStream();
                Send(stream, "GET /PUSH.CGI HTTP/1.1\r\n\r\n");
                Assert.True(opened.WaitOne(5000));
                for (int i = 1; i <= 3; i++)
                {
                    push.AddPacket(new CQHttpPushPacket() { Type = new CQContentType() { Type = "text/plain" }, Content = Encoding.ASCII.GetBytes("part" + i) });
                }
                string expected = "HTTP/1.1 200 OK\r\nConnection: keep-alive\r\nContent-Type: multipart/x-mixed-replace;boundary=1\r\n\r\n";
                for (int i = 1; i <= 3; i++)
                {
                    expected += "\r\n--1\r\nContent-Type: text/plain\r\nContent-Length: 5\r\n\r\npart" + i;
                }
                Assert.Equal(expected, Read(stream, expected.Length));
                push.Close();
            }
        }

        private TcpClient Connect()
        {
            TcpClient client = new TcpClient();
            client.Connect(IPAddress.Loopback, m_Port);
            client.ReceiveTimeout = 5000;
            return client;
        }

        private static void Send(NetworkStream stream, string text)
        {
            byte[] buf = Encoding.UTF8.GetBytes(text);
            stream.Write(buf, 0, buf.Length);
        }

        private string Request(string request, out string header)
        {
            using (TcpClient client = Connect())
            {
                Send(client.GetStream(), request);
                return ReadResponse(client.GetStream(), out header);
            }
        }

        /// <summary>
        /// Reads one answer: the header up to the blank line, then Content-Length bytes (Latin-1).
        /// </summary>
        private static string ReadResponse(NetworkStream stream, out string header)
        {
            header = "";
            while (!header.EndsWith("\r\n\r\n"))
            {
                header += Read(stream, 1);
            }
            string length = "Content-Length: ";
            length = header.Substring(header.IndexOf(length) + length.Length);
            return Read(stream, int.Parse(length.Substring(0, length.IndexOf("\r\n"))));
        }

        private static string Status(string header)
        {
            return header.Substring(0, header.IndexOf("\r\n"));
        }

        private static string Read(NetworkStream stream, int count)
        {
            byte[] buf = new byte[count];
            for (int n = 0; n < count;)
            {
                int r = stream.Read(buf, n, count - n);
                Assert.True(r > 0, "the connection closed early");
                n += r;
            }
            return Encoding.GetEncoding(28591).GetString(buf);
        }
    }
}
