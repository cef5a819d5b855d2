using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DataAccessLibrary;

namespace VMS.DB
{
    /// <summary>
    /// The recording server's address (record_remote) and the folder and drives it records on (record_function,
    /// record_overwrite), the backup folder of the playback (remote_setting), the event types (trigger_type), and the
    /// automatic backup of the database itself.
    /// </summary>
    public partial class DataBase
    {
        /// <summary>
        /// The recording server's HTTP address; 127.0.0.1:33333 without a row, as the recorder takes it.
        /// </summary>
        public void GetRecordServer(out string ip, out int port)
        {
            string a = "127.0.0.1";
            int p = 33333;
            Run(() =>
            {
                DataTable table = Query("SELECT ip, port FROM record_remote");
                if (table.Rows.Count == 0) return;
                a = table.Rows[0]["ip"].ToString();
                p = Convert.ToInt32(table.Rows[0]["port"]);
            });
            ip = a;
            port = p;
        }

        public string GetBackupPath()
        {
            return One("SELECT backup_path FROM remote_setting");
        }

        /// <summary>
        /// The folder under which the recorder keeps its recordings (its RecordDB folder); "" for the one beside it.
        /// </summary>
        public string GetRecordFolder()
        {
            return One("SELECT record_folder FROM record_function");
        }

        public bool SetRecordFolder(string folder)
        {
            return Update("UPDATE record_function SET record_folder = ?", folder);
        }

        /// <summary>
        /// The drives ("C:\") whose oldest recordings the recorder may overwrite.
        /// </summary>
        public List<string> GetOverwriteDrives()
        {
            List<string> drives = new List<string>();
            Run(() => drives = Query("SELECT drive FROM record_overwrite").Rows.Cast<DataRow>().Select(x => x["drive"].ToString()).ToList());
            return drives;
        }

        public bool SetOverwriteDrives(List<string> drives)
        {
            bool ok = Update("DELETE FROM record_overwrite");
            foreach (string drive in drives)
                ok &= Update("INSERT INTO record_overwrite (drive) VALUES (?)", drive);
            return ok;
        }

        /// <summary>
        /// The event types (trigger_type: rowid, trigger_name).
        /// </summary>
        public List<TriggerInfo> GetTriggerTypes()
        {
            List<TriggerInfo> types = new List<TriggerInfo>();
            Run(() =>
            {
                foreach (DataRow row in Query("SELECT rowid, trigger_name FROM trigger_type ORDER BY rowid").Rows)
                    types.Add(new TriggerInfo(Convert.ToInt32(row["rowid"]), row["trigger_name"].ToString(), null));
            });
            return types;
        }

        /// <summary>
        /// The automatic backup of the database (SysConfigNew IsAutoBackupDB, BackupFolder, BackupFrequency Daily,
        /// Weekly or Monthly): when no backup in the folder is newer than the frequency, a new one is made there, a
        /// copy of the db3 (avm600system_&lt;time&gt;.db3) or the MySQL server's dump (DB_&lt;time&gt;.sql). The file made,
        /// else null (off, no folder, not due, failed).
        /// </summary>
        public string BackupIfDue(SysConfigNew config, DateTime now)
        {
            if (!config.IsAutoBackupDB || string.IsNullOrEmpty(config.BackupFolder)) return null;
            int days = config.BackupFrequency == "Daily" ? 1 : config.BackupFrequency == "Monthly" ? 30 : 7;
            bool mysql = DbType.Contains("MySQL");
            if (Directory.Exists(config.BackupFolder) && Directory.GetFiles(config.BackupFolder, mysql ? "DB_*.sql" : "avm600system_*.db3")
                .Any(x => File.GetLastWriteTime(x) > now.AddDays(-days)))
                return null;
            string file = null;
            Run(() =>
            {
                Directory.CreateDirectory(config.BackupFolder);
                if (mysql)
                {
                    // The dump logs into logs\ of the working folder.
                    Directory.CreateDirectory("logs");
                    string name;
                    MySQL_DataAccess server = m_Path == "" ? new MySQL_DataAccess() : new MySQL_DataAccess(m_Path);
                    if (!server.BackupDB(config.BackupFolder.TrimEnd('\\') + "\\", out file, out name)) file = null;
                    return;
                }
                string copy = Path.Combine(config.BackupFolder, "avm600system_" + now.ToString("yyyyMMddHHmmss") + ".db3");
                File.Copy(m_Path == "" ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "avm600system.db3") : m_Path, copy);
                File.SetLastWriteTime(copy, now);
                file = copy;
            });
            return file;
        }
    }
}
