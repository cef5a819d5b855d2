using System;
using System.Windows.Forms;

namespace TorlaVo
{
    static class Program
    {
        /// <summary>
        /// The multi-channel playback window: arguments userId [dbClass] (SQLite, the default, or a MySQL class).
        /// </summary>
        [STAThread]
        static void Main(string[] arr)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MultiChsPlayback(arr));
        }
    }
}
