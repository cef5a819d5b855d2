using System;
using System.Data;

namespace VMS.DB
{
    /// <summary>
    /// The PTZ panel's reads: the selected device, the snapshot folder, the administrator of the PTZ version.
    /// </summary>
    public partial class DataBase
    {
        /// <summary>
        /// The user_level of an administrator: 1, the level of the install's own admin user (and the column's default).
        /// No other level is named anywhere.
        /// </summary>
        public const int AdminLevel = 1;

        /// <summary>
        /// The device as the PTZ panel acts on it: its name and OSD menu flag, its own group's type and stream format; its
        /// address from its direct camera row (privilege_device_camera_direct) when it has one, else from avmediaserver;
        /// its PTZ and zoom abilities from the direct row's group, else from the camera group of a recorder's channel
        /// (dvrch_group_id), else from its own group, as the joystick takes them. Null when the device or its source
        /// is missing.
        /// </summary>
        public PtzDevice GetPtzDevice(int deviceId)
        {
            PtzDevice device = null;
            Run(() =>
            {
                DataTable table = Query("SELECT PD.device_name, PD.device_group_id, PD.dvrch_group_id, PD.is_osdmenu, AVM.SourceIp, AVM.SourcePort, " +
                    "AVM.SourceCh, AVM.SourceUserId, AVM.SourceUserPw, PDG.device_group_name, PDG.is_NVR, PDG.is_DVR, PDG.ocx_format, " +
                    "D.SourceIp AS DirectIp, D.SourcePort AS DirectPort, D.SourceUserId AS DirectUser, D.SourceUserPw AS DirectPw, D.device_group_id AS DirectGroup " +
                    "FROM privilege_device AS PD JOIN avmediaserver AS AVM ON AVM.DeviceId = PD.device_id " +
                    "LEFT JOIN privilege_device_group AS PDG ON PDG.device_group_id = PD.device_group_id " +
                    "LEFT JOIN privilege_device_camera_direct AS D ON D.DeviceId = PD.device_id WHERE PD.device_id = ?", deviceId);
                if (table.Rows.Count == 0) return;
                DataRow row = table.Rows[0];
                bool direct = row["DirectIp"] != DBNull.Value;
                int channel;
                int.TryParse(row["SourceCh"].ToString().Replace("/ch", ""), out channel);
                device = new PtzDevice
                {
                    DeviceId = deviceId,
                    Name = row["device_name"].ToString(),
                    IP = row[direct ? "DirectIp" : "SourceIp"].ToString(),
                    Port = Convert.ToInt32(row[direct ? "DirectPort" : "SourcePort"]),
                    Account = row[direct ? "DirectUser" : "SourceUserId"].ToString(),
                    Password = row[direct ? "DirectPw" : "SourceUserPw"].ToString(),
                    Channel = channel,
                    GroupName = row["device_group_name"].ToString(),
                    IsNVR = PtzFlag(row["is_NVR"]),
                    IsDVR = PtzFlag(row["is_DVR"]),
                    IsOsdMenu = PtzFlag(row["is_osdmenu"]),
                    OcxFormat = row["ocx_format"].ToString(),
                };
                int group = direct ? Convert.ToInt32(row["DirectGroup"]) : Convert.ToInt32(row["dvrch_group_id"]);
                DataTable abilities = Query("SELECT is_PTZ, is_Zoom FROM privilege_device_group WHERE device_group_id = ?",
                    group > 0 ? group : Convert.ToInt32(row["device_group_id"]));
                if (abilities.Rows.Count > 0)
                {
                    device.IsPTZ = PtzFlag(abilities.Rows[0]["is_PTZ"]);
                    device.CanZoom = PtzFlag(abilities.Rows[0]["is_Zoom"]);
                }
            });
            return device;
        }

        /// <summary>
        /// Whether the password is an administrator's (AdminLevel), who may change a camera's PTZ version.
        /// </summary>
        public bool IsAdminPassword(string password)
        {
            bool found = false;
            Run(() => found = Query("SELECT user_controller_id FROM privilege_controller_user WHERE user_password = ? AND user_level = ?",
                password, AdminLevel).Rows.Count > 0);
            return found;
        }

        private static bool PtzFlag(object value)
        {
            return value != DBNull.Value && Convert.ToInt32(value) != 0;
        }
    }
}
