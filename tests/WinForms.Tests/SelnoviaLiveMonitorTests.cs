using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AxVideoDecoderLib;
using SelnoviaLiveMonitor;
using Xunit;
using static WinForms.Tests.LiveTestKit;

namespace WinForms.Tests
{
    /// <summary>
    /// 021's SelnoviaVDPlayer as its Main makes it (areaId userId [dbType] [deviceId]), on the sample database's area 1
    /// (cameras 1 and 2 of user 1), the cameras pointed at the camera stand-in.
    /// </summary>
    [Collection("avm600system")]
    public class SelnoviaLiveMonitorTests
    {
        public SelnoviaLiveMonitorTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test.
            TestSupport.ProgramFolder.Use();
        }

        private static SelnoviaVDPlayer Open(LiveTestKit.Camera camera, params string[] args)
        {
            // There is no WHERE clause, so every media server row, and every device, streams from
            // this one camera.
            Execute("UPDATE avmediaserver SET SourcePort=" + camera.Port);
            SelnoviaVDPlayer form = new SelnoviaVDPlayer(args);
            form.Show();
            return form;
        }

        private static List<ChannelVDPlay> Channels(SelnoviaVDPlayer form)
        {
            return (List<ChannelVDPlay>)Field(form, "lstVDChannelPlay");
        }

        private static bool Live(AxVideoDecoderObj vd)
        {
            // Login success alone is not enough; the decoder must also have opened a stream.
            return (string)Ocx(vd, "Status") == "Status=Login success;" && Ocx(vd, "Stream") != null;
        }

        /// <summary>
        /// The single device's player, once it is live.
        /// </summary>
        private static ChannelVDPlay OpenLive(LiveTestKit.Camera camera, string deviceId, out SelnoviaVDPlayer form)
        {
            // Area "0" with a device id opens that single device instead of an area.
            form = Open(camera, "0", "1", "SQLite", deviceId);
            // The out parameter is copied to a local because a lambda cannot capture an out
            // parameter.
            SelnoviaVDPlayer player = form;
            Assert.True(WaitUntil(() => Channels(player).Count == 1 && Live(Channels(player)[0].DVObj)));
            return Channels(form)[0];
        }

        [Fact]
        public void AreaModeShowsThePermittedDevicesLiveInAGrid()
        {
            using (var camera = new LiveTestKit.Camera("User=admin", "Password=admin"))
            {
                using (SelnoviaVDPlayer form = Open(camera, "1", "1"))
                {
                    Assert.True(WaitUntil(() => Channels(form).Count == 2 && Channels(form).All(c => Live(c.DVObj))));
                    TableLayoutPanel grid = (TableLayoutPanel)Field(form, "tlpLive");
                    // Two devices are laid out as a 2 by 2 grid.
                    Assert.Equal(new[] { 2, 2 }, new[] { grid.ColumnCount, grid.RowCount });
                    // Each decoder is named after its device id, in device order.
                    Assert.Equal(new[] { "1", "2" }, Channels(form).Select(c => c.DVObj.Name));
                    Assert.Equal("CH: 2, Name: Camera 2", Ocx(Channels(form)[1].DVObj, "ChannelTitle"));
                    Assert.Equal("rtsp://127.0.0.1:" + camera.Port + "/live/h264", Ocx(Channels(form)[0].DVObj, "RtspPath"));
                    // A two-device area has no device bar.
                    Assert.Null(form.Controls.Find("btnAlarm", true).FirstOrDefault());
                    form.Close();
                }
                // User 2 may see none of them.
                using (SelnoviaVDPlayer form = Open(camera, "1", "2"))
                {
                    Assert.Empty(Channels(form));
                    Assert.Empty(All<AxVideoDecoderObj>(form));
                    form.Close();
                }
            }
        }

