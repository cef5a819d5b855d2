using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace QRecordUIDB.FOS
{
    /// <summary>
    /// The failover server's watch on one recorder: connects to the recorder's FOS port, reads its
    /// length-prefixed CQFOS_HealthyData, answers each with a CQFOS_ServerData ending in a blank line, and
    /// hands on the cameras that a Start brings. No sign of life for 10 s, or no connection, is TimeOut;
    /// the recorder closing the link is Close.
    /// </summary>
    public class CQFOS_Check : IDisposable
    {
        public enum States { Connect = 0, TimeOut, Close }

        public delegate void UpdatFOSCameraDeleagte(CQFOS_Check check, List<CQFosData_Camera> data);
        public event UpdatFOSCameraDeleagte OnUpdatFOSCamera;

        public string IP { get; private set; }
        public int Port { get; private set; }
        public States State { get; private set; }

        private Socket m_Socket;

        public CQFOS_Check(string ip, int port)
        {
            this.IP = ip;
            this.Port = port;
        }

        public void Open()
        {
            this.State = States.Connect;
            m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            m_Socket.ReceiveTimeout = 10000;
            new Thread(Run) { IsBackground = true }.Start(m_Socket);
        }

        public bool IsTimeOut()
        {
            return this.State == States.TimeOut;
        }

        public void Dispose()
        {
            Socket socket = m_Socket;
            m_Socket = null;
            if (socket != null)
            {
                socket.Close();
            }
        }

        private void Run(object obj)
        {
            Socket socket = (Socket)obj;
            XmlSerializer healthy = new XmlSerializer(typeof(CQFOS_HealthyData));
            XmlSerializer server = new XmlSerializer(typeof(CQFOS_ServerData));
            try
            {
                socket.Connect(this.IP, this.Port);
                byte[] length;
                byte[] xml;
                while ((length = Receive(socket, 4)) != null && (xml = Receive(socket, BitConverter.ToInt32(length, 0))) != null)
                {
                    CQFOS_HealthyData data = (CQFOS_HealthyData)healthy.Deserialize(new MemoryStream(xml));
                    if (data.Command == CQFOS_HealthyData.Commands.Start && OnUpdatFOSCamera != null)
                    {
                        OnUpdatFOSCamera(this, data.FOS_Cameras);
                    }
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (XmlWriter writer = XmlWriter.Create(ms, new XmlWriterSettings() { Encoding = new UTF8Encoding(false) }))
                        {
                            server.Serialize(writer, new CQFOS_ServerData() { ServerTime = DateTime.Now });
                        }
                        byte[] end = Encoding.ASCII.GetBytes("\r\n\r\n");
                        ms.Write(end, 0, end.Length);
                        socket.Send(ms.ToArray());
                    }
                }
                if (socket == m_Socket)
                {
                    this.State = States.Close;
                }
            }
            catch (Exception)
            {
                // Disposed: the state stays as it was; else the recorder is not heard from.
                if (socket == m_Socket)
                {
                    this.State = States.TimeOut;
                }
            }
            socket.Close();
        }

        /// <summary>
        /// Reads count bytes; null when the other side closed first.
        /// </summary>
        private static byte[] Receive(Socket socket, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                if ((n = socket.Receive(buffer, read, count - read, SocketFlags.None)) == 0)
                {
                    return null;
                }
            }
            return buffer;
        }
    }
}
