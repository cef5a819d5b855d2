using System.Collections.Generic;
using System.Linq;

namespace JalbeRen.MP4.Define
{
    /// <summary>
    /// The fields that avc1 and hvc1 sample entries share, in the order the writer puts them out:
    /// 78 bytes, where the 32-byte compressor name and the high byte of the depth are 33 zero bytes
    /// and Depth is its low byte.
    /// </summary>
    public class CQMP4Box_VisualSample : CQMP4Box
    {
        /// <summary>
        /// Defaults for a new entry. The arrays must keep these lengths, because CalculatePayload
        /// counts the arrays by length and the writer puts them out as they are.
        /// </summary>
        protected CQMP4Box_VisualSample(string type)
            : base(type)
        {
            Reserved = new byte[6];
            DataRefrenceIndex = 1;
            PreDefined = new byte[2];
            Reserved1 = new byte[2];
            PreDefined1 = new byte[12];
            // 0x00480000 is 72.0 in 16.16 fixed point, for both resolutions.
            HorizontalResolution = VerticalResolution = 0x00480000;
            Reserved2 = new byte[4];
            FramesCount = 1;
            CompressorName = "";
            // 0x18 is 24.
            Depth = 0x18;
            // FF FF reads as -1 as a signed 16-bit value.
            PreDefined2 = new byte[] { 0xFF, 0xFF };
        }

        /// <summary>
        /// Leaves every array and the name unset, so whoever fills this entry must set them before
        /// CalculatePayload dereferences them.
        /// </summary>
        protected CQMP4Box_VisualSample(CQMP4Box box)
            : base(box)
        {
        }

        public byte[] Reserved { get; set; }
        public ushort DataRefrenceIndex { get; set; }
        public byte[] PreDefined { get; set; }
        public byte[] Reserved1 { get; set; }
        public byte[] PreDefined1 { get; set; }
        public ushort Width { get; set; }
        public ushort Height { get; set; }
        public uint HorizontalResolution { get; set; }
        public uint VerticalResolution { get; set; }
        public byte[] Reserved2 { get; set; }
        public ushort FramesCount { get; set; }
        public string CompressorName { get; set; }
        public byte Depth { get; set; }
        public byte[] PreDefined2 { get; set; }

        protected override ulong CalculatePayload()
        {
            // The name is always counted as 32 bytes, whatever CompressorName holds. With the
            // default arrays this is 6+2+2+2+12+2+2+4+4+4+2+33+1+2 = 78.
            return (ulong)(Reserved.Length + 2 + PreDefined.Length + Reserved1.Length + PreDefined1.Length
                + 2 + 2 + 4 + 4 + Reserved2.Length + 2 + 33 + 1 + PreDefined2.Length);
        }
    }

    /// <summary>
    /// AVC sample entry. A new one already carries an empty avcC.
    /// </summary>
    public class CQMP4Box_avc1 : CQMP4Box_VisualSample
    {
        public CQMP4Box_avc1()
            : base("avc1")
        {
            // Only the avc1 entry builds its configuration box here; hvc1 leaves hvcC for the
            // caller to set.
            avcC = new CQMP4Box_avcC();
        }

        public CQMP4Box_avc1(CQMP4Box box)
            : base(box)
        {
        }

        public CQMP4Box_avcC avcC { get; set; }

        protected override ulong CalculatePayload()
        {
            // The 78 shared bytes plus the whole avcC box.
            return base.CalculatePayload() + SizeOf(avcC);
        }
    }

    public class CQMP4Box_hvc1 : CQMP4Box_VisualSample
    {
        public CQMP4Box_hvc1()
            : base("hvc1")
        {
        }

        public CQMP4Box_hvc1(CQMP4Box box)
            : base(box)
        {
        }

        public CQMP4Box_hvcC hvcC { get; set; }

        protected override ulong CalculatePayload()
        {
            return base.CalculatePayload() + SizeOf(hvcC);
        }
    }

    /// <summary>
    /// AVC decoder configuration: profile and level, the NAL length size and the parameter sets.
    /// </summary>
    public class CQMP4Box_avcC : CQMP4Box
    {
        public CQMP4Box_avcC()
            : base("avcC")
        {
            SPSs = new List<byte[]>();
            PPSs = new List<byte[]>();
        }

        public CQMP4Box_avcC(CQMP4Box box)
            : base(box)
        {
            SPSs = new List<byte[]>();
            PPSs = new List<byte[]>();
        }

        public byte ConfigurationVersion { get; set; }
        public byte AVCProfileIndication { get; set; }
        public byte AVCProfileCompatibility { get; set; }
        public byte AVCLevelIndication { get; set; }
        public byte LengthSizeMinusOne { get; set; }
        public byte NumberOfSequenceParameterSet { get; set; }
        public byte NumberOfPictureParameterSets { get; set; }
        public List<byte[]> SPSs { get; set; }
        public List<byte[]> PPSs { get; set; }

        /// <summary>
        /// The lists are new, but the byte arrays in them are the same objects as in data, so
        /// changing a parameter set's bytes shows in both boxes.
        /// </summary>
        public void Copy(CQMP4Box_avcC data)
        {
            ConfigurationVersion = data.ConfigurationVersion;
            AVCProfileIndication = data.AVCProfileIndication;
            AVCProfileCompatibility = data.AVCProfileCompatibility;
            AVCLevelIndication = data.AVCLevelIndication;
            LengthSizeMinusOne = data.LengthSizeMinusOne;
            NumberOfSequenceParameterSet = data.NumberOfSequenceParameterSet;
            NumberOfPictureParameterSets = data.NumberOfPictureParameterSets;
            SPSs = new List<byte[]>(data.SPSs);
            PPSs = new List<byte[]>(data.PPSs);
        }