        [Fact]
        public void AreaModeWithTheMediaServerOnPlaysTheDevicesWithoutAProxy()
        {
            // This is a global setting, so it is reset in finally even when an assertion fails.
            Execute("UPDATE system_config SET use_ms_stream=1");
            try
            {
                using (var camera = new LiveTestKit.Camera("User=admin", "Password=admin"))
                using (SelnoviaVDPlayer form = Open(camera, "1", "1"))
                {
                    Assert.True(WaitUntil(() => Channels(form).Count == 2 && Channels(form).All(c => Live(c.DVObj))));
                    // With the media server on, the decoder still reads the camera's own port and
                    // path.
                    Assert.Equal("rtsp://127.0.0.1:" + camera.Port + "/live/h264", Ocx(Channels(form)[1].DVObj, "RtspPath"));
                    form.Close();
                }
            }
            finally
            {
                Execute("UPDATE system_config SET use_ms_stream=0");
            }
        }

        [Fact]
        public void SingleDeviceShowsItsBarAndAMulticastOneTurnsToHD()
        {
            Execute("UPDATE privilege_device SET is_multicast=1 WHERE device_id=2");
            // The finally block restores both rows to is_multicast=0 and StreamingState 'TCP' so
            // later tests in the collection see the sample data.
            Execute("UPDATE avmediaserver SET StreamingState='' WHERE DeviceId=2");
            try
            {
                using (var camera = new LiveTestKit.Camera("User=admin", "Password=admin"))
                using (SelnoviaVDPlayer form = Open(camera, "0", "1", "SQLite", "2"))
                {
                    Assert.True(WaitUntil(() => Channels(form).Count == 1));
                    ChannelVDPlay channel = Channels(form)[0];
                    AxVideoDecoderObj d1 = channel.DVObj;
                    AxVideoDecoderObj hd = (AxVideoDecoderObj)Field(form, "vdobjHigh");
                    Assert.NotNull(Find<Button>(form, "btnSnapshot"));
                    Assert.NotNull(Find<Button>(form, "btnAlarm"));
                    // Once the HD stream is live, the D1 one is closed and leaves the cell.
                    Assert.True(WaitUntil(() => Live(hd) && channel.pVD.Controls.Count == 1));
                    Assert.Same(hd, channel.pVD.Controls[0]);
                    Assert.Null(Ocx(d1, "Stream"));
                    Assert.Equal("MULTICAST", Ocx(hd, "TransferMethod"));
                    Assert.Equal("rtsp://127.0.0.1:" + camera.Port + "/live/video/h264/record/ch2", Ocx(hd, "RtspPath"));
                    form.Close();
                }
            }
            finally
            {
                Execute("UPDATE privilege_device SET is_multicast=0 WHERE device_id=2");
                Execute("UPDATE avmediaserver SET StreamingState='TCP' WHERE DeviceId=2");
            }
        }

