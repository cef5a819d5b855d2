using System;

namespace QRecordComponent.DB.Define
{
    /// <summary>
    /// One row of FileList: a recording file of a stream and its span.
    /// </summary>
    public class CQPlayFileMangerData
    {
        public enum CanDeleteStates { No = 0, Yes, CantBeDelete }
        /// <summary>
        /// None: recorded continuously; EventRecord: recorded in event mode, kept when an event falls within its
        /// PreTime/PostTime window; NoEvent: an event-mode file without one (no longer listed, deletable).
        /// </summary>
        public enum EventRecordStates { None = 0, EventRecord, NoEvent }
        public enum MelbetraEdgeTypes { None = 0, Origin, MKVAllInOne }

        public int StreamKey { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public string File { get; set; }
        public bool IsRecording { get; set; }
        public CanDeleteStates CanDeleteState { get; set; }
        public EventRecordStates EventRecordState { get; set; }
        public int PreTime { get; set; }
        public int PostTime { get; set; }
        public string PreviewSnapshotDB { get; set; }
        public MelbetraEdgeTypes MelbetraEdge { get; set; }

        public CQPlayFileMangerData()
        {
        }

        public CQPlayFileMangerData(int streamkey, DateTime begin, DateTime end, string file, bool isrecording)
        {
            this.StreamKey = streamkey;
            this.Begin = begin;
            this.End = end;
            this.File = file;
            this.IsRecording = isrecording;
        }

        public CQPlayFileMangerData(CQPlayFileMangerData src)
            : this(src.StreamKey, src.Begin, src.End, src.File, src.IsRecording)
        {
            this.CanDeleteState = src.CanDeleteState;
            this.EventRecordState = src.EventRecordState;
            this.PreTime = src.PreTime;
            this.PostTime = src.PostTime;
            this.PreviewSnapshotDB = src.PreviewSnapshotDB;
            this.MelbetraEdge = src.MelbetraEdge;
        }

        public override string ToString()
        {
            return string.Format("Begin: {0} End: {1} File: {2}", Begin.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo), End.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo), File);
        }
    }
}
