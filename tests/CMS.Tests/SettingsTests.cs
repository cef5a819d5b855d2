using System;
using System.IO;
using VMS;
using VMS.DB;
using Xunit;

namespace CMS.Tests
{
    /// <summary>
    /// The front end's settings file and what the window does with it: the database backup of its timer.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void TheBackupSettingsReadFromTheFileBackUpTheDatabaseWhenDue()
        {
            string db3 = LoginTests.CopyOfSampleDatabase();
            string dir = Path.GetDirectoryName(db3), file = Path.Combine(dir, FrontEndSettings.FileName);
            FrontEndSettings written = new FrontEndSettings();
            written.SysConfig.BackupFolder = Path.Combine(dir, "backup");
            written.SysConfig.BackupFrequency = "Daily";
            written.Save(file);
            SysConfigNew config = FrontEndSettings.Load(file).SysConfig;

            DataBase db = new DataBase("SQLite", db3);
            DateTime now = new DateTime(2024, 5, 6, 7, 8, 9);
            // Without a folder (the defaults) nothing is backed up.
            Assert.Null(db.BackupIfDue(new SysConfigNew(), now));
            string backup = db.BackupIfDue(config, now);
            Assert.Equal(File.ReadAllBytes(db3), File.ReadAllBytes(backup));
            Assert.Null(db.BackupIfDue(config, now.AddHours(23)));
            Assert.NotNull(db.BackupIfDue(config, now.AddDays(1).AddMinutes(1)));
            config.IsAutoBackupDB = false;
            Assert.Null(db.BackupIfDue(config, now.AddDays(5)));
            Directory.Delete(dir, true);
        }
    }
}
