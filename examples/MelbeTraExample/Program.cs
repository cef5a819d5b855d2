// Example of MelbeTra: searches for devices and prints their network settings.
using System;
using MelbeTra.Interop;

class Program
{
    static void Main()
    {
        using (SearchDevice search = new SearchDevice())
        {
            foreach (DEVICE_INFO device in search.GetDeviceList(search.GetDeviceCount()))
            {
                Console.WriteLine("IP:{0} Port:{1} MAC:{2} NetMask:{3} GateWay:{4} DNS:{5}",
                    device.chIPAddress, device.nPortNumber, device.chMAC, device.chNetMask, device.chGateWay, device.chDNS);
            }
        }
    }
}
