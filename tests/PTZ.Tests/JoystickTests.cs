using System.Collections.Generic;
using System.Linq;
using CGICommand.MELBETRA;
using JoystickProcess;
using JoystickProcess.Control;
using QJoystickProcess;
using SharpDX.DirectInput;
using Xunit;

namespace PTZ.Tests
{
    /// <summary>
    /// 049's joysticks, found by QJoystickManager on the DirectInput stand-in, steering 035's PTZControl on the camera
    /// stand-in as a host does: Update, then one of the controls' Set methods.
    /// </summary>
    public class JoystickTests
    {
        private const string Serial = PTZControlTests.Serial;
        /// <summary>
        /// Every move in these tests starts with this prefix; only the last five bytes change with
        /// direction and speed.
        /// </summary>
        private const string Move = Serial + "instruct=move&data=07 D0 01 55 4A ";
        /// <summary>
        /// The stop is written without an instruct= part.
        /// </summary>
        private const string Stop = Serial + "data=07 D0 00 00 4B FF FF 00";

        private static QJoystick_Control Plug(DeviceInstance device, PTZControl ptz, out QJoystickManager manager)
        {
            // Attached is a static list shared by all tests, so it is only changed under its lock.
            lock (DirectInput.Attached)
            {
                DirectInput.Attached.Clear();
                DirectInput.Attached.Add(device);
            }
            // Each test gets a new manager. Its Update must report Normal before the single
            // control it found is taken.
            manager = new QJoystickManager();
            manager.Update();
            Assert.Equal(QJoystickManager.DeviceSataes.Normal, manager.DeviceSatae);
            QJoystick_Control control = Assert.Single(manager.JoystickList);
            control.JoystickControl = ptz;
            return control;
        }

        [Fact]
        public void SetSendsGradedMovesAndAtMostFiveStops()
        {
            PTZControl ptz = PTZControlTests.NewCamera();
            DeviceInstance stick = new DeviceInstance("Joystick", 12);
            QJoystick_Control control = Plug(stick, ptz, out QJoystickManager manager);
            Assert.IsType<QJoystick_Control_General>(control);

            stick.State.X = 0;
            manager.Update();
            control.Set();
            // Right of the dead zone by two thirds of the travel: speed 4 of the camera's 6.
            stick.State.X = 32768 + 2000 + 20512;
            stick.State.Z = 65535;
            manager.Update();
            control.Set();
            // With the zoom held at full, the second SetZoom sends nothing, because the state has
            // not changed.
            control.SetZoom();
            control.SetZoom();
            stick.State.X = stick.State.Z = 32767;
            manager.Update();
            // Seven polls at centre send the stop only five times.
            for (int i = 0; i < 7; i++) control.Set();
            control.SetZoom();
            Assert.Equal(new[] { Move + "BF EF FF 01 23", Move + "7F C0 FF 01 23", Move + "FE FF FF 01 23", Stop, Stop, Stop, Stop, Stop, Move + "FC 00 00 01 23" },
                PTZControlTests.Asked());

            // With nothing attached, the next Update reports Error.
            lock (DirectInput.Attached) DirectInput.Attached.Clear();
            manager.Update();
            Assert.Equal(QJoystickManager.DeviceSataes.Error, manager.DeviceSatae);
        }

        [Fact]
        public void TiltAfterTheCentredStopIsSentAgainAtTheSameSpeed()
        {
            PTZControl ptz = PTZControlTests.NewCamera();
            DeviceInstance stick = new DeviceInstance("Joystick", 12);
            QJoystick_Control control = Plug(stick, ptz, out QJoystickManager manager);

            // The stick goes full up, back to centre, then full up again. The second full-up move
            // is still sent, even though it equals the move before the stop.
            foreach (int y in new[] { 0, 32767, 0 })
            {
                stick.State.Y = y;
                manager.Update();
                control.Set();
            }
            Assert.Equal(new[] { Move + "EF FF FF 01 23", Stop, Move + "EF FF FF 01 23" }, PTZControlTests.Asked());
        }

