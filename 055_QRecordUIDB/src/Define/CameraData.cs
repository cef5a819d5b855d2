using System.Collections.Generic;
using System.IO;

namespace QRecordUIDB.Define
{
    /// <summary>
    /// A recorded camera: its device, its streams and where its recordings and play-file database are kept.
    /// </summary>
    public class CameraData
    {
        public IPDevice IPData { get; set; }
        public int Channel { get; set; }
        public List<CameraStreamData> Streams { get; set; }
        /// <summary>The play-file database (FileList/EventList) of this camera.</summary>
        public string DB_PlayFileManager { get; set; }
        public string RecordFolder { get; set; }
        public string SaveDir { get; set; }
        /// <summary>The last snapshot of the camera, as the recorder keeps it.</summary>
        public MemoryStream SnapshotRaw { get; set; }
        /// <summary>Set for a camera recorded for a failover source; null otherwise.</summary>
        public CQFOS_CameraData FOS_CameraData { get; set; }
        public bool IsManualRemove { get; set; }
        public bool IsAlreadyAddRecord { get; set; }
        public bool IsAddReocrd { get; set; }
        public bool IsEdgeRecord { get; set; }

        public CameraData()
        {
            this.IPData = new IPDevice();
            this.Streams = new List<CameraStreamData>();
        }

        /// <summary>
        /// A copy with its own stream list holding the same streams, so that streams can be taken out of the copy.
        /// </summary>
        public CameraData(CameraData src)
        {
            this.IPData = src.IPData;
            this.Channel = src.Channel;
            this.Streams = new List<CameraStreamData>(src.Streams);
            this.DB_PlayFileManager = src.DB_PlayFileManager;
            this.RecordFolder = src.RecordFolder;
            this.SaveDir = src.SaveDir;
            this.SnapshotRaw = src.SnapshotRaw;
            this.FOS_CameraData = src.FOS_CameraData;
            this.IsManualRemove = src.IsManualRemove;
            this.IsAlreadyAddRecord = src.IsAlreadyAddRecord;
            this.IsAddReocrd = src.IsAddReocrd;
            this.IsEdgeRecord = src.IsEdgeRecord;
        }
    }

    /// <summary>
    /// Where a camera recorded for a failover source comes from: its mapping row, the source's device and the source.
    /// </summary>
    public class CQFOS_CameraData
    {
        public int DeviceID { get; set; }
        public int RecordInfo_ID { get; set; }
        public int Source_ID { get; set; }
    }

    /// <summary>
    /// The device of a camera as the recording database holds it.
    /// </summary>
    public class IPDevice
    {
        public int Key { get; set; }
        public string Name { get; set; }
        public string Company { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
    }
}
