/*
 * Holds one camera or recorder entry as built by the database layer: address, login, name, group,
 * storage type and permission flags. Further channels of the same source are kept in Subs.
 */
namespace QEagleEyesPlayback.Define
{
    // Statics
    using System.Collections.Generic;
    using System.Dynamic;

    // Dependencies
    using QEagleEyesPlayback.DB;

    public class CQDeviceData 
    {
        public int GroupID
        {
            set;
            get;
        }
        public int DeviceID
        {
            set;
            get;
        }
        public string IP
        {
            set;
            get;
        }
        public int Port 
        {
            set;
            get;
        }
        public string Name
        {
            set;
            get;
        }
        public List<CQDeviceData> Subs
        {
            set;
            get;
        }
        public int Channel
        {
            set;
            get;
        }
        /// <summary>
        /// None is the first member and therefore the default. The device loader drops top-level
        /// entries that are still at None.
        /// </summary>
        public enum StroageTypes
        {
            None,
            NVR,
            DVR,
            Camera,
        }
        public StroageTypes StroageType
        {
            set;
            get;
        }
        public string Account
        {
            set;
            get;
        }
        public string Password
        {
            set;
            get;
        }
        public bool CanPlayBack
        {
            set;
            get;
        }
        public bool CanBackup
        {
            set;
            get;
        }
        public bool CanAllinOne
        {
            set;
            get;
        }
        /// <summary>
        /// Subs is created here so loaders can add to it without a null check.
        /// </summary>
        public CQDeviceData()
        {
            Subs = new List<CQDeviceData>();
        }
    }
}
