using System;
using System.Windows.Media;

namespace QEagleEyesPlaybackCommon.UI
{
    /// <summary>
    /// One recorded span of CQEagleEyesBar.RecordDatas.
    /// </summary>
    public class CQTimeRangeData
    {
        public CQTimeRangeData()
        {
        }

        public CQTimeRangeData(DateTime begin, DateTime end)
        {
            Begin = begin;
            End = end;
        }

        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
    }

    /// <summary>
    /// One cell of CQEagleEyesBar's time-scale row, shown by the TimeBar*DataTempate templates. The lists are
    /// rebuilt on every change, so the cells need no change notification.
    /// </summary>
    public class TimeBarData
    {
        public TimeBarData()
        {
            TextColor = Brushes.Gray;
        }

        public double Width { get; set; }
        public DateTime Time { get; set; }
        public string Time_Str { get; set; }
        /// <summary>
        /// The shift of the whole row, in pixels, that puts CurrentDateTime at the bar's centre.
        /// </summary>
        public double Offset { get; set; }
        /// <summary>
        /// Height of the cell's tick.
        /// </summary>
        public double GridHeight { get; set; }
        public Brush TextColor { get; set; }
    }

    /// <summary>
    /// One segment of CQEagleEyesBar's record row: a recorded span (Color set) or the gap before it (no Color).
    /// </summary>
    public class CQRecordBarData
    {
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public double Width { get; set; }
        public Brush Color { get; set; }
    }
}
