using System.Windows;

namespace AllinOnePlayBack.UI
{
    /// <summary>
    /// Picks a recorder of the list the caller gives as DataContext (AllinOneDeviceList).
    /// </summary>
    public partial class Window_DeviceList : Window
    {
        public Window_DeviceList()
        {
            InitializeComponent();
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
