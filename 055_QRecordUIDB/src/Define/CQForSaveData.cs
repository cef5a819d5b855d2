using DraneFen.Define;

namespace QRecordUIDB.Define
{
    #region ServiceCompany

    /// <summary>
    /// 支援的公司 供應商
    /// </summary>
    public class CQSupportCompanyData
    {
        public int Key { get; set; }

        public string Commpnay { get; set; }
    }

    #endregion

    #region Http Method

    public class CQHttpMethodData
    {
        public CQHttpMethodData(int key, string method)
        {
            Key = key;
            Method = method;
        }

        /// <summary>
        /// Key stays at its default of 0 with this constructor. Only the method name is set.
        /// </summary>
        public CQHttpMethodData(string method)
        {
            Method = method;
        }

        public int Key { get; set; }

        /// <summary>
        /// manager_server下的方法名字
        /// </summary>
        public string Method { get; set; }
    }
    #endregion

    #region Http User Level

    /// <summary>
    /// Http 使用者 權限設定
    /// </summary>
    public class CQHttpUserLevel
    {
        public int Key { get; set; }

        public string Name { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

    }
    #endregion

    #region HttpMethodMapping

    /// <summary>
    /// 前端所顯示的Http method 與 後端的Http method 所對應的user back level
    /// </summary>
    public class CQHttpMethodMappingData
    {
        /// <summary>
        /// 後端的Http method 
        /// */Configuration/CQHttpMethodData
        /// </summary>
        public int MethodKey { get; set; }

        /// <summary>
        /// 對應的user back method
        ///  /Configuration/UserBackLevelData
        /// </summary>
        public int UserLevelKey { get; set; }

        /// <summary>
        /// 對應反向代理的使用者名稱
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 對應反向代理的使用者密碼
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// The empty constructor leaves both keys at 0 and both credentials null until they are
        /// assigned.
        /// </summary>
        public CQHttpMethodMappingData()
        {

        }
    }
    #endregion

    #region OverwritePartition

    /// <summary>
    /// Settings for automatically deleting old recordings once the stored data passes the Partition
    /// limit. IsOverwrite turns this on or off.
    /// </summary>
    public class CQOverwritePartitionData
    {
        /// <summary>
        /// 是否啟用自動刪除舊資料
        /// </summary>
        public bool IsOverwrite { get; set; }

        /// <summary>
        /// 超過此容量，則刪除舊檔案 EX:3.7 below -> 4
        /// </summary>
        public string Partition { get; set; }
    }
    #endregion
}
