using System;
using System.Data;
using System.Diagnostics;
using DB.Adapter;
using WPF_QDCCST.Define;

namespace DB
{
    /// <summary>
    /// The CMS database as the settings tool reads it: the camera it is started for. InitSQLite or InitMySQL chooses
    /// the database before GetDevice is asked.
    /// </summary>
    public class CQDataBase
    {
        private IQDB m_DB;

        public bool InitSQLite(string file)
        {
            return Init(() => new CQDB_SQLite(file));
        }

        public bool InitMySQL()
        {
            return Init(() => new CQDB_MySQL());
        }

        private bool Init(Func<IQDB> create)
        {
            try
            {
                m_DB = create();
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// The device's source (avmediaserver): address, port, account, password and channel ("/chN" gives N).
        /// device is never null: a device that is not found, or a failure, leaves it empty and answers false.
        /// </summary>
        public bool GetDevice(int deviceId, out CQDevice device)
        {
            device = new CQDevice();
            try
            {
                DataTable table = m_DB.GetInfoData("select * from avmediaserver where DeviceId=?", deviceId).Tables[0];
                if (table.Rows.Count == 0)
                    return false;
                DataRow row = table.Rows[0];
                device.IP = row["SourceIp"].ToString();
                device.Port = Convert.ToInt32(row["SourcePort"]);
                device.Account = row["SourceUserId"].ToString();
                device.Password = row["SourceUserPw"].ToString();
                device.Channel = int.Parse(row["SourceCh"].ToString().Remove(0, 3));
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return false;
            }
        }
    }
}
