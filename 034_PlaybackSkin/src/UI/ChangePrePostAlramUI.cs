/*
 * View model for an alarm time and a window around it, raising PropertyChanged from each setter so
 * bound controls refresh. The window starts 30 seconds either side of the time, but a later change
 * to Time does not move PreTime or PostTime, so whoever changes Time must reset them too.
 */
using System;
using System.ComponentModel;

namespace PlaybackSkin.UI
{
    public class ChangePrePostAlramUI:INotifyPropertyChanged
    {
        private DateTime m_Time;
        private DateTime m_PreTime;
        private DateTime m_PostTime;
        public ChangePrePostAlramUI(DateTime time)
        {
            m_Time = time;
            // E.g. 10:00:00 gives PreTime 09:59:30 and PostTime 10:00:30.
            m_PreTime = m_Time.AddSeconds(-30);
            m_PostTime = m_Time.AddSeconds(30);
        }
        public DateTime Time
        {
            get { return m_Time; }
            set {
                m_Time = value; 
                Update("Time"); 
            }
        }

        public DateTime PreTime
        {
            get { return m_PreTime; }
            set { 
                m_PreTime = value; 
                Update("PreTime");
            }
        }

        public DateTime PostTime
        {
            get { return m_PostTime; }
            set { 
                m_PostTime = value; 
                Update("PostTime"); 
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void Update(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
