using AxVideoDecoderLib;
using System;
using System.Data;
using System.Windows.Forms;

namespace RallaFen
{
    /// <summary>
    /// One pane of the live wall: its device rows, its decoder in its panel, where it stands in the grid and its
    /// play state.
    /// </summary>
    public class ChannelVDPlay
    {
        public string strDeviceId;
        public string strDeviceName;
        public string strDeviceBackupId;
        public string strStreamSource;
        public CustomPanel pVD;
        public AxVideoDecoderObj DVObj;
        public TableLayoutPanel tlpSub;
        public int iTableX;
        public int iTableY;
        public int iRootTableX;
        public int iRootTableY;
        public int iChannel;
        /// <summary>
        /// The decoder's title index: the channel number minus one, never below zero.
        /// </summary>
        public int index;
        public DataRow drOriginChInfo;
        public DataRow drBackupChInfo;
        public bool bNeedPlay;
        public bool bIsPlayBackup;
        /// <summary>
        /// Set by the first live info after the stream was opened, whatever it says.
        /// </summary>
        public bool bIsAlive;
        public bool bCoverNeedShowLive;
        public DateTime dtOpenTime;
        public Uri uRTSPPath;
    }
}
