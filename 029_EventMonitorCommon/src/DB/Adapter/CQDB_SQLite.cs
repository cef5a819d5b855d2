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
    /// An IQDB over SQLite_DataAccess that opens the given database file.
    /// </summary>
    public class CQDB_SQLite : IQDB 
    {
        private SQLite_DataAccess m_DB;

        public CQDB_SQLite(String file)
        {
            m_DB = new SQLite_DataAccess(file);
        }
        public DataSet GetInfoData(String sql)
        {
            return m_DB.GetInfoData(sql);
        }

        public DataSet GetRemoteInfoData(String sql, String ip, String port)
        {
            return m_DB.GetRemoteInfoData(sql, ip,port);
        }

        public DataSet GetRemoteInfoData(String sql, String ip)
        {
            // The overloads without a port pass an empty string instead.
            return m_DB.GetRemoteInfoData(sql, ip, "");
        }

        public int AddRemoteInfoData(String sql, String ip)
        {
            return m_DB.AddRemoteInfoData(sql, ip,"");
        }
        public int AddRemoteInfoData(String sql, String ip ,String port)
        {
            return m_DB.AddRemoteInfoData(sql, ip, port);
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
