/*
 * Holds bindable data about a monitored event for a WPF display. MultiEventData pairs one
 * EventData with a text label. EventData carries the event's identity, location sub-objects, times
 * and a snapshot image that is loaded from disk on first read and cached until SnapshotPath
 * changes. Only the setters of Data, Label, SnapshotPath (reported as "Image") and AlarmColor
 * raise PropertyChanged; the plain auto-properties do not, so bound views see changes to those
 * only when rebound.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.ComponentModel;
using System.IO;
// 注意事項
// ###Snapshot Path僅限Event產生者使用，EventMonitor增加Snapshotpath，將兩者結合後，即為路徑

namespace EventMonitorCommon.Define
{
    public class MultiEventData : INotifyPropertyChanged
    {
        private EventData m_Data;
        public EventData Data
        {
            get { return m_Data; }
            set
            {
                m_Data = value;
                this.Update("Data");
            }
        }

        private String m_Label;
        public String Label
        {
            get { return m_Label; }
            set
            {
                m_Label = value;
                this.Update("Label");
            }
        }
        /// <summary>
        /// Data starts as null and Label as an empty string, so consumers must handle the empty
        /// slot.
        /// </summary>
        public MultiEventData()
        {
            m_Data = null;
            this.m_Label = "";
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when at least one handler is attached, using the given property
        /// name as the changed member.
        /// </summary>
        private void Update(String name)
        {
            if(this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
	
    // Multi Event Data
    public class EventData : INotifyPropertyChanged
    {
        #region Define Parameters
        public VideoStreamTypes VideoStreamType { get; set; }
        public String Snapshotpath { get; set; }
        public String VideoDecoderOpenType { get; set; }
        public LocaLization Language { get; set; }
        /// <summary>
        /// Creates every location and live sub-object up front so ToString and bindings can read
        /// Live, Floor and the others without null checks; SnapshotPath, EventTypeImage and
        /// EventName stay null.
        /// </summary>
        public EventData()
        {
            // Initial Parameters
            m_Image = null;
            Live = new LiveData();
            Floor = new FloorData();
            Build = new BuildingData();
            Area = new AreaData();
            PreviewLive = new PreviewLiveData();
            m_AlarmColor = Brushes.Transparent;
            this.DeviceName = "";
        }

        // Live Data
        public LiveData Live { get; set; }
        // Floor Data
        public FloorData Floor { get; set; }
        // Area Data
        public AreaData Area { get; set; }
        // Building Data
        public BuildingData Build { get; set; }
        // Preview Live
        public PreviewLiveData PreviewLive { get; set; }
        // Event Type ID
        public int EventTypeID { get; set; }
        // Event Type Image
        public ImageSource EventTypeImage { get; set; }
        public int DeviceID { get; set; }
        public int GroupID { get; set; }
        public int FloorID { get; set; }
        public int AreaID { get; set; }
        public int BuildID { get; set; }
        // Snapshot Image
        private ImageSource m_Image;
        public ImageSource Image
        {
            get
            {
                // The decoded image is cached in m_Image; a missing file leaves it null, so each
                // later read checks the disk again until the file appears.
                if (this.m_Image == null)
                {
                    // File.Exists returns false for a null or empty path, so an event without a
                    // snapshot path simply yields a null Image.
                    if (File.Exists(this.SnapshotPath))
                    {
                        MemoryStream ms = new MemoryStream();
                        System.Windows.Media.Imaging.BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();
                        // The whole file is read into memory first, so the bitmap decodes from the
                        // byte copy instead of from the file itself.
                        byte[] data = System.IO.File.ReadAllBytes(this.SnapshotPath);
                        ms.Write(data, 0, data.Length);
                        ms.Position = 0;
                        bi.BeginInit();
                        bi.StreamSource = ms;
                        // Only the width is set, so WPF decodes to 200 pixels wide and scales the
                        // height to keep the aspect ratio.
                        bi.DecodePixelWidth = 200;                                                                                                                                                                                                  
                        bi.EndInit();
                        // Freezing makes the bitmap read-only, so it can be shared with threads
                        // other than the one that created it.
                        bi.Freeze();
                        this.m_Image = bi;
                    }
                }
                return m_Image;
            }
        }
        // Event Device
        public string DeviceName{ get; set; }
        // File Path
        private String m_SnapshotPath;
        public String SnapshotPath 
        {
            get 
            {
                return m_SnapshotPath;
            }
            // Changing the path drops the cached bitmap and notifies "Image", not "SnapshotPath",
            // so a bound image control reads the getter again and loads the new file.
            set 
            {
                m_SnapshotPath = value;
                m_Image = null;
                this.Update("Image");
            }
        }

        public String Snapshot
        {
            get
            {
                // Joins the two parts with no separator, so the prefix must end with one:
                // "C:\\Shots\\" plus "1\\a.jpg" gives "C:\\Shots\\1\\a.jpg", and a null part
                // counts as empty. Image loads from SnapshotPath alone, not from this combined
                // path.
                return Snapshotpath + SnapshotPath;
            }
        }

        // Event Name
        public string EventName { get; set; }
        // Event Database Time
        public DateTime DBTime { get; set; }
        // Event Time
        public DateTime EventTime { get; set; }
        // Event Row ID
        public long Rowid { get; set; }
        // Event Playback
        public bool CanPlayback { get; set; }

        // Event Color
        private Brush m_AlarmColor;
        public Brush AlarmColor
        {
            get { return m_AlarmColor; }
            set
            {
                this.m_AlarmColor = value;
                this.Update("AlarmColor");
            }
        }
        #endregion

        #region Overriden Methods
        /// <summary>
        /// Builds a one-line summary for logging. It dereferences Live, so it throws if Live was
        /// set to null after construction.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("EventTime: " + this.EventTime.ToString("yyyy/MM/dd HH:mm:ss"));
            sb.Append(" DBTime: " + this.DBTime.ToString("yyyy/MM/dd HH:mm:ss"));
            sb.Append(" IP: " + this.Live.IP + ":" + this.Live.Port.ToString());
            sb.Append(" IsProfileCamera: " + this.Live.IsProfileCamera);
            sb.Append(" Channel: " + this.Live.Channel);
            sb.Append(" DeviceName: " + this.DeviceName);
            sb.Append(" Rowid: " + this.Rowid);
            sb.Append(" DeviceID: " + this.DeviceID);
            sb.Append(" GroupID:" + this.GroupID);
            // The label says Server, but the value printed is the video stream type.
            sb.Append(" Server:" + this.VideoStreamType);
            return sb.ToString();
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        private void Update(String name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
