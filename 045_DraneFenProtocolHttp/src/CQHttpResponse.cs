using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using DraneFen.Protocol.Http.Define;

namespace DraneFen.Protocol.Http
{
    /// <summary>
    /// The answer to one request: status line, headers and content. A session sends the text of
    /// BuildHeader, then Content; a push session sends BuildMultiHeader_Main once, then
    /// BuildMultiHeader_Part before each part.
    /// </summary>
    public class CQHttpResponse
    {
        /// <summary>
        /// Separates the parts of a multipart push ("--1").
        /// </summary>
        public const string Boundary = "1";

        #region Property
        public int Code { get; set; }
        public string Message { get; set; }
        public string Protocol { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public Stream Content { get; set; }
        public long ConentLength { get; set; }
        public CQContentType ContentType { get; set; }
        public bool KeepLive { get; set; }
        public string Realm { get; set; }
        public string Nonce { get; set; }
        public AuthTypes Type { get; set; }
        #endregion

        public CQHttpResponse()
        {
            Protocol = "HTTP/1.1";
            KeepLive = true;
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Content = new MemoryStream();
            ContentType = new CQContentType();
            Type = AuthTypes.Anonymous;
            Set_200();
        }

        public void Set_200()
        {
            Code = 200;
            Message = "OK";
        }
        public void Set_400()
        {
            Code = 400;
            Message = "Bad Request";
        }
        /// <summary>
        /// The nonce is kept for Digest only.
        /// </summary>
        public void Set_401(string realm, string nonce, AuthTypes auth)
        {
            Code = 401;
            Message = "Unauthorized";
            Realm = realm;
            Nonce = (auth == AuthTypes.Digest) ? nonce : "";
            Type = auth;
        }
        public void Set_404()
        {
            Code = 404;
            Message = "Not Found";
        }
        public void Set_501()
        {
            Code = 501;
            Message = "Not Implemented";
        }

        /// <summary>
        /// Drops the content (a stream handed to SetContent is disposed) and starts an empty one.
        /// </summary>
        public void ClearContent()
        {
            if (Content != null)
            {
                Content.Dispose();
            }
            Content = new MemoryStream();
            ConentLength = 0;
        }
        public void SetContent(byte[] data, CQContentType type)
        {
            SetContent(new MemoryStream(data), type);
        }
        /// <summary>
        /// The content is sent from the stream's position to its end; a null type keeps ContentType.
        /// </summary>
        public void SetContent(Stream data, CQContentType type)
        {
            if (Content != null && Content != data)
            {
                Content.Dispose();
            }
            Content = data;
            ConentLength = data.Length - data.Position;
            if (type != null)
            {
                ContentType.Copy(type);
            }
        }

        /// <summary>
        /// Status line, WWW-Authenticate for a 401, Content-Type, Content-Length, Connection and
        /// Headers, ended by the blank line. With trace, the text also goes to Trace.
        /// </summary>
        public bool BuildHeader(out string hr, bool trace = false)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("{0} {1} {2}\r\n", Protocol, Code, Message);
            if (Code == 401 && Type == AuthTypes.Basic)
            {
                builder.AppendFormat("WWW-Authenticate: Basic realm=\"{0}\"\r\n", Realm);
            }
            else if (Code == 401 && Type == AuthTypes.Digest)
            {
                builder.AppendFormat("WWW-Authenticate: Digest realm=\"{0}\", nonce=\"{1}\"\r\n", Realm, Nonce);
            }
            builder.AppendFormat("{0}: {1}\r\n", CQContentType.Name_Response, ContentType);
            builder.AppendFormat("Content-Length: {0}\r\n", ConentLength);
            builder.AppendFormat("Connection: {0}\r\n", KeepLive ? "keep-alive" : "close");
            AppendHeaders(builder);
            hr = builder.ToString();
            if (trace)
            {
                Trace.WriteLine(hr);
            }
            return true;
        }

        /// <summary>
        /// The header of a multipart push: its parts follow on the same connection.
        /// </summary>
        public bool BuildMultiHeader_Main(out string hr)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("{0} {1} {2}\r\n", Protocol, Code, Message);
            builder.Append("Connection: keep-alive\r\n");
            builder.AppendFormat("{0}: multipart/x-mixed-replace;boundary={1}\r\n", CQContentType.Name_Response, Boundary);
            AppendHeaders(builder);
            hr = builder.ToString();
            return true;
        }

        /// <summary>
        /// The boundary and header of one part of ConentLength bytes of ContentType.
        /// </summary>
        public bool BuildMultiHeader_Part(out string hr)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("\r\n--{0}\r\n", Boundary);
            builder.AppendFormat("{0}: {1}\r\n", CQContentType.Name_Response, ContentType);
            builder.AppendFormat("Content-Length: {0}\r\n", ConentLength);
            AppendHeaders(builder);
            hr = builder.ToString();
            return true;
        }

        /// <summary>
        /// Reads a received answer: the status line into Protocol, Code and Message, the lines up
        /// to the blank line into Headers. index is where the body starts. False when the status
        /// line is not "protocol code message".
        /// </summary>
        public bool Parse(string data, out int index)
        {
            int end = data.IndexOf("\r\n\r\n");
            index = (end < 0) ? data.Length : end + 4;
            string[] lines = data.Substring(0, (end < 0) ? data.Length : end).Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] status = lines[0].Split(new[] { ' ' }, 3);
            int code;
            if (status.Length < 2 || !int.TryParse(status[1], out code))
            {
                return false;
            }
            Protocol = status[0];
            Code = code;
            Message = (status.Length > 2) ? status[2] : "";
            Headers.Clear();
            for (int i = 1; i < lines.Length; i++)
            {
                string[] h = lines[i].Split(new[] { ':' }, 2);
                if (h.Length == 2)
                {
                    Headers[h[0].Trim()] = h[1].Trim();
                }
            }
            return true;
        }

        private void AppendHeaders(StringBuilder builder)
        {
            foreach (KeyValuePair<string, string> h in Headers)
            {
                builder.AppendFormat("{0}: {1}\r\n", h.Key, h.Value);
            }
            builder.Append("\r\n");
        }
    }
}
