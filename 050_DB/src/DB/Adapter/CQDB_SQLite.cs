/*
 * Implements IQDB over an SQLite database file by passing each call to one SQLite_DataAccess
 * opened on the path given to the constructor, and returns its results unchanged.
 */
using System;
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;

using DataAccessLibrary;

namespace DB.Adapter
{
	public class CQDB_SQLite : IQDB
	{
		SQLite_DataAccess m_DB = null;
		/// <summary>
		/// The file path goes straight to SQLite_DataAccess; nothing here checks it.
		/// </summary>
		public CQDB_SQLite(String file)
		{
			m_DB = new SQLite_DataAccess(file);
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
		/// Unlike the MySQL adapter, the two-argument overloads call the three-argument form with
		/// an empty port string.
		/// </summary>
		public DataSet GetRemoteInfoData(String sql, String ip)
		{
			return m_DB.GetRemoteInfoData(sql, ip, "");
		}
		public int AddRemoteInfoData(String sql, String ip)
		{
			return m_DB.AddRemoteInfoData(sql, ip, "");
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
