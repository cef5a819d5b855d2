/*
 * Wraps a SQLite_DataAccess instance, opened on the file given to the constructor, behind the same
 * IQDB interface as the MySQL adapter, forwarding each call and returning its result unchanged.
 * Unlike that adapter, the two-argument remote methods call the three-argument methods and pass an
 * empty string as the port.
 */
using System.Data;
using DataAccessLibrary;

namespace DB.Adapter
{
    public class CQDB_SQLite : IQDB
    {
        /// <summary>
        /// SQLite facade
        /// </summary>
        private SQLite_DataAccess m_DB = null;

        /// <summary>
        /// The file path goes straight to SQLite_DataAccess, and m_DB is set only here, so every
        /// query runs through this one facade.
        /// </summary>
        public CQDB_SQLite(string file)
        {
            m_DB = new SQLite_DataAccess(file);
        }

        /// <summary>
        /// 目前使用中的後台Server請求資料庫之資訊
        /// </summary>
        public DataSet GetInfoData(string sql)
        {
            return m_DB.GetInfoData(sql);
        }

        public DataSet GetInfoData(string sql, params object[] values)
        {
            return m_DB.GetInfoData(sql, values);
        }

        /// <summary>
        /// 遠端抓指定的Server請求資料庫之資訊指令
        /// </summary>
        public DataSet GetRemoteInfoData(string sql, string ip, string port)
        {
            return m_DB.GetRemoteInfoData(sql, ip, port);
        }

        /// <summary>
        /// 遠端抓指定的Server請求資料庫之資訊指令
        /// </summary>
        public DataSet GetRemoteInfoData(string sql, string ip)
        {
            return m_DB.GetRemoteInfoData(sql, ip, "");
        }

        /// <summary>
        /// 對指定IP的Server上指定之資料庫與數據表做增加、更新或刪除
        /// </summary>
        public int AddRemoteInfoData(string sql, string ip)
        {
            return m_DB.AddRemoteInfoData(sql, ip,"");
        }

        /// <summary>
        /// 對指定IP的Server上指定之資料庫與數據表做增加、更新或刪除
        /// </summary>
        public int AddRemoteInfoData(string sql, string ip, string port)
        {
            return m_DB.AddRemoteInfoData(sql, ip, port);
        }
    }
}
