using System;
using System.IO;
using VMS.DB;
using Xunit;

namespace CMS.Tests
{
    /// <summary>
    /// The front end's login, through its database class on a copy of the shipped CMS database.
    /// </summary>
    public class LoginTests
    {
        public static string CopyOfSampleDatabase()
        {
            string dir = Path.Combine(Path.GetTempPath(), "CMSTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string db3 = Path.Combine(dir, "avm600system.db3");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "avm600system.db3"), db3);
            return db3;
        }

        [Fact]
        public void TheNamedUserLogsInAndAWrongPasswordOrNameIsRefused()
        {
            DataBase db = new DataBase("SQLite", CopyOfSampleDatabase());
            int id, level, layout;
            Assert.True(db.Login("admin", "admin", out id, out level, out layout));
            Assert.Equal(1, id);
            Assert.Equal(4, layout);
            Assert.False(db.Login("admin", "wrong", out id, out level, out layout));
            Assert.Equal(0, id);
            Assert.False(db.Login("nobody", "admin", out id, out level, out layout));
            // A value is a parameter, never SQL.
            Assert.False(db.Login("admin' OR '1'='1", "x' OR '1'='1", out id, out level, out layout));
        }
    }
}
