/*
 * Holds one byte range, read from a Range request header or written out for a Content-Range answer
 * header. A Begin of -1 means no start was given, which is also the constructed state; an End of 0
 * means open-ended.
 */
using System;
using System.Collections.Generic;

namespace DraneFen.Protocol.Http.Define
{
    public class CQContentRange
    {
        public const string Name_Response = "Content-Range";
        public const string Name_Request = "Range";
        public long Begin { get; set; }
        public long End { get; set; }
        public long TotalSize { get; set; }
        public bool IsBytes { get; set; }

        public CQContentRange()
        {
            IsBytes = true;
            Begin = -1;
        }
        public bool Parse(string data)
        {
            //bytes=232345-
            string temp = data.ToUpper();
            // The first six characters are dropped unchecked, so the value must start with bytes=.
            // bytes=100- gives Begin 100 and End 0; bytes=-500 gives Begin -1 and End 500.
            // Non-digit text makes Convert.ToInt64 throw.
            temp = temp.Remove(0, "BYTES=".Length);

            Begin = End = TotalSize = 0;
            bool ret = true;
            string[] ans = temp.Split(new string[] { "-" }, StringSplitOptions.None);
            for (int i = 0; i < ans.Length; i++)
            {
                if (ans[i].Length == 0)
                {
                    if (i == 0)
                        Begin = -1;
                    continue;
                }
                switch (i)
                {
                    case 0:
                        Begin = Convert.ToInt64(ans[i]);
                        break;
                    case 1:
                        End = Convert.ToInt64(ans[i]);
                        break;
                    default:
                        // A third part, as in 1-2-3, makes the result false but keeps Begin and
                        // End.
                        ret = false;
                        break;
                }
            }
            return ret;
        }
        public override string ToString()
        {
            string ret = "";
            if (Begin >= 0)
            {            
                // An End of 0 prints the open form, such as bytes 100-, with no total.
                if (End > 0)
                {                 
                    ret = string.Format("bytes {0}-{1}/{2}", Begin, End, TotalSize);
                }
                else
                {
                    ret = string.Format("bytes {0}-", Begin);
                }
            }
            return ret;
        }

    }
}
