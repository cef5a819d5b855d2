/*
 * Defines the native snapshot options passed along with a download open. They cover whether
 * snapshots are taken, where they go, their size, whether the aspect ratio is kept, and the
 * interval.
 */
using System;
using System.Runtime.InteropServices;

namespace EagleEyesPlayback_Interop.SDK
{
    public struct OpenData_Snapshot
    {
        /// <summary>
        /// I1 marshals this as a single byte, unlike the 4-byte BOOL used in Playback_State.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public Boolean enable;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string file_prefix;

        /// <summary>
        /// The folder path is cut to 255 characters so the terminating null fits.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr,SizeConst=256)]
        public string savefolder;

        [MarshalAs(UnmanagedType.I4)]
        public int width;

        [MarshalAs(UnmanagedType.I4)]
        public int height;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean keepratio;

        [MarshalAs(UnmanagedType.I4)]
        public int interval;

        public override string ToString()
        {
            return string.Format("enable:{0} file_prefix:{1} width:{2} height:{3} interval:{4} savefolder:{5}",
                enable, file_prefix, width, height, interval, savefolder);
        }
    }
}
