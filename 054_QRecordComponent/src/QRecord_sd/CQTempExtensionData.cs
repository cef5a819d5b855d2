/*
 * Holds temporary data tied to a start suffix: a key-frame buffer, a header buffer and a time
 * value. Both buffers are created on construction; Dispose closes the header first, then the key
 * frame, and nulls each so a repeated call does nothing.
 */
using System;
using DraneFen.Protocol.RTP.Parse;
using System.IO;

namespace QRecord_sd
{
  public class CQTempExtensionData : IDisposable
  {
    #region プロパティ
    public StartSuffixs StartSuffix { get; set; }
    public MemoryStream KeyFrame { get; set; }
    public MemoryStream Header { get; set; }
    public DateTime Time { get; set; }
    #endregion

    #region コンストラクタ
    public CQTempExtensionData()
    {
      this.KeyFrame = new MemoryStream();
      this.Header = new MemoryStream();
    }
    #endregion

    #region メソッド
    #region 終了
    public void Dispose()
    {
      if (this.Header != null)
      {
        this.Header.Close();
        this.Header.Dispose();
        this.Header = null;
      }

      if (this.KeyFrame != null)
      {
        this.KeyFrame.Close();
        this.KeyFrame.Dispose();
        this.KeyFrame = null;
      }
    }
    #endregion
    #endregion
  }
}
