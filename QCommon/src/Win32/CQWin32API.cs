using System;
using System.Runtime.InteropServices;

namespace QCommon.Win32
{
    /// <summary>
    /// The system time as kernel32's SetSystemTime takes it (UTC).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEMTIME
    {
        public ushort wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;

        public SYSTEMTIME(DateTime time)
        {
            time = time.ToUniversalTime();
            wYear = (ushort)time.Year;
            wMonth = (ushort)time.Month;
            wDayOfWeek = (ushort)time.DayOfWeek;
            wDay = (ushort)time.Day;
            wHour = (ushort)time.Hour;
            wMinute = (ushort)time.Minute;
            wSecond = (ushort)time.Second;
            wMilliseconds = (ushort)time.Millisecond;
        }
    }

    public static class CQWin32API
    {
        [DllImport("kernel32.dll", EntryPoint = "SetSystemTime", SetLastError = true)]
        private static extern bool Kernel32SetSystemTime(ref SYSTEMTIME time);

        /// <summary>
        /// Sets the clock on Windows; elsewhere (as here) it is a stand-in that changes nothing and returns false.
        /// </summary>
        public static bool SetSystemTime(ref SYSTEMTIME time)
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Kernel32SetSystemTime(ref time);
        }
    }
}
