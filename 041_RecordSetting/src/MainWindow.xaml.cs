namespace RecordSetting
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using CMSDataModel;
    using RecordSetting.Define;
    using RecordSetting.UIData;
    using VMS.CustomMessageBox.WPFControls;

    /// <summary>
    /// The record settings: the recording server's configuration, its failover sources, the drives it may overwrite
    /// and the devices of the CMS, with the channel assignment (PCBDevices) opened from here.
    /// </summary>
    public partial class MainWindow : Window
    {
        // The CMS administrator, whose devices are listed and put on the recorder's channels.
        private const int ADMIN_USER_ID = 1;

        private DataControl DC;
        private CQMainUI m_MainUI;
        private RecordConfig m_RecordConfig;
        private PCBDevices m_PCBDevices;

        public MainWindow(string dbProvider, string configFilePath, string countryCode, bool dbLite)
        {
            InitializeComponent();
            DC = new DataControl(dbProvider, configFilePath, dbLite);
            this.DataContext = m_MainUI = new CQMainUI();

            gridRecordConfig.DataContext = m_RecordConfig = DC.GetRecordConfig();
            foreach (CQFosData fos in DC.GetFosDatas())
                m_MainUI.FosDatas.Add(fos);

            // Ready fixed and removable drives, in the order the system lists them.
            List<string> overwrite = DC.GetOverwritePartitions();
            int index = 0;
            foreach (DriveInfo drive in DriveInfo.GetDrives().Where(x => x.IsReady && (x.DriveType == DriveType.Fixed || x.DriveType == DriveType.Removable)))
                m_MainUI.ListPartition.Add(new Partition(drive, overwrite.Contains(drive.Name), index++));

            LoadDevices();
        }

        private void LoadDevices()
        {
            m_MainUI.ListDevices.Clear();
            foreach (Device dev in DC.GetDeviceList(ADMIN_USER_ID, true, true, true))
                m_MainUI.ListDevices.Add(dev);
        }

        private void BtnChannelDevices_Click(object sender, RoutedEventArgs e)
        {
            // One channel window at a time.
            if (m_PCBDevices != null)
            {
                m_PCBDevices.Activate();
                return;
            }

            m_PCBDevices = new PCBDevices(DC, ADMIN_USER_ID);
            m_PCBDevices.Owner = this;
            m_PCBDevices.OnSettingSaved += (s, data) => LoadDevices();
            m_PCBDevices.OnWindowClosed += (s, data) => m_PCBDevices = null;
            m_PCBDevices.Show();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (DC.SetRecordConfig(m_RecordConfig) & DC.SetOverwritePartitions(m_MainUI.ListPartition.Where(x => x.IsOverwrite).Select(x => x.Drive.Name).ToList()))
                WPFMessageBox.Show("Message", "Saved.", WPFMessageBoxImage.Information);
            else
                WPFMessageBox.Show("Message", "Not saved.", WPFMessageBoxImage.Error);
        }
    }
}
