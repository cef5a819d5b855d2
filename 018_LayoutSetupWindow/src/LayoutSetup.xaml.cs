/*
 * Lets a user place devices from a grouped device table into the slots of a grid of BlockSetup
 * blocks and save the arrangement through Controller. The constructor reads the user's saved
 * setting, and the Loaded handler builds the device view and the blocks; saved devices are placed
 * only after the active blocks report that they have loaded. Dragging runs over shared state: a
 * row press or a block's dragging event sets IsDragging or IsDraggingBorder, gridMain_MouseMove
 * records the hovered block and slot, and gridMain_MouseLeftButtonUp commits the drop and calls
 * ResetDragDrop. IChannels keeps the running channel total shown in txtActiveCh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Diagnostics;
using System.Collections;
using Microsoft.Windows.Controls;
using System.Windows.Data;
using VMS.CustomMessageBox.WPFControls;

namespace LayoutSetupWindow
{
    public partial class LayoutSetup : UserControl
    {
        #region Variable

        //boolean variables
        private bool IsLoaded;

        //I variables
        private int ILoadedBlocks;
        /// <summary>
        /// Number of blocks shown in the grid. It starts as the entry count of Con.ArrPlayArgs and
        /// later follows the combobox, and only blocks below this index are laid out and have their
        /// split written on save.
        /// </summary>
        private int ILayout;       //Layout : 1,4,6
        /// <summary>
        /// Running sum of DeviceTotalChannels over placed devices. It is raised on each drop and
        /// lowered on each removal or replacement.
        /// </summary>
        private int IChannels;     //Channels : Number of total device in layout

        //String variables
        private string StrLayoutId;
        /// <summary>
        /// Used to load the device list for this user in UserControl_Loaded.
        /// </summary>
        private string StrUserId;

        //Color variables
        private BrushConverter BrushConvert;

        //Control class variable
        private Controller Con;

        //Control lists
        private List<BlockSetup> ListUCBlock;

        #region Drag n Drop variable
        //dependecy property
        #region DependecyVariable
        private static readonly DependencyProperty DraggedDeviceProperty =
            DependencyProperty.Register("DraggedDevice", typeof(Device), typeof(LayoutSetup));

        /// <summary>
        /// Device being dragged, taken either from the pressed table row or from the Tag of a
        /// dragged channel border.
        /// </summary>
        private Device DraggedDevice
        {
            get { return (Device)GetValue(DraggedDeviceProperty); }
            set { SetValue(DraggedDeviceProperty, value); }
        }

        private static readonly DependencyProperty DraggedBorderProperty =
           DependencyProperty.Register("DraggedBorder", typeof(Border), typeof(LayoutSetup));

        /// <summary>
        /// Channel border being moved between slots, and the child of the slot border it currently
        /// sits in.
        /// </summary>
        private Border DraggedBorder
        {
            get { return (Border)GetValue(DraggedBorderProperty); }
            set { SetValue(DraggedBorderProperty, value); }
        }
        #endregion

        /// <summary>
        /// Hover targets are only overwritten on a new hit and are cleared by ResetDragDrop, so the
        /// last slot hovered during a drag stays the drop target until release.
        /// </summary>
        private BlockSetup DraggedBlock    { get; set; }    //Block where dragged border come from
        private BlockSetup BlockHovered    { get; set; }
        private Border BorderHovered       { get; set; }
      
        //Boolean variable to check for ongoing drag and drop event
        private bool IsDragging            { get; set; }    //Dragging device
        /// <summary>
        /// Set only for non-parent channels, since a parent channel's dragging event only recolours
        /// its caption.
        /// </summary>
        private bool IsDraggingBorder      { get; set; }    //Dragging border    
       
        #endregion

        #region Language Variable

        private string StrLang;
        /// <summary>
        /// Keyed by entries such as "MW:lblDeviceList" or "LS:btnSave" from the language CSV, and
        /// also handed to every BlockSetup created in NewBlock.
        /// </summary>
        private System.Collections.Hashtable HtLang;

        #endregion

        #endregion //End variables

        #region Init
        /// <summary>
        /// SetLanguage must run before any block is created, because NewBlock passes HtLang to each
        /// BlockSetup.
        /// </summary>
        public LayoutSetup(string userId, string strLang)
        {

            InitializeComponent();

          

            //Language setup
            this.StrLang = strLang;
            this.SetLanguage(strLang);

            //Init variables
            IsLoaded = false;                                   //Control load the layout according to database or control event
            ILoadedBlocks = 0;                                  //Block loaded so far
            IChannels = 0;

            StrUserId = userId;                                 //Current user id

            BrushConvert = new BrushConverter();

            //Init control class, model, list
            Con = new Controller();
            // StrLayoutName, ArrPlayArgs and flag are read only after this call, and StrLayoutId
            // is later used by save and by the window checkbox.
            StrLayoutId = Con.GetUserLayoutSetting(userId);
            txtCurrentLayout.Text = Con.StrLayoutName;          //Show current layout
            ILayout = Con.ArrPlayArgs.Length;                   //Current Number of active blocks
            // A flag of 0 shows as checked, which matches chkNewWindow_Click writing 0 when the
            // box is checked.
            chkNewWindow.IsChecked = (Con.flag == 0);           //Separate window check
            // The list only grows. InitLayout appends blocks, so a smaller layout leaves the
            // surplus blocks out of the grid without discarding them.
            ListUCBlock = new List<BlockSetup>();                                //Contains all UC blocks
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Populate devices
            Con.LoadDeviceList("", StrUserId);
            // Grouping on DeviceParentId produces the group Expanders that the expand and collapse
            // buttons toggle.
            ListCollectionView view = new ListCollectionView(Con.ListDevice);
            view.GroupDescriptions.Add(new PropertyGroupDescription("DeviceParentId"));
            dgDeviceTable.ItemsSource = (view);
            dgDeviceTable.Items.Refresh();

            #region Layout Setup
            //default
            InitLayout(ILayout);

            //Combine combobox items
            List<string> layoutItems = new List<string>();
            // The combobox text is "<count> Block Layout", and cbLayout_SelectionChanged reads the
            // count back as the text before the first space; for example, "6 Block Layout" gives
            // 6.
            string strBlockLang = " Block Layout";
            layoutItems.Add(1 + strBlockLang);
            layoutItems.Add(4 + strBlockLang);
            layoutItems.Add(6 + strBlockLang);

            cbLayout.ItemsSource = layoutItems;
            cbLayout.Items.Refresh();
            cbLayout.SelectedValue = ILayout + strBlockLang;
            #endregion

            // Set last, so the SelectionChanged raised by assigning SelectedValue above is ignored
            // instead of rebuilding the layout.
            IsLoaded = true;
        }
        #endregion

        #region Setup Track and Initial Layout
        //Language
        private void SetLanguage(string strLang)
        {
            HtLang = new Hashtable();
            // The file is looked up beside the executable as Language_<strLang>.csv.
            string strLangPath = string.Format(@"{0}\Language_{1}.csv", AppDomain.CurrentDomain.BaseDirectory, strLang);
            List<string> ListWord = new List<string>();

            // A missing file leaves ListWord empty, and the table stays empty.
            if (System.IO.File.Exists(strLangPath))
            {
                HtLang.Clear();
                ListWord = System.IO.File.ReadAllLines(strLangPath).ToList();
            }
            foreach (string line in ListWord)
            {
                // Each line supplies a key before its first comma and a value between its first
                // and second comma, so "LS:btnSave,Save" maps "LS:btnSave" to "Save". A line
                // without a comma throws IndexOutOfRangeException, and a repeated key throws
                // ArgumentException from Hashtable.Add.
                HtLang.Add(line.Split(',')[0], line.Split(',')[1]);
            }

            // Without the language file, or with a key that it lacks, the caption stays empty.
            txtDeviceList.Text = Convert.ToString(HtLang["MW:lblDeviceList"]);
            colDeviceName.Header = Convert.ToString(HtLang["MW:DeviceNameColumn"]);
            colIP.Header = Convert.ToString(HtLang["MW:IPAddrColumnDev"]);
            colPort.Header = Convert.ToString(HtLang["MW:PortColumnDev"]);
            colLive.Header = Convert.ToString(HtLang["MW:LiveColumnUser"]);
            btnExpand.ToolTip = Convert.ToString(HtLang["MW:btnExpand"]);
            btnCollapse.ToolTip = Convert.ToString(HtLang["MW:btnCollapse"]);

            txtBtnAutoFill.Text = Convert.ToString(HtLang["LS:btnAutofill"]);
            txtLayoutType.Text = Convert.ToString(HtLang["LS:uiLiveLayout"]);
            lblCurrentLayout.Text = Convert.ToString(HtLang["LS:uiCurrentLayout"]) + ": ";
            lblActiveCh.Text = Convert.ToString(HtLang["LS:uiActiveChs"]) + ": ";
            txtBtnClearAll.Text = Convert.ToString(HtLang["LS:btnClearAll"]);
            txtBtnSave.Text = Convert.ToString(HtLang["LS:btnSave"]);

        }

        //Initiate Layout
        private void InitLayout(int iNewLayout)
        {
            // Columns are the ceiling and rows the floor of the square root. For example, 1 gives
            // 1x1, 4 gives 2x2, and 6 (root about 2.45) gives 2 rows of 3 columns, so for the
            // three offered counts the cells equal the block count.
            int ifilledCol = (int)Math.Ceiling(Math.Sqrt(iNewLayout));
            int ifilledRow = (int)Math.Floor(Math.Sqrt(iNewLayout));

            // Only missing blocks are created, so existing blocks keep their split and their
            // devices when the layout grows again.
            if (iNewLayout > ListUCBlock.Count)
            {
                for (int i = ListUCBlock.Count; i < iNewLayout; i++)
                {
                    // New blocks default to a 4-way split unless the saved setting has an entry
                    // for their index. A saved 0 becomes 1, so the args {"4","0"} give splits 4
                    // and 1, and any further block gets 4.
                    int iSplitLayout = 4;
                    if (i < Con.ArrPlayArgs.Length)
                    {
                        iSplitLayout = int.Parse(Con.ArrPlayArgs[i]);
                        if (iSplitLayout == 0)
                            iSplitLayout = 1;
                    }
                    ListUCBlock.Add(NewBlock(iSplitLayout));
                }
            }

            // Clearing Children detaches every block before the first rows*cols blocks are
            // re-added, so a block is never added while it is still a child.
            gridLayout.RowDefinitions.Clear();
            gridLayout.ColumnDefinitions.Clear();
            gridLayout.Children.Clear();

            for (int i = 0; i < ifilledCol; i++)
            {
                gridLayout.ColumnDefinitions.Add(new ColumnDefinition());
            }
            for (int i = 0; i < ifilledRow; i++)
            {
                gridLayout.RowDefinitions.Add(new RowDefinition());
            }

            int iBlockPosition = 0;
            for (int row = 0; row < ifilledRow; row++)
            {
                for (int col = 0; col < ifilledCol; col++)
                {
                    // Blocks are placed row by row, so in the 6-block layout list index row*3+col
                    // goes to that cell.
                    Grid.SetColumn(ListUCBlock[iBlockPosition], col);
                    Grid.SetRow(ListUCBlock[iBlockPosition], row);
                    gridLayout.Children.Add(ListUCBlock[iBlockPosition]);
                    iBlockPosition++;
                }
            }
        }

        /// <summary>
        /// Every block gets the same four handlers, so each block event returns to this control's
        /// shared state and counters.
        /// </summary>
        private BlockSetup NewBlock(int layout)
        {
            BlockSetup uc = new BlockSetup(layout, HtLang);
            uc.OnLoadedBlock += new BlockSetup.BlockEventHandler(Block_OnLoadedBlock);
            uc.OnDraggingChannel += new BlockSetup.BlockEventHandler(Block_OnDraggingChannel);
            uc.OnRemovingChannel += new BlockSetup.BlockEventHandler(Block_OnRemovingChannel);
            uc.OnRemovedChannel += new BlockSetup.BlockEventHandler(Block_OnRemovedChannel);
            return uc;
        }
        //Block Setup Event
        private void Block_OnLoadedBlock(object sender, object data)
        {
            // Load notifications are counted, and saved devices are placed only when the count
            // equals ILayout, so FillDevices never walks borders of blocks that have not loaded.
            ILoadedBlocks++;
            if (ILoadedBlocks == ILayout)
            {
                FillDevices();
            }
        }
        private void FillDevices()
        {
            // ArrDeviceId is consumed in block order and then border order by one index i. The id
            // "0" and ids missing from ListDevice leave the slot empty but still use up an index,
            // and once the ids run out each block's loop breaks at once.
            if (Con.ArrDeviceId.Length != 0)
            {
                int i = 0;
                foreach (BlockSetup block in ListUCBlock)
                {
                    foreach (Border bor in block.ListBorder)
                    {
                        if (i < Con.ArrDeviceId.Length)
                        {
                            string deviceId = Con.ArrDeviceId[i];
                            if (deviceId != "0")
                            {
                                Device dev = Con.ListDevice.Find((x) => x.DeviceId == deviceId);
                                if (dev != null)
                                {
                                    dev.IsDeviceDropped = true;
                                    block.DropDevice(bor, dev);
                                    // Int32.Parse throws if DeviceTotalChannels is not numeric.
                                    IChannels += Int32.Parse(dev.DeviceTotalChannels);
                                    txtActiveCh.Text = IChannels.ToString();
                                }
                            }
                        }
                        else
                            break;
                        i++;
                    }
                }
            }
        }
        #endregion

        #region Block Event Handler

        private void Block_OnDraggingChannel(object sender, object data)
        {
            DraggedBorder = (Border)data;
            // The border Tag is "ch" followed by the device id, so "ch15" looks up device "15".
            DraggedDevice = (Con.ListDevice.Find((x) => x.DeviceId == ((Border)data).Tag.ToString().Replace("ch", "")));
            // A parent device's channel is not moved, and only its caption is restored to white.
            // Any other device starts a border drag from the sending block.
            if (DraggedDevice.IsParent)
            {
                // This relies on the channel border holding a StackPanel whose first child is the
                // caption TextBlock.
                StackPanel stackPanel = (StackPanel)DraggedBorder.Child;
                TextBlock txtChannel = (TextBlock)stackPanel.Children[0];
                txtChannel.Foreground = Brushes.White;
            }
            else
            {
                IsDraggingBorder = true;
                DraggedBlock = (BlockSetup)sender;
                txtDraggedDevice.Foreground = (Brush)BrushConvert.ConvertFrom("#FF4BB4F1");
                Mouse.OverrideCursor = Cursors.ScrollAll;
            }
        }

        /// <summary>
        /// data is the device id. Each block's slots are searched for the channel border with that
        /// id, and that border is detached, the block's count is lowered, and the device is freed
        /// for dragging again.
        /// </summary>
        private void Block_OnRemovingChannel(object sender, object data)
        {
            string deviceId = data.ToString();
            #region Unplug channel from block and border

            foreach (BlockSetup block in ListUCBlock)
            {
                foreach (Border bor in block.ListBorder)
                {

                    if (bor.Child != null)
                    {
                        Border border = (Border)bor.Child;
                        if (border.Tag.ToString().Replace("ch", "") == deviceId)
                        {
                            bor.Child = null;
                            block.IChannels--;
                            Device dev = Con.ListDevice.Find((x) => x.DeviceId == deviceId);
                            dev.IsDeviceDropped = false;
                            IChannels -= Int32.Parse(dev.DeviceTotalChannels);
                            txtActiveCh.Text = IChannels.ToString();
                            // This leaves only the current block's border loop, so the search
                            // continues through the remaining blocks.
                            break;
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Unlike Block_OnRemovingChannel, the block has already emptied its own slot, so only the
        /// device flag and the total are updated here.
        /// </summary>
        private void Block_OnRemovedChannel(object sender, object data)
        {
            Device dev = Con.ListDevice.Find((x) => x.DeviceId == data.ToString());
            dev.IsDeviceDropped = false;
            IChannels -= Int32.Parse(dev.DeviceTotalChannels);
            txtActiveCh.Text = IChannels.ToString();
        }
        #endregion

        #region Number of split

        private void cbLayout_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections made before loading completes are ignored.
            if (IsLoaded)
            {
                int iNewLayout = int.Parse(cbLayout.SelectedValue.ToString().Split(' ')[0]);
                if (iNewLayout != ILayout)
                {
                    //Unplug Devices
                    if (iNewLayout < ILayout && IChannels > 0)
                    {
                        for (int i = iNewLayout; i < ListUCBlock.Count; i++)
                        {
                            if (ListUCBlock[i].IChannels > 0)
                                ListUCBlock[i].ClearBlock();
                        }
                    }
                    InitLayout(iNewLayout);
                    // Assigned after InitLayout, which reads Con.ArrPlayArgs and not ILayout.
                    ILayout = iNewLayout;
                }
            }
        }
        #endregion

        #region Expand Collapse
        private void btnExpand_Click(object sender, RoutedEventArgs e)
        {
            // Finds the group Expanders created by the DeviceParentId grouping among the table's
            // visual children.
            Collection<Expander> exps = dgDeviceTable.GetVisualChildren<Expander>();
            foreach (Expander exp in exps)
                exp.IsExpanded = true;
        }

        private void btnCollapse_Click(object sender, RoutedEventArgs e)
        {
            Collection<Expander> exps = dgDeviceTable.GetVisualChildren<Expander>();
            foreach (Expander exp in exps)
                exp.IsExpanded = false;
        }
        #endregion

        #region Save Button
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //Write layout setting
            //Layout
            string strLayout = "";
            // Writes the split count of each active block; for example, blocks split 4 and 1 give
            // "4,1".
            for (int i = 0; i < ILayout; i++)
            {
                strLayout += ListUCBlock[i].ILayout + ",";
            }
            strLayout = strLayout.TrimEnd(new char[] { ',' });

            //Get devices in block's border. Empty columns are added as "0"
            int deviceCount = 0;
            string strPlayArgs = "";
            // Walks every block in ListUCBlock, including any beyond ILayout, and writes only the
            // first block.ILayout borders of each. For example, a 4-split block with devices 7 and
            // 9 in slots 0 and 2, followed by an empty 1-split block, gives "7,0,9,0,0" and
            // deviceCount 2.
            foreach (BlockSetup block in ListUCBlock)
            {
                int col = 0;
                foreach (Border bor in block.ListBorder)
                {
                    if (col < block.ILayout)
                    {
                        if (bor.Child != null)
                        {
                            Border border = (Border)bor.Child;
                            deviceCount++;
                            strPlayArgs += border.Tag.ToString().Replace("ch", "") + ",";
                        }
                        else
                        {
                            strPlayArgs += "0,";
                        }
                        col++;
                    }
                    else
                    {
                        // Borders past the block's split count are not saved.
                        continue;
                    }
                }
            }
            strPlayArgs = strPlayArgs.TrimEnd(new char[] { ',' });
            Con.SaveLayout(StrLayoutId, strLayout, deviceCount, strPlayArgs);
            WPFMessageBox.Show("Message", HtLang["RS:msgSaved"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Tick);
        }
        #endregion

        #region Drag and Drop

        /// <summary>
        /// Starts a drag from the device table; the hover tracking and the drop happen in the
        /// gridMain handlers.
        /// </summary>
        private void dgDeviceTable_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //get the source dependency object
            Microsoft.Windows.Controls.DataGridRow row = ((UIElement)sender).TryFindFromPoint<Microsoft.Windows.Controls.DataGridRow>(e.GetPosition(dgDeviceTable));
            if (row == null) return;

            //get the dragged device and check condition to use as DnD source
            Device device = (Device)row.Item;
            // Model names containing "fish" or "mag" in any case, devices without live permission
            // ("0") and devices already placed cannot be dragged.
            if ((device.DeviceModelName.ToLower().Contains("fish")) ||
                (device.DeviceModelName.ToLower().Contains("mag")) ||
                (device.DeviceLivePerm == "0") ||
                (device.IsDeviceDropped))
                return;
            //prepare for the dragging event
            IsDragging = true;
            DraggedDevice = device;
            Mouse.OverrideCursor = Cursors.ScrollAll;
        }

        private void gridMain_MouseMove(object sender, MouseEventArgs e)
        {
            // Acts only while a drag is in progress and the left button is still held.
            if (!(IsDragging || IsDraggingBorder) || e.LeftButton != MouseButtonState.Pressed) return;

            // Tracking stops while gridMain is not fully inside a single monitor's working area.
            if (!IsElementFullyOnScreen(gridMain))
                return;

            // The popups open on the first move of a drag; the mask is sized to cover the device
            // table.
            if (!popupDragHelper.IsOpen)
            {
                popupDragHelper.IsOpen = true;
                popupDragMask.Width = dgDeviceTable.ActualWidth;
                popupDragMask.Height = dgDeviceTable.ActualHeight;
                popupDragMask.IsOpen = true;
            }
            // display the helper popup at the mouse position
            System.Windows.Size popupSize = new System.Windows.Size(popupDragHelper.ActualWidth, popupDragHelper.ActualHeight);
            // The helper popup is placed at the pointer position relative to this control.
            popupDragHelper.PlacementRectangle = new Rect(e.GetPosition(this), popupSize);

            Point pos = e.GetPosition(gridLayout);
            BlockSetup block = gridLayout.TryFindFromPoint<BlockSetup>(pos);
            if (null != block)
            {
                BlockHovered = block;
                Point posBlock = e.GetPosition(block);
                Border border = block.TryFindFromPoint<Border>(posBlock);
                // Only tagged borders count as drop targets. All highlights are reset, and then
                // only an empty slot (Tag "ch0") is highlighted.
                if (null != border && null != border.Tag)
                {
                    BorderHovered = border;
                    ResetDropHover();
                    if (border.Tag.ToString() == "ch0")
                        border.Background = (Brush)BrushConvert.ConvertFrom("#FF111111");
                }
            }
        }

        /// <summary>
        /// Resets the first ILayout borders of every block in ListUCBlock to black.
        /// </summary>
        private void ResetDropHover()
        {
            foreach (BlockSetup block in ListUCBlock)
            {
                for (int i = 0; i < block.ILayout; i++)
                {
                    block.ListBorder[i].Background = Brushes.Black;
                }
            }
        }
        private void ResetDropHover(BlockSetup block)
        {
            for (int i = 0; i < block.ILayout; i++)
            {
                block.ListBorder[i].Background = Brushes.Black;
            }
        }

        /// <summary>
        /// Builds the element's screen rectangle from its top-left screen point and its rounded
        /// actual size. For example, a top-left of (100.4, 50.6) and a size of 800x600 give (100,
        /// 51, 800, 600), and the result is true only if one monitor's working area contains the
        /// whole rectangle.
        /// </summary>
        private bool IsElementFullyOnScreen(FrameworkElement element)
        {
            var topLeft = element.PointToScreen(new Point());
            System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
            foreach (System.Windows.Forms.Screen screen in screens)
            {
                var bounds = new System.Drawing.Rectangle(
                System.Convert.ToInt32(Math.Round(topLeft.X)),
                System.Convert.ToInt32(Math.Round(topLeft.Y)),
                System.Convert.ToInt32(Math.Round(element.ActualWidth)),
                System.Convert.ToInt32(Math.Round(element.ActualHeight)));

                if (screen.WorkingArea.Contains(bounds))
                {
                    return true;
                }
            }
            return false;
        }

        private void gridMain_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Commits the drop for whichever drag mode is active.
            if (!IsDragging && !IsDraggingBorder) return;
            //get the target item
            if (IsDragging)
            {
                if ((null != BorderHovered))
                {
                    // A parent device may go only into a block with a split of 1; otherwise an
                    // error is shown and nothing changes.
                    if ((DraggedDevice.IsParent) && (BlockHovered.ILayout != 1))
                    {
                        WPFMessageBoxResult result = WPFMessageBox.Show("Message", HtLang["LS:msgNVR"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
                    }
                    else
                    {
                        DraggedDevice.IsDeviceDropped = true;
                        IChannels += Int32.Parse(DraggedDevice.DeviceTotalChannels);
                        string deviceId = BorderHovered.Tag.ToString().Replace("ch", "");
                        // A target slot that already holds a device is replaced, and the old
                        // device is freed and its channels subtracted. For example, a total of 10,
                        // a 1-channel drop onto a 4-channel device gives 10 + 1 - 4 = 7.
                        if (deviceId != "0")
                        {
                            Device dev = Con.ListDevice.Find((x) => x.DeviceId == deviceId);
                            dev.IsDeviceDropped = false;
                            IChannels -= Int32.Parse(dev.DeviceTotalChannels);
                        }
                        BlockHovered.DropDevice(BorderHovered, DraggedDevice);
                        txtActiveCh.Text = IChannels.ToString();
                    }
                }
            }
            else if (IsDraggingBorder)
            {
                if ((null != BorderHovered))
                {
                    // Releasing on the border being dragged changes nothing.
                    if (!DraggedBorder.Equals(BorderHovered))
                    {
                        string deviceId = BorderHovered.Tag.ToString().Replace("ch", "");
                        Device dev = null;
                        //If target border contains channel
                        if (deviceId != "0")
                        {
                            dev = Con.ListDevice.Find((x) => x.DeviceId == deviceId);
                        }
                        //if target channel is parent
                        if (dev != null && dev.IsParent)
                        {
                            //do nothing
                        }
                        else
                        {
                            //if target border is empty or target is a child
                            Border oldBorder = (Border)DraggedBorder.Parent;
                            // The dragged border must be detached from its old slot before it is
                            // assigned elsewhere, because a WPF element can have only one parent
                            // and Border.Child throws if the child already has one.
                            oldBorder.Child = null;
                            if (deviceId == "0")
                            {
                                // The channel moves to another slot, possibly in another block, so
                                // the source block's count drops and the target block's count
                                // rises.
                                DraggedBlock.IChannels--;
                                BorderHovered.Child = DraggedBorder;
                                BlockHovered.IChannels++;
                            }
                            //Swap
                            else
                            {
                                // A swap detaches the target channel from its slot first and then
                                // crosses the two, so the block counts stay the same.
                                Border borderHub = (Border)BorderHovered.Parent;
                                borderHub.Child = null;
                                oldBorder.Child = BorderHovered;
                                borderHub.Child = DraggedBorder;
                            }
                        }
                    }
                    StackPanel stackPanel = (StackPanel)DraggedBorder.Child;
                    TextBlock txtChannel = (TextBlock)stackPanel.Children[0];
                    txtChannel.Foreground = Brushes.White;
                }
            }

            // Highlights and drag state are reset after every release, whether or not anything was
            // dropped.
            ResetDropHover();
            ResetDragDrop();
        }

        /// <summary>
        /// Writes each block's split, its channel count and the Tag of each occupied slot to the
        /// debug output.
        /// </summary>
        private void DebugProc()
        {
            foreach (BlockSetup block in ListUCBlock)
            {
                Debug.WriteLine("Layout: " + block.ILayout);
                Debug.WriteLine("Channels: " + block.IChannels);
                foreach (Border bor in block.ListBorder)
                {
                    if (bor.Child != null)
                    {
                        Border border = (Border)bor.Child;
                        Debug.WriteLine("Block: " + block.ILayout);
                        Debug.WriteLine("Border: " + (border.Tag));
                    }
                }
            }
        }

        /// <summary>
        /// Ends any drag. DraggedDevice, DraggedBorder and DraggedBlock are not cleared here but
        /// are overwritten when the next drag starts.
        /// </summary>
        private void ResetDragDrop()
        {
            IsDragging = false;
            IsDraggingBorder = false;
            popupDragHelper.IsOpen = false;
            txtDraggedDevice.Foreground = Brushes.White;
            popupDragMask.IsOpen = false;
            BlockHovered = null;
            BorderHovered = null;
            Mouse.OverrideCursor = null;     // restore the normal mouse cursor         
        }
        #endregion

        #region Autofill
        //Fill all blocks with device
        private void btnAutoFill_Click(object sender, RoutedEventArgs e)
        {
            // Only active blocks are filled. Each empty border is taken while the block holds
            // fewer channels than its split, and autofill stops entirely once no free device
            // remains.
            foreach (BlockSetup block in ListUCBlock.Take(ILayout))
            {
                foreach (Border bor in block.ListBorder)
                {
                    if (block.IChannels < block.ILayout)
                    {
                        if (bor.Child == null)
                        {
                            Device dev = GetNextFreeDevice();
                            if (dev == null)
                                return;
                            dev.IsDeviceDropped = true;
                            // Adds one because GetNextFreeDevice only returns devices whose total
                            // channels is "1".
                            IChannels++;
                            block.DropDevice(bor, dev);
                            txtActiveCh.Text = IChannels.ToString();
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first device in list order that passes the same checks as dragging and also
        /// has exactly one channel, or null when none is left.
        /// </summary>
        private Device GetNextFreeDevice()
        {
            foreach (Device dev in Con.ListDevice)
            {
                if (dev.DeviceModelName.ToLower().Contains("fish"))
                    continue;
                else if (dev.DeviceModelName.ToLower().Contains("mag"))
                    continue;
                else if (dev.DeviceTotalChannels != "1")
                    continue;
                else if (dev.DeviceLivePerm == "0")
                    continue;
                else if (dev.IsDeviceDropped)
                    continue;
                return dev;
            }
            return null;
        }
        #endregion

        #region Utility
        //prevent selecting item
        private void dgDeviceTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection is undone at once, so rows never stay selected.
            dgDeviceTable.UnselectAllCells();
        }

        private void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            // Confirmation is asked only when channels are counted, and ClearLayout then clears
            // every block in ListUCBlock that holds channels, including any beyond ILayout.
            if (IChannels > 0)
            {
                WPFMessageBoxResult result = WPFMessageBox.Show("Confirmation", HtLang["LS:msgClearAll"].ToString(), WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Question);

                if (result == WPFMessageBoxResult.Yes)
                    ClearLayout();
            }
        }
        private void ClearLayout()
        {
            foreach (BlockSetup block in ListUCBlock)
            {
                if (block.IChannels > 0)
                    block.ClearBlock();
            }
        }
        private void chkNewWindow_Click(object sender, RoutedEventArgs e)
        {
            // Writes the setting as soon as the box is clicked, apart from the Save button: 0 when
            // checked and 1 when unchecked.
            if (chkNewWindow.IsChecked == true)
            {
                Con.SetUserLayoutSetting(0, StrLayoutId);
            }
            else
            {
                Con.SetUserLayoutSetting(1, StrLayoutId);
            }
        }
        #endregion

    }
}
