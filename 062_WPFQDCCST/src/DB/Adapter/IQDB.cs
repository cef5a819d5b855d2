using System.Data;


namespace DB.Adapter
{
    /// <summary>
    /// Contract for running SQL text against the local database or a remote server given by IP,
    /// with an optional port; queries return a DataSet, inserts return an int.
    /// </summary>
    public interface IQDB
    {
        /// <param name="sql"></param>
        /// <returns>DataSet</returns>
        DataSet GetInfoData(string sql);

        /// <summary>
        /// The same, each "?" in sql taking the next of values.
        /// </summary>
        DataSet GetInfoData(string sql, params object[] values);

        /// <param name="sql"></param>
        /// <param name="ip">指定的远程/服务器IP。eg：127.0.0.1</param>
        /// <returns>DataSet</returns>
        DataSet GetRemoteInfoData(string sql, string ip);

        /// <param name="sql"></param>
        /// <param name="ip">指定的远程/服务器IP。eg：127.0.0.1</param>
        /// <param name="port">指定的远程/服务器端口。</param>
        /// <returns>DataSet</returns>
        DataSet GetRemoteInfoData(string sql, string ip, string port);

        /// <param name="sql"></param>
        /// <param name="ip">指定的远程/服务器IP。eg：127.0.0.1</param>
        int AddRemoteInfoData(string sql, string ip);

        /// <param name="sql"></param>
        /// <param name="ip">指定的远程/服务器IP。eg：127.0.0.1</param>
        /// <param name="port">指定的远程/服务器端口。</param>
        int AddRemoteInfoData(string sql, string ip, string port);
    }
}
