using System.Xml.Serialization;

namespace QRTSPProxyComponent.Command
{
    /// <summary>
    /// A command to the proxy process (058), as base64 XML: its start command and each line of its standard input.
    /// </summary>
    [XmlRoot("RTSPProxyCommand")]
    public class CQRTSPProxyCommand
    {
        /// <summary>
        /// Open comes first: the start command that 040 sends sets no type.
        /// </summary>
        public enum CommmandTypes
        {
            Open,
            AddClient,
            RemoveClient
        }
        [XmlAttribute("CommandType")]
        public CommmandTypes CommandType { get; set; }
        /// <summary>
        /// Open: the NVR to proxy.
        /// </summary>
        public CQRTSPPorxyParam_NVR Param_NVR { get; set; }
        /// <summary>
        /// AddClient: the client's connection and the request read of it.
        /// </summary>
        public CQRTSPProxyChildData ChildData { get; set; }
        /// <summary>
        /// RemoveClient: the client to drop.
        /// </summary>
        public CQRemoveClientData RemoveClientData { get; set; }
        public override string ToString()
        {
            return string.Format("CommandType:{0} Param_NVR:{1} RemoveClientData:{2}", CommandType, Param_NVR != null ? Param_NVR.Suffix : "", RemoveClientData);
        }
    }
}
