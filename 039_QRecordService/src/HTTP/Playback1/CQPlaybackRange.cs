using System;
using System.Globalization;

namespace QRecordService.HTTP.Playback1
{
    /// <summary>
    /// A span of recordings that a playback session can play.
    /// </summary>
    public class CQPlaybackRange
    {
        public DateTime BeginDateTime { get; set; }
        public DateTime EndDateTime { get; set; }

        public override string ToString()
        {
            return string.Format("Begin:{0} End:{1}", BeginDateTime.ToString("yyyy/MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo), EndDateTime.ToString("yyyy/MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo));
        }
    }
}
