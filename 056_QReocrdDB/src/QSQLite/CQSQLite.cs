using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;

namespace QSQLite
{
    /// <summary>
    /// Base of the recorder's SQLite files. Open makes the connection and leaves it open;
    /// Internal_Open takes the lock (reopening the connection if needed) and Internal_Close closes the
    /// connection and releases the lock, so that other processes can write the same file in between.
    /// </summary>
    public class CQSQLite : IDisposable
    {
        protected SQLiteConnection m_DB;
        protected object m_Lock = new object();

        public string FileName { get; private set; }

        public virtual bool Open(string filename)
        {
            Close();
            this.FileName = filename;
            SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder();
            connstr.DataSource = filename;
            connstr.Version = 3;
            // Pooled: closing a pooled connection resets the statements of readers that were not read to
            // the end, so no read lock outlives Internal_Close (other processes write the same file).
            connstr.Pooling = true;
            m_DB = new SQLiteConnection(connstr.ToString());
            try
            {
                m_DB.Open();
            }
            catch (Exception ex)
            {
                QCommon.Log.ErrorLog.WriteErrorLog(ex, "CQSQLite-Open");
                return false;
            }
            return true;
        }

        public void Close()
        {
            lock (m_Lock)
            {
                if (m_DB != null)
                {
                    m_DB.Close();
                    m_DB.Dispose();
                    m_DB = null;
                }
            }
        }

        public void Dispose()
        {
            Close();
        }

        protected void Internal_Open(bool write)
        {
            System.Threading.Monitor.Enter(m_Lock);
            if (m_DB.State != System.Data.ConnectionState.Open)
            {
                m_DB.Open();
            }
        }

        protected void Internal_Close(bool write)
        {
            try
            {
                m_DB.Close();
            }
            finally
            {
                System.Threading.Monitor.Exit(m_Lock);
            }
        }

        protected bool GetTableInfo(string table, out List<QSQLite.Define.CQTableInfo> columns)
        {
            columns = new List<QSQLite.Define.CQTableInfo>();
            using (SQLiteCommand cmd = new SQLiteCommand(string.Format("PRAGMA table_info([{0}])", table), m_DB))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    columns.Add(new QSQLite.Define.CQTableInfo(Convert.ToInt32(reader["cid"]), reader["name"].ToString(), reader["type"].ToString()));
                }
            }
            return true;
        }

        protected bool AddColumn(string table, string column, string type)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(string.Format("ALTER TABLE [{0}] ADD COLUMN [{1}] {2}", table, column, type), m_DB))
            {
                cmd.ExecuteNonQuery();
            }
            return true;
        }

        /// <summary>
        /// A time as stored in the files: 'yyyy-MM-dd HH:mm:ss', with '.fff' when ms is true.
        /// </summary>
        protected string BuildFleid(DateTime time, bool ms)
        {
            return "'" + time.ToString(ms ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo) + "'";
        }

        protected string BuildFleid(bool value)
        {
            return value ? "'1'" : "'0'";
        }

        protected string BuildFleid(int value)
        {
            return "'" + value.ToString(CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>
        /// A quoted text literal; null is stored as an empty text, since the readers call GetString.
        /// </summary>
        protected string BuildFleid(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }
    }
}
