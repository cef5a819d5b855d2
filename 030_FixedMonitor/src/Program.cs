using System;
using System.Windows.Forms;

namespace FixedMonitor
{
    static class Program
    {
        /// <summary>
        /// Arguments: screenIndex nvrId userId [remote] [full] ["x,y,w,h"] [topMost] [dbType], passed unchanged to
        /// FixedVDPlayer. A layout with no mapped camera closes the form in its constructor; there is nothing to run then.
        /// </summary>
        [STAThread]
        static void Main(string[] arr)
        {
            Application.EnableVisualStyles();

            Application.SetCompatibleTextRenderingDefault(false);

            FixedVDPlayer player = new FixedVDPlayer(arr);
            // Under Mono the loop may miss the end of a window whose handle FormClosing makes again
            // (FormBorderStyle), so the loop ends when the window has closed.
            player.FormClosed += delegate { Application.ExitThread(); };
            if (!player.IsDisposed)
                Application.Run(player);
        }
    }
}
