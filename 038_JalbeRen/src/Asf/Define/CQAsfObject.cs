/*
 * Holds the fields common to every object read from a stream: its GUID, total size, and where the
 * object and its content begin. Derived object types copy these from an already read base.
 */
using System;

namespace JalbeRen.Asf.Define
{
    public class CQAsfObject
    {
        public const long CQAsfObject_ReadSize = 24;
        public long ObjPosition { get; set; }
        public Guid ID { get; set; }
        public long Size { get; set; }
        public long ContentPosition { get; set; }
        /// <summary>
        /// Size minus the 24 bytes taken by the 16-byte GUID and 8-byte size; Size 100 gives 76.
        /// </summary>
        public long HeaderSize
        {
            get
            {
                return Size - CQAsfObject.CQAsfObject_ReadSize;
            }
        }
        public CQAsfObject()
        {
        }
        public CQAsfObject(CQAsfObject data)
        {
            ID = data.ID;
            Size = data.Size;
            ObjPosition = data.ObjPosition;
            ContentPosition = data.ContentPosition;
        }
    }
}
