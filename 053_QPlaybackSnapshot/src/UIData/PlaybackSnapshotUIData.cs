using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using QPlaybackSnapshot.Define;

namespace QPlaybackSnapshot.UIData
{
    /// <summary>
    /// The DataContext of PlaybackSnapshot, set by its host: the span to grab (Begin, End), the frames grabbed
    /// (List) and the progress of the grab (SnapshotProgress of SnapshotCount).
    /// </summary>
    public class PlaybackSnapshotUIData : INotifyPropertyChanged
    {
        public PlaybackSnapshotUIData()
        {
            // The last 30 s, as the playback screen asks for.
            m_End = DateTime.Now;
            m_Begin = m_End.AddSeconds(-30);
            List = new ObservableCollection<SnapshotData>();
        }

        public ObservableCollection<SnapshotData> List { get; set; }

        private DateTime m_Begin;
        public DateTime Begin
        {
            set
            {
                m_Begin = value;
                this.Update("Begin");
            }
            get
            {
                return m_Begin;
            }
        }

        private DateTime m_End;
        public DateTime End
        {
            set
            {
                m_End = value;
                this.Update("End");
            }
            get
            {
                return m_End;
            }
        }

        private int m_SnapshotCount;
        public int SnapshotCount
        {
            set
            {
                m_SnapshotCount = value;
                this.Update("SnapshotCount");
            }
            get
            {
                return m_SnapshotCount;
            }
        }

        private int m_SnapshotProgress;
        /// <summary>
        /// Counted up by the worker that grabs the frames.
        /// </summary>
        public int SnapshotProgress
        {
            set
            {
                m_SnapshotProgress = value;
                this.Update("SnapshotProgress");
            }
            get
            {
                return m_SnapshotProgress;
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void Update(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion INotifyPropertyChanged
    }
}
