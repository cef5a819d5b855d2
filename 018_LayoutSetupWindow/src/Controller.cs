using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DataAccessLibrary;

namespace LayoutSetupWindow
{
    /// <summary>
    /// Reads and writes a user's custom live layout in the CMS database. The layout is the user's nvr_setting row, the
    /// one the Custom Live Layout window (FixedMonitor) plays: play_path holds the split of each block ("4,1,4"),
    /// play_args the device of each slot over all blocks in order ("12,0,7", 0 = empty), flag whether it opens in a
    /// separate window (0) or not, and nvr_camera_mapping one row per slot in the same order, the rows that the live
    /// windows play and that the slots are read from.
    /// </summary>
    public class Controller
    {
        private const string DefaultLayoutName = "Custom Live Layout";

        private DataAccess DA;

        public string StrLayoutName;
        public string[] ArrPlayArgs;
        public string[] ArrDeviceId;
        public int flag;
        public List<Device> ListDevice;

        public Controller()
        {
            // The same choice of database as the other CMS windows: a "dbclass" file naming MySQL selects MySQL and its
            // config file, else the SQLite file.
            string strDbClass = "SQLite";
            string strDbPath = "avm600system.db3";
            if (File.Exists("dbclass") && File.ReadAllText("dbclass").Contains("MySQL"))
            {
                strDbClass = "MySQL";
                strDbPath = File.Exists("MainControlPanel.exe.config") ? "MainControlPanel.exe.config" : "CMS.exe.config";
            }
            DA = new DataAccess(strDbClass, strDbPath);
            ListDevice = new List<Device>();
        }

        /// <summary>
        /// Loads the user's layout into StrLayoutName, ArrPlayArgs, ArrDeviceId and flag, and returns its id. A user who
        /// has none gets one: a single block of 4, not in a separate window.
        /// </summary>
        public string GetUserLayoutSetting(string userId)
        {
            int iUserId = Convert.ToInt32(userId);
            string strSql = "SELECT nvr_id, nvr_name, play_path, flag FROM nvr_setting WHERE user_id = ? ORDER BY nvr_id";
            DataTable dt = DA.GetInfoData(strSql, iUserId).Tables[0];
            if (dt.Rows.Count == 0)
            {
                DA.AddInfoData("INSERT INTO nvr_setting (nvr_name, play_path, play_args, user_id, flag) VALUES (?, '4', '0,0,0,0', ?, 1)", DefaultLayoutName, iUserId);
                dt = DA.GetInfoData(strSql, iUserId).Tables[0];
            }
            DataRow dr = dt.Rows[0];
            StrLayoutName = dr["nvr_name"].ToString();
            ArrPlayArgs = SplitList(dr["play_path"].ToString());
            ArrDeviceId = DA.GetInfoData("SELECT device_id FROM nvr_camera_mapping WHERE nvr_id = ? ORDER BY rowid", Convert.ToInt32(dr["nvr_id"])).Tables[0].Rows.Cast<DataRow>().Select(r => r["device_id"].ToString()).ToArray();
            flag = Convert.ToInt32(dr["flag"]);
            return dr["nvr_id"].ToString();
        }

        public void SetUserLayoutSetting(int flag, string layoutId)
        {
            DA.UpdateInfoData("UPDATE nvr_setting SET flag = ? WHERE nvr_id = ?", flag, Convert.ToInt32(layoutId));
            this.flag = flag;
        }

        /// <summary>
        /// Writes the splits (strLayout) and the slot devices (strPlayArgs). The slots go to
        /// nvr_camera_mapping only when deviceCount says some slot holds a device, so that an empty layout has no
        /// cameras for the live window to open.
        /// </summary>
        public void SaveLayout(string layoutId, string strLayout, int deviceCount, string strPlayArgs)
        {
            int iLayoutId = Convert.ToInt32(layoutId);
            string[] arrSplits = NumberList(strLayout);
            string[] arrDeviceIds = NumberList(strPlayArgs);
            if (!DA.UpdateInfoData("UPDATE nvr_setting SET play_path = ?, play_args = ? WHERE nvr_id = ?", string.Join(",", arrSplits), string.Join(",", arrDeviceIds), iLayoutId))
                return;
            DA.UpdateInfoData("DELETE FROM nvr_camera_mapping WHERE nvr_id = ?", iLayoutId);
            if (deviceCount > 0)
            {
                foreach (string deviceId in arrDeviceIds)
                    DA.AddInfoData("INSERT INTO nvr_camera_mapping (nvr_id, device_id) VALUES (?, ?)", iLayoutId, Convert.ToInt32(deviceId));
            }
            ArrPlayArgs = arrSplits;
            ArrDeviceId = arrDeviceIds;
        }

