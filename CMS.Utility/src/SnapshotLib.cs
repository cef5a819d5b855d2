using System.Data;
using DataAccessLibrary;

namespace CMS.Utility
{
    /// <summary>
    /// The snapshot folder of the CMS: remote_setting.snap_path in the CMS database beside the program.
    /// </summary>
    public class SnapshotLib
    {
        /// <summary>
        /// The folder as stored; "" while remote_setting has no row.
        /// </summary>
        public string GetImagePath()
        {
            DataSet ds = new SQLite_DataAccess().GetInfoData("SELECT snap_path FROM remote_setting");
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) return ds.Tables[0].Rows[0]["snap_path"].ToString();
            return "";
        }
    }
}
