/*
 * Extends a play-file record with a separate merge window, Begin_Merge and End_Merge. The window
 * defaults to the record's own Begin and End unless both bounds are given explicitly.
 */
using QRecordComponent.DB.Define;
using System;

namespace QRecordService.Define
{
    public class CQMergePlayFileData : CQPlayFileMangerData
    {
        public DateTime Begin_Merge { get; set; }
        public DateTime End_Merge { get; set; }
        public CQMergePlayFileData()
        {}
        /// <summary>
        /// The base constructor copies the record first, and the merge window then takes the
        /// record's Begin and End.
        /// </summary>
        public CQMergePlayFileData(CQPlayFileMangerData data)
            : base(data)
        {
            this.Begin_Merge = data.Begin;
            this.End_Merge = data.End;
        }
        public CQMergePlayFileData(CQPlayFileMangerData data,DateTime begin_merge ,DateTime end_merge)
            : base(data)
        {
            this.Begin_Merge = begin_merge;
            this.End_Merge = end_merge;
        }

        /// <summary>
        /// Appends both merge times to the base text in invariant culture with milliseconds, so the
        /// output does not vary by locale.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} Begin_Merge:{1} End_Merge:{2}", base.ToString(), this.Begin_Merge.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo), this.End_Merge.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo));
        }
    }
}
