/*
 * Holds the bindable state of a timeline view: the current time and its bounds, the selected
 * range, the visible span, display switches, two channel names and the data buffer drawn on the
 * timeline, plus caption strings for the selection labels and menu items. Each property backed by
 * an m_ field calls Update with its own name when set, which raises PropertyChanged so a bound
 * view can redraw. The auto-properties (IsPlaySelectRange, TemplateSeekTime, IsSeek and every
 * caption string) raise nothing, so changing them after binding sends no notification. Setters
 * store values as given, with no clamping or ordering checks.
 */
using System;
using System.ComponentModel;

namespace MultiPlayBack.Define
{
    /// <summary>
    /// timeline control
    /// </summary>
    public class TimelineControl : INotifyPropertyChanged
    {
        /// <summary>
        /// whether play the select
        /// </summary>
        public bool IsPlaySelectRange { get; set; }

        /// <summary>
        /// seek for the template
        /// </summary>
        public DateTime TemplateSeekTime { get; set; }

        /// <summary>
        /// seek for the timeline 
        /// </summary>
        public bool IsSeek { get; set; }

        /// <summary>
        /// Writes most defaults straight into the backing fields, so none of them raises
        /// PropertyChanged; TotalDeviceData goes through its setter, but no handler can be attached
        /// while the constructor runs, so nothing is delivered.
        /// </summary>
        public TimelineControl()
        {
            IsSeek = false;
            // Index starts at -1, below any zero-based position.
            m_Index = -1;
            // The current time starts at the local clock reading when the object is built, while
            // CurrentDateTimeMin, CurrentDateTimeMax, SelectBegin and SelectEnd keep DateTime's
            // default until a caller assigns them.
            m_CurrentDateTime = DateTime.Now;
            m_DeviceName = "";
            m_DeviceName1 = "";
            TotalDeviceData = new MultiPlayBackCommon.Define.BufferShowDataManager();
            // The visible span defaults to five minutes of timeline.
            m_ShowDuration = TimeSpan.FromMinutes(5);
            // The selection feature starts enabled, while IsShowSelectRange itself starts false,
            // so no range is drawn until a caller sets it.
            m_IsShowSelectRangeFeature = true;

            // Default English captions; the Left and Right sets start identical and are plain
            // auto-properties, so set them before the view first reads them.
            SelectionTitleBeginLeft = "Begin";
            SelectionTitleEndLeft = "End";
            SelectionTitleDurationLeft = "Duration";

            SelectionTitleBeginRight = "Begin";
            SelectionTitleEndRight = "End";
            SelectionTitleDurationRight = "Duration";

            MenuItem_GotoTime = "Go to Time";
            MenuItem_PlaySelect = "Play Select";
            MenuItem_ShowSelect = "Show Select";
            MenuItem_ExportSelect = "Export Select";
        }

        #region Language
        /// <summary>
        /// 选择区开始时间标签左侧
        /// </summary>
        public string SelectionTitleBeginLeft { get; set; }

        /// <summary>
        /// 选择区结束时间标签左侧
        /// </summary>
        public string SelectionTitleEndLeft { get; set; }

        /// <summary>
        /// 选择区覆盖时间长度标签左侧
        /// </summary>
        public string SelectionTitleDurationLeft { get; set; }

        /// <summary>
        /// 选择区开始时间标签右侧
        /// </summary>
        public string SelectionTitleBeginRight { get; set; }

        /// <summary>
        /// 选择区结束时间标签右侧
        /// </summary>
        public string SelectionTitleEndRight { get; set; }

        /// <summary>
        /// 选择区覆盖时间长度标签右侧
        /// </summary>
        public string SelectionTitleDurationRight { get; set; }

        /// <summary>
        /// Menu captions are plain auto-properties too and raise no change event when replaced.
        /// </summary>
        public string MenuItem_GotoTime { get; set; }
        public string MenuItem_PlaySelect { get; set; }
        public string MenuItem_ShowSelect { get; set; }
        public string MenuItem_ExportSelect { get; set; }
        #endregion
        #region TimelineControl Params
        /// <summary>
        /// Each field below pairs with a property whose setter passes a literal name to Update;
        /// that string must match the property name exactly or bound views listening for it will
        /// not refresh.
        /// </summary>
        DateTime m_CurrentDateTime;
        /// <summary>
        /// 获取或设置当前时间
        /// </summary>
        public DateTime CurrentDateTime
        {
            get
            {
                return m_CurrentDateTime;
            }

            set
            {
                m_CurrentDateTime = value;
                // Update runs on every assignment without comparing to the old value, so assigning
                // the same time again still notifies listeners.
                Update("CurrentDateTime");
            }
        }

        DateTime m_CurrentDateTimeMax;
        /// <summary>
        /// 获取或设置当前绑定的最大时间
        /// </summary>
        public DateTime CurrentDateTimeMax
        {
            get
            {
                return m_CurrentDateTimeMax;
            }

            set
            {
                // Nothing here keeps CurrentDateTimeMax at or above CurrentDateTimeMin, or
                // CurrentDateTime between them; callers must keep that order.
                m_CurrentDateTimeMax = value;
                Update("CurrentDateTimeMax");
            }
        }

        DateTime m_CurrentDateTimeMin;
        /// <summary>
        /// 获取或设置当前绑定的最小时间
        /// </summary>
        public DateTime CurrentDateTimeMin
        {
            get
            {
                return m_CurrentDateTimeMin;
            }

            set
            {
                m_CurrentDateTimeMin = value;
                Update("CurrentDateTimeMin");
            }
        }

