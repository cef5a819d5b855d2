using System;
using System.Collections.Generic;
using System.Data;
using CMSDataModel;
using DataAccessLibrary;
using RecordSetting.Define;
using RecordSetting.UIData;

namespace RecordSetting
{
    /// <summary>
    /// The record settings in the CMS database: the recorder's channels (cn_push_status, as many as
    /// system_config.maxDevicesInRecord), the devices that can be put on them, the recording server's configuration
    /// (record_remote, record_function), its failover sources (fos_source, taken over while is_start_fos) and the drives it may overwrite
    /// (record_overwrite).
    /// </summary>
    public class DataControl
    {
        private DataAccess DA;

        /// <summary>
        /// The local database (SQLite, dbPath the .db3 file) only when dbLite; otherwise MySQL with dbPath its config
        /// file.
        /// </summary>
        public DataControl(string dbProvider, string dbPath, bool dbLite)
        {
            // When not dbLite, dbProvider is ignored and the engine is always MySQL.
            DA = new DataAccess(dbLite ? dbProvider : "MySQL", dbPath);
        }

        public int GetMaxChannels()
        {
            DataTable dt = DA.GetInfoData("SELECT maxDevicesInRecord FROM system_config").Tables[0];
            // An empty system_config gives 24 channels.
            return dt.Rows.Count > 0 ? Convert.ToInt32(dt.Rows[0][0]) : 24;
        }

        /// <summary>
        /// The devices the user may see, by name, of the kinds asked for: NVRs and DVRs, IP cameras, devices of a CMS
        /// (a failover source).
        /// </summary>
        public List<Device> GetDeviceList(int userId, bool isNVR, bool isIPCAM, bool isCMS)
        {
            List<Device> list = new List<Device>();
            string strSql = "SELECT PD.device_id, PD.device_name, PD.device_info, PD.device_group_id, PD.cms_id, PDG.is_NVR, PDG.is_DVR FROM privilege_user_device_permission AS PUDP JOIN privilege_device AS PD ON PUDP.deviceId = PD.device_id LEFT JOIN privilege_device_group AS PDG ON PD.device_group_id = PDG.device_group_id WHERE PUDP.UserId = ? ORDER BY PD.device_name, PD.device_id";
            foreach (DataRow dr in DA.GetInfoData(strSql, userId).Tables[0].Rows)
            {
                // A device without a group has null flags from the LEFT JOIN, which count as
                // false.
                bool devIsNvr = dr["is_NVR"] != DBNull.Value && Convert.ToBoolean(dr["is_NVR"]);
                bool devIsDvr = dr["is_DVR"] != DBNull.Value && Convert.ToBoolean(dr["is_DVR"]);
                bool devIsCms = Convert.ToInt32(dr["cms_id"]) > 0;
                // Each device falls into exactly one kind. A CMS device counts as CMS before its
                // NVR or DVR flags are looked at, so a device with cms_id 3 and is_NVR is listed
                // only when isCMS. Otherwise NVR or DVR comes next, and anything else is an IP
                // camera.
                if (devIsCms ? isCMS : (devIsNvr || devIsDvr) ? isNVR : isIPCAM)
                    list.Add(new Device(Convert.ToInt32(dr["device_id"]), dr["device_name"].ToString(), dr["device_info"].ToString(), Convert.ToInt32(dr["device_group_id"]), devIsNvr, devIsDvr, devIsCms, devIsCms && devIsNvr));
            }
            return list;
        }

        /// <summary>
        /// Channels 1 to GetMaxChannels() in order, each with its device, or ID -1 where none is set.
        /// </summary>
        public List<PCBDevice> GetPCBDevices()
        {
            List<PCBDevice> list = new List<PCBDevice>();
            for (int ch = 1; ch <= GetMaxChannels(); ch++)
                list.Add(new PCBDevice(ch, -1, "", "", "", "", ""));

            string strSql = "SELECT PCB.ch_id, PD.device_id, PD.device_name, PD.device_info, AVM.SourceIp, AVM.SourcePort, AVM.SourceCh FROM cn_push_status AS PCB JOIN privilege_device AS PD ON PCB.device_id = PD.device_id LEFT JOIN avmediaserver AS AVM ON PD.device_id = AVM.DeviceId ORDER BY PCB.ch_id";
            foreach (DataRow dr in DA.GetInfoData(strSql).Tables[0].Rows)
            {
                int ch = Convert.ToInt32(dr["ch_id"]);
                // A ch_id outside 1..max is skipped. Rows come in ch_id order, so a later
                // duplicate overwrites the earlier one.
                if (ch >= 1 && ch <= list.Count)
                    list[ch - 1].Set(Convert.ToInt32(dr["device_id"]), dr["device_name"].ToString(), dr["device_info"].ToString(), dr["SourceIp"].ToString(), dr["SourcePort"].ToString(), dr["SourceCh"].ToString());
            }
            return list;
        }

