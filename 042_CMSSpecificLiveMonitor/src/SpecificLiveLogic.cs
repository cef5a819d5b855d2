/*
 * View models for a live-view grid: SpecificLiveUI holds the grid size, the LiveObj held in
 * MaxDisplayDevice, a status-bar message and the ListLive collection of cells, and each LiveObj
 * holds one cell's device, position, span, snapshot and visibility. Every setter stores the value
 * and then raises PropertyChanged with the property's name, even when the value is unchanged.
 * Nothing here checks that a cell's Row, Col and spans fit within LayoutRow by LayoutCol.
 */
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Interop;

namespace CMS_SpecificLiveMonitor
{
    public class SpecificLiveUI : INotifyPropertyChanged
    {
        private int m_LayoutCol, m_LayoutRow;
        private LiveObj m_MaxDisplayDevice;
        private string m_Msg;

        /// <summary>
        /// ListLive reports adds and removals itself, but replacing the whole collection through
        /// this setter raises no PropertyChanged, so bindings stay on the old instance.
        /// </summary>
        public ObservableCollection<LiveObj> ListLive { get; set; }

        public SpecificLiveUI()
        {
            LayoutCol = 2;
            LayoutRow = 2;
            // MaxDisplayDevice starts as null, so code reading it must handle that case.
            MaxDisplayDevice = null;
            BarMsg = "";
            ListLive = new ObservableCollection<LiveObj>();
        }
        public int LayoutCol
        {
            get { return this.m_LayoutCol; }
            set { this.m_LayoutCol = value; Update("LayoutCol"); }
        }
        public int LayoutRow
        {
            get { return this.m_LayoutRow; }
            set { this.m_LayoutRow = value; Update("LayoutRow"); }
        }
        public LiveObj MaxDisplayDevice
        {
            get { return this.m_MaxDisplayDevice; }
            set { this.m_MaxDisplayDevice = value; Update("MaxDisplayDevice"); }
        }
        public string BarMsg
        {
            get { return this.m_Msg; }
            set { this.m_Msg = value; Update("BarMsg"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only if a handler is attached; otherwise the change goes unreported.
        /// The name passed must match the property name exactly, or bound views will not refresh.
        /// </summary>
        private void Update(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public class LiveObj : INotifyPropertyChanged
    {
        private string m_name;
        private Device m_DeviceInfo;
        private string m_Snapshot;
        private bool m_IsHighRes;
        private int m_Row, m_Col;
        private int m_RowSpan, m_ColSpan;
        private Visibility m_uiVisibility;
        
        /// <summary>
        /// Each cell starts visible, spanning one row and one column, with IsHighRes false and an
        /// empty SnapshotPath; name and DeviceInfo stay null and Row and Col stay 0 until set.
        /// </summary>
        public LiveObj()
        {
            SnapshotPath = "";
            IsHighRes = false;
            // The chained assignment sets ColSpan first, then RowSpan, each raising its own
            // notification.
            RowSpan = ColSpan = 1;
            Visible = Visibility.Visible;
        }

        /// <summary>
        /// The property name is lower-case, so bindings must use "name" with that exact casing.
        /// </summary>
        public string name
        {
            get { return this.m_name; }
            set { this.m_name = value; Update("name"); }
        }
        public Device DeviceInfo
        {
            get { return this.m_DeviceInfo; }
            set { this.m_DeviceInfo = value; Update("DeviceInfo"); }
        }
        public string SnapshotPath
        {
             get { return this.m_Snapshot; }
            set { this.m_Snapshot = value; Update("SnapshotPath"); }
        }
        public bool IsHighRes
        {
             get { return this.m_IsHighRes; }
            set { this.m_IsHighRes = value; Update("IsHighRes"); }
        }
        public int Row
        {
            get { return this.m_Row; }
            set { this.m_Row = value; Update("Row"); }
        }
        public int Col
        {
            get { return this.m_Col; }
            set { this.m_Col = value; Update("Col"); }
        }
        public int RowSpan
        {
            get { return this.m_RowSpan; }
            set { this.m_RowSpan = value; Update("RowSpan"); }
        }
        public int ColSpan
        {
            get { return this.m_ColSpan; }
            set { this.m_ColSpan = value; Update("ColSpan"); }
        }
        /// <summary>
        /// Holds a Visibility value rather than a bool, so it can be bound directly to a WPF
        /// element's Visibility.
        /// </summary>
        public Visibility Visible
        {
            get { return this.m_uiVisibility; }
            set { m_uiVisibility = value; Update("Visible"); }
        }
  
        public event PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
