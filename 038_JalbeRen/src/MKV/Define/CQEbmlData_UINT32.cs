/*
 * Stores an unsigned element value as a UInt32 and converts it to and from big-endian bytes.
 * SetValue decodes bytes that were read, GetValue produces the payload for a given byte count, and
 * CalculateSizeCore hands a payload length to the base class for the element's size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace JalbeRen.MKV.Define
{
    /// <summary>
    /// uinteger element type
    /// big-endian
    /// 1~8 byte
    /// </summary>
    public class CQEbmlData_UINT32 : CQEbmlData
    {
        public CQEbmlData_UINT32(String id)
            : base(id)
        {
            
        }

        public CQEbmlData_UINT32(CQEbmlData data)
            : base(data)
        {
            
        }

        public UInt32 Value { get; set; }

        public override void SetValue(byte[] data)
        {
            // An empty array leaves Value unchanged.
            if (data.Length != 0)
            {
                if (data.Length == 1)
                {
                    this.Value = data[0];
                }
                else if (data.Length == 2) 
                {
                    var temp = new byte[2];
                    data.CopyTo(temp, 0);
                    Array.Reverse(temp);

                    this.Value = BitConverter.ToUInt16(temp, 0);
                }
                else if (data.Length < 4)
                {
                    // Three bytes: 01 02 03 are reversed to 03 02 01, padded to 03 02 01 00, and
                    // read as 0x010203.
                    var temp = new byte[data.Length];
                    data.CopyTo(temp, 0);
                    Array.Reverse(temp);
                    Array.Resize(ref temp, 4);

                    this.Value = BitConverter.ToUInt32(temp, 0);
                }
                else
                {
                    // Four or more bytes: after reversing, the first four are the lowest-order
                    // ones, so the higher bytes of longer inputs are dropped.
                    this.Value = BitConverter.ToUInt32(data.Reverse().ToArray(), 0);
                }
            }
        }

        /// <summary>
        /// Takes the four little-endian bytes, trims or zero-pads them to count, then reverses
        /// them. Value 300 with count 2 gives 01 2C; with count 5 it gives 00 00 00 01 2C.
        /// </summary>
        public override byte[] GetValue(ulong count)
        {
            int index = (int)count;

            var result = BitConverter.GetBytes(this.Value);
            Array.Resize(ref result, index);
            Array.Reverse(result);

            return result;
        }

        protected override void CalculateSizeCore(ulong data)
        {
            // GetBytes on a UInt32 always yields four bytes, so the base is given 4 whatever the
            // value.
            var temp = BitConverter.GetBytes(this.Value).Length;
            base.CalculateSizeCore((UInt64)temp);
        }

        public override string ToString()
        {
            return String.Format("{0} Value:{1}", base.ToString(), this.Value);
        }
    }


}
