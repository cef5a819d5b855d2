using System;
using System.Linq;
using System.Net;
using Camera;
using CGICommand.MELBETRA;
using Xunit;

// The tests share the camera stand-in's record of requests and the working folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PTZ.Tests
{
    /// <summary>
    /// 035's PTZControl against the camera stand-in, started in this process on a free port.
    /// </summary>
    public class PTZControlTests
    {
        /// <summary>
        /// One server serves every test in the assembly, started when this class is first used.
        /// NewCamera and Asked reset its shared state, and the tests run one at a time because of
        /// the assembly attribute.
        /// </summary>
        private static readonly CameraServer Server = Start();

        private static CameraServer Start()
        {
            CameraServer server = new CameraServer(0);
            server.Start();
            return server;
        }

        /// <summary>
        /// A PTZControl for the stand-in, which starts with no settings and nothing asked.
        /// </summary>
        public static PTZControl NewCamera()
        {
            // Settings and Asked are static, so this clears what earlier tests left.
            CameraServer.Settings.Clear();
            string line;
            while (PtzHandler.Asked.TryDequeue(out line)) { }
            return new PTZControl { IP = "127.0.0.1", Port = Server.Port };
        }

        public static string[] Asked()
        {
            // Each call returns only the requests made since the last call or since NewCamera.
            string[] asked = PtzHandler.Asked.ToArray();
            string line;
            while (PtzHandler.Asked.TryDequeue(out line)) { }
            return asked;
        }

        /// <summary>
        /// The prefix of every serial write to the camera's channel 1.
        /// </summary>
        public const string Serial = "Serial.cgi action=write&device=MASTER&channel=1&";

        [Fact]
        public void ControlPostsTheTableCommandsToSerialCgi()
        {
            PTZControl ptz = NewCamera();
            Assert.True(ptz.Control(PTZControl.PTZControls.Up));
            Assert.True(ptz.Control(PTZControl.PTZControls.Left_Continuous));
            Assert.True(ptz.Control(PTZControl.PTZControls.ZoomInMax));
            Assert.True(ptz.Control(PTZControl.PTZControls.GotoPreset3));
            Assert.True(ptz.Control(PTZControl.PTZControls.Stop));
            Assert.Equal(new[]
            {
                Serial + "data=07 D0 01 55 4B EF FF 5F 00 23",
                Serial + "instruct=move&data=07 D0 01 55 4B BF FF 2F 01 23",
                Serial + "instruct=limit&data=07 D0 01 55 4B FE FF 6E 00 23",
                Serial + "data=07 D0 01 55 50 02 00 78 00 23",
                Serial + "data=07 D0 00 00 4B FF FF 00",
            }, Asked());
        }

        [Fact]
        public void ACameraAskingForCredentialsGetsTheAccountAndAClosedPortFails()
        {
            PTZControl ptz = NewCamera();
            // The server asks for credentials only once User and Password are set.
            CameraServer.Settings["User"] = "admin";
            CameraServer.Settings["Password"] = "9999";
            ptz.Password = "9999";
            Assert.True(ptz.Josytick_AutoFocus());
            ptz.Password = "admin";
            // A wrong password fails, and Error keeps the WebException with the 401 response.
            Assert.False(ptz.Josytick_AutoFocus());
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)((WebException)ptz.Error).Response).StatusCode);
            // Only the request that passed is recorded.
            Assert.Equal(new[] { Serial + "data=07 D0 01 55 4e 0e 00 81 01 23" }, Asked());

            // This port was just taken and released, so nothing answers on it.
            ptz.Port = ClosedPort();
            // Error is cleared so the check below sees only this call's exception.
            ptz.Error = null;
            Assert.False(ptz.Control(PTZControl.PTZControls.Up));
            Assert.IsType<WebException>(ptz.Error);
        }

        [Fact]
        public void InitPTZLocationControlReadsTheLimits()
        {
            PTZControl ptz = NewCamera();
            foreach (string setting in new[] { "PanLLimit=-170", "PanRLimit=170", "TiltULimit=5", "TiltDLimit=90", "ZoomWLimit=1", "ZoomTLimit=30" })
            {
                CameraServer.Settings[setting.Split('=')[0]] = setting.Split('=')[1];
            }
            ptz.InitPTZLocationControl();
            Assert.Equal(new[] { -170, 170, 5, 90, 1, 30 }, new[] { ptz.LimitPanLeft, ptz.LimitPanRight, ptz.LimitTiltUp, ptz.LimitTiltDown, ptz.ZoomMin, ptz.ZoomMax });
            // All six limits come from one query.
            Assert.Equal(new[] { "PTZ.cgi action=query&info=ptz_limit" }, Asked());
        }

        [Fact]
        public void PresetsAreAddedGoneToAndRemoved()
        {
            PTZControl ptz = NewCamera();
            Assert.True(ptz.PTZ_Slider(PTZControl.PTZControls.Slider_Pan, 120));
            Assert.True(ptz.PTZ_Slider(PTZControl.PTZControls.Slider_Tilt, 45));
            Assert.True(ptz.AddPreset("Door"));
            Assert.True(ptz.PTZ_Slider(PTZControl.PTZControls.Slider_Pan, 10));
            Assert.True(ptz.AddPreset("Gate"));
            string list = "";
            Assert.True(ptz.GetPreset(ref list));
            Assert.Equal("Preset1=Door\nPreset2=Gate\n", list);

            Assert.True(ptz.GotoPreset("Door"));
            string pos = "";
            Assert.True(ptz.GetPTZPos(ref pos));
            // GotoPreset restores the pan and tilt saved with Door, not the later pan of 10. Zoom
            // was never set and reads 0.
            Assert.Equal("LocationP=120\nLocationT=45\nLocationZ=0\n", pos);

            Assert.True(ptz.RemovePreset(1));
            // A preset already removed cannot be removed again.
            Assert.False(ptz.RemovePreset(1));
            Assert.False(ptz.GotoPreset("Door"));
            Assert.True(ptz.GetPreset(ref list));
            Assert.Equal("Preset2=Gate\n", list);
            Assert.Contains("Preset.cgi action=join&name=Door", Asked());
        }

        private static int ClosedPort()
        {
            // Port 0 makes the listener take a free port, which is then released.
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
