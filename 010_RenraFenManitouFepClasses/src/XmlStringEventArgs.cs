/*
 * Carries raw XML or log text with a time and a source tag, as raised by FepXmlReceiver's
 * MessageProcessed event; all three properties can be set after construction.
 */
namespace RenraFen.Manitou.FepClasses
{
    using System;

    /// <summary>
    /// FepXmlReceiver tags inbound text FepXmlDriver and the log form of outgoing messages
    /// FepXmlReceiver, so the tag marks direction.
    /// </summary>
    public enum XmlMessageSource
    {
        FepXmlDriver,
        FepXmlReceiver
    };

    public class XmlStringEventArgs : EventArgs
    {
        private DateTime m_TimeStamp;
        private XmlMessageSource m_XmlMessageSource;
        private string m_XmlMessage;

        /// <summary>
        /// Leaves the time at its default, the source at FepXmlDriver, which is zero, and the text
        /// null.
        /// </summary>
        public XmlStringEventArgs()
            : base()
        {
        }

        public XmlStringEventArgs(DateTime timeStamp, XmlMessageSource xmlMessageSource, string xmlMessage)
        {
            this.m_TimeStamp = timeStamp;
            this.m_XmlMessageSource = xmlMessageSource;
            this.m_XmlMessage = xmlMessage;
        }

        public DateTime TimeStamp
        {
            get { return this.m_TimeStamp; }
            set { this.m_TimeStamp = value; }
        }

        public XmlMessageSource XmlMessageSource
        {
            get { return this.m_XmlMessageSource; }
            set { this.m_XmlMessageSource = value; }
        }

        public string XmlMessage
        {
            get { return this.m_XmlMessage; }
            set { this.m_XmlMessage = value; }
        }
    } 
}
