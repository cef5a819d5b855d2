/*
 * Describes a track list and each track in it. CQTrack sums its entries. Each entry sums eight
 * fixed children plus the video or audio settings it has, and the settings sum their own children.
 * The TrackTypes value passed to the entry constructor decides which settings object exists, and
 * its number is stored in TrackType.
 */
using System.Collections.Generic;

namespace JalbeRen.MKV.Define
{
    public class CQTrack : CQEbmlData
    {
        public List<CQTrackEntry> Datas { get; set; }

        public CQTrack()
        {
            ID = "16-54-AE-6B";
            Datas = new List<CQTrackEntry>();
        }

        public CQTrack(CQEbmlData data)
            : base(data)
        {
            Datas = new List<CQTrackEntry>();
        }

        /// <summary>
        /// An empty Datas list passes data to the base unchanged.
        /// </summary>
        protected override void CalculateSizeCore(ulong data)
        {
            ulong s = data;

            for (int x = 0; x < Datas.Count; x++)
            {
                Datas[x].CalculateSize();
                s += Datas[x].RealSize;
            }

            base.CalculateSizeCore(s);
        }
    }

    public class CQTrackEntry : CQEbmlData
    {
        /// <summary>
        /// These numbers are Matroska track type codes. The constructor casts them to uint, so
        /// Audio stores 2 and Subtitle stores 17.
        /// </summary>
        public enum TrackTypes
        {
            Video = 0x01,
            Audio = 0x02,
            Complex = 0x03,
            Logo = 0x10,
            Subtitle = 0x11,
            Buttons = 0x12,
            Control = 0x13,
        }


        /// <summary>
        /// Child elements get their IDs here but no values, except TrackType; Name and FlagDefault
        /// are not created.
        /// </summary>
        public CQTrackEntry(TrackTypes type)
        {
            ID = "AE";

            TrackNumber = new CQEbmlData_UINT32("D7");
            TrackUID = new CQEbmlData_UINT32("73-C5");
            FlagLacing = new CQEbmlData_UINT32("9C");
            
            Language = new CQEbmlData_String("22-B5-9C");
            
            TrackType = new CQEbmlData_UINT32("83");
            TrackType.Value = (uint)type;

            DefaultDuration = new CQEbmlData_UINT32("23-E3-83");

            CodecID = new CQEbmlData_String("86");

            // Only Video and Audio get settings. Complex, Logo, Subtitle, Buttons and Control
            // leave both VideoSettings and AudioSettings null.
            switch (type)
            {
                case TrackTypes.Video:
                    // Video settings take their ID from this argument, while audio settings set
                    // theirs in their own constructor.
                    VideoSettings = new CQVideoSettings("E0");
                    break;
                case TrackTypes.Audio:
                    AudioSettings = new CQAudioSettings();
                    break;
            }

            CodecPrivate = new CQEbmlData_Binary("63-A2");
        }


        /// <summary>
        /// A parsed entry starts with every child null, so the eight fixed children must be
        /// assigned before sizing.
        /// </summary>
        public CQTrackEntry(CQEbmlData data)
            : base(data)
        {
        }

        /// <summary>
        /// The eight fixed children are summed unconditionally, then the settings when present. An
        /// audio entry therefore adds the eight children plus AudioSettings to data.
        /// </summary>
        protected override void CalculateSizeCore(ulong data)
        {
            ulong s = data;

            TrackNumber.CalculateSize();
            s += TrackNumber.RealSize;

            TrackUID.CalculateSize();
            s += TrackUID.RealSize;

            FlagLacing.CalculateSize();
            s += FlagLacing.RealSize;

            Language.CalculateSize();
            s += Language.RealSize;

            TrackType.CalculateSize();
            s += TrackType.RealSize;

            DefaultDuration.CalculateSize();
            s += DefaultDuration.RealSize;

            CodecID.CalculateSize();
            s += CodecID.RealSize;

            CodecPrivate.CalculateSize();
            s += CodecPrivate.RealSize;

            // These null checks make the settings optional, matching the constructor's switch on
            // the track type.
            if (VideoSettings != null)
            {
                VideoSettings.CalculateSize();
                s += VideoSettings.RealSize;
            }

            if (AudioSettings != null)
            {
                AudioSettings.CalculateSize();
                s += AudioSettings.RealSize;
            }

            base.CalculateSizeCore(s);
        }

