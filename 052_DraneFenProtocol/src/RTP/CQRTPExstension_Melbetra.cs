/*
 * Reads and writes data blocks carried in a byte stream. Each block starts with the bytes FF FE,
 * then a two-byte length, an ID byte and a payload whose first byte selects the kind. Parse walks
 * the stream from its start and turns each recognised payload into a State, TimeStamp, Trigger or
 * CameraInfo object stored in the matching property. Build goes the other way and writes one block
 * for each of State, TimeStamp and CameraInfo that is set. The nested classes share the header
 * fields through CQAVTECHData, and their default constructors preset the kind byte and, where the
 * layout is fixed, the Length that Build writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Globalization;
using DraneFen.Tool;

namespace DraneFen.Protocol.RTP
{
    public class CQRTPExstension_Melbetra : IQRTPExstension
    {
        #region Melbetra Define
        /// <summary>
        /// Common header of one block. Length counts every byte after the FF FE marker: the two
        /// length bytes, the ID byte and all of Raw.
        /// </summary>
        public class CQAVTECHData
        {
            public ushort Comment_marker
            {
                get;
                set;
            }
            public ushort Length
            {
                get;
                set;
            }
            public byte MELBETRA_ID
            {
                get;
                set;
            }

            /// <summary>
            /// Payload after the ID byte, sized Length - 3 by Parse. Its first byte is the kind
            /// that Parse switches on.
            /// </summary>
            public byte[] Raw
            {
                get;
                set;
            }
            /// <summary>
            /// Defaults match the block marker written by WriteMelbetraData: ID 15 and the 0xFFFE
            /// comment marker.
            /// </summary>
            public CQAVTECHData()
            {
                MELBETRA_ID = 15;
                Comment_marker = 0xFFFE;
            }
            /// <summary>
            /// Copies the header fields. Raw is an array, so the copy and the source share the same
            /// payload bytes.
            /// </summary>
            public CQAVTECHData(CQAVTECHData data)
            {
                MELBETRA_ID = data.MELBETRA_ID;
                Comment_marker = data.Comment_marker;
                Length = data.Length;
                Raw = data.Raw;
            }
            public override string ToString()
            {
                return string.Format("Comment_marker:{0:X2} Length:{1} MELBETRA_ID:{2}",
                    Comment_marker, Length, MELBETRA_ID);
            }
        }
        /// <summary>
        /// Kind-0 block: the kind byte followed by 14 bytes, read and written field by field in the
        /// order of the properties below.
        /// </summary>
        public class CQAVTECHData_State : CQAVTECHData
        {
            public class CQChannleData
            {
                public bool Parse(byte data)
                {
                    return true;
                }
                public byte Build()
                {
                    return 0;
                }
                public bool LiveImage
                {
                    get;
                    set;
                }
                public bool Dependent
                {
                    get;
                    set;
                }
                public byte CH
                {
                    get;
                    set;
                }
            }


            /// <summary>
            /// Keeps the parsed header, including its received Length, and sets the kind to 0.
            /// Parse fills the remaining fields itself.
            /// </summary>
            public CQAVTECHData_State(CQAVTECHData data)
                : base(data)
            {
                State_ID = 0;
            }
            public CQAVTECHData_State()
                : base()
            {
                State_ID = 0;
                // 0x12 is 18: the 2-byte length field, the ID byte and the 15-byte payload that
                // Build writes.
                Length = 0x12;
            }
            public byte State_ID
            {
                get;
                set;
            }
            public byte NumberOfClients
            {
                get;
                set;
            }
            public ushort ImageWidth
            {
                get;
                set;
            }
            public ushort ImageHeight
            {
                get;
                set;
            }
            public byte ImageQuality
            {
                get;
                set;
            }
            public byte IsNtpSync
            {
                get;
                set;
            }
            public byte Channel
            {
                get;
                set;
            }
            public byte IsRETR
            {
                get;
                set;
            }
            public byte Field
            {
                get;
                set;
            }
            public byte Unknown1
            {
                get;
                set;
            }
            public byte Unknown2
            {
                get;
                set;
            }
            public byte Format
            {
                get;
                set;
            }
            public byte Profile
            {
                get;
                set;
            }
            public override string ToString()
            {
                return string.Format("State_ID:{0} NumberOfClients:{1} ImageWidth:{2} ImageHeight:{3} ImageQuality:{4} IsNtpSync:{5} Channel:{6} IsRETR:{7} Field:{8} Unknown1:{9} Unknown2:{10} Format:{11} Profile:{12}",
                    State_ID, NumberOfClients, ImageWidth, ImageHeight, ImageQuality, IsNtpSync, Channel, IsRETR, Field, Unknown1, Unknown2, Format, Profile);
            }
        }
        /// <summary>
        /// Kind-1 block. When filled by Build(DateTime), Sec and uSec hold whole seconds and the
        /// leftover microseconds counted from m_BaseDateTime.
        /// </summary>
        public class CQAVTECHData_TimeStamp : CQAVTECHData
        {
            public byte TimeStamp_ID
            {
                get;
                set;
            }
            public uint Sec
            {
                get;
                set;
            }
            public uint uSec
            {
                get;
                set;
            }

            public CQAVTECHData_TimeStamp()
                : base()
            {
                // 0x14 is 20: three header bytes plus the kind, Sec, four zero bytes, Sec again
                // and uSec as Build writes them. Parse uses this value to tell the long layout
                // from the 9-byte one.
                Length = 0x14;
                TimeStamp_ID = 1;
            }
            public CQAVTECHData_TimeStamp(CQAVTECHData data)
                : base(data)
            {
            }
            /// <summary>
            /// Both Build(DateTime) and ToString count from this epoch.
            /// </summary>
            private DateTime m_BaseDateTime = new DateTime(1970, 1, 1);
            /// <summary>
            /// Splits the ticks since the epoch into seconds and microseconds by working on their
            /// decimal text, and returns true whenever it doesn't throw.
            /// </summary>
            public bool Build(DateTime time)
            {
                bool ret = true;

                // The subtraction ignores DateTime.Kind, so the result is relative to whatever
                // clock the argument is expressed in.
                var ts = time - m_BaseDateTime;

                string ticksString = ts.Ticks.ToString();

                // Ticks are 100-nanosecond units, so dropping the last digit leaves microseconds.
                ticksString = ticksString.Remove(ticksString.Count() - 1, 1);

                // Example: 1.5 s after the epoch is 15000000 ticks, which becomes 1500000, so uSec
                // is 500000 and Sec is 1.
                var UsecString = ticksString.Substring(ticksString.Count() - 6, 6);
                // A time less than one second after the epoch leaves SecString empty, and a time
                // before it carries a minus sign; uint.Parse rejects both.
                var SecString = ticksString.Substring(0, ticksString.Count() - 6);

                Sec = uint.Parse(SecString);
                uSec = uint.Parse(UsecString);

                return ret;
            }
            /// <summary>
            /// uSec / 1000 is integer division, so the printed time keeps only whole milliseconds.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} TimeStamp_ID:{1} Sec:{2} uSec:{3} Time:{4}",
                    base.ToString(), TimeStamp_ID, Sec, uSec, m_BaseDateTime.AddSeconds(Sec).AddMilliseconds(uSec / 1000).ToString("yyyy/MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo));
            }
        }
        /// <summary>
        /// Kind-2 block whose payload after the kind byte is ASCII text. Parse reads it, but Build
        /// writes no block for it.
        /// </summary>
        public class CQAVTECHData_Trigger : CQAVTECHData
        {
            public byte TriggerData_ID
            {
                get;
                set;
            }
            public string TriggerStr
            {
                get;
                set;
            }
            public CQAVTECHData_Trigger()
                : base()
            {
                TriggerData_ID = 2;
            }
            public CQAVTECHData_Trigger(CQAVTECHData data)
                : base(data)
            {

            }
            public override string ToString()
            {
                return string.Format("TriggerData_ID:{0} TriggerStr:{1}",
                    TriggerData_ID, TriggerStr);
            }
        }
        /// <summary>
        /// Kind-4 block carrying ASCII text, written by Build and read back by Parse.
        /// </summary>
        public class CQAVTECHData_CameraInformation : CQAVTECHData
        {
            public byte CameraInfo_ID
            {
                get;
                set;
            }
            public string CameraInfo
            {
                get;
                set;
            }
            public CQAVTECHData_CameraInformation()
                : base()
            {
                CameraInfo_ID = 4;
            }
            public CQAVTECHData_CameraInformation(CQAVTECHData data)
                : base(data)
            {

            }
            public override string ToString()
            {
                return string.Format("TriggerData_ID:{0} CameraInfo:{1}",
                    CameraInfo_ID, CameraInfo);
            }
        }
        #endregion
        #region Data
        HashSet<string> m_EventTriggers = new HashSet<string>();
        HashSet<string> m_TempTriggers = new HashSet<string>();

        public CQRTPExstension_Melbetra()
        {

        }
        #endregion
        /// <summary>
        /// Each of these four properties holds the last block of its kind that Parse found. A
        /// property keeps its value from an earlier call, or stays null, when the stream has no
        /// block of that kind.
        /// </summary>
        public CQAVTECHData_State State
        {
            get;
            set;
        }
        public CQAVTECHData_TimeStamp TimeStamp
        {
            get;
            set;
        }
        public CQAVTECHData_Trigger Trigger
        {
            get;
            set;
        }
        public CQAVTECHData_CameraInformation CameraInfo
        {
            get;
            set;
        }
        public string SaveFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Scans the whole stream from position 0. Returns false if either stream is null or a
        /// block's Length is under 3; otherwise it returns true at the end, even when no block was
        /// recognised.
        /// </summary>
        public virtual bool Parse(DateTime time, Stream data, MemoryStream keyframe)
        {
            if (data == null || keyframe == null)
            {
                return false;
            }
            data.Position = 0;
            byte[] bHead = new byte[2];
            byte[] bLength = new byte[2];
            // The stream is read two bytes at a time, so any pair other than FF FE is skipped and
            // the scan moves to the next pair.
            while (data.Position < data.Length)
            {
                data.Read(bHead, 0, bHead.Length);
                if (bHead[0] == 0xff && bHead[1] == 0xfe)
                {
                    CQAVTECHData tData = new CQAVTECHData();
                    // The length arrives high byte first, and reversing it lets BitConverter read
                    // it correctly on a little-endian host.
                    data.Read(bLength, 0, bLength.Length);
                    System.Array.Reverse(bLength);
                    tData.Length = BitConverter.ToUInt16(bLength, 0);

                    tData.MELBETRA_ID = (byte)data.ReadByte();
                    // Length includes its own two bytes and the ID byte, so a value under 3 cannot
                    // describe a block. The parse stops here instead of sizing a negative array.
                    if (tData.Length < 3)
                    {
                        return false;
                    }
                    // Example: a Length of 0x12 gives a 15-byte Raw, the size of a State payload.
                    tData.Raw = new byte[tData.Length - 3];
                    data.Read(tData.Raw, 0, tData.Raw.Length);
                    if (tData.Raw.Length == 0)
                    {
                        // A block whose Length is exactly 3 has no kind byte and is passed over.
                        continue;
                    }

                    // Reading the payload through its own reader keeps field reads from running
                    // into the next block.
                    CQBinaryReader br = new CQBinaryReader(new MemoryStream(tData.Raw));
                    var MelbeTraType = br.ReadByte();
                    switch (MelbeTraType)
                    {
                        // Kinds 3, 21 and 22, like any unlisted kind, are consumed without being
                        // stored.
                        case 3:
                            break;
                        case 21:
                            break;
                        case 22:
                            break;
                        case 0:
                            // 15 bytes are the kind byte plus the 14 field bytes read below. A
                            // shorter payload is dropped instead of being read past its end.
                            if (tData.Raw.Length < 15)
                            {
                                break;
                            }
                            // The new object replaces any earlier State, and the copied header
                            // keeps the received Length.
                            State = new CQAVTECHData_State(tData);
                            State.State_ID = MelbeTraType;
                            State.NumberOfClients = br.ReadByte();
                            State.ImageWidth = br.ReadUInt16();
                            State.ImageHeight = br.ReadUInt16();
                            State.ImageQuality = br.ReadByte();
                            State.IsNtpSync = br.ReadByte();
                            State.Channel = br.ReadByte();
                            State.IsRETR = br.ReadByte();
                            State.Field = br.ReadByte();
                            State.Unknown1 = br.ReadByte();
                            State.Unknown2 = br.ReadByte();
                            State.Format = br.ReadByte();
                            State.Profile = br.ReadByte();
                            break;
                        case 1:
                            // A Length of 0x14 means the 17-byte layout: kind, Sec, 8 skipped
                            // bytes, then uSec. Any other Length needs at least 9 bytes: kind, Sec
                            // and uSec.
                            if (tData.Raw.Length < (tData.Length == 0x14 ? 17 : 9))
                            {
                                break;
                            }
                            TimeStamp = new CQAVTECHData_TimeStamp(tData);
                            TimeStamp.TimeStamp_ID = MelbeTraType;
                            if (TimeStamp.Length == 0x14)
                            {
                                TimeStamp.Sec = br.ReadUInt32();
                                // These 8 bytes are the zero word and the repeated Sec that Build
                                // writes between Sec and uSec.
                                br.ReadBytes(4);
                                br.ReadBytes(4);
                                TimeStamp.uSec = br.ReadUInt32();
                            }
                            else
                            {
                                TimeStamp.Sec = br.ReadUInt32();
                                TimeStamp.uSec = br.ReadUInt32();
                            }
                            break;
                        case 2:
                            Trigger = new CQAVTECHData_Trigger(tData);
                            Trigger.TriggerData_ID = MelbeTraType;
                            // Starting at index 1 skips the kind byte, and Raw.Length - 2 drops
                            // the trailing NUL. Example: a Raw of kind, 'A', 'B', NUL gives "AB".
                            // Math.Max turns a 1-byte payload into an empty string instead of a
                            // negative count.
                            Trigger.TriggerStr = Encoding.ASCII.GetString(tData.Raw, 1, Math.Max(0, tData.Raw.Length - 2));
                            break;
                        case 4:
                            CameraInfo = new CQAVTECHData_CameraInformation(tData);
                            CameraInfo.CameraInfo_ID = MelbeTraType;
                            // Text is taken the same way as in the trigger case.
                            CameraInfo.CameraInfo = Encoding.ASCII.GetString(tData.Raw, 1, Math.Max(0, tData.Raw.Length - 2));
                            break;
                        default:
                            break;
                    }

                }
            }
            return true;
        }
        public int DeviceID
        {
            get;
            set;
        }
        /// <summary>
        /// Writes the 5-byte block header. Length and ID come from the object unchanged, so its
        /// Length must already match the payload that follows.
        /// </summary>
        private void WriteMelbetraData(CQBinaryWriter bw, CQAVTECHData data)
        {
            bw.Write((byte)0xFF);
            bw.Write((byte)0xFE);
            bw.Write(data.Length);
            bw.Write(data.MELBETRA_ID);
        }

        /// <summary>
        /// Writes State, then TimeStamp, then CameraInfo, skipping any that are null, and always
        /// returns true.
        /// </summary>
        public bool Build(Stream data)
        {
            bool ret = true;
            CQBinaryWriter bw = new CQBinaryWriter(data);
            if (State != null)
            {
                WriteMelbetraData(bw, State);
                // The fields go out in the order Parse reads them, so the 0x12 Length set by the
                // default constructor reads back as a 15-byte payload.
                bw.Write((byte)State.State_ID);
                bw.Write((byte)State.NumberOfClients);
                bw.Write((ushort)State.ImageWidth);
                bw.Write((ushort)State.ImageHeight);
                bw.Write((byte)State.ImageQuality);
                bw.Write((byte)State.IsNtpSync);
                bw.Write((byte)State.Channel);
                bw.Write((byte)State.IsRETR);
                bw.Write((byte)State.Field);
                bw.Write((byte)State.Unknown1);
                bw.Write((byte)State.Unknown2);
                bw.Write((byte)State.Format);
                bw.Write((byte)State.Profile);
            }
            if (TimeStamp != null)
            {
                WriteMelbetraData(bw, TimeStamp);
                bw.Write((byte)TimeStamp.TimeStamp_ID);
                bw.Write((uint)TimeStamp.Sec);

                // The zero word and the second Sec fill the 8 bytes that Parse skips when Length
                // is 0x14.
                bw.Write(new byte[4]);
                bw.Write((uint)TimeStamp.Sec);

                bw.Write((uint)TimeStamp.uSec);
            }
            if (CameraInfo != null)
            {
                // The text ends with a NUL, which Parse drops as it does the device's.
                var info = Encoding.ASCII.GetBytes(CameraInfo.CameraInfo + "\0");
                // Length counts the two length bytes, the ID, the kind byte and the text. Example:
                // "AB" becomes 3 bytes with the NUL, so Length is 7 and Parse gets a 4-byte Raw.
                CameraInfo.Length = (ushort)(info.Length + 4);
                WriteMelbetraData(bw, CameraInfo);
                bw.Write(CameraInfo.CameraInfo_ID);
                bw.Write(info);
            }
            return ret;
        }
    }
}
