/*
 * Loads camera connection records through a database adapter chosen at start-up and turns them
 * into CameraData lists. InitMySQL or InitSQLite must run first to set m_DB. Each query method
 * then takes m_Mutex, runs one or more select statements through GetInfoData, copies columns into
 * CameraData or out parameters, and stores any exception in DB_Expection instead of throwing.
 * Storage, DVR and NVR cameras are found the same way: flagged groups, then their devices, then
 * each device's avmediaserver and privilege_device_additional rows. LoadCamera chains these into
 * m_List, while Get306Data1 and Get306Data2 build the same records in two calls through
 * m_GroupDevices.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Diagnostics;

using DB.Adapter;
using System.Data;
using System.Threading;

namespace QuickPlay.DB
{
    class DataBase
    {
        /// <summary>
        /// Query adapter set by InitMySQL or InitSQLite; while it is null, every query method fails
        /// inside its try and returns false, with a NullReferenceException in DB_Expection.
        /// </summary>
        IQDB m_DB;
        /// <summary>
        /// One lock shared by every query method, so query calls on the same instance run one at a
        /// time; LoadCamera appends to m_List between these locked calls, not under the lock.
        /// </summary>
        object m_Mutex;
        /// <summary>
        /// Holds the exception from the most recent failed call; a later successful call leaves it
        /// unchanged, so check the return value before reading it.
        /// </summary>
        public Exception DB_Expection { get; set; }

        /// <summary>
        /// 連接資料庫
        /// </summary>
        /// <returns>傳回成功失敗</returns>
        public bool InitMySQL()
        {
            // Replaces any earlier adapter and runs no query here, so unless the adapter
            // constructor throws this returns true; database problems then show up as false from
            // the query methods.
            m_DB = new CQDB_MySQL();

            return true;
        }

        public bool InitSQLite(string sqlitefile)
        {
            // Same contract as InitMySQL, with the SQLite file path handed to the adapter.
            m_DB = new CQDB_SQLite(sqlitefile);
            return true;
        }
        /// <summary>
        /// Accumulates cameras from LoadCamera and Get306Data2; nothing here clears it, so repeated
        /// calls add duplicate entries.
        /// </summary>
        public List<CameraData> m_List = new List<CameraData>();
        /// <summary>
        /// Staging list filled by Get306Data1 and read by Get306Data2.
        /// </summary>
        List<CameraData1> m_GroupDevices = new List<CameraData1>();
        public DataBase()
        {        
            m_Mutex = new Object();
        }
        /// <summary>
        /// 取得快照路徑
        /// </summary>
        /// <returns>傳回成功失敗</returns>
        public bool GetSnapshotPath( out string path)
        {
            // Set before locking, so callers get an empty path when the row is missing or the
            // query throws.
            path = "";
            bool success = true;
            Monitor.Enter(m_Mutex);
            try
            {
                // Settings come from the single remote_setting row with rowid 1, the same row
                // GetBackupPath reads; a missing row still returns true with path left empty.
                string strSQL = string.Format("select * from remote_setting where rowid='{0}'", 1);
                DataTable table = m_DB.GetInfoData(strSQL).Tables[0];
                if (table.Rows.Count > 0)
                {
                    path = table.Rows[0]["snap_path"].ToString();
                }
                table.Dispose();
            }
            catch (Exception ex)
            {
                success = false;
                DB_Expection = ex;
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            Monitor.Exit(m_Mutex);
            return success;
        }

        public void LoadCamera(bool all)
        {
            List<CameraData> cameras;
            // Storage-group cameras come first, and only when all is true; DVR and then NVR
            // cameras always follow, so with all false m_List gets DVR entries before NVR ones.
            if (all)
            {
            // Return values are ignored: a getter that fails part-way still hands back the cameras
            // it built, and those are appended like a full result.
            GetStroageCamera(out cameras);
            m_List.AddRange(cameras);
            // Clearing the temporary list leaves m_List untouched, since AddRange already copied
            // the references; each getter then assigns a fresh list to cameras.
            cameras.Clear();
            
            }

            GetDVR(out cameras);
            m_List.AddRange(cameras);
            cameras.Clear();
            GetNVR(out cameras);

            m_List.AddRange(cameras);
            cameras.Clear();


        }

        /// <summary>
        /// Three steps: groups with is_CameraStorage 1, then the devices of each group, then each
        /// device's avmediaserver row and MAC. Returns false on the first exception, with cameras
        /// holding the cameras built so far.
        /// </summary>
        public bool GetStroageCamera(out List<CameraData> cameras)
        {
            bool success = true;
            Monitor.Enter(m_Mutex);
            // Assigned before the try, so the out parameter is set on every path.
            cameras = new List<CameraData>();
            try
            {
                List<int> groupIds = new List<int>();
                string strSQL = string.Format("select * from privilege_device_group  where is_CameraStorage='1'");
                DataTable table = m_DB.GetInfoData(strSQL).Tables[0];
                for (int i = 0; i < table.Rows.Count; i++)
                {
                   // Convert.ToInt32 throws on a NULL id, which ends the whole method with false.
                   groupIds.Add( Convert.ToInt32(table.Rows[i]["device_group_id"]));
                }
                table.Dispose();

                // Example: groups 3 and 5 flagged, group 3 holding devices 10 and 11 and group 5
                // holding device 12, give devices 10, 11, 12 in that order and three cameras.
                List<CameraData1> devices = new List<CameraData1>();
                foreach (int id in groupIds)
                {

                    strSQL = string.Format("select * from privilege_device  where device_group_id='{0}'",id);
                    table = m_DB.GetInfoData(strSQL).Tables[0];
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        int device_id = Convert.ToInt32(table.Rows[i]["device_id"]);

                        string device_name = table.Rows[i]["device_name"].ToString();
                        devices.Add(new CameraData1(device_id,device_name));

                    }
                    table.Dispose();

                }


                // A device listed in two flagged groups is looked up twice and yields two cameras.
                foreach (CameraData1 device in devices)
                {
                    strSQL = string.Format("select * from avmediaserver where DeviceId='{0}'", device.Device_id);
                    table = m_DB.GetInfoData(strSQL).Tables[0];
                    // A camera is added for every device even without an avmediaserver row; it
                    // then keeps CameraData's defaults, DeviceName and Device_id included.
                    CameraData camera = new CameraData();
                    // With several avmediaserver rows each one overwrites the fields, so the last
                    // row returned wins.
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        camera.DeviceName = device.DeviceName;
                        camera.IP = table.Rows[i]["SourceIp"].ToString();
                        camera.UserName = table.Rows[i]["SourceUserId"].ToString();
                        camera.Password = table.Rows[i]["SourceUserPw"].ToString();
                        camera.Port = Convert.ToInt32(table.Rows[i]["SourcePort"]);
                        camera.Channel = table.Rows[i]["SourceCh"].ToString();
                        camera.Device_id = device.Device_id;
                    }
                    table.Dispose();
                    strSQL = string.Format("select * from privilege_device_additional where device_id='{0}'", device.Device_id);
                    table = m_DB.GetInfoData(strSQL).Tables[0];
                    // Only the first additional row's MAC is used; without such a row Mac keeps
                    // its default.
                    if (table.Rows.Count > 0)
                    {
                        camera.Mac = table.Rows[0]["device_mac"].ToString();
                    }
                    table.Dispose();
                    cameras.Add(camera);
                  
                }
            }
            catch (Exception ex)
            {
                success = false;
                DB_Expection = ex;
                Trace.WriteLine(ex.Message);
            }
            Monitor.Exit(m_Mutex);
            return success;
        }

        /// <summary>
        /// Builds one camera per entry of m_GroupDevices and appends it straight to m_List, using the same
        /// steps as the device loop in GetStroageCamera. Entries already in m_GroupDevices are never
        /// removed here.
        /// </summary>
        public bool Get306Data2()
        {
            bool success = true;
            Monitor.Enter(m_Mutex);
            try
            {
                // The loop runs while the lock is held, and Get306Data1 needs the same lock, so no
                // other thread can add entries through it during this loop; with no earlier
                // Get306Data1 call nothing is added.
                foreach (CameraData1 device in m_GroupDevices)
                {
                    CameraData camera = new CameraData();
                    string strSQL = string.Format("select * from avmediaserver where DeviceId='{0}'", device.Device_id);
                    DataTable table = m_DB.GetInfoData(strSQL).Tables[0];
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        camera.DeviceName = device.DeviceName;
                        camera.IP = table.Rows[i]["SourceIp"].ToString();
                        camera.UserName = table.Rows[i]["SourceUserId"].ToString();
                        camera.Password = table.Rows[i]["SourceUserPw"].ToString();
                        camera.Port = Convert.ToInt32(table.Rows[i]["SourcePort"]);
                        camera.Channel = table.Rows[i]["SourceCh"].ToString();
                        camera.Device_id = device.Device_id;                      
                    }
                    table.Dispose();
                    strSQL = string.Format("select * from privilege_device_additional where device_id='{0}'", device.Device_id);
                    table = m_DB.GetInfoData(strSQL).Tables[0];
                    if (table.Rows.Count > 0)
                    {
                        camera.Mac = table.Rows[0]["device_mac"].ToString();
                    }
                    table.Dispose();
                    // Each camera goes straight into m_List rather than into a returned list, so
                    // cameras added before an exception stay there; IsNVR is not set on this path.
                    m_List.Add(camera);
                    
                }
            }
            catch (Exception ex)
            {
                success = false;
                DB_Expection = ex;
                Trace.WriteLine(ex.Message);
            }
            Monitor.Exit(m_Mutex);
            return success;
        }

        /// <summary>
        /// Appends the devices of group id to m_GroupDevices. Calling it twice with the same id adds those
        /// devices twice.
        /// </summary>
        public bool Get306Data1(int id)
        {
            bool success = true;
            Monitor.Enter(m_Mutex);
            try
            {
                // The id is not checked; an id that matches no rows returns true with nothing
                // added.
                string strSQL = string.Format("select * from privilege_device  where device_group_id='{0}'", id);
                DataTable table = m_DB.GetInfoData(strSQL).Tables[0];
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    int device_id = Convert.ToInt32(table.Rows[i]["device_id"]);

                    string device_name = table.Rows[i]["device_name"].ToString();
                    m_GroupDevices.Add(new CameraData1(device_id, device_name));
                   
                }
                table.Dispose();
            }
            catch (Exception ex)
            {
                success = false;
                DB_Expection = ex;
                Trace.WriteLine(ex.Message);
            }
            Monitor.Exit(m_Mutex);
            return success;
        }


        public bool Get306Info( out int id, out string info)
        {
            bool success = true;
            // Defaults returned when no group is named 306 or the query throws; in the first case
            // success stays true, so callers should also test id against -1.
            id = -1;
            info = string.Empty;
            Monitor.Enter(m_Mutex);
            try
            {
                 // The group is matched by its name, formatted from the number 306, and only the
                 // first matching row is used.
                 string strSQL = string.Format("select * from privilege_device_group  where device_group_name='{0}'",306);
                DataTable table = m_DB.GetInfoData(strSQL).Tables[0];
                if (table.Rows.Count > 0)
                {
                    id = Convert.ToInt32( table.Rows[0]["device_group_id"]);
                    info  = table.Rows[0]["device_group_info"].ToString(); 
                }
                table.Dispose();
            }
            catch (Exception ex)
            {
                success = false;
                DB_Expection = ex;
                Trace.WriteLine(ex.Message);
            }
            Monitor.Exit(m_Mutex);
            return success;
        }
        /// <summary>
        /// 取得備份路徑
        /// </summary>
        /// <returns>傳回成功失敗</returns>
        public bool GetBackupPath(out string path)
        {
            path = "";
            bool success = true;
            Monitor.Enter(m_Mutex);
            try
            {
                // Same remote_setting row as GetSnapshotPath, read for the backup_path column
                // instead.
                string strSQL = string.Format("select * from remote_setting where rowid='{0}'", 1);
                DataTable table = m_DB.GetInfoData(strSQL).Tables[0];
                if (table.Rows.Count > 0)
                {
                    path = table.Rows[0]["backup_path"].ToString();
                }
                table.Dispose();
            }
            catch (Exception ex)
            {
                success = false;
                DB_Expection = ex;
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            Monitor.Exit(m_Mutex);
            return success;
        }

        public bool GetDVR(out List<CameraData> cameras)
        {
            bool success = true;
            Monitor.Enter(m_Mutex);
            cameras = new List<CameraData>();
            try
            {
                List<int> groupIds = new List<int>();
                // Only the flag column differs from GetStroageCamera and GetNVR; group, device and
                // per-device lookups follow the same steps.
                string strSQL = string.Format("select * from privilege_device_group  where is_DVR='{0}'", 1);
                DataTable table = m_DB.GetInfoData(strSQL).Tables[0];
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    groupIds.Add( Convert.ToInt32( table.Rows[i]["device_group_id"]));
                }
                table.Dispose();

                List<CameraData1> devices = new List<CameraData1>(); 
                foreach(int id in groupIds)
                {

                    strSQL = string.Format("select * from privilege_device   where device_group_id='{0}'", id);
                    table = m_DB.GetInfoData(strSQL).Tables[0];
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        int device_id = Convert.ToInt32(table.Rows[i]["device_id"]);

                        string device_name = table.Rows[i]["device_name"].ToString();
                        devices.Add(new CameraData1(device_id, device_name));

                    }
                    table.Dispose();
                
                }


                foreach (CameraData1 device in devices)
                {
                    CameraData camera = new CameraData();
                    strSQL = string.Format("select * from avmediaserver where DeviceId='{0}'", device.Device_id);
                    table = m_DB.GetInfoData(strSQL).Tables[0];
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        camera.DeviceName = device.DeviceName;
                        camera.IP = table.Rows[i]["SourceIp"].ToString();
                        camera.UserName = table.Rows[i]["SourceUserId"].ToString();
                        camera.Password = table.Rows[i]["SourceUserPw"].ToString();
                        camera.Port = Convert.ToInt32(table.Rows[i]["SourcePort"]);
                        camera.Channel = table.Rows[i]["SourceCh"].ToString();
                        camera.Device_id =  device.Device_id;
                    }
                    table.Dispose();
                    strSQL = string.Format("select * from privilege_device_additional where device_id='{0}'", device.Device_id);
                    table = m_DB.GetInfoData(strSQL).Tables[0];
                    if (table.Rows.Count > 0)
                    {
                        camera.Mac = table.Rows[0]["device_mac"].ToString();
                    }
                    table.Dispose();
                    // Set after the row loop, so DVR cameras are marked false even when no
                    // avmediaserver row exists.
                    camera.IsNVR = false;
                    cameras.Add(camera);
                }
            }
            catch (Exception ex)
            {
                success = false;
                DB_Expection = ex;
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            Monitor.Exit(m_Mutex);
            return success;
        }

        public bool GetNVR(out List<CameraData> cameras)
        {
            bool success = true;
            Monitor.Enter(m_Mutex);
            cameras = new List<CameraData>();
            try
            {
                List<int> groupIds = new List<int>();
                // Groups flagged is_NVR; a group flagged both is_DVR and is_NVR has its devices
                // returned by both GetDVR and GetNVR.
                string strSQL = string.Format("select * from privilege_device_group  where is_NVR='{0}'", 1);
                DataTable table = m_DB.GetInfoData(strSQL).Tables[0];
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    groupIds.Add(Convert.ToInt32(table.Rows[i]["device_group_id"]));
                }
                table.Dispose();

                List<CameraData1> devices = new List<CameraData1>();
                foreach (int id in groupIds)
                {

                    strSQL = string.Format("select * from privilege_device   where device_group_id='{0}'", id);
                    table = m_DB.GetInfoData(strSQL).Tables[0];
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        int device_id = Convert.ToInt32(table.Rows[i]["device_id"]);

                        string device_name = table.Rows[i]["device_name"].ToString();
                        devices.Add(new CameraData1(device_id, device_name));

                    }
                    table.Dispose();

                }


                foreach (CameraData1 device in devices)
                {
                    CameraData camera = new CameraData();
                    strSQL = string.Format("select * from avmediaserver where DeviceId='{0}'", device.Device_id);
                    table = m_DB.GetInfoData(strSQL).Tables[0];
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        // Also set again after the loop; that later assignment is the one that
                        // covers devices with no avmediaserver row.
                        camera.IsNVR = true;
                        camera.DeviceName = device.DeviceName;
                        camera.IP = table.Rows[i]["SourceIp"].ToString();
                        camera.UserName = table.Rows[i]["SourceUserId"].ToString();
                        camera.Password = table.Rows[i]["SourceUserPw"].ToString();
                        camera.Port = Convert.ToInt32(table.Rows[i]["SourcePort"]);
                        camera.Channel = table.Rows[i]["SourceCh"].ToString();
                        camera.Device_id = device.Device_id;
                    }
                    table.Dispose();
                    strSQL = string.Format("select * from privilege_device_additional where device_id='{0}'", device.Device_id);
                    table = m_DB.GetInfoData(strSQL).Tables[0];
                    if (table.Rows.Count > 0)
                    {
                        camera.Mac = table.Rows[0]["device_mac"].ToString();
                    }
                    table.Dispose();
                    camera.IsNVR = true;

                    cameras.Add(camera);
                }
            }
            catch (Exception ex)
            {
                success = false;
                DB_Expection = ex;
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            Monitor.Exit(m_Mutex);
            return success;
        }


    }
}
