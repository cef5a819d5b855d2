using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RallaFen;
using Xunit;

namespace WinForms.Tests
{
    /// <summary>
    /// 024 RallaFen's live wall, started as its README command starts it (screenIndex userId liveType liveId layout page
    /// res audioOut), on devices of the camera stand-in.
    /// </summary>
    public class RallaFenTests
    {
        // Group 2400 holds six devices; page 2 of layout 4 shows the fifth, camera 2405, and the sixth, 2406, channel 2 of
        // recorder 2407. Both have media-server proxies on the camera. Group 2410 holds cameras 2411 and 2412; group 2430
        // is empty.
        private const string Devices =
            "INSERT INTO privilege_device_group (device_group_id, device_group_name, is_NVR) VALUES (2400, 'NVR', 1);" +
            "INSERT INTO privilege_device (device_id, device_name, device_group_id) VALUES (2405, 'Gate', 1), (2406, 'Yard', 2400), (2407, 'Recorder', 2400), (2411, 'Hall', 1), (2412, 'Door', 1);" +
            "INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceCh, SourceUserId, SourceUserPw, mapping_ch_id) VALUES" +
            " (2405, '127.0.0.1', {0}, '/ch1', 'admin', 'admin', 1), (2406, '127.0.0.1', {0}, '/ch2', 'admin', 'admin', 2), (2407, '127.0.0.1', {0}, '/ch0', 'admin', 'admin', 0)," +
            " (2411, '127.0.0.1', {0}, '/ch1', 'admin', 'admin', 1), (2412, '127.0.0.1', {0}, '/ch1', 'admin', 'admin', 2);" +
            "INSERT INTO proxy_server (`Key`, DeviceID, Proxy_IP, Proxy_Port) VALUES (2405, 2405, '127.0.0.1', {0}), (2407, 2407, '127.0.0.1', {0});" +
            "INSERT INTO proxy_stream (ServerKey, DeviceID, Suffix_Source, Proxy_Suffix) VALUES" +
            " (2405, 2405, 'rtsp://127.0.0.1:{0}/live/h264', '/2405/pc'), (2407, 2407, 'rtsp://127.0.0.1:{0}/live/ch2', '/2407/ch2');" +
            "INSERT INTO device_group (group_id, device_ids) VALUES (2400, '2401,2402,2403,2404,2405,2406'), (2410, '2411,2412'), (2430, '');";

        private static void Run(string liveType, string liveId, string layout, string page, string sql, CameraRun camera, System.Action<Form, CameraRun> script)
        {
            MainRun.Run("RallaFen", new[] { "0", "1", liveType, liveId, layout, page, "M", "1" }, string.Format(Devices, camera.Port) + sql, camera, script);
        }

        private static List<ChannelVDPlay> Channels(Form form)
        {
            return MainRun.Field<List<ChannelVDPlay>>(form, "lstVDChannelPlay");
        }

        private static TableLayoutPanel Grid(Form form)
        {
            return (TableLayoutPanel)MainRun.Field<TableLayoutPanel>(form, "tlpLive").Controls[0];
        }

        /// <summary>
        /// The grid is columns x rows with the devices' panes in slot order, each stream asked for at its path on the
        /// camera and reported live.
        /// </summary>
        private static void ShowsLive(Form form, CameraRun camera, int columns, int rows, string[] devices, string[] paths)
        {
            TableLayoutPanel grid = Grid(form);
            Assert.Equal(new[] { columns, rows }, new[] { grid.ColumnCount, grid.RowCount });
            Assert.Equal(devices, grid.Controls.Cast<Control>().Select(pane => pane.Controls[0].Name));
            for (int i = 0; i < devices.Length; i++)
            {
                Assert.Equal(devices[i], grid.GetControlFromPosition(i % columns, i / columns).Controls[0].Name);
                string describe = string.Format("DESCRIBE rtsp://127.0.0.1:{0}{1} 200", camera.Port, paths[i]);
                Assert.True(MainRun.Until(() => camera.Count(describe) == 1), describe);
            }
            Assert.True(MainRun.Until(() => Channels(form).All(channel => channel.bIsAlive)));
        }

