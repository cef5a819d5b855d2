/*
 * Builds the segment info element: timecode scale, title, muxing and writing application names, a
 * segment UID and a duration. CalculateSizeCore sizes all six children in declaration order and
 * passes data plus their sizes to the base.
 */
namespace JalbeRen.MKV.Define
{
    public class CQSegmentInfo : CQEbmlData
    {
        /// <summary>
        /// The element ID comes from the caller; CQSegment passes "15-49-A9-66".
        /// </summary>
        public CQSegmentInfo(string id) : base(id)
        {
            TimecodeScale = new CQEbmlData_UINT32("2A-D7-B1");
            // In Matroska this is nanoseconds per timecode unit, so 1000000 makes timecodes count
            // milliseconds.
            TimecodeScale.Value = 1000000;

            Title = new CQEbmlData_String("7B-A9");
            Title.Value = "CALROZA";

            MuxingApp = new CQEbmlData_String("4D-80");
            WritingApp = new CQEbmlData_String("57-41");
            MuxingApp.Value = WritingApp.Value = "CALROZA-mkv";

            // A fixed 16-byte value, the same on every instance this constructor builds.
            SegmentUID = new CQEbmlData_Binary("73-A4");
            SegmentUID.Value = new byte[]{
                0xEC, 0x1B, 0x80, 0xD0, 0x05, 0x06, 0x6A, 0x4A, 0x90, 0xB5, 0x30, 
                0x88, 0x7C, 0x82, 0xE6, 0xF8
            };

            // Created with no value assigned here, so it is sized as it stands unless the caller
            // sets it.
            Duration = new CQEbmlData_Double("44-89");
        }

        /// <summary>
        /// A parsed info element keeps all six children null, and sizing dereferences every one of
        /// them.
        /// </summary>
        public CQSegmentInfo(CQEbmlData data)
            : base(data)
        {
        }

        public CQEbmlData_UINT32 TimecodeScale { get; set; }
        public CQEbmlData_String Title { get; set; }
        public CQEbmlData_String MuxingApp { get; set; }
        public CQEbmlData_String WritingApp { get; set; }
        public CQEbmlData_Binary SegmentUID { get; set; }
        public CQEbmlData_Double Duration { get; set; }

        protected override void CalculateSizeCore(ulong data)
        {
            ulong s = data;

            TimecodeScale.CalculateSize();
            s += TimecodeScale.RealSize;

            Title.CalculateSize();
            s += Title.RealSize;

            MuxingApp.CalculateSize();
            s += MuxingApp.RealSize;

            WritingApp.CalculateSize();
            s += WritingApp.RealSize;

            SegmentUID.CalculateSize();
            s += SegmentUID.RealSize;

            Duration.CalculateSize();
            s += Duration.RealSize;

            base.CalculateSizeCore(s);
        }
    }
}
