using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using VMS.CustomMessageBox.WPFControls;

namespace VMS
{
    /// <summary>
    /// The live wall: a 024 (RallaFen.exe) window for each page of the user's layout (liveType 0), driven through the
    /// message service the CMS hosts for that page (WallService); the layout buttons, the live list, a device dropped on
    /// a cell, the wall's popups (close, context menu, DVR mode); the custom layout (030), the layout setup (018), a
    /// device alone (021) and a group's wall (024, liveType 2).
    /// A device dragged from the device table (m_DraggedDeviceId, set where the drag starts) is carried over the live
    /// area by grVMS_MouseMove and dropped on a cell by grVMS_MouseLeftButtonUp; an event dragged from the event list
    /// (m_PressedEvent) is carried the same way and let go by its list's release.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// The layout of each layout button, in the order of LayoutButtons.
        /// </summary>
        private static readonly int[] LayoutSizes = { 1, 4, 6, 9, 12, 16, 20, 24, 25, 32, 13, 8, 40, 60, 90, 160, 240, 36, 48, 64 };

        private string m_LiveRes = "M";

        /// <summary>
        /// The message services by page; page 0 is the custom layout's (030), which is sent nothing.
        /// </summary>
        private readonly Dictionary<int, WallService> m_Walls = new Dictionary<int, WallService>();
        private Process m_CustomLayout;
        /// <summary>
        /// The layout's slots as the live list shows them.
        /// </summary>
        private List<int> m_LiveSlots = new List<int>();
        private bool m_FillingLive;
        /// <summary>
        /// The page the user last acted on: a device dropped on the live area goes there.
        /// </summary>
        private int m_LivePage = 1;
        /// <summary>
        /// The pane of the wall's last right click or close hover, and its page.
        /// </summary>
        private int m_ContextId, m_ContextPage;
        private int m_EnlargedId;
        /// <summary>
        /// A drag between the panes of a wall: the device, and the cell it was last over (x -1 for none).
        /// </summary>
        private int m_WallDragId, m_WallDropX = -1, m_WallDropY;
        /// <summary>
        /// The cell of the live area under a device dragged from the table (x -1 for none).
        /// </summary>
        private int m_DropX = -1, m_DropY;
        private int m_DVRDeviceId;

        #region the walls and their messages
        /// <summary>
        /// Starts the user's layout on the walls: the layout and its slots are stored (024 reads them), the pages shown
        /// before close, and each page's service opens before its 024 starts.
        /// </summary>
        private void StartLiveWall()
        {
            SendToAllWalls("Close=");
            m_DB.SetLayout(m_UserId, m_Layout);
            m_LivePage = 1;
            m_EnlargedId = 0;
            int screen = ScreenIndex(), screens = System.Windows.Forms.Screen.AllScreens.Length;
            for (int page = 1; page <= LiveLayout.Pages(m_Layout); page++)
            {
                Wall(page);
                if (ProgramStarter.StartProgram("RallaFen.exe", ((screen + page - 1) % screens).ToString(), m_UserId.ToString(), "0",
                    m_Layout.ToString(), LiveLayout.PerPage(m_Layout).ToString(), page.ToString(), m_LiveRes, "0", m_DB.DbType) == null)
                {
                    ShowNotInstalled("RallaFen.exe");
                    break;
                }
            }
            ToggleButton[] buttons = LayoutButtons();
            for (int i = 0; i < buttons.Length; i++)
                buttons[i].IsChecked = LayoutSizes[i] == m_Layout;
            FillLiveList();
        }

        /// <summary>
        /// Closes the walls and the custom layout, then the services.
        /// </summary>
        private void CloseLiveWalls()
        {
            SendToAllWalls("Close=");
            if (m_CustomLayout != null && !m_CustomLayout.HasExited)
                m_CustomLayout.CloseMainWindow();
            foreach (WallService wall in m_Walls.Values)
                wall.Close();
            m_Walls.Clear();
        }

        private void SendToWall(int page, string message)
        {
            WallService wall;
            if (page > 0 && m_Walls.TryGetValue(page, out wall))
                wall.Send(message);
        }

