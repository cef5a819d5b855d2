using System;
using System.Data;
using System.IO;
using DataAccessLibrary;

namespace LorvoLio
{
    /// <summary>
    /// The CMS database as the ALPR listener uses it: the devices, the event log (av_status_log) and the ALPR servers'
    /// settings (alpr_config, alpr_camera). SQLite avm600system.db3 in the working folder, or MySQL when a "dbclass"
    /// file there names it (settings from MainControlPanel.exe.config or CMS.exe.config).
    /// </summary>
    public class DataControl
    {
        DataAccess DA;

        public DataControl()
        {
            string strDbClass = "SQLite";
            string dbpath = "avm600system.db3";
            if (File.Exists("dbclass") && File.ReadAllText("dbclass").Contains("MySQL"))
            {
                strDbClass = "MySQL";
                dbpath = File.Exists("MainControlPanel.exe.config") ? "MainControlPanel.exe.config" : "CMS.exe.config";
            }
            System.Diagnostics.Debug.WriteLine("[LOG] DB Class: " + strDbClass);
            DA = new DataAccess(strDbClass, dbpath);
        }

        /// <summary>
        /// The port of the ALPR server at alprIP, or 0 when it is not known.
        /// </summary>
        public int GetAlprServerPort(string alprIP)
        {
            DataTable dt = DA.GetInfoData("SELECT alpr_port FROM alpr_config WHERE alpr_ip = ?", alprIP).Tables[0];
            return dt.Rows.Count > 0 ? Convert.ToInt32(dt.Rows[0][0]) : 0;
        }

        /// <summary>
        /// The CMS device that shows camera channel of the ALPR server at alprIP, or null.
        /// </summary>
        public Device GetALPRDevice(string alprIP, string channel)
        {
            DataTable dt = DA.GetInfoData("SELECT D.device_id, D.device_name FROM alpr_camera AS C JOIN privilege_device AS D ON C.device_id = D.device_id WHERE C.alpr_ip = ? AND C.alpr_ch = ?", alprIP, channel).Tables[0];
            if (dt.Rows.Count == 0) return null;
            return new Device(Convert.ToInt32(dt.Rows[0]["device_id"]), dt.Rows[0]["device_name"].ToString());
        }

        /// <summary>
        /// Logs an event of the trigger type named type (0 when there is none) for device; time is the event's time as
        /// the sender wrote it, snapshot its picture. Returns the new event's rowid, 0 when it could not be written.
        /// </summary>
        public int PushEvent(Device device, string type, string time, string snapshot, string memo)
        {
            DataTable dt = DA.GetInfoData("SELECT rowid FROM trigger_type WHERE trigger_name = ?", type).Tables[0];
            int typeId = dt.Rows.Count > 0 ? Convert.ToInt32(dt.Rows[0][0]) : 0;
            DateTime eventTime;
            object statusTime = DateTime.TryParse(time, out eventTime) ? (object)eventTime : time;
            if (!DA.UpdateInfoData("INSERT INTO av_status_log (event_type_id, device_id, device_name, user_name, media_path, memo, status_time, db_time) VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
                                   typeId, device.ID, device.Name, type, snapshot, memo, statusTime, DateTime.Now))
                return 0;
            return Convert.ToInt32(DA.GetInfoData("SELECT MAX(rowid) FROM av_status_log WHERE device_id = ?", device.ID).Tables[0].Rows[0][0]);
        }

        /// <summary>
        /// The stored settings of the ALPR server at alprIP; empty ones when it has none yet.
        /// </summary>
        public ALPR_Config GetSingleConfig(string alprIP)
        {
            ALPR_Config config = new ALPR_Config(alprIP);
            DataTable dt = DA.GetInfoData("SELECT * FROM alpr_config WHERE alpr_ip = ?", alprIP).Tables[0];
            if (dt.Rows.Count > 0)
            {
                config.SnapshotFolder = dt.Rows[0]["snapshot_folder"].ToString();
                config.VideoFolder = dt.Rows[0]["video_folder"].ToString();
                config.MemberFolder = dt.Rows[0]["member_folder"].ToString();
                config.BusinessFolder = dt.Rows[0]["business_folder"].ToString();
                config.BookedFolder = dt.Rows[0]["booked_folder"].ToString();
            }
            dt = DA.GetInfoData("SELECT C.*, D.device_name FROM alpr_camera AS C LEFT JOIN privilege_device AS D ON C.device_id = D.device_id WHERE C.alpr_ip = ? ORDER BY C.alpr_ch", alprIP).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                config.ListCamera.Add(new LPR_Camera(Convert.ToInt32(dr["rowid"]), Convert.ToInt32(dr["alpr_ch"]), Convert.ToInt32(dr["device_id"]), dr["device_name"].ToString(),
                                                     dr["description"].ToString(), dr["site"].ToString(), dr["rtsp"].ToString(), dr["full_rtsp"].ToString()));
            }
            return config;
        }

        /// <summary>
        /// Stores config as the ALPR server's settings: its folders, and its cameras in place of those stored before.
        /// </summary>
        public void SetSingleConfig(ALPR_Config config)
        {
            if (DA.GetInfoData("SELECT alpr_ip FROM alpr_config WHERE alpr_ip = ?", config.AlprIP).Tables[0].Rows.Count == 0)
                DA.UpdateInfoData("INSERT INTO alpr_config (alpr_ip) VALUES (?)", config.AlprIP);
            DA.UpdateInfoData("UPDATE alpr_config SET snapshot_folder = ?, video_folder = ?, member_folder = ?, business_folder = ?, booked_folder = ? WHERE alpr_ip = ?",
                              config.SnapshotFolder, config.VideoFolder, config.MemberFolder, config.BusinessFolder, config.BookedFolder, config.AlprIP);
            DA.UpdateInfoData("DELETE FROM alpr_camera WHERE alpr_ip = ?", config.AlprIP);
            foreach (LPR_Camera camera in config.ListCamera)
            {
                // A camera stored before keeps its row id; a new one (-1) gets the next.
                DA.UpdateInfoData("INSERT INTO alpr_camera (rowid, alpr_ip, alpr_ch, device_id, description, site, rtsp, full_rtsp) VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
                                  camera.ID > 0 ? (object)camera.ID : DBNull.Value, config.AlprIP, camera.ALPR_Ch, camera.DeviceID, camera.Description, camera.Site, camera.RTSP, camera.FullRTSP);
            }
        }

        /// <summary>
        /// The CMS device whose source is the camera of the RTSP URL rtsp (the one whose channel ends the URL's path,
        /// else the first at that address), or 0; alprIP is the camera's address as the URL names it.
        /// </summary>
        public int GetDeviceIdFromRTSP(string rtsp, out string alprIP)
        {
            alprIP = "";
            Uri uri;
            if (!Uri.TryCreate(rtsp, UriKind.Absolute, out uri)) return 0;
            alprIP = uri.Host;
            DataTable dt = DA.GetInfoData("SELECT DeviceId, SourceCh FROM avmediaserver WHERE SourceIp = ? ORDER BY DeviceId", uri.Host).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                if (uri.AbsolutePath.EndsWith(dr["SourceCh"].ToString(), StringComparison.OrdinalIgnoreCase))
                    return Convert.ToInt32(dr["DeviceId"]);
            }
            return dt.Rows.Count > 0 ? Convert.ToInt32(dt.Rows[0]["DeviceId"]) : 0;
        }
    }
}
