/*
 * Holds the camera settings shown by the UI as properties that raise PropertyChanged, so WPF
 * bindings reread them when a value is set. Every setter stores the value and then calls Update
 * with the property name, with no range check and no equality check, so setting the same value
 * notifies again. The constructor starts ten integer settings at -1, while the rest keep their
 * defaults of 0 or false. DCCS_Control_10 keeps an instance taken from its DataContext and reads
 * Mode_Ver2, AWE_Ver2, AGCMax, VideoSystem_Ver2, Mirror and Flip from it when sending settings.
 */
namespace WPF_QDCCST.UIData
{
    /// <summary>
    /// UI資料分類
    /// </summary>
    public class CQMainUI : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        ///　資料初始化
        /// </summary>
        public CQMainUI() {
            // These ten start at -1, which as a ComboBox SelectedIndex means no item is selected;
            // fields not set here, such as m_DayToNight or m_Brightness, start at 0.
            m_WDR = -1;
            m_VideoSystem = -1;
            m_FixedShutter = -1;
            m_SlowShutter = -1;
            m_AGCMax = -1;
            m_Flickless = -1;
            m_FixedShutter_Ver2 = -1;
            m_Mode_Ver2 = -1;
            m_AWE_Ver2 = -1;
            m_VideoSystem_Ver2 = -1;
        }

        //以下為結構資料
        #region UI資料

        private bool m_IsBusy = false;
        /// <summary>
        /// Raises PropertyChanged for IsBusy on every set, even when the value is unchanged.
        /// </summary>
        public bool IsBusy
        {
            get { return m_IsBusy; }
            set
            {
                m_IsBusy = value;
                Update("IsBusy");
            }
        }

        //Lighting control
        private int m_Lux;
        private int m_IRControl;
        private int m_IRDelayTime;
        private bool m_IREnhance;
        private int m_IRLevel;
        private bool m_BLC;
        private bool m_HLC;
        /// <summary>
        /// Starts at -1 from the constructor; DCCS_Control_10 passes the AGCMax property to SetAGC
        /// when the AGC combo selection changes.
        /// </summary>
        private int m_AGCMax;
        private int m_Flickless;

        /// <summary>
        /// The IR level slider in DCCS_Control_10 sends its own truncated value to SetIRlevel
        /// instead of reading this property.
        /// </summary>
        public int IRLevel {
            get { return m_IRLevel; } set { 
                m_IRLevel = value;
                Update("IRLevel");
            } 
        }

        /// <summary>
        /// Bool settings like BLC start at false and still notify on every set.
        /// </summary>
        public bool BLC
        {
            get { return m_BLC; }
            set
            {
                m_BLC = value;
                Update("BLC");
            }
        }


        public bool HLC
        {
            get { return m_HLC; }
            set
            {
                m_HLC = value;
                Update("HLC");
            }
        }



        /// <summary>
        /// The string passed to Update must equal the property name exactly, or bindings on AGCMax
        /// are not refreshed.
        /// </summary>
        public int AGCMax
        {
            get { return m_AGCMax; }
            set
            {
                m_AGCMax = value;
                Update("AGCMax");
            }
        }

        private int m_FixedShutter_Ver2;
        /// <summary>
        /// Starts at -1; the fixed shutter combo in DCCS_Control_10 sends its SelectedIndex rather
        /// than reading this property.
        /// </summary>
        public int FixedShutter_Ver2
        {
            get { return m_FixedShutter_Ver2; }
            set
            {
                m_FixedShutter_Ver2 = value;
                Update("FixedShutter_Ver2");
            }
        }



        /// <summary>
        /// Starts at -1 like the other list-style settings set in the constructor.
        /// </summary>
        public int Flickless
        {
            get { return m_Flickless; }
            set
            {
                m_Flickless = value;
                Update("Flickless");
            }
        }

 
        private int m_Mode_Ver2;
        /// <summary>
        /// Read by the mode combo handler and sent with the Mode item's Command, so the value sent
        /// is whatever this holds when that SelectionChanged fires.
        /// </summary>
        public int Mode_Ver2
        {
            get { return m_Mode_Ver2; }
            set
            {
                m_Mode_Ver2 = value;
                Update("Mode_Ver2");
            }
        }

        private int m_DayToNight;
        /// <summary>
        /// Starts at 0; the day-to-night slider sends its own truncated value rather than this
        /// property.
        /// </summary>
        public int DayToNight
        {
            get { return m_DayToNight; }
            set
            {
                m_DayToNight = value;
                Update("DayToNight");
            }
        }

        private int m_NightToDay;
        public int NightToDay
        {
            get { return m_NightToDay; }
            set
            {
                m_NightToDay = value;
                Update("NightToDay");
            }
        }

        private int m_DayNightDelayTime;
        public int DayNightDelayTime
        {
            get { return m_DayNightDelayTime; }
            set
            {
                m_DayNightDelayTime = value;
                Update("DayNightDelayTime");
            }
        }

        private int m_AWE_Ver2;
        /// <summary>
        /// Read by the AWB combo handler; if it is never set, the -1 from the constructor is what
        /// gets sent.
        /// </summary>
        public int AWE_Ver2
        {
            get { return m_AWE_Ver2; }
            set
            {
                m_AWE_Ver2 = value;
                Update("AWE_Ver2");
            }
        }

        public int Lux
        {
            get { return m_Lux; }
            set
            {
                m_Lux = value;
                Update("Lux");
            }
        }

        public int IRControl
        {
            get { return m_IRControl; }
            set
            {
                m_IRControl = value;
                Update("IRControl");
            }
        }

        public int IRDelayTime
        {
            get { return m_IRDelayTime; }
            set
            {
                m_IRDelayTime = value;
                Update("IRDelayTime");
            }
        }