        protected override ulong CalculatePayload()
        {
            // The counts, not the lists, drive what the writer puts out.
            ulong s = 6 + 1;
            // The 6 fixed bytes run from the version to the SPS count, and the 1 is the PPS count.
            // Each unit adds a 2-byte length. Take stops at the list's end, so a count above the
            // list size counts only what exists, and extra list items are not counted. With one
            // 25-byte SPS and one 4-byte PPS: 7 + 27 + 6 = 40.
            s += (ulong)SPSs.Take(NumberOfSequenceParameterSet).Sum(x => 2 + x.Length);
            s += (ulong)PPSs.Take(NumberOfPictureParameterSets).Sum(x => 2 + x.Length);
            return s;
        }
    }

    /// <summary>
    /// HEVC decoder configuration: 23 bytes of profile, tier, level and format fields, then the
    /// arrays of VPS, SPS and PPS units.
    /// </summary>
    public class CQMP4Box_hvcC : CQMP4Box
    {
        /// <summary>
        /// One array of NAL units that share nal_unit_type.
        /// </summary>
        public class CQNalInfo
        {
            public CQNalInfo()
            {
                nalUnits = new List<byte[]>();
            }

            public bool array_completeness { get; set; }
            public bool reserved { get; set; }
            public int nal_unit_type { get; set; }
            public List<byte[]> nalUnits { get; set; }
        }

        public CQMP4Box_hvcC()
            : base("hvcC")
        {
            NalInfos = new List<CQNalInfo>();
        }

        public CQMP4Box_hvcC(CQMP4Box box)
            : base(box)
        {
            NalInfos = new List<CQNalInfo>();
        }

        public byte configurationVersion { get; set; }
        public int general_profile_space { get; set; }
        public bool general_tier_flag { get; set; }
        public int general_profile_idc { get; set; }
        public uint general_profile_compatibility_flags { get; set; }
        public long general_constraint_indicator_flags { get; set; }
        public bool frame_only_constraint_flag { get; set; }
        public bool non_packed_constraint_flag { get; set; }
        public bool interlaced_source_flag { get; set; }
        public bool progressive_source_flag { get; set; }
        public byte general_level_idc { get; set; }
        public int reserved1 { get; set; }
        public int min_spatial_segmentation_idc { get; set; }
        public int reserved2 { get; set; }
        public int parallelismType { get; set; }
        public int reserved3 { get; set; }
        public int chromaFormat { get; set; }
        public int reserved4 { get; set; }
        public int bitDepthLumaMinus8 { get; set; }
        public int reserved5 { get; set; }
        public int bitDepthChromaMinus8 { get; set; }
        public ushort avgFrameRate { get; set; }
        public int constantFrameRate { get; set; }
        public int numTemporalLayers { get; set; }
        public bool temporalIdNested { get; set; }
        public int lengthSizeMinusOne { get; set; }
        public List<CQNalInfo> NalInfos { get; set; }

        protected override ulong CalculatePayload()
        {
            // 23 fixed bytes. Each array adds 3 bytes (type byte and 2-byte unit count), and each
            // unit adds a 2-byte length. With three arrays of one 24-, 40- and 7-byte unit: 23 + 9
            // + 26 + 42 + 9 = 109.
            ulong s = 23;
            foreach (var info in NalInfos)
            {
                s += 3 + (ulong)info.nalUnits.Sum(x => 2 + x.Length);
            }
            return s;
        }
    }

    /// <summary>
    /// AAC audio sample entry; read only.
    /// </summary>
    public class CQMP4Box_mp4a : CQMP4Box
    {
        /// <summary>
        /// Only built from a parsed box; none of its arrays is set here.
        /// </summary>
        public CQMP4Box_mp4a(CQMP4Box box)
            : base(box)
        {
        }

        public byte[] Reserved1 { get; set; }
        public ushort DataReferenceIndex { get; set; }
        public byte[] Reserved2 { get; set; }
        public ushort NumberOfchannel { get; set; }
        public ushort SampleSize { get; set; }
        public byte[] PreDefined { get; set; }
        public byte[] Reserved3 { get; set; }
        public uint SampleRate { get; set; }
        public CQMP4Box_esds esds { get; set; }
    }

    /// <summary>
    /// Elementary stream descriptor of an mp4a entry, as its three tagged parts.
    /// </summary>
    public class CQMP4Box_esds : CQMP4BoxFull
    {
        public class CQDetailedInformation
        {
            public byte[] Unknow { get; set; }
            public byte TagSize { get; set; }
            public ushort ES_ID { get; set; }
        }

        public class CQDecoderConfigDescriptor
        {
            public byte[] Unknow { get; set; }
            public byte TagSize { get; set; }
            public byte ObjectType { get; set; }
            public byte StreamType { get; set; }
            public byte UpStream { get; set; }
            public byte Reserved { get; set; }
            public byte[] BufferSizeDB { get; set; }
            public uint MaxBitrate { get; set; }
            public uint AvgBitrate { get; set; }
        }

        public class CQAudioDecoderSpecificInfo
        {
            public byte[] Unknow { get; set; }
            public byte TagSize { get; set; }
            public byte AudioObjectType { get; set; }
            public byte SamplingFrequencyIndex { get; set; }
            public byte ChannelConfiguration { get; set; }
            public byte CPConfig { get; set; }
            public byte DirectMapping { get; set; }
        }

        public CQMP4Box_esds(CQMP4Box box)
            : base(box)
        {
        }

        public CQDetailedInformation DetailedInformation { get; set; }
        public CQDecoderConfigDescriptor DecoderConfigDescriptor { get; set; }
        public CQAudioDecoderSpecificInfo AudioDecoderSpecificInfo { get; set; }
    }
}