        [Fact]
        public void RightClickMenuSendsTheStreamSwitch()
        {
            using (var camera = new LiveTestKit.Camera("User=admin", "Password=admin"))
            {
                ChannelVDPlay channel = OpenLive(camera, "1", out SelnoviaVDPlayer form);
                using (form)
                {
                    // OnMouseUp is protected, so it is called through reflection to raise a right
                    // click before the context menu is read.
                    typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(channel.DVObj, new object[] { new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0) });
                    ToolStripItemCollection menu = channel.DVObj.ContextMenuStrip.Items;
                    // Each pair is the menu text and the resolution value the camera is expected
                    // to receive.
                    foreach (var choice in new[] { new[] { "High", "SXGA" }, new[] { "Medium", "VGA" }, new[] { "Low", "QVGA" } })
                    {
                        menu.Cast<ToolStripItem>().Single(i => i.Text == choice[0]).PerformClick();
                        // The menu text is the failure message, so a failing step names its
                        // choice.
                        Assert.True(WaitUntil(() => camera.Logged("GET /OPTION:SET_PARAMETER&resolution=" + choice[1] + " 200")), choice[0]);
                    }
                    form.Close();
                }
            }
        }

        [Fact]
        public void SnapshotWritesAJpegPerChannelAndShowsThePath()
        {
            using (var camera = new LiveTestKit.Camera("User=admin", "Password=admin"))
            {
                OpenLive(camera, "1", out SelnoviaVDPlayer form);
                using (form)
                {
                    Label path = Find<Label>(form, "lblPath");
                    Find<Button>(form, "btnSnapshot").PerformClick();
                    // Under the sample snap_path "snapshot", in the device's folder.
                    Assert.StartsWith("snapshot\\tempSnap\\1\\", path.Text);
                    // The label uses backslashes, so they are turned into this platform's
                    // separator before the file is read.
                    string file = path.Text.Replace('\\', Path.DirectorySeparatorChar);
                    byte[] jpeg = File.ReadAllBytes(file);
                    // FF D8 is the JPEG start-of-image marker.
                    Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
                    // The snapshot is deleted so repeated runs do not pile files up under the
                    // snapshot folder.
                    File.Delete(file);
                    form.Close();
                }
            }
        }

        [Fact]
        public void AlarmButtonTogglesTheShownDevicesOutput()
        {
            // An area of one device has the bar too, and the button sets that device's output.
            Execute("INSERT INTO privilege_device_area_mapping (area_id, device_id) VALUES (99, 1)");
            try
            {
                using (var camera = new LiveTestKit.Camera("User=admin", "Password=admin"))
                using (SelnoviaVDPlayer form = Open(camera, "99", "1"))
                {
                    Assert.True(WaitUntil(() => Channels(form).Count == 1 && Live(Channels(form)[0].DVObj)));
                    Button alarm = Find<Button>(form, "btnAlarm");
                    alarm.PerformClick();
                    Assert.True(WaitUntil(() => camera.Logged("GET /cgi-bin/user/IO.cgi?action=set&command=output&number=1&value=1 200")));
                    // The Tag records the output state after each click, "On" and then "Off".
                    Assert.Equal("On", alarm.Tag);
                    alarm.PerformClick();
                    Assert.True(WaitUntil(() => camera.Logged("GET /cgi-bin/user/IO.cgi?action=set&command=output&number=1&value=0 200")));
                    Assert.Equal("Off", alarm.Tag);
                    form.Close();
                }
            }
            finally
            {
                // Area 99 exists only for this test and is removed even on failure.
                Execute("DELETE FROM privilege_device_area_mapping WHERE area_id=99");
            }
        }

        [Fact]
        public void ALoginFailureShowsTheStatusImageInsteadOfTheDecoder()
        {
            using (var camera = new LiveTestKit.Camera("User=admin", "Password=admin"))
            {
                Execute("UPDATE avmediaserver SET SourcePort=" + camera.Port);
                Execute("UPDATE avmediaserver SET SourceUserPw='wrong' WHERE DeviceId=1");
                // SourcePort is not restored in the finally block, since Open and this test both
                // set it before any use.
                Execute("UPDATE avmediaserver SET SourcePort=" + ClosedPort() + " WHERE DeviceId=2");
                try
                {
                    // Open is not used here because it would point every device back at the camera
                    // port and undo the closed port set for device 2.
                    using (SelnoviaVDPlayer form = new SelnoviaVDPlayer(new[] { "1", "1" }))
                    {
                        form.Show();
                        // A wrong password and a closed port both end as "Login fail", and each
                        // cell shows its background image while the decoder is hidden.
                        Assert.True(WaitUntil(() => Channels(form).Count == 2 && Channels(form).All(c => c.pVD.BackgroundImage != null)));
                        foreach (ChannelVDPlay channel in Channels(form))
                        {
                            Assert.Equal("Status=Login fail;", Ocx(channel.DVObj, "Status"));
                            Assert.False(channel.DVObj.Visible);
                        }
                        form.Close();
                    }
                }
                finally
                {
                    Execute("UPDATE avmediaserver SET SourceUserPw='admin' WHERE DeviceId=1");
                }
            }
        }
    }
}
