/*
 * Declares a native file conversion call that takes input and output paths and reports progress
 * through a cdecl callback of state and percent.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace AVI
{
    public class AVC2AVI
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Filter(int state, int percent);
        // 呼叫 dll 的函數, 進行轉檔
        [DllImportAttribute("AVC2AVI.dll", CharSet = CharSet.Unicode)]
        public extern static int TransformFile(string input, string output, Filter ff);
    }
}
