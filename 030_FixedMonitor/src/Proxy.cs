namespace FixedMonitor
{
    /// <summary>
    /// A media-server proxy stream of a device (proxy_stream joined with proxy_server): the proxy's address and
    /// account, the stream's suffix on the proxy, the source it relays and its Resolution_level (0 record, 1 pc,
    /// 2 mobile); a device's pc entry also carries the suffixes of its three levels.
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
