using System;
using System.Collections.Generic;

namespace JalbeRen.MP4.Define
{
    /// <summary>
    /// A track. A new one holds a video track's whole box tree, ready to be filled in; the writer
    /// puts out tkhd and mdia, and edts is only read.
    /// </summary>
    public class CQMP4Box_trak : CQMP4Box
    {
        /// <summary>
        /// edts is not built and not counted, so a read edts is dropped from the size.
        /// </summary>
        public CQMP4Box_trak()
            : base("trak")
        {
            tkhd = new CQMP4Box_tkhd();
            mdia = new CQMP4Box_mdia();
        }

        public CQMP4Box_trak(CQMP4Box box)
            : base(box)
        {
        }

        public CQMP4Box_tkhd tkhd { get; set; }
        public CQMP4Box_edts edts { get; set; }
        public CQMP4Box_mdia mdia { get; set; }

        protected override ulong CalculatePayload()
        {
            return SizeOf(tkhd) + SizeOf(mdia);
        }
    }

    public class CQMP4Box_tkhd : CQMP4BoxFull
    {
        /// <summary>
        /// Bits of the tkhd flags; they may be combined.
        /// </summary>
        public enum EnumFlag
        {
            TrackIsEnabled = 0x01,
            TrackInMovie = 0x02,
            TrackInPreview = 0x04,
            TrackAspectRatioIsAvailable = 0x08,
        }

        public CQMP4Box_tkhd()
            : base("tkhd")
        {
            Creationtime = Modificationtime = DateTime.Now;
            Reserved0 = new byte[4];
            Reserved1 = new byte[8];
            Reserved2 = new byte[2];
            Matrix = UnityMatrix();
        }

        public CQMP4Box_tkhd(CQMP4Box box)
            : base(box)
        {
        }

        public DateTime Creationtime { get; set; }
        public DateTime Modificationtime { get; set; }
        public uint TrackID { get; set; }
        public byte[] Reserved0 { get; set; }
        public TimeSpan Duration { get; set; }
        public byte[] Reserved1 { get; set; }
        public ushort Layer { get; set; }
        public ushort AlternateGroup { get; set; }
        public double Volume { get; set; }
        public byte[] Reserved2 { get; set; }
        public byte[] Matrix { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        protected override ulong CalculatePayload()
        {
            // Times and duration are 4 bytes each, the 32-bit layout. Layer, alternate group and
            // volume take 2 bytes each, and width and height 4 bytes each. With the default arrays
            // and a 36-byte matrix: 4+4+4+4+4+8+2+2+2+2+36+4+4 = 80.
            return 4 + 4 + 4 + (ulong)Reserved0.Length + 4 + (ulong)Reserved1.Length + 2 + 2 + 2
                + (ulong)(Reserved2.Length + Matrix.Length) + 4 + 4;
        }
    }

    public class CQMP4Box_edts : CQMP4Box
    {
        public CQMP4Box_edts(CQMP4Box box)
            : base(box)
        {
        }

        public CQMP4Box_elst elst { get; set; }
    }

    public class CQMP4Box_elst : CQMP4BoxFull
    {
        public class TableData
        {
            public uint SegmentDuration { get; set; }
            public uint MediaTime { get; set; }
            public uint MediaRate { get; set; }
        }

        public CQMP4Box_elst(CQMP4Box box)
            : base(box)
        {
            Table = new List<TableData>();
        }

        public uint EntryCount { get; set; }
        public List<TableData> Table { get; set; }
    }

    public class CQMP4Box_mdia : CQMP4Box
    {
        public CQMP4Box_mdia()
            : base("mdia")
        {
            mdhd = new CQMP4Box_mdhd();
            // A new media box is always a video track.
            hdlr = new CQMP4Box_hdlr("vide");
            minf = new CQMP4Box_minf();
        }

        public CQMP4Box_mdia(CQMP4Box box)
            : base(box)
        {
        }

        public CQMP4Box_mdhd mdhd { get; set; }
        public CQMP4Box_hdlr hdlr { get; set; }
        public CQMP4Box_minf minf { get; set; }

        protected override ulong CalculatePayload()
        {
            return SizeOf(mdhd) + SizeOf(hdlr) + SizeOf(minf);
        }
    }

    public class CQMP4Box_mdhd : CQMP4BoxFull
    {
        public CQMP4Box_mdhd()
            : base("mdhd")
        {
            Creationtime = Modificationtime = DateTime.Now;
            // 1000 units per second, so one unit is a millisecond.
            TimeScale = 1000;
            // "und", three 5-bit letters less 0x60.
            Language = new byte[] { 0x55, 0xC4 };
            PreDefined = new byte[2];
        }

