using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using VMS.CustomMessageBox.WPFControls;
using VMS.Licence;

namespace VMS
{
    /// <summary>
    /// The session (database, settings, language, the user logged in) and the window's own handlers: its events, the
    /// tutorial and the login, the title bar, the panels and full screen, the update, the language, the activation.
    /// </summary>
    public partial class MainWindow
    {
        private static readonly string CmsFolder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string SettingsPath = Path.Combine(CmsFolder, FrontEndSettings.FileName);

        private DB.DataBase m_DB;
        private FrontEndSettings m_Settings = new FrontEndSettings();
        private LanguageFile m_Lang;
        private int m_UserId;
        private string m_UserName = "";
        private int m_UserLevel;
        /// <summary>
        /// The user's live layout (privilege_controller_user.layoutchannels).
        /// </summary>
        private int m_Layout;
        /// <summary>
        /// The devices the user may see, as the device table lists them.
        /// </summary>
        private List<DeviceRow> m_DeviceRows = new List<DeviceRow>();

        private List<string> m_TutorImages = new List<string>();
        private int m_TutorIndex;
        private bool m_FillingLanguages;
        private bool m_IsFullScreen;
        private bool m_IsFullView;
        private bool m_IsUpdating;
        private GridLength m_LeftWidth, m_RightWidth;

        #region window
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            m_Settings = FrontEndSettings.Load(SettingsPath);
            m_DB = new DB.DataBase();
            m_FillingLanguages = true;
            foreach (string name in LanguageFile.Names(CmsFolder))
                cbLanguage.Items.Add(name);
            cbLanguage.SelectedItem = m_Settings.Language;
            m_FillingLanguages = false;
            SetLanguage(m_Settings.Language);
            txtBlockNewVersion.Visibility = File.Exists(Path.Combine(CmsFolder, "updateF.txt")) ? Visibility.Visible : Visibility.Collapsed;
            txtLoginUsername.Text = m_Settings.LastUser;
            chkAutoLogin.IsChecked = m_Settings.AutoLogin;
            ApplySystemSettings();

