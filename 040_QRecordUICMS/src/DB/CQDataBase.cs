using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DataAccessLibrary;
using QRecordComponent.DB.Define;
using QRecordUIDB.Define;
using QRecordUIDB.FOS;

namespace QRecordUI_CMS.DB
{
    /// <summary>
    /// The recording server's side of the CMS database (MySQL when a file "dbclass" in the working folder names it,
    /// else avm600system.db3 beside the program): the cameras on its channels (cn_push_status, their source in
    /// avmediaserver and their timer schedule in av_recording_schedule), its HTTP address (record_remote), the drives
    /// it may overwrite (record_overwrite), the events it logs (av_status_log), the EagleEyes push (record_function),
    /// the proxies (proxy_server) and failover: the server that backs it up (fos_target), and, as that server, the
    /// recorders it backs up (fos_source) with the cameras they hand over (fos_device_mapping to the devices 031
    /// mirrored from them, record_info_fos and record_stream_fos with their streams).
    /// A camera records one stream, its source's MRL, keyed by its device id; its play-file database and recordings
    /// are kept in RecordDBFolder\device id (a failover camera's in the source's SaveDir\device id), made when the
    /// camera is read.
    /// </summary>
    public class CQDataBase
    {
        private const int FileDuration = 180;
        private const string CameraQuery = "PD.device_id, PD.device_name, PD.device_info, PD.cms_device_id, AVM.SourceIp, AVM.SourcePort, " +
            "AVM.SourceUserId, AVM.SourceUserPw, AVM.SourceMRL, ARS.schedule_id, ARS.sun, ARS.mon, ARS.tue, ARS.wed, ARS.thu, ARS.fri, ARS.sat " +
            "FROM {0} JOIN privilege_device AS PD ON PD.device_id = {1} JOIN avmediaserver AS AVM ON AVM.DeviceId = PD.device_id " +
            "LEFT JOIN privilege_device_additional AS PDA ON PDA.device_id = PD.device_id " +
            "LEFT JOIN av_recording_schedule AS ARS ON ARS.schedule_id = PDA.schedule_id";

        private readonly DataAccess m_DB = new DataAccess(File.Exists("dbclass") && File.ReadAllText("dbclass").Contains("MySQL") ? "MySQL" : "SQLite", "");

        /// <summary>The folder (under the program's, or the record folder's) of the cameras' play-file databases and recordings.</summary>
        public string RecordDBFolder { get; set; } = "RecordDB";

        private DataTable Query(string sql, params object[] values)
        {
            DataSet ds = m_DB.GetInfoData(sql, values);
            if (ds.Tables.Count == 0)
            {
                Trace.WriteLine("CQDataBase failed: " + sql);
                return new DataTable();
            }
            return ds.Tables[0];
        }

        public bool GetHttpServeAddress(out string ip, out int port)
        {
            DataTable table = Query("SELECT ip, port FROM record_remote");
            ip = table.Rows.Count > 0 ? table.Rows[0]["ip"].ToString() : "127.0.0.1";
            port = table.Rows.Count > 0 ? Convert.ToInt32(table.Rows[0]["port"]) : 33333;
            return true;
        }

        /// <summary>
        /// The failover server that backs this recorder up; null when there is none.
        /// </summary>
        public bool GetFOS_Target(out CQFOS_TargetData data)
        {
            data = Query("SELECT ip, port, source_id, name FROM fos_target").Rows.Cast<DataRow>().Select(x => new CQFOS_TargetData()
            {
                IP = x["ip"].ToString(), Port = Convert.ToInt32(x["port"]), SourceID = Convert.ToInt32(x["source_id"]), Name = x["name"].ToString()
            }).FirstOrDefault();
            return true;
        }

        public bool SetFOS(string ip, int port, int fos_source_id, string name)
        {
            return m_DB.UpdateInfoData("DELETE FROM fos_target")
                & m_DB.UpdateInfoData("INSERT INTO fos_target (ip, port, source_id, name) VALUES (?, ?, ?, ?)", ip, port, fos_source_id, name);
        }

        public bool ClearFOS(string ip, int port)
        {
            return m_DB.UpdateInfoData("DELETE FROM fos_target WHERE ip = ? AND port = ?", ip, port);
        }

        /// <summary>
        /// The cameras this recorder hands to its failover server: each camera on its channels with its stream.
        /// </summary>
        public bool GetFOS(out List<CQFosData_Camera> data)
        {
            List<CameraData> cameras;
            GetCamera(false, out cameras);
            data = cameras.Select(x => new CQFosData_Camera() { DeviceID = x.IPData.Key, Streams = x.Streams.Select(y => y.Key).ToList() }).ToList();
            return true;
        }

        /// <summary>
        /// The number of recorders this server backs up; with any, it runs as their failover server.
        /// </summary>
        public bool GetFosData(out int count)
        {
            DataTable table = Query("SELECT COUNT(*) AS n FROM fos_source");
            count = table.Rows.Count > 0 ? Convert.ToInt32(table.Rows[0]["n"]) : 0;
            return true;
        }

