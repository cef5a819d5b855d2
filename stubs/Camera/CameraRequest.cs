// Stand-in (stubs/Camera): a request as the camera reads it (HTTP or RTSP alike: request line, headers, body), with
// its query (and form body) and Basic credentials, and the reply to it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace Camera
{
    public sealed class CameraRequest
    {
        public string Method;
        public string Target;
        public string Path;
        public string Protocol;
        public string Body = "";
        public string User;
        public string Password;
        public readonly NameValueCollection Query = new NameValueCollection();
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public StreamReader Reader;
        public Stream Stream;

        /// <summary>
        /// The next request on the connection (first: the start of its line, if already read), or null once the peer
        /// has closed it.
        /// </summary>
        public static CameraRequest Read(StreamReader reader, Stream stream, string first = "")
        {
            string line = first + reader.ReadLine();
            if (string.IsNullOrEmpty(line)) return null;
            string[] parts = line.Split(' ');
            CameraRequest request = new CameraRequest { Reader = reader, Stream = stream, Method = parts[0], Target = parts.Length > 1 ? parts[1] : "/", Protocol = parts.Length > 2 ? parts[2] : "HTTP/1.0" };
            int question = request.Target.IndexOf('?');
            request.Path = question < 0 ? request.Target : request.Target.Substring(0, question);
            if (question >= 0) request.AddPairs(request.Target.Substring(question + 1));
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            string value;
            if (request.Headers.TryGetValue("Content-Length", out value))
            {
                char[] body = new char[int.Parse(value)];
                for (int read = 0; read < body.Length; ) read += reader.Read(body, read, body.Length - read);
                request.Body = new string(body);
                if (request.Headers.TryGetValue("Content-Type", out value) && value.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase)) request.AddPairs(request.Body);
            }
            if (request.Headers.TryGetValue("Authorization", out value) && value.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(value.Substring(6).Trim()));
                int colon = credentials.IndexOf(':');
                request.User = colon < 0 ? credentials : credentials.Substring(0, colon);
                request.Password = colon < 0 ? "" : credentials.Substring(colon + 1);
            }
            return request;
        }

        /// <summary>
        /// Adds the pairs "name=value&amp;..." of a query or a form body to Query.
        /// </summary>
        private void AddPairs(string pairs)
        {
            foreach (string pair in pairs.Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0) Query[Uri.UnescapeDataString(pair.Substring(0, equals))] = Uri.UnescapeDataString(pair.Substring(equals + 1));
            }
        }

        /// <summary>
        /// Writes the reply (status, the extra header lines, a body: text unless a Content-Type line is given) and one
        /// log line. An HTTP reply closes the connection; an RTSP one keeps it.
        /// </summary>
        public void Reply(int status, string body, params string[] headers)
        {
            string reason = status == 200 ? "OK" : status == 401 ? "Unauthorized" : status == 404 ? "Not Found" : status == 503 ? "Service Unavailable" : "Bad Request";
            StringBuilder reply = new StringBuilder();
            reply.Append(Protocol).Append(' ').Append(status).Append(' ').Append(reason).Append("\r\n");
            foreach (string header in headers) reply.Append(header).Append("\r\n");
            byte[] content = Encoding.UTF8.GetBytes(body);
            if (!Array.Exists(headers, h => h.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))) reply.Append("Content-Type: text/plain\r\n");
            reply.Append("Content-Length: ").Append(content.Length).Append("\r\n");
            if (Protocol.StartsWith("HTTP", StringComparison.Ordinal)) reply.Append("Connection: close\r\n");
            reply.Append("\r\n");
            byte[] head = Encoding.ASCII.GetBytes(reply.ToString());
            lock (Stream)
            {
                Stream.Write(head, 0, head.Length);
                Stream.Write(content, 0, content.Length);
                Stream.Flush();
            }
            Console.WriteLine(Method + " " + Target + " " + status);
        }
    }
}
