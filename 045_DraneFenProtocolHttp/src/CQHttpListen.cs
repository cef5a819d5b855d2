/*
 * Listens for TCP connections on Address, reads the first block each accepted client sends into a
 * shared 4096-byte buffer, parses it as an HTTP request and raises OnNewSession with the request,
 * the accepted socket and the raw bytes. Address must be set before Open, which closes any earlier
 * listener and starts one pending accept; each completion re-arms a new accept until the socket is
 * closed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DraneFen.Protocol.Http
{
	public class CQHttpListen : IDisposable
	{
		#region Delegate
		public delegate void NewSessionDelegate(Define.CQHttpListenData data);
		public event NewSessionDelegate OnNewSession;

		public delegate void ErrorDelegate(Exception ex);
		public event ErrorDelegate OnError;
		#endregion

		private Socket m_Socket;


		#region Property
		public IPEndPoint Address { get; set; }
		#endregion

		public CQHttpListen()
		{

		}

		/// <summary>
		/// Returns false when setup fails; the failure also goes to the log and OnError.
		/// </summary>
		public Boolean Open()
		{
			Boolean status = true;
			try
			{
				// Resets any earlier listener; this also nulls m_AcceptBuf, so the buffer and args
				// are made afresh below.
				this.Close();
				m_AcceptBuf = new byte[4096];
				m_AcceptArgs = new SocketAsyncEventArgs();
				m_AcceptArgs.SetBuffer(m_AcceptBuf, 0, m_AcceptBuf.Length);
				m_AcceptArgs.Completed += new EventHandler<SocketAsyncEventArgs>(m_AcceptArgs_Completed);

				m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				m_Socket.UseOnlyOverlappedIO = true;
				m_Socket.Bind(Address);
				m_Socket.Listen(100);

				// False means the accept finished synchronously and Completed will not fire, so
				// the handler is queued by hand.
				if (!m_Socket.AcceptAsync(m_AcceptArgs))
					System.Threading.ThreadPool.QueueUserWorkItem(s => m_AcceptArgs_Completed(this, (SocketAsyncEventArgs)s), m_AcceptArgs);
			}
			catch (Exception ex)
			{
				status = false;
				QCommon.Log.ErrorLog.WriteErrorLog(ex, "");
				if (OnError != null)
				{
					OnError(ex);
				}
			}
			return status;
		}

		private SocketAsyncEventArgs m_AcceptArgs;
		private byte[] m_AcceptBuf;

		void m_AcceptArgs_Completed(object sender, SocketAsyncEventArgs e)
		{
			try
			{
				if (e.SocketError == SocketError.Success)
				{
					Http.CQHttpRequest req = new Http.CQHttpRequest();
					// Mono completes the accept at connect, with nothing received: the first block
					// is read from the accepted socket then.
					int size = e.BytesTransferred;
					if (size == 0)
					{
						size = e.AcceptSocket.Receive(m_AcceptBuf);
					}
					byte[] raw = new byte[size];
					// Copied out because m_AcceptBuf is cleared and reused by the next accept; a
					// 512-byte block gives a 512-byte raw.
					Array.Copy(m_AcceptBuf, raw, size);
					String data = Encoding.UTF8.GetString(raw);
					System.Diagnostics.Trace.WriteLine(data);
					req.Parse(data);

					if (OnNewSession != null)
					{
						Http.Define.CQHttpListenData obj = new Http.Define.CQHttpListenData(req, e.AcceptSocket);
						obj.Raw = raw;
						OnNewSession(obj);
					}
				}
			}
			catch (Exception ex)
			{

				QCommon.Log.ErrorLog.WriteErrorLog(ex, "");
			}
			try
			{
				// Closing the listener aborts the pending accept, which ends the loop; other
				// socket errors still re-arm.
				if (e.SocketError != SocketError.OperationAborted)
				{
					Array.Clear(m_AcceptBuf, 0, m_AcceptBuf.Length);
					if (m_AcceptArgs != null)
					{
						m_AcceptArgs.Dispose();
						// Each accept gets new args over the same m_AcceptBuf; the finished ones
						// are disposed.
						m_AcceptArgs = new SocketAsyncEventArgs();
						m_AcceptArgs.SetBuffer(m_AcceptBuf, 0, m_AcceptBuf.Length);
						m_AcceptArgs.Completed += new EventHandler<SocketAsyncEventArgs>(m_AcceptArgs_Completed);
						if (!m_Socket.AcceptAsync(m_AcceptArgs))
							System.Threading.ThreadPool.QueueUserWorkItem(s => m_AcceptArgs_Completed(this, (SocketAsyncEventArgs)s), m_AcceptArgs);
					}
				}
			}
			catch (Exception ex)
			{

				QCommon.Log.ErrorLog.WriteErrorLog(ex, "");
				if (OnError != null)
				{
					OnError(ex);
				}
			}
		}

		public void Close()
		{
			Dispose();
		}



		#region IDisposable 成員

		/// <summary>
		/// Can run repeatedly, as each field is checked and nulled; Open calls it first.
		/// </summary>
		public void Dispose()
		{
			if (m_Socket != null)
			{
				m_Socket.Close();
				m_Socket = null;
			}

			if (m_AcceptArgs != null)
			{
				m_AcceptArgs.Dispose();
				m_AcceptArgs = null;
			}

			m_AcceptBuf = null;
		}

		#endregion
	}
}
