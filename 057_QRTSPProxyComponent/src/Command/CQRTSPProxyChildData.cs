/*
 * Bundles a socket's SocketInformation, the form a duplicated socket takes for another process,
 * with a byte buffer and a size.
 */
using System;
using System.Net.Sockets;
using System.Xml.Serialization;

namespace QRTSPProxyComponent.Command
{
    [XmlRoot("RTSPProxyChildData")]
    public class CQRTSPProxyChildData
    {
        public CQRTSPProxyChildData()
        {
            ;
        }
        public SocketInformation SocketInfo
        {
            get;
            set;
        }
        public Byte[] Data
        {
            get;
            set;
        }
        /// <summary>
        /// Only DataSize is an XML attribute, and nothing here checks it against Data's length.
        /// </summary>
        [XmlAttribute("DataSize")]
        public int DataSize
        {
            get;
            set;
        }
    }
}
