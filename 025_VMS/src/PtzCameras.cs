using System;
using System.Collections.Generic;
using VMS.DB;

namespace VMS
{
    /// <summary>
    /// The PTZ panel's side that is no screen: the selected camera, which the joystick follows too
    /// (selections.deviceid), and one PtzSender per camera that the panel or the device menu has sent to.
    /// </summary>
    public class PtzCameras
    {
        private readonly DataBase m_DB;
        private readonly Dictionary<int, PtzSender> m_Senders = new Dictionary<int, PtzSender>();

        public PtzCameras(DataBase db)
        {
            m_DB = db;
        }

        /// <summary>
        /// The selected camera; null before one is selected.
        /// </summary>
        public PtzDevice Current { get; private set; }

        public PtzSender CurrentSender
        {
            get { return Current == null ? null : m_Senders[Current.DeviceId]; }
        }

        /// <summary>
        /// Selects the device, read from the database: selections.deviceid, its sender on the PTZ version given. A PTZ
        /// camera on the new version is asked for its limits, position and named presets, which read gets on the
        /// camera's thread. Null, and nothing changed, for a device that is not in the database.
        /// </summary>
        public PtzDevice Select(int deviceId, bool newVersion, Action<PtzState> read)
        {
            PtzDevice device = m_DB.GetPtzDevice(deviceId);
            if (device == null) return null;
            m_DB.SetSelection("deviceid", deviceId);
            Current = device;
            PtzSender sender = Sender(device);
            sender.NewVersion = newVersion;
            if (device.IsPTZ && newVersion)
                sender.ReadState(read);
            return device;
        }

        /// <summary>
        /// The sender of a device (the device menu's); null for a device that is not in the database.
        /// </summary>
        public PtzSender Sender(int deviceId)
        {
            PtzDevice device = m_DB.GetPtzDevice(deviceId);
            return device == null ? null : Sender(device);
        }

        /// <summary>
        /// The device's sender, made or brought up to date with its address.
        /// </summary>
        private PtzSender Sender(PtzDevice device)
        {
            PtzSender sender;
            if (m_Senders.TryGetValue(device.DeviceId, out sender))
                sender.SetDevice(device);
            else
                m_Senders[device.DeviceId] = sender = new PtzSender(device);
            return sender;
        }

        /// <summary>
        /// Ends every camera's worker once its queued commands are sent; nothing stays selected.
        /// </summary>
        public void Close()
        {
            foreach (PtzSender sender in m_Senders.Values)
                sender.Close();
            m_Senders.Clear();
            Current = null;
        }
    }

    /// <summary>
    /// A device as the PTZ panel acts on it (DataBase.GetPtzDevice).
    /// </summary>
    public class PtzDevice
    {
        public int DeviceId { get; set; }
        public string Name { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// N of the source channel /chN.
        /// </summary>
        public int Channel { get; set; }
        public string GroupName { get; set; }
        public bool IsNVR { get; set; }
        public bool IsDVR { get; set; }
        public bool IsPTZ { get; set; }
        public bool CanZoom { get; set; }
        public bool IsOsdMenu { get; set; }
        /// <summary>
        /// The stream format that the OCX player (001) is given, e.g. H264.
        /// </summary>
        public string OcxFormat { get; set; }
    }
}
