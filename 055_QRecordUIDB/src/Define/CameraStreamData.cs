using System;
using System.ComponentModel;

namespace QRecordUIDB.Define
{
    /// <summary>
    /// One recorded stream of a camera. RecordStatus and RecordErrInfo are shown live, so they notify.
    /// </summary>
    public class CameraStreamData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int Key { get; set; }
        public int Channel { get; set; }
        public string URL { get; set; }
        public CameraData Camera_Parent { get; set; }
        public RecordRecipeData RecordRecipe { get; set; }
        public string StreamFolder { get; set; }
        public bool IsManualRemove { get; set; }
        public bool IsAlreadyAddRecord { get; set; }
        public bool IsEventSnapshot { get; set; }
        public EdgeStatuss EdgeStatus { get; set; }
        public double EdgePrecent { get; set; }

        private RecordStatuss m_RecordStatus;
        public RecordStatuss RecordStatus
        {
            get { return m_RecordStatus; }
            set { m_RecordStatus = value; OnPropertyChanged("RecordStatus"); }
        }

        private string m_RecordErrInfo = "";
        public string RecordErrInfo
        {
            get { return m_RecordErrInfo; }
            set { m_RecordErrInfo = value; OnPropertyChanged("RecordErrInfo"); }
        }

        public CameraStreamData()
        {
            this.RecordRecipe = new RecordRecipeData();
        }

        /// <summary>
        /// True when now falls in an hour that the recipe's week schedule records. isok is false when the
        /// schedule has no entry for that hour (then nothing is recorded).
        /// </summary>
        public bool CheckTimerRecord(DateTime now, out bool isok)
        {
            string day = this.RecordRecipe.Schedules != null && this.RecordRecipe.Schedules.Length > (int)now.DayOfWeek ? this.RecordRecipe.Schedules[(int)now.DayOfWeek] : null;
            isok = day != null && day.Length > now.Hour;
            return isok && day[now.Hour] == '1';
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// How a stream is recorded.
    /// </summary>
    public class RecordRecipeData
    {
        public enum OverTypes { Loop = 0, SpaceFull }
        public enum RecordModes { Normal = 0, Timer, EventRecord }

        public int Key { get; set; }
        public OverTypes OverType { get; set; }
        public RecordModes RecordMode { get; set; }
        /// <summary>Seconds of one recording file.</summary>
        public int FileDuration { get; set; }
        /// <summary>Seconds kept before and after an event in event recording.</summary>
        public int PreTime { get; set; }
        public int PostTime { get; set; }
        /// <summary>
        /// The timer schedule: one text per day of the week, Sunday first (as the CMS database's
        /// av_recording_schedule columns sun..sat), one character per hour, '1' where the hour is recorded.
        /// </summary>
        public string[] Schedules { get; set; }
    }

    /// <summary>
    /// The state of a stream: 0-5 are the states the recording screen counts and filters by (its tags),
    /// the rest are the ones the recording supervisor reports.
    /// </summary>
    public enum RecordStatuss
    {
        Stop = 0,
        Standby = 1,
        Connect = 2,
        Record = 3,
        Error = 4,
        HDDFull = 5,
        Recording,
        Wait,
        RecordEnd,
        Fail,
        Pause,
        HDDFullWait
    }

    /// <summary>
    /// The state of the recovery of a camera's own recordings.
    /// </summary>
    public enum EdgeStatuss
    {
        None = 0,
        Edging,
        Success,
        Fail,
        ReEdging,
        Pause
    }

    /// <summary>
    /// A disk partition that recordings are saved on.
    /// </summary>
    public class HDDStatus
    {
        public enum HDDStates { None = 0, HDDFull, Overwrite }

        public string HDDName { get; set; }
        public long HDDFree_Real { get; set; }
        public long HDDTotal_Real { get; set; }
        public HDDStates HDDState { get; set; }

        public HDDStatus()
        {
        }

        public HDDStatus(string name, long free, long total)
        {
            this.HDDName = name;
            this.HDDFree_Real = free;
            this.HDDTotal_Real = total;
        }
    }
}
