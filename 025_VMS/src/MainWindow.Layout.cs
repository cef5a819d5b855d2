using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DataGridColumn = System.Windows.Controls.DataGridColumn;
using DataGridLength = System.Windows.Controls.DataGridLength;
using DataGridTemplateColumn = Microsoft.Windows.Controls.DataGridTemplateColumn;
using DataGridTextColumn = Microsoft.Windows.Controls.DataGridTextColumn;
using ToolkitDataGrid = Microsoft.Windows.Controls.DataGrid;

namespace VMS
{
    /// <summary>
    /// The window's tree: the fields that InitializeLayout wires, composed into the login and tutorial covers, the title
    /// bar, the left panel (layouts, PTZ, language), the live area, the right panel (devices, scan, users, events,
    /// groups) and the popups; the grids' columns and their bindings; the captions of the language file.
    /// </summary>
    public partial class MainWindow
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The captions of the wall's close corner and of its menu's entries (MW:&lt;field&gt;).
        /// </summary>
        private readonly TextBlock txtCloseLive = new TextBlock(), txtContextDVR = new TextBlock(), txtContextMax = new TextBlock(),
            txtContextClose = new TextBlock();

        /// <summary>
        /// ComposeLayout and ComposeColumns use the fields InitializeLayout creates, so it runs
        /// first.
        /// </summary>
        public MainWindow()
        {
            InitializeLayout();
            ComposeLayout();
            ComposeColumns();
        }

