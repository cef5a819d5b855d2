using System;

namespace FixedMonitor
{
    public class PlusConfiguration
    {
        public bool IsMultiDisplay { get; set; }
        public bool IsEventSoundOn { get; set; }
        public bool IsShowLiveFlashBox { get; set; }
        /// <summary>
        /// No range check is made here, so zero or negative values are stored as given.
        /// </summary>
        public int FlashBoxTime { get; set; }
        public string FlashEventTypes { get; set; }

        /// <summary>
        /// Sound and the live flash box start on and multi-display off, so a fresh instance has
        /// these values before any setter runs.
        /// </summary>
        public PlusConfiguration()
        {
            IsMultiDisplay = false;
            IsEventSoundOn = true;
            IsShowLiveFlashBox = true;
            FlashBoxTime = 20;
            FlashEventTypes = "all";
        }
    }

    public class TriggerType
    {
        public int ID { get; set; }
        public bool IsSelected { get; set; }
        public string Name { get; set; }

        public TriggerType(int id, bool isSelected, string name)
        {
            ID = id;
            IsSelected = isSelected;
            Name = name;
        }
    }

    public class Event
    {
        public int Id { get; set; }
        public int LogID { get; set; }
        public int TypeID { get; set; }
        public string Type { get; set; }
        public int DeviceId { get; set; }
        public string DeviceName { get; set; }
        /// <summary>
        /// Kept as the caller's string and never parsed, so its format is whatever the caller
        /// passes.
        /// </summary>
        public string Time { get; set; }
        public string Description { get; set; }
        public string SnapshotPath { get; set; }

        /// <summary>
        /// The constructor takes no description; it builds one from the device name and time.
        /// </summary>
        public Event(int id, int logID, int typeID, string type, int deviceId, string deviceName, string time, string snapshotPath)
        {
            Id = id;
            LogID = logID;
            TypeID = typeID;
            Type = type;
            DeviceId = deviceId;
            DeviceName = deviceName;
            Time = time;
            // For example, device name "Cam1" and time "10:05" give "Cam1", a line break, then
            // "10:05". A null part becomes empty in the result.
            Description = deviceName + "\n" + time;
            SnapshotPath = snapshotPath;
        }
    }
}
