using System.Collections.Generic;

namespace LorvoLio
{
    /// <summary>
    /// A CMS device (privilege_device) that events are logged against.
    /// </summary>
    public class Device
    {
        public int ID { get; set; }
        public string Name { get; set; }

        public Device(int id, string name)
        {
            ID = id;
            Name = name;
        }

        public override string ToString()
        {
            return "ID: " + ID + " Name: " + Name;
        }
    }

    /// <summary>
    /// The settings of one ALPR server (by its IP): the cameras it reads and the folders it keeps its pictures and
    /// videos in.
    /// </summary>
    public class ALPR_Config
    {
        public string AlprIP { get; set; }
        public List<LPR_Camera> ListCamera { get; set; }
        public string SnapshotFolder { get; set; }
        public string VideoFolder { get; set; }
        public string MemberFolder { get; set; }
        public string BusinessFolder { get; set; }
        public string BookedFolder { get; set; }

        public ALPR_Config(string alprIP)
        {
            AlprIP = alprIP;
            ListCamera = new List<LPR_Camera>();
            SnapshotFolder = VideoFolder = MemberFolder = BusinessFolder = BookedFolder = "";
        }
    }

    /// <summary>
    /// One camera of an ALPR server: its number on that server (ALPR_Ch) and the CMS device that shows it. ID is the
    /// stored row, -1 for a camera not stored yet; RTSP is the camera's address, FullRTSP its whole stream URL.
    /// </summary>
    public class LPR_Camera
    {
        public int ID { get; set; }
        public int ALPR_Ch { get; set; }
        public int DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string Description { get; set; }
        public string Site { get; set; }
        public string RTSP { get; set; }
        public string FullRTSP { get; set; }

        public LPR_Camera(int id, int alprCh, int deviceId, string deviceName, string description, string site, string rtsp, string fullRtsp)
        {
            ID = id;
            ALPR_Ch = alprCh;
            DeviceID = deviceId;
            DeviceName = deviceName;
            Description = description;
            Site = site;
            RTSP = rtsp;
            FullRTSP = fullRtsp;
        }
    }

    /// <summary>
    /// A camera as the ALPR server's state message lists it: "description:site:rtsp://...".
    /// </summary>
    public class LPR_Cam
    {
        public string Description { get; set; }
        public string Site { get; set; }
        public string RTSP { get; set; }
    }
}