        private void ComposeLayout()
        {
            Title = "CMS";
            Width = 1280;
            Height = 800;
            Content = grVMS;
            // The art the product's files lack: one blank placeholder, which is also what a click on an image hits.
            BitmapImage blank = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/blank.png"));
            // Every private instance Image field gets 24 by 24 and the placeholder, except
            // tutorImage and imgEventSnapshot, which keep their own size and source. A new Image
            // field is covered without being listed here.
            foreach (FieldInfo field in typeof(MainWindow).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                Image image = field.GetValue(this) as Image;
                if (image != null && field.Name != "tutorImage" && field.Name != "imgEventSnapshot")
                {
                    image.Width = 24;
                    image.Height = 24;
                    image.Source = blank;
                }
            }
            // A panel with a mouse handler (grVMS through the main area, the title, the groups) takes the pointer where
            // it draws nothing only with a background.
            grBackground.Background = grTitle.Background = grDeviceGroup.Background = Brushes.White;

            // the covers: login, the tutorial over it (shown first), busy
            acVMS.Content = grBackground;
            // The skip button sits at the tutorial picture's top right, sharing its cell.
            btnSkipTutor.HorizontalAlignment = HorizontalAlignment.Right;
            btnSkipTutor.VerticalAlignment = VerticalAlignment.Top;
            panelTutorMask.Child = G(tutorImage, btnSkipTutor);
            btnPlus.Content = tbPlus;
            borderLoginBox.Child = Form(new Grid(), lblLoginUsername, txtLoginUsername, lblLoginPassword, txtLoginPassword,
                chkAutoLogin, lblDefaultUser, btnLogin);
            panelLoginMask.Child = V(imgMELBETRALogoLogin, txtBlockVMSLogin, H(btnActVMS, btnPlus), borderLoginBox);
            // Opaque, so the covers hide what lies under them.
            panelLoginMask.Background = panelTutorMask.Background = Brushes.White;
            panelTutorMask.Visibility = Visibility.Collapsed;
            // Later children of a cell draw over earlier ones: the application, then login, the
            // tutorial over login, and the busy panel over both.
            grVMS.Children.Add(acVMS);
            grVMS.Children.Add(panelLoginMask);
            grVMS.Children.Add(panelTutorMask);
            grVMS.Children.Add(loadingPanel);
            grVMS.Children.Add(m_RecordServer);

            // title bar
            grBackground.RowDefinitions.Add(rowTitle);
            grBackground.RowDefinitions.Add(rowContent);
            // The title row fits its content; the content row keeps its default star and fills the
            // rest.
            rowTitle.Height = GridLength.Auto;
            Place(grBackground, grTitle, 0, 0);
            Place(grBackground, grContent, 1, 0);
            btnFull.Content = tbFull;
            grTitleBar.ColumnDefinitions.Add(colLogo);
            grTitleBar.ColumnDefinitions.Add(colPlugin);
            // The third column fits the show and hide buttons; colPlugin keeps its default star
            // and fills.
            grTitleBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            colLogo.Width = GridLength.Auto;
            Place(grTitleBar, H(imgMELBETRALogo, txtBlockVMS, btnActivateVMS, txtBlockNewVersion), 0, 0);
            Place(grTitleBar, H(txtBlockCurrentLive, txtBlockUserInfo, btnFull, imgPlus, imgPlugin, imgConfig, imgFullScreen), 0, 1);
            grTitleButton.Children.Add(H(btnShowHideLeft, btnShowHideRight));
            Place(grTitleBar, grTitleButton, 0, 2);
            crTitleLine.Height = 2;
            crTitleLine.Background = Brushes.Gray;
            // A star of -1 stretches no row; both fit their content.
            Rows(grTitle, -1, grTitleBar, crTitleLine);

            // content columns
            foreach (ColumnDefinition column in new[] { Leftt, Space1, Middle, Space2, Right })
                grContent.ColumnDefinitions.Add(column);
            // Left 260 and right 440 are fixed with 4-pixel gaps; Middle keeps its default star
            // and takes the rest. At width 1280: 1280 - 260 - 4 - 4 - 440 = 572 for the live area,
            // less the window frame.
            Leftt.Width = new GridLength(260);
            Space1.Width = Space2.Width = new GridLength(4);
            Right.Width = new GridLength(440);
            Place(grContent, grLeft, 0, 0);
            Place(grContent, grMiddle, 0, 2);
            Place(grContent, grRight, 0, 4);

            // left side: upgrade, layouts, PTZ, language
            btnUpgradeCMS.Content = upgradeimage;
            grUpgrade.Children.Add(btnUpgradeCMS);
            imgPlusLive.HorizontalAlignment = HorizontalAlignment.Right;
            borderLayoutTitle.Child = layoutTitle;
            grLayoutTitle.Children.Add(borderLayoutTitle);
            grLayoutTitle.Children.Add(imgPlusLive);
            Contents(btnLayout1, layout1image, btnLayout4, layout4image, btnLayout6, layout6image, btnLayout9, layout9image,
                btnLayout12, layout12image, btnLayout16, layout16image, btnLayout20, layout20image, btnLayout24, layout24image,
                btnLayout25, layout25image, btnLayout32, layout32image, btnLayout13, layout13image, btnLayout8, layout8image,
                btnLayout40, layout40image, btnLayout60, layout60image, btnLayout90, layout90image, btnLayout160, layout160image,
                btnLayout240, layout240image, btnLayout36, layout36image, btnLayout48, layout48image, btnLayout64, layout64image);
            // Only the first twelve layouts are tiled here, four to a row in three rows; the
            // others go in popupPlusLive.
            borderLayoutButtons.Child = Tiles(grLayoutButton, 4, btnLayout1, btnLayout4, btnLayout6, btnLayout9, btnLayout12,
                btnLayout16, btnLayout20, btnLayout24, btnLayout25, btnLayout32, btnLayout13, btnLayout8);
            Rows(grLayout, -1, grLayoutTitle, borderLayoutButtons, grLayoutPlus);

            Contents(btnAlarm, alarmimage, btnAudio, audioimage, btnMic, micimage, btnLed, ledimage, btnSnapshot, snapshotimage,
                btnHotPoint, hotpointimage, btnDPTZ, dptzimage, btnDevicePage, pageimage, btnRemoteDesktop, remotedesktop,
                btnFocusNear, focusnearimage, btnZoomIn, zoominimage, btnZoomMax, zoommaximage, btnFocusFar, focusfarimage,
                btnZoomOut, zoomoutimage, btnZoomMin, zoomminimage, btnAutoFocus, autofocusimage, btnSmartZoom, smartzoomimage,
                btnAutoTracking, autotrackingimage, btnEZUM, ezum);
            borderPTZTitle.Child = ptzCameraName;
            grPTZTitle.Children.Add(borderPTZTitle);
            // A 3 by 3 pad; the centre cell stacks btnPTZ_5 and btnPTZ_OSD.
            Tiles(grPTZCircle, 3, btnPTZ_1, btnPTZ_2, btnPTZ_3, btnPTZ_4, G(btnPTZ_5, btnPTZ_OSD), btnPTZ_6, btnPTZ_7, btnPTZ_8, btnPTZ_9);
            sliderTilt.Orientation = Orientation.Vertical;
            bdrPtzVersionChg.Child = btnPtzVersionChg;
            // The text block lies over the combo box; without this it would take the clicks meant
            // for the box.
            cbPresetText.IsHitTestVisible = false;
            grPreset.Children.Add(cbPreset);
            grPreset.Children.Add(cbPresetText);
            // Every row fits its content.
            Rows(grPTZCtrl, -1, H(cbRes, btnAlarm, btnAudio, btnMic, btnLed, btnSnapshot), Cols(new Grid(), 0, grPTZCircle, sliderTilt),
                sliderPan, bdrPtzVersionChg, grPreset);
            foreach (string res in new[] { "High", "Medium", "Low" })
                cbRes.Items.Add(res);
            // Added after Rows, so it lies above the controls and spans the rows made so far as a
            // half-transparent grey cover; a row added later would fall outside the span.
            grPTZCtrl.Children.Add(grDPTZOccupy);
            Grid.SetRowSpan(grDPTZOccupy, grPTZCtrl.RowDefinitions.Count);
            grDPTZOccupy.Background = new SolidColorBrush(Color.FromArgb(0x80, 0x80, 0x80, 0x80));
            grDPTZOccupy.Visibility = Visibility.Collapsed;
            Rows(grPTZcontrolbtn, -1, H(btnHotPoint, btnDPTZ, btnDevicePage, btnRemoteDesktop), Tiles(new Grid(), 3, btnFocusNear,
                btnZoomIn, btnZoomMax, btnFocusFar, btnZoomOut, btnZoomMin, btnAutoFocus, btnSmartZoom, btnAutoTracking));
            Rows(grPTZControl, -1, grPTZCtrl, grPTZcontrolbtn, H(borderJoystick, btnEZUM));
            borderPTZButtons.Child = grPTZControl;
            Rows(grPTZ, -1, grPTZTitle, borderPTZButtons);
            Cols(grLanguage, 1, txtBlockLanguage, cbLanguage, btnAddLanguage);
            Rows(grLeft, -1, grUpgrade, grLayout, grPTZ, grLanguage);

            // middle: the live list (the live pictures are the walls' own windows) and room for the playback timeline
            grMiddle.RowDefinitions.Add(MiddleTop);
            grMiddle.RowDefinitions.Add(MiddleBottom);
            MiddleBottom.Height = GridLength.Auto;
            // Row 1, lbLive, fills; the remove-all button sits above.
            Rows(grLiveDevice, 1, btnRemoveAllFromLive, lbLive);
            borderLiveDevice.Child = grLiveDevice;
            acAdd.Content = borderLiveDevice;
            grLive.Children.Add(acAdd);
            liveBorder.Child = grLive;
            Place(grMiddle, liveBorder, 0, 0);
            popupLiveOverlay.Child = liveOverlay;
            // Placed relative to liveBorder, so the overlay moves with the live area.
            popupLiveOverlay.PlacementTarget = liveBorder;
            popupLiveOverlay.Placement = PlacementMode.Relative;

            // right side: the tabs, the device buttons, the groups
            Contents(btnSearchDevice, imgSearchDevice, btnRefreshStatus, imgRefreshStatus, btnRecord, recordimage,
                btnStopRecord, stoprecordimage, btnLocalPlayback, localplaybackimage, btnBackup, backupimage,
                btnAddToGroup, addtogroupimage, btnAddToLive, addtoliveimage, btnEEPlayback, playbackimage,
                btnAddNewDevice, addnewdeviceimage);
            Items(panelPaging, btnFirstPage, btnPrevPage, txtBlockPageLabel, txtPage, txtBlockOfLabel, txtTotalPages, btnNextPage, btnLastPage);
            panelPaging.Orientation = Orientation.Horizontal;
            txtPage.Width = 32;
            txtSearchDevice.Width = 120;
            // The watermark lies over the search box; the pointer passes through to the box.
            txtBlockSearchDeviceWatermark.IsHitTestVisible = false;
            borderPaging.Child = H(panelPaging, txtBlockHDD, btnHDD, G(txtSearchDevice, txtBlockSearchDeviceWatermark),
                btnSearchDevice, btnClearSearch, btnRefreshStatus);
            grDeviceTable.RowDefinitions.Add(rowDeviceTable);
            grDeviceTable.RowDefinitions.Add(rowDevicePager);
            rowDevicePager.Height = GridLength.Auto;
            Place(grDeviceTable, dgDeviceTable, 0, 0);
            Place(grDeviceTable, borderPaging, 1, 0);
            // Tabs appear in the order Tab is called: devices, scan, users, events.
            Tab(tabDeviceTable, lblDevice, grDeviceTable);

            acScan.Content = dgScannedDevice;
            Cols(grScannedButton, -1, btnRescan, btnEZ, lblDevicePrefix, txtDevicePrefix, btnAddScanned);
            txtDevicePrefix.Width = 80;
            Form(grManuallyAddDevice, lblDeviceName, txtDeviceName, lblIPAddress, txtIPAddress, lblPort, txtPort,
                lblSubnetmask, txtSubnetMask, lblGateway, txtGateway, lblAccount, txtAccount, lblPassword, txtPassword,
                lblCustom, chkCustom, H(btnEditIp, btnAddManually));
            Rows(grScannedDevice, 1, H(txtBlockNetworkScan, btnExpand, btnCollapse), acScan, grScannedButton,
                txtBlockManuallyAddDevice, grManuallyAddDevice);
            Tab(tabScannedDevice, lblScanDevice, grScannedDevice);

            Cols(grUserGroupTitle, 1, btnUserGroupBack, txtBlockUserGroupName, btnAddUserGroup, btnAddUser);
            borderUserGroupTitle.Child = grUserGroupTitle;
            grUserGroupList.Children.Add(lbUserGroup);
            grUserGroupList.Children.Add(dgUser);
            // The user group list shows first; dgUser shares its cell, hidden.
            dgUser.Visibility = Visibility.Collapsed;
            Rows(grUserGroup, 1, borderUserGroupTitle, grUserGroupList);
            Items(panelPagingPerm, btnFirstPagePerm, btnPrevPagePerm, txtBlockPageLabelPerm, txtPagePerm, txtBlockOfLabelPerm,
                txtTotalPagesPerm, btnNextPagePerm, btnLastPagePerm);
            panelPagingPerm.Orientation = Orientation.Horizontal;
            txtPagePerm.Width = 32;
            borderPagingPerm.Child = panelPagingPerm;
            // Row 0 and the table row keep their default star and share the height; the pager fits
            // its content.
            Grid userGrid = new Grid();
            userGrid.RowDefinitions.Add(new RowDefinition());
            userGrid.RowDefinitions.Add(rowDevicePermTable);
            userGrid.RowDefinitions.Add(rowDevicePermPager);
            rowDevicePermPager.Height = GridLength.Auto;
            Place(userGrid, grUserGroup, 0, 0);
            Place(userGrid, dgDevicePerms, 1, 0);
            Place(userGrid, borderPagingPerm, 2, 0);
            Tab(tabUser, lblUser, userGrid);

            borderEventTip.Child = H(lblEventTip, btnCloseEventTip);
            borderEventTip.Visibility = Visibility.Collapsed;
            // The events grid fills; the tip row fits below it.
            Tab(tabEvent, lblEvent, Rows(new Grid(), 0, dgEvent, borderEventTip));

            Cols(grDeviceListBtn, -1, btnRecordSetting, btnRecord, btnStopRecord, btnLocalPlayback, btnBackup, btnAddToGroup,
                btnAddToLive, btnEEPlayback, btnAddNewDevice);
            // Row 0, the tabs, fills; the buttons fit below.
            Rows(grDeviceList, 0, tabsDevices, grDeviceListBtn);
            Cols(grDevGroupTitle, 1, btnGroupBack, txtBlockGroupName);
            borderDevGroupTitle.Child = grDevGroupTitle;
            grDevGroupList.Children.Add(lbGroup);
            grDevGroupList.Children.Add(lbGroupMember);
            lbGroupMember.Visibility = Visibility.Collapsed;
            Rows(grDeviceGroup, 1, borderDevGroupTitle, grDevGroupList);
            // The groups area is fixed at 200; the device list above it, row 0 as star, takes the
            // rest.
            grDeviceGroup.Height = 200;
            Rows(grRight, 0, grDeviceList, grDeviceGroup);

            // popups
            rdoCurrentGroup.Content = txtBlockSelectDevGroup;
            rdoNewGroup.Content = txtBlockNewDevGroup;
            rdoVideoGroup.Content = txtBlockVideoGroup;
            rdoAudioGroup.Content = txtBlockAudioGroup;
            // Two radio groups, so target (existing or new) and type (video or audio) exclude only
            // within themselves; buttons sharing a panel with no GroupName would all exclude one
            // another, and checking a type would clear the target.
            rdoCurrentGroup.GroupName = rdoNewGroup.GroupName = "GroupTarget";
            rdoVideoGroup.GroupName = rdoAudioGroup.GroupName = "GroupType";
            txtGroupNameAdorner.IsHitTestVisible = false;
            Contents(btnGroupLayout1, grouplayout1image, btnGroupLayout4, grouplayout4image, btnGroupLayout6, grouplayout6image,
                btnGroupLayout9, grouplayout9image, btnGroupLayout12, grouplayout12image, btnGroupLayout16, grouplayout16image,
                btnGroupLayout20, grouplayout20image, btnGroupLayout24, grouplayout24image, btnGroupLayout25, grouplayout25image,
                btnGroupLayout32, grouplayout32image, btnGroupLayout13, grouplayout13image, btnGroupLayout8, grouplayout8image);
            // Thirteen buttons in five columns make rows of 5, 5 and 3, Max last.
            Tiles(gridLayoutBtns, 5, btnGroupLayout1, btnGroupLayout4, btnGroupLayout6, btnGroupLayout9, btnGroupLayout12,
                btnGroupLayout16, btnGroupLayout20, btnGroupLayout24, btnGroupLayout25, btnGroupLayout32, btnGroupLayout13,
                btnGroupLayout8, btnGroupLayoutMax);
            Pop(popupSelectGroup, btnAddToGroup, V(rdoCurrentGroup, cbSelectGroup, rdoNewGroup, G(txtGroupName, txtGroupNameAdorner),
                rdoVideoGroup, rdoAudioGroup, separatorGroup, gridLayoutBtns, H(btnOkSelectGroup, btnCancelSelectGroup)));
            Pop(popupRecordDir, grRight, V(txtBlockDirectorySetting, txtBlockRecDir, txtRecDir, txtBlockOverwriteSetting,
                panelPartitionOverwrite, H(btnOkRecDir, btnCancelRecDir)));
            Pop(popupSnapshotDir, grRight, V(txtBlockSnapshotDir, txtSnapshotDir, H(btnOkSnapshotDir, btnCancelSnapshotDir)));
            chkMulticast.Content = lblMulticast;
            btnReinitialize.Content = lblReinitialize;
            Pop(popupRenameDevice, grRight, V(Form(new Grid(), txtBlockRename, txtRename, txtBlockReIp, txtReIp, txtBlockRePort, txtRePort,
                txtBlockReUser, txtReUser, txtBlockRePass, txtRePass, txtBlockReLogin, H(txtReLogin, btnUpdateLogin),
                txtBlockReModel, H(txtReModel, btnUpdateDevice), txtBlockReInit, H(chkMulticast, btnReinitialize)),
                H(btnOkRename, btnCancelRename)));
            Pop(popupUpdateLogin, grRight, V(Form(new Grid(), txtBlockUpdateUser, txtUpdateUser, txtBlockUpdatePass, txtUpdatePass),
                H(btnOkUpdateLogin, btnCancelUpdateLogin)));
            Pop(popupRenameGroup, grDeviceGroup, V(txtBlockRenameGroup, txtRenameGroup, H(btnOkRenameGroup, btnCancelRenameGroup)));
            // The drag helpers follow the mouse and take no hit tests, so they do not take the
            // pointer from what lies under them.
            Pop(popupDragHelper, null, txtDraggedDevice);
            Pop(popupDragEventHelper, null, txtDraggedEvent);
            popupDragHelper.Placement = popupDragEventHelper.Placement = PlacementMode.Mouse;
            popupDragHelper.IsHitTestVisible = popupDragEventHelper.IsHitTestVisible = false;
            popupDropZone.Child = grDrop;
            popupDropZone.PlacementTarget = liveBorder;
            popupDropZone.Placement = PlacementMode.Relative;
            // A translucent blue tint with alpha 0x40 of 0xFF, about a quarter.
            grDrop.Background = new SolidColorBrush(Color.FromArgb(0x40, 0, 0x80, 0xFF));
            Pop(popupInitPB, grMiddle, txtInitPB);
            Pop(popupEvent, tabsDevices, imgEventSnapshot);
            Pop(popupHDD, btnHDD, panelHDD);
            Pop(popupLoginPrompt, grRight, V(txtLoginPrompt, H(btnPromptNow, btnPromptLater, btnPromptNever)));
            sliderLed.Width = 120;
            sliderLed.Maximum = 255;
            txtLed.Width = 32;
            Pop(popupLedSlider, btnLed, H(btnLedMin, sliderLed, btnLedPlus, txtLed));
            btnSnapshot.ContextMenu = (ContextMenu)Resources["SnapshotContextMenu"];
            Pop(popupPlus, imgPlus, V(btnEventMonitor, btnHealthCheck, btnTriggerRules));
            ((Border)popupPlusLive.Child).Child = V(Tiles(new Grid(), 4, btnLayout40, btnLayout60, btnLayout90, btnLayout160,
                btnLayout240, btnLayout36, btnLayout48, btnLayout64), btnLayoutSetup, btnCustomLayout);
            Pop(popupPlusLive, imgPlusLive, null);
            Box((Border)popupPlusLive.Child);
            Pop(popupPlugin, imgPlugin, V(lblInstalledPlugin, lbPlugin, lblAvalablePlugin, Tiles(new Grid(), 4, btnPluginAC, btnPluginBA,
                btnPluginFD, btnPluginFR, btnPluginIVS, btnPluginLPR, btnPluginM, btnPluginMS, btnPluginOV, btnPluginPOS, btnPluginTL, btnPluginVF)));
            rdoNetworkIndependent.Content = txtNetworkIndependent;
            rdoAllInOne.Content = txtAllInOne;
            Pop(popupDVRLive, liveBorder, V(txtDVRLive, rdoNetworkIndependent, rdoAllInOne, H(btnOKDVRLive, btnCancelDVRLive)));
            btnStartRecSel.Content = txtStrartRecSel;
            txtCbFolderGroup.IsHitTestVisible = false;
            Pop(popupRecord, btnRecord, V(btnStartRecSel, G(cbFolderGroup, txtCbFolderGroup)));
            Items(spAdminPass, txtAdminPtzPassword, btnAdminPtzLogin);
            Items(spAdminPtzVer, chkPtzVer, H(btnAdminPtzOK, btnAdminPtzCancel));
            Pop(popupAdminPTZ, btnPtzVersionChg, V(spAdminPass, spAdminPtzVer));
            // the wall's close corner and menu (DVR live, enlarge, close): captions, and a background to be clicked
            StackPanel contextEntries = (StackPanel)popupLiveContext.Child;
            // captions[i] goes to entries[i]: grClose takes txtCloseLive, and the menu's panels in
            // order take DVR, Max and Close, so the menu holds three panels in that order.
            Panel[] entries = new Panel[] { grClose }.Concat(contextEntries.Children.OfType<Panel>()).ToArray();
            TextBlock[] captions = { txtCloseLive, txtContextDVR, txtContextMax, txtContextClose };
            for (int i = 0; i < entries.Length; i++)
            {
                captions[i].Margin = new Thickness(8, 4, 8, 4);
                entries[i].Children.Add(captions[i]);
                // A transparent background makes the whole entry take the click, not just its
                // text.
                entries[i].Background = Brushes.Transparent;
            }
            grClose.Background = contextEntries.Background = Brushes.WhiteSmoke;
            popupCloseLive.Placement = popupLiveContext.Placement = PlacementMode.MousePoint;
            // These popups were not added through Pop, so they join the window's tree here.
            foreach (Popup popup in new Popup[] { popupLiveOverlay, popupCloseLive, popupLiveContext, popupDropZone })
                grVMS.Children.Add(popup);
        }

