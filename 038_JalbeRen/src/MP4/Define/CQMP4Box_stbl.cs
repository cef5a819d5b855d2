using System.Collections.Generic;

namespace JalbeRen.MP4.Define
{
    /// <summary>
    /// Sample table. A new one uses 64-bit chunk offsets (co64).
    /// </summary>
    public class CQMP4Box_stbl : CQMP4Box
    {
        /// <summary>
        /// A new table gets co64 and no stco, so offsets are written 64-bit.
        /// </summary>
        public CQMP4Box_stbl()
            : base("stbl")
        {
            stsd = new CQMP4Box_stsd();
            stts = new CQMP4Box_stts();
            stss = new CQMP4Box_stss();
            stsc = new CQMP4Box_stsc();
            stsz = new CQMP4Box_stsz();
            co64 = new CQMP4Box_co64();
        }

        public CQMP4Box_stbl(CQMP4Box box)
            : base(box)
        {
        }

        public CQMP4Box_stsd stsd { get; set; }
        public CQMP4Box_stts stts { get; set; }
        public CQMP4Box_stss stss { get; set; }
        public CQMP4Box_stsc stsc { get; set; }
        public CQMP4Box_stsz stsz { get; set; }
        public CQMP4Box_stco stco { get; set; }
        public CQMP4Box_co64 co64 { get; set; }

        protected override ulong CalculatePayload()
        {
            // Both offset boxes are added when both are set. A new table sets only co64.
            return SizeOf(stsd) + SizeOf(stts) + SizeOf(stss) + SizeOf(stsc) + SizeOf(stsz) + SizeOf(stco) + SizeOf(co64);
        }
    }

    /// <summary>
    /// Sample descriptions; the writer puts out one entry, avc1 before hvc1, and mp4a is only read.
    /// </summary>
    public class CQMP4Box_stsd : CQMP4BoxFull
    {
        public CQMP4Box_stsd()
            : base("stsd")
        {
        }

        public CQMP4Box_stsd(CQMP4Box box)
            : base(box)
        {
        }

        public uint Entries { get; set; }
        public CQMP4Box_avc1 avc1 { get; set; }
        public CQMP4Box_hvc1 hvc1 { get; set; }
        public CQMP4Box_mp4a mp4a { get; set; }

        protected override ulong CalculatePayload()
        {
            // The 4 is the entry count. Only one entry is counted: avc1 when set, otherwise hvc1.
            // mp4a is never counted.
            return 4 + (avc1 != null ? SizeOf(avc1) : SizeOf(hvc1));
        }
    }

    /// <summary>
    /// Time to sample: runs of samples with the same duration.
    /// </summary>
    public class CQMP4Box_stts : CQMP4BoxFull
    {
        public class TableData
        {
            public TableData(uint count, uint duration)
            {
                Count = count;
                Duration = duration;
            }

            public uint Count { get; set; }
            public uint Duration { get; set; }
        }

        public CQMP4Box_stts()
            : base("stts")
        {
            Table = new List<TableData>();
        }

        public CQMP4Box_stts(CQMP4Box box)
            : base(box)
        {
            Table = new List<TableData>();
        }

        public uint Entries { get; set; }
        public List<TableData> Table { get; set; }

        protected override ulong CalculatePayload()
        {
            // The 4 is the entry count. Each run adds 4-byte count and duration. The size follows
            // Table.Count, not Entries. Three runs: 4 + 24 = 28.
            return 4 + 8 * (ulong)Table.Count;
        }
    }

    /// <summary>
    /// Sync samples: 1-based numbers of the key frames.
    /// </summary>
    public class CQMP4Box_stss : CQMP4BoxFull
    {
        public CQMP4Box_stss()
            : base("stss")
        {
            Table = new List<uint>();
        }

        public CQMP4Box_stss(CQMP4Box box)
            : base(box)
        {
            Table = new List<uint>();
        }

        public uint Entries { get; set; }
        public List<uint> Table { get; set; }

        protected override ulong CalculatePayload()
        {
            // 4 bytes per key-frame number. Entries is not consulted.
            return 4 + 4 * (ulong)Table.Count;
        }
    }

    /// <summary>
    /// Sample to chunk: from FirstChunk on, each chunk holds SamplePerChunk samples.
    /// </summary>
    public class CQMP4Box_stsc : CQMP4BoxFull
    {
        public class TableData
        {
            public TableData()
            {
            }

            public TableData(uint firstchunk, uint samplesperchunk, uint sampledescriptionid)
            {
                FirstChunk = firstchunk;
                SamplePerChunk = samplesperchunk;
                SampleDescriptionID = sampledescriptionid;
            }

            public uint FirstChunk { get; set; }
            public uint SamplePerChunk { get; set; }
            public uint SampleDescriptionID { get; set; }
        }

        public CQMP4Box_stsc()
            : base("stsc")
        {
            Table = new List<TableData>();
        }

        public CQMP4Box_stsc(CQMP4Box box)
            : base(box)
        {
            Table = new List<TableData>();
        }

        public uint Entries { get; set; }
        public List<TableData> Table { get; set; }

        protected override ulong CalculatePayload()
        {
            // Each entry is three 4-byte fields. Two entries: 4 + 24 = 28.
            return 4 + 12 * (ulong)Table.Count;
        }
    }

    /// <summary>
    /// Sample sizes: one size for all (SampleSize) or one per sample (Table).
    /// </summary>
    public class CQMP4Box_stsz : CQMP4BoxFull
    {
        public CQMP4Box_stsz()
            : base("stsz")
        {
            Table = new List<uint>();
        }

        public CQMP4Box_stsz(CQMP4Box box)
            : base(box)
        {
            Table = new List<uint>();
        }

        public uint SampleSize { get; set; }
        public uint Entries { get; set; }
        public List<uint> Table { get; set; }

        protected override ulong CalculatePayload()
        {
            // SampleSize and the count, then 4 bytes per Table item, counted whatever SampleSize
            // holds. With 100 per-sample sizes: 8 + 400 = 408.
            return 4 + 4 + 4 * (ulong)Table.Count;
        }
    }

    /// <summary>
    /// 32-bit chunk offsets; only built from a parsed box.
    /// </summary>
    public class CQMP4Box_stco : CQMP4BoxFull
    {
        public CQMP4Box_stco(CQMP4Box box)
            : base(box)
        {
            Table = new List<uint>();
        }

        public uint Entries { get; set; }
        public List<uint> Table { get; set; }

        protected override ulong CalculatePayload()
        {
            return 4 + 4 * (ulong)Table.Count;
        }
    }

    public class CQMP4Box_co64 : CQMP4BoxFull
    {
        public CQMP4Box_co64()
            : base("co64")
        {
            Table = new List<ulong>();
        }

        public CQMP4Box_co64(CQMP4Box box)
            : base(box)
        {
            Table = new List<ulong>();
        }

        public uint Entries { get; set; }
        public List<ulong> Table { get; set; }

        protected override ulong CalculatePayload()
        {
            // 8 bytes per chunk offset. Two chunks: 4 + 16 = 20.
            return 4 + 8 * (ulong)Table.Count;
        }
    }
}