        private void SendToAllWalls(string message)
        {
            foreach (WallService wall in m_Walls.Values)
                SendToWall(wall.Page, message);
        }

        /// <summary>
        /// The page's message service, opened the first time; its messages run on the window's thread.
        /// </summary>
        private WallService Wall(int page)
        {
            WallService wall;
            if (!m_Walls.TryGetValue(page, out wall))
            {
                wall = new WallService(page);
                wall.MessageReceived += (from, message) => Dispatcher.BeginInvoke(new Action(() => OnWallMessage(from, message)));
                wall.Open();
                m_Walls[page] = wall;
            }
            return wall;
        }

        /// <summary>
        /// A wall's report: a key for full screen, a pane pressed, dragged over the cells and released (a selection, or
        /// at the end of a drag a move), a right click or the close corner (the popups), a pane enlarged or restored.
        /// </summary>
        private void OnWallMessage(int page, string message)
        {
            string type;
            string[] values;
            if (!WallService.Parse(message, out type, out values)) return;
            int id;
            int.TryParse(values[0], out id);
            if (type == "OnKeyUp" && values.Length > 1)
            {
                SetFullScreen(values[1] == "1");
            }
            else if (type == "OnLMouseButtonDown")
            {
                m_WallDragId = id;
                m_WallDropX = -1;
            }
            else if (type == "OnMouseMove" && id == m_WallDragId && values.Length > 3)
            {
                m_WallDropX = int.Parse(values[2]);
                m_WallDropY = int.Parse(values[3]);
            }
            else if (type == "OnLMouseButtonUp")
            {
                m_LivePage = page;
                if (m_WallDragId == 0 || m_WallDropX < 0 || !MoveOnWall(page, m_WallDragId, m_WallDropX, m_WallDropY))
                    SelectDevice(id, page);
                m_WallDragId = 0;
                m_WallDropX = -1;
            }
            else if (type == "OnRMouseButtonUp" || type == "OnCloseHover")
            {
                ClosePopups();
                m_ContextId = id;
                m_ContextPage = page;
                if (id == 0) return;
                DeviceRow row = FindDevice(id);
                panelContextDVR.Visibility = separatorContextDVR.Visibility = row != null && row.IsDVR ? Visibility.Visible : Visibility.Collapsed;
                (type == "OnCloseHover" ? popupCloseLive : popupLiveContext).IsOpen = true;
            }
            else if (type == "OnChannelHighRes" || type == "OnChannelMedRes")
            {
                m_EnlargedId = type == "OnChannelHighRes" ? id : 0;
                ShowCurrentLive();
            }
        }

        /// <summary>
        /// A pane dragged onto another cell of its page: the two slots change places and the wall moves the panes; false
        /// when it stays in its own cell.
        /// </summary>
        private bool MoveOnWall(int page, int deviceId, int x, int y)
        {
            int cellX, cellY;
            int to = LiveLayout.SlotAt(m_Layout, page, x, y, out cellX, out cellY);
            List<int> slots = m_DB.LiveSlots(m_UserId, m_Layout);
            int from = slots.IndexOf(deviceId);
            if (to < 0 || from < 0 || from == to) return false;
            int dropped = slots[to];
            slots[to] = deviceId;
            slots[from] = dropped;
            m_DB.SetLiveSlots(m_UserId, m_Layout, slots);
            SendToWall(page, string.Format("MoveChannelsByDeviceId={0},{1},{2},{3},{4}", deviceId, dropped, LiveLayout.PerPage(m_Layout), cellX, cellY));
            FillLiveList();
            return true;
        }

        /// <summary>
        /// A device dropped on cell x,y of a page: it takes that cell's slot and leaves the one it held, the device it
        /// replaces closes, and the page opens it in the cell.
        /// </summary>
        private void DropOnLive(int deviceId, int page, int x, int y)
        {
            int cellX, cellY, oldSlot;
            int slot = LiveLayout.SlotAt(m_Layout, page, x, y, out cellX, out cellY);
            if (slot < 0) return;
            int replaced = m_DB.PutLive(m_UserId, m_Layout, slot, deviceId, out oldSlot);
            if (replaced < 0 || oldSlot == slot) return;
            if (oldSlot >= 0)
                SendToWall(LiveLayout.PageOf(m_Layout, oldSlot), "CloseChannelByDeviceId=" + deviceId);
            if (replaced > 0)
                SendToWall(page, "CloseChannelByDeviceId=" + replaced);
            SendToWall(page, string.Format("OpenChannelByDeviceId={0},{1},{2}", deviceId, cellX, cellY));
            FillLiveList();
        }

