/*
 * Streams recorded video to one HTTP client over a raw socket and takes playback commands back on
 * the same connection. Open parses the request URL, sends the main multipart header, picks a
 * camera and stream from Devices, creates one media data entry, then starts the background send
 * loop and the asynchronous receive. The send loop asks each entry for its next split and writes
 * the first entry's split as a multipart part with X-Time and X-Duration headers. The receive
 * callback rebuilds HTTP requests, deserializes their XML bodies as commands and applies them
 * under m_Mp4Lock, which the send loop also holds. m_IsEnd, set on a failed receive or send, stops
 * the loop.
 */
using System.Linq;

namespace QRecordService.HTTP.Playback1
{
    public class CQHttpSessionRecordPlayback1 : DraneFen.Protocol.Http.IQHttpSession, DraneFen.Protocol.Http.IQHttpCache
    {
        /// <summary>
        /// Filled by each asynchronous receive and cleared before the next one is posted, so stale
        /// bytes from a longer earlier read are not left in it.
        /// </summary>
        private byte[] m_RecvBuf;
        /// <summary>
        /// Chunk buffer for part bodies; Set_200 also reuses it for the main header.
        /// </summary>
        private byte[] m_SendBuf;
        private System.Net.Sockets.SocketAsyncEventArgs m_RecvArgs;
        private System.Net.Sockets.Socket m_Socket;
        /// <summary>
        /// Set by the receive callback when the peer closes or errors, and by SendPlayBackData when
        /// a send fails; the send loop exits on it and IsEnd reports it.
        /// </summary>
        private bool m_IsEnd;
        private System.ComponentModel.BackgroundWorker m_Thread_Send;

        private System.Xml.Serialization.XmlSerializer m_Xml_CQPlayBackPusData;
        private System.Xml.Serialization.XmlSerializer m_Xml_CQPlayBackCommand;
        /// <summary>
        /// MediaDatas stays null until Open finds a camera, and SendPlayBackData uses that null to
        /// choose between an XML text part and a video part.
        /// </summary>
        private CQPlayBackPushData1 m_PlayData;
        private bool m_IsSuspend;

        private System.Collections.Generic.Dictionary<JalbeRen.MP4.Define.CQMP4Index, System.IO.MemoryStream> m_GOPs = new System.Collections.Generic.Dictionary<JalbeRen.MP4.Define.CQMP4Index, System.IO.MemoryStream>();

        private DraneFen.Protocol.Http.CQHttpRequest m_HttpReq = new DraneFen.Protocol.Http.CQHttpRequest();

        /// <summary>
        /// Holds received bytes that the request parser has not consumed yet, including any start
        /// of a following request.
        /// </summary>
        private System.IO.MemoryStream m_PlaybackRecvBuf = new System.IO.MemoryStream();

        /// <summary>
        /// Guards m_PlayData so a command from the receive callback is never applied halfway
        /// through a split being read and sent.
        /// </summary>
        private object m_Mp4Lock;

        public System.Collections.Generic.List<QRecordUIDB.Define.CameraData> Devices
        {
            get;
            set;
        }

        /// <summary>
        /// CheckPlaybackRange picks with First and Last in list order, so the order of this list
        /// decides which range wins.
        /// </summary>
        private System.Collections.Generic.List<CQPlaybackRange> m_PlayBackRanges = new System.Collections.Generic.List<CQPlaybackRange>();

        private System.DateTime m_SeekTime;

        private CQPlaybackRange m_CurrentPlaybackRange;

        private JalbeRen.MP4.CQMP4Reader m_MP4Reader = new JalbeRen.MP4.CQMP4Reader();

        private CQPlayBackCommand.Orientations m_LastOrientation;

        /// <summary>
        /// 0 means the next bytes are parsed as a new request from m_PlaybackRecvBuf; 1 means a
        /// header has been parsed and its body is still short, so received bytes go straight into
        /// the request content.
        /// </summary>
        private int m_RecvSate;

        private bool m_IsNoRecordData;

        private System.DateTime m_FirstOpenTime;