        public bool GetFosSource(out List<CQFos_Source> data)
        {
            data = Query("SELECT rowid, Source_DB_Address, Source_cgi_Port FROM fos_source ORDER BY rowid").Rows.Cast<DataRow>().Select(x => new CQFos_Source()
            {
                RowID = Convert.ToInt32(x["rowid"]), SourceIP = x["Source_DB_Address"].ToString(), SourcePort = Convert.ToInt32(x["Source_cgi_Port"])
            }).ToList();
            return true;
        }

        /// <summary>
        /// A camera that a recorder hands over: the device 031 mirrored from it (cms_device_id) is mapped to the source
        /// and gets the camera's streams. The mapping id is that device's id, 0 when it is not mirrored.
        /// </summary>
        public bool AddFOS(CQFos_Source source, CQFosData_Camera data, out int fos_mapping_id)
        {
            DataTable table = Query("SELECT device_id FROM privilege_device WHERE cms_id = ? AND cms_device_id = ?", source.RowID, data.DeviceID);
            fos_mapping_id = table.Rows.Count > 0 ? Convert.ToInt32(table.Rows[0]["device_id"]) : 0;
            return fos_mapping_id > 0
                && m_DB.UpdateInfoData("INSERT INTO fos_device_mapping (fos_source_id, fos_device_id) VALUES (?, ?)", source.RowID, fos_mapping_id)
                && SetFOSStreams(fos_mapping_id, data.Streams);
        }

        public bool UpdateFOS(CQFosData_Camera data)
        {
            bool result = true;
            foreach (DataRow row in Query("SELECT M.fos_device_id FROM fos_device_mapping AS M JOIN privilege_device AS PD ON PD.device_id = M.fos_device_id WHERE PD.cms_device_id = ?", data.DeviceID).Rows)
            {
                result &= SetFOSStreams(Convert.ToInt32(row["fos_device_id"]), data.Streams);
            }
            return result;
        }

        public bool DeleteFOS(CameraData data)
        {
            return SetFOSStreams(data.FOS_CameraData.DeviceID, null)
                && m_DB.UpdateInfoData("DELETE FROM fos_device_mapping WHERE fos_device_id = ?", data.FOS_CameraData.DeviceID);
        }

        /// <summary>
        /// Replaces the streams of a mapped device (its first two streams as main and scaled); none with null.
        /// </summary>
        private bool SetFOSStreams(int device_id, List<int> streams)
        {
            bool result = m_DB.UpdateInfoData("DELETE FROM record_stream_fos WHERE stream_id IN (SELECT stream_id FROM record_info_fos WHERE device_id = ?) " +
                "OR stream_id IN (SELECT scaled_stream_id FROM record_info_fos WHERE device_id = ?)", device_id, device_id)
                & m_DB.UpdateInfoData("DELETE FROM record_info_fos WHERE device_id = ?", device_id);
            if (streams != null && streams.Count > 0)
            {
                result &= m_DB.UpdateInfoData("INSERT INTO record_info_fos (device_id, stream_id, scaled_stream_id) VALUES (?, ?, ?)", device_id, streams[0], streams.Count > 1 ? streams[1] : 0);
                foreach (int stream in streams.Take(2))
                {
                    result &= m_DB.UpdateInfoData("INSERT INTO record_stream_fos (stream_id) VALUES (?)", stream);
                }
            }
            return result;
        }

