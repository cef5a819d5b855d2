namespace DraneFen.Protocol.Http
{
    /// <summary>
    /// A session or handler that answers the later requests meant for it (by their session or ID
    /// argument) until it times out.
    /// </summary>
    public interface IQHttpCache
    {
        QHttpCacheResults ProcessCache(CQHttpRequest request, CQHttpResponse response, object obj);

        bool IsTimeOut();
    }
}
