using AxVideoDecoderLib;
using System;
using System.Data;
using System.Windows.Forms;

namespace FixedMonitor
{
    /// <summary>
    /// One cell of the layout: its device rows, its decoder (and the HD decoder of a double-click) in its panel, where it
    /// stands in the grid, its play state and, for an event-monitor cell, how long the event has played.
    /// </summary>
    public class ChannelVDPlay
    {
        public string strDeviceId;
        public string strDeviceName;
        public string strDeviceBackupId;
        public string strStreamSource;
        public Panel pVD;
        public AxVideoDecoderObj DVObj;
        public AxVideoDecoderObj dvObjHigh;
        public TableLayoutPanel tlpSub;
        public int iTableX;
        public int iTableY;
        public int iRootTableX;
        public int iRootTableY;
        public int iChannel;
        /// <summary>
        /// Timer ticks (seconds) the current event has played in an event-monitor cell.
        /// </summary>
        public int iEventSecs;
        public DataRow drOriginChInfo;
        public DataRow drBackupChInfo;
        public bool bNeedPlay;
        public bool bIsPlayBackup;
        public bool bCoverNeedShowLive;
        public bool bIsEventMonitor;
        /// <summary>
        /// An event-monitor cell with no event playing.
        /// </summary>
        public bool bIsPause;
        public Uri uRTSPPath;
    }
}
