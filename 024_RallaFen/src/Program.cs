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

            Application.Run(new VDPlayer(arr));
        }
    }
}
