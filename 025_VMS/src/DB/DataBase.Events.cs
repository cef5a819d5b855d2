using System;
using System.Collections.Generic;
using System.Data;

namespace VMS.DB
{
    /// <summary>
    /// An event of the event log (av_status_log) as the front end tells of it: its type (trigger_type rowid), device,
    /// name (user_name, where 023 and 040 write it) and time.
    /// </summary>
    public class EventRow
    {
        public long Rowid;
        public int EventTypeId;
        public int DeviceId;
        public string DeviceName;
        public string EventName;
        public DateTime EventTime;
    }

    /// <summary>
    /// The event tab's side: the events logged after a row.
    /// </summary>
    public partial class DataBase
    {
        /// <summary>
        /// Up to count events after the row rowid, with the query and columns of 029's DataBase.GetNewEvent, which
        /// fills the event grid's rows: the window asks here whether new events came, and which of them to tell of.
        /// </summary>
        public List<EventRow> GetNewEvents(long rowid, int count)
        {
            List<EventRow> events = new List<EventRow>();
            Run(() =>
            {
                DataTable table = Query("SELECT * FROM av_status_log WHERE event_type_id != ? AND rowid > ? LIMIT 0, " + count, 9999, rowid);
                foreach (DataRow row in table.Rows)
                    events.Add(new EventRow { Rowid = Convert.ToInt64(row["rowid"]), EventTypeId = Convert.ToInt32(row["event_type_id"]),
                        DeviceId = Convert.ToInt32(row["device_id"]), DeviceName = row["device_name"].ToString(),
                        EventName = row["user_name"].ToString(), EventTime = Convert.ToDateTime(row["status_time"]) });
            });
            return events;
        }
    }
}
