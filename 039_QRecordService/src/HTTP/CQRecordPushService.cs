/*
 * Buffers recording-state, disk-status, trigger-event and overwrite notifications between
 * producers that call the Push overloads and a consumer that drains them with the matching Pop
 * overload. Each of the four kinds has its own collection and its own lock object, so one kind
 * never waits on another. Each Pop hands back what has built up and empties that buffer, so a
 * pushed item is returned by at most one Pop. Exceptions inside any overload are written to Trace
 * and swallowed, and every Push returns true either way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QRecordUIDB;
using QRecordComponent.DB;
using QRecordComponent.DB.Define;
using QFFmpeg;
using QRecordUIDB.Define;
using System.Threading;
using QRecordService.HDD;
using Newtonsoft.Json;
using System.Diagnostics;
using IQRecordService;


namespace QRecordService.HTTP
{
    /// <summary>
    /// 状态推送服务
    /// </summary>
    public class CQRecordPushService:
        IQRecordManager_RecordState,
        IQRecordManager_HDD,
        IQRecordManager_Trigger,
        IQRecordManager_Overwrite
    {
        /// <summary>
        /// 数据上一次的一个状态
        /// </summary>
        HashSet<CameraStreamData> m_LastRecordStatsChanges = new HashSet<CameraStreamData>();
        /// <summary>
        /// The four lock objects are assigned in the constructor, so they exist before any Push or
        /// Pop can run.
        /// </summary>
        object m_RecordStateLock;

        /// <summary>
        /// Holds only the most recent disk snapshot, because Push clears the list before adding.
        /// </summary>
        List<HDDStatus> m_LastDiskStatusChanges = new List<HDDStatus>();
        object m_HDDLock;

        /// <summary>
        /// Events build up per camera until the next Pop. Keys use CameraData equality, so two
        /// equal camera objects share one list.
        /// </summary>
        Dictionary<CameraData, List<CQEventManagerData>> m_LastEventMap = 
            new Dictionary<CameraData, List<CQEventManagerData>>();
        object m_TriggerLock;

        /// <summary>
        /// Overwrite records collected per stream; this buffer is created in the constructor rather
        /// than at the declaration.
        /// </summary>
        Dictionary<CameraStreamData, List<CQPlayFileMangerData>> m_LastOverwrites;
        object m_OverwriteLock;

        public CQRecordPushService()
        {
            m_LastOverwrites = new Dictionary<CameraStreamData, List<CQPlayFileMangerData>>();
            m_RecordStateLock = new object();
            m_TriggerLock = new object();
            m_HDDLock = new object();
            m_OverwriteLock = new object();
        }
        /// <summary>
        /// Drains the disk snapshot. The caller always gets a non-null list, which is empty when
        /// nothing was pushed since the last Pop.
        /// </summary>
        public void Pop(out List<HDDStatus> data)
        {
            data = new List<HDDStatus>();
            try
            {
                Monitor.Enter(m_HDDLock);
                //转移
                data.AddRange(m_LastDiskStatusChanges);
                //清除
                m_LastDiskStatusChanges.Clear();
            }
            catch (Exception ex)
            {
               Trace.WriteLine(ex.Message); 
               Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                Monitor.Exit(m_HDDLock);
            }

        }
        public bool Push(List<HDDStatus> data)
        {
            try
            {
                Monitor.Enter(m_HDDLock);
                // Clearing first makes this a replace rather than an append. If data is null,
                // AddRange throws after the clear, so the buffer ends empty and the error is only
                // traced.
                m_LastDiskStatusChanges.Clear();
                m_LastDiskStatusChanges.AddRange(data);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                Monitor.Exit(m_HDDLock);
            }
            return true;
        }
        /// <summary>
        /// Records a stream whose record state changed. The set keeps one entry per equal stream,
        /// so pushing the same stream three times before a Pop returns it once.
        /// </summary>
        public bool  Push(CameraStreamData  data)
        {
            try
            {
                Monitor.Enter(m_RecordStateLock);
                if (!m_LastRecordStatsChanges.Contains(data))
                {
                    m_LastRecordStatsChanges.Add(data);
                }
                //如果存在相同的情况可以不管了....因为会刷新
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                Monitor.Exit(m_RecordStateLock);
            }

            return true;
        }

        /// <summary>
        /// Returns the distinct changed streams since the last Pop, never null. It then clears the
        /// set so the next Pop sees only new changes.
        /// </summary>
        public void Pop(out List<CameraStreamData> data)
        {
            data = new List<CameraStreamData>();
            try
            {
                Monitor.Enter(m_RecordStateLock);
                data.AddRange(m_LastRecordStatsChanges);
                // Traces each stream's URL and record status while the lock is still held.
                foreach (var item in data)
                {
                    Trace.WriteLine(string.Format("{0} {1}", item.URL, item.RecordStatus));
                }
                m_LastRecordStatsChanges.Clear();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                Monitor.Exit(m_RecordStateLock);
            }
        }


        /// <summary>
        /// Appends events for a camera and creates its list on first use. For example, pushes of 3
        /// and then 2 events for the same camera give one list of 5 at the next Pop.
        /// </summary>
        public bool Push(CameraData source, List<CQEventManagerData> data)
        {
            Monitor.Enter(m_TriggerLock);
            try
            {
                if (!m_LastEventMap.ContainsKey(source))
                {
                    m_LastEventMap.Add(source, new List<CQEventManagerData>());
                }
                m_LastEventMap[source].AddRange(data);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                Monitor.Exit(m_TriggerLock);
            }
            return true;
        }

        /// <summary>
        /// Moves every camera's list into a fresh dictionary. The same list objects are handed
        /// over, and clearing the map drops only the map's references, so the caller's lists keep
        /// their events.
        /// </summary>
        public void Pop(out Dictionary<CameraData, List<CQEventManagerData>> data)
        {
            data = new Dictionary<CameraData, List<CQEventManagerData>>();
            try
            {
                Monitor.Enter(m_TriggerLock);
                for (int iLoop = 0; iLoop < m_LastEventMap.Count; iLoop++)
                {
                    data.Add(m_LastEventMap.ElementAt<KeyValuePair<CameraData, List<CQEventManagerData>>>(iLoop).Key,
                        m_LastEventMap.ElementAt<KeyValuePair<CameraData, List<CQEventManagerData>>>(iLoop).Value);
                }
                m_LastEventMap.Clear();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                Monitor.Exit(m_TriggerLock);
            }
        }



        /// <summary>
        /// Adds one overwrite record to the stream's list, creating that list the first time the
        /// stream is seen.
        /// </summary>
        public bool Push(CameraStreamData data, CQPlayFileMangerData ow)
        {
            try
            {
                Monitor.Enter(m_OverwriteLock);
                if (!m_LastOverwrites.ContainsKey(data))
                {
                    m_LastOverwrites.Add(data, new List<CQPlayFileMangerData>());
                }
                m_LastOverwrites[data].Add(ow);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                Monitor.Exit(m_OverwriteLock);
            }

            return true;
        }

        /// <summary>
        /// Unlike the other Pop overloads, this one outputs null when nothing is pending, so
        /// callers must check for null before using the result.
        /// </summary>
        public void Pop(out Dictionary<CameraStreamData, List<CQPlayFileMangerData>> data)
        {
            data = null;
            try
            {
                Monitor.Enter(m_OverwriteLock);
                if (m_LastOverwrites.Count > 0)
                {
                    data = new Dictionary<CameraStreamData, List<CQPlayFileMangerData>>();
                    // Copies each pair by index. The lists move by reference, as in the trigger
                    // Pop.
                    for (int iLoop = 0; iLoop < m_LastOverwrites.Count; iLoop++)
                    {
                        data.Add(m_LastOverwrites.ElementAt<KeyValuePair<CameraStreamData, List<CQPlayFileMangerData>>>(iLoop).Key,
                            m_LastOverwrites.ElementAt<KeyValuePair<CameraStreamData, List<CQPlayFileMangerData>>>(iLoop).Value);
                    }
                    m_LastOverwrites.Clear();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                Monitor.Exit(m_OverwriteLock);
            }
        }
    }
}
