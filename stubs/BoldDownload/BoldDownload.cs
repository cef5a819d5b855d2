// Stand-in for the vendor tool BoldDownload.exe (not in the product's files), which QBold (046) starts with the name
// of its request file: nine lines, the recorder's IP, port, channel, begin and end ("yyyy/MM/dd HH:mm:ss"), the AVI
// file, account, password and the result file. It fetches the range over the recorder's backup CGI, as the project's
// recording server answers it (039 CQRecordService.GetBackup: "Backup.cgi?CH=channel,BEGIN=begin,END=end", answered
// with the AVI), writes the AVI, then writes "OK" or the error as the first line of the result file.
using System;
using System.IO;
using System.Net;

namespace BoldDownload
{
    static class Program
    {
        static void Main(string[] args)
        {
            string[] request = File.ReadAllLines(args[0]);
            string result = "OK";
            try
            {
                HttpWebRequest web = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}:{1}/Backup.cgi?CH={2},BEGIN={3},END={4}",
                    request[0], request[1], request[2], request[3], request[4]));
                web.Credentials = new NetworkCredential(request[6], request[7]);
                using (WebResponse response = web.GetResponse())
                using (Stream body = response.GetResponseStream())
                using (FileStream avi = new FileStream(request[5], FileMode.Create))
                {
                    body.CopyTo(avi);
                }
            }
            catch (Exception e)
            {
                result = e.Message;
            }
            File.WriteAllText(request[8], result + Environment.NewLine);
        }
    }
}
