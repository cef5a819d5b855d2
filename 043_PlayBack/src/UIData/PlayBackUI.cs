using System;
using System.ComponentModel;

namespace PlayBack.UIData
{
    /// <summary>
    /// The player's state: what it shows (Mode), the range of a backup and the percent of a download or conversion.
    /// </summary>
    public class PlayBackUI : INotifyPropertyChanged
    {
        public enum EnumMode { Preview, QuickPlay, Backup, Backuping, ClientPlay }

        private EnumMode m_Mode;
        private DateTime m_Begin, m_End;
        private double m_Percent;

        public EnumMode Mode { get { return m_Mode; } set { m_Mode = value; Update("Mode"); Update("IsBackup"); } }
        public bool IsBackup { get { return m_Mode == EnumMode.Backup || m_Mode == EnumMode.Backuping; } }
        public DateTime Begin { get { return m_Begin; } set { m_Begin = value; Update("Begin"); } }
        public DateTime End { get { return m_End; } set { m_End = value; Update("End"); } }
        public double Percent { get { return m_Percent; } set { m_Percent = value; Update("Percent"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// The recording a quick play or backup takes: its device, address, account and channel, the snapshot folders, and
    /// whether a download runs.
    /// </summary>
    public class QuickPlayContent
    {
        public string IP { get; set; }
        public int Port { get; set; }
        public int Channel { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DeviceName { get; set; }
        public string DBSavePath { get; set; }
        public string SnapPath { get; set; }
        public bool IsDownload { get; set; }
    }

    /// <summary>
    /// A backup: the recording (QuickPlaycontent), the folder it is saved in, and whether it is being made an AVI.
    /// </summary>
    public class BackupContent
    {
        public BackupContent()
        {
            QuickPlaycontent = new QuickPlayContent();
        }

        public QuickPlayContent QuickPlaycontent { get; set; }
        public string Savepath { get; set; }
        public string DeviceName { get; set; }
        public bool Is2AVI { get; set; }
    }
}
