/*
 * Plain data holders: a play list carries a seek direction, a timestamp and a list of entries,
 * each pairing an ID and file with a begin and end time.
 */
using System;
using System.Collections.Generic;

namespace RenreLixElement_Interop
{
    public class CQPlayFileList
    {
        public CQPlayFileList()
        {
            // Starting with an empty list lets callers add entries at once, though the public
            // setter can still replace it with null.
            this.PlayFiles = new List<CQPlayFileData>();
        }

        public enum SeekTypes{Current, Next, Prev};
        public SeekTypes SeekType{ get; set; }
        public DateTime LastDateTime { get; set; }
        public List<CQPlayFileData> PlayFiles { get; set; }
    }

    public class CQPlayFileData
    {
        /// <summary>
        /// No check ties begin to end, so an entry may hold an end earlier than its begin.
        /// </summary>
        public CQPlayFileData(string id, DateTime begin, DateTime end, string file)
        {
            this.ID = id;
            this.Begin = begin;
            this.End = end;
            this.File = file;
        }
        public string ID { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public string File { get; set; }
    }
}
