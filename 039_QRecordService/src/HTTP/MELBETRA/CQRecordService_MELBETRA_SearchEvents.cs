/*
 * Answers an HTTP query for recorder events with a plain-text list. Process reads the arguments
 * from the request body, or from the query string when there is no body. BuildResponse then
 * collects events from each device's play-file database and writes the newest ones. Two fields
 * carry state between requests. m_ID holds the ID of the last LATEST query, which ProcessCache
 * matches to rebuild a reply, and m_LastTime holds the oldest time last sent, which BACKWARD pages
 * back from.
 */
namespace QRecordService.HTTP.MELBETRA
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Text;

	using DraneFen.Protocol.Http;

	using QRecordUIDB.Define;

	public class CQRecordService_MELBETRA_SearchEvents : IQHttpProcess, IQHttpCache
	{
		/// <summary>
		/// Starts at construction time, so a BACKWARD that comes before any reply pages back from
		/// when this handler was created.
		/// </summary>
		private DateTime m_LastTime = DateTime.Now;

		public List<CameraData> m_Devices;
		public string m_ID;

		public bool Process(CQHttpRequest request, CQHttpResponse response, object obj)
		{
			var parameters = obj as Dictionary<string, string>;

			bool pass = true;
			// The command is matched without regard to case; the event types keep theirs, as the
			// recorder stored the names.
			var url = request.RawUrl;

			var urlParts = url.Split(new[] { "?" }, StringSplitOptions.None);

			if (urlParts[0].Length > 0)
			{
				// When a body is present, it replaces the query string as the argument text.
				var data = urlParts.Length > 1 ? urlParts[1] : "";

				if (request.ConentLength > 0)
				{
					request.Content.Position = 0;
					// Reads no more than both the declared length and the stream hold, and the cap
					// below keeps the count within one array's range.
					long length = Math.Min(request.ConentLength, request.Content.Length);
					if (length > Int32.MaxValue)
					{
						length = Int32.MaxValue;
					}
					byte[] content = new byte[length];
					var count = request.Content.Read(content, 0, (Int32)length);

					data = Encoding.UTF8.GetString(content, 0, count);
				}
				System.Diagnostics.Trace.WriteLine(string.Format("{0} {1}", url, data));

				CQRecordService.Parseargs_MELBETRA(data, out parameters);
				BuildResponse(parameters, response);
			}
			// Always true, even when the path part is empty and no reply is built.
			return pass;
		}

		private void BuildResponse(Dictionary<string, string> parameters, CQHttpResponse response)
		{
			int listnum = 0;
			string listcommand = "";
			List<string> lsttype = new List<string>();
			List<int> listch = new List<int>();
			string id = DateTime.Now.ToString("yyyyMMddHHmmssfff", DateTimeFormatInfo.InvariantInfo);

			if (parameters.ContainsKey("CHANNEL"))
			{
				var channels = parameters["CHANNEL"].Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
				foreach (var channelText in channels)
				{
					int channel;
					if (int.TryParse(channelText, out channel))
					{
						listch.Add(channel);
					}
				}
			}
			if (parameters.ContainsKey("LIST_NUM"))
			{
				// A missing or unreadable count stays 0, and Take(0) then lists no events.
				int.TryParse(parameters["LIST_NUM"], out listnum);
			}

			if (parameters.ContainsKey("COMMAND"))
			{
				listcommand = parameters["COMMAND"].ToUpperInvariant();
			}

			if (parameters.ContainsKey("ID"))
			{
				id = parameters["ID"];
			}

			if (parameters.ContainsKey("LIST_TYPE"))
			{
				// The longer separators with spaces come first, so "Motion , Alarm" gives "Motion"
				// and "Alarm" without the spaces.
				var types = parameters["LIST_TYPE"].Split(new[] { " , ", ", ", " ,", "," }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < types.Length; ++i)
				{
					lsttype.Add(types[i]);
				}
			}
			StringBuilder text = new StringBuilder();
			// result code
			// 第一行回傳的字串代表要求結果，例如爲0表示為LIST_COMMAND下沒有任何資料，或是LIST_RESULT下一切正常。
			text.Append("0\n");
			text.Append("OK\n");
			if (listcommand == "LATEST")
			{
				// Remembered so that a later cached request carrying the same ID is answered
				// through ProcessCache.
				m_ID = id;
				text.Append(string.Format("EVENT_ID={0}\n", m_ID));
			}
			Dictionary<QRecordComponent.DB.Define.CQEventManagerData, int> eventDevices = new Dictionary<QRecordComponent.DB.Define.CQEventManagerData, int>();
			for (int deviceIndex = 0; deviceIndex < m_Devices.Count; ++deviceIndex)
			{
				var playFiles = new QRecordComponent.DB.CQPlayFileManager();
				playFiles.Open(m_Devices[deviceIndex].DB_PlayFileManager);

				List<QRecordComponent.DB.Define.CQEventManagerData> events = null;
				switch (listcommand)
				{
					case "LATEST":
						playFiles.GetLastEvents(listnum, lsttype, out events);
						break;
					case "BACKWARD":
						playFiles.GetEvents_Back(m_LastTime, listnum, lsttype, out events);
						break;
					default:
						System.Diagnostics.Trace.WriteLine("");
						break;
				}

				// 只接受所有channel中離時間現在最近的listnum 筆資料
				// 不排重複
				if (events != null)
				{
					for (int i = 0; i < events.Count; ++i)
					{
						eventDevices.Add(events[i], deviceIndex);
					}
				}
			}

			// ToList copies the keys at once, so the removals from eventDevices below don't change
			// this sequence.
			var newest = eventDevices.Keys.ToList().OrderByDescending(x => x.Time).Take(listnum);
			for (int i = 0; i < newest.Count(); ++i)
			{
				// Each line is name, channel and time. The channel is the device index plus one,
				// so the first device is reported as channel 1.
				text.Append(string.Format("{0} {1} {2}\n", newest.ElementAt(i).Name, (eventDevices[newest.ElementAt(i)] + 1), newest.ElementAt(i).Time.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo)));
				eventDevices.Remove(newest.ElementAt(i));
			}

			if (newest.Count() > 0)
			{
				// The oldest time sent becomes the point the next BACKWARD request pages back
				// from.
				m_LastTime = newest.Min(x => x.Time);
			}

			var bytes = Encoding.ASCII.GetBytes(text.ToString());
			response.Content.Write(bytes, 0, bytes.Length);

			// Rewound so that the reply is read from the start of the stream.
			response.Content.Position = 0;
			response.ConentLength = response.Content.Length;

			response.ContentType.Type = "text/plain";


			response.Set_200();
		}

		public IQHttpCacheManager Caches
		{
			get;
			set;
		}

		public QHttpCacheResults ProcessCache(CQHttpRequest request, CQHttpResponse response, object obj)
		{
			var parameters = obj as Dictionary<string, string>;
			QHttpCacheResults ret = QHttpCacheResults.Continue;
			// Here the arguments are taken from obj as given, not parsed from a body. Any other ID
			// lets the request go on to normal processing.
			if (parameters.ContainsKey("ID") && parameters["ID"] == m_ID)
			{
				BuildResponse(parameters, response);
				ret = QHttpCacheResults.OK;
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("");
			}
			return ret;
		}

		public bool IsTimeOut()
		{
			// Cached replies never expire.
			return false;
		}
	}
}