        /// <summary>
        /// The grids' columns: headers from the language file (MW:&lt;column&gt;), cells bound to the rows' properties.
        /// </summary>
        private void ComposeColumns()
        {
            Columns(dgDeviceTable, Text(DeviceNameColumn, "DeviceName"), Text(IPAddrColumnDev, "DeviceIP"), Text(PortColumnDev, "DevicePort"),
                Text(DeviceModelColumn, "DeviceModelName"), Cell(RecordColumnDev, "Record"), Cell(StatusColumnDev, "Status"));
            dgDeviceTable.IsReadOnly = true;
            Columns(dgScannedDevice, Text(IPAddrColumn, "IP"), Text(PortColumn, "Port"), Text(GatewayColumn, "Gateway"), Text(ModelColumn, "Type"));
            // The scan grid stays editable but for the type, so IP, port and gateway can be
            // changed in place.
            ModelColumn.IsReadOnly = true;
            Columns(dgUser, Text(LoginNameColumn, "LoginName"), Text(UsernameColumn, "UserName"), Cell(UserTypeColumn, "UserType"),
                Command(EditUserColumn, "EditCommand", "..."), Command(DeleteUserColumn, "DeleteCommand", "X"));
            dgUser.IsReadOnly = true;
            // The check cells write back at each click (TwoWay, PropertyChanged), not when the row
            // is committed.
            Columns(dgDevicePerms, Text(DeviceNameColumnUser, "DeviceName"), Text(IPAddressColumnUser, "IPAddress"),
                Check(LiveColumnUser, "Live"), Check(PlaybackColumnUser, "Playback"), Check(RecordColumnUser, "Record"));
            DeviceNameColumnUser.IsReadOnly = IPAddressColumnUser.IsReadOnly = true;

            FrameworkElementFactory detail = new FrameworkElementFactory(typeof(StackPanel));
            detail.AppendChild(Factory(typeof(TextBlock), TextBlock.TextProperty, new Binding("EventName")));
            detail.AppendChild(Factory(typeof(TextBlock), TextBlock.TextProperty, new Binding("DeviceName")));
            EventDetailColumn.CellTemplate = new DataTemplate { VisualTree = detail };
            // The play mark shows only where CanPlayback is true and is collapsed otherwise.
            FrameworkElementFactory play = Factory(typeof(TextBlock), UIElement.VisibilityProperty, new Binding("CanPlayback") { Converter = new BooleanToVisibilityConverter() });
            play.SetValue(TextBlock.TextProperty, "\u25B6");
            EventPlaybackColumn.CellTemplate = new DataTemplate { VisualTree = play };
            Columns(dgEvent, Template(EventIconColumn, Factory(typeof(Image), Image.SourceProperty, new Binding("EventTypeImage"))),
                EventDetailColumn, Cell(EventDetailColumn2, "EventTime", "yyyy/MM/dd HH:mm:ss"),
                Template(EventSnapshotColumn, Factory(typeof(Image), Image.SourceProperty, new Binding("Image"))), EventPlaybackColumn);
            dgEvent.IsReadOnly = true;
        }

