using System;
using System.Collections.Generic;
using System.Text;
using JalbeRen.MP4.Define.Fragment;

namespace JalbeRen.MP4.Define
{
    /// <summary>
    /// An ISO media box: 32-bit size, four-character type and, when Size is 1, a 64-bit Largesize.
    /// CalculateSize sets Size (and the sizes of the children) to what CQMP4Writer writes for the box.
    /// </summary>
    public class CQMP4Box
    {
        public CQMP4Box()
        {
        }

        protected CQMP4Box(string type)
        {
            Type = type;
        }

        public CQMP4Box(CQMP4Box box)
        {
            Type = box.Type;
            Size = box.Size;
            Largesize = box.Largesize;
            Offset = box.Offset;
            UserType = box.UserType;
        }

        public string Type { get; set; }
        public uint Size { get; set; }
        public ulong Largesize { get; set; }
        public long Offset { get; set; }
        public byte[] UserType { get; set; }

        /// <summary>
        /// Whole box length, header included.
        /// </summary>
        public ulong RealSize
        {
            get { return Size == 1 ? Largesize : Size; }
        }

        public virtual void CalculateSize()
        {
            Size = (uint)(HeaderSize + CalculatePayload());
        }

        protected virtual uint HeaderSize
        {
            get { return 8; }
        }

        /// <summary>
        /// Bytes the writer puts after the header; children are sized on the way.
        /// </summary>
        protected virtual ulong CalculatePayload()
        {
            return 0;
        }

        protected static ulong SizeOf(CQMP4Box box)
        {
            if (box == null)
            {
                return 0;
            }
            box.CalculateSize();
            return box.RealSize;
        }

        protected static ulong SizeOf(string data)
        {
            return (ulong)Encoding.UTF8.GetByteCount(data);
        }

        /// <summary>
        /// The identity matrix of the movie and track headers, 16.16 and 2.30 fixed point.
        /// </summary>
        protected static byte[] UnityMatrix()
        {
            var matrix = new byte[36];
            matrix[1] = 1;
            matrix[17] = 1;
            matrix[32] = 0x40;
            return matrix;
        }

        public override string ToString()
        {
            return string.Format("Type:{0} Size:{1} Offset:{2}", Type, RealSize, Offset);
        }
    }

    /// <summary>
    /// A box whose header carries a version byte and 24 bits of flags.
    /// </summary>
    public class CQMP4BoxFull : CQMP4Box
    {
        public CQMP4BoxFull()
        {
        }

        protected CQMP4BoxFull(string type)
            : base(type)
        {
        }

        public CQMP4BoxFull(CQMP4Box box)
            : base(box)
        {
        }

        public int Version { get; set; }
        public int Flags { get; set; }

        protected override uint HeaderSize
        {
            get { return 12; }
        }
    }

    /// <summary>
    /// Key of the GOP cache of the MP4 playback session.
    /// </summary>
    public class CQMP4Index
    {
    }

    public class CQMP4Box_ftyp : CQMP4Box
    {
        public CQMP4Box_ftyp()
            : base("ftyp")
        {
            MajorBrand = "isom";
            MinorVersion = 0x200;
            CompatibleBrands = "isomiso2avc1mp41";
        }

        public CQMP4Box_ftyp(CQMP4Box box)
            : base(box)
        {
        }

        public string MajorBrand { get; set; }
        public uint MinorVersion { get; set; }
        public string CompatibleBrands { get; set; }

        protected override ulong CalculatePayload()
        {
            return SizeOf(MajorBrand) + 4 + SizeOf(CompatibleBrands);
        }
    }

    public class CQMP4Box_free : CQMP4Box
    {
        public CQMP4Box_free()
            : base("free")
        {
        }

        public CQMP4Box_free(CQMP4Box box)
            : base(box)
        {
        }

        /// <summary>
        /// Bytes of padding after the header.
        /// </summary>
        public int FreeSize { get; set; }

        protected override ulong CalculatePayload()
        {
            return (ulong)FreeSize;
        }
    }

    /// <summary>
    /// The media data box, always written in the 64-bit form: Largesize counts its 16-byte header
    /// and the samples appended to it.
    /// </summary>
    public class CQMP4Box_mdat : CQMP4Box
    {
        public CQMP4Box_mdat()
            : base("mdat")
        {
        }

        public CQMP4Box_mdat(CQMP4Box box)
            : base(box)
        {
        }

        public override void CalculateSize()
        {
            Size = 1;
            if (Largesize == 0)
            {
                Largesize = 16;
            }
        }
    }

    /// <summary>
    /// The movie box. The writer puts out mvhd and the tracks; mvex is only read.
    /// </summary>
    public class CQMP4Box_moov : CQMP4Box
    {
        public CQMP4Box_moov()
            : base("moov")
        {
            mvhd = new CQMP4Box_mvhd();
            traks = new List<CQMP4Box_trak>();
        }

        public CQMP4Box_moov(CQMP4Box box)
            : base(box)
        {
            traks = new List<CQMP4Box_trak>();
        }

        public CQMP4Box_mvhd mvhd { get; set; }
        public List<CQMP4Box_trak> traks { get; set; }
        public CQMP4Box_mvex mvex { get; set; }

        protected override ulong CalculatePayload()
        {
            ulong s = SizeOf(mvhd);
            foreach (var trak in traks)
            {
                s += SizeOf(trak);
            }
            return s;
        }
    }

    public class CQMP4Box_mvhd : CQMP4BoxFull
    {
        public CQMP4Box_mvhd()
            : base("mvhd")
        {
            Creationtime = Modificationtime = DateTime.Now;
            TimeScale = 1000;
            Rate = 1.0;
            Volume = 1.0;
            Reserved = new byte[10];
            Matrix = UnityMatrix();
            Predefined = new byte[24];
            NextTrackID = 2;
        }

        public CQMP4Box_mvhd(CQMP4Box box)
            : base(box)
        {
        }

        public DateTime Creationtime { get; set; }
        public DateTime Modificationtime { get; set; }
        public uint TimeScale { get; set; }
        public TimeSpan Duration { get; set; }
        public double Rate { get; set; }
        public double Volume { get; set; }
        public byte[] Reserved { get; set; }
        public byte[] Matrix { get; set; }
        public byte[] Predefined { get; set; }
        public uint NextTrackID { get; set; }

        protected override ulong CalculatePayload()
        {
            return 4 + 4 + 4 + 4 + 4 + 2 + (ulong)(Reserved.Length + Matrix.Length + Predefined.Length) + 4;
        }
    }
}
