/*
 * Keeps a local database of backup sources (fos_source rows that point at remote NVRs) in step
 * with per-channel device rows, and talks to those NVRs and to the FOS record service through HTTP
 * CGI calls. The constructor picks MySQL or SQLite and builds DA, which every query method shares.
 * Adding a source runs TestRemoteRecConnection, then the channel-count and duplicate checks,
 * GetFosFromRemoteNVR, AddFosSourceToDB, then SendUpdateToFOSRecord, SetFosToRemoteNVR and
 * CheckDeviceList. CheckDeviceList creates missing device rows through AddNewDevice and then
 * copies settings and proxy rows from the NVR's own database through UpdateCMSNVR. Removal clears
 * the NVR first and then deletes the local source and device rows, while the proxy region reads
 * takeover proxy data back into cms_device rows.
 */
using QRecordUIDB.FOS;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Data;

using System.Text;

namespace FOSLibrary
{
    public class FOSFunction
    {
        /// <summary>
        /// Created once in the constructor and used by every query in this class. It is public, so
        /// callers can reuse the same instance.
        /// </summary>
        public DataAccessLibrary.DataAccess DA;

        /// <summary>
        /// Starts as "MySQL" and only the constructor can switch it to "SQLite". SqlValue reads it
        /// to decide whether backslashes must be doubled.
        /// </summary>
        private string strDBClass = "MySQL";

        /// <summary>
        /// Two GetParent calls on the application base directory give the folder where the dbclass
        /// marker file and the config or database file are looked up. The class and path chosen
        /// here are fixed for the life of the object.
        /// </summary>
        public FOSFunction()
        {
            string strPath = System.IO.Directory.GetParent(System.IO.Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString()).ToString() + "\\";
            string strDBPath = strPath + "MainControlPanel.exe.config";
            // When the dbclass file is absent, MySQL is used with the MainControlPanel.exe.config
            // path. A file whose text contains "SQLite" anywhere switches to SQLite with the .db3
            // file in the same folder. Any other content also keeps MySQL.
            if (System.IO.File.Exists(strPath + "dbclass"))
            {
                if (System.IO.File.ReadAllText(strPath + "dbclass").Contains("SQLite"))
                {
                    strDBClass = "SQLite";
                    strDBPath = strPath + "avm600system.db3";
                }
            }
            
            DA = new DataAccessLibrary.DataAccess(strDBClass, strDBPath);
        }

        #region Common Function
        /// <summary>
        /// Turns a value into text that can sit between single quotes in a SQL literal by doubling
        /// each quote, e.g. it's becomes it''s. A null argument returns null. DBNull.Value turns
        /// into an empty string, because its ToString gives "".
        /// </summary>
        private static string SqlText(object value)
        {
            if (value == null)
                return null;

            return value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Doubles backslashes after the quotes have been doubled, so C:\rec becomes C:\\rec. A
        /// null result from SqlText passes through unchanged.
        /// </summary>
        private static string SqlText(object value, bool escapeBackslash)
        {
            string text = SqlText(value);
            if (text != null && escapeBackslash)
                text = text.Replace("\\", "\\\\");

            return text;
        }

        /// <summary>
        /// Default escaping for values written into queries. Backslashes are doubled only under
        /// MySQL, which treats a backslash as an escape character inside string literals by
        /// default. SQLite keeps them literal, so there they are left alone.
        /// </summary>
        private string SqlValue(object value)
        {
            return SqlText(value, strDBClass == "MySQL");
        }

        /// <summary>
        /// Sends one CGI request and returns the UTF-8 response body. Every failure comes back as a
        /// sentinel string instead of an exception: "unauthorized" for a 401 and "false" for
        /// anything else. Callers split the result on '\n' and treat a first line of exactly "0" as
        /// success, so neither sentinel can pass as success. iTimeout is in seconds.
        /// </summary>
        public string RequestCGI(string strIP, int iPort, string strUsername, string strPassword, string strCGICategory, string strCGIAction, string strCGIArgs, int iTimeout = 2, string method = "GET")
        {
            try
            {
                string strActionContent = "";
                if (strCGIAction != "")
                    strActionContent = string.Format("action={0}&{1}", strCGIAction, strCGIArgs);

                // 建立網站連線
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(string.Format("http://{2}:{3}/{4}?{5}",
                    strUsername, strPassword, strIP, iPort, strCGICategory, strActionContent));

                Debug.WriteLine("[FOS Lib]" + req.RequestUri);

                // Seconds are converted to milliseconds, so the default of 2 becomes 2000 and
                // TestRemoteRecConnection's 5 becomes 5000.
                req.Timeout = iTimeout * 1000;
                req.Proxy = null;
                req.Method = method;
                req.Credentials = new NetworkCredential(strUsername, strPassword);

                // The Authorization header is set by hand, so it goes out with the first request.
                // Credentials alone are sent only after the server answers with a challenge. The
                // user:password bytes come from Encoding.Default, the system code page, and not
                // from UTF-8.
                string authInfo = strUsername + ":" + strPassword;
                authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                req.Headers["Authorization"] = "Basic " + authInfo;

                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                {
                    StreamReader sr = new StreamReader(res.GetResponseStream(), Encoding.UTF8);
                    return sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Debug.Write("EXCEPTION IN RequestCGI: ");
                Debug.WriteLine(ex.Message);
                // Logs only address, port and category, without the query string.
                Debug.WriteLine(string.Format("http://{2}:{3}/{4}", strUsername, strPassword, strIP, iPort, strCGICategory));

                // The 401 case is recognised by the text of the exception message, which must
                // contain both "401" and "Unauthorized".
                if (ex.Message.Contains("401") && ex.Message.Contains("Unauthorized"))
                {
                    return "unauthorized";
                }

                return "false";
            }
        }

        /// <summary>
        /// A sourceId of 0 processes every source, and any other value adds a WHERE on rowid. It
        /// runs in two passes: the first creates device rows for sources with no matching /ch0
        /// stream row, and the second re-reads the join and refreshes every source from its NVR. It
        /// then asks the record service to resync. If the query finds no source, nothing runs, not
        /// even the sync.
        /// </summary>
        public void CheckDeviceList(int sourceId = 0)
        {
            // The left join pairs each source with avmediaserver rows whose SourceCh is /ch0 and
            // whose SourceIp equals the source address. SourceIp and DeviceId come back null for a
            // source that has no such row yet.
            string strQuery = "SELECT FOSNVR.rowid, FOSNVR.Name, FOSNVR.Source_DB_Address, FOSNVR.Source_DB_Port, FOSNVR.Source_cgi_Port, FOSNVR.SaveDir, FOSNVR.is_start_fos, FOSNVR.backup_index, AVM.* FROM fos_source AS FOSNVR LEFT JOIN(SELECT* FROM avmediaserver WHERE SourceCh LIKE '/ch0') AS AVM ON FOSNVR.Source_DB_Address = AVM.SourceIp";
            if (sourceId != 0)
                strQuery += string.Format(" WHERE FOSNVR.rowid = '{0}'", sourceId);

            DataTable dt = DA.GetInfoData(strQuery).Tables[0];
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    string _DeviceId = (dr["SourceIp"] != DBNull.Value) ? dr["SourceIp"].ToString() : "";
                    // An empty SourceIp means the join found no /ch0 row, so this source has never
                    // had device rows created.
                    if (_DeviceId == "")
                    {
                        Debug.WriteLine("[FOS Data] Add new src " + dr["rowid"].ToString());
                        AddNewDevice(dr);
                    }
                }

                Debug.WriteLine("[FOS Debug] chk src " + DateTime.Now);

                // The query is re-run so that sources just handled by AddNewDevice now join to
                // their new /ch0 row. Convert.ToInt32 throws on DBNull, so the second pass relies
                // on every source having a DeviceId by now.
                dt = DA.GetInfoData(strQuery).Tables[0];
                foreach (DataRow dr in dt.Rows)
                {
                    Debug.WriteLine("[FOS Data] update src " + dr["SourceIp"].ToString());
                    // The /ch0 row's DeviceId is the base id. UpdateCMSNVR adds the channel number
                    // to it to reach each channel's device row.
                    int iDeviceID = Convert.ToInt32(dr["DeviceId"]);
                    UpdateCMSNVR(iDeviceID, dr);
                }

                Debug.WriteLine("[FOS Debug] update src " + DateTime.Now);

                // Only the first record_remote row is used as the record service address.
                strQuery = "SELECT * FROM record_remote";
                dt = DA.GetInfoData(strQuery).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    string strIp = dt.Rows[0]["ip"].ToString();
                    int iPort = Convert.ToInt32(dt.Rows[0]["port"]);

                    SendSyncToFOSRecord(strIp, iPort);
                }

                Debug.WriteLine("[FOS Debug] sync rec " + DateTime.Now);
            }
        }

