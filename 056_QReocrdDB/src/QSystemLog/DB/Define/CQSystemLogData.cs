using System;

namespace QSystemLog.DB.Define
{
    /// <summary>
    /// Holds one log entry: its level, time, name, channel, URL, operator IP, device and stream
    /// keys, and text.
    /// </summary>
    public class CQSystemLogData
    {
        /// <summary>
        /// Explicit values fix each member's number, so an entry stored as an integer keeps its
        /// meaning if members are reordered.
        /// </summary>
        public enum Levels { Manual_Op=0, Remote_Op=1, SystemAutoProduce=2 }
        /// <summary>
        /// The Errors members are numbered from Alarm at 0 to Normal at 2, and no property in this
        /// class uses this enum.
        /// </summary>
        public enum Errors { Alarm=0, Warning=1, Normal=2 }
        public Levels Level { get; set; }
        public DateTime Time { get; set; }
        public string Name { get; set; }
        public int Channel { get; set; }
        public string Url { get; set; }
        public string OperatorIP { get; set; }
        public int DeviceKey { get; set; }
        public int StreamKey { get; set; }
        public string Info { get; set; }
    }
}
