/*
 * Loads device records and per-user permissions from a remote MySQL database into IPDevice
 * objects. Init stores the server address, and every later query passes that address to
 * MySQL_DataAccess together with port 3306. Each public method holds the same lock for its whole
 * run, so calls from different threads run one at a time. Each method reports failure by returning
 * false and keeping the caught exception in DB_Expection instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Data;
using MultiPlayBackCommon.Define;
using DataAccessLibrary;
using System.Diagnostics;

namespace MultiPlayBack.DB
{
    public class DataBase
    {
        /// <summary>
        /// Guards m_RemoteIP and the shared m_DB instance; each public method enters it before any
        /// work and leaves it in finally.
        /// </summary>
        private object m_Lock;
        private MySQL_DataAccess m_DB;
        private string m_RemoteIP;

        /// <summary>
        /// Holds the last exception caught by Init, GetAllDevice or GetPermission; it is never
        /// cleared, so after a later success it still holds the old error.
        /// </summary>
        public Exception DB_Expection { get; set; }

        public DataBase()
        {
            m_Lock = new object();
            m_DB = new MySQL_DataAccess();
        }

        /// <summary>
        /// Only records the server address under the lock and opens no connection, so a bad address
        /// shows up later as a false result from the query methods.
        /// </summary>
        public bool Init(string ip)
        {
            bool re = true;

            try
            {
                Monitor.Enter(m_Lock);

                m_RemoteIP = ip;

                m_RemoteIP = ip;
            }
            catch (Exception e)
            {
                re = false;
                DB_Expection = e;
                Trace.WriteLine(e.Message);
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }

            return re;
        }


        /// <summary>
        /// Builds the device list in 1 + 2N queries for N devices: one over privilege_device, then
        /// one media-server lookup and one group lookup per device. On any exception it returns
        /// false, but data keeps whatever was already added and filled in, so callers may get a
        /// partial list.
        /// </summary>
        public bool GetAllDevice(out List<IPDevice> data)
        {
            data = new List<IPDevice>();
            bool re = true;

            try
            {
                Monitor.Enter(m_Lock);

                string sql = string.Format("select * from privilege_device");
                var data1 = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306");
                DataTable table = data1.Tables[0];

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    IPDevice dv = new IPDevice();
                    dv.DeviceID = Convert.ToInt32(table.Rows[i]["device_id"]);
                    dv.DeviceName = table.Rows[i]["device_name"].ToString();
                    dv.GroupID = Convert.ToInt32(table.Rows[i]["device_group_id"]);
                    data.Add(dv);
                }
                table.Dispose();

                // Only the first matching avmediaserver row is used; a device with no such row
                // keeps its default connection fields.
                foreach (IPDevice da in data)
                {
                    sql = string.Format("select * from avmediaserver where DeviceId='{0}'", da.DeviceID);
                    data1 = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306");
                    table = data1.Tables[0];

                    if (table.Rows.Count > 0)
                    {
                        da.MappingCH = Convert.ToInt32(table.Rows[0]["mapping_ch_id"]);
                        da.IP = table.Rows[0]["SourceIp"].ToString();
                        da.Port = Convert.ToInt32(table.Rows[0]["SourcePort"]);
                        da.Account = table.Rows[0]["SourceUserId"].ToString();
                        da.Password = table.Rows[0]["SourceUserPw"].ToString();

                        // The channel number follows a three-character prefix: a value such as
                        // "xyz12" becomes "12" and sets Channel to 12. Values of three characters
                        // or fewer, or a non-numeric remainder, leave Channel unchanged.
                        string chtemp = table.Rows[0]["SourceCh"].ToString();
                        if (chtemp.Length > 3)
                        {
                            chtemp = chtemp.Remove(0, 3);
                            int ch;
                            if (int.TryParse(chtemp, out ch))
                            {
                                da.Channel = ch;
                            }
                        }
                    }
                    table.Dispose();

                    sql = string.Format("select * from privilege_device_group where device_group_id='{0}'", da.GroupID);
                    data1 = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306");
                    table = data1.Tables[0];

                    if (table.Rows.Count > 0)
                    {
                        // The flags are checked in the order NVR, DVR, camera storage, so the
                        // first true one wins; a group with none of them set is treated as an IP
                        // camera channel.
                        if (Convert.ToBoolean(table.Rows[0]["is_NVR"]))
                        {
                            da.DeviceType = IPDevice.DeviceTypes.NVRChannel;
                        }
                        else if (Convert.ToBoolean(table.Rows[0]["is_DVR"]))
                        {
                            da.DeviceType = IPDevice.DeviceTypes.DVRChannel;
                        }
                        else if (Convert.ToBoolean(table.Rows[0]["is_CameraStorage"]))
                        {
                            da.DeviceType = IPDevice.DeviceTypes.CameraStorage;
                        }
                        else
                            da.DeviceType = IPDevice.DeviceTypes.IPCameraChannel;

                        da.ModelName = table.Rows[0]["device_group_name"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                re = false;
                DB_Expection = e;
                Trace.WriteLine(e.Message);
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }

            return re;
        }

        /// <summary>
        /// Sets CanPlayback and CanBackup from the first permission row for the user and device,
        /// reading the columns by position 0 and 1. With no row, both flags keep their previous
        /// values and the method still returns true.
        /// </summary>
        public bool GetPermission(IPDevice data, int userid)
        {
            bool re = true;

            try
            {
                Monitor.Enter(m_Lock);

                string sql = string.Format("select playback,backup permission from privilege_user_device_permission where userId='{0}' and deviceId='{1}'", userid, data.DeviceID);
                var data1 = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306");
                DataTable table = data1.Tables[0];

                if (table.Rows.Count > 0)
                {
                    data.CanPlayback = Convert.ToBoolean(table.Rows[0][0]);
                    data.CanBackup = Convert.ToBoolean(table.Rows[0][1]);
                }
                table.Dispose();
            }
            catch (Exception e)
            {
                DB_Expection = e;
                re = false;
                Trace.WriteLine(e.Message);
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }

            return re;
        }
    }
}
