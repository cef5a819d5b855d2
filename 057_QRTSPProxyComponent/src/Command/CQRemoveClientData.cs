/*
 * Identifies a client to remove by IP and port, with a text form of "IP:<ip> Port:<port>".
 */
using System.Xml.Serialization;

namespace QRTSPProxyComponent.Command
{
    public class CQRemoveClientData
    {
        [XmlAttribute("Port")]
        public int Port { get; set; }
        [XmlAttribute("IP")]
        public string IP { get; set; }
        public override string ToString()
        {
            return string.Format("IP:{0} Port:{1}", IP, Port);
        }
    }
}
