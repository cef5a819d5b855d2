/*
 * Holds proxy settings that are read from and written to XML. An NVR entry carries a suffix,
 * credentials, an auth type and a list of source records. Each source record has low and high
 * stream URLs, a transport, a buffer size, snapshot options, a device ID, a user agent and
 * channels. A plain proxy entry holds only a suffix, a URL and a transport. The source record
 * fills defaults when it is built, and it also has a copy constructor and a one-line text form.
 */
using System;
using System.Xml.Serialization;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using DraneFen.Protocol.RTSP.Define;

namespace QRTSPProxyComponent.Command
{
    [XmlRoot("RTSPPorxyParam_NVR")]
    public class CQRTSPPorxyParam_NVR
    {
        [XmlAttribute("Suffix")]
        public string Suffix { get; set; }
        [XmlAttribute("Account")]
        public string Account { get; set; }
        [XmlAttribute("Password")]
        public string Password { get; set; }
        [XmlAttribute("AuthType")]
        public CQAuthorization.Types AuthType { get; set; }

        /// <summary>
        /// Serialized as a Sources element with one Data child per record.
        /// </summary>
        [XmlArray("Sources"),XmlArrayItem("Data")]
        public List<CQRTSPPorxyParam_NVRData> Sources
        { get; set; }
        public CQRTSPPorxyParam_NVR()
        {
            // Both credentials fall back to this value when the XML omits them, because
            // XmlSerializer runs this constructor before it applies the attributes it finds.
            Account = Password = "admin";
            // default() yields the enum member whose value is zero.
            AuthType = default(CQAuthorization.Types);
            Sources = new List<CQRTSPPorxyParam_NVRData>();
        }
    }
	
	[XmlRoot("RTSPPorxyParam")]
    public class CQRTSPPorxyParam_NVRData
    {
        [XmlAttribute("OverType")]
        public OverTypes  OverType { get; set; }
        [XmlAttribute("SourceURL_L")]
        public string ProxySourceURL_L { get; set; }
        [XmlAttribute("SourceURL_H")]
        public string ProxySourceURL_H { get; set; }
        [XmlAttribute("UDPBufferSize")]
        public int UDPBufferSize { get; set; }
        [XmlAttribute("IsSnapshotRaw")]
        public bool IsSnapshotRaw { get; set; }
        [XmlAttribute("SnapshotFolder")]
        public string SnapshotFolder { get; set; }
        [XmlAttribute("DeviceID")]
        public Int32 DeviceID { get; set; }
        [XmlAttribute("UserAgent")]
        public string UserAgent { get; set; }
        [XmlAttribute("Channel")]
        public List<int> Channels { get; set; }

        public CQRTSPPorxyParam_NVRData()
        {
            // 1024 * 800 = 819,200.
            UDPBufferSize = 1024 * 800;
            Channels = new List<int>();
            UserAgent = "QQ";
            // The path is the application base folder, then QProxyserver, then the construction
            // time. The time uses hyphens instead of colons, which Windows paths do not allow, and
            // the invariant format keeps its digits the same in every culture. Two records created
            // in the same second get the same folder.
            SnapshotFolder = string.Format("{0}\\{1}\\{2}", AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "QProxyserver", DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss", DateTimeFormatInfo.InvariantInfo));
        }
        /// <summary>
        /// Copy constructor. Channels is a new list, so later changes to either list stay separate.
        /// </summary>
        public CQRTSPPorxyParam_NVRData(CQRTSPPorxyParam_NVRData data)
        {
            // data must not be null, and neither may data.Channels, because AddRange throws on a
            // null collection.
            OverType = data.OverType;
            ProxySourceURL_L= data.ProxySourceURL_L;
            ProxySourceURL_H= data.ProxySourceURL_H;
            UDPBufferSize = data.UDPBufferSize;
            IsSnapshotRaw = data.IsSnapshotRaw;
            SnapshotFolder = data.SnapshotFolder;
            DeviceID = data.DeviceID;
            UserAgent = data.UserAgent;
            Channels = new List<int>();
            Channels.AddRange(data.Channels);
        }
        /// <summary>
        /// Each channel is followed by a space, so channels 1 and 2 give "1 2 " in the Channel
        /// field, and the high URL comes last.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < Channels.Count; i++)
            {
                builder.Append( Channels[i]);
                builder.Append(" ");
            }
            return string.Format("Source_L:{0} OverType:{1} UDPBufferSize:{2} IsSnapshotRaw:{3} DeviceID:{4} SnapshotFolder:{5} UserAgent:{6} Channel:{7} Source_H:{8}"
                , ProxySourceURL_L, OverType, UDPBufferSize, IsSnapshotRaw, DeviceID, SnapshotFolder, UserAgent,builder, ProxySourceURL_H);
        }
    }

    /// <summary>
    /// One proxy of the proxy server's settings (CQRTSPServeParam.Proxys): the path it is served under and its source.
    /// </summary>
    public class CQRTSPPorxyParam
    {
        [XmlAttribute("Suffix")]
        public string Suffix { get; set; }
        [XmlAttribute("SourceURL")]
        public string ProxySourceURL { get; set; }
        [XmlAttribute("OverType")]
        public OverTypes OverType { get; set; }
    }
}
