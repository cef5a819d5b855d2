using System;
using System.ComponentModel;

namespace PlayBack.Define
{
    /// <summary>
    /// One recording file on a device: its name, its start time and its size in bytes.
    /// </summary>
    public class DynaRecordData : INotifyPropertyChanged
    {
        public DynaRecordData(string filename, DateTime time, long size)
        {
            FileName = filename;
            Time = time;
            Size = size;
        }

        public string FileName { get; set; }
        public DateTime Time { get; set; }
        public long Size { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Update(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
