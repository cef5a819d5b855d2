using AxVideoDecoderLib;
using System;
using System.Data;
using System.Windows.Forms;

namespace QuaviDor
{
    /// <summary>
    /// One pane of the block: the device it shows, its decoder on its panel, its place in the grid, and whether it
    /// plays its own source or its backup.
    /// </summary>
    public class ChannelVDPlay
    {
        public string strDeviceId;
        public string strDeviceName;
        public string strDeviceBackupId;
        public string strStreamSource;

        public Panel pVD;
        public AxVideoDecoderObj DVObj;

        public DataRow drOriginChInfo;
        public DataRow drBackupChInfo;

        public int iTableX;
        public int iTableY;
        public int iChannel;

        public bool bNeedPlay;
        public bool bIsPlayBackup;
        public bool bCoverNeedShowLive;

        public Uri uRTSPPath;
    }
}
