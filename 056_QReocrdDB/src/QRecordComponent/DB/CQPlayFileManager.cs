/*
 * Keeps the metadata of recorded media files and of timestamped events in a SQLite database with
 * two tables: FileList, with one row per recorded file, its stream key, time span and recording
 * and deletion flags, and EventList, with events, their image paths and a CanDelete flag. Open
 * must run first; it creates both tables for a new file or adds missing columns to an older one.
 * Apart from the existing-file branch of Open, each public method brackets its work with
 * Internal_Open and Internal_Close, passing the same flag both times, with the close in a finally
 * block. Each method catches exceptions, logs them through ErrorLog and returns false, and
 * GetLastTime signals failure with DateTime.MinValue instead. FileList rows are read by column
 * position, so the column order in CREATE TABLE, in both insert statements and in
 * ReadPlayFileMangerData must stay the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Data.SQLite;
using System.Diagnostics;

using QSQLite;
using QCommon.Log;
using QRecordComponent.DB.Define;

namespace QRecordComponent.DB
{
    /// <summary>
    /// Wraps one SQLite database file through the CQSQLite base, which provides m_DB, the open and
    /// close helpers, the table helpers and BuildFleid, the helper that turns values into text
    /// spliced into the SQL statements below.
    /// </summary>
    public class CQPlayFileManager : CQSQLite
    {
        /// <summary>
        /// Selects the kind of lookup in SearchRecordByPlayback; Current is 0 and the others follow
        /// as 1 to 5 in declaration order, so reordering them changes any stored or compared
        /// integer values.
        /// </summary>
        public enum SearchPlaybackTypes
        {
            Current=0,
            Previous,
            Next,
            FrameTimeIn,
            NextDay,
            PreviousDay
        }
        /// <summary>
        /// Opens the database and makes sure its schema is current. A new file gets both tables
        /// created; an existing file gets the PreviewSnapshot and MelbetraEdge columns appended
        /// when missing. Returns false if either stage throws, and the log tag, "Open 1" for
        /// creation or "Open 2" for the upgrade, shows which stage failed.
        /// </summary>
        public override bool Open(string filename)
        {
            bool success = true;
            // Existence is checked before base.Open is called, so the flag describes the disk as
            // it was before this call, not after.
            bool isNewFile = !File.Exists(filename);
            base.Open(filename);

            try
            {
                if (isNewFile)
                {
                    try
                    {
                        // The schema is created inside its own open and close pair, and the close
                        // in finally runs even when a CREATE TABLE fails.
                        Internal_Open(true);
                        using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                        {
                            // Column order here defines the indexes 0 to 10 that
                            // ReadPlayFileMangerData reads and the order of values in both insert
                            // statements; a new column must be added at the end and handled in all
                            // three places.
                            command.CommandText = "CREATE TABLE [FileList] ("
                            + "[StreamKey] int, "
                            + "[BeginDateTime] datetime, "
                            + "[EndDateTime] datetime,"
                            + "[File] text(2147),"
                            + "[IsRecording] bool,"
                            + "[CanDeleteState] int DEFAULT 0,"
                            + "[EventRecordState] int DEFAULT 0,"
                            + "[PreTime] int DEFAULT 0,"
                            + "[PostTime] int DEFAULT 0," 
                            + "[PreviewSnapshot] text," 
                            + "[MelbetraEdge] int DEFAULT 0)";
                            command.ExecuteNonQuery();
                        }
                        using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                        {
                            // Key is an INTEGER PRIMARY KEY, so SQLite assigns it on insert;
                            // AddEvent leaves it out and reads it back with last_insert_rowid.
                            command.CommandText = "CREATE TABLE [EventList] ([Key] INTEGER PRIMARY KEY, [EventTime] datetime, [Name] text, [Image_L] text, [Image_M] text, [Image_S] text, [CanDelete] bool)";
                            command.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-Open 1");
                    }
                    finally
                    {
                        Internal_Close(true); 
                    }

                }
                else
                {
                    // Upgrade path for an existing file: the column list is read once, and both
                    // checks below use that same snapshot.
                    List<QSQLite.Define.CQTableInfo> columns = null;
                    GetTableInfo("FileList", out columns);
                    // PreviewSnapshot is checked before MelbetraEdge, so when both are missing
                    // they are appended in the order that puts them at indexes 9 and 10, where
                    // ReadPlayFileMangerData expects them.
                    if (columns.Count((x) => { return x.Name == "PreviewSnapshot"; }) == 0)
                    {
                        AddColumn("FileList", "PreviewSnapshot", "text"); 
                        using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                        {
                            // Gives every existing row an empty string, so rows written before the
                            // column existed still hold a text value for the GetString call at
                            // index 9.
                            command.CommandText = "update FileList set PreviewSnapshot=''";
                            command.ExecuteNonQuery();
                        }
                    }
                    if (columns.Count((x) => { return x.Name == "MelbetraEdge"; }) == 0)
                    {
                        AddColumn("FileList", "MelbetraEdge", "int");
                        using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                        {
                            // Fills existing rows with 0, so GetInt32 at index 10 finds an integer
                            // and the enum cast yields the value numbered 0.
                            command.CommandText = "update FileList set MelbetraEdge='0'";
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures of the upgrade path, including a failure of GetTableInfo or
                // AddColumn, and reports them through the same false result.
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-Open 2");
            }

            return success;
        }
        /// <summary>
        /// Tells whether any event lies in the time window of the given file widened by its stored
        /// offsets; hasevent stays false when the query fails or finds nothing, so check the
        /// returned bool before trusting it.
        /// </summary>
        public bool HasEvent(CQPlayFileMangerData data,out bool hasevent)
        {
            bool success = true;
            hasevent = false;
            try
            {
                Internal_Open(false);
                // The window start moves back by PostTime seconds and the end moves forward by
                // PreTime seconds. For example, Begin 10:00:00 with PostTime 5 gives 09:59:55, and
                // End 10:10:00 with PreTime 3 gives 10:10:03.
                DateTime begin = data.Begin.AddSeconds(-data.PostTime);
                DateTime end = data.End.AddSeconds(data.PreTime);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // SQL BETWEEN includes both limits, so an event exactly at either widened
                    // boundary counts.
                    command.CommandText = string.Format("select count(*) from EventList where EventTime between {0} and {1}", BuildFleid(begin , true), BuildFleid(end, true));
                    SQLiteDataReader reader = command.ExecuteReader();
                    // count(*) always yields one row, so Read succeeds even when no event matches
                    // and the count is then 0.
                    if (reader.Read())
                    {
                        int count = reader.GetInt32(0);
                        if (count > 0)
                        {
                            hasevent = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                success = false; 
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-Open");
            }
            finally
            {
                Internal_Close(false); 
            }

            return success;

        }
        /// <summary>
        /// Copies one FileList row into dst by column position, so it only works on readers from
        /// "select *" on FileList, whose columns are in the CREATE TABLE order.
        /// </summary>
        void ReadPlayFileMangerData(SQLiteDataReader src, CQPlayFileMangerData dst)
        {
            dst.StreamKey = src.GetInt32(0);
            dst.Begin = src.GetDateTime(1);
            dst.End = src.GetDateTime(2);
            dst.File = src.GetString(3);
            dst.IsRecording = src.GetBoolean(4);
            // The stored integers are cast straight to the enums, so a number with no matching
            // enum member still passes through as an unnamed value.
            dst.CanDeleteState = (CQPlayFileMangerData.CanDeleteStates)src.GetInt32(5);
            dst.EventRecordState = (CQPlayFileMangerData.EventRecordStates)src.GetInt32(6);
            dst.PreTime = src.GetInt32(7);
            dst.PostTime = src.GetInt32(8);
            // Index 9 must hold text; Open's upgrade and both insert methods write a string here
            // for that reason.
            dst.PreviewSnapshotDB = src.GetString(9);
            dst.MelbetraEdge = (CQPlayFileMangerData.MelbetraEdgeTypes)src.GetInt32(10);
        }
        /// <summary>
        /// Sets the CanDelete flag of the single event whose Key equals key; an unknown key changes
        /// no row and still returns true.
        /// </summary>
        public bool UpdateEventCanDelete(int key,bool candelete)
        {
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    command.CommandText = string.Format("update EventList set CanDelete={0} where Key='{1}'", BuildFleid(candelete), key);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-UpdateEventCanDelete(int key, bool candelete)");
            }
            finally
            {
                Internal_Close(true);
            }
            return success;
        }
        /// <summary>
        /// Sets CanDelete on every event whose EventTime is no later than time plus one second. For
        /// example, time 12:00:00 also covers an event stored at 12:00:01.
        /// </summary>
        public bool UpdateEventCanDelete(bool candelete, DateTime time, bool less=true)
        {//기록파일이 long stasy하지 않으면 이벤트의 candelete값이 갱신이 안되서 테리지 않는 문제가 생기므로...
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    if (less)
                    {
                        command.CommandText = string.Format("update EventList set CanDelete={0} where EventTime<={1}", BuildFleid(candelete), BuildFleid(time.AddSeconds(1), true)); //초 최소한도 만큼 sec 넉넉하게.
                    }
                    else
                    {
                        command.CommandText = string.Format("update EventList set CanDelete={0} where EventTime<={1}", BuildFleid(candelete), BuildFleid(time.AddSeconds(1), true)); //초 최소한도 만큼 sec 넉넉하게.
                    }
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-UpdateEventCanDelete(bool candelete, DateTime time, bool less=true)");
            }
            finally
            {
                Internal_Close(true);
            }
            return success;
        }
        /// <summary>
        /// Sets CanDelete on every row of EventList at once, with no time or key condition.
        /// </summary>
        public bool UpdateEventCanDelete(bool candelete)
        {//기록파일이 long stasy하지 않으면 이벤트의 candelete값이 갱신이 안되서 테리지 않는 문제가 생기므로...
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    command.CommandText = string.Format("update EventList set CanDelete={0}", BuildFleid(candelete));
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-UpdateEventCanDelete(bool candelete)");
            }
            finally
            {
                Internal_Close(true);
            }
            return success;
        }
    
        /// <summary>
        /// Sets CanDeleteState on the FileList row or rows whose File equals playfile_db; the file
        /// name goes in as a bound parameter, and the state goes in as its integer value.
        /// </summary>
        public bool UpdateCanDelete(string playfile_db, CQPlayFileMangerData.CanDeleteStates candeletestate)
        {
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    command.CommandText = string.Format("update FileList set CanDeleteState={0} where File=@file", BuildFleid((int)candeletestate));
                    command.Parameters.AddWithValue("@file", playfile_db);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-UpdateCanDelete");
            }
            finally
            {
                Internal_Close(true);
            }
            return success;
        }
        /// <summary>
        /// Marks every file and every event as deletable. Both statements share one command and
        /// connection, and if the first throws, the second never runs.
        /// </summary>
        public bool UpdateAllCanDelete()
        {
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // Writes the integer value of CanDeleteStates.Yes, the same state that the
                    // searches below exclude by requiring CanDeleteStates.No.
                    command.CommandText = string.Format("update FileList set CanDeleteState={0}", BuildFleid((int)CQPlayFileMangerData.CanDeleteStates.Yes));
                    command.ExecuteNonQuery();
                    // EventList stores the flag as '1' here, the same literal GetDeleteFile uses,
                    // while the readers look for CanDelete='0'.
                    command.CommandText = "update EventList set CanDelete='1'";
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-UpdateAllCanDelete");
            }
            finally
            {
                Internal_Close(true);
            }
            return success;
        }
        /// <summary>
        /// Clears the IsRecording flag on all rows of one stream, so GetDeleteFile can then pick up
        /// that stream's files.
        /// </summary>
        public bool ClearIsRecording(int streamkey)
        {
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    command.CommandText = string.Format("update FileList set IsRecording='0' where  StreamKey='{0}'", streamkey);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-ClearIsRecording");
            }
            finally
            {
                Internal_Close(true);
            }
            return success;
        }
        /// <summary>
        /// Clears IsRecording only on rows whose File matches, across every stream.
        /// </summary>
        public bool ClearIsRecording(string file)
        {
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    command.CommandText = "update FileList set IsRecording='0' where  File=@file";
                    command.Parameters.AddWithValue("@file", file);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-ClearIsRecording(string file)");
            }
            finally
            {
                Internal_Close(true);
            }
            return success;
        }

        /// <summary>
        /// Clears IsRecording on every row of every stream.
        /// </summary>
        public bool ClearIsRecording()
        {
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    command.CommandText = string.Format("update FileList set IsRecording='0'" );
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-ClearIsRecording");
            }
            finally
            {
                Internal_Close(true);
            }
            return success;
        }

        /// <summary>
        /// Appends to data one entry per year in which the stream has files not yet marked
        /// deletable; data must be non-null and is not cleared first.
        /// </summary>
        public bool SearchYear(ref List<DateTime> data,int streamkey)
        {
            bool success = true;
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // Grouping by year returns one row per year, and BeginDateTime comes from some
                    // row of that group; only its year is used, so any row of the group gives the
                    // same result.
                    command.CommandText = string.Format("select BeginDateTime from FileList where StreamKey='{0}' and CanDeleteState='{1}' group by strftime('%Y',BeginDateTime)",streamkey, (int)CQPlayFileMangerData.CanDeleteStates.No);
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        DateTime datetime = reader.GetDateTime(0);
                        // Each year is stored as 1 January of that year, so callers compare or
                        // display only the year part.
                        data.Add(new DateTime(datetime.Year, 01, 01));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-SearchYear");
                success = false; 
            }
            finally
            {
                Internal_Close(false);
            }
            return success;
        }

        /// <summary>
        /// Appends to data one entry per month of date's year that has non-deletable files for the
        /// stream; data must be non-null and is not cleared.
        /// </summary>
        public bool SearchMonth(DateTime date, ref List<DateTime> data, int streamkey)
        {
            bool success = true;
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    DateTime beginyear = new DateTime(date.Year, 01, 01);
                    // The range runs from DATE of 1 January of date's year to DATE of 1 January of
                    // the next year. For a date in July of year Y, rows from Y-01-01 up to
                    // (Y+1)-01-01 are compared, and BETWEEN includes both ends.
                    command.CommandText = string.Format("select BeginDateTime from FileList where BeginDateTime between DATE({0}) and DATE({1}) and StreamKey='{2}' and CanDeleteState='{3}' group by strftime('%Y-%m',BeginDateTime)",
                        BuildFleid(beginyear, true), BuildFleid(beginyear.AddYears(1), true), streamkey, (int)CQPlayFileMangerData.CanDeleteStates.No);

                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        DateTime datetime = reader.GetDateTime(0);
                        // The year comes from the argument and the month from the row, and each
                        // entry is set to the first day of that month.
                        data.Add(new DateTime(date.Year, datetime.Month, 01));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-SearchMonth");
                success = false; 
            }
            finally
            {
                Internal_Close(false);
            }
            return success;
        }

        /// <summary>
        /// Returns every distinct calendar day that has a file for the stream, with no
        /// CanDeleteState filter, so days whose files are already marked deletable are included
        /// too.
        /// </summary>
        public bool SearchOldDate(out List<DateTime> data,int streamkey)
        {
            data = new List<DateTime>();
            bool success = true;
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // strftime reduces BeginDateTime to a 'YYYY-MM-DD' text under the alias
                    // yr_mon, and grouping by it gives one row per day.
                    command.CommandText = string.Format("select strftime('%Y-%m-%d', BeginDateTime) yr_mon from FileList where StreamKey='{0}' group by yr_mon", streamkey);
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // The day text is read back through GetDateTime, which gives midnight of
                        // that day.
                        DateTime datetime = reader.GetDateTime(0);
                        data.Add(datetime);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-SearchOldDate");
                success = false; 
            }
            finally
            {
                Internal_Close(false);
            }
            return success;
        }
    
        /// <summary>
        /// Returns the days of date's month that have non-deletable files on any stream, as a new
        /// list; the overload below does the same for one stream and appends instead.
        /// </summary>
        public bool SearchDay(DateTime date, out List<DateTime> data)
        {
            data = new List<DateTime>();
            bool success = true;
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // The range covers the first day of the month up to the first day of the next
                    // month, through the same inclusive BETWEEN used in SearchMonth.
                    DateTime begindate = new DateTime(date.Year, date.Month, 01);
                    command.CommandText = string.Format("select BeginDateTime from FileList where BeginDateTime between DATE({0}) and DATE({1}) and CanDeleteState='{2}' group by strftime('%Y-%m-%d',BeginDateTime)",
                        BuildFleid(begindate, true), BuildFleid(begindate.AddMonths(1), true), (int)CQPlayFileMangerData.CanDeleteStates.No);
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        DateTime datetime = reader.GetDateTime(0);
                        data.Add(new DateTime(date.Year, date.Month, datetime.Day));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-SearchDay");
                success = false; 
            }
            finally
            {
                Internal_Close(false);
            }
            return success;
        }

        /// <summary>
        /// Appends to data the days of date's month that have non-deletable files for the given
        /// stream; data must be non-null and is not cleared first.
        /// </summary>
        public bool SearchDay(DateTime date, ref List<DateTime> data,int streamkey)
        {
            bool success = true;
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    DateTime begindate = new DateTime(date.Year, date.Month, 01);
                    command.CommandText = string.Format("select BeginDateTime from FileList where BeginDateTime between DATE({0}) and DATE({1}) and StreamKey='{2}' and CanDeleteState='{3}' group by strftime('%Y-%m-%d',BeginDateTime)", 
                        BuildFleid(begindate, true), BuildFleid(begindate.AddMonths(1), true), streamkey, (int)CQPlayFileMangerData.CanDeleteStates.No);
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        DateTime datetime = reader.GetDateTime(0);
                        data.Add(new DateTime(date.Year, date.Month, datetime.Day));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-SearchDay");
                success = false; 
            }
            finally
            {
                Internal_Close(false);
            }
            return success;
        }

        /// <summary>
        /// Appends to data the non-deletable files of one stream that overlap the calendar day of
        /// date, with each span clipped to that day and the list sorted by Begin.
        /// </summary>
        public bool SearchRecordByDay(DateTime date, ref List<CQPlayFileMangerData> data, int streamkey)
        {
            bool success = true;
            try
            {
                Internal_Open(false);
                List<CQPlayFileMangerData> files = new List<CQPlayFileMangerData>();

                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // The day runs from 00:00:00 to 23:59:59, so the last second is the end of the
                    // range and anything after 23:59:59 is cut off.
                    DateTime begin = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                    DateTime end = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
                    // Two spans overlap when the file begins before the day ends and ends after
                    // the day begins; the times are written as invariant 'yyyy-MM-dd HH:mm:ss'
                    // text and compared with the stored values.
                    command.CommandText = string.Format("select * from FileList where BeginDateTime<'{0}' and '{1}'<EndDateTime  and CanDeleteState='{2}' and StreamKey='{3}'",
                        end.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo),
                        begin.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo), (int)CQPlayFileMangerData.CanDeleteStates.No, streamkey);
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        CQPlayFileMangerData datafile = new CQPlayFileMangerData();

                        ReadPlayFileMangerData(reader, datafile);

                        files.Add(datafile);
                        // Clipping: a file from 23:30 the previous day to 00:20 gets Begin
                        // 00:00:00, and one running past midnight gets End 23:59:59, so a timeline
                        // drawn for the day stays inside it.
                        if (files.Last().Begin < begin)
                        {
                            files.Last().Begin = begin;
                        }
                        if (files.Last().End > end)
                        {
                            files.Last().End = end;
                        }
                    }
                }
                // Rows are collected in a local list and sorted before being appended, so data
                // only grows when the whole read succeeds.
                data.AddRange(files.OrderBy((x) => { return x.Begin; }));
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-SearchRecordByDay");
                success = false; 
            }
            finally
            {
                Internal_Close(false);
            }
            return success;
        }

        /// <summary>
        /// Removes the FileList row or rows whose File equals name; only the database row is
        /// removed here.
        /// </summary>
        public bool DeleteFromPlayFile(string name)
        {
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    command.CommandText = "delete from FileList where File=@file";
                    command.Parameters.AddWithValue("@file", name);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-DeleteFromPlayFile");
                success = false; 
            }
            finally
            {
                Internal_Close(true);
            }
            return success;
        }

        /// <summary>
        /// Returns the latest EndDateTime among the stream's files, or DateTime.MinValue when there
        /// are none or the query fails, so callers cannot tell the two cases apart from the result.
        /// </summary>
        public DateTime GetLastTime(int streamkey)
        {
            DateTime dt = DateTime.MinValue;
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    command.CommandText = string.Format("select max(EndDateTime) from FileList where StreamKey='{0}'",streamkey);
                    SQLiteDataReader reader = command.ExecuteReader();
                    // max over no rows yields a single NULL row, which the IsDBNull check turns
                    // into the MinValue default.
                    if (reader.Read() && !reader.IsDBNull(0))
                    {
                        dt = reader.GetDateTime(0);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-GetLastTime");
            }
            finally
            {
                Internal_Close(false); 
            }
            return dt;
        }
        /// <summary>
        /// Returns the File values of the stream's rows whose CanDeleteState is anything other than
        /// No, which UpdateCanDelete, UpdateAllCanDelete and UpdateEventRecordStateFromPlayFile
        /// set.
        /// </summary>
        public bool GetAllNotNonePlayFile(out List<string> data, int streamkey,int maxcount)
        {
            bool success = true;
            data = new List<string>();
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // A positive maxcount caps the row count with LIMIT; zero or a negative value
                    // returns every matching row.
                    if (maxcount > 0)
                    {
                        command.CommandText = string.Format("select File from FileList where CanDeleteState!='{0}' and StreamKey='{1}' limit {2}", (int)CQPlayFileMangerData.CanDeleteStates.No, streamkey,maxcount);
                    }
                    else
                    {
                        command.CommandText = string.Format("select File from FileList where CanDeleteState!='{0}' and StreamKey='{1}'", (int)CQPlayFileMangerData.CanDeleteStates.No, streamkey);
                    }
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        data.Add(reader.GetString(0));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-GetCanDeletePlayFile");
                success = false; 
            }
            finally
            {
                Internal_Close(false);
            }
            return success;
        }
        /// <summary>
        /// Chooses files to delete and marks older events as deletable. It starts from one
        /// finished, non-deletable file of the stream; if that file is shorter than 30 minutes, it
        /// collects all finished, non-deletable files that begin within 40 minutes of it. The
        /// FileList rows themselves are not changed here.
        /// </summary>
        public bool GetDeleteFile(TimeSpan range, out List<CQPlayFileMangerData> pmds,int streamkey)
        {
            bool success = true;
            pmds = new List<CQPlayFileMangerData>();
            try
            {
                Internal_Open(true);                
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {

                    // LIMIT 1 without ORDER BY returns whichever matching row SQLite yields first;
                    // IsRecording is compared with 0, so a file still being written is never
                    // chosen.
                    command.CommandText = string.Format("select * from FileList where CanDeleteState='{0}' and IsRecording='{1}' and StreamKey='{2}' limit 1", (int)CQPlayFileMangerData.CanDeleteStates.No, 0, streamkey);
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        CQPlayFileMangerData pmd = new CQPlayFileMangerData();
                        ReadPlayFileMangerData(reader, pmd);
                        pmds.Add(pmd);
                    }
                }


                if (pmds.Count > 0)
                {
                    // For example, a first file from 10:00 to 10:20 lasts 20 minutes, under 30, so
                    // files beginning before 10:40 are gathered in the next query.
                    if ((pmds.First().End - pmds.First().Begin).TotalMinutes < 30)
                    {
                        using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                        {
                            // This query matches rows of any stream, and it also matches the first
                            // file itself, because that file satisfies every condition and begins
                            // before its own Begin plus 40 minutes.
                            command.CommandText = string.Format("select * from FileList where CanDeleteState='{0}' and IsRecording='{1}' and BeginDateTime <{2}", 
                                (int)CQPlayFileMangerData.CanDeleteStates.No, 0,
                                BuildFleid(pmds.First().Begin.AddMinutes(40), true));
                            SQLiteDataReader reader = command.ExecuteReader();
                            while (reader.Read())
                            {
                                CQPlayFileMangerData pmd = new CQPlayFileMangerData();
                                ReadPlayFileMangerData(reader, pmd);
                                pmds.Add(pmd);
                            }
                        }
                        // Drops the row from the first query; the second query returns it again,
                        // so removing index 0 keeps each file in the list once.
                        pmds.RemoveAt(0);
                    }
                }

                // Runs only when at least one file was chosen, and uses the End of the last list
                // entry as the cut-off for events.
                if (pmds.Count > 0)
                {
                    using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                    {
                        // Events strictly before that End get CanDelete '1'; events exactly at it
                        // stay unchanged.
                        command.CommandText = string.Format("update EventList set CanDelete='1' where EventTime<{0}", BuildFleid(pmds.Last().End, true));
                        command.ExecuteNonQuery();
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-GetDeleteFile");
                success = false; 
            }
            finally
            {
                Internal_Close(true);
            }

            return success;
        }
        /// <summary>
        /// Rewrites the begin and end times of one file within one stream; the row is found by File
        /// and StreamKey together.
        /// </summary>
        public bool UpdateBeginEndDateTime(string playfile_db, DateTime begin, DateTime end, int streamkey)
        {
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    command.CommandText = string.Format(command.CommandText = "UPDATE FileList SET BeginDateTime ={0}, EndDateTime={1} where File ={2} and StreamKey='{3}'", BuildFleid(begin, true), BuildFleid(end, true), playfile_db, streamkey);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                success = false; 
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-UpdateBeginEndDateTime");
            }
            finally
            {
                Internal_Close(true);
            }
            return success;
        }
        /// <summary>
        /// Sets a new EndDateTime on every row whose File matches, with no stream condition;
        /// BuildFleid turns the file name into SQL text.
        /// </summary>
        public bool UpdateLastPlayFileEndTime(string playfile_db, DateTime datetime)
        {
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    command.CommandText = string.Format(command.CommandText = "UPDATE FileList SET EndDateTime ={0} where File ={1}", BuildFleid(datetime, true), BuildFleid(playfile_db));
                    command.ExecuteNonQuery();
                }

            }
            catch (Exception ex)
            {
                success = false;
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-UpdateLastPlayFileEndTime");
            }
            finally
            {
                Internal_Close(true);
            }
            return success;
        }
        /// <summary>
        /// Loads full FileList rows into a new list; the default streamkey of -1 selects every
        /// stream, and any other value selects one stream.
        /// </summary>
        public bool GetAllPlayFile(out List<CQPlayFileMangerData> data, int streamkey=-1)
        {
            bool success = true;
            data = new List<CQPlayFileMangerData>();
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // -1 is the "all streams" marker, so a real stream key of -1 cannot be
                    // selected on its own.
                    if (streamkey == -1)
                    {
                        command.CommandText = "select * from FileList";
                    }
                    else
                    {
                         command.CommandText = string.Format("select * from FileList where StreamKey='{0}'", streamkey);
                    }
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        CQPlayFileMangerData datafile = new CQPlayFileMangerData();

                        ReadPlayFileMangerData(reader, datafile);
                        data.Add(datafile);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "GetAllPlayFile");
                success = false; 
            }
            finally
            {
                Internal_Close(true);
            }
            return success;
        }

        /// <summary>
        /// Loads into data a file that ends after time, with no stream filter and no ordering, so
        /// the row chosen is the first one SQLite returns. noreocorddata starts true and becomes
        /// false only when a row is read.
        /// </summary>
        public bool GetPlayFile(DateTime time, CQPlayFileMangerData data,out bool noreocorddata)
        {
            bool success = true;
            noreocorddata = true; 
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // The comparison is strict, so a file that ends exactly at time is not
                    // returned.
                    command.CommandText = string.Format("select * from FileList where EndDateTime>{0}", BuildFleid(time, true));
                    SQLiteDataReader reader = command.ExecuteReader();
                    if (reader.Read())
                    {
                        ReadPlayFileMangerData(reader, data);
                        noreocorddata = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-SearchRecord");
                success = false; 
            }
            finally
            {
                Internal_Close(false);
            }
            return success;
        }
        /// <summary>
        /// Loads the FileList row for filename into data; noreocorddata stays true when no row
        /// matches, and data is then left unchanged.
        /// </summary>
        public bool GetRecordDataFromFileName(string filename, CQPlayFileMangerData data, out bool noreocorddata)
        {
            bool success = true;
            noreocorddata = true;
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    command.CommandText = "select * from FileList where File=@file";
                    command.Parameters.AddWithValue("@file", filename);
                    SQLiteDataReader reader = command.ExecuteReader();
                    if (reader.Read())
                    {
                        ReadPlayFileMangerData(reader, data);
                        noreocorddata = false;
                    }
                    else
                    {
                        // A name with no row only writes an empty line to the trace output; the
                        // result still returns true.
                        Trace.WriteLine("");
                     }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-SearchRecord");
                success = false;
            }
            finally
            {
                Internal_Close(false);
            }
            return success;
        }

        /// <summary>
        /// Returns in dst the BeginDateTime of a file beginning at or after src, across all
        /// streams, or DateTime.MinValue when none matches.
        /// </summary>
        public bool NextDate(DateTime src, out DateTime dst)
        {
            dst = DateTime.MinValue;
            bool success = true;
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    command.CommandText = string.Format("select BeginDateTime from FileList where BeginDateTime>={0}", BuildFleid(src, true));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            dst = reader.GetDateTime(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-SearchRecord");
                success = false;
            }
            finally
            {
                Internal_Close(false);
            }
            return success;
        }

        /// <summary>
        /// Returns in dst the latest EndDateTime across all streams that is not after the date part
        /// of src, or DateTime.MinValue when none matches.
        /// </summary>
        public bool PreviousDate(DateTime src, out DateTime dst)
        {
            dst = DateTime.MinValue;
            bool success = true;
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // strftime('%Y-%m-%d', ...) keeps only the date part of src, so the limit is
                    // that day's date text and not src's time of day. A file that ends later on
                    // src's own day therefore does not qualify.
                    command.CommandText = string.Format("select EndDateTime from FileList where EndDateTime<=strftime('%Y-%m-%d',{0}) order by EndDateTime desc limit 1", BuildFleid(src, true));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            dst = reader.GetDateTime(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-SearchRecord");
                success = false;
            }
            finally
            {
                Internal_Close(false);
            }
            return success;
        }

        /// <summary>
        /// Loads into data the file that a playback position should show. Current looks up by time,
        /// while Next and Previous look from the span already held in data, so data is both input
        /// and output. noreocorddata is true when no row matched, and data is then left unchanged.
        /// </summary>
        public bool SearchRecordByPlayback(DateTime time, CQPlayFileMangerData data,int streamkey, SearchPlaybackTypes state, int type,out bool noreocorddata)
        {
            noreocorddata = false;
            bool success = true;
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    switch (state)
                    {
                        case SearchPlaybackTypes.Current:
                            if (type == 0)//last playblack time하고 gettime을 하면 날짜변경선에서 모호한 현장이 있으므로 그렇게 분기함.
                            {
                                // type 0 takes a file of the stream that ends at or after time.
                                command.CommandText = string.Format("select * from FileList where EndDateTime>={0} and StreamKey='{1}' limit 1", BuildFleid(time, true), streamkey);
                            }
                            else
                            {
                                // Any other type takes the stream's file with the latest
                                // BeginDateTime at or before time, so a time inside a gap maps to
                                // the file before the gap.
                                command.CommandText = string.Format("select * from FileList where BeginDateTime<={0} and StreamKey='{1}' order by BeginDateTime desc  limit 1", BuildFleid(time, true), streamkey);
                            }
                            break;
                        case SearchPlaybackTypes.Next:  
                            // Next looks for a file of the stream that begins at or after the End
                            // of the file currently in data.
                            command.CommandText = string.Format("select * from FileList where BeginDateTime>={0} and StreamKey='{1}'", BuildFleid(data.End, true), streamkey);
                            break;
                        case SearchPlaybackTypes.Previous:
                            // Previous takes the file of the stream that ends latest, at or before
                            // the Begin of the file currently in data.
                            command.CommandText = string.Format("select * from FileList where EndDateTime<={0} and StreamKey='{1}' order by EndDateTime desc limit 1", BuildFleid(data.Begin, true), streamkey);
                            break;
                    }
                    SQLiteDataReader reader = command.ExecuteReader();
                    // Only the first returned row is read; the Next query has no ORDER BY, so the
                    // row it gives is whichever SQLite returns first.
                    if (reader.Read())
                    {
                        ReadPlayFileMangerData(reader, data);
                    }
                    else
                    {
                        noreocorddata = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-SearchRecord");
                success = false; 
            }
            finally
            {
                Internal_Close(false);
            }
            return success;
        }
        /// <summary>
        /// Returns the stream's files that overlap the interval from begin to end, both limits
        /// exclusive, as a new list.
        /// </summary>
        public bool GetRecords(DateTime begin, DateTime end, out List<CQPlayFileMangerData> list, int streamkey)
        {
            bool success = true;
            list = new List<CQPlayFileMangerData>();
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // Overlap test: End after begin and Begin before end. For the interval 10:00
                    // to 11:00, a file from 09:50 to 10:05 is included, and a file starting
                    // exactly at 11:00 is not.
                    command.CommandText = string.Format("select * from FileList where EndDateTime>{0} and BeginDateTime < {1} and StreamKey={2}", 
                        BuildFleid(begin, false), BuildFleid(end, false), streamkey);
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        CQPlayFileMangerData data = new CQPlayFileMangerData();
                        ReadPlayFileMangerData(reader, data);
                        list.Add(data);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-GetDataRange");
                success = false; 
            }
            finally
            {
                Internal_Close(true);
            }
            return success;

        }
        /// <summary>
        /// Adds a finished file row marked as an Origin edge after clearing the edge mark of
        /// resetfile. The new row is stored with IsRecording false and CanDeleteState No, no event
        /// state, zero pre and post times and an empty snapshot.
        /// </summary>
        public bool AddNewPlayFile_Edge(int streamkey, DateTime begin_time, DateTime end_time, string playfiledb, string resetfile)
        {
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // Clearing comes first, so after this call the new row carries Origin and
                    // resetfile carries None.
                    command.CommandText = string.Format("update FileList set MelbetraEdge='{0}' where File=@file", (int)CQPlayFileMangerData.MelbetraEdgeTypes.None);
                    command.Parameters.AddWithValue("@file", resetfile);
                    command.ExecuteNonQuery();
                    // The command object is reused, so the @file parameter from the update is
                    // removed before the insert, which builds its values as text.
                    command.Parameters.Clear();
                    // The values follow the CREATE TABLE order exactly (StreamKey, Begin, End,
                    // File, IsRecording, CanDeleteState, EventRecordState, PreTime, PostTime,
                    // PreviewSnapshot, MelbetraEdge), because the insert names no columns.
                    command.CommandText = "insert into FileList values("
                    + BuildFleid(streamkey) + ", "
                    + BuildFleid(begin_time, true) + ", "
                    + BuildFleid(end_time, true) + ", "
                    + BuildFleid(playfiledb) + ", "
                    + BuildFleid(false) + ", "
                    + BuildFleid((int)CQPlayFileMangerData.CanDeleteStates.No) + ", "
                    + BuildFleid((int)CQPlayFileMangerData.EventRecordStates.None) + ", "
                    + BuildFleid(0) + ", "
                    + BuildFleid(0) + ", "
                    + BuildFleid("") + "," 
                    + BuildFleid((int)CQPlayFileMangerData.MelbetraEdgeTypes.Origin) + ");";
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-AddNewPlayFile");
            }
            finally
            {
                Internal_Close(true);
            }
            return success;
        }

        /// <summary>
        /// Adds a new file row for a stream that is being recorded right now. The stream's earlier
        /// rows first lose their recording flag and the latest row loses its edge mark, and then
        /// the new row is inserted with IsRecording true and the given edge type.
        /// </summary>
        public bool AddNewPlayFile(int streamkey, DateTime begin_time, DateTime end_time, string playfiledb, CQPlayFileMangerData.EventRecordStates eventrecordstate,int pre_time,int post_time,string previewsnapshotdb, CQPlayFileMangerData.MelbetraEdgeTypes avtechedge)
        {
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // Clearing IsRecording for the whole stream before the insert leaves the new
                    // row as the only one of that stream still flagged as recording.
                    command.CommandText = string.Format("update FileList set IsRecording='0' where StreamKey='{0}'", streamkey);
                    command.ExecuteNonQuery();
                    // Runs before the insert, so max(BeginDateTime) still finds the previously
                    // newest file of the stream, not the one about to be added.
                    command.CommandText = string.Format("update FileList set MelbetraEdge='{0}' where BeginDateTime=(select max(BeginDateTime) from FileList where StreamKey='{1}')", (int)CQPlayFileMangerData.MelbetraEdgeTypes.None, streamkey);
                    command.ExecuteNonQuery();
                    // Values are positional in CREATE TABLE order, as in AddNewPlayFile_Edge;
                    // previewsnapshotdb fills index 9 and avtechedge fills index 10.
                    command.CommandText = "insert into FileList values("
                    + BuildFleid(streamkey) + ", "
                    + BuildFleid(begin_time, true) + ", "
                    + BuildFleid(end_time, true) + ", "
                    + BuildFleid(playfiledb) + ", "
                    + BuildFleid(true) + ", "
                    + BuildFleid((int)CQPlayFileMangerData.CanDeleteStates.No) + ", "
                    + BuildFleid((int)eventrecordstate) + ", "
                    + BuildFleid(pre_time) + ", "
                    + BuildFleid(post_time) + ", "
                    + BuildFleid(previewsnapshotdb) + "," 
                    + BuildFleid((int)avtechedge) + ");";
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-AddNewPlayFile");
            }
            finally
            {
                Internal_Close(true);
            }
            return success;
        }
        /// <summary>
        /// Records the event state of one file of one stream and, in the same statement, sets its
        /// CanDeleteState to Yes. The file then drops out of the searches that require
        /// CanDeleteStates.No and becomes a candidate for GetAllNotNonePlayFile.
        /// </summary>
        public bool UpdateEventRecordStateFromPlayFile(CQPlayFileMangerData.EventRecordStates state, string playfile_name,int streamkey)
        {
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // Both columns change in one UPDATE, so the file is never left with the new
                    // event state and the old deletion state.
                    command.CommandText = string.Format("update FileList set EventRecordState='{0}', CanDeleteState='{1}' where File=@file and StreamKey='{2}'", (int)state, (int)CQPlayFileMangerData.CanDeleteStates.Yes, streamkey);
                    command.Parameters.AddWithValue("@file", playfile_name);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-UpdateEventRecordStateFromPlayFile");
            }
            finally
            {
                Internal_Close(true);
            }
            return success;
        }

        /// <summary>
        /// Returns events whose CanDelete equals candelete, with Key, Time, Name and ImageL filled
        /// and the medium and small image paths left unread.
        /// </summary>
        public bool GetEventFromCanDelete(out List<CQEventManagerData> data, bool candelete, int maxcount=100)
        {
            bool success = true;
            data = new List<CQEventManagerData>();
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // -1 means no limit; any other value goes into LIMIT, so 0 returns no events
                    // and the default returns at most 100.
                    if (maxcount == -1)
                    {
                        command.CommandText = string.Format("select * from EventList where CanDelete={0}", BuildFleid(candelete));
                    }
                    else
                    {
                        // The limit is written as a quoted number, which SQLite accepts as a LIMIT
                        // expression.
                        command.CommandText = string.Format("select * from EventList where CanDelete={0} limit '{1}'", BuildFleid(candelete), maxcount);
                    }
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        CQEventManagerData eventData = new CQEventManagerData();
                        eventData.Key = reader.GetInt32(0);
                        eventData.Time = reader.GetDateTime(1);
                        eventData.Name = reader.GetString(2);
                        eventData.ImageL = reader.GetString(3);
                        data.Add(eventData);
                    }
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-GetEventFromCanDelete");
            }
            finally
            {
                Internal_Close(false); ;
            }
            return success;
        }

        /// <summary>
        /// Returns in image_l the Image_L path of one event, or an empty string when no row
        /// matches.
        /// </summary>
        public bool GetImage(int key, out string image_l,string keystr="")
        {
            image_l = "";
            bool success = true;
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // The integer key is used when keystr is null or empty; otherwise keystr goes
                    // in as a bound parameter and key is ignored.
                    if (string.IsNullOrEmpty(keystr))
                    {
                        command.CommandText = string.Format("select Image_L from EventList where Key='{0}'", key);
                    }
                    else
                    {
                        command.CommandText = "select Image_L from EventList where Key=@key";
                        command.Parameters.AddWithValue("@key", keystr);
                    }
                    SQLiteDataReader reader = command.ExecuteReader();
                    if (reader.Read())
                    {
                        image_l = reader.GetString(0);
                    }
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-GetImage");
            }
            finally
            {
                Internal_Close(false); 
            }
            return success;
        }
        /// <summary>
        /// Returns the non-deletable events on the calendar day of date that happened no later than
        /// datetime, with only Key, Time and Name filled.
        /// </summary>
        public bool GetEvents(DateTime date, out List<CQEventManagerData> data, DateTime datetime)
        {
            data = new List<CQEventManagerData>();
            bool success = true;
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // date(EventTime) is compared with strftime('%Y-%m-%d') of date, so only the
                    // day matters, and the second condition cuts the list at datetime, both limits
                    // inclusive.
                    command.CommandText = "select * from EventList where CanDelete='0' and date(EventTime)=strftime('%Y-%m-%d'," + BuildFleid(date, true) + ") and EventTime<=" + BuildFleid(datetime, true); ;
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        CQEventManagerData eventData = new CQEventManagerData()
                        {
                            Key = reader.GetInt32(0), Time = reader.GetDateTime(1), Name = reader.GetString(2),
                        };
                        data.Add(eventData);
                    }
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-GetData");
            }
            finally
            {
                Internal_Close(false);
            }
            return success;
        }


        /// <summary>
        /// Loads into data the FileList row with the stream's latest EndDateTime. When none is
        /// found, data stays a fresh default object and the result is still true.
        /// </summary>
        public bool GetLastFile(int streamkey, out CQPlayFileMangerData data)
        {
            data = new CQPlayFileMangerData();
            bool success = true;
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // The subquery finds the stream's latest end time, and the outer query then
                    // returns a row whose EndDateTime equals it.
                    command.CommandText = string.Format("select * from FileList where EndDateTime=(select max(EndDateTIme) from FileList where StreamKey='{0}')",streamkey);
                    SQLiteDataReader reader = command.ExecuteReader();
                    if (reader.Read())
                    {
                        ReadPlayFileMangerData(reader, data);
                    }
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-GetLastFile");
            }
            finally
            {
                Internal_Close(false); 
            }
            return success;
        }


        /// <summary>
        /// Finds the file that covers time for one stream and returns its File value and
        /// BeginDateTime. playfile stays empty and begintime stays DateTime.MaxValue when no file
        /// begins at or before time.
        /// </summary>
        public bool GetSnapshotPlayFile(DateTime time,int streamkey, out string playfile,out DateTime begintime)
        {
            playfile = "";
            begintime = DateTime.MaxValue;
            bool success = true;

            try
            {

                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // The time is written with milliseconds as invariant text, and the latest file
                    // beginning at or before it is taken. Column 3 is File and column 1 is
                    // BeginDateTime in the FileList order.
                    command.CommandText = string.Format("select * from FileList where BeginDateTime <= '{0}' and StreamKey='{1}' order by BeginDateTime desc limit 1",
                        time.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo), streamkey);
                    SQLiteDataReader reader = command.ExecuteReader();
                    if (reader.Read())
                    {
                        playfile =reader.GetString(3);
                        begintime = reader.GetDateTime(1);
                    }
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-GetSnapshotPlayFile");
            }
            finally
            {
                Internal_Close(false);
            }
            return success;
        }
        /// <summary>
        /// Returns every EventList row, whatever its CanDelete flag, with Key, Time, Name and
        /// ImageL filled.
        /// </summary>
        public bool GetAllEvents(out List<CQEventManagerData> data)
        {
            data = new List<CQEventManagerData>();
            bool success = true;
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    command.CommandText = "select * from EventList";
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        CQEventManagerData eventData = new CQEventManagerData() { 
                            Key = reader.GetInt32(0), 
                            Time = reader.GetDateTime(1), 
                            Name = reader.GetString(2), 
                            ImageL = reader.GetString(3) };
                        data.Add(eventData);
                    }
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-GetAllEvents");
            }
            finally
            {
                Internal_Close(false);
            }
            return success;
        }

        /// <summary>
        /// Returns up to count non-deletable events, newest first. When types is non-empty, the
        /// events must also come before time and have one of the listed names; with an empty list,
        /// neither the time nor the names restrict the result. types must not be null.
        /// </summary>
        public bool GetEvents_Back(DateTime time,int count, List<string> types, out List<CQEventManagerData> data)
        {
            bool success = true;
            data = new List<CQEventManagerData>();
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    if (types.Count > 0)
                    {
                        StringBuilder builder = new StringBuilder();
                        // Builds one OR term per name with a bound parameter. For the list {"A",
                        // "B"} the text is "Name=@type0 or Name=@type1 ", which the query wraps in
                        // parentheses so the OR stays inside the other conditions.
                        for (int i = 0; i < types.Count; i++)
                        {
                            if (i == 0)
                            {
                                builder.Append(string.Format("Name=@type{0} ", i));
                            }
                            else
                            {
                                builder.Append(string.Format("or Name=@type{0} ", i));
                            }
                            command.Parameters.AddWithValue("@type" + i, types[i]);
                        }
                        // time is written as invariant 'yyyy-MM-dd HH:mm:ss' text, and the
                        // comparison is strict, so an event exactly at time is left out.
                        command.CommandText = string.Format("select * from EventList where EventTime<'{0}' and CanDelete='0' and ({1}) order by EventTime desc limit {2}", 
                            time.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo),
                            builder.ToString(), count);
                    }
                    else
                    {
                        // With no names given, the time argument plays no part, and the newest
                        // count events come back.
                        command.CommandText = string.Format("select * from EventList where CanDelete='0' order by EventTime desc limit {0}", count);
                    }
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        CQEventManagerData eventData = new CQEventManagerData()
                        {
                            Key = reader.GetInt32(0),
                            Time = reader.GetDateTime(1), 
                            Name = reader.GetString(2), 
                            ImageL = reader.GetString(3)
                        };
                        data.Add(eventData);
                    }
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-GetEvents");
            }
            finally
            {
                Internal_Close(false); ;
            }
            return success;
        }
        /// <summary>
        /// Returns up to count non-deletable events, newest first, limited to the listed names when
        /// types is non-empty; it builds the name filter the same way as GetEvents_Back, without a
        /// time bound.
        /// </summary>
        public bool GetLastEvents(int count,List<string> types, out List<CQEventManagerData> data)
        {
            bool success = true;
            data = new List<CQEventManagerData>();
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    if(types.Count>0)
                    {
                        StringBuilder builder =new StringBuilder();
                        for (int i = 0; i < types.Count;i++ )
                        {
                            if(i==0)
                            {
                                builder.Append(string.Format("Name=@type{0} ", i));
                            }
                            else
                            {
                                builder.Append(string.Format("or Name=@type{0} ", i));
                            }
                            command.Parameters.AddWithValue("@type" + i, types[i]);
                        }
                        command.CommandText = string.Format("select * from EventList where CanDelete='0' and ({0}) order by EventTime desc limit {1}", builder.ToString(), count); 
                    }
                    else
                    {
                        command.CommandText = string.Format("select * from EventList where CanDelete='0' order by EventTime desc limit {0}", count);
                    }
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        CQEventManagerData eventData = new CQEventManagerData()
                        {
                            Key = reader.GetInt32(0),
                            Time = reader.GetDateTime(1),
                            Name = reader.GetString(2),
                            ImageL = reader.GetString(3)
                        };
                        data.Add(eventData);
                    }
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-GetEvents");
            }
            finally
            {
                Internal_Close(false); ;
            }
            return success;
        }
        /// <summary>
        /// Returns the events from begin to end, both limits inclusive, whatever their CanDelete
        /// flag.
        /// </summary>
        public bool GetEvents(DateTime begin, DateTime end, out List<CQEventManagerData> data)
        {
            bool success = true;
            data = new List<CQEventManagerData>();
            try
            {
                Internal_Open(false);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    // Both limits are passed through strftime('%Y-%m-%d %H:%M:%S'), so fractions
                    // of a second are dropped from them before the comparison.
                    command.CommandText = "select * from EventList where EventTime>= strftime('%Y-%m-%d %H:%M:%S'," + BuildFleid(begin, true) + ") and EventTime<= strftime('%Y-%m-%d %H:%M:%S'," + BuildFleid(end, true) + ")";
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        CQEventManagerData eventData = new CQEventManagerData()
                        {
                            Key = reader.GetInt32(0),
                            Time = reader.GetDateTime(1),
                            Name = reader.GetString(2),
                            ImageL = reader.GetString(3)
                        };
                        data.Add(eventData);
                    }
                }
            }
            catch (Exception ex)
            {
                success = false; ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-GetEvents");
            }
            finally
            {
                Internal_Close(false); ;
            }
            return success;
        }

        /// <summary>
        /// Deletes one event row by key; an unknown key deletes nothing and the result is still
        /// true.
        /// </summary>
        public bool DeleteEvent(int key)
        {
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    command.CommandText = string.Format("delete from EventList where Key='{0}'", key);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                success = false; 
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-DeleteEvent");
            }
            finally
            {
                Internal_Close(true); ;
            }
            return success;
        }
        /// <summary>
        /// Deletes events one statement at a time on a single connection; if one delete throws, the
        /// loop stops, and the rows already deleted stay deleted.
        /// </summary>
        public bool DeleteEvents(List<int> Keys)
        {
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    foreach (int key in Keys)
                    {
                            command.CommandText = string.Format("delete from EventList where Key='{0}'", key);
                            command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-DeleteEvent");
            }
            finally
            {
                Internal_Close(true); 
            }
            return success;
        }
        /// <summary>
        /// Inserts each event and writes the key SQLite assigned back into its Key property; if an
        /// insert throws, earlier items keep their new keys and later ones are not inserted.
        /// </summary>
        public bool AddEvent(List<CQEventManagerData> data)
        {
            bool success = true;
            try
            {
                Internal_Open(true);
                using (SQLiteCommand command = new SQLiteCommand(this.m_DB))
                {
                    foreach (CQEventManagerData dt in data)
                    {
                        // Key is left out of the column list so SQLite assigns it, new events
                        // start with CanDelete false, and the trailing select returns the id of
                        // the row just inserted.
                        command.CommandText = "insert into EventList (EventTime, Name, Image_L, Image_M, Image_S, CanDelete) values("
                        + BuildFleid(dt.Time, true) + ","
                        + BuildFleid(dt.Name) + ", "
                        + BuildFleid(dt.ImageL) + ", "
                        + BuildFleid(dt.ImageM) + ", "
                        + BuildFleid(dt.ImageS) + ", "
                        + BuildFleid(false) + "); select last_insert_rowid();";
                        // The insert yields no row, so ExecuteScalar returns the value from the
                        // trailing last_insert_rowid select, which is then converted to int.
                        object id = command.ExecuteScalar();
                        dt.Key = Convert.ToInt32(id);
                    }
                }
            }
            catch (Exception ex)
            {
                success = false; 
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-AddEvent");
            }
            finally
            {
                Internal_Close(true); 
            }
            return success;
        }
    }
}