        [Fact]
        public void SetNPTZAndSetDSendEachChangeOnce()
        {
            PTZControl ptz = PTZControlTests.NewCamera();
            DeviceInstance stick = new DeviceInstance("Joystick", 12);
            QJoystick_Control control = Plug(stick, ptz, out QJoystickManager manager);

            stick.State.X = stick.State.Y = 0;
            manager.Update();
            control.SetNPTZ();
            // A repeat with the stick unchanged sends nothing, and the return to centre sends one
            // stop.
            control.SetNPTZ();
            stick.State.X = stick.State.Y = 32767;
            manager.Update();
            control.SetNPTZ();
            Assert.Equal(new[] { "PTZ.cgi action=joystick&move=-100,75,0", "PTZ.cgi action=joystick&move=0,0,0" }, PTZControlTests.Asked());

            // A little left (speed 3 of 75) with the zoom pushed in, held for two polls.
            control.Clear();
            // Worked: 30767 / 75 is about 410 per step, so 1231 past the dead zone is three steps.
            stick.State.X = 32767 - 2000 - 1231;
            stick.State.Z = 65535;
            manager.Update();
            control.SetD();
            manager.Update();
            // The two polls send the pan first and the zoom second, one of each.
            control.SetD();
            Assert.Equal(new[] { Move + "AF AF 00 01 23", Move + "FE FF FF 01 23" }, PTZControlTests.Asked());
        }

        [Fact]
        public void AVX102DigitsAndEnterInPresetModeGoToOrSetThePreset()
        {
            PTZControl ptz = PTZControlTests.NewCamera();
            DeviceInstance pad = new DeviceInstance("AVX102", 32);
            QJoystick_Control_AVX102 control = Assert.IsType<QJoystick_Control_AVX102>(Plug(pad, ptz, out QJoystickManager manager));
            Shown shown = new Shown();
            control.ShowInput = shown;

            // Preset key held; "3", enter; then the set key held too: "1", "2", enter.
            foreach (int[] held in new[] { new[] { 23 }, new[] { 23, 2 }, new[] { 23 }, new[] { 23, 11 }, new[] { 23 }, new[] { 23, 28 },
                new[] { 23, 28, 0 }, new[] { 23, 28 }, new[] { 23, 28, 1 }, new[] { 23, 28 }, new[] { 23, 28, 11 } })
            {
                // Every button is written on each step, so released keys read false.
                for (int i = 0; i < pad.State.Buttons.Length; i++) pad.State.Buttons[i] = held.Contains(i);
                manager.Update();
            }
            // Enter with the preset key held goes to the typed number, 3. With the set key held
            // too, it sets the typed number, 12.
            Assert.Equal(new[] { Serial + "data=07 D0 01 55 50 02 00 78 00 23", Serial + "data=07 D0 00 3C 51 0B 00 68 00 23" }, PTZControlTests.Asked());
            // Each digit shows the number typed so far, and each enter clears it.
            Assert.Equal(new[] { "3", "", "1", "12", "" }, shown.Texts);
            Assert.Equal("Preset: ", shown.Function);
        }

        [Fact]
        public void AVX102DigitStillHeldIsEnteredOnce()
        {
            PTZControl ptz = PTZControlTests.NewCamera();
            DeviceInstance pad = new DeviceInstance("AVX102", 32);
            QJoystick_Control_AVX102 control = Assert.IsType<QJoystick_Control_AVX102>(Plug(pad, ptz, out QJoystickManager manager));
            Shown shown = new Shown();
            control.ShowInput = shown;

            // Preset key held; "1", and "2" pressed while "1" is still held; enter.
            foreach (int[] held in new[] { new[] { 23 }, new[] { 23, 0 }, new[] { 23, 0, 1 }, new[] { 23 }, new[] { 23, 11 } })
            {
                for (int i = 0; i < pad.State.Buttons.Length; i++) pad.State.Buttons[i] = held.Contains(i);
                manager.Update();
            }
            // "2" pressed while "1" is still held is added to the number, and "1" is not entered a
            // second time.
            Assert.Equal(new[] { "1", "12", "" }, shown.Texts);
        }

        /// <summary>
        /// Records what the control shows, so the tests can compare it afterwards.
        /// </summary>
        private sealed class Shown : IQShowInput
        {
            public readonly List<string> Texts = new List<string>();
            public string Function;

            public Language Lang { get; } = Language.Create();

            public void SetData(string text) { Texts.Add(text); }

            public void Clear() { Texts.Add(""); }

            /// <summary>
            /// The three parts are joined with nothing between them.
            /// </summary>
            public void SetFunction(string function, string mode, string extra) { Function = function + mode + extra; }
        }
    }
}
