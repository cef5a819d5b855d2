using System.ComponentModel;

namespace VMS
{
    /// <summary>
    /// A row of the device table: a device the user may see, with its source, its type, the user's rights on it, and
    /// its recording and connection state (Record and Status, which change while it is shown).
    /// </summary>
    public class DeviceRow : INotifyPropertyChanged
    {
        public int DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string DeviceIP { get; set; }
        public string DevicePort { get; set; }
        public string DeviceModelName { get; set; }
        public int DeviceChannels { get; set; }
        public string SourceCh { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public bool IsNVR { get; set; }
        public bool IsDVR { get; set; }
        public bool IsPTZ { get; set; }
        public string GroupName { get; set; }
        public bool IsAllInOne { get; set; }
        public bool IsMulticast { get; set; }
        public bool CanLive { get; set; }
        public bool CanPlayback { get; set; }
        public bool CanBackup { get; set; }
        public bool CanRecord { get; set; }
        /// <summary>
        /// The recorder's device (its /ch0 row) for a channel of a DVR or NVR, else 0.
        /// </summary>
        public int ParentId { get; set; }

        private string m_Record = "";
        public string Record
        {
            get { return m_Record; }
            set { m_Record = value; Notify("Record"); }
        }

        private string m_Status = "";
        public string Status
        {
            get { return m_Status; }
            set { m_Status = value; Notify("Status"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
