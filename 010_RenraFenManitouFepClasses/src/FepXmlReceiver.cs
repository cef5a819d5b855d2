/*
 * Passes raw XML text between a connection and subscribers without parsing it. Inbound text from
 * ProcessLine and the log form of each outbound message from EnqueueFepMessage both go out through
 * MessageProcessed, tagged FepXmlDriver and FepXmlReceiver respectively. DoBackground queues a
 * heartbeat when nothing has been sent for 30 seconds.
 */
namespace RenraFen.Manitou.FepClasses
{
    using System;

    public class FepXmlReceiver : ConnectionBase
    {
        #region " Methods "

        public FepXmlReceiver(string hostName, string portNumber, bool establish) : base(hostName, portNumber, establish) { }

        ~FepXmlReceiver() { }

        /// <summary>
        /// Raises the inbound text before marking the connection Up; a handler that throws skips
        /// the Up state and the received time.
        /// </summary>
        protected override void ProcessLine()
        {
            try 
            {
                // Delimit the XML element.  Client will build full XML document from series of fragments.
                if (this.MessageProcessed != null)
                {
                    this.MessageProcessed(this, new XmlStringEventArgs(DateTime.Now, XmlMessageSource.FepXmlDriver, m_InboundMessage.ToString()));
                }

                this.SetConnectionState(ConnectionState.Up, "");
                m_LastMessageReceived = DateTime.Now;
            }
            catch (Exception)
            {
                // Ignore exceptions
            }
            finally
            {

            }
        }

        protected override void DoBackground()
        {
            try
            {
                switch (m_ConnectionState)
                {
                    case ConnectionState.Up:
                    case ConnectionState.Established:
                        // Uses the inherited m_LastMessageSent. After 30 or more seconds without
                        // sending, a heartbeat is queued, which passes through the override below
                        // and is logged like any other message.
                        if ((DateTime.Now - m_LastMessageSent).TotalSeconds >= 30)
                        {
                            XmlMessage heartbeatMessage = new XmlMessage(XmlMessage.XmlMessageType.Heartbeat);
                            this.EnqueueFepMessage(heartbeatMessage);
                        }
                        break;
                }

                base.DoBackground();
            }
            catch (Exception)
            {
                // Ignore exceptions
            }
        }

        public override void EnqueueFepMessage(FepMessage fepMessage)
        {
            try
            {
                base.EnqueueFepMessage(fepMessage);

                // Send XmlMessage to logging thread
                if (this.MessageProcessed != null)
                {
                    // The log event fires only after the base enqueue returns without throwing.
                    this.MessageProcessed(this, new XmlStringEventArgs(DateTime.Now, XmlMessageSource.FepXmlReceiver, fepMessage.FormatFepMessageToLog()));
                }
            }
            catch (Exception)
            {
                // Ignore exceptions
            }
        }
        #endregion " Methods "

        //
        // Events
        //
        public event EventHandler<XmlStringEventArgs> MessageProcessed;
    }
}
