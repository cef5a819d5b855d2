/*
 * Binding state for a download/backup view. It holds a record list together with busy,
 * player-open, play-position and progress values. Each setter raises PropertyChanged with the
 * property's name, so bound controls refresh when these values are assigned. Language is filled
 * once in the constructor from LocaLization.Create. The record list starts empty and is kept in an
 * ObservableCollection, so adding or removing records updates bound lists.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using PlayBack.Define;

namespace PlayBack.UIData
{
  public class MelvarelDownloadbackupUIData : INotifyPropertyChanged
  {
    double m_Playpos;
    double m_Progress;
    bool m_IsOpenPlayer;
    public MelvarelDownloadbackupUIData()
    {
      Language = LocaLization.Create();
      m_IsOpenPlayer = false;
      RecordList = new ObservableCollection<DynaRecordData1>();
    }

    public LocaLization Language { get; set; }
    public ObservableCollection<DynaRecordData1> RecordList { get; set; }
    bool m_IsBusy;
    public bool IsBusy { get { return m_IsBusy; } set { m_IsBusy = value; Update("IsBusy"); } }
    public bool IsOpenPlayer { get { return m_IsOpenPlayer; } set { m_IsOpenPlayer = value; Update("IsOpenPlayer"); } }
    public double Playpos { get { return m_Playpos; } set { m_Playpos = value; Update("Playpos"); } }
    public double Progress { get { return m_Progress; } set { m_Progress = value; Update("Progress"); } }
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
