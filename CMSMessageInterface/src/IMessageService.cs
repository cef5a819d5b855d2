using System.ServiceModel;

namespace CMSMessageInterface
{
    /// <summary>
    /// The message service of the CMS front end at net.pipe://localhost/CMSMessageService (a live wall page adds its
    /// page number). A live wall connects once and then reports its mouse, key and channel events as "Type=a,b,…"
    /// messages; the front end sends its commands back through ICallbackService.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ICallbackService))]
    public interface IMessageService
    {
        [OperationContract]
        void Connect();

        [OperationContract]
        void SendMessage(string message);
    }
}
