namespace RallaFen
{
    /// <summary>
    /// A media-server proxy stream of a device (proxy_stream joined with proxy_server): the proxy's address and
    /// account, the stream's suffix on the proxy and the source it relays.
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

        public Proxy(string id, string ip, string port, string account, string password, string suffix, string source)
        {
            Id = id;
            Ip = ip;
            Port = port;
            Account = account;
            Password = password;
            Suffix = suffix;
            Source = source;
        }
    }
}
