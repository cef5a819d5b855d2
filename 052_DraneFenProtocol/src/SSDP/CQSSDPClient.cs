/*
 * Discovers UPnP root devices over SSDP. Search sends an M-SEARCH by UDP multicast from each local
 * IPv4 endpoint and gathers every datagram received for a time window. It then parses these as
 * HTTP responses and downloads the document at each LOCATION into Devices. Locals and Multicast
 * may be set before Search; if they are empty or null, Search fills them, and they stay filled for
 * later calls. Socket and download failures are traced and skipped instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net;
using DraneFen.Protocol.Http;
namespace DraneFen.Protocol.SSDP
{
    public class CQSSDPClient
    {
        public CQSSDPClient()
        {
            Locals = new List<IPEndPoint>();
            Devices = new List<string>();
            // This clears the default proxy for every WebRequest and WebClient in the process, so
            // description downloads connect directly.
            WebRequest.DefaultWebProxy = null;
        }
        public IPEndPoint Multicast
        {
            get;
            set;
        }
        public List<IPEndPoint> Locals
        {
            get;
            set;

        }
        /// <summary>
        /// The descriptions downloaded by the last Search, one per device that answered.
        /// </summary>
        public List<string> Devices
        {
            get;
            set;
        }
        /// <summary>
        /// Multicasts an M-SEARCH from each local IPv4 endpoint, collects the replies, keeps those
        /// with code 200 and downloads each LOCATION description into Devices.
        /// </summary>
        public void Search()
        {
            Devices.Clear();
            if (Locals.Count == 0)
            {
                
                foreach (IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        // Each IPv4 address of this host gets an endpoint on port 1900, and the
                        // socket below binds to it.
                        Locals.Add(new IPEndPoint(ip, 1900));
                    }
                }
            }
            if (Multicast == null)
            {
                Multicast = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
            }

            List<string> _datas = new List<string>();

            try
            {
                foreach (IPEndPoint _ep in Locals)
                {
                    Socket _udp_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    try
                    {

                        _udp_socket.ReceiveTimeout = 5000;
                        _udp_socket.ReceiveBufferSize = 1024 * 8000;
                        _udp_socket.Bind(_ep);
                        // Joins the multicast group on this endpoint's own address, so replies
                        // arrive on the interface the search was sent from.
                        _udp_socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(Multicast.Address, _ep.Address));
                        // A time-to-live of 2 lets the search cross at most two hops.
                        _udp_socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 2);

                        _udp_socket.EnableBroadcast = true;
                        StringBuilder _search = new StringBuilder();
                        _search.AppendLine("M-SEARCH * HTTP/1.1");
                        _search.AppendLine("HOST:239.255.255.250:1900");
                        _search.AppendLine("MAN:\"ssdp:discover\"");
                        _search.AppendLine("ST:upnp:rootdevice");
                        _search.AppendLine("MX:1");
                        // The blank line ends the header block. AppendLine ends lines with the
                        // system's newline (LF under Mono), so the lines are ended with CRLF here.
                        _search.AppendLine("");

                        var _out = _search.ToString().Replace(Environment.NewLine, "\r\n");
                        _udp_socket.SendTo(Encoding.UTF8.GetBytes(_out), SocketFlags.None, Multicast);

                        byte[] _buffer = new byte[1024];
                        TimeSpan _to = TimeSpan.FromSeconds(8);
                        DateTime _old = DateTime.Now;
                        // Replies are read for up to 8 s per endpoint, but the loop usually ends
                        // earlier: once no datagram arrives within the 5 s receive timeout,
                        // ReceiveFrom throws, the catch traces the error and the socket is closed.
                        // A final receive that starts near the 8 s limit can wait 5 s more.
                        while (DateTime.Now - _old < _to)
                        {
                            // ReceiveFrom replaces this endpoint with the sender's address, and
                            // the value is not read afterwards.
                            EndPoint _data_ep = new IPEndPoint(IPAddress.Parse("10.1.1.246"), 1900);
                            int _size = _udp_socket.ReceiveFrom(_buffer, ref _data_ep);
                            var _msg = Encoding.UTF8.GetString(_buffer);
                            System.Diagnostics.Trace.WriteLine(_msg);
                            _datas.Add(_msg);
                            // Clearing the buffer keeps bytes of a longer earlier reply out of a
                            // shorter later one.
                            Array.Clear(_buffer, 0, _buffer.Length);

                        }


                    }
                    catch (Exception _ex)
                    {
                        System.Diagnostics.Trace.WriteLine(_ex.Message);
                    }
                    finally
                    {
                        _udp_socket.Close();
                        _udp_socket = null;
                    }

                }
            }
            catch (Exception _ex)
            {

                System.Diagnostics.Trace.WriteLine(_ex.Message);
            }

            List<CQHttpResponse> _responses = new List<CQHttpResponse>();
            foreach (string _strData in _datas)
            {
                CQHttpResponse _response = new CQHttpResponse();
                int _index = 0;
                _response.Parse(_strData, out _index);
                // Only replies whose parsed status code is 200 are kept, and any other received
                // datagram is dropped.
                if (_response.Code == 200)
                {
                    _responses.Add(_response);
                }

            }


            foreach (CQHttpResponse _response in _responses)
            {
                WebClient _client = new WebClient();
                string _url = _response.Headers["LOCATION"];
                Uri _location;
                // Only absolute http or https URLs are fetched, so a missing, relative or
                // other-scheme LOCATION is traced and skipped.
                if (!Uri.TryCreate(_url, UriKind.Absolute, out _location)
                    || (_location.Scheme != Uri.UriSchemeHttp && _location.Scheme != Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Trace.WriteLine("Ignoring LOCATION: " + _url);
                    continue;
                }
                // DownloadData throws on network errors; such a device is logged and skipped.
                byte[] buf;
                try
                {
                    buf = _client.DownloadData(_location);
                }
                catch (WebException _ex)
                {
                    System.Diagnostics.Trace.WriteLine(_ex.Message);
                    continue;
                }
                string _msg = Encoding.UTF8.GetString(buf);
                System.Diagnostics.Trace.WriteLine(_msg);
                Devices.Add(_msg);

                // Every description is already in Devices at this point, and the ones without this
                // manufacturer string are traced a second time.
                if (!_msg.Contains("MELBETRA Corporation")  )
                {
                    System.Diagnostics.Trace.WriteLine(_msg);
                }

            }


        }





    }
}
