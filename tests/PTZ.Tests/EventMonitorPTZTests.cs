using Camera;
using Xunit;
using EventPTZ = EventMonitorCommon.CGI.PTZControl;

namespace PTZ.Tests
{
    /// <summary>
    /// 029's PTZControl (the event monitor's) against the camera stand-in that PTZControlTests starts.
    /// </summary>
    public class EventMonitorPTZTests
    {
        [Fact]
        public void PTZControl_MovesReadsLimitsAndUsesNamedPresets()
        {
            // NewCamera clears the server's settings and its record of requests. Only its port is
            // used, since the event monitor's PTZControl is a class of its own.
            EventPTZ ptz = new EventPTZ { IP = "127.0.0.1", Port = PTZControlTests.NewCamera().Port };
            Assert.True(ptz.Control(EventPTZ.PTZControls.ZoomOutMax));
            Assert.True(ptz.Control(EventPTZ.PTZControls.Right_Continuous));
            Assert.True(ptz.PTZ_Slider(EventPTZ.PTZControls.Slider_Tilt, 40));
            Assert.Equal(new[]
            {
                PTZControlTests.Serial + "instruct=limit&data=07 D0 01 55 4B FD FF 6D 00 23",
                PTZControlTests.Serial + "instruct=move&data=07 D0 01 55 4B 7F FF EF 01 23",
                "PTZ.cgi action=set&Mode=5&info=location&LocationT=40",
            }, PTZControlTests.Asked());

            // Only four limits are set; the unset TiltULimit and ZoomWLimit read back as 0.
            CameraServer.Settings["PanLLimit"] = "10";
            CameraServer.Settings["PanRLimit"] = "350";
            CameraServer.Settings["TiltDLimit"] = "90";
            CameraServer.Settings["ZoomTLimit"] = "30";
            ptz.InitPTZLocationControl();
            Assert.Equal(new[] { 10, 350, 0, 90, 0, 30 }, new[] { ptz.LimitPanLeft, ptz.LimitPanRight, ptz.LimitTiltUp, ptz.LimitTiltDown, ptz.ZoomMin, ptz.ZoomMax });

            // A preset keeps the position it was added at; going to it by name moves there.
            Assert.True(ptz.AddPreset("Gate"));
            string presets = "";
            Assert.True(ptz.GetPreset(ref presets));
            Assert.Equal("Preset1=Gate\n", presets);
            Assert.True(ptz.PTZ_Slider(EventPTZ.PTZControls.Slider_Tilt, 75));
            Assert.True(ptz.GotoPreset("Gate"));
            // The preset restores the tilt of 40 it was added at, although the slider last moved
            // it to 75.
            Assert.Equal("40", CameraServer.Settings["LocationT"]);
            Assert.True(ptz.RemovePreset(1));
            Assert.False(ptz.GotoPreset("Gate"));
            // Going to a removed name fails and leaves Error set.
            Assert.NotNull(ptz.Error);
        }
    }
}
