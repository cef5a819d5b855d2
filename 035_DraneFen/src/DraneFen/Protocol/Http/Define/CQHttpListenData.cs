/*
 * Pairs an accepted client socket with its already-parsed request so both can be handed on
 * together.
 */
using System.Net.Sockets;

namespace DraneFen.Protocol.Http.Define
{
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
    }
}
