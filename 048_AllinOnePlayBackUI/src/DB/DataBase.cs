using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using AllinOnePlayBack.Define;
using DB.Adapter;

namespace AllinOnePlayBack.DB
{
    /// <summary>
    /// The devices of the CMS database: the SQLite file when it exists, else MySQL (on the host given to Init, when
    /// one is given).
    /// </summary>
    public class DataBase
    {
        private string m_SQLiteFile;
        private string m_IP;
        private IQDB m_DB;

        /// <summary>
        /// A null, empty or missing file makes Init choose MySQL.
        /// </summary>
        public DataBase(string sqlitefile)
        {
            m_SQLiteFile = sqlitefile;
        }

        public bool Init(string mysqlip)
        {
            m_IP = mysqlip;
            // The file is checked only here; Init must run before GetAllDevice, whose query fails
            // (returning false) while m_DB is unset.
            if (!string.IsNullOrEmpty(m_SQLiteFile) && File.Exists(m_SQLiteFile))
            {
                m_DB = new CQDB_SQLite(m_SQLiteFile);
            }
            else
            {
                m_DB = new CQDB_MySQL();
            }
            return true;
        }

        private DataSet Query(string sql)
        {
            // Chosen by m_IP alone, not by which adapter Init made; an empty IP asks the local
            // database.
            return string.IsNullOrEmpty(m_IP) ? m_DB.GetInfoData(sql) : m_DB.GetRemoteInfoData(sql, m_IP, "3306");
        }

        /// <summary>
        /// Every device with a source, its channel taken from SourceCh ("/ch3" is 3; "/ch0" is a recorder itself).
        /// </summary>
        public bool GetAllDevice(out List<IPDevice> data)
        {
            data = new List<IPDevice>();
            bool ret = true;
            try
            {
                // An inner join: devices without an avmediaserver row are left out.
                string sql = "select d.device_id, d.device_name, a.SourceIp, a.SourcePort, a.SourceCh, a.SourceUserId, a.SourceUserPw " +
                             "from privilege_device d, avmediaserver a where a.DeviceId = d.device_id";
                DataTable dt = Query(sql).Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    IPDevice device = new IPDevice();
                    device.DeviceID = Convert.ToInt32(row["device_id"]);
                    device.DeviceName = row["device_name"].ToString();
                    device.IP = row["SourceIp"].ToString();
                    device.Port = Convert.ToInt32(row["SourcePort"]);
                    // Drops the first three characters, "/ch3" giving 3. A shorter or non-numeric
                    // value throws, so the call returns false with data holding the rows read so
                    // far.
                    device.Channel = Convert.ToInt32(row["SourceCh"].ToString().Remove(0, 3));
                    device.Account = row["SourceUserId"].ToString();
                    device.Password = row["SourceUserPw"].ToString();
                    data.Add(device);
                }
                dt.Dispose();
            }
            catch (Exception ex)
            {
                ret = false;
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            return ret;
        }
    }
}
