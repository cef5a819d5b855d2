using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using QRecordComponent.DB;
using QRecordComponent.DB.Define;
using QRecordUIDB;
using QRecordUIDB.Define;
using QReocrdDB.Fix;
using Xunit;

namespace QRecordDB.Tests
{
    public class RecordDBTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "QRecordDBTests_" + Guid.NewGuid().ToString("N"));

        public RecordDBTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        private static DateTime T(int day, int hour, int minute)
        {
            return new DateTime(2024, 3, day, hour, minute, 0);
        }

        private static void Add(CQPlayFileManager pm, int streamkey, DateTime begin, DateTime end, string file)
        {
            Assert.True(pm.AddNewPlayFile(streamkey, begin, end, file, CQPlayFileMangerData.EventRecordStates.None, 0, 0, "", CQPlayFileMangerData.MelbetraEdgeTypes.None));
        }

        [Fact]
        public void PlayFileIndexSearchesTwoStreamsOverTwoDaysAndChoosesFilesToOverwrite()
        {
            using (CQPlayFileManager pm = new CQPlayFileManager())
            {
                Assert.True(pm.Open(Path.Combine(m_Dir, "PlayFileManger.db")));
                Add(pm, 1, T(9, 10, 0), T(9, 10, 10), "a1.mkv");
                Add(pm, 2, T(9, 10, 20), T(9, 10, 25), "d2.mkv");
                Add(pm, 1, T(9, 23, 55), T(10, 0, 5), "b1.mkv");
                Add(pm, 2, T(10, 9, 0), T(10, 9, 10), "e2.mkv");
                Add(pm, 1, T(10, 8, 0), T(10, 8, 10), "c1.mkv");

                // The day's files of one stream, the one from the day before clipped to midnight.
                List<CQPlayFileMangerData> day = new List<CQPlayFileMangerData>();
                Assert.True(pm.SearchRecordByDay(T(10, 12, 0), ref day, 1));
                Assert.Equal(new[] { "b1.mkv", "c1.mkv" }, day.Select(x => x.File));
                Assert.Equal(T(10, 0, 0), day[0].Begin);
                Assert.True(day[1].IsRecording);

                List<DateTime> days = new List<DateTime>(), months = new List<DateTime>(), years = new List<DateTime>();
                Assert.True(pm.SearchDay(T(1, 0, 0), ref days, 2));
                Assert.True(pm.SearchMonth(T(1, 0, 0), ref months, 1));
                Assert.True(pm.SearchYear(ref years, 1));
                Assert.Equal(new[] { T(9, 0, 0), T(10, 0, 0) }, days);
                Assert.Equal(new[] { T(1, 0, 0) }, months);
                Assert.Equal(new[] { new DateTime(2024, 1, 1) }, years);
                List<DateTime> old;
                Assert.True(pm.SearchOldDate(out old, 1));
                Assert.Equal(new[] { T(9, 0, 0), T(10, 0, 0) }, old);

                DateTime next, previous;
                Assert.True(pm.NextDate(T(9, 12, 0), out next));
                Assert.True(pm.PreviousDate(T(10, 8, 30), out previous));
                Assert.Equal(T(9, 23, 55), next);
                Assert.Equal(T(9, 10, 25), previous);

                CQPlayFileMangerData last;
                Assert.True(pm.GetLastFile(1, out last));
                Assert.Equal("c1.mkv", last.File);

                // The oldest kept file of stream 1 is under 30 minutes: every kept file that is not
                // recording and begins within 40 minutes of it goes too, whatever its stream.
                List<CQPlayFileMangerData> delete;
                Assert.True(pm.GetDeleteFile(new TimeSpan(0, 30, 0), out delete, 1));
                Assert.Equal(new[] { "a1.mkv", "d2.mkv" }, delete.Select(x => x.File));
            }
        }

        [Fact]
        public void EventsAreListedByTimeAndNameMarkedDeletableAndDeleted()
        {
            using (CQPlayFileManager pm = new CQPlayFileManager())
            {
                Assert.True(pm.Open(Path.Combine(m_Dir, "PlayFileManger.db")));
                List<CQEventManagerData> events = new List<CQEventManagerData>()
                {
                    new CQEventManagerData() { Time = T(9, 10, 5).AddMilliseconds(250), Name = "Motion", ImageL = "e1_L.jpg", ImageM = "e1_M.jpg", ImageS = "e1_S.jpg" },
                    new CQEventManagerData() { Time = T(9, 10, 20), Name = "Alarm", ImageL = "e2_L.jpg" },
                    new CQEventManagerData() { Time = T(10, 8, 0), Name = "Motion", ImageL = "e3_L.jpg" },
                };
                Assert.True(pm.AddEvent(events));
                Assert.Equal(new[] { 1, 2, 3 }, events.Select(x => x.Key));

                List<CQEventManagerData> range, motion, deletable, all;
                Assert.True(pm.GetEvents(T(9, 10, 0), T(9, 10, 30), out range));
                Assert.Equal(new[] { "e1_L.jpg", "e2_L.jpg" }, range.Select(x => x.ImageL));
                Assert.Equal(T(9, 10, 5).AddMilliseconds(250), range[0].Time);
                Assert.True(pm.GetLastEvents(10, new List<string>() { "Motion" }, out motion));
                Assert.Equal(new[] { 3, 1 }, motion.Select(x => x.Key));

                // Events up to a recording's end (plus one second) become deletable, the later one stays.
                Assert.True(pm.UpdateEventCanDelete(true, T(9, 10, 20)));
                Assert.True(pm.GetEventFromCanDelete(out deletable, true, -1));
                Assert.Equal(new[] { 1, 2 }, deletable.Select(x => x.Key));
                Assert.True(pm.GetLastEvents(10, new List<string>() { "Motion" }, out motion));
                Assert.Equal(new[] { 3 }, motion.Select(x => x.Key));

                Assert.True(pm.DeleteEvents(deletable.Select(x => x.Key).ToList()));
                Assert.True(pm.GetAllEvents(out all));
                Assert.Equal(new[] { 3 }, all.Select(x => x.Key));
                string image;
                Assert.True(pm.GetImage(3, out image));
                Assert.Equal("e3_L.jpg", image);
            }
        }

        [Fact]
        public void DamagedDatabaseIsFoundByCheckDBAndRepairedByFixDB()
        {
            string db = Path.Combine(m_Dir, "PlayFileManger.db");
            using (CQPlayFileManager pm = new CQPlayFileManager())
            {
                Assert.True(pm.Open(db));
                Add(pm, 1, T(9, 10, 0), T(9, 10, 10), "a1.mkv");
                Assert.True(pm.AddEvent(new List<CQEventManagerData>() { new CQEventManagerData() { Time = T(9, 10, 5), Name = "Motion", ImageL = "e1_L.jpg" } }));
            }
            // Break the page that holds FileList's rows.
            long rootpage;
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db))
            {
                conn.Open();
                rootpage = Convert.ToInt64(new SQLiteCommand("select rootpage from sqlite_master where name='FileList'", conn).ExecuteScalar());
            }
            using (FileStream fs = new FileStream(db, FileMode.Open))
            {
                fs.Position = (rootpage - 1) * 4096;
                fs.WriteByte(0xFF);
            }

            CQSQLite_Fix fix = new CQSQLite_Fix();
            List<string> dbs;
            Assert.True(fix.SearchDB(m_Dir, out dbs));
            Assert.Equal(new[] { db }, dbs);
            Assert.False(fix.CheckDB(db));
            // Started elsewhere than the program's folder, as a recorder host may be, where an
            // earlier repair that failed left its rebuilt copy.
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = m_Dir;
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=aa.db"))
            {
                conn.Open();
                new SQLiteCommand("create table Leftover (Id integer)", conn).ExecuteNonQuery();
            }
            try
            {
                Assert.True(fix.FixDB(db));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            Assert.True(fix.CheckDB(db));
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db))
            {
                conn.Open();
                Assert.Equal(0L, new SQLiteCommand("select count(*) from sqlite_master where name='Leftover'", conn).ExecuteScalar());
            }

            using (CQPlayFileManager pm = new CQPlayFileManager())
            {
                Assert.True(pm.Open(db));
                List<CQEventManagerData> events;
                Assert.True(pm.GetAllEvents(out events));
                Assert.Equal(new[] { "e1_L.jpg" }, events.Select(x => x.ImageL));
                // The rows of the broken page are lost; the repaired file takes new ones.
                Add(pm, 1, T(10, 8, 0), T(10, 8, 10), "c1.mkv");
                List<CQPlayFileMangerData> files;
                Assert.True(pm.GetAllPlayFile(out files));
                Assert.Equal(new[] { "c1.mkv" }, files.Select(x => x.File));
            }
        }

        [Fact]
        public void SystemDatabaseKeepsTheSupportedCompanies()
        {
            string db = Path.Combine(m_Dir, "System.db");
            CQDB_System system = new CQDB_System();
            Assert.True(system.Open(db));
            CQSupportCompanyData first = new CQSupportCompanyData() { Commpnay = "Lanviza" };
            Assert.True(system.AddCompany(first));
            Assert.True(system.AddCompany(new CQSupportCompanyData() { Commpnay = "O'Melbetra" }));
            system.Close();

            CQDB_System reopened = new CQDB_System();
            Assert.True(reopened.Open(db));
            List<CQSupportCompanyData> companies;
            Assert.True(reopened.LoadSupportCompany(out companies));
            reopened.Dispose();
            Assert.Equal(1, first.Key);
            Assert.Equal(new[] { "1 Lanviza", "2 O'Melbetra" }, companies.Select(x => x.Key + " " + x.Commpnay));
        }
    }
}
