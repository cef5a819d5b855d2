using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QRecordService.Define
{
    /// <summary>
    /// The events of one camera (ID) on one day, as SEARCHEVENTBYDAY and SEARCHEVENT answer them.
    /// </summary>
    public class CQSearchEventGroup
    {
        public CQSearchEventGroup()
        {
            Events = new List<EventData>();
        }
        [XmlAttribute("ID")]
        public int ID { get; set; }
        public DateTime Date { get; set; }
        [XmlArray("Events")]
        [XmlArrayItem("Event")]
        public List<EventData> Events { get; set; }
    }
}
