using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PlaybackSkin.CGI;
using Xunit;

namespace Playback.Tests
{
    /// <summary>
    /// RENBEVIK reads a recorder's clock through Time.cgi; the test plays the recorder on 127.0.0.1.
    /// </summary>
    public class RenbevikTests
    {
        // Answers one request with the given text and returns what was asked and with which account.
        static async Task<string> Answer(HttpListener listener, string reply)
        {
            HttpListenerContext ctx = await listener.GetContextAsync();
            var user = (HttpListenerBasicIdentity)ctx.User.Identity;
            byte[] body = Encoding.GetEncoding("Big5").GetBytes(reply);
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
            return ctx.Request.Url.PathAndQuery + " " + user.Name + ":" + user.Password;
        }

        static HttpListener Listen(out int port)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener { AuthenticationSchemes = AuthenticationSchemes.Basic };
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            return listener;
        }

        [Fact]
        public void GetNVRLastRecordTime_ReadsTheThirdLineOfTimeCgi()
        {
            int port;
            using (HttpListener listener = Listen(out port))
            {
                Task<string> asked = Answer(listener, "action=get\nOK\n2024/05/06 07:08:09\n");
                var cgi = new RENBEVIK { IP = "127.0.0.1:" + port };

                DateTime date;
                Assert.Equal(RENBEVIK.Enum_QueryResult.OK, cgi.GetNVRLastRecordTime(out date));
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), date);
                Assert.Equal("/cgi-bin/supervisor/Time.cgi?action=get admin:admin", asked.Result);
            }
        }

        [Fact]
        public void GetNVRLastRecordTime_ShortReplyIsAnError()
        {
            int port;
            using (HttpListener listener = Listen(out port))
            {
                Answer(listener, "OK\n");
                var cgi = new RENBEVIK { IP = "127.0.0.1:" + port };

                DateTime date;
                Assert.Equal(RENBEVIK.Enum_QueryResult.Error, cgi.GetNVRLastRecordTime(out date));
                Assert.IsType<IndexOutOfRangeException>(cgi.CGIError);
                Assert.True((DateTime.Now - date).Duration() < TimeSpan.FromMinutes(1));
            }
        }
    }
}
