using System.Collections.Generic;
using System.Linq;
using DataAccessLibrary;
using VMS;
using VMS.DB;
using Xunit;

namespace CMS.Tests
{
    /// <summary>
    /// The device table and the device groups, through the front end's database class on a copy of the sample database.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// Table and column are joined into the SQL text; only the id is a parameter, so callers
        /// pass fixed names.
        /// </summary>
        private static int Count(DataAccess da, string table, string column, int id)
        {
            return System.Convert.ToInt32(da.GetInfoData("SELECT COUNT(*) FROM " + table + " WHERE " + column + " = ?", id).Tables[0].Rows[0][0]);
        }

        [Fact]
        public void TheTableShowsAPageOfTheUsersDevicesAndASearchKeepsTheMatchingNames()
        {
            DataBase db = new DataBase("SQLite", LoginTests.CopyOfSampleDatabase());
            // 24 devices added to the sample's 7 rows for user 1 give the 31 rows.
            for (int i = 1; i <= 24; i++)
                db.AddDevice("Lobby " + i, "IP Camera", "10.0.0." + i, 80, "admin", "admin", 1, "");
            List<DeviceRow> rows = db.GetDevices(1);
            Assert.Equal(31, rows.Count);
            DeviceRow first = rows[0];
            Assert.Equal("Camera 1", first.DeviceName);
            Assert.Equal("127.0.0.1", first.DeviceIP);
            Assert.Equal("8081", first.DevicePort);
            Assert.Equal("IP Camera", first.DeviceModelName);
            Assert.Equal("admin", first.Account);
            Assert.True(first.CanLive && first.CanPlayback);
            // Camera 11 has no rights for user 1; a device added has them for every user.
            Assert.False(rows.Single(d => d.DeviceName == "Camera 11").CanLive);
            Assert.True(rows.Single(d => d.DeviceName == "Lobby 3").CanRecord);

            // Page 9 is asked of 31 rows at 20 a page. This gives 2 pages, and page is set back to
            // 2, the last, showing rows 21 to 31.
            int page = 9, pages;
            List<DeviceRow> shown = DataBase.DevicePage(rows, "", ref page, out pages);
            Assert.Equal(2, pages);
            Assert.Equal(2, page);
            Assert.Equal(rows.Skip(20).Select(d => d.DeviceId), shown.Select(d => d.DeviceId));

            page = 1;
            // The search ignores case and counts pages over the matches only: 6 names give 1 page.
            shown = DataBase.DevicePage(rows, "camera 1", ref page, out pages);
            Assert.Equal(new[] { "Camera 1", "Camera 11", "Camera 12", "Camera 13", "Camera 14", "Camera 15" }, shown.Select(d => d.DeviceName));
            Assert.Equal(1, pages);
        }

        [Fact]
        public void ARecorderIsAddedWithItsChannelsEditedAndDeletedWithAllItsRows()
        {
            string path = LoginTests.CopyOfSampleDatabase();
            DataBase db = new DataBase("SQLite", path);
            DataAccess da = new DataAccess("SQLite", path);
            // Two channels give three rows with consecutive ids: the recorder, then "_1" and "_2"
            // with /ch1 and /ch2.
            int id = db.AddDevice("Recorder", "IP Camera", "10.0.0.5", 80, "admin", "admin", 2, "00:11:22:33:44:55");
            List<DeviceRow> added = db.GetDevices(1).Where(d => d.DeviceName.StartsWith("Recorder")).ToList();
            Assert.Equal(new[] { "/ch0", "/ch1", "/ch2" }, added.Select(d => d.SourceCh));
            Assert.Equal(new[] { "Recorder", "Recorder_1", "Recorder_2" }, added.Select(d => d.DeviceName));
            Assert.Equal(id, added[0].DeviceId);
            Assert.Equal(2, added[0].DeviceChannels);

            // A channel deleted alone is added again from its recorder.
            Assert.Equal(new[] { id + 2 }, db.DeleteDevice(id + 2));
            // AddChannels returns how many rows it added. The second call finds every channel
            // present and adds none.
            Assert.Equal(1, db.AddChannels(id));
            Assert.Equal(0, db.AddChannels(id));

            Assert.True(db.EditDevice(id, "Front", "10.0.0.6", 81, "user", "pass"));
            // Both calls are seen on all three rows, which share the IP and port; only the name
            // stays on the recorder's row.
            Assert.True(db.UpdateLogin("10.0.0.6", 81, "viewer", "secret"));
            List<DeviceRow> edited = db.GetDevices(1).Where(d => d.DeviceIP == "10.0.0.6").ToList();
            Assert.Equal(3, edited.Count);
            Assert.Equal("Front", edited.Single(d => d.DeviceId == id).DeviceName);
            Assert.All(edited, d => Assert.Equal("81", d.DevicePort));
            Assert.All(edited, d => Assert.Equal("viewer", d.Account));

            // Proxy rows are added so the delete is seen to clear those tables too.
            da.AddInfoData("INSERT INTO proxy_server (DeviceID) VALUES (?)", id);
            da.AddInfoData("INSERT INTO proxy_stream (ServerKey, DeviceID) VALUES (1, ?)", id);
            // Deleting the recorder deletes its channels too and returns every id removed.
            List<int> deleted = db.DeleteDevice(id);
            Assert.Equal(3, deleted.Count);
            foreach (int gone in deleted)
            {
                Assert.Equal(0, Count(da, "privilege_device", "device_id", gone) + Count(da, "privilege_device_additional", "device_id", gone) +
                    Count(da, "privilege_user_device_permission", "deviceId", gone) + Count(da, "avmediaserver", "DeviceId", gone) +
                    Count(da, "proxy_server", "DeviceID", gone) + Count(da, "proxy_stream", "DeviceID", gone));
            }
            Assert.Equal(7, db.GetDevices(1).Count);
        }

        [Fact]
        public void AGroupIsMadeRenamedGivenDevicesAndDeleted()
        {
            string path = LoginTests.CopyOfSampleDatabase();
            DataBase db = new DataBase("SQLite", path);
            DeviceGroup sample = db.GetGroups().Single();
            Assert.Equal("Group 1", sample.Name);
            Assert.Equal(new[] { 1, 2 }, sample.DeviceIds);

            int id = db.AddGroup("Lobby", 1, 9, new List<int> { 11 });
            Assert.True(db.RenameGroup(id, "Hall"));
            // Device 11 is already in the group; it is kept once.
            Assert.True(db.AddToGroup(id, new List<int> { 11, 12 }));
            DeviceGroup group = db.GetGroups().Last();
            Assert.Equal(id, group.GroupId);
            Assert.Equal(2, group.MappingGroupId);
            Assert.Equal("Hall", group.Name);
            Assert.Equal(1, group.Type);
            Assert.Equal(9, group.Layout);
            Assert.Equal(new[] { 11, 12 }, group.DeviceIds);

            // The group is made the selection so its deletion is seen to set selections.groupid
            // back to 0.
            Assert.True(db.SetSelection("groupid", id));
            Assert.True(db.DeleteGroup(id));
            Assert.Equal(new[] { 1 }, db.GetGroups().Select(g => g.GroupId));
            Assert.Equal("0", new DataAccess("SQLite", path).GetInfoData("SELECT groupid FROM selections").Tables[0].Rows[0][0].ToString());
        }
    }
}
