/*
 * Holds one server entry as XML attributes (IP, port, source ID and name); the empty public
 * constructor lets XmlSerializer create it while reading.
 */
using System.Xml;
using System.Xml.Serialization;

namespace QRecordService.Define
{
    public class CQFOS_Server
    {
        [XmlAttribute("IP")]
        public string IP { get; set; }
        [XmlAttribute("Port")]
        public int Port { get; set; }
        [XmlAttribute("SourceID")]
        public int SourceID { get; set; }
        [XmlAttribute("Name")]
        public string Name { get; set; }
        public CQFOS_Server()
        {

        }

    }
}
