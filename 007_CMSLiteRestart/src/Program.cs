using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace CMSLiteRestart
{
    static class Program
    {
        // The program sits in the VMS folder: it fetches the newer files of the FTP account set in app.config and,
        // when some came (updateF.txt), moves them into place.
        [STAThread]
        static void Main()
        {
            var settings = ConfigurationManager.AppSettings;
            FTPClient ftpClient = new FTPClient(Application.StartupPath);
            ftpClient.SetFTPAccount(settings["FTPIP"], settings["FTPPort"], settings["FTPUser"], settings["FTPPassword"]);
            ftpClient.CompareFiles();
            if (File.Exists(ftpClient.savefilepath)) ftpClient.CopyNewerFiles();
        }
    }
}
