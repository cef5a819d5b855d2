/*
 * Serves one client socket as a long-lived multipart push stream. Process runs on a
 * BackgroundWorker started by Open or by a completed receive. It checks the request against the
 * optional authorizer, answers 400 or 401, or sends the multipart main header, and then posts a
 * receive. After that, producers hand parts to AddPacket. Every send goes through the single
 * m_SendArgs and m_SendBuf, so m_IsSendPacket and the m_WaitPackets queue, both guarded by m_Lock,
 * let only one packet be in flight. m_SendArgs_Completed keeps the chain going: it sends the rest
 * of the current packet in chunks and then takes the next queued packet.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using DraneFen.Protocol.Http.Define;
using System.IO;
using System.Security.Cryptography;
using System.Net;
using System.ComponentModel;
using System.Threading;
#region Protocol

//GET / HTTP/1.1
//If-Modified-Since:Tue, 21 Jun 2011 07:33:50 GMT–
//If-None-Match:"2aa156e2258cc01:149"–
//Range:bytes=0-–
//User-Agent:PushPlayer
//Accept–Encoding: gzip
//Connection: Keep-Alive–

//HTTP/1.1 200 OK
//Date : Tue, 21 Jun 2011 07:33:50 GMT–
//Accept–Ranges:none–
//Connection:keep-alive–
//Content–Type: multipart/x-mixed-replace;boundary=1
//Server: nginx/0.6.32

//--1
//Content-Type: audio/X-PushPlayer
//Content-Length:10240

//(音频数据)
//--1
//Content-Type: audio/X-PushPlayer
//Content-Length:10240

//(音频数据)

#endregion Protocol
namespace DraneFen.Protocol.Http
{
    public class CQHttpSessionPush : IQHttpSession
    {
        public CQHttpRequest Request { get; set; }
        public CQHttpResponse Response { get; set; }
        public IQHttpAuthorization HttpAuthorization { get; set; }
        /// <summary>
        /// Size of one receive; each completed receive is decoded as UTF-8 and parsed as one
        /// request text.
        /// </summary>
        const int RecvBufMax = 4096;
        /// <summary>
        /// Size of one send: the part header plus the first body bytes, and each later body chunk,
        /// must fit in this many bytes.
        /// </summary>
        const int SendBufMax = 8192;
        private Socket m_Socket;
        private byte[] m_RecvBuf;
        private byte[] m_SendBuf;
        /// <summary>
        /// Body of the packet now being sent; Position counts the bytes already handed to the
        /// socket, so Length &gt; Position means more chunks are still to go.
        /// </summary>
        private MemoryStream m_Packet;
        /// <summary>
        /// Set when a send or receive fails or the peer closes with zero bytes; read by the owner
        /// through IsEnd.
        /// </summary>
        private bool m_IsEnd;

        private BackgroundWorker m_ThreadProcess;
        protected SocketAsyncEventArgs m_RecvArgs;
        protected SocketAsyncEventArgs m_SendArgs;
        /// <summary>
        /// Packets that arrived while a send was in flight, sent in arrival order by the completion
        /// handler; guarded by m_Lock.
        /// </summary>
        List<CQHttpPushPacket> m_WaitPackets;
        object m_Lock;
        /// <summary>
        /// True from Set_200 or SendPacket until the completion handler finds both m_Packet and the
        /// queue empty; while true, AddPacket queues instead of sending.
        /// </summary>
        bool m_IsSendPacket;
        public CQHttpSessionPush(Socket socket, CQHttpRequest request)
        {
            m_ThreadProcess = new BackgroundWorker();
            m_ThreadProcess.DoWork += new DoWorkEventHandler(m_ThreadProcess_DoWork);

            m_Packet = new MemoryStream();
            m_Socket = socket;
            m_Socket.UseOnlyOverlappedIO = true;
            Request = request;
            m_Lock = new object();
            m_WaitPackets = new List<CQHttpPushPacket>();
            Response = new CQHttpResponse();
            
            m_RecvBuf = new byte[RecvBufMax];
            m_SendBuf = new byte[SendBufMax];
            m_SendArgs = new SocketAsyncEventArgs();
            m_RecvArgs = new SocketAsyncEventArgs();
            // Both args keep these arrays for their whole life; later SetBuffer(offset, count)
            // calls only move the window inside them.
            m_SendArgs.SetBuffer(m_SendBuf, 0, m_SendBuf.Length);
            m_RecvArgs.SetBuffer(m_RecvBuf, 0, m_RecvBuf.Length);
            m_SendArgs.Completed += new EventHandler<SocketAsyncEventArgs>(m_SendArgs_Completed);
            m_RecvArgs.Completed += new EventHandler<SocketAsyncEventArgs>(m_RecvArgs_Completed);
        }


        void m_ThreadProcess_DoWork(object sender, DoWorkEventArgs e)
        {
            Process();
        }
        /// <summary>
        /// Without an authorizer every request is accepted. Otherwise the method is looked up by
        /// RawUrl: none gives 400, Basic compares the decoded credentials, Digest checks the nonce
        /// and then the hash, and any other auth type is accepted.
        /// </summary>
        protected virtual void Process()
        {
            bool isAuth = false;
            bool isMethod = false;
            try
            {
                if (HttpAuthorization == null)
                {
                    isMethod = isAuth = true;
                }
                else
                {
                    CQHttpMethodData method;
                    HttpAuthorization.IsSupportMethod(Request.RawUrl, out method, null);
                    isMethod = method != null;
                    if (isMethod == false)
                    {
                        Set_400();
                    }
                    else if (method.Auth == AuthTypes.Basic)
                    {
                        if (Request.Headers.ContainsKey("Authorization") == true)
                        {
                            CQAuthChecker auth = new CQAuthChecker();
                            auth.Parse(Request.Headers["Authorization"]);
                            // Both the user name and the password must match exactly; without an
                            // Authorization header isAuth stays false and a 401 is sent.
                            isAuth = method.Password == auth.Password && method.Account == auth.UserName;
                        }

                        if (isAuth == false)
                        {
                            Set_401("Server", "", method.Auth);
                        }
                    }
                    else if (method.Auth == AuthTypes.Digest)
                    {
                        string authenParam;
                        // The nonce comes from the authorizer on each pass; the same value is
                        // compared here and sent in the 401 challenge.
                        HttpAuthorization.GetNonce(out authenParam);
                        if (Request.Headers.ContainsKey("Authorization") == true)
                        {
                            CQAuthChecker auth = new CQAuthChecker();
                            auth.Parse(Request.Headers["Authorization"]);

                            // The nonce is checked first, and the digest is rebuilt only if it
                            // matches. The rebuild uses the server's stored password and the
                            // request method, but the user name, realm and uri the client sent.
                            isAuth = authenParam == auth.Nonce;
                            if (isAuth == true)
                            {
                                auth.Method = Request.Method;
                                auth.Password = method.Password;
                                isAuth = auth.BuildResponse() == auth.Response;
                            }
                        }

                        if (isAuth == false)
                        {
                            Set_401("Server", authenParam, method.Auth);
                        }
                    }
                    else
                    {
                        isAuth = true;
                    }
                }
                // Only a 200 starts the push stream. After a 400 or 401 the code still falls
                // through to the receive below, so the client can retry on the same connection.
                if (isMethod == true && isAuth == true)
                {
                    Set_200();
                }

                // A false return means the receive finished synchronously and Completed will not
                // be raised, so the data is parsed here and Process recurses on this worker
                // thread.
                if (m_Socket.ReceiveAsync(m_RecvArgs) == false)
                {
                    if (m_RecvArgs.SocketError != SocketError.Success || m_RecvArgs.BytesTransferred <= 0)
                    {
                        m_IsEnd = true;
                    }
                    else
                    {
                        Request.Parse(Encoding.UTF8.GetString(m_RecvBuf, 0, m_RecvArgs.BytesTransferred));
                        Process();
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Marks a send as in flight under the lock before the main header goes out, so AddPacket
        /// queues instead of overwriting m_SendBuf. When the header send completes, the handler
        /// finds m_Packet empty and starts on any queued packets.
        /// </summary>
        public void Set_200()
        {
            Monitor.Enter(m_Lock);
            m_IsSendPacket = true;
            Monitor.Exit(m_Lock);
            Response.Set_200();
            string header;
            Response.BuildMultiHeader_Main(out header);
            System.Diagnostics.Trace.WriteLine("QLPRRecv " + header);
            Array.Clear(m_SendBuf, 0, m_SendBuf.Length);
            // The header must encode to at most SendBufMax bytes; otherwise GetBytes throws, and
            // Process catches and traces the exception.
            int length = Encoding.UTF8.GetBytes(header, 0, header.Length, m_SendBuf, 0);
            
            m_SendArgs.SetBuffer(0, length);
            bool completed = m_Socket.SendAsync(m_SendArgs);
            // A false return means the send completed synchronously without raising Completed, so
            // the handler is called directly to keep the chain going.
            if (completed == false)
            {
                m_SendArgs_Completed(m_Socket, m_SendArgs);
            }
        }

        public void Set_400()
        {
            // Emptying the packet stream makes the completion handler skip body chunks after these
            // headers.
            m_Packet.SetLength(0);
            Response.Code = 400;
            Response.Message = "Bad Request";
            Response.ConentLength = 0;

            SendResponse();
        }
        public void Set_401(string realm, string nonce, AuthTypes auth)
        {
            m_Packet.SetLength(0);
            Response.Code = 401;
            Response.Message = "Unauthorized";
            Response.ConentLength = 0;
            Response.Realm = realm;
            if (auth == AuthTypes.Digest)
            {
                Response.Nonce = nonce;
            }
            else
            {
                Response.Nonce = "";
            }
            Response.Type = auth;
            SendResponse();
        }

        private void SendResponse()
        {
            string headContent;
            // With m_Packet emptied by the caller, resetting Position makes the completion handler
            // go straight to the queue check.
            m_Packet.Position = 0;
            Response.BuildHeader(out headContent, false);

            Array.Clear(m_SendBuf, 0, m_SendBuf.Length);
            int length = Encoding.UTF8.GetBytes(headContent, 0, headContent.Length, m_SendBuf, 0);
            
            m_SendArgs.SetBuffer(0, length);
            bool completed = m_Socket.SendAsync(m_SendArgs);
            if (completed == false)
            {
                m_SendArgs_Completed(m_Socket, m_SendArgs);
            }
        }


        /// <summary>
        /// Handles an asynchronous receive. A failure or a zero-byte read ends the session. Data is
        /// parsed and Process restarted only when the worker is idle; bytes that arrive while it is
        /// busy are not parsed.
        /// </summary>
        void m_RecvArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            if (e.SocketError != SocketError.Success || e.BytesTransferred <= 0)
            {
                m_IsEnd = true;
                return;
            }

            if (m_ThreadProcess.IsBusy == false)
            {
                string text = Encoding.UTF8.GetString(m_RecvBuf, 0, e.BytesTransferred);

                Request.Parse(text);
                m_ThreadProcess.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Sends the next slice of m_Packet, or the next queued packet once m_Packet is used up.
        /// Example: a 20000-byte body behind a 200-byte part header goes out as 200+7992, then 8192
        /// (Position 16184), then 3816, and then the queue is checked.
        /// </summary>
        void m_SendArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            if (e.SocketError == SocketError.Success)
            {
                if (m_Packet.Length > m_Packet.Position)
                {
                    Array.Clear(m_SendBuf, 0, m_SendBuf.Length);
                    int sendByte = m_Packet.Read(m_SendBuf, 0, m_SendBuf.Length);
                    m_SendArgs.SetBuffer(0, sendByte);
                    bool completed = m_Socket.SendAsync(m_SendArgs);
                    if (completed == false)
                    {
                        // The recursion depth grows with each consecutive synchronous completion.
                        m_SendArgs_Completed(sender, e);
                        return;
                    }
                }
                else
                {
                    // Checking the queue and clearing the flag under the lock means a concurrent
                    // AddPacket either queues before this check or sees the flag false and sends
                    // itself. Monitor is reentrant, so a synchronous completion re-entering here
                    // on the same thread does not block.
                    Monitor.Enter(m_Lock);
                    if (m_WaitPackets.Count > 0)
                    {
                        CQHttpPushPacket send = m_WaitPackets[0];
                        m_WaitPackets.RemoveAt(0);
                        SendPacket(send);
                    }
                    else
                    {
                        m_IsSendPacket = false;
                    }
                    Monitor.Exit(m_Lock);
                }
            }
            else
            {
                // After a failed send the flag stays set, so later packets are only queued.
                m_IsEnd = true;
            }
        }

        /// <summary>
        /// Entry point for producers, which may call it from any thread. The packet goes out at
        /// once when the session is idle; otherwise it is queued for the completion handler.
        /// </summary>
        public void AddPacket(CQHttpPushPacket data)
        {
            try
            {
                Monitor.Enter(m_Lock);
                if (m_IsSendPacket == false)
                {
                    //send
                    SendPacket(data);
                }
                else
                {
                    //wait
                    m_WaitPackets.Add(data);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
        }

        /// <summary>
        /// Caller must hold m_Lock. It copies the body into m_Packet, writes the part header with
        /// this packet's length and type, and fills the rest of the send buffer with the first body
        /// bytes.
        /// </summary>
        private void SendPacket(CQHttpPushPacket data)
        {
            m_IsSendPacket = true;
            m_Packet.SetLength(0);
            m_Packet.Write(data.Content, 0, data.Content.Length);
            m_Packet.Position = 0;
                            
            // Content-Length is the whole packet body, not the first chunk.
            Response.ConentLength = m_Packet.Length;
            // Replaces the response's type, charset and boundary with the packet's own values.
            Response.ContentType.Copy(data.Type);
            string header;
            Response.BuildMultiHeader_Part(out header);
            Array.Clear(m_SendBuf, 0, m_SendBuf.Length);
            int length = Encoding.UTF8.GetBytes(header, 0, header.Length, m_SendBuf, 0);

            // Room left after the header; for example, a 120-byte header leaves 8072 body bytes
            // for the first send.
            long last = m_SendBuf.Length - length;
            if (last > 0)
            {
                int read = m_Packet.Read(m_SendBuf, length, (int)last);
                length += read;
            }

            m_SendArgs.SetBuffer(0, length);
            bool completed = m_Socket.SendAsync(m_SendArgs);
            if (completed == false)
            {
                m_SendArgs_Completed(m_Socket, m_SendArgs);
            }         
        }

        /// <summary>
        /// Closes the socket and disposes both args and the packet stream, each only once, since
        /// each field is nulled; the queue is cleared. The result is always true.
        /// </summary>
        public bool Close()
        {
            bool result = true;
            if (m_Socket != null)
            {
                m_Socket.Close();
                m_Socket = null;
            }
            if (m_SendArgs != null)
            {
                m_SendArgs.Dispose();
                m_SendArgs = null;
            }
            if (m_RecvArgs != null)
            {
                m_RecvArgs.Dispose();
                m_RecvArgs = null;
            }
            if (m_WaitPackets.Count > 0)
            {
                m_WaitPackets.Clear();
            }
            if (m_Packet != null)
            {
                m_Packet.Close();
                m_Packet.Dispose();
                m_Packet = null;
            }
            return result;
        }

        /// <summary>
        /// Starts Process on the worker if it is idle; always returns true.
        /// </summary>
        public bool Open()
        {
            bool result = true;
            if (m_ThreadProcess.IsBusy == false)
            {
                m_ThreadProcess.RunWorkerAsync();
            }
            return result;
        }

        public bool IsEnd()
        {
            return m_IsEnd;
        }

        /// <summary>
        /// Returns null once Close has released the socket, or if the endpoint is not an
        /// IPEndPoint.
        /// </summary>
        public IPEndPoint RemoteEnd()
        {
            IPEndPoint ip = null;
            if (m_Socket != null)
            {
                ip = m_Socket.RemoteEndPoint as IPEndPoint;
            }
            return ip;
        }
    }
}
