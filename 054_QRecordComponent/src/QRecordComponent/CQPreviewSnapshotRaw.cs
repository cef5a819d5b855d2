/*
 * Holds one received snapshot: its bytes in an in-memory stream, the time it arrived, and a flag
 * for whether those bytes carry a start code. The stream is created on construction and released
 * on disposal.
 */
using System;
using System.IO;

namespace QRecordComponent
{
  public class CQPreviewSnapshotRaw : IDisposable
  {
    #region プロパティ定義
    /// <summary>
    /// スナップショットを保持
    /// </summary>
    public MemoryStream KeyFrame { get; set; }

    /// <summary>
    /// スナップショット受信時間
    /// </summary>
    public DateTime Time { get; set; }

    /// <summary>
    /// スタートコードを保持しているか
    /// </summary>
    public bool HaveStartCode { get; set; }
    #endregion

    #region コンストラクタ定義
    public CQPreviewSnapshotRaw()
    {
      this.KeyFrame = new MemoryStream();
    }
    #endregion

    #region メソッド定義
    #region 終了
    public void Dispose()
    {
      if (this.KeyFrame != null)
      {
        this.KeyFrame.Close();
        this.KeyFrame.Dispose();
        // Clearing the reference makes a second Dispose call skip the release.
        this.KeyFrame = null;
      }
    }
    #endregion
    #endregion
  }
}
