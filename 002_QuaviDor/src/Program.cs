using System;
using System.Windows.Forms;

namespace QuaviDor
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main(string[] arr)
        {
            Application.EnableVisualStyles();

            Application.SetCompatibleTextRenderingDefault(false);

            // Command-line arguments pass unchanged to OneRallaFen: screen index, user id, NVR id, block index,
            // window position "x,y,w,h" or "", and optionally the connection type.
            Application.Run(new OneRallaFen(arr));
        }
    }
}
