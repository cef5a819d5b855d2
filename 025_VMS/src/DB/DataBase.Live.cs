using System;
using System.Collections.Generic;
using System.Data;

namespace VMS.DB
{
    /// <summary>
    /// The live wall's rows: the user's layout (privilege_controller_user.layoutchannels) and its device_live slots,
    /// which 024 reads when a page starts and on each OpenChannelByDeviceId; a DVR's live mode; a group's layout; the
    /// custom layout (nvr_setting) that 030 shows.
    /// </summary>
    public partial class DataBase
    {
        /// <summary>
        /// The device in each device_live slot of the user's layout (0 for an empty one), as many as the layout has.
        /// </summary>
        public List<int> LiveSlots(int userId, int layout)
        {
            List<int> slots = null;
            Run(() => slots = ReadSlots(userId, layout));
            return Fit(slots ?? new List<int>(), layout);
        }

        public bool SetLiveSlots(int userId, int layout, List<int> slots)
        {
            bool ok = false;
            Run(() => ok = WriteSlots(userId, layout, slots));
            return ok;
        }

        /// <summary>
        /// Makes the layout the user's (layoutchannels) with a slot for each of its cells in device_live: a layout stored
        /// before keeps its devices, a new one takes those of the layout it follows.
        /// </summary>
        public bool SetLayout(int userId, int layout)
        {
            bool ok = false;
            Run(() =>
            {
                List<int> slots = ReadSlots(userId, layout);
                if (slots == null)
                {
                    DataTable user = Query("SELECT layoutchannels FROM privilege_controller_user WHERE user_controller_id = ?", userId);
                    slots = (ReadSlots(userId, Convert.ToInt32(user.Rows[0]["layoutchannels"])) ?? new List<int>()).FindAll(id => id != 0);
                }
                ok = WriteSlots(userId, layout, Fit(slots, layout))
                    && m_DB.UpdateInfoData("UPDATE privilege_controller_user SET layoutchannels = ? WHERE user_controller_id = ?", layout, userId);
            });
            return ok;
        }

        /// <summary>
        /// A device dropped on a slot of the layout: it leaves the slot it held there (oldSlot, -1 for none). Answers the
        /// device the slot held (0 for none), -1 when the database fails.
        /// </summary>
        public int PutLive(int userId, int layout, int slot, int deviceId, out int oldSlot)
        {
            List<int> slots = LiveSlots(userId, layout);
            int replaced = slots[slot];
            oldSlot = slots.IndexOf(deviceId);
            if (oldSlot >= 0) slots[oldSlot] = 0;
            slots[slot] = deviceId;
            return SetLiveSlots(userId, layout, slots) ? replaced : -1;
        }

        public string DeviceName(int deviceId)
        {
            return One("SELECT device_name FROM privilege_device WHERE device_id = ?", deviceId);
        }

        /// <summary>
        /// A DVR's live mode: 1 all in one, 0 network independent.
        /// </summary>
        public bool SetAllInOne(int deviceId, int mode)
        {
            return Update("UPDATE privilege_device SET is_allinone = ? WHERE device_id = ?", mode, deviceId);
        }

        /// <summary>
        /// The user's custom layout (the first of nvr_setting, as 018 edits it): its id, whether it fills the screen
        /// (flag 0 is a separate window) and the window's place (layout_pos); false when the user has none.
        /// </summary>
        public bool CustomLayout(int userId, out int nvrId, out bool full, out string position)
        {
            int id = 0;
            bool fills = true;
            string pos = "";
            Run(() =>
            {
                DataTable table = Query("SELECT nvr_id, flag FROM nvr_setting WHERE user_id = ? ORDER BY nvr_id", userId);
                if (table.Rows.Count == 0) return;
                id = Convert.ToInt32(table.Rows[0]["nvr_id"]);
                fills = Convert.ToInt32(table.Rows[0]["flag"]) != 0;
                pos = Query("SELECT layout_pos FROM privilege_controller_user WHERE user_controller_id = ?", userId).Rows[0]["layout_pos"].ToString();
            });
            nvrId = id;
            full = fills;
            position = pos;
            return id != 0;
        }

        /// <summary>
        /// The stored slots of a layout, null when the user has none stored.
        /// </summary>
        private List<int> ReadSlots(int userId, int layout)
        {
            DataTable table = Query("SELECT device_ids FROM device_live WHERE layout_id = ? AND user_id = ?", layout, userId);
            if (table.Rows.Count == 0) return null;
            List<int> slots = new List<int>();
            foreach (string id in table.Rows[0]["device_ids"].ToString().Split(','))
            {
                int value;
                int.TryParse(id.Trim(), out value);
                slots.Add(value);
            }
            return slots;
        }

        private bool WriteSlots(int userId, int layout, List<int> slots)
        {
            string ids = string.Join(",", slots);
            if (ReadSlots(userId, layout) != null)
                return m_DB.UpdateInfoData("UPDATE device_live SET device_ids = ? WHERE layout_id = ? AND user_id = ?", ids, layout, userId);
            return m_DB.UpdateInfoData("INSERT INTO device_live (layout_id, user_id, device_ids) VALUES (?, ?, ?)", layout, userId, ids);
        }

        /// <summary>
        /// The slots cut or padded with empty ones to the layout's count.
        /// </summary>
        private static List<int> Fit(List<int> slots, int count)
        {
            while (slots.Count < count) slots.Add(0);
            return slots.GetRange(0, count);
        }
    }
}
