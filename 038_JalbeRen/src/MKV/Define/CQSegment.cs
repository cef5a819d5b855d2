/*
 * Top-level segment holding the segment info, the track list, clusters, cues, a seek head and
 * optional global and tag elements. Two sizing paths exist. The public CalculateSize starts from
 * zero and can reuse stored cluster sizes, while the override always recomputes every cluster.
 * Both paths sum Global1 (when set), Info, Track and the clusters, then pass the total to the
 * base.
 */
using System.Collections.Generic;

namespace JalbeRen.MKV.Define
{
    public class CQSegment : CQEbmlData
    {
        /// <summary>
        /// A new segment gets fresh Track, Info, Cues and MetaSeekInfo objects and an empty cluster
        /// list. Global1, GlobalElements and Tagging stay null.
        /// </summary>
        public CQSegment()
        {
            ID = "18-53-80-67";

            Track = new CQTrack();

            Info = new CQSegmentInfo("15-49-A9-66");

            Clusters = new List<CQCluster>();

            ForceSizeCount = 8;

            Cues = new CQCues();
            MetaSeekInfo = new CQMetaSeekInfo();
        }


        /// <summary>
        /// Only the cluster list is created; Info and Track must be assigned before either sizing
        /// path runs.
        /// </summary>
        public CQSegment(CQEbmlData data)
            : base(data)
        {
            Clusters = new List<CQCluster>();
        }

        public CQMetaSeekInfo MetaSeekInfo { get; set; }
        public CQGlobalElements Global1 { get; set; }
        public CQGlobalElements GlobalElements { get; set; }

        public CQSegmentInfo Info { get; set; }

        public CQTrack Track { get; set; }

        public CQTagging Tagging { get; set; }

        public List<CQCluster> Clusters { get; set; }

        public CQCues Cues { get; set; }

        /// <summary>
        /// With false, clusters are not recomputed and each one's stored RealSize is used as is;
        /// pass true to resize them first. A call with no argument through a CQSegment reference
        /// resolves to this method with false.
        /// </summary>
        public void CalculateSize(bool iscalca_clusters = false)
        {
            ulong s = 0;

            // Global1 is optional; when it is null, it adds nothing.
            if (Global1 != null)
            {
                Global1.CalculateSize();
                s += Global1.RealSize;
            }

            Info.CalculateSize();
            s += Info.RealSize;

            Track.CalculateSize();
            s += Track.RealSize;

            for (int x = 0; x < Clusters.Count; x++)
            {
                if (iscalca_clusters)
                {
                    Clusters[x].CalculateSize();
                }

                s += Clusters[x].RealSize;
            }

            base.CalculateSizeCore(s);
        }

        /// <summary>
        /// Unlike the public overload, this one starts from the incoming data and always recomputes
        /// every cluster.
        /// </summary>
        protected override void CalculateSizeCore(ulong data)
        {
            ulong s = data;

            if (Global1 != null)
            {
                Global1.CalculateSize();
                s += Global1.RealSize;
            }

            Info.CalculateSize();
            s += Info.RealSize;

            Track.CalculateSize();
            s += Track.RealSize;

            for (int x = 0; x < Clusters.Count; x++)
            {
                Clusters[x].CalculateSize();
                s += Clusters[x].RealSize;
            }

            base.CalculateSizeCore(s);
        }
    }
}
