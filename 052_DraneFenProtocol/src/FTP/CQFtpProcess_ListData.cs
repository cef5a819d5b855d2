using System;

namespace DraneFen.Protocol.FTP
{
    /// <summary>
    /// One entry of a folder listing: its name, time and size in bytes.
    /// </summary>
    public class CQFtpProcess_ListData
    {
        public string Name { get; set; }
        public DateTime UTC { get; set; }
        public long Size { get; set; }
    }
}
