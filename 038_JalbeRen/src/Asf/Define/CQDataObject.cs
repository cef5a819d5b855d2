/*
 * Models a data object and the bit-packed bytes found inside its packets. Each computed property
 * masks and shifts one field out of Flags, LengthTypeFlags or PropertyFlags. Setting the byte is
 * therefore enough, and the decoded values always follow it. The plain properties hold values set
 * from outside.
 */
using System;

namespace JalbeRen.Asf.Define
{
    public class CQDataObject : CQAsfObject
    {
        public CQDataObject(CQAsfObject obj)
            : base(obj)
        {

        }
        public Guid File_ID { get; set; }
        public long TotalPacket { get; set; }
        public UInt16 Reserved { get; set; }

        public class CQErrorCorrection
        {
            public byte Flags { get; set; }
            /// <summary>
            /// Low four bits; Flags 0x82 gives 2.
            /// </summary>
            public int DataLength
            {
                get
                {
                    return Flags & 0xf;
                }
            }
            public int OpaqueDataPresent
            {
                get
                {
                    return (Flags & 0x10) >> 4;
                }
            }
            /// <summary>
            /// Bits 5 and 6, a value from 0 to 3; Flags 0x60 gives 3.
            /// </summary>
            public int LengthType
            {
                get
                {
                    return (Flags & 0x60) >> 5;
                }
            }
            /// <summary>
            /// Top bit; Flags 0x82 gives 1.
            /// </summary>
            public int Present
            {
                get
                {
                    return (Flags & 0x80) >> 7;
                }
            }
            public byte[] Data { get; set; }
        }

        public class PayloadParseInfo
        {
            public byte LengthTypeFlags { get; set; }
            public Boolean MultiPayloadsPresent
            {
                get
                {
                    // Comparing with 1 works only because the mask is the single lowest bit.
                    return (LengthTypeFlags & 0x01) == 1;
                }
            }
            /// <summary>
            /// Bits 1 and 2; LengthTypeFlags 0x06 gives 3.
            /// </summary>
            public int SequenceType
            {
                get
                {
                    return (LengthTypeFlags & 0x06) >> 1;
                }
            }
            public int PaddingLengthType
            {
                get
                {
                    return (LengthTypeFlags & 0x18) >> 3;
                }
            }
            public int PacketLengthType
            {
                get
                {
                    return (LengthTypeFlags & 0x60) >> 5;
                }
            }
            public Boolean ErrorCorrectionPresent
            {
                get
                {
                    // The shift binds tighter than ==, and a byte has eight bits, so only bit 7
                    // remains; 0x80 and 0xFF both give true.
                    return LengthTypeFlags >> 7 == 1;
                }
            }
            public byte PropertyFlags { get; set; }
            /// <summary>
            /// The four two-bit fields of PropertyFlags each range from 0 to 3. PropertyFlags 0x5D
            /// (0101 1101) gives replicated 1, offset 3, media object number 1 and stream number 1.
            /// </summary>
            public int ReplicatedDataLengthType
            {
                get
                {
                    return PropertyFlags & 0x3;
                }
            }
            public int OffsetIntoMediaObjectLengthType
            {
                get
                {
                    return (PropertyFlags & 0xc) >> 2;
                }
            }
            public int MediaObjectNumberLengthType
            {
                get
                {
                    return (PropertyFlags & 0x30) >> 4;
                }
            }
            public int StreamNumberLengthType
            {
                get
                {
                    return (PropertyFlags & 0xc0) >> 6;
                }
            }
            public int PacketLength { get; set; }
            public int Sequence { get; set; }
            public int PaddingLength { get; set; }
            public int SendTime { get; set; }
            public TimeSpan Duration { get; set; }
        }


    }



}
