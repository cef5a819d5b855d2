/*
 * Finds, checks and repairs SQLite database files. SearchDB collects every file with a given
 * extension under a folder tree. CheckDB opens one file and reads the first row of each table, so
 * a damaged table shows up as a false result. FixDB rebuilds a file by having sqlite3.exe dump it
 * to text and replay the text into a new file, copies that file over the original, and then
 * deletes incomplete FileList rows. Every method catches its own exceptions, traces them and
 * returns false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.IO;
using System.Diagnostics;

namespace QReocrdDB.Fix
{
    public class CQSQLite_Fix
    {
        /// <summary>
        /// The search is recursive, and the pattern is built from the extension, so ".db" becomes
        /// "*.db". dbs is created before the search, so on failure the caller gets an empty list
        /// rather than null.
        /// </summary>
        public bool SearchDB(string dir, out List<string> dbs, string extention = ".db")
        {
            bool ret = true;
            dbs = new List<string>();
            try
            {
                // GetFiles returns only after the whole tree has been walked, so an unreadable
                // subfolder makes the entire call fail and nothing is added.
                string[] sdbs = Directory.GetFiles(dir, string.Format("*{0}", extention), SearchOption.AllDirectories);
                dbs.AddRange(sdbs);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                ret = false;
            }

            return ret;
        }
        /// <summary>
        /// Returns true without opening anything when the file does not exist, so true means only
        /// that no table read failed.
        /// </summary>
        public bool CheckDB(string fullname)
        {
            bool ret = true;
            if (File.Exists(fullname))
            {
                SQLiteCommand query = null;
                SQLiteDataReader sqlitedatareader = null;
                try
                {
                    List<string> tables = new List<string>();
                    SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder();

                    connstr.DataSource = fullname;
                    connstr.Version = 3;
                    // Sync and journal are turned off for this connection, which only reads.
                    connstr.SyncMode = SynchronizationModes.Off;
                    connstr.JournalMode = SQLiteJournalModeEnum.Off;
                    connstr.CacheSize = 8000;
                    using (SQLiteConnection conn = new SQLiteConnection(connstr.ToString()))
                    {
                        conn.Open();
                        query = new SQLiteCommand(conn);
                        // Table names are gathered first and the reader is closed before any table
                        // is queried, so each later command runs on a connection with no open
                        // reader.
                        query.CommandText = "SELECT * FROM sqlite_master WHERE type='table'";
                        sqlitedatareader = query.ExecuteReader();
                        while (sqlitedatareader.Read())
                        {
                            tables.Add(sqlitedatareader["name"].ToString());
                        }
                        sqlitedatareader.Close();
                        sqlitedatareader.Dispose();
                        sqlitedatareader = null;
                        query.Dispose();
                        query = null;

                        //检查每张表是否有问题
                        foreach (string tbname in tables)
                        {
                            query = new SQLiteCommand(conn);
                            // Doubling embedded quotes keeps a name as one quoted identifier, so a
                            // table named a"b becomes "a""b".
                            query.CommandText = string.Format("SELECT * FROM \"{0}\"", tbname.Replace("\"", "\"\""));
                            sqlitedatareader = query.ExecuteReader();
                            // Reading a single row makes SQLite read from the table's pages, so a
                            // table with damaged pages throws here and the catch below sets false.
                            sqlitedatareader.Read();
                            sqlitedatareader.Close();
                            sqlitedatareader.Dispose();
                            sqlitedatareader = null;
                            query.Dispose();
                            query = null;
                        }

                        conn.Close();
                        conn.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                    ret = false;
                }
                // A read that failed on a damaged table leaves its reader open, and the reader
                // keeps the file open.
                if (sqlitedatareader != null)
                {
                    sqlitedatareader.Dispose();
                    sqlitedatareader = null;
                }
                if (query != null)
                {
                    query.Dispose();
                    query = null;
                }
            }
            // Runs pending finalizers before returning, so SQLite objects that were not disposed
            // explicitly release the file.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return ret;
        }
        /// <summary>
        /// Rebuilds the file from a text dump; the rebuilt copy is written over the original only
        /// once it exists.
        /// </summary>
        public bool FixDB(string fullname_err)
        {
            bool ret = true;
            Process p = new Process();

            string sqlite3_fullname = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "sqlite3.exe");
            SQLiteCommand query = null;
            try
            {
                // The path is quoted so a path with spaces reaches sqlite3 as one argument.
                p.StartInfo.Arguments = "\"" + fullname_err + "\"";
                // sqlite3.exe is started from the program's folder; _temp.tmp and aa.db are written
                // to the working directory.
                p.StartInfo.FileName = sqlite3_fullname;
                p.StartInfo.CreateNoWindow = true; //不显示窗口
                p.StartInfo.UseShellExecute = false;   //是否使用操作系统shell启动程序
                p.StartInfo.RedirectStandardInput = true;  //接受来自调用程序的输入信息    
                p.Start();
                // Commands go through standard input in order: send output to the temp file, dump,
                // then quit. The wait that follows keeps the temp file from being read before
                // sqlite3 has written it.
                p.StandardInput.WriteLine(".output \"_temp.tmp\"");
                p.StandardInput.WriteLine(".dump");
                p.StandardInput.WriteLine(".quit");
                p.WaitForExit();
                p.Close();

                p.Dispose();
                p = null;

                string[] content = File.ReadAllLines("_temp.tmp");
                // The dump's last line, which closes the transaction, is replaced with COMMIT so
                // the statements read back into the new file are kept. An empty dump makes the
                // index -1, which throws, and the method returns false.
                content[content.Length - 1] = "COMMIT;";
                File.WriteAllLines("_temp.tmp", content);

                // An aa.db left by an earlier failed repair is removed, so the dump is not
                // appended to its tables.
                File.Delete("aa.db");
                p = new Process();
                // The relative name puts the new database in the working directory, next to
                // _temp.tmp.
                p.StartInfo.Arguments = "aa.db";
                p.StartInfo.FileName = sqlite3_fullname;
                p.StartInfo.CreateNoWindow = true; //不显示窗口
                p.StartInfo.UseShellExecute = false;   //是否使用操作系统shell启动程序
                p.StartInfo.RedirectStandardInput = true;  //接受来自调用程序的输入信息    
                p.Start();
                // Replays the edited dump into the empty aa.db. The wait below must finish before
                // the copy, or the copy could take a file that is still being written.
                p.StandardInput.WriteLine(".read \"_temp.tmp\"");
                p.StandardInput.WriteLine(".quit");
                p.WaitForExit();
                p.Close();
                p.Dispose();
                p = null;

                // The original is overwritten only by a rebuilt copy that exists; without one,
                // the copy throws and the original stays.
                File.Copy("aa.db", fullname_err, true);
                File.Delete("aa.db");

                //delete incomplete rows
                SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder();
                connstr.DataSource = fullname_err;
                connstr.Version = 3;
                using (SQLiteConnection conn = new SQLiteConnection(connstr.ToString()))
                {
                    conn.Open();
                    query = new SQLiteCommand(conn);
                    // Rows that have a null in any of these five FileList columns are removed. If
                    // the rebuilt file has no FileList table, the command throws and the method
                    // returns false.
                    query.CommandText = "delete from FileList where StreamKey IS NULL or BeginDateTime IS NULL or EndDateTime is NULL or File IS NULL or PreviewSnapshot is NULL";
                    query.ExecuteNonQuery();
                    query.Dispose();
                    query = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                ret = false;
            }
            if (query != null)
            {
                query.Dispose();
                query = null;
            }
            return ret;
        }
    }
}
