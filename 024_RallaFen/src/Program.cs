using System;
using System.Windows.Forms;

namespace RallaFen
{
    static class Program
    {
        /// <summary>
        /// Arguments: screenIndex userId [liveType] [liveId] [layout] [page] [res] [audioOut] [dbType], passed
        /// unchanged to VDPlayer.
        /// </summary>
        [STAThread]
        static void Main(string[] arr)
        {
            Application.EnableVisualStyles();

            Application.SetCompatibleTextRenderingDefault(false);

            VDPlayer player = new VDPlayer(arr);
            // Under Mono the loop may miss the end of a window whose handle FormClosing makes again
            // (FormBorderStyle), so the loop ends when the window has closed.
            player.FormClosed += delegate { Application.ExitThread(); };
            Application.Run(player);
        }
    }
}
