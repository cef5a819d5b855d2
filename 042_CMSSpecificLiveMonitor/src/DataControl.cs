/*
 * Reads and writes this monitor's settings, device data and events through DataAccess, choosing
 * SQLite or MySQL in the constructor. The constructor must run the schema step before it loads
 * devices. UpdateDB adds the four specificlive columns to display_config when they are absent, and
 * GetALLDevice then caches the joined device list in ListDevice. GetLayoutSetting resolves a
 * user's saved channel list against that cache and not against the database. GetNewEvents pages
 * through av_status_log by remembering the rowid of the last event it added, and it keeps at most
 * 100 events with the newest first.
 */
#pragma warning disable CS0168
#pragma warning disable CS0219
using DataAccessLibrary;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace CMS_SpecificLiveMonitor
{
    public class DataControl
    {
        DataAccess DA;
        public readonly bool IsPlus;
        /// <summary>
        /// Cache of devices with a positive DeviceId, filled by GetALLDevice. GetLayoutSetting and
        /// no query looks channel IDs up here.
        /// </summary>
        List<Device> ListDevice;
        /// <summary>
        /// Events added by GetNewEvents, most recently read first and cut to 100 after each poll.
        /// It stays null until the first poll.
        /// </summary>
        public List<Event> ListEvent;
        /// <summary>
        /// Rowid of the last event added by GetNewEvents. It starts at 0, so the first poll reads
        /// from the start of av_status_log.
        /// </summary>
        int ILastEventId = 0;

        /// <summary>
        /// Anything other than "MySQL" is treated as SQLite when AddColumnToTable picks its
        /// column-listing query.
        /// </summary>
        string strDbClass = "SQLite";
        public DataControl(bool isPlus)
        {
            // For MySQL the second DataAccess argument becomes a config file name instead of this
            // database file: MainControlPanel.exe.config when it exists, else CMS.exe.config.
            string dbpath1 = "avm600system.db3";
            // MySQL is chosen only when the dbclass file exists and its text contains "MySQL". A
            // missing file or any other text keeps SQLite.
            if (File.Exists("dbclass") && File.ReadAllText("dbclass").Contains("MySQL"))
            {
                strDbClass = "MySQL";
                dbpath1 = File.Exists("MainControlPanel.exe.config") ? "MainControlPanel.exe.config" : "CMS.exe.config";
            }
            System.Diagnostics.Debug.WriteLine("[LOG] DB Class: " + strDbClass);

            IsPlus = isPlus;
            DA = new DataAccess(strDbClass, dbpath1);
            System.Diagnostics.Debug.WriteLine("dc ini");
            // Runs before any layout query, because GetLayoutSetting reads the specificlive
            // columns that this step adds.
            UpdateDB();
            System.Diagnostics.Debug.WriteLine("db update");
            GetALLDevice();
        }
        /// <summary>
        /// Adds the layout columns to display_config one at a time. The defaults start existing
        /// rows in auto layout with a 2 x 2 grid and an empty channel list.
        /// </summary>
        void UpdateDB()
        {
            string ret = "";

            ret = AddColumnToTable("display_config", "specificlive_auto_layout", "TINYINT(1) NOT NULL DEFAULT '1'");
            ret = AddColumnToTable("display_config", "specificlive_col", "INT(2) NOT NULL DEFAULT '2'");
            ret = AddColumnToTable("display_config", "specificlive_row", "INT(2) NOT NULL DEFAULT '2'");
            ret = AddColumnToTable("display_config", "specificlive_ch", "TEXT NOT NULL DEFAULT ''");
        }
        /// <summary>
        /// Returns "-1" if listing the columns throws, "0" when the column already exists, "1"
        /// after a local ALTER TABLE and "2" after one sent to remoteIp:remotePort. The ALTER runs
        /// outside the try, so its exceptions reach the caller.
        /// </summary>
        string AddColumnToTable(string tableName, string columnName, string content, bool isRemote = false, string remoteIp = "127.0.0.1", string remotePort = "3306")
        {
            string strSql = "";

            bool isColumnAlreadyExists = false;
            bool isSQLite = (!strDbClass.Equals("MySQL")) ? true : false;
            string rowColName = "Field";
            // 1. check whether the table already has the column
            try
            {
                strSql = string.Format("SHOW COLUMNS FROM {0}", tableName);
                if (isSQLite)
                {
                    strSql = string.Format("PRAGMA table_info({0})", tableName);
                    rowColName = "name";
                }
                DataTable dt = DA.GetInfoData(strSql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Exact, case-sensitive comparison with columnName.
                        if (dr[rowColName].ToString() == columnName)
                        {
                            isColumnAlreadyExists = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                return "-1";
            }

            // 2. if not exist then add new one
            if (!isColumnAlreadyExists)
            {
                // content carries the type and default clause. For example, "INT(2) NOT NULL
                // DEFAULT '2'" gives ALTER TABLE display_config ADD specificlive_col INT(2) NOT
                // NULL DEFAULT '2';
                strSql = string.Format("ALTER TABLE {0} ADD {1} {2};", tableName, columnName, content);
                if (isRemote)
                {
                    DA.UpdateRemoteInfoData(strSql, remoteIp, remotePort);
                    return "2";
                }
                else
                {
                    DA.UpdateInfoData(strSql);
                    return "1";
                }
            }
            else
                return "0";
        }
        /// <summary>
        /// Reads the first display_config row for userID. When auto layout is on or its flag is
        /// NULL, col and row come back as 0 and 0. Otherwise they hold the stored values, with 2
        /// for NULL. With no row they stay 2 and 2, and listDevice stays empty. Channel IDs are
        /// returned in stored order.
        /// </summary>
        public void GetLayoutSetting(int userID, out List<Device> listDevice, out int col, out int row)
        {
            listDevice = new List<Device>();
            string strSql;
            DataTable dt;

            row = col = 2;

            strSql = string.Format("SELECT * FROM display_config WHERE user_id = '{0}'", userID);
            dt = DA.GetInfoData(strSql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                col = dt.Rows[0]["specificlive_col"] != DBNull.Value ? Convert.ToInt32(dt.Rows[0]["specificlive_col"]) : 2;
                row = dt.Rows[0]["specificlive_row"] != DBNull.Value ? Convert.ToInt32(dt.Rows[0]["specificlive_row"]) : 2;
                bool tmpLayoutMode = dt.Rows[0]["specificlive_auto_layout"] != DBNull.Value ? Convert.ToBoolean(dt.Rows[0]["specificlive_auto_layout"]) : true;
                if (tmpLayoutMode) // 1:auto layout, 0:custom
                    row = col = 0;
                string strCh = dt.Rows[0]["specificlive_ch"] != DBNull.Value ? dt.Rows[0]["specificlive_ch"].ToString() : "";
                // An empty string splits into one empty entry, which fails TryParse, so an empty
                // channel list yields no devices.
                string[] tmpChs = strCh.Split(',');
                for (int i = 0; i < tmpChs.Length; i++)
                {
                    int tmpID;
                    // Entries that don't parse, or that aren't in ListDevice, are skipped. For
                    // example, "5,x,9" with only 9 cached yields [device 9].
                    if (int.TryParse(tmpChs[i], out tmpID)) //avm id  
                    {
                        Device tmpD = ListDevice.FirstOrDefault(x => x.ID == tmpID);
                        if (tmpD != null)
                            listDevice.Add(tmpD);
                    }
                }
            }
        }
        /// <summary>
        /// Rewrites the user's specificlive_ch without the first entry equal to deviceID and keeps
        /// the rest in order, so "3,7,3" minus 3 becomes "7,3". When the ID is absent, IndexOf
        /// returns -1 and the list is written back unchanged.
        /// </summary>
        public void RemoveDeviceByID(int userID, int deviceID)
        {
            string strSql = string.Format("SELECT * FROM display_config WHERE user_id = '{0}'", userID);
            DataTable dt = DA.GetInfoData(strSql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                string strCh = dt.Rows[0]["specificlive_ch"] != DBNull.Value ? dt.Rows[0]["specificlive_ch"].ToString() : "";
                string[] tmpChs = strCh.Split(',');

                string DBstr = "";
                int index = Array.IndexOf(tmpChs, deviceID.ToString());
                for (int i = 0; i < tmpChs.Length; i++)
                {
                    if (i != index)
                    {
                        if (DBstr.Length > 0) DBstr += ",";
                        DBstr += tmpChs[i];
                    }
                }
                // Single quotes are doubled so that the rebuilt list stays inside the SQL string
                // literal.
                strSql = string.Format("UPDATE display_config SET specificlive_ch = '{1}' WHERE user_id = '{0}'", userID, DBstr.Replace("'", "''"));
                DA.UpdateInfoData(strSql);
            }
        }
        /// <summary>
        /// Rebuilds ListDevice in place, so any holder of the list sees the new contents. Rows
        /// whose DeviceId is NULL (read as -1) or not positive are dropped.
        /// </summary>
        public void GetALLDevice()
        {
            if (ListDevice == null)
                ListDevice = new List<Device>();
            else
                ListDevice.Clear();

            string strSql = string.Format("SELECT * FROM avmediaserver AS AVM LEFT JOIN privilege_device AS PD ON AVM.DeviceId = PD.device_id LEFT JOIN privilege_device_group AS PDG ON PD.device_group_id = PDG.device_group_id ORDER BY PDG.is_NVR ASC, PDG.is_DVR ASC{0}, LENGTH(AVM.SourceIp) ASC, AVM.SourceIp ASC, PD.device_id ASC", IsPlus ? "" : ", PD.cms_id ASC");
            
            DataTable dt = DA.GetInfoData(strSql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    int devId = dr["DeviceId"] != DBNull.Value ? Convert.ToInt32(dr["DeviceId"]) : -1;
                    string devName = dr["device_name"] != DBNull.Value ? dr["device_name"].ToString() : "";
                    string devIp = dr["SourceIp"] != DBNull.Value ? dr["SourceIp"].ToString() : "";
                    int devPort = dr["SourcePort"] != DBNull.Value ? Convert.ToInt32(dr["SourcePort"]) : 0;
                    // Every "/ch" is removed before conversion, so "/ch3" becomes channel 3.
                    int devCh = dr["SourceCh"] != DBNull.Value ? Convert.ToInt32(dr["SourceCh"].ToString().Replace("/ch", "")) : 0;

                    string devAvmUser = dr["SourceUserId"] != DBNull.Value ? dr["SourceUserId"].ToString() : "";
                    string devAvmPW = dr["SourceUserPw"] != DBNull.Value ? dr["SourceUserPw"].ToString() : "";

                    bool devIsNvr = dr["is_NVR"] != DBNull.Value ? Convert.ToBoolean(dr["is_NVR"]) : false;
                    bool devIsDvr = dr["is_DVR"] != DBNull.Value ? Convert.ToBoolean(dr["is_DVR"]) : false;
                    bool devIsPtz = dr["is_PTZ"] != DBNull.Value ? Convert.ToBoolean(dr["is_PTZ"]) : false;

                    int deviceCompId = dr["device_company_id"] != DBNull.Value ? Convert.ToInt32(dr["device_company_id"]) : 0;
                    // device_company_id 1 marks a custom device, and NULL counts as 0.
                    bool isCustomDevice = (deviceCompId == 1);

                    string strDeviceArgs = dr["device_args"] != DBNull.Value ? dr["device_args"].ToString() : "";
                    // A NULL device_path becomes "0", while the other NULL text fields become
                    // empty strings.
                    string strDevicePath = dr["device_path"] != DBNull.Value ? dr["device_path"].ToString() : "0";

                    if (devId > 0) //avm id  
                        ListDevice.Add(new Device(devId, devName, devIp, devPort, devCh, devAvmUser, devAvmPW, devIsNvr, devIsDvr, devIsPtz, isCustomDevice, strDeviceArgs, strDevicePath));
                }
            }
        }
        /// <summary>
        /// Reads up to 100 av_status_log rows with a rowid above ILastEventId, joined to trigger
        /// and device details. It puts each row not already in ListEvent at the front. It returns
        /// the rowid of the last event added, or 0 when nothing new arrived.
        /// </summary>
        public int GetNewEvents()
        {
            if (ListEvent == null)
                ListEvent = new List<Event>();

            bool getIt = false;

            // LIMIT 100 caps each poll, so a larger backlog is read over several calls. Within a
            // poll, rows come in db_time order and then rowid order.
            string strSql = string.Format("SELECT av_status_log.rowid, log_id, device_id, device_name, avms.SourceIp, avms.SourcePort, avms.SourceCh, user_name, status_time, event_type_id, trigger_name, trigger_content, media_path, memo FROM av_status_log LEFT JOIN trigger_type ON event_type_id = trigger_type.rowid LEFT JOIN avmediaserver AS avms ON DeviceId = av_status_log.device_id WHERE av_status_log.rowid > {0} ORDER BY db_time, av_status_log.rowid LIMIT 100", ILastEventId);

            DataSet ds = DA.GetInfoData(strSql);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];

                    int tmpid = Convert.ToInt32(dr["rowid"]);
                    // Skips a row whose rowid is already in ListEvent.
                    var index = ListEvent.Find(x => x.Id == tmpid);
                    if (index == null)
                    {
                        // An empty trigger_name is shown as "Manual". That includes NULL, because
                        // DBNull converts to an empty string.
                        string strEventType = dr["trigger_name"].ToString() == "" ? "Manual" : dr["trigger_name"].ToString();

                        // Default icon from the CMS assembly's resources. It is replaced by the
                        // trigger_content image bytes when these are not NULL.
                        BitmapImage tmpImg = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/recevent.png"));
                        if (dr["trigger_content"] != DBNull.Value)
                        {
                            byte[] imgByte = (byte[])dr["trigger_content"];
                            tmpImg = BitmapImageFromByteArray(imgByte);
                        }

                        // Inserting at index 0 while reading oldest to newest leaves the newest
                        // event at the front.
                        ListEvent.Insert(0, new Event(Convert.ToInt32(dr["rowid"]), Convert.ToInt32(dr["log_id"]), Convert.ToInt32(dr["event_type_id"]), dr["user_name"].ToString(), tmpImg, dr["device_id"].ToString(), dr["device_name"].ToString(), dr["status_time"].ToString(), dr["media_path"].ToString()));
                        ILastEventId = Convert.ToInt32(dr["rowid"]);
                        getIt = true;
                    }
                }

                // Keeps the first 100 entries, which are the newest. For example, 130 entries lose
                // the last 30.
                if (ListEvent.Count > 100)
                {
                    int extraCount = ListEvent.Count - 100;
                    ListEvent.RemoveRange(100, extraCount);
                }
            }

            if (getIt)
                return ILastEventId;
            else
                return 0;
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream at position 0 and loads it as the StreamSource between
        /// BeginInit and EndInit.
        /// </summary>
        public static BitmapImage BitmapImageFromByteArray(byte[] bytes)
        {
            MemoryStream stream = new MemoryStream(bytes);
            stream.Seek(0, SeekOrigin.Begin);

            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();
            return image;
        }
        /// <summary>
        /// Returns snap_path from the first remote_setting row. It falls back to the built-in
        /// default folder when there is no row or the value is NULL.
        /// </summary>
        public string GetSnapshotFolder()
        {
            string strSnapshotFolder = @"C:\OEM_Snpashot";
            string strSql = "SELECT * FROM remote_setting";
            DataTable dt = DA.GetInfoData(strSql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                strSnapshotFolder = dt.Rows[0]["snap_path"] != DBNull.Value ? dt.Rows[0]["snap_path"].ToString() : @"C:\OEM_Snpashot";
            }
            return strSnapshotFolder;
        }
        /// <summary>
        /// The UPDATE has no WHERE clause, so deviceId is written to every row of selections.
        /// </summary>
        public void SetSelectedDevice(int deviceId)
        {
            string strSql = string.Format("UPDATE selections SET deviceid = {0}", deviceId);
            DA.UpdateInfoData(strSql);
        }
    }
}
