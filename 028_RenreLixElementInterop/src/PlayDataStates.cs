using System.Windows;

namespace RenreLixElement_Interop
{
    /// <summary>
    /// 藉由呈現錄影清單的 PlayStates 列舉判斷讀檔及顯示的結果.
    /// </summary>
    public enum PlayDataStates
    {
        None,       // 待機
        Open,       // 開啟檔案及建立 MediaElment
        GetData,    // 抓資料 
        End,        // 播完
        /// <summary>
        /// Failure states sit at 100 and up, apart from the implicit 0 to 3 progress states.
        /// </summary>
        Error = 100,        // 發生錯誤
        NoRecord = 101,     // 沒有錄影紀錄

    }
}
