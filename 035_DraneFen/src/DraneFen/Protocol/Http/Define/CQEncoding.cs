/*
 * Keeps the encoding tokens of an Accept-Encoding or Content-Encoding header. Parse appends
 * tokens, Copy replaces them, and ToString emits the first one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DraneFen.Protocol.Http.Define
{
    /// <summary>
    /// Accept-Encoding: gzip
    /// Content-Encoding
    /// </summary>
    public class CQEncoding
    {
        public const string Name_Request = "Accept-Encoding";
        public const string Name_Response = "Content-Encoding";
        public bool CanEncoding
        {
            get
            {
                return EncodingTypes.Count > 0;
            }
        }
        public List<string> EncodingTypes { get; set; }
        public CQEncoding()
        {
            EncodingTypes = new List<string>();
        }
        public bool Parse(string data)
        {
            bool result = true;

            // "gzip, deflate" gives gzip and deflate. Tokens are appended without clearing, so
            // repeated calls accumulate, and the result is always true.
            string[] types = data.Split(new string[]{" , ", ", "," ,", ","},StringSplitOptions.RemoveEmptyEntries);
            EncodingTypes.AddRange(types);

            return result;
        }
        public void Copy(CQEncoding data)
        {
            EncodingTypes.Clear();
            EncodingTypes.AddRange(data.EncodingTypes);
        }
        public override string ToString()
        {
            string text = "";
            if (EncodingTypes.Count > 0)
            {
                text = EncodingTypes.First();
            }
            return text;
        }
    }
}
