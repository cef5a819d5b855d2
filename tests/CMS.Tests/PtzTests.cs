using System.Threading;
using Camera;
using DataAccessLibrary;
using VMS;
using VMS.DB;
using Xunit;
using PTZControls = CGICommand.MELBETRA.PTZControl.PTZControls;

namespace CMS.Tests
{
    /// <summary>
    /// The PTZ panel's selected camera and its worker, on a copy of the sample database whose camera group can PTZ and
    /// the camera stand-in (started in this process on a free port).
    /// </summary>
    public class PtzTests
    {
        private static readonly CameraServer Server = Start();

        private static CameraServer Start()
        {
            CameraServer server = new CameraServer(0);
            server.Start();
            return server;
        }

        /// <summary>
        /// The sample database with its IP camera group able to pan, tilt and zoom, camera 2 on the stand-in, and camera 1
        /// reached through its direct row on the stand-in (its avmediaserver row stays on port 8081, where none answers).
        /// </summary>
        private static string PtzDatabase(out DataAccess data)
        {
            string db3 = LoginTests.CopyOfSampleDatabase();
            data = new DataAccess("SQLite", db3);
            data.UpdateInfoData("UPDATE privilege_device_group SET is_PTZ = 1, is_Zoom = 1 WHERE device_group_id = 1");
            data.UpdateInfoData("UPDATE avmediaserver SET SourcePort = ? WHERE DeviceId = 2", Server.Port);
            data.AddInfoData("INSERT INTO privilege_device_camera_direct (DeviceId, SourceIp, SourcePort, SourceUserId, SourceUserPw, device_group_id) VALUES (1, '127.0.0.1', ?, 'admin', 'admin', 1)", Server.Port);
            CameraServer.Settings.Clear();
            string line;
            while (PtzHandler.Asked.TryDequeue(out line)) { }
            return db3;
        }

        /// <summary>
        /// Waits until the commands queued so far are sent.
        /// </summary>
        private static void Sent(PtzSender sender)
        {
            ManualResetEvent sent = new ManualResetEvent(false);
            sender.Post(c => sent.Set());
            Assert.True(sent.WaitOne(10000));
        }

        private static int SelectedDevice(DataAccess data)
        {
            return System.Convert.ToInt32(data.GetInfoData("SELECT deviceid FROM selections").Tables[0].Rows[0][0]);
        }

        [Fact]
        public void TheSelectionWritesTheJoysticksDeviceAndReadsTheCamerasLimitsPositionAndPresets()
        {
            DataAccess data;
            PtzCameras cameras = new PtzCameras(new DataBase("SQLite", PtzDatabase(out data)));
            foreach (string setting in new[] { "PanLLimit=-170", "PanRLimit=170", "TiltULimit=5", "TiltDLimit=90", "LocationP=30", "LocationT=20", "Preset1=Door", "Preset2=Gate" })
                CameraServer.Settings[setting.Split('=')[0]] = setting.Split('=')[1];

            PtzState state = null;
            ManualResetEvent read = new ManualResetEvent(false);
            PtzDevice device = cameras.Select(1, true, s => { state = s; read.Set(); });
            Assert.Equal("Camera 1", device.Name);
            Assert.True(device.IsPTZ && device.CanZoom);
            Assert.Equal(1, SelectedDevice(data));
            Assert.True(read.WaitOne(10000));
            Assert.Equal(new[] { -170, 170, 5, 90, 30, 20 }, new[] { state.PanLeft, state.PanRight, state.TiltUp, state.TiltDown, state.Pan, state.Tilt });
            Assert.Equal(new[] { "Door", "Gate" }, state.Presets);

            // A camera on the old version is asked nothing; a device that is not in the database changes nothing.
            cameras.Select(2, false, s => Assert.True(false));
            Sent(cameras.CurrentSender);
            Assert.Null(cameras.Select(99, true, s => Assert.True(false)));
            Assert.Equal(2, SelectedDevice(data));
            Assert.Equal(2, cameras.Current.DeviceId);
            Assert.Equal(new[] { "PTZ.cgi action=query&info=ptz_limit", "PTZ.cgi action=query&info=location", "Preset.cgi action=list" }, PtzHandler.Asked.ToArray());
        }

        [Fact]
        public void APressAndReleaseReachTheCameraAsTheMoveThenTheStop()
        {
            DataAccess data;
            PtzCameras cameras = new PtzCameras(new DataBase("SQLite", PtzDatabase(out data)));
            cameras.Select(2, false, null);
            PtzSender sender = cameras.CurrentSender;
            sender.Move(PTZControls.Up);
            sender.Stop();
            sender.NewVersion = true;
            sender.Move(PTZControls.LeftDown);
            sender.Stop();
            // The device menu's alarm output and the IR LED go through the same camera's worker.
            Assert.Same(sender, cameras.Sender(2));
            sender.SetAlarmOut(true);
            sender.SetIRLevel(7);
            Sent(sender);

            const string Serial = "Serial.cgi action=write&device=MASTER&channel=1&data=";
            Assert.Equal(new[] { Serial + "07 D0 01 55 4B EF FF 5F 00 23", Serial + "07 D0 00 00 4B FF FF 00",
                "PTZ.cgi action=joystick&move=-100,-75,0", "PTZ.cgi action=joystick&move=0,0,0" }, PtzHandler.Asked.ToArray());
            Assert.Equal("1", CameraServer.Settings["output1"]);
            Assert.Equal("7", CameraServer.Settings["DVR.Device.CH2.IRIntensityCtrl"]);
        }

        [Fact]
        public void OnlyAnAdministratorsPasswordChangesThePtzVersion()
        {
            DataAccess data;
            DataBase db = new DataBase("SQLite", PtzDatabase(out data));
            data.AddInfoData("INSERT INTO privilege_controller_user (user_name, user_password, user_level) VALUES ('operator', 'op', 2)");
            Assert.True(db.IsAdminPassword("admin"));
            Assert.False(db.IsAdminPassword("op"));
            Assert.False(db.IsAdminPassword("wrong"));
        }
    }
}
