using System;
using System.Collections.Generic;
using System.IO;
using QRecordUI_CMS.DB;
using QRecordUIDB.Define;
using VMS.DB;
using Xunit;

namespace CMS.Tests
{
    /// <summary>
    /// The record folder and overwrite drives that the front end sets, as the recorder it hosts (040) reads them from
    /// the CMS database beside the program, which is put back as it was afterwards.
    /// </summary>
    public class RecordingTests
    {
        [Fact]
        public void TheRecorderRecordsUnderTheRecordFolderAndOverwritesTheDrivesSet()
        {
            TestSupport.ProgramFolder.Use();
            string db3 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "avm600system.db3"), copy = db3 + ".bak";
            string root = Path.Combine(Path.GetTempPath(), "CMSRecord_" + Guid.NewGuid().ToString("N"));
            File.Copy(db3, copy, true);
            try
            {
                DataBase db = new DataBase("SQLite", "");
                Assert.True(db.SetRecordFolder(root));
                Assert.True(db.SetOverwriteDrives(new List<string>() { "D:\\", "E:\\" }));
                CQDataBase recorder = new CQDataBase();
                List<CameraData> cameras;
                recorder.GetCamera(false, out cameras);
                Assert.Equal(Path.Combine(root, "RecordDB", "1") + Path.DirectorySeparatorChar, cameras[0].RecordFolder);
                Assert.StartsWith(Path.Combine(root, "RecordDB", "1"), cameras[0].DB_PlayFileManager);
                List<string> drives;
                recorder.GetOverwritePartition(out drives);
                Assert.Equal(new[] { "D:\\", "E:\\" }, drives);
            }
            finally
            {
                File.Copy(copy, db3, true);
                File.Delete(copy);
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }
    }
}
