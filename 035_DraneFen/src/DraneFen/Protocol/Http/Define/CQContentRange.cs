/*
 * Parses an HTTP Range request value such as "bytes=0-499" into Begin and End, and formats a
 * Content-Range response value from Begin, End and TotalSize. Parse resets TotalSize to 0, so it
 * must be set after parsing and before ToString.
 */
using System;
using System.Collections.Generic;

namespace DraneFen.Protocol.Http.Define
{
    /// <summary>
    /// Response
    /// Content-Range: bytes 22-22
    /// </summary>
    public class CQContentRange
    {
        public const string Name_Response = "Content-Range";
        public const string Name_Request= "Range";
        public long Begin { get; set; }
        /// <summary>
        /// value can be 0
        /// </summary>
        public long End { get; set; }
        public long TotalSize { get; set; }
        public bool IsBytes { get; set; }
        public CQContentRange()
        {
            IsBytes = true;
            // A Begin of -1 means no start position, and ToString then returns an empty string.
            Begin = -1;
        }
        public bool Parse(string data)
        {
            string text = data.ToUpper();

            // The first six characters are dropped unchecked, so input must start with "bytes=" in
            // any letter case.
            text = text.Remove(0, "BYTES=".Length);

            bool result = true;

            End = TotalSize = 0;
            Begin = 0;

            string[] parData = text.Split(new string[] { "-" }, StringSplitOptions.None);

            for (int i = 0; i < parData.Length; i++)
            {
                // "bytes=-N" asks for the last N bytes: it has no start, and N is its End.
                if (parData[i].Length == 0)
                {
                    if (i == 0)
                        Begin = -1;
                    continue;
                }
                switch(i)
                {
                    case 0:
                        // Convert.ToInt64 throws on non-numeric parts such as "bytes=a-5" rather
                        // than returning false.
                        Begin = Convert.ToInt64(parData[i]);
                        break;
                    case 1:
                        End = Convert.ToInt64(parData[i]);
                        break;
                    // A third part, as in "1-2-3", makes Parse return false, though Begin and End
                    // stay set.
                    default:
                        result = false;
                        break;
                }
            }
            return result;
        }

        public override string ToString()
        {
            string text = "";
            
            if (Begin >= 0)
            {
                // An End of 0 prints an open range, so "bytes=0-0" comes out as "bytes 0-".
                if (End > 0)
                {
                    text = string.Format("bytes {0}-{1}/{2}", Begin, End, TotalSize);
                }
                else
                {
                    text = string.Format("bytes {0}-", Begin);
                }
            }

            return text;
        }
    }
}
