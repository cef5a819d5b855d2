/*
 * Stores an EBML floating-point element as a double, reading 4- or 8-byte big-endian payloads and
 * always writing 8 bytes.
 */
using System;

namespace JalbeRen.MKV.Define
{
  //浮点数
  public class CQEbmlData_Double : CQEbmlData
  {
    public CQEbmlData_Double(string id)
      : base(id)
    {
      ForceSizeCount = 8;
    }

    public CQEbmlData_Double(CQEbmlData data)
      : base(data)
    {
    }

    public override void SetValue(byte[] data)
    {
      // Reverses the caller's array in place, turning the big-endian payload into the byte order
      // BitConverter reads on little-endian hosts.
      Array.Reverse(data);

      // Any length other than 4 or 8 leaves Value unchanged.
      switch (data.Length)
      {
        case 4:
          Value = BitConverter.ToSingle(data, 0);
          break;

        case 8:
          Value = BitConverter.ToDouble(data, 0);
          break;
      }
    }

    public override byte[] GetValue(ulong count)
    {
      // count is ignored, so eight bytes are always returned, matching ForceSizeCount.
      byte[] v = BitConverter.GetBytes(Value);
      Array.Reverse(v);
      return v;
    }

    protected override void CalculateSizeCore(ulong data)
    {
      ulong dc = data;
      // Adds the eight payload bytes before the base sizing.
      dc += 8;

      base.CalculateSizeCore(dc);
    }

    public override string ToString()
    {
      return Value.ToString();
    }

    public double Value { get; set; }
  }
}
