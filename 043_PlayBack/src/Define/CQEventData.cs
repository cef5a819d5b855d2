/*
 * One recorded event row with its time and name. Only IsSelected raises PropertyChanged, so
 * select-all updates the bound check boxes.
 */
using System;
using System.ComponentModel;

namespace PlayBack.Define
{
  public class CQEventData : INotifyPropertyChanged
  {
    public DateTime Time { get; set; }
    public string Name { get; set; }
    bool m_IsSelected;
    public bool IsSelected { get { return m_IsSelected; } set { m_IsSelected = value; Update("IsSelected"); } }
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
