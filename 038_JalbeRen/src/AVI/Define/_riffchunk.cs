using System.Collections.Generic;

namespace JalbeRen.AVI.Define
{
    /// <summary>
    /// The AVI and OpenDML structures as CQAVIWriter1 writes them. Sizeof() is the byte length of
    /// the structure as written: its 8-byte chunk header and its own fields, not the data or the
    /// lists that follow it. A new structure's cb is that length less the header.
    /// </summary>
    public class _riffchunk
    {
        public string fcc;
        public uint cb;

        public _riffchunk()
        {
        }

        public _riffchunk(string fcc)
        {
            this.fcc = fcc;
        }

        protected _riffchunk(string fcc, uint size)
        {
            this.fcc = fcc;
            this.cb = size - 8;
        }

        public virtual uint Sizeof()
        {
            return 8;
        }
    }

    /// <summary>
    /// A RIFF or LIST header with its list type.
    /// </summary>
    public class _rifflist : _riffchunk
    {
        public string fccListType;

        public _rifflist()
        {
            cb = 4;
        }

        public _rifflist(string fcc, string listType)
            : base(fcc)
        {
            fccListType = listType;
        }

        public override uint Sizeof()
        {
            return 12;
        }
    }

    public class _avimainheader : _riffchunk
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

        public _avimainheader()
            : base("avih", 64)
        {
        }

        public override uint Sizeof()
        {
            return 64;
        }
    }

    public class _avistreamheader : _riffchunk
    {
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
        public uint dwSuggestedBufferSize;
        public uint dwQuality;
        public uint dwSampleSize;
        public short left;
        public short top;
        public short right;
        public short bottom;

        public _avistreamheader()
            : base("strh", 64)
        {
        }

        public override uint Sizeof()
        {
            return 64;
        }
    }

    /// <summary>
    /// Video "strf": a BITMAPINFOHEADER.
    /// </summary>
    public class _avistreamfomat_video : _riffchunk
    {
        public uint biSize;
        public uint biWidth;
        public uint biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;

        public _avistreamfomat_video()
            : base("strf", 48)
        {
        }

        public override uint Sizeof()
        {
            return 48;
        }
    }

    /// <summary>
    /// Audio "strf": a WAVEFORMAT with the bits per sample.
    /// </summary>
    public class _avistreamfomat_audio : _riffchunk
    {
        public ushort wFormatTag;
        public ushort nChannels;
        public uint nSamplesPerSec;
        public uint nAvgBytesPerSec;
        public ushort nBlockAlign;
        public ushort wBitsPerSample;

        public _avistreamfomat_audio()
            : base("strf", 24)
        {
        }

        public override uint Sizeof()
        {
            return 24;
        }
    }

    /// <summary>
    /// Super index ("indx") with a fixed room of 1022 entries, so that it takes 16 KiB whatever the
    /// number in use.
    /// </summary>
    public class _avisuperindex : _riffchunk
    {
        public class _avisuperindex_entry
        {
            public ulong qwOffset;
            public uint dwSize;
            public uint dwDuration;
        }

        public const int EntryCount = 1022;

        public ushort wLongsPerEntry;
        public byte bIndexSubType;
        public byte bIndexType;
        public uint nEntriesInUse;
        public string dwChunkId = "\0\0\0\0";
        public uint[] dwReserved = new uint[3];
        public List<_avisuperindex_entry> indexs = new List<_avisuperindex_entry>();

        public _avisuperindex()
            : base("indx", 32 + EntryCount * 16)
        {
            for (int i = 0; i < EntryCount; i++)
            {
                indexs.Add(new _avisuperindex_entry());
            }
        }

        public override uint Sizeof()
        {
            return 32 + (uint)indexs.Count * 16;
        }
    }

    /// <summary>
    /// Standard index ("ix##") header; qwBaseOffset holds the low and the high 32 bits.
    /// </summary>
    public class _avitimedindex1 : _riffchunk
    {
        public ushort wLongsPerEntry;
        public byte bIndexSubType;
        public byte bIndexType;
        public uint nEntriesInUse;
        public string dwChunkId;
        public uint[] qwBaseOffset = new uint[2];
        public uint dwReserved_3;

        public _avitimedindex1()
            : base("ix00", 32)
        {
        }

        public override uint Sizeof()
        {
            return 32;
        }
    }

    public class _avistdindex_entry
    {
        public uint dwOffset;
        public uint dwSize;

        public static uint Sizeof()
        {
            return 8;
        }
    }

    public class _avioldindex_entry
    {
        public string dwChunkId;
        public uint dwFlags;
        public uint dwOffset;
        public uint dwSize;

        public static uint Sizeof()
        {
            return 16;
        }
    }

    /// <summary>
    /// OpenDML extended header ("dmlh"): the total frame count and 61 reserved words.
    /// </summary>
    public class _aviextheader : _riffchunk
    {
        public uint dwGrandFrames;
        public uint[] dwFuture = new uint[61];

        public _aviextheader()
            : base("dmlh", 256)
        {
        }

        public override uint Sizeof()
        {
            return 8 + 4 + (uint)dwFuture.Length * 4;
        }
    }

    /// <summary>
    /// Video properties ("vprp") with one field description.
    /// </summary>
    public class _vprp : _riffchunk
    {
        public uint VideoFormatToken;
        public uint VideoStandard;
        public uint dwVerticalRefreshRate;
        public uint dwHTotalInT;
        public uint dwVTotalInLines;
        public uint dwFrameAspectRatio;
        public uint dwFrameWidthInPixels;
        public uint dwFrameHeightInLines;
        public uint nbFieldPerFrame;
        public List<CQVprp.CQVideoFieldDesc> FieldInfo = new List<CQVprp.CQVideoFieldDesc> { new CQVprp.CQVideoFieldDesc() };

        public _vprp()
            : base("vprp", 76)
        {
        }

        public override uint Sizeof()
        {
            return 8 + 36 + (uint)FieldInfo.Count * 32;
        }
    }
}
