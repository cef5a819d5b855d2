/*
 * A plain data holder for one event record, filled entirely by its constructor; every property
 * keeps a public setter so it can be changed afterwards.
 */
using System;

namespace RallaFen
{
    public class Event
    {
        public int Id { get; set; }
        public int LogID { get; set; }
        public int TypeID { get; set; }
        public string Type { get; set; }
        public int DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string Time { get; set; }
        public string Description { get; set; }
        public string SnapshotPath { get; set; }
        public Event(int id, int logID, int typeID, string type, int deviceId, string deviceName, string time, string snapshotPath)
        {
            Id = id;
            LogID = logID;
            TypeID = typeID;
            Type = type;
            DeviceId = deviceId;
            DeviceName = deviceName;
            Time = time;
            // Description is built here rather than passed in, e.g. deviceName "Gate" and time
            // "10:00" give "Gate\n10:00"; later changes to DeviceName or Time do not update it.
            Description =  deviceName+"\n" + time;
            SnapshotPath = snapshotPath;
        }
    }
}
