/*
 * Element with ID EC whose payload is a raw byte array, one zero byte by default. Its size adds
 * the array length to the incoming amount, so Value must not be null when sizing.
 */
namespace JalbeRen.MKV.Define
{
    public class CQGlobalElements : CQEbmlData
    {
        public CQGlobalElements()
        {
            ID = "EC";

            Value = new byte[1];
        }

        public CQGlobalElements(CQEbmlData data)
            : base(data)
        {

        }

        public override void SetValue(byte[] data)
        {
            Value = data;
        }

        public byte[] Value { get; set; }

        protected override void CalculateSizeCore(ulong data)
        {
            ulong s = data;

            s += (ulong)Value.Length;

            base.CalculateSizeCore(s);
        }
    }
}
