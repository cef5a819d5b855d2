using System;
using System.Collections.Generic;
using System.IO;
using DataAccessLibrary;
using QJoystickProcessCommon.DB;
using QJoystickProcessCommon.Define;
using Xunit;

namespace PTZ.Tests
{
    /// <summary>
    /// 050's DataBase on a copy of the CMS database (SQLite, chosen by the file dbclass in the working folder as the
    /// joystick's host has it), with a PTZ camera on channel 3 and a video wall of three screens added.
    /// </summary>
    public class DataBaseTests : IDisposable
    {
        private readonly string m_OldDir = Directory.GetCurrentDirectory();
        private readonly SQLite_DataAccess m_DA;

        public DataBaseTests()
        {
            string dir = Path.Combine(Path.GetTempPath(), "PTZTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "avm600system.db3"), Path.Combine(dir, "avm600system.db3"));
            File.WriteAllText(Path.Combine(dir, "dbclass"), "SQLite_DataAccess");
            // Opened before the working folder changes: Mono finds the native SQLite beside the program from there.
            m_DA = new SQLite_DataAccess(Path.Combine(dir, "avm600system.db3"));
            Assert.True(m_DA.UpdateBatchInfoData(new List<string>
            {
                // Only the sample cameras 1 and 2 keep their channels: NVR output 2's would take channels 1 to 4.
                "DELETE FROM avmediaserver WHERE DeviceId > 2",
                "INSERT INTO privilege_device_group (device_group_id, device_group_name, device_group_info, is_PTZ, is_joystick, is_Zoom) VALUES (2, 'PTZ Camera', 'Speed Dome', 1, 1, 1)",
                "INSERT INTO privilege_device (device_id, device_name, device_group_id) VALUES (3, 'PTZ 3', 2)",
                "INSERT INTO privilege_device_camera_direct (DeviceId, SourceIp, device_group_id) VALUES (3, '127.0.0.1', 2)",
                "INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceCh, SourceUserId, SourceUserPw, mapping_ch_id) VALUES (3, '127.0.0.1', 8081, '/ch3', 'admin', '1234', 3)",
                "INSERT INTO matrix_config (screen_id, advanced_live) VALUES (1, 0), (2, 0), (3, 0)",
            }));
            Directory.SetCurrentDirectory(dir);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(m_OldDir);
        }

        [Fact]
        public void TheSelectedDeviceIsReadWithItsPTZParameters()
        {
            DataBase db = new DataBase();
            db.Init("127.0.0.1");
            Assert.True(db.SetDevicIDToSections(3, out PTZParameter selected));
            Assert.Equal("DeivedID=3 MappingID=-1 Type=Speed Dome IsPTZ=True IsMelbetraPTZ=True CanZoom=True DeviceType=camera Channel=0", selected.ToString());

            Assert.True(db.CheckDeviceIDCanPTZFromSelections(out PTZParameter ptz));
            Assert.Equal("DeivedID=3 MappingID=3 Type=PTZ Camera IsPTZ=True IsMelbetraPTZ=True CanZoom=True DeviceType=camera Channel=3", ptz.ToString());
            Assert.True(db.GetDeviceDataBySysid(3, true, out string ip, out int port, out string account, out string password));
            Assert.Equal("127.0.0.1:8081 admin/1234", ip + ":" + port + " " + account + "/" + password);

            // The next channel after the last wraps to the first.
            Assert.True(db.SetDevicIDToSections(3, out int ch, out ptz));
            Assert.Equal(1, ch);
            Assert.True(db.GetDeviceIDFromSections(out int deviceid, out ch));
            Assert.Equal(new[] { 1, 1 }, new[] { deviceid, ch });

            // The PTZ is free until another machine holds it.
            Assert.True(db.GetOccupied(3, out bool cancontrol) && cancontrol);
            m_DA.UpdateInfoData("INSERT INTO ptz_occupied (device_id, processor_id) VALUES (3, 'BFEBFBFF000906EA')");
            Assert.True(db.GetOccupied(3, out cancontrol));
            Assert.False(cancontrol);
        }

        [Fact]
        public void TheVideoWallStepsScreensAndShowsOneThingEach()
        {
            DataBase db = new DataBase();
            db.Init("127.0.0.1");
            Assert.True(db.GetNextScreenID(3, out int screen, false));
            Assert.Equal(2, screen);
            Assert.True(db.GetNextScreenID(3, out screen));
            Assert.Equal(1, screen);

            // The sample NVR outputs 1 and 2 are live sequences (no block duration).
            Assert.True(db.GetSequenceLiveID(out List<int> sequences));
            Assert.Equal(new[] { 1, 2 }, sequences);
            Assert.True(db.SetMatrix_Sequence(2, sequences[0]));
            Assert.Equal("1 0 0", Screen(2));
            Assert.True(db.SetGroupIDToSelections(1, 2));
            Assert.Equal("0 0 1", Screen(2));
            Assert.True(db.GetGroupIDFromSelections(out int group));
            Assert.Equal(1, group);
        }

        /// <summary>
        /// The screen's sequence, predefined output and group.
        /// </summary>
        private string Screen(int screen)
        {
            var row = m_DA.GetInfoData("SELECT sequence_id, predefined_id, group_id FROM matrix_config WHERE screen_id = ?", screen).Tables[0].Rows[0];
            return row[0] + " " + row[1] + " " + row[2];
        }
    }
}
