/*
 * Keeps one shared list of camera records behind a reader-writer lock, so that FTP sub-sessions
 * can resolve folder names to cameras while the device-change interface adds, removes or clears
 * them. Each sub-session passed to AddSubSession has its two camera events wired to handlers here,
 * so every such sub-session reads the same list. List changes take the write lock, and the query
 * methods take the read lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QRecordUIDB.Define;
using QRecordService;
using QRecordComponent.DB;
using System.Diagnostics;
using System.Threading;
using IQRecordService;

namespace QRecordService.FTP
{
    public class CQFTPService : IQDeviceChange
    {
        // 保存觸發的服務
        public List<DraneFen.Protocol.FTP.IQFtpProcess> SubSessions { get; set; }
        // 存放所有帶存取的Device
        List<CameraData> m_Devices;
       readonly ReaderWriterLockSlim m_Lock;

        public CQFTPService()
        {
            SubSessions = new List<DraneFen.Protocol.FTP.IQFtpProcess>();
            m_Devices = new List<CameraData>();
            m_Lock = new ReaderWriterLockSlim();
        }
        // 加入subsystem
        public void AddSubSession(CQFTPSubService data)
        {
            // These handlers are the only route by which a sub-session reaches m_Devices, so a
            // session added straight to SubSessions cannot resolve any camera.
            data.OnGetAllCamera += new CQFTPSubService.GetAllCameraDelegate(data_OnGetAllCamera);
            data.OnGetCamera += new CQFTPSubService.GetCameraDelegate(data_OnGetCamera);
            SubSessions.Add(data);
        }


        /// <summary>
        /// A positive key takes precedence and channel is consulted only when key is zero or
        /// negative; GetCamera passes -1 for the unused one, so "CH5" arrives as (-1, 5) and takes
        /// the channel branch. With duplicates the first match in list order wins, and with neither
        /// value positive data stays null.
        /// </summary>
        void data_OnGetCamera(int key, int channel, out CameraData data)
        {
            data = null;
            List<CameraData> devices;
            m_Lock.EnterReadLock();
            try
            {
                // Copies the list under the read lock so the search below runs after the lock is
                // released.
                devices = m_Devices.ToList();
            }
            finally
            {
                m_Lock.ExitReadLock();
            }
            // 如果key > 0時，透過key去尋找Device，否則如果channel > 0，則透過channel去搜尋
            if (key > 0)
            {
                var LinQ = from x in devices where x.IPData.Key == key select x;
                if (LinQ.Count() > 0)
                {
                    data = LinQ.First();
                }
            }
            else if (channel > 0)
            {
                var LinQ = from x in devices where x.Channel == channel select x;
                if (LinQ.Count() > 0)
                {
                    data = LinQ.First();
                }
            }
            else
            {
                Trace.WriteLine(String.Format(""));
            }
            if (data == null)
            {
                Trace.WriteLine(String.Format(""));
            }
        }

        void data_OnGetAllCamera(out List<CameraData> data)
        {
            data = m_Devices;
        }

        #region IQDeviceChange 成員

        /// <summary>
        /// Always returns true. An exception from the list change is written to trace and not
        /// rethrown.
        /// </summary>
        public bool DeviceChange_Add(CameraData data)
        {
            try
            {
                m_Lock.EnterWriteLock();
                // Duplicates are not checked, so the same record can be held twice.
                m_Devices.Add(data);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
            return true;
        }

        public bool DeviceChange_Remove(CameraData data)
        {
            try
            {
                m_Lock.EnterWriteLock();
                // Removes only the first equal entry; returns true whether or not anything was
                // found.
                m_Devices.Remove(data);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
            return true;
        }

        public bool DeviceChange_Clear()
        {
            try
            {
                m_Lock.EnterWriteLock();
                m_Devices.Clear();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
            return true;
        }

        /// <summary>
        /// The result follows the order of m_Devices, not of the channels argument, and repeated
        /// channels add nothing extra. cameras is never null and is empty when false is returned.
        /// </summary>
        public bool DeviceChange_GetCameraDataFromChannel(List<int> channels, out List<CameraData> cameras)
        {
            cameras = new List<CameraData>();
            try
            {
                m_Lock.EnterReadLock();
                cameras.AddRange(from x in m_Devices where channels.Contains(x.Channel) select x);
            }
            finally
            {
                m_Lock.ExitReadLock();
            }
            return cameras.Count > 0;
        }

        /// <summary>
        /// Same as the channel query, matched on IPData.Key instead.
        /// </summary>
        public bool DeviceChange_GetCameraDataFromKey(List<int> keys, out List<CameraData> cameras)
        {
            cameras = new List<CameraData>();
            try
            {
                m_Lock.EnterReadLock();
                cameras.AddRange(from x in m_Devices where keys.Contains(x.IPData.Key) select x);
            }
            finally
            {
                m_Lock.ExitReadLock();
            }
            return cameras.Count > 0;
        }

        #endregion
    }
}
