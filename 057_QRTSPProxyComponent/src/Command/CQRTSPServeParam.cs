/*
 * Describes the RTSP server's listening IP and port, its credentials, and the proxies it serves,
 * written as Proxy elements under Proxys.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using DraneFen.Protocol.RTSP;
using DraneFen.Protocol.RTSP.Session;

namespace QRTSPProxyComponent.Command
{
    [XmlRoot("RTSPServeParam")]
    public class CQRTSPServeParam
    {
        [XmlAttribute("IP")]
        public string IP { get;set; }
        [XmlAttribute("Port")]
        public int  Port{get;set;}
        [XmlAttribute("Account")]
        public string Account { get; set; }
        [XmlAttribute("Password")]
        public string Password { get; set; }
        [XmlArray("Proxys"), XmlArrayItem("Proxy")]
        public List<CQRTSPPorxyParam> Proxys{get;set;}

        /// <summary>
        /// Proxys starts empty, so a document without a Proxys element still yields a usable list.
        /// </summary>
        public CQRTSPServeParam()
        {
            Proxys = new List<CQRTSPPorxyParam>();
        }
    };
}
