/*
 * Opens a maximized form that hosts a WPF multi-playback control in an ElementHost. The
 * constructor reads a user ID and optional database class from its arguments, and picks a config
 * file from that class. It reads the playback count to title the window, then sets up the control
 * and attaches it.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

using DataAccessLibrary;
using MPlayBack = MultiPlayBack.UI;

namespace TorlaVo
{
    public partial class MultiChsPlayback : Form
    {
        private DataAccess DA;
        private SQLite_DataAccess DALite;

        public MultiChsPlayback(string[] arr)
        {
            InitializeComponent();

            // arr needs at least one element, and arr[0] must parse as an integer at
            // Convert.ToInt32.
            string userID = arr[0];
            string dbClass = "SQLite";
            if (arr.Length > 1)
            {
                dbClass = arr[1];
            }

            Debug.WriteLine("[LOG] DB Class: " + dbClass);

            string configFile = "avm600system.db3";

            // Any class containing "MySQL" uses the config file; every other value, including the
            // default, uses the database file.
            if (dbClass.Contains("MySQL"))
                configFile = "CMS.exe.config";

            DA = new DataAccess(dbClass, configFile);
            DALite = new SQLite_DataAccess();

            string sql = "SELECT max_multipalyback_count FROM system_config";
            DataTable DT = DA.GetInfoData(sql).Tables[0];

            // With no rows, the title keeps the designer text.
            if (DT.Rows.Count > 0)
                this.Text = string.Format("{0} CHs Playback", DT.Rows[0][0].ToString());


            MPlayBack.MultiPlayback multiCHsPlayback = new MPlayBack.MultiPlayback();
            multiCHsPlayback.UserID = Convert.ToInt32(userID);
            // The control gets the SQLite path and loopback address whatever dbClass is.
            multiCHsPlayback.SQLite = Application.StartupPath + @"\avm600system.db3";
            multiCHsPlayback.MySQLIP = "127.0.0.1";

            ehMultiCHsPlayback.Child = multiCHsPlayback;

            this.WindowState = FormWindowState.Maximized;

            string curPath = Application.StartupPath;
            Hashtable ht = new Hashtable();
        }
    }
}
