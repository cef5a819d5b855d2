using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DraneFen.Protocol.Http;
using DraneFen.Protocol.Http.Define;
using DraneFen.Protocol.SSDP;
using Xunit;

namespace DraneFen.Tests
{
    /// <summary>
    /// A device on loopback: it answers the M-SEARCH on a multicast group joined on 127.0.0.1 and
    /// serves its description through the product's HTTP server. The search goes out from
    /// 127.0.0.1, so it stays on this machine.
    /// </summary>
    public class SsdpTests : IQHttpProcess
    {
        private const string Description = "<root><device><manufacturer>MELBETRA Corporation</manufacturer></device></root>";

        public bool Process(CQHttpRequest request, CQHttpResponse response, object obj)
        {
            response.SetContent(Encoding.UTF8.GetBytes(request.RawUrl == "/desc.xml" ? Description : ""), new CQContentType() { Type = "text/xml" });
            return true;
        }

        [Fact]
        public void SearchOnLoopbackReturnsTheDevicesDescription()
        {
            IPAddress group = IPAddress.Parse("239.255.255.250");
            int httpPort = HttpServerTests.FreePort();
            CQHttpListen web = new CQHttpListen() { Address = new IPEndPoint(IPAddress.Loopback, httpPort) };
            web.OnNewSession += data => new CQHttpSession(data.ClientSocket, data.Request) { HttpProcess = this }.Open();
            Assert.True(web.Open());
            using (Socket device = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                device.Bind(new IPEndPoint(IPAddress.Any, 0));
                device.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(group, IPAddress.Loopback));
                device.ReceiveTimeout = 10000;
                Task<string> answered = Task.Run(() =>
                {
                    byte[] buf = new byte[1024];
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    string search = Encoding.UTF8.GetString(buf, 0, device.ReceiveFrom(buf, ref from));
                    string reply = "HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nEXT:\r\nLocation: http://127.0.0.1:" + httpPort + "/desc.xml\r\nST: upnp:rootdevice\r\n\r\n";
                    device.SendTo(Encoding.UTF8.GetBytes(reply), from);
                    return search;
                });

                CQSSDPClient client = new CQSSDPClient() { Multicast = new IPEndPoint(group, ((IPEndPoint)device.LocalEndPoint).Port) };
                client.Locals.Add(new IPEndPoint(IPAddress.Loopback, 0));
                client.Search();
                Assert.StartsWith("M-SEARCH * HTTP/1.1\r\n", answered.Result);
                Assert.Equal(new[] { Description }, client.Devices);
            }
            web.Close();
        }
    }
}
