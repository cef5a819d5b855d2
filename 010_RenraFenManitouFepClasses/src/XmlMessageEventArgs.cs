/*
 * Carries one parsed XmlMessage and the time it was raised, as sent through FepXmlDriver's
 * XmlMessageProcessed event; both properties can be set after construction.
 */
namespace RenraFen.Manitou.FepClasses
{
    using System;

    public class XmlMessageEventArgs : EventArgs
    {
        private DateTime m_TimeStamp;
        private XmlMessage m_XmlMessage;

        #region " Properties "

        /// <summary>
        /// Leaves TimeStamp at DateTime's default and the message null.
        /// </summary>
        public XmlMessageEventArgs()
            : base()
        {
        }

        public XmlMessageEventArgs(DateTime timeStamp, XmlMessage xmlMessage)
        {
            this.m_TimeStamp = timeStamp;
            this.m_XmlMessage = xmlMessage;
        }

        public DateTime TimeStamp
        {
            get { return this.m_TimeStamp; }
            set { this.m_TimeStamp = value; }
        }

        public XmlMessage XmlMessage
        {
            get { return this.m_XmlMessage; }
            set { this.m_XmlMessage = value; }
        }

        #endregion " Properties "
    }
}
