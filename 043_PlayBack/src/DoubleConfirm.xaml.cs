using System.Windows;
using System.Windows.Controls;
using PlayBack.DB;

namespace PlayBack
{
    /// <summary>
    /// A backup's double confirm: a second user who may back up gives a name and password. The result goes to
    /// OnDoubleConfirmResult: true once they are accepted (the panel then hides), false on Cancel.
    /// </summary>
    public partial class DoubleConfirm : UserControl
    {
        public delegate void DoubleConfirmResultDelegate(bool result);
        public event DoubleConfirmResultDelegate OnDoubleConfirmResult;
        public DataBase m_DB;

        public DoubleConfirm()
        {
            InitializeComponent();
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            bool ok = m_DB != null && m_DB.CheckBackupUser(textbox_account.Text, passwordbox_password.Password);
            passwordbox_password.Clear();
            if (!ok)
            {
                MessageBox.Show("Account or password is not correct");
                return;
            }
            Visibility = Visibility.Collapsed;
            if (OnDoubleConfirmResult != null)
                OnDoubleConfirmResult(true);
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            passwordbox_password.Clear();
            if (OnDoubleConfirmResult != null)
                OnDoubleConfirmResult(false);
        }
    }
}
