using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataAccessLibrary;
using FixedMonitor;
using Xunit;

namespace WinForms.Tests
{
    /// <summary>
    /// 030 FixedMonitor's custom live layout of one NVR output, started as its README command starts it (screenIndex nvrId
    /// userId [remote] [full] ["x,y,w,h"] [topMost]), on devices of the camera stand-in.
    /// </summary>
    public class FixedMonitorTests
    {
        // NVR output 3001 has four areas of two cells, 3002 the template "(3)" with three cells, 3003 a camera and an
        // event-monitor cell, 3004 cameras East and West. Spare (a Profile camera) backs East up when East's back_id
        // names it.
        private const string Devices =
            "INSERT INTO privilege_device (device_id, device_name, device_group_id, device_args) VALUES (3011, 'East', 1, ''), (3012, 'West', 1, ''), (3013, 'Spare', 1, 'Profile');" +
            "INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceCh, SourceUserId, SourceUserPw, mapping_ch_id) VALUES" +
            " (3011, '127.0.0.1', {0}, '/ch1', 'admin', 'admin', 1), (3012, '127.0.0.1', {0}, '/ch1', 'admin', 'admin', 2), (3013, '127.0.0.1', {0}, '/ch1', 'admin', 'admin', 3);" +
            "INSERT INTO nvr_setting (nvr_id, play_path, play_args, nvr_info) VALUES (3001, '2,2,2,2', '0', NULL), (3002, '3', '0', 'Special Template (3)'), (3003, '2', '0', NULL), (3004, '2', '0', NULL);" +
            "INSERT INTO nvr_camera_mapping (nvr_id, device_id) VALUES (3001, 3011), (3001, 3012), (3001, 3011), (3001, 3012), (3001, 3011), (3001, 3012), (3001, 3011), (3001, 3012)," +
            " (3002, 3011), (3002, 3012), (3002, 3011), (3003, 3011), (3003, -1), (3004, 3011), (3004, 3012);";

        private static readonly MouseEventArgs DoubleClick = new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0);

        private static void Run(string[] args, CameraRun camera, Action<Form, CameraRun> script)
        {
            MainRun.Run("FixedMonitor", args, string.Format(Devices, camera.Port), camera, script);
        }

        private static List<ChannelVDPlay> Cells(Form form)
        {
            return MainRun.Field<List<ChannelVDPlay>>(form, "lstVDChannelPlay");
        }

        private static void Update(string sql)
        {
            Assert.True(new DataAccess("SQLite", "").UpdateInfoData(sql));
        }

        private static string Vga(CameraRun camera)
        {
            return "DESCRIBE rtsp://127.0.0.1:" + camera.Port + "/live/h264/VGA 200";
        }

        /// <summary>
        /// The areas stand in a columns x rows grid, each a grid of its cells; every cell's stream is asked for.
        /// </summary>
        private static void ShowsLive(Form form, CameraRun camera, int columns, int rows, int cells)
        {
            TableLayoutPanel areas = MainRun.Field<TableLayoutPanel>(form, "tlpLive");
            Assert.Equal(new[] { columns, rows, columns * rows }, new[] { areas.ColumnCount, areas.RowCount, areas.Controls.Count });
            Assert.Equal(cells, Cells(form).Count);
            Assert.All(Cells(form), cell => Assert.Same(cell.tlpSub, cell.pVD.Parent));
            Assert.True(MainRun.Until(() => camera.Count(Vga(camera)) == cells));
            Assert.All(Cells(form), cell => Assert.True(cell.DVObj.Visible));
        }

        [Fact]
        public void AreasAndTemplatesOpenEveryCellLive()
        {
            using (CameraRun camera = new CameraRun())
                Run(new[] { "0", "3001", "1" }, camera, (form, cam) => ShowsLive(form, cam, 2, 2, 8));
            using (CameraRun camera = new CameraRun())
                Run(new[] { "0", "3002", "1" }, camera, (form, cam) =>
                {
                    ShowsLive(form, cam, 1, 1, 3);
                    TableLayoutPanel template = Cells(form)[0].tlpSub;
                    Assert.Equal(new[] { 3, 2 }, new[] { template.ColumnCount, template.RowCount });
                    Assert.Equal(new[] { 2, 2 }, new[] { template.GetColumnSpan(Cells(form)[0].pVD), template.GetRowSpan(Cells(form)[0].pVD) });
                    Assert.Equal(new[] { Cells(form)[1].pVD, Cells(form)[2].pVD }, new[] { template.GetControlFromPosition(2, 0), template.GetControlFromPosition(2, 1) });
                });
        }

