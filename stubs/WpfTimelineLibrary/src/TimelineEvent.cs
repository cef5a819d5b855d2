// Part of the WpfTimelineLibrary stand-in (see TimelineTray.cs): one mark on the timeline.
using System;

namespace TimelineLibrary
{
    /// <summary>
    /// A span (IsDuration) or an instant drawn in the lane of its RowOverride, in EventColor (a colour name or
    /// "#AARRGGBB"); Title and Description are its tool tip. A TopOverride, WidthOverride or HeightOverride of 0 or less
    /// leaves the drawing its own place and size. The device fields are the caller's, carried along.
    /// </summary>
    public class TimelineEvent
    {
        public enum EventTypes { Record, Alarm, Motion, Manual, Bookmark }

        public EventTypes EventType { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsDuration { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string EventColor { get; set; }
        public int RowOverride { get; set; }
        public double TopOverride { get; set; }
        public double WidthOverride { get; set; }
        public double HeightOverride { get; set; }

        public string IP { get; set; }
        public int Port { get; set; }
        public int Channel { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string DeviceName { get; set; }
        public int DeviceID { get; set; }

        public override string ToString()
        {
            return string.Format("{0} {1} {2:yyyy/MM/dd HH:mm:ss} - {3:yyyy/MM/dd HH:mm:ss}", EventType, Title, StartDate, EndDate);
        }
    }
}
