/*
 * Reads an ASF file into typed records kept in this reader's fields. Open scans the top-level
 * objects as GUID-plus-size headers and sends each one to a Parse_ method, chosen by its
 * uppercased GUID string; the header object's children are scanned and dispatched the same way.
 * All parsers share the one BinaryReader, and each first seeks to its object's ContentPosition, so
 * they don't depend on where an earlier parser left the stream. The data object parser reads
 * MinPacketSize from the file properties record, so the header must be handled before it. Close
 * releases the reader.
 */
using JalbeRen.Asf.Define;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace JalbeRen.Asf
{
    public class CQWMVReader
    {
        /// <summary>
        /// Shared by every Parse_ method; it is set in Open and stays usable only until Close sets
        /// it to null.
        /// </summary>
        private BinaryReader m_Reader;
        CQHeaderObject m_HeaderObject;
        CQFilePropertiesObject m_FilePropertiesObject;
        CQCodecListObject m_CodecListObject;
        /// <summary>
        /// Recreated on each Open and gets one entry per stream properties object found in the
        /// header; the single-valued fields beside it keep whichever object of their kind was
        /// parsed last.
        /// </summary>
        List<CQStreamPropertiesObject> m_StreamPropertiesObjects;
        CQDataObject m_DataObject;
        CQSimpleIndexObject m_SimpleIndexObject;
        CQStreamBitrateProperties m_StreamBitrateProperties;
        CQContentescriptionObject m_ContentescriptionObject;
        /// <summary>
        /// Compared with Guid.ToString() after ToUpperInvariant; the default .NET format is
        /// lowercase and hyphenated with no braces, so these constants are written uppercase and
        /// hyphenated to match.
        /// </summary>
        public const string DataObjectString = "75B22636-668E-11CF-A6D9-00AA0062CE6C";
        public const string SimpleIndexObjectString = "33000890-E5B1-11CF-89F4-00A0C90349CB";
        public const string HeaderObjectString = "75B22630-668E-11CF-A6D9-00AA0062CE6C";
        public const string FilePropertiesObjectString = "8CABDCA1-A947-11CF-8EE4-00C00C205365";
        public const string CodecListObjectString = "86D15240-311D-11D0-A3A4-00A0C90348F6";
        public const string PaddingObjectString = "1806D474-CADF-4509-A4BA-9AABCB96AAE8";
        public const string StreamPropertiesObjectString = "B7DC0791-A9B7-11CF-8EE6-00C00C205365";
        public const string ScriptCommandObjectString = "1EFB1A30-0B62-11D0-A39B-00A0C90348F6";
        public const string StreamBitratePropertiesString = "7BF875CE-468D-11D1-8D82-006097C9A2B2";
        public const string ContentDescriptionObjectString = "75B22633-668E-11CF-A6D9-00AA0062CE6C";

        public bool Open(string name)
        {
            var rtb = true;
            m_Reader = new BinaryReader(File.OpenRead(name));
            m_StreamPropertiesObjects = new List<CQStreamPropertiesObject>();
            List<CQAsfObject> objs;
            // Scans the whole file, from offset 0 to its length, for top-level object headers
            // before any of them is parsed.
            Parse_ObjList(0, m_Reader.BaseStream.Length, out objs);
            foreach (var obj in objs)
            {
                var id = obj.ID.ToString().ToUpperInvariant();
                switch (id)
                {
                    case HeaderObjectString:
                        // This call must come before the child scan on the next line: it leaves
                        // the stream right after the header's 4-byte count and two reserved bytes,
                        // and the child scan begins at that position.
                        Parse_HeaderObject(obj, out m_HeaderObject);
                        List<CQAsfObject> a1;
                        // obj.Size is passed as the absolute end position of the child scan. This
                        // scan moves the stream, but the outer loop is unaffected because each
                        // later parser seeks to its own ContentPosition.
                        Parse_ObjList(m_Reader.BaseStream.Position, obj.Size, out a1);
                        foreach (var a2 in a1)
                        {
                            var id1 = a2.ID.ToString().ToUpperInvariant();
                            switch (id1)
                            {
                                case FilePropertiesObjectString:
                                    Parse_FilePropertiesObject(a2, out m_FilePropertiesObject);
                                    break;
                                case CodecListObjectString:
                                    Parse_CodecListObject(a2, out m_CodecListObject);
                                    break;
                                case StreamPropertiesObjectString:
                                    CQStreamPropertiesObject streamProperties;
                                    Parse_StreamPropertiesObject(a2, out streamProperties);
                                    // Unlike the other header children, stream properties objects
                                    // are collected, one per stream.
                                    m_StreamPropertiesObjects.Add(streamProperties);
                                    break;
                                case StreamBitratePropertiesString:
                                    Parse_StreamBitrateProperties(a2, out m_StreamBitrateProperties);
                                    break;
                                case ContentDescriptionObjectString:
                                    Parse_ContentDescriptionObject(a2, out m_ContentescriptionObject);
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    case DataObjectString:
                        // Needs m_FilePropertiesObject to be set already, which happens only if a
                        // header object containing file properties came earlier in this loop.
                        Parse_DataObject(obj, out m_DataObject);
                        break;
                    case SimpleIndexObjectString:
                        Parse_SimpleIndexObject(obj, out m_SimpleIndexObject);
                        break;
                    // Any other ID, including padding, is skipped without reading its body.
                    default:
                        break;
                }
            }
            // Always true; rtb is never changed, and read errors surface as exceptions.
            return rtb;
        }
        /// <summary>
        /// Collects object headers between begin_pos and end_pos; only headers are read here, and
        /// bodies are parsed later from the recorded positions.
        /// </summary>
        private bool Parse_ObjList(long begin_pos, long end_pos, out List<CQAsfObject> objs)
        {
            var rtb = true;
            objs = new List<CQAsfObject>();
            m_Reader.BaseStream.Position = begin_pos;
            // Continues only while more than 24 bytes (16-byte GUID plus 8-byte size) remain
            // before end_pos; with end_pos 1000, a header is read at position 975 but not at 976.
            while (m_Reader.BaseStream.Position < (end_pos - 24))
            {
                CQAsfObject a;
                Parse_AsfObj(out a);
                // A declared size below CQAsfObject_ReadSize ends the scan, and that object is not
                // added.
                if (a.Size < CQAsfObject.CQAsfObject_ReadSize)
                {
                    break;
                }
                objs.Add(a);
                // Parse_AsfObj left the stream at ContentPosition, so the next header is looked
                // for HeaderSize bytes past the content start.
                m_Reader.BaseStream.Position += a.HeaderSize;
            }
            return rtb;
        }
        /// <summary>
        /// Reads a 24-byte object header and records the offsets before it (ObjPosition) and after
        /// it (ContentPosition = ObjPosition + 24).
        /// </summary>
        private bool Parse_AsfObj(out CQAsfObject data)
        {
            var rtb = true;
            data = new CQAsfObject();
            data.ObjPosition = m_Reader.BaseStream.Position;
            // The Guid(byte[]) constructor reads the first three groups little-endian, which
            // matches how ASF stores GUIDs, so ToString gives the hyphenated form used in the
            // constants.
            data.ID = new Guid(m_Reader.ReadBytes(16));
            data.Size = m_Reader.ReadInt64();
            data.ContentPosition = m_Reader.BaseStream.Position;
            return rtb;
        }
        /// <summary>
        /// Clamps count to the bytes left in the stream: at length 100 and position 90, a count of
        /// 16 reads 10 bytes. If the position is past the end, remaining is 0 and nothing is read.
        /// </summary>
        private byte[] ReadBytesInStream(int count)
        {
            long remaining = Math.Max(0, m_Reader.BaseStream.Length - m_Reader.BaseStream.Position);
            return m_Reader.ReadBytes(count > remaining ? (int)remaining : count);
        }
        /// <summary>
        /// Reads only the fixed fields (an int32 and two bytes); the child objects are scanned
        /// separately by Open.
        /// </summary>
        private bool Parse_HeaderObject(CQAsfObject obj, out CQHeaderObject data)
        {
            var rtb = true;
            data = new CQHeaderObject(obj);
            m_Reader.BaseStream.Position = obj.ContentPosition;
            data.Number_of_HeaderObjects = m_Reader.ReadInt32();
            data.Reserved1 = m_Reader.ReadByte();
            data.Reserved2 = m_Reader.ReadByte();
            return rtb;
        }
        /// <summary>
        /// Reads 80 bytes of fixed fields in order: GUID, five int64 values shown as size, date,
        /// packet count and three spans, then four int32 values.
        /// </summary>
        public bool Parse_FilePropertiesObject(CQAsfObject obj, out CQFilePropertiesObject data)
        {
            var rtb = true;
            data = new CQFilePropertiesObject(obj);
            m_Reader.BaseStream.Position = obj.ContentPosition;
            data.File_ID = new Guid(m_Reader.ReadBytes(16));
            data.File_Size = m_Reader.ReadInt64();
            // The raw value is taken as ticks counted from year 1, and shifting it by 1600 years
            // makes it count from 1601 instead.
            data.CreationDateTime = new DateTime(m_Reader.ReadInt64()).AddYears(1600);
            data.Packets = m_Reader.ReadInt64();
            // These three values become TimeSpans directly, so each is treated as a count of
            // 100-nanosecond ticks.
            data.Duration = new TimeSpan(m_Reader.ReadInt64());
            data.SendDuration = new TimeSpan(m_Reader.ReadInt64());
            data.Preroll = new TimeSpan(m_Reader.ReadInt64());
            data.Flags = m_Reader.ReadInt32();
            data.MinPacketSize = m_Reader.ReadInt32();
            data.MaxPacketSize = m_Reader.ReadInt32();
            data.MaxBitrate = m_Reader.ReadInt32();
            return rtb;
        }
        /// <summary>
        /// Reads a reserved GUID and a count, then that many variable-length entries, each read
        /// right after the previous one.
        /// </summary>
        private bool Parse_CodecListObject(CQAsfObject obj, out CQCodecListObject data)
        {
            var rtb = true;
            data = new CQCodecListObject(obj);
            m_Reader.BaseStream.Position = obj.ContentPosition;
            data.Reserved = new Guid(m_Reader.ReadBytes(16));
            data.CodecEntriesCount = m_Reader.ReadInt32();
            for (var i = 0; i < data.CodecEntriesCount; i++)
            {
                CQCodecListObject.Entrie e = new CQCodecListObject.Entrie();
                e.Type = m_Reader.ReadUInt16();
                e.NameLength = m_Reader.ReadUInt16();
                // The name length is taken in UTF-16 characters, so it is doubled to get bytes: a
                // length of 5 reads 10 bytes.
                e.Name = Encoding.Unicode.GetString(ReadBytesInStream(e.NameLength * 2));
                // Null characters, such as a terminator counted in the length, are removed from
                // the decoded text.
                e.Name = e.Name.Replace("\0", "");
                e.DescriptionLength = m_Reader.ReadUInt16();
                e.Description = Encoding.Unicode.GetString(ReadBytesInStream(e.DescriptionLength * 2));
                e.Description = e.Description.Replace("\0", "");
                e.InformationLength = m_Reader.ReadUInt16();
                // Unlike the two strings above, the information length is used as a byte count as
                // it stands.
                e.Information = ReadBytesInStream(e.InformationLength);
                data.Entries.Add(e);
            }
            return rtb;
        }
        /// <summary>
        /// Reads 54 bytes of common fields, then type-specific data that starts right after the
        /// reserved int32, chosen by the stream type GUID.
        /// </summary>
        private bool Parse_StreamPropertiesObject(CQAsfObject obj, out CQStreamPropertiesObject data)
        {
            var rtb = true;
            data = new CQStreamPropertiesObject(obj);
            m_Reader.BaseStream.Position = obj.ContentPosition;
            data.StreamType = new Guid(m_Reader.ReadBytes(16));
            data.ErrorConnectionType = new Guid(m_Reader.ReadBytes(16));
            data.TimeOffset = m_Reader.ReadInt64();
            data.TypeSpecDataLength = m_Reader.ReadInt32();
            data.ErrorConnectionDataLength = m_Reader.ReadInt32();
            data.Flags = m_Reader.ReadUInt16();
            data.Resverd = m_Reader.ReadInt32();
            switch (data.StreamType.ToString().ToUpperInvariant())
            {
                // Audio layout: 18 bytes of format fields, followed by FormatDataSize bytes of
                // extra format data.
                case "F8699E40-5B4D-11CF-A8FD-00805F5C442B":
                    CQStreamPropertiesObject_Audio audio = new CQStreamPropertiesObject_Audio(data);
                    audio.CodeID = m_Reader.ReadUInt16();
                    audio.Channels = m_Reader.ReadUInt16();
                    audio.SamplesPrtSecond = m_Reader.ReadUInt32();
                    audio.Average = m_Reader.ReadUInt32();
                    audio.Block_Alignment = m_Reader.ReadUInt16();
                    audio.BitsPerSample = m_Reader.ReadUInt16();
                    audio.FormatDataSize = m_Reader.ReadUInt16();
                    audio.FormatData = ReadBytesInStream(audio.FormatDataSize);
                    break;
                // Video layout: two int32 sizes, a flag byte and a uint16 size, then a 40-byte
                // image header whose own size field counts those 40 bytes.
                case "BC19EFC0-5B4D-11CF-A8FD-00805F5C442B":
                    CQStreamPropertiesObject_Video video = new CQStreamPropertiesObject_Video(data);
                    video.Encoded_Image_Width = m_Reader.ReadInt32();
                    video.Encoded_Image_Height = m_Reader.ReadInt32();
                    video.Reserved_Flags = m_Reader.ReadByte();
                    video.FormatDataSize = m_Reader.ReadUInt16();
                    video.FormatData.FormatDataSize = m_Reader.ReadInt32();
                    video.FormatData.Image_Width = m_Reader.ReadInt32();
                    video.FormatData.Image_Height = m_Reader.ReadInt32();
                    video.FormatData.Reserved = m_Reader.ReadUInt16();
                    video.FormatData.BitPerPixelCount = m_Reader.ReadUInt16();
                    video.FormatData.CompressionID = m_Reader.ReadInt32();
                    video.FormatData.ImageSize = m_Reader.ReadInt32();
                    video.FormatData.HorPixelPerMit = m_Reader.ReadInt32();
                    video.FormatData.VerPixelPerMit = m_Reader.ReadInt32();
                    video.FormatData.ColorUseCount = m_Reader.ReadInt32();
                    video.FormatData.ImportantColorCount = m_Reader.ReadInt32();
                    // Subtracting the 40 image-header bytes already read leaves the codec data: an
                    // inner size of 52 reads 12 more bytes.
                    video.FormatData.Codec_SpecData = ReadBytesInStream(video.FormatData.FormatDataSize - 40);
                    break;

                // For any other stream type, no type-specific data is read.
                default: break;
            }

            return rtb;
        }
        /// <summary>
        /// Reads a uint16 record count, then 6 bytes per record (uint16 flags, int32 average
        /// bitrate); a count of 2 consumes 12 bytes.
        /// </summary>
        private bool Parse_StreamBitrateProperties(CQAsfObject obj, out CQStreamBitrateProperties data)
        {
            var rtb = true;
            data = new CQStreamBitrateProperties(obj);
            m_Reader.BaseStream.Position = obj.ContentPosition;
            data.BitRecordCount = m_Reader.ReadUInt16();
            for (int i = 0; i < data.BitRecordCount; i++)
            {
                CQStreamBitrateProperties.BitrateData bd = new CQStreamBitrateProperties.BitrateData();
                bd.Flags = m_Reader.ReadUInt16();
                bd.AverageBitrate = m_Reader.ReadInt32();
                data.BitrateDatas.Add(bd);
            }
            return rtb;
        }
        /// <summary>
        /// Reads all five lengths first and then the five UTF-16 strings in the same order.
        /// </summary>
        private bool Parse_ContentDescriptionObject(CQAsfObject obj, out CQContentescriptionObject data)
        {
            var rtb = true;
            data = new CQContentescriptionObject(obj);
            m_Reader.BaseStream.Position = obj.ContentPosition;
            data.Title_Length = m_Reader.ReadUInt16();
            data.Author_Length = m_Reader.ReadUInt16();
            data.Copyright_Length = m_Reader.ReadUInt16();
            data.Description_Length = m_Reader.ReadUInt16();
            data.Rating_Length = m_Reader.ReadUInt16();
            // Here the lengths are passed on as byte counts, not doubled as in the codec list, and
            // no null characters are removed from the result.
            data.Title = Encoding.Unicode.GetString(ReadBytesInStream(data.Title_Length));
            data.Author = Encoding.Unicode.GetString(ReadBytesInStream(data.Author_Length));
            data.Copyright = Encoding.Unicode.GetString(ReadBytesInStream(data.Copyright_Length));
            data.Description = Encoding.Unicode.GetString(ReadBytesInStream(data.Description_Length));
            data.Rating = Encoding.Unicode.GetString(ReadBytesInStream(data.Rating_Length));
            return rtb;
        }
        /// <summary>
        /// Reads the data object's fixed fields, then walks TotalPacket packets, taking each packet
        /// as MinPacketSize bytes long.
        /// </summary>
        private bool Parse_DataObject(CQAsfObject obj, out CQDataObject data)
        {
            var rtb = true;
            data = new CQDataObject(obj);
            m_Reader.BaseStream.Position = obj.ContentPosition;
            data.File_ID = new Guid(m_Reader.ReadBytes(16));
            data.TotalPacket = m_Reader.ReadInt64();
            data.Reserved = m_Reader.ReadUInt16();
            for (var i = 0; i < data.TotalPacket; i++)
            {
                // Saved so the stream can be moved to the next packet at the end of this
                // iteration, however much of this packet was read.
                var packetStart = m_Reader.BaseStream.Position;
                var ec = new CQDataObject.CQErrorCorrection();
                ec.Flags = m_Reader.ReadByte();
                ec.Data = ReadBytesInStream(ec.DataLength);
                // The payload parsing fields below are read only when the error correction flag
                // byte is nonzero.
                if (ec.Flags > 0)
                {
                    var p = new CQDataObject.PayloadParseInfo();
                    p.LengthTypeFlags = m_Reader.ReadByte();
                    p.PropertyFlags = m_Reader.ReadByte();
                    // Each of these fields is 0, 1, 2 or 4 bytes wide, depending on the
                    // length-type code passed to GetLengthFromType.
                    p.PacketLength = GetLengthFromType(p.PacketLengthType);
                    p.Sequence = GetLengthFromType(p.SequenceType);
                    p.PaddingLength = GetLengthFromType(p.PaddingLengthType);
                    p.SendTime = m_Reader.ReadInt32();
                    // The 16-bit value is read as a number of seconds.
                    p.Duration = TimeSpan.FromSeconds(m_Reader.ReadInt16());

                    var pd = new CQPayloadData();
                    // Only one payload is read per packet; anything after it is skipped by the
                    // seek at the end of the loop.
                    pd.PayloadFlags = m_Reader.ReadByte();
                    pd.Playloads.StreamNumber = m_Reader.ReadByte();
                    pd.Playloads.MediaObjectNumber = GetLengthFromType(p.MediaObjectNumberLengthType);
                    pd.Playloads.OffsetInfoObject = GetLengthFromType(p.OffsetIntoMediaObjectLengthType);
                    pd.Playloads.ReplicatedDataLength = GetLengthFromType(p.ReplicatedDataLengthType);
                    pd.Playloads.ReplicatedData = ReadBytesInStream(pd.Playloads.ReplicatedDataLength);
                    pd.Playloads.PayloadLength = GetLengthFromType(pd.PayloadLenghthType);
                    pd.Playloads.Payload = ReadBytesInStream(pd.Playloads.PayloadLength);
                }
                // Moves to the next packet's start: with MinPacketSize 3200, a packet starting at
                // 5000 is followed by one at 8200.
                m_Reader.BaseStream.Position = packetStart + m_FilePropertiesObject.MinPacketSize;
            }
            return rtb;
        }
        /// <summary>
        /// Maps a 2-bit length-type code to a field width and reads that field: 1 reads a byte, 2
        /// reads a uint16 and 3 reads 4 bytes.
        /// </summary>
        int GetLengthFromType(int type)
        {
            int ret = 0;
            switch (type)
            {
                case 1:
                    ret = m_Reader.ReadByte();
                    break;
                case 2:
                    ret = m_Reader.ReadUInt16();
                    break;
                case 3:
                    ret = m_Reader.ReadInt32();
                    break;
                // Code 0, or any other value, reads nothing and gives 0, so the stream stays where
                // it was.
                default: break;
            }
            return ret;
        }
        /// <summary>
        /// Reads a GUID, an int64 interval, two int32 values, then EntriesCount entries of 6 bytes
        /// each (int32 packet number, uint16 count).
        /// </summary>
        private bool Parse_SimpleIndexObject(CQAsfObject obj, out CQSimpleIndexObject data)
        {
            var rtb = true;
            data = new CQSimpleIndexObject(obj);
            m_Reader.BaseStream.Position = obj.ContentPosition;
            data.File_ID = new Guid(m_Reader.ReadBytes(16));
            data.Interval = m_Reader.ReadInt64();
            data.MaxPacket = m_Reader.ReadInt32();
            data.EntriesCount = m_Reader.ReadInt32();
            for (int i = 0; i < data.EntriesCount; i++)
            {
                var e = new CQSimpleIndexObject.Entrie();
                e.Packet_Number = m_Reader.ReadInt32();
                e.Packet_Count = m_Reader.ReadUInt16();
                data.Entries.Add(e);
            }
            return rtb;
        }
        /// <summary>
        /// Closing the BinaryReader also closes the file stream under it. The field is then set to
        /// null, so a second call does nothing.
        /// </summary>
        public bool Close()
        {
            var rtb = true;
            if (m_Reader != null)
            {
                m_Reader.Close();
                m_Reader = null;
            }
            return rtb;
        }
    }
}
