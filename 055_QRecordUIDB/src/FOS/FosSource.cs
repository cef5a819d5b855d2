using System.Collections.Generic;

namespace QRecordUIDB.FOS
{
    /// <summary>
    /// A recorder registered as a failover source (a fos_source row).
    /// </summary>
    public class FosSource
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string StorageDir { get; set; }
        /// <summary>
        /// Kept as the text it was given; it is not parsed here.
        /// </summary>
        public string TotalSize { get; set; }
        public bool IsStartFOS { get; set; }

        public FosSource(int id, string name, string ip, int port, string storageDir, string totalSize, bool isStartFOS)
        {
            // Takes the values as given, with no checks.
            ID = id; Name = name; IP = ip; Port = port; StorageDir = storageDir; TotalSize = totalSize; IsStartFOS = isStartFOS;
        }
    }

    /// <summary>
    /// A failover source with its first device, as the backup list shows it.
    /// </summary>
    public class BackupDevice
    {
        /// <summary>
        /// DeviceID is the device; ID is the failover source that it belongs to.
        /// </summary>
        public int DeviceID { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public bool IsStartBackup { get; set; }

        public BackupDevice(int deviceId, int id, string name, string ip, int port, string user, string password, bool isStartBackup)
        {
            DeviceID = deviceId; ID = id; Name = name; IP = ip; Port = port; User = user; Password = password; IsStartBackup = isStartBackup;
        }
    }

    /// <summary>
    /// The proxy of one channel of a taken-over recorder, with one suffix per resolution.
    /// </summary>
    public class ChannelProxy
    {
        public int DeviceId { get; set; }
        public int Channel { get; set; }
        public string Name { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string RecordFormat { get; set; }
        public string LiveFormat { get; set; }
        public List<ProxySuffix> ListSuffix { get; set; }

        public ChannelProxy(int deviceId, int channel, string name, string ip, int port, string account, string password, string recordFormat, string liveFormat)
        {
            DeviceId = deviceId; Channel = channel; Name = name; Ip = ip; Port = port; Account = account; Password = password;
            RecordFormat = recordFormat; LiveFormat = liveFormat;
            // Starts empty and is filled after construction, one entry per resolution.
            ListSuffix = new List<ProxySuffix>();
        }
    }

    /// <summary>
    /// One resolution of a channel proxy and the suffix it is served under.
    /// </summary>
    public class ProxySuffix
    {
        /// <summary>
        /// Resolution is a number as stored. This code gives it no meaning.
        /// </summary>
        public int Resolution { get; set; }
        public string Suffix { get; set; }

        public ProxySuffix(int resolution, string suffix)
        {
            Resolution = resolution; Suffix = suffix;
        }
    }
}