        bool m_IsShowSelectRange;
        /// <summary>
        /// 获取或设置当前绑定的是否显示选择区域
        /// </summary>
        public bool IsShowSelectRange
        {
            get
            {
                return m_IsShowSelectRange;
            }

            set
            {
                m_IsShowSelectRange = value;
                Update("IsShowSelectRange");
            }
        }

        int m_Index;
        /// <summary>
        /// 指定时间轴上文件的索引
        /// </summary>
        public int Index
        {
            get
            {
                return m_Index;
            }

            set
            {
                m_Index = value;
                // No range check is made; a caller assigning an index must keep it valid for
                // whatever the listener indexes.
                Update("Index");
            }
        }

        /// <summary>
        /// RefreshFlag carries no meaning of its own beyond its change; because the setter notifies
        /// on every assignment, even writing the current value again raises the event.
        /// </summary>
        bool m_RefreshFlag;
        /// <summary>
        /// 刷新标记
        /// 例如SwitchRecord()这里dll实际会监测每一个控件的RefreshFlag的值发生变化的时候刷新当前控件的显示时间轴
        /// </summary>
        public bool RefreshFlag
        {
            get
            {
                return m_RefreshFlag;
            }

            set
            {
                m_RefreshFlag = value;
                Update("RefreshFlag");
            }
        }

        bool m_IsDrag;
        /// <summary>
        /// 是否拖动标志(每按下一次鼠标, 该项的值被设置为True)
        /// </summary>
        public bool IsDrag
        {
            get
            {
                return m_IsDrag;
            }

            set
            {
                m_IsDrag = value;
                // The drag flag is stored and announced like any other value; nothing here clears
                // it again.
                Update("IsDrag");
            }
        }

        bool m_IsShowSelectRangeFeature;
        /// <summary>
        /// 是否显示控件的选择区功能
        /// </summary>
        public bool IsShowSelectRangeFeature
        {
            get
            {
                return m_IsShowSelectRangeFeature;
            }

            set
            {
                m_IsShowSelectRangeFeature = value;
                Update("IsShowSelectRangeFeature");
            }
        }

        /// <summary>
        /// Only replacing the whole manager goes through this setter; changes made inside the
        /// existing manager raise no event from this class.
        /// </summary>
        MultiPlayBackCommon.Define.BufferShowDataManager m_TotalDeviceData;
        /// <summary>
        /// 绑定的数据
        /// </summary>
        public MultiPlayBackCommon.Define.BufferShowDataManager TotalDeviceData
        {
            get
            {
                return m_TotalDeviceData;
            }

            set
            {
                m_TotalDeviceData = value;
                Update("TotalDeviceData");
            }
        }

        string m_DeviceName;
        /// <summary>
        /// 摄像机通道1名字
        /// </summary>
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

        string m_DeviceName1;
        /// <summary>
        /// 摄像机通道2名字
        /// </summary>
        public string DeviceName1
        {
            get
            {
                return m_DeviceName1;
            }

            set
            {
                m_DeviceName1 = value;
                Update("DeviceName1");
            }
        }

        /// <summary>
        /// SelectBegin and SelectEnd are set independently; for example, a begin of 10:05 with an
        /// end of 10:00 is stored as is, so any duration shown from them depends on the caller
        /// keeping begin before end.
        /// </summary>
        DateTime m_SelectBegin;
        /// <summary>
        /// 显示和设置当前选择的开始时间
        /// </summary>
        public DateTime SelectBegin
        {
            get
            {
                return m_SelectBegin;
            }

            set
            {
                m_SelectBegin = value;
                Update("SelectBegin");
            }
        }

        DateTime m_SelectEnd;
        /// <summary>
        /// 显示和设置当前选择的结束时间
        /// </summary>
        public DateTime SelectEnd
        {
            get
            {
                return m_SelectEnd;
            }

            set
            {
                m_SelectEnd = value;
                Update("SelectEnd");
            }
        }

        TimeSpan m_ShowDuration;
        /// <summary>
        /// 显示和设置当前显示的时间跨度
        /// </summary>
        public TimeSpan ShowDuration
        {
            get
            {
                return m_ShowDuration;
            }

            set
            {
                // Zero or negative spans are accepted unchanged; the five-minute default only
                // applies until this is assigned.
                m_ShowDuration = value;
                Update("ShowDuration");
            }
        }

        bool m_IsShowTotalData;
        /// <summary>
        /// 获取或设置是否显示全部时间数据
        /// </summary>
        public bool IsShowTotalData
        {
            get
            {
                return m_IsShowTotalData;
            }

            set
            {
                // Stored and announced only; how total data and the visible span interact is left
                // to the listener.
                m_IsShowTotalData = value;
                Update("IsShowTotalData");
            }
        }

        bool m_IsShowTimeGrid;
        /// <summary>
        /// 是否显示网格
        /// </summary>
        public bool IsShowTimeGrid
        {
            get
            {
                return m_IsShowTimeGrid;
            }

            set
            {
                m_IsShowTimeGrid = value;
                Update("IsShowTimeGrid");
            }
        }

        bool m_IsShowDeviceData;
        /// <summary>
        /// 显示设备的数据(时间轴没有数据的地方用灰色显示)
        /// </summary>
        public bool IsShowDeviceData
        {
            get
            {
                return m_IsShowDeviceData;
            }

            set
            {
                // Like the other switches, this only records the flag and raises the event;
                // drawing the gaps is done by whatever is bound.
                m_IsShowDeviceData = value;
                Update("IsShowDeviceData");
            }
        }
        #endregion

        /// <summary>
        /// Raised with the property's name string from Update; handlers receive this instance as
        /// sender.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            // With no subscriber attached, setting a property just stores the value and Update
            // returns without creating event arguments.
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