        private System.IO.MemoryStream m_SendPacket = new System.IO.MemoryStream();

        /// <summary>
        /// Grows only when a split is larger than before and is reused otherwise, avoiding an
        /// allocation on every part.
        /// </summary>
        private byte[] m_TempBytes;

        /// <summary>
        /// The 5000 ms send timeout makes a blocked Send throw a TimedOut SocketException, which
        /// Send counts as a retry rather than a hard failure.
        /// </summary>
        public CQHttpSessionRecordPlayback1(System.Net.Sockets.Socket socket, DraneFen.Protocol.Http.CQHttpRequest request)
        {
            this.m_SeekTime = System.DateTime.MinValue;
            this.m_Mp4Lock = new object();
            this.m_PlayData = new CQPlayBackPushData1();
            this.m_Xml_CQPlayBackPusData = new System.Xml.Serialization.XmlSerializer(typeof(CQPlayBackPushData1));
            this.m_Xml_CQPlayBackCommand = new System.Xml.Serialization.XmlSerializer(typeof(CQPlayBackCommand));
            this.m_Thread_Send = new System.ComponentModel.BackgroundWorker();
            this.m_Thread_Send.DoWork += new System.ComponentModel.DoWorkEventHandler(this.m_Thread_Send_DoWork);
            this.m_Socket = socket;
            this.m_Socket.SendTimeout = 5000;
            this.Request = request;
            this.Response = new DraneFen.Protocol.Http.CQHttpResponse();
            this.m_RecvBuf = new byte[this.m_Socket.ReceiveBufferSize];
            this.m_SendBuf = new byte[this.m_Socket.SendBufferSize];
            this.m_RecvArgs = new System.Net.Sockets.SocketAsyncEventArgs();
            this.m_RecvArgs.SetBuffer(this.m_RecvBuf, 0, this.m_RecvBuf.Length);
            this.m_RecvArgs.Completed += new System.EventHandler<System.Net.Sockets.SocketAsyncEventArgs>(this.m_RecvArgs_Completed);
        }

        /// <summary>
        /// Runs until m_IsEnd; each pass holds m_Mp4Lock across GetSplit and the whole send, so a
        /// command waits until the current part has gone out. Exceptions are logged and the loop
        /// goes on, and the finally releases the lock on every pass.
        /// </summary>
        private void m_Thread_Send_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
			while (!this.m_IsEnd)
			{
				try
				{
					System.Threading.Monitor.Enter(this.m_Mp4Lock);
					System.Collections.Generic.List<CQPlaybackMediaData1>.Enumerator enumerator = this.m_PlayData.MediaDatas.GetEnumerator();
					while (enumerator.MoveNext())
					{
						enumerator.Current.GetSplit();
					}
					this.SendPlayBackData();
					// All is also true for an empty list, so the loop then sleeps too; the 100 ms
					// pause keeps it from spinning while nothing advances.
					if (this.m_PlayData.MediaDatas.All((CQPlaybackMediaData1 x) => x.IsSuspend))
					{
						System.Threading.Thread.Sleep(100);
					}
				}
				catch (System.Exception ex)
				{
					System.Diagnostics.Trace.WriteLine(ex.Message);
					System.Diagnostics.Trace.WriteLine(ex.StackTrace);
				}
				finally
				{
					System.Threading.Monitor.Exit(this.m_Mp4Lock);
				}
			}
        }

