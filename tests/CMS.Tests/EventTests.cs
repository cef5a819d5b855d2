using System;
using System.Linq;
using DataAccessLibrary;
using VMS.DB;
using Xunit;

namespace CMS.Tests
{
    /// <summary>
    /// The events the event tab is told of, read as 029's GetNewEvent reads them, on a copy of the shipped CMS database.
    /// </summary>
    public class EventTests
    {
        [Fact]
        public void TheNewEventsAreReadWithTheirNames()
        {
            string db3 = LoginTests.CopyOfSampleDatabase();
            SQLite_DataAccess log = new SQLite_DataAccess(db3);
            DateTime time = new DateTime(2024, 5, 6, 7, 8, 9);
            string insert = "INSERT INTO av_status_log (event_type_id, device_id, device_name, user_name, media_path, status_time, db_time) VALUES (?, ?, ?, ?, '', ?, ?)";
            int shown = log.AddInfoData(insert, 1, 1, "Camera 1", "LPR", time, time);
            log.AddInfoData(insert, 2, 2, "Camera 2", "Motion", time.AddSeconds(1), time);
            // Type 9999 is not an event of the list.
            log.AddInfoData(insert, 9999, 2, "Camera 2", "Internal", time.AddSeconds(2), time);
            log.AddInfoData(insert, 0, 11, "Camera 11", "Video Loss", time.AddSeconds(3), time);

            DataBase db = new DataBase("SQLite", db3);
            Assert.Equal(new[] { "Motion Camera 2 2 2 07:08:10", "Video Loss Camera 11 11 0 07:08:12" },
                db.GetNewEvents(shown, 100).Select(e => e.EventName + " " + e.DeviceName + " " + e.DeviceId + " " + e.EventTypeId + " " + e.EventTime.ToString("HH:mm:ss")));
            Assert.Empty(db.GetNewEvents(shown + 3, 100));
        }
    }
}
