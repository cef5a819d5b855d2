using CMSMessageInterface;
using System;

namespace RallaFen
{
    /// <summary>
    /// Receives the front end's commands on the message service and hands each one to the live wall.
    /// </summary>
    public class MessageCallback : ICallbackService
    {
        public event Action<string> OnMessageReceived;

        public void SendCallbackMessage(string message)
        {
            if (OnMessageReceived != null) OnMessageReceived(message);
        }
    }
}
