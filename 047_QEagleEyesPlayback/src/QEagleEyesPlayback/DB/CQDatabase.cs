/*
 * Reads camera and recorder settings out of the playback database and turns them into snapshot
 * folder paths, device trees, permission flags and the playback server address. The constructor
 * picks the storage backend once. Every query method then sends SQL text through that same backend
 * object, takes the first table of the returned set, and reads columns by name or by position.
 * Each query method catches any exception, writes it to the trace output and reports failure
 * through its boolean result instead of throwing, so callers must check that value before using
 * the out data.
 */
namespace QEagleEyesPlayback.DB
{
    // Statics
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;

    // Dependencies
    using System.Data;
    using QEagleEyesPlayback.Define;
    using QEagleEyesPlayback.DB.Adapter;

    public class CQDatabase
    {
        /// <summary>
        /// Backend chosen in the constructor. All queries go through it, and nothing here replaces
        /// it afterwards.
        /// </summary>
        QEagleEyesPlayback.DB.Adapter.IQDB m_DB;

        /// <summary>
        /// A non-empty path to an existing file selects the SQLite backend. An empty, null or
        /// missing path falls back to the MySQL backend, which takes no arguments here.
        /// </summary>
        public CQDatabase(string sqlite)
        {
            if (!string.IsNullOrEmpty(sqlite) && File.Exists(sqlite))
                m_DB = new CQDB_SQLite(sqlite);                  
            else
                m_DB = new CQDB_MySQL();
        }
        /// <summary>
        /// Builds the snapshot folder by chaining four lookups: the configured base path, the
        /// source address of the given device, the device on that address that serves channel
        /// '/ch0', and that device's MAC address. A lookup with no rows leaves its value empty, and
        /// the chain carries on with the empty value.
        /// </summary>
        public bool GetSanpshotFolder(int deviceid, string  devicename, out string data)
        {
            data = "";
            bool isSuccess = true;
            try
            {
                string path = "";
                string sqlcmd = string.Format("select * from remote_setting");
                DataTable table = m_DB.GetInfoData(sqlcmd).Tables[0];
                if (table.Rows.Count > 0)
                    path = table.Rows[0]["snap_path"].ToString();
                table.Dispose();
                table = null;

                string sourceip = "";
                string sourceport = "";

                sqlcmd = string.Format("select * from avmediaserver where DeviceId='{0}'", deviceid);
                table = m_DB.GetInfoData(sqlcmd).Tables[0];
                if (table.Rows.Count > 0)
                {
                    sourceip = table.Rows[0]["SourceIp"].ToString();
                    sourceport = table.Rows[0]["SourcePort"].ToString();
                }
                table.Dispose();
                table = null;

                string targetdeviceid = "";

                // Single quotes are doubled because the values are placed inside quoted SQL
                // literals.
                sqlcmd = string.Format("select * from avmediaserver where SourceIp='{0}' and  SourcePort='{1}' and SourceCh='/ch0'", sourceip.Replace("'", "''"), sourceport.Replace("'", "''"));
                table = m_DB.GetInfoData(sqlcmd).Tables[0];
                if (table.Rows.Count > 0)
                {
                    targetdeviceid = table.Rows[0]["DeviceId"].ToString();
                }
                table.Dispose();
                table = null;

                string mac = "";

                sqlcmd = string.Format("select * from privilege_device_additional where device_id='{0}'", targetdeviceid.Replace("'", "''"));
                table = m_DB.GetInfoData(sqlcmd).Tables[0];
                if (table.Rows.Count > 0)
                {
                    mac = table.Rows[0]["device_mac"].ToString();
                }
                table.Dispose();
                table = null;

                // Example: base 'D:\snap', name 'Cam1' and MAC '00:11:22:33:44:55' give
                // 'D:\snap\Cam1\001122334455\'. data is assigned only here, so on failure the
                // caller sees an empty string.
                data = string.Format("{0}\\{1}\\{2}\\", path, devicename, mac.Replace(":", ""));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                isSuccess = false;
            }
            return isSuccess;
        }
        /// <summary>
        /// Builds the device list in stages. First, '/ch0' rows become top-level devices. Names and
        /// groups are then attached, storage type is taken from the group, and devices with no
        /// storage type are dropped. Finally, the remaining devices get their other channels as
        /// Subs. On an exception, data keeps whatever the stages filled in before the failure.
        /// </summary>
        public bool GetDevice(out List<CQDeviceData> data)
        {
            data = new List<CQDeviceData>();
            bool isSuccess = true;
            try
            {
                string sqlcmd = string.Format("select * from avmediaserver where SourceCh='/ch0'");
                DataTable table = m_DB.GetInfoData(sqlcmd).Tables[0];
                
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    CQDeviceData device = new CQDeviceData();
                    device.IP = table.Rows[i]["SourceIp"].ToString();
                    device.Port = Convert.ToInt32(table.Rows[i]["SourcePort"]);
                    device.DeviceID = Convert.ToInt32(table.Rows[i]["DeviceId"]);
                    device.Account = table.Rows[i]["SourceUserId"].ToString();
                    device.Password = table.Rows[i]["SourceUserPw"].ToString();
                    // Top-level entries stand for the '/ch0' row, so they use channel 0.
                    device.Channel = 0;
                    data.Add(device);
                }
                table.Dispose();
                table = null;

                foreach (var d in data)
                {
                    sqlcmd = string.Format("select * from privilege_device where device_id='{0}'", d.DeviceID);
                    table = m_DB.GetInfoData(sqlcmd).Tables[0];
                    // If several rows match, the last one wins for name and group.
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        d.Name = table.Rows[i]["device_name"].ToString();
                        d.GroupID = Convert.ToInt32(table.Rows[i]["device_group_id"]);
                    }
                    table.Dispose();
                    table = null;
                }

