using System;
using System.Windows.Forms;

namespace SelnoviaLiveMonitor
{
    static class Program
    {
        /// <summary>
        /// The arguments pass unchanged to SelnoviaVDPlayer: area id, user id, database type, device id.
        /// </summary>
        [STAThread]
        static void Main(string[] arr)
        {
            Application.EnableVisualStyles();

            Application.SetCompatibleTextRenderingDefault(false);

            Application.Run(new SelnoviaVDPlayer(arr));
        }
    }
}
