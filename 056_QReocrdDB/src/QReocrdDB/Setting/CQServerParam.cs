/*
 * Holds an address as an IP string and a port number.
 */
namespace QReocrdDB.Setting
{
    public class CQServerParam
    {
        public string IP { get; set; }
        public int Port { get; set; }
    }
}