        /// <summary>
        /// A zero-byte or failed completion marks the session ended and posts no further receive,
        /// so the receive chain stops there.
        /// </summary>
        private void m_RecvArgs_Completed(object sender, System.Net.Sockets.SocketAsyncEventArgs e)
        {
			if (e.SocketError != System.Net.Sockets.SocketError.Success | e.BytesTransferred == 0)
			{
				this.m_IsEnd = true;
			}
			else
			{
				bool recvComplete = false;
				// Appended rather than replaced, so a request split across several receives is
				// parsed once enough bytes have arrived.
				this.m_PlaybackRecvBuf.Write(e.Buffer, 0, e.BytesTransferred);
                System.Diagnostics.Trace.WriteLine("m_RecvArgs_Completed 1");
                System.Diagnostics.Trace.WriteLine(System.Text.Encoding.UTF8.GetString(this.m_PlaybackRecvBuf.ToArray()));
                try
				{
					bool parsed = false;
					// In state 1, parsed is never set and stays false, so the loop runs only once
					// per received chunk.
					do
					{
						if (this.m_RecvSate == 0)
						{
							parsed = this.m_HttpReq.Parse(this.m_PlaybackRecvBuf);
							// Example: ConentLength 120 with 80 body bytes parsed gives state 1,
							// and the rest of the body is copied from later receives.
							if (this.m_HttpReq.Content.Length >= this.m_HttpReq.ConentLength)
							{
								this.m_RecvSate = 0;
								recvComplete = true;
								System.Diagnostics.Trace.WriteLine("this.m_RecvSate == 0 recv_complete = true");
							}
							else
							{
								System.Diagnostics.Trace.WriteLine("this.m_RecvSate == 0 recv_complete = false");
								System.Diagnostics.Trace.WriteLine(System.Text.Encoding.UTF8.GetString(e.Buffer, 0, e.BytesTransferred));
								this.m_RecvSate = 1;
							}
						}
						else if (this.m_RecvSate == 1)
						{
							System.Diagnostics.Trace.WriteLine("this.m_RecvSate == 1");
							// Example: ConentLength 120, Content 80 and 60 bytes received give
							// remain 40; those 40 bytes finish the body and the other 20, from
							// offset 40, are kept in m_PlaybackRecvBuf as the start of the next
							// request.
							int remain = (int)(this.m_HttpReq.ConentLength - this.m_HttpReq.Content.Length);
							if (remain > 0)
							{
								if (remain > e.BytesTransferred)
								{
									remain = e.BytesTransferred;
								}
								this.m_HttpReq.Content.Write(e.Buffer, 0, remain);
							}
							if (this.m_HttpReq.ConentLength == this.m_HttpReq.Content.Length)
							{
								this.m_PlaybackRecvBuf.SetLength(0L);
								this.m_PlaybackRecvBuf.Write(e.Buffer, remain, e.BytesTransferred - remain);
								System.Diagnostics.Trace.WriteLine("this.m_RecvSate == 1 recv_complete = true");
								this.m_RecvSate = 0;
								recvComplete = true;
								if (this.m_PlaybackRecvBuf.Length > 0L)
								{
									System.Diagnostics.Trace.WriteLine(System.Text.Encoding.UTF8.GetString(this.m_PlaybackRecvBuf.ToArray()));
								}
							}
							else if (this.m_HttpReq.ConentLength > this.m_HttpReq.Content.Length)
							{
								System.Diagnostics.Trace.WriteLine("else if (this.m_HttpReq.ConentLength > this.m_HttpReq.Content.Length)");
							}
						}
						if (recvComplete)
						{
							try
							{
								System.Threading.Monitor.Enter(this.m_Mp4Lock);
								// Rewound because writing the body left the position at its end,
								// and the deserializer reads from the current position.
								this.m_HttpReq.Content.Position = 0L;
								if (this.m_HttpReq.Content is System.IO.MemoryStream)
								{
                                    System.Diagnostics.Trace.WriteLine(System.Text.Encoding.UTF8.GetString(((System.IO.MemoryStream)this.m_HttpReq.Content).ToArray()));
								}
								CQPlayBackCommand command = (CQPlayBackCommand)this.m_Xml_CQPlayBackCommand.Deserialize(this.m_HttpReq.Content);
								// Emptied so the next request's body starts from zero length and
								// the length checks above hold.
								this.m_HttpReq.Content.SetLength(0L);
								// The command is accepted when any entry matches its ID and SubID,
								// but SetCommand is then called on every entry, and a Play command
								// restarts the send worker if it has stopped.
								if (this.m_PlayData.MediaDatas.Where((CQPlaybackMediaData1 x) => x.ID == command.ID && x.SubID == command.SubID).Count<CQPlaybackMediaData1>() > 0)
								{
									System.Collections.Generic.List<CQPlaybackMediaData1>.Enumerator commandEnumerator = this.m_PlayData.MediaDatas.GetEnumerator();
									while (commandEnumerator.MoveNext())
									{
										CQPlaybackMediaData1 mediaData = commandEnumerator.Current;
										mediaData.SetCommand(command);
										CQPlayBackCommand.CommandTypes commandType = command.CommandType;
										if (commandType == CQPlayBackCommand.CommandTypes.Play && !this.m_Thread_Send.IsBusy)
										{
											this.m_Thread_Send.RunWorkerAsync();
										}
									}
								}
								else if (command.ID == -1 && command.SubID == -1)
								{
									System.Collections.Generic.List<CQPlaybackMediaData1>.Enumerator seekEnumerator = this.m_PlayData.MediaDatas.GetEnumerator();
									while (seekEnumerator.MoveNext())
									{
										CQPlayBackCommand.CommandTypes commandType = command.CommandType;
										if (commandType == CQPlayBackCommand.CommandTypes.Seek)
										{
											System.DateTime seekTime;
											System.DateTime.TryParse(command.SeekTime, out seekTime);
										}
									}
								}
							}
							catch (System.Exception ex)
							{
								System.Diagnostics.Trace.WriteLine(ex.Message);
								System.Diagnostics.Trace.WriteLine(ex.StackTrace);
								if (this.m_HttpReq.Content is System.IO.MemoryStream)
								{
                                    System.Diagnostics.Trace.WriteLine(System.Text.Encoding.UTF8.GetString(((System.IO.MemoryStream)this.m_HttpReq.Content).ToArray()));
								}
							}
							finally
							{
								System.Threading.Monitor.Exit(this.m_Mp4Lock);
							}
						}
					}
					while (this.m_PlaybackRecvBuf.Length != 0L && parsed);
					System.Array.Clear(this.m_RecvBuf, 0, this.m_RecvBuf.Length);
					// ReceiveAsync returns false when it finished synchronously and Completed is
					// not raised, so the callback is queued on the thread pool instead of being
					// called here, which would nest one call deeper for each synchronous
					// completion.
					if (!this.m_Socket.ReceiveAsync(this.m_RecvArgs))
					{
						System.Diagnostics.Trace.WriteLine("if (e.BytesTransferred > 0)");
						System.Threading.ThreadPool.QueueUserWorkItem(s => this.m_RecvArgs_Completed(this, (System.Net.Sockets.SocketAsyncEventArgs)s), this.m_RecvArgs);
					}
					System.Diagnostics.Trace.WriteLine("this.m_Socket.ReceiveAsync(this.m_RecvArgs);");
				}
				catch (System.Exception ex)
				{
					System.Diagnostics.Trace.WriteLine(ex.Message);
					System.Diagnostics.Trace.WriteLine(ex.StackTrace);
				}
			}
        }

