/*
 * Keeps a list of supported company names in an SQLite table named SupportCompany, stored in a
 * file opened through the base class. Opening a file that did not exist creates the table, so Open
 * must run before adding or loading. Adding inserts one name and writes the new row id back to the
 * caller's object, while loading reads every row into a new list. Each method logs any exception
 * and returns false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QSQLite;
using System.Data.SQLite;
using QRecordUIDB.Define;
using QCommon.Log;


namespace QRecordUIDB
{
    public class CQDB_System:CQSQLite
    {
        #region DB 連線
        public override bool Open(string filename)
        {
            bool ret = true;
            try
            {
                // Checked before base.Open, so only a file missing at call time gets the table; an
                // existing file is used as it is.
                bool isnotExist = !System.IO.File.Exists(filename);

                base.Open(filename);

                if(isnotExist)
                {
                    using (var cmd = new SQLiteCommand(m_DB))
                    {
                        cmd.CommandText = string.Format("CREATE TABLE [{0}] " +
                            "([Key] INTEGER PRIMARY KEY ,[Company] text(1024))", "SupportCompany");
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "");
                ret = false;
            }

            return ret;
        }
        #endregion

        #region 判斷使用公司
        public bool AddCompany(CQSupportCompanyData data)
        {
            bool ret = true;
            try
            {
                System.Threading.Monitor.Enter(m_Lock);
                using (var cmd = new SQLiteCommand(m_DB))
                {
                    // Both statements run in one command and ExecuteScalar returns the id from the
                    // select, so inserting into a table whose largest Key is 2 gives Key 3.
                    cmd.CommandText = "insert into SupportCompany(Company) values(@company); select last_insert_rowid();";
                    // A null name is stored as an empty string.
                    cmd.Parameters.AddWithValue("@company", data.Commpnay ?? "");
                    data.Key = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "");
                ret = false;
            }
            finally
            {
                System.Threading.Monitor.Exit(m_Lock);
            }
            return ret;
        }

        public bool LoadSupportCompany(out List<CQSupportCompanyData> data)
        {
            // Created before the try, so on failure the caller gets the rows read so far, never
            // null.
            data = new List<CQSupportCompanyData>();
            bool ret = true;
            try
            {
                System.Threading.Monitor.Enter(m_Lock);
                using (var cmd = new SQLiteCommand(m_DB))
                {
                    cmd.CommandText = string.Format("select * from SupportCompany");

                    var reader = cmd.ExecuteReader();
                    while(reader.Read())
                    {
                        // Columns are read by position, 0 as Key and 1 as Company, matching the
                        // table created in Open.
                        data.Add(new CQSupportCompanyData() { Key = reader.GetInt32(0), Commpnay = reader.GetString(1) });
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "");
                ret = false;
            }
            finally
            {
                System.Threading.Monitor.Exit(m_Lock);
            }
            return ret;
        }
        #endregion
    }
}
