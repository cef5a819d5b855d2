/*
 * Collects the settings for one recording session: camera URL and folders, transport and RTCP
 * choices, receive timeout and buffer size, timing and key values, and a nested record command.
 * The constructor fills in defaults for some of these, and ToString turns a subset into one line
 * of text.
 */
using System;
using DraneFen.Protocol.RTSP.Define;
using System.Text;

namespace QRecord_sd
{
  public class CQRecordParam
  {
    #region 列挙定義
    /// <summary>
    /// None is the value a new instance starts with, since the constructor never sets TestType.
    /// </summary>
    public enum TestTypes
    {
      None,
      ParsRTP,
      WriteFile
    }
    /// <summary>
    /// None is the starting value of IsEnableFOS and is a separate value from an explicit Disable.
    /// </summary>
    public enum FosTypes
    {
      None,
      Disable,
      Enable
    }
    #endregion

    #region プロパティ定義
    /// <summary>
    /// 試験モード
    /// </summary>
    public TestTypes TestType { get; set; }

    /// <summary>
    /// カメラ接続先 URL
    /// </summary>
    public string Url { get; set; }

    /// <summary>
    /// RTCP の使用を有効／無効
    /// </summary>
    public bool UseRTCP { get; set; }

    /// <summary>
    /// カメラフォルダ
    /// </summary>
    public string CameraFolder { get; set; }

    /// <summary>
    /// 転送フォルダ
    /// </summary>
    public string StreamFolder { get; set; }

    /// <summary>
    /// 記録待機用スナップショットフォルダ
    /// </summary>
    public string PreviewSnaphshotFolder { get; set; }

    /// <summary>
    /// over_xxxx の指定
    /// </summary>
    public OverTypes OverType { get; set; }

    /// <summary>
    /// カメラの接続に使用される DESCRIBE のヘッダフィールド UserAgent
    /// </summary>
    public string UserAgent { get; set; }

    /// <summary>
    /// 受信タイムアウト時間
    /// </summary>
    public int TimeOut { get; set; }

    public int MaxSize_PlayFile { get; set; }

    public int PostTime { get; set; }
    public int PreTime { get; set; }
    public int Key { get; set; }
    public int StreamKey { get; set; }

    public FosTypes IsEnableFOS { get; set; }

    public string PlayFileManagerDBName { get; set; }

    /// <summary>
    /// 受信バッファサイズ
    /// </summary>
    public int UDPBufferSize { get; set; }

    /// <summary>
    /// 記録待機用スナップショットの有効／無効
    /// </summary>
    public bool IsEnablePreviewSnapshot { get; set; }

    /// <summary>
    /// 記録コマンド
    /// </summary>
    public CQRecordCommand RecordCommand { get; set; }
    #endregion

    #region コンストラクタ
    public CQRecordParam()
    {
      // Created here so RecordCommand is not null on a fresh instance.
      RecordCommand = new CQRecordCommand();
      this.UserAgent = "QQ";
      this.TimeOut = 60;
      // Three minutes converted to seconds, so the default is 180.
      this.MaxSize_PlayFile = (int)TimeSpan.FromMinutes(3).TotalSeconds;
      this.UDPBufferSize = 8000000;
    }
    #endregion

    #region メソッド定義
    /// <summary>
    /// 現在のオブジェクトの文字列表現を返します。
    /// </summary>
    /// <returns>
    /// 現在のオブジェクトを表す文字列。
    /// </returns>
    public override string ToString()
    {
      // Builds label-value pairs separated by two spaces. Only the fields listed below appear;
      // TestType, TimeOut, the time and key values and the command are left out. A null string
      // prints as nothing after its label, and enum values print by name.
      StringBuilder sb = new StringBuilder();
      sb.Append("Url: " + this.Url);
      sb.Append("  CameraFolder: " + this.CameraFolder);
      sb.Append("  StreamFolder: " + this.StreamFolder);
      sb.Append("  PreviewSnaphshotFolder: " + this.PreviewSnaphshotFolder);
      sb.Append("  UseRTCP: " + this.UseRTCP.ToString());
      sb.Append("  UserAgent: " + this.UserAgent);
      sb.Append("  OverType: " + this.OverType);
      sb.Append("  UDPBufferSize: " + this.UDPBufferSize);
      sb.Append("  IsEnableFOS: " + this.IsEnableFOS);
      return sb.ToString();
    }
    #endregion  
  }
}
