using System.Collections.Generic;
using System.Linq;
using DataAccessLibrary;
using VMS;
using VMS.DB;
using Xunit;

namespace CMS.Tests
{
    /// <summary>
    /// The user tab's users, rights and user groups, through the database class on a copy of the shipped CMS database.
    /// </summary>
    public class UserTests
    {
        [Fact]
        public void AUserAddedToAGroupHasEveryRightAndAChangedRightIsStored()
        {
            string db3 = LoginTests.CopyOfSampleDatabase();
            DataBase db = new DataBase("SQLite", db3);
            int group = db.AddUserGroup("Operators");
            int user = db.AddUser("User1", group);
            Assert.Equal(new[] { "User1" }, db.GetUsers(group).Select(u => u.LoginName));
            Assert.True(db.UserNameTaken("User1", 0));

            List<PermissionRow> rights = db.GetPermissions(user);
            Assert.Equal(new[] { 1, 2, 11, 12, 13, 14, 15 }, rights.Select(r => r.DeviceId));
            Assert.All(rights, r => Assert.True(r.Live && r.Playback && r.Record));
            // The check box's change is stored at once.
            rights[1].Playback = false;
            PermissionRow camera2 = db.GetPermissions(user)[1];
            Assert.Equal(new[] { true, false, true }, new[] { camera2.Live, camera2.Playback, camera2.Record });
            // A device the user has no row for gets one with only the right given.
            new SQLite_DataAccess(db3).UpdateInfoData("DELETE FROM privilege_user_device_permission WHERE UserId = ? AND deviceId = 15", user);
            Assert.False(db.GetPermissions(user)[6].Live);
            db.GetPermissions(user)[6].Live = true;
            PermissionRow camera15 = db.GetPermissions(user)[6];
            Assert.Equal(new[] { true, false, false }, new[] { camera15.Live, camera15.Playback, camera15.Record });
            // Another user's rights are not touched.
            Assert.True(db.GetPermissions(1)[1].Playback);

            // Its login as edited.
            Assert.True(db.UpdateUserLogin(user, "operator", "pw"));
            int id, level, layout;
            Assert.True(db.Login("operator", "pw", out id, out level, out layout));
            Assert.Equal(user, id);
            // Renamed with the password box left empty: the password stays.
            Assert.True(db.UpdateUserLogin(user, "guard", ""));
            Assert.True(db.Login("guard", "pw", out id, out level, out layout));

            Assert.True(db.DeleteUser(user));
            Assert.Empty(db.GetUsers(group));
            Assert.All(db.GetPermissions(user), r => Assert.False(r.Live || r.Playback || r.Record));
        }

        [Fact]
        public void AUserGroupIsMadeRenamedAndDeletedAndItsUsersStay()
        {
            DataBase db = new DataBase("SQLite", LoginTests.CopyOfSampleDatabase());
            int group = db.AddUserGroup("User Group 1");
            Assert.True(db.RenameUserGroup(group, "Guards"));
            Assert.Equal(new[] { "Guards" }, db.GetUserGroups().Select(g => g.Name));
            int user = db.AddUser("guard", group);

            Assert.True(db.DeleteUserGroup(group));
            Assert.Empty(db.GetUserGroups());
            Assert.Empty(db.GetUsers(group));
            Assert.Equal(new[] { 1, user }, db.GetUsers(0).Select(u => u.UserId));
        }
    }
}
