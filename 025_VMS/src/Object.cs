/*
 * Plain data and settings types for the VMS program: trigger entries, DVR device settings, PTZ
 * command strings, an XML-serializable image list, and two configuration classes whose
 * constructors fill in defaults. ConfigUI is a bindable holder that raises PropertyChanged only
 * when its MainUI or PlusConfig reference is replaced; it exposes a PlusConfiguration, and its
 * flash-type list is an observable collection. The other classes only store values and run no
 * logic beyond their constructors.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace VMS
{
    /// <summary>
    /// With only the three-argument constructor below, the class has no parameterless constructor,
    /// so it cannot be created without supplying an id, name and content.
    /// </summary>
    public class TriggerInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }

         public TriggerInfo( int id, string name, string content)
         {
             this.ID = id;
             this.Name = name;
             this.Content = content;
         }
    }

    
    public class DVRDeviceSetting
    {
        public string DeviceID { get; set; }
        public string SettingID { get; set; }
        public string Protocol { get; set; }
        public string Rate { get; set; }
        public string Speed { get; set; }
        public string Interface { get; set; }
        /// <summary>
        /// Leaves every property null, so an instance can be created first and filled by property
        /// setters afterwards.
        /// </summary>
        public DVRDeviceSetting()
        {
        }
        /// <summary>
        /// Each argument is stored exactly as given, with no checks. The parameter devInterface
        /// ends up in the Interface property.
        /// </summary>
        public DVRDeviceSetting(string deviceID, string settingID, string protocol, string rate, string speed, string devInterface)
        {
            this.DeviceID = deviceID;
            this.SettingID = settingID;
            this.Protocol = protocol;
            this.Rate = rate;
            this.Speed = speed;
            this.Interface = devInterface;
        }
    }

    /// <summary>
    /// Every member is a string, including Port and Channel, so any numeric parsing is left to the
    /// code that reads these values.
    /// </summary>
    public class PTZCommand
    {
        public string IP { get; set; }
        public string Port { get; set; }
        public string Channel { get; set; }
        public string PTZ_ID { get; set; }
        public string Command { get; set; }

        public string UP { get; set; }
        public string DOWN { get; set; }
        public string LEFT { get; set; }
        public string RIGHT { get; set; }

        public string AUTO { get; set; }
        public string AUTOTRACKING { get; set; }

        public string ZOOM_IN { get; set; }
        public string ZOOM_OUT { get; set; }
        public string ZOOM_IN_MAX { get; set; }
        public string ZOOM_OUT_MAX { get; set; }

        public string FOCUS_IN { get; set; }
        public string FOCUS_OUT { get; set; }

        public string STOP_MOVE { get; set; }
        public string STOP { get; set; }

        public string GOTO_PRESET { get; set; }
    
    }

    public class CmsAdImage
    {
        /// <summary>
        /// When serialized with XmlSerializer, the list is written as an ImageList element with one
        /// Data element per item, for example
        /// &lt;ImageList&gt;&lt;Data&gt;…&lt;/Data&gt;&lt;Data&gt;…&lt;/Data&gt;&lt;/ImageList&gt;.
        /// </summary>
        [XmlArray("ImageList"), XmlArrayItem("Data")]
        public List<CmsImageSrc> ListImage { get; set; }

        public CmsAdImage()
        {
            // Created here so the list is never null right after construction, and callers can add
            // to it without checking first.
            ListImage = new List<CmsImageSrc>();
        }
    }

    public class SysConfigNew
    {
        public bool IsAutoRestartCMS { get; set; }

        public bool IsAutoBackupDB { get; set; }
        public bool IsAutoReloginLive { get; set; }

        public bool IsSupportALPR { get; set; }

        public string CmsRestartTime { get; set; }

        public string BackupFolder { get; set; }

        public string BackupFrequency { get; set; }

        public int ReloginLiveMin { get; set; }

        /// <summary>
        /// These defaults apply to any instance that is not loaded from stored settings: backup and
        /// live relogin are on, restart and ALPR are off, with a restart time of "00:00", an empty
        /// backup folder, "Weekly" frequency and a relogin value of 15.
        /// </summary>
        public SysConfigNew()
        {
            IsAutoRestartCMS = false;
            IsAutoBackupDB = true;
            IsAutoReloginLive = true;
            IsSupportALPR = false;
            CmsRestartTime = "00:00";
            BackupFolder = "";
            BackupFrequency = "Weekly";
            ReloginLiveMin = 15;
        }
    }

    public class PlusConfiguration
    {
        public bool IsMultiDisplay { get; set; }    // 是否有多開連線
        public bool IsEventSoundOn { get; set; }     // 有無開啟事件音效
        public bool IsShowLiveFlashBox { get; set; }     // 有無開啟即時頁面顯示有事件的pop-up視窗
        public int FlashBoxTime { get; set; }   // 即時頁面顯示有事件的pop-up視窗停留時間
        public string FlashEventTypes { get; set; }   // 哪幾項事件會跳出事件的pop-up視窗
        /// <summary>
        /// Defaults: single display, event sound on, pop-up on for 20, and FlashEventTypes holds
        /// the plain string "all" rather than a list.
        /// </summary>
        public PlusConfiguration()
        {
            IsMultiDisplay = false;
            IsEventSoundOn = true;
            IsShowLiveFlashBox = true;
            FlashBoxTime = 20;
            FlashEventTypes = "all";
        }
    }

    public class ConfigUI : INotifyPropertyChanged
    {
        private object m_MainUI;
        public object MainUI
        {
            get
            {
                return m_MainUI;
            }
            set
            {
                m_MainUI = value;
                Update("MainUI");
            }
        }

        /// <summary>
        /// This plain auto-property raises no PropertyChanged if the whole collection is replaced.
        /// Only adding or removing items notifies bound views, through the collection's own
        /// CollectionChanged event.
        /// </summary>
        public ObservableCollection<TriggerType> ListFlashType { get; set; }

        private PlusConfiguration m_PlusConfig;
        public PlusConfiguration PlusConfig
        {
            get
            {
                return m_PlusConfig;
            }
            set
            {
                // Only replacing the whole object raises a notification. Changing a property on
                // the current PlusConfiguration raises nothing, because that class does not
                // implement INotifyPropertyChanged.
                m_PlusConfig = value;
                Update("PlusConfig");
            }
        }

        public ConfigUI()
        {
            ListFlashType = new ObservableCollection<TriggerType>();
            // These setters call Update, but no handler can be attached yet during construction,
            // so no event fires here.
            MainUI = new object();
            PlusConfig = new PlusConfiguration();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            // Skips raising the event when nothing has subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
