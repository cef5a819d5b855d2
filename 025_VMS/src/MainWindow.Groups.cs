using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VMS.CustomMessageBox.WPFControls;

namespace VMS
{
    /// <summary>
    /// The device groups: the list (lbGroup, each item's DataContext its DeviceGroup, with the GroupContextMenu; an
    /// entry finds its group with MenuGroup(sender)), a group's members (lbGroupMember), the popup that adds the
    /// selected devices to a group or a new one, rename and delete.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// The devices that popupSelectGroup adds.
        /// </summary>
        private List<DeviceRow> m_GroupDevices = new List<DeviceRow>();
        /// <summary>
        /// The new group's type (0 video, 1 audio) and live layout.
        /// </summary>
        private int m_GroupType, m_GroupLayout = 4;
        /// <summary>
        /// The group whose members are shown, null when the list is.
        /// </summary>
        private DeviceGroup m_OpenGroup;
        private DeviceGroup m_RenamedGroup;

        private DeviceGroup MenuGroup(object sender)
        {
            return MenuTarget(sender) as DeviceGroup;
        }

        private void LoadGroups()
        {
            List<DeviceGroup> groups = m_DB.GetGroups();
            lbGroup.Items.Clear();
            foreach (DeviceGroup group in groups)
                lbGroup.Items.Add(new ListBoxItem { Content = group.Name, DataContext = group, ContextMenu = (ContextMenu)Resources["GroupContextMenu"] });
            ShowGroup(m_OpenGroup == null ? null : groups.Find(g => g.GroupId == m_OpenGroup.GroupId));
        }

        /// <summary>
        /// Shows the group's devices under its name, or the list of groups (null).
        /// </summary>
        private void ShowGroup(DeviceGroup group)
        {
            m_OpenGroup = group;
            lbGroupMember.Items.Clear();
            foreach (DeviceRow device in group == null ? new DeviceRow[0] : group.DeviceIds.Select(FindDevice).Where(d => d != null))
                lbGroupMember.Items.Add(new ListBoxItem { Content = device.DeviceName, DataContext = device });
            lbGroup.Visibility = group == null ? Visibility.Visible : Visibility.Collapsed;
            lbGroupMember.Visibility = btnGroupBack.Visibility = group == null ? Visibility.Collapsed : Visibility.Visible;
            txtBlockGroupName.Text = group == null ? "" : group.Name;
        }

        private void btnGroupBack_Click(object sender, RoutedEventArgs e)
        {
            ShowGroup(null);
        }

        /// <summary>
        /// The pointer leaving the groups leaves no group chosen.
        /// </summary>
        private void grDeviceGroup_MouseLeave(object sender, MouseEventArgs e)
        {
            lbGroup.UnselectAll();
            lbGroupMember.UnselectAll();
        }

        private void contextEditGroup_Click(object sender, RoutedEventArgs e)
        {
            ShowGroup(MenuGroup(sender));
        }

        private void contextRenameGroup_Click(object sender, RoutedEventArgs e)
        {
            m_RenamedGroup = MenuGroup(sender);
            if (m_RenamedGroup == null) return;
            txtRenameGroup.Text = m_RenamedGroup.Name;
            popupRenameGroup.IsOpen = true;
        }

        private void btnOkRenameGroup_Click(object sender, RoutedEventArgs e)
        {
            string name = txtRenameGroup.Text.Trim();
            if (name == "")
                ShowMessage(Text("MW:msgNoGroupName", "Enter the group name."), WPFMessageBoxImage.Error);
            else if (!m_DB.RenameGroup(m_RenamedGroup.GroupId, name))
                ShowMessage(Text("MW:msgNotSaved", "Not saved."), WPFMessageBoxImage.Error);
            else
            {
                popupRenameGroup.IsOpen = false;
                LoadGroups();
            }
        }

        private void btnCancelRenameGroup_Click(object sender, RoutedEventArgs e)
        {
            popupRenameGroup.IsOpen = false;
        }

        private void contextDeleteGroup_Click(object sender, RoutedEventArgs e)
        {
            DeviceGroup group = MenuGroup(sender);
            if (group == null || !Confirm(string.Format(Text("MW:msgDeleteGroup", "Delete the group {0}?"), group.Name))) return;
            m_DB.DeleteGroup(group.GroupId);
            LoadGroups();
        }

        /// <summary>
        /// Opens the popup that adds the selected devices to a group: an existing one when there are groups, else a new
        /// video group of 4.
        /// </summary>
        private void btnAddToGroup_Click(object sender, RoutedEventArgs e)
        {
            m_GroupDevices = SelectedDevices();
            List<DeviceGroup> groups = m_DB.GetGroups();
            cbSelectGroup.DisplayMemberPath = "Name";
            cbSelectGroup.ItemsSource = groups;
            txtGroupName.Text = "";
            m_GroupType = 0;
            rdoVideoGroup.IsChecked = true;
            SelectGroupLayout(4);
            if (groups.Count > 0)
            {
                cbSelectGroup.SelectedIndex = 0;
            }
            else
            {
                rdoNewGroup.IsChecked = true;
                EnableGroupForm(true);
            }
            popupSelectGroup.IsOpen = true;
        }

