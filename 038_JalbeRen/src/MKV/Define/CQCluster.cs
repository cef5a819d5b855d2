/*
 * Models a Matroska cluster and the simple blocks inside it, and works out their encoded sizes
 * from the leaves up. Each CalculateSizeCore sizes its children first, adds their RealSize to the
 * incoming amount and hands the total to the base class. A cluster's payload is its Timecode plus
 * every block; a block's payload is its frame size plus a fixed four bytes.
 */
using System;
using System.Collections.Generic;

namespace JalbeRen.MKV.Define
{
    public class CQCluster : CQEbmlData
    {
        /// <summary>
        /// These three time spans are kept on the object only; they never enter the size sum.
        /// </summary>
        public TimeSpan Duration { get; set; }
        public TimeSpan BeginDuration { get; set; }
        public TimeSpan LastDuration { get; set; }

        public CQCluster()
        {
            ID = "1F-43-B6-75";

            ForceSizeCount = 8;

            Timecode = new CQEbmlData_UINT32("E7");
            SimpleBlocks = new List<CQSimpleBlock>();
        }


        /// <summary>
        /// Built from element data that was already read. Timecode stays null here, so it must be
        /// assigned before ToString or sizing.
        /// </summary>
        public CQCluster(CQEbmlData data)
            : base(data)
        {
            SimpleBlocks = new List<CQSimpleBlock>();
        }

        public CQEbmlData_UINT32 Timecode { get; set; }
        public List<CQSimpleBlock> SimpleBlocks { get; set; }

        public override string ToString()
        {
            return String.Format("TimeCode:{0} SimpleBlock count:{1}", Timecode.Value, SimpleBlocks.Count);
        }

        /// <summary>
        /// Example: if Timecode reports RealSize 3 and two blocks report 1010 and 2010, then data +
        /// 3023 goes to the base.
        /// </summary>
        protected override void CalculateSizeCore(ulong data)
        {
            ulong s = data;

            Timecode.CalculateSize();
            s += Timecode.RealSize;

            for (int x = 0; x < SimpleBlocks.Count; x++)
            {
                SimpleBlocks[x].CalculateSize();
                s += SimpleBlocks[x].RealSize;
            }

            base.CalculateSizeCore(s);
        }
    }

    public class CQSimpleBlock : CQEbmlData
    {
        /// <summary>
        /// framesize is only the frame's byte count. The block holds no frame bytes itself, and
        /// FramePos is left at 0 until a caller sets it.
        /// </summary>
        public CQSimpleBlock(ulong framesize)
        {
            ForceSizeCount = 8;

            FrameSize = framesize;

            ID = "A3";
        }


        public CQSimpleBlock(CQEbmlData data)
            : base(data)
        {
        }

        public byte TrackNumber { get; set; }
        public short Timecode { get; set; }

        public bool IsKeyFrame { get; set; }
        public bool Invisible { get; set; }
        public int Lacing { get; set; }
        public bool Discardable { get; set; }

        public ulong FrameSize { get; set; }
        public long FramePos { get; set; }

        public override string ToString()
        {
            return String.Format("TrackNumber:{0} TimeCode:{1} IsKeyFrame:{2} FrameSize:{3}",
                TrackNumber, Timecode, IsKeyFrame, FrameSize);
        }

        protected override void CalculateSizeCore(ulong data)
        {
           ulong s = data;

            s += FrameSize;
            // Four bytes are added on top of the frame, so a FrameSize of 1000 passes 1004 to the
            // base.
            s += 0x04;

            base.CalculateSizeCore(s);
        }
    }
}
