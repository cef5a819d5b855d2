using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CMSDataModel;
using Xunit;

namespace DataAccess.Tests
{
    // SpecificLiveMonitor opens its database from the working directory, which these tests change: run them alone.
    [CollectionDefinition("WorkingDirectory", DisableParallelization = true)]
    public class WorkingDirectoryCollection { }

    /// <summary>
    /// The database classes of RecordSetting (041) and SpecificLiveMonitor (042) on a copy of the shipped CMS
    /// database.
    /// </summary>
    [Collection("WorkingDirectory")]
    public class SettingsDataControlTests
    {
        private static readonly string BaseDir = Path.GetDirectoryName(typeof(SettingsDataControlTests).Assembly.Location);

        /// <summary>
        /// SpecificLiveMonitor looks for avm600system.db3 in the working directory, so each copy
        /// keeps that name in a folder of its own.
        /// </summary>
        private static string CopyDb3(string folder)
        {
            Directory.CreateDirectory(folder);
            string copy = Path.Combine(folder, "avm600system.db3");
            File.Copy(Path.Combine(BaseDir, "avm600system.db3"), copy);
            return copy;
        }

        [Fact]
        public void RecordSetting_KeepsChannelsConfigurationAndOverwriteDrives()
        {
            string db3 = CopyDb3(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            var dc = new RecordSetting.DataControl("SQLite", db3, true);

            // The user's IP cameras go on channels 1 to system_config.maxDevicesInRecord.
            List<Device> cameras = dc.GetDeviceList(1, false, true, false);
            Assert.Equal(new[] { "Camera 1", "Camera 2" }, cameras.Select(x => x.Name));
            // With the other flags, no device of the sample database is listed.
            Assert.Empty(dc.GetDeviceList(1, true, false, true));
            var da = new DataAccessLibrary.DataAccess("SQLite", db3);
            int max = Convert.ToInt32(da.GetInfoData("SELECT maxDevicesInRecord FROM system_config").Tables[0].Rows[0][0]);
            List<PCBDevice> channels = dc.GetPCBDevices();
            // The channels are numbered 1 to maxDevicesInRecord with no gap, one entry for each,
            // used or not.
            Assert.Equal(Enumerable.Range(1, max), channels.Select(x => x.ChannelNum));
            // The sample server records cameras 1 and 2 on its channels 1 and 2.
            Assert.Equal(new[] { 1, 2 }, channels.Where(x => x.ID > 0).Select(x => x.ID));
            // Channel 3 (index 2) is given camera 2, which channel 2 already records. Only the id,
            // name and model are given; IP, port and source come back from the database.
            channels[2].Set(cameras[1].ID, cameras[1].Name, cameras[1].ModelName, "", "", "");
            dc.SetPCBDevice(channels);
            channels = dc.GetPCBDevices();
            Assert.Equal(new[] { "Camera 2", "127.0.0.1", "8081", "/ch2" }, new[] { channels[2].Name, channels[2].IP, channels[2].Port, channels[2].SourceCh });
            // The two sample channels plus the one just set.
            Assert.Equal(3, channels.Count(x => x.ID > 0));
            // After the channels are saved, cn_push_status holds one row per channel.
            Assert.Equal(max, da.GetInfoData("SELECT * FROM cn_push_status").Tables[0].Rows.Count);

            var config = dc.GetRecordConfig();
            Assert.Equal("127.0.0.1", config.RemoteIp);
            config.IsRemoteRecord = config.IsEnabledMR = true;
            config.RemoteIp = "192.0.2.1";
            config.MR_Port = 554;
            // The apostrophe checks that the password is stored as data.
            config.MR_Password = "it's";
            Assert.True(dc.SetRecordConfig(config));
            config = dc.GetRecordConfig();
            // FOS was not set and stays off.
            Assert.True(config.IsRemoteRecord && config.IsEnabledMR && !config.IsEnabledFOS);
            Assert.Equal(new object[] { "192.0.2.1", 554, "it's" }, new object[] { config.RemoteIp, config.MR_Port, config.MR_Password });

            // A source that FOS has taken over (031 sets is_start_fos).
            da.AddInfoData("INSERT INTO fos_source (Name, Source_DB_Address, SaveDir, is_start_fos) VALUES (?, ?, ?, 1)", "NVR 1", "127.0.0.2", "FOS");
            var fos = dc.GetFosDatas().Single();
            // Server_Port was not inserted and reads as 3306. IsTakenOver reflects is_start_fos =
            // 1.
            Assert.Equal(new object[] { "NVR 1", "127.0.0.2", 3306, "FOS", true }, new object[] { fos.Name, fos.Server_IP, fos.Server_Port, fos.SaveDir, fos.IsTakenOver });

            Assert.True(dc.SetOverwritePartitions(new List<string> { "D:\\", "E:\\" }));
            // A second call replaces the drives stored by the first rather than adding to them.
            Assert.True(dc.SetOverwritePartitions(new List<string> { "E:\\" }));
            Assert.Equal(new[] { "E:\\" }, dc.GetOverwritePartitions());
        }

        [Fact]
        public void SpecificLiveMonitor_AddsTheLayoutColumnsAndFollowsTheLayout()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string db3 = CopyDb3(folder);
            string cwd = Environment.CurrentDirectory;
            // The working directory is restored in finally, since the tests of the collection
            // share it and run one at a time.
            Environment.CurrentDirectory = folder;
            try
            {
                // Building the class adds the specificlive columns to display_config.
                var dc = new CMS_SpecificLiveMonitor.DataControl(true);
                dc.GetLayoutSetting(1, out List<CMS_SpecificLiveMonitor.Device> devices, out int col, out int row);
                // The added columns' defaults: automatic layout, no cameras.
                Assert.Equal(new[] { 0, 0 }, new[] { col, row });
                Assert.Empty(devices);

                var da = new DataAccessLibrary.DataAccess("SQLite", db3);
                // In '2,x,1,99', "x" is not a number and 99 is no sample device: only 2 and 1 are
                // expected back, in the stored order.
                da.UpdateInfoData("UPDATE display_config SET specificlive_auto_layout = 0, specificlive_col = 3, specificlive_row = 1, specificlive_ch = '2,x,1,99' WHERE user_id = 1");
                dc.GetLayoutSetting(1, out devices, out col, out row);
                Assert.Equal(new[] { 3, 1 }, new[] { col, row });
                Assert.Equal(new[] { 2, 1 }, devices.Select(x => x.ID));
                Assert.Equal(new object[] { "Camera 2", "127.0.0.1", 8081, 2, "admin" }, new object[] { devices[0].Name, devices[0].IP, devices[0].Port, devices[0].Channel, devices[0].Password });

                dc.RemoveDeviceByID(1, 2);
                // Removing device 2 takes only its entry out of the string; "x" and 99 are kept as
                // stored.
                Assert.Equal("x,1,99", da.GetInfoData("SELECT specificlive_ch FROM display_config WHERE user_id = 1").Tables[0].Rows[0][0]);
                dc.SetSelectedDevice(1);
                Assert.Equal("1", da.GetInfoData("SELECT deviceid FROM selections").Tables[0].Rows[0][0].ToString());
                Assert.Equal("snapshot", dc.GetSnapshotFolder());
                // A second start finds the columns there.
                new CMS_SpecificLiveMonitor.DataControl(true);
                // Four specificlive columns (auto_layout, col, row, ch): the second construction
                // added none.
                Assert.Equal(4, da.GetInfoData("PRAGMA table_info(display_config)").Tables[0].Select("name LIKE 'specificlive%'").Length);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }
    }
}
