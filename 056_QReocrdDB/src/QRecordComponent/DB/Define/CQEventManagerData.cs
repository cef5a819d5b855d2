using System;

namespace QRecordComponent.DB.Define
{
    /// <summary>
    /// One row of EventList: an event of a camera and its images (also sent by the recorder in its messages).
    /// </summary>
    public class CQEventManagerData
    {
        public int Key { get; set; }
        public DateTime Time { get; set; }
        public string Name { get; set; }
        public string ImageL { get; set; }
        public string ImageM { get; set; }
        public string ImageS { get; set; }
    }
}
