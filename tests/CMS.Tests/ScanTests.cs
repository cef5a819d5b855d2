using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using DataAccessLibrary;
using QMelbetraDeviceSearch.Define;
using SearchDevice;
using VMS;
using VMS.DB;
using Xunit;

namespace CMS.Tests
{
    /// <summary>
    /// The scan tab's search and add, with the stand-in devices answering on this machine (app.config's
    /// DeviceSearchAddress), on a copy of the shipped CMS database.
    /// </summary>
    public class ScanTests
    {
        /// <summary>
        /// The devices a rescan finds. The search's ports are fixed (UDP 7777 and 3332), so a search of another test
        /// assembly running at the same time is waited out.
        /// </summary>
        public static List<CQIPScanResultData> Rescan()
        {
            for (int tries = 1; ; tries++)
            {
                try
                {
                    using (new DeviceResponder(
                        new Device { IP = "127.0.0.2", MAC = "00:1A:2B:3C:4D:01", Netmask = "255.0.0.0", Gateway = "127.0.0.1", DNS = "127.0.0.1", Port = 80, ID = 0x44 },
                        new Device { IP = "127.0.0.3", MAC = "00:1A:2B:3C:4D:02", Netmask = "255.0.0.0", Gateway = "127.0.0.1", DNS = "127.0.0.1", Port = 8080, ID = 1, Type = "NVR", TextReply = true }))
                    {
                        string error;
                        List<CQIPScanResultData> found = DeviceScan.Search(out error);
                        if (error == null || tries == 10)
                        {
                            Assert.Null(error);
                            return found;
                        }
                    }
                }
                catch (SocketException) when (tries < 10)
                {
                }
                Thread.Sleep(1000);
            }
        }

        [Fact]
        public void ARescanListsTheDevicesAndNamesThemByThePrefix()
        {
            List<CQIPScanResultData> found = Rescan();
            Assert.Equal(new[] { "127.0.0.2 80 IP CAMERA", "127.0.0.3 8080 NVR" }, found.Select(d => d.IP + " " + d.Port + " " + d.Type));

            DeviceScan device = DeviceScan.Found(found[0], "Lobby ", "admin", "secret");
            Assert.Equal(new object[] { "Lobby 127.0.0.2", "IP CAMERA", "127.0.0.2", 80, "admin", "secret", "00:1A:2B:3C:4D:01" },
                new object[] { device.Name, device.Model, device.IP, device.Port, device.Account, device.Password, device.MAC });
            // No login page answers there: one channel.
            Assert.Equal(1, device.Channels());
            // A recorder's model names its channels.
            Assert.Equal(16, DeviceScan.Found(new CQIPScanResultData { IP = "127.0.0.9", Port = 80, Type = "16CH NETWORK DVR" }, "", "admin", "admin").Channels());
        }

        [Fact]
        public void AFoundDeviceIsAddedWithItsRows()
        {
            string db3 = LoginTests.CopyOfSampleDatabase();
            DeviceScan device = DeviceScan.Found(Rescan()[0], "Lobby ", "admin", "secret");
            int id = device.Add(new DataBase("SQLite", db3));
            Assert.NotEqual(0, id);

            SQLite_DataAccess check = new SQLite_DataAccess(db3);
            DataRow row = check.GetInfoData("SELECT PD.device_name, PD.device_info, AVM.SourceIp, AVM.SourcePort, AVM.SourceUserId, AVM.SourceUserPw, PDA.device_mac " +
                "FROM privilege_device AS PD JOIN avmediaserver AS AVM ON AVM.DeviceId = PD.device_id " +
                "JOIN privilege_device_additional AS PDA ON PDA.device_id = PD.device_id WHERE PD.device_id = ?", id).Tables[0].Rows[0];
            Assert.Equal(new object[] { "Lobby 127.0.0.2", "IP CAMERA", "127.0.0.2", 80, "admin", "secret", "00:1A:2B:3C:4D:01" },
                row.ItemArray.Select((v, i) => i == 3 ? (object)Convert.ToInt32(v) : v.ToString()));
            // Every user may see it.
            Assert.Single(check.GetInfoData("SELECT live FROM privilege_user_device_permission WHERE UserId = 1 AND deviceId = ?", id).Tables[0].Rows);
        }
    }
}