        public int GetMaxDeviceInRecord(string remoteIp)
        {
            int iMaxDevice = 24;
            string strQuery = "SELECT * FROM system_config";
            DataTable dt = (remoteIp == "127.0.0.1") ? DA.GetInfoData(strQuery).Tables[0] : DA.GetRemoteInfoData(strQuery, remoteIp, "3306").Tables[0];
            if (dt.Rows.Count > 0)
                iMaxDevice = Convert.ToInt32(dt.Rows[0]["maxDevicesInRecord"]);

            return iMaxDevice;
        }

        /// <summary>
        /// Returns device_channels of the given device, or 0 when no row exists. For a /ch0 row
        /// made by AddNewDevice this is the NVR's channel count, which bounds the channel loop in
        /// UpdateCMSNVR.
        /// </summary>
        public int GetMaxDeviceInDB(int iDeviceId)
        {
            int iMaxDevice = 0;
            string strQuery = string.Format("SELECT * FROM privilege_device WHERE device_id = {0}", iDeviceId);
            DataTable dt = DA.GetInfoData(strQuery).Tables[0];
            if (dt.Rows.Count > 0)
                iMaxDevice = Convert.ToInt32(dt.Rows[0]["device_channels"]);

            return iMaxDevice;
        }

        /// <summary>
        /// Inserts maxch + 1 device rows for one source. Row ch0 carries the source name and
        /// device_channels = maxch. Rows ch1..maxch are named Name_1..Name_maxch with one channel
        /// each. Every row gets an additional-settings row, full permissions for every user
        /// controller, and an avmediaserver row for /chN. cms_id is set to the source rowid, which
        /// is how DeleteFosDeviceData finds these rows later.
        /// </summary>
        public void AddNewDevice(DataRow dr)
        {
            string sqlstr = "";
            string _Name = dr["Name"].ToString();
            string _DeviceIp = dr["Source_DB_Address"].ToString();
            int _DevicePort = Convert.ToInt32(dr["Source_DB_Port"]);
            int rowid = Convert.ToInt32(dr["rowid"]);
            // The channel count comes from the NVR's own system_config, or from the local one when
            // the source address is 127.0.0.1.
            int maxch = GetMaxDeviceInRecord(_DeviceIp);

            int _RealDeviceId = 0;

            // get all user controller
            List<int> listUserControllerId = new List<int>();
            // The controller list is read once, before the loop, and each device row gets one
            // permission row per controller.
            sqlstr = "SELECT user_controller_id FROM privilege_controller_user";
            DataTable dtU = DA.GetInfoData(sqlstr).Tables[0];
            for (int i = 0; i < dtU.Rows.Count; i++)
            {
                listUserControllerId.Add(Convert.ToInt32(dtU.Rows[i][0]));
            }

            for (int ch = 0; ch < maxch + 1; ch++)
            {
                string _DeviceInfo = "";
                // Get Default CMS Device Group ID
                sqlstr = "SELECT device_group_id FROM privilege_device_group WHERE device_group_name = 'CMS (PC Base NVR)'";
                // The group named 'CMS (PC Base NVR)' must exist. Rows[0] throws if the query
                // returns nothing, and that would stop the loop part way through.
                _DeviceInfo = DA.GetInfoData(sqlstr).Tables[0].Rows[0][0].ToString();

                // With maxch = 24 and source name X, iteration 0 writes X with 24 channels, and
                // iteration 3 writes X_3 with 1 channel.
                int dvr_ch = (ch == 0) ? maxch : 1;
                string deviceName = (ch == 0) ? _Name : string.Format("{0}_{1}", _Name, ch);

                sqlstr = string.Format("INSERT INTO privilege_device (device_name, device_info, device_group_id, device_args, device_path, device_status, is_multicast, device_channels, dvrch_group_id, status, is_osdmenu, cms_id, cms_device_id) VALUES ('{0}', '{1}', {2}, '{3}', '0', '1', {4}, {5}, {6}, '{7}', {8}, {9}, {10})", SqlValue(deviceName), "", _DeviceInfo, "", 1, dvr_ch, 0, "Unknown", 0, rowid, 0);
                // The value AddInfoData returns is used as the new device id for the three
                // dependent inserts below. UpdateCMSNVR later expects channel n at base id + n,
                // which holds when the ids returned for these successive inserts are consecutive.
                _RealDeviceId = DA.AddInfoData(sqlstr);

                sqlstr = string.Format("INSERT INTO privilege_device_additional (device_id, live_framerate, device_mac, recording_id, schedule_id) VALUES ('{0}', '1', '', 1, 1)", _RealDeviceId);
                DA.AddInfoData(sqlstr);

                foreach (int _UserId in listUserControllerId)
                {
                    sqlstr = string.Format("INSERT INTO privilege_user_device_permission (userId, deviceId, live, playback, backup, record) VALUES ({0}, {1}, {2}, {3}, {4}, {5})", _UserId, _RealDeviceId, 1, 1, 1, 1);
                    DA.AddInfoData(sqlstr);
                }

                // With a source DB port of 3306 this gives StreamingPort 4306 and UnicastPort
                // 600004306. Every channel of the same source gets the same pair.
                int _StreamingPort = 1000 + _DevicePort;
                // Placeholder {7} is reused, so SourceCh, ScaledSourceCh and TriggerInfoCh all
                // receive /chN. Fixed source credentials are written here, and UpdateCMSNVR
                // overwrites them later with the NVR's values.
                sqlstr = string.Format("INSERT INTO avmediaserver (DeviceId, StreamingIp, StreamingPort, UnicastPort, SourceUserId, SourceUserPw, SourceIp, SourcePort, SourceCh, SourceMRL, StreamingState, ScaledSourceCh, ScaledStreamingState, TriggerInfoCh, FlagEnabled) VALUES('{0}', '239.255.12.42', {1}, {2}, '{3}', '{4}', '{5}', {6}, '{7}', 'live/h264', 'TCP', '{7}', 'D1', '{7}', 1)", _RealDeviceId, _StreamingPort, 600000000 + _StreamingPort, "admin", "admin", SqlValue(_DeviceIp), _DevicePort, "/ch" + ch);
                DA.AddInfoData(sqlstr);
            }
        }

