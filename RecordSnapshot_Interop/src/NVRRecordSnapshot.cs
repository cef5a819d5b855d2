using System;
using System.Globalization;
using System.IO;
using System.Net;

namespace RecordSnapshot_Interop
{
    /// <summary>
    /// Takes one picture of a recorder channel's recording at a given time and saves it as a JPEG file (053's
    /// snapshot strip). The recorder makes the picture: it is asked over HTTP with the recording server's
    /// GetSnapshot.cgi for the channel and the time, the account and password as the credentials.
    /// </summary>
    public class NVRRecordSnapshot
    {
        public string IP { get; set; }
        public int Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public int Channel { get; set; }

        /// <summary>
        /// Why the last Snapshot failed.
        /// </summary>
        public string Error { get; set; }

        public bool Snapshot(DateTime time, string jpegFile)
        {
            try
            {
                string url = string.Format("http://{0}:{1}/GetSnapshot.cgi?CH={2},Time={3}", IP, Port, Channel, time.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo));
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url));
                request.Credentials = new NetworkCredential(Account, Password);
                request.Timeout = 10000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Without a recording at that time the recorder sends no picture.
                    if (response.ContentType != "image/jpeg")
                    {
                        Error = string.Format("No picture of channel {0} at {1}", Channel, time);
                        return false;
                    }
                    using (Stream stream = response.GetResponseStream())
                    using (FileStream file = File.Create(jpegFile))
                    {
                        stream.CopyTo(file);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }
        }
    }
}