        /// <summary>
        /// Sets the captions of the language file (MW:&lt;field&gt;): a text, a label's or button's content (the tool tip
        /// where the content is an image or a caption of its own), a column's header, an image's tool tip; the shared
        /// menus' entries by index (MW:&lt;menu&gt;_&lt;index&gt;).
        /// </summary>
        private void ApplyLanguage(LanguageFile lang)
        {
            foreach (FieldInfo field in typeof(MainWindow).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                string text;
                // Only fields with a key are touched; a missing key leaves the current text.
                if (!lang.Texts.TryGetValue("MW:" + field.Name, out text)) continue;
                object control = field.GetValue(this);
                // The order of the checks matters: a ContentControl whose content is already an
                // image or a caption of its own keeps it and takes the text as its tool tip, so
                // the plain-content case must come after. Example: btnLayout4, holding
                // layout4image, gets a tool tip.
                if (control is TextBlock) ((TextBlock)control).Text = text;
                else if (control is DataGridColumn) ((DataGridColumn)control).Header = text;
                else if (control is ContentControl && ((ContentControl)control).Content is UIElement) ((ContentControl)control).ToolTip = text;
                else if (control is ContentControl) ((ContentControl)control).Content = text;
                else if (control is FrameworkElement) ((FrameworkElement)control).ToolTip = text;
            }
            // Menu entries are keyed by position: GroupContextMenu_0 is its first entry, so
            // reordering a menu moves its captions. A missing key keeps the current header.
            foreach (string key in new[] { "DeviceContextMenu", "GroupContextMenu", "UserGroupContextMenu", "SnapshotContextMenu" })
            {
                ContextMenu menu = (ContextMenu)Resources[key];
                for (int i = 0; i < menu.Items.Count; i++)
                    ((MenuItem)menu.Items[i]).Header = lang.Get("MW:" + key + "_" + i, ((MenuItem)menu.Items[i]).Header as string);
            }
        }

