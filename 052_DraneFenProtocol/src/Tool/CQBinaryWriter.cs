using System.IO;

namespace DraneFen.Tool
{
    /// <summary>
    /// Writes multi-byte integers big-endian (network order), the form CQBinaryReader reads.
    /// </summary>
    public class CQBinaryWriter : BinaryWriter
    {
        public CQBinaryWriter(Stream output)
            : base(output)
        {
        }

        public override void Write(ushort value)
        {
            Write(new byte[] { (byte)(value >> 8), (byte)value });
        }

        public override void Write(uint value)
        {
            Write(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }
    }
}
