#if FIXEDMONITOR
namespace FixedMonitor
#else
namespace SelnoviaLiveMonitor
#endif
{
    /// <summary>
    /// A media-server stream of a device (proxy_stream with its proxy_server): where to play it from, and the suffixes
    /// of its record, pc and mobile streams (Resolution "0", "1", "2"). 030 FixedMonitor compiles the same class (FIXEDMONITOR).
    /// </summary>
    public class Proxy
    {
        public string Id;
        public string Ip;
        public string Port;
        public string Account;
        public string Password;
        public string Suffix;
        public string Source;
        public string Resolution;
        public string SuffixPc;
        public string SuffixRecord;
        public string SuffixMobile;

        public Proxy(string id, string ip, string port, string account, string password, string suffix, string source, string resolution)
        {
            Id = id;
            Ip = ip;
            Port = port;
            Account = account;
            Password = password;
            Suffix = suffix;
            Source = source;
            Resolution = resolution;
        }
    }
}
