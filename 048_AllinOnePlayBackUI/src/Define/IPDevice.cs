using System.Collections.Generic;

namespace AllinOnePlayBack.Define
{
    /// <summary>
    /// One channel of a recorder as the CMS database lists it (the recorder itself is its channel 0).
    /// </summary>
    public class IPDevice
    {
        public int DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public int Channel { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// A recorder entry of the device list: its lowest channel, with the other channels in Sub.
    /// </summary>
    public class IPDeviceItem : IPDevice
    {
        public IPDeviceItem(IPDevice device)
        {
            DeviceID = device.DeviceID;
            DeviceName = device.DeviceName;
            IP = device.IP;
            Port = device.Port;
            Channel = device.Channel;
            Account = device.Account;
            Password = device.Password;
            Sub = new List<IPDeviceItem>();
        }

        public List<IPDeviceItem> Sub { get; set; }
    }

    /// <summary>
    /// One channel checkbox of the backup window; it shows its name.
    /// </summary>
    public class CQBackupChannelData
    {
        private string m_Name;

        public CQBackupChannelData(string name, bool isbackup)
        {
            m_Name = name;
            IsBackup = isbackup;
        }

        public bool IsBackup { get; set; }

        public override string ToString()
        {
            return m_Name;
        }
    }
}
