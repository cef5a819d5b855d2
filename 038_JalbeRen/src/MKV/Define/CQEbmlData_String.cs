/*
 * Holds a text element value as UTF-8: bytes that are read are decoded into Value, bytes that are
 * written are the full encoding of Value, and the base class receives the encoded byte count as
 * the payload size.
 */
using System;
using System.Text;

namespace JalbeRen.MKV.Define
{
    public class CQEbmlData_String : CQEbmlData
    {
        public CQEbmlData_String(String id)
            : base(id)
        {
            this.Value = "";
        }

        public CQEbmlData_String(CQEbmlData data)
            : base(data)
        {
            
        }

        public String Value { get; set; }

        public override void SetValue(byte[] data)
        {
            Value = Encoding.UTF8.GetString(data);
        }


        /// <summary>
        /// Ignores count and returns the whole UTF-8 encoding.
        /// </summary>
        public override byte[] GetValue(UInt64 count)
        {
            byte[] result;

            result = Encoding.UTF8.GetBytes(Value);

            return result;
        }

        /// <summary>
        /// Passes the encoded byte count, for example 3 for "eng", or 0 when Value is null or
        /// empty.
        /// </summary>
        protected override void CalculateSizeCore(ulong data)
        {
            if (!String.IsNullOrEmpty(Value))
            {
                base.CalculateSizeCore((UInt64)Encoding.UTF8.GetByteCount(Value));
            }
            else
            {
                base.CalculateSizeCore(0);
            }
        }

        public override string ToString()
        {
            return String.Format("{0} Value:{1}", base.ToString(), this.Value);
        }
    }
}
