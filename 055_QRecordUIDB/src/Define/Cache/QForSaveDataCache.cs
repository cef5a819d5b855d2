/*
 * Holds cached camera video settings and a set of named boolean triggers, with copy constructors
 * and value-based equality. A trigger cache owns its list of trigger entries, and copying it
 * rebuilds that list with new entry objects so the copy shares no entries with its source.
 * Equality on the cache compares the duration, then the entry count, then each entry in list
 * order, with entries compared by value and name. Objects of any other type fall back to object
 * equality.
 */
using System;
using DraneFen.Define;
using System.Collections.Generic;

namespace QRecordUIDB.Define.Cache
{
    #region Camera video

    /// <summary>
    /// Video settings compared field by field; the copy constructor takes every property from an
    /// existing instance.
    /// </summary>
    public class CQCameraVideoCacheData
    {
        public string NickName { get; set; }

        public string Resolution { get; set; }

        public int BitRate { get; set; }

        public string Quality { get; set; }

        public int FrameRate { get; set; }

        public CQCameraVideoCacheData()
        {
            NickName = "";
        }

        /// <summary>
        /// Chains to the parameterless constructor first, then overwrites each property from data,
        /// so data must not be null.
        /// </summary>
        public CQCameraVideoCacheData(CQCameraVideoCacheData data):this()
        {
            NickName = data.NickName;
            Resolution = data.Resolution;
            BitRate = data.BitRate;
            Quality = data.Quality;
            Resolution = data.Resolution;
            FrameRate = data.FrameRate;
        }

        /// <summary>
        /// Returns false at the first differing field, checking name, frame rate, bit rate,
        /// quality, then resolution; a null or other-typed argument goes to object equality, which
        /// gives false for null. Strings compare by value, so "" and null count as different names.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool res = true;

            CQCameraVideoCacheData data = obj as CQCameraVideoCacheData;

            if(data == null)
            {
                res = base.Equals(obj);
            }
            else if(this.NickName != data.NickName)
            {
                res = false;
            }
            else if(this.FrameRate != data.FrameRate)
            {
                res = false;
            }
            else if(this.BitRate != data.BitRate)
            {
                res = false;
            }
            else if(this.Quality != data.Quality)
            {
                res = false;
            }
            else if(this.Resolution != data.Resolution)
            {
                res = false;
            }

            return res;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    #endregion

    #region Camera Trigger
    /// <summary>
    /// 緩存觸發器 - 讓後端單元測試使用
    /// </summary>
    public class CQCameraTriggerCache
    {
        /// <summary>
        /// Trigger進行錄影的秒數
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// Order matters here, because Equals pairs entries by index.
        /// </summary>
        public List<CQCameraTriggerCacheData> Triggers { set; get; }


        public CQCameraTriggerCache()
        {
            Duration = 10;
            Triggers = new List<CQCameraTriggerCacheData>();
        }

        /// <summary>
        /// this() creates the empty list that Copy then clears and refills.
        /// </summary>
        public CQCameraTriggerCache(CQCameraTriggerCache data):this()
        {
            CQCameraTriggerCache.Copy(this,data);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            bool res = true;

            if(obj is CQCameraTriggerCache)
            {
                var data = obj as CQCameraTriggerCache;

                if(Duration != data.Duration)
                {
                    res = false;
                }
                else if(Triggers.Count != data.Triggers.Count)
                {
                    res = false;
                }

                if(res)
                {
                    // Counts already match at this point, so indexing Triggers with data's count
                    // stays in range. For example, [A,B] against [B,A] returns false at i = 0.
                    for(int i = 0; i < data.Triggers.Count; i++)
                    {
                        if(!Triggers[i].Equals(data.Triggers[i]))
                        {
                            res = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                res = base.Equals(obj);
            }

            return res;
        }

        /// <summary>
        /// Clears dst before copying, so earlier entries in dst are dropped, and each entry is
        /// copied into a new object. Passing the same instance as dst and src leaves it with no
        /// triggers, since its list is cleared before it is read.
        /// </summary>
        public static void Copy(CQCameraTriggerCache dst,CQCameraTriggerCache src)
        {
            dst.Triggers.Clear();
            dst.Duration = src.Duration;

            foreach(var i in src.Triggers)
            {
                dst.Triggers.Add(new CQCameraTriggerCacheData(i));
            }
        }
    }
    
    /// <summary>
    /// 緩存觸發器
    /// </summary>
    public class CQCameraTriggerCacheData
    {
        /// <summary>
        /// 觸發器的名字
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 觸發器的緩衝值
        /// </summary>
        public bool Value { get; set; }

        public CQCameraTriggerCacheData()
        {
            Name = "";
            Value = false;
        }
 
        /// <summary>
        /// Does not chain to the parameterless constructor, so both fields come straight from data,
        /// which must not be null.
        /// </summary>
        public CQCameraTriggerCacheData(CQCameraTriggerCacheData data)
        {
            Name = data.Name;
            Value = data.Value;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            bool res = true;

            if(obj is CQCameraTriggerCacheData)
            {
                var data = obj as CQCameraTriggerCacheData;

                // Value is checked before Name, and a mismatch in either gives false.
                if(Value != data.Value)
                {
                    res = false;
                }
                else if(Name != data.Name)
                {
                    res = false;
                }
            }
            else
            {
                res = base.Equals(obj);
            }

            return res;
        }
    }

    #endregion
}
