using System;
using System.Windows.Media;

namespace PlayBack.DB
{
    /// <summary>
    /// One device of the CMS database as the timeline lists it: its source (avmediaserver), its model (device_info)
    /// and type (its group's flags), and what the user may do with it. Channel is "/chN", "/ch0" for a recorder as a
    /// whole; MappingCH is -1 where the device has no place on a recorder.
    /// </summary>
    public class CameraData
    {
        public CameraData()
        {
            MappingCH = -1;
            Channel = "/ch1";
            Mac = "";
        }

        public int Device_id { get; set; }
        public string DeviceName { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Channel { get; set; }
        public int MappingCH { get; set; }
        public string Mac { get; set; }
        public string ModelName { get; set; }
        public bool IsNVR { get; set; }
        public bool IsDVR { get; set; }
        public bool IsStorageCamera { get; set; }
        public bool IsOtherCheck { get; set; }
        public bool CanPlayBack { get; set; }
        public bool CanBackup { get; set; }
        public ImageSource PreviewImage { get; set; }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}:{3}{4}", Device_id, DeviceName, IP, Port, Channel);
        }
    }

    /// <summary>
    /// A user's mark at a time of a device's recording; the device's address and account are filled from the camera
    /// list.
    /// </summary>
    public class Bookmarkdata
    {
        public int DeviceID { get; set; }
        public int UserID { get; set; }
        public DateTime Time { get; set; }
        public string DeviceName { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// A recorder's address and account.
    /// </summary>
    public class IPDevice
    {
        public string IP { get; set; }
        public int Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// One entry of a backup recorder's failover log: when, its type (FAILOVER) and comment (START or STOP), and the
    /// device it took over (Mac, IP, Port); BackupNVR is the recorder that holds the recording.
    /// </summary>
    public class NVRBackupDataFromNVR
    {
        public NVRBackupDataFromNVR(IPDevice nvr)
        {
            BackupNVR = nvr;
            Account = nvr.Account;
            Password = nvr.Password;
        }

        public DateTime Time { get; set; }
        public string Types { get; set; }
        public string Comment { get; set; }
        public string Mac { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public IPDevice BackupNVR { get; set; }

        public override string ToString()
        {
            return string.Format("{0:yyyy/MM/dd HH:mm:ss} {1} {2} {3}:{4} {5}", Time, Types, Comment, IP, Port, Mac);
        }
    }
}
