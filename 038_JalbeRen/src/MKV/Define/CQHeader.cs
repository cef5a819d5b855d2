/*
 * Builds the EBML header that opens a Matroska file. Its seven children are preset to version 1,
 * read version 1, maximum ID length 4, maximum size length 8, doc type "matroska" and doc type
 * versions 2. CalculateSizeCore sizes each child in declaration order, adds its RealSize and
 * passes the sum to the base.
 */
namespace JalbeRen.MKV.Define
{
    public class CQHeader : CQEbmlData
    {
        public CQHeader()
        {
            ID = "1A-45-DF-A3";
            ForceSizeCount = 8;

            // Each child is given its EBML ID as hyphen-separated hex bytes, and then its value.
            Version = new CQEbmlData_UINT32("42-86");
            Version.Value = 1;

            ReadVersion = new CQEbmlData_UINT32("42-F7");
            ReadVersion.Value = 1;

            MaxIDLength = new CQEbmlData_UINT32("42-F2");
            MaxIDLength.Value = 4;

            MaxSizeLength = new CQEbmlData_UINT32("42-F3");
            MaxSizeLength.Value = 8;

            DocType = new CQEbmlData_String("42-82");
            DocType.Value = "matroska";

            DocTypeVersion = new CQEbmlData_UINT32("42-87");
            DocTypeVersion.Value = 2;

            DocTypeReadVersion = new CQEbmlData_UINT32("42-85");
            DocTypeReadVersion.Value = 2;
        }


        /// <summary>
        /// A header built from data keeps all seven children null until the caller assigns them.
        /// </summary>
        public CQHeader(CQEbmlData data)
            : base(data)
        {
        }

        public CQEbmlData_UINT32 Version { get; set; }
        public CQEbmlData_UINT32 ReadVersion { get; set; }
        public CQEbmlData_UINT32 MaxIDLength { get; set; }
        public CQEbmlData_UINT32 MaxSizeLength { get; set; }

        public CQEbmlData_String DocType { get; set; }
        public CQEbmlData_UINT32 DocTypeVersion { get; set; }
        public CQEbmlData_UINT32 DocTypeReadVersion { get; set; }

        /// <summary>
        /// None of the seven children is optional here; any null one throws NullReferenceException
        /// before the base is reached.
        /// </summary>
        protected override void CalculateSizeCore(ulong data)
        {
            ulong s = data;

            Version.CalculateSize();
            s += Version.RealSize;

            ReadVersion.CalculateSize();
            s += ReadVersion.RealSize;

            MaxIDLength.CalculateSize();
            s += MaxIDLength.RealSize;

            MaxSizeLength.CalculateSize();
            s += MaxSizeLength.RealSize;

            DocType.CalculateSize();
            s += DocType.RealSize;

            DocTypeVersion.CalculateSize();
            s += DocTypeVersion.RealSize;

            DocTypeReadVersion.CalculateSize();
            s += DocTypeReadVersion.RealSize;

            base.CalculateSizeCore(s);
        }
    }
}