        /// <summary>
        /// An existing group keeps its type and layout; a new one takes a name, a type and a video layout.
        /// </summary>
        private void EnableGroupForm(bool newGroup)
        {
            cbSelectGroup.IsEnabled = !newGroup;
            txtGroupName.IsEnabled = rdoVideoGroup.IsEnabled = rdoAudioGroup.IsEnabled = newGroup;
            gridLayoutBtns.IsEnabled = newGroup && m_GroupType == 0;
        }

        private void rdoCurrentGroup_Click(object sender, RoutedEventArgs e)
        {
            EnableGroupForm(false);
        }

        /// <summary>
        /// The group chosen is the one added to; its type and layout are shown.
        /// </summary>
        private void cbSelectGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DeviceGroup group = cbSelectGroup.SelectedItem as DeviceGroup;
            if (group == null) return;
            rdoCurrentGroup.IsChecked = true;
            m_GroupType = group.Type;
            rdoVideoGroup.IsChecked = group.Type == 0;
            rdoAudioGroup.IsChecked = group.Type == 1;
            SelectGroupLayout(group.Layout);
            EnableGroupForm(false);
        }

        private void rdoNewGroup_Click(object sender, RoutedEventArgs e)
        {
            EnableGroupForm(true);
        }

        private void rdoVideoGroup_Click(object sender, RoutedEventArgs e)
        {
            m_GroupType = 0;
            EnableGroupForm(true);
        }

        /// <summary>
        /// An audio group has no picture layout.
        /// </summary>
        private void rdoAudioGroup_Click(object sender, RoutedEventArgs e)
        {
            m_GroupType = 1;
            EnableGroupForm(true);
        }

        /// <summary>
        /// The new group's layout: its button alone checked. Max (256) sizes the grid from the device count (024).
        /// </summary>
        private void SelectGroupLayout(int layout)
        {
            m_GroupLayout = layout;
            ToggleButton[] buttons = { btnGroupLayout1, btnGroupLayout4, btnGroupLayout6, btnGroupLayout9, btnGroupLayout12, btnGroupLayout16,
                btnGroupLayout20, btnGroupLayout24, btnGroupLayout25, btnGroupLayout32, btnGroupLayout13, btnGroupLayout8, btnGroupLayoutMax };
            int[] layouts = { 1, 4, 6, 9, 12, 16, 20, 24, 25, 32, 13, 8, 256 };
            for (int i = 0; i < buttons.Length; i++)
                buttons[i].IsChecked = layouts[i] == layout;
        }

        private void btnGroupLayout1_Click(object sender, RoutedEventArgs e) { SelectGroupLayout(1); }
        private void btnGroupLayout4_Click(object sender, RoutedEventArgs e) { SelectGroupLayout(4); }
        private void btnGroupLayout6_Click(object sender, RoutedEventArgs e) { SelectGroupLayout(6); }
        private void btnGroupLayout9_Click(object sender, RoutedEventArgs e) { SelectGroupLayout(9); }
        private void btnGroupLayout12_Click(object sender, RoutedEventArgs e) { SelectGroupLayout(12); }
        private void btnGroupLayout16_Click(object sender, RoutedEventArgs e) { SelectGroupLayout(16); }
        private void btnGroupLayout20_Click(object sender, RoutedEventArgs e) { SelectGroupLayout(20); }
        private void btnGroupLayout24_Click(object sender, RoutedEventArgs e) { SelectGroupLayout(24); }
        private void btnGroupLayout25_Click(object sender, RoutedEventArgs e) { SelectGroupLayout(25); }
        private void btnGroupLayout32_Click(object sender, RoutedEventArgs e) { SelectGroupLayout(32); }
        private void btnGroupLayout13_Click(object sender, RoutedEventArgs e) { SelectGroupLayout(13); }
        private void btnGroupLayout8_Click(object sender, RoutedEventArgs e) { SelectGroupLayout(8); }
        private void btnGroupLayoutMax_Click(object sender, RoutedEventArgs e) { SelectGroupLayout(256); }

        /// <summary>
        /// Adds the devices to the group chosen, or makes the new group of them.
        /// </summary>
        private void btnOkSelectGroup_Click(object sender, RoutedEventArgs e)
        {
            List<int> ids = m_GroupDevices.Select(d => d.DeviceId).ToList();
            DeviceGroup group = cbSelectGroup.SelectedItem as DeviceGroup;
            string name = txtGroupName.Text.Trim();
            if (rdoNewGroup.IsChecked == true && name == "")
            {
                ShowMessage(Text("MW:msgNoGroupName", "Enter the group name."), WPFMessageBoxImage.Error);
                return;
            }
            bool ok = rdoNewGroup.IsChecked == true ? m_DB.AddGroup(name, m_GroupType, m_GroupLayout, ids) != 0
                : group != null && m_DB.AddToGroup(group.GroupId, ids);
            if (!ok)
            {
                ShowMessage(Text("MW:msgNotSaved", "Not saved."), WPFMessageBoxImage.Error);
                return;
            }
            popupSelectGroup.IsOpen = false;
            LoadGroups();
        }

        private void btnCancelSelectGroup_Click(object sender, RoutedEventArgs e)
        {
            popupSelectGroup.IsOpen = false;
        }
    }
}
