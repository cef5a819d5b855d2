using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using DataAccessLibrary;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>
    /// DataAccessLibrary on both backends: SQLite on a copy of the shipped avm600system.db3, MySQL on this machine's
    /// MariaDB as db/setup-mariadb.sh sets it up (ODBC and MySql.Data, config MainControlPanel.exe.config).
    /// </summary>
    public class DataAccessTests
    {
        private static readonly string BaseDir = Path.GetDirectoryName(typeof(DataAccessTests).Assembly.Location);
        private static readonly string Config = Path.Combine(BaseDir, "MainControlPanel.exe.config");

        private static DataAccessLibrary.DataAccess Open(string backend)
        {
            if (backend == "MySQL") return new DataAccessLibrary.DataAccess("MySQL", Config);
            return new DataAccessLibrary.DataAccess("SQLite", CopyDb3());
        }

        private static string CopyDb3()
        {
            string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");
            File.Copy(Path.Combine(BaseDir, "avm600system.db3"), copy);
            return copy;
        }

        private static int Count(DataAccessLibrary.DataAccess da, string where)
        {
            return Convert.ToInt32(da.GetInfoData("SELECT COUNT(*) FROM nvr_camera_mapping WHERE " + where).Tables["Clerks"].Rows[0][0]);
        }

        [Theory, InlineData("SQLite"), InlineData("MySQL")]
        public void GetInfoData_ReadsTheSampleCameras(string backend)
        {
            var da = Open(backend);
            DataTable dt = da.GetInfoData("SELECT * FROM nvr_camera_mapping AS A LEFT JOIN avmediaserver AS D ON A.device_id = D.DeviceId WHERE A.nvr_id='1' ORDER BY A.rowid ASC LIMIT 0, 2").Tables["Clerks"];
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("127.0.0.1", dt.Rows[1]["SourceIp"].ToString());
            Assert.Equal("/ch2", dt.Rows[1]["SourceCh"].ToString());
            // A failed query still answers a DataSet, with no table.
            Assert.Empty(da.GetInfoData("SELECT * FROM no_such_table").Tables);
        }

        [Theory, InlineData("SQLite"), InlineData("MySQL")]
        public void UpdateInfoData_WritesAndReportsFailure(string backend)
        {
            var da = Open(backend);
            Assert.True(da.UpdateInfoData("UPDATE selections SET ptz='1'"));
            Assert.Equal("1", da.GetInfoData("SELECT ptz FROM selections").Tables[0].Rows[0][0].ToString());
            Assert.True(da.UpdateInfoData("UPDATE selections SET ptz='0'"));
            Assert.False(da.UpdateInfoData("UPDATE no_such_table SET ptz='0'"));
        }

        [Theory, InlineData("SQLite"), InlineData("MySQL")]
        public void AddInfoData_InsertsAndReturnsTheNewId(string backend)
        {
            var da = Open(backend);
            int id = da.AddInfoData("INSERT INTO av_status_log (device_id, device_name) VALUES (1, 'add test')");
            DataTable dt = da.GetInfoData("SELECT rowid FROM av_status_log WHERE device_name = 'add test'").Tables[0];
            Assert.Single(dt.Rows);
            Assert.Equal(Convert.ToInt32(dt.Rows[0][0]), id);
            da.UpdateInfoData("DELETE FROM av_status_log WHERE device_name = 'add test'");
        }

        [Theory, InlineData("SQLite"), InlineData("MySQL")]
        public void ParameterisedForms_BindTheirValuesInOrder(string backend)
        {
            var da = Open(backend);
            int id = da.AddInfoData("INSERT INTO av_status_log (device_id, device_name) VALUES (?, ?)", 1, "it's bound");
            Assert.True(da.UpdateInfoData("UPDATE av_status_log SET device_id = ? WHERE device_name = ?", 2, "it's bound"));
            DataTable dt = da.GetInfoData("SELECT rowid, device_id FROM av_status_log WHERE device_name = ?", "it's bound").Tables[0];
            Assert.Equal("2", dt.Rows[0]["device_id"].ToString());
            Assert.Equal(Convert.ToInt32(dt.Rows[0]["rowid"]), id);
            Assert.False(da.UpdateInfoData("DELETE FROM no_such_table WHERE device_name = ?", "x"));
            da.UpdateInfoData("DELETE FROM av_status_log WHERE device_name = ?", "it's bound");
        }

        [Theory, InlineData("SQLite"), InlineData("MySQL")]
        public void Batch_RunsInOneTransaction(string backend)
        {
            var da = Open(backend);
            var batch = new List<string> { "INSERT INTO nvr_camera_mapping (nvr_id, device_id) VALUES (99, 1)", "INSERT INTO nvr_camera_mapping (nvr_id, device_id) VALUES (99, 2)" };
            Assert.False(da.AddBatchInfoData(new List<string>(batch) { "INSERT INTO no_such_table VALUES (1)" }));
            Assert.Equal(0, Count(da, "nvr_id = 99"));
            Assert.True(da.AddBatchInfoData(batch));
            Assert.Equal(2, Count(da, "nvr_id = 99"));
            Assert.True(da.UpdateBatchInfoData(new List<string> { "UPDATE nvr_camera_mapping SET nvr_id = 98 WHERE nvr_id = 99", "DELETE FROM nvr_camera_mapping WHERE nvr_id = 98" }));
            Assert.Equal(0, Count(da, "nvr_id IN (98, 99)"));
        }

        [Theory, InlineData("SQLite"), InlineData("MySQL")]
        public void RemoteVariants_WorkAgainstThisMachine(string backend)
        {
            var da = Open(backend);
            Assert.Equal(7, da.GetRemoteInfoData("SELECT * FROM avmediaserver", "127.0.0.1", "3306").Tables[0].Rows.Count);
            Assert.True(da.UpdateRemoteInfoData("UPDATE selections SET deviceId='2'", "127.0.0.1", "3306"));
            Assert.True(da.AddRemoteBatchInfoData(new List<string> { "INSERT INTO nvr_camera_mapping (nvr_id, device_id) VALUES (97, 1)" }, "127.0.0.1", "3306"));
            Assert.True(da.UpdateRemoteBatchInfoData(new List<string> { "DELETE FROM nvr_camera_mapping WHERE nvr_id = 97" }, "127.0.0.1", "3306"));
            int id = da.AddRemoteInfoData("INSERT INTO av_status_log (device_name) VALUES ('remote test')", "127.0.0.1", "3306");
            Assert.True(id > 0);
            Assert.Equal("2", da.GetInfoData("SELECT deviceid FROM selections").Tables[0].Rows[0][0].ToString());
            da.UpdateInfoData("DELETE FROM av_status_log WHERE device_name = 'remote test'");
            da.UpdateInfoData("UPDATE selections SET deviceId='0'");
        }

        [Fact]
        public void RemoteConnections_GoToTheServerAsked()
        {
            var my = new MySQL_DataAccess(Config);
            Assert.NotNull(my.GetRemoteInfoData("SELECT * FROM selections", "127.0.0.1", "3306"));
            Assert.True(my.UpdateRemoteInfoData("UPDATE selections SET ptz='0'", "127.0.0.1", "3306"));
            Assert.NotEqual(0, my.AddRemoteInfoData("INSERT INTO av_status_log (device_name) VALUES ('slip test')", "127.0.0.1", "3306"));
            // Nothing listens on port 1: a connection kept for the first server must not answer for it.
            Assert.Null(my.GetRemoteInfoData("SELECT * FROM selections", "127.0.0.1", "1"));
            Assert.False(my.UpdateRemoteInfoData("UPDATE selections SET ptz='0'", "127.0.0.1", "1"));
            Assert.Equal(0, my.AddRemoteInfoData("INSERT INTO av_status_log (device_name) VALUES ('slip test')", "127.0.0.1", "1"));
            Assert.Single(my.GetInfoData("SELECT * FROM av_status_log WHERE device_name = 'slip test'").Tables[0].Rows);
            my.UpdateInfoData("DELETE FROM av_status_log WHERE device_name = 'slip test'");
        }

        [Fact]
        public void DefaultPaths_FindTheShippedFilesBesideTheProgram()
        {
            // A program's base directory ends with a separator, the test runner's does not: look from one that does.
            AppDomain program = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = BaseDir + Path.DirectorySeparatorChar });
            try
            {
                program.DoCallBack(OpenWithDefaultPaths);
                Assert.Equal("7 devices in avm600system", program.GetData("result"));
            }
            finally
            {
                AppDomain.Unload(program);
            }
        }

        private static void OpenWithDefaultPaths()
        {
            int devices = new SQLite_DataAccess().GetInfoData("SELECT * FROM privilege_device").Tables[0].Rows.Count;
            var my = new MySQL_DataAccess();
            AppDomain.CurrentDomain.SetData("result", devices + " devices in " + my.GetInfoData("SELECT DATABASE()").Tables[0].Rows[0][0]);
        }

        [Fact]
        public void ShippedDb3_OpensWithItsPasswordAndNotWithout()
        {
            string db3 = CopyDb3();
            Assert.Equal(7, new SQLite_DataAccess(db3).GetInfoData("SELECT * FROM avmediaserver").Tables[0].Rows.Count);
            using (var con = new SQLiteConnection("Data Source=" + db3 + "; Version=3;"))
            {
                con.Open();
                Assert.Throws<SQLiteException>(() => new SQLiteCommand("SELECT deviceid FROM selections", con).ExecuteScalar());
            }
        }

        [Fact]
        public void ConfigValues_RoundTripEncrypted()
        {
            var my = new MySQL_DataAccess(Config);
            string cipher = my.EncryptString("avm600system");
            Assert.NotEqual("avm600system", cipher);
            Assert.Equal("avm600system", my.DecryptString(cipher));
            Assert.Equal("", my.DecryptString(""));
            Assert.Equal(cipher, my.config.AppSettings.Settings["Database"].Value);
        }

        [Fact]
        public void MySqlBackup_ExportsForSQLiteAndImportsBack()
        {
            var my = new MySQL_DataAccess(Config);
            string dataDump = Path.GetTempFileName(), fullDump = Path.GetTempFileName();
            Assert.True(my.ExportSQLFile(dataDump, new List<string> { "avmediaserver" }));
            var lite = new SQLite_DataAccess(CopyDb3());
            lite.ClearTables(new List<string> { "avmediaserver" });
            Assert.True(lite.SyncFromMySQL(dataDump));
            Assert.Equal(7, lite.GetInfoData("SELECT * FROM avmediaserver").Tables[0].Rows.Count);
            Assert.True(my.ExportSQLFile(fullDump));
            Assert.True(my.ImportSQLFile(fullDump));
            Assert.Equal(7, my.GetInfoData("SELECT * FROM avmediaserver").Tables[0].Rows.Count);
        }

        [Fact]
        public void CreateCSVFile_WritesEveryValueWholeAndUrlEncoded()
        {
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("City");
            table.Rows.Add("Gate 1", "Café");
            string file = Path.GetTempFileName();
            new MySQL_DataAccess(Config).CreateCSVFile(table, file);
            Assert.Equal(new[] { "Name,City", "Gate+1,Caf%c3%a9" }, File.ReadAllLines(file));
        }
    }

    /// <summary>
    /// MySQL_DataAccess's recovery and import in a program folder of their own. Under Mono their fixed Windows paths
    /// ("C:\Program Files (x86)\...") name folders under the working directory, which these tests set.
    /// </summary>
    [Collection("WorkingDirectory")]
    public class MySQLMaintenanceTests
    {
        private static readonly string Config = Path.Combine(Path.GetDirectoryName(typeof(MySQLMaintenanceTests).Assembly.Location), "MainControlPanel.exe.config");

        private static void InProgramFolder(Action<string> test)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "logs"));
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                test(folder);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void RecoveryDB_WithNoBackupKeepsTheLiveFiles()
        {
            InProgramFolder(folder =>
            {
                string live = Path.Combine(folder, "C:", "Program Files (x86)", "MySQL", "MySQL Server 5.0", "data", "avm600system");
                Directory.CreateDirectory(live);
                File.WriteAllText(Path.Combine(live, "avmediaserver.frm"), "");
                new MySQL_DataAccess(Config).RecoveryDB();
                Assert.True(File.Exists(Path.Combine(live, "avmediaserver.frm")));
            });
        }

        [Fact]
        public void ImportDB_RunsTheClientOnce()
        {
            InProgramFolder(folder =>
            {
                // A mysql.exe that counts its runs. Mono looks it up by its whole name and starts it with its
                // backslashes as folders: a link at each.
                File.WriteAllText("mysql.sh", "#!/bin/sh\necho run >> runs.txt\n");
                Process.Start("chmod", "+x mysql.sh").WaitForExit();
                Directory.CreateDirectory(Path.Combine(folder, "C:", "Program Files (x86)", "MySQL", "MySQL Server 5.0", "bin"));
                foreach (string exe in new[] { @"C:\Program Files (x86)\MySQL\MySQL Server 5.0\bin\mysql.exe", "C:/Program Files (x86)/MySQL/MySQL Server 5.0/bin/mysql.exe" })
                    Process.Start("ln", "-s \"" + Path.Combine(folder, "mysql.sh") + "\" \"" + exe + "\"").WaitForExit();
                Assert.Equal(0, new MySQL_DataAccess(Config).ImportDB("dump.sql"));
                Assert.Single(File.ReadAllLines("runs.txt"));
            });
        }
    }
}
