/*
 * Starts the message loop with one OCXPlayer built from the raw command-line arguments.
 */
using System;
using System.Windows.Forms;

namespace SelnoviaOCXPlayer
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

            Application.Run(new OCXPlayer(arr));
        }
    }
}
