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
		/// BACKWARD paging starts from when this object was created, until a listing moves it.
		/// </summary>
		private DateTime m_LastTime = DateTime.Now;

		public List<CameraData> m_Devices;
		public string m_ID;

		public bool Process(CQHttpRequest request, CQHttpResponse response, object obj)
		{
			var pp = obj as Dictionary<string, string>;

			bool pass = true;
			// The command is matched without regard to case; the event types keep theirs, as the
			// recorder stored the names.
			var url = request.RawUrl;

			var tt = url.Split(new[] { "?" }, StringSplitOptions.None);

			if (tt[0].Length > 0)
			{
				var data = tt.Length > 1 ? tt[1] : "";

				if (request.ConentLength > 0)
				{
					request.Content.Position = 0;
					// The read is bounded by both the declared length and the stream's real
					// length, then clamped to what Read accepts.
					long length = Math.Min((long)request.ConentLength, request.Content.Length);
					if (length > Int32.MaxValue)
					{
						length = Int32.MaxValue;
					}
					byte[] bytes1 = new byte[length];
					var iii = request.Content.Read(bytes1, 0, (Int32)length);

					data = Encoding.UTF8.GetString(bytes1, 0, iii);
				}
				System.Diagnostics.Trace.WriteLine(string.Format("{0} {1}", url, data));

				CQRecordService.Parseargs_MELBETRA(data, out pp);
				BuildResponse(pp, response);
			}
			return pass;
		}

		private void BuildResponse(Dictionary<string, string> pp, CQHttpResponse response)
		{
			int listnum = 0;
			string listcommand = "";
			List<string> lsttype = new List<string>();
			List<int> listch = new List<int>();
			string id = DateTime.Now.ToString("yyyyMMddHHmmssfff", DateTimeFormatInfo.InvariantInfo);

			if (pp.ContainsKey("CHANNEL"))
			{
				var cc = pp["CHANNEL"].Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
				foreach (var ii in cc)
				{
					int jj;
					if (int.TryParse(ii, out jj))
					{
						listch.Add(jj);
					}
				}
			}
			if (pp.ContainsKey("LIST_NUM"))
			{
				int.TryParse(pp["LIST_NUM"], out listnum);
			}

			if (pp.ContainsKey("COMMAND"))
			{
				listcommand = pp["COMMAND"].ToUpperInvariant();
			}

			if (pp.ContainsKey("ID"))
			{
				id = pp["ID"];
			}

			if (pp.ContainsKey("LIST_TYPE"))
			{
				// Commas with or without surrounding spaces separate the types.
				var kk = pp["LIST_TYPE"].Split(new[] { " , ", ", ", " ,", "," }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < kk.Length; ++i)
				{
					lsttype.Add(kk[i]);
				}
			}
			StringBuilder data1 = new StringBuilder();
			// result code
			// 第一行回傳的字串代表要求結果，例如爲0表示為LIST_COMMAND下沒有任何資料，或是LIST_RESULT下一切正常。
			data1.Append("0\n");
			data1.Append("OK\n");
			if (listcommand == "LATEST")
			{
				// The ID of the last LATEST request is kept so ProcessCache can answer a repeat of
				// that ID by rebuilding the list.
				m_ID = id;
				data1.Append(string.Format("EVENT_ID={0}\n", m_ID));
			}
			Dictionary<QRecordComponent.DB.Define.CQEventManagerData, int> result = new Dictionary<QRecordComponent.DB.Define.CQEventManagerData, int>();
			for (int chi = 0; chi < m_Devices.Count; ++chi)
			{
				var pdb = new QRecordComponent.DB.CQPlayFileManager();
				pdb.Open(m_Devices[chi].DB_PlayFileManager);

				List<QRecordComponent.DB.Define.CQEventManagerData> data2 = null;
				switch (listcommand)
				{
					case "LATEST":
						pdb.GetLastEvents(listnum, lsttype, out data2);
						break;
					case "BACKWARD":
						pdb.GetEvents_Back(m_LastTime, listnum, lsttype, out data2);
						break;
					default:
						System.Diagnostics.Trace.WriteLine("");
						break;
				}

				// 只接受所有channel中離時間現在最近的listnum 筆資料
				// 不排重複
				if (data2 != null)
				{
					for (int jj = 0; jj < data2.Count; ++jj)
					{
						result.Add(data2[jj], chi);
					}
				}
			}

			// The per-channel results are merged newest first, and listnum caps the merged total,
			// not each channel. With two channels returning 5 events each and listnum 5, only the
			// 5 newest of the 10 are sent.
			var list1 = result.Keys.ToList().OrderByDescending(x => x.Time).Take(listnum);
			for (int ii = 0; ii < list1.Count(); ++ii)
			{
				// The channel number is the device index plus one, so the first camera is reported
				// as channel 1.
				data1.Append(string.Format("{0} {1} {2}\n", list1.ElementAt(ii).Name, (result[list1.ElementAt(ii)] + 1), list1.ElementAt(ii).Time.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo)));
				result.Remove(list1.ElementAt(ii));
			}

			if (list1.Count() > 0)
			{
				// The oldest time returned becomes the cursor for the next BACKWARD page. For
				// example, if events at 10:05, 10:03 and 10:01 are sent, the next page asks for
				// events before 10:01.
				m_LastTime = list1.Min(x => x.Time);
			}

			// Characters outside ASCII in event names are not kept as sent.
			var bytes2 = Encoding.ASCII.GetBytes(data1.ToString());
			response.Content.Write(bytes2, 0, bytes2.Length);

			// The stream is rewound so the response is sent from its start.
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
			var pp = obj as Dictionary<string, string>;
			QHttpCacheResults ret = QHttpCacheResults.Continue;
			// Only a request whose ID equals the stored LATEST ID is handled here. Any other
			// request continues to Process.
			if (pp.ContainsKey("ID") && pp["ID"] == m_ID)
			{
				BuildResponse(pp, response);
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
			return false;
		}
	}
}