        /// <summary>
        /// The cameras on the recorder's channels in channel order; with fos, instead, the cameras handed over by the
        /// recorders it backs up (each with FOS_CameraData: the mirrored device, the recorder's id of the camera and
        /// the source).
        /// </summary>
        public bool GetCamera(bool fos, out List<CameraData> data)
        {
            data = new List<CameraData>();
            DataTable function = Query("SELECT edge_record, record_folder FROM record_function");
            bool edge = function.Rows.Cast<DataRow>().Any(x => Convert.ToBoolean(x["edge_record"]));
            // The record folder that the front end sets holds the RecordDB folder; without one it stands beside the program.
            string root = function.Rows.Count > 0 ? function.Rows[0]["record_folder"].ToString() : "";
            RecordDBFolder = root == "" ? "RecordDB" : Path.Combine(root, "RecordDB");
            string sql = fos
                ? "SELECT M.fos_source_id, F.SaveDir, RIF.stream_id, " + string.Format(CameraQuery, "fos_device_mapping AS M JOIN fos_source AS F ON F.rowid = M.fos_source_id " +
                    "LEFT JOIN record_info_fos AS RIF ON RIF.device_id = M.fos_device_id", "M.fos_device_id") + " ORDER BY M.fos_source_id, PD.cms_device_id"
                : "SELECT PCB.ch_id, " + string.Format(CameraQuery, "cn_push_status AS PCB", "PCB.device_id") + " ORDER BY PCB.ch_id";
            foreach (DataRow row in Query(sql).Rows)
            {
                int id = Convert.ToInt32(row["device_id"]);
                CameraData camera = new CameraData()
                {
                    Channel = fos ? data.Count + 1 : Convert.ToInt32(row["ch_id"]),
                    IsEdgeRecord = edge,
                };
                camera.IPData = new IPDevice()
                {
                    Key = id, Name = row["device_name"].ToString(), Company = row["device_info"].ToString(), IP = row["SourceIp"].ToString(),
                    Port = Convert.ToInt32(row["SourcePort"]), Account = row["SourceUserId"].ToString(), Password = row["SourceUserPw"].ToString()
                };
                string folder;
                if (fos)
                {
                    camera.FOS_CameraData = new CQFOS_CameraData() { DeviceID = id, RecordInfo_ID = Convert.ToInt32(row["cms_device_id"]), Source_ID = Convert.ToInt32(row["fos_source_id"]) };
                    folder = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, row["SaveDir"].ToString(), id.ToString());
                    camera.DB_PlayFileManager = Path.Combine(folder, "PlayFileManger.db");
                }
                else
                {
                    // As Reload names the play-file database of each folder in RecordDBFolder.
                    folder = Path.Combine(RecordDBFolder, id.ToString());
                    folder = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, folder);
                    camera.DB_PlayFileManager = string.Format("{0}\\{1}", folder, "PlayFileManger.db");
                }
                Directory.CreateDirectory(folder);
                camera.RecordFolder = camera.SaveDir = folder + Path.DirectorySeparatorChar;
                int key = fos ? (row["stream_id"] == DBNull.Value ? 0 : Convert.ToInt32(row["stream_id"])) : id;
                if (key > 0)
                {
                    CameraStreamData stream = new CameraStreamData()
                    {
                        Key = key, Channel = 1, Camera_Parent = camera, StreamFolder = Path.Combine(folder, key.ToString()),
                        URL = string.Format("rtsp://{0}:{1}@{2}:{3}/{4}", Uri.EscapeDataString(camera.IPData.Account), Uri.EscapeDataString(camera.IPData.Password),
                            camera.IPData.IP, camera.IPData.Port, row["SourceMRL"].ToString().TrimStart('/'))
                    };
                    stream.RecordRecipe.FileDuration = FileDuration;
                    if (row["schedule_id"] != DBNull.Value)
                    {
                        stream.RecordRecipe.RecordMode = RecordRecipeData.RecordModes.Timer;
                        stream.RecordRecipe.Schedules = new[] { "sun", "mon", "tue", "wed", "thu", "fri", "sat" }.Select(x => row[x].ToString()).ToArray();
                    }
                    camera.Streams.Add(stream);
                }
                data.Add(camera);
            }
            return true;
        }

        public bool GetOverwritePartition(out List<string> data)
        {
            data = Query("SELECT drive FROM record_overwrite").Rows.Cast<DataRow>().Select(x => x["drive"].ToString()).ToList();
            return true;
        }

        /// <summary>
        /// Logs a camera's events in the CMS event log, each under its trigger type (by name) with its name (user_name, where
        /// the event lists read it) and image.
        /// </summary>
        public bool AddEvent(CameraData camera, List<CQEventManagerData> datas)
        {
            bool result = true;
            foreach (CQEventManagerData e in datas)
            {
                DataTable type = Query("SELECT rowid FROM trigger_type WHERE trigger_name = ?", e.Name);
                result &= m_DB.UpdateInfoData("INSERT INTO av_status_log (event_type_id, device_id, device_name, media_path, user_name, status_time, db_time) VALUES (?, ?, ?, ?, ?, ?, ?)",
                    type.Rows.Count > 0 ? Convert.ToInt32(type.Rows[0]["rowid"]) : 0, camera.IPData.Key, camera.IPData.Name, e.ImageL ?? "", e.Name, e.Time, DateTime.Now);
            }
            return result;
        }

        /// <summary>
        /// The EagleEyes MAC that events are pushed for; empty when none is set or the push is off.
        /// </summary>
        public bool GetEagleEyesMAC(out string mac)
        {
            DataTable table = Query("SELECT eagleeyes_mac, eagleeyes_push FROM record_function");
            mac = table.Rows.Count > 0 && Convert.ToBoolean(table.Rows[0]["eagleeyes_push"]) ? table.Rows[0]["eagleeyes_mac"].ToString() : "";
            return true;
        }

        public bool UpdateEagleEyesMAC(string mac)
        {
            return m_DB.UpdateInfoData("UPDATE record_function SET eagleeyes_mac = ?", mac);
        }

        public bool UpdateEagleEyesPush_ON(bool isenable)
        {
            return m_DB.UpdateInfoData("UPDATE record_function SET eagleeyes_push = ?", isenable);
        }

        public bool GetProxyServerData(out List<CQProxyServerData> data)
        {
            data = Query("SELECT DeviceID, Proxy_IP, Proxy_Port FROM proxy_server ORDER BY `Key`").Rows.Cast<DataRow>().Select(x => new CQProxyServerData()
            {
                DeviceID = Convert.ToInt32(x["DeviceID"]), IP = x["Proxy_IP"].ToString(), Port = Convert.ToInt32(x["Proxy_Port"])
            }).ToList();
            return true;
        }
    }
}
