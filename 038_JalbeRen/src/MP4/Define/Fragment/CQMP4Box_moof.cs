using System.Collections.Generic;

namespace JalbeRen.MP4.Define.Fragment
{
    /// <summary>
    /// Boxes of fragmented files, read only: movie extends (mvex/trex) and movie fragments
    /// (moof/mfhd/traf/tfhd/trun/tfxd).
    /// </summary>
    public class CQMP4Box_mvex : CQMP4Box
    {
        public CQMP4Box_mvex(CQMP4Box box)
            : base(box)
        {
        }

        public CQMP4Box_trex trex { get; set; }
    }

    /// <summary>
    /// Defaults for the samples of one track's fragments.
    /// </summary>
    public class CQMP4Box_trex : CQMP4BoxFull
    {
        public CQMP4Box_trex(CQMP4Box box)
            : base(box)
        {
        }

        public uint TrackID { get; set; }
        public uint SampleDescriptionIndex { get; set; }
        public uint SampleDuration { get; set; }
        public uint SampleSize { get; set; }
        public uint SampleFlags { get; set; }
    }

    public class CQMP4Box_moof : CQMP4Box
    {
        public CQMP4Box_moof(CQMP4Box box)
            : base(box)
        {
        }

        public CQMP4Box_mfhd mfhd { get; set; }
        /// <summary>
        /// One traf is kept per fragment.
        /// </summary>
        public CQMP4Box_traf traf { get; set; }
    }

    public class CQMP4Box_mfhd : CQMP4BoxFull
    {
        public CQMP4Box_mfhd(CQMP4Box box)
            : base(box)
        {
        }

        public uint SequenceNumber { get; set; }
    }

    public class CQMP4Box_traf : CQMP4Box
    {
        public CQMP4Box_traf(CQMP4Box box)
            : base(box)
        {
        }

        public CQMP4Box_tfhd tfhd { get; set; }
        public CQMP4Box_turn turn { get; set; }
        /// <summary>
        /// Holds the uuid box read as tfxd.
        /// </summary>
        public CQMP4Box_tfxd uuid { get; set; }
    }

    public class CQMP4Box_tfhd : CQMP4BoxFull
    {
        public CQMP4Box_tfhd(CQMP4Box box)
            : base(box)
        {
        }

        public uint TrackID { get; set; }
        public uint SampleDescriptionIndex { get; set; }
        public uint DefaultSampleDuration { get; set; }
        public uint DefaultSampleSize { get; set; }
        public uint DefaultSampleFlags { get; set; }
    }

    /// <summary>
    /// Track fragment run (trun).
    /// </summary>
    public class CQMP4Box_turn : CQMP4BoxFull
    {
        /// <summary>
        /// Per-sample size and composition time offset.
        /// </summary>
        public class TableData
        {
            public uint Size { get; set; }
            public uint CompositionTimeOffset { get; set; }
        }

        public CQMP4Box_turn(CQMP4Box box)
            : base(box)
        {
            Table = new List<TableData>();
        }

        public uint SampleCount { get; set; }
        public uint DataOffset { get; set; }
        public uint FirstSampleFlags { get; set; }
        public List<TableData> Table { get; set; }
    }

    /// <summary>
    /// Fragment decode time, stored in a uuid box.
    /// </summary>
    public class CQMP4Box_tfxd : CQMP4BoxFull
    {
        public CQMP4Box_tfxd(CQMP4Box box)
            : base(box)
        {
        }
    }
}
