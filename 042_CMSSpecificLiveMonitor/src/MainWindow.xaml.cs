/*
 * Full-screen WPF window that shows one user's chosen live feeds in a grid bound to
 * SpecificLiveUI. A DispatcherTimer fires every 2 seconds. On each tick GetLiveSetting reads the
 * layout and channel list through DataControl, works out the grid size, and fills, repositions or
 * hides LiveObj slots. Double-clicking a feed toggles an enlarged single view through
 * SetSingleMax, and isSingleMax stops the poll from overwriting that view. Closing a feed removes
 * it from the stored channel list, and the next tick empties its slot.
 */
#pragma warning disable CS0168
#pragma warning disable CS0219
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using AxVideoDecoderLib;
using VMS.CustomMessageBox.WPFControls;

namespace CMS_SpecificLiveMonitor
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Handles every database read and write this window makes: layout, channel removal,
        /// snapshot folder and selection.
        /// </summary>
        DataControl DC;

        SpecificLiveUI m_WinUI;

        bool IsPlus;
        int iScreenId = 0;
        int iUserID;
        /// <summary>
        /// True while one feed is enlarged. During that time GetLiveSetting leaves the grid size,
        /// slot positions and visibility alone.
        /// </summary>
        bool isSingleMax = false;

        string strSnapshotPath;

        /// <summary>
        /// Last grid size computed by GetLiveSetting. SetSingleMax restores it when it leaves the
        /// enlarged view.
        /// </summary>
        int sysCol;
        int sysRow;

        private DispatcherTimer tDisplayMonitor;
        private DispatcherTimer tEvent;
        int lastNewEventId = 0;
        public MainWindow(int userID, bool isPlus, int screenId = 0)
        {
            InitializeComponent();

            // The field has no initializer, so in practice the view model is created here and set
            // as DataContext before any timer tick.
            if (m_WinUI == null)
                this.DataContext = m_WinUI = new SpecificLiveUI();

            DC = new DataControl(isPlus);

            IsPlus = isPlus;
            iUserID = userID;
            Debug.WriteLine("dc fin");
            iScreenId = screenId;
            // Runs before the window has loaded, so it only sets manual placement and the screen's
            // working-area bounds, with no maximize.
            SetWindowPosition(iScreenId);
            strSnapshotPath = DC.GetSnapshotFolder();

            if (!IsPlus)
            {
                grTitleBar_Plus.Visibility = Visibility.Collapsed;
                grTitleBar_Pro.Visibility = Visibility.Visible;
            }
            tDisplayMonitor = new DispatcherTimer();
            tDisplayMonitor.Interval = TimeSpan.FromSeconds(2);
            tDisplayMonitor.Tick += TDisplayMonitor_Tick;
            // The first tick comes 2 seconds after start, and no feeds are laid out before it.
            tDisplayMonitor.Start();
            tEvent = new DispatcherTimer();
            tEvent.Interval = TimeSpan.FromSeconds(1);
            tEvent.Tick += TEvent_Tick;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
        private void imgMELBETRALogo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Fits the window to the working area of screen iScreenID, or of screen 0 when that index
        /// doesn't exist. Once the window has loaded, it also maximizes it.
        /// </summary>
        private void SetWindowPosition(int iScreenID)
        {
            if(!this.IsLoaded)
                WindowStartupLocation = WindowStartupLocation.Manual; 

            if (System.Windows.Forms.Screen.AllScreens.Length > iScreenID) 
            {
                Screen screen = System.Windows.Forms.Screen.AllScreens[iScreenID];
                this.Left = screen.WorkingArea.Left;
                this.Top = screen.WorkingArea.Top;
                this.Width = screen.WorkingArea.Width;
                this.Height = screen.WorkingArea.Height;
                if(this.IsLoaded) //only for re-position when multiple-window
                    this.WindowState = WindowState.Maximized;
            }
            else
            {
                System.Diagnostics.Debug.WriteLine(string.Format("[SpecificLiveMonitor] Cannot find screenId {0}, it will open in the default screen.", iScreenID));
                // Retries with index 0.
                SetWindowPosition(0);
            }
        }
        private void TDisplayMonitor_Tick(object sender, EventArgs e)
        {
            GetLiveSetting();
        }
        private void GetLiveSetting()
        {
            List<Device> listDevice;
            int setCol;
            int setRow;

            DC.GetLayoutSetting(iUserID, out listDevice, out setCol, out setRow);

            // GetLayoutSetting reports auto layout as 0 and 0, so the stored size is used only
            // when both values are nonzero.
            if(setCol * setRow != 0)
            {//custom layout
                sysCol = setCol;
                sysRow = setRow;
            }
            else
            {//auto
                // 0 or 1 device gives 1 x 1, 2 to 4 devices give 2 x 2, and 5 or more give 3
                // columns by 2 rows, so devices after the sixth get no slot.
                int tmplvCnt = listDevice.Count;
                if (tmplvCnt <= 1)
                {
                    sysCol = 1;
                    sysRow = 1;
                }
                else if (tmplvCnt <= 4)
                {
                    sysCol = 2;
                    sysRow = 2;
                }
                else
                {
                    sysCol = 3;
                    sysRow = 2;
                }
            }

            // While a feed is enlarged the grid stays 1 x 1; SetSingleMax restores the layout.
            if (!isSingleMax)
            {
                m_WinUI.LayoutCol = sysCol;
                m_WinUI.LayoutRow = sysRow;
            }

            int totalLive = sysCol * sysRow;
            int iLivePos = -1;
            // Slot i shows listDevice[i]. Slots are added as needed and are never removed, only
            // emptied and hidden.
            for (int i = 0; i < totalLive; i++)
            {
                if (m_WinUI.ListLive.Count-1 < i)
                {
                    m_WinUI.ListLive.Add(new LiveObj() { SnapshotPath = strSnapshotPath });
                }
                if (listDevice.Count > i && listDevice[i] != null)
                {
                    
                    // A slot's Device is replaced only when the ID changes, so an unchanged feed
                    // keeps its DeviceInfo object from tick to tick.
                    if (m_WinUI.ListLive[i].DeviceInfo == null || (m_WinUI.ListLive[i].DeviceInfo != null && m_WinUI.ListLive[i].DeviceInfo.ID != listDevice[i].ID))
                    {
                        m_WinUI.ListLive[i].DeviceInfo = new Device(listDevice[i].ID, listDevice[i].Name, listDevice[i].IP, listDevice[i].Port, listDevice[i].Channel, listDevice[i].UserName, listDevice[i].Password, listDevice[i].IsNVR, listDevice[i].IsDVR, listDevice[i].IsPTZ, listDevice[i].IsCustomDevice, listDevice[i].Profile, listDevice[i].Path);
                        if (!isSingleMax)
                            m_WinUI.ListLive[i].Visible = Visibility.Visible;
                    }


                    // listDevice never holds null, so filled slots form a prefix and iLivePos
                    // equals i.
                    iLivePos++;
                    if (!isSingleMax)
                    {
                        GetLiveLocation(iLivePos, out int SetRow, out int SetCol);
                        m_WinUI.ListLive[i].Row = SetRow;
                        m_WinUI.ListLive[i].Col = SetCol;
                    }
                }
                else
                {
                    RemoveLiveByIndex(i);
                }
            }
            // Slots left over from a larger earlier grid are emptied and hidden. For example,
            // going from 3 x 2 to 2 x 2 clears slots 4 and 5.
            if (m_WinUI.ListLive.Count > totalLive)
            {
                for (int i = totalLive; i < m_WinUI.ListLive.Count; i++)
                    RemoveLiveByIndex(i);
            }
        }
        private void RemoveLiveByIndex(int index)
        {
            m_WinUI.ListLive[index].DeviceInfo = null;
            m_WinUI.ListLive[index].Visible = Visibility.Collapsed;
        }
        /// <summary>
        /// Maps a position to a cell in row-major order using the current LayoutCol. With 3
        /// columns, position 4 gives row 1, column 1.
        /// </summary>
        private void GetLiveLocation(int VDIndex, out int SetRow, out int SetCol)
        {
            int tmpCol = m_WinUI.LayoutCol;
            SetRow = VDIndex / tmpCol;
            SetCol = VDIndex % tmpCol;
        }
        /// <summary>
        /// IsHighRes is already toggled by the caller. True enlarges this feed on a 1 x 1 grid and
        /// hides the rest; false restores the layout, grid positions, spans of 1 and visibility for
        /// every slot.
        /// </summary>
        private void SetSingleMax(LiveObj live)
        {
            if (live.IsHighRes)
            {
                isSingleMax = true;
                m_WinUI.LayoutCol = m_WinUI.LayoutRow = 1;
                foreach (LiveObj item in m_WinUI.ListLive)
                {
                    // Matches by device ID, so every slot holding that device is enlarged.
                    if (item.DeviceInfo != null && item.DeviceInfo.ID == live.DeviceInfo.ID)
                    {
                        item.Col = item.Row = 0;
                        item.ColSpan = item.RowSpan = 5;
                        item.Visible = Visibility.Visible;
                    }
                    else
                        item.Visible = Visibility.Collapsed;
                }
            }
            else
            {
                isSingleMax = false;
                m_WinUI.LayoutCol = sysCol;
                m_WinUI.LayoutRow = sysRow;
                for (int i = 0; i < m_WinUI.ListLive.Count; i++)
                {
                    if (m_WinUI.ListLive[i].DeviceInfo != null && m_WinUI.ListLive[i].DeviceInfo.ID == live.DeviceInfo.ID)
                    {
                        // Only the toggled feed has its position recomputed. The other slots keep
                        // the Row and Col that GetLiveSetting last gave them.
                        GetLiveLocation(i, out int SetRow, out int SetCol);
                        m_WinUI.ListLive[i].Row = SetRow;
                        m_WinUI.ListLive[i].Col = SetCol;
                    }
                    m_WinUI.ListLive[i].ColSpan = m_WinUI.ListLive[i].RowSpan = 1;
                    // All slots become visible, empty ones included, and the next tick hides those
                    // without a device.
                    m_WinUI.ListLive[i].Visible = Visibility.Visible;
                }
            }
        }
        private void VDLive_OnCloseLive(object sender, object data)
        {
            // An enlarged feed is restored to the grid first; the slot empties on the next layout tick.
            int DblkID = (int)data;
            // data carries the closed device's ID as an int.
            LiveObj closedLive = m_WinUI.ListLive.FirstOrDefault(x => x.DeviceInfo != null && x.DeviceInfo.ID == DblkID);
            if (isSingleMax && closedLive != null && closedLive.IsHighRes)
            {
                closedLive.IsHighRes = false;
                SetSingleMax(closedLive);
            }
            DC.RemoveDeviceByID(iUserID, DblkID);
        }
        /// <summary>
        /// Flips IsHighRes before calling SetSingleMax, which reads it to choose between enlarging
        /// and restoring. If no slot holds the device, nothing changes.
        /// </summary>
        private void VDLive_OnLBtnDoubleClk(object sender, object data)
        {
            Device DblkDevice = data as Device;

            LiveObj tmpLive = m_WinUI.ListLive.FirstOrDefault(x => x.DeviceInfo != null && x.DeviceInfo.ID == DblkDevice.ID);
            if (tmpLive != null)
            {
                tmpLive.IsHighRes = !tmpLive.IsHighRes;
                Debug.WriteLine("tmpLive: " + tmpLive.IsHighRes);
                SetSingleMax(tmpLive);
            }
        }
        private void VDLiveMax_OnLBtnDoubleClk(object sender, object data)
        {
            Device DblkDevice = data as Device;

            // Hides the separate max display only when it is showing the double-clicked device,
            // and marks it empty by setting the ID to -1.
            if (m_WinUI.MaxDisplayDevice != null && m_WinUI.MaxDisplayDevice.DeviceInfo.ID == DblkDevice.ID)
            {
                vdMaxDisplay.Visibility = Visibility.Collapsed;
                m_WinUI.MaxDisplayDevice.DeviceInfo.ID = -1;//empty
            }

        }
        private void VDLive_OnGetSnapshot(object sender, object data)
        {
            // data is the saved snapshot's path, shown in an information box.
            string path = data.ToString();
            WPFMessageBox.Show("Snapshot", string.Format("Saved.\n{0} ", path), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Information);
        }
        private void VDLive_OnSetAsJoystick(object sender, object data)
        {
            Device tmpDevice = data as Device;
            // Records this device's ID in the selections table through DataControl.
            DC.SetSelectedDevice(tmpDevice.ID);
        }
        private void TEvent_Tick(object sender, EventArgs e)
        {
        }
    }
}
