using System.Windows;

namespace QuickPlay
{
    /// <summary>
    /// Edits the time window around the play time (the caller gives ui_chnageprepost its ChangePrePostAlramUI).
    /// </summary>
    public partial class Window_ChangePrePostTime : Window
    {
        public Window_ChangePrePostTime()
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
