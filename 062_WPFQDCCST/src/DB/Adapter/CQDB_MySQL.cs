/*
 * Wraps one MySQL_DataAccess instance behind the IQDB interface, so callers can read DataSets or
 * run add, update and delete statements either on the default connection or on a server chosen by
 * IP and optional port. Each method hands its arguments to the same-named method of that instance
 * and returns its result unchanged.
 */
using System.Data;
using DataAccessLibrary;

namespace DB.Adapter
{
    public class CQDB_MySQL : IQDB
    {
        /// <summary>
        /// 資料庫資訊IP
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        /// 資料庫資訊Port
        /// </summary>
        public string Port { get; set; }
        /// <summary>
        /// Mysql facade
        /// </summary>
        private MySQL_DataAccess m_DB = null;

        /// <summary>
        /// Sets the IP and Port properties to fixed starting values and creates the facade that
        /// every method below uses, so the object can take queries as soon as it is built.
        /// </summary>
        public CQDB_MySQL()
        {
            IP = "127.0.0.1";
            Port = " 3306";
            m_DB = new MySQL_DataAccess();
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
            // With no port given, the port choice stays with the two-argument overload of
            // MySQL_DataAccess.
            return m_DB.GetRemoteInfoData(sql, ip);
        }

        /// <summary>
        /// 對指定IP的Server上指定之資料庫與數據表做增加、更新或刪除(Default MYSQL Port Num 3306)
        /// </summary>
        public int AddRemoteInfoData(string sql, string ip)
        {
            return m_DB.AddRemoteInfoData(sql, ip);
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
