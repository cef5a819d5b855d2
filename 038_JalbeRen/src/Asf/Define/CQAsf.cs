/*
 * Plain data holders for objects parsed from an ASF stream: stream properties with audio and video
 * variants, per-stream bitrate records, content description strings and a simple index. Every
 * class is built from an existing CQAsfObject passed to the base constructor, and the audio and
 * video variants take a CQStreamPropertiesObject, so a general stream-properties object can be
 * wrapped once its kind is known. None of the classes parse bytes or check their values; callers
 * fill the properties. Count and length fields are stored apart from the lists, arrays and strings
 * they describe, so keeping them in step is up to the caller.
 */
using System;
using System.Collections.Generic;
using JalbeRen.Spec;

namespace JalbeRen.Asf.Define
{
    public class CQStreamPropertiesObject : CQAsfObject
    {
        /// <summary>
        /// Both constants are GUID text, while StreamType holds a Guid, so comparing the two
        /// requires parsing the string or formatting the Guid.
        /// </summary>
        public const string ASF_Audio_Media_String = "F8699E40-5B4D-11CF-A8FD-00805F5C442B";
        public const string ASF_Video_Media_String = "BC19EFC0-5B4D-11CF-A8FD-00805F5C442B";


        public Guid StreamType { get; set; }

        public Guid ErrorConnectionType { get; set; }

        public long TimeOffset { get; set; }

        public int TypeSpecDataLength { get; set; }

        public int ErrorConnectionDataLength { get; set; }

        public ushort Flags { get; set; }

        public int Resverd { get; set; }

        /// <summary>
        /// Only the base is initialised here, so StreamType and ErrorConnectionType stay Guid.Empty
        /// and the numeric fields stay 0 until a caller assigns them.
        /// </summary>
        public CQStreamPropertiesObject(CQAsfObject data)
          : base(data)
        {
        }
    } 




    public class CQStreamBitrateProperties : CQAsfObject
    {
        public class BitrateData
        {
            public ushort Flags { get; set; }
            public ushort StreamNumber { get; set; }
            public ushort Reserved { get; set; }
            public int AverageBitrate { get; set; }
        }

        /// <summary>
        /// This count is separate from BitrateDatas, and nothing here keeps it equal to
        /// BitrateDatas.Count.
        /// </summary>
        public ushort BitRecordCount { get; set; }

        public List<BitrateData>  BitrateDatas { get; set; }

        public CQStreamBitrateProperties(CQAsfObject data) : base(data)
        {
            // The list starts empty rather than null, so records can be added without a null
            // check.
            BitrateDatas = new List<BitrateData>();
        }

    }    



    /// <summary>
    /// Audio variant that holds the wave-format fields, which the WAVEFORMATEX property reassembles
    /// into a CQWAVEFORMATEX.
    /// </summary>
    public class CQStreamPropertiesObject_Audio : CQStreamPropertiesObject
    {
        //
        // Summary:
        //     Gets or sets CodeID
        public ushort CodeID { get; set; }

        //
        // Summary:
        //     Gets or sets Channels
        public ushort Channels { get; set; }

        //
        // Summary:
        //     Gets or sets SamplesPrtSecond
        public uint SamplesPrtSecond { get; set; }

        //
        // Summary:
        //     Gets or sets Average
        public uint Average { get; set; }

        //
        // Summary:
        //     Gets or sets Block_Alignment
        public ushort Block_Alignment { get; set; }

        //
        // Summary:
        //     Gets or sets BitsPerSample(8|16)
        public ushort BitsPerSample { get; set; }

        //
        // Summary:
        //     Gets or sets FormatDataSize
        public ushort FormatDataSize { get; set; }

        //
        // Summary:
        //     Gets or sets FormatData
        public byte[] FormatData { get; set; }

        //
        // Summary:
        //     Get CQWAVEFORMATEX 数据结构
        public CQWAVEFORMATEX WAVEFORMATEX
        {
            get
            {
                // Each get builds a new CQWAVEFORMATEX, so edits to the returned object never flow
                // back into these properties. FormatData is not carried across; only its length
                // goes into cbSize.
                return new CQWAVEFORMATEX
                {
                    wFormatTag = CodeID,
                    nChannels = Channels,
                    nBlockAlign = Block_Alignment,
                    nAvgBytesPerSec = Average,
                    nSamplesPerSec = SamplesPrtSecond,
                    wBitsPerSample = BitsPerSample,
                    cbSize = FormatDataSize
                };
              
            }
        }

