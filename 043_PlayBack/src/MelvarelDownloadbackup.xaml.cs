using System.Windows;
using System.Windows.Controls;
using PlayBack.DB;
using PlayBack.UIData;

namespace PlayBack
{
    /// <summary>
    /// The recordings of an AVM591 (a camera that keeps its own), each marked once downloaded into BackupPath. Open
    /// shows the panel for the camera. The camera's protocol for listing and fetching its files is not in the
    /// product's files, so the list stays empty here.
    /// </summary>
    public partial class MelvarelDownloadbackup : UserControl
    {
        public MelvarelDownloadbackup()
        {
            InitializeComponent();
        }

        public string BackupPath { get; set; }

        public void Open(CameraData camera)
        {
            DataContext = new MelvarelDownloadbackupUIData();
            textblock_device.Text = camera.DeviceName;
            Visibility = Visibility.Visible;
        }

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