        /// <summary>
        /// Copies channel data from the NVR's database into the local rows nvrId + 1 .. nvrId +
        /// channels. Channels are read from the /ch0 row, and the data covers name and group,
        /// formats and rates, stream source, and proxy server and stream rows. Remote row ch - 1
        /// supplies local channel ch, so the remote ORDER BY ch_id fixes the pairing. If the remote
        /// query returns no rows, nothing is touched.
        /// </summary>
        public void UpdateCMSNVR(int nvrId, DataRow dr)
        {
            string sqlstr = "";
            // The record service address from record_remote becomes Proxy_IP for proxy rows
            // inserted below. Existing proxy rows keep their address.
            string fosIp = GetCurrentFosIp();
            string _Name = dr["Name"].ToString();
            string _DeviceIp = dr["Source_DB_Address"].ToString();
            int _DevicePort = Convert.ToInt32(dr["Source_DB_Port"]);
            int fosSourceId = Convert.ToInt32(dr["rowid"]);
            int backupIndex = Convert.ToInt32(dr["backup_index"]);

            // The local channel limit spaces proxy ports per backup slot, as in the proxy-port
            // example below.
            int _MaxRecordCh = GetMaxDeviceInRecord("127.0.0.1");
            int _MaxDeviceCh = GetMaxDeviceInDB(nvrId);

            sqlstr = "SELECT device_group_id FROM privilege_device_group WHERE device_group_name = 'CMS (PC Base NVR)'";
            // Fallback group used when a remote device's group text has no local match.
            string defGroup = DA.GetInfoData(sqlstr).Tables[0].Rows[0][0].ToString();

            // Read from the NVR's database at the source address on port 3306. It joins push
            // status, device, group, additional settings and stream rows, one row per pushed
            // channel.
            sqlstr = "SELECT PCB.*, PD.*, PDA.*, AVM.* FROM cn_push_status AS PCB LEFT JOIN privilege_device AS PD ON PCB.device_id = PD.device_id LEFT JOIN privilege_device_group AS PDG ON PD.device_group_id = PDG.device_group_id LEFT JOIN privilege_device_additional AS PDA ON PD.device_id = PDA.device_id LEFT JOIN avmediaserver AS AVM ON PD.device_id = AVM.DeviceId ORDER BY ch_id";
            DataTable _DtDevice = DA.GetRemoteInfoData(sqlstr, _DeviceIp, "3306").Tables[0];
            Debug.WriteLine("[remoteDB] " + _DeviceIp + " : " + sqlstr);

            // Update CMS Port Table
            if (_DtDevice.Rows.Count > 0)
            {
                for (int ch = 1; ch < _MaxDeviceCh + 1; ch++)
                {
                    // When the NVR returned fewer rows than the local channel count, the remaining
                    // channels are left untouched.
                    if (ch > _DtDevice.Rows.Count)
                    {
                        Debug.WriteLine("[FOS Lib] channel index data error. idx = " + ch + " " + _DeviceIp);
                        break;
                    }

                    DataRow drUd = _DtDevice.Rows[ch - 1];

                    // make CMS DeviceID
                    //根據傳進來的NVR ID  來和MAXDEVICE相加得出每一個CMS DEVICEID
                    //比如nvrID = 14  
                    //CMS1 = 14 + 1 = 15
                    //CMS2 = 14 + 2 = 16
                    int _RealDeviceId = nvrId + ch;
                    // The NVR's own device id, or 0 if the remote row has none. It is stored as
                    // cms_device_id and selects the NVR's proxy rows below.
                    int _StreamDeviceId = (drUd["DeviceId"] != DBNull.Value) ? Convert.ToInt32(drUd["DeviceId"]) : 0;
                    string deviceName = (ch == 0) ? _Name : string.Format("{0}_{1}", _Name, ch);
                    // The remote device_name wins, and the Name_ch form is used only when it is
                    // null.
                    string _DeviceName = (drUd["device_name"] != DBNull.Value) ? drUd["device_name"].ToString() : deviceName;

                    // The remote device_info text is matched against local device_group_info. No
                    // match gives 0, and then defGroup is used.
                    int devGroupId = GetDeviceGroupID((drUd["device_info"] != DBNull.Value) ? drUd["device_info"].ToString() : "");
                    string _DeviceInfo = (devGroupId > 0) ? devGroupId.ToString() : defGroup;

                    sqlstr = string.Format("UPDATE privilege_device SET cms_device_id = '{1}', device_name = '{2}', device_group_id = '{3}' WHERE device_id = '{0}'", _RealDeviceId, _StreamDeviceId, SqlValue(_DeviceName), SqlValue(_DeviceInfo));
                    DA.UpdateInfoData(sqlstr);
                    Debug.WriteLine(string.Format("[DB] DeviceID (fos) {0}, (nvr) {1}", _RealDeviceId, _StreamDeviceId));

                    // Each format, rate and bitrate falls back to the literal default shown when
                    // the NVR column is null, e.g. remote_maxbr becomes 50.
                    string recordFmt = (drUd["record_format"] != DBNull.Value) ? drUd["record_format"].ToString() : "Mpeg4";
                    string liveFmt = (drUd["live_format"] != DBNull.Value) ? drUd["live_format"].ToString() : "Mpeg4";
                    string highFps = (drUd["high_fr"] != DBNull.Value) ? drUd["high_fr"].ToString() : "15";
                    string mediumFps = (drUd["middle_fr"] != DBNull.Value) ? drUd["middle_fr"].ToString() : "15";
                    string remoteFps = (drUd["remote_fr"] != DBNull.Value) ? drUd["remote_fr"].ToString() : "7";
                    string highBr = (drUd["high_maxbr"] != DBNull.Value) ? drUd["high_maxbr"].ToString() : "2500";
                    string mediumBr = (drUd["middle_maxbr"] != DBNull.Value) ? drUd["middle_maxbr"].ToString() : "1000";
                    string remoteBr = (drUd["remote_maxbr"] != DBNull.Value) ? drUd["remote_maxbr"].ToString() : "50";
                    sqlstr = string.Format("UPDATE privilege_device_additional SET record_format = '{1}', live_format = '{2}', high_fr = '{3}', middle_fr = '{4}', remote_fr = '{5}', high_maxbr = '{6}', middle_maxbr = '{7}', remote_maxbr = '{8}' WHERE device_id = '{0}'", _RealDeviceId, SqlValue(recordFmt), SqlValue(liveFmt), SqlValue(highFps), SqlValue(mediumFps), SqlValue(remoteFps), SqlValue(highBr), SqlValue(mediumBr), SqlValue(remoteBr));
                    DA.UpdateInfoData(sqlstr);

                    // Stream source fields fall back to fixed credentials, the source's own
                    // address and port, and /chN for this channel.
                    string filSvrUser = (drUd["SourceUserId"] != DBNull.Value) ? drUd["SourceUserId"].ToString() : "admin";
                    string filSvrPwd = (drUd["SourceUserPw"] != DBNull.Value) ? drUd["SourceUserPw"].ToString() : "admin";
                    string filSvrIp = (drUd["SourceIp"] != DBNull.Value) ? drUd["SourceIp"].ToString() : _DeviceIp;
                    string filSvrPort = (drUd["SourcePort"] != DBNull.Value) ? drUd["SourcePort"].ToString() : _DevicePort.ToString();
                    string filSvrCh = (drUd["SourceCh"] != DBNull.Value) ? drUd["SourceCh"].ToString() : "/ch" + ch;
                    sqlstr = string.Format("UPDATE avmediaserver SET SourceUserId = '{1}', SourceUserPw = '{2}', SourceIp = '{3}' , SourcePort = '{4}', SourceCh = '{5}'WHERE DeviceId = '{0}'", _RealDeviceId, SqlValue(filSvrUser), SqlValue(filSvrPwd), SqlValue(filSvrIp), SqlValue(filSvrPort), SqlValue(filSvrCh));
                    DA.UpdateInfoData(sqlstr);

                    // The NVR's proxy row is keyed by its own device id, while the local one is
                    // keyed by the local id.
                    sqlstr = string.Format("SELECT * FROM proxy_server WHERE DeviceID = '{0}'", _StreamDeviceId);
                    DataTable _DtPxyR = DA.GetRemoteInfoData(sqlstr, _DeviceIp, "3306").Tables[0];
                    Debug.WriteLine("[remoteDB] " + _DeviceIp + " : " + sqlstr);

                    sqlstr = string.Format("SELECT * FROM proxy_server WHERE DeviceID = '{0}'", _RealDeviceId);
                    DataTable _DtPxyL = DA.GetInfoData(sqlstr).Tables[0];
                    Debug.WriteLine("[localDB] " + sqlstr);

                    // Proxy data is copied only when the NVR device exists and has a proxy_server
                    // row. Otherwise the local proxy rows for this channel are deleted in the else
                    // branch, so the local rows follow the NVR's state.
                    if (_StreamDeviceId > 0 && _DtPxyR.Rows.Count > 0)
                    {
                        int _ServerKey = 0;
                        
                        #region Proxy server
                        // An existing local row keeps its Key, Proxy_IP and Proxy_Port, and only
                        // DeviceCache is refreshed from the NVR.
                        if (_DtPxyL.Rows.Count > 0)
                        {
                            _ServerKey = Convert.ToInt32(_DtPxyL.Rows[0]["Key"]);
                            //因為下面的STREAM還是需要KEY..所以需要重新抓回來..不然如果只更新了PROXY_SERVER但是沒新增STREAM_SERVER會有超多空白的SERVER
                            sqlstr = string.Format("UPDATE proxy_server SET DeviceCache = '{1}' WHERE DeviceID = '{0}'", _RealDeviceId, SqlValue(_DtPxyR.Rows[0]["DeviceCache"]));
                            DA.UpdateInfoData(sqlstr);
                            Debug.WriteLine("[localDB] " + sqlstr);
                        }
                        else
                        {
                            // Ports are spaced by backup slot: with backupIndex 1, a local limit
                            // of 24 and ch 3 the port is 13334 + 27 = 13361, so two sources in
                            // different slots never share a port while ch stays within the limit.
                            int _ProxyPort = 13334 + (backupIndex * _MaxRecordCh + ch);
                            sqlstr = string.Format("INSERT INTO proxy_server (DeviceID, Proxy_IP, Proxy_Port, DeviceCache, AdapterStartMode) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}')", _RealDeviceId, SqlValue(fosIp), _ProxyPort, SqlValue(_DtPxyR.Rows[0]["DeviceCache"]), SqlValue(_DtPxyR.Rows[0]["AdapterStartMode"]));
                            // The value AddInfoData returns becomes the ServerKey written into the
                            // stream rows inserted below.
                            _ServerKey = DA.AddInfoData(sqlstr);
                            Debug.WriteLine("[localDB] " + sqlstr);
                        }
                        #endregion
                        
                        #region Proxy stream
                        sqlstr = string.Format("SELECT * FROM proxy_stream WHERE DeviceID = '{0}'", _StreamDeviceId);
                        //從NVR把STREAM抓回來..因為有可能NVR已經被通過WEB設定過PROXY..所以不是DEFALT URL
                        DataTable _DtStm = DA.GetRemoteInfoData(sqlstr, _DeviceIp, "3306").Tables[0];
                        // Each remote stream is matched to a local one by Resolution_level. A
                        // match is updated in place, and a missing level is inserted under
                        // _ServerKey, so repeated runs do not duplicate streams.
                        if (_DtStm.Rows.Count > 0)
                        {
                            //使用foreach會因為每一個stream有不同的Resolution_level  所以一次更新就好了
                            foreach (DataRow drStream in _DtStm.Rows)
                            {
                                sqlstr = string.Format("SELECT * FROM proxy_stream WHERE DeviceID = '{0}' AND Resolution_level = '{1}'", _RealDeviceId, SqlValue(drStream["Resolution_level"]));
                                DataTable _DtStmL = DA.GetInfoData(sqlstr).Tables[0];
                                if (_DtStmL.Rows.Count > 0)
                                {
                                    sqlstr = string.Format("UPDATE proxy_stream SET UDPBufferSize_Source = '{2}', OverType_Source = '{3}', Suffix_Source = '{4}', Proxy_AuthType = '{5}', Proxy_Account = '{6}', Proxy_Password = '{7}', Proxy_Suffix = '{8}', IsSnapshotRaw = '{9}' WHERE DeviceID = '{0}' AND Resolution_level = '{1}'", _RealDeviceId, SqlValue(drStream["Resolution_level"]), SqlValue(drStream["UDPBufferSize_Source"]), SqlValue(drStream["OverType_Source"]), SqlValue(drStream["Suffix_Source"]), SqlValue(drStream["Proxy_AuthType"]), SqlValue(drStream["Proxy_Account"]), SqlValue(drStream["Proxy_Password"]), SqlValue(drStream["Proxy_Suffix"]), SqlValue(drStream["IsSnapshotRaw"]));
                                    DA.UpdateInfoData(sqlstr);
                                }
                                else
                                {
                                    // ServerKey links the new stream row to this channel's
                                    // proxy_server row.
                                    sqlstr = string.Format("INSERT INTO proxy_stream (ServerKey, UDPBufferSize_Source, OverType_Source, Suffix_Source, Proxy_AuthType, Proxy_Account, Proxy_Password, Proxy_Suffix, IsSnapshotRaw, Resolution_level, DeviceID) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}')", _ServerKey, SqlValue(drStream["UDPBufferSize_Source"]), SqlValue(drStream["OverType_Source"]), SqlValue(drStream["Suffix_Source"]), SqlValue(drStream["Proxy_AuthType"]), SqlValue(drStream["Proxy_Account"]), SqlValue(drStream["Proxy_Password"]), SqlValue(drStream["Proxy_Suffix"]), SqlValue(drStream["IsSnapshotRaw"]), SqlValue(drStream["Resolution_level"]), _RealDeviceId);
                                    DA.AddInfoData(sqlstr);
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // Both proxy tables are cleared for this channel whenever the NVR reports
                        // no device id or no proxy server.
                        sqlstr = string.Format("DELETE FROM proxy_server WHERE DeviceID = '{0}'", _RealDeviceId);
                        DA.UpdateInfoData(sqlstr);

                        sqlstr = string.Format("DELETE FROM proxy_stream WHERE DeviceID = '{0}'", _RealDeviceId);
                        DA.UpdateInfoData(sqlstr);
                    }
                }


            }
        }

        /// <summary>
        /// Returns the id of the first group whose device_group_info equals the text, or 0 when
        /// none matches. An empty string is looked up too.
        /// </summary>
        private int GetDeviceGroupID(string groupInfo)
        {
            int iid = 0;

            string strQuery = string.Format("SELECT * FROM privilege_device_group WHERE device_group_info = '{0}'", SqlValue(groupInfo));
            DataTable dt = DA.GetInfoData(strQuery).Tables[0];
            if (dt.Rows.Count > 0)
            {
                iid = Convert.ToInt32(dt.Rows[0]["device_group_id"]);
            }

            return iid;
        }
        #endregion

        #region Record related
        /// <summary>
        /// Reads max_fos from the first record_function row. It returns 0 when the table is empty
        /// or the column is null, which leaves AddFosSourceToDB with no free slot.
        /// </summary>
        public int GetMaxBackupNVRs()
        {
            int iMaxBackup = 0;

            string strQuery = "SELECT * FROM record_function";
            DataTable dt = DA.GetInfoData(strQuery).Tables[0];
            if (dt.Rows.Count > 0)
                iMaxBackup = dt.Rows[0]["max_fos"] != DBNull.Value ? Convert.ToInt32(dt.Rows[0]["max_fos"]) : 0;

            return iMaxBackup;
        }

        public string GetCurrentFosIp()
        {
            string strIp = "127.0.0.1";

            string strQuery = "SELECT * FROM record_remote";
            DataTable dt = DA.GetInfoData(strQuery).Tables[0];
            if (dt.Rows.Count > 0)
                strIp = dt.Rows[0]["ip"] != DBNull.Value ? dt.Rows[0]["ip"].ToString() : "127.0.0.1";

            return strIp;
        }

        /// <summary>
        /// The FOS_Record folder under the base directory is returned only when record_function has
        /// no row. A row with a null fos_dir yields an empty string, because DBNull.ToString gives
        /// "".
        /// </summary>
        public string GetFosDirectory()
        {
            string fosFolderPath = AppDomain.CurrentDomain.BaseDirectory + "\\FOS_Record\\";

            string strQuery = "SELECT * FROM record_function";
            DataTable dt = DA.GetInfoData(strQuery).Tables[0];
            if (dt.Rows.Count > 0)
            {
                fosFolderPath = dt.Rows[0]["fos_dir"].ToString();
            }

            return fosFolderPath;
        }

        /// <summary>
        /// Writes the path into every fos_source row, since there is no WHERE clause, and into
        /// record_function. Backslashes are doubled here whatever the database class, unlike
        /// SqlValue. Only the result of the second update is returned.
        /// </summary>
        public bool SetFosDirectory(string folderPath)
        {
            string strQuery = string.Format("UPDATE fos_source SET SaveDir = '{0}'", SqlText(folderPath.Replace("\\", "\\\\")));
            DA.UpdateInfoData(strQuery);

            strQuery = string.Format("UPDATE record_function SET fos_dir = '{0}'", SqlText(folderPath.Replace("\\", "\\\\")));
            return DA.UpdateInfoData(strQuery);
        }

        public void UpdateFosSourceName(int sourceId, string name)
        {
            string strQuery = string.Format("UPDATE fos_source SET Name = '{1}' WHERE rowid = '{0}'", sourceId, SqlValue(name));
            DA.UpdateInfoData(strQuery);
        }

        public List<FosSource> GetFosSourceList(string fosIp = "127.0.0.1")
        {
            List<FosSource> listSource = new List<FosSource>();

            string strQuery = "SELECT rowid, Name, Source_DB_Address, Source_DB_Port, Source_cgi_Port, SaveDir, is_start_fos, backup_index FROM fos_source";
            DataTable dt = (fosIp == "127.0.0.1") ? DA.GetInfoData(strQuery).Tables[0] : DA.GetRemoteInfoData(strQuery, fosIp, "3306").Tables[0];
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    int _ID = (dr["rowid"] != DBNull.Value) ? Convert.ToInt32(dr["rowid"]) : 0;
                    string _Name = (dr["Name"] != DBNull.Value) ? dr["Name"].ToString() : "";
                    string _IP = (dr["Source_DB_Address"] != DBNull.Value) ? dr["Source_DB_Address"].ToString() : "";
                    int _Port = (dr["Source_DB_Port"] != DBNull.Value) ? Convert.ToInt32(dr["Source_DB_Port"]) : 3306;
                    string _StorageDir = (dr["SaveDir"] != DBNull.Value) ? dr["SaveDir"].ToString() : "";
                    string _TotalSize = "";
                    bool _IsStartFOS = (dr["is_start_fos"] != DBNull.Value) ? Convert.ToBoolean(dr["is_start_fos"]) : false;

                    listSource.Add(new FosSource(_ID, _Name, _IP, _Port, _StorageDir, _TotalSize, _IsStartFOS));
                }
            }

            return listSource;
        }

        /// <summary>
        /// Calls Login.cgi with empty credentials and a 5 second timeout, treating nvrPort as the
        /// CGI port. The connection counts as good only when the first response line is exactly
        /// "0". RequestCGI's "false" and "unauthorized" results both land in the failure message.
        /// </summary>
        public bool TestRemoteRecConnection(string nvrIp, int nvrPort, out string msg)
        {
            bool isConnected = false;
            msg = "";
            
            string[] result = RequestCGI(nvrIp, nvrPort, "", "", "Login.cgi", "", "", 5).Split('\n');
            if (result[0] == "0")
                isConnected = true;
            else
                msg = string.Format("(-1) Unable to connect to the remote NVR. ({0})", nvrIp);
                
            return isConnected;
        }

        /// <summary>
        /// The return value encodes the outcome. It is 0 when the NVR cannot be reached or its
        /// camera data cannot be fetched, and -1 when the NVR has more channels than this side
        /// supports or no backup slot is free. A source already recorded for the address gives -2
        /// with msg "ExistID=n", and success returns the new source rowid. A full slot list yields
        /// -1 with an empty msg.
        /// </summary>
        public int AddDeviceToFOS(string nvrName, string nvrIp, int nvrPort, string fosIp, int fosPort, out string msg)
        {
            int sourceId = 0;
            msg = "";

            bool isConnected = TestRemoteRecConnection(nvrIp, nvrPort, out msg);
            if (!isConnected)
                return 0;

            // With a local limit of 24 and an NVR limit of 32 the NVR is refused. Equal counts are
            // accepted.
            int maxForeach = GetMaxDeviceInRecord("127.0.0.1");
            int maxFetchCh = GetMaxDeviceInRecord(nvrIp);
            if (maxFetchCh > maxForeach)
            {
                msg = string.Format("Record channels of NVR ({0}) is not support.", nvrIp);
                return -1;
            }

            // Duplicates are detected by address alone, so the same address on a different port
            // still counts as existing.
            string strQuery = string.Format("SELECT rowid FROM fos_source WHERE Source_DB_Address = '{0}'", SqlValue(nvrIp));
            DataTable dt = DA.GetInfoData(strQuery).Tables[0];
            if (dt.Rows.Count > 0)
            {
                int existID = Convert.ToInt32(dt.Rows[0]["rowid"]);
                msg = string.Format("ExistID={0}", existID.ToString()); 
                return -2;
            }

            string respXml = "";
            List<CQFosData_Camera> camerasData = new List<CQFosData_Camera>();
            // respXml keeps the raw response, which is stored in Fos_RAW. The camera list is
            // passed on but not written by AddFosSourceToDB.
            bool isGet = GetFosFromRemoteNVR(nvrIp, nvrPort, fosIp, fosPort, out respXml, out camerasData);
            if (isGet)
            {
                sourceId = AddFosSourceToDB(nvrName, nvrIp, nvrPort, respXml, camerasData);
                // The follow-up calls run only after the row was inserted. Their own success
                // results are ignored, and CheckDeviceList is limited to the new source.
                if (sourceId > 0)
                {
                    SendUpdateToFOSRecord(fosIp, fosPort, false, "add", new List<FosSource>() { new FosSource(sourceId, nvrName, nvrIp, nvrPort, "", "", false) });
                    SetFosToRemoteNVR(nvrIp, nvrPort, fosIp, fosPort, sourceId, nvrName);
                    CheckDeviceList(sourceId);
                }
            }
            else
            {
                msg = string.Format("Unable to obtain camera data from the remote NVR. ({0})", nvrIp);
            }

            return sourceId;
        }

        /// <summary>
        /// Refuses to remove an NVR that is currently taken over, i.e. has is_start_fos = 1
        /// locally. Otherwise it asks the NVR to drop this FOS and deletes local data only if that
        /// call succeeded. On failure it probes Login.cgi to tell an unreachable NVR apart from a
        /// refused clear, and returns false either way.
        /// </summary>
        public bool ClearDeviceInFOS(string nvrIp, int nvrPort, string fosIp, int fosPort, out string msg)
        {
            msg = "";

            List<BackupDevice> listBackupLocalNVR = GetBackupNVR(true);
            BackupDevice cacheSource = listBackupLocalNVR.FirstOrDefault(x => x.IP == nvrIp);
            if (cacheSource != null)
            {
                msg = string.Format("FOS is taking over the NVR ({0}).", nvrIp);
                return false;
            }

            bool isSuccess = ClearFosInRemoteNVR(nvrIp, nvrPort, fosIp, fosPort);
            if (isSuccess)
            {
                ClearDeviceInFOS_WithoutRemoteCheck(nvrIp, nvrPort, fosIp, fosPort);
            }
            else
            {
                //詢問目標NVR是否正常,如果沒問題,就代表不需要清除...反之就回出錯訊息
                string strQuery = string.Format("SELECT Source_cgi_Port FROM fos_source WHERE Source_DB_Address = '{0}' AND Source_DB_Port = '{1}'", SqlValue(nvrIp), nvrPort);
                DataTable dt = DA.GetInfoData(strQuery).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    int cgiPort = Convert.ToInt32(dt.Rows[0]["Source_cgi_Port"]);
                    // The probe uses the stored Source_cgi_Port, while ClearFOS.cgi above was sent
                    // to nvrPort.
                    string[] result = RequestCGI(nvrIp, cgiPort, "", "", "Login.cgi", "", "", 5).Split('\n');
                    if (result[0] == "0")
                        msg = string.Format("Unable to remove the FOS from the remote NVR. ({0})", nvrIp);
                    else
                        msg = string.Format("(-1) Unable to connect to the remote NVR. ({0})", nvrIp);
                    return false;
                }
                else
                {
                    // No local row matches the address and port. The method then returns the false
                    // from the failed clear.
                    msg = string.Format("(-2) Device data comparison error. ({0})", nvrIp);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Deletes local data for the first source matching address and port, without contacting
        /// the NVR. The source and recording rows go first, then the device rows found through
        /// cms_id, then the record service gets a "remove" notice. The Name is read from dt before
        /// the delete, so the deleted fos_source row is not needed for the notice.
        /// </summary>
        public void ClearDeviceInFOS_WithoutRemoteCheck(string nvrIp, int nvrPort, string fosIp, int fosPort)
        {
            string strQuery = string.Format("SELECT rowid, Name FROM fos_source WHERE Source_DB_Address = '{0}' AND Source_DB_Port = '{1}'", SqlValue(nvrIp), nvrPort);
            DataTable dt = DA.GetInfoData(strQuery).Tables[0];
            if (dt.Rows.Count > 0)
            {
                int sourceId = Convert.ToInt32(dt.Rows[0]["rowid"]);//sourceId > 0
                if (sourceId > 0)
                {
                    DeleteFosSourceData(sourceId);
                    DeleteFosDeviceData(sourceId);

                    SendUpdateToFOSRecord(fosIp, fosPort, false, "remove", new List<FosSource>() { new FosSource(sourceId, dt.Rows[0]["Name"].ToString(), nvrIp, nvrPort, "", "", false) });
                }
            }
        }

        /// <summary>
        /// Lists every source from fosIp's database, local when it is 127.0.0.1. Sources in
        /// takeover are skipped unless isForceRemove is set, and any skip makes the result false.
        /// Each clear on the NVR is attempted but its outcome is ignored. The deletion itself
        /// always works on the local database through DA.
        /// </summary>
        public bool ClearAllDeviceInFOS(string fosIp, int fosPort, bool isForceRemove)
        {
            bool isAllClear = true;

            //取得所有備援中的NVR清單
            List<BackupDevice> listBackupNVR = GetBackupNVR(false, fosIp);
            foreach (BackupDevice backupDev in listBackupNVR)
            {
                // Clear all records on backup NVR
                if (!isForceRemove && backupDev.IsStartBackup)
                {
                    isAllClear = false;
                    continue;
                }

                ClearFosInRemoteNVR(backupDev.IP, backupDev.Port, fosIp, fosPort);
                ClearDeviceInFOS_WithoutRemoteCheck(backupDev.IP, backupDev.Port, fosIp, fosPort);
            }

            return isAllClear;
        }

        /// <summary>
        /// A GET to GetFOS.cgi carries this FOS's address and port. The raw body is returned in
        /// respXML and deserialized as a List&lt;CQFosData_Camera&gt;, with DTD processing
        /// prohibited and no resolver. An empty body still counts as success with an empty list.
        /// Any exception, including a deserialization error after respXML was set, returns false.
        /// </summary>
        private bool GetFosFromRemoteNVR(string nvrIp, int nvrPort, string fosIp, int fosPort, out string respXML, out List<CQFosData_Camera> fos_cameras)
        {
            // 要連向相對的 remote NVR 並且把 fos_raw 複製下來
            // 連上對向NVR http://nvrIp:nvrport/GetFOS.cgi
            bool isSuccess = false;
            respXML = "";
            fos_cameras = new List<CQFosData_Camera>();
            try
            {
                string strUrl = string.Format("http://{0}:{1}/GetFOS.cgi?IP={2}&Port={3}", nvrIp, nvrPort, fosIp, fosPort);
                Debug.WriteLine("[FOS Lib] " + strUrl);
                WebRequest req = WebRequest.Create(strUrl);
                using WebResponse resp = req.GetResponse();

                XmlSerializer serializer = new XmlSerializer(typeof(List<CQFosData_Camera>));
                Stream responseStream = resp.GetResponseStream();
                StreamReader strmReader = new StreamReader(responseStream);

                string respStr = strmReader.ReadToEnd();
                respXML = string.IsNullOrEmpty(respStr) ? "" : respStr;
                if (!string.IsNullOrEmpty(respStr))
                {
                    // The string is turned back into UTF-8 bytes so that XmlReader can read it
                    // from a stream with the settings given.
                    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(respStr)))
                    using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        fos_cameras = (List<CQFosData_Camera>)serializer.Deserialize(reader);
                    }
                }

                isSuccess = true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }

            return isSuccess;
        }

