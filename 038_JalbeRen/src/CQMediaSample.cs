/*
 * Defines the index record that describes one media sample, and a disposable sample that holds the
 * frame bytes in a MemoryStream. AddStartCode rewrites a buffer of length-prefixed units in place.
 * It walks the 4-byte big-endian length fields and records where each one starts. Then it
 * overwrites each recorded prefix with 00 00 00 01. The stream's length stays the same, because
 * each 4-byte prefix becomes a 4-byte start code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

namespace JalbeRen
{
    public class CQMediaSampleIndex
    {
        public bool IsKeyFrame { get; set; }
        public long Pos { get; set; }
        public int Size { get; set; }
        public int StreamIndex { get; set; }
        public QSampleTypes SampleType { get; set; }
        public TimeSpan Time { get; set; }
        public TimeSpan Duration { get; set; }
        public int KeyIndex { get; set; }
        public TimeSpan GOP_Duration { get; set; }
        public int GOP_Count { get; set; }
        public DateTime FrameDateTime { get; set; }
        public VideoCodecs VideoCodec { get; set; }
        public CQMediaSampleIndex()
        {

        }
        /// <summary>
        /// Copies each of the twelve properties one by one.
        /// </summary>
        public CQMediaSampleIndex(CQMediaSampleIndex data)
        {
            IsKeyFrame = data.IsKeyFrame;
            Pos = data.Pos;
            Size = data.Size;
            StreamIndex = data.StreamIndex;
            SampleType = data.SampleType;
            Time = data.Time;
            Duration = data.Duration;
            KeyIndex = data.KeyIndex;
            GOP_Duration = data.GOP_Duration;
            GOP_Count = data.GOP_Count;
            FrameDateTime = data.FrameDateTime;
            VideoCodec = data.VideoCodec;
        }
        public override string ToString()
        {
            // GOP_Duration is printed in milliseconds and FrameDateTime with the invariant
            // culture, so the date text does not depend on locale.
            return string.Format("Type:{0} Time:{1} Duration:{2} KeyFrame:{3} Track:{4} Pos:{5} Size:{6} GOP_Count:{7} GOP_Duration:{8} KeyIndex:{9}, datetime:{10}",
                SampleType, Time.ToString(),
                Duration.ToString(), IsKeyFrame,
                StreamIndex, Pos, Size,
                GOP_Count, GOP_Duration.TotalMilliseconds, 
                KeyIndex,
                FrameDateTime.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo)
                );
        }
    }
    public class CQMediaSample : IDisposable
    {
        public CQMediaSample()
        {
            Frame = new MemoryStream();
            Index = new CQMediaSampleIndex();
        }
        public MemoryStream Frame
        {
            get;
            set;
        }
        public CQMediaSampleIndex Index
        {
            get;
            set;
        }
        /// <summary>
        /// Setting Frame to null makes a repeated call do nothing unless a new Frame has been
        /// assigned.
        /// </summary>
        public void Dispose()
        {
            if (Frame != null)
            {
                Frame.Close();
                Frame.Dispose();
                Frame = null;
            }
        }
        public bool IsAddStartCode { get; set; }
        public void AddStartCode(MemoryStream data)
        {
            data.Position = 0;
            try
            {
                var a = new List<long>();
                byte[] buf = new byte[4];
                while (data.Length > data.Position)
                {
                    // Records the offset of each length field before reading it, so the field can
                    // be overwritten later.
                    a.Add(data.Position);
                    data.Read(buf, 0, buf.Length);
                    // Reverses the bytes so the length reads as big-endian on a little-endian
                    // machine. Bytes 00 00 00 0A give 10, and the next prefix starts 14 bytes on.
                    Array.Reverse(buf);
                    int cnt = BitConverter.ToInt32(buf, 0);
                    try
                    {
                        // A negative length stops the walk; the offsets recorded so far, including
                        // this one, still get a start code.
                        if (cnt < 0)
                        {
                            Trace.WriteLine("");
                            break;
                        }
                        data.Position += cnt;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                        Trace.WriteLine(ex.StackTrace);
                    }
                }
                byte[] addstart = new byte[4];
                addstart[0] = 0;
                addstart[1] = 0;
                addstart[2] = 0;
                addstart[3] = 1;
                // Writes happen only after the walk, because overwriting a length earlier would
                // destroy it before it could be used to find the next unit.
                foreach (long p in a)
                {
                    data.Position = p;
                    data.Write(addstart, 0, addstart.Length);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            // Resets the position to the start even after a caught exception, so the caller reads
            // from the beginning.
            data.Position = 0;
        }


    }
}
