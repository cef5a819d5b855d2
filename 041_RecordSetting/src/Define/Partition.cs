/*
 * Describes one disk volume for display. The first constructor reads a DriveInfo once and fixes
 * the label text, used ratio, free/total text, Windows flag and icon key. Later changes on the
 * disk are not reflected. Only IsOverwrite raises PropertyChanged. DriveTypeInfo holds a key that
 * StringToBitmapSourceConverter turns into an icon.
 */
using System.IO;
using System;
using System.ComponentModel;

namespace RecordSetting.Define
{
    public class Partition : INotifyPropertyChanged
    {
        public DriveInfo Drive;
        private bool IsPartitionOverwrite;

        public string LabelName { get; set; }       //卷标名称
        public double UsedRatio { get; set; }       //使用率

        public string FreeInfo { get; set; }        //空间信息（剩余空间/总空间）
        
        public bool IsOverwrite                     //覆盖
        {
            get { return IsPartitionOverwrite; }
            set
            {
                IsPartitionOverwrite = value;
                this.OnPropertyChanged("IsOverwrite");
            }
        }
        public bool IsWindows { get; set; }           //系统分区
        public int Index { get; set; }              //磁盘编号
        public string DriveTypeInfo { get; set; }    //磁盘在tree中的图标 

        public Partition(DriveInfo drive, bool isOverwrite, int index)
        {
            Drive = drive;
            // The trailing backslash is trimmed from the drive name, e.g. label "Data" on "D:\"
            // gives "Data (D:)".
            LabelName = string.Format("{0} ({1})", drive.VolumeLabel, drive.Name.TrimEnd('\\'));
            // Gives a fraction from 0 to 1, e.g. 100 GB total with 25 GB free gives 0.75. With
            // TotalSize of zero the double division yields NaN.
            UsedRatio = (double)(drive.TotalSize - drive.TotalFreeSpace) / (double)drive.TotalSize;

            // Byte counts are converted to GB by dividing by 1024³. Values under 10 keep two
            // decimals and larger ones are rounded to whole numbers, e.g. 5.678 gives 5.68 and
            // 123.4 gives 123.
            double free = drive.TotalFreeSpace / (1024.0 * 1024.0 * 1024.0);
            int free_status = free < 10 ? 2 : 0;
            double total = drive.TotalSize / (1024.0 * 1024.0 * 1024.0);
            int total_status = total < 10 ? 2 : 0;

            FreeInfo = string.Format("{0} GB free of {1} GB", Math.Round(free, free_status), Math.Round(total, total_status));
            IsOverwrite = isOverwrite;

            // drive.Name ends in a backslash, so this checks for a folder such as "C:\WINDOWS" at
            // the volume root.
            IsWindows = Directory.Exists(drive.Name + "WINDOWS");
            Index = index;

            // A removable drive gets "removable" even if it also holds a WINDOWS folder.
            DriveTypeInfo = "fixed";
            if (drive.DriveType == DriveType.Removable) DriveTypeInfo = "removable";
            else if (IsWindows) DriveTypeInfo = "windows";
        }

        /// <summary>
        /// The copy shares the same DriveInfo object and recomputes nothing.
        /// </summary>
        public Partition(Partition partition)
        {
            Drive = partition.Drive;
            LabelName = partition.LabelName;
            UsedRatio = partition.UsedRatio;
            FreeInfo = partition.FreeInfo;
            IsOverwrite = partition.IsOverwrite;
            IsWindows = partition.IsWindows;
            Index = partition.Index;
            DriveTypeInfo = partition.DriveTypeInfo;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        //notify property changed
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }       
    }
}
