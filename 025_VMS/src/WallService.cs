using System;
using System.ServiceModel;
using CMSMessageInterface;

namespace VMS
{
    /// <summary>
    /// The message service that one live wall connects to: net.pipe://localhost/CMSMessageService&lt;page&gt; for a page
    /// of 024, the address without a number (page 0) for the custom layout (030). The wall's messages are handed on
    /// with their page as they come (on the service's thread); Send gives the wall a command through the callback it
    /// left at Connect.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class WallService : IMessageService
    {
        public readonly int Page;
        private ServiceHost m_Host;
        private ICallbackService m_Wall;

        public event Action<int, string> MessageReceived;

        public WallService(int page)
        {
            Page = page;
        }

        public void Open()
        {
            m_Host = new ServiceHost(this);
            NetNamedPipeBinding binding = new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.FromDays(10) };
            m_Host.AddServiceEndpoint(typeof(IMessageService), binding, "net.pipe://localhost/CMSMessageService" + (Page > 0 ? Page.ToString() : ""));
            m_Host.Open();
        }

        /// <summary>
        /// Closes the service once the commands sent have gone (for two seconds at most).
        /// </summary>
        public void Close()
        {
            try
            {
                m_Host.Close(TimeSpan.FromSeconds(2));
            }
            catch (TimeoutException)
            {
                m_Host.Abort();
            }
            catch (CommunicationException)
            {
                m_Host.Abort();
            }
        }

        public void Connect()
        {
            m_Wall = OperationContext.Current.GetCallbackChannel<ICallbackService>();
        }

        public void SendMessage(string message)
        {
            if (MessageReceived != null) MessageReceived(Page, message);
        }

        /// <summary>
        /// Sends a command to the wall connected; nothing when none is (a wall that has closed is forgotten).
        /// </summary>
        public void Send(string message)
        {
            try
            {
                if (m_Wall != null) m_Wall.SendCallbackMessage(message);
            }
            catch (CommunicationException)
            {
                m_Wall = null;
            }
        }

        /// <summary>
        /// Splits a wall's message "Type=a,b,..." into its type and values; false without the '='.
        /// </summary>
        public static bool Parse(string message, out string type, out string[] values)
        {
            int i = message.IndexOf('=');
            type = i < 0 ? message : message.Substring(0, i);
            values = i < 0 ? new string[0] : message.Substring(i + 1).Split(',');
            return i >= 0;
        }
    }
}
