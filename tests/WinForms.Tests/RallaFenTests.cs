using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AxVideoDecoderLib;
using RallaFen;
using Xunit;
using static WinForms.Tests.LiveTestKit;

namespace WinForms.Tests
{
    /// <summary>
    /// 024 RallaFen's live wall through Main (screenIndex userId liveType liveId layout page res audioOut), for user 2401,
    /// on devices of the camera stand-in. Group 2400 holds six devices: page 2 of layout 4 shows the fifth, camera 2405,
    /// and the sixth, 2406, channel 2 of recorder 2407; both have media-server proxies on the camera. Group 2410 holds
    /// cameras 2411 and 2412; group 2430 is empty.
    /// </summary>
    [Collection("avm600system")]
    public class RallaFenTests : IDisposable
    {
        private const string Devices =
            "DELETE FROM privilege_device_group WHERE device_group_id = 2400; DELETE FROM privilege_device WHERE device_id BETWEEN 2400 AND 2499;" +
            "DELETE FROM avmediaserver WHERE DeviceId BETWEEN 2400 AND 2499; DELETE FROM proxy_server WHERE DeviceID BETWEEN 2400 AND 2499;" +
            "DELETE FROM proxy_stream WHERE DeviceID BETWEEN 2400 AND 2499; DELETE FROM device_group WHERE group_id BETWEEN 2400 AND 2499;" +
            "DELETE FROM privilege_controller_user WHERE user_controller_id = 2401;" +
            "INSERT INTO privilege_controller_user (user_controller_id, layoutchannels) VALUES (2401, 4);" +
            "INSERT INTO privilege_device_group (device_group_id, device_group_name, is_NVR) VALUES (2400, 'NVR', 1);" +
            "INSERT INTO privilege_device (device_id, device_name, device_group_id) VALUES (2405, 'Gate', 1), (2406, 'Yard', 2400), (2407, 'Recorder', 2400), (2411, 'Hall', 1), (2412, 'Door', 1);" +
            "INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceCh, SourceUserId, SourceUserPw, mapping_ch_id) VALUES" +
            " (2405, '127.0.0.1', {0}, '/ch1', 'admin', 'admin', 1), (2406, '127.0.0.1', {0}, '/ch2', 'admin', 'admin', 2), (2407, '127.0.0.1', {0}, '/ch0', 'admin', 'admin', 0)," +
            " (2411, '127.0.0.1', {0}, '/ch1', 'admin', 'admin', 1), (2412, '127.0.0.1', {0}, '/ch1', 'admin', 'admin', 2);" +
            "INSERT INTO proxy_server (`Key`, DeviceID, Proxy_IP, Proxy_Port) VALUES (2405, 2405, '127.0.0.1', {0}), (2407, 2407, '127.0.0.1', {0});" +
            "INSERT INTO proxy_stream (ServerKey, DeviceID, Suffix_Source, Proxy_Suffix) VALUES" +
            " (2405, 2405, 'rtsp://127.0.0.1:{0}/live/h264', '/2405/pc'), (2407, 2407, 'rtsp://127.0.0.1:{0}/live/ch2', '/2407/ch2');" +
            "INSERT INTO device_group (group_id, device_ids) VALUES (2400, '2401,2402,2403,2404,2405,2406'), (2410, '2411,2412'), (2430, '');";

        private readonly LiveTestKit.Camera camera = new LiveTestKit.Camera();

        public RallaFenTests()
        {
            Execute(string.Format(Devices, camera.Port));
        }

        public void Dispose()
        {
            Execute("UPDATE system_config SET use_ms_stream = 0");
            camera.Dispose();
        }

        private static ProgramDomain Open(params string[] live)
        {
            return new ProgramDomain(typeof(VDPlayer).Assembly, new[] { "0", "2401" }.Concat(live).Concat(new[] { "M", "1" }).ToArray());
        }

