using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using DataAccessLibrary;
using PlayBack.Define;

namespace PlayBack.DB
{
    /// <summary>
    /// The timeline's side of the CMS database: the devices and the user's rights on them, the backup and snapshot
    /// folders, the user's bookmarks, the IVS events of the event log and the backup recorders of a device. The CMS's
    /// convention picks the engine: MySQL (the server of the program's MainControlPanel.exe.config or CMS.exe.config)
    /// when a file "dbclass" in the working folder names it, else avm600system.db3 beside the program. Every query
    /// runs under one lock, as the timeline asks from its workers too; a failed query returns false.
    /// </summary>
    public class DataBase
    {
        private const string DeviceQuery = "SELECT PD.device_id, PD.device_name, PD.device_info, " +
            "AVM.SourceIp, AVM.SourcePort, AVM.SourceCh, AVM.SourceUserId, AVM.SourceUserPw, AVM.mapping_ch_id, PDA.device_mac " +
            "FROM privilege_device AS PD JOIN avmediaserver AS AVM ON AVM.DeviceId = PD.device_id " +
            "LEFT JOIN privilege_device_additional AS PDA ON PDA.device_id = PD.device_id ORDER BY PD.device_id";
        private const string IVSQuery = "SELECT L.status_time, L.memo FROM av_status_log AS L JOIN trigger_type AS T ON L.event_type_id = T.rowid " +
            "WHERE T.trigger_name = 'IVS' AND L.device_id = ? AND L.status_time >= ? AND L.status_time < ? ORDER BY L.status_time";

        private readonly object m_Lock = new object();
        private DataAccess m_DB;
        public List<CameraData> m_List = new List<CameraData>();

        public bool Init(string mysqlIp)
        {
            Trace.WriteLine("PlayBack DataBase " + mysqlIp);
            return Run(() => m_DB = new DataAccess(File.Exists("dbclass") && File.ReadAllText("dbclass").Contains("MySQL") ? "MySQL" : "SQLite", ""));
        }

        /// <summary>
        /// Reads every device with a source into m_List, anew.
        /// </summary>
        public bool LoadCamera()
        {
            return Run(() =>
            {
                m_List.Clear();
                foreach (DataRow row in Query(DeviceQuery).Rows)
                {
                    m_List.Add(new CameraData()
                    {
                        Device_id = Convert.ToInt32(row["device_id"]),
                        DeviceName = row["device_name"].ToString(),
                        ModelName = row["device_info"].ToString(),
                        IP = row["SourceIp"].ToString(),
                        Port = Convert.ToInt32(row["SourcePort"]),
                        Channel = row["SourceCh"].ToString(),
                        UserName = row["SourceUserId"].ToString(),
                        Password = row["SourceUserPw"].ToString(),
                        MappingCH = Convert.ToInt32(row["mapping_ch_id"]),
                        Mac = row["device_mac"].ToString(),
                    });
                }
            });
        }

        /// <summary>
        /// The user's playback and backup rights on the device (privilege_user_device_permission); none without a row.
        /// </summary>
        public bool GetPermission(CameraData device, int userlevel, int userid)
        {
            return Run(() =>
            {
                DataTable table = Query("SELECT playback, backup FROM privilege_user_device_permission WHERE UserId = ? AND deviceId = ?", userid, device.Device_id);
                device.CanPlayBack = table.Rows.Count > 0 && Convert.ToBoolean(table.Rows[0]["playback"]);
                device.CanBackup = table.Rows.Count > 0 && Convert.ToBoolean(table.Rows[0]["backup"]);
            });
        }

        /// <summary>
        /// NVR, DVR or storage camera, from the flags of the device's group.
        /// </summary>
        public bool GetSubDeviceType(CameraData device)
        {
            return Run(() =>
            {
                DataTable table = Query("SELECT PDG.is_NVR, PDG.is_DVR, PDG.is_CameraStorage FROM privilege_device AS PD " +
                    "JOIN privilege_device_group AS PDG ON PDG.device_group_id = PD.device_group_id WHERE PD.device_id = ?", device.Device_id);
                if (table.Rows.Count > 0)
                {
                    device.IsNVR = Convert.ToBoolean(table.Rows[0]["is_NVR"]);
                    device.IsDVR = Convert.ToBoolean(table.Rows[0]["is_DVR"]);
                    device.IsStorageCamera = Convert.ToBoolean(table.Rows[0]["is_CameraStorage"]);
                }
            });
        }

        public bool GetBackupPath(out string path)
        {
            return Setting("backup_path", out path);
        }

        public bool GetSnapshotPath(out string path)
        {
            return Setting("snap_path", out path);
        }

