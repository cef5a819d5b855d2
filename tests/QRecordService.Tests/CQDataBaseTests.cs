using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DataAccessLibrary;
using QRecordComponent.DB.Define;
using QRecordUI_CMS.DB;
using QRecordUIDB.Define;
using QRecordUIDB.FOS;
using Xunit;

namespace QRecordService.Tests
{
    /// <summary>
    /// The recording server's side of the CMS database (040's CQDataBase) on the sample avm600system.db3 beside the
    /// tests, which is put back as it was afterwards.
    /// </summary>
    public class CQDataBaseTests
    {
        [Fact]
        public void CamerasOfTheChannelsFailoverAndEventsInTheCmsDatabase()
        {
            TestSupport.ProgramFolder.Use();
            string db3 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "avm600system.db3"), copy = db3 + ".bak";
            File.Copy(db3, copy, true);
            try
            {
                CQDataBase db = new CQDataBase();
                DataAccess da = new DataAccess("SQLite", db3);
                List<CameraData> cameras;
                db.GetCamera(false, out cameras);
                // The sample server records cameras 1 and 2 of the camera stand-in on its channels 1 and 2.
                Assert.Equal(new[] { 1, 2 }, cameras.Select(x => x.Channel));
                CameraStreamData stream = cameras[0].Streams.Single();
                Assert.Equal(new object[] { 1, "rtsp://admin:admin@127.0.0.1:8081/", RecordRecipeData.RecordModes.Normal }, new object[] { stream.Key, stream.URL, stream.RecordRecipe.RecordMode });
                Assert.EndsWith("1\\PlayFileManger.db", cameras[0].DB_PlayFileManager);
                da.AddInfoData("INSERT INTO av_recording_schedule (schedule_id, sun) VALUES (1, '000000001111111111000000')");
                db.GetCamera(false, out cameras);
                Assert.Equal("000000001111111111000000", cameras[1].Streams[0].RecordRecipe.Schedules[0]);

                db.AddEvent(cameras[1], new List<CQEventManagerData>() { new CQEventManagerData() { Name = "IVS", Time = new DateTime(2024, 5, 6, 7, 8, 9), ImageL = "e.jpg" } });
                // The event's name where 029's event lists (and 042's) read it, as 023 writes it.
                Assert.Equal(new object[] { "e.jpg", "IVS", 2L }, da.GetInfoData("SELECT L.media_path, L.user_name, T.rowid FROM av_status_log AS L JOIN trigger_type AS T ON L.event_type_id = T.rowid WHERE L.device_id = 2").Tables[0].Rows[0].ItemArray);

                // As the failover server of the recorder at 127.0.0.2, whose camera 5 031 mirrored here as device 21.
                int source = da.AddInfoData("INSERT INTO fos_source (Name, Source_DB_Address, Source_cgi_Port, SaveDir) VALUES ('NVR', '127.0.0.2', 33333, 'FOS_Record')");
                da.AddInfoData("INSERT INTO privilege_device (device_id, device_name, cms_id, cms_device_id) VALUES (21, 'NVR_1', ?, 5)", source);
                da.AddInfoData("INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceUserId, SourceUserPw, SourceMRL) VALUES (21, '127.0.0.3', 554, 'u', 'p', 'live/h264')");
                int count, mapping;
                List<CQFos_Source> sources;
                db.GetFosData(out count);
                db.GetFosSource(out sources);
                Assert.Equal(new object[] { 1, "127.0.0.2", 33333 }, new object[] { count, sources.Single().SourceIP, sources.Single().SourcePort });
                Assert.True(db.AddFOS(sources[0], new CQFosData_Camera() { DeviceID = 5, Streams = { 51 } }, out mapping));
                Assert.True(db.UpdateFOS(new CQFosData_Camera() { DeviceID = 5, Streams = { 52 } }));
                db.GetCamera(true, out cameras);
                CameraData fos = cameras.Single();
                Assert.Equal(new[] { 21, 21, 5, source }, new[] { mapping, fos.FOS_CameraData.DeviceID, fos.FOS_CameraData.RecordInfo_ID, fos.FOS_CameraData.Source_ID });
                Assert.Equal(new object[] { 52, "rtsp://u:p@127.0.0.3:554/live/h264" }, new object[] { fos.Streams.Single().Key, fos.Streams[0].URL });
                db.DeleteFOS(fos);
                db.GetCamera(true, out cameras);
                Assert.Empty(cameras);
                Assert.Empty(da.GetInfoData("SELECT * FROM record_stream_fos").Tables[0].Rows);

                // The failover server that backs this recorder up, and the EagleEyes push, which is off without a MAC.
                CQFOS_TargetData target;
                db.SetFOS("127.0.0.4", 33333, 3, "FOS");
                db.GetFOS_Target(out target);
                Assert.Equal(new object[] { "127.0.0.4", 33333, 3, "FOS" }, new object[] { target.IP, target.Port, target.SourceID, target.Name });
                db.ClearFOS("127.0.0.4", 33333);
                db.GetFOS_Target(out target);
                Assert.Null(target);
                string mac;
                db.GetEagleEyesMAC(out mac);
                Assert.Equal("", mac);
                db.UpdateEagleEyesMAC("00:00:5E:00:53:01");
                db.GetEagleEyesMAC(out mac);
                Assert.Equal("00:00:5E:00:53:01", mac);
                db.UpdateEagleEyesPush_ON(false);
                db.GetEagleEyesMAC(out mac);
                Assert.Equal("", mac);
            }
            finally
            {
                File.Copy(copy, db3, true);
                File.Delete(copy);
            }
        }
    }
}