            string folder = Path.Combine(CmsFolder, "tutorial");
            if (Directory.Exists(folder))
                m_TutorImages = Directory.GetFiles(folder).Where(f => new[] { ".png", ".jpg", ".bmp" }.Contains(Path.GetExtension(f).ToLower())).OrderBy(f => f).ToList();
            if (!m_Settings.TutorialSeen && m_TutorImages.Count > 0)
            {
                m_TutorIndex = 0;
                tutorImage.Source = new BitmapImage(new Uri(m_TutorImages[0]));
                panelTutorMask.Visibility = Visibility.Visible;
            }
            else
            {
                ShowLogin();
            }
        }

        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            ClosePopups();
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                ClosePopups();
                popupLiveOverlay.IsOpen = false;
            }
        }

        /// <summary>
        /// Popups do not follow their window: each open one is moved there again.
        /// </summary>
        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            foreach (Popup popup in grVMS.Children.OfType<Popup>().Where(p => p.IsOpen))
            {
                popup.HorizontalOffset += 1;
                popup.HorizontalOffset -= 1;
            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!m_IsUpdating && !Confirm(Text("MW:msgExit", "Close the CMS?")))
            {
                e.Cancel = true;
                return;
            }
            CloseLiveWalls();
            ClosePtz();
            CloseSystemSettings();
            if (m_DB != null)
            {
                m_DB.SetSelection("ptz", 0);
                m_DB.SetSelection("mousehover", 0);
            }
            SaveSettings();
        }
        #endregion

        #region tutorial and login
        private void ChangeTutorImage(object sender, MouseButtonEventArgs e)
        {
            if (++m_TutorIndex < m_TutorImages.Count)
                tutorImage.Source = new BitmapImage(new Uri(m_TutorImages[m_TutorIndex]));
            else
                EndTutorial();
        }

        private void btnSkipTutor_Click(object sender, RoutedEventArgs e)
        {
            EndTutorial();
        }

        private void EndTutorial()
        {
            m_Settings.TutorialSeen = true;
            SaveSettings();
            ShowLogin();
        }

        private void ShowLogin()
        {
            panelTutorMask.Visibility = Visibility.Collapsed;
            panelLoginMask.Visibility = Visibility.Visible;
            if (m_Settings.AutoLogin && m_Settings.LastUser != "")
            {
                txtLoginPassword.Password = m_Settings.PlainPassword;
                btnLogin_Click(btnLogin, new RoutedEventArgs());
            }
            else
            {
                txtLoginUsername.Focus();
            }
        }

        /// <summary>
        /// The logos move the window (it has its own title bar in full screen).
        /// </summary>
        private void imgMELBETRALogo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed && WindowState == WindowState.Normal)
                DragMove();
        }

        private void OnLoginKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                btnLogin_Click(btnLogin, new RoutedEventArgs());
        }

        private void txtLoginPassword_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtLoginPassword.SelectAll();
        }

        /// <summary>
        /// Logs the user in (privilege_controller_user), keeps the last user and the auto-login, and starts the session:
        /// the live wall, the device table, the events, the recording state.
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            string name = txtLoginUsername.Text.Trim();
            if (name == "")
            {
                ShowMessage(Text("MW:msgNoUserName", "Enter the user name."), WPFMessageBoxImage.Error);
                return;
            }
            int id, level, layout;
            if (!m_DB.Login(name, txtLoginPassword.Password, out id, out level, out layout))
            {
                ShowMessage(Text("MW:msgLoginFail", "The user name or the password is wrong."), WPFMessageBoxImage.Error);
                txtLoginPassword.Clear();
                return;
            }
            m_UserId = id;
            m_UserName = name;
            m_UserLevel = level;
            m_Layout = layout;
            m_Settings.LastUser = name;
            m_Settings.AutoLogin = chkAutoLogin.IsChecked == true;
            m_Settings.PlainPassword = m_Settings.AutoLogin ? txtLoginPassword.Password : "";
            SaveSettings();
            txtBlockUserInfo.Text = name;
            panelLoginMask.Visibility = Visibility.Collapsed;

            StartLiveWall();
            LoadDeviceTable();
            StartEvents();
            RefreshRecordStatus();
        }
        #endregion

        #region title bar, panels and full screen
        /// <summary>
        /// Wired to the title's MouseLeave: in full screen (or the full live view) the title row hides when the pointer
        /// leaves it, and comes back at the window's top edge (ShowTitleAtTop).
        /// </summary>
        private void grTitle_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_IsFullScreen || m_IsFullView)
                rowTitle.Height = new GridLength(0);
        }

        /// <summary>
        /// The pointer at the window's top edge shows the hidden title row again; called as the pointer moves.
        /// </summary>
        private void ShowTitleAtTop(MouseEventArgs e)
        {
            if (rowTitle.Height.Value == 0 && e.GetPosition(grVMS).Y < 4)
                rowTitle.Height = GridLength.Auto;
        }

        private void btnShowHideLeft_Click(object sender, RoutedEventArgs e)
        {
            ShowPanel(Leftt, Space1, btnShowHideLeft.IsChecked != true, ref m_LeftWidth);
        }

        private void btnShowHideRight_Click(object sender, RoutedEventArgs e)
        {
            ShowPanel(Right, Space2, btnShowHideRight.IsChecked != true, ref m_RightWidth);
        }

        private void ShowPanel(ColumnDefinition column, ColumnDefinition space, bool show, ref GridLength width)
        {
            if (!show && column.Width.Value > 0)
            {
                width = column.Width;
                column.Width = space.Width = new GridLength(0);
            }
            else if (show && column.Width.Value == 0)
            {
                column.Width = width;
                space.Width = new GridLength(4);
            }
            popupLiveOverlay.HorizontalOffset += 1;
            popupLiveOverlay.HorizontalOffset -= 1;
        }

        /// <summary>
        /// The full live view: both side panels hidden and the title hiding, or all back.
        /// </summary>
        private void BtnFull_Click(object sender, RoutedEventArgs e)
        {
            m_IsFullView = !m_IsFullView;
            btnShowHideLeft.IsChecked = btnShowHideRight.IsChecked = m_IsFullView;
            btnShowHideLeft_Click(btnShowHideLeft, e);
            btnShowHideRight_Click(btnShowHideRight, e);
            rowTitle.Height = m_IsFullView ? new GridLength(0) : GridLength.Auto;
        }

        private void fullscreen_Click(object sender, MouseButtonEventArgs e)
        {
            SetFullScreen(!m_IsFullScreen);
        }

        /// <summary>
        /// The window over the whole screen without its frame (the title hiding), or back; also a wall's F11 and Esc.
        /// </summary>
        private void SetFullScreen(bool on)
        {
            m_IsFullScreen = on;
            WindowStyle = on ? WindowStyle.None : WindowStyle.SingleBorderWindow;
            WindowState = WindowState.Normal;
            WindowState = on ? WindowState.Maximized : WindowState.Normal;
            if (!on && !m_IsFullView)
                rowTitle.Height = GridLength.Auto;
        }
        #endregion

        #region update, language, activation
        private void btnUpgradeCMS_Click(object sender, RoutedEventArgs e)
        {
            UpdateCMS();
        }

        private void txtBlockNewVersion_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpdateCMS();
        }

        /// <summary>
        /// The updater (CMSLiteRestart.exe) fetches the newer files and moves them over the install, CMS.exe among them:
        /// so the CMS closes once it has started it.
        /// </summary>
        private void UpdateCMS()
        {
            if (!Confirm(Text("MW:msgUpdate", "Close the CMS and update it?"))) return;
            if (ProgramStarter.StartProgram("CMSLiteRestart.exe") == null)
            {
                ShowNotInstalled("CMSLiteRestart.exe");
                return;
            }
            m_IsUpdating = true;
            Close();
        }

        private void cbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_FillingLanguages || cbLanguage.SelectedItem == null) return;
            m_Settings.Language = cbLanguage.SelectedItem.ToString();
            SetLanguage(m_Settings.Language);
            SaveSettings();
        }

        /// <summary>
        /// Takes a language file (key,text lines) into the CMS folder as Language_&lt;name&gt;.csv and chooses it.
        /// </summary>
        private void btnAddLanguage_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Language file (*.csv)|*.csv" };
            if (dialog.ShowDialog(this) != true) return;
            string name = Path.GetFileNameWithoutExtension(dialog.FileName);
            if (name.StartsWith("Language_")) name = name.Substring("Language_".Length);
            string target = Path.Combine(CmsFolder, "Language_" + name + ".csv");
            if (!string.Equals(Path.GetFullPath(dialog.FileName), target, StringComparison.OrdinalIgnoreCase))
                File.Copy(dialog.FileName, target, true);
            if (!cbLanguage.Items.Contains(name))
                cbLanguage.Items.Add(name);
            cbLanguage.SelectedItem = name;
        }

        private void SetLanguage(string name)
        {
            m_Lang = new LanguageFile(CmsFolder, name);
            ApplyLanguage(m_Lang);
        }

        private void btnActivateVMS_Click(object sender, RoutedEventArgs e)
        {
            Activate("VMS");
        }

        private void BtnPlusAct_Click(object sender, RoutedEventArgs e)
        {
            Activate("Plus");
        }

        /// <summary>
        /// Asks the licence service to activate the edition and shows its answer.
        /// </summary>
        private void Activate(string edition)
        {
            string reason;
            if (!LicenceService.Activate(edition, out reason))
                ShowMessage(reason, WPFMessageBoxImage.Error);
        }
        #endregion

        #region shared
        /// <summary>
        /// The text of the language file's key, else the English one given.
        /// </summary>
        private string Text(string key, string english)
        {
            return m_Lang == null ? english : m_Lang.Get(key, english);
        }

        private void ShowMessage(string text, WPFMessageBoxImage image)
        {
            WPFMessageBox.Show("CMS", text, image);
        }

        private bool Confirm(string text)
        {
            return WPFMessageBox.Show("CMS", text, WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Question) == WPFMessageBoxResult.Yes;
        }

        /// <summary>
        /// Tells that a program or plugin is not installed beside the CMS.
        /// </summary>
        private void ShowNotInstalled(string program)
        {
            ShowMessage(string.Format(Text("MW:msgNotInstalled", "{0} is not installed."), program), WPFMessageBoxImage.Error);
        }

        /// <summary>
        /// The busy cover over the window while a long job runs.
        /// </summary>
        private void ShowBusy(bool on, string message = null)
        {
            loadingPanel.Message = message ?? Text("MW:msgLoading", "Loading...");
            loadingPanel.IsLoading = on;
        }

        /// <summary>
        /// A folder chosen in the folder dialog, from and into the box's text.
        /// </summary>
        private static void BrowseFolder(TextBox box)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = box.Text })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    box.Text = dialog.SelectedPath;
            }
        }

        private DeviceRow FindDevice(int deviceId)
        {
            return m_DeviceRows.FirstOrDefault(d => d.DeviceId == deviceId);
        }

        private void ClosePopups()
        {
            foreach (Popup popup in new[] { popupPlus, popupPlugin, popupPlusLive, popupLedSlider, popupLiveContext, popupCloseLive,
                popupDropZone, popupEvent, popupAdminPTZ, popupDVRLive, popupRecord, popupLoginPrompt })
                popup.IsOpen = false;
        }

        private void SaveSettings()
        {
            try
            {
                m_Settings.Save(SettingsPath);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("CMS settings " + ex.Message);
            }
        }
        #endregion
    }
}
