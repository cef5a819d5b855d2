using System.Collections.Generic;

namespace DraneFen.Protocol.Http
{
    /// <summary>
    /// The registry of caches: Process hands a request to them in turn, IsTimeOut removes the
    /// timed-out ones and hands them back.
    /// </summary>
    public interface IQHttpCacheManager
    {
        bool Add(IQHttpCache data);

        QHttpCacheResults Process(CQHttpRequest request, CQHttpResponse response, object obj);

        bool Remove(IQHttpCache data);

        bool IsTimeOut(out List<IQHttpCache> datas);
    }
}
