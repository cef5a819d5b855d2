using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AxValteNex;
using SelnoviaOCXPlayer;
using Xunit;
using static WinForms.Tests.LiveTestKit;

namespace WinForms.Tests
{
    /// <summary>
    /// 001's OCXPlayer as its Main makes it from the 12 arguments, on the camera stand-in.
    /// </summary>
    [Collection("avm600system")]
    public class OCXPlayerTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so this runs before each one.
        /// </summary>
        public OCXPlayerTests()
        {
            TestSupport.ProgramFolder.Use();
        }

        private static OCXPlayer Open(int port, string password, bool dptz = false)
        {
            // Main's 12 arguments in order; the DPTZ flag goes in as bool.ToString, "True" or
            // "False".
            OCXPlayer form = new OCXPlayer(new[] { "127.0.0.1", port.ToString(), "admin", password, "Gate", "", "H264", dptz.ToString(), "0", "", "0", "0" });
            form.Show();
            return form;
        }

        private static string Tip(OCXPlayer form, string button)
        {
            // The tooltip comes from the form's private tTips field. ToolTip gives an empty string
            // for a button without one.
            return ((ToolTip)Field(form, "tTips")).GetToolTip(Find<Button>(form, button));
        }

        private static AxAMCCtrl Ocx(OCXPlayer form)
        {
            // The form must hold exactly one AxAMCCtrl.
            return All<AxAMCCtrl>(form).Single();
        }

        [Fact]
        public void LiveViewConnectsThenStartsHotPointOrDPTZ()
        {
            using (var camera = new LiveTestKit.Camera("User=admin", "Password=admin"))
            using (OCXPlayer hotPoint = Open(camera.Port, "admin"))
            using (OCXPlayer dptz = Open(camera.Port, "admin", true))
            {
                // Compared exactly, trailing semicolon included.
                Assert.True(WaitUntil(() => (string)LiveTestKit.Ocx(Ocx(hotPoint), "Status") == "Status=Login success;"));
                Assert.NotNull(LiveTestKit.Ocx(Ocx(hotPoint), "Stream"));
                Assert.Equal("Gate", LiveTestKit.Ocx(Ocx(hotPoint), "ChannelTitle"));
                // The sixth report (the login, then the time each second) starts the mode once.
                Assert.True(WaitUntil(() => Tip(hotPoint, "btnPTZ") == "Stop Hot Point" && Tip(dptz, "btnDPTZ") == "Stop DPTZ", 15000));
                Assert.Equal(true, LiveTestKit.Ocx(Ocx(hotPoint), "PTZ"));
                Assert.Equal("2X", LiveTestKit.Ocx(Ocx(dptz), "DPTZ"));
                // DPTZ started so brings its zoom slider, as the button does.
                Assert.True(((DPTZScale)Field(dptz, "dptzScale")).Visible);
                // With DPTZ running, the Hot Point button stays disabled.
                Assert.False(Find<Button>(dptz, "btnPTZ").Enabled);
                // Closed inside the using blocks, so the close handlers run while the camera
                // process is still up.
                hotPoint.Close();
                dptz.Close();
            }
        }

        [Fact]
        public void ButtonsSwitchTheControlWithIconAndTooltip()
        {
            using (var camera = new LiveTestKit.Camera())
            using (OCXPlayer form = Open(camera.Port, "admin"))
            {
                AxAMCCtrl ocx = Ocx(form);
                DPTZScale scale = (DPTZScale)Field(form, "dptzScale");
                // Each press: the control's state, the icon replaced and the tooltip telling the next press.
                void Press(string button, string setting, object value, string tip)
                {
                    Image before = Find<Button>(form, button).BackgroundImage;
                    // PerformClick raises Click at once, so the asserts need no wait. On a button
                    // that cannot be selected, such as a disabled one, it does nothing.
                    Find<Button>(form, button).PerformClick();
                    Assert.Equal(value, LiveTestKit.Ocx(ocx, setting));
                    // NotSame compares references: the click must assign a new Image object.
                    Assert.NotSame(before, Find<Button>(form, button).BackgroundImage);
                    Assert.Equal(tip, Tip(form, button));
                }
                Press("btnPTZ", "PTZ", true, "Stop Hot Point");
                Press("btnDPTZ", "DPTZ", "2X", "Stop DPTZ");
                // Starting DPTZ turned Hot Point off.
                Assert.Equal(false, LiveTestKit.Ocx(ocx, "PTZ"));
                Assert.Equal("Enable Hot Point", Tip(form, "btnPTZ"));
                // DPTZ brings its zoom slider: 2X to 10X, until OK.
                Assert.True(scale.Visible);
                scale.trackBarScale.Value = 5;
                Assert.Equal("5X", LiveTestKit.Ocx(ocx, "DPTZ"));
                // 5 gives "5X"; 12 is capped to "10X". Setting Value to 12 needs the slider's
                // Maximum to be at least 12, or it throws.
                scale.trackBarScale.Value = 12;
                Assert.Equal("10X", LiveTestKit.Ocx(ocx, "DPTZ"));
                scale.btnOK.PerformClick();
                Assert.False(scale.Visible);
                // Stopping DPTZ leaves the setting null.
                Press("btnDPTZ", "DPTZ", null, "Enable DPTZ");
                Press("btnAudio", "Audio", true, "Disable Audio");
                Press("btnAudio", "Audio", false, "Enable Audio");
                Press("btnMIC", "AudioOut", true, "Disable Microphone");
                Press("btnMIC", "AudioOut", false, "Enable Microphone");
                form.Close();
            }
        }

        [Fact]
        public void ClosingClosesTheLiveViewAndClearsPtz()
        {
            // Set to '1' first, so the check after closing shows that the close wrote '0'. This
            // touches every row; the check reads only the first.
            Execute("UPDATE selections SET ptz='1'");
            using (var camera = new LiveTestKit.Camera())
            using (OCXPlayer form = Open(camera.Port, "admin"))
            {
                AxAMCCtrl ocx = Ocx(form);
                Assert.True(WaitUntil(() => LiveTestKit.Ocx(ocx, "Stream") != null && (string)LiveTestKit.Ocx(ocx, "Status") == "Status=Login success;"));
                form.Close();
                // Checked straight after Close, so the stream must be closed by the time Close
                // returns.
                Assert.Null(LiveTestKit.Ocx(ocx, "Stream"));
            }
            Assert.Equal("0", Query("SELECT ptz FROM selections").Rows[0][0].ToString());
        }

        [Fact]
        public void AWrongPasswordOrAClosedPortLeavesTheFailureShown()
        {
            // The port could be taken by another process before the form connects.
            int closed = ClosedPort();
            using (var camera = new LiveTestKit.Camera("User=admin", "Password=admin"))
            using (OCXPlayer wrong = Open(camera.Port, "wrong"))
            using (OCXPlayer nobody = Open(closed, "admin"))
            {
                foreach (OCXPlayer form in new[] { wrong, nobody })
                {
                    // Waits for any status, then asserts the failure, so a success fails the
                    // assert instead of timing out.
                    Assert.True(WaitUntil(() => LiveTestKit.Ocx(Ocx(form), "Status") != null));
                    Assert.Equal("Status=Login fail;", LiveTestKit.Ocx(Ocx(form), "Status"));
                    Assert.Null(LiveTestKit.Ocx(Ocx(form), "Stream"));
                    // The control stays visible so the failure stays on screen.
                    Assert.True(Ocx(form).Visible);
                    form.Close();
                }
            }
        }
    }
}
