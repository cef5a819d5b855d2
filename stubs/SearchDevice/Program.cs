// Starts the stand-in devices (see Device.cs): one that replies with the binary packet and one with the text form.
using System;
using System.Threading;

namespace SearchDevice
{
    static class Program
    {
        static void Main()
        {
            using (DeviceResponder responder = new DeviceResponder(
                new Device { IP = "127.0.0.2", MAC = "00:1A:2B:3C:4D:01", Netmask = "255.0.0.0", Gateway = "127.0.0.1", DNS = "127.0.0.1", Port = 80, ID = 0x44 },
                new Device { IP = "127.0.0.3", MAC = "00:1A:2B:3C:4D:02", Netmask = "255.0.0.0", Gateway = "127.0.0.1", DNS = "127.0.0.1", Port = 8080, ID = 1, Type = "NVR", TextReply = true }))
            {
                foreach (Device device in responder.Devices) Console.WriteLine(device);
                Console.WriteLine("answering on 127.0.0.1:7777");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
