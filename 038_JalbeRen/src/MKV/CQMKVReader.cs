/*
 * Indexes a Matroska (EBML) file once, then serves its audio and video frames by seeking back into
 * it. Open walks the whole file with one BinaryReader. ParseEbmlData hands each element's ID and
 * size to a recursive family of Parse methods that fill the m_Header and m_Segment trees. Open
 * then flattens every SimpleBlock into MediaIndexs, sorted by time and split into groups that
 * start at video key frames. GetNextSample, GetGOP and Seek all move one shared cursor,
 * MediaIndex, over that list and read frame bytes from the recorded file positions, so Open must
 * succeed before them; SetOretetion chooses the direction Seek and GetGOP follow.
 */
using JalbeRen.MKV.Define;
using JalbeRen.Spec;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;

namespace JalbeRen.MKV
{
    /// <summary>
    /// Holds the parsed element tree, the per-track and merged sample indexes and the playback
    /// cursor. Nothing resets the indexes, so a second Open on the same instance fails once
    /// m_Indexs.Add meets a track number that is already present.
    /// </summary>
    public class CQMKVReader : IJalbeRenReader
    {
        /// <summary>
        /// The one reader used both while parsing and later for frame reads. Open creates it over a
        /// read-only FileStream that still lets other handles read and write the file, and Close
        /// releases it.
        /// </summary>
        BinaryReader m_Reader = null;
        string m_FileName = null;

        public string FileName
        {
            get
            {
                return m_FileName;
            }
        }


        /// <summary>
        /// Describes one audio track, chosen among tracks whose CodecID contains "A_", in
        /// track-list order. An index at or past their count falls back to the first such track,
        /// while a negative index reaches ElementAt and throws. With no audio track an empty
        /// CQStreamData_Audio is returned. m_Segment must already have been filled by Open.
        /// </summary>
        public CQStreamData_Audio GetStreamAudio(int index=0)
        {
            CQStreamData_Audio data = new CQStreamData_Audio();
            var trackentrys =  m_Segment.Track.Datas.Where(x => x.CodecID.Value.Contains("A_"));
            if (trackentrys.Count() > 0)
            {
                var n = 0;
                if (index < trackentrys.Count())
                {
                    n = index;
                }
                if (trackentrys.ElementAt(n).DefaultDuration != null)
                {
                    // DefaultDuration is nanoseconds per frame, and dividing by 100 gives TimeSpan
                    // ticks of 100 ns; e.g. 23219955 ns becomes 232199 ticks, about 23.2 ms.
                    data.Duration = System.TimeSpan.FromTicks(trackentrys.ElementAt(n).DefaultDuration.Value / 100);
                }
                data.BitDepth = trackentrys.ElementAt(n).AudioSettings.BitDepth.Value;
                data.Channels = trackentrys.ElementAt(n).AudioSettings.Channels.Value;
                data.SamplingFrequency = trackentrys.ElementAt(n).AudioSettings.SamplingFrequency.Value;

                string codec = trackentrys.ElementAt(n).CodecID.Value;
                // Only this CodecID maps to a codec value; any other ID is logged and Codec keeps
                // its default.
                if (codec == "A_MS/ACM")
                {
                    data.Codec = AudioCodecs.ULAW;
                }
                else
                {
                    Trace.WriteLine(trackentrys.ElementAt(n).CodecID.Value);
                }
            }
            return data;
        }
        /// <summary>
        /// Same selection as GetStreamAudio, but over tracks whose CodecID contains "V_".
        /// DefaultDuration, VideoSettings and CodecPrivate are read without null checks, so the
        /// chosen track must carry all three or a NullReferenceException reaches the caller.
        /// </summary>
        public CQStreamData_Video GetStreamVideo(int index=0)
        {
            CQStreamData_Video data = new CQStreamData_Video();
            var trackentrys = m_Segment.Track.Datas.Where(x => x.CodecID.Value.Contains("V_"));
            if (trackentrys.Count() > 0)
            {
                var n = 0;
                if (index < trackentrys.Count())
                {
                    n = index;
                }
                data.Duration = System.TimeSpan.FromTicks(trackentrys.ElementAt(n).DefaultDuration.Value / 100);
                data.Width = trackentrys.ElementAt(n).VideoSettings.PixelWidth.Value;
                data.Height = trackentrys.ElementAt(n).VideoSettings.PixelHeight.Value;
                // CodecPrivate is copied into a new array, so changes to the returned data do not
                // touch the parsed track entry.
                data.PrivateCodec = new byte[trackentrys.ElementAt(n).CodecPrivate.Value.Length];
                Array.Copy(trackentrys.ElementAt(n).CodecPrivate.Value, data.PrivateCodec, data.PrivateCodec.Length);

                string codec = trackentrys.ElementAt(n).CodecID.Value;
                // Only this exact ID maps to H264 here, while Open labels every non-HEVC video
                // track as H264.
                if (codec == "V_MPEG4/ISO/AVC")
                {
                    data.Codec = VideoCodecs.H264;
                }
                else
                {
                    Trace.WriteLine(trackentrys.ElementAt(n).CodecID.Value);
                }
            }
            return data;
        }

        /// <summary>
        /// Creates the empty MediaIndexs list, so IsEnd and IsVideoEnd can be read before Open
        /// without meeting a null list.
        /// </summary>
        public CQMKVReader()
        {
            MediaIndexs = new List<CQMediaSampleIndex>();
        }
        /// <summary>
        /// All samples of every track after Open, sorted by Time. MediaIndex is the cursor into
        /// this list that GetNextSample, GetGOP and Seek move, and GetGOP sets it to -1 when it
        /// passes an end.
        /// </summary>
        public List<CQMediaSampleIndex> MediaIndexs { get; set; }
        public int MediaIndex { get; set; }
        /// <summary>
        /// Roots of the parsed element tree; each stays null until Open meets the matching
        /// top-level element.
        /// </summary>
        public Define.CQHeader m_Header = null;
        public Define.CQSegment m_Segment = null;

