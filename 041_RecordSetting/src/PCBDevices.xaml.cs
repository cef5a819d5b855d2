/*
 * Lets the user assign devices from the left grid (ListIPCAM) to a fixed number of recording
 * channels in the right grid (ListNvrCh) and save that mapping through DataControl. A channel
 * whose ID is above zero holds that device, and -1 marks it empty; a device's IsDropped flag greys
 * it out on the left while some channel holds it. Every action (drag and drop, add and remove
 * buttons, autofill, clear all, reload) edits both lists together, then recounts the assigned
 * channels. A drag is armed by a mouse-down on a left-grid row, tracked on gridMain's mouse moves,
 * and committed on mouse-up. The MainUI instance is the window's DataContext and holds the state
 * all handlers share.
 */
namespace RecordSetting
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Windows.Controls;
    using DataGridRow = Microsoft.Windows.Controls.DataGridRow;
    using System.Windows.Controls.Primitives;
    using System.Collections.ObjectModel;
    using CMSDataModel;
    using System.Linq;
    using System.Windows.Media;
    using VMS.CustomMessageBox.WPFControls;
    using System.Windows.Input;
    using System;
    using System.Diagnostics;

    public partial class PCBDevices : Window
    {
        // UI event handlers
        //
        public delegate void PCBDevicesEventHandler(object sender, object data);
        /// <summary>
        /// Raised with null data after the channel list has been passed to SetPCBDevice and the
        /// indicator is shown.
        /// </summary>
        public event PCBDevicesEventHandler OnSettingSaved;
        /// <summary>
        /// Raised with null data from Window_Closing, before the window closes.
        /// </summary>
        public event PCBDevicesEventHandler OnWindowClosed;

        // class variables
        private MainUI m_WinUI;
        /// <summary>
        /// Supplies the device list, the stored channel mapping and the channel count, and receives
        /// the saved mapping.
        /// </summary>
        private DataControl DC;
        private int iUserId;
        /// <summary>
        /// Set by a mouse-down on a left-grid row and cleared on mouse-up; mouse moves do nothing
        /// while it is false.
        /// </summary>
        private bool IsDragging;
        private Device DraggedDevice;
        /// <summary>
        /// Updated only while a channel row is under the cursor, so the last hovered channel stays
        /// the target after the cursor leaves the right grid.
        /// </summary>
        private PCBDevice TargetDevice;              // Drop Target
        private System.Windows.Threading.DispatcherTimer TimerIndicator;

        /// <summary>
        /// m_WinUI is always null here, so a new MainUI is created and bound. MaxRecNum fixes how
        /// many channel rows are built and filled later.
        /// </summary>
        public PCBDevices(DataControl dc, int userId)
        {
            InitializeComponent();
            DC = dc;
            iUserId = userId;

            if (m_WinUI == null)
                this.DataContext = m_WinUI = new MainUI();

            m_WinUI.MaxRecNum = DC.GetMaxChannels();

            IsDragging = false;

            TimerIndicator = new System.Windows.Threading.DispatcherTimer();
            TimerIndicator.Tick += TimerIndicator_Tick;
            // One-second lifetime of the feedback popup opened by ShowIndicator.
            TimerIndicator.Interval = new TimeSpan(0, 0, 1);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Devices must be loaded first because IniPCBDevice marks IsDropped on the ListIPCAM
            // entries.
            LoadDevices();
            IniPCBDevice();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            OnWindowClosed(this, null);
        }

        /// <summary>
        /// Load IPCAM Devices
        ///      
        ///  The left data grid = List all IPCAM device
        ///  
        /// </summary>
        private void LoadDevices()
        {
            // Clearing keeps the same collection instance; ListIPCAM raises no property change, so
            // a replaced instance would not reach the bound grid.
            if (m_WinUI.ListIPCAM == null)
                m_WinUI.ListIPCAM = new ObservableCollection<Device>();
            else
                m_WinUI.ListIPCAM.Clear();

            List<Device> devList = DC.GetDeviceList(iUserId, false, true, false);
            foreach (Device dev in devList)
            {
                m_WinUI.ListIPCAM.Add(new Device(dev));

            }
        }


        /// <summary>
        /// (this is the right data grid)
        ///       Get current pcb settting from database and display it.
        /// </summary>
        private void IniPCBDevice()
        {
            if (m_WinUI.ListNvrCh == null)
                m_WinUI.ListNvrCh = new ObservableCollection<PCBDevice>();
            else
                m_WinUI.ListNvrCh.Clear();

            List<PCBDevice> listPcb = DC.GetPCBDevices();

            // show the unused ip cameras (not registered in PCB)
            foreach (Device dev in m_WinUI.ListIPCAM)
                dev.IsDropped = false;

            // Reads listPcb by index up to MaxRecNum, so GetPCBDevices must return at least that
            // many entries or indexing throws.
            for (int i = 0; i < m_WinUI.MaxRecNum; i++)
            {
                // Only channel number, device ID and name are taken; the remaining fields start
                // empty. For example, an entry with ChannelNum 1 and ID 7 becomes row 1 holding
                // device 7.
                m_WinUI.ListNvrCh.Add(new PCBDevice(listPcb[i].ChannelNum, listPcb[i].ID, listPcb[i].Name, "", "", "", ""));

                // set IsDropped to true
                // find in the right side PCB (ListNvrCh), if exists, then set the flag to grey out the left side device
                if (listPcb[i].ID > 0)
                {
                    // A stored ID with no matching device keeps its channel but greys nothing on
                    // the left.
                    Device devSelected = m_WinUI.ListIPCAM.Where(x => x.ID == listPcb[i].ID).FirstOrDefault();
                    if (devSelected != null)
                        devSelected.IsDropped = true;
                }
            }

            dgNvrChannel.Items.Refresh();

            UpdatePCBCount();
        }

        /// <summary>
        /// the count shown at the right top corner (Number of devices)
        /// </summary>
        private void UpdatePCBCount()
        {
            // Counts channels holding a device; for IDs 5, -1, 9, -1 the count is 2.
            m_WinUI.SetDeviceCount = m_WinUI.ListNvrCh.Where(x => x.ID > 0).ToList().Count;
        }

        private void dgDevice_Loaded(object sender, RoutedEventArgs e)
        {
        }

        // Sequential Numbering
        private void DgDevice_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Headers are 1-based, so row index 0 shows "1".
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        /// <summary>
        ///  Drag the cell (whole row)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgDevice_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A single click on a row toggles its selection and marks the event handled. Clicks on
            // the elements named Border, TextBlock or imgBtnAdd return early, which also skips
            // arming a drag; a double click skips the toggle but still arms one.
            if (e.ClickCount == 1)
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                if (dep is Border && (dep as Border).Name == "Border")
                    return;

                if (dep is TextBlock && (dep as TextBlock).Name == "TextBlock")
                    return;

                if (dep is Image && (dep as Image).Name == "imgBtnAdd")
                    return;

                while (dep != null)
                {
                    if (dep is DataGridRow)
                        break;


                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                    return;

                if (dep is DataGridRow)
                {
                    DataGridRow row = dep as DataGridRow;
                    row.IsSelected = !row.IsSelected;
                    e.Handled = true;
                }
            }

            // If no row lies under the cursor, such as on a header or empty area, no drag is
            // armed.
            DataGridRow targetRow = UIHelpers.TryFindFromPoint<DataGridRow>(sender as UIElement, e.GetPosition(dgDevice));

            if (targetRow == null)
                return;

            Device dev = (Device)targetRow.Item;

            // The drag is only armed here; the helper popup opens on the first mouse move with the
            // left button still pressed.
            IsDragging = true;

            DraggedDevice = dev;
        }

        private void dgDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        ///  Button add 1 device for the selected row
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            // The button's Tag carries the device ID.
            int iDeviceID = Convert.ToInt32(fe.Tag);
            Device dev = m_WinUI.ListIPCAM.Where(x => x.ID == iDeviceID).FirstOrDefault();
            if (dev != null)
            {
                // The first channel with a negative ID is the first empty one in list order.
                PCBDevice pcbDev = m_WinUI.ListNvrCh.Where(x => x.ID < 0).FirstOrDefault();

                if (pcbDev == null)
                {
                    // All Channels are used
                    WPFMessageBox.Show("Message", "Channel is full.", WPFMessageBoxImage.Information);
                    return;
                }

                // set the device to the available channel
                if (dev.IsDropped == true)
                {
                    // A device already in a channel is moved rather than duplicated: its old
                    // channel is emptied. The free channel was chosen first, so the old one is
                    // never reused.
                    PCBDevice pcbOld = m_WinUI.ListNvrCh.Where(x => x.ID == dev.ID).FirstOrDefault();
                    if (pcbOld != null)
                        pcbOld.Set(-1, "", "", "", "", "");
                }

                pcbDev.Set(dev.ID, dev.Name, dev.ModelName, "", "", "");
                dev.IsDropped = true;

                UpdatePCBCount();
            }
        }


        private void DgNvrChannel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void DgNvrChannel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;

            // The button's Tag carries a 1-based channel number; channel 3 maps to index 2, which
            // assumes ListNvrCh is in channel order.
            int iChNum = Convert.ToInt32(fe.Tag);

            // device removed, reset the flag so the left device grid area shows it as unused
            Device dev = m_WinUI.ListIPCAM.Where(x => x.ID == m_WinUI.ListNvrCh[iChNum - 1].ID).FirstOrDefault();
            if (dev != null)
                dev.IsDropped = false;

            // Empties the channel by setting its ID to -1.
            m_WinUI.ListNvrCh[iChNum - 1].Set(-1, "", "", "", "", "");

            UpdatePCBCount();
        }

        private void gridMain_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsDragging)
                return;

            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            // Both popups open once per drag; the mask is sized to cover the whole left grid.
            if (!popupDragHelper.IsOpen)
            {
                popupDragHelper.IsOpen = true;

                popupDragMask.Width = dgDevice.ActualWidth;
                popupDragMask.Height = dgDevice.ActualHeight;
                popupDragMask.IsOpen = true;
            }

            //----------
            // Move the helper to the position of the mouse cursor on the second DataGrid.

            Size helperSize = new Size(popupDragHelper.ActualWidth, popupDragHelper.ActualHeight);
            // The helper follows the cursor in window coordinates.
            popupDragHelper.PlacementRectangle = new Rect((e.GetPosition(this)), helperSize);

            // Also update the drop target
            DataGridRow row = UIHelpers.TryFindFromPoint<DataGridRow>(dgNvrChannel, e.GetPosition(dgNvrChannel));
            if (row != null)
            {
                // The row's DataContext is the PCBDevice shown in that channel.
                TargetDevice = (PCBDevice)row.DataContext;

                if (TargetDevice != null)
                    Debug.WriteLine(TargetDevice.Name);
            }
        }

        private void gridMain_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsDragging)
                return;

            // no drop -> target is null
            if (IsDragging && TargetDevice != null)
            {
                // TargetDevice is the channel under the mouse position, its ID may be -1

                DraggedDevice.IsDropped = true;

                // Dropping a device onto the channel it already holds skips this release. The
                // old-channel lookup below excludes the target channel, so that drop leaves only
                // the same device set again.
                if (TargetDevice.ID > 0 && TargetDevice.ID != DraggedDevice.ID)
                {
                    // the target channel already holds another device, release it in the left side grid
                    Device replacedDevice = m_WinUI.ListIPCAM.Where(x => x.ID == TargetDevice.ID).FirstOrDefault();
                    if (replacedDevice != null)
                        replacedDevice.IsDropped = false;
                }

                // Empties any other channel still holding the dragged device so it appears in just
                // one channel.
                PCBDevice oldChannel = m_WinUI.ListNvrCh.Where(x => x.ID == DraggedDevice.ID && x.ChannelNum != TargetDevice.ChannelNum).FirstOrDefault();
                if (oldChannel != null)
                    oldChannel.Set(-1, "", "", "", "", "");

                // Looks the channel up again by number in ListNvrCh and writes the dragged device
                // into it.
                PCBDevice targetChannel = m_WinUI.ListNvrCh.Where(x => x.ChannelNum == TargetDevice.ChannelNum).FirstOrDefault();

                targetChannel.Set(DraggedDevice.ID, DraggedDevice.Name, DraggedDevice.ModelName, "", "", "");

                UpdatePCBCount();
            }

            // This reset runs whether or not a drop happened, so the next mouse-down starts from a
            // clean state.
            TargetDevice = null;
            popupDragHelper.IsOpen = false;

            IsDragging = false;
            DraggedDevice = null;
        }

        private void BtnSetDefault_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the stored mapping, discarding unsaved edits and recomputing every IsDropped
            // flag.
            IniPCBDevice();
        }

        private void BtnAutofill_Click(object sender, RoutedEventArgs e)
        {
            // Each empty channel, in order, takes the first device not yet in use. With channels
            // 4, -1, -1 and devices 4 (in use), 6, 8, channel 2 gets 6 and channel 3 gets 8; once
            // no unused device is left, remaining channels stay empty.
            for (int i = 0; i < m_WinUI.MaxRecNum; i++)
            {
                if (m_WinUI.ListNvrCh[i].ID > 0)
                    continue;

                Device dev = m_WinUI.ListIPCAM.Where(x => x.IsDropped == false).FirstOrDefault();

                if (dev != null)
                {
                    dev.IsDropped = true;
                    m_WinUI.ListNvrCh[i].Set(dev.ID, dev.Name, dev.ModelName, "", "", "");
                }
            }

            UpdatePCBCount();
        }

        private void BtnClearAll_Click(object sender, RoutedEventArgs e)
        {
            // Set the PCB cells as blank
            if (m_WinUI.ListNvrCh == null)
                m_WinUI.ListNvrCh = new ObservableCollection<PCBDevice>();
            else
                m_WinUI.ListNvrCh.Clear();

            // Rebuilds channels numbered 1 to MaxRecNum with ID -1, so btnRemove's index
            // arithmetic holds afterward.
            for (int i = 0; i < m_WinUI.MaxRecNum; i++)
            {
                int chID = i + 1;
                m_WinUI.ListNvrCh.Add(new PCBDevice(chID, -1, "", "", "", "", ""));
            }

            // Restore the IPCams to unused 
            foreach (Device dev in m_WinUI.ListIPCAM)
                dev.IsDropped = false;

            UpdatePCBCount();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves the list exactly as shown, empty channels with ID -1 included.
            DC.SetPCBDevice(m_WinUI.ListNvrCh.ToList());
            ShowIndicator("Saved");

            OnSettingSaved.Invoke(this, null);
        }

        #region ------- Indicator to help the user (feedback action successful) ---------------
        private void ShowIndicator(string strMsg)
        {
            txtIndicator.Text = strMsg;

            // Stopping before starting restarts the one-second countdown, so repeated saves keep
            // the popup open a full second after the last one.
            TimerIndicator.Stop();
            popupIndicator.IsOpen = true;
            TimerIndicator.Start();
        }

        private void TimerIndicator_Tick(object sender, EventArgs e)
        {
            popupIndicator.IsOpen = false;
            // Stopping makes the timer fire once per ShowIndicator call.
            TimerIndicator.Stop();
        }
        #endregion ------- Indicator to help the user (feedback action successful) ------------    

        #region ------------- Class for binding MainUI ------------------------------
        /// <summary>
        /// Binding source for the window. Only MaxRecNum and SetDeviceCount raise PropertyChanged;
        /// the two lists report their own changes as ObservableCollections.
        /// </summary>
        public class MainUI : System.ComponentModel.INotifyPropertyChanged
        {
            private int m_MaxRecNum;
            public ObservableCollection<Device> ListIPCAM { get; set; }
            public ObservableCollection<PCBDevice> ListNvrCh { get; set; }

            private int m_SetDeviceCount;

            public MainUI()
            {
                ListIPCAM = new ObservableCollection<Device>();
                ListNvrCh = new ObservableCollection<PCBDevice>();
            }

            public int MaxRecNum
            {
                get { return m_MaxRecNum; }
                set { m_MaxRecNum = value; Update("MaxRecNum"); }
            }

            public int SetDeviceCount
            {
                get { return m_SetDeviceCount; }
                set { m_SetDeviceCount = value; Update("SetDeviceCount"); }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Does nothing when no binding has subscribed to PropertyChanged.
            /// </summary>
            private void Update(string name)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
                }
            }
        }
        #endregion
    }

}
