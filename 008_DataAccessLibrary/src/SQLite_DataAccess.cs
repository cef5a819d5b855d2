/*
 * Runs SQL against a password-protected SQLite database file, with each call opening its own
 * pooled connection, doing one unit of work and closing it. The constructors locate the file, then
 * probe it with the password; if that probe fails, they open it without a password, set the
 * password on it, and keep the password-bearing connection string for all later calls. Most query
 * and update methods serialise on syncRoot. They report failure by writing the exception to debug
 * output and returning 0, false or an empty DataSet rather than throwing. Batch methods wrap their
 * statements in one transaction, and SyncFromMySQL turns a MySQL dump file into such a batch.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;

namespace DataAccessLibrary
{
    public class SQLite_DataAccess
    {
        /// <summary>
        /// The password placed in every connection string; the constructors also set it on a file
        /// that opens without one.
        /// </summary>
        private const string DBPASSWORD = "<db-password>";
        /// <summary>
        /// Per-instance lock, so the locked methods of one instance run one at a time; separate
        /// instances do not block each other.
        /// </summary>
        private object syncRoot;
        /// <summary>
        /// Built once by a constructor and read by every method; each method opens a fresh
        /// connection from it, and Pooling lets those opens reuse up to 100 pooled connections.
        /// </summary>
        private string strConnString;
        public SQLite_DataAccess()
        {
            syncRoot = new object();
            // Looks for the file beside the application first; if it is not there, a path built
            // from the base directory's parents is used without checking that it exists.
            string strDBPath = AppDomain.CurrentDomain.BaseDirectory + "avm600system.db3";
            if (!File.Exists(strDBPath))
            {
                strDBPath = Directory.GetParent(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString()) + "\\avm600system.db3";
            }

            strConnString = String.Format("Data Source={0}; Version=3; Pooling=True; Max Pool Size=100; Password={1}", strDBPath, DBPASSWORD);

            // Test the connection. This will fail if the passwordis actually missing or wrong!
            try
            {
                Debug.WriteLine("SEX");
                // Opening with the password and reading deviceid from selections succeeds only if
                // the password matches and that table is readable; the rows are discarded.
                using (SQLiteConnection sqlCon = new SQLiteConnection(strConnString))
                {
                    sqlCon.Open();
                    SQLiteDataAdapter objAdapt = new SQLiteDataAdapter("SELECT deviceid FROM selections", sqlCon);
                    objAdapt.Fill(new DataSet(), "Clerks");
                    sqlCon.Close();
                }
            }
            catch (SQLiteException)
            {
                // We probably fail connecting because the password is wrong. Try without...
                Debug.WriteLine("SEXception");
                // Any SQLiteException from the probe lands here; an exception thrown inside this
                // branch is not caught and leaves the constructor.
                strConnString = String.Format("Data Source={0}; Version=3; Pooling=True; Max Pool Size=100;", strDBPath);
                using (SQLiteConnection sqlCon = new SQLiteConnection(strConnString))
                {
                    sqlCon.Open();
                    // Attach the password to the db
                    sqlCon.ChangePassword(DBPASSWORD);
                    sqlCon.Close();
                }
                // And connect us (finally)
                strConnString = String.Format("Data Source={0}; Version=3; Pooling=True; Max Pool Size=100; Password={1}", strDBPath, DBPASSWORD);
            }

        }
        public SQLite_DataAccess(string strDBPath)
        {
            syncRoot = new object();
            // Tries the given path, then the file beside the application, then the parent-based
            // path, in that order; a missing or null strDBPath falls through to the next choice.
            if (!File.Exists(strDBPath))
            {
                strDBPath = AppDomain.CurrentDomain.BaseDirectory + "avm600system.db3";
            }
            if (!File.Exists(strDBPath))
            {
                strDBPath = Directory.GetParent(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString()) + "\\avm600system.db3";
            }
            strConnString = String.Format("Data Source={0}; Version=3; Pooling=True; Max Pool Size=100; Password={1}", strDBPath, DBPASSWORD);

            // Test the connection. This will fail if the passwordis actually missing or wrong!
            try
            {
                Debug.WriteLine("SEX");
                using (SQLiteConnection sqlCon = new SQLiteConnection(strConnString))
                {
                    sqlCon.Open();
                    SQLiteDataAdapter objAdapt = new SQLiteDataAdapter("SELECT deviceid FROM selections", sqlCon);
                    objAdapt.Fill(new DataSet(), "Clerks");
                    sqlCon.Close();
                }
            }
            catch (SQLiteException)
            {
                // We probably fail connecting because the password is wrong. Try without...
                Debug.WriteLine("SEXception");
                strConnString = String.Format("Data Source={0}; Version=3; Pooling=True; Max Pool Size=100;", strDBPath);
                using (SQLiteConnection sqlCon = new SQLiteConnection(strConnString))
                {
                    sqlCon.Open();
                    // Attach the password to the db
                    sqlCon.ChangePassword(DBPASSWORD);
                    sqlCon.Close();
                }
                // And connect us (finally)
                strConnString = String.Format("Data Source={0}; Version=3; Pooling=True; Max Pool Size=100; Password={1}", strDBPath, DBPASSWORD);
            }
        }

        /// <summary>
        /// Serialised on syncRoot with the other locked methods of this instance. Returns the new
        /// row's id (as MySQL does), or 0 when the statement fails.
        /// </summary>
        public int AddInfoData(string strSQL)
        {
            lock (syncRoot)
            {
                int iRet = 0;
                try
                {
                    using (SQLiteConnection cnFin = new SQLiteConnection(strConnString))
                    {
                        if (cnFin.State == ConnectionState.Closed)
                            cnFin.Open();
                        using (SQLiteCommand cmdIns = new SQLiteCommand(cnFin))
                        {
                            cmdIns.CommandText = strSQL;
                            cmdIns.ExecuteNonQuery();
                            // LastInsertRowId is read from the same connection that ran the
                            // statement before it closes; the long rowid is cast to int.
                            iRet = (int)cnFin.LastInsertRowId;
                        }
                        cnFin.Close();
                    }
                }
                catch (Exception exc)
                {
                    // A failed open or statement gives 0, and the exception reaches only debug
                    // output, never the caller.
                    iRet = 0;
                    Debug.WriteLine(exc.StackTrace);
                    Debug.WriteLine(exc.Source);
                    Debug.WriteLine(exc.Message);
                }
                return iRet;
            }
        }

        public int AddLogoInfoData(string strSQL, byte[] byteLogo, byte[] byteAdImage)
        {
            object sysobject = new object();
            lock (sysobject)
            {
                int iRet = 0;
                try
                {
                    using (SQLiteConnection cnFin = new SQLiteConnection(strConnString))
                    {
                        if (cnFin.State == ConnectionState.Closed)
                            cnFin.Open();
                        using (SQLiteCommand cmdIns = new SQLiteCommand(cnFin))
                        {
                            cmdIns.CommandText = strSQL;
                            // Binds the images by name, so strSQL must refer to them as @logo and
                            // @ad_image for the bytes to reach the row.
                            cmdIns.Parameters.Add("@logo", DbType.Binary, 20).Value = byteLogo;
                            cmdIns.Parameters.Add("@ad_image", DbType.Binary, 20).Value = byteAdImage;
                            cmdIns.ExecuteNonQuery();
                        }
                        cnFin.Close();
                    }
                }
                catch (Exception exc)
                {
                    iRet = 0;
                    Debug.WriteLine(exc.StackTrace);
                    Debug.WriteLine(exc.Source);
                    Debug.WriteLine(exc.Message);
                }
                return iRet;
            }

        }
        public int AddMapInfoData(string strSQL, byte[] byteMap)
        {
            object sysobject = new object();
            lock (sysobject)
            {
                int iRet = 0;
                try
                {
                    using (SQLiteConnection cnFin = new SQLiteConnection(strConnString))
                    {
                        if (cnFin.State == ConnectionState.Closed)
                            cnFin.Open();
                        using (SQLiteCommand cmdIns = new SQLiteCommand(cnFin))
                        {
                            cmdIns.CommandText = strSQL;
                            // strSQL must name its blob placeholder @floor_image for byteMap to be
                            // bound.
                            cmdIns.Parameters.Add("@floor_image", DbType.Binary, 20).Value = byteMap;
                            cmdIns.ExecuteNonQuery();
                        }
                        cnFin.Close();
                    }
                }
                catch (Exception exc)
                {
                    iRet = 0;
                    Debug.WriteLine(exc.StackTrace);
                    Debug.WriteLine(exc.Source);
                    Debug.WriteLine(exc.Message);
                }
                return iRet;
            }

        }
        public int AddOVImageInfoData(string strSQL, byte[] byteMap)
        {
            object sysobject = new object();
            lock (sysobject)
            {
                int iRet = 0;
                try
                {
                    using (SQLiteConnection cnFin = new SQLiteConnection(strConnString))
                    {
                        if (cnFin.State == ConnectionState.Closed)
                            cnFin.Open();
                        using (SQLiteCommand cmdIns = new SQLiteCommand(cnFin))
                        {
                            cmdIns.CommandText = strSQL;
                            // Same pattern as AddMapInfoData, but the blob is bound to
                            // @default_image.
                            cmdIns.Parameters.Add("@default_image", DbType.Binary, 20).Value = byteMap;
                            cmdIns.ExecuteNonQuery();
                        }
                        cnFin.Close();
                    }
                }
                catch (Exception exc)
                {
                    iRet = 0;
                    Debug.WriteLine(exc.StackTrace);
                    Debug.WriteLine(exc.Source);
                    Debug.WriteLine(exc.Message);
                }
                return iRet;
            }

        }
        public int AddRemoteInfoData(string strSQL, string strIp, string strPort)
        {
            // SQLite has only the local file, so strIp and strPort are ignored and the local
            // insert with its rowid result runs instead.
            return AddInfoData(strSQL);
        }

        public bool AddBatchInfoData(List<string> listSQL)
        {
            lock (syncRoot)
            {
                // Starts true, so an empty list, which runs no statements and commits an empty
                // transaction, reports success.
                bool bRet = true;
                try
                {
                    using (SQLiteConnection cnFin = new SQLiteConnection(strConnString))
                    {
                        if (cnFin.State == ConnectionState.Closed)
                            cnFin.Open();
                        // All statements share one transaction: if any throws, Commit is skipped
                        // and disposing the uncommitted transaction rolls back the earlier ones,
                        // so the batch applies all or nothing.
                        using (SQLiteTransaction sqlTx = cnFin.BeginTransaction())
                        {
                            using (SQLiteCommand cmdIns = new SQLiteCommand(cnFin))
                            {
                                foreach (string strSQL in listSQL)
                                {
                                    // The @ is C#'s verbatim-identifier prefix on the loop
                                    // variable; it adds no SQL parameter.
                                    cmdIns.CommandText = @strSQL;
                                    cmdIns.ExecuteNonQuery();
                                }
                            }
                            sqlTx.Commit();
                            cnFin.Close();
                        }
                    }
                }
                catch (Exception exc)
                {
                    bRet = false;
                    Debug.WriteLine(exc.StackTrace);
                    Debug.WriteLine(exc.Source);
                    Debug.WriteLine(exc.Message);
                }
                return bRet;
            }
        }

        public DataSet GetInfoData(string strSQL)
        {
            lock (syncRoot)
            {
                // Created before the try, so a failure before Fill still returns a DataSet, one
                // with no tables; callers should check Tables.Count before reading a table.
                DataSet ds = new DataSet();
                try
                {

                    using (SQLiteConnection cnFin = new SQLiteConnection(strConnString))
                    {
                        if (cnFin.State == ConnectionState.Closed)
                            cnFin.Open();
                        SQLiteDataAdapter objAdapt = new SQLiteDataAdapter(strSQL, cnFin);
                        // Results land in a table named "Clerks" whatever the query reads.
                        objAdapt.Fill(ds, "Clerks");
                        cnFin.Close();
                    }
                }
                catch (Exception exc)
                {
                    Debug.WriteLine(exc.Message);
                    Debug.WriteLine(exc.Source);
                    Debug.WriteLine(exc.StackTrace);
                }

                return ds;
            }
        }
        /// <summary>
        /// Parameterised forms: each "?" in strSQL takes the next of values. As above, a failure is written to debug
        /// output, and an insert answers the new row's id (0 on failure).
        /// </summary>
        public DataSet GetInfoData(string strSQL, params object[] values)
        {
            DataSet ds = new DataSet();
            // The adapter uses the prepared command, so its positional parameters apply to the
            // SELECT; on failure ds stays as it was and Execute's false is not passed on.
            Execute(strSQL, values, cmd => new SQLiteDataAdapter(cmd).Fill(ds, "Clerks"));
            return ds;
        }
        public bool UpdateInfoData(string strSQL, params object[] values)
        {
            return Execute(strSQL, values, cmd => cmd.ExecuteNonQuery());
        }
        public int AddInfoData(string strSQL, params object[] values)
        {
            int iRet = 0;
            // iRet is assigned inside the callback only after ExecuteNonQuery succeeds, so any
            // failure leaves it 0.
            Execute(strSQL, values, cmd => { cmd.ExecuteNonQuery(); iRet = (int)cmd.Connection.LastInsertRowId; });
            return iRet;
        }
        /// <summary>
        /// Shared core of the parameterised methods: under syncRoot it opens a fresh connection,
        /// binds values as unnamed parameters in array order, runs the caller's action, and turns
        /// any exception into false after writing its message to debug output.
        /// </summary>
        private bool Execute(string strSQL, object[] values, Action<SQLiteCommand> action)
        {
            lock (syncRoot)
            {
                try
                {
                    using (SQLiteConnection cnFin = new SQLiteConnection(strConnString))
                    using (SQLiteCommand cmd = new SQLiteCommand(strSQL, cnFin))
                    {
                        cnFin.Open();
                        // Unnamed parameters bind by position, so values[0] fills the first "?"
                        // and values[1] the second; a null array throws here and is reported as
                        // false, while an empty one binds nothing.
                        foreach (object value in values) cmd.Parameters.Add(new SQLiteParameter { Value = value });
                        action(cmd);
                    }
                    // Reached only after the action returns; the using blocks have already
                    // disposed the command and connection.
                    return true;
                }
                catch (Exception exc)
                {
                    Debug.WriteLine(exc.Message);
                    return false;
                }
            }
        }
        public DataSet GetRemoteInfoData(string strSQL, string strIp, string strPort)
        {
            // strIp and strPort are ignored; the query runs against the local file.
            return GetInfoData(strSQL);
        }
        public bool UpdateInfoData(string strSQL)
        {
            lock (syncRoot)
            {
                bool bRet = true;
                try
                {
                    using (SQLiteConnection cnFin = new SQLiteConnection(strConnString))
                    {
                        if (cnFin.State == ConnectionState.Closed)
                            cnFin.Open();
                        using (SQLiteCommand cmdIns = new SQLiteCommand(cnFin))
                        {
                            // Success means ExecuteNonQuery did not throw; an UPDATE matching no
                            // rows still returns true, since the affected-row count is not
                            // checked.
                            cmdIns.CommandText = strSQL;
                            cmdIns.ExecuteNonQuery();
                        }

                        cnFin.Close();
                    }
                }
                catch (Exception exc)
                {
                    bRet = false;
                    Debug.WriteLine(exc.Message);
                    Debug.WriteLine(exc.Source);
                    Debug.WriteLine(exc.StackTrace);
                }
                return bRet;
            }
        }
        public bool UpdateRemoteInfoData(string strSQL, string strIp, string strPort)
        {
            return UpdateInfoData(strSQL);
        }
        public bool UpdateBatchInfoData(List<string> listSQL)
        {
            lock (syncRoot)
            {
                bool bRet = true;
                try
                {
                    using (SQLiteConnection cnFin = new SQLiteConnection(strConnString))
                    {
                        if (cnFin.State == ConnectionState.Closed)
                            cnFin.Open();
                        // Same all-or-nothing transaction as AddBatchInfoData; the two methods
                        // differ only in the order of their debug lines.
                        using (SQLiteTransaction sqlTx = cnFin.BeginTransaction())
                        {
                            using (SQLiteCommand cmdIns = new SQLiteCommand(cnFin))
                            {
                                foreach (string strSQL in listSQL)
                                {
                                    cmdIns.CommandText = @strSQL;
                                    cmdIns.ExecuteNonQuery();
                                }
                            }
                            sqlTx.Commit();
                            cnFin.Close();
                        }
                    }

                }
                catch (Exception exc)
                {
                    bRet = false;
                    Debug.WriteLine(exc.Message);
                    Debug.WriteLine(exc.Source);
                    Debug.WriteLine(exc.StackTrace);
                }
                return bRet;
            }
        }


        public void ClearTables(System.Collections.Generic.List<string> tablesToBeClearedList)
        {
            System.Collections.Generic.List<string> clearTableCommands = new System.Collections.Generic.List<string>();
            foreach (string tableToBeCleared in tablesToBeClearedList)
            {
                string WHERE_SQL = "";
                // WHERE_SQL is empty, so each command is "DELETE FROM name " and removes every row
                // of that table.
                clearTableCommands.Add(string.Format("DELETE FROM {0} {1}", tableToBeCleared, WHERE_SQL));
            }
            // All deletions run in one transaction, so either every listed table is emptied or, if
            // one DELETE fails, none are.
            this.UpdateBatchInfoData(clearTableCommands);
        }

        public bool SyncFromMySQL(string strSqlFile)
        {
            System.Collections.Generic.List<string> tblInsertCommands = new System.Collections.Generic.List<string>();

            // Reads the whole dump at once; a missing or unreadable file throws from here, since
            // this method has no catch.
            string[] lineds = File.ReadAllLines(strSqlFile);
            string strLast = "";
            bool bMulti = false;
            foreach (string strLine in lineds)
            {
                // A line starting INSERT INTO opens a new statement and first saves any still-open
                // one, so back-to-back INSERTs are each kept.
                if (strLine.StartsWith("INSERT INTO"))
                {
                    if (bMulti)
                        tblInsertCommands.Add(strLast);
                    strLast = strLine;
                    bMulti = true;
                }
                else if (strLine.StartsWith("/*!") & bMulti)
                {
                    bMulti = false;
                    tblInsertCommands.Add(strLast);
                }
                else if (bMulti)
                {
                    // Continuation lines are joined with one space; lines outside an open
                    // statement are dropped, and a statement still open when the file ends is not
                    // added.
                    strLast = strLast + " " + strLine;
                }
            }
            List<string> listTable = new List<string>();
            foreach (string strLine in tblInsertCommands)
            {
                // Inserts into privilege_floor are left out; every other collected INSERT is kept
                // in dump order.
                if (strLine.StartsWith("INSERT INTO `privilege_floor`"))
                {
                }
                else
                {
                    listTable.Add(strLine);
                }
            }
            // The rows go in as one transaction, so a single failing INSERT leaves none of them
            // applied; no table is cleared first, so existing rows remain.
            return AddBatchInfoData(listTable);
        }




    }
}
