// Stand-in for MELBETRA devices on the LAN (outside hardware): answers on UDP 127.0.0.1:7777 the 204-byte AV_SEARCH
// query (bID 1) to port 3332 of the asker, one reply per device, either as the binary packet or, for TextReply, as
// "MELBETRA-v1000" with KEY=value&... text from byte 32; and takes new network settings (bID 2: MAC, user name,
// password, IP, netmask, gateway, DNS, port) for the device of that MAC, answering bResult 1 when the user name and
// password are its own, else 0.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SearchDevice
{
    public class Device
    {
        public string IP, MAC, Netmask, Gateway, DNS, Type, UserName = "admin", Password = "admin";
        public int Port;
        public byte ID;
        public bool TextReply;

        public byte[] MACBytes
        {
            get { return MAC.Split(':').Select(h => Convert.ToByte(h, 16)).ToArray(); }
        }

        public override string ToString()
        {
            return string.Format("IPADDRESS={0}&PORT={1}&MAC={2}&DNS={3}&GATEWAY={4}&NETMASK={5}&DEVICE_TYPE={6}", IP, Port, MAC, DNS, Gateway, Netmask, Type);
        }
    }

    public class DeviceResponder : IDisposable
    {
        readonly UdpClient m_Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 7777));
        readonly Thread m_Thread;
        public readonly List<Device> Devices;

        public DeviceResponder(params Device[] devices)
        {
            Devices = new List<Device>(devices);
            m_Thread = new Thread(Run) { IsBackground = true };
            m_Thread.Start();
        }

        static string Text(byte[] packet, int offset, int length)
        {
            return Encoding.ASCII.GetString(packet, offset, length).TrimEnd('\0');
        }

        void Run()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] query = m_Udp.Receive(ref from);
                    if (query.Length < 204 || Text(query, 0, 16) != "AV_SEARCH") continue;
                    IPEndPoint asker = new IPEndPoint(from.Address, 3332);
                    foreach (Device device in Devices.ToArray())
                    {
                        byte[] reply = null;
                        if (query[16] == 1)
                            reply = device.TextReply ? TextReply(device) : Packet(device, 1, device.ID);
                        else if (query[16] == 2 && query.Skip(18).Take(6).SequenceEqual(device.MACBytes))
                            reply = Packet(device, 2, Set(device, query));
                        if (reply != null) m_Udp.Send(reply, reply.Length, asker);
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        static byte Set(Device device, byte[] query)
        {
            if (Text(query, 24, 16) != device.UserName || Text(query, 40, 16) != device.Password) return 0;
            device.IP = new IPAddress(query.Skip(56).Take(4).ToArray()).ToString();
            device.Netmask = new IPAddress(query.Skip(60).Take(4).ToArray()).ToString();
            device.Gateway = new IPAddress(query.Skip(64).Take(4).ToArray()).ToString();
            device.DNS = new IPAddress(query.Skip(68).Take(4).ToArray()).ToString();
            device.Port = BitConverter.ToUInt16(query, 72);
            Console.WriteLine("set " + device);
            return 1;
        }

        static byte[] Packet(Device device, byte id, byte result)
        {
            byte[] packet = new byte[204];
            Encoding.ASCII.GetBytes("AV_SEARCH").CopyTo(packet, 0);
            packet[16] = id;
            packet[17] = result;
            device.MACBytes.CopyTo(packet, 18);
            IPAddress.Parse(device.IP).GetAddressBytes().CopyTo(packet, 56);
            IPAddress.Parse(device.Netmask).GetAddressBytes().CopyTo(packet, 60);
            IPAddress.Parse(device.Gateway).GetAddressBytes().CopyTo(packet, 64);
            IPAddress.Parse(device.DNS).GetAddressBytes().CopyTo(packet, 68);
            BitConverter.GetBytes((ushort)device.Port).CopyTo(packet, 72);
            return packet;
        }

        static byte[] TextReply(Device device)
        {
            byte[] text = Encoding.UTF8.GetBytes(device.ToString());
            byte[] packet = new byte[32 + text.Length];
            Encoding.ASCII.GetBytes("MELBETRA-v1000").CopyTo(packet, 0);
            packet[16] = 1;
            text.CopyTo(packet, 32);
            return packet;
        }

        public void Dispose()
        {
            m_Udp.Close();
            m_Thread.Join();
        }
    }
}
