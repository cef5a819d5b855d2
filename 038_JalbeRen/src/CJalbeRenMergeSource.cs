/*
 * Pairs a reader with a Begin and End time span.
 */
using System;

namespace JalbeRen
{
    public class CJalbeRenMergeSource
    {
        public IJalbeRenReader Reader { get; set; }

        public TimeSpan Begin { get; set; }

        public TimeSpan End { get; set; }
    }
}
