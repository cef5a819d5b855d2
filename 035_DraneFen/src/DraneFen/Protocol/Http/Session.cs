/*
 * Handles request/response HTTP on one socket in a keep-alive loop. Process runs on a
 * BackgroundWorker, or on the thread pool if the worker is busy. It answers 501 when no handler is
 * set, authorizes with the same Basic/Digest rules as the push session, then lets HttpProcess fill
 * the Response. SendResponse writes the header and body with blocking sends and posts the next
 * receive. The receive completion parses the new request and runs Process again, until a failed or
 * empty receive sets m_IsEnd.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.ComponentModel;
using DraneFen.Protocol.Http.Define;

namespace DraneFen.Protocol.Http
{
    public class CQHttpSession : IQHttpSession
    {
        public CQHttpRequest Request { get; set; }
        public CQHttpResponse Response { get; set; }
        public MemoryStream Packet { get; set; }
        public IQHttpAuthorization HttpAuthorization { get; set; }
        public IQHttpProcess HttpProcess { get; set; }
        public TimeSpan RecvTimeOut { get; set; }
        const int RecvBufMax = 4096;
        const int SendBufMax = 8192;
        private BackgroundWorker m_ThreadProcess;
        private Socket m_Socket;
        private byte[] m_RecvBuf;
        private byte[] m_SendBuf;
        protected SocketAsyncEventArgs m_RecvArgs;
        private bool m_IsEnd;
        /// <summary>
        /// Set to the current time at the start of each Process pass.
        /// </summary>
        private DateTime m_LastProcessTime;

        public CQHttpSession(Socket socket, CQHttpRequest request)
        {
            // The receive timeout defaults to 30 seconds.
            RecvTimeOut = TimeSpan.FromSeconds(30);
            m_LastProcessTime = DateTime.MinValue;

            m_ThreadProcess = new BackgroundWorker();
            m_ThreadProcess.DoWork += new DoWorkEventHandler(m_ThreadProcess_DoWork);
            m_Socket = socket;
            Request = request;
            Response = new CQHttpResponse();
            Packet = new MemoryStream();

            m_RecvBuf = new byte[RecvBufMax];
            m_SendBuf = new byte[SendBufMax];
            m_RecvArgs = new SocketAsyncEventArgs();
            m_RecvArgs.SetBuffer(m_RecvBuf, 0, m_RecvBuf.Length);
            m_RecvArgs.Completed += new EventHandler<SocketAsyncEventArgs>(m_RecvArgs_Completed);
        }


        void m_ThreadProcess_DoWork(object sender, DoWorkEventArgs e)
        {
            Process();
        }

        /// <summary>
        /// Clears the response headers on each pass, so headers from the previous request on this
        /// connection do not carry over.
        /// </summary>
        protected virtual void Process()
        {
            m_LastProcessTime = DateTime.Now;
            bool isAuth = false;
            bool isMethod = false;
            Response.Headers.Clear();
            try
            {
                if (HttpProcess == null)
                {
                    // Without a handler the session still answers 501, and SendResponse posts the
                    // next receive.
                    Set_501();
                    return;
                }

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
                        // Unlike the accept path, the 400 and 401 paths send only a response built
                        // with cleared content; HttpProcess is not called.
                        Set_400();
                    }
                    else if (method.Auth == AuthTypes.Basic)
                    {
                        if (Request.Headers.ContainsKey("Authorization") == true)
                        {
                            CQAuthChecker auth = new CQAuthChecker();
                            auth.Parse(Request.Headers["Authorization"]);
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
                        HttpAuthorization.GetNonce(out authenParam);
                        if (Request.Headers.ContainsKey("Authorization") == true)
                        {
                            CQAuthChecker auth = new CQAuthChecker();
                            auth.Parse(Request.Headers["Authorization"]);

                            isAuth = authenParam == auth.Nonce;
                            if (isAuth == true)
                            {
                                auth.Method = Request.Method;
                                auth.Password = method.Password;
                                // The expected digest is rebuilt from the stored password, the
                                // request method and the fields the client sent.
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
                if (isMethod == true && isAuth == true)
                {
                    HttpProcess.Process(Request, Response, null);
                    SendResponse();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
                Response.Headers.Clear();
                Set_400();
            }
            finally
            {
            }
        }

        public void Set_400()
        {
            Packet.SetLength(0);
            Response.Code = 400;
            Response.Message = "Bad Request";
            Response.ClearContent();

            SendResponse();
        }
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

        /// <summary>
        /// Parses before checking the worker, so each received buffer is processed: on the worker
        /// if it is idle, or else on a thread-pool thread.
        /// </summary>
        void m_RecvArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            if (e.SocketError != SocketError.Success || e.BytesTransferred <= 0)
            {
                m_IsEnd = true;
                return;
            }
            string text = Encoding.UTF8.GetString(m_RecvBuf, 0, e.BytesTransferred);
            Request.Parse(text);
            if (m_ThreadProcess.IsBusy == false)
            {
                m_ThreadProcess.RunWorkerAsync();
            }
            else
            {
                System.Threading.ThreadPool.QueueUserWorkItem(delegate { Process(); });
            }
        }

        /// <summary>
        /// Packs the header and as much content as fits into Packet (8192 bytes in all) and sends
        /// it in blocking chunks, then streams the rest of Content. Example: a 300-byte header
        /// takes 7892 content bytes; a 20000-byte content then sends 8192 more and then 3916, and
        /// that short read stops the loop.
        /// </summary>
        private void SendResponse()
        {
            try
            {
                string headContent;
                Packet.SetLength(0);
                Response.BuildHeader(out headContent, false);
                byte[] headData = Encoding.UTF8.GetBytes(headContent);
                Packet.Write(headData, 0, headData.Length);

                if (Response.Content != null)
                {
                    long lastLength = m_SendBuf.Length - Packet.Length;
                    if (lastLength > 0)
                    {
                        int read = Response.Content.Read(m_SendBuf, 0, (int)lastLength);
                        Packet.Write(m_SendBuf, 0, read);
                    }
                }

                Packet.Position = 0;
                while (true)
                {
                    Array.Clear(m_SendBuf, 0, m_SendBuf.Length);
                    int length = Packet.Read(m_SendBuf, 0, m_SendBuf.Length);
                    m_Socket.Send(m_SendBuf, length, SocketFlags.None);
                    if (Packet.Position >= Packet.Length)
                    {
                        break;
                    }
                }
                // With Range.End of 0 the whole content is sent; otherwise sending stops once the
                // content position reaches End.
                long contentendLen = Response.Content == null ? 0 : (Request.Range.End==0? Response.Content.Length:Request.Range.End);
                while (true)
                {
                    if (Response.Content == null || Response.Content.Position >= contentendLen)
                    {
                        break;
                    }
                    Array.Clear(m_SendBuf, 0, m_SendBuf.Length);
                    int length = Response.Content.Read(m_SendBuf, 0, (int)Math.Min(m_SendBuf.Length, contentendLen - Response.Content.Position));
                    m_Socket.Send(m_SendBuf, length, SocketFlags.None);
                    // A read shorter than the buffer means the end stream or end offset was
                    // reached.
                    if (length != m_SendBuf.Length)
                    {
                        break;
                    }
                }
                // Posts the next receive; a synchronous completion is handled inline, because
                // Completed is not raised in that case.
                if (m_Socket.ReceiveAsync(m_RecvArgs) == false)
                {
                    m_RecvArgs_Completed(m_Socket, m_RecvArgs);
                }
            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
        }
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

        public IPEndPoint RemoteEnd()
        {
            IPEndPoint ip = null;
            if (m_Socket != null)
            {
                ip = m_Socket.RemoteEndPoint as IPEndPoint;
            }
            return ip;
        }

        /// <summary>
        /// Disposes the worker, socket and receive args, clears and nulls Request and Response, and
        /// closes Packet; always returns true. Nothing on this session should be used afterwards.
        /// </summary>
        public bool Close()
        {
            bool result = true;
            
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
            return result;
        }
    }


    /// <summary>
    /// Per-URL entry returned by IsSupportMethod: the required auth scheme and the credentials it
    /// is checked against.
    /// </summary>
    public class CQHttpMethodData
    {
        public string Method { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public AuthTypes Auth { get; set; }
    }
}
