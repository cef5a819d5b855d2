using System;

namespace EventMonitorCommon.Define
{
    /// <summary>
    /// The live preview of one event: whether EventLivePreviewVD may still open it, and where its snapshot is saved.
    /// </summary>
    public class PreviewLiveData
    {
        public bool CanOpen { get; set; }
        public String SnapshotFolder { get; set; }
        public String SnapshotFullname { get; set; }
    }
}
