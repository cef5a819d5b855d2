/*
 * Wraps one database backend to read and write the joystick's current selection and the video wall
 * matrix. The constructor picks the backend and records the processor id. Init then stores the
 * local and remote hosts that most methods pass to the backend with port 3306. Every public method
 * except ClearMaxtrixByScreenID and Init serializes on m_Lock. Every public method except Init
 * catches its own exceptions, records them in Error and reports them as false. Device stepping and
 * direct channel selection both end in InternalSetDevicIDToSections, which writes the chosen
 * device into selections and fills a PTZParameter. The SetMatrix_ methods first blank a screen's
 * row with ClearMaxtrixByScreenID and then set one column.
 */
using DB.Adapter;
using QJoystickProcessCommon.Define;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using System.Threading;

namespace QJoystickProcessCommon.DB
{
    public class DataBase
    {
        /// <summary>
        /// Held for the whole of each public query, so a multi-step lookup and its write happen
        /// with no other call on this instance in between. Monitor is reentrant, so the nested
        /// calls to ClearMaxtrixByScreenID and InternalSetDevicIDToSections need no lock of their
        /// own.
        /// </summary>
        object m_Lock;
        /// <summary>
        /// Set in every catch block and never cleared on success. After a false return it holds
        /// that failure, and it may still hold an older one after later calls succeed.
        /// </summary>
        public Exception Error { get; set; }
        /// <summary>
        /// Read once in the constructor. GetOccupied compares it with ptz_occupied.processor_id to
        /// decide whether this machine owns a device's PTZ control.
        /// </summary>
        string m_ProcessorID;
        IQDB m_DB;
        /// <summary>
        /// Hosts stored by Init. Through m_LocalIP go the selections table and the device_group row
        /// count; matrix_config updates, nvr_setting and ptz_occupied go through m_RemoteIP.
        /// </summary>
        string m_RemoteIP;
        string m_LocalIP;
        public DataBase()
        {
            m_Lock = new object();
            m_ProcessorID = GetProcessorId();
            // The file is looked up relative to the current working directory, and its whole text
            // must equal SQLite_DataAccess exactly. Content with a trailing newline, for example,
            // does not match, and the MySQL backend is used.
            if (File.Exists("dbclass"))
            {
                string data = File.ReadAllText("dbclass", Encoding.UTF8);
                if (data == "SQLite_DataAccess")
                {
                    m_DB = new CQDB_SQLite("avm600system.db3");
                }
            }
            // Any case that did not pick SQLite, including a missing file, falls back to MySQL.
            if (m_DB == null)
            {
                m_DB = new CQDB_MySQL();
            }

        }
        #region Get
        /// <summary>
        /// Resolves the device currently in selections to its PTZ capabilities. It returns true
        /// even when nothing is found; data then keeps its constructor defaults (DeivedID -1, IsPTZ
        /// false). False only means an exception, after which data keeps whatever fields were
        /// already set.
        /// </summary>
        public bool CheckDeviceIDCanPTZFromSelections(out PTZParameter data)
        {
            data = new PTZParameter();
            bool ret = true;
            try
            {
                int id = -1;
                Monitor.Enter(m_Lock);
                string sql = string.Format("select deviceid from selections");
                // selections is read through GetRemoteInfoData at m_LocalIP, while avmediaserver
                // and the privilege tables below use GetInfoData with no host. Only the first row
                // is used.
                DataTable table = m_DB.GetRemoteInfoData(sql, m_LocalIP, "3306").Tables[0];
                if (table.Rows.Count > 0)
                {
                    id = Convert.ToInt32(table.Rows[0][0]);
                }
                table.Dispose();
                int groupid = -1;
                // With no selection row, id stays -1, groupid stays -1 and every later lookup is
                // skipped.
                if (id != -1)
                {
                    bool nvr = true;
                    sql = string.Format("select SourceCh, mapping_ch_id from avmediaserver where DeviceId='{0}'", id);
                    table = m_DB.GetInfoData(sql).Tables[0];
                    if (table.Rows.Count > 0)
                    {
                        // This inner catch keeps a bad SourceCh or mapping_ch_id from aborting the
                        // method, so the nvr decision already made still drives the group lookup.
                        try
                        {
                            string tmp = table.Rows[0][0].ToString();
                            // A SourceCh of /ch0 routes to the media branch below; any other value
                            // goes to the branch that tries NVR and then camera groups.
                            if (tmp == "/ch0")
                            {
                                nvr = false;
                            }
                            else
                            {
                                // Example: /ch12 becomes 12 and sets Channel to 12. A value that
                                // does not parse leaves Channel at 0.
                                tmp = tmp.Replace("/ch", "");
                                int tmpvalue;
                                if (int.TryParse(tmp, out tmpvalue))
                                {
                                    data.Channel = tmpvalue;
                                }
                            }
                            // A null or non-numeric mapping_ch_id throws here into the inner
                            // catch, leaving MappingID at -1.
                            data.MappingID = Convert.ToInt32(table.Rows[0][1]);
                        }
                        catch (Exception ea)
                        {
                            Trace.WriteLine(ea.Message);
                            Trace.WriteLine(ea.StackTrace.ToString());
                        }
                     
                    }
                    table.Dispose();
                    // These devices first try privilege_device.dvrch_group_id. Only a positive
                    // value counts, so 0 or a missing row falls through to
                    // privilege_device_camera_direct.
                    if (nvr)
                    {
                        sql = string.Format("select dvrch_group_id from privilege_device where device_id='{0}'", id);
                        table = m_DB.GetInfoData(sql).Tables[0];
                        if (table.Rows.Count > 0)
                        {
                            int tmpgroupid = Convert.ToInt32(table.Rows[0][0]);
                            if (tmpgroupid > 0)
                            {
                                data.DeviceType = CGICommand.Define.DeviceTypes.nvror8;
                                groupid = tmpgroupid;
                            }
                        }
                        table.Dispose();
                        if (groupid == -1)
                        {
                            sql = string.Format("select device_group_id from privilege_device_camera_direct where DeviceId='{0}'", id);
                            table = m_DB.GetInfoData(sql).Tables[0];
                            if (table.Rows.Count > 0)
                            {
                                data.DeviceType = CGICommand.Define.DeviceTypes.camera;
                                groupid = Convert.ToInt32(table.Rows[0][0]);
                            }
                            table.Dispose();
                        }
                    }
                    else
                    {
                        // /ch0 devices take device_group_id from privilege_device and are typed as
                        // media, with no check that the group is positive.
                        sql = string.Format("select device_group_id from privilege_device where device_id='{0}'", id);
                        table = m_DB.GetInfoData(sql).Tables[0];
                        if (table.Rows.Count > 0)
                        {
                            data.DeviceType = CGICommand.Define.DeviceTypes.media;
                            groupid = Convert.ToInt32(table.Rows[0][0]);
                        }
                        table.Dispose();
                    }
                }

                if (groupid != -1)
                {
                    // 這些 device_groupyou 設定以後不讓他PTZ
                    List<int> filter = new List<int>();
                    filter.Add(74);
                    filter.Add(75);
                    filter.Add(104);
                    filter.Add(108);
                    // A match sets groupid back to -1, so the final privilege_device_group lookup
                    // is skipped. data then keeps its defaults, apart from DeviceType, MappingID
                    // and Channel already set above.
                    if (filter.Contains(groupid))
                    {
                        groupid = -1;
                    }
                }

                if (groupid != -1)
                {
                    // select * is used because the columns are read by name below.
                    sql = string.Format("select * from privilege_device_group where device_group_id='{0}'", groupid);
                    table = m_DB.GetInfoData(sql).Tables[0];
                    if (table.Rows.Count > 0)
                    {
                        bool tmpjoystick = Convert.ToBoolean(table.Rows[0]["is_joystick"]);
                        // Groups not flagged is_joystick leave the capability fields and DeivedID
                        // at their defaults, so callers see DeivedID -1.
                        if (tmpjoystick)
                        {
                            data.Type = table.Rows[0]["device_group_name"].ToString();
                            data.IsPTZ = Convert.ToBoolean(table.Rows[0]["is_PTZ"]);
                            // IsMelbetraPTZ is the inverse of is_Melvarel.
                            data.IsMelbetraPTZ = !Convert.ToBoolean(table.Rows[0]["is_Melvarel"]);
                            data.CanZoom = Convert.ToBoolean(table.Rows[0]["is_Zoom"]);
                            data.DeivedID = id;
                        }
                    }
                    table.Dispose();
                }
               
               

            }
            catch (Exception error)
            {
         
                ret = false;
                Error = error;
                Trace.WriteLine("JoystickMontior DB CheckDeviceIDCanPTZFromSelections " + error.Message);
                
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
        /// <summary>
        /// Copies connection fields from avmediaserver. If several rows match, the loop leaves the
        /// last row's values. With no match the outputs stay empty with port -1, and the method
        /// still returns true.
        /// </summary>
        public bool GetDeviceDataBySysid(int deviceid, bool isnvr, out string ip, out int port, out string account, out string password)
        {
            account = "";
            password = "";
            ip = "";
            port = -1;
            bool ret = true;
            try
            {
                Monitor.Enter(m_Lock);
                    string sql = string.Format("select * from avmediaserver where DeviceId='{0}'", deviceid);
                    DataTable table = m_DB.GetInfoData(sql).Tables[0];
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        ip = table.Rows[i]["SourceIp"].ToString();
                        port = Convert.ToInt32(table.Rows[i]["SourcePort"]);
                        account = table.Rows[i]["SourceUserId"].ToString();
                        password = table.Rows[i]["SourceUserPw"].ToString();
                    }
            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB GetDeviceDataBySysid " + error.Message);
                ret = false;
                Error = error;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
        #endregion
        #region Set
        /// <summary>
        /// Only stores the two hosts and always returns true. Until it runs, both fields are null
        /// and are passed to the backend that way.
        /// </summary>
        public bool Init(string ip_remote, string ip_local = "127.0.0.1")
        {
            bool result = true;
            m_RemoteIP = ip_remote;
            m_LocalIP = ip_local;
            return result;
        }
        /// <summary>
        /// Reads the selected device id from selections, then its mapping_ch_id from avmediaserver.
        /// With no selection, deviceid stays -1 and the second query is still issued with -1.
        /// </summary>
        public bool GetDeviceIDFromSections(out int deviceid, out int ch_num)
        {
            deviceid = -1;
            ch_num = -1;
            bool result = true;
            try
            {
                Monitor.Enter(m_Lock);
                string deivecsid = null;
                DataTable table = null;
                deivecsid = "select deviceid from selections";
                table = m_DB.GetRemoteInfoData(deivecsid, m_LocalIP, "3306").Tables[0];
                
                if (table.Rows.Count > 0)
                {
                    deviceid = Convert.ToInt32(table.Rows[0][0]);
                }
                table.Dispose();
                string sql = string.Format("select mapping_ch_id from avmediaserver where DeviceId='{0}'", deviceid);
                table = m_DB.GetInfoData(sql).Tables[0];
                if (table.Rows.Count > 0)
                {
                    ch_num = Convert.ToInt32(table.Rows[0][0]);
                }
                table.Dispose();
               
        }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB GetDeviceIDFromSections" + error.Message);
                Error = error;
                result = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }

            return result;
        }
        /// <summary>
        /// Takes the first avmediaserver device whose mapping_ch_id equals ch_num and hands it to
        /// InternalSetDevicIDToSections. That call's bool result is not passed on: ret is false
        /// only for an exception raised in this method, and an unknown channel gives true with ptz
        /// at its defaults.
        /// </summary>
        public bool SetDevicIDToSections(int ch_num, out PTZParameter ptz)
        {
            ptz = new PTZParameter();
            bool ret = true;
            try
            {
                Monitor.Enter(m_Lock);
                int id = -1;
                string sql = string.Format("select DeviceId from avmediaserver where mapping_ch_id='{0}'", ch_num);
                DataTable table = m_DB.GetInfoData(sql).Tables[0];
                if (table.Rows.Count > 0)
                {
                    id = Convert.ToInt32(table.Rows[0][0]);
                }

                Trace.WriteLine(string.Format("JoystickMontior DB SetDevicIDToSections id:{0} ch_num={1}, m_RemoteIP={2}", id, ch_num, m_RemoteIP));
                if (id > -1)
                {
                    InternalSetDevicIDToSections(id, ref ptz);
                }
            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB SetDevicIDToSections" + error.Message);
                Error = error;
                ret = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
        /// <summary>
        /// Runs under the caller's m_Lock and takes none itself. It fills ptz from the device's
        /// group, then writes the device into selections even when no group was found, so the
        /// selection changes regardless of PTZ capability.
        /// </summary>
        bool InternalSetDevicIDToSections(int id, ref PTZParameter ptz)
        {
            bool ret = true;
            int group = -1;
            try
            {
                bool nvr = true;
                string sql = string.Format("select SourceCh from avmediaserver where DeviceId='{0}'", id);
                DataTable table = m_DB.GetInfoData(sql).Tables[0];
                if (table.Rows.Count > 0)
                {
                    try
                    {
                        string tmp = table.Rows[0][0].ToString();
                        if (tmp == "/ch0")
                        {
                            nvr = false;
                        }
                    }
                    catch (Exception ea)
                    {
                        Trace.WriteLine(ea.Message);
                        Trace.WriteLine(ea.StackTrace.ToString());
                    }
                   
                }
                table.Dispose();

                // Unlike CheckDeviceIDCanPTZFromSelections, devices other than /ch0 read only
                // privilege_device_camera_direct here, without trying dvrch_group_id first.
                if (nvr)
                {
                    sql = string.Format("select device_group_id from privilege_device_camera_direct where DeviceId='{0}'", id);
                }
                else
                {
                    sql = string.Format("select device_group_id from privilege_device where device_id='{0}'", id);
                }

                table = m_DB.GetInfoData(sql).Tables[0];
                if (table.Rows.Count > 0)
                {
                    group = Convert.ToInt32(table.Rows[0][0]);
                }
                table.Dispose();

                // Only a positive group is looked up; 0 or -1 leaves the capability flags false.
                if (group > 0)
                {
                    sql = string.Format("select is_PTZ,is_Melvarel,is_Zoom,device_group_info from privilege_device_group where device_group_id='{0}'", group);
                    table = m_DB.GetInfoData(sql).Tables[0];
                    if (table.Rows.Count > 0)
                    {
                        // Columns are read by position, so they must stay in the order of the
                        // select list: is_PTZ, is_Melvarel, is_Zoom, device_group_info.
                        ptz.IsPTZ = Convert.ToBoolean(table.Rows[0][0]);
                        ptz.IsMelbetraPTZ = !Convert.ToBoolean(table.Rows[0][1]);
                        ptz.CanZoom = Convert.ToBoolean(table.Rows[0][2]);
                        ptz.Type = table.Rows[0][3].ToString();
                        ptz.DeivedID = id;
                        
                    }
                }

                // On this path Type is never left empty: no group, or an empty or null
                // device_group_info, gives Empty.
                if (string.IsNullOrEmpty(ptz.Type))
                {
                    ptz.Type = "Empty";
                }
                // There is no WHERE clause, so every row of selections gets the device id, and
                // EmapLiveStatus is reset to 0.
                sql = string.Format("UPDATE selections set deviceid={0}, EmapLiveStatus='0'", id);

                // The method's result is the update's result. Lookup misses before it show up only
                // as defaults in ptz.
                ret = m_DB.UpdateRemoteInfoData(sql, m_LocalIP, "3306");
            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB InternalSetDevicIDToSections " + error.Message);
                Error = error;
                ret = false;
            }
            return ret;
        }
        #endregion
        #region
        /// <summary>
        /// Returns the first row's groupid from selections, or -1 with true when the table has no
        /// rows.
        /// </summary>
        public bool GetGroupIDFromSelections(out int groupid)
        {
            bool ret = true;
            groupid = -1;
            try
            {
                Monitor.Enter(m_Lock);

                string sql = null;
                sql = "select groupid from selections";
                DataTable table = m_DB.GetRemoteInfoData(sql, m_LocalIP, "3306").Tables[0];
                if (table.Rows.Count > 0)
                {
                    groupid = Convert.ToInt32(table.Rows[0][0]);
                }
            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB GetGroupIDFromSelections " + error.Message);
                Error = error;
                ret = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
        /// <summary>
        /// Translates a mapping_group_id into device_group.group_id and stores it in every
        /// selections row. When screenid is not -1, the screen's matrix row is cleared and given
        /// the same group, and ret then holds only the matrix update's result, replacing the
        /// selections one. An unknown mapping id changes nothing and returns true.
        /// </summary>
        public bool SetGroupIDToSelections(int mapping_groupid, int screenid)
        {
            bool ret = true;
            try
            {
                Monitor.Enter(m_Lock);

                int groupid = -1;
                string sql = string.Format("select group_id from device_group where mapping_group_id='{0}'", mapping_groupid);
                DataTable table = m_DB.GetInfoData(sql).Tables[0];
                if (table.Rows.Count > 0)
                {
                    groupid = Convert.ToInt32(table.Rows[0][0]);
                }

                if (groupid > -1)
                {
                    sql = string.Format("update selections set groupid='{0}'", groupid);
                    ret = m_DB.UpdateRemoteInfoData(sql, m_LocalIP, "3306");

                    if (screenid != -1)
                    {
                        ClearMaxtrixByScreenID(screenid);
                        sql = "update matrix_config set group_id='" + groupid + "' where screen_id='" + screenid + "'";
                        ret = m_DB.UpdateRemoteInfoData(sql, m_RemoteIP, "3306");
                    }
                }
            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB SetGroupIDToSelections " + error.Message);
                Error = error;
                ret = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
       
        /// <summary>
        /// Lists nvr_setting ids with a non-zero block_duration. GetSequenceLiveID returns the ones
        /// equal to zero, so rows with a NULL block_duration appear in neither list.
        /// </summary>
        public bool GetPredefinedID(out List<int> data)
        {
            data = new List<int>();
            bool ret = true;
            try
            {
                Monitor.Enter(m_Lock);

                string sql = null;
                    sql = "select nvr_id from nvr_setting where block_duration!='0'";
                DataTable table = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306").Tables[0];
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    data.Add(Convert.ToInt32(table.Rows[i][0]));
                }

            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB GetPredefinedID " + error.Message);
                Error = error;
                ret = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
        /// <summary>
        /// The list starts empty, so a failure before the first row, or no matching row, leaves it
        /// empty rather than null.
        /// </summary>
        public bool GetSequenceLiveID(out List<int> data)
        {
            data = new List<int>();
            bool ret = true;
            try
            {
                Monitor.Enter(m_Lock);

                string sql = null;
                    sql = "select nvr_id from nvr_setting where block_duration='0'";
                DataTable table = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306").Tables[0];
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    data.Add(Convert.ToInt32(table.Rows[i][0]));
                }

            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB GetSequenceLiveID " + error.Message);
                Error = error;
                ret = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
       /// <summary>
       /// Zeroes all seven display-mode columns of one screen, so the SetMatrix_ method that
       /// follows leaves at most one mode set. It takes no lock of its own; the callers here
       /// already hold m_Lock, and they ignore its result.
       /// </summary>
       public bool ClearMaxtrixByScreenID(int screenid)
        {
            bool ret = true;
            try
            {
                string sql = string.Format("update matrix_config set sequence_id=0, predefined_id=0, group_id='0', group_sequence='0', advanced_live='0', event_monitor='0', emap='0'  where screen_id='{0}'", screenid);
                ret = m_DB.UpdateRemoteInfoData(sql, m_RemoteIP, "3306");
            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB ClearMaxtrixByScreenID " + error.Message);
                Error = error;
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Shows the predefined NVR output id (one of GetPredefinedID's) on the screen.
        /// </summary>
        public bool SetMatrix_Predefined(int screenid, int id)
        {
            bool ret = true;
            try
            {
                Monitor.Enter(m_Lock);
                ClearMaxtrixByScreenID(screenid);

                // Runs after the clear, so predefined_id is the only non-zero mode column on this
                // screen.
                string sql = string.Format("update matrix_config set predefined_id='{0}' where screen_id='{1}'", id, screenid);
                ret = m_DB.UpdateRemoteInfoData(sql, m_RemoteIP, "3306");
            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB SetMatrix_Predefined " + error.Message);
                Error = error;
                ret = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
        /// <summary>
        /// Copies the screen's advanced_live device into selections. Only a missing matrix row (id
        /// -1) skips the write. A cleared screen has advanced_live 0, and that 0 is written to
        /// selections.deviceid.
        /// </summary>
        public bool SetMatrix_SetSelection(int mointor)
        {
            bool ret = true;

            try
            {
                Monitor.Enter(m_Lock);

                int id = -1;
                // matrix_config is read here through GetInfoData, while every write to it goes to
                // m_RemoteIP.
                string sql = "select advanced_live from matrix_config  where screen_id='" + mointor + "'";
                DataTable table = m_DB.GetInfoData(sql).Tables[0];
                if (table.Rows.Count > 0)
                {
                    id = Convert.ToInt32(table.Rows[0][0]);
                }
                table.Dispose();
                if (id != -1)
                {
                    sql = "update selections set deviceid='" + id + "'";
                    ret = m_DB.UpdateRemoteInfoData(sql, m_LocalIP, "3306");
                }
            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB SetMatrix_SetSelection " + error.Message);

                ret = false;
                Error = error;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
        public bool SetMatrix_Sequence(int screenid, int id)
        {
            bool ret = true;
            try
            {
                Monitor.Enter(m_Lock);
                ClearMaxtrixByScreenID(screenid);

                // The sequence id is stored as given; no lookup checks that it exists.
                string sql = "update matrix_config set sequence_id='" + id + "' where screen_id='" + screenid + "'";
                ret = m_DB.UpdateRemoteInfoData(sql, m_RemoteIP, "3306");
            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB SetMatrix_Sequence " + error.Message);
                Error = error;
                ret = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
        /// <summary>
        /// The screen is cleared before the channel lookup, so an unknown chnum leaves the screen
        /// with every mode at 0 and still returns true. advanced_live stores the avmediaserver
        /// DeviceId, not the channel number.
        /// </summary>
        public bool SetMatrix_Advancedlive(int screenid, int chnum)
        {
            bool ret = true;
            try
            {
                Monitor.Enter(m_Lock);
                ClearMaxtrixByScreenID(screenid);

                int id = -1;
                string sql = string.Format("select DeviceId from avmediaserver where mapping_ch_id='{0}'", chnum);
                DataTable table = m_DB.GetInfoData(sql).Tables[0];
                if (table.Rows.Count > 0)
                {
                    id = Convert.ToInt32(table.Rows[0][0]);
                }
                table.Dispose();
                if (id > -1)
                {
                    sql = "update matrix_config set advanced_live='" + id + "' where screen_id='" + screenid + "'";
                    ret = m_DB.UpdateRemoteInfoData(sql, m_RemoteIP, "3306");
                }
            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB SetMatrix_Advancedlive " + error.Message);
                Error = error;
                ret = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
        public bool SetMatrix_EventMonitor(int screenid, bool en)
        {
            bool ret = true;
            try
            {
                Monitor.Enter(m_Lock);
                ClearMaxtrixByScreenID(screenid);

                string sql = null;
                // With en false the screen ends fully cleared, since event_monitor is written as 0
                // after the clear.
                sql = "update matrix_config set event_monitor='" + (en ? 1 : 0) + "' where screen_id='" + screenid + "'";
                ret = m_DB.UpdateRemoteInfoData(sql, m_RemoteIP, "3306");
            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB SetMatrix_EventMonitor " + error.Message);
                Error = error;
                ret = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
        public bool SetMatrix_Emap(int screenid, bool en)
        {
            bool ret = true;
            try
            {
                Monitor.Enter(m_Lock);
                ClearMaxtrixByScreenID(screenid);

                string sql = null;
                // Same pattern as SetMatrix_EventMonitor for the emap column: true writes 1, and
                // false leaves the screen with every mode at 0.
                sql = "update matrix_config set emap='" + (en ? 1 : 0) + "' where screen_id='" + screenid + "'";
                ret = m_DB.UpdateRemoteInfoData(sql, m_RemoteIP, "3306");
            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB SetMatrix_Emap " + error.Message);
                Error = error;
                ret = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
        /// <summary>
        /// Steps from groupid to the neighbouring device_group by mapping_group_id, wrapping at the
        /// ends, then writes it to selections and, when a screen is given, to that screen. Example
        /// with mapping ids 1, 2 and 5: from the group mapped to 5 with inc, nothing is greater, so
        /// the wrap query picks 1. From 1 with inc false it wraps to 5.
        /// </summary>
        public bool SetGroupIDToSelections(
            int groupid,
            out int write_mapping_groupid,
            bool inc,
            int screenid)
        {
            bool ret = true;
            write_mapping_groupid = -1;
            try
            {
                Monitor.Enter(m_Lock);

                int count = 0;
                string sql = "select count(*) from device_group";
                // The row count comes through m_LocalIP while the lookups below use GetInfoData.
                // An empty table leaves write_mapping_groupid at -1, writes nothing and returns
                // true.
                DataTable table = m_DB.GetRemoteInfoData(sql, m_LocalIP, "3306").Tables[0];
                if (table.Rows.Count > 0)
                {
                    count = Convert.ToInt32(table.Rows[0][0]);
                }
                table.Dispose();
                if (count > 0)
                {
                    int map_id = -1;
                    sql = string.Format("select mapping_group_id from device_group where group_id='{0}'", groupid);
                    table = m_DB.GetInfoData(sql).Tables[0];
                    // An unknown groupid leaves map_id at -1, so inc picks the smallest mapping id
                    // above -1. A decrement wraps to the largest unless some mapping id is below
                    // -1.
                    if (table.Rows.Count > 0)
                    {
                        map_id = Convert.ToInt32(table.Rows[0][0]);
                    }
                    int result_group_id = -1;
                    if (inc)
                    {
                        sql = string.Format("select group_id,mapping_group_id from device_group where mapping_group_id>'{0}' order by mapping_group_id limit 1", map_id);
                    }
                    else
                    {
                        sql = string.Format("select group_id,mapping_group_id from device_group where mapping_group_id<'{0}' order by mapping_group_id desc limit 1", map_id);
                    }
                    table = m_DB.GetInfoData(sql).Tables[0];
                    if (table.Rows.Count > 0)
                    {
                        result_group_id = Convert.ToInt32(table.Rows[0][0]);
                        write_mapping_groupid = Convert.ToInt32(table.Rows[0][1]);
                    }
                    table.Dispose();

                    // The wrap query also covers a single group: stepping either way from it
                    // returns the same group.
                    if (result_group_id == -1)
                    {
                        if (inc)
                        {
                            sql = "select group_id,mapping_group_id from device_group order by mapping_group_id limit 1";
                        }
                        else
                        {
                            sql = "select group_id,mapping_group_id from device_group order by mapping_group_id desc limit 1";
                        }
                        table = m_DB.GetInfoData(sql).Tables[0];
                        if (table.Rows.Count > 0)
                        {
                            result_group_id = Convert.ToInt32(table.Rows[0][0]);
                            write_mapping_groupid = Convert.ToInt32(table.Rows[0][1]);
                        }
                        table.Dispose();
                    }
                    if (result_group_id != -1)
                    {
                            sql = string.Format("UPDATE selections set groupid='{0}'", result_group_id);

                        ret = m_DB.UpdateRemoteInfoData(sql, m_LocalIP, "3306");

                        // As in the other overload, ret ends with the matrix update's result when
                        // screenid is given.
                        if (screenid != -1)
                        {
                            ClearMaxtrixByScreenID(screenid);
                            sql = "update matrix_config set group_id='" + result_group_id + "' where screen_id='" + screenid + "'";
                            ret = m_DB.UpdateRemoteInfoData(sql, m_RemoteIP, "3306");
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB SetGroupIDToSelections " + error.Message);
                Error = error;
                ret = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
        /// <summary>
        /// The nearest screen above (or below) screen_id; the wrap-around works like group stepping,
        /// and the method returns false only when matrix_config is empty.
        /// </summary>
        public bool GetNextScreenID(int screen_id, out int new_screenid, bool inc = true)
        {
            bool ret = true;
            new_screenid = -1;
            try
            {
                string sql = "";
                Monitor.Enter(m_Lock);
                // Example with screens 1, 3 and 4: from 4 with inc, the first query finds nothing
                // and the wrap query returns 1. From 2 with inc false it returns 1.
                if (inc)
                {
                    sql = string.Format("select screen_id from matrix_config where screen_id > '{0}' order by screen_id limit 1", screen_id);
                }
                else
                {
                    sql = string.Format("select screen_id from matrix_config where screen_id < '{0}' order by screen_id desc limit 1", screen_id);
                }

                DataTable table = m_DB.GetInfoData(sql).Tables[0];
                if (table.Rows.Count > 0)
                {
                    new_screenid = Convert.ToInt32(table.Rows[0][0]);
                }
                table.Dispose();


                if (new_screenid == -1)
                {
                    if (inc)
                    {
                        sql = string.Format("select screen_id from matrix_config order by screen_id limit 1");
                    }
                    else
                    {
                        sql = string.Format("select screen_id from matrix_config order by screen_id desc limit 1");
                    }
                    table = m_DB.GetInfoData(sql).Tables[0];
                    if (table.Rows.Count > 0)
                    {
                        new_screenid = Convert.ToInt32(table.Rows[0][0]);
                    }
                    table.Dispose();
                }
                if (new_screenid == -1)
                {
                    ret = false;
                }

            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB SetGroupIDToSelections " + error.Message);
                Error = error;
                ret = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
        /// <summary>
        /// Steps to the next or previous avmediaserver channel by mapping_ch_id, skipping rows
        /// whose mapping_ch_id is -1 or whose SourceCh is /ch0, and wraps like the group stepping.
        /// Example with channels 3, 7 and 9: from 9 with inc the wrap query returns 3, and from 5
        /// with inc it returns 7. The chosen device then goes through InternalSetDevicIDToSections,
        /// whose result is not passed on.
        /// </summary>
        public bool SetDevicIDToSections(int in_chnum, out int ch_num, out PTZParameter ptz, bool inc = true)
        {
            int id = -1;
            ch_num = -1;
            ptz = new PTZParameter();
            bool ret = true;
            try
            {
                Monitor.Enter(m_Lock);

                string sql = "";
                if (inc)
                {
                    sql = string.Format("select DeviceId,mapping_ch_id from avmediaserver where mapping_ch_id!='{0}' and mapping_ch_id>'{1}' and SourceCh!='{2}' order by mapping_ch_id limit 1", -1, in_chnum, "/ch0");
                }
                else
                {
                    sql = string.Format("select DeviceId,mapping_ch_id from avmediaserver where mapping_ch_id!='{0}' and mapping_ch_id<'{1}' and SourceCh!='{2}' order by mapping_ch_id desc limit 1", -1, in_chnum, "/ch0");
                }

                DataTable table = m_DB.GetInfoData(sql).Tables[0];
                if (table.Rows.Count > 0)
                {
                    id = Convert.ToInt32(table.Rows[0][0]);
                    ch_num = Convert.ToInt32(table.Rows[0][1]);
                }
                table.Dispose();
                // With no eligible channel at all, id and ch_num stay -1, the selection write is
                // skipped and the method still returns true.
                if (id == -1)
                {
                    if (inc)
                    {
                        sql = string.Format("select DeviceId,mapping_ch_id from avmediaserver where mapping_ch_id!='{0}' and SourceCh!='{1}' order by mapping_ch_id limit 1", -1, "/ch0");
                    }
                    else
                    {
                        sql = string.Format("select DeviceId,mapping_ch_id from avmediaserver where mapping_ch_id!='{0}' and SourceCh!='{1}' order by mapping_ch_id desc limit 1", -1, "/ch0");
                    }

                    table = m_DB.GetInfoData(sql).Tables[0];
                    if (table.Rows.Count > 0)
                    {
                        id = Convert.ToInt32(table.Rows[0][0]);
                        ch_num = Convert.ToInt32(table.Rows[0][1]);
                    }
                    table.Dispose();
                }
                if (id > -1)
                {
                    InternalSetDevicIDToSections(id, ref ptz);
                }

            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB SetDevicIDToSections " + error.Message);
                Error = error;
                ret = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }
        /// <summary>
        /// A device with no ptz_occupied row is free, so cancontrol is true. Otherwise it is true
        /// only when one of the device's rows carries this machine's m_ProcessorID. Example: device
        /// 12 held by another processor gives count 1 and no matching row, so cancontrol is false.
        /// </summary>
        public bool GetOccupied(int deviceid, out bool cancontrol)
        {
            bool ret = true;
            cancontrol = false;
            try
            {
                Monitor.Enter(m_Lock);
                int count = 0;
                string sql = string.Format("select count(*) from ptz_occupied where device_id='{0}'", deviceid);

                DataTable table = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306").Tables[0];
                if (table.Rows.Count > 0)
                {
                    count = Convert.ToInt32(table.Rows[0][0]);
                }
                table.Dispose();
                if (count > 0)
                {
                    sql = string.Format("select * from ptz_occupied where device_id='{0}' and processor_id='{1}'", deviceid, m_ProcessorID);
                    table = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306").Tables[0];
                    if (table.Rows.Count > 0)
                    {
                        cancontrol = true;
                    }
                }
                else
                {
                    cancontrol = true;
                }
                table.Dispose();

            }
            catch (Exception error)
            {
                Trace.WriteLine("JoystickMontior DB GetOccupied " + error.Message);
                Error = error;
                ret = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return ret;
        }

        /// <summary>
        /// Takes the first processor only; an empty collection, or a system without WMI (Mono), returns an
        /// empty string, and a null processorID value throws out of the constructor.
        /// </summary>
        private string GetProcessorId()
        {
            string data = string.Empty;
            ManagementObjectCollection moc;
            try
            {
                // Only NotImplementedException from these two calls is handled below; any other
                // exception propagates to the constructor.
                ManagementClass mc = new ManagementClass("win32_processor");
                moc = mc.GetInstances();
            }
            catch (NotImplementedException error)
            {
                Trace.WriteLine("JoystickMontior DB GetProcessorId " + error.Message);
                return data;
            }
            // The foreach runs outside the try, so an error raised while enumerating is not caught
            // here.
            foreach (ManagementObject mo in moc)
            {
                data = mo.Properties["processorID"].Value.ToString();
                break;
            }
            return data;
        }
        #endregion
    }
}
