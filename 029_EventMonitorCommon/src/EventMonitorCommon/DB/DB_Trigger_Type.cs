using System;
using System.Windows.Media.Imaging;

namespace EventMonitorCommon.DB
{
    /// <summary>
    /// One row of trigger_type: the event kind's number, name and icon.
    /// </summary>
    public class DB_Trigger_Type
    {
        public int Rowid { get; set; }
        public String Name { get; set; }
        public BitmapImage Image { get; set; }
    }
}