        /// <summary>
        /// Drops the current range from the list before searching, so the same range is not picked
        /// again. Forward takes the first range ending after time; Rewind takes the last one
        /// beginning at or before it. Example: ranges 10:00–10:05 and 10:10–10:15 with time 10:07
        /// Forward give the second. norecorddata is true when nothing is chosen.
        /// </summary>
        private void CheckPlaybackRange(System.DateTime time, out bool norecorddata, CQPlayBackCommand.Orientations ortetion = CQPlayBackCommand.Orientations.Forward, QRecordComponent.DB.CQPlayFileManager.SearchPlaybackTypes searchtype = QRecordComponent.DB.CQPlayFileManager.SearchPlaybackTypes.Current)
        {
			norecorddata = false;
			if (this.m_CurrentPlaybackRange != null)
			{
				System.Diagnostics.Trace.WriteLine("CheckPlaybackRange remove " + this.m_CurrentPlaybackRange.ToString());
				this.m_PlayBackRanges.Remove(this.m_CurrentPlaybackRange);
			}
			this.m_CurrentPlaybackRange = null;
			switch (searchtype)
			{
			case QRecordComponent.DB.CQPlayFileManager.SearchPlaybackTypes.Current:
				switch (ortetion)
				{
				case CQPlayBackCommand.Orientations.Forward:
				{
					System.Collections.Generic.IEnumerable<CQPlaybackRange> forwardRanges = this.m_PlayBackRanges.Where((CQPlaybackRange x) => x.EndDateTime > time);
					if (forwardRanges.Count<CQPlaybackRange>() > 0)
					{
						this.m_CurrentPlaybackRange = forwardRanges.First<CQPlaybackRange>();
					}
					break;
				}
				case CQPlayBackCommand.Orientations.Rewind:
				{
					System.Collections.Generic.IEnumerable<CQPlaybackRange> rewindRanges = this.m_PlayBackRanges.Where((CQPlaybackRange x) => x.BeginDateTime <= time);
					if (rewindRanges.Count<CQPlaybackRange>() > 0)
					{
						this.m_CurrentPlaybackRange = rewindRanges.Last<CQPlaybackRange>();
					}
					break;
				}
				}
				break;
			case QRecordComponent.DB.CQPlayFileManager.SearchPlaybackTypes.Previous:
			{
				// Previous first discards ranges that begin at or after time, then takes the last
				// one that ended by time.
				this.m_PlayBackRanges.RemoveAll((CQPlaybackRange x) => x.BeginDateTime >= time);
				System.Collections.Generic.IEnumerable<CQPlaybackRange> previousRanges = this.m_PlayBackRanges.Where((CQPlaybackRange x) => x.EndDateTime <= time);
				if (previousRanges.Count<CQPlaybackRange>() > 0)
				{
					this.m_CurrentPlaybackRange = previousRanges.Last<CQPlaybackRange>();
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("case CQPlayFileManager.SearchPlaybackTypes.Previous: if (vv.Count() > 0)");
				}
				break;
			}
			case QRecordComponent.DB.CQPlayFileManager.SearchPlaybackTypes.Next:
			{
				// Next first discards ranges that ended by time, then takes the first one
				// beginning after it.
				this.m_PlayBackRanges.RemoveAll((CQPlaybackRange x) => x.EndDateTime <= time);
				System.Collections.Generic.IEnumerable<CQPlaybackRange> nextRanges = this.m_PlayBackRanges.Where((CQPlaybackRange x) => x.BeginDateTime > time);
				if (nextRanges.Count<CQPlaybackRange>() > 0)
				{
					this.m_CurrentPlaybackRange = nextRanges.First<CQPlaybackRange>();
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("case CQPlayFileManager.SearchPlaybackTypes.Next: if (vv.Count() > 0)");
				}
				break;
			}
			}
			norecorddata = (this.m_CurrentPlaybackRange == null);
			if (norecorddata)
			{
				System.Diagnostics.Trace.WriteLine("if (norecorddata == true)");
			}
        }

