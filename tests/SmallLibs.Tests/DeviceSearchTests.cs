using System.Linq;
using MelbeTra.Interop;
using QMelbetraDeviceSearch;
using QMelbetraDeviceSearch.Define;
using SearchDevice;
using Xunit;

namespace SmallLibs.Tests
{
    // The stand-in devices answer on 127.0.0.1:7777, where app.config's DeviceSearchAddress sends the searches.
    public class DeviceSearchTests
    {
        /// <summary>
        /// The first device replies in the binary form and the second, with TextReply, in text, so
        /// every test covers both forms. Each test disposes the responder with using so its devices
        /// stop answering afterwards.
        /// </summary>
        static DeviceResponder StartDevices()
        {
            return new DeviceResponder(
                new Device { IP = "127.0.0.2", MAC = "00:1A:2B:3C:4D:01", Netmask = "255.0.0.0", Gateway = "127.0.0.1", DNS = "127.0.0.4", Port = 80, ID = 0x44 },
                new Device { IP = "127.0.0.3", MAC = "00:1A:2B:3C:4D:02", Netmask = "255.255.0.0", Gateway = "127.0.0.5", DNS = "127.0.0.6", Port = 8080, ID = 1, Type = "NVR", TextReply = true });
        }

        [Fact]
        public void QMelbetraDeviceSearchFindsDevicesOfBothReplyForms()
        {
            using (StartDevices())
            {
                CQSearhDevice search = new CQSearhDevice();
                // Error becomes the failure message, so a failed search reports its cause instead
                // of only false.
                Assert.True(search.Search(1000), search.Error == null ? "" : search.Error.ToString());
                Assert.Equal(new[] { "127.0.0.2", "127.0.0.3" }, search.Devices.Keys.OrderBy(ip => ip));
                CQIPScanResultData binary = search.Devices["127.0.0.2"], text = search.Devices["127.0.0.3"];
                // The first device sets no Type, yet the search must still report it as "IP
                // CAMERA".
                Assert.Equal(new object[] { "00:1A:2B:3C:4D:01", 80, "127.0.0.1", "255.0.0.0", "127.0.0.4", "IP CAMERA" },
                    new object[] { binary.MAC, binary.Port, binary.Gateway, binary.Netmask, binary.DNS, binary.Type });
                Assert.Equal(new object[] { "00:1A:2B:3C:4D:02", 8080, "127.0.0.5", "255.255.0.0", "127.0.0.6", "NVR" },
                    new object[] { text.MAC, text.Port, text.Gateway, text.Netmask, text.DNS, text.Type });
            }
        }

        [Fact]
        public void MelbeTraGetDeviceListReturnsExactlyTheDevicesFound()
        {
            using (StartDevices())
            using (MelbeTra.Interop.SearchDevice search = new MelbeTra.Interop.SearchDevice())
            {
                Assert.Equal(2, search.GetDeviceCount());
                // Only two devices exist, although 5 is passed. Sorting by IP fixes which device
                // is at index 0 whatever order the replies arrived in.
                DEVICE_INFO[] devices = search.GetDeviceList(5).OrderBy(d => d.chIPAddress).ToArray();
                Assert.Equal(2, devices.Length);
                Assert.Equal(new object[] { "127.0.0.2", "00:1A:2B:3C:4D:01", "255.0.0.0", "127.0.0.1", "127.0.0.4", 80 },
                    new object[] { devices[0].chIPAddress, devices[0].chMAC, devices[0].chNetMask, devices[0].chGateWay, devices[0].chDNS, devices[0].nPortNumber });
                Assert.Equal(new object[] { "127.0.0.3", "00:1A:2B:3C:4D:02", 8080 }, new object[] { devices[1].chIPAddress, devices[1].chMAC, devices[1].nPortNumber });
            }
        }

        [Fact]
        public void MelbeTraSetDeviceInfoReachesTheDeviceWithItsUserAndPassword()
        {
            using (DeviceResponder responder = StartDevices())
            using (MelbeTra.Interop.SearchDevice search = new MelbeTra.Interop.SearchDevice())
            {
                // The device to change is picked by MAC, here the second device's MAC. The new IP
                // has no effect on which device is picked.
                DEVICE_INFO info = new DEVICE_INFO { chMAC = "00:1A:2B:3C:4D:02", chIPAddress = "127.0.0.9", chNetMask = "255.255.255.0", chGateWay = "127.0.0.8", chDNS = "127.0.0.7", nPortNumber = 8081 };
                // A wrong password returns 0 and must leave the device's settings untouched.
                Assert.Equal(0, search.SetDeviceInfo(info, "admin", "wrong"));
                Assert.Equal("127.0.0.3", responder.Devices[1].IP);

                Assert.Equal(1, search.SetDeviceInfo(info, "admin", "admin"));
                Device device = responder.Devices[1];
                Assert.Equal(new object[] { "127.0.0.9", "255.255.255.0", "127.0.0.8", "127.0.0.7", 8081 },
                    new object[] { device.IP, device.Netmask, device.Gateway, device.DNS, device.Port });
                // Only the device with the matching MAC changes.
                Assert.Equal("127.0.0.2", responder.Devices[0].IP);
            }
        }
    }
}