        public CQMP4Box_mdhd(CQMP4Box box)
            : base(box)
        {
        }

        public DateTime Creationtime { get; set; }
        public DateTime Modificationtime { get; set; }
        public uint TimeScale { get; set; }
        public TimeSpan Duration { get; set; }
        public byte[] Language { get; set; }
        public byte[] PreDefined { get; set; }

        protected override ulong CalculatePayload()
        {
            // Times, time scale and duration are 4 bytes each. With the default arrays: 16 + 2 + 2
            // = 20.
            return 4 + 4 + 4 + 4 + (ulong)(Language.Length + PreDefined.Length);
        }
    }

    public class CQMP4Box_hdlr : CQMP4BoxFull
    {
        public CQMP4Box_hdlr(string handlerType)
            : base("hdlr")
        {
            HandlerType = handlerType;
            PreDefined = new byte[4];
            Reserved = new byte[12];
            Name = "";
        }

        public CQMP4Box_hdlr(CQMP4Box box)
            : base(box)
        {
        }

        public byte[] PreDefined { get; set; }
        public string HandlerType { get; set; }
        public byte[] Reserved { get; set; }
        public string Name { get; set; }

        protected override ulong CalculatePayload()
        {
            // The name is followed by a terminating zero byte.
            return (ulong)PreDefined.Length + SizeOf(HandlerType) + (ulong)Reserved.Length + SizeOf(Name) + 1;
        }
    }

    /// <summary>
    /// Media information; the writer puts out vmhd (when set), dinf and stbl.
    /// </summary>
    public class CQMP4Box_minf : CQMP4Box
    {
        public CQMP4Box_minf()
            : base("minf")
        {
            dinf = new CQMP4Box_dinf();
            stbl = new CQMP4Box_stbl();
        }

        public CQMP4Box_minf(CQMP4Box box)
            : base(box)
        {
        }

        public CQMP4Box_vmhd vmhd { get; set; }
        public CQMP4Box_smhd smhd { get; set; }
        public CQMP4Box_dinf dinf { get; set; }
        public CQMP4Box_stbl stbl { get; set; }

        protected override ulong CalculatePayload()
        {
            // smhd is never counted, even when set. A new minf has no vmhd.
            return SizeOf(vmhd) + SizeOf(dinf) + SizeOf(stbl);
        }
    }

    public class CQMP4Box_vmhd : CQMP4BoxFull
    {
        public CQMP4Box_vmhd()
            : base("vmhd")
        {
            // The standard fixes the vmhd flags at 1.
            Flags = 1;
            OPcolor = new byte[6];
        }

        public CQMP4Box_vmhd(CQMP4Box box)
            : base(box)
        {
        }

        public ushort GraphicsMode { get; set; }
        public byte[] OPcolor { get; set; }

        protected override ulong CalculatePayload()
        {
            // Graphics mode plus three 2-byte colour values: 2 + 6 = 8.
            return 2 + (ulong)OPcolor.Length;
        }
    }

    public class CQMP4Box_smhd : CQMP4BoxFull
    {
        public CQMP4Box_smhd(CQMP4Box box)
            : base(box)
        {
        }

        public ushort Balance { get; set; }
        public byte[] Reserved { get; set; }
    }

    public class CQMP4Box_dinf : CQMP4Box
    {
        public CQMP4Box_dinf()
            : base("dinf")
        {
            dref = new CQMP4Box_dref();
        }

        public CQMP4Box_dinf(CQMP4Box box)
            : base(box)
        {
        }

        public CQMP4Box_dref dref { get; set; }

        protected override ulong CalculatePayload()
        {
            return SizeOf(dref);
        }
    }

    public class CQMP4Box_dref : CQMP4BoxFull
    {
        public CQMP4Box_dref()
            : base("dref")
        {
            // Matches the single url child that is counted below.
            Entries = 1;
            url = new CQMP4Box_url();
        }

        public CQMP4Box_dref(CQMP4Box box)
            : base(box)
        {
        }

        public uint Entries { get; set; }
        public CQMP4Box_url url { get; set; }

        protected override ulong CalculatePayload()
        {
            // The 4 is the entry count.
            return 4 + SizeOf(url);
        }
    }

    /// <summary>
    /// Data reference; flag 1 means the media data is in this file.
    /// </summary>
    public class CQMP4Box_url : CQMP4BoxFull
    {
        public CQMP4Box_url()
            : base("url ")
        {
            Flags = 1;
        }

        public CQMP4Box_url(CQMP4Box box)
            : base(box)
        {
        }
    }
}
