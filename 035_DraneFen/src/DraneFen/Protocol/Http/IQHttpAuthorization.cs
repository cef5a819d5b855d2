using System;

namespace DraneFen.Protocol.Http
{
    /// <summary>
    /// http 認證模組
    /// </summary>
    public interface IQHttpAuthorization
    {
        /// <summary>
        /// 是否支持方法
        /// </summary>
        bool IsSupportMethod(string method, out CQHttpMethodData data, object argument);

        /// <summary>
        /// 產生 nonce
        /// </summary>
        bool GetNonce(out string nonce);

        /// <summary>
        /// 設定 領域
        /// </summary>
        /// <param name="realm"></param>
        /// <returns></returns>
        bool GetRealm(string realm);

        /// <summary>
        /// 更新 nonce 週期時間
        /// </summary>
        TimeSpan RefreshNonce { get; set; }
    }
}
