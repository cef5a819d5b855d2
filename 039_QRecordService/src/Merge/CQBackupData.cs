/*
 * Plain data holders for backup export. CQBackupData pairs one recorded file with its time span
 * and the first and last media index to copy from it. CQBackupTimeRange carries a requested time
 * span.
 */
using System;
using System.Globalization;
using System.IO;

namespace QRecordService.Merge
{
    public class CQBackupData
    {
        public string File { get; set; }

        /// <summary>
        /// Index into the file's media index list where copying starts. CQMP4Merge sets it to the
        /// keyframe at or before the requested start.
        /// </summary>
        public int BeginIndex { get; set; }

        /// <summary>
        /// Inclusive last media index to copy. CQMP4Merge sets it to Count - 1 when the whole
        /// file's tail is kept.
        /// </summary>
        public int EndIndex { get; set; }

        public DateTime Begin { get; set; }

        public DateTime End { get; set; }


        public override string ToString()
        {
            // Times are formatted with the invariant culture, so log text is the same on every
            // machine locale.
            return string.Format("BeginIndex:{0} EndIndex:{1} Begin:{2} End:{3} File:{4}",
                BeginIndex, EndIndex,
                Begin.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo),
                End.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo),
                File
                );
        }
    }

    public class CQBackupTimeRange
    {

        public CQBackupTimeRange()
        {
        }

        public CQBackupTimeRange(DateTime begin, DateTime end)
        {
            Begin = begin;
            End = end;
        }

        public string File { get; set; }
        public DateTime Begin { get; set; }

        public DateTime End { get; set; }

        public override string ToString()
        {
            // Unlike CQBackupData, this uses the current culture and includes milliseconds.
            return string.Format("Begin:{0} End:{1}", Begin.ToString("yyyy/MM/dd HH:mm:ss.fff"), End.ToString("yyyy/MM/dd HH:mm:ss.fff"));
        }
    }
}
