using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using DataAccessLibrary;

namespace VMS.DB
{
    /// <summary>
    /// The front end's side of the CMS database: users and login, devices, groups, layouts, permissions, events and the
    /// shared selection row. The CMS's convention picks the engine: MySQL (the server of MainControlPanel.exe.config
    /// beside the program) when a file "dbclass" in the working folder names it, else avm600system.db3 beside the
    /// program. The selection row that 001, 002 and 030 read from the local db3 whatever the engine is also written
    /// there in MySQL mode. Every query runs under one lock, and a failed one returns false (or an empty result).
    /// </summary>
    public partial class DataBase
    {
        private readonly object m_Lock = new object();
        private readonly DataAccess m_DB;
        private readonly DataAccess m_Local;
        private readonly string m_Path;

        /// <summary>
        /// "SQLite" or "MySQL": also the dbType argument of the programs the front end starts.
        /// </summary>
        public string DbType { get; private set; }

        /// <summary>
        /// The engine that the file dbclass in the working folder names.
        /// </summary>
        public static string ReadDbClass()
        {
            return File.Exists("dbclass") && File.ReadAllText("dbclass").Contains("MySQL") ? "MySQL" : "SQLite";
        }

        public DataBase() : this(ReadDbClass(), "")
        {
        }

        /// <summary>
        /// dbPath: the db3 file (SQLite) or the config file (MySQL); "" for the one beside the program.
        /// </summary>
        public DataBase(string dbType, string dbPath)
        {
            DbType = dbType;
            m_Path = dbPath;
            m_DB = new DataAccess(dbType, dbPath);
            if (dbType.Contains("MySQL"))
                m_Local = new DataAccess("SQLite", "");
        }

        /// <summary>
        /// The user of that name and password (privilege_controller_user, compared as stored): id, level and current
        /// layout; false when none matches or the database fails.
        /// </summary>
        public bool Login(string name, string password, out int userId, out int level, out int layout)
        {
            int id = 0, lv = 0, lay = 0;
            bool found = false;
            Run(() =>
            {
                DataTable table = Query("SELECT user_controller_id, user_level, layoutchannels FROM privilege_controller_user WHERE user_name = ? AND user_password = ?", name, password);
                if (table.Rows.Count == 0) return;
                id = Convert.ToInt32(table.Rows[0]["user_controller_id"]);
                lv = Convert.ToInt32(table.Rows[0]["user_level"]);
                lay = Convert.ToInt32(table.Rows[0]["layoutchannels"]);
                found = true;
            });
            userId = id;
            level = lv;
            layout = lay;
            return found;
        }

        /// <summary>
        /// Sets one column of the shared selection row (ptz, deviceid, mousehover, ...), in the local db3 too in MySQL
        /// mode.
        /// </summary>
        public bool SetSelection(string column, int value)
        {
            string sql = "UPDATE selections SET " + column + " = ?";
            bool ok = Update(sql, value);
            if (m_Local != null)
                Run(() => m_Local.UpdateInfoData(sql, value));
            return ok;
        }

        private bool Update(string sql, params object[] values)
        {
            bool ok = false;
            Run(() => ok = m_DB.UpdateInfoData(sql, values));
            return ok;
        }

        private int Add(string sql, params object[] values)
        {
            int id = 0;
            Run(() => id = m_DB.AddInfoData(sql, values));
            return id;
        }

        /// <summary>
        /// The first column of the first row, as text; "" when there is none or the query fails.
        /// </summary>
        private string One(string sql, params object[] values)
        {
            string value = "";
            Run(() =>
            {
                DataTable table = Query(sql, values);
                if (table.Rows.Count > 0) value = table.Rows[0][0].ToString();
            });
            return value;
        }

        private DataTable Query(string sql, params object[] values)
        {
            return m_DB.GetInfoData(sql, values).Tables[0];
        }

        private bool Run(Action action)
        {
            lock (m_Lock)
            {
                try
                {
                    action();
                    return true;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("CMS DataBase " + ex.Message);
                    return false;
                }
            }
        }
    }
}
