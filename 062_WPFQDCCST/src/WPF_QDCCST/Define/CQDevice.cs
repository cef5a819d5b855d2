/*
 * Holds the connection settings for one NVR, DVR or IP camera, along with its name, type and group
 * number, and turns them into a one-line text form that hides the password.
 */
using System;
using System.Linq;
using System.Text;

namespace WPF_QDCCST.Define
{
    public class CQDevice
    {
        public enum Types
        {
            NVR, DVR, IPCAM
        }
        public string IP { get; set; }
        public int Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public int Channel { get; set; }
        public string DeviceName { get; set; }
        public Types Type { get; set; }
        public int GroupID { get; set; }
        /// <summary>
        /// Only the IP, port, account, masked password and channel appear. DeviceName, Type and GroupID
        /// are left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("IP:{0}", IP));
            sb.Append(string.Format(" Port:{0}", Port));
            sb.Append(string.Format(" Account:{0}", Account));
            // A non-empty password of any length prints as four asterisks, and a null or empty one
            // prints nothing. For example, Port 80, Account "admin", an empty password and Channel
            // 2 give "... Port:80 Account:admin Password: Channel:2".
            sb.Append(string.Format(" Password:{0}", string.IsNullOrEmpty(Password) ? "" : "****"));
            sb.Append(string.Format(" Channel:{0}", Channel));
            return sb.ToString();
        }
    }
}
