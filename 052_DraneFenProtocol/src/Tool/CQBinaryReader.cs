using System.IO;

namespace DraneFen.Tool
{
    /// <summary>
    /// Reads multi-byte integers big-endian (network order), as the RTP extension blocks and the
    /// recorders' frame headers carry them.
    /// </summary>
    public class CQBinaryReader : BinaryReader
    {
        public CQBinaryReader(Stream input)
            : base(input)
        {
        }

        public override ushort ReadUInt16()
        {
            byte[] b = ReadBytes(2);
            return (ushort)((b[0] << 8) | b[1]);
        }

        public override uint ReadUInt32()
        {
            byte[] b = ReadBytes(4);
            return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
        }
    }
}
