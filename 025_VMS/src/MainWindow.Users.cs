using System;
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
    /// The user tab: the user groups (opened, renamed, deleted through their menu), the users of the open group (added,
    /// their login edited, deleted) and the selected user's rights on the devices, in pages, stored as they change.
    /// </summary>
    public partial class MainWindow
    {
        private const int PermPageSize = 20;
        private UserGroup m_UserGroup;
        private List<PermissionRow> m_Permissions = new List<PermissionRow>();
        private int m_PermPage = 1;

        /// <summary>
        /// The user groups, the users in no group first; each with the user group menu.
        /// </summary>
        private void LoadUserGroups()
        {
            if (lbUserGroup.ItemContainerStyle == null)
            {
                Style item = new Style(typeof(ListBoxItem));
                item.Setters.Add(new Setter(ContextMenuProperty, Resources["UserGroupContextMenu"]));
                lbUserGroup.ItemContainerStyle = item;
            }
            List<UserGroup> groups = m_DB.GetUserGroups();
            groups.Insert(0, new UserGroup { Id = 0, Name = Text("MW:msgNoUserGroup", "No Group") });
            lbUserGroup.ItemsSource = groups;
            btnUserGroupBack.Visibility = m_UserGroup == null ? Visibility.Collapsed : Visibility.Visible;
            btnAddUser.IsEnabled = m_UserGroup != null;
        }

        /// <summary>
        /// The user group of a menu entry (the item its menu opened on), else the selected one.
        /// </summary>
        private UserGroup MenuUserGroup(object sender)
        {
            return ((FrameworkElement)sender).DataContext as UserGroup ?? lbUserGroup.SelectedItem as UserGroup;
        }

        /// <summary>
        /// Opens the user group: its users in place of the groups.
        /// </summary>
        private void contextUserGroup_Click(object sender, RoutedEventArgs e)
        {
            UserGroup group = MenuUserGroup(sender);
            if (group == null) return;
            m_UserGroup = group;
            txtBlockUserGroupName.Text = group.Name;
            lbUserGroup.Visibility = Visibility.Collapsed;
            dgUser.Visibility = btnUserGroupBack.Visibility = Visibility.Visible;
            btnAddUser.IsEnabled = true;
            LoadUsers();
        }

        private void btnUserGroupBack_Click(object sender, RoutedEventArgs e)
        {
            m_UserGroup = null;
            txtBlockUserGroupName.Text = "";
            lbUserGroup.Visibility = Visibility.Visible;
            dgUser.Visibility = Visibility.Collapsed;
            ShowPermissions(null);
            LoadUserGroups();
        }

        /// <summary>
        /// Adds a user group under a new name, which the user then changes.
        /// </summary>
        private void btnAddUserGroup_Click(object sender, RoutedEventArgs e)
        {
            List<UserGroup> groups = m_DB.GetUserGroups();
            string name = "";
            for (int n = groups.Count + 1; name == "" || groups.Any(g => g.Name == name); n++)
                name = Text("MW:msgNewUserGroup", "User Group") + " " + n;
            int id = m_DB.AddUserGroup(name);
            if (id == 0)
            {
                ShowMessage(Text("MW:msgSaveFailed", "The database did not take the change."), WPFMessageBoxImage.Error);
                return;
            }
            LoadUserGroups();
            UserGroup group = ((List<UserGroup>)lbUserGroup.ItemsSource).First(g => g.Id == id);
            lbUserGroup.SelectedItem = group;
            RenameUserGroup(group);
        }

        private void contextEditUserGroup_Click(object sender, RoutedEventArgs e)
        {
            UserGroup group = MenuUserGroup(sender);
            if (group != null && group.Id != 0)
                RenameUserGroup(group);
        }

        /// <summary>
        /// The rename popup of the device groups names the user group.
        /// </summary>
        private void RenameUserGroup(UserGroup group)
        {
            txtRenameGroup.Text = group.Name;
            BorrowPopup(popupRenameGroup, btnOkRenameGroup, btnOkRenameGroup_Click, btnCancelRenameGroup, (s, e) =>
            {
                string name = txtRenameGroup.Text.Trim();
                if (name == "" || m_DB.GetUserGroups().Any(g => g.Name == name && g.Id != group.Id))
                {
                    ShowMessage(Text("MW:msgGroupNameTaken", "Enter a name that no other group has."), WPFMessageBoxImage.Error);
                    return;
                }
                m_DB.RenameUserGroup(group.Id, name);
                popupRenameGroup.IsOpen = false;
                if (m_UserGroup != null && m_UserGroup.Id == group.Id)
                    txtBlockUserGroupName.Text = m_UserGroup.Name = name;
                else
                    LoadUserGroups();
            });
            txtRenameGroup.Focus();
            txtRenameGroup.SelectAll();
        }

        /// <summary>
        /// Deletes the user group after asking; its users stay, in no group.
        /// </summary>
        private void contextDeleteUserGroup_Click(object sender, RoutedEventArgs e)
        {
            UserGroup group = MenuUserGroup(sender);
            if (group == null || group.Id == 0 || !Confirm(string.Format(Text("MW:msgDeleteUserGroup", "Delete the user group {0}?"), group.Name))) return;
            m_DB.DeleteUserGroup(group.Id);
            LoadUserGroups();
        }

        /// <summary>
        /// Adds a user to the open group under a new name, with every right on every device; then its login is edited.
        /// </summary>
        private void btnAddUser_Click(object sender, RoutedEventArgs e)
        {
            if (m_UserGroup == null) return;
            string name = "";
            for (int n = 1; name == "" || m_DB.UserNameTaken(name, 0); n++)
                name = Text("MW:msgNewUser", "User") + n;
            int id = m_DB.AddUser(name, m_UserGroup.Id);
            if (id == 0)
            {
                ShowMessage(Text("MW:msgSaveFailed", "The database did not take the change."), WPFMessageBoxImage.Error);
                return;
            }
            LoadUsers();
            UserRow user = ((List<UserRow>)dgUser.ItemsSource).First(u => u.UserId == id);
            dgUser.SelectedItem = user;
            EditUser(user);
        }

        /// <summary>
        /// The users of the open group, each with its edit and delete buttons.
        /// </summary>
        private void LoadUsers()
        {
            List<UserRow> users = m_DB.GetUsers(m_UserGroup.Id);
            foreach (UserRow user in users)
            {
                UserRow row = user;
                row.EditCommand = new Command(() => EditUser(row));
                row.DeleteCommand = new Command(() => DeleteUser(row));
            }
            dgUser.ItemsSource = users;
            ShowPermissions(null);
        }

        /// <summary>
        /// The login popup of the devices takes the user's login name and password.
        /// </summary>
        private void EditUser(UserRow user)
        {
            txtUpdateUser.Text = user.LoginName;
            txtUpdatePass.Clear();
            BorrowPopup(popupUpdateLogin, btnOkUpdateLogin, btnOkUpdateLogin_Click, btnCancelUpdateLogin, (s, e) =>
            {
                string name = txtUpdateUser.Text.Trim();
                if (name == "" || m_DB.UserNameTaken(name, user.UserId))
                {
                    ShowMessage(Text("MW:msgUserNameTaken", "Enter a login name that no other user has."), WPFMessageBoxImage.Error);
                    return;
                }
                m_DB.UpdateUserLogin(user.UserId, name, txtUpdatePass.Password);
                popupUpdateLogin.IsOpen = false;
                LoadUsers();
            });
            txtUpdateUser.Focus();
        }

        /// <summary>
        /// Deletes the user after asking; not the user logged in.
        /// </summary>
        private void DeleteUser(UserRow user)
        {
            if (user.UserId == m_UserId)
            {
                ShowMessage(Text("MW:msgDeleteSelf", "The user logged in cannot be deleted."), WPFMessageBoxImage.Error);
                return;
            }
            if (!Confirm(string.Format(Text("MW:msgDeleteUser", "Delete the user {0}?"), user.LoginName))) return;
            m_DB.DeleteUser(user.UserId);
            LoadUsers();
        }

        /// <summary>
        /// A popup of the device area serves the user tab too (it has none of its own for a name or a login): while it
        /// is open for the users, its OK button runs their save instead of its own handler, which it gets back when the
        /// popup closes; Cancel closes it.
        /// </summary>
        private void BorrowPopup(Popup popup, Button ok, RoutedEventHandler own, Button cancel, RoutedEventHandler save)
        {
            popup.IsOpen = false;
            RoutedEventHandler close = (s, e) => popup.IsOpen = false;
            EventHandler back = null;
            back = (s, e) =>
            {
                popup.Closed -= back;
                ok.Click -= save;
                cancel.Click -= close;
                ok.Click -= own;
                ok.Click += own;
            };
            ok.Click -= own;
            ok.Click += save;
            cancel.Click += close;
            popup.Closed += back;
            popup.IsOpen = true;
        }

        /// <summary>
        /// The selected user's rights, from page 1.
        /// </summary>
        private void dgUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            ShowPermissions(dgUser.SelectedItem as UserRow);
        }

        private void ShowPermissions(UserRow user)
        {
            m_Permissions = user == null ? new List<PermissionRow>() : m_DB.GetPermissions(user.UserId);
            ShowPermissionPage(1);
        }

        /// <summary>
        /// Shows a page of the rights (clamped to the pages there are) with the pager's page, count and buttons.
        /// </summary>
        private void ShowPermissionPage(int page)
        {
            int pages;
            dgDevicePerms.ItemsSource = DB.DataBase.Page(m_Permissions, PermPageSize, ref page, out pages);
            m_PermPage = page;
            txtPagePerm.Text = m_PermPage.ToString();
            txtTotalPagesPerm.Text = pages.ToString();
            btnFirstPagePerm.IsEnabled = btnPrevPagePerm.IsEnabled = m_PermPage > 1;
            btnNextPagePerm.IsEnabled = btnLastPagePerm.IsEnabled = m_PermPage < pages;
        }

        private void btnFirstPagePerm_Click(object sender, RoutedEventArgs e)
        {
            ShowPermissionPage(1);
        }

        private void btnPrevPagePerm_Click(object sender, RoutedEventArgs e)
        {
            ShowPermissionPage(m_PermPage - 1);
        }

        private void btnNextPagePerm_Click(object sender, RoutedEventArgs e)
        {
            ShowPermissionPage(m_PermPage + 1);
        }

        private void btnLastPagePerm_Click(object sender, RoutedEventArgs e)
        {
            ShowPermissionPage(int.MaxValue);
        }

        /// <summary>
        /// Enter shows the page typed; a text that is no number gets the current page back.
        /// </summary>
        private void txtPagePerm_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            int page;
            ShowPermissionPage(int.TryParse(txtPagePerm.Text, out page) ? page : m_PermPage);
        }
    }
}
