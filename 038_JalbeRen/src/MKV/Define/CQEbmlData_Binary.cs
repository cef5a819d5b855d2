/*
 * Holds an element's raw bytes exactly as assigned. Its payload size is the byte count alone.
 */
using System;

namespace JalbeRen.MKV.Define
{
    public class CQEbmlData_Binary : CQEbmlData
    {
        public CQEbmlData_Binary(string id)
            : base(id)
        {
        }

        public CQEbmlData_Binary(CQEbmlData data)
            : base(data)
        {
        }

        public byte[] Value { get; set; }

        public override void SetValue(byte[] data)
        {
            Value = data;
        }

        /// <summary>
        /// The first byte is unpadded and later bytes are padded to two digits, so {0x5, 0xA} gives
        /// "0x5, 0x0a". An empty array gives "", and a null Value throws here.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();

            for (int x = 0; x < Value.Length; x++)
            {
                if (x == 0)
                {
                    s.Append(String.Format("0x{0:x}", Value[x]));
                }
                else
                {
                    s.Append(String.Format(", 0x{0:x2}", Value[x]));
                }
            }

            return s.ToString();
        }

        /// <summary>
        /// The incoming data is ignored: a null Value counts as 0 bytes, and a 16-byte Value passes
        /// 16.
        /// </summary>
        protected override void CalculateSizeCore(ulong data)
        {
            if (Value != null)
            {
                base.CalculateSizeCore((ulong)Value.Length);
            }
            else
            {
                base.CalculateSizeCore(0);
            }
        }
    }
}
