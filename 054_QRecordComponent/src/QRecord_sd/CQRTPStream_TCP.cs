/*
 * Holds the state of one stream connection: socket, port, track and ID, an RTCP endpoint and
 * packet, an RTP parser and receive packet, and two in-memory buffers. The constructor creates
 * both buffers and the receive packet, so they are not null on a fresh instance.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using DraneFen.Protocol.RTP.Parse;
using DraneFen.Protocol.RTCP;
using DraneFen.Protocol.RTP;

namespace QRecord_sd
{
  public class CQRTPStream_TCP : IDisposable
  {
    public CQRTPStream_TCP()
    {
      this.RecvData = new MemoryStream();
      this.Frame = new MemoryStream();
      this.RTP_Packet = new CQRTPPacket_Recv();
    }

    #region プロパティ
    public IPEndPoint RTCP_Point { get; set; }
    public int ID { get; set; }
    public IQRTP_Parser RTP_Parser { get; set; }
    public MemoryStream Frame { get; set; }
    public CQRTCP_RR RTCP_Packet { get; set; }
    public string Track { get; set; }
    public MemoryStream RecvData { get; set; }
    public Socket Socket { get; set; }
    public int Port { get; set; }
    public CQRTPPacket_Recv RTP_Packet { get; set; }
    #endregion

    #region メソッド
    #region 終了
    /// <summary>
    /// Closes the socket, then the RecvData and Frame buffers, and sets each to null so a repeated
    /// call finds nothing to release.
    /// </summary>
    public void Dispose()
    {
      if (this.Socket != null)
      {
        this.Socket.Close();
        this.Socket = null;
      }

      if (this.RecvData != null)
      {
        this.RecvData.Close();
        this.RecvData.Dispose();
        this.RecvData = null;
      }

      if (this.Frame != null)
      {
        this.Frame.Close();
        this.Frame.Dispose();
        this.Frame = null;
      }
    }
    #endregion
    #endregion
  }
}
