/*
 * Reads an AVI file, including OpenDML files that continue in further AVIX lists, into one list of
 * sample positions and sizes, then hands the samples out one at a time. Open walks the top-level
 * RIFF lists. Header lists fill the stream headers, formats, frame rate and duration. Sample
 * locations come from the old idx1 table or from OpenDML super and standard indexes, and all of
 * them feed m_Seeks, which is then sorted by file position. VideoIndex is a shared cursor into
 * that list: the Seek methods move it to a keyframe, and the GetNext methods read the sample under
 * it and advance it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using JalbeRen.AVI.Define;
using JalbeRen.Spec;

using System.Diagnostics;
using JalbeRen.AVI;
using JalbeRen.Riff;

namespace JalbeRen.AVI
{
    public partial class CQAVIReader : CQRiffReader, IDisposable, IJalbeRenReader
    {
        AVI.Define.CQAviheader m_AVIHeader;

        /// <summary>
        /// Stream headers of the last vids and auds streams. Each is set only when its strf chunk
        /// follows an strh, and their dwRate, dwScale and dwLength give the frame rate and the
        /// duration.
        /// </summary>
        AVI.Define.CQAviStreamheader m_VideoHeader;
        AVI.Define.CQAviStreamheader m_AudioHeader;

        /// <summary>
        /// Formats read from strf chunks. HasAudio and HasVideo test these for null.
        /// </summary>
        private CQWAVEFORMATEX m_AudioFormat;
        private CQBITMAPINFOHEADER m_VideoForamt;
        /// <summary>
        /// Position of the movi list in the first RIFF list. idx1 offsets are added to it, and
        /// ParseAVI leaves the stream here when it finishes.
        /// </summary>
        long m_MoviPos;

        /// <summary>
        /// Seconds, taken from the longer of the video and audio streams and rounded to whole
        /// seconds. Parsestrl recomputes it after every stream list child, and Parseix__ spreads it
        /// over index entries.
        /// </summary>
        double m_Duration;
        double m_FrameRate;

        /// <summary>
        /// Counts the chunk headers read in the most recent AVIX movi walk, and is reset for each
        /// movi list.
        /// </summary>
        int m_Frame = 0;
        /// <summary>
        /// Cursor into m_Seeks, not a count of video frames: it steps over audio and video entries
        /// alike.
        /// </summary>
        public int VideoIndex { get; set; }

        /// <summary>
        /// Set to Subypes.AVIX once any stream list holds an indx or vprp chunk. ParseAVI reads
        /// idx1 only when this equals Subypes.AVI.
        /// </summary>
        Subypes m_Subypes;

        /// <summary>
        /// Position of every movi list met, from the first RIFF list and from each AVIX list.
        /// </summary>
        List<long> m_MoviLocations = new List<long>();

        /// <summary>
        /// Chunk-header offsets of standard index chunks already parsed. It is shared by Parseindx
        /// and ParseAVIX so that no index adds its samples twice.
        /// </summary>
        HashSet<long> m_IndexOffsets = new HashSet<long>();


        /// <summary>
        /// Every sample entry from all indexes. After Open it is sorted by file position.
        /// </summary>
        public List<CQMediaSampleIndex> m_Seeks = new List<CQMediaSampleIndex>();

        public CQAVIReader()
        {
        }

        /// <summary>
        /// Scans samples in m_Seeks order, audio entries included, for an H.264 SPS (NAL type 7)
        /// followed by a PPS (type 8), and writes both into new streams without their start codes.
        /// The first sample that holds both ends the search. If no sample does, both streams stay
        /// empty. bRes never changes, so the method returns true either way, and callers check the
        /// stream lengths instead.
        /// </summary>
        public bool GetSPS_PPS(out System.IO.MemoryStream sps , out System.IO.MemoryStream pps)
        {
            sps = new System.IO.MemoryStream();
            pps = new System.IO.MemoryStream();

            bool bRes = true;
            long pos = this.m_Reader.BaseStream.Position;

            foreach(var v in this.m_Seeks)
            {
                var data = ReadSampleBytes(v.Pos, v.Size);

                int spos = -1;
                int ppos = -1;
                int epos = data.Length;

                // Stops four bytes short of the end so that data[i + 4] stays in range.
                for( int i = 0; i < data.Length - 4; i ++)
                {
                    // 4-byte start code. The NAL type is the low five bits of the header byte that
                    // follows it.
                    if( data[i] == 0x00 && data[i+1] == 0x00 && data[i+2] == 0x00 && data[i + 3] == 0x01 )
                    {
                        byte cur = (byte)(data[i + 4] & 0x1f);
                        
                        if( cur == 7)
                        {
                            spos = (i + 4);
                            // Moving i onto the SPS header byte stops the 3-byte test below, which
                            // runs with the new i, and the next iteration from matching the tail
                            // of this same start code.
                            i = spos;
                        }
                        if( cur == 8)
                        {
                            // For a PPS, i is not moved. The next iteration sees the tail 00 00 01
                            // of the same start code, and the 3-byte branch sets ppos to the same
                            // value again.
                            ppos = (i + 4);
                        }

                        if( cur == 5 || (ppos != -1 && cur != 8))
                        {
                            // The first IDR slice (type 5), or any other NAL unit after the PPS,
                            // ends the PPS; epos marks where the PPS bytes stop.
                            epos = i;
                            break;
                        }
                    }

                    // 3-byte start code (00 00 01); the NAL header is the byte right after it, at
                    // i + 3.
                    if (data[i] == 0x00 && data[i + 1] == 0x00 && data[i + 2] == 0x01 )
                    {
                        byte cur = (byte)(data[i + 3] & 0x1f);
                        
                        if( cur == 7)
                        {
                            spos = (i + 3);
                            i = spos;
                        }
                        if( cur == 8)
                        {
                            ppos = (i + 3);
                        }

                        if( cur == 5 || (ppos != -1 && cur != 8))
                        {
                            epos = i;
                            break;
                        }
                    }

                }
                
                // Needs both an SPS and a PPS, in that order; the SPS length subtracts the 4- or
                // 3-byte start code that precedes the PPS. With no NAL unit after the PPS, epos stays at
                // data.Length and the PPS runs to the end of the sample.
                if( spos != -1 && ppos != -1 && ppos - spos - 4 >= 0 && epos >= ppos)
                {
                    // Example: an SPS start code 00 00 00 01 at 0 gives spos 4. A PPS start code
                    // 00 00 00 01 at 14 gives ppos 18, and since data[14] is 0x00 the SPS length
                    // is 18 - 4 - 4 = 10 bytes, those at 4 to 13.
                    sps.Write(data, spos, ppos - spos - (data[ppos - 4] == 0x00 ? 4 : 3));
                    pps.Write(data, ppos, epos - ppos);
                    break;
                }

            }
            // ReadSampleBytes moved the stream, so the position saved before the scan is restored.
            this.m_Reader.BaseStream.Seek(pos, System.IO.SeekOrigin.Begin);
            return bRes;
        }

        /// <summary>
        /// Converts seconds to a frame number with the video frame rate, then walks back to the
        /// nearest keyframe at or before it. With 25 fps and 2.0 s, the target is video frame 20. With no
        /// keyframe at or before it, VideoIndex keeps its value.
        /// </summary>
        public bool Seek(double sec)
        {
            bool bRes = true;
            // The cast truncates toward zero: 29.97 fps at 1.0 s gives frame 29.
            int vtime = (int)(this.FrameRate * sec);
            // Clamped to the last video sample so a time past the end finds the final keyframe;
            // with no video sample the loop does not run.
            for (int i = VideoSampleIndex(vtime); i >= 0; i--)
            {
                if (m_Seeks[i].IsKeyFrame == true && m_Seeks[i].SampleType == QSampleTypes.Video)
                {
                    // VideoIndex becomes an m_Seeks index, so the next GetNext call returns the
                    // keyframe itself.
                    VideoIndex = i;
                    break;
                }
            }
            return bRes;
        }
        /// <summary>
        /// Returns the m_Seeks index of the video sample whose zero-based number is frame, counting
        /// only video entries. With entries V A V A V and frame 2, count reaches 2 at index 4,
        /// which is returned. With fewer video samples it returns the last video entry, with none
        /// it returns -1, and a negative frame gives the first video entry.
        /// </summary>
        private int VideoSampleIndex(int frame)
        {
            int last = -1;
            int count = 0;
            for (int i = 0; i < m_Seeks.Count; i++)
            {
                if (m_Seeks[i].SampleType != QSampleTypes.Video)
                {
                    continue;
                }
                last = i;
                if (count++ >= frame)
                {
                    break;
                }
            }
            return last;
        }

        /// <summary>
        /// Reads one stream list. strh gives a stream header, and the strf after it pairs that
        /// header with a video or audio format according to fccType. indx starts OpenDML index
        /// parsing, and vprp is read and traced. The duration is recomputed after each child, so a
        /// later indx, in this list or a following one, sees a duration that already counts the
        /// headers read so far.
        /// </summary>
        private bool Parsestrl(CQParseRiffData data)
        {
            bool bRes = true;

            m_Reader.BaseStream.Position = data.Pos;

            List<CQParseRiffData> map;
            ParseList((data.Size + data.Pos), out map);
            CQAviStreamheader tv = null;
            foreach (var child in map)
            {
                switch (child.Tag)
                {
                    case "strh":
                    {
                        // Reads 64 bytes starting at the chunk header, 8 bytes before child.Pos,
                        // so FromByte parses the header bytes too.
                        m_Reader.BaseStream.Position = child.Pos - 8;
                        tv = CQAviStreamheader.FromByte(m_Reader.ReadBytes(64));
                    }
                    break;
                    case "strf":
                    {
                        // An strf without a preceding strh is ignored. The continue also skips the
                        // duration update for this child.
                        if (tv == null)
                            continue;
                    
                        m_Reader.BaseStream.Position = child.Pos;

                        switch (tv.fccType)
                        {
                            case "vids":
                            {
                                m_VideoHeader = tv;
                                m_VideoForamt = CQBITMAPINFOHEADER.FromByte(m_Reader.ReadBytes(56));
                                double r = (m_VideoHeader.dwRate);
                                double s = (m_VideoHeader.dwScale);
                                // Frame rate is dwRate / dwScale: 30000 / 1001 gives about 29.97
                                // fps, and 25 / 1 gives 25.
                                m_FrameRate = (r / s);
                            }
                            break;

                            case "auds":
                            {
                                m_AudioHeader = tv;
                                m_AudioFormat = CQWAVEFORMATEX.FromByte(m_Reader.ReadBytes(56));
                            }
                            break;
                        }
                    }
                    break;

                    // Any indx marks the file as OpenDML, which makes ParseAVI ignore idx1.
                    case "indx":
                    m_Subypes = Subypes.AVIX;
                    Parseindx(child);
                    break;

                    case "vprp":
                    {
                        // Reads the video properties fields as 32-bit values in field order. The
                        // result is only traced.
                        m_Reader.BaseStream.Position = child.Pos;
                        m_Subypes = Subypes.AVIX;
                        CQVprp c = new CQVprp();
                        c.VideoFormatToken = m_Reader.ReadUInt32();
                        c.VideoStandard = m_Reader.ReadUInt32();
                        c.dwVerticalRefreshRate = m_Reader.ReadUInt32();
                        c.dwHTotalInT = m_Reader.ReadUInt32();
                        c.dwVTotalInLines = m_Reader.ReadUInt32();
                        c.dwFrameAspectRatio = m_Reader.ReadUInt32();
                        c.dwFrameWidthInPixels = m_Reader.ReadUInt32();
                        c.dwFrameHeightInLines = m_Reader.ReadUInt32();
                        c.nbFieldPerFrame = m_Reader.ReadUInt32();
                        c.VIDEO_FIELD_DESC.CompressedBMHeight = m_Reader.ReadUInt32();
                        c.VIDEO_FIELD_DESC.CompressedBMWidth = m_Reader.ReadUInt32();
                        c.VIDEO_FIELD_DESC.ValidBMHeight = m_Reader.ReadUInt32();
                        c.VIDEO_FIELD_DESC.ValidBMWidth = m_Reader.ReadUInt32();
                        c.VIDEO_FIELD_DESC.ValidBMXOffset = m_Reader.ReadUInt32();
                        c.VIDEO_FIELD_DESC.ValidBMYOffset = m_Reader.ReadUInt32();
                        c.VIDEO_FIELD_DESC.VideoXOffsetInT = m_Reader.ReadUInt32();
                        c.VIDEO_FIELD_DESC.VideoYValidStartLine = m_Reader.ReadUInt32();
                        m_Subypes = Subypes.AVIX;
                        System.Diagnostics.Trace.WriteLine(c.ToString());
                    }
                    break;
                }
                // Duration in seconds is dwLength / (dwRate / dwScale), rounded half away from
                // zero. For example, 250 frames at 25/1 give 10, and 441000 units at 44100/1 give
                // 10. A missing header or a zero dwScale counts as 0.
                double video = 0;
                if (m_VideoHeader != null && m_VideoHeader.dwScale > 0)
                {
                    video = (double)m_VideoHeader.dwRate / (double)m_VideoHeader.dwScale;
                    video = m_VideoHeader.dwLength / video;
                    video = System.Math.Round(video, 0, MidpointRounding.AwayFromZero);
                }
                double audio = 0;
                if (m_AudioHeader != null && m_AudioHeader.dwScale > 0 )
                {
                    audio = (double)m_AudioHeader.dwRate / (double)m_AudioHeader.dwScale;
                    audio = m_AudioHeader.dwLength / audio;
                    audio = System.Math.Round(audio, 0, MidpointRounding.AwayFromZero);
                }

                // The longer stream wins: video 10 and audio 11 give 11.
                m_Duration = Math.Max(audio, video);
            }

            return bRes;
        }

        /// <summary>
        /// Reads an OpenDML super index: its header fields, then its 16-byte entries, each holding
        /// the file offset of a standard index chunk that Parseix__ turns into samples. All entries
        /// are read before any is followed, because following one moves the stream.
        /// </summary>
        private bool Parseindx(CQParseRiffData data)
        {
            bool bRes = true;

            m_Reader.BaseStream.Position = data.Pos;

            CQAvimetaIndex m_List = new CQAvimetaIndex();

            m_List.fcc = data.Tag;
            m_List.cb = (uint)data.Size;
            m_List.wLongsPerEntry = m_Reader.ReadUInt16();
            m_List.bIndexSubType = m_Reader.ReadByte();
            m_List.bIndexType = m_Reader.ReadByte();
            m_List.nEntriesInUse = m_Reader.ReadUInt32();
            m_List.dwChunkId = System.Text.Encoding.UTF8.GetString(m_Reader.ReadBytes(4));
            // The reserved words are read only so that the stream lands on the first entry.
            for (int i = 0; i < m_List.dwReserved.Length; i++)
            {
                m_List.dwReserved[i] = m_Reader.ReadUInt32();
            }

            List<CQAviSuperindex_entry> denx = new List<CQAviSuperindex_entry>();
            // The entry count is capped by the bytes left in the stream at 16 per entry, so a
            // corrupt nEntriesInUse cannot read past the end. With 100 bytes left, at most 6
            // entries are read.
            long superEntries = Math.Min((long)m_List.nEntriesInUse,
                Math.Max(0L, (m_Reader.BaseStream.Length - m_Reader.BaseStream.Position) / 16));
            for (int i = 0; i < superEntries; i++)
            {
                CQAviSuperindex_entry a = new CQAviSuperindex_entry();
                a.qwOffset = m_Reader.ReadUInt64();
                a.dwSize = m_Reader.ReadUInt32();
                a.dwDuration = m_Reader.ReadUInt32();
                denx.Add(a);
            }

            // Sharing m_IndexOffsets means an index reached here is not parsed again when the AVIX
            // movi walk meets it, and a repeated super index entry is followed once.
            HashSet<long> visited = m_IndexOffsets;
            foreach (var v in denx)
            {
                long offset = (long)(v.qwOffset);
                // Skips offsets that cannot hold an 8-byte chunk header. In the default unchecked
                // context, a qwOffset above long.MaxValue turns negative in the cast and fails the
                // first test.
                if (offset < 0 || offset > m_Reader.BaseStream.Length - 8 || !visited.Add(offset))
                {
                    continue;
                }
                m_Reader.BaseStream.Position = offset;
                // Parseix__ reads the index body from the position right after this header.
                var chunk = CQRIFF_Chunk.FromByte(m_Reader.ReadBytes(8));
                Parseix__(chunk);
            }
            return bRes;
        }
        /// <summary>
        /// Reads the header list. avih is parsed into m_AVIHeader, each strl goes to Parsestrl, and
        /// the odml frame count is only traced.
        /// </summary>
        private bool Parsehdrl(CQParseRiffData data)
        {
            bool bRes = true;

            m_Reader.BaseStream.Position = data.Pos;
            List<CQParseRiffData> map;
            ParseList((data.Size + data.Pos), out map);
            foreach (var child in map)
            {
                switch (child.Tag)
                {
                    case "avih":
                    {
                        m_Reader.BaseStream.Position = child.Pos - 8;
                        m_AVIHeader = CQAviheader.FromByte(m_Reader.ReadBytes(64));
                    }
                    break;

                    case "strl":
                    {
                        Parsestrl(child);
                    }
                    break;
                    case "odml":
                    {
                        // Reads a further 8-byte chunk header inside odml, then the 32-bit frame
                        // count. The 5 bytes after the count are read and dropped.
                        m_Reader.BaseStream.Position = child.Pos;
                        var chunks = CQRIFF_Chunk.FromByte(m_Reader.ReadBytes(8));
                        ulong d = m_Reader.ReadUInt32();
                        var y = m_Reader.ReadBytes(5);
                        System.Diagnostics.Trace.WriteLine("Total Frame:" + d);
                    }
                    break;
                }
            }
            return bRes;
        }

        /// <summary>
        /// Walks each movi list of an AVIX RIFF list chunk by chunk. Standard index chunks not yet
        /// seen are parsed into m_Seeks, and every other chunk is skipped by its size. Any
        /// exception is traced and swallowed while bRes stays true, so Open keeps whatever samples
        /// were collected.
        /// </summary>
        private bool ParseAVIX(List<CQParseRiffData> map)
        {
            bool bRes = true;
            try
            {

                foreach (var child in map)
                {
                    m_Reader.BaseStream.Position = child.Pos;

                    switch (child.Tag)
                    {
                        case "movi":
                        {
                            m_MoviLocations.Add(child.Pos);
                            m_Frame = 0;
                            m_Reader.BaseStream.Position = child.Pos;
                            List<CQRIFF_Chunk> datalist = new List<CQRIFF_Chunk>();
                            // Stops once fewer than 8 bytes remain in the list, so a whole chunk
                            // header can always be read.
                            while (m_Reader.BaseStream.Position < child.Pos + child.Size - 8)
                            {
                                m_Frame++;
                                var chunks = CQRIFF_Chunk.FromByte(m_Reader.ReadBytes(8));
                                datalist.Add(chunks);

                                if (chunks.Size <= 0)
                                { 
                                    Trace.WriteLine("");
                                }
                                // Parseix__ reads the index straight after the chunk header, so no
                                // explicit skip is needed in this branch; one already read through
                                // the super index is skipped like any other chunk.
                                if (chunks.Name.Contains("ix") && m_IndexOffsets.Add(m_Reader.BaseStream.Position - 8))
                                {
                                    Parseix__(chunks);
                                }
                                else
                                {
                                    // A negative size would move the stream backwards, so the walk
                                    // of this list stops instead.
                                    if (chunks.Size < 0)
                                    {
                                        break;
                                    }
                                    m_Reader.BaseStream.Seek(chunks.Size, SeekOrigin.Current);
                                    // RIFF chunks are padded to even length. A 13-byte chunk is
                                    // followed by one pad byte, so the next header starts 8 + 13 +
                                    // 1 = 22 bytes after this one.
                                    if( (chunks.Size & 1) == 1)
                                    { 
                                        m_Reader.ReadByte();
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
            return bRes;
        }

        /// <summary>
        /// Reads a standard index whose 8-byte chunk header is already consumed, starting at the
        /// current position, and appends one CQMediaSampleIndex per entry to m_Seeks. The chunk id
        /// decides the type: 00dc and 00db are video and anything else is audio, and every 00db
        /// entry is a keyframe.
        /// </summary>
        private void Parseix__(CQRIFF_Chunk data)
        {
            CQAvimetaIndex m_List = new CQAvimetaIndex();
            m_List.fcc = data.Name;
            m_List.cb = (uint)data.Size;
            m_List.wLongsPerEntry = m_Reader.ReadUInt16();
            m_List.bIndexSubType = m_Reader.ReadByte();
            m_List.bIndexType = m_Reader.ReadByte();
            m_List.nEntriesInUse = m_Reader.ReadUInt32();
            m_List.dwChunkId = System.Text.Encoding.UTF8.GetString(m_Reader.ReadBytes(4));
            for (int i = 0; i < m_List.dwReserved.Length; i++)
            {
                m_List.dwReserved[i] = (m_Reader.ReadUInt32());
            }
            // Each entry gets an equal share of m_Duration, so 10 s over 250 entries gives 0.04 s.
            // m_Duration is whatever Parsestrl has computed by the time this runs.
            TimeSpan frameDuration = TimeSpan.FromSeconds(m_Duration / m_List.nEntriesInUse);
            // Caps the entries by the remaining bytes at 8 per entry, as Parseindx does at 16.
            long entries = Math.Min((long)m_List.nEntriesInUse,
                Math.Max(0L, (m_Reader.BaseStream.Length - m_Reader.BaseStream.Position) / 8));
            for (int i = 0; i < entries; i++)
            {
                CQAvistdindex_entry d = new CQAvistdindex_entry();
                d.dwOffset = (m_Reader.ReadUInt32());
                d.dwSize = (m_Reader.ReadUInt32());

                CQMediaSampleIndex sindex = new CQMediaSampleIndex();
                if( m_List.dwChunkId == "00dc" || m_List.dwChunkId == "00db" )
                {
                    sindex.SampleType = QSampleTypes.Video;
                } else
                {
                    sindex.SampleType = QSampleTypes.Audio;
                }
                // Absolute file position: the entry offset plus the index's qwBaseOffset.
                sindex.Pos = d.dwOffset + m_List.qwBaseOffset;
                sindex.Size = (int)d.Size;

                if (m_List.dwChunkId == "00db")
                {
                    sindex.IsKeyFrame = true;
                }
                else
                {
                    sindex.IsKeyFrame = d.IsKeyFrame;
                }
                sindex.Duration = frameDuration;

                System.Diagnostics.Trace.WriteLine(sindex);
                m_Seeks.Add(sindex);
            }
        }

        /// <summary>
        /// Handles the children of the first AVI RIFF list in their stored order. hdrl must come
        /// before idx1 for an indx to switch idx1 off. movi must also come before idx1, because
        /// idx1 offsets are added to m_MoviPos, which is 0 until movi is seen.
        /// </summary>
        private void ParseAVI(List<CQParseRiffData> map)
        {
            foreach (var child in map)
            {
                switch (child.Tag)
                {
                    case "hdrl":
                    {
                        Parsehdrl(child);
                    }
                    break;

                    case "movi":
                    {
                        // Only the position is kept here. This movi list is not walked, so its
                        // samples come from idx1 or the OpenDML indexes.
                        m_MoviPos = child.Pos;
                        m_MoviLocations.Add(child.Pos);
                        m_Reader.BaseStream.Position = child.Pos;
                    }
                    break;
                    case "idx1":
                    {
                        List<CQSeekData> idx1 = new List<CQSeekData>();
                        // OpenDML files have already filled m_Seeks from indx, so the old table is
                        // skipped and continue moves on to the next child.
                        if (m_Subypes != Subypes.AVI)
                        {
                            continue;
                        }
                        m_Reader.BaseStream.Position = child.Pos;

                        long ePos = child.Pos + child.Size;

                        // Reads 16-byte entries up to the end of the chunk. Entries with ids other
                        // than 00db, 00dc, 00wb and 01wb are read and dropped.
                        while (m_Reader.BaseStream.Position < ePos)
                        {
                            {
                                var avi = CQAvioldindex_entry.FromByte(m_Reader.ReadBytes(16));
                                switch (avi.dwChunkId)
                                {
                                    case "00db":
                                    case "00dc":
                                    {
                                        CQSeekData data = new CQSeekData();
                                        data.MediaType = MediaTypes.Video;
                                        data.Size = (uint)avi.dwSize;
                                        int test = 0x00000010;
                                        // Flag 0x10 is the idx1 keyframe flag.
                                        data.IsKeyFrame = ((avi.dwFlags & test) == test);
                                        // Example: m_MoviPos 2048 and dwOffset 4 give Pos 2056.
                                        data.Pos = m_MoviPos + avi.dwOffset + 4;
                                        idx1.Add(data);
                                    }
                                    break;

                                    case "01wb":
                                    case "00wb":
                                    {
                                        CQSeekData data = new CQSeekData();
                                        data.MediaType = MediaTypes.Audio;
                                        data.Size = (uint)avi.dwSize;
                                        int test = 0x00000010;
                                        data.IsKeyFrame = (avi.dwFlags & test) == test;
                                        data.Pos = m_MoviPos + avi.dwOffset + 4;
                                        idx1.Add(data);
                                    }
                                    break;
                                }
                            }
                        }

                        for (int i = 0; i < m_Seeks.Count && i < idx1.Count; i++)
                        {
                            if (idx1[i].Pos != m_Seeks[i].Pos)
                            { 
                                System.Diagnostics.Trace.WriteLine("");
                            }
                            else
                            if (idx1[i].Size != m_Seeks[i].Size)
                            { 
                                System.Diagnostics.Trace.WriteLine("");
                            }
                        }

                        // Without an OpenDML index, idx1 gives the samples.
                        foreach (var data in idx1)
                        {
                            CQMediaSampleIndex sindex = new CQMediaSampleIndex();
                            sindex.SampleType = data.MediaType == MediaTypes.Video ? QSampleTypes.Video : QSampleTypes.Audio;
                            sindex.Pos = data.Pos;
                            sindex.Size = (int)data.Size;
                            sindex.IsKeyFrame = data.IsKeyFrame;
                            m_Seeks.Add(sindex);
                        }

                        m_Seeks = m_Seeks.OrderBy(x => x.Pos).ToList();
                    }
                    break;
                }
            }

            // Leaves the stream at the start of the movi list.
            m_Reader.BaseStream.Position = m_MoviPos;
        }


        /// <summary>
        /// Opens the file and parses each top-level RIFF list by its form type: the AVI list
        /// through ParseAVI and each AVIX list through ParseAVIX, while other types are ignored.
        /// Exceptions are traced and make the result false. A reader that was already created stays
        /// open until Close or Dispose.
        /// </summary>
        public override bool Open(string filename)
        {
            bool bRes = true;
            try
            {

            m_Reader = new BinaryReader(File.OpenRead(filename));

            ParseList(m_Reader.BaseStream.Length, out m_TotalMap);
            foreach (var map in m_TotalMap)
            {
                m_Reader.BaseStream.Position = map.Pos;
                // Steps back 8 bytes from map.Pos to read the 12-byte RIFF header, whose last four
                // bytes hold the form type.
                m_Reader.BaseStream.Position = m_Reader.BaseStream.Position - 8;
                var ckcid = JalbeRen.Riff.CQRIFF_Header.FromByte(m_Reader.ReadBytes(12));
                switch (ckcid.Type)
                {
                    case "AVI ":
                    {
                        List<CQParseRiffData> test;
                        // After the 12-byte read the stream sits 4 bytes past map.Pos, at the
                        // first child, so ParseList covers the children up to the end of the list.
                        ParseList(map.Pos + map.Size, out test);
                        ParseAVI(test);
                    }
                    break;
                    case "AVIX":
                    {
                        List<CQParseRiffData> test;
                        ParseList(map.Pos + map.Size, out test);
                        ParseAVIX(test);
                    }
                    break;
                }
            }
            // Sorting by file position merges the samples from idx1 and from every index into file
            // order, which the VideoIndex cursor walks.
            m_Seeks = m_Seeks.OrderBy(x => x.Pos).ToList();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Closes the reader through Dispose. Afterwards IsEnd reports true, and the reading
        /// methods must not be called because they use m_Reader.
        /// </summary>
        public override bool Close()
        {
            var bRes = true;
            Dispose();
            return bRes;
        }

        /// <summary>
        /// Reads up to size bytes at pos, clamped to the bytes left in the file. With pos 1000,
        /// size 500 and a 1200-byte file it reads 200 bytes; a pos at or past the end, or a
        /// negative size, reads none.
        /// </summary>
        private byte[] ReadSampleBytes(long pos, int size)
        {
            m_Reader.BaseStream.Position = pos;
            long remaining = m_Reader.BaseStream.Length - pos;
            int count = (int)Math.Max(0L, Math.Min((long)size, remaining));
            return m_Reader.ReadBytes(count);
        }

        /// <summary>
        /// Calls after the first do nothing, because m_Reader is set to null.
        /// </summary>
        public void Dispose()
        {
            if (m_Reader != null)
            {
                m_Reader.Close();
                m_Reader = null;
            }
        }

        /// <summary>
        /// Reads the sample at VideoIndex whatever its type, appends it to data and advances the
        /// cursor. Returns the number of bytes read, or -1 when no sample is left. The count can be
        /// below the indexed size when the sample runs past the end of the file.
        /// </summary>
        public int GetNextVideo(MemoryStream data, out bool key)
        {
            int bRes = -1;
            key = false;
            if( VideoIndex < m_Seeks.Count)
            {
                CQMediaSampleIndex seek = m_Seeks[VideoIndex];
                var d = ReadSampleBytes(seek.Pos, seek.Size);
                bRes = d.Length;
                data.Write(d, 0, bRes);
                key = seek.IsKeyFrame;
                VideoIndex++;
            }
            return bRes;
        }

        /// <summary>
        /// Appends the next sample to data.Frame and hands over its index entry. Returns 0 whether
        /// or not a sample was left, so callers test IsEnd.
        /// </summary>
        public int GetNextSample( CQMediaSample data )
        {
            if (VideoIndex < m_Seeks.Count)
            {
                CQMediaSampleIndex seek = m_Seeks[VideoIndex];

                var d = ReadSampleBytes(seek.Pos, seek.Size);
                data.Frame.Write(d, 0, d.Length);
                data.Index = seek;
                VideoIndex++;
            }

            return 0 ;
        }

        /// <summary>
        /// Like GetNextVideo, but it also reports the sample type. At the end it still returns
        /// true, with mediatype None and nothing written.
        /// </summary>
        public bool GetNextFrame(MemoryStream data, out bool key, out QSampleTypes mediatype)
        {
            bool bRes = true;
            key = false;
            mediatype = QSampleTypes.None;
            if (VideoIndex < m_Seeks.Count)
            {
                CQMediaSampleIndex seek = m_Seeks[VideoIndex];
                mediatype = seek.SampleType;

                var d = ReadSampleBytes(seek.Pos, seek.Size);
                data.Write(d, 0, d.Length);
                key = seek.IsKeyFrame;
                VideoIndex++;
            }

            return bRes;
        }

        public int GetNextAudio(System.IO.MemoryStream data, int len)
        {
            return -1;
        }

        /// <summary>
        /// True once a vids strf has been read.
        /// </summary>
        public bool HasVideo { get { return m_VideoForamt != null; } }
        public bool HasAudio { get { return m_AudioFormat != null; } }

        /// <summary>
        /// True after Close or Dispose, or once the cursor has passed every sample. IsVideoEnd
        /// gives the same answer.
        /// </summary>
        public bool IsEnd()
        {
            bool bRes = m_Reader == null;
            if (!bRes)
            {
                bRes = VideoIndex >= m_Seeks.Count; 
            }
            return bRes;
        }

        public bool IsVideoEnd {
            get {
                bool bRes = m_Reader == null;
                if (!bRes)
                {
                    bRes = VideoIndex >= m_Seeks.Count;
                }
                return bRes;
            }
        }

        

        public JalbeRen.Spec.CQWAVEFORMATEX AudioFormat
        {
            get { return m_AudioFormat; }
        }

        public JalbeRen.Spec.CQBITMAPINFOHEADER VideoForamt
        {
            get { return m_VideoForamt; }
        }

        /// <summary>
        /// Whole seconds, as rounded in Parsestrl.
        /// </summary>
        public double Duration { get { return m_Duration; } }

        public double FrameRate { get { return m_FrameRate; } }

        /// <summary>
        /// Same as Seek(double) but takes milliseconds: 2500 ms at 25 fps gives video frame 62.
        /// </summary>
        public bool Seek( int minsec )
        {
            bool bRes = true;
            // Dividing by 1000.0 keeps fractions of a second, so 2500 gives 2.5.
            double sec = minsec / 1000.0;
            int vtime = (int)(this.FrameRate * sec);

            for (int i = VideoSampleIndex(vtime); i >= 0; i--)
            {
                if (m_Seeks[i].IsKeyFrame == true && m_Seeks[i].SampleType == QSampleTypes.Video)
                {
                    VideoIndex = i;
                    break;
                }
            }
            return bRes;
        }
    }
}
