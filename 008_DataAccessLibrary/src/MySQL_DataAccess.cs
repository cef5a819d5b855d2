/*
 * Wraps a MySQL database behind one class: connection settings come from a mapped exe
 * configuration file, the database name, user and password are decrypted through a Security
 * object, and builders turn them into ODBC or MySqlClient connection strings for the configured
 * host or for a caller-given ip and port. The query, insert, update and batch methods each hold
 * the instance lock, and several reuse ODBC connections kept in fields between calls. The
 * parameterless builders also cache the decrypted credentials in fields, and the mysqldump and
 * mysql command-line paths read those fields, so a builder must run before a backup, import or
 * recovery. Helpers also write and read CSV files, compare DataTables and stop or start the
 * database service around a restore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Linq;
using System.Web;
using MySql;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.ServiceProcess;

namespace DataAccessLibrary
{
    /// <summary>
    /// Each instance has its own lock and its own kept connections, so two instances never
    /// serialize against each other; the tool paths and the backup folder are static and are shared
    /// by every instance.
    /// </summary>
    public class MySQL_DataAccess
	{
        
		/// <summary>
		/// Resolves the config file against the application's base directory rather than the
		/// current directory, so it does not depend on where the process was started from.
		/// </summary>
		public MySQL_DataAccess()
		{
            string strConfigFile = System.AppDomain.CurrentDomain.BaseDirectory + "MainControlPanel.exe.config";
            // The second file name is used only when the first file is absent; nothing checks that
            // the second one exists before it is opened.
            if (!System.IO.File.Exists(strConfigFile)) strConfigFile = System.AppDomain.CurrentDomain.BaseDirectory + "CMS.exe.config";
            ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap();
            configFileMap.ExeConfigFilename = strConfigFile;
            
            config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);

            // Only the host is cached at construction, so strDBHost_ can be read right away; the
            // port, database, user and password fields stay empty until one of the parameterless
            // connection-string builders runs.
            if (config.AppSettings.Settings["DBHost"] != null) strDBHost_ = config.AppSettings.Settings["DBHost"].Value;

		}
        /// <summary>
        /// Takes an explicit config path with no fallback, and otherwise sets up the same state as
        /// the parameterless constructor.
        /// </summary>
        public MySQL_DataAccess(string strConfigFile)
        {
            ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap();
            configFileMap.ExeConfigFilename = strConfigFile;

            config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);

            if (config.AppSettings.Settings["DBHost"] != null) strDBHost_ = config.AppSettings.Settings["DBHost"].Value;
        }

        //Start for lock if using only 1 instance.
        private object syncRoot = new object();
        //End for lock if using only 1 instance.

        private Security s = new Security();
        /// <summary>
        /// Written only by the parameterless GetOdbcConnStr; GetConn and every local kept
        /// connection are built from it, so it is empty until a local method has called that
        /// builder.
        /// </summary>
        private string strConnString = "";
        private string strDriver_ = "";
        /// <summary>
        /// Public and rewritten by every builder that finds its keys; GetMyConnStr(ip, port) sets
        /// it to the caller's ip, which redirects ImportDB to that host.
        /// </summary>
        public  string strDBHost_ = "";
        private string strDBHostPort_ = "";        
        /// <summary>
        /// These decrypted values feed the mysqldump and mysql arguments, and only the
        /// connection-string builders assign them.
        /// </summary>
        private string strDatabase_ = "";
        private string strUsername_ = "";
        private string strPassword_ = "";

        //Start : 不要有subthread,避免DB exception
        private OdbcConnection AddInfoConn = null;
        /// <summary>
        /// The remote fields are re-targeted through KeepConn whenever the ip, port or credentials
        /// change, while the local fields are created once from strConnString and are never
        /// rebuilt, so a later host change in the config does not reach them.
        /// </summary>
        private OdbcConnection RemoteAddInfoConn = null;
        /// <summary>
        /// Shared by AddInfoDataFromSameConn and UpdateInfoDataFromSameConn, which both leave it
        /// open between calls.
        /// </summary>
        private OdbcConnection alwaysOConn = null;
        private OdbcConnection GetInfoConn = null;
        private OdbcConnection RemoteConn = null;
        /// <summary>
        /// Used only by GetInfoDataFromSameConn, which closes it at the end of every call, so it is
        /// the same object each time but it is reopened on each call.
        /// </summary>
        private OdbcConnection alwaysConn = null;        
        private OdbcConnection UpdateInfoConn = null;
        private OdbcConnection UpdateRemoteInfoConn = null;
        //End : 不要有subthread,避免DB exception
        private string strRemoteAddInfoConn, strRemoteConn, strUpdateRemoteInfoConn;

        /// <summary>
        /// A kept remote connection serves only the server it was opened for; another ip or port gets a new one.
        /// </summary>
        private static void KeepConn(ref OdbcConnection conn, ref string strKept, string strConnString)
        {
            // The comparison covers the whole connection string, so a change of port, database or
            // credentials counts as a new server too, not only a change of ip. On the first call
            // both conn and strKept are null, so the method falls through and creates the
            // connection.
            if (conn != null && strKept == strConnString) return;
            // The old connection is closed before it is replaced, so a kept connection never stays
            // open once it is no longer referenced.
            if (conn != null) conn.Close();
            conn = new OdbcConnection(strConnString);
            // Recording the string here makes the next call with the same target return at the
            // first check.
            strKept = strConnString;
        }

        /// <summary>
        /// Public, and SetDBIP saves edits to it back to the mapped file; the builders read it
        /// again on every call, so a change to it reaches the next connection string.
        /// </summary>
        public System.Configuration.Configuration config;
        
        /// <summary>
        /// Used only by BackupTargetTable, which starts this executable directly.
        /// </summary>
        private static string strMySQLPath_ = @"C:\Program Files (x86)\MySQL\MySQL Server 5.0\bin\mysqldump.exe";
        /// <summary>
        /// BackupDB and RecoveryDB look for mysqldump.exe and mysql.exe in this folder.
        /// </summary>
        private static string strMySQLbinPath_ = @"C:\Program Files (x86)\MySQL\MySQL Server 5.0\bin";
        /// <summary>
        /// Static, so a non-empty path passed to BackupDB replaces it for every instance, and
        /// RecoveryDB then reads backups from it. It ends with a separator and BackupDB appends the
        /// file name directly, so a replacement path needs its own trailing backslash: "D:\bak"
        /// would give "D:\bakDB_….sql".
        /// </summary>
        private static string strBackupFolder_ = @"C:\Program Files (x86)\CMS\NVR\data\DB\";
        /// <summary>
        /// DeleteOldDBFiles removes every file in this folder while the service is stopped.
        /// </summary>
        private static string strPreviousFolder_ = @"C:\Program Files (x86)\MySQL\MySQL Server 5.0\data\avm600system\";

        /// <summary>
        /// Sorts files oldest first by last write time, so after Array.Sort the newest file sits at
        /// the highest index, where RecoveryDB starts its search.
        /// </summary>
        public class FilesDateComparer : IComparer
        {
            /// <summary>
            /// Compare the last write times of two files.
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            /// <returns></returns>
            public int Compare(object x, object y)
            {
                int iRt = 0;
                // The arguments are cast directly, so anything other than FileInfo throws
                // InvalidCastException during the sort.
                FileInfo fileX = (FileInfo)x, fileY = (FileInfo)y;
                // Equal times give 0, so Array.Sort may place files with the same timestamp in
                // either order.
                if (fileX.LastWriteTime == fileY.LastWriteTime)
                {
                    iRt = 0;
                }
                else if (fileX.LastWriteTime > fileY.LastWriteTime)
                {
                    iRt = 1;
                }
                else
                {
                    iRt = -1;
                }
                return iRt;
            }
        }
        #region Security Functions
        /// <summary>
        /// Both security methods hand the text to the same Security instance that decrypts the
        /// config values, so text encrypted here can be stored in the config keys and read back by
        /// the builders.
        /// </summary>
        public string EncryptString(string plaintext)
        {
            return s.Encrypt(plaintext);
        }

        public string DecryptString(string ciphertext)
        {
            return s.Decrypt(ciphertext);
        }
        #endregion

        /// <summary>
        /// Get the connection string and assign it into stetting properties.
        /// </summary>
        private void GetOdbcConnStr()
        {
            // Runs at the start of every local method, so the connection string and the cached
            // credential fields follow the current config. When DBHost exists the other four keys
            // are assumed present: if, for example, Database is missing, its .Value throws
            // NullReferenceException after the host and port fields have already been updated, and
            // the catch builds the fixed local fallback.
            try
            {
                if (config.AppSettings.Settings["DBHost"] != null)
                {
                    strDBHost_ = config.AppSettings.Settings["DBHost"].Value;
                    strDBHostPort_ = config.AppSettings.Settings["DBHostPort"].Value;
                    // Decryption runs here and again inside the format below, so the fields and
                    // the connection string come from two separate calls on the same values.
                    strDatabase_ = s.Decrypt(config.AppSettings.Settings["Database"].Value);
                    strUsername_ = s.Decrypt(config.AppSettings.Settings["Username"].Value);
                    strPassword_ = s.Decrypt(config.AppSettings.Settings["Password"].Value);

                    strConnString = string.Format("DRIVER={0};", "{MySQL ODBC 5.1 Driver}") +
                           string.Format("SERVER={0};PORT={1};DATABASE={2};UID={3};PWD={4};OPTION=3;",
                           config.AppSettings.Settings["DBHost"].Value,
                           config.AppSettings.Settings["DBHostPort"].Value,
                           s.Decrypt(config.AppSettings.Settings["Database"].Value),
                           s.Decrypt(config.AppSettings.Settings["Username"].Value),
                           s.Decrypt(config.AppSettings.Settings["Password"].Value));
                }
                else
                {
                    // Without a DBHost key the fields are not reset, so they keep whatever an
                    // earlier call stored while the connection string points at the fixed local
                    // host on port 3306.
                    strConnString = "DRIVER={MySQL ODBC 5.1 Driver};" +
                                    string.Format("SERVER={0};PORT={1};DATABASE={2};UID={3};PWD={4};OPTION=3;",
                                    "127.0.0.1",
                                    "3306",
                                    s.Decrypt(""),
                                    s.Decrypt(""),
                                    s.Decrypt(""));
                }
            }
            catch (Exception e)
            {
                // Any exception, whether from a missing key or from Decrypt, ends here, and only
                // the exception message goes to debug output.
                strConnString = "DRIVER={MySQL ODBC 5.1 Driver};" +
                                        string.Format("SERVER={0};PORT={1};DATABASE={2};UID={3};PWD={4};OPTION=3;",
                                        "127.0.0.1",
                                        "3306",
                                        s.Decrypt(""),
                                        s.Decrypt(""),
                                        s.Decrypt(""));
                Debug.WriteLine("EXCEPTION in MySQL_DataAccess.GetConnStr: " + e.Message);
				
            }
        }
        /// <summary>
        /// Builds the remote string for a caller-given ip and port and returns it instead of
        /// storing it, so remote calls never disturb strConnString or the cached credential fields.
        /// Its check is on the Database key, not DBHost, so it works for configs that hold no host.
        /// </summary>
        private string GetOdbcConnStr(string strIp, string strPort)
        {
            string strConn;
            try
            {
                if (config.AppSettings.Settings["Database"] != null)
                {
                    strConn = string.Format("DRIVER={0};", "{MySQL ODBC 5.1 Driver}") +
                               string.Format("SERVER={0};PORT={1};DATABASE={2};UID={3};PWD={4};OPTION=3;",
                               strIp,
                               strPort,
                               s.Decrypt(config.AppSettings.Settings["Database"].Value),
                               s.Decrypt(config.AppSettings.Settings["Username"].Value),
                               s.Decrypt(config.AppSettings.Settings["Password"].Value));
                }
                else
                {
                    // Without a Database key the caller's ip and port are still used, with
                    // credentials decrypted from empty strings.
                    strConn = "DRIVER={MySQL ODBC 5.1 Driver};" +
                                    string.Format("SERVER={0};PORT={1};DATABASE={2};UID={3};PWD={4};OPTION=3;",
                                    strIp,
                                    strPort,
                                    s.Decrypt(""),
                                    s.Decrypt(""),
                                    s.Decrypt(""));
                }
            }
            catch (Exception e)
            {
                strConn = "DRIVER={MySQL ODBC 5.1 Driver};" +
                        string.Format("SERVER={0};PORT={1};DATABASE={2};UID={3};PWD={4};OPTION=3;",
                        strIp,
                        strPort,
                        s.Decrypt(""),
                        s.Decrypt(""),
                        s.Decrypt(""));
                Debug.WriteLine("EXCEPTION in MySQL_DataAccess.GetConnStr2: " + e.Message);

            }
            return strConn;
        }

        /// <summary>
        /// Same lookup and side effects as the parameterless GetOdbcConnStr, but without the DRIVER
        /// clause, and the result is returned rather than stored in strConnString.
        /// </summary>
        public string ReturnConnStr()
        {
            string strConn;
            try
            {
                if (config.AppSettings.Settings["DBHost"] != null)
                {
                    strDBHost_ = config.AppSettings.Settings["DBHost"].Value;
                    strDBHostPort_ = config.AppSettings.Settings["DBHostPort"].Value;
                    strDatabase_ = s.Decrypt(config.AppSettings.Settings["Database"].Value);
                    strUsername_ = s.Decrypt(config.AppSettings.Settings["Username"].Value);
                    strPassword_ = s.Decrypt(config.AppSettings.Settings["Password"].Value);
                    strConn = string.Format("SERVER={0};PORT={1};DATABASE={2};UID={3};PWD={4};OPTION=3;",
                             config.AppSettings.Settings["DBHost"].Value,
                             config.AppSettings.Settings["DBHostPort"].Value,
                             s.Decrypt(config.AppSettings.Settings["Database"].Value),
                             s.Decrypt(config.AppSettings.Settings["Username"].Value),
                             s.Decrypt(config.AppSettings.Settings["Password"].Value));
                }
                else
                {
                    strConn = string.Format("SERVER={0};PORT={1};DATABASE={2};UID={3};PWD={4};OPTION=3;",
                                    "127.0.0.1",
                                    "3306",
                                    s.Decrypt(""),
                                    s.Decrypt(""),
                                    s.Decrypt(""));
                }
            }
            catch (Exception e)
            {
                strConn = string.Format("SERVER={0};PORT={1};DATABASE={2};UID={3};PWD={4};OPTION=3;",
                        "127.0.0.1",
                        "3306",
                        s.Decrypt(""),
                        s.Decrypt(""),
                        s.Decrypt(""));
                Debug.WriteLine("EXCEPTION in MySQL_DataAccess.GetConnStr: " + e.Message);
            }
            return strConn;
        }

        /// <summary>
        /// Produces a string without the DRIVER and OPTION parts, in the form MySqlConnection and
        /// MySqlBackup take; it updates the same cached fields as the ODBC builder.
        /// </summary>
        public string GetMyConnStr()
        {
            string strConn;
            try
            {
                if (config.AppSettings.Settings["DBHost"] != null)
                {
                    strDBHost_ = config.AppSettings.Settings["DBHost"].Value;
                    strDBHostPort_ = config.AppSettings.Settings["DBHostPort"].Value;
                    strDatabase_ = s.Decrypt(config.AppSettings.Settings["Database"].Value);
                    strUsername_ = s.Decrypt(config.AppSettings.Settings["Username"].Value);
                    strPassword_ = s.Decrypt(config.AppSettings.Settings["Password"].Value);
                    strConn = string.Format("SERVER={0};PORT={1};DATABASE={2};UID={3};PWD={4};",
                             config.AppSettings.Settings["DBHost"].Value,
                             config.AppSettings.Settings["DBHostPort"].Value,
                             s.Decrypt(config.AppSettings.Settings["Database"].Value),
                             s.Decrypt(config.AppSettings.Settings["Username"].Value),
                             s.Decrypt(config.AppSettings.Settings["Password"].Value));
                }
                else
                {
                    strConn = string.Format("SERVER={0};PORT={1};DATABASE={2};UID={3};PWD={4};",
                                    "127.0.0.1",
                                    "3306",
                                    s.Decrypt(""),
                                    s.Decrypt(""),
                                    s.Decrypt(""));
                }
            }
            catch (Exception e)
            {
                strConn = string.Format("SERVER={0};PORT={1};DATABASE={2};UID={3};PWD={4};",
                        "127.0.0.1",
                        "3306",
                        s.Decrypt(""),
                        s.Decrypt(""),
                        s.Decrypt(""));
                Debug.WriteLine("EXCEPTION in MySQL_DataAccess.GetConnStr: " + e.Message);
            }
            return strConn;
        }

        /// <summary>
        /// Unlike the ODBC remote builder, this one overwrites strDBHost_ and strDBHostPort_ with
        /// the caller's values. After AddRemoteLogoInfoData, for example, ImportDB targets that
        /// remote host until a config-based builder runs again.
        /// </summary>
        public string GetMyConnStr(string strIp, string strPort)
        {
            string strConn;
            try
            {
                if (config.AppSettings.Settings["Database"] != null)
                {
                    strDBHost_ = strIp;
                    strDBHostPort_ = strPort;
                    strDatabase_ = s.Decrypt(config.AppSettings.Settings["Database"].Value);
                    strUsername_ = s.Decrypt(config.AppSettings.Settings["Username"].Value);
                    strPassword_ = s.Decrypt(config.AppSettings.Settings["Password"].Value);

                    strConn = string.Format("SERVER={0};PORT={1};DATABASE={2};UID={3};PWD={4};",
                           strIp,
                           strPort,
                           s.Decrypt(config.AppSettings.Settings["Database"].Value),
                           s.Decrypt(config.AppSettings.Settings["Username"].Value),
                           s.Decrypt(config.AppSettings.Settings["Password"].Value));
                }
                else
                {
                    // The fields are left untouched in this branch, so the host fields keep their
                    // earlier values even though the returned string names the caller's ip.
                    strConn = string.Format("SERVER={0};PORT={1};DATABASE={2};UID={3};PWD={4};",
                                    strIp,
                                    strPort,
                                    s.Decrypt(""),
                                    s.Decrypt(""),
                                    s.Decrypt(""));
                }
            }
            catch (Exception e)
            {
                strConn = string.Format("SERVER={0};PORT={1};DATABASE={2};UID={3};PWD={4};",
                        strIp,
                        strPort,
                        s.Decrypt(""),
                        s.Decrypt(""),
                        s.Decrypt(""));
                Debug.WriteLine("EXCEPTION in MySQL_DataAccess.GetConnStr: " + e.Message);
            }
            return strConn;
        }

        /// <summary>
        /// Reads the config on each call instead of the cached field, so it reflects SetDBIP at
        /// once.
        /// </summary>
        public string GetDBIP()
        {
            if (config.AppSettings.Settings["DBHost"] != null)
            {
                return config.AppSettings.Settings["DBHost"].Value;                
            }
            return "127.0.0.1";

        }

        /// <summary>
        /// Updates the value only when the key already exists, so it never adds DBHost to a config
        /// that lacks it. Save writes the mapped file; the kept local connections are not rebuilt
        /// and go on using the host they were created with.
        /// </summary>
        public void SetDBIP(string strIP)
        {
            if (config.AppSettings.Settings["DBHost"] != null)
            {
                config.AppSettings.Settings["DBHost"].Value = strIP;
                config.Save(); 
            }

        }

        /// <summary>
        /// Establish a test connection to see DB server is alive or not.
        /// </summary>
        /// <returns></returns>
        public bool TryConnectToDB(string strIp, string strPort)
        {
            // Returns true only when Open completes; any exception from Open, whether a bad host,
            // port, credentials or driver, gives false, and only its message reaches debug output.
            bool bRt = true;
            string strConnString = GetOdbcConnStr(strIp, strPort);

            OdbcConnection conn = new OdbcConnection(strConnString);
            try
            {
                conn.Open();                
            }
            catch (Exception e)
            {
                bRt = false;
                Debug.WriteLine(e.Message);
            }
            return bRt;

        }

        /// <summary>
        /// Returns a new, unopened connection that the caller owns. Its string comes from the last
        /// local builder call and is empty if none has run yet.
        /// </summary>
        public OdbcConnection GetConn()
        {
            OdbcConnection Conn = new OdbcConnection(strConnString);
            return Conn;
        }

        /// <summary>
        /// Insert new data with target SQL string when we need to get the added record ID.
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public int AddInfoData(string strSQL)
        {
            // The lock covers the whole insert and identity lookup, so another call on this
            // instance cannot run a statement on AddInfoConn between the two steps.
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                GetOdbcConnStr();

                int iLastID = 0;
                // The connection is created once and then reused, even if the config host changes
                // later.
                if (AddInfoConn == null) AddInfoConn = new OdbcConnection(strConnString);
                OdbcCommand Comm = new OdbcCommand(strSQL, AddInfoConn);

                try
                {

                    // Only the Closed state leads to Open; the connection stays open after the
                    // call so the next insert can reuse it.
                    if (AddInfoConn.State == ConnectionState.Closed) AddInfoConn.Open();

                    object dr;
                    dr = Comm.ExecuteNonQuery();


                    // The identity is per connection session, so the query has to run on the
                    // connection that executed the insert. On another connection it would report
                    // that session's last insert.
                    Comm.CommandText = "SELECT @@IDENTITY AS 'LastID'";
                    iLastID = Convert.ToInt32(Comm.ExecuteScalar());

                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.StackTrace);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.Message);
                    // 0 stands for failure, so callers cannot tell a failed insert from a table
                    // whose identity is 0.
                    iLastID = 0;
                }
                finally
                {
                }
                return iLastID;

            } // End lock if using only 1 instance.

        }

        /// <summary>
        /// Insert new data with target P2P CMS SQL string when we need to get the added record ID.
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public int AddRemoteInfoData(string strSQL, string strIp)
        {
            // Fills in port 3306 for callers that pass only an ip.
            return AddRemoteInfoData(strSQL, strIp, "3306");
        }
        public int AddRemoteInfoData(string strSQL, string strIp, string strPort)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                // This local strConnString hides the field of the same name, so a remote insert
                // leaves the local connection string as it was.
                string strConnString = GetOdbcConnStr(strIp, strPort);
                int iLastID = 0;
                // The remote connection stays open after the call, and it is replaced only when
                // the target string changes.
                KeepConn(ref RemoteAddInfoConn, ref strRemoteAddInfoConn, strConnString);
                OdbcCommand Comm = new OdbcCommand(strSQL, RemoteAddInfoConn);
                
                try
                {
                    if( RemoteAddInfoConn.State == ConnectionState.Closed ) RemoteAddInfoConn.Open();
                    object dr;
                    dr = Comm.ExecuteNonQuery();

                    Comm.CommandText = "SELECT @@IDENTITY AS 'LastID'";
                    iLastID = Convert.ToInt32(Comm.ExecuteScalar());

                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.StackTrace);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.Message);
                    iLastID = 0;
                }
                finally
                {
                }
                return iLastID;

            } // End lock if using only 1 instance.
        }

        /// <summary>
        /// Insert new LOGO record.
        /// </summary>
        /// <param name="strSQL"></param>
        /// <param name="byteLogo"></param>
        /// <param name="byteAdImage"></param>
        /// <returns></returns>
        public int AddLogoInfoData(string strSQL, byte[] byteLogo, byte[] byteAdImage)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                // Uses MySqlClient rather than ODBC so the two images can be bound as named
                // MediumBlob parameters; strSQL must refer to @logo and @ad_image.
                string strConnString = GetMyConnStr();
                int iLastID = 0;
                try
                {
                    // A fresh connection for each call, disposed when the block ends, so nothing
                    // stays open between calls.
                    using (MySqlConnection Conn = new MySqlConnection(strConnString))
                    {

                        if (Conn.State == ConnectionState.Closed) Conn.Open();
                        using (MySqlCommand Comm = new MySqlCommand(strSQL, Conn))
                        {
                            Comm.Parameters.Add("@logo", MySqlDbType.MediumBlob).Value = byteLogo;
                            Comm.Parameters.Add("@ad_image", MySqlDbType.MediumBlob).Value = byteAdImage;
                            object dr;
                            dr = Comm.ExecuteNonQuery();

                            // The identity query runs on Comm while Conn is still open, before the
                            // using block disposes it, so it reads this insert's session.
                            Comm.CommandText = "SELECT @@IDENTITY AS 'LastID'";
                            iLastID = Convert.ToInt32(Comm.ExecuteScalar());
                        }
                        Conn.Close();
                    }
                }
                catch (Exception e)
                {
                    // Open, insert and identity failures all return 0.
                    iLastID = 0;
                    Debug.WriteLine(e.StackTrace);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.Message);
                }
                return iLastID;

            } // End lock if using only 1 instance.

        }
        public int AddRemoteLogoInfoData(string strSQL, byte[] byteLogo, byte[] byteAdImage, string strIp, string strPort)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                // The remote MySqlClient builder also moves strDBHost_ and strDBHostPort_ to this
                // ip and port.
                string strConnString = GetMyConnStr(strIp, strPort);
                int iLastID = 0;
                try
                {
                    using (MySqlConnection Conn = new MySqlConnection(strConnString))
                    {

                        if (Conn.State == ConnectionState.Closed) Conn.Open();
                        using (MySqlCommand Comm = new MySqlCommand(strSQL, Conn))
                        {
                            Comm.Parameters.Add("@logo", MySqlDbType.MediumBlob).Value = byteLogo;
                            Comm.Parameters.Add("@ad_image", MySqlDbType.MediumBlob).Value = byteAdImage;
                            object dr;
                            dr = Comm.ExecuteNonQuery();

                            Comm.CommandText = "SELECT @@IDENTITY AS 'LastID'";
                            iLastID = Convert.ToInt32(Comm.ExecuteScalar());
                        }
                        Conn.Close();
                    }
                }
                catch (Exception e)
                {
                    iLastID = 0;
                    Debug.WriteLine(e.StackTrace);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.Message);
                }
                return iLastID;

            } // End lock if using only 1 instance.
        }

        /// <summary>
        /// Insert new MAP record when we need to get the added record ID.
        /// </summary>
        /// <param name="strSQL"></param>
        /// <param name="byteMap"></param>
        /// <returns></returns>
        public int AddMapInfoData(string strSQL, byte[] byteMap) 
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                string strConnString = GetMyConnStr();
                int iLastID = 0;
                try
                {
                    using (MySqlConnection Conn = new MySqlConnection(strConnString))
                    {

                        if (Conn.State == ConnectionState.Closed) Conn.Open();
                        using (MySqlCommand Comm = new MySqlCommand(strSQL, Conn))
                        {
                            // The SQL must name @floor_image; otherwise the same fresh-connection,
                            // blob-insert and identity steps as AddLogoInfoData apply.
                            Comm.Parameters.Add("@floor_image", MySqlDbType.MediumBlob).Value = byteMap;
                            object dr;
                            dr = Comm.ExecuteNonQuery();

                            Comm.CommandText = "SELECT @@IDENTITY AS 'LastID'";
                            iLastID = Convert.ToInt32(Comm.ExecuteScalar());
                        }
                        Conn.Close();
                    }
                }
                catch (Exception e)
                {
                    iLastID = 0;
                    Debug.WriteLine(e.StackTrace);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.Message);
                }
                return iLastID;

            } // End lock if using only 1 instance.
        }

        /// <summary>
        /// Insert new overview images record.
        /// </summary>
        /// <param name="strSQL"></param>
        /// <param name="byteMap"></param>
        /// <returns></returns>
        public int AddOVImageInfoData(string strSQL, byte[] byteMap)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                string strConnString = GetMyConnStr();
                int iLastID = 0;
                try
                {
                    using (MySqlConnection Conn = new MySqlConnection(strConnString))
                    {

                        if (Conn.State == ConnectionState.Closed) Conn.Open();
                        using (MySqlCommand Comm = new MySqlCommand(strSQL, Conn))
                        {
                            // The SQL must name @default_image for the image bytes.
                            Comm.Parameters.Add("@default_image", MySqlDbType.MediumBlob).Value = byteMap;
                            object dr;
                            dr = Comm.ExecuteNonQuery();

                            Comm.CommandText = "SELECT @@IDENTITY AS 'LastID'";
                            iLastID = Convert.ToInt32(Comm.ExecuteScalar());
                        }
                        Conn.Close();
                    }
                }
                catch (Exception e)
                {
                    iLastID = 0;
                    Debug.WriteLine(e.StackTrace);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.Message);
                }
                return iLastID;

            } // End lock if using only 1 instance.
        }


        /// <summary>
        /// Insert new MAP record when we need to get the added record ID for P2P CMS.
        /// </summary>
        /// <param name="strSQL"></param>
        /// <param name="byteMap"></param>
        /// <returns></returns>
        public int AddRemoteMapInfoData(string strSQL, byte[] byteMap, string strIp, string strPort)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                // Builds the remote string through GetMyConnStr(ip, port), which also retargets
                // the cached host fields.
                string strConnString = GetMyConnStr(strIp, strPort);
                int iLastID = 0;
                try
                {
                    using (MySqlConnection Conn = new MySqlConnection(strConnString))
                    {

                        if (Conn.State == ConnectionState.Closed) Conn.Open();
                        using (MySqlCommand Comm = new MySqlCommand(strSQL, Conn))
                        {
                            Comm.Parameters.Add("@floor_image", MySqlDbType.MediumBlob).Value = byteMap;
                            object dr;
                            dr = Comm.ExecuteNonQuery();

                            Comm.CommandText = "SELECT @@IDENTITY AS 'LastID'";
                            iLastID = Convert.ToInt32(Comm.ExecuteScalar());
                        }
                        Conn.Close();
                    }
                }
                catch (Exception e)
                {
                    iLastID = 0;
                    Debug.WriteLine(e.StackTrace);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.Message);
                }
                return iLastID;

            } // End lock if using only 1 instance.
        }

        /// <summary>
        /// Insert new Overview images record for P2P CMS.
        /// </summary>
        /// <param name="strSQL"></param>
        /// <param name="byteMap"></param>
        /// <returns></returns>
        public int AddRemoteOVImageInfoData(string strSQL, byte[] byteMap, string strIp, string strPort)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                // Same as AddOVImageInfoData, but against the caller's server.
                string strConnString = GetMyConnStr(strIp, strPort);
                int iLastID = 0;
                try
                {
                    using (MySqlConnection Conn = new MySqlConnection(strConnString))
                    {

                        if (Conn.State == ConnectionState.Closed) Conn.Open();
                        using (MySqlCommand Comm = new MySqlCommand(strSQL, Conn))
                        {
                            Comm.Parameters.Add("@default_image", MySqlDbType.MediumBlob).Value = byteMap;
                            object dr;
                            dr = Comm.ExecuteNonQuery();

                            Comm.CommandText = "SELECT @@IDENTITY AS 'LastID'";
                            iLastID = Convert.ToInt32(Comm.ExecuteScalar());
                        }
                        Conn.Close();
                    }
                }
                catch (Exception e)
                {
                    iLastID = 0;
                    Debug.WriteLine(e.StackTrace);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.Message);
                }
                return iLastID;

            } // End lock if using only 1 instance.
        }


        /// <summary>
        /// This is for batch insert.
        /// </summary>
        /// <param name="listSQL"></param>
        /// <returns></returns>
        public bool AddBatchInfoData(List<string> listSQL)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                // All statements run in order inside one transaction on a fresh connection. If any
                // statement throws, Commit is skipped, and disposing the uncommitted transaction
                // rolls back the statements before it. An empty list commits nothing and returns
                // true.
                GetOdbcConnStr();
                bool bRt = true;

                try
                {
                    using (OdbcConnection conn = new OdbcConnection(strConnString))
                    {
                        if (conn.State == ConnectionState.Closed) conn.Open();

                        using (OdbcTransaction transaction = conn.BeginTransaction())
                        {
                            using (OdbcCommand cmd = new OdbcCommand())
                            {
                                cmd.Connection = conn;
                                cmd.Transaction = transaction;
                                foreach (string strSQL in listSQL)
                                {
                                    cmd.CommandText = strSQL;
                                    cmd.ExecuteNonQuery();
                                }

                            }

                            // Reached only when every statement succeeded, so true means the whole
                            // list was applied.
                            transaction.Commit();
                            conn.Close();
                        }
                    }
                                
                }
                catch (Exception e)
                {
                    bRt = false;
                    Debug.WriteLine(e.StackTrace);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.Message);
                }
                return bRt;

            } // End lock if using only 1 instance.
        }
        public bool AddRemoteBatchInfoData(List<string> listSQL, string strIp, string strPort)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                // Local variable hides the field, so a remote batch never changes the local
                // connection string.
                string strConnString = GetOdbcConnStr(strIp, strPort);
                bool bRt = true;

                try
                {
                    using (OdbcConnection conn = new OdbcConnection(strConnString))
                    {
                        if (conn.State == ConnectionState.Closed) conn.Open();

                        using (OdbcTransaction transaction = conn.BeginTransaction())
                        {
                            using (OdbcCommand cmd = new OdbcCommand())
                            {
                                cmd.Connection = conn;
                                cmd.Transaction = transaction;
                                foreach (string strSQL in listSQL)
                                {
                                    cmd.CommandText = strSQL;
                                    cmd.ExecuteNonQuery();
                                }

                            }

                            transaction.Commit();
                            conn.Close();
                        }
                    }

                }
                catch (Exception e)
                {
                    bRt = false;
                    Debug.WriteLine(e.StackTrace);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.Message);
                }
                return bRt;

            } // End lock if using only 1 instance.
        }

        /// <summary>
        /// Insert new data with target SQL string when we need to get the added record ID with same connection.
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public int AddInfoDataFromSameConn(string strSQL)
        {
            // Open runs outside the try, so a connection failure reaches the caller as an
            // exception instead of returning 0.
            lock (syncRoot) // Start lock if using only 1 instance.
            {
            
                GetOdbcConnStr();
                int iLastID = 0;

                // Shares alwaysOConn with UpdateInfoDataFromSameConn, so both methods run in one
                // session on that connection.
                if (alwaysOConn == null) alwaysOConn = new OdbcConnection(strConnString);
                if (alwaysOConn.State == ConnectionState.Closed) alwaysOConn.Open();

                OdbcCommand Comm = new OdbcCommand(strSQL, alwaysOConn);

                try
                {

                    object dr;
                    dr = Comm.ExecuteNonQuery();


                    Comm.CommandText = "SELECT @@IDENTITY AS 'LastID'";
                    iLastID = Convert.ToInt32(Comm.ExecuteScalar());
                
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.StackTrace);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.Message);
                
                    iLastID = 0;
                }
                finally
                {
                
                }
                return iLastID;

            
            } // End lock if using only 1 instance.
        }

        /// <summary>
        /// Get the target table data based on the target SQL string.
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public DataSet GetInfoData(string strSQL)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                // On failure the caller gets an empty DataSet, not null; GetRemoteInfoData returns
                // null in the same case.
                GetOdbcConnStr();
                DataSet myDataSet = new DataSet();
                try
                {
                    // The connection is created once and left open after the call for later
                    // queries.
                    if (GetInfoConn == null) GetInfoConn = new OdbcConnection(strConnString);
                    if (GetInfoConn.State == ConnectionState.Closed) GetInfoConn.Open();
                    OdbcDataAdapter adapter = new OdbcDataAdapter(strSQL, GetInfoConn);
                    // Results always land in a table named "Clerks", whatever the query reads.
                    adapter.Fill(myDataSet, "Clerks");
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.StackTrace);
                }
                return myDataSet;

            } // End lock if using only 1 instance.

        }

        /// <summary>
        /// Parameterised forms: each "?" in strSQL takes the next of values. As above, a failure is written to debug
        /// output, and an insert answers the new record's id.
        /// </summary>
        public DataSet GetInfoData(string strSQL, params object[] values)
        {
            // C# prefers the exact single-string overloads when no values are passed, so these
            // params forms run only when at least one value is supplied.
            DataSet myDataSet = new DataSet();
            // Execute's bool is ignored here, so a failure shows up as an empty DataSet.
            Execute(strSQL, values, cmd => new OdbcDataAdapter(cmd).Fill(myDataSet, "Clerks"));
            return myDataSet;
        }
        public bool UpdateInfoData(string strSQL, params object[] values)
        {
            // True means the statement ran, not that any row matched.
            return Execute(strSQL, values, cmd => cmd.ExecuteNonQuery());
        }
        public int AddInfoData(string strSQL, params object[] values)
        {
            int iLastID = 0;
            Execute(strSQL, values, cmd =>
            {
                cmd.ExecuteNonQuery();
                // Clearing the bound values before the identity query stops the insert's
                // parameters from being sent with a statement that has no markers.
                cmd.Parameters.Clear();
                cmd.CommandText = "SELECT @@IDENTITY AS 'LastID'";
                // Runs on the same open command and connection before Execute disposes them, so it
                // sees this insert; a failure leaves iLastID at 0.
                iLastID = Convert.ToInt32(cmd.ExecuteScalar());
            });
            return iLastID;
        }
        /// <summary>
        /// Each call opens a fresh connection and disposes it, unlike the kept-connection forms.
        /// ODBC binds "?" markers by position, so the empty parameter names do not matter and the
        /// values must come in marker order.
        /// </summary>
        private bool Execute(string strSQL, object[] values, Action<OdbcCommand> action)
        {
            lock (syncRoot)
            {
                GetOdbcConnStr();
                try
                {
                    using (OdbcConnection conn = new OdbcConnection(strConnString))
                    using (OdbcCommand cmd = new OdbcCommand(strSQL, conn))
                    {
                        conn.Open();
                        // A bare null passed as values gives a null array, and the foreach then
                        // throws inside the try, so the call returns false.
                        foreach (object value in values) cmd.Parameters.AddWithValue("", value);
                        action(cmd);
                    }
                    // Reached only after the action completes without an exception.
                    return true;
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    // Only the message is written here, with no source or stack trace.
                    return false;
                }
            }
        }

        /// <summary>
        /// Get the target table data based on the target SQL string for P2P CMS.
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public DataSet GetRemoteInfoData(string strSQL, string strIp)
        {
            // Fills in port 3306 when only an ip is given.
            return GetRemoteInfoData(strSQL, strIp, "3306");
        }
        public DataSet GetRemoteInfoData(string strSQL, string strIp, string strPort)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                // Local variable hides the field; the remote string is used only for RemoteConn.
                string strConnString = GetOdbcConnStr(strIp, strPort);
                DataSet myDataSet = new DataSet();
                try
                {
                    // KeepConn runs inside the try, so an exception while closing a replaced
                    // connection is also caught here.
                    KeepConn(ref RemoteConn, ref strRemoteConn, strConnString);
                    if (RemoteConn.State == ConnectionState.Closed) RemoteConn.Open();
                    OdbcDataAdapter adapter = new OdbcDataAdapter(strSQL, RemoteConn);
                    adapter.Fill(myDataSet, "Clerks");
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.StackTrace);
                    
                    // Unlike GetInfoData, a failure returns null, so callers must check for null
                    // before reading Tables.
                    myDataSet = null;
                }
                return myDataSet;

            } // End lock if using only 1 instance.
        }

        /// <summary>
        /// Get the target table data based on the target SQL string with same connection.
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public DataSet GetInfoDataFromSameConn(string strSQL)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                // Unlike the other query methods, failures are written to debug output and then
                // thrown again to the caller.
                GetOdbcConnStr();
                DataSet myDataSet = new DataSet();
                try
                {
                    if (alwaysConn == null) alwaysConn = new OdbcConnection(strConnString);
                    if (alwaysConn.State == ConnectionState.Closed) alwaysConn.Open();
                    OdbcDataAdapter adapter = new OdbcDataAdapter(strSQL, alwaysConn);
                    adapter.Fill(myDataSet, "Clerks");
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.StackTrace);
                    throw e;
                }
                finally
                {
                    // The finally block closes alwaysConn on success and on failure alike, so no
                    // connection stays open between calls.
                    alwaysConn.Close();
                }
                return myDataSet;

            } // End lock if using only 1 instance.
        }


        /// <summary>
        /// To update item of target table with target SQL string.
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public bool UpdateInfoData(string strSQL)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                // UpdateInfoConn is created once and stays open between calls.
                GetOdbcConnStr();
                bool bRt = true;
                if (UpdateInfoConn == null) UpdateInfoConn = new OdbcConnection(strConnString);
                try
                {
                    OdbcCommand Comm = new OdbcCommand(strSQL, UpdateInfoConn);
                    if (UpdateInfoConn.State == ConnectionState.Closed) UpdateInfoConn.Open(); ;
                    // The affected-row count is discarded, so an update that matches no rows still
                    // returns true.
                    Comm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    bRt = false;
                    Debug.WriteLine(e.Message);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.StackTrace);
                }
                finally
                {
                }
                return bRt;

            } // End lock if using only 1 instance.
        }

        /// <summary>
        /// To update data of DB table on target P2P CMS.
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public bool UpdateRemoteInfoData(string strSQL, string strIp)
        {
            // Fills in port 3306 for ip-only callers.
            return UpdateRemoteInfoData(strSQL, strIp, "3306");
        }
        public bool UpdateRemoteInfoData(string strSQL, string strIp, string strPort)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                string strConnString = GetOdbcConnStr(strIp, strPort);
                bool bRt = true;
                // KeepConn runs outside the try, so an exception while closing a replaced
                // connection reaches the caller.
                KeepConn(ref UpdateRemoteInfoConn, ref strUpdateRemoteInfoConn, strConnString);
                try
                {
                    OdbcCommand Comm = new OdbcCommand(strSQL, UpdateRemoteInfoConn);
                    if (UpdateRemoteInfoConn.State == ConnectionState.Closed) UpdateRemoteInfoConn.Open(); 
                    Comm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    bRt = false;
                    Debug.WriteLine(e.Message);
                }
                finally
                {
                }
                // The statement text goes to debug output after success and after failure alike.
                Debug.WriteLine(String.Format("Matrix: {0}", strSQL));
                return bRt;

            } // End lock if using only 1 instance.
        }

        /// <summary>
        /// To update batch data.
        /// (Normally for more than 1 item with multiple DB table. And it has protection for dealing with same item.)
        /// </summary>
        /// <param name="listSQL"></param>
        /// <returns></returns>
        public bool UpdateBatchInfoData(List<string> listSQL)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                // The same single-transaction pattern as AddBatchInfoData: either every statement
                // commits, or the rollback on dispose undoes them and the method returns false.
                GetOdbcConnStr();
                bool bRt = true;
                try
                {
                    using (OdbcConnection conn = new OdbcConnection(strConnString))
                    {
                        if (conn.State == ConnectionState.Closed) conn.Open();
                        using (OdbcTransaction transaction = conn.BeginTransaction())
                        {
                            using (OdbcCommand cmd = new OdbcCommand())
                            {
                                cmd.Connection = conn;
                                cmd.Transaction = transaction;
                                foreach (string strSQL in listSQL)
                                {
                                    cmd.CommandText = strSQL;
                                    cmd.ExecuteNonQuery();
                                } 

                            }

                            transaction.Commit();
                            conn.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    bRt = false;
                    Debug.WriteLine(e.Message);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.StackTrace);
                }
                finally
                {
                }
                return bRt;

            } // End lock if using only 1 instance.
        }

        /// <summary>
        /// To update batch data.
        /// (Normally for more than 1 item with multiple DB table. And it has protection for dealing with same item.)
        /// </summary>
        /// <param name="listSQL"></param>
        /// <returns></returns>
        public bool UpdateRemoteBatchInfoData(List<string> listSQL, string strIp, string strPort)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                // Local variable hides the field, so the local connection string is unchanged.
                string strConnString = GetOdbcConnStr(strIp, strPort);
                bool bRt = true;
                try
                {
                    using (OdbcConnection conn = new OdbcConnection(strConnString))
                    {
                        if (conn.State == ConnectionState.Closed) conn.Open();
                        using (OdbcTransaction transaction = conn.BeginTransaction())
                        {
                            using (OdbcCommand cmd = new OdbcCommand())
                            {
                                cmd.Connection = conn;
                                cmd.Transaction = transaction;
                                // Statements run in list order, so a later statement can rely on
                                // rows changed by an earlier one in the same transaction.
                                foreach (string strSQL in listSQL)
                                {
                                    cmd.CommandText = strSQL;
                                    cmd.ExecuteNonQuery();
                                }

                            }

                            transaction.Commit();
                            conn.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    bRt = false;
                    Debug.WriteLine(e.Message);
                    Debug.WriteLine(e.Source);
                    Debug.WriteLine(e.StackTrace);
                }
                finally
                {
                }
                return bRt;

            } // End lock if using only 1 instance.
        }

        /// <summary>
        /// To update the target item with same connection.
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public bool UpdateInfoDataFromSameConn(string strSQL)
        {
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                // Open runs outside the try, so a connection failure is thrown to the caller,
                // while a failed statement returns false.
                GetOdbcConnStr();
                bool bRt = true;

                if (alwaysOConn == null) alwaysOConn = new OdbcConnection(strConnString);
                if (alwaysOConn.State == ConnectionState.Closed) alwaysOConn.Open();

                try
                {
                    OdbcCommand Comm = new OdbcCommand(strSQL, alwaysOConn);

                    Comm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    bRt = false;
                    Debug.WriteLine(e.Message);
                }
                finally
                {
                }
                return bRt;
            } // End lock if using only 1 instance.
        }

        /// <summary>
        /// Clean the log files which exceed the target days.
        /// </summary>
        /// <param name="iReserveDay"></param>
        /// <returns></returns>
        public bool CleanLog(int iReserveDay)
        {
            bool bRt = true;

            // Resolves against the process's current directory, not the base directory. If the
            // folder is missing, GetFiles throws outside any try and the exception reaches the
            // caller.
            string strPath = string.Format(@"{0}\logs", Environment.CurrentDirectory);
            string[] strFilesPath = Directory.GetFiles(strPath, "*.*");

            for( int i=0; i<strFilesPath.Length; i++)
            {
                // Deletes a file when its last access time plus iReserveDay days is earlier than
                // now. With 7, a file last accessed 8 days ago is deleted and one accessed 6 days
                // ago is kept; 0 removes every file accessed before this moment.
                if (File.GetLastAccessTime(strFilesPath[i]).AddDays(iReserveDay) < DateTime.Now)
                {
                    try
                    {
                        File.Delete(strFilesPath[i]);
                    }
                    catch (Exception e)
                    {
                        // A file that cannot be deleted is skipped, and the method still returns
                        // true.
                        Debug.WriteLine(e.Message);
                        Debug.WriteLine(e.Source);
                        Debug.WriteLine(e.StackTrace);
                    }
                }
            }

            return bRt;
        }

        public bool CleanDB(int iReserveDay)
        {
            bool bRt = true;

            // The same age rule as CleanLog, applied to the data\DB folder under the current
            // directory.
            string strPath = string.Format(@"{0}\data\DB", Environment.CurrentDirectory);
            string[] strFilesPath = Directory.GetFiles(strPath, "*.*");

            for (int i = 0; i < strFilesPath.Length; i++)
            {
                if (File.GetLastAccessTime(strFilesPath[i]).AddDays(iReserveDay) < DateTime.Now)
                {
                    try
                    {
                        File.Delete(strFilesPath[i]);
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine(e.Message);
                        Debug.WriteLine(e.Source);
                        Debug.WriteLine(e.StackTrace);
                    }
                }
            }

            return bRt;
        }

        #region CSV

        /// <summary>
        /// Create CSV file with target DataTable object and path.
        /// </summary>
        /// <param name="dt"> The DataTable object you wnat to create file.</param>
        /// <param name="strFilePath"> Where you wnat to store the csv file.</param>
        public void CreateCSVFile(DataTable dt, string strFilePath)
        {
            // Overwrites any existing file. Header cells are written as the columns' ToString text
            // without encoding, while row values go through Encode, so a comma inside a value
            // becomes %2C and cannot split a field.
            StreamWriter sw = new StreamWriter(strFilePath, false);
            //headers    
            int icolcount = dt.Columns.Count;
            if (dt.Columns.Count != 0)
                sw.Write(dt.Columns[0]);
            for (int i = 1; i < dt.Columns.Count; i++)
            {
                sw.Write("," + dt.Columns[i]);                
            }
            sw.Write(sw.NewLine);
            
            foreach (DataRow dr in dt.Rows)
            {
                // A DBNull in the first column writes nothing, so that field is empty; DBNull in
                // the other columns is written as the text NULL.
                if ((dt.Columns.Count > 0) && (!Convert.IsDBNull(dr[0])) )
                    sw.Write(Encode(Convert.ToString(dr[0])));
                for (int i = 1; i < icolcount; i++)
                {
                    if (!Convert.IsDBNull(dr[i]))
                    {
                        sw.Write("," + Encode(Convert.ToString(dr[i])));
                    }
                    else
                    {
                        sw.Write(",NULL");
                    }
                }
                sw.Write(sw.NewLine);
            }
            
            sw.Close();
        }

        public string Encode(string strEnc)
        {
            // The whole value is encoded: UrlEncode's UTF-8 carries the characters that Big5
            // lacks as well.
            return HttpUtility.UrlEncode(strEnc);
        }

        /// <summary>
        /// Reverses Encode, so a value written by CreateCSVFile and read back through ReadCSVFile
        /// comes out unchanged; a "+" decodes to a space.
        /// </summary>
        public string Decode(string strEnc)
        {
            return HttpUtility.UrlDecode(strEnc);
        }

        /// <summary>
        /// Returns, in order, each character that code page 950 encodes as one byte while UTF-8
        /// needs two or three. Plain ASCII takes one byte in both and is left out, so an ASCII-only
        /// input returns an empty string; a null input throws.
        /// </summary>
        public static string CheckHasUnicodeWord(string vstrWord)
        {
            StringBuilder intReturn = new StringBuilder();
            int intChrIndex = 0;
            Encoding objBig5;
            objBig5 = Encoding.GetEncoding(950);
            Encoding objUnicode;
            objUnicode = Encoding.UTF8;
            int intBig5Len = 0;
            int intUnicodeLen = 0;

        
            for (intChrIndex = 0; intChrIndex < vstrWord.Length; intChrIndex++)
            {
                // Each character is measured on its own, so the two halves of a surrogate pair are
                // each tested separately.
                intBig5Len = objBig5.GetByteCount(vstrWord.Substring(intChrIndex, 1));
                intUnicodeLen = objUnicode.GetByteCount(vstrWord.Substring(intChrIndex, 1));
                if ((intBig5Len == 1 && intUnicodeLen == 3) || (intBig5Len == 1 && intUnicodeLen == 2))
                {
                    intReturn.Append(vstrWord.Substring(intChrIndex, 1));
                }
            }
            return intReturn.ToString();
        }

        /// <summary>
        /// Read the target csv file and return data table value.
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        public DataTable ReadCSVFile(string strFilePath, string strFileName) 
        {
            // The text driver treats the folder as the data source and the file name as the table.
            // HDR=Yes takes the first row as column names, so a file from CreateCSVFile gets its
            // headers back as columns while its values stay URL-encoded.
            OleDbConnection Connection = new OleDbConnection(
                string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}; Extended Properties=\"text;HDR=Yes;FMT=Delimited\";", strFilePath));


            OleDbCommand cmd = new OleDbCommand(
                "SELECT * FROM " + strFileName, Connection);
                

            // Fill opens and closes the connection itself; on failure the returned table is empty.
            OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
            DataTable table = new DataTable();

            try
            {
                // Fill the DataTable with rows from the Database.
                adapter.Fill(table);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                Debug.WriteLine(e.Source);
                Debug.WriteLine(e.StackTrace);
            }
            return table;
        }


        /// <summary>
        /// Store data of datatable into csv file.
        /// </summary>
        /// <param name="dtTarget"></param>
        /// <param name="strFileName"></param>
        /// <param name="strSeperateChar"></param>
        public static void DataTable2CSV(DataTable dtTarget, string strFileName, string strSeperateChar)
        {
            StreamWriter sw = null;
            try
            {
                // Overwrites the file. Values are appended as their ToString text with no quoting
                // or encoding, so DBNull becomes an empty field, and a value that contains the
                // separator adds a field when read back.
                sw = new StreamWriter(strFileName);
                string sep = "";
                StringBuilder builder = new StringBuilder();
                foreach (DataColumn col in dtTarget.Columns)
                {
                    builder.Append(sep).Append(col.ColumnName);
                    sep = strSeperateChar;
                }
                sw.WriteLine(builder.ToString());

                foreach (DataRow row in dtTarget.Rows)
                {
                    sep = "";
                    builder = new StringBuilder();

                    foreach (DataColumn col in dtTarget.Columns)
                    {
                        builder.Append(sep).Append(row[col.ColumnName]);
                        sep = strSeperateChar;
                    }
                    sw.WriteLine(builder.ToString());
                }
            }
            finally
            {
                // The finally block closes the writer when an exception is thrown partway, and the
                // exception still reaches the caller.
                if (sw != null)
                {
                    sw.Close();
                }
            }
        }

        #endregion

        #region Backup & Recovery

        //Start According to main & child table.
        public bool BackupTargetTable(string strPath, string strTableName)
        {
            // Dumps one table of a fixed database name from the local default server, with the
            // cached user and password, so a builder must have run first. mysqldump's standard
            // output is read completely into memory, then written to <strPath>\<table>.sql,
            // replacing any file already there.
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                bool result = true;

                try
                {
                    ProcessStartInfo info = new ProcessStartInfo();

	                string strBackupPath = string.Format(@"{0}\{1}.sql", strPath, strTableName);
	                string strArg = string.Format(@" --default-character-set=utf8 --user={0} --password={1} avm600system {2}", strUsername_, strPassword_, strTableName);


                    info.FileName = strMySQLPath_;
                    info.RedirectStandardInput = false;
                    info.RedirectStandardOutput = true;
                    info.UseShellExecute = false;
                    info.WindowStyle = ProcessWindowStyle.Minimized;
                    info.Arguments = strArg;
                    info.CreateNoWindow = true;


                    Process pro = Process.Start(info);

                    Stream stream = pro.StandardOutput.BaseStream;
                    StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                    // Reading all output before WaitForExit keeps the child from stalling on a
                    // full output pipe.
                    string text = sr.ReadToEnd(); //读取到进程的输出

                    FileStream fs = File.Create(strBackupPath);
                    Byte[] buf = Encoding.UTF8.GetBytes(text);

                    fs.Write(buf, 0, buf.Length);
                    fs.Flush();
                    fs.Close();
                    // The exit code is never read, so true means the file was written, whatever
                    // mysqldump reported.
                    pro.WaitForExit();
                    pro.Close(); 

                }
                catch (Exception e)
                {
                    result = false;
                    Debug.WriteLine(e.StackTrace);
                    Debug.WriteLine(e.Message);
                    Debug.WriteLine(e.Source);
                }
                return result;

            } // End lock if using only 1 instance.
        }

        //End According to main & child table.

        /// <summary>
        /// Backup all DB tables under target folder.
        /// Normally we invoke every midnight.
        /// </summary>
        public bool BackupDB(string backupPath, out string strBackupPath, out string strBackupFileName)
        {
            // Status lines go to a daily log file under the current directory's logs folder, which
            // must already exist, or the StreamWriter throws before the lock-protected work
            // starts.
            lock (syncRoot) // Start lock if using only 1 instance.
            {

                // Create StreamWriter here to log the backup status.
                using (StreamWriter sw = new StreamWriter(Environment.CurrentDirectory + @"\logs\DBLog_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log", true))
                {

                sw.WriteLine(string.Format("Start Backup -> {0}", DateTime.Now.ToString()));

                bool result = true;

                // An empty path keeps the current static folder; any other path replaces it for
                // every instance, including later RecoveryDB calls.
                if (backupPath != "")
                {
                    strBackupFolder_ = backupPath;
                }

                //判斷檔案是否存在  
                if (Directory.Exists(strBackupFolder_) == false)
                {

                    Directory.CreateDirectory(strBackupFolder_);
                }


                // The file name carries a 14-digit timestamp down to the second, so two backups in
                // the same second write to the same file.
                strBackupFileName = string.Format(@"DB_{0}.sql", DateTime.Now.ToString("yyyyMMddHHmmss"));
                // Both out values are set before the try, so they are filled even when the dump
                // fails.
                strBackupPath = string.Format(@"{0}{1}", strBackupFolder_, strBackupFileName);

                sw.WriteLine(string.Format("Backup path -> {0}", strBackupPath));

                try
                {
                    // The path is wrapped in double quotes in the argument string, so a quote
                    // inside it would end the argument early. It is rejected instead, and the
                    // catch makes the method return false.
                    if (strBackupPath.IndexOf('"') >= 0)
                    {
                        throw new ArgumentException("Invalid backup path.", "backupPath");
                    }

                    Process p = new Process();
                    p.StartInfo.FileName = Path.Combine(strMySQLbinPath_, "mysqldump.exe");
                    p.StartInfo.WorkingDirectory = strMySQLbinPath_;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardInput = false;
                    p.StartInfo.RedirectStandardOutput = false;
                    p.StartInfo.RedirectStandardError = false;
                    p.StartInfo.CreateNoWindow = true;

                    sw.WriteLine(string.Format("Recovery BinPath -> {0}", strMySQLbinPath_));

                    // --result-file makes mysqldump write the file itself, which is why output is
                    // not redirected. The credentials and database are the cached fields, and no
                    // host is given, so the local default server is used.
                    string strArgs = string.Format("--opt --user={0} --password={1} {2} --result-file=\"{3}\"", strUsername_, strPassword_, strDatabase_, strBackupPath);

                    p.StartInfo.Arguments = strArgs;
                    p.Start();

                    sw.WriteLine(string.Format("Recovery exit", DateTime.Now.ToString()));

                    // The lock and the log writer are held until mysqldump exits; its exit code is
                    // not checked.
                    p.WaitForExit();
                    p.Close();

                    sw.WriteLine(string.Format("Backup p Close -> {0}", DateTime.Now.ToString()));

                    sw.WriteLine(string.Format("Backup SW Close -> {0}", DateTime.Now.ToString()));
                }
                catch (Exception e)
                {
                    result = false;
                    Debug.WriteLine(e.StackTrace);
                    Debug.WriteLine(e.Message);
                    Debug.WriteLine(e.Source);
                }
                return result;

                }
            } // End lock if using only 1 instance.
        }

		/// <summary>
		/// Runs the mysql client against the cached host, port, user, password and database, and -e
		/// with "\." makes the client execute the commands in the given file. It takes no lock and
		/// returns the client's exit code, 0 by the usual convention for success.
		/// </summary>
		public int ImportDB(string filename)
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = "C:\\Program Files (x86)\\MySQL\\MySQL Server 5.0\\bin\\mysql.exe";
            psi.Arguments = string.Format("-C -B -u root --host={0} -P " + strDBHostPort_ + " --user={1} --password={2} --database={3} -e \"\\. {4}\"", strDBHost_, strUsername_, strPassword_, strDatabase_, filename);
            psi.ErrorDialog = false;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.WorkingDirectory = Environment.CurrentDirectory;

            Process p = new Process { StartInfo = psi };

            // Both streams are copied line by line to the console as they arrive.
            p.OutputDataReceived += new DataReceivedEventHandler((o, e) => { Console.Out.WriteLine(e.Data); });
            p.ErrorDataReceived += new DataReceivedEventHandler((o, e) => { Console.Error.WriteLine(e.Data); });

            p.Start();

            p.BeginErrorReadLine();
            p.BeginOutputReadLine();
            // Closing standard input right away stops the client from waiting for typed input. The
            // asynchronous reads start before WaitForExit so neither pipe fills up and blocks the
            // client.
            p.StandardInput.Close();
            p.WaitForExit();
            return p.ExitCode;

        }
        #endregion

        #region Actual get DataTable difference.

        /// <summary>
        /// Two null tables are equal and a single null is not. Otherwise it compares row and column
        /// counts, then each cell by position through ToString, so column names and types are
        /// ignored and the same rows in another order count as different. For example, the int 1
        /// equals the string "1", and DBNull equals an empty string.
        /// </summary>
        public bool CompareDataTables(DataTable dtSource, DataTable dtNew)
        {
            if (dtSource == null && dtNew == null)
                return true;
            else if (dtSource != null && dtNew != null)
            {
                if (dtSource.Rows.Count == dtNew.Rows.Count)
                {
                    if (dtSource.Columns.Count == dtNew.Columns.Count)
                    {
                        for (int rowIndex = 0; rowIndex < dtSource.Rows.Count; rowIndex++)
                        {
                            for (int columnIndex = 0; columnIndex < dtSource.Columns.Count; columnIndex++)
                            {
                                if (dtSource.Rows[rowIndex][columnIndex].ToString() != dtNew.Rows[rowIndex][columnIndex].ToString())
                                    return false;
                            }
                        }
                        return true; // Both DataTables Same.
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }

        public bool GetDifferentRecords(DataTable dtSource, DataTable dtNow, out DataTable dtAdd, out DataTable dtRemove)
        {
            // DataSet table names must be unique, and two tables that GetInfoData filled are both
            // named "Clerks". The rename happens before Copy, so the copies differ, unless
            // dtSource is itself named "Now".
            dtNow.TableName = "Now"; // Rename the Table name.
            dtAdd = new DataTable("NewDataTable"); // Create new DataTable Object
            dtRemove = new DataTable("RemoveDataTable"); // Create new DataTable Object
            bool bExistDiffferent = false; // Create new bool object              

            // Compare data between the DataTables.
            using (DataSet ds = new DataSet()) // Create new DataSet.
            {
                ds.Tables.AddRange(new DataTable[] { dtSource.Copy(), dtNow.Copy() }); // Add copy of the source and new dtdata for compare.
                // Every column is part of the key, so rows match only when all values match. The
                // DataRelation constructor throws unless both tables have the same column count
                // with matching types position by position.
                DataColumn[] Key1 = new DataColumn[ds.Tables[0].Columns.Count]; // Source data table keys object.
                for (int iColumnIndex = 0; iColumnIndex < Key1.Length; iColumnIndex++)
                    Key1[iColumnIndex] = ds.Tables[0].Columns[iColumnIndex]; // Set source table keys value.
                DataColumn[] Key2 = new DataColumn[ds.Tables[1].Columns.Count]; // Get column count of the source tables which value we want to compare.
                for (int iColumnIndex = 0; iColumnIndex < Key2.Length; iColumnIndex++)
                    Key2[iColumnIndex] = ds.Tables[1].Columns[iColumnIndex]; // Set New table keys value.

                // With createConstraints false, no unique or foreign-key constraints are added, so
                // duplicate rows in either table are allowed.
                DataRelation ParentChildRelation = new DataRelation(string.Empty, Key1, Key2, false); // Create Relation for Source data and New 
                ds.Relations.Add(ParentChildRelation); // Add Relation of the datatables.

                DataRelation ChildParentRelation = new DataRelation(string.Empty, Key2, Key1, false); // Create Relation for New data and Source.
                ds.Relations.Add(ChildParentRelation); // Add Relation of the datatables.

                // Create the new DataTable column.
                for (int iColIndex = 0; iColIndex < dtSource.Columns.Count; iColIndex++)
                    dtAdd.Columns.Add(dtSource.Columns[iColIndex].ColumnName, dtSource.Columns[iColIndex].DataType);

                // Create the new DataTable column.
                for (int iColIndex = 0; iColIndex < dtSource.Columns.Count; iColIndex++)
                    dtRemove.Columns.Add(dtSource.Columns[iColIndex].ColumnName, dtSource.Columns[iColIndex].DataType);
  
                dtRemove.BeginLoadData();

                // To get record from dtremove which record not in dtnow.
                foreach (DataRow parentrow in ds.Tables[0].Rows)
                {
                    // Source rows with no identical row in the current table go to dtRemove.
                    DataRow[] childrows = parentrow.GetChildRows(ParentChildRelation);

                    // LoadDataRow with true accepts the change, so the copied rows are left
                    // Unchanged rather than Added.
                    if (childrows == null || childrows.Length == 0)
                        dtRemove.LoadDataRow(parentrow.ItemArray, true); // Load the row into blank table which just create to store not match data.
                }

                dtRemove.EndLoadData(); // Close the DataTable for loading data

                dtAdd.BeginLoadData();

                // To get Record from dtNow which record not in dtSource.
                foreach (DataRow childRow in ds.Tables[1].Rows)
                {
                    // ChildParentRelation has the current table as parent, so the child rows of a
                    // current row are its matches in the source table. Current rows with no match
                    // go to dtAdd.
                    DataRow[] parentrows = childRow.GetChildRows(ChildParentRelation);
                    if (parentrows == null || parentrows.Length == 0)
                        dtAdd.LoadDataRow(childRow.ItemArray, true); // Load the row into blank table which just create to store not match data.
                }
                dtAdd.EndLoadData(); // Close the DataTable for loading data
            }
            return bExistDiffferent;
        }

        #endregion

        /// <summary>
        /// Uses MySqlBackup over a MySqlClient connection to the configured host. The command gets
        /// its connection before Open because the import runs through that command. It takes no
        /// lock, and any exception returns false.
        /// </summary>
        public bool ImportSQLFile(string sqlFile)
        {
            bool bRt = false;

            string strConnString = GetMyConnStr();

            try
            {

                using (MySqlConnection conn = new MySqlConnection(strConnString))
                {
                    using (MySqlCommand cmd = new MySqlCommand())
                    {
                        using (MySqlBackup mb = new MySqlBackup(cmd))
                        {
                            cmd.Connection = conn;
                            conn.Open();
                            mb.ImportFromFile(sqlFile);
                            conn.Close();
                            bRt = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bRt = false;
                Debug.WriteLine("import DB exception: " + ex.ToString());
            }

            return bRt;
        }

        /// <summary>
        /// Exports the whole configured database, structure and data, to the given file.
        /// </summary>
        public bool ExportSQLFile(string exportPath)
        {
            bool bRt = false;
            string connstr = GetMyConnStr();
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connstr))
                {
                    using (MySqlCommand cmd = new MySqlCommand())
                    {
                        using (MySqlBackup mb = new MySqlBackup(cmd))
                        {
                            cmd.Connection = conn;
                            conn.Open();
                            mb.ExportToFile(exportPath);
                            conn.Close();
                            bRt = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bRt = false;
                Debug.WriteLine("Exception in ExportSQLFile: " + ex.ToString());
            }
            return bRt;
        }

        /// <summary>
        /// Exports only the listed tables, and only their rows: with table structure turned off the
        /// file has no table definitions, so importing it needs the tables to exist already.
        /// </summary>
        public bool ExportSQLFile(string exportPath, List<string> exportTables)
        {
            bool bRt = false;
            string connstr = GetMyConnStr();
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connstr))
                {
                    using (MySqlCommand cmd = new MySqlCommand())
                    {
                        using (MySqlBackup mb = new MySqlBackup(cmd))
                        {
                            cmd.Connection = conn;
                            conn.Open();

                            mb.ExportInfo.ExportTableStructure = false;
                            mb.ExportInfo.RecordDumpTime = false;
                            mb.ExportInfo.TablesToBeExportedList = exportTables; 
                            mb.ExportToFile(exportPath);
                            conn.Close();
                            bRt = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bRt = false;
                Debug.WriteLine("Exception in ExportSQLFile: " + ex.ToString());
            }
            return bRt;
        }
		
#region Recovery DB

		/// <summary>
        /// Recovery DB status back into the normal status.
        /// Normally we invoke after get anyone DB exceptions.
        /// </summary>
        public void RecoveryDB()
        {
            // Picks a backup from the static backup folder and reloads it with the mysql client
            // through cmd.exe. If the folder is missing or empty, only the start line is logged.
            // The credentials come from the cached fields, and no host is given, so the local
            // default server is restored.
            lock (syncRoot) // Start lock if using only 1 instance.
            {
                // Create StreamWriter here to log the Recovery status.
                using (StreamWriter sw = new StreamWriter(Environment.CurrentDirectory + @"\logs\DBLog_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log", true))
                {

                sw.WriteLine(string.Format("Recovery Start -> {0}", DateTime.Now.ToString()));

                if (Directory.Exists(strBackupFolder_))
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(strBackupFolder_);
                    FileInfo[] fileInfo = dirInfo.GetFiles();

                    if (fileInfo.Length != 0)
                    {
                        Array.Sort(fileInfo, new FilesDateComparer());

                        string strRecoveryPath = "";
                        // Walks from the newest file toward the oldest and stops at the first one
                        // larger than 1024 bytes. With sizes 500, 2000 and 800 from newest to
                        // oldest, it picks the 2000-byte file; if none is larger, the loop ends at
                        // index 0 and the oldest file is used anyway.
                        for (int iIndex = fileInfo.Length - 1; iIndex >= 0; iIndex--)
                        {
                            strRecoveryPath = fileInfo[iIndex].FullName.ToString();

                            FileInfo checkSizeInfo = new FileInfo(strRecoveryPath);

                            if (checkSizeInfo.Length > 1024)
                            {
                                break;
                            }
                        }

                        string path = strRecoveryPath;

                        sw.WriteLine(string.Format("Recovery path -> {0}", path));

                        if (File.Exists(path))
                        {
                            // The old data files are removed, with the service stopped and then
                            // restarted, before the restore runs, and outside the try, so a failed
                            // delete throws out of RecoveryDB.
                            DeleteOldDBFiles();

                            try
                            {
                                Process p = new Process();
                                // A shell is used because the "<" redirection that feeds the file
                                // to mysql is a cmd.exe feature, not a process argument.
                                p.StartInfo.FileName = "cmd.exe";
                                p.StartInfo.UseShellExecute = false;
                                p.StartInfo.RedirectStandardInput = true;
                                p.StartInfo.RedirectStandardOutput = true;
                                p.StartInfo.RedirectStandardError = true;
                                p.StartInfo.CreateNoWindow = true;
                                p.Start();
                                // CHDIR does not change the current drive in cmd.exe, so the shell
                                // is switched to C: first to make the bin folder the working
                                // directory.
                                p.StandardInput.WriteLine("C:");

                                sw.WriteLine(string.Format("Recovery BinPath -> {0}", strMySQLbinPath_));
                                p.StandardInput.WriteLine("CHDIR \"" + strMySQLbinPath_ + @""""); //Add "" for file path may contain space -> Ex: "C:\Program Files (x86)\MySQL\MySQL Server 5.0\bin"

                                string strArgs = string.Format("mysql.exe -u{0} -p{1} {2} < \"{3}\"", strUsername_, strPassword_, strDatabase_, path);
                                p.StandardInput.WriteLine(strArgs);

                                // The logged copy of the command masks the password.
                                sw.WriteLine(string.Format("Recovery Args -> {0}", string.Format("mysql.exe -u{0} -p{1} {2} < \"{3}\"", strUsername_, "****", strDatabase_, path)));

                                p.StandardInput.WriteLine("exit");

                                sw.WriteLine(string.Format("Recovery exit", DateTime.Now.ToString()));

                                // Returns once the shell has run the queued commands and the
                                // "exit" line.
                                p.WaitForExit();
                                p.Close();
                            }
                            catch (Exception e)
                            {
                                sw.WriteLine(e.Message);
                                sw.WriteLine(e.Source);
                                sw.WriteLine(e.StackTrace);
                            }

                            sw.Flush();
                            sw.Close();
                        }
                    }
                }
                }
            } // End lock if using only 1 instance.

        }


        /// <summary>
        /// The service is stopped first so the data files are not in use while they are deleted.
        /// The service calls only log their failures, so deletion still goes ahead if the stop
        /// failed.
        /// </summary>
        private void DeleteOldDBFiles()
        {
            StopMySQLService(); // stop DB service

            DirectoryInfo dirInfo = new DirectoryInfo(strPreviousFolder_);

            FileInfo[] fileInfo = dirInfo.GetFiles();

            foreach (FileInfo file in fileInfo)
                file.Delete();

            StatrMySQLService(); // start DB service
        }

        /// <summary>
        /// Waits up to 30 seconds for the service to report Running. An exception, such as the
        /// service already running, not being installed, or the wait timing out, is only written to
        /// debug output, so callers cannot tell whether the service started.
        /// </summary>
        public void StatrMySQLService()
        {
            try
            {
                ServiceController sc = new ServiceController("MySQL");  //MySQL
                TimeSpan timeout = TimeSpan.FromMilliseconds(30000);
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                Debug.WriteLine(e.Source);
            }            
        }

        /// <summary>
        /// Waits up to 30 seconds for Stopped. Failures, such as the service being already stopped,
        /// are only logged, and DeleteOldDBFiles goes on deleting files either way.
        /// </summary>
        public void StopMySQLService()
        {
            try
            {
                ServiceController sc = new ServiceController("MySQL");  //MySQL
                TimeSpan timeout = TimeSpan.FromMilliseconds(30000);
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                Debug.WriteLine(e.Source);
            }  
            
        }
        #endregion
		
    }
}
