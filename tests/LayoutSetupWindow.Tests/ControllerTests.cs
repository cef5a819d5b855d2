using System;
using System.Data;
using System.IO;
using System.Linq;
using DataAccessLibrary;
using Xunit;

namespace LayoutSetupWindow.Tests
{
    /// <summary>
    /// The layout window's database side, on a SQLite file in a folder of its own that the Controller opens as the CMS
    /// does (avm600system.db3 in the working folder).
    /// </summary>
    public class ControllerTests : IDisposable
    {
        private readonly string m_OldDir = Directory.GetCurrentDirectory();
        private readonly DataAccess m_DA;

        public ControllerTests()
        {
            string dir = Path.Combine(Path.GetTempPath(), "LayoutSetupTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "avm600system.db3"), Path.Combine(dir, "avm600system.db3"));
            // Opened before the working folder changes: Mono finds the native SQLite beside the program from there.
            m_DA = new DataAccess("SQLite", Path.Combine(dir, "avm600system.db3"));
            Directory.SetCurrentDirectory(dir);
            // The shipped CMS database without its sample devices; its layouts stay.
            m_DA.UpdateBatchInfoData(new[] { "privilege_device", "privilege_device_group",
                "avmediaserver", "privilege_user_device_permission" }.Select(t => "DELETE FROM " + t).ToList());
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(m_OldDir);
        }

        [Fact]
        public void ALayoutIsMadeForANewUserThenSavedAndReadBack()
        {
            // The sample's user 1 sees output 1 as the live windows play it: one block of 2, cameras 1 and 2.
            Controller con = new Controller();
            Assert.Equal("1", con.GetUserLayoutSetting("1"));
            Assert.Equal(new[] { "2" }, con.ArrPlayArgs);
            Assert.Equal(new[] { "1", "2" }, con.ArrDeviceId);

            string layoutId = con.GetUserLayoutSetting("3");
            Assert.Equal(new[] { "4" }, con.ArrPlayArgs);
            Assert.Empty(con.ArrDeviceId);
            Assert.Equal(1, con.flag);

            con.SaveLayout(layoutId, "4,1", 2, "12,0,0,0,7");
            con.SetUserLayoutSetting(0, layoutId);

            Controller again = new Controller();
            Assert.Equal(layoutId, again.GetUserLayoutSetting("3"));
            Assert.Equal(new[] { "4", "1" }, again.ArrPlayArgs);
            Assert.Equal(new[] { "12", "0", "0", "0", "7" }, again.ArrDeviceId);
            Assert.Equal(0, again.flag);
            // The live window reads the slots in rowid order.
            DataTable slots = m_DA.GetInfoData("SELECT device_id FROM nvr_camera_mapping WHERE nvr_id = " + layoutId + " ORDER BY rowid").Tables[0];
            Assert.Equal(new[] { "12", "0", "0", "0", "7" }, slots.Rows.Cast<DataRow>().Select(r => r[0].ToString()));

            // An emptied layout leaves the live window no camera; a list that is not numbers is refused whole.
            again.SaveLayout(layoutId, "4", 0, "0,0,0,0");
            Assert.Equal("0", m_DA.GetInfoData("SELECT COUNT(*) FROM nvr_camera_mapping WHERE nvr_id = " + layoutId).Tables[0].Rows[0][0].ToString());
            Assert.Throws<FormatException>(() => again.SaveLayout(layoutId, "4", 1, "1,2'); DELETE FROM nvr_setting; --"));
            Assert.Equal("4", m_DA.GetInfoData("SELECT play_path FROM nvr_setting WHERE nvr_id = " + layoutId).Tables[0].Rows[0][0].ToString());
        }

        [Fact]
        public void DevicesAreGroupedUnderTheirRecorderWithTheUsersLivePermission()
        {
            m_DA.UpdateBatchInfoData(new[] {
                "INSERT INTO privilege_device_group (device_group_id, is_NVR, is_DVR) VALUES (1, 1, 0), (2, 0, 0)",
                "INSERT INTO privilege_device (device_id, device_name, device_info, device_group_id, device_channels) VALUES (20, 'Cam Door', 'AVM591', 2, 1), (10, 'NVR', 'AVH516', 1, 16), (11, 'NVR ch1', 'AVH516', 1, 1)",
                "INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceCh) VALUES ('20', '10.0.0.9', 80, '/ch1'), ('10', '10.0.0.5', 80, '/ch0'), ('11', '10.0.0.5', 80, '/ch1')",
                "INSERT INTO privilege_user_device_permission (UserId, deviceId, live) VALUES (1, 20, 1), (1, 10, 1), (1, 11, 0), (2, 11, 1)" }.ToList());

            Controller con = new Controller();
            con.LoadDeviceList("", "1");
            Assert.Equal(new[] { "10", "11", "20" }, con.ListDevice.Select(d => d.DeviceId));
            Assert.Equal(new[] { "10", "10", "20" }, con.ListDevice.Select(d => d.DeviceParentId));
            Assert.Equal(new[] { true, false, false }, con.ListDevice.Select(d => d.IsParent));
            Assert.Equal(new[] { "16", "1", "1" }, con.ListDevice.Select(d => d.DeviceTotalChannels));
            Assert.Equal(new[] { "1", "0", "1" }, con.ListDevice.Select(d => d.DeviceLivePerm));

            con.LoadDeviceList("cam", "1");
            Assert.Equal("10.0.0.9", con.ListDevice.Single().DeviceIP);
        }
    }
}
