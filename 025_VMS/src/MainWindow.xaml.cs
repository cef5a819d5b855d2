/*
 * Creates every control of the main window as a field and then, through InitializeLayout, hooks
 * the window's lifetime events and attaches handlers area by area: login, title bar, left panel,
 * PTZ, live view, device, scan, user and event tabs, popups and plugins. Each field is built by
 * its initializer, so all controls exist as soon as the window object is constructed. The Init
 * methods then mostly subscribe handlers, and in a few places build small element trees or
 * resources. Two static factories, CreateContextMenu and CreateButtonPanel, turn a handler list
 * into a menu or a row of buttons whose order follows the argument order. InitializeLayout must
 * run once per window: a second run would add every subscription again and try to re-parent
 * elements that already have a parent.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VMS
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Layout Elements
        /// <summary>
        /// Self-reference set at the very start of InitializeLayout. It is null until then, and all
        /// window-level subscriptions go through it, so they attach to this same instance.
        /// </summary>
        internal MainWindow VMS;

        // login and tutorial
        internal Grid grVMS = new Grid();
        /// <summary>
        /// These controls, like all fields below, are built by their initializers before any
        /// constructor body runs, so the Init methods can attach handlers without null checks. The
        /// fields are internal, so other types in the same assembly can reach them directly.
        /// </summary>
        internal AdornedControl.AdornedControl acVMS = new AdornedControl.AdornedControl();
        internal Border panelTutorMask = new Border();
        /// <summary>
        /// Clicks on this image go to ChangeTutorImage through MouseLeftButtonUp, since an Image
        /// has no Click event.
        /// </summary>
        internal Image tutorImage = new Image();
        internal Button btnSkipTutor = new Button();
        internal Border panelLoginMask = new Border();
        internal Image imgMELBETRALogoLogin = new Image();
        internal TextBlock txtBlockVMSLogin = new TextBlock();
        /// <summary>
        /// Shares btnActivateVMS_Click with the title-bar btnActivateVMS, so the login-screen
        /// button and the title-bar button run the same code, and a change to that handler affects
        /// both.
        /// </summary>
        internal Button btnActVMS = new Button();
        internal Button btnPlus = new Button();
        internal TextBlock tbPlus = new TextBlock();
        internal Border borderLoginBox = new Border();
        internal Label lblLoginUsername = new Label();
        /// <summary>
        /// txtLoginUsername, txtLoginPassword and chkAutoLogin all send KeyDown to OnLoginKeyDown,
        /// so a key handled there acts the same whichever of the three has focus.
        /// </summary>
        internal TextBox txtLoginUsername = new TextBox();
        internal Label lblLoginPassword = new Label();
        /// <summary>
        /// A PasswordBox rather than a TextBox: its Password property is not a dependency property,
        /// so it cannot be data-bound and has to be read from code.
        /// </summary>
        internal PasswordBox txtLoginPassword = new PasswordBox();
        internal CheckBox chkAutoLogin = new CheckBox();
        internal TextBlock lblDefaultUser = new TextBlock();
        internal Button btnLogin = new Button();

        // title bar
        internal Grid grBackground = new Grid();
        /// <summary>
        /// Row definitions for grBackground's title and content rows. No heights are set here, and
        /// a RowDefinition defaults to one star, so until a height is set both rows share the space
        /// equally.
        /// </summary>
        internal RowDefinition rowTitle = new RowDefinition();
        internal RowDefinition rowContent = new RowDefinition();
        internal Grid grTitle = new Grid();
        internal Grid grTitleButton = new Grid();
        /// <summary>
        /// ToggleButtons keep IsChecked between clicks. Their Click handlers run after IsChecked
        /// has already flipped, so inside the handler the property holds the new state.
        /// </summary>
        internal ToggleButton btnShowHideLeft = new ToggleButton();
        internal ToggleButton btnShowHideRight = new ToggleButton();
        internal Grid grTitleBar = new Grid();
        /// <summary>
        /// The title grid's logo and plugin columns. With no width set, a ColumnDefinition defaults
        /// to one star.
        /// </summary>
        internal ColumnDefinition colLogo = new ColumnDefinition();
        internal ColumnDefinition colPlugin = new ColumnDefinition();
        /// <summary>
        /// Shares imgMELBETRALogo_MouseLeftButtonDown with imgMELBETRALogoLogin, so the same
        /// handler runs from both the login screen and the title bar.
        /// </summary>
        internal Image imgMELBETRALogo = new Image();
        internal TextBlock txtBlockVMS = new TextBlock();
        internal Button btnActivateVMS = new Button();
        /// <summary>
        /// A TextBlock made clickable through MouseLeftButtonUp. Unlike a Button it cannot take
        /// keyboard focus, so it cannot be activated from the keyboard.
        /// </summary>
        internal TextBlock txtBlockNewVersion = new TextBlock();
        internal Button btnFull = new Button();
        internal TextBlock tbFull = new TextBlock();
        internal TextBlock txtBlockCurrentLive = new TextBlock();
        internal TextBlock txtBlockUserInfo = new TextBlock();
        /// <summary>
        /// These four images act as title-bar buttons through MouseLeftButtonUp. An Image does not
        /// capture the mouse, so the handler runs when the button is released over the image, even
        /// if the press started somewhere else.
        /// </summary>
        internal Image imgPlus = new Image();
        internal Image imgPlugin = new Image();
        internal Image imgConfig = new Image();
        internal Image imgFullScreen = new Image();
        internal Canvas crTitleLine = new Canvas();

        // content columns
        internal Grid grContent = new Grid();
        /// <summary>
        /// Columns of grContent, in the order left, spacer, middle, spacer, right. No widths are
        /// set here, so each defaults to one star until code or markup sizes them.
        /// </summary>
        internal ColumnDefinition Leftt = new ColumnDefinition();
        internal ColumnDefinition Space1 = new ColumnDefinition();
        internal ColumnDefinition Middle = new ColumnDefinition();
        internal ColumnDefinition Space2 = new ColumnDefinition();
        internal ColumnDefinition Right = new ColumnDefinition();

        // left side: upgrade and layout
        internal Grid grLeft = new Grid();
        internal Grid grUpgrade = new Grid();
        /// <summary>
        /// Only btnUpgradeCMS gets a handler in InitLeftLayout. upgradeimage is a separate Image
        /// field that sits beside it.
        /// </summary>
        internal Button btnUpgradeCMS = new Button();
        internal Image upgradeimage = new Image();
        internal Grid grLayout = new Grid();
        internal Grid grLayoutTitle = new Grid();
        internal Border borderLayoutTitle = new Border();
        /// <summary>
        /// An Image used as a button: its MouseLeftButtonUp opens the extra layouts through
        /// plusLive_Click.
        /// </summary>
        internal Image imgPlusLive = new Image();
        internal TextBlock layoutTitle = new TextBlock();
        internal Border borderLayoutButtons = new Border();
        internal Grid grLayoutButton = new Grid();
        /// <summary>
        /// Twelve layout ToggleButtons, each paired with an Image field. All twelve share
        /// btnLayout_Click, as do the eight in popupPlusLive, so that one handler must tell twenty
        /// senders apart. ToggleButtons do not uncheck each other, so any single-choice look has to
        /// be set from code.
        /// </summary>
        internal ToggleButton btnLayout1 = new ToggleButton();
        internal Image layout1image = new Image();
        internal ToggleButton btnLayout4 = new ToggleButton();
        internal Image layout4image = new Image();
        internal ToggleButton btnLayout6 = new ToggleButton();
        internal Image layout6image = new Image();
        internal ToggleButton btnLayout9 = new ToggleButton();
        internal Image layout9image = new Image();
        internal ToggleButton btnLayout12 = new ToggleButton();
        internal Image layout12image = new Image();
        internal ToggleButton btnLayout16 = new ToggleButton();
        internal Image layout16image = new Image();
        internal ToggleButton btnLayout20 = new ToggleButton();
        internal Image layout20image = new Image();
        internal ToggleButton btnLayout24 = new ToggleButton();
        internal Image layout24image = new Image();
        internal ToggleButton btnLayout25 = new ToggleButton();
        internal Image layout25image = new Image();
        internal ToggleButton btnLayout32 = new ToggleButton();
        internal Image layout32image = new Image();
        internal ToggleButton btnLayout13 = new ToggleButton();
        internal Image layout13image = new Image();
        internal ToggleButton btnLayout8 = new ToggleButton();
        internal Image layout8image = new Image();
        internal Grid grLayoutPlus = new Grid();

        // left side: PTZ
        internal Grid grPTZ = new Grid();
        /// <summary>
        /// The PTZ area holds a title, a control grid with a resolution combo and toggles, a 3x3
        /// direction pad, pan and tilt sliders, a preset combo and rows of focus and zoom buttons.
        /// </summary>
        internal Grid grPTZTitle = new Grid();
        internal Border borderPTZTitle = new Border();
        internal TextBlock ptzCameraName = new TextBlock();
        internal Border borderPTZButtons = new Border();
        internal Grid grPTZControl = new Grid();
        internal Grid grPTZCtrl = new Grid();
        internal Grid grDPTZOccupy = new Grid();
        /// <summary>
        /// SelectionChanged on a ComboBox also fires when SelectedIndex or SelectedItem is set from
        /// code, so cbRes_SelectionChanged runs on programmatic changes as well as on user picks.
        /// </summary>
        internal ComboBox cbRes = new ComboBox();
        /// <summary>
        /// btnAlarm, btnAudio and btnMic are ToggleButtons that keep an on/off state. btnLed and
        /// btnSnapshot are plain Buttons with no state of their own.
        /// </summary>
        internal ToggleButton btnAlarm = new ToggleButton();
        internal Image alarmimage = new Image();
        internal ToggleButton btnAudio = new ToggleButton();
        internal Image audioimage = new Image();
        internal ToggleButton btnMic = new ToggleButton();
        internal Image micimage = new Image();
        internal Button btnLed = new Button();
        internal Image ledimage = new Image();
        internal Button btnSnapshot = new Button();
        internal Image snapshotimage = new Image();
        internal Grid grPTZCircle = new Grid();
        /// <summary>
        /// Pad mapping from InitPTZLayout: 1 up-left, 2 up, 3 up-right, 4 left, 5 auto pan, 6
        /// right, 7 down-left, 8 down, 9 down-right. The direction buttons start motion on press
        /// and stop it on release.
        /// </summary>
        internal Button btnPTZ_1 = new Button();
        internal Button btnPTZ_2 = new Button();
        internal Button btnPTZ_3 = new Button();
        internal Button btnPTZ_4 = new Button();
        internal Button btnPTZ_5 = new Button();
        /// <summary>
        /// btnPTZ_OSD and btnPTZ_5 react to a press only. Neither has a PreviewMouseUp handler, so
        /// releasing them calls nothing.
        /// </summary>
        internal Button btnPTZ_OSD = new Button();
        internal Button btnPTZ_6 = new Button();
        internal Button btnPTZ_7 = new Button();
        internal Button btnPTZ_8 = new Button();
        internal Button btnPTZ_9 = new Button();
        /// <summary>
        /// Both sliders report ValueChanged and, through AddHandler, their thumb's DragStarted and
        /// DragCompleted. This lets the handlers tell a drag apart from a single value change.
        /// </summary>
        internal Slider sliderTilt = new Slider();
        internal Slider sliderPan = new Slider();
        internal Border bdrPtzVersionChg = new Border();
        internal Button btnPtzVersionChg = new Button();
        internal Grid grPreset = new Grid();
        /// <summary>
        /// cbPresetText is a TextBlock field kept next to cbPreset. Only cbPreset gets a handler.
        /// </summary>
        internal ComboBox cbPreset = new ComboBox();
        internal TextBlock cbPresetText = new TextBlock();
        internal Grid grPTZcontrolbtn = new Grid();
        /// <summary>
        /// btnHotPoint and btnDPTZ are ToggleButtons, so their handlers see the new IsChecked
        /// value. The Buttons after them carry no state.
        /// </summary>
        internal ToggleButton btnHotPoint = new ToggleButton();
        internal Image hotpointimage = new Image();
        internal ToggleButton btnDPTZ = new ToggleButton();
        internal Image dptzimage = new Image();
        internal Button btnDevicePage = new Button();
        internal Image pageimage = new Image();
        internal Button btnRemoteDesktop = new Button();
        internal Image remotedesktop = new Image();
        /// <summary>
        /// The focus and zoom buttons use Click, which a Button raises once on release by default.
        /// The pad buttons instead react to press and release separately.
        /// </summary>
        internal Button btnFocusNear = new Button();
        internal Image focusnearimage = new Image();
        internal Button btnZoomIn = new Button();
        internal Image zoominimage = new Image();
        internal Button btnZoomMax = new Button();
        internal Image zoommaximage = new Image();
        internal Button btnFocusFar = new Button();
        internal Image focusfarimage = new Image();
        internal Button btnZoomOut = new Button();
        internal Image zoomoutimage = new Image();
        internal Button btnZoomMin = new Button();
        internal Image zoomminimage = new Image();
        internal Button btnAutoFocus = new Button();
        internal Image autofocusimage = new Image();
        internal Button btnSmartZoom = new Button();
        internal Image smartzoomimage = new Image();
        internal Button btnAutoTracking = new Button();
        internal Image autotrackingimage = new Image();
        /// <summary>
        /// borderJoystick and btnEZUM close the PTZ group. Only btnEZUM gets a handler,
        /// btnEZUM_Click.
        /// </summary>
        internal Border borderJoystick = new Border();
        internal Button btnEZUM = new Button();
        internal Image ezum = new Image();

        // left side: language
        internal Grid grLanguage = new Grid();
        /// <summary>
        /// cbLanguage_SelectionChanged fires on every selection change, including ones set from
        /// code, such as choosing an initial language.
        /// </summary>
        internal TextBlock txtBlockLanguage = new TextBlock();
        internal ComboBox cbLanguage = new ComboBox();
        internal Button btnAddLanguage = new Button();

        // middle: live view
        internal Grid grMiddle = new Grid();
        /// <summary>
        /// Top and bottom rows of grMiddle. Both are one star by default until heights are set.
        /// </summary>
        internal RowDefinition MiddleTop = new RowDefinition();
        internal RowDefinition MiddleBottom = new RowDefinition();
        /// <summary>
        /// PopupNonTopmost is a custom popup type. Here it is only constructed, and none of its
        /// members are set.
        /// </summary>
        internal PopupNonTopmost popupLiveOverlay = new PopupNonTopmost();
        internal Border liveOverlay = new Border();
        internal Border liveBorder = new Border();
        internal Grid grLive = new Grid();
        internal Border borderLiveDevice = new Border();
        internal Grid grLiveDevice = new Grid();
        /// <summary>
        /// Despite the btn prefix this is an Image. Its MouseLeftButtonUp is wired to
        /// btnRemoveAllFromLive_Click.
        /// </summary>
        internal Image btnRemoveAllFromLive = new Image();
        /// <summary>
        /// lbLive_SelectionChanged is its only handler here. ListBox selection changes set from
        /// code raise it too.
        /// </summary>
        internal ListBox lbLive = new ListBox();
        internal AdornedControl.AdornedControl acAdd = new AdornedControl.AdornedControl();

        // right side: device table
        internal Grid grRight = new Grid();
        /// <summary>
        /// The right side holds tabsDevices with four tabs, device table, scanned devices, users
        /// and events, each with its own grid and paging or button rows.
        /// </summary>
        internal Grid grDeviceList = new Grid();
        /// <summary>
        /// SelectionChanged is a bubbling routed event, so when selectors such as DataGrids,
        /// ListBoxes or ComboBoxes sit inside this TabControl, their selection changes also reach
        /// tabControl_SelectionChanged unless something marks them handled.
        /// </summary>
        internal TabControl tabsDevices = new TabControl();
        internal TabItem tabDeviceTable = new TabItem();
        /// <summary>
        /// A Label whose MouseLeftButtonDown runs tabDeviceTable_Clicked, so a press on the label
        /// text is handled directly rather than only through tab selection.
        /// </summary>
        internal Label lblDevice = new Label();
        internal Grid grDeviceTable = new Grid();
        /// <summary>
        /// rowDeviceTable holds the grid and rowDevicePager the paging bar. Both are one star by
        /// default.
        /// </summary>
        internal RowDefinition rowDeviceTable = new RowDefinition();
        internal RowDefinition rowDevicePager = new RowDefinition();
        /// <summary>
        /// Uses the DataGrid from Microsoft.Windows.Controls, not System.Windows.Controls. Its
        /// column types must come from the same namespace, which is why each grid and column field
        /// is written fully qualified.
        /// </summary>
        internal Microsoft.Windows.Controls.DataGrid dgDeviceTable = new Microsoft.Windows.Controls.DataGrid();
        internal Microsoft.Windows.Controls.DataGridTextColumn DeviceNameColumn = new Microsoft.Windows.Controls.DataGridTextColumn();
        internal Microsoft.Windows.Controls.DataGridTextColumn IPAddrColumnDev = new Microsoft.Windows.Controls.DataGridTextColumn();
        internal Microsoft.Windows.Controls.DataGridTextColumn PortColumnDev = new Microsoft.Windows.Controls.DataGridTextColumn();
        internal Microsoft.Windows.Controls.DataGridTextColumn DeviceModelColumn = new Microsoft.Windows.Controls.DataGridTextColumn();
        /// <summary>
        /// Template columns have no binding of their own; their cells come from a CellTemplate.
        /// None is assigned in these methods, and the columns are not added to a grid's Columns
        /// here.
        /// </summary>
        internal Microsoft.Windows.Controls.DataGridTemplateColumn RecordColumnDev = new Microsoft.Windows.Controls.DataGridTemplateColumn();
        internal Microsoft.Windows.Controls.DataGridTemplateColumn StatusColumnDev = new Microsoft.Windows.Controls.DataGridTemplateColumn();
        /// <summary>
        /// Paging bar layout: first, previous, a label, the editable page box, an "of" label, the
        /// total page count, next and last.
        /// </summary>
        internal Border borderPaging = new Border();
        internal StackPanel panelPaging = new StackPanel();
        internal Button btnFirstPage = new Button();
        internal Button btnPrevPage = new Button();
        internal TextBlock txtBlockPageLabel = new TextBlock();
        /// <summary>
        /// Wired to KeyUp, which runs after the TextBox has applied the key, so txtPage.Text
        /// already contains the typed character when txtPage_KeyUp reads it.
        /// </summary>
        internal TextBox txtPage = new TextBox();
        internal TextBlock txtBlockOfLabel = new TextBlock();
        internal TextBlock txtTotalPages = new TextBlock();
        internal Button btnNextPage = new Button();
        internal Button btnLastPage = new Button();
        internal TextBlock txtBlockHDD = new TextBlock();
        internal Button btnHDD = new Button();
        /// <summary>
        /// Wired to KeyDown, which runs before the character reaches the text, so Text in
        /// OnSearchBoxKeyDown does not yet contain it. This is the reverse of txtPage's KeyUp.
        /// </summary>
        internal TextBox txtSearchDevice = new TextBox();
        /// <summary>
        /// A separate TextBlock laid over the search box as its watermark. It gets no handlers
        /// here.
        /// </summary>
        internal TextBlock txtBlockSearchDeviceWatermark = new TextBlock();
        internal Button btnSearchDevice = new Button();
        internal Image imgSearchDevice = new Image();
        internal Button btnClearSearch = new Button();
        internal Button btnRefreshStatus = new Button();
        internal Image imgRefreshStatus = new Image();
        internal Grid grDeviceListBtn = new Grid();
        internal Button btnRecordSetting = new Button();
        /// <summary>
        /// Several of these toolbar handlers, btnLocalPlayback_Click, btnBackup_Click,
        /// btnAddToGroup_Click and btnAddToLive_Click, also run items of DeviceContextMenu, so the
        /// toolbar and the row menu execute the same code.
        /// </summary>
        internal Button btnRecord = new Button();
        internal Image recordimage = new Image();
        internal Button btnStopRecord = new Button();
        internal Image stoprecordimage = new Image();
        internal Button btnLocalPlayback = new Button();
        internal Image localplaybackimage = new Image();
        internal Button btnBackup = new Button();
        internal Image backupimage = new Image();
        internal Button btnAddToGroup = new Button();
        internal Image addtogroupimage = new Image();
        internal Button btnAddToLive = new Button();
        internal Image addtoliveimage = new Image();
        internal Button btnEEPlayback = new Button();
        internal Image playbackimage = new Image();
        internal Button btnAddNewDevice = new Button();
        internal Image addnewdeviceimage = new Image();

        // right side: device groups
        internal Grid grDeviceGroup = new Grid();
        /// <summary>
        /// Group panel: a title row with a back button and group name above lbGroup and
        /// lbGroupMember. Only grDeviceGroup's MouseLeave and btnGroupBack's Click are wired, both
        /// in InitDeviceTableLayout.
        /// </summary>
        internal Border borderDevGroupTitle = new Border();
        internal Grid grDevGroupTitle = new Grid();
        internal Button btnGroupBack = new Button();
        internal TextBlock txtBlockGroupName = new TextBlock();
        internal Grid grDevGroupList = new Grid();
        internal ListBox lbGroup = new ListBox();
        internal ListBox lbGroupMember = new ListBox();

        // right side: scanned devices
        internal TabItem tabScannedDevice = new TabItem();
        /// <summary>
        /// Like lblDevice, this Label's MouseLeftButtonDown runs its own tab handler. btnExpand and
        /// btnCollapse are Images wired through MouseLeftButtonUp.
        /// </summary>
        internal Label lblScanDevice = new Label();
        internal Grid grScannedDevice = new Grid();
        internal TextBlock txtBlockManuallyAddDevice = new TextBlock();
        internal TextBlock txtBlockNetworkScan = new TextBlock();
        internal Image btnExpand = new Image();
        internal Image btnCollapse = new Image();
        internal AdornedControl.AdornedControl acScan = new AdornedControl.AdornedControl();
        /// <summary>
        /// Five events are wired on this grid. BeginningEdit can cancel a cell edit before it
        /// starts through e.Cancel, and RowEditEnding runs before a row commits or cancels, with
        /// e.EditAction telling which.
        /// </summary>
        internal Microsoft.Windows.Controls.DataGrid dgScannedDevice = new Microsoft.Windows.Controls.DataGrid();
        internal Microsoft.Windows.Controls.DataGridTextColumn IPAddrColumn = new Microsoft.Windows.Controls.DataGridTextColumn();
        internal Microsoft.Windows.Controls.DataGridTextColumn PortColumn = new Microsoft.Windows.Controls.DataGridTextColumn();
        internal Microsoft.Windows.Controls.DataGridTextColumn GatewayColumn = new Microsoft.Windows.Controls.DataGridTextColumn();
        internal Microsoft.Windows.Controls.DataGridTextColumn ModelColumn = new Microsoft.Windows.Controls.DataGridTextColumn();
        /// <summary>
        /// Manual-entry form. txtIPAddress, txtPort, txtSubnetMask and txtGateway share
        /// txtAddress_KeyUp, so that handler must use its sender to know which field changed. Only
        /// txtIPAddress also has MouseEnter and MouseLeave.
        /// </summary>
        internal Grid grManuallyAddDevice = new Grid();
        internal Label lblDeviceName = new Label();
        internal TextBox txtDeviceName = new TextBox();
        internal Label lblIPAddress = new Label();
        internal TextBox txtIPAddress = new TextBox();
        internal Label lblPort = new Label();
        internal TextBox txtPort = new TextBox();
        internal Label lblSubnetmask = new Label();
        internal TextBox txtSubnetMask = new TextBox();
        internal Label lblGateway = new Label();
        internal TextBox txtGateway = new TextBox();
        internal Label lblAccount = new Label();
        internal TextBox txtAccount = new TextBox();
        internal Label lblPassword = new Label();
        /// <summary>
        /// The only PasswordBox in the form. It gets both GotKeyboardFocus and KeyUp handlers, and
        /// its Password must be read in code because it cannot be bound.
        /// </summary>
        internal PasswordBox txtPassword = new PasswordBox();
        internal Label lblCustom = new Label();
        internal CheckBox chkCustom = new CheckBox();
        /// <summary>
        /// btnEditIp and btnAddManually act on the manual form. btnRescan, btnEZ and btnAddScanned
        /// act on the scanned grid.
        /// </summary>
        internal Button btnEditIp = new Button();
        internal Button btnAddManually = new Button();
        internal Grid grScannedButton = new Grid();
        internal Button btnRescan = new Button();
        internal Button btnEZ = new Button();
        internal Button btnAddScanned = new Button();
        /// <summary>
        /// txtDevicePrefix_KeyUp runs after each key is applied, so it sees the prefix text as
        /// edited.
        /// </summary>
        internal TextBox txtDevicePrefix = new TextBox();
        internal Label lblDevicePrefix = new Label();

        // right side: users
        internal TabItem tabUser = new TabItem();
        /// <summary>
        /// rowDevicePermTable and rowDevicePermPager split the permission area into grid and paging
        /// bar, and are one star by default.
        /// </summary>
        internal Label lblUser = new Label();
        internal RowDefinition rowDevicePermTable = new RowDefinition();
        internal RowDefinition rowDevicePermPager = new RowDefinition();
        /// <summary>
        /// User-group panel: title bar with back, add-group and add-user buttons, over lbUserGroup,
        /// dgUser and dgDevicePerms.
        /// </summary>
        internal Grid grUserGroup = new Grid();
        internal Border borderUserGroupTitle = new Border();
        internal Grid grUserGroupTitle = new Grid();
        internal Button btnUserGroupBack = new Button();
        internal TextBlock txtBlockUserGroupName = new TextBlock();
        internal Button btnAddUserGroup = new Button();
        internal Button btnAddUser = new Button();
        internal Grid grUserGroupList = new Grid();
        internal ListBox lbUserGroup = new ListBox();
        /// <summary>
        /// dgUser_SelectionChanged also fires for selection changes set from code, with the
        /// affected rows in AddedItems and RemovedItems.
        /// </summary>
        internal Microsoft.Windows.Controls.DataGrid dgUser = new Microsoft.Windows.Controls.DataGrid();
        internal Microsoft.Windows.Controls.DataGridTextColumn LoginNameColumn = new Microsoft.Windows.Controls.DataGridTextColumn();
        internal Microsoft.Windows.Controls.DataGridTextColumn UsernameColumn = new Microsoft.Windows.Controls.DataGridTextColumn();
        /// <summary>
        /// UserType, EditUser and DeleteUser are template columns, so their cell content depends on
        /// a CellTemplate rather than a bound path.
        /// </summary>
        internal Microsoft.Windows.Controls.DataGridTemplateColumn UserTypeColumn = new Microsoft.Windows.Controls.DataGridTemplateColumn();
        internal Microsoft.Windows.Controls.DataGridTemplateColumn EditUserColumn = new Microsoft.Windows.Controls.DataGridTemplateColumn();
        internal Microsoft.Windows.Controls.DataGridTemplateColumn DeleteUserColumn = new Microsoft.Windows.Controls.DataGridTemplateColumn();
        /// <summary>
        /// dgDevicePerms gets no event handlers in these methods. Its template columns for live,
        /// playback and record are created the same way as in the other grids.
        /// </summary>
        internal Microsoft.Windows.Controls.DataGrid dgDevicePerms = new Microsoft.Windows.Controls.DataGrid();
        internal Microsoft.Windows.Controls.DataGridTextColumn DeviceNameColumnUser = new Microsoft.Windows.Controls.DataGridTextColumn();
        internal Microsoft.Windows.Controls.DataGridTextColumn IPAddressColumnUser = new Microsoft.Windows.Controls.DataGridTextColumn();
        internal Microsoft.Windows.Controls.DataGridTemplateColumn LiveColumnUser = new Microsoft.Windows.Controls.DataGridTemplateColumn();
        internal Microsoft.Windows.Controls.DataGridTemplateColumn PlaybackColumnUser = new Microsoft.Windows.Controls.DataGridTemplateColumn();
        internal Microsoft.Windows.Controls.DataGridTemplateColumn RecordColumnUser = new Microsoft.Windows.Controls.DataGridTemplateColumn();
        /// <summary>
        /// Mirrors the device paging bar field for field, but with its own Perm handlers, so the
        /// two pagers keep separate page state.
        /// </summary>
        internal Border borderPagingPerm = new Border();
        internal StackPanel panelPagingPerm = new StackPanel();
        internal Button btnFirstPagePerm = new Button();
        internal Button btnPrevPagePerm = new Button();
        internal TextBlock txtBlockPageLabelPerm = new TextBlock();
        internal TextBox txtPagePerm = new TextBox();
        internal TextBlock txtBlockOfLabelPerm = new TextBlock();
        internal TextBlock txtTotalPagesPerm = new TextBlock();
        internal Button btnNextPagePerm = new Button();
        internal Button btnLastPagePerm = new Button();

        // right side: events
        internal TabItem tabEvent = new TabItem();
        /// <summary>
        /// dgEvent is handled through Preview press and release events. These tunnel down before
        /// the grid's own row selection acts on the press, so both halves of a click reach the
        /// window code first.
        /// </summary>
        internal Label lblEvent = new Label();
        internal Microsoft.Windows.Controls.DataGrid dgEvent = new Microsoft.Windows.Controls.DataGrid();
        internal Microsoft.Windows.Controls.DataGridTemplateColumn EventIconColumn = new Microsoft.Windows.Controls.DataGridTemplateColumn();
        internal Microsoft.Windows.Controls.DataGridTemplateColumn EventDetailColumn = new Microsoft.Windows.Controls.DataGridTemplateColumn();
        internal Microsoft.Windows.Controls.DataGridTemplateColumn EventDetailColumn2 = new Microsoft.Windows.Controls.DataGridTemplateColumn();
        internal Microsoft.Windows.Controls.DataGridTemplateColumn EventSnapshotColumn = new Microsoft.Windows.Controls.DataGridTemplateColumn();
        internal Microsoft.Windows.Controls.DataGridTemplateColumn EventPlaybackColumn = new Microsoft.Windows.Controls.DataGridTemplateColumn();
        /// <summary>
        /// borderEventTip shows lblEventTip, and btnCloseEventTip_Click is the only handler wired
        /// for it.
        /// </summary>
        internal Border borderEventTip = new Border();
        internal TextBlock lblEventTip = new TextBlock();
        internal Button btnCloseEventTip = new Button();
        /// <summary>
        /// LoadingPanel is a custom control. Here it is only constructed.
        /// </summary>
        internal LoadingPanel loadingPanel = new LoadingPanel();

        // popup: select group
        internal Popup popupSelectGroup = new Popup();
        /// <summary>
        /// RadioButtons without a GroupName exclude each other only when they share a parent panel.
        /// So whether rdoCurrentGroup and rdoNewGroup, and rdoVideoGroup and rdoAudioGroup, pair up
        /// depends on where they are placed.
        /// </summary>
        internal RadioButton rdoCurrentGroup = new RadioButton();
        internal TextBlock txtBlockSelectDevGroup = new TextBlock();
        internal ComboBox cbSelectGroup = new ComboBox();
        internal RadioButton rdoNewGroup = new RadioButton();
        internal TextBlock txtBlockNewDevGroup = new TextBlock();
        internal TextBox txtGroupName = new TextBox();
        internal TextBlock txtGroupNameAdorner = new TextBlock();
        internal RadioButton rdoVideoGroup = new RadioButton();
        internal TextBlock txtBlockVideoGroup = new TextBlock();
        internal RadioButton rdoAudioGroup = new RadioButton();
        internal TextBlock txtBlockAudioGroup = new TextBlock();
        internal Separator separatorGroup = new Separator();
        internal Grid gridLayoutBtns = new Grid();
        /// <summary>
        /// Unlike the main layout buttons, each of these thirteen ToggleButtons has its own
        /// handler, btnGroupLayout1_Click up to btnGroupLayoutMax_Click. btnGroupLayoutMax has no
        /// Image field.
        /// </summary>
        internal ToggleButton btnGroupLayout1 = new ToggleButton();
        internal Image grouplayout1image = new Image();
        internal ToggleButton btnGroupLayout4 = new ToggleButton();
        internal Image grouplayout4image = new Image();
        internal ToggleButton btnGroupLayout6 = new ToggleButton();
        internal Image grouplayout6image = new Image();
        internal ToggleButton btnGroupLayout9 = new ToggleButton();
        internal Image grouplayout9image = new Image();
        internal ToggleButton btnGroupLayout12 = new ToggleButton();
        internal Image grouplayout12image = new Image();
        internal ToggleButton btnGroupLayout16 = new ToggleButton();
        internal Image grouplayout16image = new Image();
        internal ToggleButton btnGroupLayout20 = new ToggleButton();
        internal Image grouplayout20image = new Image();
        internal ToggleButton btnGroupLayout24 = new ToggleButton();
        internal Image grouplayout24image = new Image();
        internal ToggleButton btnGroupLayout25 = new ToggleButton();
        internal Image grouplayout25image = new Image();
        internal ToggleButton btnGroupLayout32 = new ToggleButton();
        internal Image grouplayout32image = new Image();
        internal ToggleButton btnGroupLayout13 = new ToggleButton();
        internal Image grouplayout13image = new Image();
        internal ToggleButton btnGroupLayout8 = new ToggleButton();
        internal Image grouplayout8image = new Image();
        internal ToggleButton btnGroupLayoutMax = new ToggleButton();
        /// <summary>
        /// OK and Cancel for the select-group popup. The rename-group popup's OK and Cancel are
        /// also wired in InitGroupPopupLayout, not with the other setting popups.
        /// </summary>
        internal Button btnOkSelectGroup = new Button();
        internal Button btnCancelSelectGroup = new Button();

        // popup: record directory
        internal Popup popupRecordDir = new Popup();
        /// <summary>
        /// txtRecDir is wired through PreviewMouseLeftButtonUp. panelPartitionOverwrite gets no
        /// handlers or children here.
        /// </summary>
        internal TextBlock txtBlockDirectorySetting = new TextBlock();
        internal TextBlock txtBlockRecDir = new TextBlock();
        internal TextBox txtRecDir = new TextBox();
        internal TextBlock txtBlockOverwriteSetting = new TextBlock();
        internal StackPanel panelPartitionOverwrite = new StackPanel();
        internal Button btnOkRecDir = new Button();
        internal Button btnCancelRecDir = new Button();

        // popup: snapshot directory
        internal Popup popupSnapshotDir = new Popup();
        /// <summary>
        /// The snapshot folder popup. SnapshotContextMenu's second item, contextSnapshotPath_Click,
        /// is the other snapshot-path entry point.
        /// </summary>
        internal TextBlock txtBlockSnapshotDir = new TextBlock();
        internal TextBox txtSnapshotDir = new TextBox();
        internal Button btnOkSnapshotDir = new Button();
        internal Button btnCancelSnapshotDir = new Button();

        // popup: rename device
        internal Popup popupRenameDevice = new Popup();
        /// <summary>
        /// Device edit popup. txtReLogin and txtReModel are TextBlocks, so the login and model
        /// values are shown but cannot be typed into, unlike the name, address, port and user
        /// boxes.
        /// </summary>
        internal TextBlock txtBlockRename = new TextBlock();
        internal TextBox txtRename = new TextBox();
        internal TextBlock txtBlockReIp = new TextBlock();
        internal TextBox txtReIp = new TextBox();
        internal TextBlock txtBlockRePort = new TextBlock();
        internal TextBox txtRePort = new TextBox();
        internal TextBlock txtBlockReUser = new TextBlock();
        internal TextBox txtReUser = new TextBox();
        internal TextBlock txtBlockRePass = new TextBlock();
        /// <summary>
        /// A PasswordBox, read from code rather than bound.
        /// </summary>
        internal PasswordBox txtRePass = new PasswordBox();
        internal TextBlock txtBlockReLogin = new TextBlock();
        internal TextBlock txtReLogin = new TextBlock();
        internal Button btnUpdateLogin = new Button();
        internal TextBlock txtBlockReModel = new TextBlock();
        internal TextBlock txtReModel = new TextBlock();
        /// <summary>
        /// btnUpdateDevice runs contextUpdateDevice_Click, a handler that is not part of
        /// DeviceContextMenu's list.
        /// </summary>
        internal Button btnUpdateDevice = new Button();
        internal TextBlock txtBlockReInit = new TextBlock();
        /// <summary>
        /// chkMulticast is wired through Click, which fires only on user toggles, not when
        /// IsChecked is set from code.
        /// </summary>
        internal CheckBox chkMulticast = new CheckBox();
        internal TextBlock lblMulticast = new TextBlock();
        internal Button btnReinitialize = new Button();
        internal TextBlock lblReinitialize = new TextBlock();
        internal Button btnOkRename = new Button();
        internal Button btnCancelRename = new Button();

        // popup: update login
        internal Popup popupUpdateLogin = new Popup();
        /// <summary>
        /// Update-login popup with user and password fields and OK and Cancel. Its handlers are
        /// wired in InitSettingPopupLayout.
        /// </summary>
        internal TextBlock txtBlockUpdateUser = new TextBlock();
        internal TextBox txtUpdateUser = new TextBox();
        internal TextBlock txtBlockUpdatePass = new TextBlock();
        internal PasswordBox txtUpdatePass = new PasswordBox();
        internal Button btnOkUpdateLogin = new Button();
        internal Button btnCancelUpdateLogin = new Button();

        // popup: rename group
        internal Popup popupRenameGroup = new Popup();
        /// <summary>
        /// Rename-group popup: one text box plus OK and Cancel, wired in InitGroupPopupLayout.
        /// </summary>
        internal TextBlock txtBlockRenameGroup = new TextBlock();
        internal TextBox txtRenameGroup = new TextBox();
        internal Button btnOkRenameGroup = new Button();
        internal Button btnCancelRenameGroup = new Button();

        // popups: drag and drop
        internal Popup popupDragHelper = new Popup();
        /// <summary>
        /// popupDragHelper carries txtDraggedDevice and popupDragEventHelper carries
        /// txtDraggedEvent. popupDropZone holds grDrop, whose MouseLeave is wired in
        /// InitLivePopupLayout.
        /// </summary>
        internal TextBlock txtDraggedDevice = new TextBlock();
        internal Popup popupDragEventHelper = new Popup();
        internal TextBlock txtDraggedEvent = new TextBlock();
        internal Popup popupDropZone = new Popup();
        internal Grid grDrop = new Grid();

        // popups: live window
        internal Popup popupCloseLive = new Popup();
        /// <summary>
        /// grClose becomes the child of a local Border inside popupCloseLive. Because an element
        /// can have only one parent, building that tree a second time would fail.
        /// </summary>
        internal Grid grClose = new Grid();
        internal Popup popupLiveContext = new Popup();
        /// <summary>
        /// panelContextDVR and separatorContextDVR are fields placed first in the live context
        /// panel. The Max and Close entries built next to them are locals.
        /// </summary>
        internal StackPanel panelContextDVR = new StackPanel();
        internal Separator separatorContextDVR = new Separator();
        /// <summary>
        /// popupInitPB and txtInitPB get no handlers in these methods.
        /// </summary>
        internal Popup popupInitPB = new Popup();
        internal TextBlock txtInitPB = new TextBlock();

        // popup: login prompt
        internal Popup popupLoginPrompt = new Popup();
        /// <summary>
        /// Prompt with three choices, each with its own handler in InitMiscPopupLayout.
        /// </summary>
        internal TextBlock txtLoginPrompt = new TextBlock();
        internal Button btnPromptNow = new Button();
        internal Button btnPromptLater = new Button();
        internal Button btnPromptNever = new Button();

        // popup: LED
        internal Popup popupLedSlider = new Popup();
        /// <summary>
        /// LED popup: btnLedMin goes to btnLedMin_Click and btnLedPlus to btnLedMax_Click.
        /// sliderLed_ValueChanged also fires for values set from code. txtLed has no handler.
        /// </summary>
        internal Button btnLedMin = new Button();
        internal Slider sliderLed = new Slider();
        internal Button btnLedPlus = new Button();
        internal TextBox txtLed = new TextBox();

        // popup: plus menu
        internal Popup popupPlus = new Popup();
        /// <summary>
        /// Three menu buttons, each with its own handler, opened from imgPlus in the title bar.
        /// </summary>
        internal Button btnEventMonitor = new Button();
        internal Button btnHealthCheck = new Button();
        internal Button btnTriggerRules = new Button();

        // popup: more live layouts
        internal Popup popupPlusLive = new Popup();
        /// <summary>
        /// Eight more layout ToggleButtons. All use the same btnLayout_Click as the twelve on the
        /// left panel.
        /// </summary>
        internal ToggleButton btnLayout40 = new ToggleButton();
        internal Image layout40image = new Image();
        internal ToggleButton btnLayout60 = new ToggleButton();
        internal Image layout60image = new Image();
        internal ToggleButton btnLayout90 = new ToggleButton();
        internal Image layout90image = new Image();
        internal ToggleButton btnLayout160 = new ToggleButton();
        internal Image layout160image = new Image();
        internal ToggleButton btnLayout240 = new ToggleButton();
        internal Image layout240image = new Image();
        internal ToggleButton btnLayout36 = new ToggleButton();
        internal Image layout36image = new Image();
        internal ToggleButton btnLayout48 = new ToggleButton();
        internal Image layout48image = new Image();
        internal ToggleButton btnLayout64 = new ToggleButton();
        internal Image layout64image = new Image();
        /// <summary>
        /// btnLayoutSetup and btnCustomLayout have dedicated handlers rather than btnLayout_Click.
        /// </summary>
        internal Button btnLayoutSetup = new Button();
        internal Button btnCustomLayout = new Button();

        // popup: plugins
        internal Popup popupPlugin = new Popup();
        /// <summary>
        /// lbPlugin is filled in InitPluginLayout with thirteen ListBoxItems in field order,
        /// itemPluginNO first.
        /// </summary>
        internal TextBlock lblInstalledPlugin = new TextBlock();
        internal ListBox lbPlugin = new ListBox();
        /// <summary>
        /// itemPluginNO gets no Content from InitPluginLayout. Each of the other twelve items gets
        /// a row of one to three buttons.
        /// </summary>
        internal ListBoxItem itemPluginNO = new ListBoxItem();
        internal ListBoxItem itemPluginAC = new ListBoxItem();
        internal ListBoxItem itemPluginBA = new ListBoxItem();
        internal ListBoxItem itemPluginFD = new ListBoxItem();
        internal ListBoxItem itemPluginFR = new ListBoxItem();
        internal ListBoxItem itemPluginIVS = new ListBoxItem();
        internal ListBoxItem itemPluginLPR = new ListBoxItem();
        internal ListBoxItem itemPluginM = new ListBoxItem();
        internal ListBoxItem itemPluginMS = new ListBoxItem();
        internal ListBoxItem itemPluginOV = new ListBoxItem();
        internal ListBoxItem itemPluginPOS = new ListBoxItem();
        internal ListBoxItem itemPluginTL = new ListBoxItem();
        internal ListBoxItem itemPluginVF = new ListBoxItem();
        internal TextBlock lblAvalablePlugin = new TextBlock();
        /// <summary>
        /// Twelve buttons, one per item other than NO, all wired to btnPlugin_Click, which must use
        /// its sender to know which plugin was chosen.
        /// </summary>
        internal Button btnPluginAC = new Button();
        internal Button btnPluginBA = new Button();
        internal Button btnPluginFD = new Button();
        internal Button btnPluginFR = new Button();
        internal Button btnPluginIVS = new Button();
        internal Button btnPluginLPR = new Button();
        internal Button btnPluginM = new Button();
        internal Button btnPluginMS = new Button();
        internal Button btnPluginOV = new Button();
        internal Button btnPluginPOS = new Button();
        internal Button btnPluginTL = new Button();
        internal Button btnPluginVF = new Button();

        // popup: event snapshot
        internal Popup popupEvent = new Popup();
        /// <summary>
        /// imgEventSnapshot is an Image wired through MouseLeftButtonUp.
        /// </summary>
        internal Image imgEventSnapshot = new Image();

        // popup: DVR live
        internal Popup popupDVRLive = new Popup();
        /// <summary>
        /// rdoNetworkIndependent and rdoAllInOne are ToggleButtons despite the rdo prefix. Both
        /// share rdoDVRLive_Click.
        /// </summary>
        internal TextBlock txtDVRLive = new TextBlock();
        internal ToggleButton rdoNetworkIndependent = new ToggleButton();
        internal TextBlock txtNetworkIndependent = new TextBlock();
        internal ToggleButton rdoAllInOne = new ToggleButton();
        internal TextBlock txtAllInOne = new TextBlock();
        internal Button btnOKDVRLive = new Button();
        internal Button btnCancelDVRLive = new Button();

        // popup: record
        internal Popup popupRecord = new Popup();
        /// <summary>
        /// txtStrartRecSel and txtCbFolderGroup are TextBlocks with no handlers. btnStartRecSel and
        /// cbFolderGroup are the two that are wired.
        /// </summary>
        internal Button btnStartRecSel = new Button();
        internal TextBlock txtStrartRecSel = new TextBlock();
        internal ComboBox cbFolderGroup = new ComboBox();
        internal TextBlock txtCbFolderGroup = new TextBlock();

        // popup: HDD
        internal Popup popupHDD = new Popup();
        /// <summary>
        /// panelHDD is an empty StackPanel here. btnHDD_Click is the handler tied to the HDD
        /// button.
        /// </summary>
        internal StackPanel panelHDD = new StackPanel();

        // popup: PTZ admin
        internal Popup popupAdminPTZ = new Popup();
        /// <summary>
        /// Admin PTZ popup: spAdminPass holds the password box and login button, and spAdminPtzVer
        /// holds the checkbox and OK and Cancel.
        /// </summary>
        internal StackPanel spAdminPass = new StackPanel();
        internal PasswordBox txtAdminPtzPassword = new PasswordBox();
        internal Button btnAdminPtzLogin = new Button();
        internal StackPanel spAdminPtzVer = new StackPanel();
        internal CheckBox chkPtzVer = new CheckBox();
        internal Button btnAdminPtzOK = new Button();
        internal Button btnAdminPtzCancel = new Button();
        #endregion

        #region Layout Initialization
        /// <summary>
        /// Entry point for wiring the window: sets the self-reference, hooks five window events,
        /// then calls fifteen Init methods. It must run once, because a second run would add each
        /// handler again, so each event would call it twice.
        /// </summary>
        private void InitializeLayout()
        {
            // Must come before the subscriptions below, which go through VMS. If it ran later, VMS
            // would still be null and the next line would throw NullReferenceException.
            VMS = this;
            // Loaded fires after the window is laid out for display. Deactivated fires when it
            // loses foreground, StateChanged on minimize, maximize or restore, and LocationChanged
            // on each move.
            VMS.Loaded += MainWindow_Loaded;
            VMS.Deactivated += MainWindow_Deactivated;
            VMS.StateChanged += MainWindow_StateChanged;
            VMS.LocationChanged += MainWindow_LocationChanged;
            // Closing runs before the window closes, and its handler can stop the close by setting
            // e.Cancel to true.
            VMS.Closing += MainWindow_Closing;

            // Builds the four shared context menus and stores them in Resources before any area is
            // wired.
            InitContextMenus();
            // No control is wired by more than one of the Init calls below, so their order can
            // change. Each one must still run once, since several of them parent elements.
            InitLoginLayout();
            InitTitleLayout();
            InitLeftLayout();
            InitPTZLayout();
            InitLiveLayout();
            InitDeviceTableLayout();
            InitScannedDeviceLayout();
            InitUserLayout();
            InitEventLayout();
            InitGroupPopupLayout();
            InitSettingPopupLayout();
            InitLivePopupLayout();
            InitPluginLayout();
            InitMiscPopupLayout();
        }

        /// <summary>
        /// Stores four context menus in the window's Resources under string keys. Assigning through
        /// the indexer replaces any existing entry with the same key, and one menu instance per key
        /// is shared by everything that looks it up.
        /// </summary>
        private void InitContextMenus()
        {
            // Sixteen items in argument order: index 0 runs contextDeviceLive_Click and index 15
            // runs contextDeviceFirmware_Click. Reordering the arguments reorders the menu.
            Resources["DeviceContextMenu"] = CreateContextMenu(
                contextDeviceLive_Click,
                btnPlayback_Click,
                btnAddToLive_Click,
                btnAddToGroup_Click,
                contextDVRLive_Click,
                btnLocalPlayback_Click,
                btnBackup_Click,
                contextAlarmOut_Click,
                contextSetPTZ_Click,
                contextAddChannel_Click,
                contextRenameDevice_Click,
                contextDeleteDevice_Click,
                contextDevicePage_Click,
                contextRemoteDesktop_Click,
                contextDeviceConfig_Click,
                contextDeviceFirmware_Click);

            // Four items: live, edit, rename and delete group, in that order.
            Resources["GroupContextMenu"] = CreateContextMenu(
                contextLiveGroup_Click,
                contextEditGroup_Click,
                contextRenameGroup_Click,
                contextDeleteGroup_Click);

            // Three items, in the order user group, edit user group, delete user group.
            Resources["UserGroupContextMenu"] = CreateContextMenu(
                contextUserGroup_Click,
                contextEditUserGroup_Click,
                contextDeleteUserGroup_Click);

            // Item 0 reuses btnSnapshot_Click, the same handler as the PTZ panel's snapshot
            // button, so both paths take identical snapshots. Item 1 handles the snapshot path.
            Resources["SnapshotContextMenu"] = CreateContextMenu(
                btnSnapshot_Click,
                contextSnapshotPath_Click);
        }

        /// <summary>
        /// Login and tutorial wiring. grVMS's mouse handlers see mouse events bubbling up from any
        /// child that does not mark them handled. Buttons mark their own left-button release as
        /// handled, so clicks on buttons inside it do not reach grVMS_MouseLeftButtonUp.
        /// </summary>
        private void InitLoginLayout()
        {
            grVMS.MouseLeftButtonUp += grVMS_MouseLeftButtonUp;
            grVMS.MouseMove += grVMS_MouseMove;
            // Each left-button release on the tutorial image runs ChangeTutorImage. btnSkipTutor
            // has its own Click handler.
            tutorImage.MouseLeftButtonUp += ChangeTutorImage;
            btnSkipTutor.Click += btnSkipTutor_Click;
            imgMELBETRALogoLogin.MouseLeftButtonDown += imgMELBETRALogo_MouseLeftButtonDown;
            btnActVMS.Click += btnActivateVMS_Click;
            btnPlus.Click += BtnPlusAct_Click;
            txtLoginUsername.KeyDown += OnLoginKeyDown;
            txtLoginPassword.KeyDown += OnLoginKeyDown;
            // Besides the shared key handler, the password box runs
            // txtLoginPassword_GotKeyboardFocus whenever it receives keyboard focus, by mouse or
            // by Tab.
            txtLoginPassword.GotKeyboardFocus += txtLoginPassword_GotKeyboardFocus;
            chkAutoLogin.KeyDown += OnLoginKeyDown;
            btnLogin.Click += btnLogin_Click;
        }

        /// <summary>
        /// Title-bar wiring: the two show/hide toggles, logo, activation button, version text, full
        /// button and four image buttons.
        /// </summary>
        private void InitTitleLayout()
        {
            grTitle.MouseLeave += grTitle_MouseEnter;
            btnShowHideLeft.Click += btnShowHideLeft_Click;
            btnShowHideRight.Click += btnShowHideRight_Click;
            imgMELBETRALogo.MouseLeftButtonDown += imgMELBETRALogo_MouseLeftButtonDown;
            btnActivateVMS.Click += btnActivateVMS_Click;
            txtBlockNewVersion.MouseLeftButtonUp += txtBlockNewVersion_MouseLeftButtonUp;
            btnFull.Click += BtnFull_Click;
            // Image buttons react to MouseLeftButtonUp over the image. Since an Image does not
            // capture the mouse, a press elsewhere and a release on the image still fires.
            imgPlus.MouseLeftButtonUp += plus_Click;
            imgPlugin.MouseLeftButtonUp += plugin_Click;
            imgConfig.MouseLeftButtonUp += config_Click;
            imgFullScreen.MouseLeftButtonUp += fullscreen_Click;
        }

        /// <summary>
        /// Left-panel wiring: the upgrade button, the extra-layouts image, the twelve layout
        /// toggles and the language controls.
        /// </summary>
        private void InitLeftLayout()
        {
            btnUpgradeCMS.Click += btnUpgradeCMS_Click;
            imgPlusLive.MouseLeftButtonUp += plusLive_Click;

            // The array order is only the order of subscription and does not affect where the
            // buttons appear. For example btnLayout13 and btnLayout8 are listed last.
            foreach (ToggleButton layoutButton in new ToggleButton[] { btnLayout1, btnLayout4, btnLayout6, btnLayout9, btnLayout12, btnLayout16, btnLayout20, btnLayout24, btnLayout25, btnLayout32, btnLayout13, btnLayout8 })
                layoutButton.Click += btnLayout_Click;

            cbLanguage.SelectionChanged += cbLanguage_SelectionChanged;
            btnAddLanguage.Click += btnAddLanguage_Click;
        }

        /// <summary>
        /// PTZ wiring. Direction buttons use paired press and release handlers, sliders use value
        /// and drag events, and the remaining buttons use Click.
        /// </summary>
        private void InitPTZLayout()
        {
            cbRes.SelectionChanged += cbRes_SelectionChanged;
            btnAlarm.Click += btnAlarm_Click;
            btnAudio.Click += btnAudio_Click;
            btnMic.Click += btnMic_Click;
            btnLed.Click += btnLed_Click;
            btnSnapshot.Click += btnSnapshot_Click;

            // Preview events are needed because a Button handles its own left press to raise Click
            // and marks it handled, so a plain MouseDown handler would not see left clicks.
            // Because the Button captures the mouse during that press, the release normally still
            // reaches ptzStop.
            btnPTZ_1.PreviewMouseDown += ptzUpLeft;
            btnPTZ_1.PreviewMouseUp += ptzStop;
            btnPTZ_2.PreviewMouseDown += ptzUp;
            btnPTZ_2.PreviewMouseUp += ptzStop;
            btnPTZ_3.PreviewMouseDown += ptzUpRight;
            btnPTZ_3.PreviewMouseUp += ptzStop;
            btnPTZ_4.PreviewMouseDown += ptzLeft;
            btnPTZ_4.PreviewMouseUp += ptzStop;
            // Auto pan and OSD are single actions with no matching stop handler.
            btnPTZ_5.PreviewMouseDown += ptzAutoPan;
            btnPTZ_OSD.PreviewMouseDown += ptzOsdMenu;
            btnPTZ_6.PreviewMouseDown += ptzRight;
            btnPTZ_6.PreviewMouseUp += ptzStop;
            btnPTZ_7.PreviewMouseDown += ptzDownLeft;
            btnPTZ_7.PreviewMouseUp += ptzStop;
            btnPTZ_8.PreviewMouseDown += ptzDown;
            btnPTZ_8.PreviewMouseUp += ptzStop;
            btnPTZ_9.PreviewMouseDown += ptzDownRight;
            btnPTZ_9.PreviewMouseUp += ptzStop;

            // ValueChanged reports every change, whether by drag, click on the track, keyboard or
            // code.
            sliderTilt.ValueChanged += sliderTilt_ValueChanged;
            // DragStarted and DragCompleted are routed events raised by the Thumb inside the
            // Slider's template. Slider has no CLR events for them, so they are caught by
            // AddHandler as they bubble to the slider.
            sliderTilt.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(sliderTilt_DragStarted));
            sliderTilt.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(sliderTilt_DragCompleted));
            sliderPan.ValueChanged += sliderPan_ValueChanged;
            sliderPan.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(sliderPan_DragStarted));
            sliderPan.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(sliderPan_DragCompleted));

            btnPtzVersionChg.Click += btnPtzVersionChg_Click;
            cbPreset.SelectionChanged += cbPreset_SelectionChanged;
            btnHotPoint.Click += btnHotPoint_Click;
            btnDPTZ.Click += btnDPTZ_Click;
            btnDevicePage.Click += btnDevicePage_Click;
            btnRemoteDesktop.Click += btnRemoteDesktop_Click;
            btnFocusNear.Click += btnFocusNear_Click;
            btnZoomIn.Click += btnZoomIn_Click;
            btnZoomMax.Click += btnZoomMax_Click;
            btnFocusFar.Click += btnFocusFar_Click;
            btnZoomOut.Click += btnZoomOut_Click;
            btnZoomMin.Click += btnZoomMin_Click;
            btnAutoFocus.Click += btnAutoFocus_Click;
            btnSmartZoom.Click += btnSmartZoom_Click;
            btnAutoTracking.Click += btnAutoTracking_Click;
            btnEZUM.Click += btnEZUM_Click;
        }

        /// <summary>
        /// Live-view wiring. The remove-all Image reacts on left-button release, and lbLive reports
        /// selection changes.
        /// </summary>
        private void InitLiveLayout()
        {
            btnRemoveAllFromLive.MouseLeftButtonUp += btnRemoveAllFromLive_Click;
            lbLive.SelectionChanged += lbLive_SelectionChanged;
        }

        /// <summary>
        /// Device-tab wiring: tab switching, device grid mouse input, paging, search, the record
        /// and playback toolbar, and the group panel.
        /// </summary>
        private void InitDeviceTableLayout()
        {
            tabsDevices.SelectionChanged += tabControl_SelectionChanged;
            lblDevice.MouseLeftButtonDown += tabDeviceTable_Clicked;

            dgDeviceTable.Loaded += dgDeviceTable_Loaded;
            // The Preview handlers run before the DataGrid acts on the press, so they can inspect
            // or stop it before the row selection changes. The right-button one runs before a
            // context menu opens.
            dgDeviceTable.PreviewMouseLeftButtonDown += dgDeviceTable_PreviewMouseLeftButtonDown;
            dgDeviceTable.PreviewMouseRightButtonDown += dgDeviceTable_PreviewMouseRightButtonDown;

            btnFirstPage.Click += btnFirstPage_Click;
            btnPrevPage.Click += btnPrevPage_Click;
            // Both page boxes use KeyUp, so the page number is read after the key has been applied
            // to the text.
            txtPage.KeyUp += txtPage_KeyUp;
            btnNextPage.Click += btnNextPage_Click;
            btnLastPage.Click += btnLastPage_Click;
            btnHDD.Click += btnHDD_Click;
            // The search box reads keys on KeyDown, before the typed character enters the text.
            txtSearchDevice.KeyDown += OnSearchBoxKeyDown;
            btnSearchDevice.Click += btnSearchDevice_Click;
            btnClearSearch.Click += btnClearSearch_Click;
            btnRefreshStatus.Click += btnRefreshStatus_Click;

            // Toolbar handlers. Four of them also serve DeviceContextMenu items, as set up in
            // InitContextMenus.
            btnRecordSetting.Click += btnRecordSetting_Click;
            btnRecord.Click += btnRecord_Click;
            btnStopRecord.Click += btnStopRecord_Click;
            btnLocalPlayback.Click += btnLocalPlayback_Click;
            btnBackup.Click += btnBackup_Click;
            btnAddToGroup.Click += btnAddToGroup_Click;
            btnAddToLive.Click += btnAddToLive_Click;
            btnEEPlayback.Click += btnEEPlayback_Click;
            btnAddNewDevice.Click += btnAddNewDevice_Click;

            grDeviceGroup.MouseLeave += grDeviceGroup_MouseLeave;
            btnGroupBack.Click += btnGroupBack_Click;
        }

        /// <summary>
        /// Scanned-device wiring. tabScannedDevice_SizeChanged runs whenever the tab's size
        /// changes, including its first layout.
        /// </summary>
        private void InitScannedDeviceLayout()
        {
            tabScannedDevice.SizeChanged += tabScannedDevice_SizeChanged;
            lblScanDevice.MouseLeftButtonDown += tabScannedDevice_Clicked;
            btnExpand.MouseLeftButtonUp += btnExpand_Click;
            btnCollapse.MouseLeftButtonUp += btnCollapse_Click;

            dgScannedDevice.Loaded += dgScannedDevice_Loaded;
            dgScannedDevice.PreviewMouseLeftButtonDown += dgScannedDevice_PreviewMouseLeftButtonDown;
            // BeginningEdit can veto an edit and RowEditEnding runs before the row's change is
            // kept or discarded. Together they bracket each row edit.
            dgScannedDevice.BeginningEdit += dgScannedDevice_BeginningEdit;
            dgScannedDevice.RowEditEnding += dgScannedDevice_RowEditEnding;
            dgScannedDevice.SelectionChanged += dgScannedDevice_SelectionChanged;

            txtDeviceName.KeyUp += txtDeviceName_KeyUp;
            // Four address fields share txtAddress_KeyUp, and only the IP box also reacts to the
            // mouse entering and leaving it.
            txtIPAddress.KeyUp += txtAddress_KeyUp;
            txtIPAddress.MouseEnter += txtAddress_MouseEnter;
            txtIPAddress.MouseLeave += txtAddress_MouseLeave;
            txtPort.KeyUp += txtAddress_KeyUp;
            txtSubnetMask.KeyUp += txtAddress_KeyUp;
            txtGateway.KeyUp += txtAddress_KeyUp;
            txtPassword.GotKeyboardFocus += txtPassword_GotKeyboardFocus;
            txtPassword.KeyUp += txtPassword_KeyUp;
            btnEditIp.Click += btnEditIp_Click;
            btnAddManually.Click += btnAddManually_Click;
            btnRescan.Click += btnRescan_Click;
            btnEZ.Click += btnEZ_Click;
            btnAddScanned.Click += btnAddScanned_Click;
            txtDevicePrefix.KeyUp += txtDevicePrefix_KeyUp;
        }

        /// <summary>
        /// User-tab wiring: group back, add group, add user, user selection, and the permission
        /// pager.
        /// </summary>
        private void InitUserLayout()
        {
            btnUserGroupBack.Click += btnUserGroupBack_Click;
            btnAddUserGroup.Click += btnAddUserGroup_Click;
            btnAddUser.Click += btnAddUser_Click;
            dgUser.SelectionChanged += dgUser_SelectionChanged;

            btnFirstPagePerm.Click += btnFirstPagePerm_Click;
            btnPrevPagePerm.Click += btnPrevPagePerm_Click;
            txtPagePerm.KeyUp += txtPagePerm_KeyUp;
            btnNextPagePerm.Click += btnNextPagePerm_Click;
            btnLastPagePerm.Click += btnLastPagePerm_Click;
        }

        /// <summary>
        /// Event-tab wiring: press and release on dgEvent through Preview events, and closing the
        /// event tip.
        /// </summary>
        private void InitEventLayout()
        {
            dgEvent.PreviewMouseLeftButtonDown += dgEvent_PreviewMouseLeftButtonDown;
            dgEvent.PreviewMouseLeftButtonUp += dgEvent_PreviewMouseLeftButtonUp;
            btnCloseEventTip.Click += btnCloseEventTip_Click;
        }

        /// <summary>
        /// Wires the select-group popup: the two group-choice radios, the group combo, the video
        /// and audio radios, thirteen layout toggles and OK and Cancel, plus the rename-group OK
        /// and Cancel.
        /// </summary>
        private void InitGroupPopupLayout()
        {
            rdoCurrentGroup.Click += rdoCurrentGroup_Click;
            cbSelectGroup.SelectionChanged += cbSelectGroup_SelectionChanged;
            rdoNewGroup.Click += rdoNewGroup_Click;
            rdoVideoGroup.Click += rdoVideoGroup_Click;
            rdoAudioGroup.Click += rdoAudioGroup_Click;

            btnGroupLayout1.Click += btnGroupLayout1_Click;
            btnGroupLayout4.Click += btnGroupLayout4_Click;
            btnGroupLayout6.Click += btnGroupLayout6_Click;
            btnGroupLayout9.Click += btnGroupLayout9_Click;
            btnGroupLayout12.Click += btnGroupLayout12_Click;
            btnGroupLayout16.Click += btnGroupLayout16_Click;
            btnGroupLayout20.Click += btnGroupLayout20_Click;
            btnGroupLayout24.Click += btnGroupLayout24_Click;
            btnGroupLayout25.Click += btnGroupLayout25_Click;
            btnGroupLayout32.Click += btnGroupLayout32_Click;
            btnGroupLayout13.Click += btnGroupLayout13_Click;
            btnGroupLayout8.Click += btnGroupLayout8_Click;
            btnGroupLayoutMax.Click += btnGroupLayoutMax_Click;

            btnOkSelectGroup.Click += btnOkSelectGroup_Click;
            btnCancelSelectGroup.Click += btnCancelSelectGroup_Click;

            btnOkRenameGroup.Click += btnOkRenameGroup_Click;
            btnCancelRenameGroup.Click += btnCancelRenameGroup_Click;
        }

        /// <summary>
        /// Record folder, snapshot folder, device edit and update-login popups.
        /// </summary>
        private void InitSettingPopupLayout()
        {
            // PreviewMouseLeftButtonUp is used because a TextBox handles its own mouse button
            // events for caret and selection and marks them handled, so a plain MouseLeftButtonUp
            // handler would not be called.
            txtRecDir.PreviewMouseLeftButtonUp += txtRecDir_MouseLeftButtonUp;
            btnOkRecDir.Click += btnOkRecDir_Click;
            btnCancelRecDir.Click += btnCancelRecDir_Click;

            txtSnapshotDir.PreviewMouseLeftButtonUp += txtSnapshotDir_MouseLeftButtonUp;
            btnOkSnapshotDir.Click += btnOkSnapshotDir_Click;
            btnCancelSnapshotDir.Click += btnCancelSnapshotDir_Click;

            btnUpdateLogin.Click += btnUpdateLogin_Click;
            btnUpdateDevice.Click += contextUpdateDevice_Click;
            chkMulticast.Click += chkMulticast_Click;
            btnReinitialize.Click += btnReinitialize_Click;
            btnOkRename.Click += btnOkRename_Click;
            btnCancelRename.Click += btnCancelRename_Click;

            btnOkUpdateLogin.Click += btnOkUpdateLogin_Click;
            btnCancelUpdateLogin.Click += btnCancelUpdateLogin_Click;
        }

        /// <summary>
        /// Builds three popup trees in code: the close-live border, the live context panel and the
        /// border of the more-layouts popup. It also wires the drop zone and the eight extra layout
        /// buttons.
        /// </summary>
        private void InitLivePopupLayout()
        {
            grDrop.MouseLeave += grDrop_MouseLeave;

            // close live window
            Border closeBorder = new Border();
            // Left release, right release and leaving grClose all call close_MouseLeave.
            closeBorder.MouseLeftButtonUp += close_MouseLeave;
            closeBorder.MouseRightButtonUp += close_MouseLeave;
            grClose.MouseLeave += close_MouseLeave;
            // Parents grClose to the new Border. Repeating this with a second Border would throw,
            // because grClose would already have a parent.
            closeBorder.Child = grClose;
            popupCloseLive.Child = closeBorder;

            // live window context
            panelContextDVR.MouseEnter += contextLive_MouseEnter;
            panelContextDVR.MouseLeave += contextLive_MouseLeave;
            panelContextDVR.MouseLeftButtonUp += contextLiveDVR_MouseLeftButtonUp;

            // contextLiveMax and contextLiveClose are locals, reachable only through
            // contextPanel.Children once the method returns. All three entries share
            // contextLive_MouseEnter and contextLive_MouseLeave, so those handlers must use their
            // sender.
            StackPanel contextLiveMax = new StackPanel();
            contextLiveMax.MouseEnter += contextLive_MouseEnter;
            contextLiveMax.MouseLeave += contextLive_MouseLeave;
            contextLiveMax.MouseLeftButtonUp += contextLiveMax_MouseLeftButtonUp;

            StackPanel contextLiveClose = new StackPanel();
            contextLiveClose.MouseEnter += contextLive_MouseEnter;
            contextLiveClose.MouseLeave += contextLive_MouseLeave;
            contextLiveClose.MouseLeftButtonUp += contextLiveClose_MouseLeftButtonUp;

            StackPanel contextPanel = new StackPanel();
            // Child order is DVR entry, separator, Max, Close. Index 1 is the separator, not a
            // selectable entry.
            contextPanel.Children.Add(panelContextDVR);
            contextPanel.Children.Add(separatorContextDVR);
            contextPanel.Children.Add(contextLiveMax);
            contextPanel.Children.Add(contextLiveClose);
            popupLiveContext.Child = contextPanel;

            // more live layouts
            Border plusLiveBorder = new Border();
            // The border is local and reachable only as popupPlusLive.Child. Its MouseLeave runs
            // borderPlusLive_MouseLeave.
            plusLiveBorder.MouseLeave += borderPlusLive_MouseLeave;
            popupPlusLive.Child = plusLiveBorder;

            // These eight join the twelve left-panel toggles on btnLayout_Click.
            foreach (ToggleButton layoutButton in new ToggleButton[] { btnLayout40, btnLayout60, btnLayout90, btnLayout160, btnLayout240, btnLayout36, btnLayout48, btnLayout64 })
                layoutButton.Click += btnLayout_Click;

            // The setup and custom layout buttons in the same popup use their own handlers.
            btnLayoutSetup.Click += btnLayoutSetup_Click;
            btnCustomLayout.Click += btnCustomLayout_Click;
        }

        /// <summary>
        /// Fills each plugin list item with a row of action buttons, adds thirteen items to
        /// lbPlugin, and wires the twelve plugin buttons.
        /// </summary>
        private void InitPluginLayout()
        {
            // Each call yields one button per handler, left to right. For example itemPluginAC
            // gets one button running btnPluginOpen_Click.
            itemPluginAC.Content = CreateButtonPanel(btnPluginOpen_Click);
            itemPluginBA.Content = CreateButtonPanel(btnPluginSetup_Click);
            itemPluginFD.Content = CreateButtonPanel(btnPluginOpen_Click, btnPluginSetup_Click);
            itemPluginFR.Content = CreateButtonPanel(btnPluginOpen_Click, btnPluginSetup_Click);
            itemPluginIVS.Content = CreateButtonPanel(btnPluginOpen_Click);
            itemPluginLPR.Content = CreateButtonPanel(btnPluginOpen_Click);
            itemPluginM.Content = CreateButtonPanel(btnPluginOpen_Click, btnPluginSetup_Click);
            itemPluginMS.Content = CreateButtonPanel(btnPluginOpen_Click);
            // itemPluginOV gets three buttons in order: live, stat and setup. itemPluginVF, two
            // lines below, gets two: live and setup.
            itemPluginOV.Content = CreateButtonPanel(btnPluginLive_Click, btnPluginStat_Click, btnPluginSetup_Click);
            itemPluginPOS.Content = CreateButtonPanel(btnPluginOpen_Click);
            itemPluginTL.Content = CreateButtonPanel(btnPluginOpen_Click);
            itemPluginVF.Content = CreateButtonPanel(btnPluginLive_Click, btnPluginSetup_Click);

            // Items are added in array order, so itemPluginNO is at index 0 and itemPluginVF at
            // index 12. Adding an item that already has a parent would throw, so this must run
            // once.
            foreach (ListBoxItem pluginItem in new ListBoxItem[] { itemPluginNO, itemPluginAC, itemPluginBA, itemPluginFD, itemPluginFR, itemPluginIVS, itemPluginLPR, itemPluginM, itemPluginMS, itemPluginOV, itemPluginPOS, itemPluginTL, itemPluginVF })
                lbPlugin.Items.Add(pluginItem);

            // All twelve share btnPlugin_Click, which must tell the plugins apart by sender.
            foreach (Button pluginButton in new Button[] { btnPluginAC, btnPluginBA, btnPluginFD, btnPluginFR, btnPluginIVS, btnPluginLPR, btnPluginM, btnPluginMS, btnPluginOV, btnPluginPOS, btnPluginTL, btnPluginVF })
                pluginButton.Click += btnPlugin_Click;
        }

        /// <summary>
        /// Wires the remaining popups: login prompt, LED, plus menu, event snapshot, DVR live,
        /// record and PTZ admin.
        /// </summary>
        private void InitMiscPopupLayout()
        {
            btnPromptNow.Click += btnPromptNow_Click;
            btnPromptLater.Click += btnPromptLater_Click;
            btnPromptNever.Click += btnPromptNever_Click;

            btnLedMin.Click += btnLedMin_Click;
            sliderLed.ValueChanged += sliderLed_ValueChanged;
            btnLedPlus.Click += btnLedMax_Click;

            btnEventMonitor.Click += btnEventMonitor_Click;
            btnHealthCheck.Click += btnHealthCheck_Click;
            btnTriggerRules.Click += btnTriggerRules_Click;

            imgEventSnapshot.MouseLeftButtonUp += imageEventSnapshot_MouseLeftButtonUp;

            // Both ToggleButtons go to rdoDVRLive_Click. Unlike RadioButtons, ToggleButtons have
            // no GroupName, so any mutual exclusion between them has to be set in that handler.
            rdoNetworkIndependent.Click += rdoDVRLive_Click;
            rdoAllInOne.Click += rdoDVRLive_Click;
            btnOKDVRLive.Click += btnOKDVRLive_Click;
            btnCancelDVRLive.Click += btnCancelDVRLive_Click;

            btnStartRecSel.Click += btnStartRecSel_Click;
            cbFolderGroup.SelectionChanged += cbFolderGroup_SelectionChanged;

            btnAdminPtzLogin.Click += btnAdminPtzLogin_Click;
            // Checked and Unchecked fire whenever IsChecked changes, including when it is set from
            // code, unlike Click, which fires only on a user toggle.
            chkPtzVer.Checked += chkPtzVer_Checked;
            chkPtzVer.Unchecked += chkPtzVer_Unchecked;
            btnAdminPtzOK.Click += btnAdminPtzOK_Click;
            btnAdminPtzCancel.Click += btnAdminPtzCancel_Click;
        }

        /// <summary>
        /// Returns a new menu with one MenuItem per handler, in argument order, each raising only
        /// its own handler with the MenuItem as sender. Two handlers give two items, and an empty
        /// list gives an empty menu. No headers are set here.
        /// </summary>
        private static ContextMenu CreateContextMenu(params RoutedEventHandler[] handlers)
        {
            ContextMenu menu = new ContextMenu();
            foreach (RoutedEventHandler handler in handlers)
            {
                MenuItem item = new MenuItem();
                // Each item is subscribed to exactly one handler, so the menu position decides
                // which code runs.
                item.Click += handler;
                menu.Items.Add(item);
            }
            return menu;
        }

        /// <summary>
        /// Returns a horizontal StackPanel holding one new Button per handler, left to right, each
        /// wired to its own handler. Three handlers, as for itemPluginOV, give three buttons, and
        /// zero give an empty panel.
        /// </summary>
        private static StackPanel CreateButtonPanel(params RoutedEventHandler[] handlers)
        {
            StackPanel panel = new StackPanel();
            // StackPanel stacks vertically by default, so this makes the buttons sit side by side.
            panel.Orientation = Orientation.Horizontal;
            foreach (RoutedEventHandler handler in handlers)
            {
                Button button = new Button();
                button.Click += handler;
                panel.Children.Add(button);
            }
            return panel;
        }
        #endregion
    }
}
