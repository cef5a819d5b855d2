/*
 * Reads an MP4 file into a tree of box objects, then turns the video track's sample tables into a
 * flat list of per-frame entries that callers can step through or seek in. Open walks the
 * top-level boxes with one shared BinaryReader. It recurses through nested Parse_ methods, each of
 * which reads fields at the current stream position, and after every child box the caller jumps to
 * that box's end. BuildSeekTable then combines the stsz, stss, stts, stsc and stco or co64 tables
 * into CQMediaSampleIndex entries carrying size, file offset, time and key-frame links, and Open
 * groups these entries into GOPs. GetNextVideo, GetNextSample and Seek move VideoIndex over that
 * list and copy frame bytes from the file, optionally rewriting length prefixes into start codes.
 * Close releases the file and resets the index state that Open rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using JalbeRen.MP4.Define;
using JalbeRen.MP4.Define.Fragment;
using JalbeRen.Spec;

namespace JalbeRen.MP4
{
    /// <summary>
    /// Holds the open file reader, the parsed box tree and the frame index as instance state, so
    /// one instance works on one file at a time.
    /// </summary>
    public class CQMP4Reader: IJalbeRenReader
    {
        /// <summary>
        /// Playback direction. Open and Seek read it to decide where VideoIndex lands, and
        /// SetOretetion changes it.
        /// </summary>
        public Oretetions m_Oretetion;
        /// <summary>
        /// The single cursor shared by every parser. Each Parse_ method reads from its current
        /// Position, so nested parsing depends on callers moving Position to the end of each box
        /// afterwards.
        /// </summary>
        protected BinaryReader m_Reader;
        /// <summary>
        /// Holds the brands read by Parse_ftyp.
        /// </summary>
        protected CQMP4Box_ftyp m_Box_ftyp;
        /// <summary>
        /// Root of the parsed movie header. BuildSeekTable, Duration, FrameRate, HasAudio and
        /// Parse_tfhd all read it.
        /// </summary>
        protected CQMP4Box_moov m_Box_moov;
        /// <summary>
        /// Only the header of mdat is kept. Frame bytes are read later through m_Reader at the
        /// offsets stored in MediaIndexs.
        /// </summary>
        protected CQMP4Box m_Box_mdat;
        /// <summary>
        /// Set while parsing an hvc1 or hev1 sample entry and exposed through hvcC. Close sets it
        /// back to null.
        /// </summary>
        protected CQMP4Box_hvcC m_hvcC;
        /// <summary>
        /// Set while parsing an avc1 sample entry and exposed through avcC. Close sets it back to
        /// null.
        /// </summary>
        protected CQMP4Box_avcC m_avcC;
        /// <summary>
        /// Raw mvhd duration in timescale units, before conversion to seconds.
        /// </summary>
        private long m_DurationLong;
        /// <summary>
        /// Checked first by IsVideoEnd and IsEnd, before the index range. It starts false.
        /// </summary>
        private bool m_IsVideoEnd = false;

        /// <summary>
        /// Built by Parse_avc1 or Parse_hvc1 from the sample entry's width and height. A later
        /// visual sample entry replaces an earlier one.
        /// </summary>
        protected CQBITMAPINFOHEADER m_VideoFormat;

        /// <summary>
        /// 是否只读取关键帧
        /// </summary>
        public bool IsOnlyKey { get; set; }
        /// <summary>
        /// 是否添加起始码
        /// </summary>
        public bool IsAddStartCode { get; set; }
        /// <summary>
        /// 媒体索引
        /// </summary>
        public List<CQMediaSampleIndex> MediaIndexs { get; set; }
        /// <summary>
        /// 当前视频索引
        /// </summary>
        public int VideoIndex { get; set; }

        /// <summary>
        /// 媒体文件AVCC
        /// </summary>
        public CQMP4Box_avcC avcC
        {
            get { return m_avcC; }
        }
        /// <summary>
        /// 媒体文件HVCC
        /// </summary>
        public CQMP4Box_hvcC hvcC
        {
            get { return m_hvcC; }
        }
        /// <summary>
        /// 媒体文件MOOV
        /// </summary>
        public CQMP4Box_moov moov
        {
            get { return m_Box_moov; }
        }

        /// <summary>
        /// 媒体文件名
        /// </summary>
        public string FileName
        {
            get ;
            set;
        }
        /// <summary>
        /// Creates the index list up front so that Close, which clears it, and HasVideo can run
        /// before the first Open.
        /// </summary>
        public CQMP4Reader()
        {
            MediaIndexs = new List<CQMediaSampleIndex>(); 
        }
      


        /// <summary>
        /// 打开媒体文件数据流
        /// </summary>
        /// <param name="data">数据流</param>
        /// <returns>是否已经打开</returns>
        public virtual bool Open(Stream data)
        {
            return true;
        }

        /// <summary>
        /// 设置快进方向
        /// </summary>
        /// <param name="oretetion">oretetion</param>
        public void SetOretetion(Oretetions oretetion)
        {
            // Only a real change of direction is stored. It affects later Seek calls and the
            // VideoIndex chosen by the next Open.
            if (m_Oretetion != oretetion)
            {
                m_Oretetion = oretetion;
                switch (m_Oretetion)
                {
                    case Oretetions.Forward:
                        if (IsOnlyKey)
                        {

                        }
                        break;
                    case Oretetions.Rewind:
                        if (IsOnlyKey)
                        {

                        }
                        break;
                }
            }
        }
        /// <summary>
        /// 打开媒体文件地址
        /// </summary>
        /// <param name="name">媒体文件地址</param>
        /// <returns>是否已经打开</returns>
        public virtual bool Open(string name)
        {
            // Closes first, so a reused instance drops the previous file's reader and frame list
            // before BuildSeekTable appends new entries to MediaIndexs.
            Close();
            FileName = name;
            // FileShare.ReadWrite allows the open to succeed while another handle still has the
            // file open for writing.
            m_Reader = new BinaryReader(File.Open(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            // Top-level walk. Each pass reads one box header and dispatches on its four-character
            // type, and boxes of any other type are passed over.
            while (m_Reader.BaseStream.Position < m_Reader.BaseStream.Length)
            {
                CQMP4Box box = new CQMP4Box();
                ReadBox(box);
                switch (box.Type)
                {
                    case "moov":
                        m_Box_moov = new CQMP4Box_moov(box);
                        Parse_moov(m_Box_moov);
                        break;
                    case "ftyp":
                        m_Box_ftyp = new CQMP4Box_ftyp(box);
                        Parse_ftyp(m_Box_ftyp);
                        break;
                    case "mdat":
                        m_Box_mdat = new CQMP4Box(box);
                        break;
                    case "moof":
                        CQMP4Box_moof boxmoof=new CQMP4Box_moof(box);
                        Parse_moof(boxmoof);
                        break;
                }
                // Jumps to the box end no matter how much the parser consumed, using the 64-bit
                // size when Size is 1, so the next header is read at the right place. For example,
                // a box at offset 32 with Size 1000 sends the cursor to 1032.
                m_Reader.BaseStream.Position = box.Offset + (long)(box.Size == 1 ? box.Largesize : box.Size);
            }
            // The sample tables are complete only after the whole file has been walked, so the
            // index is built last.
            BuildSeekTable();
            #region 设置GOP时长，数量
            // Groups frames into GOPs. Each key frame closes the group collected so far and starts
            // a new one, and every member of a closed group gets the group's frame count and
            // summed duration. For example, key flags K,n,n,K,n with 40 ms frames give the first
            // three entries GOP_Count 3 and GOP_Duration 120 ms, and the last two entries 2 and 80
            // ms.
            var gops = new List<CQMediaSampleIndex>();
            for (int i = 0; i < MediaIndexs.Count; i++)
            {
                if (MediaIndexs[i].IsKeyFrame)
                {
                    if (gops.Count > 0)
                    {
                        int cnt = gops.Count;
                        TimeSpan duration = TimeSpan.FromTicks(gops.Sum(x => x.Duration.Ticks));
                        foreach (var item in gops)
                        {
                            item.GOP_Count = cnt;
                            item.GOP_Duration = duration;
                        }
                    }
                    gops.Clear();
                }
                gops.Add(MediaIndexs[i]);
            }
            // The final group has no key frame after it to close it, so it is finished here.
            if (gops.Count > 0)
            {
                int cnt = gops.Count;
                TimeSpan duration = TimeSpan.FromTicks(gops.Sum(x => x.Duration.Ticks));
                foreach (var item in gops)
                {
                    item.GOP_Count = cnt;
                    item.GOP_Duration = duration;
                }
            }
            gops.Clear();
            #endregion
            #region 默认第一帧为关键帧
            if (MediaIndexs.Count > 0)
            {
                // Forward playback starts at the first frame. Otherwise playback starts at the
                // KeyIndex of the last key frame, so rewinding begins in the final GOP.
                if (m_Oretetion == Oretetions.Forward)
                {

                    VideoIndex = 0;
                }
                else
                {
                    var keys = MediaIndexs.Where(x => x.IsKeyFrame);
                    if (keys.Count() > 0)
                    {
                        VideoIndex = keys.Last().KeyIndex;
                    }
                }
            }
            #endregion
            return true;
        }
        /// <summary>
        /// Builds one CQMediaSampleIndex per sample of every track whose handler is vide, appending
        /// to MediaIndexs. Size and codec come first, then key-frame marks, times and file offsets
        /// in separate passes. It expects moov to have been parsed, and each pass walks MediaIndexs
        /// from index zero in sample order.
        /// </summary>
        protected void BuildSeekTable()
        {
            foreach (var trak in m_Box_moov.traks)
            {
                if (trak.mdia.hdlr.HandlerType == "vide")
                {
                    // A parsed hvc1 or hev1 entry marks the track as HEVC. Any other track is
                    // treated as H264.
                    var codec = trak.mdia.minf.stbl.stsd.hvc1 != null ? VideoCodecs.Hevc : VideoCodecs.H264;
                    // A nonzero stsz SampleSize means every sample has that one size, so the
                    // per-sample table is not used.
                    if (trak.mdia.minf.stbl.stsz.SampleSize > 0)
                    {
                        // Rejects a constant size whose total exceeds the file length before that
                        // many entries are created. The product is taken in ulong so it cannot
                        // wrap. For example, 1,000,000 samples of 50,000 bytes describe 50 GB and
                        // throw for a 1 GB file.
                        if ((ulong)trak.mdia.minf.stbl.stsz.Entries * (ulong)trak.mdia.minf.stbl.stsz.SampleSize > (ulong)m_Reader.BaseStream.Length)
                        {
                            throw new InvalidDataException("Sample table describes more data than the file contains");
                        }
                        for (int i = 0; i < trak.mdia.minf.stbl.stsz.Entries; i++)
                        {
                            var item = new CQMediaSampleIndex();
                            item.Size = (int)trak.mdia.minf.stbl.stsz.SampleSize;
                            item.SampleType = QSampleTypes.Video;
                            item.VideoCodec = codec;
                            MediaIndexs.Add(item);
                        }
                    }
                    else
                    {
                        // Each table value is the size of one sample, in sample order.
                        foreach (var sample in trak.mdia.minf.stbl.stsz.Table)
                        {
                            var item = new CQMediaSampleIndex();
                            item.Size = (int)sample;
                            item.SampleType = QSampleTypes.Video;
                            item.VideoCodec = codec;
                            MediaIndexs.Add(item);
                        }
                    }
                    #region 关键帧标记
                    int lasti = 0;
                    if (trak.mdia.minf.stbl.stss == null)//没有stss，每一帧都是关键帧
                    {
                        // Every sample is its own seek target, so its KeyIndex equals its
                        // position.
                        for (int i = 0; i < MediaIndexs.Count; i++)
                        {
                            MediaIndexs[i].IsKeyFrame = true;
                            MediaIndexs[i].KeyIndex = i;
                        }
                    }
                    // stss lists the 1-based sample numbers of key frames. For each key after the
                    // first, samples from the previous key up to just before this one get the
                    // previous key's index as KeyIndex, and the last key also claims every sample
                    // to the end. For example, stss 1, 31, 61 over 80 samples gives KeyIndex 0 to
                    // samples 0-29, 30 to samples 30-59 and 60 to samples 60-79.
                    for (int i = 0; trak.mdia.minf.stbl.stss != null && i < trak.mdia.minf.stbl.stss.Table.Count; i++)
                    {
                        // A sample number outside the list is traced and skipped rather than
                        // stopping the build.
                        try
                        {
                            MediaIndexs[(int)trak.mdia.minf.stbl.stss.Table[i] - 1].IsKeyFrame = true;
                            if (i > 0)
                            {
                                int f = (int)trak.mdia.minf.stbl.stss.Table[i - 1] - 1;
                                uint t = trak.mdia.minf.stbl.stss.Table[i] - 1;
                                int t2 = (int)t;
                                t2 = (int)t;
                                if (i == trak.mdia.minf.stbl.stss.Table.Count- 1)//最后一个，把最后所有的帧都算为最后GOP的帧
                                {
                                    lasti = t2;
                                    for (int j = lasti; j < MediaIndexs.Count; j++)
                                    {
                                        MediaIndexs[j].KeyIndex = lasti;
                                    }
                                }
                                for (int j = f; j < t2; j++)
                                {
                                    MediaIndexs[j].KeyIndex = f;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine(e.Message);
                            Trace.WriteLine(e.StackTrace);
                        }
                    }
                    #endregion
                    //////////////////////////////////////////////////////////////////////////////
                    //按照时间计算，桢率帧率不同时会出现计算误差
                    //////////////////////////////////////////////////////////////////////////////
                    #region 采样时间
                    int ii = 0;
                    // duration is the running start time and preduration the running end time.
                    // Both accumulate in decimal and are converted to double only when used.
                    decimal duration = 0;
                    decimal preduration = 0;
                    foreach (var stts in trak.mdia.minf.stbl.stts.Table)
                    {
                        // Each stts entry is a run of Count samples sharing one Duration in track
                        // timescale units. For example, Duration 3000 at TimeScale 90000 is 1/30
                        // s, so samples 0, 1 and 2 start at 0, 0.0333 and 0.0667 s.
                        decimal d = stts.Duration;
                        //尺子长，标注的精度就要越高
                        decimal drul = trak.mdia.mdhd.TimeScale;//一帧数据：时间=sample_duration/mdhd.timescale
                        decimal a = d / drul;
                        for (int j = 0; j < stts.Count; j++)
                        {
                            preduration += a;
                            double ds = decimal.ToDouble(preduration);
                            if (ds > Duration.TotalSeconds)
                            {
                                Trace.WriteLine("");
                            }
                            // Every sample stores its own length. Time of sample n is the sum of
                            // the lengths of samples 1 through n, and the first sample starts at
                            // zero; within one run this equals n times the run's length.
                            MediaIndexs[ii].Duration = TimeSpan.FromSeconds(decimal.ToDouble(a));
                            if (ii == 0)
                            {
                                MediaIndexs[ii].Time = new TimeSpan();
                            }
                            else
                            {
                                duration += a;
                                MediaIndexs[ii].Time = TimeSpan.FromSeconds(decimal.ToDouble(duration));
                                if (MediaIndexs[ii].Time > Duration)
                                {
                                    var c=MediaIndexs.Count;
                                    Trace.WriteLine("");
                                }
                            }
                            ii++;
                        }
                    }
                    #endregion
                    #region 采样地址
                    // ii restarts at zero because offsets go to the same entries, in the same
                    // sample order, as in the earlier passes.
                    ii = 0;
                    // Each stsc entry applies its SamplePerChunk to a range of chunks. Chunk
                    // numbers are 1-based indexes into stco or co64.
                    for (int i = 0; i < trak.mdia.minf.stbl.stsc.Table.Count; i++)
                    {
                        ulong offset = 0;
                        try
                        {
                            //本条目的块到下一条目的首块为止，最后一条到最后一块
                            uint lastChunk = i + 1 < trak.mdia.minf.stbl.stsc.Table.Count ? trak.mdia.minf.stbl.stsc.Table[i + 1].FirstChunk - 1 : (uint)(trak.mdia.minf.stbl.stco != null ? trak.mdia.minf.stbl.stco.Table.Count : trak.mdia.minf.stbl.co64.Table.Count);
                            // For example, stsc entries {1,2} and {3,1} with 4 chunks: chunks 1-2
                            // carry two samples each and chunks 3-4 one each, six samples in all.
                            for (uint chunk = trak.mdia.minf.stbl.stsc.Table[i].FirstChunk; chunk <= lastChunk; chunk++)
                            {
                                // stco holds 32-bit chunk offsets and co64 holds 64-bit ones. The
                                // 32-bit table is used when both are present.
                                if (trak.mdia.minf.stbl.stco != null)
                                {
                                    offset = trak.mdia.minf.stbl.stco.Table[(int)chunk - 1];
                                }
                                else if (trak.mdia.minf.stbl.co64 != null)
                                {
                                    offset = trak.mdia.minf.stbl.co64.Table[(int)chunk - 1];
                                }
                                long pos = 0;
                                for (int j = 0; j < trak.mdia.minf.stbl.stsc.Table[i].SamplePerChunk; j++)
                                {
                                    try
                                    {
                                        //每块的第一帧从块偏移开始
                                        if (j == 0)
                                        {
                                            pos = (long)offset;
                                            MediaIndexs[ii].Pos = pos;
                                        }
                                        else
                                        {
                                            // Later samples in a chunk follow the previous one
                                            // with no gap. For example, a chunk offset of 1000 and
                                            // sizes 100 and 200 give sample positions 1000 and
                                            // 1100.
                                            MediaIndexs[ii].Pos= MediaIndexs[ii - 1].Pos + MediaIndexs[ii - 1].Size;
                                        }
                                        ii++;
                                    }
                                    catch (Exception e)
                                    {
                                        Trace.WriteLine(e.Message);
                                        Trace.WriteLine(e.StackTrace);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine(e.Message);
                            Trace.WriteLine(e.StackTrace);
                        }
                    }
                    // After the index is rebuilt, playback starts from the first frame. Open may
                    // replace this for rewind.
                    if (MediaIndexs.Count > 0)
                    {
                        VideoIndex = 0;
                    }
                    #endregion
                }
            }
        }
        /// <summary>
        /// Reads the major brand, the minor version and, as one string, every remaining byte of the
        /// box. CompatibleBrands is therefore the four-character brands run together.
        /// </summary>
        private void Parse_ftyp(CQMP4Box_ftyp data)
        {
            long end = data.Offset + data.Size;
            data.MajorBrand = Encoding.UTF8.GetString(m_Reader.ReadBytes(4));
            data.MinorVersion = Bytes2uint(m_Reader.ReadBytes(4));
            data.CompatibleBrands = Encoding.UTF8.GetString(m_Reader.ReadBytes((int)(end - m_Reader.BaseStream.Position)));
        }
        /// <summary>
        /// Parses the children of moov used later: mvhd for the file duration, each trak in file
        /// order into traks, and mvex, whose trex defaults Parse_tfhd falls back on.
        /// </summary>
        private void Parse_moov(CQMP4Box_moov data)
        {
            long end = data.Offset + data.Size;
            while (m_Reader.BaseStream.Position < end)
            {
                var box = new CQMP4Box();
                ReadBox(box);
                switch (box.Type)
                {
                    case "mvhd":
                        m_Box_moov.mvhd = new CQMP4Box_mvhd(box);
                        Parse_mvhd(m_Box_moov.mvhd);
                        break;
                    case "trak":
                        var trak = new CQMP4Box_trak(box);
                        Parse_trak(trak);
                        data.traks.Add(trak);
                        break;
                    case "mvex":
                        m_Box_moov.mvex = new CQMP4Box_mvex(box);
                        Parse_mvex(m_Box_moov.mvex);
                        break;
                }
                m_Reader.BaseStream.Position = box.Offset + (long)(box.Size == 1 ? box.Largesize : box.Size);
            }
        }
        /// <summary>
        /// Reads the version 0 layout, with 32-bit times and duration after the version and flags
        /// word. Times count seconds from the epoch built below. Duration is the raw count divided
        /// by TimeScale, so 120000 at 1000 units per second is 120 s. A read error is traced and
        /// leaves the later fields unset.
        /// </summary>
        private void Parse_mvhd(CQMP4Box_mvhd data)
        {
            try
            {
                DateTime UTC_TIME = new DateTime(1904, 01, 01);//期望一个初始值
                ReadBoxFull(data);
                data.Creationtime = UTC_TIME.AddSeconds(Bytes2uint(m_Reader.ReadBytes(4)));//创建时间
                data.Modificationtime = UTC_TIME.AddSeconds(Bytes2uint(m_Reader.ReadBytes(4)));//修改时间
                data.TimeScale = Bytes2uint(m_Reader.ReadBytes(4));
                uint l = Bytes2uint(m_Reader.ReadBytes(4));
                double dur = (double)l / (double)data.TimeScale;
                data.Duration = TimeSpan.FromSeconds(dur);
                m_DurationLong = l;
                data.Rate = uint2double(Bytes2uint(m_Reader.ReadBytes(4)));
                data.Volume = ushort2double(Bytes2ushort(m_Reader.ReadBytes(2)));
                data.Reserved = m_Reader.ReadBytes(10);
                data.Matrix = m_Reader.ReadBytes(36);
                data.Predefined = m_Reader.ReadBytes(24);
                data.NextTrackID = Bytes2uint(m_Reader.ReadBytes(4));
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);

            }
        }
        /// <summary>
        /// Splits a 32-bit value into its high and low 16 bits and returns high + low × 0.1. For
        /// example, 0x00010000 gives 1.0, and a width stored as 0x07800000 gives 1920.0.
        /// </summary>
        private double uint2double(uint data)
        {
            int major = (int)data >> 16;
            int minor = (int)data & 0x0000ffff;
            return major + minor * 0.1;
        }
        /// <summary>
        /// Same split for 16 bits, returning high byte + low byte × 0.1. For example, 0x0100 gives
        /// 1.0.
        /// </summary>
        private double ushort2double(ushort data)
        {
            int major = data >> 8;
            int minor = data & 0xff;
            return major + minor * 0.1;
        }
        /// <summary>
        /// Dispatches tkhd, edts and mdia. BuildSeekTable and HasAudio later read mdia.hdlr and
        /// mdia.minf.stbl from the result.
        /// </summary>
        private void Parse_trak(CQMP4Box_trak data)
        {
            long end = data.Offset + data.Size;
            while (m_Reader.BaseStream.Position < end)
            {
                CQMP4Box box = new CQMP4Box();
                ReadBox(box);
                switch (box.Type)
                {
                    case "tkhd":
                        data.tkhd = new CQMP4Box_tkhd(box);
                        Parse_tkhd(data.tkhd);
                        break;
                    case "edts":
                        data.edts = new CQMP4Box_edts(box);
                        Parse_edts(data.edts);
                        break;
                    case "mdia":
                        data.mdia = new CQMP4Box_mdia(box);
                        Parse_mdia(data.mdia);
                        break;
                }
                m_Reader.BaseStream.Position = box.Offset + (long)(box.Size == 1 ? box.Largesize : box.Size);
            }
        }
        /// <summary>
        /// Reads the version 0 track header. The duration field is passed straight to
        /// TimeSpan.FromMilliseconds with no timescale conversion, and width and height go through
        /// uint2double.
        /// </summary>
        private void Parse_tkhd(CQMP4Box_tkhd data)
        {
            DateTime UTC_TIME = new DateTime(1904, 01, 01);//期望一个初始值
            ReadBoxFull(data);
            data.Creationtime = UTC_TIME.AddSeconds(Bytes2uint(m_Reader.ReadBytes(4)));//创建时间
            data.Modificationtime = UTC_TIME.AddSeconds(Bytes2uint(m_Reader.ReadBytes(4)));//修改时间
            data.TrackID = Bytes2uint(m_Reader.ReadBytes(4));
            data.Reserved0 = m_Reader.ReadBytes(4);
            uint a = Bytes2uint(m_Reader.ReadBytes(4));
            data.Duration = TimeSpan.FromMilliseconds((int)a);
            data.Reserved1 =m_Reader.ReadBytes(8);
            data.Layer = Bytes2ushort(m_Reader.ReadBytes(2));
            data.AlternateGroup = Bytes2ushort(m_Reader.ReadBytes(2));
            data.Volume = ushort2double(Bytes2ushort(m_Reader.ReadBytes(2)));
            data.Reserved2 = m_Reader.ReadBytes(2);
            data.Matrix = m_Reader.ReadBytes(36);
            data.Width = uint2double(Bytes2uint(m_Reader.ReadBytes(4)));
            data.Height = uint2double(Bytes2uint(m_Reader.ReadBytes(4)));
        }
        /// <summary>
        /// Reads only the first child box and handles it only when it is elst. The caller then
        /// moves the position to the end of edts.
        /// </summary>
        private void Parse_edts(CQMP4Box_edts data)
        {
            long start = data.Offset;
            long end = data.Offset + data.Size;
            var box = new CQMP4Box();
            ReadBox(box); 
            switch (box.Type)
            {
                case "elst":
                    data.elst = new CQMP4Box_elst(box);
                    Parse_elst(data.elst);
                    break;
            }
        }
        /// <summary>
        /// Reads the entry count, then one version 0 entry with 32-bit segment duration, media time
        /// and media rate, into Table.
        /// </summary>
        private void Parse_elst(CQMP4Box_elst data)
        {
            ReadBoxFull(data);
            data.EntryCount = Bytes2uint(m_Reader.ReadBytes(4));
            CQMP4Box_elst.TableData d = new CQMP4Box_elst.TableData();
            d.SegmentDuration = Bytes2uint(m_Reader.ReadBytes(4));
            d.MediaTime = Bytes2uint(m_Reader.ReadBytes(4));
            d.MediaRate = Bytes2uint(m_Reader.ReadBytes(4));
            data.Table.Add(d);
        }
        /// <summary>
        /// Collects mdhd, hdlr and minf. BuildSeekTable needs all three, for the timescale, the
        /// handler type and the sample tables.
        /// </summary>
        private void Parse_mdia(CQMP4Box_mdia data)
        {
            long end = data.Offset + data.Size;
            while (m_Reader.BaseStream.Position < end)
            {
                CQMP4Box box = new CQMP4Box();
                ReadBox(box);
                switch (box.Type)
                {
                    case "mdhd":
                        data.mdhd = new CQMP4Box_mdhd(box);
                        Parse_mdhd(data.mdhd);
                        break;
                    case "hdlr":
                        data.hdlr = new CQMP4Box_hdlr(box);
                        Parse_hdlr(data.hdlr);
                        break;
                    case "minf":
                        data.minf = new CQMP4Box_minf(box);
                        Parse_minf(data.minf);
                        break;
                }
                m_Reader.BaseStream.Position = box.Offset + (long)(box.Size == 1 ? box.Largesize : box.Size);
            }
        }
        /// <summary>
        /// Reads the version 0 media header. The TimeScale set here is the unit BuildSeekTable
        /// divides stts durations by. Duration is computed only when TimeScale is nonzero, which
        /// avoids a division by zero; for example, 900000 at 90000 is 10 s.
        /// </summary>
        private void Parse_mdhd(CQMP4Box_mdhd data)
        {
            long start = data.Offset;
            long end = data.Offset + data.Size;
            DateTime UTC_TIME = new DateTime(1904, 01, 01);//期望一个初始值
            ReadBoxFull(data);
            data.Creationtime = UTC_TIME.AddSeconds(Bytes2uint(m_Reader.ReadBytes(4)));//创建时间
            data.Modificationtime = UTC_TIME.AddSeconds(Bytes2uint(m_Reader.ReadBytes(4)));//修改时间
            data.TimeScale = Bytes2uint(m_Reader.ReadBytes(4));
            if (data.TimeScale != 0)
            {
                uint a = Bytes2uint(m_Reader.ReadBytes(4));
                decimal bb = a;
                decimal cc = data.TimeScale;
                decimal dd = bb / cc;
                data.Duration = TimeSpan.FromSeconds((double)dd);

                double b = (double)a / (double)(data.TimeScale);
                data.Duration = TimeSpan.FromSeconds(b);
            }
            data.Language = m_Reader.ReadBytes(2);
            data.PreDefined = m_Reader.ReadBytes(2);
        }
        /// <summary>
        /// HandlerType is the four-character code, such as vide or soun, that BuildSeekTable,
        /// HasAudio and FrameRate match on. Name takes every byte up to the one before the box end,
        /// leaving out the final byte, and the position is then set to the box end.
        /// </summary>
        private void Parse_hdlr(CQMP4Box_hdlr data)
        {
            long end = data.Offset + data.Size;
            ReadBoxFull(data);
            data.PreDefined = m_Reader.ReadBytes(4);
            data.HandlerType = Encoding.UTF8.GetString(m_Reader.ReadBytes(4));
            data.Reserved = m_Reader.ReadBytes(12);
            data.Name = Encoding.UTF8.GetString(m_Reader.ReadBytes((int)(end - m_Reader.BaseStream.Position - 1)));
            m_Reader.BaseStream.Position = end;
        }
        /// <summary>
        /// Dispatches the media header (vmhd for video, smhd for sound), the data information box
        /// and the sample table.
        /// </summary>
        private void Parse_minf(CQMP4Box_minf data)
        {
            long end = data.Offset + data.Size;
            while (m_Reader.BaseStream.Position < end)
            {
                CQMP4Box box = new CQMP4Box();
                ReadBox(box);
                switch (box.Type)
                {
                    case "vmhd":
                        data.vmhd = new CQMP4Box_vmhd(box);
                        Parse_vmhd(data.vmhd);
                        break;
                    case "smhd":
                        data.smhd = new CQMP4Box_smhd(box);
                        Parse_smhd(data.smhd);
                        break;
                    case "dinf":
                        data.dinf = new CQMP4Box_dinf(box);
                        Parse_dinf(data.dinf);
                        break;
                    case "stbl":
                        data.stbl = new CQMP4Box_stbl(box);
                        Parse_stbl(data.stbl);
                        break;
                }
                m_Reader.BaseStream.Position = box.Offset + (long)(box.Size == 1 ? box.Largesize : box.Size);
            }
        }
        /// <summary>
        /// Handles only a dref child.
        /// </summary>
        private void Parse_dinf(CQMP4Box_dinf data)
        {
            long end = data.Offset + data.Size;
            while (m_Reader.BaseStream.Position < end)
            {
                CQMP4Box box = new CQMP4Box();
                ReadBox(box);
                switch (box.Type)
                {
                    case "dref":
                        data.dref =new CQMP4Box_dref( box);
                        Parse_dref(data.dref);
                        break;
                }
            }
        }
        /// <summary>
        /// After the entry count, reads child boxes and keeps a url box when one is present.
        /// </summary>
        private void Parse_dref(CQMP4Box_dref data)
        {
            ReadBoxFull(data);
            data.Entries = Bytes2uint(m_Reader.ReadBytes(4));
            long end = data.Offset + data.Size;
            while (m_Reader.BaseStream.Position < end)
            {
                CQMP4Box box = new CQMP4Box();
                ReadBox(box);
                switch (box.Type)
                {
                    case "url ":
                        data.url = new CQMP4Box_url(box);
                        Parse_url(data.url);
                        break;
                }
            }
        }
        /// <summary>
        /// Only the version and flags word is read.
        /// </summary>
        private void Parse_url(CQMP4Box_url data)
        {
            ReadBoxFull(data);
        }
        /// <summary>
        /// The graphics mode and the 6-byte opcolor follow the version and flags word.
        /// </summary>
        private void Parse_vmhd(CQMP4Box_vmhd data)
        {
            ReadBoxFull(data);
            data.GraphicsMode = Bytes2ushort(m_Reader.ReadBytes(2));
            data.OPcolor = m_Reader.ReadBytes(6);
        }
        /// <summary>
        /// The balance and two reserved bytes follow the version and flags word.
        /// </summary>
        private void Parse_smhd(CQMP4Box_smhd data)
        {
            ReadBoxFull(data);
            data.Balance =  Bytes2ushort(m_Reader.ReadBytes(2));
            data.Reserved = m_Reader.ReadBytes(2);
        }
        /// <summary>
        /// Stores each sample table child on stbl. BuildSeekTable needs stsz, stts, stsc and one of
        /// stco or co64, and uses stss when it is present.
        /// </summary>
        private void Parse_stbl(CQMP4Box_stbl data)
        {
            long end = data.Offset + data.Size;
            while (m_Reader.BaseStream.Position < end)
            {
                CQMP4Box box = new CQMP4Box();
                ReadBox(box);
                switch (box.Type)
                {
                    case "stsd":
                        data.stsd = new CQMP4Box_stsd(box);
                        Parse_stsd(data.stsd);
                        break;
                    case "stts":
                        data.stts = new CQMP4Box_stts(box);
                        Parse_stts(data.stts);
                        break;
                    case "stss":
                        data.stss = new CQMP4Box_stss(box);
                        Parse_stss(data.stss);
                        break;
                    case "stsc":
                        data.stsc = new CQMP4Box_stsc(box);
                        Parse_stsc(data.stsc);
                        break;
                    case "stsz":
                        data.stsz = new CQMP4Box_stsz(box);
                        Parse_stsz(data.stsz);
                        break;
                    case "stco":
                        data.stco = new CQMP4Box_stco(box);
                        Parse_stco(data.stco);
                        break;
                    case "co64":
                        data.co64 = new CQMP4Box_co64(box);
                        Parse_co64(data.co64);
                        break;
                }
                m_Reader.BaseStream.Position = box.Offset + (long)(box.Size == 1 ? box.Largesize : box.Size);
            }
        }
        /// <summary>
        /// hvc1 and hev1 entries both land in the hvc1 slot, so BuildSeekTable treats either one as
        /// HEVC. mp4a is parsed for audio tracks.
        /// </summary>
        private void Parse_stsd(CQMP4Box_stsd data)
        {
            ReadBoxFull(data);
            long end = data.Offset + data.Size;
            data.Entries =Bytes2uint( m_Reader.ReadBytes(4));
            while (m_Reader.BaseStream.Position < end)
            {
                CQMP4Box box = new CQMP4Box();
                ReadBox(box);
                switch (box.Type)
                {
                    case "avc1":
                        data.avc1 = new CQMP4Box_avc1(box);
                        Parse_avc1(data.avc1);
                        break;
                    case "hvc1":
                    case "hev1":
                        data.hvc1 = new CQMP4Box_hvc1(box);
                        Parse_hvc1(data.hvc1);
                        break;
                    case "mp4a":
                        data.mp4a = new CQMP4Box_mp4a(box);
                        Parse_mp4a(data.mp4a);
                        break;
                }
                m_Reader.BaseStream.Position = box.Offset + (long)(box.Size == 1 ? box.Largesize : box.Size);
            }
        }
        /// <summary>
        /// Reads the fixed 78 bytes of a visual sample entry, which has no version and flags word.
        /// It records the frame size in m_VideoFormat with H264 compression, then scans the child
        /// boxes for avcC, which is also kept in m_avcC for the avcC property.
        /// </summary>
        private void Parse_avc1(CQMP4Box_avc1 data)
        {
            long end = data.Offset + data.Size;
            data.Reserved = m_Reader.ReadBytes(6);
            data.DataRefrenceIndex = Bytes2ushort(m_Reader.ReadBytes(2));
            data.PreDefined = m_Reader.ReadBytes(2);
            data.Reserved1 = m_Reader.ReadBytes(2);
            data.PreDefined1 = m_Reader.ReadBytes(12);
            data.Width = Bytes2ushort(m_Reader.ReadBytes(2));
            data.Height = Bytes2ushort(m_Reader.ReadBytes(2));
            data.HorizontalResolution = Bytes2uint(m_Reader.ReadBytes(4));
            data.VerticalResolution = Bytes2uint(m_Reader.ReadBytes(4));
            data.Reserved2 = m_Reader.ReadBytes(4);
            data.FramesCount = Bytes2ushort(m_Reader.ReadBytes(2));
            data.CompressorName = Encoding.UTF8.GetString(m_Reader.ReadBytes(33));
            data.Depth = m_Reader.ReadByte();
            data.PreDefined2 = m_Reader.ReadBytes(2);
            m_VideoFormat = new CQBITMAPINFOHEADER();
            m_VideoFormat.biWidth = data.Width;
            m_VideoFormat.biHeight = data.Height;
            m_VideoFormat.biCompression = "H264";
            while (m_Reader.BaseStream.Position < end)
            {
                CQMP4Box box = new CQMP4Box();
                ReadBox(box);
                switch (box.Type)
                {
                    case "avcC":
                        m_avcC = data.avcC = new CQMP4Box_avcC(box);
                        Parse_avcC(data.avcC);
                        break;
                }
                m_Reader.BaseStream.Position = box.Offset + (long)(box.Size == 1 ? box.Largesize : box.Size);
            }
        }
        /// <summary>
        /// Same layout as Parse_avc1, but it marks m_VideoFormat as H265 and looks for an hvcC
        /// child, which is kept in m_hvcC.
        /// </summary>
        private void Parse_hvc1(CQMP4Box_hvc1 data)
        {
            long end = data.Offset + data.Size;
            data.Reserved = m_Reader.ReadBytes(6);
            data.DataRefrenceIndex = Bytes2ushort(m_Reader.ReadBytes(2));
            data.PreDefined = m_Reader.ReadBytes(2);
            data.Reserved1 = m_Reader.ReadBytes(2);
            data.PreDefined1 = m_Reader.ReadBytes(12);
            data.Width = Bytes2ushort(m_Reader.ReadBytes(2));
            data.Height = Bytes2ushort(m_Reader.ReadBytes(2));
            data.HorizontalResolution = Bytes2uint(m_Reader.ReadBytes(4));
            data.VerticalResolution = Bytes2uint(m_Reader.ReadBytes(4));
            data.Reserved2 = m_Reader.ReadBytes(4);
            data.FramesCount = Bytes2ushort(m_Reader.ReadBytes(2));
            data.CompressorName = Encoding.UTF8.GetString(m_Reader.ReadBytes(33));
            data.Depth = m_Reader.ReadByte();
            data.PreDefined2 = m_Reader.ReadBytes(2);
            m_VideoFormat = new CQBITMAPINFOHEADER();
            m_VideoFormat.biWidth = data.Width;
            m_VideoFormat.biHeight = data.Height;
            m_VideoFormat.biCompression = "H265";//HEVC
            while (m_Reader.BaseStream.Position < end)
            {
                CQMP4Box box = new CQMP4Box();
                ReadBox(box);
                switch (box.Type)
                {
                    case "hvcC":
                        m_hvcC = data.hvcC = new CQMP4Box_hvcC(box);
                        Parse_hvcC(data.hvcC);
                        break;
                }
                m_Reader.BaseStream.Position = box.Offset + (long)(box.Size == 1 ? box.Largesize : box.Size);
            }
        }
        /// <summary>
        /// Unpacks the HEVC decoder configuration field by field, splitting packed bytes with masks
        /// and shifts. For example, a profile byte 0x21 gives profile space 0, tier flag true and
        /// profile idc 1.
        /// </summary>
        private void Parse_hvcC(CQMP4Box_hvcC data)
        {
            data.configurationVersion = m_Reader.ReadByte();

            int bits = m_Reader.ReadByte();
            data.general_profile_space = (bits & 0xc0) >> 6;
            data.general_tier_flag = (bits & 0x20) > 0;
            data.general_profile_idc = bits & 0x1f;

            data.general_profile_compatibility_flags = Bytes2uint(m_Reader.ReadBytes(4));

            // The 48-bit constraint field is four bytes shifted up 16 and joined with two more
            // bytes. Shifting right by 44 exposes the top four bits tested for the frame-only,
            // non-packed, interlaced and progressive flags.
            data.general_constraint_indicator_flags = ((long)Bytes2uint(m_Reader.ReadBytes(4)) << 16) | Bytes2ushort(m_Reader.ReadBytes(2));
            data.frame_only_constraint_flag = (data.general_constraint_indicator_flags >> 44 & 8) > 0;
            data.non_packed_constraint_flag = (data.general_constraint_indicator_flags >> 44 & 4) > 0;
            data.interlaced_source_flag = (data.general_constraint_indicator_flags >> 44 & 2) > 0;
            data.progressive_source_flag = (data.general_constraint_indicator_flags >> 44 & 1) > 0;

            data.general_constraint_indicator_flags &= 0x00007fffffffffff;

            data.general_level_idc = m_Reader.ReadByte();

            bits = m_Reader.ReadUInt16();
            data.reserved1 = (bits & 0xf000) >> 12;
            data.min_spatial_segmentation_idc = bits & 0x0fff;

            bits = m_Reader.ReadByte();
            data.reserved2 = (bits & 0xfc) >> 2;
            data.parallelismType = bits & 0x03;

            bits = m_Reader.ReadByte();
            data.reserved3 = (bits & 0xfc) >> 2;
            data.chromaFormat = bits & 0x03;

            bits = m_Reader.ReadByte();
            data.reserved4 = (bits & 0xf8) >> 3;
            data.bitDepthLumaMinus8 = bits & 0x07;

            bits = m_Reader.ReadByte();
            data.reserved5 = (bits & 0xf8) >> 3;
            data.bitDepthChromaMinus8 = bits & 0x07;

            data.avgFrameRate = m_Reader.ReadUInt16();

            // One byte packs the constant frame rate (2 bits), the temporal layer count (3 bits),
            // the nesting flag and lengthSizeMinusOne (2 bits).
            bits = m_Reader.ReadByte();
            data.constantFrameRate = (bits & 0xc0) >> 6;
            data.numTemporalLayers = (bits & 0x38) >> 3;
            data.temporalIdNested = (bits & 0x04) > 0;
            data.lengthSizeMinusOne = bits & 0x03;

            // Arrays of parameter-set NAL units come next. Each array has a flag byte whose low
            // six bits are the NAL type, then a 16-bit unit count, then units that each start with
            // a 16-bit length.
            int cntNalType = m_Reader.ReadByte();
            for (int i = 0; i < cntNalType; ++i)
            {
                var info = new CQMP4Box_hvcC.CQNalInfo();
                bits = m_Reader.ReadByte();
                info.array_completeness = (bits & 0x80) > 0;
                info.reserved = (bits & 0x40) > 0;

                info.nal_unit_type = bits & 0x3f;

                int cntNalUnits = Bytes2ushort(m_Reader.ReadBytes(2));
                info.nalUnits =new List<byte[]>();
                for (int j = 0; j < cntNalUnits; ++j)
                {
                    int nalUnitLength = Bytes2ushort(m_Reader.ReadBytes(2));
                    info.nalUnits.Add(m_Reader.ReadBytes(nalUnitLength));
                }
                data.NalInfos.Add(info);
            }
        }
        /// <summary>
        /// Reads the H.264 decoder configuration. Only the low 2 bits of the length byte and the
        /// low 5 bits of the SPS count are used. For example, 0xFF gives LengthSizeMinusOne 3
        /// (4-byte NAL lengths), and 0xE1 gives one SPS. Each SPS and PPS is read as a 16-bit
        /// big-endian length followed by that many bytes.
        /// </summary>
        private void Parse_avcC(CQMP4Box_avcC data)
        {
            data.ConfigurationVersion = m_Reader.ReadByte();
            data.AVCProfileIndication = m_Reader.ReadByte();
            data.AVCProfileCompatibility = m_Reader.ReadByte();
            data.AVCLevelIndication = m_Reader.ReadByte();
            data.LengthSizeMinusOne = m_Reader.ReadByte();
            data.LengthSizeMinusOne = (byte)(data.LengthSizeMinusOne & 0x3);
            data.NumberOfSequenceParameterSet = m_Reader.ReadByte();
            data.NumberOfSequenceParameterSet = (byte)(data.NumberOfSequenceParameterSet & 0x1F);
            for (int i = 0; i < data.NumberOfSequenceParameterSet; i++)
            {
                ushort len = Bytes2ushort(m_Reader.ReadBytes(2));
                data.SPSs.Add(m_Reader.ReadBytes(len));
            }
            data.NumberOfPictureParameterSets = m_Reader.ReadByte();
            for (int i = 0; i < data.NumberOfPictureParameterSets; i++)
            {
                ushort len = Bytes2ushort(m_Reader.ReadBytes(2));
                data.PPSs.Add(m_Reader.ReadBytes(len));
            }
        }
        /// <summary>
        /// Reads the 28-byte audio sample entry fields (channel count, sample size and sample
        /// rate), then one child box, which is handled when it is esds. The loop repeats while
        /// bytes of the box remain.
        /// </summary>
        public void Parse_mp4a(CQMP4Box_mp4a data)
        {
            long end = data.Offset + data.Size;
            while (m_Reader.BaseStream.Position < end)
            {
                data.Reserved1 = m_Reader.ReadBytes(6);
                data.DataReferenceIndex = Bytes2ushort(m_Reader.ReadBytes(2));
                data.Reserved2 = m_Reader.ReadBytes(8);
                data.NumberOfchannel = Bytes2ushort(m_Reader.ReadBytes(2));
                data.SampleSize = Bytes2ushort(m_Reader.ReadBytes(2));
                data.PreDefined = m_Reader.ReadBytes(2);
                data.Reserved3 = m_Reader.ReadBytes(2);
                data.SampleRate = Bytes2uint(m_Reader.ReadBytes(4));
                var box = new CQMP4Box();
                ReadBox(box);
                switch (box.Type)
                {
                    case "esds":
                        data.esds = new CQMP4Box_esds(box);
                        Parse_esds(data.esds);
                        break;
                }
                m_Reader.BaseStream.Position = box.Offset + (long)(box.Size == 1 ? box.Largesize : box.Size);
            }
        }
        /// <summary>
        /// Reads descriptors by their tag byte: 0x03 is the ES descriptor with ES_ID, 0x04 the
        /// decoder configuration with object type, stream type and bitrates, and 0x05 the audio
        /// specific configuration. Each of these starts with three bytes and then a size byte.
        /// After any other tag byte, the next byte is read as a tag, and this goes on until the box
        /// end.
        /// </summary>
        public void Parse_esds(CQMP4Box_esds data)
        {
            long end = data.Offset + data.Size;
            ReadBoxFull(data);
            do
            {
                var tag = m_Reader.ReadByte();
                switch (tag)
                {
                    case 0x03:
                        data.DetailedInformation = new CQMP4Box_esds.CQDetailedInformation();
                        data.DetailedInformation.Unknow = m_Reader.ReadBytes(3);
                        data.DetailedInformation.TagSize = m_Reader.ReadByte();
                        data.DetailedInformation.ES_ID = Bytes2ushort(m_Reader.ReadBytes(2));
                        m_Reader.ReadByte();
                        break;
                    case 0x04:
                        data.DecoderConfigDescriptor = new CQMP4Box_esds.CQDecoderConfigDescriptor();
                        data.DecoderConfigDescriptor.Unknow = m_Reader.ReadBytes(3);
                        data.DecoderConfigDescriptor.TagSize = m_Reader.ReadByte();
                        data.DecoderConfigDescriptor.ObjectType = m_Reader.ReadByte();
                        byte bits = m_Reader.ReadByte();
                        data.DecoderConfigDescriptor.StreamType = (byte)(bits >> 2);
                        data.DecoderConfigDescriptor.UpStream = (byte)((bits & 0x02) >> 1);
                        data.DecoderConfigDescriptor.Reserved = (byte)(bits & 0x01);
                        data.DecoderConfigDescriptor.BufferSizeDB = m_Reader.ReadBytes(3);
                        data.DecoderConfigDescriptor.MaxBitrate = Bytes2uint(m_Reader.ReadBytes(4));
                        data.DecoderConfigDescriptor.AvgBitrate = Bytes2uint(m_Reader.ReadBytes(4));
                        break;
                    case 0x05:
                        data.AudioDecoderSpecificInfo = new CQMP4Box_esds.CQAudioDecoderSpecificInfo();
                        data.AudioDecoderSpecificInfo.Unknow = m_Reader.ReadBytes(3);
                        data.AudioDecoderSpecificInfo.TagSize = m_Reader.ReadByte();

                        // These two bytes hold 5 bits of object type, 4 bits of frequency index, 4
                        // bits of channel configuration and three more flag bits. For example,
                        // 0x1210 gives object type 2, frequency index 4 and channel configuration
                        // 2.
                        ushort bits2 = Bytes2ushort(m_Reader.ReadBytes(2));
                        data.AudioDecoderSpecificInfo.AudioObjectType = (byte)((bits2 & 0xf800) >> 11);
                        data.AudioDecoderSpecificInfo.SamplingFrequencyIndex = (byte)((bits2 & 0x780) >> 7);
                        data.AudioDecoderSpecificInfo.ChannelConfiguration = (byte)((bits2 & 0x78) >> 3);
                        data.AudioDecoderSpecificInfo.CPConfig = (byte)((bits2 & 0x06) >> 1);
                        data.AudioDecoderSpecificInfo.DirectMapping = (byte)((bits2 & 0x01));
                        break;
                }
            } while (m_Reader.BaseStream.Position < end);
        }

        /// <summary>
        /// Each entry is a sample count and a per-sample duration in media timescale units, kept in
        /// file order because BuildSeekTable consumes them that way.
        /// </summary>
        private void Parse_stts(CQMP4Box_stts data)
        {
            ReadBoxFull(data);
            data.Entries =Bytes2uint(m_Reader.ReadBytes(4));
            for (int i = 0; i < data.Entries; i++)
            {
                data.Table.Add(new CQMP4Box_stts.TableData(Bytes2uint(m_Reader.ReadBytes(4)), Bytes2uint(m_Reader.ReadBytes(4))));
            }
        }
        /// <summary>
        /// Key frame sample numbers, 1-based, in the order stored.
        /// </summary>
        private void Parse_stss(CQMP4Box_stss data)
        {
            ReadBoxFull(data);
            data.Entries = Bytes2uint(m_Reader.ReadBytes(4));
            for (int i = 0; i < data.Entries; i++)
            {
                data.Table.Add(Bytes2uint(m_Reader.ReadBytes(4)));
            }
        }
        /// <summary>
        /// Each entry is a first chunk number, a samples-per-chunk count and a sample description
        /// ID. An entry holds until the next entry's first chunk.
        /// </summary>
        private void Parse_stsc(CQMP4Box_stsc data)
        {
            ReadBoxFull(data);
            data.Entries = Bytes2uint(m_Reader.ReadBytes(4));
            for (int i = 0; i < data.Entries; i++)
            {
                var a = new CQMP4Box_stsc.TableData();
                a.FirstChunk = Bytes2uint(m_Reader.ReadBytes(4));
                a.SamplePerChunk = Bytes2uint(m_Reader.ReadBytes(4));
                a.SampleDescriptionID = Bytes2uint(m_Reader.ReadBytes(4));
                data.Table.Add(a);
            }
        }
        /// <summary>
        /// When SampleSize is nonzero it is the size shared by all samples. The table is read for
        /// Entries values either way.
        /// </summary>
        private void Parse_stsz(CQMP4Box_stsz data)
        {
            ReadBoxFull(data);
            data.SampleSize =Bytes2uint( m_Reader.ReadBytes(4));
            data.Entries = Bytes2uint(m_Reader.ReadBytes(4));
            for (int i = 0; i < data.Entries; i++)
            {
                data.Table.Add(Bytes2uint(m_Reader.ReadBytes(4)));
            }
        }
        /// <summary>
        /// One 32-bit file offset per chunk, indexed by chunk number minus one in BuildSeekTable.
        /// </summary>
        private void Parse_stco(CQMP4Box_stco data)
        {
            ReadBoxFull(data);
            data.Entries = Bytes2uint(m_Reader.ReadBytes(4));
            for (int i = 0; i < data.Entries; i++)
            {
                data.Table.Add(Bytes2uint(m_Reader.ReadBytes(4)));
            }
        }
        /// <summary>
        /// One 64-bit file offset per chunk, used when stco is absent.
        /// </summary>
        private void Parse_co64(CQMP4Box_co64 data)
        {
            ReadBoxFull(data);
            data.Entries =Bytes2uint( m_Reader.ReadBytes(4));
            for (int i = 0; i < data.Entries; i++)
            {
                data.Table.Add(Bytes2ulong(m_Reader.ReadBytes(8)));
            }
        }

        /// <summary>
        /// 大端转小端
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private uint Bytes2uint(byte[] src)
        {
            // Reverses the caller's array in place and reads it with BitConverter in host byte
            // order. On a little-endian host this gives the big-endian value, so 00 00 01 00 reads
            // as 256.
            Array.Reverse(src);
            return BitConverter.ToUInt32(src, 0);
        }
        /// <summary>
        /// 大端转小端
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private ushort Bytes2ushort(byte[] src)
        {
            // Same in-place reversal for two bytes, so 01 00 reads as 256.
            Array.Reverse(src);
            return BitConverter.ToUInt16(src, 0);
        }
        /// <summary>
        /// 大端转小端
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private ulong Bytes2ulong(byte[] src)
        {
            // Eight-byte version, used for 64-bit box sizes and co64 offsets.
            Array.Reverse(src);
            return BitConverter.ToUInt64(src, 0);
        }

        /// <summary>
        /// Reads a box header at the current position into data: the start offset, the 32-bit size,
        /// the four-character type, a 64-bit Largesize when the size is 1, and a 16-byte user type
        /// for uuid. Read errors are only traced, so the size checks below still run.
        /// </summary>
        private void ReadBox(CQMP4Box data)
        {
            try
            {
                data.Offset =m_Reader.BaseStream.Position;
                var bytes = m_Reader.ReadBytes(4);
                data.Size = Bytes2uint(bytes);
                data.Type = Encoding.UTF8.GetString(m_Reader.ReadBytes(4));
                if (data.Size == 1)
                {
                    bytes = m_Reader.ReadBytes(8);
                    data.Largesize = Bytes2ulong(bytes);
                }
                if (data.Type.ToUpperInvariant() == "UUID")
                {
                    data.UserType = m_Reader.ReadBytes(16);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);
            }
            if (data.Size == 0)
            {
                //size为0表示该box延伸到文件末尾
                long rest = m_Reader.BaseStream.Length - data.Offset;
                // For example, a size-0 box at offset 100 in a 1000-byte file gets Size 900. A
                // remainder above uint.MaxValue is stored as Largesize, with Size set to 1.
                if (rest <= uint.MaxValue)
                {
                    data.Size = (uint)rest;
                }
                else
                {
                    data.Size = 1;
                    data.Largesize = (ulong)rest;
                }
            }
            ulong size = data.Size == 1 ? data.Largesize : data.Size;
            long header = m_Reader.BaseStream.Position - data.Offset;
            // A size under 8, or under the header just read, cannot hold this box's own header. It
            // is rejected with InvalidDataException, which ends Open; for example, a Largesize of
            // 12 after a 16-byte header throws.
            if (size < 8 || size < (ulong)header)
            {
                throw new InvalidDataException("Invalid MP4 box size " + size + " at offset " + data.Offset);
            }
        }
        /// <summary>
        /// Reads the version and flags word that full boxes carry after their header: the top 8
        /// bits are the version and the low 24 bits are the flags. For example, 0x01000005 gives
        /// version 1 and flags 5.
        /// </summary>
        private void ReadBoxFull(CQMP4BoxFull data)
        {
            var value = Bytes2uint(m_Reader.ReadBytes(4));
            data.Version = ((int)value) >> 24;
            data.Flags = ((int)value) & 0x00ffffff;
        }

        /// <summary>
        /// Handles only the trex child.
        /// </summary>
        private void Parse_mvex(CQMP4Box_mvex data)
        {
            long end = data.Offset + data.Size;
            while (m_Reader.BaseStream.Position < end)
            {
                CQMP4Box box = new CQMP4Box();
                ReadBox(box);
                switch (box.Type)
                {
                    case "trex":
                        data.trex = new CQMP4Box_trex(box);
                        Parse_trex(data.trex);
                        break;
                }
                m_Reader.BaseStream.Position = box.Offset + (long)(box.Size == 1 ? box.Largesize : box.Size);
            }
        }
        /// <summary>
        /// Default sample description index, duration, size and flags, which Parse_tfhd uses for
        /// fields a fragment leaves out.
        /// </summary>
        private void Parse_trex(CQMP4Box_trex data)
        {
            ReadBoxFull(data);
            data.TrackID = Bytes2uint(m_Reader.ReadBytes(4));
            data.SampleDescriptionIndex = Bytes2uint(m_Reader.ReadBytes(4));
            data.SampleDuration = Bytes2uint(m_Reader.ReadBytes(4));
            data.SampleSize = Bytes2uint(m_Reader.ReadBytes(4));
            data.SampleFlags = Bytes2uint(m_Reader.ReadBytes(4));
        }

        /// <summary>
        /// Parses a movie fragment's mfhd and traf. A later traf in the same moof replaces an
        /// earlier one, and the moof object built in Open is not added to MediaIndexs.
        /// </summary>
        private void Parse_moof(CQMP4Box_moof data)
        {
            long end = data.Offset + data.Size;
            while (m_Reader.BaseStream.Position < end)
            {
                CQMP4Box box = new CQMP4Box();
                ReadBox(box);
                switch (box.Type)
                {
                    case "mfhd":
                        data.mfhd = new CQMP4Box_mfhd(box);
                        Parse_mfhd(data.mfhd);
                        break;
                    case "traf":
                        data.traf = new CQMP4Box_traf(box);
                        Parse_traf(data.traf);
                        break;
                }
                m_Reader.BaseStream.Position = box.Offset + (long)(box.Size == 1 ? box.Largesize : box.Size);
            }
        }
        private void Parse_mfhd(CQMP4Box_mfhd data)
        {
            ReadBoxFull(data);
            data.SequenceNumber = Bytes2uint(m_Reader.ReadBytes(4));
        }
        /// <summary>
        /// A uuid child is parsed as a tfxd box, whose version check can throw out of Open.
        /// </summary>
        private void Parse_traf(CQMP4Box_traf data)
        {
            long end = data.Offset + data.Size;
            while (m_Reader.BaseStream.Position < end)
            {
                CQMP4Box box = new CQMP4Box();
                ReadBox(box);
                switch (box.Type)
                {
                    case "tfhd":
                        data.tfhd = new CQMP4Box_tfhd(box);
                        Parse_tfhd(data.tfhd);
                        break;
                    case "trun":
                        data.turn = new CQMP4Box_turn(box);
                        Parse_turn(data.turn);
                        break;
                    case "uuid":
                        data.uuid = new CQMP4Box_tfxd(box);
                        Parse_tfxd(data.uuid);
                        break;
                }
                m_Reader.BaseStream.Position = box.Offset + (long)(box.Size == 1 ? box.Largesize : box.Size);
            }
        }
        /// <summary>
        /// Optional fields follow the track ID in flag order, and each absent one takes the trex
        /// default, so a moov with mvex must have been parsed before this moof. For example, flags
        /// 0x08 read only a default duration and copy the other fields from trex.
        /// </summary>
        private void Parse_tfhd(CQMP4Box_tfhd data)
        {
            ReadBoxFull(data);
            data.TrackID = Bytes2uint(m_Reader.ReadBytes(4));
            // The 8-byte base data offset is skipped.
            if ((data.Flags & 0x01) == 0x01) m_Reader.ReadBytes(8);
            data.SampleDescriptionIndex = (data.Flags & 0x02) == 0x02 ? Bytes2uint(m_Reader.ReadBytes(4)) : m_Box_moov.mvex.trex.SampleDescriptionIndex;
            data.DefaultSampleDuration = (data.Flags & 0x08) == 0x08 ? Bytes2uint(m_Reader.ReadBytes(4)) : m_Box_moov.mvex.trex.SampleDuration;
            data.DefaultSampleSize = (data.Flags & 0x10) == 0x10 ? Bytes2uint(m_Reader.ReadBytes(4)) : m_Box_moov.mvex.trex.SampleSize;
            data.DefaultSampleFlags = (data.Flags & 0x20) == 0x20 ? Bytes2uint(m_Reader.ReadBytes(4)) : m_Box_moov.mvex.trex.SampleFlags;
        }
        /// <summary>
        /// Each field is there only when its flag is set; an absent one is left 0.
        /// </summary>
        private void Parse_turn(CQMP4Box_turn data)
        {
            // SampleCount is followed by an optional data offset and first-sample flags, then one
            // record per sample. Duration and flags are read so the stream stays aligned with the
            // next field, but only size and composition time offset are stored. For example, flags
            // 0x300 read 8 bytes per sample.
            ReadBoxFull(data);
            data.SampleCount = Bytes2uint(m_Reader.ReadBytes(4));
            data.DataOffset = (data.Flags & 0x01) == 0x01 ? Bytes2uint(m_Reader.ReadBytes(4)) : 0;
            data.FirstSampleFlags = (data.Flags & 0x04) == 0x04 ? Bytes2uint(m_Reader.ReadBytes(4)) : 0;
            for (int i = 0; i < data.SampleCount; i++)
            {
                var a = new CQMP4Box_turn.TableData();
                var duration = (data.Flags & 0x100) == 0x100 ? Bytes2uint(m_Reader.ReadBytes(4)) : 0;
                a.Size = (data.Flags & 0x200) == 0x200 ? Bytes2uint(m_Reader.ReadBytes(4)) : 0;
                var flags = (data.Flags & 0x400) == 0x400 ? Bytes2uint(m_Reader.ReadBytes(4)) : 0;
                a.CompositionTimeOffset = (data.Flags & 0x800) == 0x800 ? Bytes2uint(m_Reader.ReadBytes(4)) : 0;
                data.Table.Add(a);
            }
        }
        /// <summary>
        /// Reads the two timing values of this uuid box, 4 bytes each for version 0 and 8 bytes
        /// each for version 1. The values only advance the stream. Any other version throws.
        /// </summary>
        public void Parse_tfxd(CQMP4Box_tfxd data)
        {
            ReadBoxFull(data);
            if (data.Version == 0)
            {
                var af=Bytes2uint(m_Reader.ReadBytes(4));
                var bh=Bytes2uint(m_Reader.ReadBytes(4));
            }
            else if (data.Version == 1)
            {
                var af = Bytes2ulong(m_Reader.ReadBytes(8));
                var bh = Bytes2ulong(m_Reader.ReadBytes(8));
            }
            else
            {
                throw new Exception("Invalid TfxdBox version '" + data.Version + "'!");
            }
        }
        #region General Operator
        /// <summary>
        /// 关闭
        /// </summary>
        /// <returns></returns>
        public virtual bool Close()
        {
            // Releases the file and empties the frame list. Setting VideoIndex to -1 makes IsEnd
            // and IsVideoEnd report true until the next Open builds a new index.
            if (m_Reader != null)
            {
                m_Reader.Close();
                m_Reader = null;
            }
            MediaIndexs.Clear();
            VideoIndex = -1;
            m_hvcC = null;
            m_avcC = null;
            FileName = "";
            return true;
        }
        #endregion
        #region General Method
        /// <summary>
        /// Rewrites, in place, a buffer of NAL units that each start with a 4-byte big-endian
        /// length, replacing each length with the start code 00 00 00 01. The buffer length does
        /// not change because both are four bytes. It first records every prefix position by
        /// hopping from one length to the next starting at position 0, then overwrites them, and
        /// leaves Position at 0. For example, 00 00 00 05, five bytes, 00 00 00 03, three bytes
        /// gets start codes at 0 and 9.
        /// </summary>
        public static void AddStartCode(MemoryStream data)
        {
            data.Position = 0;
            try
            {
                List<long> starts = new List<long>();
                byte[] sizebyte = new byte[4];
                while (data.Length> data.Position)
                {
                    starts.Add(data.Position);
                    data.Read(sizebyte, 0, sizebyte.Length);
                    Array.Reverse(sizebyte);
                    int sz = BitConverter.ToInt32(sizebyte, 0);
                    // A negative length ends the scan, and the prefixes already found are still
                    // rewritten.
                    if (sz < 0)
                    {
                        break;
                    }
                    try
                    {
                        data.Position = data.Position + sz;
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.Message);
                        Trace.WriteLine(e.StackTrace);
                    }
                }
                var startcode = new byte[] { 0, 0, 0, 1 };
                foreach (var start in starts)
                {
                    data.Position = start;
                    data.Write(startcode, 0, startcode.Length);
                } 
            }
            catch(Exception e)
            {
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);
            }
            data.Position = 0;
        }
        #region 视频
        /// <summary>
        /// 获取下一帧视频数据，返回数据长度
        /// </summary>
        /// <param name="data">视频数据</param>
        /// <param name="key">是否为关键帧</param>
        /// <returns>数据长度</returns>
        public virtual int GetNextVideo(MemoryStream data, out bool key)
        {
            int length = 0;
            key = false;
            // Past the end nothing is read and length stays 0, which callers take as the end
            // signal.
            if (VideoIndex < MediaIndexs.Count)
            {

                var index = MediaIndexs[VideoIndex];
                key = index.IsKeyFrame;
                m_Reader.BaseStream.Position = index.Pos;
                // Bytes are appended at the stream's current position. With IsAddStartCode, the
                // whole stream from position 0 is then converted, so it is expected to hold only
                // length-prefixed units.
                var h264 = m_Reader.ReadBytes(index.Size);
                data.Write(h264, 0, h264.Length);
                length = h264.Length;
                if (IsAddStartCode)
                {
                    AddStartCode(data);
                }
            }
            // Normal playback steps to the next entry. With IsOnlyKey, the index jumps to the next
            // key frame after the current one, or to Count when none is left, which ends playback.
            if (!IsOnlyKey)
            {
                if (key)
                {
                    VideoIndex++;
                }
                else
                {
                    VideoIndex++;
                }
            }
            else if (VideoIndex < MediaIndexs.Count)
            {
                // 只读取关键帧时跳到下一个关键帧
                int next = MediaIndexs.FindIndex(VideoIndex + 1, x => x.IsKeyFrame);
                VideoIndex = next < 0 ? MediaIndexs.Count : next;
            }
            return length;
        }
        /// <summary>
        /// 获取下一帧视频数据，返回数据长度
        /// </summary>
        /// <param name="data">视频数据</param>
        /// <param name="key">是否为关键帧</param>
        /// <param name="ts">时间</param>
        /// <returns>数据长度</returns>
        public virtual int GetNextVideo(MemoryStream data, out bool key, out TimeSpan ts)
        {
            // After reading, returns the Duration of the entry at VideoIndex - 1. That is the
            // frame just read when the index advanced by one.
            ts = TimeSpan.FromTicks(0);
            var len = GetNextVideo(data, out key);
            if (len > 0)
            {
                ts = MediaIndexs[VideoIndex - 1].Duration;
            }
            return len;
        }
        /// <summary>
        /// 获取下一帧视频数据及其索引，返回数据长度
        /// </summary>
        /// <param name="data">视频数据</param>
        /// <returns>数据长度</returns>
        public int GetNextSample(CQMediaSample data)
        {
            // Clears the frame buffer first because GetNextVideo appends. The index is captured
            // before the call advances VideoIndex, so data.Index names the frame that was read.
            data.Frame.SetLength(0);
            int index = VideoIndex;
            bool key;
            int length = GetNextVideo(data.Frame, out key);
            if (length > 0)
            {
                data.Index = MediaIndexs[index];
            }
            // Rewinds Frame so the caller reads the frame from its start.
            data.Frame.Position = 0;
            return length;
        }
        #endregion
        /// <summary>
        /// 定位
        /// </summary>
        /// <param name="ts">精度0.1毫秒</param>
        /// <returns>是否成功</returns>
        public bool Seek(TimeSpan ts)
        {
            // Forward picks the first frame whose Time is at or after ts and moves to its GOP's
            // key frame. Rewind picks the first frame strictly after ts. When no frame qualifies,
            // the last frame's key is used. For example, at 30 fps with a key every 30 frames and
            // ts = 1.5 s, Forward finds frame 45, Rewind finds frame 46, and both land on key 30.
            // On an empty index the lookup throws; the exception is traced and true is still
            // returned.
            int index = 0;
            try
            {
                switch (m_Oretetion)
                {
                    case Oretetions.Forward:
                        index = MediaIndexs.FindIndex(x => (x.Time >= ts));
                        if (index < 0)
                        {
                            VideoIndex = MediaIndexs.Last().KeyIndex;
                        }
                        else
                        {
                            VideoIndex = MediaIndexs[index].KeyIndex;
                        }
                        break;
                    case Oretetions.Rewind:
                        index = MediaIndexs.FindIndex(x => (x.Time > ts));
                        if (index == -1)
                        {
                            index = MediaIndexs.Count - 1;
                        }
                        VideoIndex = MediaIndexs[index].KeyIndex;
                        break;
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);
            }
            return true;
        }

        #endregion
    
        #region IJalbeRenReader
        /// <summary>
        /// 获取是否有视频
        /// </summary>
        public bool HasVideo
        {
            get
            {
                // True once BuildSeekTable has added at least one video sample.
                return MediaIndexs.Count > 0;
            }
        }
        /// <summary>
        /// 获取是否有音频
        /// </summary>
        public bool HasAudio
        {
            get
            {
                bool ha = false;
                if (m_Box_moov != null)
                {
                    // Any track whose handler is soun counts as audio.
                    ha = m_Box_moov.traks.Any(x => x.mdia.hdlr.HandlerType == "soun");
                }
                return ha;
            }
        }
        public bool IsVideoEnd
        {
            get
            {
                // True unless m_IsVideoEnd is false and VideoIndex lies within the frame list. So
                // -1 after Close, and Count after the last frame, both report the end.
                bool ret = true;
                if (m_IsVideoEnd)
                {
                    ret = true;
                }
                else if (VideoIndex >= 0 && VideoIndex < MediaIndexs.Count)
                {
                    ret = false;
                }
                return ret;
            }
        }
        /// <summary>
        /// 获取媒体文件的播放时长
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                TimeSpan ts = new TimeSpan();
                if (m_Box_moov != null)
                {
                    // Whole-file length from mvhd, or zero before a moov has been parsed.
                    ts = TimeSpan.FromSeconds(m_Box_moov.mvhd.Duration.TotalSeconds);
                }
                return ts;
            }
        }
        /// <summary>
        /// 获取帧率
        /// </summary>
        public double FrameRate
        {
            get
            {
                double ret = 0;
                if (HasVideo)
                {
                    var traks = m_Box_moov.traks.Where(x => x.mdia.hdlr.HandlerType == "vide");
                    if (traks.Count() > 0)
                    {
                        // Sample count of the first video track divided by the file duration. For
                        // example, 3000 samples over 100 s gives 30.
                        ret = traks.First().mdia.minf.stbl.stsz.Entries;
                        ret = ret / this.Duration.TotalSeconds;
                    }
                }
                return ret;
            }
        }
        /// <summary>
        /// 视频格式
        /// </summary>
        public CQBITMAPINFOHEADER VideoForamt
        {
            get
            {
                return m_VideoFormat;
            }
        }

        public bool IsEnd()
        {
            // Same test as IsVideoEnd, as a method.
            bool ret = true;
            if (m_IsVideoEnd)
            {
                ret = true;
            }
            else if(VideoIndex>=0&& VideoIndex < MediaIndexs.Count)
            {
                ret = false;
            }
            return ret;
        }

        #endregion
    }
}
