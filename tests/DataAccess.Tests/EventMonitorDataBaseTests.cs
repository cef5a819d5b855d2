using System;
using System.Collections.Generic;
using System.IO;
using DataAccessLibrary;
using EventMonitorCommon;
using EventMonitorCommon.DB;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>
    /// 029's event database reader on a copy of the shipped CMS database (SQLite). Its readers of whole events fill
    /// WPF types (EventData), which Mono lacks: these are the ones that run here.
    /// </summary>
    public class EventMonitorDataBaseTests
    {
        [Fact]
        public void DataBase_ReadsTheEventSettingsAndWritesTheSnapshotPath()
        {
            string db3 = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(EventMonitorDataBaseTests).Assembly.Location), "avm600system.db3"), db3);
            var seed = new SQLite_DataAccess(db3);
            Assert.True(seed.UpdateInfoData("INSERT INTO av_status_log (rowid, event_type_id, device_id, device_name) VALUES (?, ?, ?, ?)", 5, 1, 2, "Camera 2"));
            Assert.True(seed.UpdateInfoData("INSERT INTO iomapping (source_device_id, preset_id) VALUES (?, ?)", 2, 7));
            Assert.True(seed.UpdateInfoData("INSERT INTO av_recording_schedule (schedule_id, mon) VALUES (?, ?)", 1, "0800-1800"));
            Assert.True(seed.UpdateInfoData("UPDATE selections SET eventlimit = ?, level = ?", 15, 2));
            Assert.True(seed.UpdateInfoData("INSERT INTO avmediaserver (DeviceId, SourceIp, SourceCh) VALUES (?, ?, ?)", 9, "127.0.0.1", "/ch0"));

            DataBase db = new DataBase(db3);
            Assert.True(db.SetSnapshot("snap/it's.jpg", 5));
            string path;
            Assert.True(db.GetEventImage(5, out path));
            Assert.Equal("snap/it's.jpg", path);

            TimeSpan time;
            int level;
            Assert.True(db.GetMaxShowEventDuration(out time, out level));
            Assert.Equal(TimeSpan.FromMinutes(15), time);
            Assert.Equal(2, level);

            string schedule = "";
            Assert.True(db.GetEventLiveShedlue(2, (int)DayOfWeek.Monday, ref schedule));
            Assert.Equal("0800-1800", schedule);
            // Only the days 0 (Sunday) to 6 exist.
            Assert.False(db.GetEventLiveShedlue(2, 7, ref schedule));

            int preset;
            Assert.True(db.GetIOMapping(2, out preset));
            Assert.Equal(7, preset);

            List<EventMappingDeviceData> channels;
            Assert.True(db.GetAllNVRChannel(out channels));
            // A "/ch0" source is a whole recorder, not a channel.
            Assert.Contains(2, channels.ConvertAll(c => c.DeviceID));
            Assert.DoesNotContain(9, channels.ConvertAll(c => c.DeviceID));
        }
    }
}
