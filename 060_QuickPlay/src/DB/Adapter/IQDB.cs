/*
 * Declares the data access contract: GetInfoData queries the local database, and the remote
 * methods take an ip and optional port to query, insert or update through an SQL string.
 */
using System.Data;

namespace DB.Adapter
{
    public interface IQDB
    {      
        // 查询資料表數據
        DataSet GetInfoData(string sql);
		        
		// 遠端查询資料表數據
        DataSet GetRemoteInfoData(string sql, string ip);
		
		// 遠端查询資料表數據
        DataSet GetRemoteInfoData(string sql, string ip, string port);
	
		// 遠端新增資料表數據
        int AddRemoteInfoData(string sql, string ip);
		
		// 遠端新增資料表數據
        int AddRemoteInfoData(string sql, string ip, string port);

        // 遠端更新資料表數據
        bool UpdateRemoteInfoData(string sql, string ip, string port);
    }
}
