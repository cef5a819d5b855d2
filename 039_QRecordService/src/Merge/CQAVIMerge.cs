using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using JalbeRen;
using JalbeRen.AVI;
using JalbeRen.MKV;
using QRecordComponent.DB;
using QRecordComponent.DB.Define;

namespace QRecordService.Merge
{
    /// <summary>
    /// Exports the recordings (MKV) of one stream as a single AVI read forward only. Set lays out the whole file from
    /// the recordings' sample indexes, so Length is known before the first Read; the samples are read and written as
    /// Read asks for them.
    /// </summary>
    public class CQAVIMerge : CQMerge
    {
        private CQAVIWriter1 m_Writer = new CQAVIWriter1();
        private List<CQMKVReader> m_Readers = new List<CQMKVReader>();
        private CQMediaSample m_Sample = new CQMediaSample() { IsAddStartCode = true };
        private long m_Position;

        /// <summary>
        /// The same choice of recordings and of samples in them as CQMP4Merge: from the key frame at or before the
        /// begin to the sample before the key frame at or before the end.
        /// </summary>
        public override bool Set(string playfilemanager, int streamkey, List<CQBackupTimeRange> ranges,
            out DateTime actual_begin, out DateTime actual_end)
        {
            bool ret = true;
            // ranges must not be empty. First and Last throw here before the try, so that error
            // reaches the caller instead of returning false.
            actual_begin = ranges.First().Begin;
            actual_end = ranges.Last().End;
            try
            {
                this.m_BeginDateTime = actual_begin;
                this.m_EndDateTime = actual_end;

                List<CQPlayFileMangerData> files;
                using (CQPlayFileManager manager = new CQPlayFileManager())
                {
                    manager.Open(playfilemanager);
                    manager.GetRecords(actual_begin, actual_end, out files, streamkey);
                }
                // With no recordings, nothing is laid out and m_FileSize stays as it was; Set
                // still returns true.
                this.IsNoRecordData = files.Count == 0;
                if (this.IsNoRecordData == false)
                {
                    List<CQMediaSampleIndex> indexs = new List<CQMediaSampleIndex>();
                    foreach (CQPlayFileMangerData file in files)
                    {
                        CQMKVReader parser = new CQMKVReader();
                        parser.Open(file.File);
                        CQBackupData data = new CQBackupData() { File = file.File, Begin = file.Begin, End = file.End, EndIndex = parser.MediaIndexs.Count - 1 };
                        // Sample times are offsets from the file's begin. Starting at a key frame
                        // makes the first written sample decodable.
                        if (this.m_BeginDateTime > file.Begin)
                        {
                            data.BeginIndex = parser.MediaIndexs.FindLastIndex(x => x.IsKeyFrame & x.Time <= m_BeginDateTime - file.Begin);
                        }
                        if (this.m_EndDateTime < file.End)
                        {
                            // The minus 1 stops before the key frame at or before the end, so no
                            // group is started that is then cut off.
                            data.EndIndex = parser.MediaIndexs.FindLastIndex(x => x.IsKeyFrame & x.Time <= m_EndDateTime - file.Begin) - 1;
                        }
                        // Positions the reader so WriteNext reads from the first sample of the
                        // range.
                        parser.MediaIndex = data.BeginIndex;
                        // Example: BeginIndex 10 and EndIndex 39 take 30 samples.
                        indexs.AddRange(parser.MediaIndexs.GetRange(data.BeginIndex, data.EndIndex - data.BeginIndex + 1));
                        this.m_Ranges.Add(data);
                        this.m_Readers.Add(parser);
                    }

                    // Narrows the reported span to the recordings actually found.
                    if (actual_begin < this.m_Ranges.First().Begin)
                    {
                        actual_begin = this.m_Ranges.First().Begin;
                    }
                    if (actual_end > this.m_Ranges.Last().End)
                    {
                        actual_end = this.m_Ranges.Last().End;
                    }

                    // Codec data and picture size come from the first recording only, and every
                    // later recording is written under them.
                    CQStreamData_Video video = this.m_Readers.First().GetStreamVideo(0);
                    byte[] sps, pps;
                    CQMP4Reader_MKV.Codecdata(video.PrivateCodec, out sps, out pps);
                    this.m_Writer.AddVideoStream_H264(video.Width, video.Height, sps, pps);
                    if (indexs.Any(x => x.SampleType == QSampleTypes.Audio))
                    {
                        // The audio stream is declared only when some chosen sample is audio.
                        this.m_Writer.AddAudioStream_ULAW(7, 8000, 8, 1);
                    }
                    // Only video sample durations count toward the file's duration.
                    TimeSpan duration = TimeSpan.FromTicks(indexs.Where(x => x.SampleType == QSampleTypes.Video).Sum(x => x.Duration.Ticks));
                    // Writes the headers into m_Buffer and computes the whole file size from the
                    // indexes. Rewinding makes the first Read return those headers.
                    this.m_Writer.Open(this.m_Buffer, duration, indexs, ref this.m_FileSize);
                    this.m_Buffer.Position = 0;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Writes the next sample of the range into m_Buffer, or the last indexes once all are written.
        /// </summary>
        private void WriteNext()
        {
            // The buffer holds one sample's bytes at a time, so memory stays flat however long the
            // export is.
            this.m_Buffer.SetLength(0);
            if (this.m_Index < this.m_Ranges.Count)
            {
                CQMKVReader reader = this.m_Readers[this.m_Index];
                reader.GetNextSample(this.m_Sample);
                this.m_Writer.WriteNextSample(this.m_Sample);
                // After the range's last sample, that reader is closed and the next recording is
                // taken.
                if (reader.MediaIndex > this.m_Ranges[this.m_Index].EndIndex)
                {
                    reader.Close();
                    this.m_Index++;
                }
            }
            else
            {
                // Closing the writer puts the trailing index bytes in the buffer. Only after those
                // are read does Read return short.
                this.m_Writer.Close();
                this.m_IsEnd = true;
            }
            this.m_Buffer.Position = 0;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = 0;
            // Fills count entirely unless the end is reached. A Read past the end returns 0.
            while (read < count)
            {
                if (this.m_Buffer.Position < this.m_Buffer.Length)
                {
                    read += this.m_Buffer.Read(buffer, offset + read, count - read);
                }
                else if (this.m_IsEnd)
                {
                    break;
                }
                else
                {
                    WriteNext();
                }
            }
            this.m_Position += read;
            return read;
        }

        protected override void Dispose(bool disposing)
        {
            // Readers still open when the stream is disposed early are closed here.
            foreach (CQMKVReader reader in this.m_Readers)
            {
                reader.Close();
            }
            base.Dispose(disposing);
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

        public override long Length
        {
            get { return this.m_FileSize; }
        }

        /// <summary>
        /// The bytes read so far; set to 0 before the first Read.
        /// </summary>
        public override long Position
        {
            get { return this.m_Position; }
            // Only the counter is set; no data moves.
            set { this.m_Position = value; }
        }

        public override void Flush()
        {
            throw new NotSupportedException();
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
    }
}