        public DraneFen.Protocol.Http.CQHttpRequest Request
        {
            get;
            set;
        }

        public DraneFen.Protocol.Http.CQHttpResponse Response
        {
            get;
            set;
        }

        public bool IsEnd()
        {
            return this.m_IsEnd;
        }

        /// <summary>
        /// Returns null once Close has cleared the socket.
        /// </summary>
        public System.Net.IPEndPoint RemoteEnd()
        {
            System.Net.IPEndPoint result = null;
            if (this.m_Socket != null)
            {
                result = (this.m_Socket.RemoteEndPoint as System.Net.IPEndPoint);
            }
            return result;
        }

        public bool Open()
        {
			bool result = true;
			// The URL is upper-cased before splitting, so path and argument names are matched in
			// upper case, such as PLAYBACK1, TIME and KEY.
			string[] urlParts = this.Request.RawUrl.ToUpperInvariant().Split(new string[]
			{
				"?"
			}, System.StringSplitOptions.None);
			try
			{
				// The main 200 header is sent before the path is checked, so a client gets it even
				// when no camera is opened.
				this.Set_200();
				// With no query string this stays null, the foreach below throws, and the catch
				// turns that into a false result.
				System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> dictionaries = null;
				if (urlParts.Length > 1)
				{
					QRecordService.HTTP.CQRecordService.Parseargs(urlParts[1], out dictionaries);
				}
				// Example: "/PLAYBACK1.CGI" splits into just "PLAYBACK1", because empty pieces are
				// removed.
				string[] pathParts = urlParts[0].Split(new string[]
				{
					"/",
					".CGI"
				}, System.StringSplitOptions.RemoveEmptyEntries);
				if (pathParts.Length > 0)
				{
					if (pathParts[0] == "PLAYBACK1")
					{
						QRecordUIDB.Define.CameraStreamData stream = null;
						QRecordUIDB.Define.CameraData camera = null;
						foreach (System.Collections.Generic.Dictionary<string, string> args in dictionaries)
						{
							this.GetCamera_Stream(this.Devices, args, out camera, out stream);
							// Reset for each argument set; a missing or unparsable TIME leaves
							// MinValue, since a failed TryParse writes the default DateTime.
							this.m_FirstOpenTime = System.DateTime.MinValue;
							if (args.ContainsKey("TIME"))
							{
								System.DateTime.TryParse(args["TIME"], out this.m_FirstOpenTime);
							}
							if (camera != null)
							{
								// Sent while MediaDatas is still null for the first camera, so
								// this status goes out as an XML text part before any video.
								this.m_PlayData.Message.ID = 1;
								this.m_PlayData.Message.Info = "Prepare";
								this.SendPlayBackData();
								// Each argument set that finds a camera replaces the list, so only
								// the last matched camera's entry remains.
								this.m_PlayData.MediaDatas = new System.Collections.Generic.List<CQPlaybackMediaData1>();
								CQPlaybackMediaData1 mediaData = new CQPlaybackMediaData1();
								// stream is null when neither SUBKEY nor STREAM matched, and the
								// exception from stream.Key makes Open return false.
								mediaData.Open(camera, stream.Key, args);
								this.m_PlayData.MediaDatas.Add(mediaData);
								if (!this.m_Thread_Send.IsBusy)
								{
									this.m_Thread_Send.RunWorkerAsync();
								}
								// Receiving starts only after the send worker, so a command that
								// arrives at once finds MediaDatas set up.
								if (!this.m_Socket.ReceiveAsync(this.m_RecvArgs))
								{
									this.m_RecvArgs_Completed(this.m_Socket, this.m_RecvArgs);
								}
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				System.Diagnostics.Trace.WriteLine(ex.StackTrace);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Builds one part in m_SendPacket, either the XML push data when MediaDatas is null or a
		/// copy of the first entry's whole MKV_Split, then writes the part header and body; any
		/// send failure ends the session.
		/// </summary>
		private void SendPlayBackData()
		{
			this.m_SendPacket.SetLength(0L);
			try
			{
				if (this.m_PlayData.MediaDatas == null)
				{
					this.m_Xml_CQPlayBackPusData.Serialize(this.m_SendPacket, this.m_PlayData);
				}
				else
				{
					if (this.m_TempBytes == null)
					{
						this.m_TempBytes = new byte[this.m_PlayData.MediaDatas[0].MKV_Split.Length];
					}
					else if (this.m_TempBytes.Length < this.m_PlayData.MediaDatas[0].MKV_Split.Length)
					{
						this.m_TempBytes = new byte[this.m_PlayData.MediaDatas[0].MKV_Split.Length];
					}
					this.m_PlayData.MediaDatas[0].MKV_Split.Position = 0L;
					int count = this.m_PlayData.MediaDatas[0].MKV_Split.Read(this.m_TempBytes, 0, (int)this.m_PlayData.MediaDatas[0].MKV_Split.Length);
					this.m_SendPacket.Write(this.m_TempBytes, 0, count);
					this.m_SendPacket.Position = 0L;
				}
			}
			catch (System.Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				System.Diagnostics.Trace.WriteLine(ex.StackTrace);
			}
			// Set even when building the body threw, in which case the length is whatever was
			// written before the error.
			this.Response.ConentLength = this.m_SendPacket.Length;
			this.Response.ContentType.Charset = "utf-8";
			if (this.m_PlayData.MediaDatas == null)
			{
				this.Response.ContentType.Type = "text/plain";
			}
			else
			{
				this.Response.ContentType.Type = "video/x-matroska";
				// Added on the first part and overwritten later, since Response is shared by every
				// part of the session.
				if (!this.Response.Headers.ContainsKey("X-Time"))
				{
					this.Response.Headers.Add("X-Time", this.m_PlayData.MediaDatas[0].MKV_SplitTime.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo));
				}
				else
				{
					this.Response.Headers["X-Time"] = this.m_PlayData.MediaDatas[0].MKV_SplitTime.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo);
				}
				if (!this.Response.Headers.ContainsKey("X-Duration"))
				{
					this.Response.Headers.Add("X-Duration", this.m_PlayData.MediaDatas[0].MKV_SplitDuration.TotalMilliseconds.ToString());
				}
				else
				{
					this.Response.Headers["X-Duration"] = this.m_PlayData.MediaDatas[0].MKV_SplitDuration.TotalMilliseconds.ToString();
				}
			}
			string header;
			this.Response.BuildMultiHeader_Part(out header);
			try
			{
				byte[] headerBytes = System.Text.Encoding.UTF8.GetBytes(header);
				if (!this.Send(headerBytes, headerBytes.Length, 3))
				{
					throw new System.Exception("if (this.Send(buf, buf.Length) == false)");
				}
				this.m_SendPacket.Position = 0L;
				int readLen;
				// Example: with an 8192-byte m_SendBuf and a 20000-byte packet the reads are 8192,
				// 8192 and 3616, and the short read ends the loop. A packet that is an exact
				// multiple ends with a zero-length read and send.
				do
				{
					readLen = this.m_SendPacket.Read(this.m_SendBuf, 0, this.m_SendBuf.Length);
					if (!this.Send(this.m_SendBuf, readLen, 3))
					{
						throw new System.Exception("if (this.Send(this.m_SendBuf, read_len) == false)");
					}
				}
				while (readLen == this.m_SendBuf.Length);
			}
			catch (System.Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("SendPlayBackData Error: " + ex.Message);
				System.Diagnostics.Trace.WriteLine(ex.StackTrace);
				this.m_IsEnd = true;
			}
		}

		/// <summary>
		/// WouldBlock and TimedOut cost one retry, and any other socket error ends at once. With
		/// retry_times 3 there are up to four attempts, because the loop runs while retries is at
		/// least 0. The continue jumps to that check.
		/// </summary>
		private bool Send(byte[] data, int size, int retry_times = 3)
		{
			int retries = retry_times;
			bool result = true;
			do
			{
				try
				{
					this.m_Socket.Send(data, size, System.Net.Sockets.SocketFlags.None);
				}
				catch (System.Net.Sockets.SocketException ex)
				{
					System.Net.Sockets.SocketError socketErrorCode = ex.SocketErrorCode;
					if (socketErrorCode == System.Net.Sockets.SocketError.WouldBlock || socketErrorCode == System.Net.Sockets.SocketError.TimedOut)
					{
						retries--;
					}
					else
					{
						retries = -1;
					}
					System.Diagnostics.Trace.WriteLine("SendPlayBackData Error: " + ex.ErrorCode);
					continue;
				}
				return result;
			}
			while (retries >= 0);
			result = false;
			return result;
		}

		/// <summary>
		/// Sends the main header straight through the socket rather than through Send, so any
		/// exception goes back to Open's catch.
		/// </summary>
		public void Set_200()
		{
			this.Response.Set_200();
			string header;
			this.Response.BuildMultiHeader_Main(out header);
			System.Array.Clear(this.m_SendBuf, 0, this.m_SendBuf.Length);
			int length = System.Text.Encoding.UTF8.GetBytes(header, 0, header.Length, this.m_SendBuf, 0);
			this.m_Socket.Send(this.m_SendBuf, length, System.Net.Sockets.SocketFlags.None);
		}

		/// <summary>
		/// KEY is tried before CH and SUBKEY before STREAM, each compared with the ToString of the
		/// stored value; the first match in list order wins, and out values stay null when nothing
		/// matches.
		/// </summary>
		private void GetCamera_Stream(System.Collections.Generic.List<QRecordUIDB.Define.CameraData> cameras, System.Collections.Generic.Dictionary<string, string> args, out QRecordUIDB.Define.CameraData camera, out QRecordUIDB.Define.CameraStreamData stream)
		{
			camera = null;
			stream = null;
			if (args.ContainsKey("KEY"))
			{
				System.Collections.Generic.IEnumerable<QRecordUIDB.Define.CameraData> keyMatches = from x in cameras
				where x.IPData.Key.ToString() == args["KEY"]
				select x;
				if (keyMatches.Count<QRecordUIDB.Define.CameraData>() > 0)
				{
					camera = keyMatches.First<QRecordUIDB.Define.CameraData>();
				}
			}
			else if (args.ContainsKey("CH"))
			{
				System.Collections.Generic.IEnumerable<QRecordUIDB.Define.CameraData> channelMatches = from x in cameras
				where x.Channel.ToString() == args["CH"]
				select x;
				if (channelMatches.Count<QRecordUIDB.Define.CameraData>() > 0)
				{
					camera = channelMatches.First<QRecordUIDB.Define.CameraData>();
				}
			}
			if (camera != null)
			{
				if (args.ContainsKey("SUBKEY"))
				{
					System.Collections.Generic.IEnumerable<QRecordUIDB.Define.CameraStreamData> subKeyMatches = from x in camera.Streams
					where x.Key.ToString() == args["SUBKEY"]
					select x;
					if (subKeyMatches.Count<QRecordUIDB.Define.CameraStreamData>() > 0)
					{
						stream = subKeyMatches.First<QRecordUIDB.Define.CameraStreamData>();
						return;
					}
				}
				else if (args.ContainsKey("STREAM"))
				{
					System.Collections.Generic.IEnumerable<QRecordUIDB.Define.CameraStreamData> streamMatches = from x in camera.Streams
					where x.Channel.ToString() == args["STREAM"]
					select x;
					if (streamMatches.Count<QRecordUIDB.Define.CameraStreamData>() > 0)
					{
						stream = streamMatches.First<QRecordUIDB.Define.CameraStreamData>();
					}
				}
			}
		}

        /// <summary>
        /// Each resource is null-checked and then cleared, so a second call does nothing more, and
        /// RemoteEnd returns null afterwards.
        /// </summary>
        public bool Close()
        {
            bool result = true;
            if (this.m_Socket != null)
            {
                this.m_Socket.Close();
                this.m_Socket = null;
            }
            if (this.m_RecvArgs != null)
            {
                this.m_RecvArgs.Dispose();
                this.m_RecvArgs = null;
            }
            if (this.m_PlaybackRecvBuf != null)
            {
                this.m_PlaybackRecvBuf.Close();
                this.m_PlaybackRecvBuf.Dispose();
                this.m_PlaybackRecvBuf = null;
            }
            this.m_Xml_CQPlayBackCommand = null;
            this.m_Xml_CQPlayBackPusData = null;
            this.m_RecvBuf = null;
            this.m_SendBuf = null;
            return result;
        }

        /// <summary>
        /// Caching is not supported by this session; every call throws NotSupportedException.
        /// </summary>
        public DraneFen.Protocol.Http.QHttpCacheResults ProcessCache(DraneFen.Protocol.Http.CQHttpRequest request, DraneFen.Protocol.Http.CQHttpResponse response, object obj)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Always throws NotSupportedException, so callers must not ask this session for a timeout.
        /// </summary>
        public bool IsTimeOut()
        {
            throw new System.NotSupportedException();
        }
    }
}
