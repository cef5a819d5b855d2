/*
 * Holds the connection settings for one camera's live stream: direct IP, port, channel and login,
 * a multicast address, optional proxy settings, decoding options and two text status fields. The
 * default constructor gives the login fields a fixed default and sets most text fields to empty
 * strings. The copy constructor duplicates only the connection-related fields.
 */
using System.Linq;
using System.Text;

namespace EventMonitorCommon.Define
{
    public class LiveData
    {
        /// <summary>
        /// The proxy fields and both streaming states stay null here, and the numeric fields and
        /// IsProfileCamera keep their zero or false defaults.
        /// </summary>
        public LiveData()
        {
            this.Account = this.Password = "admin";
            this.MulticastIP = this.IP = this.Resolution = this.Suffix = this.Format = "";
        }

        /// <summary>
        /// Resolution, Format, IsProfileCamera and both streaming states are not copied, and the
        /// default constructor is not run. The copy therefore has them null or false.
        /// </summary>
        public LiveData(LiveData data)
        {
            this.MulticastIP = data.MulticastIP;
            this.MulticastPort = data.MulticastPort;
            this.Account = data.Account;
            this.Channel = data.Channel;
            this.IP = data.IP;
            this.Password = data.Password;
            this.Port = data.Port;
            this.Suffix = data.Suffix;
            this.ProxyIP = data.ProxyIP;
            this.ProxyPort = data.ProxyPort;
            this.ProxyAccount = data.ProxyAccount;
            this.ProxyPassword = data.ProxyPassword;
            this.ProxySuffix = data.ProxySuffix;
        }


        public string MulticastIP
        {
            get;
            set;
        }
        public int MulticastPort
        {
            get;
            set;
        }
        public string Account
        {
            get;
            set;
        }
        public string Password
        {
            get;
            set;
        }
        public string IP
        {
            get;
            set;
        }
        public int Port
        {
            get;
            set;
        }
        public int Channel
        {
            get;
            set;
        }
        public string Resolution
        {
            get;
            set;
        }
        public string Format
        {
            get;
            set;
        }
        public string Suffix
        {
            get;
            set;
        }
        public bool IsProfileCamera
        {
            get;
            set;
        }
        public string StreamingState
        {
            get;
            set;
        }
        public string ScaledStreamingState
        {
            get;
            set;
        }

        /// <summary>
        /// These proxy settings are copied by the copy constructor but left out of ToString.
        /// </summary>
        public string ProxyIP { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyAccount { get; set; }
        public string ProxyPassword { get; set; }
        public string ProxySuffix { get; set; }

        /// <summary>
        /// Builds one line for logging. The login, proxy, format and resolution values are not
        /// included.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            text.Append("IP: " + this.IP);
            text.Append(" Port: " + this.Port);
            text.Append(" Channel: " + this.Channel);
            text.Append(" MulticastIP: " + this.MulticastIP);
            text.Append(" MulticastPort: " + this.MulticastPort);
            text.Append(" StreamingState: " + this.StreamingState);
            text.Append(" ScaledStreamingState: " + this.ScaledStreamingState);
            return text.ToString();
        }
         
        
    }
 
}
