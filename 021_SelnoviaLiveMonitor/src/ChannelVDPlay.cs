using System;
using System.Data;
using System.Windows.Forms;
using AxVideoDecoderLib;

namespace SelnoviaLiveMonitor
{
    /// <summary>
    /// One cell of the live grid: its panel and decoder, the device row it shows (or its backup's row) and the state of
    /// its play.
    /// </summary>
    public class ChannelVDPlay
    {
        public Panel pVD;
        public DataRow drOriginChInfo;
        public DataRow drBackupChInfo;
        public string strDeviceBackupId;
        public int iTableX;
        public int iTableY;
        public int iChannel;
        public string strDeviceId;
        public string strDeviceName;
        public bool bNeedPlay;
        public bool bIsPlayBackup;
        public AxVideoDecoderObj DVObj;
        public string strStreamSource;
        public bool bCoverNeedShowLive;
        public Uri uRTSPPath;
    }
}
