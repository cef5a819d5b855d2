/*
 * Describes a codec list object as a reserved GUID, an entry count and a list of entries. Each
 * entry has a type, a name, a description and an information byte array, each with its stored
 * length. It is built from an already read base object, and its list starts empty for the caller
 * to fill.
 */
using System;
using System.Collections.Generic;

namespace JalbeRen.Asf.Define
{
    public class CQCodecListObject : CQAsfObject
    {
        public const int ObjectSize = 44;
        public Guid Reserved { get; set; }
        /// <summary>
        /// Count as stored; nothing here keeps Entries the same length as this count.
        /// </summary>
        public int CodecEntriesCount { get; set; }

        public List<Entrie> Entries { get; set; }
        public CQCodecListObject(CQAsfObject data)
            : base(data)
        {
            Entries = new List<Entrie>();
        }
        public class Entrie
        {
            public UInt16 Type { get; set; }
            public UInt16 NameLength { get; set; }
            public string Name { get; set; }

            public UInt16 DescriptionLength { get; set; }
            public string Description { get; set; }

            public UInt16 InformationLength { get; set; }
            public byte[] Information { get; set; }


        }
    }
}
