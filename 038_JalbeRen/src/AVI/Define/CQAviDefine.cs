using System;
using System.IO;
using System.Text;

namespace JalbeRen.AVI.Define
{
    /// <summary>
    /// An AVI file (RIFF "AVI ") or one of its OpenDML extensions (RIFF "AVIX").
    /// </summary>
    public enum Subypes
    {
        AVI,
        AVIX,
    }

    public enum MediaTypes
    {
        Video,
        Audio,
    }

    /// <summary>
    /// avih dwFlags.
    /// </summary>
    public enum AVIM_AVIH : uint
    {
        AVIF_HASINDEX = 0x10,
        AVIF_ISINTERLEAVED = 0x100,
        AVIF_TRUSTCKTYPE = 0x800,
    }

    /// <summary>
    /// idx1 dwFlags.
    /// </summary>
    public enum AVIM_INDEX : uint
    {
        AVIIF_KEYFRAME = 0x10,
    }

    /// <summary>
    /// OpenDML bIndexType.
    /// </summary>
    public enum AVIME_INDEX : byte
    {
        AVI_INDEX_OF_INDEXES = 0,
        AVI_INDEX_OF_CHUNKS = 1,
    }

    /// <summary>
    /// One sample found in idx1.
    /// </summary>
    public class CQSeekData : CQVideoSeekData
    {
        /// <summary>
        /// Tells video samples from audio ones among the idx1 entries.
        /// </summary>
        public MediaTypes MediaType { get; set; }
    }

    /// <summary>
    /// Main AVI header: the "avih" chunk, 8 header bytes and 56 bytes of fields.
    /// </summary>
    public class CQAviheader
    {
        public uint dwMicroSecPerFrame;
        public uint dwMaxBytesPerSec;
        public uint dwPaddingGranularity;
        public uint dwFlags;
        public uint dwTotalFrames;
        public uint dwInitialFrames;
        public uint dwStreams;
        public uint dwSuggestedBufferSize;
        public uint dwWidth;
        public uint dwHeight;
        public uint[] dwReserved = new uint[4];

