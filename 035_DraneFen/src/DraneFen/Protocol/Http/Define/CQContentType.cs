/*
 * Parses and renders Content-Type values: a media type with an optional boundary and charset. The
 * push session uses Copy to move a packet's type into the response before it builds each part
 * header.
 */
using System;

namespace DraneFen.Protocol.Http.Define
{
    /// <summary>
    /// # 声明
    /// Content-Type: text/html
    /// Content-Type: multipart/x-mixed-replace;boundary=1
    /// </summary>
    public class CQContentType
    {
        public const string Name_Response = "Content-Type";

        /// <summary>
        /// Fold of multipart
        /// </summary>
        public string Multipart { get; set; }
        /// <summary>
        /// text/html,
        /// application/x-www-form-urlencoded,multipart/form-data,text/plain
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// UTF-8
        /// </summary>
        public string Charset { get; set; }
        public CQContentType()
        {
            // Defaults to text/html.
            Type = "text/html";
        }
        public void Copy(CQContentType data)
        {
            Type = data.Type;
            Charset = data.Charset;
            Multipart = data.Multipart;
        }
        /// <summary>
        /// The first segment becomes Type untrimmed. Every later segment must hold exactly one '=',
        /// or the result becomes false while parsing goes on; only boundary is kept, with quotes
        /// removed. For example, "multipart/x-mixed-replace;boundary=1" gives Multipart "1".
        /// </summary>
        public bool Parse(string data)
        {
            bool result = true;

            string[] cc = data.Split(new char[] { ';' });
            for (int i = 0; i < cc.Length; i++)
            {
                if (i == 0)
                {
                    Type = cc[0];
                }
                else
                {
                    string[] tt = cc[i].Split(new char[] { '=' });
                    if (tt.Length == 2)
                    {
                        if (tt[0].Trim() == "boundary")
                        {
                            Multipart = tt[1].Replace("\"", "");
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The boundary is written before the charset, and empty parameters are left out.
        /// </summary>
        public override string ToString()
        {
            string text = Type;

            if (string.IsNullOrEmpty(Multipart) == false)
            {
                text +=";boundary=" + Multipart;
            }
            if (string.IsNullOrEmpty(Charset) == false)
            {
                text += ";charset=" + Charset;
            }

            return text;
        }
    }
}
