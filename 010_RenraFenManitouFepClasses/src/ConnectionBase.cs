namespace RenraFen.Manitou.FepClasses
{
    using System;
    using System.Collections.Generic;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// One link to the front-end processor through TcpConnection: it connects to hostName:portNumber (establish) or
    /// listens on portNumber and accepts one peer. A background thread does DoBackground (connect or accept, send the
    /// queued messages) and reads the inbound bytes into m_InboundMessage, calling ProcessLine for each line. Messages
    /// are lines of text: CR and LF end a line, and every outbound message is sent followed by CR LF.
    /// </summary>
    public abstract class ConnectionBase
    {
        #region " Variables "

        /// <summary>
        /// Used as the connect timeout; a failed attempt then sleeps another second, so each retry
        /// takes about 6 s.
        /// </summary>
        private const int m_ConnectTimeout = 5;     // seconds

        private readonly string m_HostName;
        private readonly string m_PortNumber;
        private readonly bool m_Establish;
        private readonly TcpConnection m_TcpConnection = new TcpConnection();
        private readonly Queue<FepMessage> m_OutboundMessages = new Queue<FepMessage>();
        private readonly Thread m_Thread;
        private volatile bool m_Running = true;

        protected StringBuilder m_InboundMessage = new StringBuilder();
        protected ConnectionState m_ConnectionState = ConnectionState.Idle;
        protected DateTime m_LastMessageReceived = DateTime.MinValue;
        protected DateTime m_LastMessageSent = DateTime.MinValue;

        #endregion " Variables "

        #region " Methods "

        protected ConnectionBase(string hostName, string portNumber, bool establish)
        {
            m_HostName = hostName;
            m_PortNumber = portNumber;
            m_Establish = establish;
            // The thread starts inside the base constructor. Overrides of DoBackground and
            // ProcessLine can therefore run before a derived constructor finishes, and must not
            // rely on fields it sets.
            m_Thread = new Thread(this.Run) { IsBackground = true, Name = this.GetType().Name };
            m_Thread.Start();
        }

        /// <summary>
        /// Stops the background thread and closes the link.
        /// </summary>
        public void Close()
        {
            m_Running = false;
            // Waits for the current pass to end, which can be a whole connect timeout plus the
            // one-second sleep.
            m_Thread.Join();
            // Disconnect only after Join, so the thread never reads from a connection being torn
            // down.
            m_TcpConnection.Disconnect();
            this.SetConnectionState(ConnectionState.Idle, "");
        }

        public virtual void EnqueueFepMessage(FepMessage fepMessage)
        {
            lock (m_OutboundMessages)
            {
                m_OutboundMessages.Enqueue(fepMessage);
            }
        }

        protected void SetConnectionState(ConnectionState connectionState, string information)
        {
            // Only state changes are logged, so repeated failed attempts with the same state stay
            // quiet.
            if (m_ConnectionState != connectionState)
            {
                System.Diagnostics.Debug.WriteLine("[" + this.GetType().Name + "] " + connectionState + " " + information);
            }
            m_ConnectionState = connectionState;
        }

        /// <summary>
        /// Called with one complete inbound line in m_InboundMessage.
        /// </summary>
        protected virtual void ProcessLine()
        {
        }

        /// <summary>
        /// Connects or accepts while there is no link, then sends the queued messages.
        /// </summary>
        protected virtual void DoBackground()
        {
            if (!m_TcpConnection.Connected)
            {
                if (m_Establish)
                {
                    if (m_TcpConnection.Connect(m_HostName, m_PortNumber, m_ConnectTimeout))
                    {
                        this.SetConnectionState(ConnectionState.Established, m_HostName + ":" + m_PortNumber);
                    }
                    else
                    {
                        this.SetConnectionState(ConnectionState.Failed, m_TcpConnection.LastError);
                        m_TcpConnection.Disconnect();
                        Thread.Sleep(1000);
                    }
                }
                else
                {
                    // Listen runs once while listening; after a failure it is retried on every
                    // pass.
                    if (m_ConnectionState != ConnectionState.Listening)
                    {
                        if (m_TcpConnection.Listen(m_PortNumber))
                            this.SetConnectionState(ConnectionState.Listening, m_PortNumber);
                        else
                            this.SetConnectionState(ConnectionState.Failed, m_TcpConnection.LastError);
                    }
                    if (m_TcpConnection.AcceptTcpClient())
                    {
                        this.SetConnectionState(ConnectionState.Established, m_PortNumber);
                    }
                }
                // Nothing is sent in the pass that makes the link; queued messages go out on the
                // next one.
                return;
            }

            // Messages queued while the link was down stay queued and are sent after reconnecting.
            while (true)
            {
                FepMessage fepMessage;
                // The lock covers only the queue, so EnqueueFepMessage from other threads does not
                // wait on the network write.
                lock (m_OutboundMessages)
                {
                    if (m_OutboundMessages.Count == 0) break;
                    fepMessage = m_OutboundMessages.Dequeue();
                }
                byte[] buffer = Encoding.UTF8.GetBytes(fepMessage.FormatFepMessage() + "\r\n");
                m_TcpConnection.Write(ref buffer, 0, buffer.Length);
                m_LastMessageSent = DateTime.Now;
            }
        }

        private void Run()
        {
            byte[] buffer = new byte[4096];
            // The decoder carries partial bytes between reads, so a UTF-8 character split across
            // two reads still decodes whole.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[buffer.Length];

            while (m_Running)
            {
                this.DoBackground();

                TcpClient tcpClient = m_TcpConnection.GetClientConnection();
                // Poll waits up to 50 ms (50000 µs); it also reports readable when the peer has
                // closed.
                if (!m_TcpConnection.Connected || tcpClient == null || !tcpClient.Client.Poll(50000, SelectMode.SelectRead))
                {
                    // While down, the 50 ms sleep keeps the loop from spinning; while up, Poll has
                    // already waited.
                    Thread.Sleep(m_TcpConnection.Connected ? 0 : 50);
                    continue;
                }

                // Readable with nothing to read: the peer closed the link.
                int count = m_TcpConnection.Read(ref buffer, 0, buffer.Length);
                if (count <= 0)
                {
                    m_TcpConnection.Disconnect();
                    // A partly received line is dropped with the link, so it is never joined to
                    // the next connection's data.
                    m_InboundMessage.Clear();
                    this.SetConnectionState(ConnectionState.Down, m_TcpConnection.LastError);
                    continue;
                }

                int charCount = decoder.GetChars(buffer, 0, count, chars, 0);
                for (int i = 0; i < charCount; i++)
                {
                    if (chars[i] == '\r' || chars[i] == '\n')
                    {
                        // CR LF and blank lines produce no call with an empty line.
                        if (m_InboundMessage.Length > 0)
                        {
                            this.ProcessLine();
                            m_InboundMessage.Clear();
                        }
                    }
                    else
                    {
                        m_InboundMessage.Append(chars[i]);
                    }
                }
            }
        }

        #endregion " Methods "
    }
}
