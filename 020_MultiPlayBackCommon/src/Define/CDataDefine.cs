/*
 * Holds the WPF-facing data objects for multi-camera playback: time-bar ticks, coloured recording
 * segments, export jobs and IP device records. Most of the properties these classes expose raise
 * PropertyChanged through a private or protected Update helper, so bound views refresh when a
 * setter runs. Constructors write backing fields directly, so building an object never fires
 * change events. Auto-properties such as ShowData.Begin and IPDevice.Account raise nothing when
 * changed, so a view bound to them is not refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.ComponentModel;

namespace MultiPlayBackCommon.Define
{
    /// <summary>
    /// One tick or label on a time bar, holding its time plus a width and offset used for layout.
    /// </summary>
    public class TimeBarData : INotifyPropertyChanged
    {

        /// <summary>
        /// Assigns the backing fields rather than the properties, so no PropertyChanged is raised
        /// while constructing, even if a handler could somehow exist.
        /// </summary>
        public TimeBarData(DateTime time, double width, double offset)
        {
            m_Width = width;
            m_Time = time;
            m_Offset = offset;

        }

        public DateTime Time
        {
            get
            {
                return m_Time;
            }
            set
            {
                m_Time = value;
                Update("Time");
            }
        }


        public double Width
        {
            get
            {
                return m_Width;
            }
            set
            {
                m_Width = value;
                Update("Width");
            }

        }

        public double Offset
        {
          
            get
            {
                return m_Offset;
            }
            set
            {
                m_Offset = value;
                Update("Offset");
            }
        }
        private DateTime m_Time;
        private double m_Width;
        private double m_Offset;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged synchronously on the calling thread with the given property name;
        /// with no subscribers it does nothing. Setters call it even when the new value equals the
        /// old one.
        /// </summary>
        private void Update(string name)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

    }


    /// <summary>
    /// A time span on the playback bar, coloured by whether recordings exist in it.
    /// </summary>
    public class ShowData : INotifyPropertyChanged
    {
        public ShowData(DateTime begin,DateTime end,bool hasdata)
        {

            Begin = begin;
            End = end;
            HasData = hasdata;
            // The brush is picked once here: green when hasdata is true, red otherwise. Later
            // changes to HasData do not recolour it; ShowColor must be set separately.
            m_ShowColor = HasData ? Brushes.Green : Brushes.Red;
        }

        /// <summary>
        /// Copies only Begin and End from the buffer data; the caller decides HasData and therefore
        /// the colour.
        /// </summary>
        public ShowData(BufferShowData data,bool hasdata)
            : this(data.Begin, data.End,hasdata)
        {
           
        }

        /// <summary>
        /// 是否有資料 
        /// </summary>
        public bool HasData
        {
            get;
            set;
        }
        public Brush ShowColor
        {
            get
            {
                return m_ShowColor;
            }
            set
            {
                m_ShowColor = value;
                Update("ShowColor");
            }
        }
        /// <summary>
        /// 開始時間
        /// </summary>
        public DateTime Begin
        {
            get;
            set;
        }


        /// <summary>
        /// 結束時間
        /// </summary>
        public DateTime End
        {
            get;
            set;
        }

        /// <summary>
        /// ShowWidth is not set by either constructor, so it starts at 0 until a layout step
        /// assigns it.
        /// </summary>
        public double ShowWidth
        {
            get
            {
                return m_ShowWidth;
            }
            set
            {
                m_ShowWidth = value;
                Update("ShowWidth");
            }
        }


        private double m_ShowWidth;
        private Brush m_ShowColor;




        public event PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The custom format uses the current culture's date and time separators for '/' and ':',
        /// so this text can differ between machines, unlike ExportData.BeginTime, which pins the
        /// invariant culture.
        /// </summary>
        public override string ToString()
        {

            StringBuilder sb = new StringBuilder();

            sb.Append("Begin:" + Begin.ToString("yyyy/MM/dd HH:mm:ss"));
            sb.Append(" End:" + End.ToString("yyyy/MM/dd HH:mm:ss"));
            sb.Append(" ShowWidth:" + ShowWidth);
            sb.Append(" HasData:" + HasData);
            return sb.ToString();
        }

    }
    /// <summary>
    /// 匯出資訊
    /// </summary>
    public class ExportData : INotifyPropertyChanged
    {
        /// <summary>
        /// Only two resolutions exist; HD1080P has value 0 and is also the constructor's default.
        /// </summary>
        public enum ExportResolutions
        {
            HD1080P = 0,
            D1 = 1,
        }
        /// <summary>
        /// ExportFormat is never set in the constructor, so a new export uses AVI because it is the
        /// zero value.
        /// </summary>
        public enum ExportFormats
        {
            AVI = 0,
            AVC = 1,

        }
        public ExportResolutions ExportResolution
        {
            get;
            set;
        }
        public ExportFormats ExportFormat
        {
            get;
            set;
        }
        public List<IPDeviceExportData> DeviceList
        {
            get;
            set;
        }
        /// <summary>
        /// ExportTime records the local clock at construction. Begin and End stay at
        /// DateTime.MinValue, and FolderName and SavePath stay null until set. Progress starts at 0
        /// of a maximum of 100.
        /// </summary>
        public ExportData()
        {

            ExportResolution = ExportResolutions.HD1080P;
            m_ExportTime = DateTime.Now;
            DeviceList = new List<IPDeviceExportData>();
            m_Progress = 0.0;
            m_ProgressMax = 100.0;



        }

        /// <summary>
        /// 開始時間
        /// </summary>
        public string BeginTime()
        {
           // The invariant format info keeps the output stable across cultures: four-digit year,
           // slashes, 24-hour clock, seconds precision.
           return Begin.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }
        /// <summary>
        /// 結束時間
        /// </summary>
        public string EndTime()
        {
            return End.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
           
        }


        public bool IsExported
        {
            get { return m_IsExported; }
            set
            {
                m_IsExported = value;
                Update("IsExported");
            }
        }



        public string FolderName
        {
            get { return m_FolderName; }
            set
            {
                m_FolderName = value;
                Update("FolderName");
            }
        }


        public string SavePath
        {
            get { return m_SavePath; }
            set
            {
                m_SavePath = value;
                Update("SavePath");
            }
        }

        /// <summary>
        /// 開始時間
        /// </summary>
        public DateTime Begin
        {
            get
            {
                return m_Begin;
            }
            set
            {
                m_Begin = value;
                Update("Begin");
            }
        }


        /// <summary>
        /// 結束時間
        /// </summary>
        public DateTime End
        {
            get { return m_End; }
            set
            {
                m_End = value;
                Update("End");
            }
        }

        /// <summary>
        ///  匯出時間
        /// </summary>
        public DateTime ExportTime
        {
            get
            {
                return m_ExportTime;
            }
            set
            {
                m_ExportTime = value;
                Update("ExportTime");
            }
        }



        /// <summary>
        /// Progress and ProgressMax are separate values with no clamping, so a caller can set
        /// Progress above ProgressMax or set ProgressMax to 0.
        /// </summary>
        public double Progress
        {
            get
            {
                return m_Progress;
            }
            set
            {
                m_Progress = value;
                Update("Progress");
            }
        }

        public double ProgressMax
        {
            get
            {
                return m_ProgressMax;
            }
            set
            {
                m_ProgressMax = value;
                Update("ProgressMax");
            }
        }


        private string m_FolderName;
        private string m_SavePath;
        private DateTime m_Begin;
        private DateTime m_End;
        private DateTime m_ExportTime;
        private double m_Progress;
        private double m_ProgressMax;

        private bool m_IsExported;


        public event PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }










    /// <summary>
    /// 代表一個DVR的資訊
    /// </summary>
    public class IPDevice : INotifyPropertyChanged
    {
        /// <summary>
        /// Numbers 0 to 4 are the distinct values; the Camera_Storage alias adds a name without a
        /// new value.
        /// </summary>
        public enum DeviceTypes
        {

            Camera = 0,
            StorageCamera = 1,
            DVR = 2,
            NVR = 3,
            // The names 033's DataBase gives: a camera-storage group, and a group with none of the flags.
            Camera_Storage = StorageCamera,
            Other = 4,

         }

        public DeviceTypes DeviceType
        {
            get;
            set;
        }

        public int DeviceID
        {
            get;
            set;
        }

        public int GroupID
        {
            get;
            set;
        }

        public string ModelName
        {
            get;
            set;
        }

        public string Account
        {
            get;
            set;

        }
        public string Password
        {
            get;
            set;

        }
        /// <summary>
        /// Defaults: MappingCH is -1, Port 0 and type Camera. Channel, DeviceID and GroupID are 0;
        /// Account and Password are null; CanPlayback and CanBackup are false.
        /// </summary>
        public IPDevice()
        {

            m_MappingCH = -1;
            ModelName = "";
            DeviceType = DeviceTypes.Camera;
            m_DeviceName = "";
            m_IP = "";
            m_Port = 0;

        }

        /// <summary>
        /// Copies every stored value from another device; a null argument throws
        /// NullReferenceException on the first access. DeviceName and Channel go through their
        /// setters, but the new object has no subscribers yet, so nothing is notified. Handlers
        /// attached to the source are not carried over.
        /// </summary>
        public IPDevice(IPDevice data)
        {
                m_MappingCH = data.m_MappingCH;
                m_IP = data.m_IP;
                m_Port = data.m_Port;
                Account = data.Account;
                Password = data.Password;
                DeviceName = data.DeviceName;
                DeviceType = data.DeviceType;
                Channel = data.Channel;
                DeviceID = data.DeviceID;
                GroupID = data.GroupID;
                ModelName = data.ModelName;
                m_CanBackup = data.m_CanBackup;
                m_CanPlayback = data.m_CanPlayback;
        }

        #region Attribute


        public string DeviceName
        {
            get
            {
                return m_DeviceName;
            }
            set
            {
                m_DeviceName = value;
                Update("DeviceName");
            }
        }

        public string IP
        {
            get
            {
                return m_IP;
            }
            set
            {
                m_IP = value;
                Update("IP");
            }

        }


        /// <summary>
        /// Port
        /// </summary>
        public int Port
        {
            get
            {
                return m_Port;
            }
            set
            {
                m_Port = value;
                Update("Port");
            }

        }

        /// <summary>
        /// 物理的通道號碼
        /// </summary>
        public int Channel
        {
            get
            {
                return m_Channel;
            }
            set
            {
                m_Channel = value;
                Update("Channel");
            }
        }
         

        #endregion

        #region Event 

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Protected, so a derived device class can raise notifications for its own properties.
        /// </summary>
        protected void Update(string name)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }

        }


        #endregion
        //private property

        private string m_DeviceName;
        private string m_IP;
        private int m_Port;
        private int m_Channel;
        private int m_MappingCH;

        /// <summary>
        /// No mapping is marked by the constructor's -1; any other value comes from whoever assigns
        /// it.
        /// </summary>
        public int MappingCH
        {
            get
            {
                return m_MappingCH;
            }
            set
            {
                m_MappingCH = value;
                Update("MappingCH");
            }
        }


        private bool m_CanPlayback;

        /// <summary>
        /// 可以回放
        /// </summary>
        public bool CanPlayback
        {
            get
            {
                return m_CanPlayback;
            }
            set
            {
                m_CanPlayback = value;
                Update("CanPlayback");
            }
        }

        private bool m_CanBackup;

        /// <summary>
        /// 可以被備份
        /// </summary>
        public bool CanBackup
        {
            get
            {
                return m_CanBackup;
            }
            set
            {
                m_CanBackup = value;
                Update("CanBackup");
            }
        }


        /// <summary>
        /// Leaves out the device name, type and IDs. The password is written as four asterisks when
        /// present and as nothing when null or empty, so the real value never appears in the text.
        /// </summary>
        public override string ToString()
        {

            StringBuilder sb = new StringBuilder();
            sb.Append("IP:" + m_IP);
            sb.Append(" Port:" + m_Port);
            sb.Append(" Account:" + Account);
            sb.Append(" Password:" + (string.IsNullOrEmpty(Password) ? "" : "****"));
            sb.Append(" Channel:" + Channel);
            return sb.ToString();
        }
    }

    
}
