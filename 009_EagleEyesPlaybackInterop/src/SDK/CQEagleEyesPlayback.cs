/*
 * Declares the P/Invoke entry points of EagleEyesPlayback.dll. Create returns a native handle, and
 * every other function takes that handle as its first argument. Native code calls back into
 * managed code through two delegate types: one sends video frame state and the other sends
 * download messages and progress. Recordings open either straight from the server (CGI) or by
 * download, and then play, pause, step one frame, seek and close through the same handle.
 */
using System;
using System.Runtime.InteropServices;

namespace EagleEyesPlayback_Interop.SDK
{
    public class CQEagleEyesPlayback
    {
        /// <summary>
        /// No CallingConvention is given here, so the platform default is used, unlike the Cdecl
        /// functions below.
        /// </summary>
        [DllImport("EagleEyesPlayback.dll")]
        public static extern IntPtr CQEagleEyePlayback_Create();

        //设置视频显示
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void VideoFrameDelegate(IntPtr obj, IntPtr properties, int orientation, int speed,bool canplay,int playmode);
        /// <summary>
        /// Native code keeps this callback. The caller must hold a managed reference to the
        /// delegate for as long as the native side may call it, or the garbage collector can
        /// reclaim it.
        /// </summary>
        [DllImport("EagleEyesPlayback.dll",CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean CQEagleEyePlayback_SetVideoFrame(IntPtr obj, VideoFrameDelegate callback_video);

        //打开云端录像播放
        [DllImport("EagleEyesPlayback.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern  Boolean CQEagleEyePlayback_OpenPlayback_CGI(IntPtr obj, OpenData opendata);

        //通过下载方式打开录像
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DownloadMessageDelegate(IntPtr obj, int lParam2, String message,int download_progress);
        /// <summary>
        /// The opendata and snapshot structs are copied by value, with their fixed-size strings
        /// written inline. The one-byte return is marshalled as I1, while the functions without a
        /// return attribute use the 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("EagleEyesPlayback.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern Boolean CQEagleEyePlayback_OpenPlayback_Download(IntPtr obj, OpenData opendata, OpenData_Snapshot snapshot, DownloadMessageDelegate geterror, Boolean isplay);

        //播放
        [DllImport("EagleEyesPlayback.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean CQEagleEyePlayback_Play(IntPtr obj);
        //暂停
        [DllImport("EagleEyesPlayback.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean CQEagleEyePlayback_Pause(IntPtr obj);
        //前进一帧
        [DllImport("EagleEyesPlayback.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean CQEagleEyePlayback_StepF(IntPtr obj);
        //后退一帧
        [DllImport("EagleEyesPlayback.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean CQEagleEyePlayback_StepB(IntPtr obj);
        //定位
        [DllImport("EagleEyesPlayback.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean CQEagleEyePlayback_Seek(IntPtr obj, ref SYSTEMTIME time);

        //关闭远程录像
        [DllImport("EagleEyesPlayback.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean CQEagleEyePlayback_Close(IntPtr obj);
        //获取最后错误
        [DllImport("EagleEyesPlayback.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CQEagleEyePlayback_GetLastError(IntPtr obj);

        /// <summary>
        /// This is the final call on a handle obtained from Create.
        /// </summary>
        [DllImport("EagleEyesPlayback.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean CQEagleEyePlayback_Destory(IntPtr obj);
    }
}
