using System;

namespace JalbeRen.MKV.Define
{
    /// <summary>
    /// Base of every EBML element: its ID as dash-separated hex bytes ("1A-45-DF-A3"), its payload
    /// size, and its full encoded size (ID bytes, size field and payload).
    /// </summary>
    public class CQEbmlData
    {
        public CQEbmlData()
        {
        }

        public CQEbmlData(string id)
        {
            ID = id;
        }

        public CQEbmlData(CQEbmlData data)
        {
            ID = data.ID;
            Size = data.Size;
            RealSize = data.RealSize;
            Offset = data.Offset;
            Offset1 = data.Offset1;
            ForceSizeCount = data.ForceSizeCount;
        }

        public string ID { get; set; }

        /// <summary>
        /// Payload size in bytes.
        /// </summary>
        public ulong Size { get; set; }

        /// <summary>
        /// Whole element size: ID bytes, size field and payload.
        /// </summary>
        public ulong RealSize { get; set; }

        /// <summary>
        /// Where the ID starts and where the payload starts.
        /// </summary>
        public long Offset { get; set; }
        public long Offset1 { get; set; }

        /// <summary>
        /// Width of the size field when above 0, so rewrites keep the same length.
        /// </summary>
        public int ForceSizeCount { get; set; }

        /// <summary>
        /// Shortest EBML size field for a value: n bytes hold up to 2^(7n) - 2.
        /// </summary>
        public static int GetSizeCount(ulong size)
        {
            int count = 1;
            while (count < 8 && size >= (1UL << (7 * count)) - 1)
            {
                count++;
            }
            return count;
        }

        public void CalculateSize()
        {
            CalculateSizeCore(0);
        }

        protected virtual void CalculateSizeCore(ulong data)
        {
            Size = data;
            int idcount = ID.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries).Length;
            int sizecount = ForceSizeCount > 0 ? ForceSizeCount : GetSizeCount(Size);
            RealSize = (ulong)(idcount + sizecount) + Size;
        }

        public virtual void SetValue(byte[] data)
        {
        }

        public virtual byte[] GetValue(ulong count)
        {
            return new byte[0];
        }

        public override string ToString()
        {
            return String.Format("ID:{0} Size:{1}", ID, Size);
        }
    }
}