        /// <summary>
        /// Takes a device off the wall: its slot empties and its page closes the pane.
        /// </summary>
        private void CloseLiveChannel(int deviceId, int page)
        {
            if (deviceId == 0) return;
            List<int> slots = m_DB.LiveSlots(m_UserId, m_Layout);
            int slot = slots.IndexOf(deviceId);
            if (slot >= 0)
            {
                slots[slot] = 0;
                m_DB.SetLiveSlots(m_UserId, m_Layout, slots);
            }
            SendToWall(page, "CloseChannelByDeviceId=" + deviceId);
            FillLiveList();
        }

        /// <summary>
        /// The live list: the devices of the layout's slots, each item's Tag its slot.
        /// </summary>
        private void FillLiveList()
        {
            m_FillingLive = true;
            lbLive.Items.Clear();
            m_LiveSlots = m_DB.LiveSlots(m_UserId, m_Layout);
            for (int slot = 0; slot < m_LiveSlots.Count; slot++)
                if (m_LiveSlots[slot] != 0)
                    lbLive.Items.Add(new ListBoxItem { Content = m_DB.DeviceName(m_LiveSlots[slot]), Tag = slot });
            m_FillingLive = false;
            ShowCurrentLive();
        }

        private void ShowCurrentLive()
        {
            txtBlockCurrentLive.Text = string.Format(Text("MW:msgCurrentLive", "Layout {0}"), m_Layout)
                + (m_EnlargedId != 0 ? " - " + m_DB.DeviceName(m_EnlargedId) : "");
        }

        private ToggleButton[] LayoutButtons()
        {
            return new[] { btnLayout1, btnLayout4, btnLayout6, btnLayout9, btnLayout12, btnLayout16, btnLayout20, btnLayout24, btnLayout25,
                btnLayout32, btnLayout13, btnLayout8, btnLayout40, btnLayout60, btnLayout90, btnLayout160, btnLayout240, btnLayout36, btnLayout48, btnLayout64 };
        }

        /// <summary>
        /// The screen the window is on, as an index of the screens (the programs' screenIndex).
        /// </summary>
        private int ScreenIndex()
        {
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
            return Math.Max(0, Array.IndexOf(System.Windows.Forms.Screen.AllScreens, screen));
        }
        #endregion

        #region layouts
        /// <summary>
        /// The layout of the button becomes the user's, and the wall starts again with it.
        /// </summary>
        private void btnLayout_Click(object sender, RoutedEventArgs e)
        {
            popupPlusLive.IsOpen = false;
            m_Layout = LayoutSizes[Array.IndexOf(LayoutButtons(), sender)];
            StartLiveWall();
        }

        private void plusLive_Click(object sender, MouseButtonEventArgs e)
        {
            popupPlusLive.IsOpen = !popupPlusLive.IsOpen;
        }

        private void borderPlusLive_MouseLeave(object sender, MouseEventArgs e)
        {
            popupPlusLive.IsOpen = false;
        }

        /// <summary>
        /// 018's editor of the user's custom layout; a custom layout showing starts again with what was saved.
        /// </summary>
        private void btnLayoutSetup_Click(object sender, RoutedEventArgs e)
        {
            popupPlusLive.IsOpen = false;
            Window window = new Window
            {
                Owner = this,
                Title = Text("MW:btnLayoutSetup", "Layout Setup"),
                Width = 1024,
                Height = 720,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new LayoutSetupWindow.LayoutSetup(m_UserId.ToString(), m_Settings.Language)
            };
            window.ShowDialog();
            if (m_CustomLayout != null && !m_CustomLayout.HasExited)
                StartCustomLayout();
        }

