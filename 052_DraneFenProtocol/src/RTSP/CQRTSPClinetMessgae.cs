/*
 * Records one RTSP client event: a time, a client state and two message strings. The XmlRoot
 * attribute names the root element when XmlSerializer writes the object, and ToString gives a
 * one-line log form.
 */
using System;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Globalization;
namespace DraneFen.Protocol.RTSP
{
    [XmlRootAttribute("RTSPClinetMessgae")]
    public class CQRTSPClinetMessgae
    {
        public DateTime Time
        {
            get;
            set;
        }
        public CQRTSPClient.ClinetStates State
        {
            get;
            set;
        }

        public string Msg
        {
            get;
            set;
        }
        public string Msg1
        {
            get;
            set;
        }
        public override string ToString()
        {
            // The time includes milliseconds and uses the invariant culture, so the text is the
            // same on every machine, e.g. "Time:2024/01/01 12:00:00.250 State:... Msg:...
            // Msg1:...".
            return string.Format("Time:{0} State:{1} Msg:{2} Msg1:{3}", Time.ToString("yyyy/MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo), State, Msg, Msg1);
        }
    }
}
