/*
 * Converts integers to byte arrays in the reverse of BitConverter's host order, so on a
 * little-endian machine the result is big-endian: for example, UInt32 0x01020304 becomes 01 02 03
 * 04, and UInt16 0x0102 becomes 01 02.
 */
using System;

namespace JalbeRen.Tool{
    public class CQTool{
        public static byte[] ToBytes(UInt32 data){
            byte[] bytes = BitConverter.GetBytes(data);
            Array.Reverse(bytes);
            return bytes;
        }
        public static byte[] ToBytes(UInt16 data){
            byte[] bytes = BitConverter.GetBytes(data);
            Array.Reverse(bytes);
            return bytes;
        }
        public static byte[] ToBytes(UInt64 data){
            byte[] bytes = BitConverter.GetBytes(data);
            Array.Reverse(bytes);
            return bytes;
        }
        public static byte[] ToBytes(Int64 data){
            byte[] bytes = BitConverter.GetBytes(data);
            Array.Reverse(bytes);
            return bytes;
        }
    }
}
