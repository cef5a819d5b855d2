/*
 * Parses the text of an HTTP header: the first line becomes Method, RawUrl and Protocol, and each
 * later "name: value" line goes into Headers under an upper-cased name. Range and Accept-Encoding
 * values are also handed to the Range and Encode objects. After all lines are read, ConentLength
 * is taken from the stored Content-Length entry. ParseHeader catches any exception, logs it and
 * returns false, and fields set before the failure keep their values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using QCommon.Log;
using DraneFen.Protocol.Http.Define;
using System.Diagnostics;

namespace DraneFen.Protocol.Http
{
    public class CQHttpHeader
    {
        #region 属性

        /// <summary>
        /// 请求类型，如GET / HTTP/1.1 则Method=GET
        /// </summary>
        public string Method { get; set; }
        public string Protocol { get; set; }
        public string RawUrl { get; set; }
        public Int64 ConentLength { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public CQContentType ContentType { get; set; }
        public CQContentRange Range { get; set; }
        public CQEncoding Encode { get; set; }

        #endregion
        /// <summary>
        /// Range and Encode are created here because ParseHeader calls Parse on them without
        /// checking for null.
        /// </summary>
        public CQHttpHeader()
        {
            this.Headers = new Dictionary<string, string>();
            this.Range = new CQContentRange();
            this.Encode = new CQEncoding();
        }

        public bool ParseResponse(byte[] data, int len)
        {
            return true;
        }

        public bool ParseRequest(byte[] data, int len)
        {
            return true;
        }

        private bool ParseHeader(string data)
        {
            bool bRet = true;
            try
            {
                // Dropping empty entries also drops the blank line that ends a header, so index 0
                // is the first non-empty line whatever precedes it.
                string[] headerArr = data.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i1 = 0; i1 < headerArr.Length; i1++)
                {
                    if (i1 == 0)
                    {
                        // The pattern needs three non-space runs, each pair separated by one
                        // whitespace character. "GET /a%20b HTTP/1.1" gives Method "GET", RawUrl
                        // "/a b" and Protocol "HTTP/1.1". A status line "HTTP/1.1 200 OK" would
                        // give Method "HTTP/1.1" and RawUrl "200". If the line does not match, the
                        // three properties keep their previous values, and the remaining lines are
                        // still parsed.
                        Regex quest_first_line = new Regex(@"^(?<method>\S+)\s(?<url>\S+)\s(?<protocol>\S+)", RegexOptions.Compiled);
                        var match = quest_first_line.Match(headerArr[i1]);
                        if (match.Success)
                        {
                            this.Method = match.Result("${method}");
                            this.RawUrl = match.Result("${url}");
                            this.RawUrl = this.RawUrl.Replace("%20", " ");
                            this.Protocol = match.Result("${protocol}");
                        }
                    }
                    else
                    {
                        if (this.RawUrl == "/cgi-bin/power/NetworkBk.cgi")
                        {
                            System.Diagnostics.Trace.WriteLine("");
                        }
                        if (!string.IsNullOrEmpty(headerArr[i1]))
                        {
                            // Splitting only at the first colon keeps a value containing ':' (such
                            // as a URL or time) whole; a line without a value makes
                            // x[1] throw, aborting the rest of the parse.
                            string[] x = headerArr[i1].Split(new String[] { ": ", ":" }, 2, StringSplitOptions.RemoveEmptyEntries);
                            if (x.Length > 0)
                            {
                                // Upper-casing the name makes lookups ignore case. A header that
                                // appears twice keeps its last value.
                                if (!this.Headers.ContainsKey(x[0].ToUpperInvariant()))
                                {
                                    this.Headers.Add(x[0].ToUpperInvariant(), x[1]);
                                }
                                else
                                {
                                    this.Headers[x[0].ToUpperInvariant()] = x[1];
                                }
                                // The name is compared upper-cased, so "range" and "RANGE" both
                                // reach Range.Parse.
                                if (x[0].ToUpperInvariant() == "Range".ToUpperInvariant())
                                {
                                    this.Range.Parse(x[1]);
                                }
                                else if (x[0].ToUpperInvariant() == "Accept-Encoding".ToUpperInvariant())
                                {
                                    this.Encode.Parse(x[1]);
                                }
                            }
                        }
                    }
                }
                // ConentLength changes only when a CONTENT-LENGTH entry parses as an Int64.
                // Otherwise it keeps its previous value, which is 0 on a new instance.
                for (int i2 = 0; i2 < this.Headers.Count; i2++)
                {
                    switch (this.Headers.ElementAt(i2).Key)
                    {
                        case "CONTENT-LENGTH":
                            {
                                Int64 iVal = 0;
                                if (Int64.TryParse(this.Headers.ElementAt(i2).Value, out iVal))
                                {
                                    this.ConentLength = iVal;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
                headerArr = null;
            }
            catch (Exception ex)
            {
                bRet = false;
                // Headers already added before the exception stay in the dictionary.
                ErrorLog.WriteErrorLog(ex, "");
            }
            return bRet;
        }
    }
}