        /// <summary>
        /// Reads the 64 bytes of the chunk, its header included.
        /// </summary>
        public static CQAviheader FromByte(byte[] data)
        {
            // BinaryReader reads little-endian, as AVI stores its fields. Data shorter than 64
            // bytes throws EndOfStreamException.
            var r = new BinaryReader(new MemoryStream(data));
            // Skips the "avih" code and the size field.
            r.ReadBytes(8);
            var h = new CQAviheader();
            h.dwMicroSecPerFrame = r.ReadUInt32();
            h.dwMaxBytesPerSec = r.ReadUInt32();
            h.dwPaddingGranularity = r.ReadUInt32();
            h.dwFlags = r.ReadUInt32();
            h.dwTotalFrames = r.ReadUInt32();
            h.dwInitialFrames = r.ReadUInt32();
            h.dwStreams = r.ReadUInt32();
            h.dwSuggestedBufferSize = r.ReadUInt32();
            h.dwWidth = r.ReadUInt32();
            h.dwHeight = r.ReadUInt32();
            for (int i = 0; i < h.dwReserved.Length; i++)
            {
                h.dwReserved[i] = r.ReadUInt32();
            }
            return h;
        }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(Encoding.ASCII.GetBytes("avih"));
            // The size goes out as a 4-byte int: the 56 bytes of fields after the header, so 64
            // bytes are written in all.
            writer.Write(56);
            writer.Write(dwMicroSecPerFrame);
            writer.Write(dwMaxBytesPerSec);
            writer.Write(dwPaddingGranularity);
            writer.Write(dwFlags);
            writer.Write(dwTotalFrames);
            writer.Write(dwInitialFrames);
            writer.Write(dwStreams);
            writer.Write(dwSuggestedBufferSize);
            writer.Write(dwWidth);
            writer.Write(dwHeight);
            foreach (var v in dwReserved)
            {
                writer.Write(v);
            }
        }
    }

    /// <summary>
    /// Stream header: the "strh" chunk, 8 header bytes and 56 bytes of fields.
    /// </summary>
    public class CQAviStreamheader
    {
        public class RECT
        {
            public short left;
            public short top;
            public short right;
            public short bottom;
        }

        public string fccType;
        public string fccHandler;
        public uint dwFlags;
        public ushort wPriority;
        public ushort wLanguage;
        public uint dwInitialFrames;
        public uint dwScale;
        public uint dwRate;
        public uint dwStart;
        public uint dwLength;
        public int dwSuggestedBufferSize;
        public int dwQuality;
        public uint dwSampleSize;
        public RECT rcFrame = new RECT();

        /// <summary>
        /// Reads the 64 bytes of the chunk, its header included.
        /// </summary>
        public static CQAviStreamheader FromByte(byte[] data)
        {
            var r = new BinaryReader(new MemoryStream(data));
            // Skips the "strh" code and the size field.
            r.ReadBytes(8);
            var h = new CQAviStreamheader();
            // Codes are read as ASCII, and bytes above 0x7F become '?'.
            h.fccType = Encoding.ASCII.GetString(r.ReadBytes(4));
            h.fccHandler = Encoding.ASCII.GetString(r.ReadBytes(4));
            h.dwFlags = r.ReadUInt32();
            h.wPriority = r.ReadUInt16();
            h.wLanguage = r.ReadUInt16();
            h.dwInitialFrames = r.ReadUInt32();
            h.dwScale = r.ReadUInt32();
            h.dwRate = r.ReadUInt32();
            h.dwStart = r.ReadUInt32();
            h.dwLength = r.ReadUInt32();
            h.dwSuggestedBufferSize = r.ReadInt32();
            h.dwQuality = r.ReadInt32();
            h.dwSampleSize = r.ReadUInt32();
            h.rcFrame.left = r.ReadInt16();
            h.rcFrame.top = r.ReadInt16();
            h.rcFrame.right = r.ReadInt16();
            h.rcFrame.bottom = r.ReadInt16();
            return h;
        }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(Encoding.ASCII.GetBytes("strh"));
            writer.Write(56);
            // FourCC keeps each code at exactly 4 bytes, so the later fields stay at their
            // offsets.
            writer.Write(FourCC(fccType));
            writer.Write(FourCC(fccHandler));
            writer.Write(dwFlags);
            writer.Write(wPriority);
            writer.Write(wLanguage);
            writer.Write(dwInitialFrames);
            writer.Write(dwScale);
            writer.Write(dwRate);
            writer.Write(dwStart);
            writer.Write(dwLength);
            writer.Write(dwSuggestedBufferSize);
            writer.Write(dwQuality);
            writer.Write(dwSampleSize);
            // The rectangle is four 16-bit values, 8 bytes, which brings the fields to 56.
            writer.Write(rcFrame.left);
            writer.Write(rcFrame.top);
            writer.Write(rcFrame.right);
            writer.Write(rcFrame.bottom);
        }

        /// <summary>
        /// Four bytes of a code, zero padded.
        /// </summary>
        internal static byte[] FourCC(string data)
        {
            // A null or short code is padded with zero bytes. A longer one keeps its first 4
            // characters, so "abcdef" writes "abcd".
            var fcc = new byte[4];
            if (data != null)
            {
                Encoding.ASCII.GetBytes(data, 0, Math.Min(4, data.Length), fcc, 0);
            }
            return fcc;
        }
    }

    /// <summary>
    /// OpenDML index header ("indx" super index or "ix##" standard index): 8 header bytes and 24
    /// bytes of fields. A standard index keeps its 64-bit base offset in dwReserved[0] (low) and
    /// dwReserved[1] (high).
    /// </summary>
    public class CQAvimetaIndex
    {
        public string fcc;
        public uint cb;
        public ushort wLongsPerEntry;
        public byte bIndexSubType;
        public byte bIndexType;
        public uint nEntriesInUse;
        public string dwChunkId;
        public uint[] dwReserved = new uint[3];

        public long qwBaseOffset
        {
            // dwReserved[0] = 0x10 and dwReserved[1] = 1 give 0x100000010. Offsets of 2^63 and
            // above turn negative in the cast to long.
            get { return (long)(dwReserved[0] | ((ulong)dwReserved[1] << 32)); }
        }

        public void WriteTo(BinaryWriter writer)
        {
            // Writes all 32 bytes, 8 of header and 24 of fields. cb goes out as set and is not
            // computed here.
            writer.Write(CQAviStreamheader.FourCC(fcc));
            writer.Write(cb);
            writer.Write(wLongsPerEntry);
            writer.Write(bIndexSubType);
            writer.Write(bIndexType);
            writer.Write(nEntriesInUse);
            writer.Write(CQAviStreamheader.FourCC(dwChunkId));
            foreach (var v in dwReserved)
            {
                writer.Write(v);
            }
        }
    }

    /// <summary>
    /// Super index entry: where a standard index chunk is, its size and the frames it covers.
    /// </summary>
    public class CQAviSuperindex_entry
    {
        /// <summary>
        /// An 8-byte offset, a 4-byte size and a 4-byte duration.
        /// </summary>
        public const int EntrySize = 16;

        public ulong qwOffset;
        public uint dwSize;
        public uint dwDuration;

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(qwOffset);
            writer.Write(dwSize);
            writer.Write(dwDuration);
        }
    }

    /// <summary>
    /// idx1 entry: chunk id, flags, offset of the chunk from the "movi" type and its size.
    /// </summary>
    public class CQAvioldindex_entry
    {
        public const int Size = 16;

        public string dwChunkId;
        public int dwFlags;
        public int dwOffset;
        public int dwSize;

        public static CQAvioldindex_entry FromByte(byte[] data)
        {
            var e = new CQAvioldindex_entry();
            // data must hold at least 16 bytes from index 0. BitConverter reads the numbers in the
            // machine's byte order.
            e.dwChunkId = Encoding.ASCII.GetString(data, 0, 4);
            e.dwFlags = BitConverter.ToInt32(data, 4);
            e.dwOffset = BitConverter.ToInt32(data, 8);
            e.dwSize = BitConverter.ToInt32(data, 12);
            return e;
        }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(CQAviStreamheader.FourCC(dwChunkId));
            writer.Write(dwFlags);
            writer.Write(dwOffset);
            writer.Write(dwSize);
        }
    }

    /// <summary>
    /// Standard index entry: offset of the data from the base offset, and its size with bit 31 set
    /// for a frame that is not a key frame.
    /// </summary>
    public class CQAvistdindex_entry
    {
        public uint dwOffset;
        public uint dwSize;

        public uint Size
        {
            // A dwSize of 0x80000400 gives Size 0x400 and IsKeyFrame false.
            get { return dwSize & 0x7FFFFFFF; }
            // Keeps the key-frame bit. A value above 0x7FFFFFFF loses its top bit.
            set { dwSize = (dwSize & 0x80000000) | (value & 0x7FFFFFFF); }
        }

        public bool IsKeyFrame
        {
            get { return (dwSize & 0x80000000) == 0; }
            // Touches only bit 31, so Size is kept.
            set { dwSize = value ? dwSize & 0x7FFFFFFF : dwSize | 0x80000000; }
        }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(dwOffset);
            writer.Write(dwSize);
        }
    }

    /// <summary>
    /// Video properties header ("vprp" payload) with one field description.
    /// </summary>
    public class CQVprp
    {
        public class CQVideoFieldDesc
        {
            public uint CompressedBMHeight;
            public uint CompressedBMWidth;
            public uint ValidBMHeight;
            public uint ValidBMWidth;
            public uint ValidBMXOffset;
            public uint ValidBMYOffset;
            public uint VideoXOffsetInT;
            public uint VideoYValidStartLine;
        }

        public uint VideoFormatToken;
        public uint VideoStandard;
        public uint dwVerticalRefreshRate;
        public uint dwHTotalInT;
        public uint dwVTotalInLines;
        public uint dwFrameAspectRatio;
        public uint dwFrameWidthInPixels;
        public uint dwFrameHeightInLines;
        public uint nbFieldPerFrame;
        public CQVideoFieldDesc VIDEO_FIELD_DESC = new CQVideoFieldDesc();

        public void WriteTo(BinaryWriter writer)
        {
            // Writes the payload only: 36 bytes of fields and 32 of the field description, 68 in
            // all. The "vprp" code and size are not written here.
            writer.Write(VideoFormatToken);
            writer.Write(VideoStandard);
            writer.Write(dwVerticalRefreshRate);
            writer.Write(dwHTotalInT);
            writer.Write(dwVTotalInLines);
            writer.Write(dwFrameAspectRatio);
            writer.Write(dwFrameWidthInPixels);
            writer.Write(dwFrameHeightInLines);
            writer.Write(nbFieldPerFrame);
            writer.Write(VIDEO_FIELD_DESC.CompressedBMHeight);
            writer.Write(VIDEO_FIELD_DESC.CompressedBMWidth);
            writer.Write(VIDEO_FIELD_DESC.ValidBMHeight);
            writer.Write(VIDEO_FIELD_DESC.ValidBMWidth);
            writer.Write(VIDEO_FIELD_DESC.ValidBMXOffset);
            writer.Write(VIDEO_FIELD_DESC.ValidBMYOffset);
            writer.Write(VIDEO_FIELD_DESC.VideoXOffsetInT);
            writer.Write(VIDEO_FIELD_DESC.VideoYValidStartLine);
        }

        public override string ToString()
        {
            return string.Format("vprp {0}x{1} {2}Hz fields:{3}", dwFrameWidthInPixels, dwFrameHeightInLines, dwVerticalRefreshRate, nbFieldPerFrame);
        }
    }
}
