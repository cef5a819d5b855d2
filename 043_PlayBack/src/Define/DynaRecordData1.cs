/*
 * Copies a DynaRecordData's file name, time and size into a new record and adds a download file
 * path that notifies through the inherited Update.
 */
using PlayBack.Define;

namespace PlayBack.Define
{
  public class DynaRecordData1 : DynaRecordData
  {
    string m_DownloadFile;
    public DynaRecordData1(DynaRecordData data, string downloadfile)
      : base(data.FileName, data.Time, data.Size)
    {
      m_DownloadFile = downloadfile;
    }

    public string DownloadFile
    {
      get { return m_DownloadFile; }
      set { m_DownloadFile = value; Update("DownloadFile"); }
    }
  }
}
