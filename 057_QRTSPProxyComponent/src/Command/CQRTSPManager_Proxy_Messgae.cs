/*
 * Groups an RTSP client message with two client-operation records, AddClient and RemoveClient.
 * Each operation holds an option, IP, port, transport type and session state, all written as XML
 * attributes. An operation can take another's values through CopyFrom.
 */
using System.Xml.Serialization;

namespace QRTSPProxyComponent.Command
{
    public class CQRTSPManager_Proxy_Messgae
    {
        /// <summary>
        /// All three members start as new objects, so a fresh message holds no null parts until a
        /// setter replaces one.
        /// </summary>
        public CQRTSPManager_Proxy_Messgae()
        {
            SourceMessage = new DraneFen.Protocol.RTSP.CQRTSPClinetMessgae();
            AddClient = new CQRTSPManager_Proxy_ClientOP();
            RemoveClient = new CQRTSPManager_Proxy_ClientOP();
        }
        public DraneFen.Protocol.RTSP.CQRTSPClinetMessgae SourceMessage { get; set; }

        public CQRTSPManager_Proxy_ClientOP AddClient { get; set; }
        public CQRTSPManager_Proxy_ClientOP RemoveClient { get; set; }
    }

    [XmlRoot("RTSPManager_Proxy_ClientOP")]
    public class CQRTSPManager_Proxy_ClientOP
    {
        public enum OPs
        {
            None,
            Add,
            Update,
            Remove
        }

        [XmlAttribute("SessionState")]
        public CQRTSPSession_Proxy.States SessionState
        { get; set; }
        [XmlAttribute("Option")]
        public OPs Option { get; set; }
        [XmlAttribute("IP")]
        public string IP { get; set; }
        [XmlAttribute("Port")]
        public int Port { get; set; }
        [XmlAttribute("OverType")]
        public DraneFen.Protocol.RTSP.Define.OverTypes OverType { get; set; }
        public override string ToString()
        {
            return string.Format("OP:{0} IP:{1} Port:{2} Type:{3} SessionState:{4}", Option, IP, Port, OverType,SessionState);
        }
        /// <summary>
        /// A null source only resets Option to None, while IP, Port, OverType and SessionState keep
        /// their old values.
        /// </summary>
        public void CopyFrom(CQRTSPManager_Proxy_ClientOP data)
        {
            if (data == null)
            {
                Option = OPs.None;
                return;
            }
            Option = data.Option;
            IP = data.IP;
            Port = data.Port;
            OverType = data.OverType;
            SessionState = data.SessionState;
        }
    }
}
