/*
 * Declares the native side of a playback control: P/Invoke entry points into
 * QRecordPlayback_Remote.dll, the cdecl callback delegate types that library calls back through,
 * and the sequential structs passed across the boundary. CQMediaElement_Create returns a handle,
 * and every other call takes that handle as its first argument. StreamSetting is marshaled into
 * unmanaged memory as the open request. videodata and allinone_data are read back from the
 * pointers handed to the PlayTimeChange1 callback.
 */
using System;
using System.Runtime.InteropServices;


namespace RenreLixElement_Interop
{
    public partial class QRecordPlayback2
    {
        /// <summary>
        /// Read from allinone_data.record_state, which is marshaled as a 4-byte integer, so none =
        /// 0, normal = 1 and nodata = 2 must match the native numbering.
        /// </summary>
        public enum record_states
        {
            none = 0,
            normal,
            nodata,
        }

        /// <summary>
        /// Native code invokes these through function pointers, so any instance handed over must
        /// stay referenced from managed code for as long as the native side may call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void Opened(IntPtr org, Int32 state, Int64 time);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void Error(IntPtr org, Int32 state, Int64 time);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void SeekCompelete(IntPtr org, Int32 state, Int64 time);
        /// <summary>
        /// video points to a videodata and allinone to an allinone_data; either may be IntPtr.Zero,
        /// and the handler checks both before reading.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void PlayTimeChange1(IntPtr org, Int32 state, double time, IntPtr video, IntPtr allinone);
        /// <summary>
        /// Managed handler type for the routed PlaybackChange event; it is not passed to native
        /// code, so it carries no calling-convention attribute.
        /// </summary>
        public delegate void PlaybackChangeEventHandler(object sender, CQPlaybackChangeEventArgs e);

        /// <summary>
        /// A zero result is treated as failure by the callers, which then skip the open step; uid
        /// receives the control's ID.
        /// </summary>
        [DllImport("QRecordPlayback_Remote.dll")]
        public static extern IntPtr CQMediaElement_Create(IntPtr hwnd,
            int uid);


        /// <summary>
        /// Takes two StreamSetting buffers, the main stream and the FOS stream, both laid out like
        /// the one passed to CQMediaElement_Open.
        /// </summary>
        [DllImport("QRecordPlayback_Remote.dll")]
        public static extern bool CQRecordPlayback1_OpenFOS(IntPtr obj, //播放對象
           IntPtr data, //串流設定內容
           IntPtr data_fos);


        [DllImport("QRecordPlayback_Remote.dll")]
        public static extern bool CQMediaElement_Open(IntPtr obj, //播放對象
            IntPtr data //串流設定內容
            );
        [DllImport("QRecordPlayback_Remote.dll")]
        public static extern bool CQMediaElement_Play(IntPtr obj);
        [DllImport("QRecordPlayback_Remote.dll")]
        public static extern bool CQMediaElement_Pause(IntPtr obj);
        [DllImport("QRecordPlayback_Remote.dll")]
        public static extern bool CQMediaElement_Forward(IntPtr obj, //播放對象
           int speed //速度 0:normal 1~5
           );
        [DllImport("QRecordPlayback_Remote.dll")]
        public static extern bool CQMediaElement_Rewind(IntPtr obj, //播放對象
            int speed //速度 0:normal 1~5
            );
        [DllImport("QRecordPlayback_Remote.dll")]
        public static extern bool CQMediaElement_FrameStep_Forward(IntPtr obj);
        [DllImport("QRecordPlayback_Remote.dll")]
        public static extern bool CQMediaElement_FrameStep_Rewind(IntPtr obj);

        [DllImport("QRecordPlayback_Remote.dll")]
        public static extern bool CQMediaElement_SetPos(IntPtr obj, //播放對象
            int percent //取值 0~100
            );

        [DllImport("QRecordPlayback_Remote.dll")]
        public static extern void CQMediaElement_Close(IntPtr obj);
        /// <summary>
        /// Argument order is destination first, the reverse of Buffer.MemoryCopy, and the
        /// destination size passed is Length itself, so the caller must ensure both regions span
        /// Length bytes; e.g. a 640x480 Bgr24 frame copies 921600 bytes.
        /// </summary>
        public static unsafe void CopyMemory(IntPtr Destination, IntPtr Source, [In] uint Length)
        {
            Buffer.MemoryCopy((void*)Source, (void*)Destination, Length, Length);
        }

        #region 事件傳遞的結構型別
        /// <summary>
        /// Field order, types and the SizeConst lengths must match the native structure exactly;
        /// CharSet.Unicode makes each ByValTStr an inline fixed array of UTF-16 characters rather
        /// than a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct StreamSetting
        {
            public int fosid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string ip;
            public int port;
            public int count;
            /// <summary>
            /// Pointer to an unmanaged Int32 array of count elements, allocated with AllocHGlobal
            /// in BuildStreamSetting.
            /// </summary>
            public IntPtr keys;
            public int subkey;
            public int resolution;

            //播放時間
            public int year_begin;
            public int month_begin;
            public int day_begin;
            public int hour_begin;
            public int min_begin;
            public int sec_begin;
            public int minsec_begin;

            public int year_end;
            public int month_end;
            public int day_end;
            public int hour_end;
            public int min_end;
            public int sec_end;
            public int minsec_end;

            /// <summary>
            /// UnmanagedType.Bool marshals as a 4-byte Win32 BOOL, not a 1-byte bool.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public Boolean onefile; //是否為單檔儲存
            [MarshalAs(UnmanagedType.Bool)]
            public Boolean isautorepeat; //是否自動重複
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string savefolder; //存放的檔案路徑
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string file; //檔案名稱
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string myfile; //解出來的檔案名稱
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string downloadfile; //正在下載的檔案名稱

            //播放時的速度  1~5
            public int speed;
            //播放行為
            public int orientation; //見 Orientation
            [MarshalAs(UnmanagedType.Bool)]
            public bool isonlykeyframe; //播放時只 decode key frame.true:僅播放keyframe false:播放所有frame
            [MarshalAs(UnmanagedType.Bool)]
            public bool noaudio; //播放時都不會播放聲音. true:不需要聲音 false:需要聲音
            /// <summary>
            /// Delegate fields are marshaled as native function pointers to the delegate instances
            /// stored here.
            /// </summary>
            public PlayTimeChange1 onplaytimechange; //時間改變
            public Error error;
        }

        /// <summary>
        /// raw points to width*height*3 bytes of 24-bit pixel data, which is the amount the
        /// callback copies; tick and download_tick are read as DateTime ticks only when
        /// non-negative, and key selects which video entry the frame belongs to.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct videodata
        {
            [MarshalAs(UnmanagedType.I4)]
            public int width;
            [MarshalAs(UnmanagedType.I4)]
            public int height;
            public IntPtr raw;
            [MarshalAs(UnmanagedType.I8)]
            public Int64 tick;
            [MarshalAs(UnmanagedType.I8)]
            public Int64 download_tick;
            [MarshalAs(UnmanagedType.Bool)]
            public bool isfos;
            [MarshalAs(UnmanagedType.I4)]
            public int key;
        }
        /// <summary>
        /// Per-callback channel state; key is matched against the video list to decide whether that
        /// channel has data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct allinone_data
        {
            [MarshalAs(UnmanagedType.I4)]
            public int key;
            [MarshalAs(UnmanagedType.I4)]
            public record_states record_state;
        }
        #endregion
    }
}
