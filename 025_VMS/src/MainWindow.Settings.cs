using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace VMS
{
    /// <summary>
    /// The settings and what they start (the restarter 027 with its daily restart, the database backup, the live
    /// relogin, the licence-plate listener 023), the settings window that ConfigUI binds, the Plus menu and the plugins.
    /// </summary>
    public partial class MainWindow
    {
        private static readonly string[] PluginCodes = { "AC", "BA", "FD", "FR", "IVS", "LPR", "M", "MS", "OV", "POS", "TL", "VF" };

        private Process m_Restarter;
        private Process m_Alpr;
        private DispatcherTimer m_SettingsTimer;
        private DateTime m_LastRelogin;
        private bool m_Restarting;
        private bool m_BackingUp;

        #region settings at work
        /// <summary>
        /// Starts what the settings say: 027, which starts the CMS again when it is not running (IsAutoRestartCMS), and
        /// 023, the licence-plate listener (IsSupportALPR), taking over ones already running; ends them when off. A
        /// timer does the rest each minute.
        /// </summary>
        private void ApplySystemSettings()
        {
            SysConfigNew config = m_Settings.SysConfig;
            m_Restarter = KeepRunning(m_Restarter, config.IsAutoRestartCMS, "VMSRestart");
            m_Alpr = KeepRunning(m_Alpr, config.IsSupportALPR, "LorvoLio");
            m_LastRelogin = DateTime.Now;
            if (m_SettingsTimer == null)
            {
                m_SettingsTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
                m_SettingsTimer.Tick += SettingsTimer_Tick;
                m_SettingsTimer.Start();
            }
        }

        /// <summary>
        /// Ends what the settings started, but for a daily restart, after which 027 starts the CMS, which takes them
        /// over.
        /// </summary>
        private void CloseSystemSettings()
        {
            if (m_SettingsTimer != null) m_SettingsTimer.Stop();
            if (m_Restarting) return;
            EndProgram(m_Restarter);
            EndProgram(m_Alpr);
        }

        /// <summary>
        /// At CmsRestartTime the CMS closes without asking and 027 starts it again; every ReloginLiveMin minutes the
        /// user's live wall starts anew; the database is backed up when it is due.
        /// </summary>
        private void SettingsTimer_Tick(object sender, EventArgs e)
        {
            SysConfigNew config = m_Settings.SysConfig;
            DateTime now = DateTime.Now;
            TimeSpan at;
            if (config.IsAutoRestartCMS && m_Restarter != null && !m_Restarter.HasExited && TimeSpan.TryParse(config.CmsRestartTime, out at)
                && now.Hour == at.Hours && now.Minute == at.Minutes)
            {
                m_Restarting = m_IsUpdating = true;
                Close();
                return;
            }
            if (config.IsAutoReloginLive && config.ReloginLiveMin > 0 && m_UserId != 0 && now - m_LastRelogin >= TimeSpan.FromMinutes(config.ReloginLiveMin))
            {
                m_LastRelogin = now;
                CloseLiveWalls();
                StartLiveWall();
            }
            if (!m_BackingUp)
            {
                m_BackingUp = true;
                Task.Run(() => m_DB.BackupIfDue(config, now)).ContinueWith(t => m_BackingUp = false);
            }
        }

        /// <summary>
        /// The program beside the CMS that a setting keeps running: the one running or a new one when on, ended when off.
        /// </summary>
        private Process KeepRunning(Process process, bool on, string name)
        {
            if (process != null && process.HasExited) process = null;
            if (on && process == null)
            {
                process = Process.GetProcessesByName(name).FirstOrDefault() ?? ProgramStarter.StartProgram(name + ".exe");
                if (process == null) ShowNotInstalled(name + ".exe");
            }
            else if (!on && process != null)
            {
                EndProgram(process);
                process = null;
            }
            return process;
        }

        private static void EndProgram(Process process)
        {
            if (process != null && !process.HasExited && !process.CloseMainWindow())
                process.Kill();
        }
        #endregion

        #region settings window
        private void config_Click(object sender, MouseButtonEventArgs e)
        {
            ShowSettings(false);
        }

        private void btnTriggerRules_Click(object sender, RoutedEventArgs e)
        {
            popupPlus.IsOpen = false;
            ShowSettings(true);
        }

        /// <summary>
        /// The settings that ConfigUI binds, in a plain window: the system's (SysConfigNew, its MainUI) with the record
        /// folder, unless only the event rules are asked for, and the Plus ones (PlusConfiguration, and the event types
        /// of trigger_type whose events pop up on the live view: "all" or their ids). OK keeps them in the settings
        /// file and applies them.
        /// </summary>
        private void ShowSettings(bool eventRules)
        {
            ConfigUI ui = new ConfigUI { MainUI = Copy(m_Settings.SysConfig), PlusConfig = Copy(m_Settings.PlusConfig) };
            string[] flash = m_Settings.PlusConfig.FlashEventTypes.Split(',');
            foreach (TriggerInfo type in m_DB.GetTriggerTypes())
                ui.ListFlashType.Add(new TriggerType(type.ID, flash.Contains("all") || flash.Contains(type.ID.ToString()), type.Name));
            StackPanel panel = new StackPanel { Margin = new Thickness(8) };
            if (!eventRules)
            {
                ComboBox frequency = new ComboBox { ItemsSource = new[] { "Daily", "Weekly", "Monthly" }, Width = 160 };
                frequency.SetBinding(Selector.SelectedItemProperty, "MainUI.BackupFrequency");
                Button recordDir = new Button { Content = Text("MW:txtBlockDirectorySetting", "Directory Setting"), HorizontalAlignment = HorizontalAlignment.Left };
                recordDir.Click += (s, a) => ShowRecordDir();
                Items(panel, SettingCheck("MW:cfgAutoRestart", "Restart the CMS every day", "MainUI.IsAutoRestartCMS"),
                    SettingField("MW:cfgRestartTime", "Restart time (HH:mm)", "MainUI.CmsRestartTime"),
                    SettingCheck("MW:cfgBackup", "Back up the database", "MainUI.IsAutoBackupDB"),
                    SettingField("MW:cfgBackupFolder", "Backup folder", "MainUI.BackupFolder"),
                    H(new TextBlock { Text = Text("MW:cfgBackupFrequency", "Backup frequency"), Width = 200 }, frequency),
                    SettingCheck("MW:cfgRelogin", "Reconnect the live view", "MainUI.IsAutoReloginLive"),
                    SettingField("MW:cfgReloginMin", "Every (minutes)", "MainUI.ReloginLiveMin"),
                    SettingCheck("MW:cfgALPR", "Licence-plate recognition (LPR)", "MainUI.IsSupportALPR"), recordDir);
            }
            FrameworkElementFactory check = Factory(typeof(CheckBox), ToggleButton.IsCheckedProperty, new Binding("IsSelected"));
            check.SetBinding(ContentControl.ContentProperty, new Binding("Name"));
            ItemsControl types = new ItemsControl { ItemTemplate = new DataTemplate { VisualTree = check }, Margin = new Thickness(16, 0, 0, 0) };
            types.SetBinding(ItemsControl.ItemsSourceProperty, "ListFlashType");
            Button ok = new Button { Content = Text("MW:cfgOK", "OK"), Width = 80 };
            Button cancel = new Button { Content = Text("MW:cfgCancel", "Cancel"), Width = 80 };
            Items(panel, SettingCheck("MW:cfgMultiDisplay", "Multiple displays", "PlusConfig.IsMultiDisplay"),
                SettingCheck("MW:cfgEventSound", "Event sound", "PlusConfig.IsEventSoundOn"),
                SettingCheck("MW:cfgFlashBox", "Event pop-up on the live view", "PlusConfig.IsShowLiveFlashBox"),
                SettingField("MW:cfgFlashBoxTime", "Pop-up time (seconds)", "PlusConfig.FlashBoxTime"),
                new TextBlock { Text = Text("MW:cfgFlashTypes", "Event types that pop up") }, types, H(ok, cancel));
            Window window = new Window { Title = Text("MW:imgConfig", "Settings"), Content = panel, DataContext = ui, Owner = this, SizeToContent = SizeToContent.WidthAndHeight };
            cancel.Click += (s, a) => window.Close();
            ok.Click += (s, a) =>
            {
                ui.PlusConfig.FlashEventTypes = ui.ListFlashType.All(x => x.IsSelected) ? "all" : string.Join(",", ui.ListFlashType.Where(x => x.IsSelected).Select(x => x.ID));
                m_Settings.SysConfig = (SysConfigNew)ui.MainUI;
                m_Settings.PlusConfig = ui.PlusConfig;
                SaveSettings();
                ApplySystemSettings();
                window.Close();
            };
            window.Show();
        }

        private CheckBox SettingCheck(string key, string english, string path)
        {
            CheckBox check = new CheckBox { Content = Text(key, english), Margin = new Thickness(0, 4, 0, 0) };
            check.SetBinding(ToggleButton.IsCheckedProperty, path);
            return check;
        }

        private StackPanel SettingField(string key, string english, string path)
        {
            TextBox box = new TextBox { Width = 160 };
            box.SetBinding(TextBox.TextProperty, new Binding(path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            return H(new TextBlock { Text = Text(key, english), Width = 200 }, box);
        }

        /// <summary>
        /// A copy to edit, so that Cancel leaves the settings as they were.
        /// </summary>
        private static T Copy<T>(T value)
        {
            XmlSerializer xml = new XmlSerializer(typeof(T));
            StringWriter text = new StringWriter();
            xml.Serialize(text, value);
            return (T)xml.Deserialize(new StringReader(text.ToString()));
        }
        #endregion

        #region Plus menu
        private void plus_Click(object sender, MouseButtonEventArgs e)
        {
            popupPlus.IsOpen = !popupPlus.IsOpen;
        }

        /// <summary>
        /// The event monitor program (on 029's library) is not in the product's files.
        /// </summary>
        private void btnEventMonitor_Click(object sender, RoutedEventArgs e)
        {
            popupPlus.IsOpen = false;
            ShowNotInstalled(Text("MW:btnEventMonitor", "Event Monitor"));
        }

        /// <summary>
        /// The health check window (on 032's device tiles) is not in the product's files.
        /// </summary>
        private void btnHealthCheck_Click(object sender, RoutedEventArgs e)
        {
            popupPlus.IsOpen = false;
            ShowNotInstalled(Text("MW:btnHealthCheck", "Health Check"));
        }
        #endregion

        #region plugins
        private ListBoxItem[] PluginItems()
        {
            return new[] { itemPluginAC, itemPluginBA, itemPluginFD, itemPluginFR, itemPluginIVS, itemPluginLPR, itemPluginM, itemPluginMS, itemPluginOV, itemPluginPOS, itemPluginTL, itemPluginVF };
        }

        /// <summary>
        /// The plugin of a row's button (the button's panel is the row's content).
        /// </summary>
        private string PluginOf(object sender)
        {
            return PluginCodes[Array.IndexOf(PluginItems(), ((FrameworkElement)((FrameworkElement)sender).Parent).Parent)];
        }

        /// <summary>
        /// Opens the plugins: a row for each plugin whose program stands beside the CMS (only LPR's, 023, is in the
        /// product's files), or the row that says none is.
        /// </summary>
        private void plugin_Click(object sender, MouseButtonEventArgs e)
        {
            if (!popupPlugin.IsOpen)
            {
                bool lpr = File.Exists(Path.Combine(CmsFolder, "LorvoLio.exe"));
                foreach (ListBoxItem item in PluginItems())
                    item.Visibility = item == itemPluginLPR && lpr ? Visibility.Visible : Visibility.Collapsed;
                itemPluginNO.Visibility = lpr ? Visibility.Collapsed : Visibility.Visible;
            }
            popupPlugin.IsOpen = !popupPlugin.IsOpen;
        }

        /// <summary>
        /// Installing a plugin is its activation, which the licence service refuses.
        /// </summary>
        private void btnPlugin_Click(object sender, RoutedEventArgs e)
        {
            Activate(PluginCodes[Array.IndexOf(new[] { btnPluginAC, btnPluginBA, btnPluginFD, btnPluginFR, btnPluginIVS, btnPluginLPR, btnPluginM,
                btnPluginMS, btnPluginOV, btnPluginPOS, btnPluginTL, btnPluginVF }, sender)]);
        }

        /// <summary>
        /// LPR opens the licence-plate listener (023) unless it runs; the other plugins are not in the product's files.
        /// </summary>
        private void btnPluginOpen_Click(object sender, RoutedEventArgs e)
        {
            string plugin = PluginOf(sender);
            if (plugin != "LPR")
            {
                PluginNotInstalled(plugin);
                return;
            }
            popupPlugin.IsOpen = false;
            if (Process.GetProcessesByName("LorvoLio").Length > 0) return;
            m_Alpr = ProgramStarter.StartProgram("LorvoLio.exe");
            if (m_Alpr == null) ShowNotInstalled("LorvoLio.exe");
        }

        private void btnPluginSetup_Click(object sender, RoutedEventArgs e)
        {
            PluginNotInstalled(PluginOf(sender));
        }

        private void btnPluginLive_Click(object sender, RoutedEventArgs e)
        {
            PluginNotInstalled(PluginOf(sender));
        }

        private void btnPluginStat_Click(object sender, RoutedEventArgs e)
        {
            PluginNotInstalled(PluginOf(sender));
        }

        private void PluginNotInstalled(string plugin)
        {
            ShowNotInstalled(string.Format(Text("MW:msgPlugin", "Plugin {0}"), plugin));
        }
        #endregion
    }
}
