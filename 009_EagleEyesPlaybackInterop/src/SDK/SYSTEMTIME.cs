/*
 * Mirrors the Win32 SYSTEMTIME layout, which is eight 16-bit fields in 16 bytes. It converts to
 * and from DateTime and formats the fields without zero padding.
 */
using System;
using System.Runtime.InteropServices;

namespace EagleEyesPlayback_Interop.SDK
{
    public struct SYSTEMTIME
    {
        [MarshalAs(UnmanagedType.U2)]
        public short Year;
        [MarshalAs(UnmanagedType.U2)]
        public short Month;
        [MarshalAs(UnmanagedType.U2)]
        public short DayOfWeek;
        [MarshalAs(UnmanagedType.U2)]
        public short Day;
        [MarshalAs(UnmanagedType.U2)]
        public short Hour;
        [MarshalAs(UnmanagedType.U2)]
        public short Minute;
        [MarshalAs(UnmanagedType.U2)]
        public short Second;
        [MarshalAs(UnmanagedType.U2)]
        public short Milliseconds;

        /// <summary>
        /// Milliseconds are always zeroed. Seconds are kept only when include_sec is true, so
        /// 14:05:37 becomes 14:05:00 by default.
        /// </summary>
        public SYSTEMTIME(DateTime dt,bool include_sec = false)
        {
            Year = (short)dt.Year;
            Month = (short)dt.Month;
            // The DayOfWeek enum numbers Sunday as 0 through Saturday as 6.
            DayOfWeek = (short)dt.DayOfWeek;
            Day = (short)dt.Day;
            Hour = (short)dt.Hour;
            Minute = (short)dt.Minute;
            if (include_sec)
            {
                Second = (short)dt.Second;
            }
            else
            {
                Second = 0;
            }
            Milliseconds = 0;
        }

        public override string ToString()
        {
            return string.Format("{0}/{1}/{2} {3}:{4}:{5}.{6}",
                Year, Month, Day, Hour, Minute, Second,Milliseconds);
        }

        /// <summary>
        /// This is the same as ToString but without the milliseconds, so a time prints like
        /// "9:5:3".
        /// </summary>
        public string ToString1()
        {
            return string.Format("{0}/{1}/{2} {3}:{4}:{5}",
                Year, Month, Day, Hour, Minute, Second);
        }

        /// <summary>
        /// DayOfWeek and Milliseconds are dropped. A default instance with Year 0 makes DateTime
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public DateTime ToDateTime()
        {
            return new DateTime(Year, Month, Day, Hour, Minute, Second);
        }

    }
}
