/*
 * Builds one MP4 stream from a time span of recorded MKV files and serves it through Stream.Read.
 * Set looks up the files covering the span and finds keyframe-aligned index bounds in each. It
 * hands those bounds to the merge reader and writes the ftyp, moov and mdat boxes into m_Buffer.
 * Read then drains m_Buffer and refills it one video sample at a time until the request is met or
 * the video ends. Set must succeed before Read, and the stream is forward-only, with no seeking or
 * writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;

using JalbeRen;
using QRecordComponent.DB.Define;
using QRecordComponent.DB;

namespace QRecordService.Merge
{
    public class CQMP4Merge : CQMerge
    {

        public CQMP4Merge()
        {
            m_MP4Merage = new CQMP4Reader_Merge();

            m_MP4Merage.IsQuickStart = true;

            // Each box gets its own memory buffer, so each can be serialized independently and
            // then concatenated in a fixed order.
            m_ftyp_buf = new MemoryStream();
            m_ftyp_bw = new BinaryWriter(m_ftyp_buf);

            m_mdat_buf = new MemoryStream();
            m_mdat_bw = new BinaryWriter(m_mdat_buf);

            m_moov_buf = new MemoryStream();
            m_moov_bw = new BinaryWriter(m_moov_buf);
        }


        public override bool Set(string playfilemanager, int streamkey, List<CQBackupTimeRange> ranges,
            out DateTime actual_begin, out DateTime actual_end)
        {
            bool ret = true;

            // Only the first range's Begin and the last range's End are used, and ranges in
            // between are ignored. An empty list throws here, outside the try, so the caller gets
            // the exception rather than false.
            actual_begin = ranges.First().Begin;
            actual_end = ranges.Last().End;

            try
            {
                this.m_Ranges = new List<CQBackupData>();

                // These fields keep the requested, unclamped span. The keyframe searches below
                // compare against them, not against the clamped out values.
                this.m_BeginDateTime = actual_begin;
                this.m_EndDateTime = actual_end;

                List<CQPlayFileMangerData> files;
                using (CQPlayFileManager manager = new CQPlayFileManager())
                {
                    manager.Open(playfilemanager);

                    manager.GetRecords(actual_begin, actual_end, out files, streamkey);
                }

                // With no files, the method returns true without building any output, so callers
                // tell an empty result apart through IsNoRecordData.
                this.IsNoRecordData = files.Count == 0;

                if (this.IsNoRecordData == false)
                {
                    // m_Ranges 에 files 내용 담음.
                    foreach (CQPlayFileMangerData file in files)
                    {
                        CQBackupData data = new CQBackupData();
                        data.File = file.File;
                        data.End = file.End;
                        data.Begin = file.Begin;

                        this.m_Ranges.Add(data);
                    }

                    // Clamps the reported span to recorded data. For example, a request from 09:00
                    // when the first file starts at 09:05 reports 09:05 as actual_begin.
                    if (actual_begin < this.m_Ranges.First().Begin)
                    {
                        actual_begin = this.m_Ranges.First().Begin;
                    }

                    if (actual_end > this.m_Ranges.Last().End)
                    {
                        actual_end = this.m_Ranges.Last().End;
                    }

                    string videocodec = "";

                    // 파일 open
                    foreach (CQBackupData file in m_Ranges)
                    {

                        // Each file is opened only to read its media index table. It is closed in
                        // the finally block even if the index search throws.
                        JalbeRen.MKV.CQMKVReader parser = new JalbeRen.MKV.CQMKVReader();
                        try
                        {
                        parser.Open(file.File);
                        if (string.IsNullOrEmpty(videocodec))
                        {
                            videocodec = parser.VideoForamt.biCompression;
                        }

                        // The defaults cover the whole file, so only files that the requested span
                        // cuts into get trimmed.
                        file.BeginIndex = 0;
                        file.EndIndex = parser.MediaIndexs.Count - 1;
                        if (this.m_BeginDateTime > file.Begin)
                        {
                            // Starts at the last keyframe at or before the requested offset into
                            // this file. Example: a file starting 10:00:00, a request at 10:00:07
                            // and keyframes at 0, 2, 4, 6 and 8 s give the index of the 6 s
                            // keyframe.
                            file.BeginIndex = parser.MediaIndexs.FindLastIndex(x => x.IsKeyFrame & x.Time <= m_BeginDateTime - file.Begin);
                        }
                        if (this.m_EndDateTime < file.End)
                        {
                            // Ends one entry before the last keyframe at or before the requested
                            // end offset. With keyframes every 2 s and an end offset of 7 s, the
                            // last entry kept is the one just before the 6 s keyframe.
                            file.EndIndex = parser.MediaIndexs.FindLastIndex(x => x.IsKeyFrame & x.Time <= m_EndDateTime - file.Begin);
                            file.EndIndex = file.EndIndex - 1;
                        }

                        CQMP4Reader_MergeData data = new CQMP4Reader_MergeData();
                        data.BeginIndex = file.BeginIndex;
                        data.EndIndex = file.EndIndex;
                        data.FileName = file.File;
                        this.m_MP4Merage.MP4Files.Add(data);
                        }
                        finally
                        {
                            parser.Close();
                        }
                    }// end foreach

                    // Called only after every file's bounds have been added to MP4Files.
                    m_MP4Merage.Open();

                    JalbeRen.MP4.CQMP4Writer.Write_ftyp(this.m_MP4Merage.ftyp, m_ftyp_bw);
                    JalbeRen.MP4.CQMP4Writer.Write_moov(this.m_MP4Merage.moov, m_moov_bw);
                    JalbeRen.MP4.CQMP4Writer.Write_mdat(this.m_MP4Merage.mdat, m_mdat_bw);


                    // Output order is ftyp, then moov, then the mdat bytes from Write_mdat. Read
                    // appends the samples from GetNextVideo after these.
                    m_Buffer.SetLength(0);
                    m_Buffer.Write(m_ftyp_buf.ToArray(), 0, (int)m_ftyp_buf.Length);
                    m_Buffer.Write(m_moov_buf.ToArray(), 0, (int)m_moov_buf.Length);
                    m_Buffer.Write(m_mdat_buf.ToArray(), 0, (int)m_mdat_buf.Length);

                    // Rewound so the first Read returns the header bytes from the start.
                    m_Buffer.Position = 0;
                }
            }
            catch (Exception e)
            {
                // Failures are only traced. The method returns false, and the buffers may be
                // partly filled.
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);

                ret = false;
            }

            return ret;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void Flush()
        {
            throw new NotSupportedException();
        }

        public override long Length
        {
            // Size reported by the merge reader for the whole merged file, not the bytes produced
            // so far.
            get { return this.m_MP4Merage.FileSize; }
        }

        public override long Position
        {
            get;
            set;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Caps the request at the room left in buffer after offset. For example, a 4096-byte
            // buffer at offset 1000 with count 8192 gives 3096.
            int len = buffer.Length - offset;
            if (len > count)
            {
                len = count;
            }

            byte[] data = new byte[len];

            // Collects this call's bytes and is reset on each call. Bytes not yet read stay in
            // m_Buffer for the next call.
            m_TempBuf.SetLength(0);

            while (true)
            {
                int read = 0;
                if (m_Buffer.Position < m_Buffer.Length)
                {
                    read = m_Buffer.Read(data, 0, data.Length - (int)this.m_TempBuf.Position);

                    m_TempBuf.Write(data, 0, read);
                }

                if (m_TempBuf.Length >= len)
                {
                    break;
                }



                // With no more samples, Read returns whatever was gathered, which is 0 once
                // everything has been read.
                if (this.m_MP4Merage.IsVideoEnd)
                {
                    Trace.WriteLine("this.m_MP4Merage.IsVideoEnd == true");
                    break;
                }

                // m_Buffer has been drained at this point, so it is replaced with the next video
                // sample from the merge reader.
                m_Buffer.SetLength(0);
                this.m_VideoBuf.SetLength(0);

                bool iskeyframe;
                TimeSpan stoptime;
                this.m_MP4Merage.GetNextVideo(m_VideoBuf, out iskeyframe, out stoptime);

                m_Buffer.Write(m_VideoBuf.ToArray(), 0, (int)m_VideoBuf.Length);
                m_Buffer.Position = 0;
            }

            // Copies no more than the capped length into the caller's buffer.
            if (m_TempBuf.Length < len)
            {
                Array.Copy(m_TempBuf.ToArray(), 0, buffer, offset, m_TempBuf.Length);
            }
            else
            {
                Array.Copy(m_TempBuf.ToArray(), 0, buffer, offset, len);
            }

            int ret = (int)m_TempBuf.Length;

            data = null;

            return ret;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        private CQMP4Reader_Merge m_MP4Merage;
        private MemoryStream m_ftyp_buf;
        private BinaryWriter m_ftyp_bw;

        private MemoryStream m_mdat_buf;
        private BinaryWriter m_mdat_bw;

        private MemoryStream m_moov_buf;
        private BinaryWriter m_moov_bw;

        /// <summary>
        /// Scratch buffer reused across Read calls.
        /// </summary>
        private MemoryStream m_TempBuf = new MemoryStream();
    }
}
