/*
 * Header object fields read after the base object: a count of contained objects and two reserved
 * bytes.
 */
namespace JalbeRen.Asf.Define
{
    public class CQHeaderObject : CQAsfObject
    {
        public const long CQHeaderObject_ReadSize = 30;
        public CQHeaderObject(CQAsfObject obj) : base(obj) { }
        public int Number_of_HeaderObjects { get; set; }
        public byte Reserved1 { get; set; }
        public byte Reserved2 { get; set; }
    }
}
