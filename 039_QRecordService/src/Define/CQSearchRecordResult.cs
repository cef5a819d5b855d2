/*
 * Defines XML-serializable results for two searches, each a root list of groups keyed by an
 * integer ID. A record search group holds recording spans with file, begin, end and ID. An
 * old-date search group holds plain dates. Attributes map properties to XML elements and
 * attributes. Every constructor creates empty lists, so a fresh object serializes empty
 * collections rather than null ones.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;

namespace QRecordService.Define
{
    [XmlRoot("SearchRecordResult")]
    public class CQSearchRecordResult
    { 
        public CQSearchRecordResult()
        {
            Datas = new List<CQSearchRecordGroup>();
        }
        [XmlArray("Datas")]
        [XmlArrayItem("Data")]
        public List<CQSearchRecordGroup> Datas { get; set; }
    }

    public class CQSearchRecordGroup
    {
        public CQSearchRecordGroup()
        {
            Records = new List<RecordData>();
        }
        [XmlAttribute("ID")]
        public int ID { get; set; }
        [XmlArray("Records")]
        [XmlArrayItem("Record")]
        public List<RecordData> Records { get; set; }
    }

    [XmlRoot("SearchOldDateResult")]
    public class CQSearchOldDateResult
    {
        public CQSearchOldDateResult()
        {
            Datas = new List<CQSearchOldDateGroup>();
        }
        [XmlArray("Datas")]
        [XmlArrayItem("Data")]
        public List<CQSearchOldDateGroup> Datas { get; set; }
    }

    public class CQSearchOldDateGroup
    {
        public CQSearchOldDateGroup()
        {
            RecordDates = new List<DateTime>();
        }
        [XmlAttribute("ID")]
        public int ID { get; set; }
        [XmlArray("RecordDates")]
        [XmlArrayItem("RecordDate")]
        public List<DateTime> RecordDates { get; set; }
    }

    public class RecordData
    {
        public RecordData()
        { }
        public RecordData(DateTime begin , DateTime end , string file)
        {
            File = file;
            Begin = begin;
            End = end;
            if (!string.IsNullOrEmpty(File))
            {
                // The ID is the file path's bytes in the system default encoding, Base64-encoded
                // so it fits an XML attribute. The same path can therefore give different IDs
                // under different default encodings. A null or empty file leaves ID null.
                ID = Convert.ToBase64String(Encoding.Default.GetBytes(File));
            }
        }
        /// <summary>
        /// Copies the stored ID as it is instead of recomputing it from File.
        /// </summary>
        public RecordData(RecordData data)
        {
            File = data.File;
            Begin = data.Begin;
            End = data.End;
            ID = data.ID;
        }
        [XmlAttribute("File")]
        public string File { get; set; }
        [XmlAttribute("Begin")]
        public DateTime Begin { get; set; }
        [XmlAttribute("End")]
        public DateTime End { get; set; }
        [XmlAttribute("ID")]
        public string ID { get; set; }

        public override string ToString()
        {
            // Times use invariant culture with milliseconds, the same format as
            // CQMergePlayFileData.
            return string.Format("Begin: {0} End: {1} File: {2} ID: {3}", Begin.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo), this.End.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo), this.File,this.ID);
        }
    }
}
