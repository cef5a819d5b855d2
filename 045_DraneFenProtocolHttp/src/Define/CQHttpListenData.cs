using System.Net.Sockets;

namespace DraneFen.Protocol.Http.Define
{
	/// <summary>
	/// Pairs a parsed request with the accepted client socket, which the OnNewSession handler must
	/// answer and close.
	/// </summary>
	public class CQHttpListenData
	{
		public CQHttpListenData()
		{
		}

		public CQHttpListenData(CQHttpRequest request, Socket socket)
		{
			Request = request;
			ClientSocket = socket;
		}

		public CQHttpRequest Request { get; set; }
		public Socket ClientSocket { get; set; }
		/// <summary>
		/// The bytes of the first block received, from which Request was parsed.
		/// </summary>
		public byte[] Raw { get; set; }
	}
}