        private void btnCustomLayout_Click(object sender, RoutedEventArgs e)
        {
            popupPlusLive.IsOpen = false;
            StartCustomLayout();
        }

        /// <summary>
        /// Shows the user's custom layout in 030 (one running closes first), full screen or in its window at layout_pos;
        /// its message service (the one without a page) opens before.
        /// </summary>
        private void StartCustomLayout()
        {
            if (m_CustomLayout != null && !m_CustomLayout.HasExited)
                m_CustomLayout.CloseMainWindow();
            int nvrId;
            bool full;
            string position;
            if (!m_DB.CustomLayout(m_UserId, out nvrId, out full, out position))
            {
                ShowMessage(Text("MW:msgNoCustomLayout", "There is no custom layout: make one in the layout setup."), WPFMessageBoxImage.Information);
                return;
            }
            Wall(0);
            m_CustomLayout = ProgramStarter.StartProgram("FixedMonitor.exe", ScreenIndex().ToString(), nvrId.ToString(), m_UserId.ToString(),
                "false", full ? "true" : "false", position, "true", m_DB.DbType);
            if (m_CustomLayout == null)
                ShowNotInstalled("FixedMonitor.exe");
        }
        #endregion

        #region the live list and the drop
        /// <summary>
        /// Confirmed: every slot of the layout empties and the walls close their panes.
        /// </summary>
        private void btnRemoveAllFromLive_Click(object sender, MouseButtonEventArgs e)
        {
            if (!Confirm(Text("MW:msgRemoveAllLive", "Remove all devices from the live view?"))) return;
            List<int> slots = m_DB.LiveSlots(m_UserId, m_Layout);
            for (int slot = 0; slot < slots.Count; slot++)
            {
                if (slots[slot] == 0) continue;
                SendToWall(LiveLayout.PageOf(m_Layout, slot), "CloseChannelByDeviceId=" + slots[slot]);
                slots[slot] = 0;
            }
            m_DB.SetLiveSlots(m_UserId, m_Layout, slots);
            FillLiveList();
        }

