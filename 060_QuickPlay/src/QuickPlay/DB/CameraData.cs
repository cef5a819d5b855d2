using System.Windows.Media;

namespace QuickPlay.DB
{
    /// <summary>
    /// A camera or recorder channel of the CMS database. Channel is the source's "/chN" ("/ch0" is a recorder itself).
    /// </summary>
    public class CameraData
    {
        public int Device_id { get; set; }
        public string DeviceName { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Channel { get; set; }
        public string Mac { get; set; }
        public bool IsNVR { get; set; }
        public ImageSource PreviewImage { get; set; }
    }

    /// <summary>
    /// A device of a group, before its source is read.
    /// </summary>
    public class CameraData1
    {
        public CameraData1(int device_id, string devicename)
        {
            Device_id = device_id;
            DeviceName = devicename;
        }

        public int Device_id { get; set; }
        public string DeviceName { get; set; }
    }
}
