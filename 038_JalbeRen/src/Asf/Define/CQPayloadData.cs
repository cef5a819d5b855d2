/*
 * Holds a payload flags byte and the fields of one payload. The constructor creates the CQPayloads
 * instance, so Playloads is set after construction.
 */
namespace JalbeRen.Asf.Define
{
    public class CQPayloadData
    {
        public byte PayloadFlags { get; set; }
        public int NumberOfPayload
        {
            get
            {
                // Low six bits, from 0 to 63; PayloadFlags 0x83 gives 3.
                return PayloadFlags & 0x3f;
            }
        }
        public int PayloadLenghthType
        {
            get
            {
                // Top two bits; PayloadFlags 0x83 gives 2.
                return (PayloadFlags & 0xc0) >> 6;
            }
        }

        public CQPayloads Playloads { get; set; }
        public CQPayloadData()
        {
            Playloads = new CQPayloads();
        }
        public class CQPayloads
        {
            public byte StreamNumber { get; set; }
            public int MediaObjectNumber { get; set; }
            public int OffsetInfoObject { get; set; }
            public int ReplicatedDataLength { get; set; }
            public byte[] ReplicatedData { get; set; }
            public int PayloadLength { get; set; }
            public byte[] Payload { get; set; }
        }
    }


}
