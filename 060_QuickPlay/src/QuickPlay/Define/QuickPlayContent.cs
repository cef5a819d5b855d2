using System;
using System.ComponentModel;

namespace QuickPlay.Define
{
    /// <summary>
    /// The clip being played: its source, range, progress and files.
    /// </summary>
    public class QuickPlayContent : INotifyPropertyChanged
    {
        public enum ContentMode
        {
            /// <summary>
            /// Closed: nothing is open in the recorder player.
            /// </summary>
            None,
            Play
        }

        private int m_DownloadPercent;
        private string m_SnapPath;

        public ContentMode Mode { get; set; }
        public int Deiveid { get; set; }
        public string DeviceName { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int Channel { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime PlayTime { get; set; }

        public int DownloadPercent
        {
            get { return m_DownloadPercent; }
            set { m_DownloadPercent = value; Update("DownloadPercent"); }
        }

        public int DownloadPlayPercent { get; set; }
        public int PlayPercent { get; set; }
        public int OnlyDownload { get; set; }
        public int OnlyDownloadProgress { get; set; }

        /// <summary>
        /// The snapshot folder of the CMS database (remote_setting.snap_path).
        /// </summary>
        public string DBSavePath { get; set; }

        /// <summary>
        /// Where snapshots go: unless set, the device's folder in DBSavePath (ending with a separator).
        /// </summary>
        public string SnapPath
        {
            get { return m_SnapPath ?? string.Format("{0}\\{1}\\", DBSavePath, DeviceName); }
            set { m_SnapPath = value; }
        }

        /// <summary>
        /// The folder of the converted AVI (the working folder when not set).
        /// </summary>
        public string Savepath { get; set; }

        /// <summary>
        /// The clip converted to AVI (FileName_AVI); FileName1 and FileName2 are files that come with it.
        /// </summary>
        public string FileName { get; set; }
        public string FileName1 { get; set; }
        public string FileName2 { get; set; }
        public string FileName_AVI { get; set; }

        /// <summary>
        /// Set while the clip is converted to AVI.
        /// </summary>
        public bool Is2AVI { get; set; }
        public bool IsClientPlay { get; set; }
        public bool IsDownload { get; set; }
        public bool ShowZoom { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Update(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
