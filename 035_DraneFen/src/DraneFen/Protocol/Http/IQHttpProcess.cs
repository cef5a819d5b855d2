namespace DraneFen.Protocol.Http
{
    /// <summary>
    /// Handles one HTTP request; the bool result reports handling, and obj passes caller context
    /// through unchanged.
    /// </summary>
    public interface IQHttpProcess
    {
        /// <summary>
        /// 處理請求
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        bool Process(CQHttpRequest request, CQHttpResponse response,object obj);
    }
}
