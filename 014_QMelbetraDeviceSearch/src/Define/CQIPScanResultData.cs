/*
 * Holds one discovered device's network settings as text, plus its port and type label.
 */
using System;
using System.Linq;
using System.Text; 

namespace QMelbetraDeviceSearch.Define
{
    public class CQIPScanResultData
    {
        public string IP { get; set; }
        public int Port { get; set; }
        public string MAC { get; set; }
        public string DNS { get; set; }
        public string Type { get; set; }

        public string Gateway { get; set; }
        public string Netmask { get; set; }


        /// <summary>
        /// Only IP, Port, MAC and Type are included; DNS, Gateway and Netmask are left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("IP:" + this.IP);
            sb.Append(" Port:" + this.Port);
            sb.Append(" MAC:" + this.MAC);
            sb.Append(" Type:" + this.Type);

            return sb.ToString();
        }
    }
}
