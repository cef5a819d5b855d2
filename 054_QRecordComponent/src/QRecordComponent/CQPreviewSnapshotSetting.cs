/*
 * Settings object with one flag, EnableSnapshot, which stays false until set.
 */
namespace QRecordComponent
{
  public class CQPreviewSnapshotSetting
  {
    #region プロパティ定義
    /// <summary>
    /// 常に I-Pict を受信する
    /// </summary>
    public bool EnableSnapshot { get; set; }
    #endregion

    #region コンストラクタ定義
    public CQPreviewSnapshotSetting()
    {
    }
    #endregion
  }
}