        /// <summary>
        /// A device chosen in the live list becomes the selected camera; the walls clear their own selection.
        /// </summary>
        private void lbLive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_FillingLive || e.OriginalSource != lbLive || lbLive.SelectedItem == null) return;
            int slot = (int)((ListBoxItem)lbLive.SelectedItem).Tag;
            m_LivePage = LiveLayout.PageOf(m_Layout, slot);
            SendToAllWalls("UnselectAll=");
            SelectDevice(m_LiveSlots[slot], m_LivePage);
        }

        /// <summary>
        /// A device dragged from the table or a group follows the pointer; over the live area the cells of a page show,
        /// and the one under the pointer is kept for the drop.
        /// </summary>
        private void grVMS_MouseMove(object sender, MouseEventArgs e)
        {
            ShowTitleAtTop(e);
            if (m_PressedEvent != null && e.LeftButton == MouseButtonState.Pressed)
                ShowBesidePointer(popupDragEventHelper, e);
            if (m_DraggedDeviceId == 0) return;
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                EndDeviceDrag();
                return;
            }
            DeviceRow row = FindDevice(m_DraggedDeviceId);
            txtDraggedDevice.Text = row != null ? row.DeviceName : m_DraggedDeviceId.ToString();
            ShowBesidePointer(popupDragHelper, e);
            Point point = e.GetPosition(liveBorder);
            if (point.X < 0 || point.Y < 0 || point.X >= liveBorder.ActualWidth || point.Y >= liveBorder.ActualHeight)
            {
                grDrop_MouseLeave(grDrop, e);
                return;
            }
            int columns, rows;
            LiveLayout.Grid(m_Layout, out columns, out rows);
            if (!popupDropZone.IsOpen)
                ShowDropZone(columns, rows);
            m_DropX = (int)(point.X * columns / liveBorder.ActualWidth);
            m_DropY = (int)(point.Y * rows / liveBorder.ActualHeight);
        }

        /// <summary>
        /// The drop zone over the live area, laid out as the cells of a page of the layout.
        /// </summary>
        private void ShowDropZone(int columns, int rows)
        {
            grDrop.Children.Clear();
            grDrop.ColumnDefinitions.Clear();
            grDrop.RowDefinitions.Clear();
            grDrop.Width = liveBorder.ActualWidth;
            grDrop.Height = liveBorder.ActualHeight;
            for (int i = 0; i < columns; i++) grDrop.ColumnDefinitions.Add(new ColumnDefinition());
            for (int i = 0; i < rows; i++) grDrop.RowDefinitions.Add(new RowDefinition());
            foreach (int[] cell in LiveLayout.Cells(m_Layout))
            {
                Border border = new Border { BorderBrush = Brushes.White, BorderThickness = new Thickness(1) };
                Grid.SetColumn(border, cell[0]);
                Grid.SetRow(border, cell[1]);
                Grid.SetColumnSpan(border, cell[2]);
                Grid.SetRowSpan(border, cell[2]);
                grDrop.Children.Add(border);
            }
            popupDropZone.IsOpen = true;
        }

        /// <summary>
        /// The end of a drag: a device over a cell of the live area goes there. A click in the window closes its popups.
        /// </summary>
        private void grVMS_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_PressedEvent != null)
                dgEvent_PreviewMouseLeftButtonUp(dgEvent, e);
            if (m_DraggedDeviceId != 0)
            {
                if (m_DropX >= 0)
                    DropOnLive(m_DraggedDeviceId, m_LivePage, m_DropX, m_DropY);
                EndDeviceDrag();
            }
            else if (e.OriginalSource is Visual && ((Visual)e.OriginalSource).IsDescendantOf(acVMS))
            {
                ClosePopups();
            }
        }

        /// <summary>
        /// The pointer left the drop zone: no cell is under it, the drag goes on.
        /// </summary>
        private void grDrop_MouseLeave(object sender, MouseEventArgs e)
        {
            popupDropZone.IsOpen = false;
            m_DropX = -1;
        }

        /// <summary>
        /// A drag's helper popup just below and right of the pointer.
        /// </summary>
        private void ShowBesidePointer(Popup popup, MouseEventArgs e)
        {
            Point at = e.GetPosition(grVMS);
            popup.PlacementTarget = grVMS;
            popup.Placement = PlacementMode.Relative;
            popup.HorizontalOffset = at.X + 12;
            popup.VerticalOffset = at.Y + 12;
            popup.IsOpen = true;
        }

        private void EndDeviceDrag()
        {
            m_DraggedDeviceId = 0;
            m_DropX = -1;
            popupDragHelper.IsOpen = popupDropZone.IsOpen = false;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// The selected devices that may be seen live go into the empty slots of the layout, each opened in its cell;
        /// the user is told when the layout is full.
        /// </summary>
        private void btnAddToLive_Click(object sender, RoutedEventArgs e)
        {
            List<int> slots = m_DB.LiveSlots(m_UserId, m_Layout);
            List<DeviceRow> rows = SelectedDevices();
            foreach (DeviceRow row in rows)
            {
                if (!row.CanLive || slots.Contains(row.DeviceId)) continue;
                int slot = slots.IndexOf(0), x, y, oldSlot;
                if (slot < 0)
                {
                    ShowMessage(Text("MW:msgLiveFull", "The layout is full."), WPFMessageBoxImage.Information);
                    break;
                }
                if (m_DB.PutLive(m_UserId, m_Layout, slot, row.DeviceId, out oldSlot) < 0) break;
                slots[slot] = row.DeviceId;
                int page = LiveLayout.CellOf(m_Layout, slot, out x, out y);
                SendToWall(page, string.Format("OpenChannelByDeviceId={0},{1},{2}", row.DeviceId, x, y));
            }
            FillLiveList();
        }
        #endregion

        #region the wall's popups and the device and group menus
        /// <summary>
        /// Any way out of the close corner closes it; a left click on it also takes the pane off the wall.
        /// </summary>
        private void close_MouseLeave(object sender, MouseEventArgs e)
        {
            popupCloseLive.IsOpen = false;
            MouseButtonEventArgs button = e as MouseButtonEventArgs;
            if (button != null && button.ChangedButton == MouseButton.Left)
                CloseLiveChannel(m_ContextId, m_ContextPage);
        }

        private void contextLive_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Panel)sender).Background = Brushes.LightGray;
        }

        private void contextLive_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Panel)sender).Background = Brushes.Transparent;
        }

        private void contextLiveDVR_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            popupLiveContext.IsOpen = false;
            OpenDVRLive(m_ContextId);
        }

        /// <summary>
        /// The pane fills its wall, or an enlarged one goes back to its cell.
        /// </summary>
        private void contextLiveMax_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            popupLiveContext.IsOpen = false;
            SendToWall(m_ContextPage, (m_EnlargedId == m_ContextId ? "MedResActionByDeviceId=" : "HighResActionByDeviceId=") + m_ContextId);
        }

        private void contextLiveClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            popupLiveContext.IsOpen = false;
            CloseLiveChannel(m_ContextId, m_ContextPage);
        }

        private void contextDVRLive_Click(object sender, RoutedEventArgs e)
        {
            DeviceRow row = MenuDevice(sender);
            if (row != null) OpenDVRLive(row.DeviceId);
        }

        /// <summary>
        /// The DVR mode popup for a device, showing its stored mode (privilege_device.is_allinone).
        /// </summary>
        private void OpenDVRLive(int deviceId)
        {
            DeviceRow row = FindDevice(deviceId);
            if (row == null) return;
            m_DVRDeviceId = deviceId;
            rdoAllInOne.IsChecked = row.IsAllInOne;
            rdoNetworkIndependent.IsChecked = !row.IsAllInOne;
            popupDVRLive.IsOpen = true;
        }

        private void rdoDVRLive_Click(object sender, RoutedEventArgs e)
        {
            rdoAllInOne.IsChecked = sender == rdoAllInOne;
            rdoNetworkIndependent.IsChecked = sender == rdoNetworkIndependent;
        }

        /// <summary>
        /// Stores the DVR's mode, and the page showing it plays it again in that mode (ReOpenDVR).
        /// </summary>
        private void btnOKDVRLive_Click(object sender, RoutedEventArgs e)
        {
            popupDVRLive.IsOpen = false;
            int mode = rdoAllInOne.IsChecked == true ? 1 : 0;
            m_DB.SetAllInOne(m_DVRDeviceId, mode);
            DeviceRow row = FindDevice(m_DVRDeviceId);
            if (row != null) row.IsAllInOne = mode == 1;
            int slot = m_LiveSlots.IndexOf(m_DVRDeviceId);
            if (slot >= 0)
                SendToWall(LiveLayout.PageOf(m_Layout, slot), "ReOpenDVR=" + m_DVRDeviceId + "," + mode);
        }

        private void btnCancelDVRLive_Click(object sender, RoutedEventArgs e)
        {
            popupDVRLive.IsOpen = false;
        }

        /// <summary>
        /// The device alone, live, in 021 (area 0 and the device).
        /// </summary>
        private void contextDeviceLive_Click(object sender, RoutedEventArgs e)
        {
            DeviceRow row = MenuDevice(sender);
            if (row != null && ProgramStarter.StartProgram("SelnoviaLiveMonitor.exe", "0", m_UserId.ToString(), m_DB.DbType, row.DeviceId.ToString()) == null)
                ShowNotInstalled("SelnoviaLiveMonitor.exe");
        }

        /// <summary>
        /// The group's devices on a wall of their own (024, liveType 2) in the group's layout, an audio group with its
        /// audio out.
        /// </summary>
        private void contextLiveGroup_Click(object sender, RoutedEventArgs e)
        {
            DeviceGroup group = MenuGroup(sender);
            if (group == null) return;
            if (ProgramStarter.StartProgram("RallaFen.exe", ScreenIndex().ToString(), m_UserId.ToString(), "2", group.GroupId.ToString(),
                group.Layout.ToString(), "1", m_LiveRes, group.Type == 1 ? "1" : "0", m_DB.DbType) == null)
                ShowNotInstalled("RallaFen.exe");
        }
        #endregion
    }
}
