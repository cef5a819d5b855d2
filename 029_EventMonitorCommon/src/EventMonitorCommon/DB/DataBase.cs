/*
 * Reads and updates event-monitor settings and event records through an IQDB adapter, turning
 * DataTable rows into EventData, DB_Trigger_Type and plain values. Callers first create the
 * adapter with the string constructor, Init_SQLite or Init_MySQL. Init_MySQL also stores the
 * remote and local host strings that each query passes with port 3306: the selections table goes
 * to the local host and everything else to the remote one. Most public methods hold m_Lock for
 * their whole run, so their multi-query sequences don't interleave, and they report failure by
 * returning false instead of throwing. GetNewEvent fills events and then, inside the same lock,
 * GetProxyData rewrites their live-stream fields when the system runs in proxy-server mode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Media.Imaging;
using DB.Adapter;
using EventMonitorCommon.Define;
using System.Diagnostics;
using System.Threading;

namespace EventMonitorCommon.DB
{
    // The folder's namespace EventMonitorCommon.Convert (the value converters) would hide System.Convert here.
    using Convert = System.Convert;

    /// <summary>
    /// The out-parameter methods set their outputs to defaults before querying, so on a missing row
    /// or a failure the caller gets those defaults or partly filled results along with the return
    /// value.
    /// </summary>
    public class DataBase
    {
        /// <summary>
        /// Query adapter shared by all methods. It is null after the parameterless constructor
        /// until Init_SQLite or Init_MySQL runs; a query made before that throws inside the
        /// method's try and comes back as false.
        /// </summary>
        private IQDB m_DB;
        /// <summary>
        /// Monitor object guarding m_DB and the multi-step query sequences; both constructors
        /// create it, so Init_MySQL can lock on it.
        /// </summary>
        private Object m_Lock;

        //遠端db userdb設定ip
        private string m_RemoteIP;
        /// <summary>
        /// Host used for the selections table (GetMaxShowEventDuration, CheckOCXLiveIsShow and the
        /// first query of GetSelection); Init_MySQL defaults it to 127.0.0.1. Both host fields stay
        /// null when only the SQLite path is used.
        /// </summary>
        private string m_LocalIP;

        /// <summary>
        /// Last exception caught by a method that records it. A later success doesn't clear it, and
        /// GetEventImage, GetAllNVRChannel and Init_SQLite return false without setting it.
        /// </summary>
        public Exception DB_Expection { get; set; }

        #region public Method
        /// <summary>
        /// Leaves m_DB null; call Init_MySQL or Init_SQLite before any query method.
        /// </summary>
        public DataBase()
        {
            m_Lock = new Object();
        }

        /// <summary>
        /// Builds a SQLite adapter from the given string right away; the host fields stay null and
        /// are still passed to every query.
        /// </summary>
        public DataBase(string data)
        {
            m_Lock = new Object();
            m_DB = new CQDB_SQLite(data);
        }

        /// <summary>
        /// 得到视频流的类型
        /// </summary>

        public bool GetVideoStreamType(out VideoStreamTypes data)
        {
            // Returned when system_config has no row, and also left in place on failure.
            data = VideoStreamTypes.MELBETRA_Device;
            bool hr = true;

            try
            {
                string command = string.Format("select * from system_config");
                // Reads system_config from the remote host without taking m_Lock; only the first
                // row is consulted.
                DataTable temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    // use_ms_stream is cast straight to the enum, so an integer with no named
                    // member still comes through as that number.
                    int value = Convert.ToInt32(temp_Datatable.Rows[0]["use_ms_stream"]);
                    data = (VideoStreamTypes)value;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);
                DB_Expection = e;
                hr = false;
            }

            return hr;
        }

        /// <summary>
        /// 得到所有的Trigger_Img
        /// </summary>
        /// <returns></returns>
        public bool GetTriggerImage(out Dictionary<int, DB_Trigger_Type> data)
        {
            // Keyed by each row's rowid. A duplicate rowid makes Add throw, so the method returns
            // false with the rows read so far.
            data = new Dictionary<int, DB_Trigger_Type>();
            bool hr = true;
            try
            {
                Monitor.Enter(m_Lock);

                string command = string.Format("select * from trigger_type");
                DataTable temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];

                for (int i = 0; i < temp_Datatable.Rows.Count; i++)
                {
                    DB_Trigger_Type temp_Data = new DB_Trigger_Type();
                    // trigger_content must hold a byte array; a NULL cell makes the cast throw and
                    // ends the whole load with false.
                    byte[] everyimg = (byte[])temp_Datatable.Rows[i]["trigger_content"];

                    temp_Data.Image = new BitmapImage();
                    using (Stream everystream = new MemoryStream(everyimg))
                    {
                        temp_Data.Image.BeginInit();
                        // OnLoad decodes the bytes during EndInit, which is why the MemoryStream
                        // can be disposed when the using block ends.
                        temp_Data.Image.CacheOption = BitmapCacheOption.OnLoad;
                        temp_Data.Image.StreamSource = everystream;
                        temp_Data.Image.EndInit();
                        // Freezing makes the bitmap read-only and usable from threads other than
                        // the one that loaded it.
                        temp_Data.Image.Freeze();
                    }

                    temp_Data.Rowid = Convert.ToInt32(temp_Datatable.Rows[i]["rowid"]);
                    temp_Data.Name = temp_Datatable.Rows[i]["trigger_name"].ToString();
                    data.Add(temp_Data.Rowid, temp_Data);
                }


                temp_Datatable.Dispose();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                DB_Expection = e;
                hr = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }

            return hr;
        }

        /// <summary>
        /// 根据ID查EventImage
        /// </summary>
        /// <param name="rowid"></param>
        /// <returns></returns>
        public bool GetEventImage(int rowid, out string fullname)
        {
            fullname = "";
            bool hr = true;
            try
            {
                Monitor.Enter(m_Lock);

                // Returns the media_path of the av_status_log row with this rowid, or the empty
                // string when none matches.
                string command = string.Format("select media_path from av_status_log where rowid='{0}'", rowid);
                DataTable temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    fullname = temp_Datatable.Rows[0][0].ToString();
                }

                temp_Datatable.Dispose();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                hr = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return hr;
        }

        /// <summary>
        /// 得到SnapShot的影像目录
        /// </summary>

        public bool GetSnapShotFolder(out string data)
        {
            data = "";
            bool hr = true;
            try
            {
                Monitor.Enter(m_Lock);

                // Only the first remote_setting row counts; with none, data stays empty and the
                // method still returns true.
                string command = string.Format("select snap_path from remote_setting");
                DataTable temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    data = temp_Datatable.Rows[0][0].ToString(); //获取单元格内容。
                }
                temp_Datatable.Dispose();
            }
            catch (Exception e)
            {
                DB_Expection = e;
                hr = false;

                Trace.WriteLine(e.Message);
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }

            return hr;
        }

        /// <summary>
        /// 得到所有的NVR通道
        /// </summary>

        public bool GetAllNVRChannel(out List<EventMappingDeviceData> data)
        {
            data = new List<EventMappingDeviceData>();
            bool hr = true;
            try
            {
                Monitor.Enter(m_Lock);

                // The query already excludes SourceCh '/ch0' and the loop checks it again; each
                // kept row yields an EventMappingDeviceData carrying only DeviceID.
                string command = string.Format("select * from avmediaserver where SourceCh!='{0}'", "/ch0");
                DataTable temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                for (int i = 0; i < temp_Datatable.Rows.Count; i++)
                {
                    string everysourcech = temp_Datatable.Rows[i]["SourceCh"].ToString();
                    if (everysourcech != "/ch0")
                    {
                        EventMappingDeviceData temp_Data = new EventMappingDeviceData();
                        temp_Data.DeviceID = Convert.ToInt32(temp_Datatable.Rows[i]["DeviceId"]);
                        data.Add(temp_Data);
                    }
                }
                temp_Datatable.Dispose();
            }
            catch (Exception e)
            {
                hr = false;
                Trace.WriteLine(e.Message);
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return hr;
        }


        /// <summary>
        ///  根据通道ID查mappingDevice
        /// </summary>
        /// <param name="deviceid"></param>
        /// <param name="presetid"></param>
        /// <returns></returns>
        public bool GetIOMapping(int deviceid, out int presetid)
        {
            presetid = 0;
            bool hr = true;
            try
            {
                Monitor.Enter(m_Lock);

                // preset_id of the first iomapping row whose source_device_id matches; presetid
                // stays 0 when there is none and after a failure.
                string command = string.Format("select preset_id from iomapping where source_device_id='{0}'", deviceid);
                DataTable temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    presetid = Convert.ToInt32(temp_Datatable.Rows[0][0]);
                }

                temp_Datatable.Dispose();
            }
            catch (Exception e)
            {
                DB_Expection = e;
                Trace.WriteLine(e.Message);
                hr = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }

            return hr;
        }

        /// <summary>
        /// 得到db本地selections里保存的播放时长,字段是timespan
        /// </summary>
        /// <returns></returns>
        public bool GetMaxShowEventDuration(out TimeSpan time, out int level)
        {
            // These defaults, 10 minutes and level 1, are kept when the local selections table is
            // empty or the read fails.
            level = 1;
            time = TimeSpan.FromMinutes(10);
            bool hr = true;

            try
            {
                Monitor.Enter(m_Lock);
                string command = string.Format("select *  from selections");
                DataTable temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_LocalIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    // eventlimit is read as whole minutes: a value of 5 gives a TimeSpan of
                    // 00:05:00.
                    int minutes = Convert.ToInt32(temp_Datatable.Rows[0]["eventlimit"]);
                    time = TimeSpan.FromMinutes(minutes);
                    level = Convert.ToInt32(temp_Datatable.Rows[0]["level"]);
                }


                temp_Datatable.Dispose();
            }
            catch (Exception e)
            {
                DB_Expection = e;
                Trace.WriteLine(e.Message);
                hr = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }

            return hr;
        }

        /// <summary>
        /// 根据deviceid检查OCX影像是否正在播放
        /// </summary>
        /// <param name="deviceid"></param>
        /// <param name="hr"></param>
        /// <returns></returns>
        public bool CheckOCXLiveIsShow(int deviceid, out bool hr)
        {
            // hr carries the answer and is false when the selections ptz value equals deviceid.
            // The return value only tells whether the read succeeded.
            hr = true;
            bool value = true;
            try
            {
                Monitor.Enter(m_Lock);
                //检查事件影像是否已经正在回放
                string command = string.Format("select ptz from selections");
                DataTable temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_LocalIP, "3306").Tables[0];
                // With no selections row, or a different ptz value such as 7 against deviceid 3,
                // hr stays true.
                if (temp_Datatable.Rows.Count > 0)
                {
                    int temp_deviceid = Convert.ToInt32(temp_Datatable.Rows[0][0]);
                    if (temp_deviceid == deviceid)
                    {
                        hr = false;
                    }
                }
                temp_Datatable.Dispose();
            }
            catch (Exception e)
            {
                DB_Expection = e;
                Trace.WriteLine(e.Message);
                value = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return value;
        }

        /// <summary>
        /// Two-step lookup: eventid comes from the first row of the local selections table, then
        /// that event's av_status_log row comes from the remote database. data must be a non-null
        /// object supplied by the caller, and its fields are overwritten in place.
        /// </summary>
        public bool GetSelection(out int eventid, EventData data)
        {
            eventid = 0;
            bool hr = true;
            try
            {
                Monitor.Enter(m_Lock);

                string command = string.Format("select * from selections limit 1");
                DataTable temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_LocalIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    eventid = Convert.ToInt32(temp_Datatable.Rows[0]["eventid"]);
                }
                temp_Datatable.Dispose();

                // If selections was empty, eventid is still 0 and this looks up rowid 0; when that
                // matches nothing, data is left untouched but the method returns true.
                command = string.Format("select * from av_status_log where rowid='{0}'", eventid);
                temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    data.EventTypeID = Convert.ToInt32(temp_Datatable.Rows[0]["event_type_id"]);
                    data.AreaID = Convert.ToInt32(temp_Datatable.Rows[0]["area_id"]);
                    data.DeviceID = Convert.ToInt32(temp_Datatable.Rows[0]["device_id"]);
                    data.SnapshotPath = temp_Datatable.Rows[0]["media_path"].ToString();
                    data.DeviceName = temp_Datatable.Rows[0]["device_name"].ToString();
                    data.EventName = temp_Datatable.Rows[0]["user_name"].ToString();
                    data.FloorID = 0;
                    // db_time and status_time must convert to DateTime; a NULL cell makes
                    // Convert.ToDateTime throw, and the method returns false with data partly
                    // updated.
                    data.DBTime = Convert.ToDateTime(temp_Datatable.Rows[0]["db_time"]);
                    data.EventTime = Convert.ToDateTime(temp_Datatable.Rows[0]["status_time"]);
                    data.Rowid = Convert.ToInt64(temp_Datatable.Rows[0]["rowid"]);
                }

                temp_Datatable.Dispose();
            }
            catch (Exception e)
            {
                DB_Expection = e;
                Trace.WriteLine(e.Message);
                hr = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }

            return hr;
        }

        /// <summary>
        /// 得到最新的N笔事件
        /// </summary>
        /// <param name="data"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool GetNewEvent(ref List<EventData> data, int count = 20)
        {
            // Appends to the caller's list without clearing it, and GetProxyData then walks the
            // whole list, so entries already there get their proxy fields recomputed too. A null
            // list makes the first Add throw, and the method returns false.
            bool hr = true;

            try
            {
                Monitor.Enter(m_Lock);

                // With the default count of 20 the command ends in 'order by rowid desc limit 0,
                // 20', giving the 20 highest rowids newest first; rows whose event_type_id is 9999
                // are skipped.
                string command = string.Format("select * from av_status_log where event_type_id!='{0}' order by rowid desc limit 0, " + count.ToString(), 9999);

                DataTable temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                for (int i = 0; i < temp_Datatable.Rows.Count; i++)
                {
                    EventData temp_Data = new EventData();

                    temp_Data.EventTypeID = Convert.ToInt32(temp_Datatable.Rows[i]["event_type_id"]);
                    temp_Data.AreaID = Convert.ToInt32(temp_Datatable.Rows[i]["area_id"]);
                    temp_Data.DeviceID = Convert.ToInt32(temp_Datatable.Rows[i]["device_id"]);
                    temp_Data.SnapshotPath = temp_Datatable.Rows[i]["media_path"].ToString();
                    temp_Data.DeviceName = temp_Datatable.Rows[i]["device_name"].ToString();
                    temp_Data.EventName = temp_Datatable.Rows[i]["user_name"].ToString();
                    temp_Data.FloorID = 0;
                    temp_Data.DBTime = Convert.ToDateTime(temp_Datatable.Rows[i]["db_time"]);
                    temp_Data.EventTime = Convert.ToDateTime(temp_Datatable.Rows[i]["status_time"]);
                    temp_Data.Rowid = Convert.ToInt64(temp_Datatable.Rows[i]["rowid"]);
                    data.Add(temp_Data);
                }
                temp_Datatable.Dispose();
                temp_Datatable = null;

                // Runs inside the lock. A failure in any proxy lookup also makes this call return
                // false, with the list already holding the new rows.
                GetProxyData(data);
            }
            catch (Exception e)
            {
                DB_Expection = e;
                Trace.WriteLine(e.Message);
                hr = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }

            return hr;
        }

        /// <summary>
        /// 根据RowId得到有新增的rowid的Num笔事件
        /// </summary>

        public bool GetNewEvent(ref List<EventData> data, long rowid, int count)
        {
            // Same row mapping and proxy pass as the newest-events overload, but selects rows
            // whose rowid is greater than the given one.
            bool hr = true;

            try
            {
                Monitor.Enter(m_Lock);

                // For example, rowid 100 and count 5 give at most five rows with rowid above 100.
                // There is no order by clause, so their order is whatever the server returns.
                string command = string.Format("select * from av_status_log where event_type_id!='{0}' and rowid>'{1}' limit 0, " + count.ToString(), 9999, rowid);


                DataTable temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                for (int i = 0; i < temp_Datatable.Rows.Count; i++)
                {
                    EventData temp_Data = new EventData();

                    temp_Data.EventTypeID = Convert.ToInt32(temp_Datatable.Rows[i]["event_type_id"]);
                    temp_Data.AreaID = Convert.ToInt32(temp_Datatable.Rows[i]["area_id"]);
                    temp_Data.DeviceID = Convert.ToInt32(temp_Datatable.Rows[i]["device_id"]);
                    temp_Data.SnapshotPath = temp_Datatable.Rows[i]["media_path"].ToString();
                    temp_Data.DeviceName = temp_Datatable.Rows[i]["device_name"].ToString();
                    temp_Data.EventName = temp_Datatable.Rows[i]["user_name"].ToString();
                    temp_Data.FloorID = 0;
                    temp_Data.DBTime = Convert.ToDateTime(temp_Datatable.Rows[i]["db_time"]);
                    temp_Data.EventTime = Convert.ToDateTime(temp_Datatable.Rows[i]["status_time"]);
                    temp_Data.Rowid = Convert.ToInt64(temp_Datatable.Rows[i]["rowid"]);
                    data.Add(temp_Data);
                }
                temp_Datatable.Dispose();
                temp_Datatable = null;
                GetProxyData(data);
            }
            catch (Exception e)
            {
                DB_Expection = e;
                Trace.WriteLine(e.Message);
                hr = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }


            return hr;
        }


        /// <summary>
        /// 获取Default安控管理软件的假通道,用于轮巡.
        /// EX:
        /// AreaId:1 DeviceId:2/ch0 /live.sdp,
        /// AreaId:2 DeviceId:3/ch0 /live.sdp
        /// </summary>
        /// <param name="data"></param>
        private void GetProxyData(List<EventData> data)
        {

            // Starts from the device mode and re-reads use_ms_stream the way GetVideoStreamType
            // does. This method has no try or lock of its own: its callers supply both, and its
            // exceptions surface in their catch blocks.
            VideoStreamTypes temp_ms_stream = VideoStreamTypes.MELBETRA_Device;

            string command = string.Format("select * from system_config");
            DataTable temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
            if (temp_Datatable.Rows.Count > 0)
            {
                int value = Convert.ToInt32(temp_Datatable.Rows[0]["use_ms_stream"]);
                temp_ms_stream = (VideoStreamTypes)value;
            }
            temp_Datatable.Dispose();
            temp_Datatable = null;
            //如果是ms_stream视频为代理服务器
            if (temp_ms_stream == VideoStreamTypes.MELBETRA_ProxyServer)
            {
                // Items change only in proxy-server mode; otherwise VideoStreamType and Live keep
                // whatever they held.
                foreach (EventData everyitem in data)
                {
                    everyitem.VideoStreamType = temp_ms_stream;

                    string proxyip = "";
                    int proxyport = 0;
                    string newdeviceid = "";

                    string oldsourcech = "";

                    // Step one: the event's own avmediaserver row gives the device's source IP,
                    // port and channel, for example '/ch3'.
                    command = string.Format("select * from avmediaserver where DeviceID='{0}'", everyitem.DeviceID);
                    temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                    if (temp_Datatable.Rows.Count > 0)
                    {
                        proxyip = temp_Datatable.Rows[0]["SourceIp"].ToString();
                        proxyport = Convert.ToInt32(temp_Datatable.Rows[0]["SourcePort"]);
                        oldsourcech = temp_Datatable.Rows[0]["SourceCh"].ToString();
                    }
                    // Step two: the row on the same IP and port whose SourceCh is '/ch0' names the
                    // device that the proxy tables are keyed by. If step one found nothing, this
                    // searches with an empty IP and port 0.
                    command = string.Format("select * from avmediaserver where SourceIp='{0}' and SourcePort='{1}' and SourceCh='/ch0'", proxyip.Replace("'", "''"), proxyport);
                    temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                    if (temp_Datatable.Rows.Count > 0)
                    {
                        newdeviceid = temp_Datatable.Rows[0]["DeviceId"].ToString();
                    }

                    string key = "";
                    // Step three: that device's proxy_server row supplies the server Key and the
                    // proxy address. With no row, key stays empty and the Live proxy address is
                    // not set.
                    command = string.Format("select * from proxy_server where DeviceID='{0}'", newdeviceid.Replace("'", "''"));
                    temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                    if (temp_Datatable.Rows.Count > 0)
                    {
                        key = temp_Datatable.Rows[0]["Key"].ToString();
                        everyitem.Live.ProxyIP = temp_Datatable.Rows[0]["Proxy_IP"].ToString();
                        everyitem.Live.ProxyPort = Convert.ToInt32(temp_Datatable.Rows[0]["Proxy_Port"]);

                    }
                    temp_Datatable.Dispose();
                    temp_Datatable = null;

                    // Step four: the server's streams with Resolution_level at most 1, in
                    // ascending level order.
                    command = string.Format("select * from proxy_stream where ServerKey='{0}' and Resolution_level<=1 order by Resolution_level", key.Replace("'", "''"));
                    temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];

                    // Picks the second row when two or more match and the first otherwise: rows at
                    // levels 0 and 1 yield the level-1 row, while a single level-0 row yields
                    // itself.
                    int rowIndex = temp_Datatable.Rows.Count > 1 ? 1 : 0;

                    if (temp_Datatable.Rows.Count > 0)
                    {
                        everyitem.Live.ProxySuffix = temp_Datatable.Rows[rowIndex]["Proxy_Suffix"].ToString();

                        // The suffix is cut at its first '/ch' and the event's original channel is
                        // appended, so 'abc/ch0' with oldsourcech '/ch3' becomes 'abc/ch3'. A
                        // suffix without '/ch' is kept as stored.
                        int index = everyitem.Live.ProxySuffix.IndexOf("/ch");
                        if (index >= 0)
                        {
                            everyitem.Live.ProxySuffix=everyitem.Live.ProxySuffix.Remove(index);
                            everyitem.Live.ProxySuffix = everyitem.Live.ProxySuffix + oldsourcech;
                        }
                        everyitem.Live.ProxyAccount = temp_Datatable.Rows[rowIndex]["Proxy_Account"].ToString();
                        everyitem.Live.ProxyPassword = temp_Datatable.Rows[rowIndex]["Proxy_Password"].ToString();
                    }
                    
                    
                }
            }


        }

        /// <summary>
        /// 设置DB的SnapShot:media_path字段
        /// </summary>
        /// <param name="data"></param>
        public bool SetSnapshot(string data, long rwoid)
        {
            bool hr = true;
            try
            {
                Monitor.Enter(m_Lock);
                // Single quotes in the path are doubled so they stay inside the SQL literal.
                // string.Format renders a null path as nothing, so media_path becomes an empty
                // string.
                string command = string.Format("update av_status_log set media_path='{0}' where rowid='{1}'", data == null ? data : data.Replace("'", "''"), rwoid);
                // The result is whatever the adapter's update call reports.
                hr = m_DB.UpdateRemoteInfoData(command, this.m_RemoteIP, "3306");
            }
            catch (Exception e)
            {
                hr = false;
                DB_Expection = e;
                Trace.WriteLine(e.Message);
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }


            return hr;
        }


        /// <summary>
        /// 根据DeviceId拿录影排程表
        /// </summary>
        /// <param name="deviceid"></param>
        /// <param name="dayofweek"></param>
        /// <returns></returns>
        public bool GetEventLiveShedlue(int deviceid, int dayofweek, ref string data)
        {
            // data is overwritten only when a schedule row is found; otherwise callers keep their
            // own initial value.
            bool hr = true;

            try
            {
                Monitor.Enter(m_Lock);
                // Stays -1 when the device has no privilege_device_additional row, and the
                // schedule query then runs with schedule_id '-1'.
                int scheduleid = -1;
                string command = string.Format("select * from privilege_device_additional where device_id='{0}'", deviceid);
                DataTable temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    scheduleid = Convert.ToInt32(temp_Datatable.Rows[0]["schedule_id"]);
                }
                temp_Datatable.Dispose();
                // Maps 0 to Sunday through 6 to Saturday, the same numbering as System.DayOfWeek.
                // Any other dayofweek makes the indexer throw KeyNotFoundException, and the method
                // returns false.
                Dictionary<int, string> day = new Dictionary<int, string>();
                day.Add(0, "sun");day.Add(1, "mon");day.Add(2, "tue");day.Add(3, "wed");
                day.Add(4, "thu");day.Add(5, "fri"); day.Add(6, "sat");
                // The day name is concatenated in as the selected column, so for dayofweek 1 the
                // command reads 'select mon from av_recording_schedule ...'.
                command = string.Format("select "+day[dayofweek] +" from av_recording_schedule where schedule_id='{0}'", scheduleid);
                temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    data = temp_Datatable.Rows[0][0].ToString();
                }
                temp_Datatable.Dispose();

            }
            catch (Exception e)
            {
                DB_Expection = e;
                Trace.WriteLine(e.Message);
                hr = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }

            return hr;
        }

        /// <summary>
        /// 得到GoogleMap上的简易信息
        /// </summary>
        /// <param name="data"></param>
        public bool GetGoogleMapData(EventData data)
        {
            // Walks from device to area to floor to building, each query using the ID the previous
            // step wrote into data. When a step finds no row, the ID already in data carries on to
            // the next query. data.Area, data.Floor and data.Build are dereferenced, and a failure
            // here is not traced.
            bool hr = true;

            try
            {
                Monitor.Enter(m_Lock);

                //deviceid先查areaid
                string command = string.Format("select * from privilege_device_area_mapping where device_id='{0}'", data.DeviceID);
                DataTable temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    data.AreaID = Convert.ToInt32(temp_Datatable.Rows[0]["area_id"]);
                }
                temp_Datatable.Dispose();
                //查floor
                command = string.Format("select * from privilege_area where area_id='{0}'", data.AreaID);
                temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    data.Area.Name = temp_Datatable.Rows[0]["area_name"].ToString();
                    data.FloorID = Convert.ToInt32(temp_Datatable.Rows[0]["floor_id"]);
                }
                temp_Datatable.Dispose();
                //查building
                command = string.Format("select * from privilege_floor where floor_id='{0}'", data.FloorID);
                temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    data.Floor.Name = temp_Datatable.Rows[0]["floor_name"].ToString();
                    data.BuildID = Convert.ToInt32(temp_Datatable.Rows[0]["building_id"]);
                }
                temp_Datatable.Dispose();
                //building
                command = string.Format("select * from privilege_building where building_id='{0}'", data.BuildID);
                temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    data.Build.Name = temp_Datatable.Rows[0]["building_name"].ToString();
                    data.Build.Info = temp_Datatable.Rows[0]["building_info"].ToString();
                    data.BuildID = Convert.ToInt32(temp_Datatable.Rows[0]["building_id"]);
                }
                temp_Datatable.Dispose();


            }
            catch (Exception e)
            {
                DB_Expection = e;
                hr = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return hr;
        }


        /// <summary>
        /// 拿shut请求的数据
        /// </summary>
        /// <returns></returns>
        public bool GetAreaData()
        {
            bool hr = true;
            try
            {
                Monitor.Enter(m_Lock);
            }
            catch (Exception e)
            {
                DB_Expection = e;
                hr = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return hr;
        }

        /// <summary>
        /// 得到live的全部信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool GetLiveData(EventData data)
        {
            // Fills data.Live and the playback flags for data.DeviceID from several tables in a
            // fixed order; later steps read the GroupID and CanPlayback that earlier ones wrote.
            bool hr = true;
            try
            {
                Monitor.Enter(m_Lock);

                //IP Port Account Password SourceCh
                string command = string.Format("select * from avmediaserver where DeviceId ='{0}'", data.DeviceID);
                DataTable temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    string temp_soucech = temp_Datatable.Rows[0]["SourceCh"].ToString();
                    // Remove(0, 3) drops the first three characters, so '/ch3' gives 3. If '/ch'
                    // sits elsewhere in the string, the remainder doesn't parse and Channel keeps
                    // its value.
                    if (temp_soucech.Contains("/ch"))
                    {
                        temp_soucech = temp_soucech.Remove(0, 3);

                        int temp_value = 0;
                        if (int.TryParse(temp_soucech, out temp_value))
                        {
                            data.Live.Channel = temp_value ;
                        }

                        else
                        {
                            Trace.WriteLine("");
                        }
                    }
                    data.Live.IP = temp_Datatable.Rows[0]["SourceIp"].ToString();
                    data.Live.Port = Convert.ToInt32(temp_Datatable.Rows[0]["SourcePort"]);
                    data.Live.Account = temp_Datatable.Rows[0]["SourceUserId"].ToString();
                    data.Live.Password = temp_Datatable.Rows[0]["SourceUserPw"].ToString();
                    data.Live.Suffix = temp_Datatable.Rows[0]["TriggerInfoCh"].ToString();
                    data.Live.MulticastIP = temp_Datatable.Rows[0]["multicastIp_pc"].ToString();
                    data.Live.MulticastPort = Convert.ToInt32(temp_Datatable.Rows[0]["multicastPort_pc"]);
                    data.Live.StreamingState = temp_Datatable.Rows[0]["StreamingState"].ToString(); // TCP/UDP/M
                    if (data.Live.StreamingState == "TCP")
                    {
                        Trace.WriteLine("");
                    }
                    data.Live.ScaledStreamingState = temp_Datatable.Rows[0]["ScaledStreamingState"].ToString();
                }
                //groupid
                command = string.Format("select * from privilege_device where device_id ='{0}'", data.DeviceID);
                temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    // device_group_id from privilege_device feeds the group query below; without a
                    // row, GroupID keeps its earlier value.
                    data.GroupID = Convert.ToInt32(temp_Datatable.Rows[0]["device_group_id"]);
                }
                temp_Datatable.Dispose();

                //format resolution can_playback
                command = string.Format("select * from privilege_device_group where device_group_id='{0}'", data.GroupID);
                temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    data.GroupID = Convert.ToInt32(temp_Datatable.Rows[0]["device_group_id"]);
                    data.Live.Resolution = temp_Datatable.Rows[0]["best_quality"].ToString();
                    data.Live.Format = temp_Datatable.Rows[0]["ocx_format"].ToString();
                    int temp_DVR = Convert.ToInt32(temp_Datatable.Rows[0]["is_DVR"]);
                    int temp_NVR = Convert.ToInt32(temp_Datatable.Rows[0]["is_NVR"]);
                    // Playback counts as possible when the group has is_DVR or is_NVR equal to 1.
                    data.CanPlayback = temp_DVR == 1 || temp_NVR == 1 ? true : false;
                }
                temp_Datatable.Dispose();

                // CanPlayback may still hold a value from before this call if the group row was
                // missing. For playback devices, the group from privilege_device_camera_direct
                // replaces GroupID, and that group's best_quality replaces the Resolution set
                // above.
                if (data.CanPlayback)
                {
                    command = string.Format("select device_group_id from privilege_device_camera_direct where DeviceId='{0}'", data.DeviceID);
                    temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                    if (temp_Datatable.Rows.Count > 0)
                    {
                        data.GroupID = Convert.ToInt32(temp_Datatable.Rows[0][0]);
                    }
                    temp_Datatable.Dispose();
                    //查看best_qua
                    command = string.Format("select best_quality  from privilege_device_group where device_group_id='{0}'", data.GroupID);
                    temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                    if (temp_Datatable.Rows.Count > 0)
                    {
                        data.Live.Resolution = temp_Datatable.Rows[0][0].ToString();
                    }
                    temp_Datatable.Dispose();
                }

                //camera ability
                command = string.Format("select device_args from privilege_device where device_id='{0}'", data.DeviceID);
                temp_Datatable = m_DB.GetRemoteInfoData(command, this.m_RemoteIP, "3306").Tables[0];
                if (temp_Datatable.Rows.Count > 0)
                {
                    string temp_hr = temp_Datatable.Rows[0][0].ToString();//是否支持相機能力
                    Trace.WriteLine("deviceid=" + data.DeviceID + "hr=" + temp_hr);
                    // Only the exact text 'Profile' in device_args sets IsProfileCamera; any other
                    // value clears it.
                    data.Live.IsProfileCamera = temp_hr == "Profile";
                }
                temp_Datatable.Dispose();

            }
            catch (Exception e)
            {
                DB_Expection = e;
                hr = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }



            return hr;
        }

        #endregion

        #region protected Method
        /// <summary>
        /// Replaces m_DB with a SQLite adapter without taking m_Lock and leaves both host fields
        /// unchanged. A failure is traced but not stored in DB_Expection.
        /// </summary>
        public bool Init_SQLite(string data)
        {
            bool hr = true;
            try
            {
                m_DB = new CQDB_SQLite(data);
            }
            catch (Exception e)
            {
                
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);
                hr = false;
            }
            
            return hr;
        }


        /// <summary>
        /// 连接server-DATA的db
        /// </summary>
        /// <param name="ip_remote">ip</param>
        /// <param name="ip_local">ip</param>
        /// <returns>是否成功连接</returns>
        public bool Init_MySQL(string ip_remote, string ip_local = "127.0.0.1")
        {
            // Creates the MySQL adapter with no arguments and stores the hosts that later queries
            // pass. No query runs here, so true only means the adapter object was built.
            bool hr = true;
            try
            {
                Monitor.Enter(m_Lock);
                m_DB = new CQDB_MySQL();
                this.m_RemoteIP = ip_remote;
                this.m_LocalIP = ip_local;
            }
            catch (Exception e)
            {
                DB_Expection = e;
                hr = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }

            return hr;
        }
        #endregion
    }
}
