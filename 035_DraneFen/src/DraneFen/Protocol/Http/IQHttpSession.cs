using System.Net;

namespace DraneFen.Protocol.Http
{
    public interface IQHttpSession
    {

        /// <summary>
        /// 處理請求
        /// </summary>
        CQHttpRequest Request { get; set; }

        /// <summary>
        /// 返回應答
        /// </summary>
        CQHttpResponse Response { get; set; }

        /// <summary>
        /// 是否結束, true 進入下一個 session 否則關閉
        /// </summary>
        /// <returns></returns>
        bool IsEnd();

        /// <summary>
        /// Returns the remote client endpoint for this session.
        /// </summary>
        IPEndPoint RemoteEnd();

        /// <summary>
        /// Opens the session; false reports failure.
        /// </summary>
        bool Open();

        /// <summary>
        /// Closes the session; IsEnd decides whether the next session follows instead.
        /// </summary>
        bool Close();
    }
}
