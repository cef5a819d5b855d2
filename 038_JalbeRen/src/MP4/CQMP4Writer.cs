/*
 * Writes an MP4 file with a single video track to a stream as samples arrive. It builds the moov
 * box tree in memory and serializes each box with static big-endian helpers. The call order is
 * AddVideoStream, then Open, then one or more calls to WriteVideoGOP, WriteNextSample or
 * WriteVideo, then Close. Open dereferences the track that AddVideoStream creates, and each write
 * appends to the sample tables (stss, stsz, stts, stsc, co64) and to the mdat size, which are
 * serialized later. WriteBox records each box's stream offset, so the moov, free and mdat headers
 * can be rewritten in place. With IsQuickStart, moov sits before mdat inside space reserved by a
 * zero-filled free box; otherwise moov is appended after the media data.
 */
using JalbeRen.MP4.Define;
using JalbeRen.MP4.hvcC;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace JalbeRen.MP4 {
    public class CQMP4Writer {

        /// <summary>
        /// When greater than zero, a write that would bring the current chunk to at least this many
        /// bytes starts a new chunk with that write's data. For example, with a limit of 1,000,000,
        /// a chunk already holding 900,000 bytes and a 200,000-byte sample gives 1,100,000, so the
        /// sample opens a new chunk of 200,000. Zero or a negative value keeps every sample in the
        /// chunk that Open starts.
        /// </summary>
        public long MaxChunkSize {
            get;
            set;
        }
        
        /// <summary>
        /// When set, Open writes moov right after ftyp, followed by a free box of MoovMaxSize zero
        /// bytes and then mdat. The finished moov is later written back at its recorded offset and
        /// grows into that reserved space.
        /// </summary>
        public bool IsQuickStart {
            get;
            set;
        }

        /// <summary>
        /// Number of zero bytes the free box reserves. It is read only in Open, so changing it
        /// after Open has no effect. The constructor sets it to 819200.
        /// </summary>
        public int MoovMaxSize {
            get;
            set;
        }

        /// <summary>
        /// When set, durations do not come from the AddVideoStream argument but are summed from
        /// each written sample. When IsQuickStart is also set, the moov, free and mdat headers are
        /// rewritten on the stream after every write, and Close then writes nothing.
        /// </summary>
        public bool IsRealUpdate {
            get;
            set;
        }

        /// <summary>
        /// Raw VPS NAL unit read only by the string-codec AddVideoStream for "H265". It is stored
        /// in hvcC as an array of NAL type 32 and parsed for the profile fields.
        /// </summary>
        public byte[] VPS {
            get;
            set;
        }
        
        /// <summary>
        /// Raw SPS NAL unit. For H264, bytes 1 to 3 are copied into avcC, so it needs at least four
        /// bytes. For H265 it is parsed for chroma format, bit depths and picture size.
        /// </summary>
        public byte[] SPS {
            get;
            set;
        }
        
        /// <summary>
        /// Raw PPS NAL unit, stored unchanged as the picture parameter set in avcC or hvcC.
        /// </summary>
        public byte[] PPS {
            get;
            set;
        }

        /// <summary>
        /// When set, Close seeks to the end and appends moov. It does not patch the mdat header and
        /// does not fill in a missing stts.
        /// </summary>
        public bool IsPreCalac {
            get;
            set;
        }

        /// <summary>
        /// True only in quick-start mode, when both moov and free exist and fewer than 512 reserved
        /// bytes remain. FreeSize shrinks each time a live update or Close writes a larger moov
        /// into the reserved area.
        /// </summary>
        public bool IsFreeSizetoosmall {
            get {
                bool tooSmall = false;
                if (IsQuickStart) {
                    if (m_Box_moov != null) {
                        if (m_Box_free != null) {
                            tooSmall = m_Box_free.FreeSize < 512;
                        }
                    }
                }
                return tooSmall;
            }
        }

        /// <summary>
        /// Created by Open over the caller's stream. Every write method and Close go through it, so
        /// Open must run first.
        /// </summary>
        private System.IO.BinaryWriter m_Writer;
        private List<ulong> m_Chunks = new List<ulong>();
        private CQMP4Box_ftyp m_Box_ftyp;
        private CQMP4Box_moov m_Box_moov;
        private CQMP4Box_mdat m_Box_mdat;
        private CQMP4Box_free m_Box_free;
        /// <summary>
        /// Stream position where the current chunk began. Open sets it, and so does each write that
        /// starts a new chunk.
        /// </summary>
        private long m_ChunkOffset;
        /// <summary>
        /// Bytes accumulated in the current chunk, compared against MaxChunkSize to decide when a
        /// new chunk begins.
        /// </summary>
        private long m_ChunkSize;
        /// <summary>
        /// Media timescale written to mdhd, in units per second. At 1,000,000 a 1/30 s frame
        /// becomes 33333 units after truncation.
        /// </summary>
        private uint m_TimeScale = 1000000;        
        private CQMP4Box_trak m_VideoTrack;
        /// <summary>
        /// Running sum of sample durations in TimeSpan ticks (100 ns). It is used only when
        /// IsRealUpdate is set and is reset by each AddVideoStream overload.
        /// </summary>
        private decimal m_VideoDuration;

        public CQMP4Writer() {
            MoovMaxSize = 819200;
            m_ChunkSize = -1;
            m_Box_moov = new CQMP4Box_moov();
            m_Box_ftyp = new CQMP4Box_ftyp();
            m_Box_mdat = new CQMP4Box_mdat();
        }

        /// <summary>
        /// Writes the file head and opens the first chunk. The first chunk's offset is the position
        /// right after the mdat header, and its stsc entry starts with zero samples that the write
        /// methods then increase.
        /// </summary>
        public bool Open(System.IO.Stream data) {
            bool result = true;
            // Clearing and re-adding the track keeps moov at exactly one track if Open runs again.
            // Without a prior AddVideoStream, m_VideoTrack is null and the statements below fail.
            m_Box_moov.traks.Clear();
            if (m_VideoTrack != null) {
                m_Box_moov.traks.Add(m_VideoTrack);
            }
            m_Writer = new System.IO.BinaryWriter(data);
            // WriteBox stamps each box's Offset as it is written. That is how moov, free and mdat
            // can later be found for in-place rewrites.
            Write_ftyp(m_Box_ftyp, m_Writer);            
            // The moov written here still has empty sample tables. Its real content comes later at
            // the same Offset, and the free padding absorbs the growth.
            if (IsQuickStart) {
                m_Box_free = new CQMP4Box_free();
                m_Box_free.FreeSize = MoovMaxSize;
                m_Box_free.CalculateSize();
                Write_moov(m_Box_moov, m_Writer);
                Write_free(m_Box_free, m_Writer, true);
            }
            // The mdat header uses Size 1 with a 64-bit Largesize. Write_mdat turns a zero
            // Largesize into 16, the header's own length, and each write adds its payload bytes.
            Write_mdat(m_Box_mdat, m_Writer);
            
            // stsc entry (first chunk = chunk count, i.e. 1 here; samples 0; description 1).
            // WriteNextSample and its siblings add to its sample count until a new chunk is
            // needed.
            m_VideoTrack.mdia.minf.stbl.co64.Table.Add((ulong)m_Writer.BaseStream.Position);
            // traks.First() is m_VideoTrack because of the re-add above, so the count reflects the
            // same table.
            m_VideoTrack.mdia.minf.stbl.co64.Entries = (uint)m_Box_moov.traks.First().mdia.minf.stbl.co64.Table.Count;
            m_VideoTrack.mdia.minf.stbl.stsc.Table.Add(new CQMP4Box_stsc.TableData(m_VideoTrack.mdia.minf.stbl.co64.Entries, 0, 1));
            m_VideoTrack.mdia.minf.stbl.stsc.Entries = (uint)m_Box_moov.traks.First().mdia.minf.stbl.stsc.Table.Count;
            m_ChunkOffset = m_Writer.BaseStream.Position;
            return result;
        }

        /// <summary>
        /// Creates the video track from a codec string and the VPS/SPS/PPS properties. It must be
        /// called before Open, and it replaces any earlier track.
        /// </summary>
        public bool AddVideoStream(TimeSpan duration, uint width, uint height, string codec) {
            bool result = true;
            m_VideoDuration = 0;
            m_VideoTrack = new CQMP4Box_trak();
            // The movie timescale is 1000, so the mvhd duration is written in milliseconds. This
            // matches Write_tkhd, which writes TotalMilliseconds.
            m_Box_moov.mvhd.TimeScale = 1000;
            // With IsRealUpdate, the duration argument is ignored. The write methods set all three
            // durations from m_VideoDuration.
            if (!IsRealUpdate) {
                m_Box_moov.mvhd.Duration = duration;
            }
            // The only track has ID 1, so the next free track ID is 2.
            m_Box_moov.mvhd.NextTrackID = 2;
            m_Box_moov.mvhd.Volume = 1.0;
            m_Box_moov.mvhd.Rate = 1.0;

            m_VideoTrack.tkhd.TrackID = 1;
            if (!IsRealUpdate) {
                m_VideoTrack.tkhd.Duration = duration;                
            }
            m_VideoTrack.tkhd.Width = width;
            m_VideoTrack.tkhd.Height = height;
            m_VideoTrack.tkhd.Flags = (byte)CQMP4Box_tkhd.EnumFlag.TrackIsEnabled |
                                      (byte)CQMP4Box_tkhd.EnumFlag.TrackInMovie |
                                      (byte)CQMP4Box_tkhd.EnumFlag.TrackInPreview |
                                      (byte)CQMP4Box_tkhd.EnumFlag.TrackAspectRatioIsAvailable;
            m_VideoTrack.mdia.mdhd.TimeScale = m_TimeScale;
            if (!IsRealUpdate) {
                m_VideoTrack.mdia.mdhd.Duration = duration;
            }
            m_VideoTrack.mdia.hdlr = new CQMP4Box_hdlr("vide");
            m_VideoTrack.mdia.minf.vmhd = new CQMP4Box_vmhd();

            // One sample description is added for the track. stsc entries refer to it as
            // description index 1.
            m_VideoTrack.mdia.minf.stbl.stsd.Entries++;
            Intranl_AddVideoCodec(width, height, codec);
            return result;
        }

        /// <summary>
        /// Fills in the avc1 or hvc1 sample entry. The codec string is compared after upper-casing,
        /// so "h264" also matches; any other string leaves both entries unset.
        /// </summary>
        private void Intranl_AddVideoCodec(uint width, uint height, string codec) {
            switch (codec.ToUpperInvariant()) {
                case "H264": {
                        var avcC = new CQMP4Box_avcC();
                        if (SPS != null) {
                            avcC.SPSs.Add(SPS);
                            avcC.NumberOfSequenceParameterSet = (byte)avcC.SPSs.Count;
                            // In an H.264 SPS NAL, byte 0 is the NAL header and bytes 1, 2 and 3
                            // hold profile_idc, the constraint flags and level_idc.
                            avcC.AVCProfileIndication = SPS[1];
                            avcC.AVCProfileCompatibility = SPS[2];
                            avcC.AVCLevelIndication = SPS[3];
                        }

                        if (PPS != null) {
                            avcC.PPSs.Add(PPS);
                            avcC.NumberOfPictureParameterSets = (byte)avcC.PPSs.Count;
                        }
                                                                      
                        // A length size of 3 + 1 means each NAL unit in the written samples must
                        // carry a 4-byte big-endian length prefix.
                        avcC.ConfigurationVersion = 1;
                        avcC.LengthSizeMinusOne = 3;
                        m_VideoTrack.mdia.minf.stbl.stsd.avc1 = new CQMP4Box_avc1();
                        m_VideoTrack.mdia.minf.stbl.stsd.avc1.Width = (ushort)width;
                        m_VideoTrack.mdia.minf.stbl.stsd.avc1.Height = (ushort)height;
                        m_VideoTrack.mdia.minf.stbl.stsd.avc1.HorizontalResolution = 0;
                        m_VideoTrack.mdia.minf.stbl.stsd.avc1.VerticalResolution = 0;
                        m_VideoTrack.mdia.minf.stbl.stsd.avc1.avcC = avcC;
                    }
                    break;
                case "H265": {
                        // The same info object parses VPS, SPS and PPS in turn. The width and
                        // height below read its SPS part.
                        var hvcC = new CQMP4Box_hvcC();
                        var info = new CQMP4Box_HvcCInfo();

                        if (VPS != null) {
                            CQMP4Box_hvcC.CQNalInfo nal_vps = new CQMP4Box_hvcC.CQNalInfo();
                            // 32, 33 and 34 are the HEVC NAL unit types for VPS, SPS and PPS;
                            // Write_hvcC writes them into each array's header byte.
                            nal_vps.nal_unit_type = 32;
                            nal_vps.nalUnits.Add(VPS);
                            hvcC.NalInfos.Add(nal_vps);

                            info.Parse(new CQBitstreamReader(VPS));
                            hvcC.general_profile_space = info.VPS.profile_tier_level.general_profile_space;
                            hvcC.general_tier_flag = info.VPS.profile_tier_level.general_tier_flag > 0;

                            // The first array element becomes the most significant bit. With 32
                            // flags, index i adds 2^(31-i), so flags set at indexes 1 and 2 give
                            // 0x40000000 + 0x20000000 = 0x60000000.
                            for (int i = 0; i < info.VPS.profile_tier_level.general_profile_compatibility_flag.Length; i++) {
                                if (info.VPS.profile_tier_level.general_profile_compatibility_flag[i] > 0) {
                                    hvcC.general_profile_compatibility_flags = hvcC.general_profile_compatibility_flags + Convert.ToUInt32(Math.Pow(2, info.VPS.profile_tier_level.general_profile_compatibility_flag.Length - i - 1));
                                }
                            }
                            hvcC.progressive_source_flag = info.VPS.profile_tier_level.general_progressive_source_flag > 0;
                            hvcC.interlaced_source_flag = info.VPS.profile_tier_level.general_interlaced_source_flag > 0;
                            hvcC.non_packed_constraint_flag = info.VPS.profile_tier_level.general_non_packed_constraint_flag > 0;
                            hvcC.frame_only_constraint_flag = info.VPS.profile_tier_level.general_frame_only_constraint_flag > 0;
                            hvcC.general_profile_idc = info.VPS.profile_tier_level.general_profile_idc;
                        }

                        if (SPS != null) {
                            CQMP4Box_hvcC.CQNalInfo nal_sps = new CQMP4Box_hvcC.CQNalInfo();
                            nal_sps.nal_unit_type = 33;
                            nal_sps.nalUnits.Add(SPS);
                            hvcC.NalInfos.Add(nal_sps);

                            info.Parse(new CQBitstreamReader(SPS));
                            hvcC.chromaFormat = (int)info.SPS.chroma_format_idc;
                            hvcC.bitDepthChromaMinus8 = (int)info.SPS.bit_depth_chroma_minus8;
                            hvcC.bitDepthLumaMinus8 = (int)info.SPS.bit_depth_luma_minus8;
                        }

                        // The PPS is parsed, but no hvcC field is taken from it; only the raw NAL
                        // is stored.
                        if (PPS != null) {
                            CQMP4Box_hvcC.CQNalInfo nal_pps = new CQMP4Box_hvcC.CQNalInfo();
                            nal_pps.nal_unit_type = 34;
                            nal_pps.nalUnits.Add(PPS);
                            hvcC.NalInfos.Add(nal_pps);
                            info.Parse(new CQBitstreamReader(PPS));
                        }

                        hvcC.configurationVersion = 1;
                        hvcC.lengthSizeMinusOne = 3;
                        m_VideoTrack.mdia.minf.stbl.stsd.hvc1 = new CQMP4Box_hvc1();
                        // Dimensions from the SPS take precedence. When the SPS reports zero, the
                        // width and height arguments are used instead.
                        m_VideoTrack.mdia.minf.stbl.stsd.hvc1.Width = info.SPS.pic_width_in_luma_samples > 0 ? (ushort)info.SPS.pic_width_in_luma_samples : (ushort)width;
                        m_VideoTrack.mdia.minf.stbl.stsd.hvc1.Height = info.SPS.pic_height_in_luma_samples > 0 ? (ushort)info.SPS.pic_height_in_luma_samples : (ushort)height;
                        m_VideoTrack.mdia.minf.stbl.stsd.hvc1.HorizontalResolution = 0;
                        m_VideoTrack.mdia.minf.stbl.stsd.hvc1.VerticalResolution = 0;
                        m_VideoTrack.mdia.minf.stbl.stsd.hvc1.hvcC = hvcC;
                    }
                    break;
            }
        }

        /// <summary>
        /// Same track setup as the string overload, but the caller supplies a ready hvcC. It is
        /// stored by reference, so later changes by the caller appear when moov is serialized.
        /// </summary>
        public bool AddVideoStream(TimeSpan duration, int width, int height, CQMP4Box_hvcC hvcC) {
            bool result = true;
            m_VideoDuration = 0;
            m_VideoTrack = new CQMP4Box_trak();
            m_Box_moov.mvhd.TimeScale = 1000;
            if (!IsRealUpdate) {
                m_Box_moov.mvhd.Duration = duration;
            }
            m_Box_moov.mvhd.NextTrackID = 2;
            m_Box_moov.mvhd.Volume = 1.0;
            m_Box_moov.mvhd.Rate = 1.0;

            m_VideoTrack.tkhd.TrackID = 1;
            if (!IsRealUpdate) {
                m_VideoTrack.tkhd.Duration = duration;
            }
            m_VideoTrack.tkhd.Width = (uint)width;
            m_VideoTrack.tkhd.Height = (uint)height;
            m_VideoTrack.tkhd.Flags = (byte)CQMP4Box_tkhd.EnumFlag.TrackIsEnabled |
                                      (byte)CQMP4Box_tkhd.EnumFlag.TrackInMovie |
                                      (byte)CQMP4Box_tkhd.EnumFlag.TrackInPreview |
                                      (byte)CQMP4Box_tkhd.EnumFlag.TrackAspectRatioIsAvailable;
            m_VideoTrack.mdia.mdhd.TimeScale = m_TimeScale;
            if (!IsRealUpdate) {
                m_VideoTrack.mdia.mdhd.Duration = duration;
            }
            m_VideoTrack.mdia.hdlr = new CQMP4Box_hdlr("vide");
            m_VideoTrack.mdia.minf.vmhd = new CQMP4Box_vmhd();

            m_VideoTrack.mdia.minf.stbl.stsd.Entries++;
            m_VideoTrack.mdia.minf.stbl.stsd.hvc1 = new CQMP4Box_hvc1();

            m_VideoTrack.mdia.minf.stbl.stsd.hvc1.Width = (ushort)width;
            m_VideoTrack.mdia.minf.stbl.stsd.hvc1.Height = (ushort)height;
            m_VideoTrack.mdia.minf.stbl.stsd.hvc1.HorizontalResolution = 0;
            m_VideoTrack.mdia.minf.stbl.stsd.hvc1.VerticalResolution = 0;
            m_VideoTrack.mdia.minf.stbl.stsd.hvc1.hvcC = hvcC;
            return result;
        }

        /// <summary>
        /// Same track setup with a caller-supplied avcC, which is handed to Copy on the new avc1's
        /// avcC instead of being assigned.
        /// </summary>
        public bool AddVideoStream(TimeSpan duration, int width, int height, CQMP4Box_avcC avcC) {
            bool result = true;
            m_VideoDuration = 0;
            m_VideoTrack = new CQMP4Box_trak();
            m_Box_moov.mvhd.TimeScale = 1000;
            if (!IsRealUpdate) {
                m_Box_moov.mvhd.Duration = duration;
            }
            m_Box_moov.mvhd.NextTrackID = 2;
            m_Box_moov.mvhd.Volume = 1.0;
            m_Box_moov.mvhd.Rate = 1.0;

            m_VideoTrack.tkhd.TrackID = 1;
            if (!IsRealUpdate) {
                m_VideoTrack.tkhd.Duration = duration;
            }
            m_VideoTrack.tkhd.Width = (uint)width;
            m_VideoTrack.tkhd.Height = (uint)height;
            m_VideoTrack.tkhd.Flags = (byte)CQMP4Box_tkhd.EnumFlag.TrackIsEnabled |
                                      (byte)CQMP4Box_tkhd.EnumFlag.TrackInMovie |
                                      (byte)CQMP4Box_tkhd.EnumFlag.TrackInPreview |
                                      (byte)CQMP4Box_tkhd.EnumFlag.TrackAspectRatioIsAvailable;
            m_VideoTrack.mdia.mdhd.TimeScale = m_TimeScale;
            if (!IsRealUpdate) {
                m_VideoTrack.mdia.mdhd.Duration = duration;
            }
            m_VideoTrack.mdia.hdlr = new CQMP4Box_hdlr("vide");
            m_VideoTrack.mdia.minf.vmhd = new CQMP4Box_vmhd();

            m_VideoTrack.mdia.minf.stbl.stsd.Entries++;
            m_VideoTrack.mdia.minf.stbl.stsd.avc1 = new CQMP4Box_avc1();

            m_VideoTrack.mdia.minf.stbl.stsd.avc1.Width = (ushort)width;
            m_VideoTrack.mdia.minf.stbl.stsd.avc1.Height = (ushort)height;
            m_VideoTrack.mdia.minf.stbl.stsd.avc1.HorizontalResolution = 0;
            m_VideoTrack.mdia.minf.stbl.stsd.avc1.VerticalResolution = 0;
            m_VideoTrack.mdia.minf.stbl.stsd.avc1.avcC.Copy(avcC);
            return result;
        }

        /// <summary>
        /// Appends a whole GOP as one contiguous block. Only its first sample is marked as a sync
        /// sample, and every sample gets the same duration.
        /// </summary>
        public bool WriteVideoGOP(byte[] gop, List<uint> sizes, TimeSpan duration) {
            bool result = true;
            long gop_size = gop.Length;
            // stss uses 1-based sample numbers. If 60 samples were written before, this GOP's
            // first sample is number 61.
            m_VideoTrack.mdia.minf.stbl.stss.Table.Add((uint)(m_VideoTrack.mdia.minf.stbl.stsz.Table.Count + 1));
            m_VideoTrack.mdia.minf.stbl.stsz.Table.AddRange(sizes);
            // For example, a 1 s GOP with 30 samples at 1,000,000 units per second gives 33333.33,
            // stored as 33333 in a single stts run of 30.
            double sampledur = duration.TotalSeconds / sizes.Count;
            sampledur *= m_VideoTrack.mdia.mdhd.TimeScale;
            m_VideoTrack.mdia.minf.stbl.stts.Table.Add(new CQMP4Box_stts.TableData((uint)sizes.Count, (uint)sampledur));
            // The whole GOP goes into one chunk. Either it extends the current chunk or it starts
            // a new one at the current stream position.
            long size = m_ChunkSize + gop_size;
            if (MaxChunkSize > 0) {
                if (size >= MaxChunkSize) {
                    m_VideoTrack.mdia.minf.stbl.co64.Table.Add((ulong)m_Writer.BaseStream.Position);
                    m_VideoTrack.mdia.minf.stbl.co64.Entries = (uint)m_Box_moov.traks.First().mdia.minf.stbl.co64.Table.Count;
                    m_VideoTrack.mdia.minf.stbl.stsc.Table.Add(new CQMP4Box_stsc.TableData(m_VideoTrack.mdia.minf.stbl.co64.Entries, (uint)sizes.Count, 0x01));
                    m_VideoTrack.mdia.minf.stbl.stsc.Entries = (uint)m_Box_moov.traks.First().mdia.minf.stbl.stsc.Table.Count;
                    m_ChunkOffset = m_Writer.BaseStream.Position;
                    m_ChunkSize = gop_size;
                } else {
                    // The last stsc entry always stands for the most recent chunk, so its count
                    // grows by the GOP's sample count.
                    m_VideoTrack.mdia.minf.stbl.stsc.Table.Last().SamplePerChunk += (uint)sizes.Count;
                    m_ChunkSize = size;
                }
            } else {
                m_VideoTrack.mdia.minf.stbl.stsc.Table.Last().SamplePerChunk += (uint)sizes.Count;
                m_ChunkSize = size;
            }

            // Data is written at the current position, which must be the end of mdat. Live updates
            // return to this position after patching the headers.
            m_Writer.Write(gop);
            m_Box_mdat.Largesize += (ulong)gop_size;
            if (IsRealUpdate) {
                // Ticks are summed in decimal and converted back with Convert.ToInt64 to set the
                // three header durations.
                m_VideoDuration += (decimal)duration.Ticks;
                if (IsRealUpdate) {
                    m_Box_moov.mvhd.Duration = TimeSpan.FromTicks(Convert.ToInt64(m_VideoDuration));
                    m_VideoTrack.tkhd.Duration = TimeSpan.FromTicks(Convert.ToInt64(m_VideoDuration));
                    m_VideoTrack.mdia.mdhd.Duration = TimeSpan.FromTicks(Convert.ToInt64(m_VideoDuration));
                    m_VideoTrack.tkhd.Modificationtime = DateTime.Now;
                    m_Box_moov.mvhd.Modificationtime = DateTime.Now;
                    m_VideoTrack.mdia.mdhd.Modificationtime = DateTime.Now;
                }

                // Rewrites moov at its original offset, writes a new free header where moov now
                // ends, patches the mdat size, and then returns to the end of the data.
                if (IsQuickStart) {
                    long pos = m_Writer.BaseStream.Position;
                    m_Writer.BaseStream.Position = m_Box_moov.Offset;
                    Write_moov(m_Box_moov, m_Writer);
                    // free.Offset is where the previous free header began, so this difference is
                    // how far moov grew. For example, moov growing by 120 bytes cuts FreeSize from
                    // 819200 to 819080. Write_free then moves free.Offset to the new moov end, so
                    // the next update measures only new growth.
                    long used_free = m_Writer.BaseStream.Position - m_Box_free.Offset;
                    m_Box_free.FreeSize = (int)(m_Box_free.FreeSize - used_free);
                    Write_free(m_Box_free, m_Writer, false);
                    m_Writer.BaseStream.Position = m_Box_mdat.Offset;
                    Write_mdat(m_Box_mdat, m_Writer);
                    m_Writer.BaseStream.Position = pos;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Appends one sample and updates the sync, size, time-to-sample and chunk tables for it.
        /// </summary>
        public bool WriteNextSample(CQMediaSample data) {
            bool result = true;
            long sample_size = data.Frame.Length;
            if (data.Index.IsKeyFrame) {
                m_VideoTrack.mdia.minf.stbl.stss.Table.Add((uint)(m_VideoTrack.mdia.minf.stbl.stsz.Table.Count + 1));
            }
            m_VideoTrack.mdia.minf.stbl.stsz.Table.Add((uint)data.Frame.Length);
            double sampledur = data.Index.Duration.TotalSeconds;
            sampledur *= m_VideoTrack.mdia.mdhd.TimeScale;
            // stts is run-length coded. Three frames of 1/30 s each give one entry (3, 33333); a
            // following 40 ms frame starts a new entry (1, 40000). Equality is tested on the
            // truncated values.
            if (m_VideoTrack.mdia.minf.stbl.stts.Table.Count == 0) {
                m_VideoTrack.mdia.minf.stbl.stts.Table.Add(new CQMP4Box_stts.TableData(1, (uint)sampledur));
            }
            else if (m_VideoTrack.mdia.minf.stbl.stts.Table.Last().Duration == (uint)sampledur) {
                m_VideoTrack.mdia.minf.stbl.stts.Table.Last().Count++;
            }
            else {
                m_VideoTrack.mdia.minf.stbl.stts.Table.Add(new CQMP4Box_stts.TableData(1, (uint)sampledur));
            }

            // The same chunk rule as WriteVideoGOP, but applied per sample: a new chunk's stsc
            // entry starts with this one sample.
            long size = m_ChunkSize + sample_size;
            if (MaxChunkSize > 0) {
                if (size >= MaxChunkSize) {
                    m_VideoTrack.mdia.minf.stbl.co64.Table.Add((ulong)m_Writer.BaseStream.Position);
                    m_VideoTrack.mdia.minf.stbl.co64.Entries = (uint)m_Box_moov.traks.First().mdia.minf.stbl.co64.Table.Count;
                    m_VideoTrack.mdia.minf.stbl.stsc.Table.Add(new CQMP4Box_stsc.TableData(m_VideoTrack.mdia.minf.stbl.co64.Entries, 0x01, 0x01));
                    m_VideoTrack.mdia.minf.stbl.stsc.Entries = (uint)m_Box_moov.traks.First().mdia.minf.stbl.stsc.Table.Count;
                    m_ChunkOffset = m_Writer.BaseStream.Position;
                    m_ChunkSize = sample_size;
                } else {
                    m_VideoTrack.mdia.minf.stbl.stsc.Table.Last().SamplePerChunk += 1;
                    m_ChunkSize = size;
                }
            } else {
                m_VideoTrack.mdia.minf.stbl.stsc.Table.Last().SamplePerChunk += 1;
                m_ChunkSize = size;
            }

            m_Writer.Write(data.Frame.ToArray());
            m_Box_mdat.Largesize += (ulong)sample_size;
            if (IsRealUpdate) {
                m_VideoDuration += (decimal)data.Index.Duration.Ticks;
                if (IsRealUpdate) {
                    m_Box_moov.mvhd.Duration = TimeSpan.FromTicks(Convert.ToInt64(m_VideoDuration));
                    m_VideoTrack.tkhd.Duration = TimeSpan.FromTicks(Convert.ToInt64(m_VideoDuration));
                    m_VideoTrack.mdia.mdhd.Duration = TimeSpan.FromTicks(Convert.ToInt64(m_VideoDuration));
                    m_VideoTrack.tkhd.Modificationtime = DateTime.Now;
                    m_Box_moov.mvhd.Modificationtime = DateTime.Now;
                    m_VideoTrack.mdia.mdhd.Modificationtime = DateTime.Now;
                }

                if (IsQuickStart) {
                    long pos = m_Writer.BaseStream.Position;
                    m_Writer.BaseStream.Position = m_Box_moov.Offset;
                    Write_moov(m_Box_moov, m_Writer);
                    long used_free = m_Writer.BaseStream.Position - m_Box_free.Offset;
                    m_Box_free.FreeSize = (int)(m_Box_free.FreeSize - used_free);
                    Write_free(m_Box_free, m_Writer, false);
                    m_Writer.BaseStream.Position = m_Box_mdat.Offset;
                    Write_mdat(m_Box_mdat, m_Writer);
                    m_Writer.BaseStream.Position = pos;
                }
            }

            return result;
        }

        /// <summary>
        /// Same logic as WriteNextSample, with the key-frame flag and duration passed separately.
        /// MemoryStream.ToArray returns the whole buffer regardless of Position, and data.Length
        /// counts the same bytes.
        /// </summary>
        public bool WriteVideo(MemoryStream data, bool iskey, TimeSpan duration) {
            bool result = true;
            long sample_size = data.Length;
            if (iskey) {
                m_VideoTrack.mdia.minf.stbl.stss.Table.Add((uint)(m_VideoTrack.mdia.minf.stbl.stsz.Table.Count + 1));
            }
            m_VideoTrack.mdia.minf.stbl.stsz.Table.Add((uint)data.Length);
            double sampledur = duration.TotalSeconds;
            sampledur *= m_VideoTrack.mdia.mdhd.TimeScale;
            if (m_VideoTrack.mdia.minf.stbl.stts.Table.Count == 0) {
                m_VideoTrack.mdia.minf.stbl.stts.Table.Add(new CQMP4Box_stts.TableData(1, (uint)sampledur));
            } else if (m_VideoTrack.mdia.minf.stbl.stts.Table.Last().Duration == (uint)sampledur) {
                m_VideoTrack.mdia.minf.stbl.stts.Table.Last().Count++;
            }
            else {
                m_VideoTrack.mdia.minf.stbl.stts.Table.Add(new CQMP4Box_stts.TableData(1, (uint)sampledur));
            }

            long size = m_ChunkSize + sample_size;
            if (MaxChunkSize > 0) {
                if (size >= MaxChunkSize) {
                    m_VideoTrack.mdia.minf.stbl.co64.Table.Add((ulong)m_Writer.BaseStream.Position);
                    m_VideoTrack.mdia.minf.stbl.co64.Entries = (uint)m_Box_moov.traks.First().mdia.minf.stbl.co64.Table.Count;
                    m_VideoTrack.mdia.minf.stbl.stsc.Table.Add(new CQMP4Box_stsc.TableData(m_VideoTrack.mdia.minf.stbl.co64.Entries, 0x01, 0x01));
                    m_VideoTrack.mdia.minf.stbl.stsc.Entries = (uint)m_Box_moov.traks.First().mdia.minf.stbl.stsc.Table.Count;
                    m_ChunkOffset = m_Writer.BaseStream.Position;
                    m_ChunkSize = sample_size;
                } else {
                    m_VideoTrack.mdia.minf.stbl.stsc.Table.Last().SamplePerChunk += 1;
                    m_ChunkSize = size;
                }
            } else {
                m_VideoTrack.mdia.minf.stbl.stsc.Table.Last().SamplePerChunk += 1;
                m_ChunkSize = size;
            }

            m_Writer.Write(data.ToArray());
            m_Box_mdat.Largesize += (ulong)sample_size;
            if (IsRealUpdate) {
                m_VideoDuration += (decimal)duration.Ticks;
                if (IsRealUpdate) {
                    m_Box_moov.mvhd.Duration = TimeSpan.FromTicks(Convert.ToInt64(m_VideoDuration));
                    m_VideoTrack.tkhd.Duration = TimeSpan.FromTicks(Convert.ToInt64(m_VideoDuration));
                    m_VideoTrack.mdia.mdhd.Duration = TimeSpan.FromTicks(Convert.ToInt64(m_VideoDuration));
                    m_VideoTrack.tkhd.Modificationtime = DateTime.Now;
                    m_Box_moov.mvhd.Modificationtime = DateTime.Now;
                    m_VideoTrack.mdia.mdhd.Modificationtime = DateTime.Now;
                }

                if (IsQuickStart) {
                    long pos = m_Writer.BaseStream.Position;
                    m_Writer.BaseStream.Position = m_Box_moov.Offset;
                    Write_moov(m_Box_moov, m_Writer);
                    long used_free = m_Writer.BaseStream.Position - m_Box_free.Offset;
                    m_Box_free.FreeSize = (int)(m_Box_free.FreeSize - used_free);
                    Write_free(m_Box_free, m_Writer, false);
                    m_Writer.BaseStream.Position = m_Box_mdat.Offset;
                    Write_mdat(m_Box_mdat, m_Writer);
                    m_Writer.BaseStream.Position = pos;
                }
            }

            return result;
        }

        public bool Open(System.IO.Stream stream, TimeSpan duration, List<CQMediaSampleIndex> indexs, ref long filesize) {
            bool result = true;
            filesize = 0;
            return result;
        }

        /// <summary>
        /// Records a chunk on the first track: the offset goes to co64, plus an stsc entry with
        /// framecount samples and description index 1.
        /// </summary>
        private void AddChunk(long chunkoffset, int framecount) {
            var videotrak = m_Box_moov.traks.First();
            videotrak.mdia.minf.stbl.co64.Table.Add((ulong)chunkoffset);
            videotrak.mdia.minf.stbl.co64.Entries = (uint)m_Box_moov.traks.First().mdia.minf.stbl.co64.Table.Count;
            videotrak.mdia.minf.stbl.stsc.Table.Add(new CQMP4Box_stsc.TableData(videotrak.mdia.minf.stbl.co64.Entries, (uint)framecount, 0x01));
            videotrak.mdia.minf.stbl.stsc.Entries = (uint)m_Box_moov.traks.First().mdia.minf.stbl.stsc.Table.Count;
        }

        /// <summary>
        /// Finishes the file according to the mode flags. The stream is left open and the writer is
        /// not disposed.
        /// </summary>
        public bool Close() {
            bool result = true;
            if (IsPreCalac) {
                m_Writer.Seek(0, SeekOrigin.End);
                Write_moov(m_Box_moov, m_Writer);
            } else {
                // When both quick start and live update are set, every write has already kept
                // moov, free and mdat current on the stream, so nothing is left to do.
                if (!(IsQuickStart && IsRealUpdate)) {
                    if (!IsRealUpdate) {
                        // Patches the mdat header in place with the final Largesize. Without this,
                        // the size would still read 16.
                        m_Writer.BaseStream.Position = m_Box_mdat.Offset;
                        Write_mdat(m_Box_mdat, m_Writer);
                    }

                    if (IsQuickStart) {
                        m_Writer.BaseStream.Position = m_Box_moov.Offset;
                    } else {
                        m_Writer.Seek(0, SeekOrigin.End);
                    }

                    // Fallback when no write added a stts entry: one run spreads the mvhd duration
                    // evenly over the sample count. For example, 10 s and 300 samples at 1,000,000
                    // units per second give (300, 33333).
                    if (m_VideoTrack.mdia.minf.stbl.stts.Table.Count == 0) {
                        m_VideoTrack.mdia.minf.stbl.stts.Entries = 0x01;
                        var sample_duration = m_Box_moov.mvhd.Duration.TotalSeconds;
                        sample_duration = sample_duration / m_VideoTrack.mdia.minf.stbl.stsz.Table.Count;
                        sample_duration *= m_VideoTrack.mdia.mdhd.TimeScale;
                        m_Box_moov.traks.First().mdia.minf.stbl.stts.Table.Add(new CQMP4Box_stts.TableData((uint)m_Box_moov.traks.First().mdia.minf.stbl.stsz.Table.Count, (uint)sample_duration));
                    }
                    Write_moov(m_Box_moov, m_Writer);
                    // Shrinks FreeSize by the bytes the final moov took beyond the previous free
                    // header, then writes only the header at the new moov end.
                    if (IsQuickStart) {
                        long used_free = m_Writer.BaseStream.Position - m_Box_free.Offset;
                        m_Box_free.FreeSize = (int)(m_Box_free.FreeSize - used_free);
                        Write_free(m_Box_free, m_Writer, false);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// CalculateSize must run before WriteBox, because WriteBox writes whatever Size currently
        /// holds. The brand strings are written as UTF-8 bytes with no terminator.
        /// </summary>
        public static void Write_ftyp(CQMP4Box_ftyp data, BinaryWriter writer) {
            data.CalculateSize();
            WriteBox(data, writer);
            byte[] majorBrand = Encoding.UTF8.GetBytes(data.MajorBrand);
            writer.Write(majorBrand);
            writer.Write(ToBytes(data.MinorVersion));
            byte[] compatibleBrands = Encoding.UTF8.GetBytes(data.CompatibleBrands);
            writer.Write(compatibleBrands);
        }

        /// <summary>
        /// With write_free true, FreeSize zero bytes are written to reserve the space. With false,
        /// only the header is written, which the in-place updates use.
        /// </summary>
        public static void Write_free(CQMP4Box_free data, BinaryWriter writer, bool write_free = true) {
            data.CalculateSize();
            WriteBox(data, writer);
            if (write_free) {
                for (int i = 0; i < data.FreeSize; i++) {
                    writer.Write((byte)0x00);
                }
            }
        }

        /// <summary>
        /// Size 1 tells readers a 64-bit Largesize follows the type. The 16 is the header's length:
        /// 4 for size, 4 for type and 8 for largesize.
        /// </summary>
        public static void Write_mdat(CQMP4Box data, BinaryWriter writer) {
            data.Size = 0x1;
            if (data.Largesize == 0) {
                data.Largesize = 16;
            }
            WriteBox(data, writer);
        }

        /// <summary>
        /// Sizes are computed once at the top of the moov tree before anything is written. Nested
        /// boxes write their Size through WriteBox without recomputing it.
        /// </summary>
        public static void Write_moov(CQMP4Box_moov data, BinaryWriter writer) {
            data.CalculateSize();
            WriteBox(data, writer);
            Write_mvhd(data.mvhd, writer);

            foreach (var trak in data.traks) {
                Write_trak(trak, writer);
            }
        }

        public static void Write_mvhd(CQMP4Box_mvhd data, BinaryWriter writer) {
            try {
                WriteBoxFull(data, writer);
                writer.Write(ToBytes(data.Creationtime));
                writer.Write(ToBytes(data.Modificationtime));
                writer.Write(ToBytes(data.TimeScale));
                // For example, 90.5 s at a timescale of 1000 is written as 90500.
                var duration = data.Duration.TotalSeconds;
                duration *= data.TimeScale;
                writer.Write(ToBytes((uint)duration));
                // Rate is stored as 16.16 fixed point, so 1.0 becomes 0x00010000. Volume is 8.8,
                // so 1.0 becomes 0x0100.
                writer.Write(ToBytes(double2uint(data.Rate)));
                writer.Write(ToBytes(double2ushort(data.Volume)));
                writer.Write(data.Reserved);
                writer.Write(data.Matrix);
                writer.Write(data.Predefined);
                writer.Write(ToBytes(data.NextTrackID));
            } catch (Exception ex) {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// MP4 times count seconds since 1904-01-01. For example, 1904-01-02 becomes 86400, written
        /// as 4 big-endian bytes.
        /// </summary>
        public static byte[] ToBytes(DateTime data) {
            var baseDt = new DateTime(1904, 01, 01);
            var bytes = BitConverter.GetBytes((uint)(data - baseDt).TotalSeconds);
            Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>
        /// A track is written as its tkhd followed by its mdia, in that order.
        /// </summary>
        public static void Write_trak(CQMP4Box_trak data, BinaryWriter writer) {
            WriteBox(data, writer);
            Write_tkhd(data.tkhd, writer);
            Write_mdia(data.mdia, writer);
        }

        public static void Write_tkhd(CQMP4Box_tkhd data, BinaryWriter writer) {
            WriteBoxFull(data, writer);
            writer.Write(ToBytes(data.Creationtime));
            writer.Write(ToBytes(data.Modificationtime));
            writer.Write(ToBytes(data.TrackID));
            writer.Write(data.Reserved0);
            // Milliseconds match the movie timescale of 1000 that AddVideoStream sets in mvhd.
            writer.Write(ToBytes((uint)data.Duration.TotalMilliseconds));
            writer.Write(data.Reserved1);
            writer.Write(ToBytes(data.Layer));
            writer.Write(ToBytes(data.AlternateGroup));
            writer.Write(ToBytes(double2ushort(data.Volume)));
            writer.Write(data.Reserved2);
            writer.Write(data.Matrix);
            // Width and height are written in 16.16 fixed point, so 1920 becomes 0x07800000.
            writer.Write(ToBytes(double2uint(data.Width)));
            writer.Write(ToBytes(double2uint(data.Height)));
        }

        public static void Write_edts(CQMP4Box_edts data, BinaryWriter writer) {
            WriteBox(data, writer);
            Write_elst(data.elst, writer);
        }

        /// <summary>
        /// The entry count comes first, then each entry's three fields in big-endian order.
        /// </summary>
        public static void Write_elst(CQMP4Box_elst data, BinaryWriter writer) {
            WriteBoxFull(data, writer);
            writer.Write(ToBytes(data.EntryCount));
            foreach (var entry in data.Table) {
                writer.Write(ToBytes(entry.SegmentDuration));
                writer.Write(ToBytes(entry.MediaTime));
                writer.Write(ToBytes(entry.MediaRate));
            }
        }

        public static void Write_mdia(CQMP4Box_mdia data, BinaryWriter writer) {
            WriteBox(data, writer);
            Write_mdhd(data.mdhd, writer);
            Write_hdlr(data.hdlr, writer);
            Write_minf(data.minf, writer);
        }

        /// <summary>
        /// Writes the media header with the duration in track timescale units.
        /// </summary>
        public static void Write_mdhd(CQMP4Box_mdhd data, BinaryWriter writer) {
            WriteBoxFull(data, writer);            
            writer.Write(ToBytes(data.Creationtime));
            writer.Write(ToBytes(data.Modificationtime));
            writer.Write(ToBytes(data.TimeScale));
            // The duration is converted to units of the track's scale. For example, 2 s at
            // 1,000,000 gives 2,000,000. A uint at this scale spans about 4294 seconds.
            writer.Write(ToBytes(data.Duration, data.TimeScale));
            writer.Write(data.Language);
            writer.Write(data.PreDefined);
        }

        /// <summary>
        /// Writes the handler box: pre-defined bytes, the 4-character handler type such as "vide",
        /// reserved bytes, then the name.
        /// </summary>
        public static void Write_hdlr(CQMP4Box_hdlr data, BinaryWriter writer) {
            WriteBoxFull(data, writer);
            writer.Write(data.PreDefined);
            writer.Write(ToBytes(data.HandlerType));
            writer.Write(data.Reserved);
            writer.Write(ToBytes(data.Name));
            // ToBytes(string) adds no terminator, so this zero byte ends the handler name.
            byte z = 0;
            writer.Write(z);
        }

        /// <summary>
        /// vmhd is written only when set; AddVideoStream always sets it for the video track.
        /// </summary>
        public static void Write_minf(CQMP4Box_minf data, BinaryWriter writer) {
            WriteBox(data, writer);
            if (data.vmhd != null) {
                Write_vmhd(data.vmhd, writer);
            }            
            Write_dinf(data.dinf, writer);
            Write_stbl(data.stbl, writer);
        }

        public static void Write_vmhd(CQMP4Box_vmhd data, BinaryWriter writer) {
            WriteBoxFull(data, writer);
            writer.Write(ToBytes(data.GraphicsMode));
            writer.Write(data.OPcolor);
        }

        /// <summary>
        /// Writes the audio media header: balance in big-endian, then reserved bytes.
        /// </summary>
        public static void Write_smhd(CQMP4Box_smhd data, BinaryWriter writer) {
            WriteBoxFull(data, writer);
            writer.Write(ToBytes(data.Balance));
            writer.Write(data.Reserved);
        }

        public static void Write_dinf(CQMP4Box_dinf data, BinaryWriter writer) {
            WriteBox(data, writer);
            Write_dref(data.dref, writer);
        }

        /// <summary>
        /// The entry count is written as stored and followed by exactly one url box.
        /// </summary>
        public static void Write_dref(CQMP4Box_dref data, BinaryWriter writer) {
            WriteBoxFull(data, writer);
            writer.Write(ToBytes(data.Entries));
            Write_url(data.url, writer);
        }

        /// <summary>
        /// The url box carries only version and flags and has no body.
        /// </summary>
        public static void Write_url(CQMP4Box_url data, BinaryWriter writer) {
            WriteBoxFull(data, writer);
        }

        /// <summary>
        /// The child tables are written in a fixed order. Either chunk offset box is written only
        /// when present; the write methods fill co64 with 64-bit offsets.
        /// </summary>
        public static void Write_stbl(CQMP4Box_stbl data, BinaryWriter writer) {
            WriteBox(data, writer);
            Write_stsd(data.stsd, writer);
            Write_stts(data.stts, writer);
            Write_stss(data.stss, writer);
            Write_stsc(data.stsc, writer);
            Write_stsz(data.stsz, writer);
            if (data.stco != null) {
                Write_stco(data.stco, writer);
            }
            if (data.co64 != null) {
                Write_co64(data.co64, writer);
            }
        }

        /// <summary>
        /// Only one sample entry is written: avc1 if present, otherwise hvc1.
        /// </summary>
        public static void Write_stsd(CQMP4Box_stsd data, BinaryWriter writer) {
            WriteBoxFull(data, writer);
            writer.Write(ToBytes(data.Entries));
            if (data.avc1 != null) {
                Write_avc1(data.avc1, writer);
                return;
            }

            if (data.hvc1 != null) {
                Write_hvc1(data.hvc1, writer);
                return;
            }
        }

        /// <summary>
        /// Visual sample entry for HEVC, followed by its hvcC configuration box.
        /// </summary>
        public static void Write_hvc1(CQMP4Box_hvc1 data, BinaryWriter writer) {
            WriteBox(data, writer);
            writer.Write(data.Reserved);
            writer.Write(ToBytes(data.DataRefrenceIndex));
            writer.Write(data.PreDefined);
            writer.Write(data.Reserved1);
            writer.Write(data.PreDefined1);
            writer.Write(ToBytes(data.Width));
            writer.Write(ToBytes(data.Height));
            writer.Write(ToBytes(data.HorizontalResolution));
            writer.Write(ToBytes(data.VerticalResolution));
            writer.Write(data.Reserved2);
            writer.Write(ToBytes(data.FramesCount));

            // Fixed run of 33 zero bytes. Together with the fields around it, this must add up to
            // the size that CalculateSize set for this box.
            for (int j = 0; j < 33; j++) {
                byte _reserved = 0;
                writer.Write(_reserved);
            }

            writer.Write(data.Depth);
            writer.Write(data.PreDefined2);
            Write_hvcC(data.hvcC, writer);
        }

        /// <summary>
        /// Serializes the HEVC decoder configuration record, packing several sub-byte fields into
        /// single bytes.
        /// </summary>
        public static void Write_hvcC(CQMP4Box_hvcC data, BinaryWriter writer) {
            WriteBox(data, writer);
            writer.Write(data.configurationVersion);
            // Profile space takes the top 2 bits, the tier flag is 0x20, and profile_idc takes the
            // low 5 bits. For example, space 0, tier false and idc 1 give 0x01.
            writer.Write((byte)((data.general_profile_space << 6) + (data.general_tier_flag ? 0x20 : 0) + data.general_profile_idc));
            writer.Write(ToBytes(data.general_profile_compatibility_flags));
            long constraintFlags = data.general_constraint_indicator_flags;
            if (data.frame_only_constraint_flag) {
                // The four source and constraint flags take bits 47 to 44 of the 48-bit constraint
                // field, in the order frame-only, non-packed, interlaced, progressive.
                constraintFlags |= 0x800000000000;
            }
            if (data.non_packed_constraint_flag) {
                constraintFlags |= 0x400000000000;
            }
            if (data.interlaced_source_flag) {
                constraintFlags |= 0x200000000000;
            }
            if (data.progressive_source_flag) {
                constraintFlags |= 0x100000000000;
            }
            // The 6-byte constraint indicator field is the low 48 bits of constraintFlags.
            writer.Write(ToBytes((ulong)constraintFlags), 2, 6);
            writer.Write(data.general_level_idc);
            // 4 reserved bits sit above the 12-bit min_spatial_segmentation_idc.
            writer.Write(ToBytes((ushort)((data.reserved1 << 12) + data.min_spatial_segmentation_idc)));
            // 6 reserved bits sit above the 2-bit value; the chroma format on the next line uses
            // the same layout.
            writer.Write((byte)((data.reserved2 << 2) + data.parallelismType));
            writer.Write((byte)((data.reserved3 << 2) + data.chromaFormat));
            // 5 reserved bits sit above each 3-bit bit-depth value.
            writer.Write((byte)((data.reserved4 << 3) + data.bitDepthLumaMinus8));
            writer.Write((byte)((data.reserved5 << 3) + data.bitDepthChromaMinus8));
            writer.Write(ToBytes(data.avgFrameRate));
            // Bit packing: constantFrameRate takes 2 bits, numTemporalLayers 3, temporalIdNested 1
            // and lengthSizeMinusOne 2. For example, 0, 1, true and 3 give 8 + 4 + 3 = 0x0F.
            writer.Write((byte)((data.constantFrameRate << 6) +
                                (data.numTemporalLayers << 3) +
                                (data.temporalIdNested ? (1 << 2) : 0) + data.lengthSizeMinusOne));
            writer.Write((byte)data.NalInfos.Count);

            foreach (var nalInfo in data.NalInfos) {
                // Array header byte: completeness is bit 7, reserved is bit 6, and the low 6 bits
                // hold the NAL type. An SPS array with only completeness set gives 0x80 + 33 =
                // 0xA1.
                writer.Write((byte)((nalInfo.array_completeness ? 1 << 7 : 0) + (nalInfo.reserved ? 1 << 6 : 0) + nalInfo.nal_unit_type));
                writer.Write(ToBytes((UInt16)nalInfo.nalUnits.Count));
                foreach (var nalUnit in nalInfo.nalUnits) {
                    // Each NAL unit is preceded by its length as a big-endian ushort.
                    writer.Write(ToBytes((UInt16)nalUnit.Length));
                    writer.Write(nalUnit);
                }
            }
        }

        /// <summary>
        /// Visual sample entry for AVC, with the same field layout as Write_hvc1 and followed by
        /// avcC.
        /// </summary>
        public static void Write_avc1(CQMP4Box_avc1 data, BinaryWriter writer) {
            WriteBox(data, writer);
            writer.Write(data.Reserved);
            writer.Write(ToBytes(data.DataRefrenceIndex));
            writer.Write(data.PreDefined);
            writer.Write(data.Reserved1);
            writer.Write(data.PreDefined1);
            writer.Write(ToBytes(data.Width));
            writer.Write(ToBytes(data.Height));
            writer.Write(ToBytes(data.HorizontalResolution));
            writer.Write(ToBytes(data.VerticalResolution));
            writer.Write(data.Reserved2);
            writer.Write(ToBytes(data.FramesCount));

            for (int j = 0; j < 33; j++) {
                byte _reserved = 0;
                writer.Write(_reserved);
            }

            writer.Write(data.Depth);
            writer.Write(data.PreDefined2);
            Write_avcC(data.avcC, writer);
        }

        public static void Write_avcC(CQMP4Box_avcC data, BinaryWriter writer) {
            WriteBox(data, writer);
            writer.Write(data.ConfigurationVersion);
            writer.Write(data.AVCProfileIndication);
            writer.Write(data.AVCProfileCompatibility);
            writer.Write(data.AVCLevelIndication);
            writer.Write(data.LengthSizeMinusOne);
            writer.Write(data.NumberOfSequenceParameterSet);
            // The loops are bounded by the count fields, not by the list sizes, so each count must
            // match its list. Intranl_AddVideoCodec sets them together.
            for (int i = 0; i < data.NumberOfSequenceParameterSet; i++) {
                writer.Write(ToBytes((ushort)data.SPSs[i].Length));
                writer.Write(data.SPSs[i]);
            }

            writer.Write(data.NumberOfPictureParameterSets);
            for (int i = 0; i < data.NumberOfPictureParameterSets; i++) {
                writer.Write(ToBytes((ushort)data.PPSs[i].Length));
                writer.Write(data.PPSs[i]);
            }
        }

        public static void Write_stts(CQMP4Box_stts data, BinaryWriter writer) {
            WriteBoxFull(data, writer);
            // Entries is recomputed from the table at write time. Any value set earlier, as in
            // Close's fallback, is replaced.
            data.Entries = (uint)data.Table.Count;
            writer.Write(ToBytes(data.Entries));
            foreach (var entry in data.Table) {
                writer.Write(ToBytes(entry.Count));
                writer.Write(ToBytes(entry.Duration));
            }
        }

        public static void Write_stss(CQMP4Box_stss data, BinaryWriter writer) {
            WriteBoxFull(data, writer);
            // Sync sample numbers are written as they were added, which is already in increasing
            // order.
            data.Entries = (uint)data.Table.Count;
            writer.Write(ToBytes(data.Entries));
            foreach (var entry in data.Table) {
                writer.Write(ToBytes(entry));
            }
        }

        /// <summary>
        /// Entries is written as stored, not recomputed. The write methods keep it in step with
        /// Table.
        /// </summary>
        public static void Write_stsc(CQMP4Box_stsc data, BinaryWriter writer) {
            WriteBoxFull(data, writer);
            writer.Write(ToBytes(data.Entries));
            foreach (var entry in data.Table) {
                writer.Write(ToBytes(entry.FirstChunk));
                writer.Write(ToBytes(entry.SamplePerChunk));
                writer.Write(ToBytes(entry.SampleDescriptionID));
            }
        }

        public static void Write_stsz(CQMP4Box_stsz data, BinaryWriter writer) {
            WriteBoxFull(data, writer);
            writer.Write(ToBytes(data.SampleSize));
            // Entries is refreshed from the per-sample size list before writing. SampleSize is
            // written as stored.
            data.Entries = (uint)data.Table.Count;
            writer.Write(ToBytes(data.Entries));
            foreach (var entry in data.Table) {
                writer.Write(ToBytes(entry));
            }
        }

        public static void Write_stco(CQMP4Box_stco data, BinaryWriter writer) {
            WriteBoxFull(data, writer);
            writer.Write(ToBytes(data.Entries));
            foreach (var entry in data.Table) {
                writer.Write(ToBytes(entry));
            }
        }

        public static void Write_co64(CQMP4Box_co64 data, BinaryWriter writer) {
            WriteBoxFull(data, writer);
            // Entries is written as stored; Open and the chunk-starting writes set it from the
            // table count.
            writer.Write(ToBytes(data.Entries));
            foreach (var entry in data.Table) {
                writer.Write(ToBytes(entry));
            }
        }

        /// <summary>
        /// Seconds times scale, truncated to uint and big-endian. For example, 2.5 s at scale
        /// 1,000,000 gives 2,500,000.
        /// </summary>
        public static byte[] ToBytes(TimeSpan data, uint scale = 1) {
            byte[] bytes = BitConverter.GetBytes((uint)(data.TotalSeconds * scale));
            Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>
        /// Converts to 16.16 fixed point through the invariant-culture text form. 1.0 prints as
        /// "1", so the result is 1 &lt;&lt; 16 = 0x00010000, and 1920 gives 0x07800000.
        /// </summary>
        public static uint double2uint(double data) {
            uint result = 0x00;
            string[] expStrArr = Convert.ToString(data, CultureInfo.InvariantCulture).Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            if (expStrArr.Length == 1) {
                result = Convert.ToUInt32(expStrArr[0]) << 16;
            }

            if (expStrArr.Length == 2) {
                result = result & (Convert.ToUInt32(expStrArr[1]) & 0xFFFF);
            }
            return result;
        }

        /// <summary>
        /// The 8.8 fixed-point counterpart: 1.0 prints as "1" and gives 1 &lt;&lt; 8 = 0x0100.
        /// </summary>
        public static ushort double2ushort(double data) {
            ushort result = 0x00;
            string[] expStrArr = Convert.ToString(data, CultureInfo.InvariantCulture).Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            if (expStrArr.Length == 1) {
                result = (ushort)(Convert.ToUInt16(expStrArr[0]) << 8);
            }

            if (expStrArr.Length == 2) {
                result = (ushort)(result & (Convert.ToUInt16(expStrArr[1]) & 0xFF));
            }
            return result;
        }

        /// <summary>
        /// Records where the box starts, then writes size and type. The recorded Offset is what the
        /// in-place rewrites of moov, free and mdat seek to.
        /// </summary>
        public static void WriteBox(CQMP4Box data, BinaryWriter writer) {
            data.Offset = writer.BaseStream.Position;
            writer.Write(ToBytes(data.Size));
            writer.Write(ToBytes(data.Type));
            // A size of 1 is the marker for a 64-bit size, which follows the type.
            if (data.Size == 1) {
                writer.Write(ToBytes(data.Largesize));
            }
        }

        /// <summary>
        /// The box types are 4 ASCII characters, so this yields exactly 4 bytes for them.
        /// </summary>
        public static byte[] ToBytes(string data) {            
            return Encoding.UTF8.GetBytes(data);
        }

        /// <summary>
        /// Version goes in the top byte and flags in the low 24 bits. For example, version 1 with
        /// flags 0x000007 gives 0x01000007.
        /// </summary>
        public static void WriteBoxFull(CQMP4BoxFull data, BinaryWriter writer) {
            WriteBox(data, writer);
            int versionAndFlags = data.Flags;
            versionAndFlags |= (data.Version << 24);
            writer.Write(ToBytes((uint)versionAndFlags));
        }

        /// <summary>
        /// BitConverter follows host order; reversing it yields big-endian on little-endian hosts,
        /// which MP4 fields require. The ushort and ulong overloads below do the same.
        /// </summary>
        public static byte[] ToBytes(uint data) {
            var bytes = BitConverter.GetBytes(data);
            Array.Reverse(bytes);
            return bytes;
        }

        public static byte[] ToBytes(ushort data) {
            var bytes = BitConverter.GetBytes(data);
            Array.Reverse(bytes);
            return bytes;
        }

        public static byte[] ToBytes(ulong data) {
            var bytes = BitConverter.GetBytes(data);
            Array.Reverse(bytes);
            return bytes;
        }
    }
}
