/*
 * Writes an AVI video file with OpenDML extensions to a stream. The file starts with a RIFF 'AVI '
 * segment holding the hdrl headers, a movi list of '00dc' frame chunks and an idx1 index. A new
 * 'AVIX' RIFF segment follows whenever a movi list would pass Max_movi_Size. The expected call
 * order is AddVideoStream, then optionally Calculate with IsPreCalac set, then Open, WriteVideo
 * once per frame, and finally Close. Without precalculation, placeholder sizes are written first
 * and patched later by seeking back to positions kept in m_MoviPos, m_LastRootPos and m_PosMap;
 * with it, final sizes come from m_Roots. When the file is split, each movi list ends with an
 * 'ix00' standard index, and the reserved 'indx' area in hdrl lists them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using JalbeRen.AVI.Define;
using JalbeRen.Riff;
using JalbeRen.Spec;

namespace JalbeRen.AVI
{
    using System;
    using System.IO;

    public class CQAVIWriter
    {
        /// <summary>
        /// Sizes and position of one RIFF segment as planned by Calculate. Movi_Size and Riff_Size
        /// count the whole list or segment including its own 8-byte name-and-size header, which is
        /// why Open and CreateAVIX write them minus 8; Movi_Pos is the absolute stream position of
        /// the movi LIST header.
        /// </summary>
        public class CQPreCalculateData
        {
            public Subypes SubTye { get; set; }
            
            public int Movi_Size { get; set; }

            public int Riff_Size { get; set; }
            ///总帧数
            public int TotalFrameCount { get; set; }

            /// <summary>
            /// Bytes of this segment's ix00 standard index chunk, 32 plus 8 per frame; it stays 0
            /// for a lone AVI segment.
            /// </summary>
            public int ix__size { get; set; }

            /// <summary>
            /// Bytes of the idx1 chunk including its header; only set for the AVI segment.
            /// </summary>
            public int idx1Size { get; set; }

            public long Movi_Pos { get; set; }

            public override string ToString()
            {
                return string.Format("Riff_Size={0}, Movi_Size={1}, SubTye={2}, ix__size={3}, idx1Size={4}, TotalFrameCount={5}", Riff_Size, Movi_Size, SubTye, ix__size, idx1Size, TotalFrameCount);
            }
        }

        public bool IsPreCalac { get; set; }
        /// <summary>
        /// Planned segments in file order; Open removes the first and each CreateAVIX removes the
        /// next, so index 0 is the segment about to be started.
        /// </summary>
        private List<CQPreCalculateData> m_Roots = new List<CQPreCalculateData>();
        /// <summary>
        /// Super index entries, one per ix00 chunk, written into the hdrl 'indx' area by
        /// Write_hdrl.
        /// </summary>
        private List<CQAviSuperindex_entry> m_SuperIndexs = new List<CQAviSuperindex_entry>();
        private bool m_NonKeyFull = true;
        /// <summary>
        /// Stream position of the current AVIX RIFF header, used by CloseRIFF_AVIX to patch its
        /// size.
        /// </summary>
        private long m_LastRootPos = 0;
        /// <summary>
        /// Split threshold for chunk bytes in one movi list: 1073741824 + 30720 = 1073772544 bytes.
        /// </summary>
        public const Int64 Max_movi_Size = 1L * 1024 * 1024 * 1024 + 30 * 1024;
        BinaryWriter m_Writer = null;
        CQBITMAPINFOHEADER m_VideoInfo = null;
        CQWAVEFORMATEX m_AudioInfo = null;
        /// <summary>
        /// Old-style index entries for the current segment only; they are cleared when a segment is
        /// closed, so offsets restart at 4 in each movi list.
        /// </summary>
        List<CQAvioldindex_entry> m_Indexs;
        CQAviStreamheader m_VideoHeader = null;
        CQAviStreamheader m_AudioHeader = null;
        CQAviheader m_MainHeader = null;
        CQRIFF_Header m_Movi = null;
        /// <summary>
        /// Position of the current movi LIST header, where its size is rewritten and from which
        /// ix00 entry offsets are measured.
        /// </summary>
        Int64 m_MoviPos = 0;
        /// <summary>
        /// Holds the position of the hdrl list under the key "hdrl" so closing can rewrite the
        /// headers in place.
        /// </summary>
        Dictionary<String, Int64> m_PosMap = null;
        CQRIFF_Header m_RootHeader = null;
        /// <summary>
        /// Chunk bytes in the current movi list, with headers and pad bytes but without ix00,
        /// compared against Max_movi_Size.
        /// </summary>
        Int64 m_MoviSize = 0;
        ///固定视频索引8K
        public const int VideoIndxSize = 8 * 1024;

        public CQAVIWriter()
        {
            m_PosMap = new Dictionary<string, long>();
            m_MainHeader = new CQAviheader();
            m_Movi = new CQRIFF_Header();
            m_Indexs = new List<CQAvioldindex_entry>();
            m_RootHeader = new CQRIFF_Header();
        }

        public Subypes Subype { get; set; }

        /// <summary>
        /// Plans the first segment. For 10 frames of 1000 bytes, movisize is 10080 and Movi_Size is
        /// 10092, and idx1Size is 8 + 10 × CQAvioldindex_entry.Size. Riff_Size also adds the hdrl
        /// size and 20 fixed header bytes.
        /// </summary>
        private void AddPreCalculateData_AVI(int framecount, int movisize, int hdrlsize)
        {
            var segment = new CQPreCalculateData();
            segment.SubTye = Subypes.AVI;
            segment.TotalFrameCount = framecount;
            int avisize = movisize + 12;
            segment.idx1Size = 8 + framecount * CQAvioldindex_entry.Size;
            segment.Riff_Size = avisize + segment.idx1Size + hdrlsize + 12 + 8;
            segment.Movi_Size = avisize;
            m_Roots.Add(segment);
        }

        /// <summary>
        /// Plans an AVIX segment. On the first call, the AVI segment is enlarged by its own ix00
        /// chunk, since a split file needs one per movi list; for 1000 frames that chunk is 1000 ×
        /// 8 + 32 = 8032 bytes. An AVIX segment has no idx1, and its Riff_Size adds the 12-byte
        /// RIFF header to the movi list.
        /// </summary>
        private void AddPreCalculateData_AVIX(int framecount, int movisize)
        {
            if (m_Roots.Count == 1)
            {
                m_Roots[0].ix__size = m_Roots[0].TotalFrameCount * 8 + 32;
                m_Roots[0].Movi_Size = m_Roots[0].Movi_Size + m_Roots[0].ix__size;
                m_Roots[0].Riff_Size = m_Roots[0].Riff_Size + m_Roots[0].ix__size;
            }
            var segment = new CQPreCalculateData();
            segment.SubTye = Subypes.AVIX;
            segment.ix__size = framecount * 8 + 32;
            int avisize = movisize + 12 + segment.ix__size;
            segment.Riff_Size = avisize + 12;
            segment.Movi_Size = avisize;
            segment.TotalFrameCount = framecount;
            m_Roots.Add(segment);
        }

        ///总帧大小
        public long Calculate(List<int> totalsizes)
        {
            // Splits the frame sizes into segments by the same rule WriteVideo uses and fills
            // m_Roots. For split files it also fills the super index. It returns the planned total
            // file size. Each frame costs its size plus an 8-byte chunk header, plus one pad byte
            // when the size is odd. An empty list yields one AVI segment with no frames.
            long totalsize = 0;
            int hdrlsize = Calculate_hdrl_Size();

            Int64  movipos = 0;
            int segsize = 0;
            int framecount = 0;
            for (int i = 0; i < totalsizes.Count; i++)
            {
                // When adding this frame would reach the limit, the frames so far form a segment
                // and this frame opens the next one, so no frame is split across segments.
                int cursegsize = segsize + totalsizes[i] + 8 + (totalsizes[i] & 1);
                if (cursegsize >= CQAVIWriter.Max_movi_Size)
                {
                    if (m_Roots.Count == 0)
                    {
                        AddPreCalculateData_AVI(framecount, segsize, hdrlsize);
                    }
                    else
                    {
                        AddPreCalculateData_AVIX(framecount, segsize);
                    }
                    framecount = 0;
                    segsize = totalsizes[i] + 8 + (totalsizes[i] & 1);
                }
                else
                    segsize = cursegsize;
                framecount++;
            }

            if (m_Roots.Count == 0)
            {
                AddPreCalculateData_AVI(framecount, segsize, hdrlsize);
            }
            else
            {
                AddPreCalculateData_AVIX(framecount, segsize);
            }

            // Second pass lays segments end to end to find absolute positions. movipos holds the
            // end of the segments seen so far; ix00 sits at the end of each movi list, right
            // before idx1 in the AVI segment, so its offset is the segment end minus ix__size (and
            // idx1Size).
            movipos = 0;
            foreach (var entry in m_Roots)
            {
                if (m_Roots.Count > 1)//如果是多个，需要创建索引
                {
                    if (entry.SubTye == Subypes.AVI)
                    {
                        movipos = entry.Riff_Size;
                        entry.Movi_Pos = entry.Riff_Size - entry.Movi_Size - entry.idx1Size;
                        CreateIndx(entry.TotalFrameCount, entry.Riff_Size - entry.idx1Size - entry.ix__size);
                    }
                    else
                    {
                        movipos += entry.Riff_Size;
                        entry.Movi_Pos = movipos - entry.Movi_Size;
                        CreateIndx(entry.TotalFrameCount, movipos - entry.ix__size);
                    }
                }
                totalsize += entry.Riff_Size;
            }
            return totalsize;
        }
        /// <summary>
        /// Writes the RIFF 'AVI ' header, the hdrl list and the opening movi LIST header, each with
        /// a placeholder size unless precalculated. Returns false, with the error traced, if
        /// writing fails. A second Open on the same instance fails because "hdrl" is already in
        /// m_PosMap.
        /// </summary>
        public bool Open(Stream writer)
        {
            bool bRet = true;
            try
            {
                m_MoviSize = 0;
                m_LastRootPos = 0;
                m_Writer = new BinaryWriter(writer);
                CQRIFF_Header riff = new CQRIFF_Header();
                CQRIFF_Chunk chunk = new CQRIFF_Chunk();
                m_RootHeader.Name = "RIFF";
                m_RootHeader.Size = 0;
                m_RootHeader.Type = "AVI ";
                if (IsPreCalac)
                {
                    m_RootHeader.Size = m_Roots.First().Riff_Size - 8;
                }
                m_RootHeader.WriteTo(m_Writer);
                if ((m_VideoHeader != null) | (m_AudioHeader != null))
                {
                    // Recorded so the close methods can rewrite hdrl at the same place; Write_hdrl
                    // pads or junk-fills its reserved areas to fixed sizes for this.
                    m_PosMap.Add("hdrl", m_Writer.BaseStream.Position);
                    Write_hdrl();
                    // The JUNK chunk's total span is 40960 minus the current length, so movi then
                    // starts at stream position 40 KiB.
                    if (m_Writer.BaseStream.Length % 4 != 0)
                    {
                        Write_junk((int)(1024 * 40 - m_Writer.BaseStream.Length));
                    }
                    m_MoviPos = m_Writer.BaseStream.Position;
                    m_Movi = new CQRIFF_Header();
                    m_Movi.Name = "LIST";
                    // Size 4 counts only the "movi" type; WriteVideo and UpdateIndx grow it as
                    // chunks are added.
                    m_Movi.Size = 4;
                    if (IsPreCalac)
                    {
                        m_Movi.Size = m_Roots.First().Movi_Size - 8;
                    }
                    m_Movi.Type = "movi";
                    m_Movi.WriteTo(m_Writer);
                }
                ///第一个已经创建
                if (m_Roots.Count>0)
                {
                    // The first planned segment is now in use; CreateAVIX reads the next one from
                    // index 0.
                    m_Roots.RemoveAt(0);
                }
                
            }
            catch (Exception e)
            {
                bRet = false;
                System.Diagnostics.Trace.WriteLine(e.Message);
                System.Diagnostics.Trace.WriteLine(e.StackTrace);
            }
            return bRet;
        }

        /// <summary>
        /// Writes a JUNK chunk spanning size bytes in total: an 8-byte header plus size − 8 zero
        /// bytes.
        /// </summary>
        void Write_junk(int size)
        {
            CQRIFF_Chunk junk = new CQRIFF_Chunk();
            junk.Name = "JUNK";
            junk.Size = size - 8;
            junk.WriteTo(m_Writer);
            byte pad = 0;
            for (int i = 0; i < junk.Size; i++)
            {
                m_Writer.Write(pad);
            }
        }
        int m_odml_size;
        int m_vprp_size;
        int m_strl_video_size;
        /// <summary>
        /// Returns a fixed hdrl size so the list can be rewritten in place later. The video strl
        /// has 116 fixed bytes, plus 8 KiB reserved for indx and 76 for vprp. The total is 64 +
        /// 8384 + 12 + 268 = 8728.
        /// </summary>
        int Calculate_hdrl_Size()
        {
            m_vprp_size = 76;
            m_odml_size = 268;
            m_strl_video_size = 116;
            m_strl_video_size += CQAVIWriter.VideoIndxSize;
            m_strl_video_size += m_vprp_size;
            return 64 + m_strl_video_size + 12 + m_odml_size;
        }
        CQAvimetaIndex m_Indx_Video = null;
        /// <summary>
        /// Writes the hdrl list: avih, then the video strl, then odml. When no super index exists
        /// yet, the indx, vprp and odml areas become JUNK chunks of the reserved sizes, so the movi
        /// data that follows does not move when a later call fills them.
        /// </summary>
        void Write_hdrl()
        {
            CQRIFF_Header hdrl = new CQRIFF_Header();
            hdrl.Name = "LIST";
            hdrl.Size = Calculate_hdrl_Size();
            
            hdrl.Type = "hdrl";
            hdrl.WriteTo(m_Writer);
            m_MainHeader.WriteTo(m_Writer);
            if (m_VideoHeader != null)
            {
                long curpos = m_Writer.BaseStream.Length;
                hdrl.Name = "LIST";
                hdrl.Size = m_strl_video_size;
                hdrl.Type = "strl";
                hdrl.WriteTo(m_Writer);
                m_VideoHeader.WriteTo(m_Writer);
                CQRIFF_Chunk strf = new CQRIFF_Chunk();
                strf.Name = "strf";
                strf.Size = 40;
                strf.WriteTo(m_Writer);
                m_VideoInfo.WriteTo(m_Writer);
                if (m_Indx_Video != null)
                {
                    // The indx chunk and its entries are zero-padded up to the reserved 8 KiB.
                    long endpos = m_Writer.BaseStream.Position + CQAVIWriter.VideoIndxSize;
                    m_Indx_Video.WriteTo(m_Writer);
                    foreach (var entry in m_SuperIndexs)
                    {
                        entry.WriteTo(m_Writer);
                    }
                    byte pad = 0;
                    while (m_Writer.BaseStream.Position < endpos)
                    {
                        m_Writer.Write(pad);
                    }
                    strf.Name = "vprp";
                    strf.Size = 68;
                    strf.WriteTo(m_Writer);
                    CQVprp vp = new CQVprp();
                    // The aspect ratio packs the horizontal part in the high 16 bits and the
                    // vertical part in the low, here 1:1; the other vprp fields are fixed values,
                    // not taken from the stream's size.
                    vp.dwFrameAspectRatio = 1 * 65536 + 1;
                    vp.dwFrameHeightInLines = 2048;
                    vp.dwFrameWidthInPixels = 2048;
                    vp.dwVerticalRefreshRate = 30;
                    vp.dwHTotalInT = 2048;
                    vp.dwVTotalInLines = 2048;
                    vp.nbFieldPerFrame = 1;
                    vp.VIDEO_FIELD_DESC.CompressedBMHeight = vp.VIDEO_FIELD_DESC.CompressedBMWidth = 2048;
                    vp.VIDEO_FIELD_DESC.ValidBMHeight = vp.VIDEO_FIELD_DESC.ValidBMWidth  = 2048;
                    vp.WriteTo(m_Writer);
                }
                else
                {
                    Write_junk(CQAVIWriter.VideoIndxSize);
                    Write_junk(m_vprp_size);
                }
            }
            if (m_Indx_Video != null)
            {
                long odmlEnd = m_Writer.BaseStream.Position + m_odml_size;
                CQRIFF_Header odml = new CQRIFF_Header();
                odml.Name = "LIST";
                odml.Size = m_odml_size - 8;
                odml.Type = "odml";
                odml.WriteTo(m_Writer);
                CQRIFF_Chunk dmlh = new CQRIFF_Chunk();
                dmlh.Name = "dmlh";
                dmlh.Size = 248;
                dmlh.WriteTo(m_Writer);
                // The dmlh body starts with the frame count summed over all super index entries,
                // written as 64 bits; the rest of the reserved odml area is zero-filled.
                m_Writer.Write(m_SuperIndexs.Sum(x => (long)x.dwDuration));
                byte pad = 0;
                while (m_Writer.BaseStream.Position < odmlEnd)
                {
                    m_Writer.Write(pad);
                }
            }
            else
            {
                Write_junk(m_odml_size);
            }
        }
        /// <summary>
        /// Starts a new AVIX RIFF segment after the closed one. Without precalculation, it seeks to
        /// the end and remembers the header position for CloseRIFF_AVIX. The RIFF and movi headers
        /// reuse the objects set up in Open, so only the type and sizes change. m_MoviPos marks the
        /// new movi header, from which the next ix00 offsets are measured.
        /// </summary>
        void CreateAVIX()
        {
            if (IsPreCalac == false)
            {
                m_Writer.Seek(0, SeekOrigin.End);
                m_LastRootPos = m_Writer.BaseStream.Position;
            }

            m_MoviSize = 0;
            m_RootHeader.Type = "AVIX";
            m_RootHeader.Size = 16;
            if (IsPreCalac)
            {
                m_RootHeader.Size = m_Roots[0].Riff_Size - 8;
            }
            m_RootHeader.WriteTo(m_Writer);
            m_MoviPos = m_Writer.BaseStream.Position;
            m_Movi.Size = 4;
            if (IsPreCalac)
            {
                m_MoviPos = m_Roots[0].Movi_Pos;
                m_RootHeader.Size = m_Roots[0].Movi_Size - 8;
                m_Movi.Size = m_Roots[0].Movi_Size - 8;
            }
            m_Movi.WriteTo(m_Writer);
            ///第一个已经创建了
            if (m_Roots.Count > 0)
            {
                m_Roots.RemoveAt(0);
            }
        }

        /// <summary>
        /// Adds one super index entry pointing at an ix00 chunk at offset, and bumps nEntriesInUse.
        /// The indx header is created on first use, with cb sized to fill the 8 KiB reserve. dwSize
        /// is the full ix00 chunk size, 32 plus 8 per frame; for 500 frames that is 4032.
        /// </summary>
        void CreateIndx(int framecount, long offset)
        {
            if (m_Indx_Video == null)
            {
                m_Indx_Video = new CQAvimetaIndex();
            }
            m_Indx_Video.fcc = "indx";
            m_Indx_Video.cb = CQAVIWriter.VideoIndxSize - 8;
            m_Indx_Video.wLongsPerEntry = (UInt16)(CQAviSuperindex_entry.EntrySize / 4);
            m_Indx_Video.bIndexType = (byte)AVIME_INDEX.AVI_INDEX_OF_INDEXES;
            m_Indx_Video.bIndexSubType = (byte)0x0;
            m_Indx_Video.nEntriesInUse++;
            m_Indx_Video.dwChunkId = "00dc";
            CQAviSuperindex_entry entry = new CQAviSuperindex_entry();
            entry.dwDuration = (UInt32)(framecount);
            entry.dwSize = (UInt32)(framecount * 8 + 8 + 8 + 8 + 8);
            entry.qwOffset = (UInt64)offset;
            m_SuperIndexs.Add(entry);
        }
        void UpdateIndx()
        {
            // Ends the current movi list with its ix00 standard index, after first registering
            // that chunk in the super index at the current position; the 64-bit base offset
            // m_MoviPos is stored as two 32-bit halves.
            CreateIndx(m_Indexs.Count, m_Writer.BaseStream.Position);
            CQAvimetaIndex indx = new CQAvimetaIndex();
            indx.fcc = "ix00";
            indx.cb = m_SuperIndexs.Last().dwSize - 8;
            indx.wLongsPerEntry = 2;
            indx.bIndexSubType = 0x0;
            indx.bIndexType = (byte)AVIME_INDEX.AVI_INDEX_OF_CHUNKS;
            indx.nEntriesInUse = (UInt32)m_Indexs.Count;
            indx.dwChunkId = "00dc";
            UInt64 baseOffset = (UInt64)m_MoviPos;
            indx.dwReserved[0] = (UInt32)(baseOffset & 0xFFFFFFFF);
            indx.dwReserved[1] = (UInt32)((baseOffset & 0xFFFFFFFF00000000) >> 32);
            Int64 indxpos = m_Writer.BaseStream.Position;
            indx.WriteTo(m_Writer);
            foreach (CQAvioldindex_entry entry in m_Indexs)
            {
                CQAvistdindex_entry stdEntry = new CQAvistdindex_entry();
                stdEntry.IsKeyFrame = (entry.dwFlags == (uint)AVIM_INDEX.AVIIF_KEYFRAME);
                stdEntry.Size = (UInt32)entry.dwSize;
                // Converts the idx1 offset into one measured from m_MoviPos to the frame data. The
                // first frame's idx1 offset is 4, and its data lies 12 (movi LIST header) + 8
                // (chunk header) = 20 bytes after m_MoviPos, hence +16.
                stdEntry.dwOffset = (UInt32)(entry.dwOffset + 16);
                stdEntry.WriteTo(m_Writer);
            }
            ///更新当AVI分段
            if (IsPreCalac == false)
            {
                // The ix00 bytes belong to the movi list, so its size grows by them and the header
                // is rewritten before returning to the end.
                int size = (int)(m_Writer.BaseStream.Position - indxpos);
                m_Movi.Size += size;
                m_Writer.BaseStream.Position = m_MoviPos;
                m_Movi.WriteTo(m_Writer);
                m_Writer.Seek(0, SeekOrigin.End);
            }
        }
        ///key帧用于判断分割播放位置
        public bool WriteVideo(byte[] data, bool key,bool calactotalframe=false ,bool resfresh=true)
        {
            // Appends one frame as a '00dc' chunk and records its idx1 entry, flagged as a
            // keyframe when key is set. If the frame would push the movi list past Max_movi_Size,
            // the current segment is closed and a new AVIX segment is started with this frame as
            // its first chunk. calactotalframe counts the frame into dwLength, and resfresh
            // patches the movi size after each frame. On failure, the error is traced and false is
            // returned.
            int keyFrameFlag = (int)AVIM_INDEX.AVIIF_KEYFRAME;
            bool bRet = true;
            try
            {
                int pad = data.Length & 1;
                ///总大小大于1024*1024*1024
                Int64 moviSize = m_MoviSize + data.Length + 8 + (pad == 1 ? 1 : 0);
                if (moviSize > CQAVIWriter.Max_movi_Size)
                {
                    m_NonKeyFull = false;
                    UpdateIndx();//更新数据
                    if (Subype == Subypes.AVI)
                    {
                        CloseRIFF_AVI();//关闭AVI文件
                    }
                    else
                    {
                        CloseRIFF_AVIX();//关闭AVI文件
                    }
                    m_MoviSize = 0;
                    Subype = Subypes.AVIX;
                    CreateAVIX();//生成AVIX文件
                    m_MoviSize = (data.Length + 8 + (pad == 1 ? 1 : 0));
                }
                else
                {
                    m_MoviSize = moviSize;
 
                }
                CQRIFF_Chunk chunk = new CQRIFF_Chunk();
                chunk.Size = data.Length;
                chunk.Name = "00dc";
                if (calactotalframe)
                {
                    m_VideoHeader.dwLength++;
                }
                if (resfresh && IsPreCalac == false)
                {
                    m_Movi.Size += data.Length + 8 + pad;
                    m_Writer.BaseStream.Position = m_MoviPos;
                    m_Movi.WriteTo(m_Writer);
                    m_Writer.Seek(0, SeekOrigin.End);
                }
                chunk.WriteTo(m_Writer);
                m_Writer.Write(data);
                if (pad == 1)
                {
                    byte z = 0;
                    m_Writer.Write(z);
                }
                CQAvioldindex_entry entry = new CQAvioldindex_entry();
                entry.dwSize = data.Length;
                if (m_Indexs.Count > 0)
                {
                    int lastPad = m_Indexs.Last().dwSize & 1;
                    // Offsets are relative within the current movi list, each following the
                    // previous chunk's data, 8-byte header and pad byte; a first frame of 1001
                    // bytes sits at 4, so the next is at 4 + 1001 + 8 + 1 = 1014.
                    entry.dwOffset = m_Indexs.Last().dwSize + m_Indexs.Last().dwOffset + 8 + lastPad;
                }
                else
                    entry.dwOffset = 4;
                entry.dwChunkId = chunk.Name;
                entry.dwFlags = key ? keyFrameFlag : 0;
                m_Indexs.Add(entry);
                // Keeps the largest frame size, copied into avih when the AVI segment is closed.
                if (m_VideoHeader.dwSuggestedBufferSize < data.Length)
                    m_VideoHeader.dwSuggestedBufferSize = data.Length;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
                System.Diagnostics.Trace.WriteLine(e.StackTrace);
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Sets the video stream headers and avih from the arguments. It must run before Open,
        /// which writes hdrl only when a stream header exists. biSizeImage is width × height × 3,
        /// as for 24-bit pixels. It always returns true.
        /// </summary>
        public bool AddVideoStream(UInt32 width, UInt32 height, TimeSpan duration, string codec, UInt32 totalframe)
        {
            bool bRet = true;
            m_VideoHeader = new CQAviStreamheader();
            m_VideoInfo = new CQBITMAPINFOHEADER();
            m_VideoInfo.biHeight = height;
            m_VideoInfo.biWidth = width;
            m_VideoInfo.biCompression = codec;//"H264";
            m_VideoInfo.biPlanes = 1;
            m_VideoInfo.biSizeImage = width * height * 3;
            m_VideoInfo.biBitCount = 24;
            m_VideoInfo.biSize = 40;
            m_MainHeader.dwStreams++;
            m_MainHeader.dwWidth = width;
            m_MainHeader.dwHeight = height;
            m_MainHeader.dwFlags = (uint)AVIM_AVIH.AVIF_HASINDEX | (uint)AVIM_AVIH.AVIF_ISINTERLEAVED | (uint)AVIM_AVIH.AVIF_TRUSTCKTYPE;
            m_MainHeader.dwTotalFrames = totalframe;
            m_VideoHeader.dwLength = totalframe;
            // The rate is the frame count times 1000 and the scale is the duration in milliseconds,
            // so the frame rate is frames per second.
            m_VideoHeader.dwRate = totalframe * 1000;
            m_VideoHeader.dwScale = (UInt32)(duration.TotalMilliseconds);
            m_VideoHeader.fccType = "vids";
            m_VideoHeader.fccHandler = codec;//"H264";
            m_VideoHeader.rcFrame.top = m_VideoHeader.rcFrame.left = 0;
            m_VideoHeader.rcFrame.right = (short)width;
            m_VideoHeader.rcFrame.bottom = (short)height;
            m_VideoHeader.dwQuality = -1;
            Calc();
            return bRet;
        }
        private void Calc()
        {
            // Derives avih microseconds per frame from dwRate / dwScale; 300 frames over 10 s give
            // 300000 / 10000 = 30 fps, so 33333 µs. With a zero duration and frames present, the
            // rate is infinite and the result is 0.
            var rate = (double)m_VideoHeader.dwRate;
            var scale = (double)m_VideoHeader.dwScale;
            double framesPerSecond = rate / scale;
            double secondsPerFrame = 1 / framesPerSecond;
            m_MainHeader.dwMicroSecPerFrame = (UInt32)(secondsPerFrame * 1000000);
        }
        bool CloseRIFF_AVI()
        {
            // Appends idx1 for this segment's frames. Without precalculation, it rewrites the RIFF
            // size and the avih and strh values from the frames actually written, then the whole
            // hdrl and the movi header. dwRate becomes frames × 1000 while dwScale keeps the
            // milliseconds from AddVideoStream. The writer is left after the movi header, not at
            // the end.
            bool bRet = true;
            if (m_Indexs.Count > 0)
            {
                CQRIFF_Chunk chunk = new CQRIFF_Chunk();
                chunk.Name = "idx1";
                chunk.Size = m_Indexs.Count * CQAvioldindex_entry.Size;
                chunk.WriteTo(m_Writer);
                foreach (CQAvioldindex_entry entry in m_Indexs)
                {
                    entry.WriteTo(m_Writer);
                }
                m_Indexs.Clear();
            }
            if (IsPreCalac == false)
            {
                m_RootHeader.Size = (Int32)m_Writer.BaseStream.Length - 8;
                m_MainHeader.dwTotalFrames = m_VideoHeader.dwLength;//根据帧读取
                m_VideoHeader.dwRate = m_VideoHeader.dwLength * 1000;
                m_MainHeader.dwSuggestedBufferSize = (UInt32)m_VideoHeader.dwSuggestedBufferSize;
                Calc();
                m_Writer.Seek(0, SeekOrigin.Begin);
                m_RootHeader.WriteTo(m_Writer);
                m_Writer.Seek((int)m_PosMap["hdrl"], SeekOrigin.Begin);
                Write_hdrl();
                m_Writer.BaseStream.Position = m_MoviPos;
                m_Movi.WriteTo(m_Writer);
            }
            return bRet;
        }

        /// <summary>
        /// 更新RoomRIff的大小，以及hdr1的存储时间等信息
        /// 机顶盒必须更新隔该帧时间
        /// </summary>
        /// <returns></returns>
        bool CloseRIFF_AVIX()
        {
            // Patches the current AVIX header size and rewrites hdrl so indx lists every super
            // index entry so far; AVIX segments get no idx1, and their frame list is only dropped.
            bool bRet = true;
            if (IsPreCalac == false)
            {
                m_Writer.BaseStream.Position = m_LastRootPos;
                // The RIFF size counts the 'AVIX' type and the movi list with its 8-byte header:
                // m_Movi.Size + 4 + 8.
                m_RootHeader.Size = m_Movi.Size + 12;
                m_RootHeader.WriteTo(m_Writer);
                m_Writer.Seek((int)m_PosMap["hdrl"], SeekOrigin.Begin);
                ///设置总帧数
                m_MainHeader.dwTotalFrames = m_SuperIndexs.First().dwDuration + 1;
                Write_hdrl();
            }
            m_Indexs.Clear();
            return bRet;
        }
        /// <summary>
        /// AVIX索引先不创建,由于需要计算总帧数
        /// 统计每段帧时间
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            // Finishes the last segment: a lone AVI segment gets only idx1, while an AVIX segment
            // first gets its ix00 and then its header patches. The stream is not closed or
            // disposed here. Any error is traced and false is returned.
            bool bRet = true;
            try
            {
                if (m_Writer != null)
                {
                    if (Subype == Subypes.AVI)
                    {
                        CloseRIFF_AVI();
                    }
                    else
                    {
                        ///更新最后一个索引
                        if (m_Indexs.Count > 0)
                        {
                            UpdateIndx();
                        }
                        CloseRIFF_AVIX();
                    }

                }
            }
            catch (Exception e)
            {
                bRet = false;
                System.Diagnostics.Trace.WriteLine(e.Message);
                System.Diagnostics.Trace.WriteLine(e.StackTrace);
            }
            return bRet;
        }
    }
}
