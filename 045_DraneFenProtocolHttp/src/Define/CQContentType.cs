/*
 * Holds a Content-Type value (media type, multipart boundary and charset), parsed from a header
 * value or written back by ToString.
 */
using System;

namespace DraneFen.Protocol.Http.Define
{
	public class CQContentType
	{
		public const string Name_Response = "Content-Type";

		public String Multipart { get; set; }
		public String Type { get; set; }
		public String Charset { get; set; }

		public CQContentType()
		{ 
			Type = "text/html";
		}

		public void Copy(CQContentType data)
		{
			Type = data.Type;
			Charset = data.Charset;
			Multipart = data.Multipart;
		}

		public bool Parse(string data)
		{
			bool status = true;
			// Text before the first ';' is the type; later parts are name=value pairs, of which
			// only boundary is kept, quotes stripped. Spaces are not trimmed, so "a; boundary=x"
			// leaves " boundary" unmatched.
			var tmp = data.Split(';');
			for (int i = 0; i < tmp.Length; i++)
			{
				if (i == 0)
				{
					Type = tmp[0];
				}
				else
				{
					var values = tmp[i].Split('=');
					if (values.Length == 2)
					{

						if (values[0] == "boundary")
						{
							Multipart = values[1].Replace("\"", "");
						}
					}
					else
					{
						status = false;
					}
				}
			}
			return status;
		}

		public override string ToString()
		{
			string result = Type;

			if (!String.IsNullOrEmpty(Multipart))
			{
				result += ";boundary=" + Multipart;
			}
			if (!String.IsNullOrEmpty(Charset))
			{
				result += ";charset=" + Charset;
			}
			return result;
		}
	}
}
