namespace DraneFen.Protocol.Http.Define
{
    /// <summary>
    /// http 的認證類型
    /// </summary>
    public enum AuthTypes
    {
        /// <summary>
        /// 無須認證
        /// </summary>
        Anonymous= 1, 
        /// <summary>
        /// 基本認證
        /// </summary>
        Basic = 2,
        /// <summary>
        /// 摘要認證
        /// </summary>
        Digest = 3
    }
}
