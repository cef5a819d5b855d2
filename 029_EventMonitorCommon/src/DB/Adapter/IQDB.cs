using System;
using System.Data;

#if QEAGLEEYESPLAYBACK
namespace QEagleEyesPlayback.DB.Adapter
#else
namespace DB.Adapter
#endif
{
    /// <summary>
    /// Runs raw SQL text through a database adapter. The overloads without a port leave the port
    /// choice to the implementation.
    /// </summary>
    public interface IQDB 
    {

        DataSet GetInfoData(String sql);

        DataSet GetRemoteInfoData(String sql, String ip);

        DataSet GetRemoteInfoData(String sql, String ip, String port);

        int AddRemoteInfoData(String sql, String ip);

        int AddRemoteInfoData(String sql, String ip ,String port);

        bool UpdateRemoteInfoData(String sql, String ip, String port);

        bool UpdateInfoData(String sql);

    }
}
