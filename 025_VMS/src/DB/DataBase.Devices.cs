using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VMS.DB
{
    /// <summary>
    /// The devices and device groups: the device table's rows, a device added and deleted with the rows 031's
    /// FOSFunction writes and removes (privilege_device, privilege_device_additional, privilege_user_device_permission,
    /// avmediaserver, proxy_server, proxy_stream), its name, address, login and streams; the snapshot folder.
    /// </summary>
    public partial class DataBase
    {
        public const int DevicesPerPage = 20;

        /// <summary>
        /// Every device with the user's rights on it, as 018's LoadDeviceList reads them: a DVR's or NVR's "/ch0" row
        /// first, then the channels at its address and port (ParentId), else in the order of their ids.
        /// </summary>
        public List<DeviceRow> GetDevices(int userId)
        {
            string sql = "SELECT DEV.device_id, DEV.device_name, DEV.device_info, DEV.device_channels, DEV.is_multicast, DEV.is_allinone, " +
                "AVM.SourceIp, AVM.SourcePort, AVM.SourceCh, AVM.SourceUserId, AVM.SourceUserPw, GRP.is_NVR, GRP.is_DVR, GRP.is_PTZ, GRP.device_group_name, " +
                "Permission.live, Permission.playback, Permission.backup, Permission.record, PARENT.DeviceId AS parent_id " +
                "FROM privilege_device AS DEV " +
                "LEFT JOIN avmediaserver AS AVM ON DEV.device_id = AVM.DeviceId " +
                "LEFT JOIN privilege_device_group AS GRP ON DEV.device_group_id = GRP.device_group_id " +
                "LEFT JOIN (SELECT * FROM privilege_user_device_permission WHERE UserId = ?) AS Permission ON DEV.device_id = Permission.deviceId " +
                "LEFT JOIN (SELECT DeviceId, SourceIp, SourcePort FROM avmediaserver AS AVM_PARENT LEFT JOIN privilege_device AS DEV_PARENT ON AVM_PARENT.DeviceId = DEV_PARENT.device_id LEFT JOIN privilege_device_group AS GRP_PARENT ON DEV_PARENT.device_group_id = GRP_PARENT.device_group_id WHERE SourceCh = '/ch0' AND (is_DVR = 1 OR is_NVR = 1)) AS PARENT ON AVM.SourceIp = PARENT.SourceIp AND AVM.SourcePort = PARENT.SourcePort " +
                "ORDER BY COALESCE(PARENT.DeviceId, DEV.device_id) + 0, CASE WHEN AVM.SourceCh = '/ch0' THEN 0 ELSE 1 END, DEV.device_id";
            List<DeviceRow> rows = new List<DeviceRow>();
            Run(() =>
            {
                foreach (DataRow dr in Query(sql, userId).Rows)
                {
                    DeviceRow row = new DeviceRow
                    {
                        DeviceId = Convert.ToInt32(dr["device_id"]),
                        DeviceName = dr["device_name"].ToString(),
                        DeviceIP = dr["SourceIp"].ToString(),
                        DevicePort = dr["SourcePort"].ToString(),
                        DeviceModelName = dr["device_info"].ToString(),
                        DeviceChannels = Convert.ToInt32(dr["device_channels"]),
                        SourceCh = dr["SourceCh"].ToString(),
                        Account = dr["SourceUserId"].ToString(),
                        Password = dr["SourceUserPw"].ToString(),
                        IsNVR = Flag(dr["is_NVR"]),
                        IsDVR = Flag(dr["is_DVR"]),
                        IsPTZ = Flag(dr["is_PTZ"]),
                        GroupName = dr["device_group_name"].ToString(),
                        IsAllInOne = Flag(dr["is_allinone"]),
                        IsMulticast = Flag(dr["is_multicast"]),
                        CanLive = Flag(dr["live"]),
                        CanPlayback = Flag(dr["playback"]),
                        CanBackup = Flag(dr["backup"]),
                        CanRecord = Flag(dr["record"])
                    };
                    int parent = dr["parent_id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["parent_id"]);
                    row.ParentId = parent == row.DeviceId ? 0 : parent;
                    rows.Add(row);
                }
            });
            return rows;
        }

        private static bool Flag(object value)
        {
            return value != DBNull.Value && Convert.ToInt32(value) != 0;
        }

        /// <summary>
        /// The page of the device table: the rows whose name holds the filter (any case), DevicesPerPage a page; page
        /// is kept within 1 and the page count.
        /// </summary>
        public static List<DeviceRow> DevicePage(List<DeviceRow> rows, string filter, ref int page, out int pageCount)
        {
            return Page(rows.Where(d => d.DeviceName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).ToList(), DevicesPerPage, ref page, out pageCount);
        }

        /// <summary>
        /// A page of a list, size rows a page; page is kept within 1 and the page count (at least 1).
        /// </summary>
        public static List<T> Page<T>(List<T> rows, int size, ref int page, out int pageCount)
        {
            pageCount = Math.Max(1, (rows.Count + size - 1) / size);
            page = Math.Min(Math.Max(page, 1), pageCount);
            return rows.Skip((page - 1) * size).Take(size).ToList();
        }

        /// <summary>
        /// Adds a device for every user, with all rights: a camera on "/ch1"; a recorder of more channels (DVR, NVR) as
        /// its "/ch0" row and one device a channel, named &lt;name&gt;_&lt;channel&gt;, as 031 adds them. Its type is
        /// the device group whose info is the model, else "IP Camera". Returns the new device id (the "/ch0" row's),
        /// 0 when it fails.
        /// </summary>
        public int AddDevice(string name, string model, string ip, int port, string account, string password, int channels, string mac)
        {
            int groupId = 0;
            Run(() =>
            {
                DataTable group = Query("SELECT device_group_id FROM privilege_device_group WHERE device_group_info = ?", model);
                if (group.Rows.Count == 0)
                    group = Query("SELECT device_group_id FROM privilege_device_group WHERE device_group_name = 'IP Camera'");
                if (group.Rows.Count > 0)
                    groupId = Convert.ToInt32(group.Rows[0][0]);
            });
            if (channels <= 1)
                return AddSource(name, model, groupId, ip, port, account, password, 1, 1, mac ?? "");
            int id = AddSource(name, model, groupId, ip, port, account, password, 0, channels, mac ?? "");
            for (int ch = 1; id != 0 && ch <= channels; ch++)
                AddSource(name + "_" + ch, model, groupId, ip, port, account, password, ch, 1, mac ?? "");
            return id;
        }

        /// <summary>
        /// Adds the channel devices that a recorder ("/ch0" row) lacks: one for each of its channels with no source at
        /// its address and port. Returns how many were added.
        /// </summary>
        public int AddChannels(int deviceId)
        {
            DataTable recorder = null, sources = null;
            Run(() =>
            {
                recorder = Query("SELECT DEV.device_name, DEV.device_info, DEV.device_group_id, DEV.device_channels, AVM.SourceIp, AVM.SourcePort, AVM.SourceUserId, AVM.SourceUserPw, ADD_INFO.device_mac " +
                    "FROM privilege_device AS DEV JOIN avmediaserver AS AVM ON DEV.device_id = AVM.DeviceId LEFT JOIN privilege_device_additional AS ADD_INFO ON DEV.device_id = ADD_INFO.device_id " +
                    "WHERE DEV.device_id = ? AND AVM.SourceCh = '/ch0'", deviceId);
                if (recorder.Rows.Count > 0)
                    sources = Query("SELECT SourceCh FROM avmediaserver WHERE SourceIp = ? AND SourcePort = ?", recorder.Rows[0]["SourceIp"], recorder.Rows[0]["SourcePort"]);
            });
            if (sources == null) return 0;
            DataRow r = recorder.Rows[0];
            List<string> taken = sources.Rows.Cast<DataRow>().Select(s => s["SourceCh"].ToString()).ToList();
            int added = 0;
            for (int ch = 1; ch <= Convert.ToInt32(r["device_channels"]); ch++)
            {
                if (taken.Contains("/ch" + ch)) continue;
                if (AddSource(r["device_name"] + "_" + ch, r["device_info"].ToString(), Convert.ToInt32(r["device_group_id"]), r["SourceIp"].ToString(),
                    Convert.ToInt32(r["SourcePort"]), r["SourceUserId"].ToString(), r["SourceUserPw"].ToString(), ch, 1, r["device_mac"].ToString()) != 0)
                    added++;
            }
            return added;
        }

        /// <summary>
        /// One device on the source channel ch of the address: its row, its additional row, every user's rights and its
        /// stream source (H.264 over TCP, D1 scaled, triggers on its own channel).
        /// </summary>
        private int AddSource(string name, string model, int groupId, string ip, int port, string account, string password, int ch, int channels, string mac)
        {
            string source = "/ch" + ch;
            int id = Add("INSERT INTO privilege_device (device_name, device_info, device_group_id, device_channels, status) VALUES (?, ?, ?, ?, 'Unknown')",
                name, model, groupId, channels);
            if (id == 0) return 0;
            Add("INSERT INTO privilege_device_additional (device_id, device_mac) VALUES (?, ?)", id, mac);
            Update("INSERT INTO privilege_user_device_permission (UserId, deviceId, live, playback, backup, record) SELECT user_controller_id, ?, 1, 1, 1, 1 FROM privilege_controller_user", id);
            Add("INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceCh, SourceUserId, SourceUserPw, SourceMRL, StreamingState, ScaledSourceCh, ScaledStreamingState, TriggerInfoCh, mapping_ch_id) " +
                "VALUES (?, ?, ?, ?, ?, ?, 'live/h264', 'TCP', ?, 'D1', ?, ?)", id, ip, port, source, account, password, source, source, ch);
            return id;
        }

        /// <summary>
        /// Deletes the device, and for a recorder's "/ch0" row every device at its address and port, with all their
        /// rows. Returns the ids deleted.
        /// </summary>
        public List<int> DeleteDevice(int deviceId)
        {
            List<int> ids = new List<int>();
            Run(() =>
            {
                DataTable source = Query("SELECT SourceIp, SourcePort, SourceCh FROM avmediaserver WHERE DeviceId = ?", deviceId);
                if (source.Rows.Count > 0 && source.Rows[0]["SourceCh"].ToString() == "/ch0")
                {
                    foreach (DataRow dr in Query("SELECT DeviceId FROM avmediaserver WHERE SourceIp = ? AND SourcePort = ?", source.Rows[0]["SourceIp"], source.Rows[0]["SourcePort"]).Rows)
                        ids.Add(Convert.ToInt32(dr["DeviceId"]));
                }
                if (!ids.Contains(deviceId))
                    ids.Add(deviceId);
                foreach (int id in ids)
                {
                    foreach (string table in new[] { "privilege_user_device_permission WHERE deviceId", "proxy_server WHERE DeviceID", "proxy_stream WHERE DeviceID",
                        "avmediaserver WHERE DeviceId", "privilege_device_additional WHERE device_id", "privilege_device WHERE device_id" })
                        m_DB.UpdateInfoData("DELETE FROM " + table + " = ?", id);
                }
            });
            return ids;
        }

        /// <summary>
        /// The device's name, address and login; a recorder's "/ch0" row takes its channels to the new address too.
        /// </summary>
        public bool EditDevice(int deviceId, string name, string ip, int port, string account, string password)
        {
            bool ok = false;
            Run(() =>
            {
                DataTable source = Query("SELECT SourceIp, SourcePort, SourceCh FROM avmediaserver WHERE DeviceId = ?", deviceId);
                if (source.Rows.Count > 0 && source.Rows[0]["SourceCh"].ToString() == "/ch0")
                    m_DB.UpdateInfoData("UPDATE avmediaserver SET SourceIp = ?, SourcePort = ? WHERE SourceIp = ? AND SourcePort = ?", ip, port, source.Rows[0]["SourceIp"], source.Rows[0]["SourcePort"]);
                ok = m_DB.UpdateInfoData("UPDATE privilege_device SET device_name = ? WHERE device_id = ?", name, deviceId) &&
                    m_DB.UpdateInfoData("UPDATE avmediaserver SET SourceIp = ?, SourcePort = ?, SourceUserId = ?, SourceUserPw = ? WHERE DeviceId = ?", ip, port, account, password, deviceId);
            });
            return ok;
        }

        /// <summary>
        /// The login of every device at the address and port (a recorder's channels share it), also where it is reached
        /// directly.
        /// </summary>
        public bool UpdateLogin(string ip, int port, string account, string password)
        {
            return Update("UPDATE avmediaserver SET SourceUserId = ?, SourceUserPw = ? WHERE SourceIp = ? AND SourcePort = ?", account, password, ip, port) &&
                Update("UPDATE privilege_device_camera_direct SET SourceUserId = ?, SourceUserPw = ? WHERE SourceIp = ? AND SourcePort = ?", account, password, ip, port);
        }

        public bool SetMulticast(int deviceId, bool multicast)
        {
            return Update("UPDATE privilege_device SET is_multicast = ? WHERE device_id = ?", multicast ? 1 : 0, deviceId);
        }

        /// <summary>
        /// The device's stream source back to what a device is added with.
        /// </summary>
        public bool ReinitializeDevice(int deviceId)
        {
            return Update("UPDATE avmediaserver SET SourceMRL = 'live/h264', StreamingState = 'TCP', ScaledSourceCh = SourceCh, ScaledStreamingState = 'D1', TriggerInfoCh = SourceCh WHERE DeviceId = ?", deviceId);
        }

        public bool SetDeviceModel(int deviceId, string model, int channels)
        {
            return Update("UPDATE privilege_device SET device_info = ?, device_channels = ? WHERE device_id = ?", model, channels, deviceId);
        }

        /// <summary>
        /// The folder of the snapshots (remote_setting.snap_path), which the live windows and players save into.
        /// </summary>
        public string GetSnapshotPath()
        {
            return One("SELECT snap_path FROM remote_setting");
        }

        public bool SetSnapshotPath(string path)
        {
            return Update("UPDATE remote_setting SET snap_path = ?", path);
        }

        public List<DeviceGroup> GetGroups()
        {
            List<DeviceGroup> groups = new List<DeviceGroup>();
            Run(() =>
            {
                foreach (DataRow dr in Query("SELECT group_id, mapping_group_id, group_name, group_type, layout, device_ids FROM device_group ORDER BY mapping_group_id, group_id").Rows)
                {
                    int id;
                    groups.Add(new DeviceGroup
                    {
                        GroupId = Convert.ToInt32(dr["group_id"]),
                        MappingGroupId = Convert.ToInt32(dr["mapping_group_id"]),
                        Name = dr["group_name"].ToString(),
                        Type = Convert.ToInt32(dr["group_type"]),
                        Layout = Convert.ToInt32(dr["layout"]),
                        DeviceIds = dr["device_ids"].ToString().Split(',').Where(s => int.TryParse(s, out id) && id > 0).Select(int.Parse).ToList()
                    });
                }
            });
            return groups;
        }

        /// <summary>
        /// A new group after the others (050 steps through them by mapping_group_id). Returns its id, 0 when it fails.
        /// </summary>
        public int AddGroup(string name, int type, int layout, List<int> deviceIds)
        {
            object last = null;
            if (!Run(() => last = Query("SELECT MAX(mapping_group_id) FROM device_group").Rows[0][0]))
                return 0;
            int mapping = (last == DBNull.Value ? 0 : Convert.ToInt32(last)) + 1;
            return Add("INSERT INTO device_group (mapping_group_id, group_name, group_type, layout, device_ids) VALUES (?, ?, ?, ?, ?)",
                mapping, name, type, layout, string.Join(",", deviceIds));
        }

        /// <summary>
        /// Adds the devices to the group, each once.
        /// </summary>
        public bool AddToGroup(int groupId, List<int> deviceIds)
        {
            DeviceGroup group = GetGroups().FirstOrDefault(g => g.GroupId == groupId);
            return group != null && Update("UPDATE device_group SET device_ids = ? WHERE group_id = ?",
                string.Join(",", group.DeviceIds.Concat(deviceIds).Distinct()), groupId);
        }

        public bool RenameGroup(int groupId, string name)
        {
            return Update("UPDATE device_group SET group_name = ? WHERE group_id = ?", name, groupId);
        }

        /// <summary>
        /// Deletes the group; the joystick's selection and the video wall's screens that showed it show none.
        /// </summary>
        public bool DeleteGroup(int groupId)
        {
            return Update("DELETE FROM device_group WHERE group_id = ?", groupId) &&
                Update("UPDATE selections SET groupid = 0 WHERE groupid = ?", groupId) &&
                Update("UPDATE matrix_config SET group_id = 0 WHERE group_id = ?", groupId);
        }
    }
}
