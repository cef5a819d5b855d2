using System.Collections.Generic;
using System.IO;

namespace DraneFen.Protocol.FTP
{
    /// <summary>
    /// The file system an FTP session browses: its current folder and file, the listing of the folder, and the size
    /// and content of a file.
    /// </summary>
    public interface IQFtpProcess
    {
        bool SetCurrentFolder(string data);
        string GetCurrentFolder();
        bool GetSize(string file, out long size);
        bool SetCurrentFile(string data);
        bool GetCurrentFile(string file, out Stream data);
        bool GetCurrentFile(out string data);
        bool GetList(out List<CQFtpProcess_ListData> folders, out List<CQFtpProcess_ListData> files);
    }
}
