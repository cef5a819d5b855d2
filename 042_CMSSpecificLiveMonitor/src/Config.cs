/*
 * Plain data holders: Device carries the connection settings and type flags of one video source,
 * and Event carries one logged occurrence with its icon, device and snapshot location. Both are
 * filled through their constructors and do not implement INotifyPropertyChanged, so a WPF view
 * bound to them will not see later property edits.
 */
using System;
using System.Windows;
using System.Data.SqlClient;
using System.Windows.Media.Imaging;
using System.Security.Cryptography;

namespace CMS_SpecificLiveMonitor
{
    public class Device
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public int Channel { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IsNVR { get; set; }
        public bool IsDVR { get; set; }
        public bool IsPTZ { get; set; }
        public bool IsCustomDevice { get; set; }
        public string Profile { get; set; }
        public string Path { get; set; }

        /// <summary>
        /// The args parameter (the twelfth argument) is stored in Profile, not in a property of its
        /// own name, so callers supplying a profile value must pass it in that position.
        /// </summary>
        public Device(int id, string name, string ip, int port, int channel, string userName, string password, bool isNVR, bool isDVR, bool isPTZ, bool isCustomDevice, string args, string path)
        {
            ID = id;
            Name = name;
            IP = ip;
            Port = port;
            Channel = channel;
            UserName = userName;
            Password = password;
            IsNVR = isNVR;
            IsDVR = isDVR;
            IsPTZ = isPTZ;
            IsCustomDevice = isCustomDevice;
            Profile = args;
            Path = path;
        }
    }
    public class Event
    {
        public int Id { get; set; }
        public int LogID { get; set; }
        public int TypeID { get; set; }
        public string Type { get; set; }
        public BitmapImage Icon { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string Time { get; set; }
        public string Description { get; set; }
        public string SnapshotPath { get; set; }

        public Event(int id, int logID, int typeID, string type, BitmapImage icon, string deviceId, string deviceName, string time, string snapshotPath)
        {
            Id = id;
            LogID = logID;
            TypeID = typeID;
            Type = type;
            Icon = icon;
            DeviceId = deviceId;
            DeviceName = deviceName;
            Time = time;
            // Description is derived rather than passed in: deviceName "Cam1" and time "10:02"
            // give "Cam1\n10:02", a two-line text. Setting DeviceName or Time later does not
            // rebuild it.
            Description = deviceName + "\n" + time;
            SnapshotPath = snapshotPath;
        }
    }
}
