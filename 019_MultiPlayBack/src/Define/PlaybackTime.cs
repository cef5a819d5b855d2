using System;
using System.Collections.Generic;
using System.Linq;
using MultiPlayBack.UIData;
using MultiPlayBackCommon.Define;

namespace MultiPlayBack.Define
{
    /// <summary>
    /// Where a channel's recordings lie against its timeline: the time maths of MultiPlayback's search.
    /// </summary>
    public static class PlaybackTime
    {
        /// <summary>
        /// If the current time falls inside a segment, the result is that segment's end. Otherwise,
        /// in Channel mode the time moves back to the last end only when that end is earlier: with
        /// segments 08:00 to 09:00 and a current time of 10:00, the result is 09:00. In NVR mode it
        /// moves to the latest end across all channels.
        /// </summary>
        public static DateTime FindLastPlayTime(PlaybackData data)
        {
            DateTime ret = data.Timeline.CurrentDateTime;

            //是否有搜到資料
            List<BufferShowData> hasdata = HasData(data);

            if (hasdata.Count > 0)
            {
                ret = hasdata.Last().End;
            }
            else //沒搜到資料，找現在的通道延長
            {
                if (data.Timeline.TotalDeviceData.ContainsKey(data.Timeline.Index))
                {
                    switch (data.PlaybackMode)
                    {
                        case MultiPlayBackUIData.SelectModes.NVR:
                            ret = data.Timeline.TotalDeviceData.Max();
                            break;
                        case MultiPlayBackUIData.SelectModes.Channel:
                            if (data.Timeline.TotalDeviceData[data.Timeline.Index].Count > 0)
                            {
                                if (data.Timeline.TotalDeviceData[data.Timeline.Index].Last().End < data.Timeline.CurrentDateTime)
                                {
                                    ret = data.Timeline.TotalDeviceData[data.Timeline.Index].Last().End;
                                }
                            }
                            break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// 檢查是否有錄影資料
        /// </summary>
        /// <param name="begin">比較起始</param>
        /// <param name="end">比較結束</param>
        /// <param name="index">id</param>
        /// <returns></returns>
        public static List<BufferShowData> HasData(PlaybackData data, DateTime begin, DateTime end, int index = -1)
        {
            int id = data.Timeline.Index;

            // -1 means the timeline's own index. Any other value selects one channel in NVR mode.
            if (index != -1)
            {
                id = index;
            }

            if (data.Timeline.TotalDeviceData.ContainsKey(id))
            {
                List<BufferShowData> lhead = data.Timeline.TotalDeviceData[id];
                // This is an open-interval overlap test, so touching ranges do not count. A
                // segment from 09:00 to 10:00 does not match a range from 10:00 to 11:00.
                var query = lhead.Where(oo => oo.Begin < end & begin < oo.End);
                if (query.Count() > 0)
                {
                    return query.ToList();
                }
            }
            // Never returns null. An empty list means no recording.
            return new List<BufferShowData>();
        }

        public static List<BufferShowData> HasData(PlaybackData data)
        {
            switch (data.PlaybackMode)
            {
                case MultiPlayBackUIData.SelectModes.NVR:
                    List<BufferShowData> hasNVRData = new List<BufferShowData>();
                    for (int i = 0; i < data.Timeline.TotalDeviceData.Count; i++)
                    {
                        List<BufferShowData> lhead = data.Timeline.TotalDeviceData.ElementAt(i).Value;
                        // The current time must lie strictly inside a segment. A time exactly at
                        // Begin or End finds nothing, which blocks OpenCGI there.
                        var query = lhead.Where(oo => oo.Begin < data.Timeline.CurrentDateTime & data.Timeline.CurrentDateTime < oo.End);
                        if (query.Count() > 0)
                        {
                            hasNVRData.AddRange(query.ToList());
                        }
                    }
                    return hasNVRData;
                case MultiPlayBackUIData.SelectModes.Channel:
                    if (data.Timeline.TotalDeviceData.ContainsKey(data.Timeline.Index))
                    {
                        List<BufferShowData> lhead = data.Timeline.TotalDeviceData[data.Timeline.Index];
                        var query = lhead.Where(oo => oo.Begin < data.Timeline.CurrentDateTime & data.Timeline.CurrentDateTime < oo.End);
                        if (query.Count() > 0)
                        {
                            return query.ToList();
                        }
                    }
                    break;
            }

            return new List<BufferShowData>();
        }
    }
}
