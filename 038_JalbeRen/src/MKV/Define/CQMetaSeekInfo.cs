/*
 * Represents a seek head: a list of seek entries, each pairing a stored element ID value with a
 * position. Each entry's payload is the size of those two children. The seek head sums all its
 * entries onto the incoming amount before calling the base.
 */
using System.Collections.Generic;

namespace JalbeRen.MKV.Define
{
    public class CQMetaSeekInfo : CQEbmlData
    {
        public CQMetaSeekInfo()
        {
            ID = "11-4D-9B-74";
            Datas = new List<CQSeekData>();
        }


        public CQMetaSeekInfo(CQEbmlData data)
            : base(data)
        {
            Datas = new List<CQSeekData>();
        }

        public List<CQSeekData> Datas { get; set; }

        protected override void CalculateSizeCore(ulong data)
        {
            ulong s = data;

            for (int x = 0; x < Datas.Count; x++)
            {
                Datas[x].CalculateSize();
                s += Datas[x].RealSize;
            }

            base.CalculateSizeCore(s);
        }
    }

    /// <summary>
    /// Inside this class, ID names the child element and hides the inherited string ID. Through a
    /// CQEbmlData reference, ID still returns this element's own ID string.
    /// </summary>
    public class CQSeekData : CQEbmlData
    {
        public CQSeekData()
        {
            // base. is required here, because a plain ID now refers to the child property declared
            // below.
            base.ID = "4D-BB";
            ID = new CQEbmlData_UINT32("53-AB");
            Pos = new CQEbmlData_UINT32("53-AC");
        }

        public CQSeekData(CQEbmlData data)
            : base(data)
        {
        }

        public CQEbmlData_UINT32 ID { get; set; }
        public CQEbmlData_UINT32 Pos { get; set; }

        public override string ToString()
        {
            return string.Format("ID:{0} Pos:{1}", ID.Value, Pos.Value);
        }

        /// <summary>
        /// Example: if the child ID reports RealSize 7 and Pos reports 4, data + 11 goes to the
        /// base.
        /// </summary>
        protected override void CalculateSizeCore(ulong data)
        {
            ulong s = data;

            ID.CalculateSize();
            s += ID.RealSize;

            Pos.CalculateSize();
            s += Pos.RealSize;

            base.CalculateSizeCore(s);
        }
    }
}