        private static void Place(Grid grid, UIElement child, int row, int column)
        {
            Grid.SetRow(child, row);
            Grid.SetColumn(child, column);
            grid.Children.Add(child);
        }

        /// <summary>
        /// Child i in row i (rows added as needed, sized to their content but the row star, which fills).
        /// </summary>
        private static Grid Rows(Grid grid, int star, params UIElement[] children)
        {
            for (int i = 0; i < children.Length; i++)
            {
                // Rows already defined are reused, so a grid with definitions of its own keeps
                // their heights; a star of -1 makes every row fit its content.
                if (grid.RowDefinitions.Count <= i)
                    grid.RowDefinitions.Add(new RowDefinition { Height = i == star ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
                Place(grid, children[i], i, 0);
            }
            return grid;
        }

        /// <summary>
        /// Child i in column i (columns sized to their content but the column star, which fills).
        /// </summary>
        private static Grid Cols(Grid grid, int star, params UIElement[] children)
        {
            for (int i = 0; i < children.Length; i++)
            {
                // Unlike Rows, a column is always added, so the grid should have none beforehand.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = i == star ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
                Place(grid, children[i], 0, i);
            }
            return grid;
        }

        /// <summary>
        /// The children in rows of the given number of equal columns.
        /// </summary>
        private static Grid Tiles(Grid grid, int columns, params UIElement[] children)
        {
            for (int i = 0; i < columns; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            for (int i = 0; i < children.Length; i++)
            {
                // A new row every columns children. Example with 4 columns: child 5 goes to row 1,
                // column 1.
                if (i % columns == 0) grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Place(grid, children[i], i / columns, i % columns);
            }
            return grid;
        }

        /// <summary>
        /// Label and field pairs, one a row; a last child without a pair takes the whole row.
        /// </summary>
        private static Grid Form(Grid grid, params UIElement[] children)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 120 });
            for (int i = 0; i < children.Length; i++)
            {
                if (i % 2 == 0) grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Place(grid, children[i], i / 2, i % 2);
                // With an odd count the last child spans both columns. Example: the login form's
                // seven children make three label and field rows and btnLogin across the fourth.
                if (i == children.Length - 1 && i % 2 == 0) Grid.SetColumnSpan(children[i], 2);
            }
            return grid;
        }