        /// <summary>
        /// Reads the segment's Duration element as milliseconds. Unlike the explicit
        /// IJalbeRenReader.Duration below, it throws when the segment, its Info or its Duration is
        /// missing.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return TimeSpan.FromMilliseconds(m_Segment.Info.Duration.Value);
            }
        }       

        /// <summary>
        /// True unless m_IsVideoEnd is false and the cursor points inside MediaIndexs; e.g. with 10
        /// samples, MediaIndex 9 gives false, while 10 or -1 gives true.
        /// </summary>
        public bool IsVideoEnd
        {
            get
            {
                bool result = true;
                if(m_IsVideoEnd == true)
                {
                    result = true;
                }
                else if(MediaIndex >= 0 && MediaIndex < MediaIndexs.Count)
                {
                    result = false;
                }
                return result;
            } 
        }
        bool m_IsVideoEnd = false;
        TimeSpan m_LastFrameTime = new TimeSpan(0);

        /// <summary>
        /// Per-track sample lists keyed by TrackNumber, filled in file order during Open and then
        /// merged into MediaIndexs. Each list keeps only its own track's samples, so durations can
        /// be taken between neighbours of the same track.
        /// </summary>
        public Dictionary<int, List<CQMediaSampleIndex>> m_Indexs = new Dictionary<int, List<CQMediaSampleIndex>>();

        /// <summary>
        /// Summaries of the first audio and first video track; each stays null when Open finds no
        /// such track.
        /// </summary>
        JalbeRen.Spec.CQWAVEFORMATEX m_AudioFormat = null;
        JalbeRen.Spec.CQBITMAPINFOHEADER m_VideoForamt = null;

        /// <summary>
        /// Parses the file and builds the sample index. Any exception escaping the parse or the
        /// index building is logged and makes Open return false, and the trees and lists may then
        /// be partly filled. The reader stays open after success and failure alike, so Close is
        /// still needed.
        /// </summary>
        public bool Open(string filename)
        {
            bool result = true;
            try
            {
                m_FileName = filename;
                m_Reader = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

                // Reads top-level elements until the end of the file. Each recognised one is
                // parsed in full, which leaves the stream at its end for the next pass of the
                // loop.
                while (true)
                {
                    if (m_Reader.BaseStream.Position >= m_Reader.BaseStream.Length)
                    {
                        break;
                    }
                 
                    CQEbmlData data;
                    ParseEbmlData(out data);

                    
                    switch (data.ID)
                    {
                        case "1A-45-DF-A3":
                            m_Header = new Define.CQHeader(data);
                            ParseHeader(m_Header);
                            break;
                        case "18-53-80-67":
                            m_Segment = new Define.CQSegment(data);
                            ParseSegment(m_Segment);
                            break;
                        default:
                            Trace.WriteLine(data.ID);
                            break;
                    }
                }
                 
                // Everything below needs the track list, so it runs only when a segment was found.
                // Without one MediaIndexs stays empty and the group pass further down does
                // nothing.
                if(m_Segment != null)
                {

                    var tracks = m_Segment.Track.Datas.Where(x => x.CodecID.Value.Contains("V_"));

                    if (tracks.Count() > 0)
                    {
                        m_VideoForamt = new CQBITMAPINFOHEADER();
                        // The first video track decides the compression label: a CodecID
                        // containing HEVC, in any letter case, gives H265, and every other video
                        // ID gives H264.
                        if (tracks.First().CodecID.Value.ToUpperInvariant().Contains("HEVC") == true)
                        {
                            m_VideoForamt.biCompression = "H265";
                        }
                        else
                        {
                            m_VideoForamt.biCompression = "H264";
                        }
                        m_VideoForamt.biWidth = tracks.First().VideoSettings.PixelWidth.Value;
                        m_VideoForamt.biHeight = tracks.First().VideoSettings.PixelHeight.Value;
                    }

                    tracks = m_Segment.Track.Datas.Where(x => x.CodecID.Value.Contains("A_"));

                    if (tracks.Count() > 0)
                    {
                        m_AudioFormat = new CQWAVEFORMATEX();

                        // The format tag is fixed at 7 whatever the CodecID. BitDepth is optional
                        // and leaves wBitsPerSample at its default when missing, while
                        // SamplingFrequency and Channels must be present.
                        m_AudioFormat.wFormatTag = 7;
                        if (tracks.First().AudioSettings.BitDepth != null)
                        {
                            m_AudioFormat.wBitsPerSample = (ushort)tracks.First().AudioSettings.BitDepth.Value;
                        }
                        m_AudioFormat.nSamplesPerSec = (uint)tracks.First().AudioSettings.SamplingFrequency.Value;
                        m_AudioFormat.nChannels = (ushort)tracks.First().AudioSettings.Channels.Value;
                    }

                    // One empty list per track number. A repeated track number makes
                    // Dictionary.Add throw, which ends Open with false.
                    for (int j = 0; j < m_Segment.Track.Datas.Count; j++)
                    {
                        m_Indexs.Add((int)m_Segment.Track.Datas[j].TrackNumber.Value, new List<CQMediaSampleIndex>());
                    }

                    // Each cluster is indexed inside its own try. An exception, for example from a
                    // cluster without a Timecode or a block whose track number has no list, drops
                    // only the rest of that cluster. Because indexing runs after the whole file is
                    // parsed, a cluster's Timecode may come before or after its blocks.
                    for (int j = 0; j < m_Segment.Clusters.Count; j++)
                    {
                        try
                        {
                            TimeSpan t = TimeSpan.FromMilliseconds(m_Segment.Clusters[j].Timecode.Value);
                            List<CQMediaSampleIndex> indexs = new List<CQMediaSampleIndex>();
                            for (int i = 0; i < m_Segment.Clusters[j].SimpleBlocks.Count; i++)
                            {
                                // A block's time is the cluster timecode plus its signed 16-bit
                                // offset, both taken as milliseconds; e.g. cluster 5000 and offset
                                // -20 give 4.98 s.
                                TimeSpan tO = TimeSpan.FromMilliseconds(m_Segment.Clusters[j].SimpleBlocks[i].Timecode);

                                CQMediaSampleIndex index = new CQMediaSampleIndex();
                                index.Time = t + tO;
                                index.Pos = m_Segment.Clusters[j].SimpleBlocks[i].FramePos;
                                index.Size = (int)m_Segment.Clusters[j].SimpleBlocks[i].FrameSize;
                                if (index.Pos == 1753834 && index.Size != 64)
                                {
                                    Trace.WriteLine("");
                                }
                                index.IsKeyFrame = m_Segment.Clusters[j].SimpleBlocks[i].IsKeyFrame;
                                index.StreamIndex = m_Segment.Clusters[j].SimpleBlocks[i].TrackNumber;

                               // The block's track entry sets its SampleType and, for video,
                               // whether the codec is HEVC or H264. A track whose CodecID has
                               // neither prefix leaves the default SampleType.
                               var tracks1 = m_Segment.Track.Datas.Where(x => x.TrackNumber.Value == index.StreamIndex);

                                if(tracks1.Count() > 0)
                                {
                                    if (tracks1.First().CodecID.Value.ToUpperInvariant().Contains("V_") == true)
                                    {
                                        index.SampleType = QSampleTypes.Video;
                                        index.VideoCodec = tracks1.First().CodecID.Value.ToUpperInvariant().Contains("HEVC") ? VideoCodecs.Hevc : VideoCodecs.H264;
                                    }
                                    else if (tracks1.First().CodecID.Value.ToUpperInvariant().Contains("A_") == true)
                                    {
                                        index.SampleType = QSampleTypes.Audio;
                                    }
                                    else
                                    {
                                        Trace.WriteLine("");
                                    }
                                }

                                // This only logs when track 1 goes back in time; the sample is
                                // still appended in file order.
                                if (m_Indexs[index.StreamIndex].Count > 1 && index.StreamIndex == 1 && index.Time < m_Indexs[index.StreamIndex].Last().Time)
                                {
                                    Trace.WriteLine("index:" + index);
                                    Trace.WriteLine("last:" + m_Indexs[index.StreamIndex].Last());
                                    Trace.WriteLine("");
                                }
                                m_Indexs[index.StreamIndex].Add(index);
                            }
                        } 
                        catch(Exception ex)
                        {
                            Trace.WriteLine(ex.Message);
                            Trace.WriteLine(ex.StackTrace);
                        }
                    }

                    // Durations are set per track: each sample lasts until the next sample of the
                    // same track, and the last one lasts until the segment Duration when that is
                    // known. E.g. times 0, 40 and 80 ms in a 100 ms file give 40, 40 and 20 ms.
                    // Without a segment Duration the last sample keeps the Duration it was created
                    // with.
                    for (int i = 0; i < m_Indexs.Count; i++)
                    {
                        var indexs = m_Indexs.ElementAt(i).Value;
                        if (indexs.Count > 0)
                        {  
                            for (int j = 0; j < indexs.Count; j++)
                            {                            
                                if (j != 0)
                                {
                                    indexs[j - 1].Duration = indexs[j].Time - indexs[j - 1].Time;
                                }
                            }
                            if (m_Segment.Info != null && m_Segment.Info.Duration != null)
                            {
                                indexs.Last().Duration = Duration - indexs.Last().Time;
                            }
                        }
                    } 

                    for (int i = 0; i < m_Indexs.Count; i++)
                    {
                        MediaIndexs.AddRange(m_Indexs.ElementAt(i).Value);
                    }

                    // OrderBy is stable, so samples with equal Time keep their merged order. The
                    // list is replaced by a new one rather than sorted in place.
                    MediaIndexs = MediaIndexs.OrderBy(x => x.Time).ToList();
                }

                

                // Splits the sorted list into groups, each starting at a video key frame. Every
                // member is stamped with the group's size, the list index of the group's first
                // entry (KeyIndex) and the summed Duration of its video samples. keyIndex starts
                // at 0, so samples before the first video key frame form their own group at index
                // 0, and audio samples join whichever group they fall into by time. E.g. video
                // key, audio, video, audio, video key, audio gives a group of 4 with KeyIndex 0
                // and a group of 2 with KeyIndex 4.
                int keyIndex = 0;
                List<CQMediaSampleIndex> gops = new List<CQMediaSampleIndex>();
                for (int i = 0; i < MediaIndexs.Count; i++)
                {
                    if (MediaIndexs[i].IsKeyFrame && MediaIndexs[i].SampleType == QSampleTypes.Video && gops.Count  > 0)
                    {
                        TimeSpan gopDuration = TimeSpan.FromTicks(gops.Where(x=>x.SampleType==QSampleTypes.Video).Sum(x => x.Duration.Ticks));
                        for (int j = 0; j < gops.Count; j++)
                        {
                            gops[j].GOP_Count = gops.Count;
                            gops[j].KeyIndex = keyIndex;
                            gops[j].GOP_Duration = gopDuration;
                        }
                        gops.Clear();
                        keyIndex = i;
                    }
                    gops.Add(MediaIndexs[i]);
                }

                // The loop closes a group only when the next key frame arrives, so the final group
                // is stamped here.
                if(gops.Count > 0)
                {
                    TimeSpan gopDuration = TimeSpan.FromTicks(gops.Where(x => x.SampleType == QSampleTypes.Video).Sum(x => x.Duration.Ticks));
                    for (int j = 0; j < gops.Count; j++)
                    {
                        gops[j].GOP_Count = gops.Count;
                        gops[j].KeyIndex = keyIndex;
                        gops[j].GOP_Duration = gopDuration;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                result = false;
            }
            return result;
        }


        /// <summary>
        /// Parses the Segment's children up to its stored Size. Clusters accumulate in Clusters in
        /// file order, while other children replace any earlier element of the same kind.
        /// Unrecognised children have their payload skipped.
        /// </summary>
        private void ParseSegment(CQSegment data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                string id = subData.ID;
                switch (id)
                {
                    case "11-4D-9B-74":
                        data.MetaSeekInfo = new Define.CQMetaSeekInfo(subData);
                        ParseMetaSeekInfo(data.MetaSeekInfo);
                        break;
                    // This child's payload is kept as raw bytes rather than parsed.
                    case "EC":
                        data.GlobalElements = new Define.CQGlobalElements(subData);
                        data.GlobalElements.Value = m_Reader.ReadBytes((int)data.GlobalElements.Size);
                        break;
                    case"15-49-A9-66":
                        data.Info = new Define.CQSegmentInfo(subData);
                        ParseSegmentInfo(data.Info);
                        break;
                    case "16-54-AE-6B":
                        data.Track = new Define.CQTrack(subData);
                        ParseTrak(data.Track);
                        break;
                    case "12-54-C3-67":
                        data.Tagging = new Define.CQTagging(subData);
                        ParseTagging(data.Tagging);
                        break;
                    case "1F-43-B6-75":
                        Define.CQCluster cluster = new Define.CQCluster(subData);
                        ParseClusters(cluster);
                        data.Clusters.Add(cluster);
                        break;
                    case "1C-53-BB-6B":
                        data.Cues = new Define.CQCues(subData);
                        ParseCues(data.Cues);
                        break;
                    default:
                        Trace.WriteLine("");
                        Parse_Global(subData);
                        break;
                }
            }
        }

        /// <summary>
        /// Collects cue points and a ChapterTimeStart value; ID BF is skipped by its payload size,
        /// and other IDs are only logged.
        /// </summary>
        private void ParseCues(Define.CQCues data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                string id = subData.ID;
                switch (id)
                {
                    case "BB":
                        Define.CQCuePoint cuepoint = new Define.CQCuePoint(subData);
                        ParseCuePoint(cuepoint);
                        data.CuePoints.Add(cuepoint);
                        break;
                    case "BF":
                        Parse_Global(subData);
                        break;
                    case "91":
                        data.ChapterTimeStart = new Define.CQEbmlData_UINT32(subData);
                        data.ChapterTimeStart.SetValue(m_Reader.ReadBytes((int)data.ChapterTimeStart.Size));
                        break;
                    default:
                        Trace.WriteLine("");
                        break;

                }
            }
        }

        /// <summary>
        /// Fills one cue point's Time and its track position. Like every container parser here, it
        /// stops when the stream reaches the end computed from the Size that ParseEbmlData clamped.
        /// </summary>
        private void ParseCuePoint(Define.CQCuePoint data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                switch (subData.ID)
                {
                    case "B3":
                        data.Time = new Define.CQEbmlData_UINT32(subData);
                        data.Time.SetValue(m_Reader.ReadBytes((int)data.Time.Size));
                        break;
                    case "B7":
                        data.TrackPosition = new Define.CQCueTrackPosition(subData);
                        ParseCueTrackPosition(data.TrackPosition);
                        break;
                    default:
                        Trace.WriteLine("");
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the three unsigned fields of a cue track position, each from exactly its Size
        /// bytes.
        /// </summary>
        private void ParseCueTrackPosition(Define.CQCueTrackPosition data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                switch (subData.ID)
                {
                    case "F7":
                        data.CueTrack = new Define.CQEbmlData_UINT32(subData);
                        data.CueTrack.SetValue(m_Reader.ReadBytes((int)data.CueTrack.Size));
                        break;
                    case "F1":
                        data.CueClusterPosition = new Define.CQEbmlData_UINT32(subData);
                        data.CueClusterPosition.SetValue(m_Reader.ReadBytes((int)data.CueClusterPosition.Size));
                        break;
                    case "F0":
                        data.CueRelativePosition = new Define.CQEbmlData_UINT32(subData);
                        data.CueRelativePosition.SetValue(m_Reader.ReadBytes((int)data.CueRelativePosition.Size));
                        break;
                    default:
                        Trace.WriteLine("");
                        break;
                }
            }
        }

        /// <summary>
        /// Fills one cluster's Timecode and SimpleBlocks. Block payloads are not read here, only
        /// located, so frame bytes are read later one sample at a time. Children other than the
        /// recognised ones are skipped by their payload size.
        /// </summary>
        private void ParseClusters(Define.CQCluster data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                string id = subData.ID;
                switch (id)
                {
                    case "E7":
                        data.Timecode = new Define.CQEbmlData_UINT32(subData);
                        data.Timecode.SetValue(m_Reader.ReadBytes((int)data.Timecode.Size));
                        break;
                    case "A3":
                        Define.CQSimpleBlock simpleBlock = new Define.CQSimpleBlock(subData);
                        ParseSimpleBlock(simpleBlock);
                        data.SimpleBlocks.Add(simpleBlock);
                        break;
                    case "BF":
                        Parse_Global(subData);
                        break;
                    default:
                        Trace.WriteLine(subData.ID);
                        Parse_Global(subData);
                        break;
                }
            }
        }

        /// <summary>
        /// Decodes a 4-byte SimpleBlock header, records where the frame bytes start and how many
        /// there are, then moves the stream past them. The layout read is one track byte whose low
        /// four bits become TrackNumber (0x81 gives 1), two big-endian bytes for the signed
        /// Timecode, and one flags byte. Exceptions are logged and swallowed, leaving the block
        /// partly filled.
        /// </summary>
        private void ParseSimpleBlock(Define.CQSimpleBlock data)
        {
            try
            {
                byte value = 0;
                value = m_Reader.ReadByte();

                data.TrackNumber = (byte)(value & 0xf);

                byte[] time = m_Reader.ReadBytes(2);
                // The timecode is big-endian in the file; reversing lets BitConverter read it on a
                // little-endian machine, e.g. 0xFF 0xEC becomes -20.
                Array.Reverse(time);
                data.Timecode = BitConverter.ToInt16(time, 0);

                value = m_Reader.ReadByte();
                // Flag byte bits: 0x80 marks a key frame, 0x08 invisible, 0x06 the lacing mode
                // from 0 to 3, and 0x01 discardable.
                data.IsKeyFrame = ((value & 0x80) >> 7) == 1;
                data.Invisible = ((value & 0x08) >> 3) == 1;
                data.Lacing = ((value & 0x06) >> 1);
                data.Discardable = (value & 0x01) == 1;

                // FrameSize is the block Size minus the 4 header bytes, or 0 for a block of 4
                // bytes or fewer; e.g. Size 1000 gives 996 frame bytes starting right after the
                // header.
                data.FrameSize = data.Size > (2 + 1 + 1) ? data.Size - (2 + 1 + 1) : 0;
                data.FramePos = m_Reader.BaseStream.Position;
                m_Reader.BaseStream.Position = m_Reader.BaseStream.Position + (long)data.FrameSize;
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Collects Tags children (ID 73-73); no other child ID has a case here.
        /// </summary>
        private void ParseTagging(Define.CQTagging data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                string id = subData.ID;
                switch (id)
                {
                    case "73-73":
                        Define.CQTags tags = new Define.CQTags(subData);
                        ParseTag(tags);
                        data.Tags.Add(tags);
                        break;
                }
            }
        }

        /// <summary>
        /// Fills one Tags element with its Targets and its list of SimpleTags; other IDs are only
        /// logged.
        /// </summary>
        private void ParseTag(Define.CQTags data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                string id = subData.ID;
                switch (id)
                {
                    case "63-C0":
                        data.Targets = new Define.CQTargets(subData);
                        ParseTargets(data.Targets);
                        break;
                    case "67-C8":
                        Define.CQSimpleTag simpleTag = new Define.CQSimpleTag(subData);
                        ParseSimpleTag(simpleTag);
                        data.SimpleTags.Add(simpleTag);
                        break;
                    default:
                        Trace.WriteLine("");
                        break;
                }
            }
        }

        /// <summary>
        /// Reads a simple tag's name and value, both as string elements of their stated Size.
        /// </summary>
        private void ParseSimpleTag(Define.CQSimpleTag data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                switch (subData.ID)
                {
                    case "45-A3":
                        data.TagName = new Define.CQEbmlData_String(subData);
                        data.TagName.SetValue(m_Reader.ReadBytes((int)data.TagName.Size));
                        break;
                    case "44-87":
                        data.TagString = new Define.CQEbmlData_String(subData);
                        data.TagString.SetValue(m_Reader.ReadBytes((int)data.TagString.Size));
                        break;
                    default:
                        Trace.WriteLine(subData.ID);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads only TagTrackUID from a Targets element.
        /// </summary>
        private void ParseTargets(Define.CQTargets data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                string id = subData.ID;
                switch (id)
                {
                    case "63-C5":
                        data.TagTrackUID = new Define.CQEbmlData_UINT32(subData);
                        data.TagTrackUID.SetValue(m_Reader.ReadBytes((int)data.TagTrackUID.Size));
                        break;
                    default:
                        Trace.WriteLine(subData.ID);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the track list in file order. GetStreamAudio and GetStreamVideo index into this
        /// order, and it decides which is the "first" video or audio track in Open. ID BF is
        /// skipped.
        /// </summary>
        private void ParseTrak(Define.CQTrack data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                string id = subData.ID;
                switch (id)
                {
                    case "AE":
                        Define.CQTrackEntry trackEntry = new Define.CQTrackEntry(subData);
                        ParseTrackEntry(trackEntry);
                        data.Datas.Add(trackEntry);
                        break;
                    case "BF":
                        Parse_Global(subData);
                        break;
                    default:
                        Trace.WriteLine(subData.ID);
                        break;
                }
            }
        }

        /// <summary>
        /// Fills one track entry's scalar fields and its video or audio settings, and skips the
        /// payload of any other child. Open reads CodecID and TrackNumber from every entry, so an
        /// entry lacking either makes Open's filters throw and Open return false.
        /// </summary>
        private void ParseTrackEntry(Define.CQTrackEntry data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                switch (subData.ID)
                {
                    case "D7":
                        data.TrackNumber = new Define.CQEbmlData_UINT32(subData);
                        data.TrackNumber.SetValue(m_Reader.ReadBytes((int)data.TrackNumber.Size));
                        break;
                    case "73-C5":
                        data.TrackUID = new Define.CQEbmlData_UINT32(subData);
                        data.TrackUID.SetValue(m_Reader.ReadBytes((int)data.TrackUID.Size));
                        break;
                    case "9C":
                        data.FlagLacing = new Define.CQEbmlData_UINT32(subData);
                        data.FlagLacing.SetValue(m_Reader.ReadBytes((int)data.FlagLacing.Size));
                        break;
                    case "22-B5-9C":
                        data.Language = new Define.CQEbmlData_String(subData);
                        data.Language.SetValue(m_Reader.ReadBytes((int)data.Language.Size));
                        break;
                    case "83":
                        data.TrackType = new Define.CQEbmlData_UINT32(subData);
                        data.TrackType.SetValue(m_Reader.ReadBytes((int)data.TrackType.Size));
                        break;
                    case "23-E3-83":
                        data.DefaultDuration = new Define.CQEbmlData_UINT32(subData);
                        data.DefaultDuration.SetValue(m_Reader.ReadBytes((int)data.DefaultDuration.Size));
                        break;
                    case "86":
                        data.CodecID = new Define.CQEbmlData_String(subData);
                        data.CodecID.SetValue(m_Reader.ReadBytes((int)data.CodecID.Size));
                        break;
                    case "E0":
                        data.VideoSettings = new Define.CQVideoSettings(subData);
                        ParseVideoSetting(data.VideoSettings);
                        break;
                    case "E1":
                        data.AudioSettings = new Define.CQAudioSettings(subData);
                        ParseAudioSettings(data.AudioSettings);
                        break;
                    case "63-A2":
                        data.CodecPrivate = new Define.CQEbmlData_Binary(subData);
                        data.CodecPrivate.SetValue(m_Reader.ReadBytes((int)data.CodecPrivate.Size)); 
                        break;
                    case "88":
                        data.FlagDefault = new Define.CQEbmlData_UINT32(subData);
                        data.FlagDefault.SetValue(m_Reader.ReadBytes((int)data.FlagDefault.Size));
                        break;
                    case "53-6E":
                        data.Name = new Define.CQEbmlData_String(subData);
                        data.Name.SetValue(m_Reader.ReadBytes((int)data.Name.Size));
                        break;
                    default:
                        Trace.WriteLine(subData.ID);
                        Parse_Global(subData);
                        break;
                }
            }
        }

        /// <summary>
        /// Channels and BitDepth are read as unsigned values, and SamplingFrequency goes through
        /// CQEbmlData_Double.
        /// </summary>
        private void ParseAudioSettings(Define.CQAudioSettings data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                switch (subData.ID)
                {
                    case "9F":
                        data.Channels = new Define.CQEbmlData_UINT32(subData);
                        data.Channels.SetValue(m_Reader.ReadBytes((int)data.Channels.Size));
                        break;
                    case "B5":
                        data.SamplingFrequency = new Define.CQEbmlData_Double(subData);
                        data.SamplingFrequency.SetValue(m_Reader.ReadBytes((int)data.SamplingFrequency.Size));
                        break;
                    case "62-64":
                        data.BitDepth = new Define.CQEbmlData_UINT32(subData);
                        data.BitDepth.SetValue(m_Reader.ReadBytes((int)data.BitDepth.Size));
                        break;
                    default:
                        Trace.WriteLine(subData.ID);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads pixel and display sizes, the display unit and the interlace flag, each from its
        /// stated Size.
        /// </summary>
        private void ParseVideoSetting(Define.CQVideoSettings data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                switch (subData.ID)
                {
                    case "B0":
                        data.PixelWidth = new Define.CQEbmlData_UINT32(subData);
                        data.PixelWidth.SetValue(m_Reader.ReadBytes((int)data.PixelWidth.Size));
                        break;
                    case "BA":
                        data.PixelHeight = new Define.CQEbmlData_UINT32(subData);
                        data.PixelHeight.SetValue(m_Reader.ReadBytes((int)data.PixelHeight.Size));
                        break;
                    case "54-B0":
                        data.DisplayWidth = new Define.CQEbmlData_UINT32(subData);
                        data.DisplayWidth.SetValue(m_Reader.ReadBytes((int)data.DisplayWidth.Size));
                        break;
                    case "54-BA":
                        data.DisplayHeight = new Define.CQEbmlData_UINT32(subData);
                        data.DisplayHeight.SetValue(m_Reader.ReadBytes((int)data.DisplayHeight.Size));
                        break;
                    case "54-B2":
                        data.DisplayUnit = new Define.CQEbmlData_UINT32(subData);
                        data.DisplayUnit.SetValue(m_Reader.ReadBytes((int)data.DisplayUnit.Size));
                        break;
                    case "9A":
                        data.FlagInterlaced = new Define.CQEbmlData_UINT32(subData);
                        data.FlagInterlaced.SetValue(m_Reader.ReadBytes((int)data.FlagInterlaced.Size));
                        break;
                    default:
                        Trace.WriteLine(subData.ID);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads TimecodeScale, title, app names, segment UID and Duration. Of these, only Duration
        /// is used elsewhere in this class, as milliseconds.
        /// </summary>
        private void ParseSegmentInfo(Define.CQSegmentInfo data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                string id = subData.ID;
                switch (id)
                {
                    case "2A-D7-B1":
                        data.TimecodeScale = new Define.CQEbmlData_UINT32(subData);
                        data.TimecodeScale.SetValue(m_Reader.ReadBytes((int)data.TimecodeScale.Size)); 
                        break;
                    case "7B-A9":
                        data.Title = new Define.CQEbmlData_String(subData);
                        data.Title.SetValue(m_Reader.ReadBytes((int)data.Title.Size));
                        break;
                    case "4D-80":
                        data.MuxingApp = new Define.CQEbmlData_String(subData);
                        data.MuxingApp.SetValue(m_Reader.ReadBytes((int)data.MuxingApp.Size));
                        break;
                    case "57-41":
                        data.WritingApp = new Define.CQEbmlData_String(subData);
                        data.WritingApp.SetValue(m_Reader.ReadBytes((int)data.WritingApp.Size));
                        break;
                    case "73-A4":
                        data.SegmentUID = new Define.CQEbmlData_Binary(subData);
                        data.SegmentUID.SetValue(m_Reader.ReadBytes((int)data.SegmentUID.Size));
                        break;
                    case "44-89":
                        data.Duration = new Define.CQEbmlData_Double(subData);
                        data.Duration.SetValue(m_Reader.ReadBytes((int)data.Duration.Size));                      
                        break;
                    case "BF":
                        Parse_Global(subData);
                        break;
                    default:
                        Trace.WriteLine("");
                        break;
                }
            }
        }

        /// <summary>
        /// Collects seek entries in file order; ID BF is skipped by its payload size.
        /// </summary>
        private void ParseMetaSeekInfo(Define.CQMetaSeekInfo data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                string id = subData.ID;
                switch (id)
                {
                    case "4D-BB":
                        Define.CQSeekData seekHead = new Define.CQSeekData(subData);
                        ParseSeekHead(seekHead);
                        data.Datas.Add(seekHead);
                        break;
                    case "BF":
                        Parse_Global(subData);
                        break;
                    default:
                        Trace.WriteLine("");
                        break;
                }
            }
        }

        /// <summary>
        /// Skips an element's payload by reading and discarding Size bytes, leaving the stream at
        /// the next sibling.
        /// </summary>
        private void Parse_Global(CQEbmlData data)
        {
            m_Reader.ReadBytes((int)data.Size);
        }

        /// <summary>
        /// Reads a seek entry's target ID and position as unsigned values.
        /// </summary>
        private void ParseSeekHead(Define.CQSeekData data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                switch (subData.ID)
                {
                    case "53-AB":
                        data.ID = new Define.CQEbmlData_UINT32(subData);
                        data.ID.SetValue(m_Reader.ReadBytes((int)data.ID.Size));
                        break;
                    case "53-AC":
                        data.Pos = new Define.CQEbmlData_UINT32(subData);
                        data.Pos.SetValue(m_Reader.ReadBytes((int)data.Pos.Size));
                        break;
                    default:
                        Trace.WriteLine(subData.ID);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the EBML header fields: versions, ID and size limits, and the document type with
        /// its versions.
        /// </summary>
        private void ParseHeader(Define.CQHeader data)
        {
            long end = m_Reader.BaseStream.Position + (long)data.Size;
            while (true)
            {
                if (m_Reader.BaseStream.Position >= end)
                {
                    break;
                }

                CQEbmlData subData;
                ParseEbmlData(out subData);
                switch (subData.ID)
                {
                    case "42-86":
                        data.Version = new Define.CQEbmlData_UINT32(subData);
                        data.Version.SetValue(m_Reader.ReadBytes((int)data.Version.Size));
                        break;
                    case "42-F7":
                        data.ReadVersion = new Define.CQEbmlData_UINT32(subData);
                        data.ReadVersion.SetValue(m_Reader.ReadBytes((int)data.ReadVersion.Size));
                        break;
                    case "42-F2":
                        data.MaxIDLength = new Define.CQEbmlData_UINT32(subData);
                        data.MaxIDLength.SetValue(m_Reader.ReadBytes((int)data.MaxIDLength.Size));
                        break;
                    case "42-F3":
                        data.MaxSizeLength = new Define.CQEbmlData_UINT32(subData);
                        data.MaxSizeLength.SetValue(m_Reader.ReadBytes((int)data.MaxSizeLength.Size));
                        break;
                    case "42-82":
                        data.DocType = new Define.CQEbmlData_String(subData);
                        data.DocType.SetValue(m_Reader.ReadBytes((int)data.DocType.Size));
                        break;
                    case "42-87":
                        data.DocTypeVersion = new Define.CQEbmlData_UINT32(subData);
                        data.DocTypeVersion.SetValue(m_Reader.ReadBytes((int)data.DocTypeVersion.Size));
                        break;
                    case "42-85":
                        data.DocTypeReadVersion = new Define.CQEbmlData_UINT32(subData);
                        data.DocTypeReadVersion.SetValue(m_Reader.ReadBytes((int)data.DocTypeReadVersion.Size));
                        break;
                    default:
                        Trace.WriteLine("");
                        break;
                }
            }
        }


        /// <summary>
        /// Reads one element header, its ID followed by its variable-length size, and leaves the
        /// stream at the first payload byte. Offset records where the header started and Offset1
        /// where the payload starts. Container parsers use Size to find their end, so Size is
        /// clamped to the bytes left in the file, and an oversized value, such as all value bits
        /// set, spans the rest of the file.
        /// </summary>
        private void ParseEbmlData(out CQEbmlData data)
        {
            data = new CQEbmlData();
            data.Offset = m_Reader.BaseStream.Position;

            ParseID(data);

            // The leading zeros of the first size byte give the width of the size field, one more
            // than their count; e.g. 0x82 (10000010) gives width 1 and 0x40 (01000000) gives width
            // 2.
            byte bValue = m_Reader.ReadByte();
            string value = Byte2String(bValue);
            int size = String2Size(value);

            int dataSize = size;
            bool isSeek = false;
            // For widths 1 to 7 the stream steps back, so the marker byte is read as part of the
            // field and its marker bit is masked off below. For width 8 or more the first byte is
            // left out, and only the following width-1 bytes are read as the value.
            if (size < 8)
            {
                isSeek = true;
                m_Reader.BaseStream.Seek(-1, System.IO.SeekOrigin.Current);
            }
            else
            {
                dataSize = dataSize - 1;
            }

            byte[] dataSizes = m_Reader.ReadBytes(dataSize);

            if (isSeek)
            {
                byte UID = dataSizes.First();
                // Each mask keeps the bits after the marker; e.g. 0x82 masked with 0x7F gives 2,
                // and 0x40 0x10 masked with 0x3F gives 0x00 0x10.
                switch (size)
                {
                    case 1:
                        UID = (byte)(UID & 0x7F);
                        break;
                    case 2:
                        UID = (byte)(UID & 0x3F);
                        break;
                    case 3:
                        UID = (byte)(UID & 0x1F);
                        break;
                    case 4:
                        UID = (byte)(UID & 0x0F);
                        break;
                    case 5:
                        UID = (byte)(UID & 0x07);
                        break;
                    case 6:
                        UID = (byte)(UID & 0x03);
                        break;
                    case 7:
                        UID = (byte)(UID & 0x01);
                        break;
                }
                dataSizes[0] = UID;
            }

            if(dataSizes.Length > 0)
            {
                // The value is big-endian, so it is right-aligned in 8 bytes and reversed for
                // BitConverter; 0x00 0x10 becomes 16.
                if(dataSizes.Length < 8)
                {
                    byte[] src = new byte[8];
                    dataSizes.CopyTo(src, src.Length - dataSizes.Length);
                    Array.Reverse(src);
                    data.Size = BitConverter.ToUInt64(src, 0);
                }
                else
                {
                    data.Size = BitConverter.ToUInt64(dataSizes, 0);
                }
                
            }

            long remaining = m_Reader.BaseStream.Length - m_Reader.BaseStream.Position;
            if (remaining < 0)
            {
                remaining = 0;
            }
            // E.g. a declared size of 5000 with 1200 bytes left in the file becomes 1200.
            if (data.Size > (ulong)remaining)
            {
                data.Size = (ulong)remaining;
            }

            data.Offset1 = m_Reader.BaseStream.Position;
        }

        /// <summary>
        /// Reads an element ID with its marker bits kept and stores it as dash-separated hex, the
        /// form the switch cases compare against. A first byte of 0x1A (00011010) has three leading
        /// zeros, so 4 bytes are read, giving "1A-45-DF-A3". A failure is logged and ID is not
        /// assigned.
        /// </summary>
        private void ParseID(CQEbmlData data)
        {
            try
            {

                byte id = m_Reader.ReadByte();
                string value = Byte2String(id);

                int size = String2Size(value);
               
                // Stepping back makes the first byte part of the ID, whereas the size field may
                // drop it.
                m_Reader.BaseStream.Seek(-1, System.IO.SeekOrigin.Current);
                byte[] t = m_Reader.ReadBytes(size);
                data.ID = BitConverter.ToString(t);
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }

        }

        /// <summary>
        /// Formats a byte as 8 binary digits, left-padded with zeros; e.g. 0x1A gives "00011010".
        /// </summary>
        public string Byte2String(byte src)
        {
            string vale = Convert.ToString(src, 2);
            int size = 8 - vale.Length;
            for (int i = 0; i < size; i++)
            {
                vale = "0" + vale;
            }
            return vale;
        }

        /// <summary>
        /// Returns one plus the number of leading '0' characters, which is the field width used for
        /// both IDs and sizes; "00011010" gives 4, "10000000" gives 1 and "00000000" gives 9.
        /// </summary>
        private int String2Size(string src)
        {
            int size = 1;
            for (int i = 0; i < src.Length; i++)
            {
                if (src[i] != '0')
                {
                    break;
                }
                size++;
            }
            return size;
        }

        /// <summary>
        /// Closes the reader together with its FileStream and clears the field, so a second call
        /// does nothing; it always returns true. GetNextSample and GetGOP need the reader and must
        /// not be called after Close.
        /// </summary>
        public bool Close()
        {
            if (m_Reader != null)
            {
                m_Reader.Close();
                m_Reader = null;
            }
            return true;
        }



        /// <summary>
        /// Loads the sample under the cursor into data and advances the cursor by one, in time
        /// order across all tracks. data is reset first, so when the cursor is past the end it
        /// comes back with an empty Frame and a zero-time Index. The return value is 0 in both
        /// cases, so callers use IsEnd to stop. Only the upper bound is checked, so MediaIndex must
        /// not be -1 here.
        /// </summary>
        public int GetNextSample(CQMediaSample data)
        {
            data.Index = new CQMediaSampleIndex();
            data.Index.Time = data.Index.Duration = TimeSpan.FromTicks(0);
            data.Index.IsKeyFrame = false;
            data.Index.StreamIndex = 0;
            data.Frame.SetLength(0);
            int result = 0;
            if (MediaIndex < MediaIndexs.Count)
            {
                data.Index.StreamIndex = MediaIndexs[MediaIndex].StreamIndex;
                m_Reader.BaseStream.Position = MediaIndexs[MediaIndex].Pos;

                byte[] vs = m_Reader.ReadBytes(MediaIndexs[MediaIndex].Size);
                data.Frame.Write(vs, 0, vs.Length);
                data.Frame.Position = 0;

                // Index then takes the list entry's values, including SampleType, Pos, Size and
                // the group fields set by Open.
                data.Index = MediaIndexs[MediaIndex];


                QSampleTypes type = data.Index.SampleType;
                if (type == QSampleTypes.Video)
                {
                    // Video frames get a start code only when the sample asks for one through
                    // IsAddStartCode; audio frames are returned as stored.
                    if (data.IsAddStartCode == true)
                    {
                        data.AddStartCode(data.Frame);
                    }
                }
                
                MediaIndex++;
            }


            return result;
        }

  
        /// <summary>
        /// True when the cursor is outside MediaIndexs, including the -1 that GetGOP sets. The
        /// bitwise | evaluates both comparisons, which gives the same result here as ||.
        /// </summary>
        public bool IsEnd()
        {
            return MediaIndex >= MediaIndexs.Count | MediaIndex < 0;
        }



        #region IJalbeRenReader implementation


        /// <summary>
        /// Explicit interface form of Duration: it returns zero when the segment, its Info or its
        /// Duration is missing, instead of throwing.
        /// </summary>
        TimeSpan IJalbeRenReader.Duration
        {
            get
            {
                TimeSpan result;
                if (m_Segment != null && m_Segment.Info != null && m_Segment.Info.Duration != null)
                {
                    result = TimeSpan.FromMilliseconds(m_Segment.Info.Duration.Value);
                }
                else
                {
                    result = TimeSpan.FromSeconds(0);
                }
                return result;
            }
        }

        /// <summary>
        /// Moves the cursor to the start of the group that holds the sample found for the target
        /// time, so reading resumes at the group's first entry, at or before that sample. Forward
        /// picks the first sample at or after the target, Rewind the first one strictly after it,
        /// and both use the last sample when none qualifies. E.g. samples at 0, 40 and 80 ms in one
        /// group starting at 0: Seek(50 ms) finds index 2 and sets MediaIndex to 0. Errors such as
        /// an empty list are logged and Seek still returns true.
        /// </summary>
        public bool Seek(TimeSpan data)
        {
            bool result = true;
            int findIndex = 0;
            try
            {
                // A direction that is neither Forward nor Rewind leaves the cursor where it was.
                switch (m_Oretetion)
                {
                    case Oretetions.Forward:
                        findIndex = MediaIndexs.FindIndex(x => x.Time >= data);
                        if(findIndex < 0)
                        {
                            MediaIndex = MediaIndexs.Last().KeyIndex;
                        }
                        else
                        {
                            MediaIndex = MediaIndexs[findIndex].KeyIndex;
                        }
                        break;
                    case Oretetions.Rewind:
                        findIndex = MediaIndexs.FindIndex(x => x.Time > data);
                        if (findIndex == -1)
                        {
                            findIndex = MediaIndexs.Count - 1;
                        }
                        MediaIndex = MediaIndexs[findIndex].KeyIndex;
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            return result;
        }

        public CQWAVEFORMATEX AudioFormat
        {
            get
            {
                return m_AudioFormat;
            }
        }

        public CQBITMAPINFOHEADER VideoForamt
        {
            get
            {
                return m_VideoForamt;
            }
        }


        /// <summary>
        /// Direction for Seek and GetGOP; it holds the type's default value until SetOretetion is
        /// called. GetGOP treats any value other than Forward as rewinding.
        /// </summary>
        public Oretetions m_Oretetion = new Oretetions();
        public void SetOretetion(Oretetions oretetion)
        {
            m_Oretetion = oretetion;
        }

        /// <summary>
        /// When set, GetGOP returns one key frame per call instead of a whole group.
        /// </summary>
        public bool IsOnlyKey { get; set; }

        /// <summary>
        /// When set, GetGOP leaves every non-video sample out of the group it returns.
        /// </summary>
        public bool NoAudio { get; set; }
        /// <summary>
        /// Fills datas from the cursor in one of two modes and moves the cursor for the next call.
        /// datas grows to fit but never shrinks, and count tells how many leading entries hold this
        /// call's samples. Neither branch checks the cursor on entry, so it must point inside
        /// MediaIndexs and callers check IsEnd between calls. It always returns true.
        /// </summary>
        public bool GetGOP(ref List<CQMediaSample> datas, out int count)
        {
            bool result = true;
            count = 0;
            bool isStart = false;
            if (IsOnlyKey == true)
            {
                count = 1;
                for (int i = datas.Count; i < count; i++)
                {
                    datas.Add(new CQMediaSample());
                }

                // Forward: after reading the current sample, the cursor moves to the first video
                // key frame with a larger list index. A video key frame's KeyIndex is its own
                // index, because Open starts a group at each one; -1 means no later key frame
                // exists.
                if (m_Oretetion == Oretetions.Forward)
                {
                    datas.ElementAt(0).Frame.SetLength(0);
                    m_Reader.BaseStream.Position = MediaIndexs[MediaIndex].Pos;
                    byte[] vs = m_Reader.ReadBytes(MediaIndexs[MediaIndex].Size);
                    datas.ElementAt(0).Frame.Write(vs, 0, MediaIndexs[MediaIndex].Size);
                    datas.ElementAt(0).Frame.Position = 0;
                    datas.ElementAt(0).Index = MediaIndexs[MediaIndex];

                    var ms = MediaIndexs.Where(x => x.IsKeyFrame == true && x.KeyIndex > MediaIndex && x.SampleType == QSampleTypes.Video);
                    if (ms.Count() > 0)
                    {
                        MediaIndex = ms.First().KeyIndex;
                    }
                    else
                    {
                        MediaIndex = -1;
                    }
                }
                else
                {

                    datas.ElementAt(0).Frame.SetLength(0);
                    m_Reader.BaseStream.Position = MediaIndexs[MediaIndex].Pos;
                    byte[] vs = m_Reader.ReadBytes(MediaIndexs[MediaIndex].Size);
                    datas.ElementAt(0).Frame.Write(vs, 0, MediaIndexs[MediaIndex].Size);
                    datas.ElementAt(0).Frame.Position = 0;
                    datas.ElementAt(0).Index = MediaIndexs[MediaIndex];

                    // Rewinding moves the cursor to the last video key frame with a smaller index;
                    // e.g. key frames at 0, 30 and 60 with the cursor at 60 go to 30, then 0, then
                    // -1.
                    var ms = MediaIndexs.Where(x => x.IsKeyFrame == true && x.KeyIndex < MediaIndex && x.SampleType == QSampleTypes.Video);
                    if (ms.Count() > 0)
                    {
                        MediaIndex = ms.Last().KeyIndex;
                    }
                    else
                    {
                        MediaIndex = -1;
                    }
                }


                // Applies the start code to the single sample when it is video and the sample asks
                // for it.
                for (int i = 0; i < count; i++)
                {
                    if (datas[i].Index.SampleType == QSampleTypes.Video)
                    {
                        if (datas.ElementAt(i).IsAddStartCode == true)
                        {
                            datas.ElementAt(i).AddStartCode(datas.ElementAt(i).Frame);
                        }
                    }
                }
            }
            else
            {
                // The cursor first moves back to its group's start, so a cursor left mid-group by
                // Seek or GetNextSample still returns the whole group, and count is that group's
                // size.
                if (m_Oretetion == Oretetions.Forward)
                {
                    int index = MediaIndex;
                    index = MediaIndexs[index].KeyIndex;
                    count = MediaIndexs[index].GOP_Count;
                    MediaIndex = index;
                }
                else
                {
                    int index = MediaIndexs[MediaIndex].KeyIndex;
                    count = MediaIndexs[index].GOP_Count;
                    MediaIndex = index;
                    // A group starting at index 0 is the last one reachable backwards, so isStart
                    // marks that the cursor must end at -1.
                    if (index == 0)
                    {
                        isStart = true;
                    }
                }

                for (int i = datas.Count; i < count; i++)
                {
                    datas.Add(new CQMediaSample());
                }

                // Every existing entry's Frame is cleared, so entries past the final count come
                // back empty.
                for (int i = 0; i < datas.Count; i++)
                {
                    datas[i].Frame.SetLength(0);
                }

                var keyIndex = MediaIndex;
                var j = 0;
                for (int i = 0; i < count; i++)
                {
                    bool availiable = false;
                    // With NoAudio every non-video sample is passed over: the cursor still
                    // advances but j does not, so the filled entries stay contiguous from 0. E.g.
                    // a group of 2 video and 2 audio samples yields count 2.
                    if(NoAudio == true)
                    {
                        if (MediaIndexs[MediaIndex].SampleType != QSampleTypes.Video)
                        {
                            availiable = false;
                        }
                        else
                        {
                            availiable = true;
                        }                        
                    }
                    else
                    {
                        availiable = true;
                    }

                    if (availiable == true)
                    {
                        datas.ElementAt(j).Frame.SetLength(0);
                        m_Reader.BaseStream.Position = MediaIndexs[MediaIndex].Pos;
                        byte[] vs = m_Reader.ReadBytes(MediaIndexs[MediaIndex].Size);
                        datas.ElementAt(j).Frame.Write(vs, 0, MediaIndexs[MediaIndex].Size);
                        datas.ElementAt(j).Frame.Position = 0;
                        if (MediaIndexs[MediaIndex].SampleType == QSampleTypes.Video)
                        {
                            if (datas.ElementAt(j).IsAddStartCode == true)
                            {
                                datas.ElementAt(j).AddStartCode(datas.ElementAt(j).Frame);
                            }
                        }
                        // Position is reset after AddStartCode, so each Frame is read from its
                        // first byte whatever position that call leaves.
                        datas.ElementAt(j).Frame.Position = 0;
                        datas.ElementAt(j).Index = MediaIndexs[MediaIndex];
                        j++;
                    }
                    MediaIndex++;
                }

                // Forward leaves the cursor on the next group's first entry, start plus size.
                // Rewinding sets it to the entry just before this group, whose KeyIndex leads the
                // next call to the previous group, and the first group ends at -1. E.g. with
                // groups 0-3 and 4-5, rewinding from 4 reads 4 and 5 and leaves 3; the next call
                // reads 0-3 and leaves -1.
                count = j;
                if (isStart == true)
                {
                    MediaIndex = -1;
                }
                else if (m_Oretetion == Oretetions.Rewind)
                {
                    MediaIndex = keyIndex - 1;
                }
            }
            return result;
        }
        #endregion
    }
}