        /// <summary>
        /// Tells the NVR which source id and name it has on this FOS. Success only means the
        /// request returned a response without throwing, and the body is not read.
        /// </summary>
        private bool SetFosToRemoteNVR(string nvrIp, int nvrPort, string fosIp, int fosPort, int fosSourceId, string sourceName)
        {
            bool isSuccess = true;
            try
            {
                string strUrl = string.Format("http://{0}:{1}/SetFOS.cgi?IP={2}&Port={3}&FOS_Source_ID={4}&Name={5}", nvrIp, nvrPort, fosIp, fosPort, fosSourceId, sourceName);
                Debug.WriteLine("[FOS Lib] " + strUrl);
                WebRequest req = WebRequest.Create(strUrl);
                using WebResponse resp = req.GetResponse();

                XmlSerializer serializer = new XmlSerializer(typeof(List<CQFosData_Camera>));
                Stream responseStream = resp.GetResponseStream();
                StreamReader strmReader = new StreamReader(responseStream);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Asks the NVR to drop this FOS. HttpWebRequest throws a WebException for error status
        /// codes, so true means a success status came back. The body is not read.
        /// </summary>
        private bool ClearFosInRemoteNVR(string nvrIp, int nvrPort, string fosIp, int fosPort)
        {
            bool isSuccess = true;
            try
            {
                string strUrl = string.Format("http://{0}:{1}/ClearFOS.cgi?IP={2}&Port={3}", nvrIp, nvrPort, fosIp, fosPort);
                Debug.WriteLine("[FOS Lib] " + strUrl);

                WebRequest req = WebRequest.Create(strUrl);
                using WebResponse resp = req.GetResponse();

                Stream responseStream = resp.GetResponseStream();
                StreamReader strmReader = new StreamReader(responseStream);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[FOS] Exception in ClearFosInRemoteNVR.");
                Debug.WriteLine(ex.ToString());
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Takes the lowest free backup slot. Slots run from 0 to max_fos - 1, and those already in
        /// fos_source are removed. With max_fos 4 and slots 0 and 2 used, the free list is [1, 3]
        /// and slot 1 is used. It returns -1 when no slot is free, and otherwise the value
        /// AddInfoData returns for the inserted row.
        /// </summary>
        private int AddFosSourceToDB(string nvrName, string nvrIp, int nvrPort, string xmlData, List<CQFosData_Camera> data)
        {
            int sourceId = -1; //先預設-1 代表出現異常...FOS列表已滿

            int maxSource = GetMaxBackupNVRs();
            List<int> listBackupIndex = new List<int>();
            for (int i = 0; i < maxSource; i++)
                listBackupIndex.Add(i);

            // Used indices outside 0..max_fos - 1 are ignored, since Remove only runs when the
            // list contains them.
            string strQuery = "SELECT backup_index FROM fos_source WHERE backup_index > -1";
            DataTable dt = DA.GetInfoData(strQuery).Tables[0];
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    int usedIndex = (dr["backup_index"] != DBNull.Value) ? Convert.ToInt32(dr["backup_index"]) : -1;
                    if (listBackupIndex.Contains(usedIndex))
                        listBackupIndex.Remove(usedIndex);
                }
            }

            if (listBackupIndex.Count > 0)
            {
                strQuery = "SELECT * FROM cn_setting";
                DataTable dtRemote = DA.GetRemoteInfoData(strQuery, nvrIp, "3306").Tables[0];
                // The NVR's first cn_setting row must exist. Its cgi_port is stored as
                // Source_cgi_Port for later Login.cgi probes.
                int cgiPort = Convert.ToInt32(dtRemote.Rows[0]["cgi_port"]);

                // SaveDir is the current FOS directory with backslashes doubled whatever the
                // database class. The other text values go through SqlValue.
                strQuery = string.Format("INSERT INTO fos_source (Name, Source_DB_Address, Source_DB_Port, Source_cgi_Port, SaveDir, Fos_RAW, backup_index) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}')",
                    SqlValue(nvrName), SqlValue(nvrIp), nvrPort, cgiPort, SqlText(GetFosDirectory().Replace("\\", "\\\\")), SqlValue(xmlData), listBackupIndex[0]);
                sourceId = DA.AddInfoData(strQuery);
            }

            return sourceId;
        }

        private void AddFosSourceCameraData(int sourceId, List<CQFosData_Camera> data)
        {
            string qStrs = "";
        }

        /// <summary>
        /// For each device mapped to the source, it deletes both record streams named in that
        /// device's first record_info_fos row and then the record_info_fos rows. Afterwards it
        /// deletes the mappings and the fos_source row itself. dt is reassigned inside the loop,
        /// but foreach has already taken the mapping table's Rows, so the iteration stays on the
        /// mapping rows.
        /// </summary>
        private void DeleteFosSourceData(int iSourceID)
        {
            List<int> iDevIDs = new List<int>();

            string strQuery = string.Format("SELECT * FROM fos_device_mapping WHERE fos_source_id = '{0}'", iSourceID);
            DataTable dt = DA.GetInfoData(strQuery).Tables[0];
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    int iDeviceID = Convert.ToInt32(dr["fos_device_id"]);
                    strQuery = string.Format("SELECT * FROM record_info_fos WHERE device_id = '{0}'", iDeviceID);
                    dt = DA.GetInfoData(strQuery).Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        // Only the first record_info_fos row supplies stream ids, and both the
                        // normal and the scaled stream are deleted.
                        int iStreamID = Convert.ToInt32(dt.Rows[0]["stream_id"]);
                        int iScaledStreamID = Convert.ToInt32(dt.Rows[0]["scaled_stream_id"]);
                        strQuery = string.Format("DELETE FROM record_stream_fos WHERE stream_id = '{0}'", iStreamID);
                        DA.UpdateInfoData(strQuery);
                        strQuery = string.Format("DELETE FROM record_stream_fos WHERE stream_id = '{0}'", iScaledStreamID);
                        DA.UpdateInfoData(strQuery);
                    }
                    strQuery = string.Format("DELETE FROM record_info_fos WHERE device_id = '{0}'", iDeviceID);
                    DA.UpdateInfoData(strQuery);
                }
            }
            strQuery = string.Format("DELETE FROM fos_device_mapping WHERE fos_source_id = '{0}'", iSourceID);
            DA.UpdateInfoData(strQuery);
            strQuery = string.Format("DELETE FROM fos_source WHERE rowid = '{0}'", iSourceID);
            DA.UpdateInfoData(strQuery);
        }

        /// <summary>
        /// Finds the devices whose cms_id equals the source id, as AddNewDevice set it. For each it
        /// deletes permissions, proxy rows, the stream row and additional settings before the
        /// device row.
        /// </summary>
        private void DeleteFosDeviceData(int iSourceID)
        {
            string strQuery = string.Format("SELECT * FROM privilege_device WHERE cms_id = '{0}'", iSourceID);
            DataTable dt = DA.GetInfoData(strQuery).Tables[0];
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    string _pDevId = dr["device_id"].ToString();
                    strQuery = string.Format("DELETE FROM privilege_user_device_permission WHERE deviceId = '{0}'", _pDevId);
                    DA.UpdateInfoData(strQuery);
                    strQuery = string.Format("DELETE FROM proxy_server WHERE DeviceID = '{0}'", _pDevId);
                    DA.UpdateInfoData(strQuery);
                    strQuery = string.Format("DELETE FROM proxy_stream WHERE DeviceID = '{0}'", _pDevId);
                    DA.UpdateInfoData(strQuery);
                    strQuery = string.Format("DELETE FROM avmediaserver WHERE DeviceId = '{0}'", _pDevId);
                    DA.UpdateInfoData(strQuery);
                    strQuery = string.Format("DELETE FROM privilege_device_additional WHERE device_id = '{0}'", _pDevId);
                    DA.UpdateInfoData(strQuery);
                    strQuery = string.Format("DELETE FROM privilege_device WHERE device_id = '{0}'", _pDevId);
                    DA.UpdateInfoData(strQuery);
                }
            }
        }

        /// <summary>
        /// Notifies the record service through UpdateFOS_Source.cgi, with is_auto written as
        /// lowercase true or false. When not automatic, one opType parameter per source is appended
        /// with comma-separated fields, e.g. &amp;opType=add,ip=…,port=3306,id=7,name=…. True only
        /// means a response came back, and its body is not read.
        /// </summary>
        private bool SendUpdateToFOSRecord(string fosIp, int fosPort, bool isAuto, string option, List<FosSource> listSource)
        {
            bool isSuccess = true;
            try
            {
                string strUpdate = string.Format("http://{0}:{1}/UpdateFOS_Source.cgi?is_auto={2}", fosIp, fosPort, isAuto.ToString().ToLower());
                if (!isAuto)
                {
                    foreach (FosSource fSource in listSource)
                        strUpdate += string.Format("&opType={0},ip={1},port={2},id={3},name={4}", option, fSource.IP, fSource.Port, fSource.ID, fSource.Name);
                }

                Debug.WriteLine("[FOS Lib] " + strUpdate);

                WebRequest req = WebRequest.Create(strUpdate);

                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                {
                    StreamReader sr = new StreamReader(res.GetResponseStream(), Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Asks the record service at the given address to resync its recordings. True only means a
        /// response came back without an exception.
        /// </summary>
        private bool SendSyncToFOSRecord(string fosIp, int fosPort)
        {
            bool isSuccess = true;
            try
            {
                string strUpdate = string.Format("http://{0}:{1}/SYNCRECORD_FOS.CGI?SYNC=TRUE", fosIp, fosPort);
                Debug.WriteLine("[FOS Lib] " + strUpdate);

                WebRequest req = WebRequest.Create(strUpdate);

                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                {
                    StreamReader sr = new StreamReader(res.GetResponseStream(), Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                isSuccess = false;
            }
            return isSuccess;
        }
        #endregion

        #region Proxy related

        public List<BackupDevice> GetBackupNVR(bool onlyStartBackup, string fosIp = "127.0.0.1")
        {
            List<BackupDevice> listSource = new List<BackupDevice>();

            string strQuery = string.Format("SELECT rowid, Name, Source_DB_Address, Source_DB_Port, Source_cgi_Port, SaveDir, is_start_fos, backup_index, AVM.* FROM fos_source AS FOSNVR LEFT JOIN(SELECT* FROM avmediaserver WHERE SourceCh LIKE '/ch0') AS AVM ON FOSNVR.Source_DB_Address = AVM.SourceIp {0}", onlyStartBackup ? "WHERE is_start_fos = 1" : "");
            DataTable dt = (fosIp == "127.0.0.1") ? DA.GetInfoData(strQuery).Tables[0] : DA.GetRemoteInfoData(strQuery, fosIp, "3306").Tables[0];
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    int _DeviceId = (dr["DeviceId"] != DBNull.Value) ? Convert.ToInt32(dr["DeviceId"]) : 0;
                    int _ID = (dr["rowid"] != DBNull.Value) ? Convert.ToInt32(dr["rowid"]) : 0;
                    string _Name = (dr["Name"] != DBNull.Value) ? dr["Name"].ToString() : "";
                    string _IP = (dr["Source_DB_Address"] != DBNull.Value) ? dr["Source_DB_Address"].ToString() : "";
                    int _Port = (dr["Source_DB_Port"] != DBNull.Value) ? Convert.ToInt32(dr["Source_DB_Port"]) : 0;
                    string _Username = (dr["SourceUserId"] != DBNull.Value) ? dr["SourceUserId"].ToString() : "";
                    string _Password = (dr["SourceUserPw"] != DBNull.Value) ? dr["SourceUserPw"].ToString() : "";
                    bool _IsBackup = (dr["is_start_fos"] != DBNull.Value) ? Convert.ToBoolean(dr["is_start_fos"]) : false;

                    if (_ID > 0)
                        listSource.Add(new BackupDevice(_DeviceId, _ID, _Name, _IP, _Port, _Username, _Password, _IsBackup));
                }
            }

            return listSource;
        }

        /// <summary>
        /// Builds one ChannelProxy per device of the first source found in takeover on fosIp. Each
        /// entry collects its proxy suffixes by resolution level. The channel is the device id
        /// minus the source's base id, e.g. base 14 and device 17 give channel 3. Only the first
        /// source in takeover is read, and an empty list comes back when there is none.
        /// </summary>
        public List<ChannelProxy> GetTakeoverProxy(string fosIp)
        {
            List<ChannelProxy> listChPxy = new List<ChannelProxy>();
            
            List<BackupDevice> listBackupLocalNVR = GetBackupNVR(true, fosIp);
            Debug.WriteLine("[FOS] Get takeover NVR: " + listBackupLocalNVR.Count);
            
            if (listBackupLocalNVR.Count > 0)
            {
                BackupDevice cacheSource = listBackupLocalNVR[0];
                // Backslashes in the address are doubled whatever the database class, because
                // SqlText is called with true.
                string sqlstr = string.Format("SELECT PD.device_name, PDA.live_format, PDA.record_format, PXY.*, SER.Proxy_IP, SER.Proxy_Port, PD.cms_id, FOS.Source_DB_Address, FOS.Name FROM proxy_stream AS PXY LEFT JOIN proxy_server AS SER ON PXY.DeviceID = SER.DeviceID LEFT JOIN privilege_device AS PD ON PXY.DeviceID = PD.device_id LEFT JOIN privilege_device_additional AS PDA ON PXY.DeviceID = PDA.device_id LEFT JOIN fos_source AS FOS ON PD.cms_id = FOS.rowid WHERE FOS.Source_DB_Address = '{0}' ORDER BY PXY.DeviceID ASC", SqlText(cacheSource.IP, true));

                Debug.WriteLine("[FOS] " + sqlstr);

                // Unlike GetBackupNVR, this query always goes through GetRemoteInfoData with
                // fosIp, even for 127.0.0.1.
                DataTable dt = DA.GetRemoteInfoData(sqlstr, fosIp, "3306").Tables[0];

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        int iDeviceId = (dr["DeviceID"] != DBNull.Value) ? Convert.ToInt32(dr["DeviceID"]) : 0;
                        int iCh = iDeviceId - cacheSource.DeviceID;
                        string devName = (dr["Name"] != DBNull.Value) ? string.Format("{0}_{1}", dr["Name"].ToString(), iCh) : "";
                        string pip = (dr["Proxy_IP"] != DBNull.Value) ? dr["Proxy_IP"].ToString() : fosIp;
                        // Missing proxy values fall back to fosIp, port 3335 plus the channel,
                        // fixed credentials and MPEG4 formats.
                        int pport = (dr["Proxy_Port"] != DBNull.Value) ? Convert.ToInt32(dr["Proxy_Port"]) : 3335 + iCh;
                        string pacc = (dr["Proxy_Account"] != DBNull.Value) ? dr["Proxy_Account"].ToString() : "admin";
                        string ppwd = (dr["Proxy_Password"] != DBNull.Value) ? dr["Proxy_Password"].ToString() : "admin";
                        string recFmt = (dr["record_format"] != DBNull.Value) ? dr["record_format"].ToString() : "MPEG4";
                        string liveFmt = (dr["live_format"] != DBNull.Value) ? dr["live_format"].ToString() : "MPEG4";
                        int reso = (dr["Resolution_level"] != DBNull.Value) ? Convert.ToInt32(dr["Resolution_level"]) : 0;
                        string suff = (dr["Proxy_Suffix"] != DBNull.Value) ? dr["Proxy_Suffix"].ToString() : "";

                        // Rows with a negative resolution level or an empty suffix add nothing. A
                        // device whose every row is skipped gets no entry.
                        if (reso > -1 && !string.IsNullOrEmpty(suff))
                        {
                            // Several stream rows share one DeviceID, so the first creates the
                            // entry and later ones append suffixes to it.
                            ChannelProxy chProxy = listChPxy.FirstOrDefault(x => x.DeviceId == iDeviceId);
                            if (chProxy == null)
                            {
                                ChannelProxy newCh = new ChannelProxy(iDeviceId, iCh, devName, pip, pport, pacc, ppwd, recFmt, liveFmt);
                                newCh.ListSuffix.Add(new ProxySuffix(reso, suff));
                                listChPxy.Add(newCh);
                            }
                            else
                            {
                                chProxy.ListSuffix.Add(new ProxySuffix(reso, suff));
                            }
                        }
                    }
                }
            }

            Debug.WriteLine("[FOS] Get takeover listChPxy: " + listChPxy.Count);

            return listChPxy;
        }

        /// <summary>
        /// Pushes takeover proxy data into local cms_device rows for the recorder at fosIp. The
        /// base id is the DeviceId of that recorder's /ch0 stream row, and each local device's
        /// channel is its id minus the base. A channel with takeover data gets proxy address, port
        /// and suffixes, updated or inserted, plus its formats. Channels without takeover data are
        /// left untouched.
        /// </summary>
        public void SyncTakeoverNvr(string fosIp)
        {
            Debug.WriteLine("[FOS] Begin sync takeover nvr");

            List<ChannelProxy> listChPxy = GetTakeoverProxy(fosIp);

            Debug.WriteLine("[FOS] listChPxy = " + listChPxy.Count);

            int fosDevId = 0;
            string strQuery = string.Format("SELECT * FROM cms_recorder AS CMS LEFT JOIN(SELECT* FROM avmediaserver WHERE SourceCh LIKE '/ch0') AS AVM ON CMS.ip = AVM.SourceIp WHERE ip = '{0}'", SqlValue(fosIp));
            DataTable dt = DA.GetInfoData(strQuery).Tables[0];
            if (dt.Rows.Count > 0)
                fosDevId = (dt.Rows[0]["DeviceId"] != DBNull.Value) ? Convert.ToInt32(dt.Rows[0]["DeviceId"]) : 0;

            // Without a /ch0 stream row for the recorder no channel numbers can be derived, so
            // nothing is written.
            if (fosDevId == 0)
                return;
            //根據FOS的SOURCEIP去撈出外來的CMS的SOURCEIP  如果兩者符合就代表是被FOS接管了  就要更新到CMS_DEVICE的PROXY資料

            strQuery = string.Format("SELECT PD.device_id AS PD_deviceId, PD.cms_id, PD.cms_device_id, CMSD.device_id AS pxy_id, CMSD.* FROM privilege_device AS PD LEFT JOIN cms_recorder AS CMSR ON PD.cms_id = CMSR.id LEFT JOIN cms_device AS CMSD ON PD.device_id = CMSD.device_id  WHERE ip = '{0}' ORDER BY PD_deviceId ASC", SqlValue(fosIp));
            DataTable dtCh = DA.GetInfoData(strQuery).Tables[0];
            if (dtCh.Rows.Count > 0)
            {
                foreach (DataRow drCh in dtCh.Rows)
                {
                    int deviceId = Convert.ToInt32(drCh["PD_deviceId"]);
                    int iCh = deviceId - fosDevId;
                    // pxy_id is null when the left join found no cms_device row, and that case
                    // leads to an insert instead of an update.
                    int pxyId = (drCh["pxy_id"] == DBNull.Value) ? 0 : Convert.ToInt32(drCh["pxy_id"]);

                    // These defaults are used when the channel has no suffix containing /record/
                    // or /pc/ respectively.
                    string liveSfx = "/live/video/record/ch0";
                    string recordSfx = "/live/video/pc/ch0";
                    ChannelProxy currentCh = listChPxy.FirstOrDefault(x => x.Channel == iCh);
                    if (currentCh != null)
                    {
                        // rtsp_high takes the first suffix containing "/record/" and rtsp_normal
                        // the first containing "/pc/", whatever their resolution level.
                        ProxySuffix ps_live = currentCh.ListSuffix.FirstOrDefault(x => x.Suffix.Contains("/record/"));
                        liveSfx = (ps_live != null) ? ps_live.Suffix : liveSfx;
                        ProxySuffix ps_record = currentCh.ListSuffix.FirstOrDefault(x => x.Suffix.Contains("/pc/"));
                        recordSfx = (ps_record != null) ? ps_record.Suffix : recordSfx;

                        if (pxyId > 0)
                        {
                            strQuery = string.Format("UPDATE cms_device SET proxy_ip = '{1}', proxy_port = '{2}', rtsp_high = '{3}', rtsp_normal = '{4}' WHERE device_id = '{0}'", deviceId, SqlValue(currentCh.Ip), currentCh.Port, SqlValue(liveSfx), SqlValue(recordSfx));
                            DA.UpdateInfoData(strQuery);
                        }
                        else
                        {
                            strQuery = string.Format("INSERT INTO cms_device ( device_id, proxy_ip, proxy_port, rtsp_high, rtsp_normal ) VALUES ( '{0}', '{1}', '{2}', '{3}', '{4}' )", deviceId, SqlValue(currentCh.Ip), currentCh.Port, SqlValue(liveSfx), SqlValue(recordSfx));
                            DA.AddInfoData(strQuery);
                        }

                        string recFmt = currentCh.RecordFormat;
                        string liveFmt = currentCh.LiveFormat;
                        strQuery = string.Format("UPDATE privilege_device_additional SET record_format = '{1}', live_format = '{2}' WHERE device_id = '{0}'", deviceId, SqlValue(recFmt), SqlValue(liveFmt));
                        DA.UpdateInfoData(strQuery);
                    }
                }
            }
        }
        #endregion
    }
}