        public bool IREnhance
        {
            get { return m_IREnhance; }
            set
            {
                m_IREnhance = value;
                Update("IREnhance");
            }
        }


        //Noise Reduction
        private int m_Denoise2D;
        private int m_Denoise3D;

        public int Denoise2D
        {
            get { return m_Denoise2D; }
            set
            {
                m_Denoise2D = value;
                Update("Denoise2D");
            }
        }

        public int Denoise3D
        {
            get { return m_Denoise3D; }
            set
            {
                m_Denoise3D = value;
                Update("Denoise3D");
            }
        }

        //Optical
        private int m_FixedShutter;
        private int m_SlowShutter;

        public int FixedShutter
        {
            get { return m_FixedShutter; }
            set
            {
                m_FixedShutter = value;
                Update("FixedShutter");
            }
        }

        public int SlowShutter
        {
            get { return m_SlowShutter; }
            set
            {
                m_SlowShutter = value;
                Update("SlowShutter");
            }
        }

        private int m_ExposureValue;
        public int ExposureValue
        {
            get { return m_ExposureValue; }
            set
            {
                m_ExposureValue = value;
                Update("ExposureValue");
            }
        }

        private int m_FocusMode;
        private int m_Brightness;
        private int m_Contrast;
        private int m_Saturation;
        private int m_Hue;
        private int m_Sharpness;
        private int m_AWE;
        private int m_WDR;
        private bool m_Defog;


        public int FocusMode
        {
            get { return m_FocusMode; }
            set
            {
                m_FocusMode = value;
                Update("FocusMode");
            }
        }

        /// <summary>
        /// Starts at 0; the brightness and saturation sliders call SetBrightness and SetSaturation
        /// with their own values rather than these properties.
        /// </summary>
        public int Brightness
        {
            get { return m_Brightness; }
            set
            {
                m_Brightness = value;
                Update("Brightness");
            }
        }

        public int Contrast
        {
            get { return m_Contrast; }
            set
            {
                m_Contrast = value;
                Update("Contrast");
            }
        }

        public int Saturation
        {
            get { return m_Saturation; }
            set
            {
                m_Saturation = value;
                Update("Saturation");
            }
        }

        public int Hue
        {
            get { return m_Hue; }
            set
            {
                m_Hue = value;
                Update("Hue");
            }
        }

        public int Sharpness
        {
            get { return m_Sharpness; }
            set
            {
                m_Sharpness = value;
                Update("Sharpness");
            }
        }

        //Color
        public int AWE
        {
            get { return m_AWE; }
            set
            {
                m_AWE = value;
                Update("AWE");
            }
        }


        //optical
        public int WDR
        {
            get { return m_WDR; }
            set
            {
                m_WDR = value;
                Update("WDR");
            }
        }

        //image enhance
        public bool Defog { get { return m_Defog; } set { m_Defog = value; Update("Defog"); } }
        private bool m_DisplayZoomRatio;
        /// <summary>
        /// Written on one line, but behaves like the other setters: store, then notify.
        /// </summary>
        public bool DisplayZoomRatio { get { return m_DisplayZoomRatio; } set { m_DisplayZoomRatio = value; Update("DisplayZoomRatio"); } }

        //Advance Config
        private int m_VideoSystem;
        /// <summary>
        /// Starts at -1 from the constructor, separate from m_VideoSystem.
        /// </summary>
        private int m_VideoSystem_Ver2;
        private bool m_Flip;
        private bool m_Mirror;
        private bool m_AngleOfView;
        /// <summary>
        /// 有效區塊切換(保留)
        /// </summary>
        public int VideoSystem
        {
            get { return m_VideoSystem; }
            set
            {
                m_VideoSystem = value;
                Update("VideoSystem");
            }
        }

        /// <summary>
        /// 有效區塊切換
        /// </summary>
        public int VideoSystem_Ver2
        {
            get { return m_VideoSystem_Ver2; }
            set
            {
                // DCCS_Control_10 passes the current value to SetVideoSystem when the video system
                // combo selection changes.
                m_VideoSystem_Ver2 = value;
                Update("VideoSystem_Ver2");
            }
        }
        /// <summary>
        /// 視訊翻轉
        /// false:OFF 
        /// true:ON
        /// </summary>
        public bool Flip
        {
            get { return m_Flip; }
            set
            {
                // The flip checkbox click handler sends whatever this holds at that moment.
                m_Flip = value;
                Update("Flip");
            }
        }
        /// <summary>
        /// 視訊鏡像
        /// false:OFF 
        /// true:ON
        /// </summary>
        public bool Mirror
        {
            get { return m_Mirror; }
            set
            {
                // The mirror checkbox click handler sends whatever this holds at that moment.
                m_Mirror = value;
                Update("Mirror");
            }
        }
        /// <summary>
        /// 放大倍率(保留)
        /// false:OFF 
        /// true:ON
        /// </summary>
        public bool AngleOfView
        {
            get { return m_AngleOfView; }
            set
            {
                m_AngleOfView = value;
                Update("AngleOfView");
            }
        }
        #endregion

        #region 觸發器
        /// <summary>
        /// With no subscribers PropertyChanged is null and the call does nothing; otherwise each
        /// handler receives this object as sender and the given name, so Update("Lux") tells
        /// bindings on Lux to reread it.
        /// </summary>
        void Update(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this,new System.ComponentModel.PropertyChangedEventArgs(name));
        }
        #endregion

        #region INotifyPropertyChanged 成員

        /// <summary>
        /// WPF subscribes here when an instance is used as a DataContext or binding source, which
        /// is how setter changes reach the controls.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
