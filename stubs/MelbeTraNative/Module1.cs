// Stand-in for the native part of MelbeTra: the C++ class CSearchDevice that the original mixed-mode assembly linked
// in, and the C runtime functions it calls. The search hands on to 014's CQSearhDevice (the AV_SEARCH query on UDP)
// and keeps the devices found as 200-byte _DEVICE_INFO records. SetDeviceInfo sends the new settings in the same
// 204-byte packet with bID 2 to the device of the MAC, at the address of the setting DeviceSearchAddress (the broadcast
// by default) port 7777, and returns the device's answer from port 3332 (1 done, 0 refused), or -1 when none came.
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using QMelbetraDeviceSearch;
using QMelbetraDeviceSearch.Define;

internal unsafe struct _DEVICE_INFO
{
    public fixed sbyte chIPAddress[32];
    public fixed sbyte chMAC[32];
    public fixed sbyte chNetMask[32];
    public fixed sbyte chGateWay[32];
    public fixed sbyte chDNS[32];
    public fixed sbyte chUserName[16];
    public fixed sbyte chPassword[16];
    public int nID;
    public int nPortNumber;
}

internal unsafe struct CSearchDevice
{
    public _DEVICE_INFO* m_pDevices;
    public int m_nDevices;
}

internal static unsafe class Module1
{
    public static void* malloc(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)size);
    }

    public static void free(void* p)
    {
        Marshal.FreeHGlobal((IntPtr)p);
    }

    public static uint strlen(sbyte* s)
    {
        uint length = 0;
        while (s[length] != 0) length++;
        return length;
    }

    public static void swap(std.NativeCppValue* a, std.NativeCppValue* b)
    {
        std.NativeCppValue t = *a;
        *a = *b;
        *b = t;
    }

    public static void DeleteSearchDevice(CSearchDevice* p, uint flags)
    {
        free(p->m_pDevices);
        if ((flags & 1) != 0) free(p);
    }

    public static int CSearchDevice_SearchDevice(CSearchDevice* p)
    {
        CQSearhDevice search = new CQSearhDevice();
        if (!search.Search(1000)) return -1;
        free(p->m_pDevices);
        p->m_nDevices = search.Devices.Count;
        p->m_pDevices = (_DEVICE_INFO*)malloc((uint)(p->m_nDevices * sizeof(_DEVICE_INFO)));
        _DEVICE_INFO* info = p->m_pDevices;
        foreach (CQIPScanResultData device in search.Devices.Values)
        {
            *info = default(_DEVICE_INFO);
            Copy(device.IP, info->chIPAddress, 32);
            Copy(device.MAC, info->chMAC, 32);
            Copy(device.Netmask, info->chNetMask, 32);
            Copy(device.Gateway, info->chGateWay, 32);
            Copy(device.DNS, info->chDNS, 32);
            info->nPortNumber = device.Port;
            info++;
        }
        return p->m_nDevices;
    }

    private static void Copy(string value, sbyte* field, int size)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(value ?? "");
        for (int i = 0; i < bytes.Length && i < size - 1; i++) field[i] = (sbyte)bytes[i];
    }

    public static int CSearchDevice_GetDeviceList(CSearchDevice* p, _DEVICE_INFO* list, int count)
    {
        int found = Math.Min(count, p->m_nDevices);
        for (int i = 0; i < found; i++) list[i] = p->m_pDevices[i];
        return found;
    }

    public static int CSearchDevice_SetDeviceInfo(CSearchDevice* p, sbyte* mac, sbyte* ip, sbyte* mask, sbyte* gw, sbyte* dns, sbyte* user, sbyte* pw, int port)
    {
        byte[] packet = new byte[204];
        Encoding.ASCII.GetBytes("AV_SEARCH").CopyTo(packet, 0);
        packet[16] = 2;
        byte[] macBytes = new string(mac).Split(':', '-').Select(h => Convert.ToByte(h, 16)).ToArray();
        macBytes.CopyTo(packet, 18);
        Encoding.ASCII.GetBytes(new string(user)).Take(15).ToArray().CopyTo(packet, 24);
        Encoding.ASCII.GetBytes(new string(pw)).Take(15).ToArray().CopyTo(packet, 40);
        IPAddress.Parse(new string(ip)).GetAddressBytes().CopyTo(packet, 56);
        IPAddress.Parse(new string(mask)).GetAddressBytes().CopyTo(packet, 60);
        IPAddress.Parse(new string(gw)).GetAddressBytes().CopyTo(packet, 64);
        IPAddress.Parse(new string(dns)).GetAddressBytes().CopyTo(packet, 68);
        BitConverter.GetBytes((ushort)port).CopyTo(packet, 72);

        using (Socket recv = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
        using (Socket send = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
        {
            recv.ReceiveTimeout = 2000;
            recv.Bind(new IPEndPoint(IPAddress.Any, 3332));
            send.EnableBroadcast = true;
            string address = ConfigurationManager.AppSettings["DeviceSearchAddress"];
            send.SendTo(packet, new IPEndPoint(string.IsNullOrEmpty(address) ? IPAddress.Broadcast : IPAddress.Parse(address), 7777));
            byte[] reply = new byte[512];
            try
            {
                while (true)
                {
                    int size = recv.Receive(reply);
                    if (size >= 24 && reply[16] == 2 && reply.Skip(18).Take(6).SequenceEqual(macBytes)) return reply[17];
                }
            }
            catch (SocketException)
            {
                return -1;
            }
        }
    }
}
