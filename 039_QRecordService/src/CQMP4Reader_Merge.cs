/*
 * Stitches the video samples of several recordings into one virtual MP4 made of ftyp, moov and a
 * single mdat, without copying any media data. Callers fill MP4Files and then call the
 * parameterless Open. Open opens each existing file as a CQMP4Reader_MKV, lets Buildmoov build one
 * video track plus a per-sample map in m_MergeIndexs, and then sizes mdat and the whole file.
 * GetNextVideo walks the merged sample list. For each sample it points the owning source reader at
 * that sample's own index and reads through it, so the merged reader and its sources share
 * position state. Close closes every source reader.
 */
using JalbeRen.MP4;
using JalbeRen.MP4.Define;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace QRecordService
{
    /// <summary>
    /// Names one source recording and a sample range in it. BeginIndex and EndIndex both at -1 mean the
    /// whole file, with EndIndex exclusive.
    /// </summary>
    public class CQMP4Reader_MergeData
    {
        /// <summary>
        /// Setting both indices to -1 is the marker that Buildmoov reads as taking every sample of
        /// the file.
        /// </summary>
        public CQMP4Reader_MergeData()
        {
            BeginIndex = EndIndex = -1;
        }

        /// <summary>
        /// begin is the first source sample index taken and end is one past the last. Both count
        /// every entry of the source's MediaIndexs, audio included, though only video entries are
        /// kept.
        /// </summary>
        public CQMP4Reader_MergeData(string name,int begin,int end)
        {
            FileName = name;
            BeginIndex = begin;
            EndIndex = end;
        }

        public string FileName
        {
            get;
            set;
        }

        public int BeginIndex
        {
            get;
            set;
        }

        public int EndIndex
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Presents several recordings (MKV, read as CQMP4Reader_MKV) as one virtual MP4 with a single video track. It rebuilds moov,
    /// and every sample read is passed to the source reader that owns it.
    /// </summary>
    public class CQMP4Reader_Merge : CQMP4Reader
    {
        /// <summary>
        /// Maps one sample of the merged track to the source reader that holds it and to that
        /// sample's index in the source's MediaIndexs. Entries sit in m_MergeIndexs in the same
        /// order as the merged stsz table.
        /// </summary>
        public class CQMerageIndex
        {
            public int SrcIndex
            {
                get;
                set;
            }

            public CQMP4Reader Src
            {
                get;
                set;
            }

            public CQMerageIndex()
            {
            }
        }

        /// <summary>
        /// Sum of the ftyp, mdat and moov RealSize values. It is set at the end of Open and stays
        /// zero before that.
        /// </summary>
        private long m_FileSize;

        public long FileSize
        {
            get { return m_FileSize; }
        }

        public CQMP4Box_ftyp ftyp
        {
            get { return m_Box_ftyp; }
        }

        public CQMP4Box mdat
        {
            get { return m_Box_mdat; }
        }

        /// <summary>
        /// Source readers in MP4Files order, holding only files that existed at Open. Buildmoov
        /// indexes this list with the same k as the filtered merge data, so the two lists must stay
        /// aligned.
        /// </summary>
        List<CQMP4Reader> m_MP4Readers;
        /// <summary>
        /// One entry per merged video sample; GetNextVideo reads the entry at VideoIndex.
        /// </summary>
        List<CQMerageIndex> m_MergeIndexs;
        /// <summary>
        /// When true, Open writes the real chunk offset into co64. That places the sample data
        /// right after ftyp, moov and the 16-byte mdat header.
        /// </summary>
        public bool IsQuickStart
        {
            get;
            set;
        }

        public List<CQMP4Reader_MergeData> MP4Files
        {
            get;
            set;
        }

        /// <summary>
        /// ftyp and mdat get CalculateSize up front, so their RealSize is ready when Open adds up
        /// offsets and the file size.
        /// </summary>
        public CQMP4Reader_Merge()
        {
            MP4Files = new List<CQMP4Reader_MergeData>();
            m_Box_ftyp = new CQMP4Box_ftyp();
            m_Box_ftyp.CalculateSize();
            m_Box_mdat = new CQMP4Box_mdat();
            m_Box_mdat.CalculateSize();
            m_MergeIndexs = new List<CQMerageIndex>();
            m_MP4Readers = new List<CQMP4Reader>();
        }

        /// <summary>
        /// Opening from a stream is refused; the merged reader opens only through the parameterless
        /// Open after MP4Files is set.
        /// </summary>
        public override bool Open(Stream data)
        {
            return false;
        }

        /// <summary>
        /// Opening by a single name is refused as well; the parameterless Open is the only entry
        /// point.
        /// </summary>
        public override bool Open(string name)
        {
            return false;
        }

        /// <summary>
        /// Files that do not exist are skipped, so mergeDatas and m_MP4Readers grow together and
        /// stay index-aligned. result is never set to false in the code shown, so the method
        /// returns true.
        /// </summary>
        public bool Open()
        {
            bool result = true;
            List<CQMP4Reader_MergeData> mergeDatas = new List<CQMP4Reader_MergeData>();
            for (int i = 0; i < MP4Files.Count; i++)
            {
                if (System.IO.File.Exists(MP4Files[i].FileName))
                {
                    mergeDatas.Add(MP4Files[i]);
                    CQMP4Reader mp4Reader = new CQMP4Reader_MKV();
                    mp4Reader.Open(MP4Files[i].FileName);
                    m_MP4Readers.Add(mp4Reader);
                }
            }

            // Buildmoov fills the moov tables first. CalculateSize has to run after it so moov's
            // RealSize reflects the final table lengths, which the offset below depends on.
            Buildmoov(m_MP4Readers, mergeDatas);
            m_Box_moov.CalculateSize();
            if (IsQuickStart)
            {
                // For example, an ftyp RealSize of 24 and a moov RealSize of 1000 give a chunk
                // offset of 1040: the first byte after the 16-byte mdat header. Changing moov
                // after this point would leave the offset pointing at the wrong byte.
                m_Box_moov.traks.First().mdia.minf.stbl.co64.Table[0] = m_Box_moov.RealSize + m_Box_ftyp.RealSize + 16;
            }
            
            
            // The mdat payload is the sum of every sample size in stsz; the 16 added next covers
            // mdat's own header.
            long src_mediarawdatasize = 0;
            for (int i = 0; i < m_Box_moov.traks.First().mdia.minf.stbl.stsz.Table.Count; i++)
                src_mediarawdatasize += m_Box_moov.traks.First().mdia.minf.stbl.stsz.Table[i];

            src_mediarawdatasize += 16;

            // A Size of 1 tells an MP4 reader that the 64-bit Largesize field holds the box size,
            // so the header is 16 bytes rather than 8.
            m_Box_mdat.Largesize = (ulong)src_mediarawdatasize;
            m_Box_mdat.Size = 1;
            if (m_Box_mdat.Largesize == 0)
                m_Box_mdat.Largesize = 16;

            // The base seek table is built only after moov and mdat have their final sizes.
            base.BuildSeekTable();

            m_FileSize = (long)(m_Box_ftyp.RealSize + m_Box_mdat.RealSize + m_Box_moov.RealSize);

            return result;
        }

        /// <summary>
        /// Builds a moov with a single video track (ID 1) listing only the video samples from each
        /// source's range, in source order. Movie time uses 1000 units per second and media time
        /// uses 1000000. Only the first source supplies vmhd, frame size and the avc1 or hvc1
        /// sample description. Later sources must therefore carry the same stream format for the
        /// merged track to decode.
        /// </summary>
        public void Buildmoov(List<CQMP4Reader> mp4rs, List<CQMP4Reader_MergeData> ll)
        {
            m_Box_moov = new CQMP4Box_moov();
            m_Box_moov.mvhd.TimeScale = 1000;
            CQMP4Box_trak box_trak_video = new CQMP4Box_trak();
            box_trak_video.tkhd.TrackID = 1;
            box_trak_video.mdia.mdhd.TimeScale = 1000000;
            m_Box_moov.traks.Add(box_trak_video);
            try
            {
                for (int k = 0; k < mp4rs.Count; k++)
                {
                    if (k == 0)
                    {
                        if (null != mp4rs[k].moov.traks.First().mdia.minf.vmhd)
                        {
                            box_trak_video.mdia.minf.vmhd = mp4rs[k].moov.traks.First().mdia.minf.vmhd;
                        }

                        m_VideoFormat = m_MP4Readers[k].VideoForamt;
                        box_trak_video.tkhd.Height = m_VideoFormat.biHeight;
                        box_trak_video.tkhd.Width = m_VideoFormat.biWidth;
                        if (null != mp4rs[k].moov.traks.First().mdia.minf.stbl.stsd.avc1)
                        {
                            box_trak_video.mdia.minf.stbl.stsd.avc1 = mp4rs[k].moov.traks.First().mdia.minf.stbl.stsd.avc1;
                            box_trak_video.mdia.minf.stbl.stsd.Entries = 1;
                            m_avcC = mp4rs[k].moov.traks.First().mdia.minf.stbl.stsd.avc1.avcC;
                        }
                        if (null != mp4rs[k].moov.traks.First().mdia.minf.stbl.stsd.hvc1)
                        {
                            box_trak_video.mdia.minf.stbl.stsd.hvc1 = mp4rs[k].moov.traks.First().mdia.minf.stbl.stsd.hvc1;
                            box_trak_video.mdia.minf.stbl.stsd.Entries = 1;
                            m_hvcC = box_trak_video.mdia.minf.stbl.stsd.hvc1.hvcC;
                        }
                    }
                    // If either index is something other than -1, the pair is used as given, as a
                    // half-open range from begin up to but not including end.
                    int begin = ll[k].BeginIndex;
                    int end = ll[k].EndIndex;
                    if(begin ==-1 && end ==-1)
                    {
                        begin = 0;
                        end = mp4rs[k].MediaIndexs.Count;
                    }
                    for (int i = begin; i < end; i++)
                    {
                        // One video track: the sources' audio samples are left out.
                        JalbeRen.CQMediaSampleIndex index = mp4rs[k].MediaIndexs[i];
                        if (index.SampleType != JalbeRen.QSampleTypes.Video)
                        {
                            continue;
                        }
                        CQMP4Box_stbl stbl = box_trak_video.mdia.minf.stbl;
                        stbl.stsz.Table.Add((uint)index.Size);
                        if (index.IsKeyFrame)
                        {
                            // stss holds 1-based sample numbers, so the new stsz count is this
                            // sample's number. For example, a key frame added as the third sample
                            // records 3.
                            stbl.stss.Table.Add((uint)stbl.stsz.Table.Count);
                        }
                        // Each sample gets its own stts entry with a count of 1. Example: a 40 ms
                        // duration is 400000 ticks; 400000 times 1000000 divided by 10000000 ticks
                        // per second gives a delta of 40000.
                        stbl.stts.Table.Add(new CQMP4Box_stts.TableData(1, (uint)(index.Duration.Ticks * box_trak_video.mdia.mdhd.TimeScale / TimeSpan.TicksPerSecond)));
                        box_trak_video.tkhd.Duration += index.Duration;
                        // Appended in step with stsz, so merged sample n (0-based) maps to entry n
                        // here.
                        m_MergeIndexs.Add(new CQMerageIndex() { Src = mp4rs[k], SrcIndex = i });
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the merge but keeps everything added so far; the entry counts
                // below are still taken from the tables as they stand.
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }

            box_trak_video.mdia.minf.stbl.stss.Entries = (uint)box_trak_video.mdia.minf.stbl.stss.Table.Count;
            box_trak_video.mdia.minf.stbl.stsz.Entries = (uint)box_trak_video.mdia.minf.stbl.stsz.Table.Count;
            box_trak_video.mdia.minf.stbl.stts.Entries = (uint)box_trak_video.mdia.minf.stbl.stts.Table.Count;

            // One stsc entry puts every sample into a single chunk 1 using sample description 1,
            // so a single co64 offset covers the whole mdat.
            box_trak_video.mdia.minf.stbl.stsc.Table.Add(new CQMP4Box_stsc.TableData(1, box_trak_video.mdia.minf.stbl.stsz.Entries, 1));
            box_trak_video.mdia.minf.stbl.stsc.Entries = (uint)box_trak_video.mdia.minf.stbl.stsc.Table.Count;

            // Offset 0 is a placeholder that Open replaces only when IsQuickStart is set.
            box_trak_video.mdia.minf.stbl.co64.Table.Add(0);
            box_trak_video.mdia.minf.stbl.co64.Entries = (uint)box_trak_video.mdia.minf.stbl.co64.Table.Count;

            m_Box_moov.mvhd.Duration = box_trak_video.tkhd.Duration;
            m_Box_moov.traks.First().mdia.mdhd.Duration = box_trak_video.tkhd.Duration;
        }

        /// <summary>
        /// ts receives the Duration of the sample just read. That sample sits at VideoIndex-1
        /// because the inner call has already advanced VideoIndex. ts stays zero when nothing was
        /// read.
        /// </summary>
        public override int GetNextVideo(MemoryStream data, out bool key, out TimeSpan ts)
        {
            key = false;
            ts = TimeSpan.FromTicks(0);
            int size = GetNextVideo(data, out key);
            if (size > 0)
            {
                ts = MediaIndexs[VideoIndex-1].Duration;
            }
            return size;
        }

        /// <summary>
        /// Reads the sample at VideoIndex by moving the owning source reader to its SrcIndex and
        /// asking that reader for its next video sample, which it writes into data. key ends up
        /// holding the source reader's answer. The returned size comes from the merged MediaIndexs,
        /// and 0 means the end of the merged list was reached.
        /// </summary>
        public override int GetNextVideo(MemoryStream data,out bool key)
        {
            key = false;
            int size = 0;
            if (VideoIndex < MediaIndexs.Count)
            {
                key = MediaIndexs[VideoIndex].IsKeyFrame;
                CQMerageIndex mergeIndex = m_MergeIndexs[VideoIndex];
                mergeIndex.Src.VideoIndex = mergeIndex.SrcIndex;
                mergeIndex.Src.GetNextVideo(data, out key);
                size = MediaIndexs[VideoIndex].Size;
                VideoIndex += 1;
            }
            return size;
        }

        /// <summary>
        /// Closes each source reader and empties MediaIndexs.
        /// </summary>
        public override bool Close()
        {
            for (int i = 0; i < m_MP4Readers.Count; i++)
            {
                m_MP4Readers[i].Close();
                MediaIndexs.Clear();
            }

            return true;
        }
    }
}