        [Fact]
        public void EventCellPlaysTheLoggedDeviceForTenSeconds()
        {
            using (CameraRun camera = new CameraRun())
                Run(new[] { "0", "3003", "1" }, camera, (form, cam) =>
                {
                    ChannelVDPlay cell = MainRun.Field<List<ChannelVDPlay>>(form, "lstVDEventPlay").Single();
                    Assert.True(MainRun.Until(() => cam.Count("DESCRIBE") == 1));
                    Assert.False(cell.pVD.Controls.Contains(cell.DVObj));
                    Update("INSERT INTO av_status_log (device_id, device_name) VALUES (3012, 'West')");
                    Assert.True(MainRun.Until(() => cell.pVD.Controls.Contains(cell.DVObj) && cam.Count("DESCRIBE") == 2));
                    Stopwatch playing = Stopwatch.StartNew();
                    Assert.StartsWith("Event Trigger! CH: 2, Name: West", cell.strDeviceName);

                    // A double-click enlarges the event cell and asks its device for the high stream, and restores it.
                    MainRun.Call(cell.DVObj, "OnMouseDoubleClick", DoubleClick);
                    Assert.Same(form, cell.pVD.Parent);
                    Assert.True(MainRun.Until(() => cam.Count("GET /OPTION:SET_PARAMETER&resolution=SXGA 200") == 1));
                    MainRun.Call(cell.DVObj, "OnMouseDoubleClick", DoubleClick);
                    Assert.Same(cell.tlpSub, cell.pVD.Parent);

                    Assert.True(MainRun.Until(() => !cell.pVD.Controls.Contains(cell.DVObj)));
                    Assert.InRange(playing.Elapsed.TotalSeconds, 9, 13);
                    Assert.True(MainRun.Until(() => cam.Count("TEARDOWN") == 1));
                });
        }

        [Fact]
        public void MouseHoverDrawsTheRedFrame()
        {
            using (CameraRun camera = new CameraRun())
                Run(new[] { "0", "3004", "1" }, camera, (form, cam) =>
                {
                    ChannelVDPlay east = Cells(form)[0], west = Cells(form)[1];
                    Update("UPDATE selections SET mousehover = 3012");
                    Assert.True(MainRun.Until(() => west.pVD.BackColor == Color.Red));
                    Assert.Equal(new Padding(3), west.DVObj.Margin);
                    Assert.Equal(Color.White, east.pVD.BackColor);
                    using (Bitmap shot = new Bitmap(west.pVD.Width, west.pVD.Height))
                    {
                        west.pVD.DrawToBitmap(shot, new Rectangle(Point.Empty, shot.Size));
                        Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(1, 1).ToArgb());
                    }
                });
        }

        [Fact]
        public void BackupMappingSwitchesTheCellAndBack()
        {
            using (CameraRun camera = new CameraRun())
                Run(new[] { "0", "3004", "1" }, camera, (form, cam) =>
                {
                    ChannelVDPlay east = Cells(form)[0];
                    Assert.True(MainRun.Until(() => cam.Count(Vga(cam)) == 2));
                    Update("UPDATE avmediaserver SET back_id = 3013 WHERE DeviceId = 3011");
                    Assert.True(MainRun.Until(() => cam.Count("/live/video/profile2 200") == 1));
                    Assert.Equal("3013", east.strDeviceBackupId);

                    // Played again on the backup, the cell still toggles once per double-click.
                    MainRun.Call(east.DVObj, "OnMouseDoubleClick", DoubleClick);
                    Assert.Same(form, east.pVD.Parent);
                    MainRun.Call(east.DVObj, "OnMouseDoubleClick", DoubleClick);
                    Assert.Same(east.tlpSub, east.pVD.Parent);

                    Update("UPDATE avmediaserver SET back_id = 0 WHERE DeviceId = 3011");
                    Assert.True(MainRun.Until(() => cam.Count(Vga(cam)) == 3));
                    Assert.Equal("0", east.strDeviceBackupId);
                });
        }

        [Fact]
        public void CtrlSSnapsEveryChannelAndMovingStoresThePosition()
        {
            using (CameraRun camera = new CameraRun())
                Run(new[] { "0", "3004", "1", "false", "false", "10,20,640,480", "false" }, camera, (form, cam) =>
                {
                    string snapshots = Path.Combine(Path.GetTempPath(), "FixedMonitor_" + Guid.NewGuid().ToString("N"));
                    Update("UPDATE remote_setting SET snap_path = '" + snapshots + "'");
                    Assert.True(MainRun.Until(() => cam.Count("DESCRIBE") == 2));
                    MainRun.Call(form, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.S));
                    string[] names = Directory.GetFiles(snapshots, "*.jpg", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(name => name).ToArray();
                    Directory.Delete(snapshots, true);
                    Assert.Equal(new[] { "3011_East_", "3012_West_" }, names.Select(name => name.Substring(0, 10)));

                    form.Location = new Point(50, 60);
                    string position = string.Format("{0},{1},{2},{3}", form.Left, form.Top, form.Width, form.Height);
                    string sql = "SELECT layout_pos FROM privilege_controller_user WHERE user_controller_id = 1";
                    Assert.Equal(position, new DataAccess("SQLite", "").GetInfoData(sql).Tables[0].Rows[0][0]);
                    form.Close();
                    Assert.Equal(position, new DataAccess("SQLite", "").GetInfoData(sql).Tables[0].Rows[0][0]);
                });
        }

        [Fact]
        public void ClosingReleasesEveryDecoder()
        {
            using (CameraRun camera = new CameraRun())
                Run(new[] { "0", "3004", "1" }, camera, (form, cam) =>
                {
                    Assert.True(MainRun.Until(() => cam.Count("DESCRIBE") == 2));
                    form.Close();
                    Assert.True(MainRun.Until(() => cam.Count("TEARDOWN") == 2));
                    Assert.Equal(2, cam.Count("DESCRIBE"));
                });
        }

        [Fact]
        public void OutputWithNoCameraEndsAtOnce()
        {
            using (CameraRun camera = new CameraRun())
                Run(new[] { "0", "3999", "1" }, camera, (form, cam) => Assert.Fail("no window was to open"));
        }
    }
}
