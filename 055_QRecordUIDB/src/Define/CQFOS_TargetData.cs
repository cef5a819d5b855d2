using System.Collections.ObjectModel;
using QRecordUIDB.FOS;

namespace QRecordUIDB.Define
{
    /// <summary>
    /// The failover server (FOS) this recorder is backed up by.
    /// </summary>
    public class CQFOS_TargetData
    {
        public string IP { get; set; }
        public int Port { get; set; }
        public int SourceID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A recorder this failover server backs up: where it is, the cameras taken over from it and the check
    /// that watches it.
    /// </summary>
    public class CQFos_Source
    {
        public int RowID { get; set; }
        public string SourceIP { get; set; }
        public int SourcePort { get; set; }
        public ObservableCollection<CameraData> Cameras { get; set; }
        public CQFOS_Check Check { get; set; }

        public CQFos_Source()
        {
            this.Cameras = new ObservableCollection<CameraData>();
        }
    }

    /// <summary>
    /// A channel of an EagleEyes live source: its high and low resolution URLs.
    /// </summary>
    public class CQEagleEyesDeviceData
    {
        public string SourceURL_L { get; set; }
        public string SourceURL_H { get; set; }
        public int Channel { get; set; }
    }

    /// <summary>
    /// The RTSP proxy server: whether it runs, and its proxies as the CMS database lists them.
    /// </summary>
    public class CQProxyServer
    {
        public bool IsEnable { get; set; }
        public System.Collections.Generic.List<CQProxyServerData> Proxys { get; set; }
    }

    /// <summary>
    /// A device's proxy (a proxy_server row): where it serves the device's streams.
    /// </summary>
    public class CQProxyServerData
    {
        public int DeviceID { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
    }
}
