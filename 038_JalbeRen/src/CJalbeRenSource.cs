/*
 * Plain data carriers for stream and frame descriptions. They hold video size, codec and
 * parameter-set bytes, the audio format, a frame's key flag, stream and size, and precalculated
 * length and duration. No class holds logic beyond CQMediaFrameData's ToString.
 */
using System;
using System.IO;

namespace JalbeRen
{
    public class CQStreamData_Video
    {
        public UInt32 Width { get; set; }
        public UInt32 Height { get; set; }
        public VideoCodecs Codec { get; set; }
        public TimeSpan Duration { get; set; }
        public byte[] SPS { get; set; }
        public byte[] PPS { get; set; }
        public byte[] PrivateCodec { get; set; }
    }
    public class CQStreamData_Audio
    {
        public AudioCodecs Codec { get; set; }
        public TimeSpan Duration { get; set; }
        public UInt32 Channels { get; set; }
        public double SamplingFrequency { get; set; }
        public UInt32 BitDepth { get; set; }
    }
    public class CQMediaFrameData
    {
        public bool IsKey { get; set; }
        public int Stream { get; set; }
        public uint Size { get; set; }
        public override string ToString()
        {
            // Gives text such as "Stream:1 IsKey:True Size:512".
            return string.Format("Stream:{0} IsKey:{1} Size:{2}", Stream, IsKey, Size);
        }
    }
    public class CQPreCalculateData
    {
        public long Length { get; set; }
        public bool IsKeyFrame { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
