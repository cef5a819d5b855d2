/*
 * Holds the decoded fields of a file properties object, built from an already read base object.
 * Broadcast and Seeakable are read from bits 0 and 1 of Flags.
 */
using System;

namespace JalbeRen.Asf.Define
{
    public class CQFilePropertiesObject : CQAsfObject
    {
        public const int ObjectSize = 104;
        public CQFilePropertiesObject(CQAsfObject data) : base(data) { }
        public Guid File_ID { get; set; }
        public long File_Size { get; set; }
        public DateTime CreationDateTime { get; set; }
        public long Packets { get; set; }
        public TimeSpan Duration { get; set; }
        public TimeSpan SendDuration { get; set; }
        public TimeSpan Preroll { get; set; }
        public int Flags { get; set; }
        public bool Broadcast
        {
            get
            {
                // Flags 3 makes both Broadcast and Seeakable true; Flags 2 makes only Seeakable
                // true.
                return (Flags & 0x1) == 1;
            }
        }
        public bool Seeakable
        {
            get
            {
                return (Flags & 0x2) == 2;
            }
        }

        public int MinPacketSize { get; set; }
        public int MaxPacketSize { get; set; }
        public int MaxBitrate { get; set; }
    }
}
