/*
 * Accumulates a group of frames in memory. AddFrame appends each frame's bytes to Data and records
 * its size, key flag and stream number in GOPs, so the Size values give each frame's place in
 * Data; both branches record a frame the same way.
 */
using System;
using System.IO;
using System.Collections.Generic;
//
using JalbeRen;
namespace QRecordComponent
{
    public class CQMKVGOPBuffer
    {
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public MemoryStream Data { get; set; }
        public List<CQMediaFrameData> GOPs { get; set; }
        public CQMKVGOPBuffer()
        {
            GOPs = new List<JalbeRen.CQMediaFrameData>();
            Begin = DateTime.Now;
            End = Begin;
            Data = new MemoryStream();
        }
        public void AddFrame(MemoryStream data,int stream,bool key)
        {
            if(stream==2)
            {
                GOPs.Add(new CQMediaFrameData() { IsKey = key, Size = (uint)data.Length, Stream = stream });
                data.WriteTo(Data);
            }
            else
            {
                GOPs.Add(new CQMediaFrameData() { IsKey = key, Size = (uint)data.Length, Stream = stream });
                data.WriteTo(Data);
            }
        }
    }
}