        private static List<ChannelVDPlay> Channels(Form form)
        {
            return (List<ChannelVDPlay>)Field(form, "lstVDChannelPlay");
        }

        private int Count(string text)
        {
            lock (camera.Lines) return camera.Lines.Count(line => line.Contains(text));
        }

        /// <summary>
        /// A message of the front end, as the message service hands it to the wall.
        /// </summary>
        private static void Send(Form form, string message)
        {
            form.GetType().GetMethod("MessageCallback_OnMessageReceived", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { message });
        }

        private static TableLayoutPanel PageGrid(Form form)
        {
            return (TableLayoutPanel)((TableLayoutPanel)Field(form, "tlpLive")).Controls[0];
        }

        /// <summary>
        /// The page's grid: its size, then each pane's device by cell, row by row.
        /// </summary>
        private static object Grid(Form form)
        {
            TableLayoutPanel grid = PageGrid(form);
            return grid.ColumnCount + "x" + grid.RowCount + ":" + string.Concat(grid.Controls.Cast<Control>()
                .Select(pane => " " + grid.GetColumn(pane) + "," + grid.GetRow(pane) + "=" + pane.Controls.OfType<AxVideoDecoderObj>().Single().Name));
        }

        private static object AllAlive(Form form)
        {
            return Channels(form).Count > 0 && Channels(form).All(channel => channel.bIsAlive);
        }

        /// <summary>
        /// Door's decoder, as it raises a mouse event through its event multicaster.
        /// </summary>
        private static VideoDecoderLib._IVideoDecoderObjEvents Door(Form form)
        {
            return new AxVideoDecoderObjEventMulticaster(Channels(form).Single(channel => channel.strDeviceId == "2412").DVObj);
        }

        [Fact]
        public void DeviceAndGroupOpenLiveInTheirPageThroughTheirProxies()
        {
            Execute("UPDATE system_config SET use_ms_stream = 1");
            using (ProgramDomain program = Open("1", "2405", "1", "1"))
            {
                Assert.Equal("1x1: 0,0=2405", program.Ui(Grid));
                Assert.True(WaitUntil(() => Count("DESCRIBE rtsp://127.0.0.1:" + camera.Port + "/2405/pc 200") == 1, 15000));
                Assert.True(program.Wait(AllAlive));
            }
            using (ProgramDomain program = Open("2", "2400", "4", "2"))
            {
                Assert.Equal("2x2: 0,0=2405 1,0=2406", program.Ui(Grid));
                Assert.True(WaitUntil(() => Count("DESCRIBE rtsp://127.0.0.1:" + camera.Port + "/2405/pc 200") == 2
                    && Count("DESCRIBE rtsp://127.0.0.1:" + camera.Port + "/2407/ch2 200") == 1, 15000));
                Assert.True(program.Wait(AllAlive));
            }
        }

        [Fact]
        public void SelectingDrawsTheBorderAndDoubleClickEnlargesAndRestores()
        {
            using (ProgramDomain program = Open("2", "2410", "4", "1"))
            {
                Assert.True(program.Wait(AllAlive));
                Assert.Equal("0 4 yellow", program.Ui(f =>
                {
                    Door(f).OnLButtonUp(0, 5, 5);
                    CustomPanel pane = Channels(f)[1].pVD;
                    using (Bitmap shot = new Bitmap(pane.Width, pane.Height))
                    {
                        pane.DrawToBitmap(shot, new Rectangle(Point.Empty, shot.Size));
                        return Channels(f)[0].pVD.BorderWidth + " " + pane.BorderWidth + " " + (shot.GetPixel(1, 1).ToArgb() == Color.Yellow.ToArgb() ? "yellow" : "not yellow");
                    }
                }));

                // The front end's ReOpenDVR plays the channel again; a double-click still toggles once.
                program.Ui(f => { Send(f, "ReOpenDVR=2412,0"); return null; });
                Assert.True(WaitUntil(() => Count("DESCRIBE") == 3, 15000));
                Assert.Equal(true, program.Ui(f => { Door(f).OnLButtonDblClk(1, 5, 5); return Channels(f)[1].pVD.Parent == f; }));
                Assert.True(WaitUntil(() => Count("GET /OPTION:SET_PARAMETER&resolution=SXGA 200") == 1, 15000));
                Assert.Equal("2x2: 0,0=2411 1,0=2412", program.Ui(f => { Door(f).OnLButtonDblClk(1, 5, 5); return Grid(f); }));
                Assert.True(WaitUntil(() => Count("GET /OPTION:SET_PARAMETER&resolution=VGA 200") == 1, 15000));
            }
        }

