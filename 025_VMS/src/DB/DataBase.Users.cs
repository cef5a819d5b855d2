using System;
using System.Collections.Generic;
using System.Data;

namespace VMS.DB
{
    /// <summary>
    /// The user tab's side: user groups (privilege_user_group), their users (privilege_controller_user) and each
    /// user's rights on the devices (privilege_user_device_permission).
    /// </summary>
    public partial class DataBase
    {
        public List<UserGroup> GetUserGroups()
        {
            List<UserGroup> groups = new List<UserGroup>();
            Run(() =>
            {
                foreach (DataRow row in Query("SELECT user_group_id, user_group_name FROM privilege_user_group ORDER BY user_group_id").Rows)
                    groups.Add(new UserGroup { Id = Convert.ToInt32(row["user_group_id"]), Name = row["user_group_name"].ToString() });
            });
            return groups;
        }

        /// <summary>
        /// The new group's id; 0 when it could not be added.
        /// </summary>
        public int AddUserGroup(string name)
        {
            return Add("INSERT INTO privilege_user_group (user_group_name) VALUES (?)", name);
        }

        public bool RenameUserGroup(int groupId, string name)
        {
            return Update("UPDATE privilege_user_group SET user_group_name = ? WHERE user_group_id = ?", name, groupId);
        }

        /// <summary>
        /// Deletes the group; its users stay, in no group.
        /// </summary>
        public bool DeleteUserGroup(int groupId)
        {
            return Update("UPDATE privilege_controller_user SET user_group_id = 0 WHERE user_group_id = ?", groupId)
                && Update("DELETE FROM privilege_user_group WHERE user_group_id = ?", groupId);
        }

        public List<UserRow> GetUsers(int groupId)
        {
            List<UserRow> users = new List<UserRow>();
            Run(() =>
            {
                foreach (DataRow row in Query("SELECT user_controller_id, user_name, user_level FROM privilege_controller_user WHERE user_group_id = ? ORDER BY user_controller_id", groupId).Rows)
                    users.Add(new UserRow { UserId = Convert.ToInt32(row["user_controller_id"]), LoginName = row["user_name"].ToString(),
                        UserName = row["user_name"].ToString(), UserType = Convert.ToInt32(row["user_level"]) });
            });
            return users;
        }

        /// <summary>
        /// Adds a user to the group, with the default OSD settings and every right on every device, as a new device
        /// gives every user; the new user's id, 0 when it could not be added.
        /// </summary>
        public int AddUser(string name, int groupId)
        {
            int id = Add("INSERT INTO privilege_controller_user (user_name, user_group_id) VALUES (?, ?)", name, groupId);
            if (id == 0) return 0;
            Update("INSERT INTO display_config (user_id) VALUES (?)", id);
            Update("INSERT INTO privilege_user_device_permission (UserId, deviceId, live, playback, backup, record) SELECT ?, device_id, 1, 1, 1, 1 FROM privilege_device", id);
            return id;
        }

        /// <summary>
        /// Whether another user than userId logs in by that name.
        /// </summary>
        public bool UserNameTaken(string name, int userId)
        {
            bool taken = false;
            Run(() => taken = Query("SELECT user_controller_id FROM privilege_controller_user WHERE user_name = ? AND user_controller_id <> ?", name, userId).Rows.Count > 0);
            return taken;
        }

        /// <summary>
        /// The user's login name, and the password where one is typed: an empty one keeps the stored password.
        /// </summary>
        public bool UpdateUserLogin(int userId, string name, string password)
        {
            if (password == "")
                return Update("UPDATE privilege_controller_user SET user_name = ? WHERE user_controller_id = ?", name, userId);
            return Update("UPDATE privilege_controller_user SET user_name = ?, user_password = ? WHERE user_controller_id = ?", name, password, userId);
        }

        /// <summary>
        /// Deletes the user with its rights, OSD settings and live layouts.
        /// </summary>
        public bool DeleteUser(int userId)
        {
            return Update("DELETE FROM privilege_user_device_permission WHERE UserId = ?", userId)
                && Update("DELETE FROM display_config WHERE user_id = ?", userId)
                && Update("DELETE FROM device_live WHERE user_id = ?", userId)
                && Update("DELETE FROM privilege_controller_user WHERE user_controller_id = ?", userId);
        }

        /// <summary>
        /// Every device with the user's rights on it (none where the user has no row).
        /// </summary>
        public List<PermissionRow> GetPermissions(int userId)
        {
            List<PermissionRow> rows = new List<PermissionRow>();
            Run(() =>
            {
                DataTable table = Query("SELECT PD.device_id, PD.device_name, AVM.SourceIp, P.live, P.playback, P.record FROM privilege_device AS PD " +
                    "LEFT JOIN avmediaserver AS AVM ON AVM.DeviceId = PD.device_id " +
                    "LEFT JOIN privilege_user_device_permission AS P ON P.deviceId = PD.device_id AND P.UserId = ? ORDER BY PD.device_id", userId);
                foreach (DataRow row in table.Rows)
                    rows.Add(new PermissionRow(this, userId, Convert.ToInt32(row["device_id"]), Right(row["live"]), Right(row["playback"]), Right(row["record"]))
                        { DeviceName = row["device_name"].ToString(), IPAddress = row["SourceIp"].ToString() });
            });
            return rows;
        }

        /// <summary>
        /// Stores one right (live, playback or record) of the user on the device; a missing row is added with no rights.
        /// </summary>
        public bool SetPermission(int userId, int deviceId, string right, bool value)
        {
            bool exists = false;
            Run(() => exists = Query("SELECT UserId FROM privilege_user_device_permission WHERE UserId = ? AND deviceId = ?", userId, deviceId).Rows.Count > 0);
            if (!exists)
                Update("INSERT INTO privilege_user_device_permission (UserId, deviceId, live, playback, backup, record) VALUES (?, ?, 0, 0, 0, 0)", userId, deviceId);
            return Update("UPDATE privilege_user_device_permission SET " + right + " = ? WHERE UserId = ? AND deviceId = ?", value ? 1 : 0, userId, deviceId);
        }

        private static bool Right(object value)
        {
            return value != DBNull.Value && Convert.ToInt32(value) != 0;
        }
    }
}