        /// <summary>
        /// Fills ListDevice with every device and the user's live permission, grouped under their recorder: the "/ch0"
        /// row of an NVR or DVR is the parent of the channels at its address and port (DeviceParentId is the parent's
        /// id, or a device's own id when it has none), each parent first in its group. A filter keeps the devices whose
        /// name holds it.
        /// </summary>
        public void LoadDeviceList(string filter, string userId)
        {
            string strSql = "SELECT DEV.device_id, DEV.device_name, DEV.device_info, DEV.device_channels, AVM.SourceIp, AVM.SourcePort, AVM.SourceCh, GRP.is_NVR, GRP.is_DVR, Permission.live, PARENT.DeviceId AS parent_id " +
                "FROM privilege_device AS DEV " +
                "LEFT JOIN avmediaserver AS AVM ON DEV.device_id = AVM.DeviceId " +
                "LEFT JOIN privilege_device_group AS GRP ON DEV.device_group_id = GRP.device_group_id " +
                "LEFT JOIN (SELECT * FROM privilege_user_device_permission WHERE UserId = ?) AS Permission ON DEV.device_id = Permission.deviceId " +
                "LEFT JOIN (SELECT DeviceId, SourceIp, SourcePort FROM avmediaserver AS AVM_PARENT LEFT JOIN privilege_device AS DEV_PARENT ON AVM_PARENT.DeviceId = DEV_PARENT.device_id LEFT JOIN privilege_device_group AS GRP_PARENT ON DEV_PARENT.device_group_id = GRP_PARENT.device_group_id WHERE SourceCh = '/ch0' AND (is_DVR = 1 OR is_NVR = 1)) AS PARENT ON AVM.SourceIp = PARENT.SourceIp AND AVM.SourcePort = PARENT.SourcePort " +
                "ORDER BY COALESCE(PARENT.DeviceId, DEV.device_id) + 0, CASE WHEN AVM.SourceCh = '/ch0' THEN 0 ELSE 1 END, DEV.device_id";
            ListDevice.Clear();
            foreach (DataRow dr in DA.GetInfoData(strSql, Convert.ToInt32(userId)).Tables[0].Rows)
            {
                Device dev = new Device();
                dev.DeviceId = dr["device_id"].ToString();
                dev.DeviceName = dr["device_name"].ToString();
                dev.DeviceModelName = dr["device_info"].ToString();
                dev.DeviceTotalChannels = dr["device_channels"].ToString() == "" ? "1" : dr["device_channels"].ToString();
                dev.DeviceIP = dr["SourceIp"].ToString();
                dev.DevicePort = dr["SourcePort"].ToString();
                dev.DeviceLivePerm = dr["live"].ToString() == "" ? "0" : dr["live"].ToString();
                dev.IsParent = dr["SourceCh"].ToString() == "/ch0" && (dr["is_NVR"].ToString() == "1" || dr["is_DVR"].ToString() == "1");
                dev.DeviceParentId = dr["parent_id"].ToString() == "" ? dev.DeviceId : dr["parent_id"].ToString();
                if (filter == "" || dev.DeviceName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                    ListDevice.Add(dev);
            }
        }

        private static string[] SplitList(string list)
        {
            return list.Trim() == "" ? new string[0] : list.Split(',').Select(s => s.Trim()).ToArray();
        }

        /// <summary>Each item of a comma list as a number (throws on anything else).</summary>
        private static string[] NumberList(string list)
        {
            return SplitList(list).Select(s => int.Parse(s).ToString()).ToArray();
        }
    }
}