        private static Panel Items(Panel panel, params UIElement[] children)
        {
            foreach (UIElement child in children)
                panel.Children.Add(child);
            return panel;
        }

        private static StackPanel H(params UIElement[] children)
        {
            return (StackPanel)Items(new StackPanel { Orientation = Orientation.Horizontal }, children);
        }

        private static StackPanel V(params UIElement[] children)
        {
            return (StackPanel)Items(new StackPanel(), children);
        }

        /// <summary>
        /// The children over one another in one cell.
        /// </summary>
        private static Grid G(params UIElement[] children)
        {
            return (Grid)Items(new Grid(), children);
        }

        /// <summary>
        /// Each button's content: the image or caption that follows it.
        /// </summary>
        private static void Contents(params object[] pairs)
        {
            // Takes an even count, alternating control and content.
            for (int i = 0; i < pairs.Length; i += 2)
                ((ContentControl)pairs[i]).Content = pairs[i + 1];
        }

        private void Tab(TabItem tab, Label header, UIElement content)
        {
            tab.Header = header;
            tab.Content = content;
            tabsDevices.Items.Add(tab);
        }

        /// <summary>
        /// A popup of the window: its content in a plain box, placed at its control.
        /// </summary>
        private void Pop(Popup popup, UIElement target, UIElement content)
        {
            // With null content the popup keeps the child it has.
            if (content != null)
                popup.Child = Box(new Border { Child = content });
            popup.PlacementTarget = target;
            grVMS.Children.Add(popup);
        }