        /// <summary>
        /// Replaces the channel table with the given channels, empty ones included.
        /// </summary>
        public void SetPCBDevice(List<PCBDevice> listPcb)
        {
            // The delete runs first, so a channel missing from the list loses its row. Empty
            // channels are written as well, with device ID -1. The results of the updates are not
            // returned.
            DA.UpdateInfoData("DELETE FROM cn_push_status");
            foreach (PCBDevice pcb in listPcb)
                DA.UpdateInfoData("INSERT INTO cn_push_status (ch_id, device_id) VALUES (?, ?)", pcb.ChannelNum, pcb.ID);
        }

        public RecordConfig GetRecordConfig()
        {
            // Both record_remote and record_function must hold a row, or Rows[0] throws.
            DataRow rr = DA.GetInfoData("SELECT * FROM record_remote").Tables[0].Rows[0];
            DataRow rf = DA.GetInfoData("SELECT * FROM record_function").Tables[0].Rows[0];
            return new RecordConfig(Convert.ToBoolean(rr["is_remote"]), rr["ip"].ToString(), Convert.ToInt32(rr["port"]),
                Convert.ToBoolean(rf["enable_fos"]), Convert.ToBoolean(rf["edge_record"]), Convert.ToBoolean(rf["cms_nvr"]), Convert.ToInt32(rf["cms_nvr_port"]),
                Convert.ToBoolean(rf["enable_mr"]), Convert.ToInt32(rf["mr_port"]), rf["mr_username"].ToString(), rf["mr_password"].ToString());
        }

        public bool SetRecordConfig(RecordConfig config)
        {
            // The non-short-circuit & runs the second update even when the first fails. The result
            // is true only when both succeed.
            return DA.UpdateInfoData("UPDATE record_remote SET is_remote = ?, ip = ?, port = ?", config.IsRemoteRecord, config.RemoteIp, config.RemotePort)
                & DA.UpdateInfoData("UPDATE record_function SET enable_fos = ?, edge_record = ?, cms_nvr = ?, cms_nvr_port = ?, enable_mr = ?, mr_port = ?, mr_username = ?, mr_password = ?",
                    config.IsEnabledFOS, config.IsEdgeRecord, config.IsSetAsCmsNVR, config.CmsNvrPort, config.IsEnabledMR, config.MR_Port, config.MR_UserName, config.MR_Password);
        }

        public List<CQFosData> GetFosDatas()
        {
            List<CQFosData> list = new List<CQFosData>();
            foreach (DataRow dr in DA.GetInfoData("SELECT * FROM fos_source ORDER BY rowid").Tables[0].Rows)
            {
                list.Add(new CQFosData()
                {
                    Rowid = Convert.ToInt32(dr["rowid"]),
                    Name = dr["Name"].ToString(),
                    Server_IP = dr["Source_DB_Address"].ToString(),
                    Server_Port = Convert.ToInt32(dr["Source_DB_Port"]),
                    SaveDir = dr["SaveDir"].ToString(),
                    Raw_Str = dr["Fos_RAW"].ToString(),
                    IsTakenOver = Convert.ToBoolean(dr["is_start_fos"])
                });
            }
            return list;
        }

        public List<string> GetOverwritePartitions()
        {
            List<string> list = new List<string>();
            foreach (DataRow dr in DA.GetInfoData("SELECT drive FROM record_overwrite").Tables[0].Rows)
                list.Add(dr["drive"].ToString());
            return list;
        }

        public bool SetOverwritePartitions(List<string> drives)
        {
            // An empty list clears every drive. The &= keeps inserting after a failure, and the
            // result is false if any step failed.
            bool result = DA.UpdateInfoData("DELETE FROM record_overwrite");
            foreach (string drive in drives)
                result &= DA.UpdateInfoData("INSERT INTO record_overwrite (drive) VALUES (?)", drive);
            return result;
        }
    }
}
