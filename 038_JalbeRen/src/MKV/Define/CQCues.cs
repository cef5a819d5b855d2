/*
 * Builds the cue index: a Cues element holds cue points, and each cue point pairs a Time with a
 * track position. Sizes are computed bottom-up, and each level passes its sum to the base class. A
 * track position sums CueTrack and CueClusterPosition, a cue point sums Time and its position, and
 * Cues sums every cue point. The parameterless constructors create the children. The data
 * constructors create only the lists, so a parsed element needs its children assigned before
 * ToString or sizing.
 */
using System.Collections.Generic;

namespace JalbeRen.MKV.Define
{
    public class CQCues : CQEbmlData
    {
        /// <summary>
        /// Created with its own ID but not counted in the Cues payload, which sums only the cue
        /// points.
        /// </summary>
        public CQEbmlData_UINT32 ChapterTimeStart { get; set; }

        public CQCues()
        {
            ID = "1C-53-BB-6B";

            ForceSizeCount = 8;

            CuePoints = new List<CQCuePoint>();

            ChapterTimeStart = new CQEbmlData_UINT32("91");
        }


        public CQCues(CQEbmlData data)
            : base(data)
        {
            CuePoints = new List<CQCuePoint>();
        }

        public List<CQCuePoint> CuePoints { get; set; }

        /// <summary>
        /// An empty CuePoints list passes data to the base unchanged.
        /// </summary>
        protected override void CalculateSizeCore(ulong data)
        {
            ulong s = data;

            for (int x = 0; x < CuePoints.Count; x++)
            {
                CuePoints[x].CalculateSize();
                s += CuePoints[x].RealSize;
            }

            base.CalculateSizeCore(s);
        }
    }

    public class CQCuePoint : CQEbmlData
    {
        public CQCuePoint()
        {
            ID = "BB";

            Time = new CQEbmlData_UINT32("B3");

            TrackPosition = new CQCueTrackPosition();
        }


        public CQCuePoint(CQEbmlData data)
            : base(data)
        {
        }

        public CQEbmlData_UINT32 Time { get; set; }
        public CQCueTrackPosition TrackPosition { get; set; }

        public override string ToString()
        {
            return string.Format("Time:{0} {1}", Time.Value, TrackPosition.ToString());
        }

        /// <summary>
        /// Both children are dereferenced without null checks, so a cue point built from data needs
        /// Time and TrackPosition set first.
        /// </summary>
        protected override void CalculateSizeCore(ulong data)
        {
            ulong s = data;

            Time.CalculateSize();
            s += Time.RealSize;

            TrackPosition.CalculateSize();
            s += TrackPosition.RealSize;

            base.CalculateSizeCore(s);
        }
    }

    public class CQCueTrackPosition : CQEbmlData
    {
        public CQCueTrackPosition()
        {
            ID = "B7";

            CueTrack = new CQEbmlData_UINT32("F7");

            CueClusterPosition = new CQEbmlData_UINT32("F1");

            // Created alongside the other two children, but only CueTrack and CueClusterPosition
            // are summed below.
            CueRelativePosition = new CQEbmlData_UINT32("F0");
        }


        public CQCueTrackPosition(CQEbmlData data)
            : base(data)
        {
        }

        public CQEbmlData_UINT32 CueTrack { get; set; }
        public CQEbmlData_UINT32 CueClusterPosition { get; set; }
        public CQEbmlData_UINT32 CueRelativePosition { get; set; }
        
        /// <summary>
        /// Shows the track number and cluster position values only.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Track:{0} Position:{1}", CueTrack.Value, CueClusterPosition.Value);
        }

        protected override void CalculateSizeCore(ulong data)
        {
            ulong s = data;

            CueTrack.CalculateSize();
            s += CueTrack.RealSize;

            CueClusterPosition.CalculateSize();
            s += CueClusterPosition.RealSize;

            base.CalculateSizeCore(s);
        }
    }
}
