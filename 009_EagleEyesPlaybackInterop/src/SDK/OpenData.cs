/*
 * Defines the native connection and time-range block passed by value when a recording is opened.
 * Its strings are fixed-size ANSI buffers inside the struct.
 */
using System.Runtime.InteropServices;

namespace EagleEyesPlayback_Interop.SDK
{
    public struct OpenData
    {
        /// <summary>
        /// ByValTStr reserves 512 characters inline, including the terminating null, so text longer
        /// than 511 characters is cut off.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr,SizeConst=512)]
        public string ip;

        [MarshalAs(UnmanagedType.I4)]
        public int port;

        [MarshalAs(UnmanagedType.I4)]
        public int channel;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string account;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string password;

        /// <summary>
        /// Each time is embedded inline as a 16-byte SYSTEMTIME, not as a pointer.
        /// </summary>
        public SYSTEMTIME begin_time;

        public SYSTEMTIME end_time;

        [MarshalAs(UnmanagedType.I4)]
        public int width;

        [MarshalAs(UnmanagedType.I4)]
        public int heigh;

        [MarshalAs(UnmanagedType.I4)]
        public int bDownloadMethod;


        /// <summary>
        /// The buffer is 256 characters, so the path can be at most 255 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string download_avc; //通过下载的话这里表示下载的本地文件

        /// <summary>
        /// The password shows as "****" (empty when there is none).
        /// </summary>
        public override string ToString()
        {
            // The times are formatted here the same way as SYSTEMTIME.ToString. download_avc is
            // not included.
            return string.Format("IP:{0} Port:{1} Channel:{2} Begin:{3} End:{4} Account:{5} Password:{6} Width:{7} Heigh:{8} bDownloadMethod:{9}",
                ip, port, channel, string.Format("{0}/{1}/{2} {3}:{4}:{5}.{6}", begin_time.Year, begin_time.Month,
                begin_time.Day, begin_time.Hour, begin_time.Minute, begin_time.Second, begin_time.Milliseconds), string.Format("{0}/{1}/{2} {3}:{4}:{5}.{6}", end_time.Year, end_time.Month,
                end_time.Day, end_time.Hour, end_time.Minute, end_time.Second, end_time.Milliseconds), account, string.IsNullOrEmpty(password) ? "" : "****", width, heigh, bDownloadMethod);
        }
    }
}