        [Fact]
        public void TheFrontEndsAudioTalkLowResolutionAndRenameReachTheChannel()
        {
            using (ProgramDomain program = Open("2", "2410", "4", "1"))
            {
                Assert.True(program.Wait(AllAlive));
                Assert.Equal("True True CH: 2, Name: Porch", program.Ui(f =>
                {
                    foreach (string message in new[] { "SetAudio=2412,1", "SetAudioOut=2412,1", "RenameChannelByDeviceId=2412,Porch", "LowResActionByDeviceId=2412" })
                        Send(f, message);
                    Control door = Channels(f)[1].DVObj;
                    return Ocx(door, "Audio") + " " + Ocx(door, "AudioOut") + " " + Ocx(door, "ChannelTitle");
                }));
                Assert.True(WaitUntil(() => Count("GET /OPTION:SET_PARAMETER&resolution=QVGA 200") == 1, 15000));
            }
        }

        [Fact]
        public void DraggingChannelsOntoEmptyCellsKeepsEveryPaneNamedByItsCell()
        {
            using (ProgramDomain program = Open("2", "2410", "4", "1"))
            {
                Assert.True(program.Wait(AllAlive));
                // Door to the empty cell below Hall, then Hall onto the placeholder that Door left.
                Assert.Equal("0,0=0_0 0,1=1_0 1,0=0_1", program.Ui(f =>
                {
                    foreach (string message in new[] { "MoveChannelsByDeviceId=2412,0,4,0,1", "MoveChannelsByDeviceId=2411,0,4,1,0" })
                        Send(f, message);
                    TableLayoutPanel grid = PageGrid(f);
                    return string.Join(" ", grid.Controls.Cast<Control>().Select(pane => grid.GetColumn(pane) + "," + grid.GetRow(pane) + "=" + pane.Name).OrderBy(x => x));
                }));
            }
        }

        [Fact]
        public void RefusedLoginShowsTooManyUsers()
        {
            using (LiveTestKit.Camera full = new LiveTestKit.Camera("MaxUsers=0"))
            {
                Execute("UPDATE avmediaserver SET SourcePort = " + full.Port + " WHERE DeviceId = 2411");
                using (ProgramDomain program = Open("1", "2411", "1", "1"))
                    Assert.True(program.Wait(f => Channels(f)[0].pVD.BackgroundImage != null && !Channels(f)[0].DVObj.Visible));
            }
        }

        [Fact]
        public void ClosingClosesEveryChannel()
        {
            using (ProgramDomain program = Open("2", "2410", "4", "1"))
            {
                Assert.True(program.Wait(AllAlive));
                // The streams of the channels that were open, still open once the close handlers have run.
                program.Ui(f =>
                {
                    AppDomain.CurrentDomain.SetData("channels", Channels(f).ToArray());
                    f.FormClosed += (sender, e) => AppDomain.CurrentDomain.SetData("open", ((ChannelVDPlay[])AppDomain.CurrentDomain.GetData("channels")).Count(c => Ocx(c.DVObj, "Stream") != null));
                    return null;
                });
                Assert.True(program.Close());
                Assert.Equal(0, program.Domain.GetData("open"));
            }
            // A group with no devices opens no channel and closes as well.
            using (ProgramDomain program = Open("2", "2430", "4", "1"))
                Assert.True(program.Close());
        }
    }
}
