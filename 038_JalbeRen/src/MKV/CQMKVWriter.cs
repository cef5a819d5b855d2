/*
 * Writes a Matroska file to a stream as media is produced. Tracks are added first, then Open
 * writes the EBML header and the segment head. Media then arrives either as whole batches through
 * WriteGOP or one sample at a time through WriteNextSample, and Close appends any cue points and
 * resets the state. Every EBML element is emitted by WriteEbmlData as its hex ID bytes and a
 * length field, and the per-element writers nest those calls to build the tree. Sizes are not
 * known up front, so after each block the current cluster header and the segment head are
 * rewritten at their stored offsets, while blocks and frame bytes are appended at the end.
 * Per-track running times, the cluster's start time and m_Duration together give each block its
 * cluster-relative timecode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using JalbeRen.MKV.Define;

namespace JalbeRen.MKV
{
    public class CQMKVWriter
    {
        /// <summary>
        /// Shared by every write method and set by Open over the caller's stream; the methods move
        /// its position back to rewrite headers, so the stream has to support seeking.
        /// </summary>
        BinaryWriter m_Writer;
        public CQHeader m_Header;
        public CQSegment m_Segment;
        /// <summary>
        /// Cluster currently receiving blocks; its Offset is where its header is rewritten as
        /// blocks are added.
        /// </summary>
        CQCluster m_Cluster;
        /// <summary>
        /// Start time of the current batch in WriteGOP, or the latest track end time after
        /// WriteNextSample; new clusters take their timecode from it.
        /// </summary>
        TimeSpan m_Duration;
        /// <summary>
        /// Absolute start time of m_Cluster, subtracted from track times to get each block's
        /// relative timecode.
        /// </summary>
        TimeSpan m_ClusterTime;
        /// <summary>
        /// Running time per track number, with an entry created when the track is added; WriteGOP
        /// measures it from the batch start, WriteNextSample from Open.
        /// </summary>
        Dictionary<int, TimeSpan> m_StreamTime = new Dictionary<int, TimeSpan>();
        /// <summary>
        /// Last block written per track and its absolute timecode, which is the cluster timecode
        /// plus the block's relative one.
        /// </summary>
        Dictionary<int, CQSimpleBlock> m_LastBlocks = new Dictionary<int, CQSimpleBlock>();
        Dictionary<int, uint> m_LastTimecodes = new Dictionary<int, uint>();

        /// <summary>
        /// Set by Open, Close and the end of each WriteGOP batch, and cleared by the next frame
        /// written, which it forces into a new cluster appended at the stream's end.
        /// </summary>
        bool m_IsWaitNewCluster = true;
        bool m_IsFirst = true;

        public CQMKVWriter()
        {
            this.MaxBlockCount = 30;
        }

        /// <summary>
        /// Emits one element header: the ID, then a length field of size_count bytes whose first
        /// byte carries the marker bit 0x80 &gt;&gt; (size_count - 1) over the big-endian size.
        /// Offset is the header's start and Offset1 is where the payload begins.
        /// </summary>
        void WriteEbmlData(CQEbmlData data, BinaryWriter writer)
        {
            data.Offset = writer.BaseStream.Position;

            // ID is text made of hex byte pairs split on '-', so "AB-CD" writes 0xAB and then
            // 0xCD.
            var idPairs = data.ID.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            var idBytes = new byte[idPairs.Length];
            for (int i = 0; i < idPairs.Length; i++)
            {
                idBytes[i] = Convert.ToByte(idPairs[i], 16);
            }
            writer.Write(idBytes);
            
            byte[] sizeField = null;
            int size_count = CQEbmlData.GetSizeCount(data.Size);

            // A forced width replaces the minimal one, so the header length no longer depends on
            // the size value.
            if (data.ForceSizeCount > 0)
                size_count = data.ForceSizeCount;

            switch (size_count)
            {
                case 1:
                    sizeField = new byte[1];
                    // Example: size 5 gives the single byte 0x85.
                    sizeField[0] = (byte)data.Size; sizeField[0] |= 0x80;
                    break;
                case 2:
                    // Example: size 300 is 0x012C, reversed to big-endian 01 2C, then marked to 41
                    // 2C.
                    sizeField = BitConverter.GetBytes((UInt16)data.Size);
                    Array.Reverse(sizeField);
                    sizeField[0] |= 0x40;
                    break;
                case 3:
                    sizeField = BitConverter.GetBytes((UInt32)data.Size);
                    // Trimming the little-endian bytes keeps the low three, which Reverse then
                    // puts in big-endian order.
                    Array.Resize(ref sizeField, 3);
                    Array.Reverse(sizeField);
                    sizeField[0] |= 0x20;
                    break;
                case 4:
                    sizeField = BitConverter.GetBytes((UInt32)data.Size);
                    Array.Reverse(sizeField);
                    sizeField[0] |= 0x10;
                    break;
                case 5:
                    sizeField = BitConverter.GetBytes((UInt64)data.Size);
                    Array.Resize(ref sizeField, 5);
                    Array.Reverse(sizeField);
                    sizeField[0] |= 0x08;
                    break;
                case 6:
                    sizeField = BitConverter.GetBytes((UInt64)data.Size);
                    Array.Resize(ref sizeField, 6);
                    Array.Reverse(sizeField);
                    sizeField[0] |= 0x04;
                    break;
                case 7:
                    sizeField = BitConverter.GetBytes((UInt64)data.Size);
                    Array.Resize(ref sizeField, 7);
                    Array.Reverse(sizeField);
                    sizeField[0] |= 0x02;
                    break;
                case 8:
                    sizeField = BitConverter.GetBytes((UInt64)data.Size);
                    Array.Reverse(sizeField);
                    sizeField[0] |= 0x01;
                    break;
            }

            // A size_count outside 1 to 8 leaves sizeField null, so only the ID is written and
            // Offset1 lands right after it.
            if (sizeField != null)
            {
                writer.Write(sizeField);
            }

            data.Offset1 = writer.BaseStream.Position;
        }

        /// <summary>
        /// Appends a video track to the segment and creates the segment on first use, which Open
        /// relies on. The track number is the track count plus one, so the first track added is 1.
        /// The same number serves as the UID and as the key for the track's running time.
        /// </summary>
        public bool AddVideo_MP4VES(uint width, uint height, TimeSpan duration, byte[] codecdata)
        {
            var result = true;

            if (this.m_Segment == null)
            {
                this.m_Segment = new CQSegment();
            }

            var track = new CQTrackEntry(CQTrackEntry.TrackTypes.Video);
            track.TrackNumber.Value = (uint)(this.m_Segment.Track.Datas.Count + 1);
            track.TrackUID.Value = track.TrackNumber.Value;
            track.FlagLacing.Value = 0;
            track.Language.Value = "eng";
            track.DefaultDuration.Value = 33332999u;
            track.CodecID.Value = "V_MPEG4/ISO/ASP";
            track.VideoSettings.DisplayHeight.Value = track.VideoSettings.PixelHeight.Value = height;
            track.VideoSettings.DisplayWidth.Value = track.VideoSettings.PixelWidth.Value = width;
            track.CodecPrivate.Value = codecdata;

            this.m_Segment.Track.Datas.Add(track);
            // Close clears this map, so numbers restarting at 1 in a new segment do not collide
            // with old keys in Add.
            this.m_StreamTime.Add((int)track.TrackNumber.Value, new TimeSpan());

            return result;
        }

        /// <summary>
        /// Only ULAW adds a track, through AddAudio_ULAW. Any other non-zero codec is only traced,
        /// and a zero codec does nothing. Returns true in every case.
        /// </summary>
        public bool AddAudio(CQStreamData_Audio data)
        {
            var bResult = true;

            var codec = data.Codec;

            if (codec == AudioCodecs.ULAW)
            {
                AddAudio_ULAW((ushort)data.Channels, (ushort) data.BitDepth, (uint)data.SamplingFrequency, null);
            }
            else if (data.Codec != 0)
            {
                System.Diagnostics.Trace.WriteLine("");
            }
            return bResult;
        }

        /// <summary>
        /// Only H264 adds a track, through AddVideo_H264 with the stream's size and private codec
        /// bytes. Other codecs are traced and skipped. Returns true in every case.
        /// </summary>
        public bool AddVideo(CQStreamData_Video data)
        {
            var bResult = true;

            var codec = data.Codec;

            if (codec == VideoCodecs.H264)
            {
                AddVideo_H264(data.Width, data.Height, new TimeSpan(), data.PrivateCodec);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("");
            }
            return bResult;
        }

        /// <summary>
        /// Builds codec private bytes from one SPS and one PPS. It writes a six-byte lead holding
        /// 1, SPS bytes 1 to 3 and two fixed bytes, then a big-endian 16-bit length and the SPS, a
        /// count byte of 1, and a big-endian 16-bit length and the PPS. A 10-byte SPS and a 4-byte
        /// PPS give 6 + 2 + 10 + 1 + 2 + 4 = 25 bytes. sps must hold at least four bytes.
        /// </summary>
        public static byte[] BuildH264Codecdata(byte[] sps, byte[] pps)
        {
            byte[] result = null;
            MemoryStream ms = new MemoryStream();
            byte[] codecPrivateData = new byte[] { 
                0x01,
                sps[1], sps[2], sps[3], 
                0xff, 0xE1 
            };

            ms.Write(codecPrivateData, 0, codecPrivateData.Length);

            // Reverse turns the little-endian length into big-endian, so a length of 10 becomes 00
            // 0A.
            byte[] lengthBytes = BitConverter.GetBytes((short)sps.Length);
            Array.Reverse(lengthBytes);
            ms.Write(lengthBytes, 0, lengthBytes.Length);
            ms.Write(sps.ToArray(), 0, sps.Length);

            ms.WriteByte(1);
            lengthBytes = BitConverter.GetBytes((short)pps.Length);
            Array.Reverse(lengthBytes);
            ms.Write(lengthBytes, 0, lengthBytes.Length);
            ms.Write(pps.ToArray(), 0, pps.Length);
            result = ms.ToArray();
            ms.Close();
            ms.Dispose();

            return result;
        }

        /// <summary>
        /// Builds a video track the same way as AddVideo_MP4VES but with the AVC codec ID;
        /// codecdata is stored unchanged as the codec private data.
        /// </summary>
        public bool AddVideo_H264(uint width, uint height, TimeSpan duration, byte[] codecdata)
        {
            var result = true;

            if (this.m_Segment == null)
            {
                this.m_Segment = new CQSegment();
            }

            var track = new CQTrackEntry(CQTrackEntry.TrackTypes.Video);
            track.TrackNumber.Value = (uint)(this.m_Segment.Track.Datas.Count + 1);
            track.TrackUID.Value = track.TrackNumber.Value;
            track.FlagLacing.Value = 0;
            track.Language.Value = "eng";
            track.DefaultDuration.Value = 33332999u;
            track.CodecID.Value = "V_MPEG4/ISO/AVC";
            track.VideoSettings.DisplayHeight.Value = track.VideoSettings.PixelHeight.Value = height;
            track.VideoSettings.DisplayWidth.Value = track.VideoSettings.PixelWidth.Value = width;
            track.CodecPrivate.Value = codecdata;

            this.m_Segment.Track.Datas.Add(track);
            this.m_StreamTime.Add((int)track.TrackNumber.Value, new TimeSpan());

            return result;
        }
        
        /// <summary>
        /// Adds an audio track whose codec private data is a WAVEFORMATEX structure. The structure
        /// is built from the arguments and serialised field by field, in the order written below,
        /// by BinaryWriter in little-endian form.
        /// </summary>
        public bool AddAudio_ULAW(ushort channel, ushort bit, uint samplerate, byte[] codedata)
        {
            var result = true;

            if (this.m_Segment == null)
            {
                this.m_Segment = new CQSegment();
            }

            var track = new CQTrackEntry(CQTrackEntry.TrackTypes.Audio);
            track.TrackNumber.Value = (uint)(this.m_Segment.Track.Datas.Count + 1);
            track.TrackUID.Value = track.TrackNumber.Value;
            track.FlagLacing.Value = 0;
            track.Language.Value = "eng";
            track.CodecID.Value = "A_MS/ACM";
            track.AudioSettings.Channels.Value = channel;
            track.AudioSettings.SamplingFrequency.Value = samplerate;
            track.AudioSettings.BitDepth.Value = bit;

            Spec.CQWAVEFORMATEX fmt = new Spec.CQWAVEFORMATEX();
            fmt.wFormatTag = 7;
            fmt.nChannels = channel;
            fmt.wBitsPerSample = bit;
            fmt.nSamplesPerSec = samplerate;
            // Integer division: 8-bit mono gives a block align of 1, and 8000 Hz then gives 8000
            // bytes per second. A bit depth under 8 gives 0.
            fmt.nBlockAlign = (ushort)((fmt.wBitsPerSample / 8) * fmt.nChannels);
            fmt.nAvgBytesPerSec = fmt.nSamplesPerSec * fmt.nBlockAlign;

            var formatWriter = new BinaryWriter(new MemoryStream());
            formatWriter.Write(fmt.wFormatTag);
            formatWriter.Write(fmt.nChannels);
            formatWriter.Write(fmt.nSamplesPerSec);
            formatWriter.Write(fmt.nAvgBytesPerSec);
            formatWriter.Write(fmt.nBlockAlign);
            formatWriter.Write(fmt.wBitsPerSample);
            formatWriter.Write(fmt.cbSize);
            track.CodecPrivate.Value = (formatWriter.BaseStream as MemoryStream).ToArray();

            this.m_Segment.Track.Datas.Add(track);
            formatWriter.BaseStream.Dispose();

            this.m_StreamTime.Add((int)track.TrackNumber.Value, new TimeSpan());
            return result;
        }

        /// <summary>
        /// Writes one batch of frames whose bytes lie back to back in data, in the order and sizes
        /// listed in gops. Track 1 is timed as video: each of its frames lasts duration divided by
        /// the number of track-1 frames, while other tracks advance by frame size / 8000 seconds.
        /// At the end the batch duration is added to m_Duration, the segment head is rewritten with
        /// the new total, and the next call starts a new cluster.
        /// </summary>
        public bool WriteGOP(byte[] data, List<CQMediaFrameData> gops, TimeSpan duration)
        {
            var result = true;
            var frame = new MemoryStream();
            int offset = 0;
            int videoCount = gops.Count(x => x.Stream == 1);
            // Example: a 2 s batch with 60 track-1 frames gives 1/30 s per frame.
            double videoFrameSeconds = duration.TotalSeconds / videoCount;

            // Resets every track's running time, so track times in this batch are relative to the
            // batch start.
            for (int i = 0; i < this.m_StreamTime.Count; i++)
            {
                this.m_StreamTime[this.m_StreamTime.ElementAt(i).Key] = new TimeSpan();;
            }

            for (int i = 0; i < gops.Count; i++)
            {
                // Example: a 1600-byte frame on a non-video track advances that track by 0.2 s.
                double audioSeconds = gops[i].Size / 8000.0;
                frame.SetLength(0);
                // offset walks through data, so the listed sizes must add up to no more than the
                // length of data.
                frame.Write(data, offset, (int)gops[i].Size);
                offset += (int)gops[i].Size;

                int stream = gops[i].Stream;
                bool iskey = gops[i].IsKey;

                // The first frame of a batch opens a cluster at the batch start, m_Duration.
                if(this.m_IsWaitNewCluster)
                {
                    this.m_Cluster = new CQCluster();
                    this.m_Segment.Clusters.Add(this.m_Cluster);
                    this.m_Cluster.Timecode.Value = (uint)m_Duration.TotalMilliseconds;
                    this.m_ClusterTime = this.m_Duration;
                }
                else if (iskey && stream == 1 && m_Cluster.SimpleBlocks.Count >= this.MaxBlockCount)
                {
                    this.m_Cluster = new CQCluster();
                    this.m_Segment.Clusters.Add(this.m_Cluster);
                    this.m_Cluster.Timecode.Value = (uint)(this.m_Duration + this.m_StreamTime[stream]).TotalMilliseconds;
                    this.m_ClusterTime = this.m_Duration + this.m_StreamTime[stream];
                }

                var block = new CQSimpleBlock((ulong)frame.Length);
                block.TrackNumber = (byte)stream;
                block.IsKeyFrame = iskey;
                // Relative timecode in milliseconds, cast to short. Example: a batch starting at
                // 10 s with the cluster at 10 s and a video time of 0.5 s gives 500.
                block.Timecode = (short)(this.m_Duration + this.m_StreamTime[stream] - this.m_ClusterTime).TotalMilliseconds;

                if (!m_LastBlocks.ContainsKey(block.TrackNumber))
                {
                    m_LastBlocks.Add(block.TrackNumber, block);
                    // Absolute timecode of the track's latest block: the cluster timecode plus the
                    // relative one.
                    m_LastTimecodes.Add(block.TrackNumber, (uint)block.Timecode + this.m_Cluster.Timecode.Value);
                }
                else
                {
                    var curtimecode = (uint)block.Timecode + this.m_Cluster.Timecode.Value;

                    this.m_LastTimecodes[block.TrackNumber] = curtimecode;
                    this.m_LastBlocks[block.TrackNumber] = block;

                }

                if(block.Timecode < 0)
                {
                    System.Diagnostics.Trace.WriteLine("");
                }

                this.m_Cluster.SimpleBlocks.Add(block);
                // Recomputed after every block so the cluster header about to be written carries
                // the new total size.
                this.m_Cluster.CalculateSize();

                // A batch's new cluster is placed with its first frame, key frame or not.
                if (iskey || this.m_IsWaitNewCluster)
                {
                    if (this.m_IsWaitNewCluster)
                    {
                        this.m_IsWaitNewCluster = false;
                        this.m_Writer.Seek(0, SeekOrigin.End);
                        this.m_Cluster.Offset = this.m_Writer.BaseStream.Length;
                        WriteCluster(m_Cluster, m_Writer);
                    }
                    else
                    {
                        // A key frame that opened a new cluster is that cluster's only block, so
                        // the header is appended at the end; otherwise the existing header is
                        // overwritten at its offset.
                        if (m_Cluster.SimpleBlocks.Count == 1)
                        {
                            this.m_Writer.Seek(0, SeekOrigin.End);
                            this.m_Cluster.Offset = this.m_Writer.BaseStream.Length;
                            WriteCluster(m_Cluster, m_Writer);
                        }
                        else
                        {
                            this.m_Writer.BaseStream.Position = m_Cluster.Offset;
                            WriteCluster(m_Cluster, m_Writer);
                        }
                    }
                }
                else
                {
                    // Non-key frames only grow the current cluster, so its header is rewritten in
                    // place. The data after it stays intact only while the header keeps the same
                    // byte length.
                    this.m_Writer.BaseStream.Position = m_Cluster.Offset;
                    WriteCluster(m_Cluster, m_Writer);
                }
                
                // The block header and the frame bytes always go at the end, after whatever
                // cluster header was just written.
                this.m_Writer.Seek(0, SeekOrigin.End);
                WriteSimpleBlock(block, m_Writer);
                this.m_Writer.Write(frame.ToArray(), 0, (int)frame.Length);

                if(stream == 1)
                {
                    // The track time advances after the write, so each frame's timecode is its
                    // start time.
                    this.m_StreamTime[stream] += TimeSpan.FromSeconds(videoFrameSeconds);
                }
                else
                {
                    this.m_StreamTime[stream] += TimeSpan.FromSeconds(audioSeconds);
                }
            }

            this.m_Duration += duration;
            this.m_Segment.Info.Duration.Value = this.m_Duration.TotalMilliseconds;
            frame.Close();
            frame.Dispose();

            // The segment head is rewritten at its stored offset with the updated size and
            // duration.
            this.m_Segment.CalculateSize(false);
            this.m_Writer.BaseStream.Position = m_Segment.Offset;
            WriteSegment(m_Segment);

            this.m_IsWaitNewCluster = true;

            return result;
        }

        /// <summary>
        /// Number of blocks a cluster must hold before a track-1 key frame starts a new one; the
        /// constructor sets it to 30.
        /// </summary>
        public int MaxBlockCount { get; set; }
        /// <summary>
        /// Writes one sample from data.Frame, timed by the running per-track sum of sample
        /// durations since Open. The sample's duration is added before its block timecode is taken,
        /// so each block carries its end time: a first 33 ms sample in a cluster at 0 gets timecode
        /// 33. The segment head is rewritten with the largest track time as its duration before the
        /// cluster header and the block are written.
        /// </summary>
        public bool WriteNextSample(CQMediaSample data)
        {
            var result = true;

            this.m_StreamTime[data.Index.StreamIndex] += data.Index.Duration;
            this.m_Segment.Info.Duration.Value = this.m_StreamTime.Values.Max().TotalMilliseconds;

            // Only the first sample after Open or after a WriteGOP batch takes this path, opening
            // a cluster at m_Duration.
            if (this.m_IsWaitNewCluster)
            {
                this.m_Cluster = new CQCluster();
                this.m_Segment.Clusters.Add(this.m_Cluster);
                this.m_Cluster.Timecode.Value = (uint)m_Duration.TotalMilliseconds;
                this.m_ClusterTime = this.m_Duration;
            }
            else if (data.Index.IsKeyFrame && data.Index.StreamIndex == 1 && m_Cluster.SimpleBlocks.Count >= this.MaxBlockCount)
            {
                this.m_Cluster = new CQCluster();
                this.m_Segment.Clusters.Add(this.m_Cluster);
                this.m_Cluster.Timecode.Value = (uint)m_Duration.TotalMilliseconds;
                this.m_ClusterTime = this.m_Duration;
            }

            var block = new CQSimpleBlock((ulong)data.Index.Size);
            block.TrackNumber = (byte)data.Index.StreamIndex;
            block.IsKeyFrame = data.Index.IsKeyFrame;
            // The result is negative when this track's time is behind m_ClusterTime, which comes
            // from the largest time over all tracks; the trace below marks that case.
            block.Timecode = (short)(this.m_StreamTime[data.Index.StreamIndex] - this.m_ClusterTime).TotalMilliseconds;
            
            if(block.Timecode < 0)
            {
                System.Diagnostics.Trace.WriteLine("");
            }

            this.m_Cluster.SimpleBlocks.Add(block);
            this.m_Cluster.CalculateSize();

            // The segment head is rewritten at its offset with the new duration on every sample.
            this.m_Segment.CalculateSize(false);
            this.m_Writer.BaseStream.Position = m_Segment.Offset;
            WriteSegment(m_Segment);

            // A new cluster is placed with its first sample, key frame or not, so it is never
            // rewritten at offset 0 over the EBML header; the trace lines mark that case.
            if (data.Index.IsKeyFrame || this.m_IsWaitNewCluster)
            {
                if (this.m_IsWaitNewCluster)
                {
                    this.m_IsWaitNewCluster = false;
                    this.m_Writer.Seek(0, SeekOrigin.End);
                    this.m_Cluster.Offset = this.m_Writer.BaseStream.Length;
                    WriteCluster(m_Cluster, m_Writer);
                }
                else
                {
                    if (m_Cluster.SimpleBlocks.Count == 1)
                    {
                        this.m_Writer.Seek(0, SeekOrigin.End);
                        this.m_Cluster.Offset = this.m_Writer.BaseStream.Length;
                        WriteCluster(m_Cluster, m_Writer);
                    }
                    else
                    {
                        if (this.m_Cluster.Offset == 0)
                            Trace.WriteLine("if (this.m_Cluster.Offset == 0) 1");

                        this.m_Writer.BaseStream.Position = m_Cluster.Offset;
                        WriteCluster(m_Cluster, m_Writer);
                    }
                }
            }
            else
            {
                if (this.m_Cluster.Offset == 0) 
                    Trace.WriteLine("if (this.m_Cluster.Offset == 0) 2");

                this.m_Writer.BaseStream.Position = m_Cluster.Offset;
                WriteCluster(m_Cluster, m_Writer);
            }

            this.m_Writer.Seek(0, SeekOrigin.End);
            WriteSimpleBlock(block, m_Writer);
            // Writes exactly data.Index.Size bytes from the frame buffer, which must hold at least
            // that many.
            this.m_Writer.Write(data.Frame.ToArray(), 0, data.Index.Size);

            // The next new cluster starts at the latest end time over all tracks.
            this.m_Duration = this.m_StreamTime.Values.Max();

            return result;
        }

        /// <summary>
        /// Writes the cluster header and its Timecode child only. Blocks are written separately
        /// after it, so this is all that gets rewritten when the cluster grows.
        /// </summary>
        private void WriteCluster(CQCluster data, BinaryWriter writer)
        {
            WriteEbmlData(data, writer);
            Write_UINT32(data.Timecode, writer);
        }

        /// <summary>
        /// Writes the block's element header and then a 4-byte lead. The lead holds the track
        /// number as a one-byte variable-length integer (128 + number), a 16-bit big-endian
        /// relative timecode, and a flags byte with 0x80 for key, 0x08 for invisible and 0x01 for
        /// discardable. Track 2, timecode 500, key frame gives 82 01 F4 80. The caller writes the
        /// frame bytes after this.
        /// </summary>
        private void WriteSimpleBlock(CQSimpleBlock data, BinaryWriter writer)
        {
            this.WriteEbmlData(data, writer);

            writer.Write((Byte)(128 + data.TrackNumber));

            var timecode = BitConverter.GetBytes(data.Timecode);

            if (data.Timecode < 0)
            {
                System.Diagnostics.Trace.WriteLine("");
            }

            Array.Reverse(timecode);
            writer.Write(timecode);

            int flags = 0;

            if (data.IsKeyFrame)
            {
                flags |= 0x80;
            }

            if (data.Invisible)
            {
                flags |= 0x08;
            }

            if (data.Discardable)
            {
                flags |= 0x01;
            }

            writer.Write((byte)flags);
        }

        /// <summary>
        /// Starts a file on the given stream. It resets the timing state, writes a fresh EBML
        /// header, records the segment offset and writes the segment head right after it. Tracks
        /// must already be added, since m_Segment is used here. Exceptions are traced and not
        /// rethrown.
        /// </summary>
        public bool Open(Stream stream)
        {
            var result = true;

            m_Header = new CQHeader();
            this.m_ClusterTime = this.m_Duration = new TimeSpan();
            this.m_IsFirst = this.m_IsWaitNewCluster = true;

            m_Writer = new BinaryWriter(stream);
            try
            {
                WriteHeader(m_Header);
                m_Segment.Offset = m_Writer.BaseStream.Position;
                WriteSegment(m_Segment);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }

            return result;;
        }

        /// <summary>
        /// Appends the segment's cue points, if there are any, at the end of the stream. It then
        /// drops the segment and the per-track times, so the next Open begins with no tracks and a
        /// new cluster. The writer and its stream are left open.
        /// </summary>
        public bool Close()
        {
            var result = true;

            this.m_Duration = 
                this.m_ClusterTime = new TimeSpan();

            if (m_Segment != null)
            {
                if (m_Segment.Cues.CuePoints.Count > 0)
                {
                    m_Segment.CalculateSize(false);
                    m_Writer.BaseStream.Position = m_Segment.Offset;
                    m_Writer.Seek(0, SeekOrigin.End);
                    WriteCues(m_Segment.Cues);
                }

                m_Segment = null;
            }
            
            this.m_StreamTime.Clear();
            this.m_IsWaitNewCluster = true;
            this.m_IsFirst = true;

            return result;
        }

        /// <summary>
        /// Writes the cues header, then each cue point with its time and a track position holding
        /// the track number and cluster position.
        /// </summary>
        void WriteCues(CQCues data)
        {
            WriteEbmlData(data, this.m_Writer);
            for (int i = 0; i < data.CuePoints.Count; i++)
            {
                WriteCuePoints(data.CuePoints[i]);
            }
        }

        void WriteCuePoints(CQCuePoint data)
        {
            WriteEbmlData(data, m_Writer);
            Write_UINT32(data.Time, this.m_Writer);
            WriteCueTrackPosition(data.TrackPosition);
        }

        void WriteCueTrackPosition(CQCueTrackPosition data)
        {
            WriteEbmlData(data, m_Writer);
            Write_UINT32(data.CueTrack, this.m_Writer);
            Write_UINT32(data.CueClusterPosition, this.m_Writer);
        }

        /// <summary>
        /// Writes the segment head only: its header, the optional Global1 element with its raw
        /// value, then Info and the track list. Clusters and cues come after it in the stream,
        /// which is why this can be rerun at m_Segment.Offset to refresh sizes and duration.
        /// </summary>
        void WriteSegment(CQSegment data)
        {
            data.CalculateSize(false);
            WriteEbmlData(data, this.m_Writer);

            if (data.Global1 != null) 
            {
                WriteEbmlData(data.Global1, this.m_Writer);
                this.m_Writer.Write(data.Global1.Value);
            }

            WriteSegmentInfo(data.Info);
            WriteTrack(data.Track);
        }

        void WriteMetaSeekInfo(CQMetaSeekInfo data)
        {
            WriteEbmlData(data, m_Writer);
            for (int i = 0; i < data.Datas.Count; i++)
            {
                WriteSeekData(data.Datas[i]);
            }
        }

        /// <summary>
        /// Each seek entry is written as two unsigned children: the target ID and its position.
        /// </summary>
        void WriteSeekData(CQSeekData data)
        {
            WriteEbmlData(data, m_Writer);
            Write_UINT32(data.ID, this.m_Writer);
            Write_UINT32(data.Pos, this.m_Writer);
        }
        
        /// <summary>
        /// The children go out in a fixed order; Duration is a double element that the sample
        /// writers update before each rewrite.
        /// </summary>
        void WriteSegmentInfo(CQSegmentInfo data)
        {
            WriteEbmlData(data, this.m_Writer);
            Write_UINT32(data.TimecodeScale, this.m_Writer);
            Write_String(data.Title);
            Write_String(data.MuxingApp);
            Write_String(data.WritingApp);
            Write_Binary(data.SegmentUID);
            Write_Double(data.Duration);
        }

        void WriteTrack(CQTrack data)
        {
            WriteEbmlData(data, this.m_Writer);
            for (int i = 0; i < data.Datas.Count; i++)
            {
                WriteTrackEntry(data.Datas[i]);
            }
        }

        /// <summary>
        /// The children go out in a fixed order, with the video or audio settings block only when
        /// it is present and CodecPrivate last.
        /// </summary>
        void WriteTrackEntry(CQTrackEntry data)
        {
            WriteEbmlData(data, this.m_Writer);
            
            Write_UINT32(data.TrackNumber, this.m_Writer);
            Write_UINT32(data.TrackUID, this.m_Writer);
            Write_UINT32(data.FlagLacing, this.m_Writer);
            Write_String(data.Language);
            Write_UINT32(data.TrackType, this.m_Writer);
            Write_UINT32(data.DefaultDuration, this.m_Writer);
            Write_String(data.CodecID);

            if(data.VideoSettings != null)
            {
                this.WriteVideoSetting(data.VideoSettings);
            }

            if(data.AudioSettings != null)
            {
                this.WriteAudioSetting(data.AudioSettings);
            }

            Write_Binary(data.CodecPrivate);
        }

        void WriteAudioSetting(CQAudioSettings data)
        {
            WriteEbmlData(data, this.m_Writer);
            Write_UINT32(data.Channels, this.m_Writer);
            Write_Double(data.SamplingFrequency);
            Write_UINT32(data.BitDepth, this.m_Writer);
        }

        void WriteVideoSetting(CQVideoSettings data)
        {
            WriteEbmlData(data, this.m_Writer);
            Write_UINT32(data.PixelWidth, this.m_Writer);
            Write_UINT32(data.PixelHeight, this.m_Writer);
            Write_UINT32(data.DisplayWidth, this.m_Writer);
            Write_UINT32(data.DisplayHeight, this.m_Writer);
        }

        /// <summary>
        /// The size is recomputed first, then each non-null child is written in a fixed order after
        /// the header element.
        /// </summary>
        void WriteHeader(CQHeader data)
        {
            data.CalculateSize();
            WriteEbmlData(data, this.m_Writer);

            if (data.Version != null)
            {
                Write_UINT32(data.Version, m_Writer);
            }

            if (data.ReadVersion != null)
            {
                Write_UINT32(data.ReadVersion, m_Writer);
            }

            if (data.MaxIDLength != null)
            {
                Write_UINT32(data.MaxIDLength, m_Writer);
            }

            if (data.MaxSizeLength != null) 
            {
                Write_UINT32(data.MaxSizeLength, m_Writer);
            }

            if (data.DocType != null)
            {
                Write_String(data.DocType);
            }

            if(data.DocTypeVersion != null)
            {
                Write_UINT32(data.DocTypeVersion, m_Writer);
            }

            if (data.DocTypeReadVersion != null)
            {
                Write_UINT32(data.DocTypeReadVersion, m_Writer);
            }
        }

        /// <summary>
        /// The payload is the low data.Size bytes of the value in big-endian order, as produced by
        /// GetValue.
        /// </summary>
        void Write_UINT32(CQEbmlData_UINT32 data, BinaryWriter writer)
        {
            WriteEbmlData(data, writer);
            writer.Write(data.GetValue(data.Size));
        }

        /// <summary>
        /// Writes the whole UTF-8 text after the header, whose size comes from the byte count
        /// worked out when sizes were calculated.
        /// </summary>
        void Write_String(CQEbmlData_String data)
        {
            WriteEbmlData(data, this.m_Writer);
            this.m_Writer.Write(data.GetValue(data.Size));
        }

        /// <summary>
        /// A null Value writes the header alone.
        /// </summary>
        void Write_Binary(CQEbmlData_Binary data)
        {
            WriteEbmlData(data, this.m_Writer);
            if (data.Value != null)
            {
                this.m_Writer.Write(data.Value);
            }
        }

        /// <summary>
        /// The payload bytes come from the element's GetValue for its Size.
        /// </summary>
        void Write_Double(CQEbmlData_Double data)
        {
            WriteEbmlData(data, m_Writer);
            m_Writer.Write(data.GetValue(data.Size));
        }
    }
}