                foreach (var d in data)
                {

                    sqlcmd = string.Format("select * from privilege_device_group where device_group_id='{0}'",
                        d.GroupID);
                    table = m_DB.GetInfoData(sqlcmd).Tables[0];
                    if (table.Rows.Count > 0)
                    {
                        // Flags are tested in the order DVR, NVR, camera, so a group marked as
                        // more than one takes the first match. With no group row, the type stays
                        // at its default, None.
                        if (Convert.ToBoolean(table.Rows[0]["is_DVR"]))
                        {
                            d.StroageType = CQDeviceData.StroageTypes.DVR;
                        }
                        else if (Convert.ToBoolean(table.Rows[0]["is_NVR"]))
                        {
                            d.StroageType = CQDeviceData.StroageTypes.NVR;
                        }
                        else if (Convert.ToBoolean(table.Rows[0]["is_CameraStorage"]))
                        {
                            d.StroageType = CQDeviceData.StroageTypes.Camera;
                        }
                        else
                            d.StroageType = CQDeviceData.StroageTypes.None;
                    }
                    table.Dispose();
                    table = null;
                }

                // Drops devices whose group sets no storage flag or has no row at all.
                data.RemoveAll(x => x.StroageType == CQDeviceData.StroageTypes.None);

                foreach (var d in data)
                {
                    sqlcmd = string.Format("select * from avmediaserver where SourceIp='{0}' and SourcePort='{1}' and SourceCh!='/ch0'",
                        d.IP.Replace("'", "''"), d.Port);
                    table = m_DB.GetInfoData(sqlcmd).Tables[0];
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        CQDeviceData device = new CQDeviceData();
                        device.IP = table.Rows[i]["SourceIp"].ToString();
                        device.Port = Convert.ToInt32(table.Rows[i]["SourcePort"]);
                        device.DeviceID = Convert.ToInt32(table.Rows[i]["DeviceId"]);
                        device.Account = table.Rows[i]["SourceUserId"].ToString();
                        device.Password = table.Rows[i]["SourceUserPw"].ToString();
                        string ch = table.Rows[i]["SourceCh"].ToString();
                        // Removes the first three characters, so '/ch3' becomes '3' and Channel
                        // becomes 3. A remainder that does not parse throws and fails the whole
                        // call.
                        ch = ch.Remove(0,3);
                        device.Channel =int.Parse(ch);
                        d.Subs.Add(device);
                    }
                    table.Dispose();
                    table = null;

                    // Subs get names and groups the same way as top-level devices but no storage
                    // type, so they keep None.
                    foreach (var s in d.Subs)
                    {
                        sqlcmd = string.Format("select * from privilege_device where device_id='{0}'", s.DeviceID);
                        table = m_DB.GetInfoData(sqlcmd).Tables[0];
                        for (int i = 0; i < table.Rows.Count; i++)
                        {
                            s.Name = table.Rows[i]["device_name"].ToString();
                            s.GroupID = Convert.ToInt32(table.Rows[i]["device_group_id"]);
                        }
                        table.Dispose();
                        table = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                isSuccess = false;
            }
            return isSuccess;
        }
        /// <summary>
        /// Sets the device's playback and backup flags from the user's permission row, reading
        /// columns by position in the order of the select list. With no row, the flags are left as
        /// they were and the call still returns true.
        /// </summary>
        public bool GetPermission(CQDeviceData device, int userlevel, int userid)
        {
            bool isSuccess = true;
            try
            {
                string sqlcmd = string.Format("select playback,backup from privilege_user_device_permission where userId='{0}' and deviceId='{1}'", userid, device.DeviceID);
                DataTable table = m_DB.GetInfoData(sqlcmd).Tables[0];
                if (table.Rows.Count > 0)
                {
                    device.CanPlayBack = Convert.ToBoolean(table.Rows[0][0]);
                    device.CanBackup = Convert.ToBoolean(table.Rows[0][1]);
                }
            }
            catch (Exception ex)
            {
                isSuccess = false;
                Trace.WriteLine("PlayBack " + ex.Message);
            }
            return isSuccess;
        }
        /// <summary>
        /// Reads the playback server address from the first row of record_remote: column 0 is the
        /// IP and column 1 is the port. With no row, ip stays empty, port stays 0 and the result is
        /// still true.
        /// </summary>
        public bool GetPlaybackAddress(out string ip , out int port)
        {
            ip = "";
            port = 0;
            bool v_success = true;
            try
            {
                string sqlcmd = string.Format("select * from record_remote");
                DataTable table = m_DB.GetInfoData(sqlcmd).Tables[0];

                if (table.Rows.Count > 0)
                {
                    ip = table.Rows[0][0].ToString();
                    port = Convert.ToInt32(table.Rows[0][1]);
                }
            }
            catch (Exception ex)
            {
                v_success = false;
                Trace.WriteLine("PlayBack " + ex.Message);
                Trace.WriteLine("PlayBack " + ex.StackTrace);
            }

            return v_success;
        }
    }
}
