using System.ServiceModel;

namespace CMSMessageInterface
{
    /// <summary>
    /// The live wall's side of the message service: the front end's commands, one "Type=a,b,…" message each.
    /// </summary>
    public interface ICallbackService
    {
        [OperationContract(IsOneWay = true)]
        void SendCallbackMessage(string message);
    }
}
