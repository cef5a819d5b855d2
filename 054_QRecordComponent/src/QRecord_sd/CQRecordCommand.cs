/*
 * Holds two on/off switches, for event recording and for event snapshot transfer, both false until
 * set.
 */
using System.Xml.Serialization;

namespace QRecord_sd
{
  public class CQRecordCommand
  {
    /// <summary>
    /// 記録の有効／無効
    /// </summary>
    public bool IsEnableEventRecord { get; set; }

    /// <summary>
    /// スナップショット転送の有効／無効
    /// </summary>
    public bool IsEnableEventSnapshot { get; set; }

    public CQRecordCommand()
    {
    }
  }
}