        public CQEbmlData_UINT32 TrackNumber { get; set; }
        public CQEbmlData_UINT32 TrackUID { get; set; }
        public CQEbmlData_UINT32 FlagLacing { get; set; }
        /// <summary>
        /// Name, like FlagDefault, is never sized.
        /// </summary>
        public CQEbmlData_String Name { get; set; }
        public CQEbmlData_String Language { get; set; }
        public CQEbmlData_UINT32 TrackType { get; set; }
        public CQEbmlData_UINT32 DefaultDuration { get; set; }
        public CQEbmlData_String CodecID { get; set; }
        public CQVideoSettings VideoSettings { get; set; }
        public CQEbmlData_Binary CodecPrivate { get; set; }

        // 只有音频使用
        public CQAudioSettings AudioSettings { get; set; }
        public CQEbmlData_UINT32 FlagDefault { get; set; }
    }

    /// <summary>
    /// Video settings for a track entry, holding pixel and display dimensions; the caller supplies
    /// the ID.
    /// </summary>
    public class CQVideoSettings : CQEbmlData
    {
        public CQVideoSettings(string id)
            : base(id)
        {
            PixelWidth = new CQEbmlData_UINT32("B0");
            PixelHeight = new CQEbmlData_UINT32("BA");
            DisplayWidth = new CQEbmlData_UINT32("54-B0");
            DisplayHeight = new CQEbmlData_UINT32("54-BA");
        }


        public CQVideoSettings(CQEbmlData data)
            : base(data)
        {
        }

        public CQEbmlData_UINT32 PixelWidth { get; set; }
        public CQEbmlData_UINT32 PixelHeight { get; set; }
        public CQEbmlData_UINT32 DisplayWidth { get; set; }
        public CQEbmlData_UINT32 DisplayHeight { get; set; }
        /// <summary>
        /// DisplayUnit and FlagInterlaced are neither created by the constructor nor counted in the
        /// size.
        /// </summary>
        public CQEbmlData_UINT32 DisplayUnit { get; set; }
        public CQEbmlData_UINT32 FlagInterlaced { get; set; }

        /// <summary>
        /// Sums the four dimension children; all four must be non-null.
        /// </summary>
        protected override void CalculateSizeCore(ulong data)
        {
            ulong s = data;

            PixelWidth.CalculateSize();
            s += PixelWidth.RealSize;

            PixelHeight.CalculateSize();
            s += PixelHeight.RealSize;

            DisplayWidth.CalculateSize();
            s += DisplayWidth.RealSize;

            DisplayHeight.CalculateSize();
            s += DisplayHeight.RealSize;

            base.CalculateSizeCore(s);
        }
    }

    /// <summary>
    /// Audio settings for a track entry; unlike video settings, this class sets its own ID.
    /// </summary>
    public class CQAudioSettings : CQEbmlData
    {
        public CQAudioSettings()
        {
            ID = "E1";

            Channels = new CQEbmlData_UINT32("9F");

            SamplingFrequency = new CQEbmlData_Double("B5");

            BitDepth = new CQEbmlData_UINT32("62-64");
        }


        public CQAudioSettings(CQEbmlData data)
            : base(data)
        {
        }

        public CQEbmlData_UINT32 Channels { get; set; }
        public CQEbmlData_Double SamplingFrequency { get; set; }
        public CQEbmlData_UINT32 BitDepth { get; set; }

        /// <summary>
        /// Sizes Channels, SamplingFrequency and BitDepth in that order and passes data plus their
        /// sizes to the base.
        /// </summary>
        protected override void CalculateSizeCore(ulong data)
        {
            ulong s = data;

            Channels.CalculateSize();
            s += Channels.RealSize;

            SamplingFrequency.CalculateSize();
            s += SamplingFrequency.RealSize;

            BitDepth.CalculateSize();
            s += BitDepth.RealSize;

            base.CalculateSizeCore(s);
        }
    }
}
