/*
 * Reads device, permission and configuration data through an IQDB adapter that Init chooses once:
 * a SQLite file when one exists, otherwise MySQL. Init must run first, because the other public
 * methods use m_DB and the remote IP it stores. Each public method holds m_Lock, so calls from
 * different threads run one at a time. Each one also turns exceptions into a false return and
 * traces the message. Device and permission queries go to the remote server at the stored IP on
 * port 3306, while the configuration queries use GetInfoData.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DB.Adapter;
using System.IO;
using System.Data;
using MultiPlayBackCommon.Define;
using System.Diagnostics;

namespace MultiPlayBack.DB
{
    public class DataBase
    {
        /// <summary>
        /// Guards m_DB and m_RemoteIP and is held around each public method's body. Monitor is
        /// reentrant, so ColumnExist can run while the lock is held.
        /// </summary>
        private object m_Lock = null;
        private IQDB m_DB = null;
        private string m_RemoteIP = null;

        /// <summary>
        /// The last exception caught by Init, GetAllDevice or GetPermission. GetMaxPlaybackCount
        /// and ColumnExist only trace their exceptions.
        /// </summary>
        public Exception DB_Expection
        {
            get;
            set;
        }

        public DataBase()
        {
            m_Lock = new object();
        }

        /// <summary>
        /// Returns false if creating the adapter or the schema step throws. For MySQL it also makes
        /// sure system_config has the max_multipalyback_count column, and adds it as an int with
        /// default 4 when ColumnExist reports it absent.
        /// </summary>
        public bool Init(string ip, string sqlitefile)
        {
            bool ret = true;
            try
            {
                Monitor.Enter(m_Lock);
                m_RemoteIP = ip;
				
                Trace.WriteLine(string.Format("{0} {1}", ip, sqlitefile));
                if (!string.IsNullOrEmpty(sqlitefile) && File.Exists(sqlitefile))
                {
                    m_DB = new CQDB_SQLite(sqlitefile);
                }
                else
                {
                    m_DB = new CQDB_MySQL();
                }
                
                m_RemoteIP = ip;

                if (m_DB is CQDB_MySQL)
                {
                    if (!this.ColumnExist("max_multipalyback_count", "system_config"))
                    {
                        string cmd = string.Format("ALTER TABLE {0} ADD {1} int DEFAULT {2}", "system_config", "max_multipalyback_count", 4);
                        m_DB.UpdateInfoData(cmd);
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;
                DB_Expection = ex;
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
        /// <summary>
        /// Looks up the column in information_schema for the given table and schema, and returns
        /// true when at least one row matches. Any exception gives false, so in Init a failed
        /// lookup is handled the same as a missing column. It takes no lock of its own; Init calls
        /// it with m_Lock held.
        /// </summary>
        private bool ColumnExist(string column_name, string table_name, string db_name = "avm600system")
        {
            bool ret = false;
            try
            {
            
                string cmmd = string.Format("SELECT * FROM information_schema.columns " +
                                    "WHERE column_name='{0}' and table_name = '{1}' and table_schema='{2}'",
                                    column_name, table_name, db_name);
                ret = (m_DB.GetInfoData(cmmd).Tables[0].Rows.Count > 0);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                ret = false;
            }
            return ret;
        }


        /// <summary>
        /// Reads the first column of the first system_config row into data. data stays 1 when there
        /// are no rows or the query fails. Only a failure returns false.
        /// </summary>
        public bool GetMaxPlaybackCount(out int data)
        {
            bool ret = true;
            data = 1;
            try
            {
                Monitor.Enter(m_Lock);
                string sql = string.Format("select max_multipalyback_count from system_config");
                DataTable dt = m_DB.GetInfoData(sql).Tables[0];

                if (dt.Rows.Count > 0)
                {
                    data = Convert.ToInt32(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                ret = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;

        }
        /// <summary>
        /// Builds the list in three steps. Each privilege_device row gives a device's ID, name and
        /// group. Then, per device, its avmediaserver row supplies mapping channel, source address,
        /// port, credentials and channel, and its privilege_device_group row supplies type and
        /// model name. A device with no matching row keeps default values for those fields. If a
        /// query throws partway through, data keeps the devices read so far and the method returns
        /// false.
        /// </summary>
        public bool GetAllDevice(out List<IPDevice> data)
        {
            data = new List<IPDevice>();
            bool ret = true;
            try
            {
                Monitor.Enter(m_Lock);

                string sql = string.Format("select * from privilege_device");
                DataTable dt = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306").Tables[0];

                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    IPDevice addData = new IPDevice();
                    addData.DeviceID = Convert.ToInt32(dt.Rows[i]["device_id"]);
                    addData.DeviceName = dt.Rows[i]["device_name"].ToString();
                    addData.GroupID = Convert.ToInt32(dt.Rows[i]["device_group_id"]);

                    data.Add(addData);
                }
                dt.Dispose();

                foreach (IPDevice i in data)
                {
                    sql = string.Format("select * from avmediaserver where DeviceId='{0}'", i.DeviceID);

                    dt = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306").Tables[0];

                    if (dt.Rows.Count > 0)
                    {
                        i.MappingCH = Convert.ToInt32(dt.Rows[0]["mapping_ch_id"]);
                        i.IP = dt.Rows[0]["SourceIp"].ToString();
                        i.Port = Convert.ToInt32(dt.Rows[0]["SourcePort"]);
                        i.Account = dt.Rows[0]["SourceUserId"].ToString();
                        i.Password = dt.Rows[0]["SourceUserPw"].ToString();
                        
                        // The channel number follows a three-character prefix, so a value such as
                        // abc7 gives Channel 7. A value of three characters or fewer, or a
                        // remainder that isn't numeric, leaves Channel unchanged.
                        string tmpCH = dt.Rows[0]["SourceCh"].ToString();
                        if(tmpCH.Length > 3)
                        {
                            tmpCH = tmpCH.Remove(0, 3);
                            int temp;
                            if(int.TryParse(tmpCH, out temp))
                            {
                                i.Channel = temp;
                            }
                        }
                    }
                    dt.Dispose();

                    sql = string.Format("select * from privilege_device_group where device_group_id='{0}'", i.GroupID);
                    dt = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306").Tables[0];

                    if (dt.Rows.Count > 0)
                    {
                        // The flags are tested in order, so a group marked both NVR and DVR is
                        // typed NVR. A group with none of the three flags set becomes Other.
                        if (Convert.ToBoolean(dt.Rows[0]["is_NVR"]) == true)
                        {
                            i.DeviceType = IPDevice.DeviceTypes.NVR;
                        }
                        else if (Convert.ToBoolean(dt.Rows[0]["is_DVR"]) == true)
                        {
                            i.DeviceType = IPDevice.DeviceTypes.DVR;
                        }
                        else if (Convert.ToBoolean(dt.Rows[0]["is_CameraStorage"]) == true)
                        {
                            i.DeviceType = IPDevice.DeviceTypes.Camera_Storage;
                        }
                        else
                        {
                            i.DeviceType = IPDevice.DeviceTypes.Other;
                        }
                        i.ModelName = dt.Rows[0]["device_group_name"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;
                DB_Expection = ex;
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }

        /// <summary>
        /// Sets CanPlayback and CanBackup on data from the user's permission row, reading the
        /// columns by position. With no row both keep their current values and the method still
        /// returns true; false means the query failed.
        /// </summary>
        public bool GetPermission(IPDevice data, int userid)
        {
            bool ret = true;
            try
            {
                Monitor.Enter(m_Lock);
                string sql = string.Format("select playback,backup permission from privilege_user_device_permission where userId='{0}' and deviceId='{1}'", userid,data.DeviceID);
                DataTable dt = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306").Tables[0];

                if (dt.Rows.Count > 0)
                {
                    data.CanPlayback = Convert.ToBoolean(dt.Rows[0][0]);
                    data.CanBackup = Convert.ToBoolean(dt.Rows[0][1]);

                }
                dt.Dispose();
            }
            catch (Exception ex)
            {
                DB_Expection = ex;
                ret = false;
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
    }
}
