using System;
using System.Data;
using DataAccessLibrary;

#if QEAGLEEYESPLAYBACK
namespace QEagleEyesPlayback.DB.Adapter
#else
namespace DB.Adapter
#endif
{
    /// <summary>
    /// An IQDB that passes every call straight through to MySQL_DataAccess.
    /// </summary>
    public class CQDB_MySQL :  IQDB 
    {
        public String IP { get; set; }
        public String Port { get; set; }

        private MySQL_DataAccess m_DB;

        public CQDB_MySQL()
        {
            IP = "127.0.0.1";
            // The stored value has a leading space. Nothing in this class reads IP or Port, since
            // the remote calls take their own ip and port.
            Port = " 3306";
            m_DB = new MySQL_DataAccess();
        }
        public DataSet GetInfoData(String sql)
        {
            return m_DB.GetInfoData(sql);
        }

        public DataSet GetRemoteInfoData(String sql, String ip, String port)
        {
            return m_DB.GetRemoteInfoData(sql, ip, port);
        }

        public DataSet GetRemoteInfoData(String sql, String ip)
        {
            return m_DB.GetRemoteInfoData(sql, ip);
        }

        public int AddRemoteInfoData(String sql, String ip)
        {
            return m_DB.AddRemoteInfoData(sql, ip);
        }
        public int AddRemoteInfoData(String sql, String ip,String port)
        {
            return m_DB.AddRemoteInfoData(sql, ip,port);
        }

        public bool UpdateRemoteInfoData(String sql, String ip, String port)
        {

            return m_DB.UpdateRemoteInfoData(sql, ip,port);
        }

        public bool UpdateInfoData(String sql)
        {
            return m_DB.UpdateInfoData(sql);
        }
    }
}