        /// <summary>
        /// The user's level and whether the user may play back and back up at all; false when the user is unknown.
        /// </summary>
        public bool GetUserLevel(int uid, ref int level, out bool canPlayback, out bool canBackup)
        {
            bool found = false, playback = false, backup = false;
            int userlevel = level;
            bool ok = Run(() =>
            {
                DataTable table = Query("SELECT user_level, playback, backup FROM privilege_controller_user WHERE user_controller_id = ?", uid);
                if (found = table.Rows.Count > 0)
                {
                    userlevel = Convert.ToInt32(table.Rows[0]["user_level"]);
                    playback = Convert.ToBoolean(table.Rows[0]["playback"]);
                    backup = Convert.ToBoolean(table.Rows[0]["backup"]);
                }
            });
            level = userlevel;
            canPlayback = playback;
            canBackup = backup;
            return ok && found;
        }

        /// <summary>
        /// True when a user of that name and password may back up: the second person of a backup's double confirm.
        /// </summary>
        public bool CheckBackupUser(string account, string password)
        {
            bool can = false;
            Run(() => can = Query("SELECT user_controller_id FROM privilege_controller_user WHERE user_name = ? AND user_password = ? AND backup = 1",
                account, password).Rows.Count > 0);
            return can;
        }

        public bool LoadBookMarks(int uid, out List<Bookmarkdata> list)
        {
            List<Bookmarkdata> marks = new List<Bookmarkdata>();
            list = marks;
            return Run(() =>
            {
                foreach (DataRow row in Query("SELECT device_id, mark_time FROM bookmark WHERE user_id = ? ORDER BY mark_time", uid).Rows)
                    marks.Add(new Bookmarkdata() { UserID = uid, DeviceID = Convert.ToInt32(row["device_id"]), Time = Convert.ToDateTime(row["mark_time"]) });
            });
        }

        public bool AddBookMark(Bookmarkdata mark, int uid)
        {
            return Update("INSERT INTO bookmark (user_id, device_id, mark_time) VALUES (?, ?, ?)", uid, mark.DeviceID, mark.Time);
        }

        public bool RemoveBookMark(Bookmarkdata mark)
        {
            return Update("DELETE FROM bookmark WHERE user_id = ? AND device_id = ? AND mark_time = ?", mark.UserID, mark.DeviceID, mark.Time);
        }

        /// <summary>
        /// Adds the device's IVS events (av_status_log rows of the trigger type IVS; memo holds their points) of the
        /// hour of time, or of its whole day.
        /// </summary>
        public bool GetIVS(int deviceid, ref List<IVSData> list, DateTime time, bool wholeday)
        {
            List<IVSData> result = list;
            DateTime begin = wholeday ? time.Date : time.Date.AddHours(time.Hour);
            return Run(() =>
            {
                foreach (DataRow row in Query(IVSQuery, deviceid, begin, wholeday ? begin.AddDays(1) : begin.AddHours(1)).Rows)
                    result.Add(new IVSData() { EventTime = Convert.ToDateTime(row["status_time"]), DBRawMemo = row["memo"].ToString() });
            });
        }

        /// <summary>
        /// The times of the device's IVS events on that day.
        /// </summary>
        public bool GetOVIVS(DateTime day, int deviceid, out List<DateTime> list)
        {
            List<DateTime> times = new List<DateTime>();
            list = times;
            return Run(() =>
            {
                foreach (DataRow row in Query(IVSQuery, deviceid, day.Date, day.Date.AddDays(1)).Rows)
                    times.Add(Convert.ToDateTime(row["status_time"]));
            });
        }

        /// <summary>
        /// The recorders that take over the device at ip:port when it fails: the sources its rows name as back_id.
        /// </summary>
        public bool GetBackupNVR(string ip, int port, out List<IPDevice> list)
        {
            List<IPDevice> nvrs = new List<IPDevice>();
            list = nvrs;
            return Run(() =>
            {
                foreach (DataRow row in Query("SELECT DISTINCT B.SourceIp, B.SourcePort, B.SourceUserId, B.SourceUserPw FROM avmediaserver AS A " +
                    "JOIN avmediaserver AS B ON B.DeviceId = A.back_id WHERE A.SourceIp = ? AND A.SourcePort = ?", ip, port).Rows)
                {
                    nvrs.Add(new IPDevice() { IP = row["SourceIp"].ToString(), Port = Convert.ToInt32(row["SourcePort"]), Account = row["SourceUserId"].ToString(), Password = row["SourceUserPw"].ToString() });
                }
            });
        }

        private bool Setting(string column, out string value)
        {
            string text = "";
            bool ok = Run(() =>
            {
                DataTable table = Query("SELECT " + column + " FROM remote_setting");
                if (table.Rows.Count > 0)
                    text = table.Rows[0][0].ToString();
            });
            value = text;
            return ok;
        }

        private bool Update(string sql, params object[] values)
        {
            bool ok = false;
            Run(() => ok = m_DB.UpdateInfoData(sql, values));
            return ok;
        }

        private DataTable Query(string sql, params object[] values)
        {
            return m_DB.GetInfoData(sql, values).Tables[0];
        }

        private bool Run(Action action)
        {
            lock (m_Lock)
            {
                try
                {
                    action();
                    return true;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("PlayBack DataBase " + ex.Message);
                    return false;
                }
            }
        }
    }
}
