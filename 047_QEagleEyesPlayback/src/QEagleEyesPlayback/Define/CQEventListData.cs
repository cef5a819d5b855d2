namespace QEagleEyesPlayback.Define
{
    using System;
    using System.ComponentModel;
    using System.Net;
    using System.Windows.Media;

    /// <summary>
    /// One event of the event list. Channel is 1-based; 0 or less is the device itself.
    /// </summary>
    public class CQEventListData
    {
        public DateTime Time { get; set; }
        public string Name { get; set; }
        public int Channel { get; set; }
        public bool CanBackup { get; set; }
        public bool CanPlayBack { get; set; }
    }

    /// <summary>
    /// A channel checkbox of the event list's channel picker.
    /// </summary>
    public class CQCHSelectData_Event : INotifyPropertyChanged
    {
        private bool m_IsSelected;

        public string Name { get; set; }

        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                m_IsSelected = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// A channel of the calendar's channel picker, with the request for its snapshot and the picture it answers.
    /// </summary>
    public class CQCHSelectData_Calendar : INotifyPropertyChanged
    {
        private bool m_IsSelected1;
        private ImageSource m_Snapshot;

        public int Channel { get; set; }
        public string Name { get; set; }
        public HttpWebRequest HttpRequest_GetSnapshot { get; set; }

        public ImageSource Snapshot
        {
            get { return m_Snapshot; }
            set
            {
                m_Snapshot = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Snapshot"));
                }
            }
        }

        public bool IsSelected1
        {
            get { return m_IsSelected1; }
            set
            {
                m_IsSelected1 = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected1"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
