/*
 * Declares SQL operations against a local source or a remote one chosen by IP and optional port,
 * returning a DataSet, an int or a bool.
 */
using System.Data;

namespace DB.Adapter {
    public interface IQDB
    {
        DataSet GetInfoData(string sql);
        DataSet GetRemoteInfoData(string sql, string ip);
        DataSet GetRemoteInfoData(string sql, string ip, string port);
        int AddRemoteInfoData(string sql, string ip);
        int AddRemoteInfoData(string sql, string ip, string port);
        bool UpdateRemoteInfoData(string sql, string ip, string port);
    }
}
