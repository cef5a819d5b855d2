using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using JalbeRen.MP4;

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
        private bool m_ShowZoom = true;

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
        /// The clip converted to AVI (FileName_AVI); FileName1 is its raw H.264 (SaveAVC), FileName2 a file that comes
        /// with it.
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

        /// <summary>
        /// The zoom player's zoom (its source view and wheel zoom), shown at first as the player shows it.
        /// </summary>
        public bool ShowZoom
        {
            get { return m_ShowZoom; }
            set { m_ShowZoom = value; Update("ShowZoom"); }
        }

        /// <summary>
        /// Writes what the AVI converter takes, raw H.264 (FileName1: FileName with the extension .avc), of the
        /// downloaded MP4 (FileName): the SPS and PPS of its video, then its frames, each NAL unit after a start code.
        /// </summary>
        public void SaveAVC()
        {
            FileName1 = Path.ChangeExtension(FileName, ".avc");
            CQMP4Reader mp4 = new CQMP4Reader() { IsAddStartCode = true };
            try
            {
                mp4.Open(FileName);
                using (FileStream avc = new FileStream(FileName1, FileMode.Create))
                {
                    foreach (byte[] nal in mp4.avcC.SPSs.Concat(mp4.avcC.PPSs))
                    {
                        avc.Write(new byte[] { 0, 0, 0, 1 }, 0, 4);
                        avc.Write(nal, 0, nal.Length);
                    }
                    MemoryStream frame = new MemoryStream();
                    bool key;
                    while (mp4.GetNextVideo(frame, out key) > 0)
                    {
                        frame.WriteTo(avc);
                        frame.SetLength(0);
                    }
                }
            }
            finally
            {
                mp4.Close();
            }
        }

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
