using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DraneFen.Protocol.Http.Define;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace DraneFen.Protocol.Http
{
	public class CQHttpRequest : IDisposable
	{
		#region Property
		public String Method { get; set; }
		public String Protocol { get; set; }
		public String RawUrl { get; set; }
		public Dictionary<String, String> Headers { get; set; }

		public CQReqHeader Header { get; set; }
		public CQAuthBuilder AuthBuild { get; set; }
		public CQContentRange Range { get; set; }
		public CQEncoding Encoding { get; set; }
		public Stream Content { get; set; }
		public long ConentLength { get; set; }
		#endregion

		public CQHttpRequest()
		{
			this.Encoding = new CQEncoding();
			this.Range = new CQContentRange();
			this.AuthBuild = new CQAuthBuilder();
			this.Header = new CQReqHeader();
			this.Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			this.Content = new MemoryStream();
		}
 
		/// <summary>
		/// Trace output is a side effect of every call.
		/// </summary>
		public override string ToString()
		{
			String result = "";
			//抓取Header
			result += Header;
			result += AuthBuild;
			result += "\r\n";
			Trace.WriteLine(result);
			return result;
		}

		/// <summary>
		/// Header lines are written as "name:value" with no space, in dictionary order. The blank
		/// line from the final AppendLine ends the header block.
		/// </summary>
		public bool Build(out String data)
		{
			bool status = true;
			data = "";
			StringBuilder builder = new StringBuilder();
			builder.AppendLine(string.Format("{0} {1} {2}", this.Method, this.RawUrl, this.Protocol));
			for (int i = 0; i < Headers.Count; i++)
			{
				builder.AppendLine(string.Format("{0}:{1}", Headers.ElementAt(i).Key, Headers.ElementAt(i).Value));
			}
			builder.AppendLine();

			data = builder.ToString();
			return status;
		}


		/// <summary>
		/// Parses request text: line 0 is the request line, the lines up to the blank line are
		/// headers, and what follows it is the body, written to Content. The headers, Range,
		/// Encoding and body of an earlier request on the connection are dropped first.
		/// Returns false only when an exception is logged; a request line that fails the regex
		/// leaves Method, RawUrl and Protocol unchanged.
		/// </summary>
		public bool Parse(String data)
		{
			bool status = true;
			try
			{
				Headers.Clear();
				Range = new CQContentRange();
				Encoding = new CQEncoding();
				Content.SetLength(0);
				ConentLength = 0;
				int body = data.IndexOf("\r\n\r\n");
				String text = (body < 0) ? data : data.Substring(0, body);

				Match m;
				String[] tmp = text.Split(new[] { "\r\n" }, StringSplitOptions.None);
				for (int i = 0; i < tmp.Length; i++)
				{
					if (i == 0)
					{
						var regex = new Regex(@"^(?<method>\S+)\s(?<url>\S+)\s(?<protocol>\S+)", RegexOptions.Compiled);
						m = regex.Match(tmp[i]);
						if (m.Success)
						{
							Method = m.Result("${method}");
							RawUrl = m.Result("${url}");
							// Only "%20" is unescaped; other percent escapes stay in RawUrl as
							// received.
							RawUrl = RawUrl.Replace("%20", " ");
							Protocol = m.Result("${protocol}");
						}
					}
					else if (!string.IsNullOrEmpty(tmp[i]))
					{
						// With a count of 2, the split stops after the first separator, so a value
						// like "Host: a:80" keeps "a:80". ": " is listed first so that one leading
						// space is dropped.
						String[] str = (tmp[i]).Split(new []{ ": ", ":" }, 2, StringSplitOptions.RemoveEmptyEntries);
						if (str.Length > 1)
						{
							// A repeated header name keeps only its last value.
							if (!Headers.ContainsKey(str[0]))
							{
								Headers.Add(str[0], str[1]);
							}
							else
							{
								Headers[str[0]] = str[1];
							}
							// Header names are compared case-insensitively, in Headers too.
							if (str[0].ToUpper() == "Range".ToUpper())
							{
								Range.Parse(str[1]);
							}
							else if (str[0].ToUpper() == "Accept-Encoding".ToUpper())
							{
								Encoding.Parse(str[1]);
							}
							else if (str[0].ToUpper() == "Content-Length".ToUpper())
							{
								ConentLength = Convert.ToInt64(str[1]);
							}
						}
					}
				}
				tmp = null;
				if (body >= 0)
				{
					byte[] buf = System.Text.Encoding.UTF8.GetBytes(data.Substring(body + 4));
					Content.Write(buf, 0, buf.Length);
					Content.Position = 0;
				}
			}
			catch (Exception ex)
			{
				status = false;
				QCommon.Log.ErrorLog.WriteErrorLog(ex, "");
			}
			return status;
		}
		/// <summary>
		/// Parses the request held in data, whose bytes it takes (a body longer than ConentLength stays in
		/// Content). False while data holds no whole header yet.
		/// </summary>
		public bool Parse(MemoryStream data)
		{
			String text = System.Text.Encoding.UTF8.GetString(data.ToArray());
			if (text.IndexOf("\r\n\r\n") < 0)
			{
				return false;
			}
			data.SetLength(0);
			return Parse(text);
		}
		#region IDisposable 成員

		/// <summary>
		/// Sets Headers and Content to null, so Build, Parse or another read after Dispose throws.
		/// </summary>
		public void Dispose()
		{
			if (Headers != null)
			{
				Headers.Clear();
				Headers = null;
			}

			if (Content != null)
			{
				Content.Close();
				Content.Dispose();
				Content = null;
			}
		}

		#endregion
	}
}