        private static Border Box(Border border)
        {
            border.Background = Brushes.WhiteSmoke;
            border.BorderBrush = Brushes.Gray;
            border.BorderThickness = new Thickness(1);
            border.Padding = new Thickness(4);
            return border;
        }

        private static void Columns(ToolkitDataGrid grid, params DataGridColumn[] columns)
        {
            // Only the listed columns, with no blank row for new entries.
            grid.AutoGenerateColumns = false;
            grid.CanUserAddRows = false;
            foreach (DataGridColumn column in columns)
                grid.Columns.Add(column);
        }

        private static DataGridColumn Text(DataGridTextColumn column, string path)
        {
            column.Binding = new Binding(path);
            return column;
        }

        private static DataGridColumn Template(DataGridTemplateColumn column, FrameworkElementFactory cell)
        {
            column.CellTemplate = new DataTemplate { VisualTree = cell };
            return column;
        }

        private static DataGridColumn Cell(DataGridTemplateColumn column, string path, string format = null)
        {
            // A null format leaves the value's default text.
            return Template(column, Factory(typeof(TextBlock), TextBlock.TextProperty, new Binding(path) { StringFormat = format }));
        }

        private static DataGridColumn Check(DataGridTemplateColumn column, string path)
        {
            FrameworkElementFactory check = Factory(typeof(CheckBox), ToggleButton.IsCheckedProperty,
                new Binding(path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            check.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            return Template(column, check);
        }

        private static DataGridColumn Command(DataGridTemplateColumn column, string path, string caption)
        {
            FrameworkElementFactory button = Factory(typeof(Button), ButtonBase.CommandProperty, new Binding(path));
            button.SetValue(ContentControl.ContentProperty, caption);
            return Template(column, button);
        }

        private static FrameworkElementFactory Factory(Type type, DependencyProperty property, Binding binding)
        {
            FrameworkElementFactory factory = new FrameworkElementFactory(type);
            factory.SetBinding(property, binding);
            return factory;
        }
    }
}
