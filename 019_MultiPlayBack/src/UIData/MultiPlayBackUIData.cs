/*
 * Serves as the bindable state of the main playback view: device, NVR, timeline and export
 * collections, the language strings, and the timeline zoom tables. ShowTimeSpan maps a zoom step
 * from 0 to 5 to a time span, and MilestoneScales maps that span to its localized label, so step 3
 * gives one hour and then the one-hour label. The flag, mode and index properties raise
 * PropertyChanged through Update. The collection properties only notify through their own
 * contents, so bindings miss a replaced collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using MultiPlayBack.Define;
using MultiPlayBackCommon.Define;

namespace MultiPlayBack.UIData
{
    public class MultiPlayBackUIData : INotifyPropertyChanged
    {
        #region Type define
        /// <summary>
        /// Chooses whether selection works on channels or on NVRs.
        /// </summary>
        public enum SelectModes
        {
            Channel,
            NVR
        }
        #endregion

        #region Constructor
        public MultiPlayBackUIData()
        {
            // Lang must exist before the MilestoneScales entries below, because they read its
            // label strings.
            Lang = Language.Create();
            TimelineList = new ObservableCollection<TimelineControl>();

            // Both zoom tables use the same six spans in the same order; a duplicate key would
            // make Add throw ArgumentException.
            MilestoneScales = new Dictionary<TimeSpan, string>();
            MilestoneScales.Add(TimeSpan.FromMinutes(5), Lang.MilestoneBar_Scale_5min);
            MilestoneScales.Add(TimeSpan.FromMinutes(10), Lang.MilestoneBar_Scale_10min);
            MilestoneScales.Add(TimeSpan.FromMinutes(30), Lang.MilestoneBar_Scale_30min);
            MilestoneScales.Add(TimeSpan.FromHours(1), Lang.MilestoneBar_Scale_1Hour);
            MilestoneScales.Add(TimeSpan.FromHours(2), Lang.MilestoneBar_Scale_2Hour);
            MilestoneScales.Add(TimeSpan.FromHours(4), Lang.MilestoneBar_Scale_4Hour);

            // The keys are doubles, so only whole values 0 through 5 match; a lookup with 2.5
            // finds no entry.
            ShowTimeSpan = new Dictionary<double, TimeSpan>();
            ShowTimeSpan.Add(0, TimeSpan.FromMinutes(5));
            ShowTimeSpan.Add(1, TimeSpan.FromMinutes(10));
            ShowTimeSpan.Add(2, TimeSpan.FromMinutes(30));
            ShowTimeSpan.Add(3, TimeSpan.FromHours(1));
            ShowTimeSpan.Add(4, TimeSpan.FromHours(2));
            ShowTimeSpan.Add(5, TimeSpan.FromHours(4));

            DeviceList = new ObservableCollection<IPDeviceItem>();
            ExportList = new ObservableCollection<ExportData>();

            NVRList = new ObservableCollection<IPDeviceItem>();
        } 
        #endregion


        #region Property

        /// <summary>
        /// These collection setters raise no PropertyChanged, so bound views keep the old instance
        /// if one is replaced; change the contents instead.
        /// </summary>
        public ObservableCollection<IPDeviceItem> NVRList { get; set; }

        public ObservableCollection<TimelineControl> TimelineList { get; set; }
        public ObservableCollection<IPDeviceItem> DeviceList { get; set; }
        public ObservableCollection<ExportData> ExportList { get; set; }

        public Language Lang { get; set; }

        public Dictionary<double, TimeSpan> ShowTimeSpan { get; set; }
        public Dictionary<TimeSpan, string> MilestoneScales { get; set; }

        #region Value Binding Property
        private bool m_IsStartPlayback;
        public bool IsStartPlayback
        {
            get { return this.m_IsStartPlayback; }
            set { this.m_IsStartPlayback = value; this.Update("IsStartPlayback"); }
        }

        private bool m_IsSearchNVR;
        public bool IsSearchNVR
        {
            get { return this.m_IsSearchNVR; }
            set { this.m_IsSearchNVR= value; this.Update("IsSearchNVR"); }
        }

        private bool m_IsUpdateNewData;
        public bool IsUpdateNewData
        {
            get { return this.m_IsUpdateNewData; }
            set { this.m_IsUpdateNewData = value; this.Update("IsUpdateNewData"); }
        }

        SelectModes m_SelectMode;
        public SelectModes SelectMode
        {
            get { return this.m_SelectMode; }
            set { this.m_SelectMode = value; this.Update("SelectMode"); }
        }

        int m_Index;
        /// <summary>
        /// Any int is accepted here; no range is checked before the change is announced.
        /// </summary>
        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; Update("Index"); }
        }
        #endregion
        #endregion
        #region Event Handler
        /// <summary>
        /// Event Handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Update property value
        /// </summary>
        /// <param name="name">property name</param>
        private void Update(string name)
        {
            // The event is raised only if a handler is attached, and the name must match the
            // property for bindings to refresh.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
