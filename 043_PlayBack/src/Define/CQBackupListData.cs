/*
 * One queued backup job: source device, credentials, channel, time range, target file and its
 * state.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Ink;
using System.ComponentModel;

namespace PlayBack.Define
{
  public class CQBackupListData : INotifyPropertyChanged
  {
    public CQBackupListData()
    { }

    double m_DownloadProgress;
    public enum States { Prepare, Download, Complete }
    public States State { get; set; }
    public string IP { get; set; }
    public int Port { get; set; }
    public int Channel { get; set; }
    public DateTime Begin { get; set; }
    public DateTime End { get; set; }
    public string File { get; set; }
    public string Account { get; set; }
    public string Password { get; set; }
    /// <summary>
    /// Only DownloadProgress raises PropertyChanged, so bindings to the other properties do not
    /// follow later changes.
    /// </summary>
    public double DownloadProgress { get { return m_DownloadProgress; } set { m_DownloadProgress = value; Update("DownloadProgress"); } }
    #region INotifyPropertyChanged 成員

    public event PropertyChangedEventHandler PropertyChanged;
    void Update(string name)
    {
      if (this.PropertyChanged != null)
        this.PropertyChanged(this, new PropertyChangedEventArgs(name));
    }
    #endregion
  }
}