        /// <summary>
        /// The base is built from the general stream-properties object; the audio fields start at 0
        /// and FormatData starts null.
        /// </summary>
        public CQStreamPropertiesObject_Audio(CQStreamPropertiesObject data) : base(data)
        {

        }
    }


    public class CQStreamPropertiesObject_Video : CQStreamPropertiesObject
    {
        //
        // Summary:
        //     Gets or sets Encoded_Image_Width
        public int Encoded_Image_Width { get; set; }

        //
        // Summary:
        //     Gets or sets Encoded_Image_Height
        public int Encoded_Image_Height { get; set; }

        //
        // Summary:
        //     Gets or sets Reserved_Flags
        public byte Reserved_Flags { get; set; }

        //
        // Summary:
        //     Gets or sets FormatDataSize
        public ushort FormatDataSize { get; set; }

        //
        // Summary:
        //     Gets or sets FormatData
        public CQFormatData FormatData { get; set; }

        public CQStreamPropertiesObject_Video(CQStreamPropertiesObject data) : base(data)
        {
            // FormatData is created here so its nested fields can be set directly after
            // construction.
            FormatData = new CQFormatData();
        }
        /// <summary>
        /// Image description held by the video variant; its int FormatDataSize is a separate value
        /// from the outer ushort FormatDataSize, and Codec_SpecData stays null until assigned.
        /// </summary>
        public class CQFormatData
        {
            //
            // Summary:
            //     Gets or sets FormatDataSize
            public int FormatDataSize { get; set; }

            //
            // Summary:
            //     Gets or sets Image_Width
            public int Image_Width { get; set; }

            //
            // Summary:
            //     Gets or sets Image_Height
            public int Image_Height { get; set; }

            //
            // Summary:
            //     Gets or sets Reserved
            public ushort Reserved { get; set; }

            //
            // Summary:
            //     Gets or sets BitPerPixelCount
            public ushort BitPerPixelCount { get; set; }

            //
            // Summary:
            //     Gets or sets CompressionID
            public int CompressionID { get; set; }

            //
            // Summary:
            //     Gets or sets ImageSize
            public int ImageSize { get; set; }

            //
            // Summary:
            //     Gets or sets HorPixelPerMit
            public int HorPixelPerMit { get; set; }

            //
            // Summary:
            //     Gets or sets VerPixelPerMit
            public int VerPixelPerMit { get; set; }

            //
            // Summary:
            //     Gets or sets ColorUseCount
            public int ColorUseCount { get; set; }

            //
            // Summary:
            //     Gets or sets ImportantColorCount
            public int ImportantColorCount { get; set; }

            //
            // Summary:
            //     Gets or sets Codec_SpecData
            public byte[] Codec_SpecData { get; set; }
        }
    }

    /// <summary>
    /// The five length fields are not derived from the strings and remain 0 after construction.
    /// </summary>
    public class CQContentescriptionObject : CQAsfObject
    {
        public ushort Title_Length { get; set; }

        public ushort Author_Length { get; set; }

        public ushort Copyright_Length { get; set; }

        public ushort Description_Length { get; set; }

        public ushort Rating_Length { get; set; }

        public string Title { get; set; }

        public string Author { get; set; }

        public string Copyright { get; set; }

        public string Description { get; set; }

        public string Rating { get; set; }

        public CQContentescriptionObject(CQAsfObject data) : base(data)
        {

            // The chained assignment gives all five strings the same empty value, so they read as
            // "" rather than null before being filled.
            this.Rating = this.Title = this.Description = this.Copyright = this.Author = "";
        }
    }

    public class CQSimpleIndexObject : CQAsfObject
    {
        public class Entrie
        {
            public int Packet_Number { get; set; }
            public ushort Packet_Count { get; set; }
        }

        public CQSimpleIndexObject(CQAsfObject obj) : base(obj)
        {
            // Entries starts as an empty list; EntriesCount is a separate property and is not
            // updated when entries are added.
            Entries = new List<CQSimpleIndexObject.Entrie>();
        }

        public Guid File_ID
        {
            get;
            set;
        }
        public long Interval
        {
            get;
            set;
        }
        public int MaxPacket
        {
            get;
            set;
        }
        public int EntriesCount
        {
            get;
            set;
        }

        public List<Entrie> Entries
        {
            get;
            set;
        }
    }
}
