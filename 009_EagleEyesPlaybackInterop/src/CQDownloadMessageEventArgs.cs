/*
 * Defines the event data for a WPF routed event that reports download progress. It carries an
 * integer percent, a snapshot file path and that snapshot's time.
 */
using System;
using System.Windows;

namespace EagleEyesPlayback_Interop
{
    public class CQDownloadMessageEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The routed event is passed to the base class, which records which event these arguments
        /// belong to.
        /// </summary>
        public CQDownloadMessageEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }

        private System.DateTime m_snapshotfiletime;
        public System.DateTime SnapshotFileTime
        {
            get { return m_snapshotfiletime; }
            set { m_snapshotfiletime = value; }
        }

        private string m_snapshotfile;
        public string SnapshotFile
        {
            get { return m_snapshotfile; }
            set { m_snapshotfile = value; }
        }

        private int m_downloadpercent;
        public int DownalodPercent
        {
            get { return m_downloadpercent; }
            set { m_downloadpercent = value; }
        }

        public override string ToString()
        {
            // Writes the percent and the file, for example "DP:40 SF:" when no file is set,
            // because string.Format prints a null argument as empty; the snapshot time is left
            // out.
            return string.Format("DP:{0} SF:{1}", m_downloadpercent, m_snapshotfile);
        }
    }
}
