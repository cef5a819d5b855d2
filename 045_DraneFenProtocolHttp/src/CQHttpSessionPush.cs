/*
 * Serves one client connection as a push stream. After the request is checked, a single multipart
 * header goes out, followed by each part handed to AddPacket with its own part header. Process
 * runs the same URL and credential checks as the plain session through HttpAuthorization and
 * answers 200, 400 or 401. m_SendArgs_Completed drives all further sending: it finishes the
 * current part, then takes the next queued part under m_Lock, or clears m_IsSendPacket so that
 * AddPacket sends directly. A failed send or receive sets the flag that IsEnd reports.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;
using DraneFen.Protocol.Http.Define;
using System.ComponentModel;
using System.Collections.Generic;

namespace DraneFen.Protocol.Http
{
    public class CQHttpSessionPush : IQHttpSession
    {
        #region Begin Of Member
        public CQHttpRequest Request { get; set; }
        public CQHttpResponse Response { get; set; }
        private Socket m_Socket;
        private byte[] m_RecvBuf;
        private byte[] m_SendBuf;
        /// <summary>
        /// Holds the body of the part being pushed; its position marks how much has been sent, and
        /// each send completion continues from there.
        /// </summary>
        private MemoryStream m_Packet;
        private bool m_IsEnd = false;
        private BackgroundWorker m_ThreadProcess;
        protected SocketAsyncEventArgs m_RecvArgs;
        protected SocketAsyncEventArgs m_SendArgs;
        /// <summary>
        /// Parts that arrived while a send was running, sent first in, first out.
        /// </summary>
        private List<CQHttpPushPacket> m_WaitPackets;
        /// <summary>
        /// Guards m_WaitPackets and m_IsSendPacket between AddPacket callers and send completions.
        /// </summary>
        private object m_Lock;
        /// <summary>
        /// True from construction, from Set_200 and from each SendPacket until a send completes
        /// with nothing left to send; while it is true, AddPacket queues instead of sending.
        /// </summary>
        private bool m_IsSendPacket;
        public IQHttpAuthorization HttpAuthorization { get; set; }        
        #endregion
        #region Constractor And Destractor
        public CQHttpSessionPush(Socket socket, CQHttpRequest request)
        {
            m_ThreadProcess = new BackgroundWorker();
            m_ThreadProcess.DoWork += new DoWorkEventHandler(m_ThreadProcess_DoWork);
            m_Packet = new MemoryStream();
            m_Socket = socket;
            Request = request;
            m_Lock = new object();
            m_WaitPackets = new List<CQHttpPushPacket>();
            // Packets wait until the answer to the request has been sent; its send completion
            // starts them.
            m_IsSendPacket = true;
            Response = new CQHttpResponse();
            m_RecvBuf = new Byte[4096];
            m_SendBuf = new Byte[8192];

            // One SocketAsyncEventArgs serves every send, and it cannot carry two operations at
            // once, so each new send starts from a completion or while no send is running.
            m_SendArgs = new SocketAsyncEventArgs();
            m_RecvArgs = new SocketAsyncEventArgs();

            m_SendArgs.SetBuffer(m_SendBuf, 0, m_SendBuf.Length);
            m_RecvArgs.SetBuffer(m_RecvBuf, 0, m_RecvBuf.Length);

            m_SendArgs.Completed += new EventHandler<SocketAsyncEventArgs>(m_SendArgs_Completed);
            m_RecvArgs.Completed += new EventHandler<SocketAsyncEventArgs>(m_RecvArgs_Completed);
        }

        void m_ThreadProcess_DoWork(object sender, DoWorkEventArgs e)
        {
            Process();
        }
        #endregion

        #region Protected Function
        /// <summary>
        /// There is no content handler here: a request that passes the checks gets only the
        /// multipart header from Set_200.
        /// </summary>
        protected virtual void Process()
        {
            bool valid = false;
            bool st = false;
            try
            {
                //1.Authorization Step
                if (HttpAuthorization == null)
                {
                    valid = true;
                    st = true;
                }
                else
                {
                    CQHttpMethodData hmd;
                    // A null hmd marks the URL as unsupported and is answered with 400.
                    HttpAuthorization.IsSupportMethod(Request.RawUrl, out hmd, null);
                    st = (hmd != null);
                    if (!st)
                    {
                        Set_400();
                    }
                        #region Get Check Value
                    else if (hmd.Auth == AuthTypes.Basic)
                    {
                        if (Request.Headers.ContainsKey("Authorization"))
                        {
                            CQAuthChecker checker = new CQAuthChecker();
                            checker.Parse(Request.Headers["Authorization"]);
                            valid = (hmd.Password == checker.Password) && (hmd.Account == checker.UserName);
                        }
                        if (!valid)
                        {
                            Set_401("Server", "", hmd.Auth);
                        }
                    }
                    else if (hmd.Auth == AuthTypes.Digest)
                    {
                        string nonce = "";
                        HttpAuthorization.GetNonce(out nonce);
                        if (Request.Headers.ContainsKey("Authorization"))
                        {
                            CQAuthChecker checker = new CQAuthChecker();
                            checker.Parse(Request.Headers["Authorization"]);
                            // Digest: the echoed nonce must be the server's, and the hash rebuilt
                            // with the request method and configured password must equal the
                            // client's response.
                            valid = (nonce == checker.Nonce);
                            if (valid)
                            {
                                checker.Method = Request.Method;
                                checker.Password = hmd.Password;

                                valid = (checker.BuildResponse() == checker.Response);
                            }
                        }
                        if (!valid)
                        {
                            Set_401("Server", nonce, hmd.Auth);
                        }
                    }
                    else
                    {
                        //Anonymous
                        valid = true;
                    }
                        #endregion
                }
                if (st)
                {
                    if (valid)
                    {
                        Set_200();
                    }
                }
                // After answering, one receive is armed. A synchronous result is parsed here and
                // handled by calling Process again on this worker thread. An asynchronous result
                // goes through m_RecvArgs_Completed.
                if (!m_Socket.ReceiveAsync(m_RecvArgs))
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
                // Exceptions are only traced; unlike the plain session, no 400 is sent.
                Trace.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Raising m_IsSendPacket first makes parts added meanwhile wait in the queue; this
        /// header's send completion then sends the first queued part or clears the flag.
        /// </summary>
        public void Set_200()
        {
            lock (m_Lock)
            {
                m_IsSendPacket = true;
            }
            Response.Set_200();

            string hr = "";
            Response.BuildMultiHeader_Main(out hr);
            Trace.WriteLine("QLPRRecv " + hr);
            Array.Clear(m_SendBuf, 0, m_SendBuf.Length);
            // GetBytes writes into the 8192-byte send buffer and throws if the header needs more
            // room; Process catches that.
            int i = Encoding.UTF8.GetBytes(hr, 0, hr.Length, m_SendBuf, 0);
            m_SendArgs.SetBuffer(0, i);
            // A false from SendAsync means the send finished synchronously and Completed will not
            // fire, so the handler is called directly.
            if (!m_Socket.SendAsync(m_SendArgs)) {
                m_SendArgs_Completed(m_Socket, m_SendArgs);
            }
        }
        /// <summary>
        /// Sends a header-only 400; emptying m_Packet first makes the completion find no body left
        /// and move on to the queue.
        /// </summary>
        public void Set_400()
        {
            m_Packet.SetLength(0);
            Response.Code = 400;
            Response.Message = "Bad Request";
            Response.ConentLength = 0;
            SendResponse();
        }
        /// <summary>
        /// Sets the challenge on Response itself; Nonce is kept only for Digest and blanked
        /// otherwise, which also clears a nonce left from an earlier challenge.
        /// </summary>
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

        /// <summary>
        /// Sends only the header; resetting m_Packet.Position makes the completion handler compare
        /// it against m_Packet's length, which Set_400 and Set_401 have emptied.
        /// </summary>
        private void SendResponse()
        {
            string hr = "";
            m_Packet.Position = 0;
            Response.BuildHeader(out hr, false);
            Array.Clear(m_SendBuf, 0, m_SendBuf.Length);
            int i = Encoding.UTF8.GetBytes(hr, 0, hr.Length, m_SendBuf, 0);
            m_SendArgs.SetBuffer(0, i);
            if (!m_Socket.SendAsync(m_SendArgs))
            {
                m_SendArgs_Completed(m_Socket, m_SendArgs);
            }
        }

        /// <summary>
        /// When the worker is still busy, the received bytes are left unparsed and no new receive
        /// is armed here.
        /// </summary>
        private void m_RecvArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            if (e.SocketError != SocketError.Success || e.BytesTransferred <= 0)
            {
                m_IsEnd = true;
            }
            else
            {
                if (!m_ThreadProcess.IsBusy)
                {
                    string dt = Encoding.UTF8.GetString(m_RecvBuf, 0, e.BytesTransferred);
                    Request.Parse(dt);
                    m_ThreadProcess.RunWorkerAsync();
                }
            }
        }

        private void m_SendArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            // Each completion sends the next slice of m_Packet, then the next queued part, and
            // clears m_IsSendPacket only when both are used up.
            if (e.SocketError == SocketError.Success)
            {
                if (m_Packet.Length > m_Packet.Position)
                {
                    Array.Clear(m_SendBuf, 0, m_SendBuf.Length);
                    int i = m_Packet.Read(m_SendBuf, 0, m_SendBuf.Length);
                    m_SendArgs.SetBuffer(0, i);
                    if (!m_Socket.SendAsync(m_SendArgs)) {
                        m_SendArgs_Completed(m_Socket, m_SendArgs);
                    }
                }
                else
                {
                    // The lock spans the dequeue and SendPacket, so an AddPacket on another thread
                    // cannot start a second send between them.
                    Monitor.Enter(m_Lock);
                    if (m_WaitPackets.Count > 0)
                    {
                        CQHttpPushPacket pack = m_WaitPackets[0];
                        m_WaitPackets.RemoveAt(0);
                        SendPacket(pack);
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
                // A failed send ends the session; queued parts stay in m_WaitPackets until Close
                // clears them.
                m_IsEnd = true;
            }
        }

        #endregion

        /// <summary>
        /// Sends the part at once when no send is running, or else queues it for the completion
        /// handler.
        /// </summary>
        public void AddPacket(CQHttpPushPacket data)
        {
            try
            {
                Monitor.Enter(m_Lock);
                if (!m_IsSendPacket)
                {
                    SendPacket(data);
                }
                else
                {
                    m_WaitPackets.Add(data);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
        }
        /// <summary>
        /// Runs with m_Lock held, as both callers do. A 120-byte part header with 20000 body bytes
        /// makes a first send of 120 + 8072 bytes; the completion handler then sends the remaining
        /// 11928 as 8192 and 3736.
        /// </summary>
        private void SendPacket(CQHttpPushPacket data)
        {
            m_IsSendPacket = true;
            m_Packet.SetLength(0);
            m_Packet.Write(data.Content, 0, data.Content.Length);
            m_Packet.Position = 0;
            // Length and type are set on Response before the part header is built from it.
            Response.ConentLength = m_Packet.Length;
            Response.ContentType.Copy(data.Type);
            string hr = "";
            Response.BuildMultiHeader_Part(out hr);
            Array.Clear(m_SendBuf, 0, m_SendBuf.Length);
            int i = Encoding.UTF8.GetBytes(hr, 0, hr.Length, m_SendBuf, 0);

            long temp = m_SendBuf.Length - i;
            if (temp > 0)
            {
                int rd = m_Packet.Read(m_SendBuf, i, (int)temp);
                i += rd;
            }
            m_SendArgs.SetBuffer(0, i);
            bool ce = m_Socket.SendAsync(m_SendArgs);
            if (!ce)
            {
                m_SendArgs_Completed(m_Socket, m_SendArgs);
            }
        }


        #region IQHttpSession 成员

        /// <summary>
        /// Releases the socket, event args and stream and drops queued parts; the null checks let a
        /// second call pass.
        /// </summary>
        public bool Close()
        {
            bool ret = true;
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
            return ret;
        }

        /// <summary>
        /// Runs Process on the worker for the constructor's request; always returns true.
        /// </summary>
        public bool Open()
        {
            bool ret = true;
            if (!m_ThreadProcess.IsBusy)
            {
                m_ThreadProcess.RunWorkerAsync();
            }
            return ret;
        }

        public bool IsEnd()
        {
            return m_IsEnd;
        }

        public IPEndPoint RemoteEnd()
        {
            IPEndPoint ret = null;
            if (m_Socket != null)
            {
                ret = (m_Socket.RemoteEndPoint as IPEndPoint);
            }
            return ret;
        }

        #endregion
    }
}
