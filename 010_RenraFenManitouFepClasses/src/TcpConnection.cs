/*
 * Wraps one TcpClient with its NetworkStream, plus an optional TcpListener, so a caller can
 * connect out or listen and accept, then read and write. Connect starts BeginConnect and polls a
 * state field that ConnectCallback sets when the attempt completes. Most methods do not throw:
 * they clear LastError on entry, store an exception message there and return false, 0 or nothing,
 * so callers check LastError after a call. AcceptTcpClient and AcceptClientConnection replace the
 * held client and stream.
 */
namespace RenraFen.Manitou.FepClasses
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    public class TcpConnection
	{
        #region " Enumerations "

        public enum TcpConnectionState
        {
            NotConnected = 0,
            Connecting,
            Connected,
            Error
        };

        #endregion " Enumerations "

        #region " Constants "

        /// <summary>
        /// Milliseconds, applied as both read and write timeout to clients accepted through
        /// AcceptTcpClient; 10000 is 10 seconds.
        /// </summary>
        public const int m_TcpTimeout = 10000;

        #endregion " Constants "

        #region " Variables "

        /// <summary>
        /// Written by Connect and by ConnectCallback, which runs when BeginConnect completes, and
        /// polled by Connect's wait loop.
        /// </summary>
        private TcpConnectionState m_TcpConnectionState;
        private string m_RemoteEndPoint;
        private TcpClient m_TcpClient = null;
        private NetworkStream m_NetworkStream = null;
        private TcpListener m_TcpListener = null;
        /// <summary>
        /// Cleared at the start of most calls, so it describes only the latest call.
        /// </summary>
        private string m_LastError;

        #endregion " Variables "

        #region " Properties "

        public string LastError
        {
            get { return m_LastError; }
        }

        #endregion " Properties "

        #region " Methods "

        public TcpConnection()
        {
            this.m_TcpConnectionState = TcpConnectionState.NotConnected;
        }

        /// <summary>
        /// Disconnect also stops the listener, but it runs here only while a client is connected,
        /// so an instance with no connected client keeps its listener through finalization.
        /// </summary>
        ~TcpConnection()
        {
            try
            {
                if (this.Connected == true)
                {
                    this.Disconnect();
                }
            }
            catch (System.Exception)
            {
                // Ignore exceptions
            }
        }

        /// <summary>
        /// Reads -1 when there is no stream yet. Setting writes to both the stream and the client;
        /// before either exists the value is dropped, so it has effect only once a client or stream
        /// is held.
        /// </summary>
        public int ReadTimeout
        {
            get
            {
                if (m_NetworkStream != null)
                {
                    return m_NetworkStream.ReadTimeout;
                }
                return -1;
            }
            set
            {
                if (m_NetworkStream != null)
                {
                    m_NetworkStream.ReadTimeout = value;
                }
                if (m_TcpClient != null)
                {
                    m_TcpClient.ReceiveTimeout = value;
                }
            }
        }

        public int WriteTimeout
        {
            get
            {
                if (m_NetworkStream != null)
                {
                    return m_NetworkStream.WriteTimeout;
                }
                return -1;
            }
            set
            {
                if (m_NetworkStream != null)
                {
                    m_NetworkStream.WriteTimeout = value;
                }
                if (m_TcpClient != null)
                {
                    m_TcpClient.SendTimeout = value;
                }
            }
        }

        /// <summary>
        /// Reflects TcpClient.Connected, which tracks the last socket operation rather than probing
        /// the peer; it is false with no client or on any exception.
        /// </summary>
        public bool Connected
        {
            get
            {
                try
                {
                    if (this.m_TcpClient != null)
                    {
                        return m_TcpClient.Connected;
                    }
                    return false;
                }
                catch (System.Exception)
                {
                    // Ignore exceptions
                    return false;
                }
            }
        }

        /// <summary>
        /// Starts a listener on every local address for the port. An existing listener is kept, and
        /// the port argument is then ignored. The held client reference is dropped first without
        /// being closed. A port that does not parse as an integer throws and is reported through
        /// LastError with false.
        /// </summary>
        public bool Listen(string portNumber)
        {
            bool returnValue = false;
            IPAddress ipAddress = IPAddress.Any;

            this.m_LastError = string.Empty;

            try
            {
                m_TcpClient = null;	// Reset any active connections

                if (this.m_TcpListener == null)
                {
                    this.m_TcpListener = new TcpListener(ipAddress, Int32.Parse(portNumber));
                    this.m_TcpListener.Start();
                }
                returnValue = true;
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
                if (this.m_TcpListener != null)
                {
                    this.m_TcpListener.Stop();
                    this.m_TcpListener = null;
                }
            }
            return returnValue;
        }

        public void CloseListener()
        {
            try
            {
                this.m_LastError = string.Empty;
                if (this.m_TcpListener != null)
                {
                    this.m_TcpListener.Stop();
                    this.m_TcpListener = null;
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
        }

        /// <summary>
        /// Does not block: with no waiting request, Pending is false and the method returns false
        /// with LastError empty.
        /// </summary>
        public bool AcceptTcpClient()
        {
            bool returnValue = false;

            this.m_LastError = string.Empty;

            try
            {
                if (m_TcpListener != null)
                {
                    if (this.m_TcpListener.Pending() == true)
                    {	// TCP connection request waiting
                        m_TcpClient = this.m_TcpListener.AcceptTcpClient();
                        m_NetworkStream = m_TcpClient.GetStream();
                        // The stream is assigned just above so that these setters reach it as well
                        // as the client; set earlier, only the client timeouts would change.
                        this.ReadTimeout = m_TcpTimeout;
                        this.WriteTimeout = m_TcpTimeout;
                        // Get remote IP address
                        m_RemoteEndPoint = ((IPEndPoint)m_TcpClient.Client.RemoteEndPoint).Address.ToString();
                        returnValue = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }

            return returnValue;
        }

        /// <summary>
        /// EndConnect throws when the connect failed, which moves the state to Error with the
        /// reason in LastError.
        /// </summary>
        public void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                this.m_LastError = string.Empty;
                if (ar.IsCompleted == true)
                {
                    m_TcpClient.EndConnect(ar);
                    this.m_TcpConnectionState = TcpConnectionState.Connected;
                }
            }
            catch (System.Exception ex)
            {

                m_TcpConnectionState = TcpConnectionState.Error;
                this.m_LastError = ex.Message;
            }
        }

        /// <summary>
        /// connectionTimeout is in seconds: the loop sleeps 100 ms and gives up after
        /// connectionTimeout * 10 passes, so 5 waits about 5 s, and 0 or less gives one 100 ms
        /// pass. An Error state from the callback does not end the wait early; only Connected or
        /// the count does. A null host or port throws inside the try and returns false.
        /// </summary>
        public bool Connect(string hostName, string portNumber, int connectionTimeout)
        {
            bool returnValue = false;
            int loopCount = 0;

            this.m_LastError = string.Empty;

            try
            {
                // Both the host and the port must be given.
                if (hostName.Length > 0 && portNumber.Length > 0)
                {
                    // The client is created once and reused; after Disconnect it is null and a new
                    // one is made here.
                    if (this.m_TcpClient == null)
                    {
                        this.m_TcpClient = new TcpClient();
                    }

                    // TCP Async Connect doesn't time out
                    // In case the TCP Async Connect is not trying to establish TCP connection forever, 
                    // we will do the time out ourselves.  
                    if (!m_TcpClient.Connected)
                    {
                        this.m_TcpConnectionState = TcpConnectionState.Connecting;
                        // The state value is passed as the async state object, but ConnectCallback
                        // reads the field rather than that object.
                        this.m_TcpClient.BeginConnect(hostName, Int32.Parse(portNumber), new AsyncCallback(this.ConnectCallback), m_TcpConnectionState);
                        // Wait until connection is established
                        while (this.m_TcpConnectionState != TcpConnectionState.Connected)
                        {
                            Thread.Sleep(100);
                            if (++loopCount >= (connectionTimeout * 10))
                                break;
                        }
                    }

                    // After a timeout the state is still Connecting and false is returned; the
                    // pending BeginConnect can still finish later and set Connected through the
                    // callback.
                    if (this.m_TcpConnectionState == TcpConnectionState.Connected)
                    {
                        m_NetworkStream = this.m_TcpClient.GetStream();
                        returnValue = true;
                    }
                }
                else
                {
                    m_TcpConnectionState = TcpConnectionState.Error;
                    m_LastError = "Invalid host name or port number";
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }

            return returnValue;
        }

        public TcpClient GetClientConnection()
        {
            return m_TcpClient;
        }

        /// <summary>
        /// Adopts a client accepted elsewhere and opens its stream. No timeouts are applied and
        /// nothing is caught, so a null client or a closed socket throws to the caller.
        /// </summary>
        public void AcceptClientConnection(TcpClient tcpClient)
        {
            m_TcpClient = tcpClient;
            m_NetworkStream = this.m_TcpClient.GetStream();
            m_RemoteEndPoint = ((IPEndPoint)m_TcpClient.Client.RemoteEndPoint).Address.ToString();
        }

        /// <summary>
        /// Writes nothing when not connected and reports failures only through LastError, so the
        /// caller gets no result.
        /// </summary>
        public void Write(ref byte[] buffer, int offset, int size)
        {
            try
            {
                m_LastError = string.Empty;
                if (this.Connected == true)
                {
                    m_NetworkStream.Write(buffer, offset, size);
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
        }

        public bool DataAvailable()
        {
            bool returnValue = false;

            this.m_LastError = string.Empty;

            try
            {
                if (this.Connected == true)
                {
                    returnValue = m_NetworkStream.DataAvailable;
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the number of bytes read, or 0 when not connected, on any error such as a read
        /// timeout, or when the peer has closed; LastError tells an error apart from the other
        /// cases.
        /// </summary>
        public int Read(ref byte[] buffer, int offset, int size)
        {
            int returnValue = 0;

            this.m_LastError = string.Empty;

            try
            {
                if (this.Connected == true)
                {
                    returnValue = m_NetworkStream.Read(buffer, offset, size);
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }

            return returnValue;
        }

        public bool CanWrite()
        {
            bool returnValue = false;

            this.m_LastError = string.Empty;

            try
            {
                if (this.Connected == true)
                {
                    if (m_NetworkStream != null)
                    {
                        returnValue = m_NetworkStream.CanWrite;
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }

            return returnValue;
        }

        public bool CanRead()
        {
            bool returnValue = false;

            this.m_LastError = string.Empty;

            try
            {
                if (this.Connected == true)
                {
                    if (m_NetworkStream != null)
                    {
                        returnValue = m_NetworkStream.CanRead;
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }

            return returnValue;
        }

        /// <summary>
        /// Closes stream, client and listener in that order and nulls each, so a second call does
        /// nothing; an exception from one close skips the steps after it.
        /// </summary>
        public void Disconnect()
        {
            this.m_LastError = string.Empty;

            try
            {
                if (m_NetworkStream != null)
                {
                    this.m_NetworkStream.Close();
                    this.m_NetworkStream = null;
                }

                if (this.m_TcpClient != null)
                {
                    this.m_TcpClient.Close();
                    this.m_TcpClient = null;
                }

                if (m_TcpListener != null)
                {
                    this.m_TcpListener.Stop();
                    this.m_TcpListener = null;
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
        }

        /// <summary>
        /// Discards pending bytes one at a time, sleeping 5 ms after each, so 200 waiting bytes
        /// take about a second. It stops when no more data is available or ReadByte reports end of
        /// stream with -1.
        /// </summary>
        public void ClearBuffer()
        {
            this.m_LastError = string.Empty;

            try
            {
                if (this.Connected == true && m_NetworkStream != null)
                {
                    while (this.m_NetworkStream.DataAvailable == true)
                    {
                        int byteRead = m_NetworkStream.ReadByte();
                        if (byteRead < 0)
                            break;

                        Thread.Sleep(5);
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
            }
        }

        #endregion " Methods "
    }
}