        [Fact]
        public void DeviceAndGroupOpenLiveInTheirPageThroughTheirProxies()
        {
            const string mediaServer = "UPDATE system_config SET use_ms_stream = 1;";
            using (CameraRun camera = new CameraRun())
                Run("1", "2405", "1", "1", mediaServer, camera, (form, cam) => ShowsLive(form, cam, 1, 1, new[] { "2405" }, new[] { "/2405/pc" }));
            using (CameraRun camera = new CameraRun())
                Run("2", "2400", "4", "2", mediaServer, camera, (form, cam) => ShowsLive(form, cam, 2, 2, new[] { "2405", "2406" }, new[] { "/2405/pc", "/2407/ch2" }));
        }

        [Fact]
        public void SelectingDrawsTheBorderAndDoubleClickEnlargesAndRestores()
        {
            using (CameraRun camera = new CameraRun())
            {
                Run("2", "2410", "4", "1", "", camera, (form, cam) =>
                {
                    List<ChannelVDPlay> channels = Channels(form);
                    Assert.True(MainRun.Until(() => channels.Count == 2 && channels.All(channel => channel.bIsAlive)));
                    ChannelVDPlay hall = channels[0], door = channels[1];
                    MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
                    MainRun.Call(door.DVObj, "OnMouseDown", click);
                    MainRun.Call(door.DVObj, "OnMouseUp", click);
                    Assert.Equal(new[] { 0, 4 }, new[] { hall.pVD.BorderWidth, door.pVD.BorderWidth });
                    using (Bitmap shot = new Bitmap(door.pVD.Width, door.pVD.Height))
                    {
                        door.pVD.DrawToBitmap(shot, new Rectangle(Point.Empty, shot.Size));
                        Assert.Equal(Color.Yellow.ToArgb(), shot.GetPixel(1, 1).ToArgb());
                    }

                    // The front end's ReOpenDVR plays the channel again; a double-click still toggles once.
                    MainRun.Call(form, "MessageCallback_OnMessageReceived", "ReOpenDVR=2412,0");
                    Assert.True(MainRun.Until(() => cam.Count("DESCRIBE") == 3));
                    MouseEventArgs doubleClick = new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0);
                    MainRun.Call(door.DVObj, "OnMouseDoubleClick", doubleClick);
                    Assert.Same(form, door.pVD.Parent);
                    Assert.True(MainRun.Until(() => cam.Count("GET /OPTION:SET_PARAMETER&resolution=SXGA 200") == 1));
                    MainRun.Call(door.DVObj, "OnMouseDoubleClick", doubleClick);
                    Assert.Same(door.pVD, Grid(form).GetControlFromPosition(1, 0));
                    Assert.True(MainRun.Until(() => cam.Count("GET /OPTION:SET_PARAMETER&resolution=VGA 200") == 1));
                });
            }
        }

        [Fact]
        public void RefusedLoginShowsTooManyUsers()
        {
            using (CameraRun camera = new CameraRun("MaxUsers=0"))
            {
                Run("1", "2411", "1", "1", "", camera, (form, cam) =>
                {
                    ChannelVDPlay hall = Channels(form).Single();
                    Assert.True(MainRun.Until(() => hall.pVD.BackgroundImage != null));
                    Assert.False(hall.DVObj.Visible);
                });
            }
        }

        [Fact]
        public void ClosingClosesEveryChannel()
        {
            using (CameraRun camera = new CameraRun())
            {
                Run("2", "2410", "4", "1", "", camera, (form, cam) =>
                {
                    Assert.True(MainRun.Until(() => cam.Count("DESCRIBE") == 2 && Channels(form).All(channel => channel.bIsAlive)));
                    form.Close();
                    Assert.True(MainRun.Until(() => cam.Count("TEARDOWN rtsp://127.0.0.1:" + cam.Port + "/live/h264_ulaw/HD720P 200") == 2));
                    Assert.Equal(2, cam.Count("DESCRIBE"));
                });
                // A group with no devices opens no channel and closes as well.
                Run("2", "2430", "4", "1", "", camera, (form, cam) => form.Close());
            }
        }
    }
}
