/*
 * Implements IQDB over MySQL by passing each query, insert and update call unchanged to one
 * MySQL_DataAccess object made in the constructor. Results come back as they are: a DataSet, an
 * int or a Boolean. Remote calls take the host and port from their own arguments.
 */
using System;
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Controls;

using DataAccessLibrary;

namespace DB.Adapter
{
	public class CQDB_MySQL : IQDB
	{
		/// <summary>
		/// Created once for each adapter and shared by every method; nothing here replaces it.
		/// </summary>
		MySQL_DataAccess m_DB = null;

		public string IP { get; set; }
		public string Port { get; set; }

		public CQDB_MySQL()
		{
			IP = "127.0.0.1";
			Port = " 3306";

			m_DB = new MySQL_DataAccess();
		}

		#region IDBQuery 成员

		public DataSet GetInfoData(String sql)
		{
			return m_DB.GetInfoData(sql);
		}
		#endregion
		#region IDBQuery 成员

		public DataSet GetRemoteInfoData(String sql, String ip, String port)
		{
			return m_DB.GetRemoteInfoData(sql, ip, port);
		}
		/// <summary>
		/// Calls the data-access layer's own two-argument overload, so that layer decides the port.
		/// </summary>
		public DataSet GetRemoteInfoData(String sql, String ip)
		{
			return m_DB.GetRemoteInfoData(sql, ip);
		}
		public int AddRemoteInfoData(String sql, String ip)
		{
			return m_DB.AddRemoteInfoData(sql, ip);
		}
		public int AddRemoteInfoData(String sql, String ip, String port)
		{
			return m_DB.AddRemoteInfoData(sql, ip, port);
		}
		public Boolean UpdateRemoteInfoData(String sql, String ip, String port)
		{
			return m_DB.UpdateRemoteInfoData(sql, ip, port);
		}
		public Boolean UpdateInfoData(String sql)
		{
			return m_DB.UpdateInfoData(sql);
		}

		#endregion
	}
}
