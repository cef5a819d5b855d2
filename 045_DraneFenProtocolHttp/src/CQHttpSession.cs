/*
 * Serves one client connection with plain request/response HTTP on a background worker. Open runs
 * Process on the request handed to the constructor. Process checks the URL and credentials through
 * HttpAuthorization, lets HttpProcess fill Response, and SendResponse writes header and content
 * with blocking sends. On a keep-alive answer SendResponse arms an asynchronous receive; its
 * completion parses the next request into the same Request object and restarts the worker once it
 * is idle. A receive error, an empty read or a non-keep-alive answer sets the flag that IsEnd
 * reports.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using DraneFen.Protocol.Http.Define;
using System.ComponentModel;
using System.Threading;

namespace DraneFen.Protocol.Http
{
    public class CQHttpSession : IQHttpSession
    {
        #region Begin Of Member
        /// <summary>
        /// Runs Process off the socket callback thread; its IsBusy flag also keeps the next request
        /// from being handled while the current one is still being answered.
        /// </summary>
        private BackgroundWorker m_ThreadProcess;
        public CQHttpRequest Request { get; set; }
        public CQHttpResponse Response { get; set; }
        /// <summary>
        /// Staging buffer for an answer's first send: the header plus as much content as fits in
        /// the 8192-byte send buffer.
        /// </summary>
        public MemoryStream Packet { get; set; }
        private Socket m_Socket;
        /// <summary>
        /// Each completed receive of up to 4096 bytes is decoded on its own and handed to
        /// Request.Parse as one request text.
        /// </summary>
        private byte[] m_RecvBuf;
        /// <summary>
        /// 8192 bytes: the most any single Socket.Send call here passes, and the cap for header
        /// plus leading content in Packet.
        /// </summary>
        private byte[] m_SendBuf;
        protected SocketAsyncEventArgs m_RecvArgs;
        /// <summary>
        /// Set on a receive failure, an empty read or a non-keep-alive answer; read only through
        /// IsEnd.
        /// </summary>
        private bool m_IsEnd = false;
        public IQHttpAuthorization HttpAuthorization { get; set; }
        public IQHttpProcess HttpProcess { get; set; }
        private DateTime m_LastProcessTime;
        public TimeSpan RecvTimeOut { get; set; }        
        #endregion

        #region Constractor And Destractor
        public CQHttpSession(Socket socket, CQHttpRequest request)
        {
            RecvTimeOut = TimeSpan.FromSeconds(30);
            m_LastProcessTime = DateTime.MinValue;
            m_ThreadProcess = new BackgroundWorker();
            m_ThreadProcess.DoWork += new DoWorkEventHandler(m_ThreadProcess_DoWork);
            Packet = new MemoryStream();
            m_Socket = socket;
            Request = request;
            Response = new CQHttpResponse();
            m_RecvBuf = new Byte[4096];
            m_SendBuf = new Byte[8192];

            m_RecvArgs = new SocketAsyncEventArgs();
            // Every receive fills the same buffer from offset 0, so a request's text is parsed
            // before the next receive can overwrite it.
            m_RecvArgs.SetBuffer(m_RecvBuf, 0, m_RecvBuf.Length);
            m_RecvArgs.Completed += new EventHandler<SocketAsyncEventArgs>(m_RecvArgs_Completed);
        }
        void m_ThreadProcess_DoWork(object sender, DoWorkEventArgs e)
        {
            Process();
        }
        #endregion

        #region Protected Function

        protected virtual void Process()
        {
            m_LastProcessTime = DateTime.Now;
            bool valid = false;
            bool st = false;
            // Clearing the headers drops any Content-Range or challenge header left by the
            // previous answer on the same Response object.
            Response.Headers.Clear();
            Response.ClearContent();
            // A request on a kept-alive connection starts from the plain 200 text/html answer, as the first one did.
            Response.Set_200();
            Response.ContentType = new CQContentType();
            try
            {
                // Without HttpProcess nothing can produce content, so the request gets a 501 and
                // st stays false.
                if (HttpProcess == null)
                {
                    //Protocol Not Supported
                    Set_501();
                }

                //1.Authorization Step
                else if (HttpAuthorization == null)
                {
                    // With no authorization object every URL is accepted and processed without
                    // credentials.
                    valid = true;
                    st = true;
                }
                else
                {
                    CQHttpMethodData hmd;
                    // A null hmd marks the URL as unsupported; st carries that down to the final
                    // step, so such a request gets only the 400.
                    HttpAuthorization.IsSupportMethod(Request.RawUrl, out hmd, null);
                    st = (hmd != null);
                    if(!st){
                        Set_400();
                    }
                    #region Get Check Value
                    else if (hmd.Auth == AuthTypes.Basic)
                    {
                        if (Request.Headers.ContainsKey("Authorization"))
                        {
                            CQAuthChecker checker = new CQAuthChecker();
                            checker.Parse(Request.Headers["Authorization"]);
                            // Basic: the decoded user name and password must both equal the
                            // configured ones; a missing header leaves valid false and draws a
                            // 401.
                            valid = (hmd.Password == checker.Password) && (hmd.Account == checker.UserName);
                        }
                        if(!valid)
                        {
                            Set_401("Server", "", hmd.Auth);
                        }
                    }
                    else if (hmd.Auth == AuthTypes.Digest)
                    {
                        string nonce = "";
                        // Digest: the client must echo the server's current nonce, then the hash
                        // is rebuilt from the client's user name, realm and uri with the request
                        // method and configured password and must equal the client's response.
                        HttpAuthorization.GetNonce(out nonce);
                        if (Request.Headers.ContainsKey("Authorization"))
                        {
                            CQAuthChecker checker = new CQAuthChecker();
                            checker.Parse(Request.Headers["Authorization"]);
                            valid = (nonce == checker.Nonce);
                            if (valid)
                            {
                                checker.Method = Request.Method;
                                checker.Password = hmd.Password;

                                valid = (checker.BuildResponse() == checker.Response);
                            }
                        }
                        if(!valid)
                        {
                            // The 401 carries the nonce so the client can retry with it.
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
                // Failed checks have already sent their error answer, so only a request that
                // passed both st and valid reaches HttpProcess.
                if (st)
                {
                    if (valid)
                    {
                        HttpProcess.Process(Request, Response, null);
                        //Process Content
                        SendResponse();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception escaping the checks or HttpProcess, such as a Base64 format error
                // in the credentials, becomes a 400 with cleared headers.
                Trace.WriteLine(e.Message);
                Response.Headers.Clear();
                Set_400();
            }
        }

        /// <summary>
        /// Sends a 400 at once through SendResponse, after emptying the staging packet and the
        /// content.
        /// </summary>
        public void Set_400()
        {
            Packet.SetLength(0);
            Response.Code = 400;
            Response.Message = "Bad Request";
            Response.ClearContent();
            SendResponse();
        }
        /// <summary>
        /// Response builds the challenge from realm, nonce and scheme; Process always passes the
        /// realm Server.
        /// </summary>
        public void Set_401(string realm, string nonce, AuthTypes auth)
        {
            Response.Set_401(realm, nonce, auth);
            Response.ClearContent();
            SendResponse();
        }
        public void Set_501()
        {
            Response.Set_501();
            Response.ClearContent();
            SendResponse();
        }
        private void m_RecvArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            // A socket error or a zero-byte read means the peer is gone; only the flag is set and
            // no further receive is armed.
            if (e.SocketError != SocketError.Success || e.BytesTransferred <= 0)
            {
                m_IsEnd = true;
            }
            else
            {
                string dt = Encoding.UTF8.GetString(m_RecvBuf, 0, e.BytesTransferred);
                // The worker that sent the last answer may not have finished yet.
                SpinWait.SpinUntil(() => !m_ThreadProcess.IsBusy);
                Request.Parse(dt);
                // RunWorkerAsync throws while the worker is busy, which the wait above avoids.
                m_ThreadProcess.RunWorkerAsync();
            }
        }
        private void SendResponse()
        {
            try
            {
                // A Range asks for the bytes Begin..End (End included, or to the end when it is
                // not given) of a 200 answer's content: they go out as 206 with Content-Range.
                long tlength = Response.Content.Length;
                // For 1000 content bytes and Range bytes=100-, End is 0, so range.End becomes 999,
                // tlength 1000, Content-Length 900 and the header reads bytes 100-999/1000; a
                // requested End of 5000 is capped to 999 the same way.
                if (Response.Code == 200 && Request.Range.Begin >= 0 && Request.Range.Begin < tlength)
                {
                    CQContentRange range = new CQContentRange() { Begin = Request.Range.Begin, TotalSize = tlength };
                    range.End = (Request.Range.End == 0) ? tlength - 1 : Math.Min(Request.Range.End, tlength - 1);
                    Response.Content.Position = range.Begin;
                    // From here tlength is the end position (exclusive) in Content rather than a
                    // length; both send loops stop at it.
                    tlength = range.End + 1;
                    Response.Code = 206;
                    Response.Message = "Partial Content";
                    Response.ConentLength = tlength - range.Begin;
                    Response.Headers[CQContentRange.Name_Response] = range.ToString();
                }
                #region Send Header
                string hr = "";
                Packet.SetLength(0);
                Response.BuildHeader(out hr, false);
                byte[] buf = Encoding.UTF8.GetBytes(hr);
                Packet.Write(buf, 0, buf.Length);

                long tl = 0;
                if (Response.Content != null)
                {
                    // Header and content share one first send of at most 8192 bytes: a 300-byte
                    // header with 1000 content bytes gives tl = min(7892, 1000) = 1000, so the
                    // whole answer goes out at once.
                    tl = Math.Min(m_SendBuf.Length - Packet.Length, tlength - Response.Content.Position);
                    if (tl > 0)
                    {
                        int rd = Response.Content.Read(m_SendBuf, 0, (int)tl);
                        Packet.Write(m_SendBuf, 0, rd);
                    }
                }

                Packet.Position = 0;
                int sz = 0;
                do
                {
                    Array.Clear(m_SendBuf, 0, m_SendBuf.Length);
                    sz = Packet.Read(m_SendBuf, 0, m_SendBuf.Length);
                    // Only sz bytes are sent, so the cleared tail of the buffer never goes out.
                    m_Socket.Send(m_SendBuf, sz, SocketFlags.None);
                }
                while (Packet.Position < Packet.Length);

                // The next receive is armed before the rest of the content is sent; its completion
                // waits for this worker to finish. A synchronous completion is queued to the
                // thread pool instead of being called here, because the handler running on this
                // worker thread would spin forever waiting for this same worker to stop being
                // busy.
                if (Response.KeepLive && !m_Socket.ReceiveAsync(m_RecvArgs))
                {
                    ThreadPool.QueueUserWorkItem(s => m_RecvArgs_Completed(this, (SocketAsyncEventArgs)s), m_RecvArgs);
                }
                #endregion

                if (Response.Content != null)
                {
                    {
                        // Streams the remaining content until the end position: 20000 bytes left
                        // go out as 8192, 8192 and 3616, and the short read ends the loop.
                        do
                        {
                            if (Response.Content.Position >= tlength) break;
                            Array.Clear(m_SendBuf, 0, m_SendBuf.Length);
                            sz = Response.Content.Read(m_SendBuf, 0, (int)Math.Min(m_SendBuf.Length, tlength - Response.Content.Position));
                            m_Socket.Send(m_SendBuf, sz, SocketFlags.None);
                        }
                        while (sz == m_SendBuf.Length);
                    }
                }

                // Without keep-alive no receive was armed above, so the session ends after this
                // answer.
                if (!Response.KeepLive)
                {
                    m_IsEnd = true;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
        }

        #endregion

        #region IQHttpSession 成员

        /// <summary>
        /// Runs Process on the worker for the constructor's request; it returns true even when the
        /// worker was already busy and nothing started.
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
        /// <summary>
        /// Returns null once Close has dropped the socket.
        /// </summary>
        public IPEndPoint RemoteEnd()
        {
            IPEndPoint ret = null;
            if (m_Socket != null)
            {
                ret = (m_Socket.RemoteEndPoint as IPEndPoint);
            }
            return ret;
        }
        /// <summary>
        /// Call it at most once: it leaves Request and Response null, and a second call would reach
        /// Request.Headers on null.
        /// </summary>
        public bool Close()
        {
            bool ret = true;
            if (m_ThreadProcess != null)
            {
                m_ThreadProcess.Dispose();
                m_ThreadProcess = null;
            }
            if (m_Socket != null)
            {
                m_Socket.Close();
                m_Socket = null;
            }
            if (m_RecvArgs != null)
            {
                m_RecvArgs.Dispose();
                m_RecvArgs = null;
            }
            m_RecvBuf = null;
            m_SendBuf = null;
            Request.Headers.Clear();
            Request = null;
            Response.Headers.Clear();
            Response = null;
            if (Packet != null)
            {
                Packet.Close();
                Packet.Dispose();
                Packet = null;
            }
            return ret;
        }
        #endregion
    }
}
