using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AxVideoDecoderLib;
using FixedMonitor;
using Xunit;
using static WinForms.Tests.LiveTestKit;

namespace WinForms.Tests
{
    /// <summary>
    /// 030 FixedMonitor's custom live layout of one NVR output through Main (screenIndex nvrId userId [remote] [full]
    /// ["x,y,w,h"] [topMost]), for user 3001, on devices of the camera stand-in. Output 3001 has four areas of two cells,
    /// 3002 the template "(3)" with three cells, 3003 a camera and an event-monitor cell, 3004 cameras East and West.
    /// Spare (a Profile camera) backs East up when East's back_id names it.
    /// </summary>
    [Collection("avm600system")]
    public class FixedMonitorTests : IDisposable
    {
        private const string Devices =
            "DELETE FROM privilege_device WHERE device_id BETWEEN 3000 AND 3099; DELETE FROM avmediaserver WHERE DeviceId BETWEEN 3000 AND 3099;" +
            "DELETE FROM nvr_setting WHERE nvr_id BETWEEN 3000 AND 3099; DELETE FROM nvr_camera_mapping WHERE nvr_id BETWEEN 3000 AND 3099;" +
            "DELETE FROM privilege_controller_user WHERE user_controller_id = 3001;" +
            "INSERT INTO privilege_controller_user (user_controller_id, layoutchannels) VALUES (3001, 4);" +
            "INSERT INTO privilege_device (device_id, device_name, device_group_id, device_args) VALUES (3011, 'East', 1, ''), (3012, 'West', 1, ''), (3013, 'Spare', 1, 'Profile');" +
            "INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceCh, SourceUserId, SourceUserPw, mapping_ch_id) VALUES" +
            " (3011, '127.0.0.1', {0}, '/ch1', 'admin', 'admin', 1), (3012, '127.0.0.1', {0}, '/ch1', 'admin', 'admin', 2), (3013, '127.0.0.1', {0}, '/ch1', 'admin', 'admin', 3);" +
            "INSERT INTO nvr_setting (nvr_id, play_path, play_args, nvr_info) VALUES (3001, '2,2,2,2', '0', NULL), (3002, '3', '0', 'Special Template (3)'), (3003, '2', '0', NULL), (3004, '2', '0', NULL);" +
            "INSERT INTO nvr_camera_mapping (nvr_id, device_id) VALUES (3001, 3011), (3001, 3012), (3001, 3011), (3001, 3012), (3001, 3011), (3001, 3012), (3001, 3011), (3001, 3012)," +
            " (3002, 3011), (3002, 3012), (3002, 3011), (3003, 3011), (3003, -1), (3004, 3011), (3004, 3012);";

        private readonly LiveTestKit.Camera camera = new LiveTestKit.Camera();

        public FixedMonitorTests()
        {
            // xUnit builds a new instance for every test, so the rows are reset before each one.
            Execute(string.Format(Devices, camera.Port));
        }

        public void Dispose()
        {
            // The hover is cleared so a red frame set by one test does not carry into later tests.
            Execute("UPDATE selections SET mousehover = 0");
            camera.Dispose();
        }

        private static ProgramDomain Open(string nvrId, params string[] more)
        {
            // Screen index 0 and user 3001 come first, followed by any further arguments Main
            // takes.
            return new ProgramDomain(typeof(FixedVDPlayer).Assembly, new[] { "0", nvrId, "3001" }.Concat(more).ToArray());
        }

        private static List<ChannelVDPlay> Cells(Form form)
        {
            return (List<ChannelVDPlay>)Field(form, "lstVDChannelPlay");
        }

        private static ChannelVDPlay EventCell(Form form)
        {
            return ((List<ChannelVDPlay>)Field(form, "lstVDEventPlay")).Single();
        }

        private int Count(string text)
        {
            lock (camera.Lines) return camera.Lines.Count(line => line.Contains(text));
        }

        private string Vga
        {
            // One of these successful DESCRIBEs is logged for each cell that starts playing. The
            // counts add up over the whole test.
            get { return "DESCRIBE rtsp://127.0.0.1:" + camera.Port + "/live/h264/VGA 200"; }
        }

        /// <summary>
        /// The areas' grid, then each cell's column, row and spans in its area's grid (with that grid's size), and
        /// whether each decoder shows.
        /// </summary>
        private static object Layout(Form form)
        {
            TableLayoutPanel areas = (TableLayoutPanel)Field(form, "tlpLive");
            // For example "2x2/4: 2x2@0,0+1,1" means a 2x2 grid holding 4 areas, then a cell in a
            // 2x2 grid at column 0, row 0, spanning one column and one row. "!" marks a hidden
            // decoder.
            return areas.ColumnCount + "x" + areas.RowCount + "/" + areas.Controls.Count + ":" + string.Concat(Cells(form).Select(cell =>
                " " + cell.tlpSub.ColumnCount + "x" + cell.tlpSub.RowCount + "@" + cell.tlpSub.GetColumn(cell.pVD) + "," + cell.tlpSub.GetRow(cell.pVD)
                + "+" + cell.tlpSub.GetColumnSpan(cell.pVD) + "," + cell.tlpSub.GetRowSpan(cell.pVD) + (cell.DVObj.Visible ? "" : "!")));
        }

        [Fact]
        public void AreasAndTemplatesOpenEveryCellLive()
        {
            using (ProgramDomain program = Open("3001"))
            {
                // There are four areas, each a 2x2 grid with its two cells side by side in the top
                // row.
                Assert.Equal("2x2/4:" + string.Concat(Enumerable.Repeat(" 2x2@0,0+1,1 2x2@1,0+1,1", 4)), program.Ui(Layout));
                Assert.True(WaitUntil(() => Count(Vga) == 8, 15000));
            }
            using (ProgramDomain program = Open("3002"))
            {
                // Template "(3)" is one area: a 3x2 grid with a large cell spanning 2x2 and two
                // cells stacked in the right column.
                Assert.Equal("1x1/1: 3x2@0,0+2,2 3x2@2,0+1,1 3x2@2,1+1,1", program.Ui(Layout));
                // 8 requests come from the first output and 3 from this one.
                Assert.True(WaitUntil(() => Count(Vga) == 11, 15000));
            }
        }

        [Fact]
        public void TemplateAreasEachShowTheirOwnDevices()
        {
            // Four areas of template "(3)" need twelve mappings, three for East and nine for West.
            Execute("INSERT INTO nvr_setting (nvr_id, play_path, play_args, nvr_info) VALUES (3005, '3,3,3,3', '0', 'Special Template (3)');" +
                "INSERT INTO nvr_camera_mapping (nvr_id, device_id) VALUES (3005, 3011), (3005, 3011), (3005, 3011)" + string.Concat(Enumerable.Repeat(", (3005, 3012)", 9)));
            using (ProgramDomain program = Open("3005"))
            {
                // Four areas of the template "(3)": the first area's three cells, then the other areas' nine.
                Assert.Equal("3011 3011 3011" + string.Concat(Enumerable.Repeat(" 3012", 9)), program.Ui(f => string.Join(" ", Cells(f).Select(cell => cell.strDeviceId))));
            }
        }

        [Fact]
        public void EventCellPlaysTheLoggedDeviceForTenSeconds()
        {
            using (ProgramDomain program = Open("3003"))
            {
                Assert.True(WaitUntil(() => Count(Vga) == 1, 15000));
                // Until an event is logged, the event cell's decoder is not in its panel.
                Assert.Equal(false, program.Ui(f => EventCell(f).pVD.Controls.Contains(EventCell(f).DVObj)));
                Execute("INSERT INTO av_status_log (device_id, device_name) VALUES (3012, 'West')");
                Assert.True(program.Wait(f => EventCell(f).pVD.Controls.Contains(EventCell(f).DVObj)));
                // Play time is measured from the moment the decoder is placed.
                Stopwatch playing = Stopwatch.StartNew();
                Assert.True(WaitUntil(() => Count(Vga) == 2, 15000));
                // "CH: 2" is West's mapping_ch_id.
                Assert.Equal("Event Trigger! CH: 2, Name: West", program.Ui(f => EventCell(f).strDeviceName));

                // A double-click enlarges the event cell and asks its device for the high stream, and restores it.
                Assert.Equal(true, program.Ui(f => { new AxVideoDecoderObjEventMulticaster(EventCell(f).DVObj).OnLButtonDblClk(1, 5, 5); return EventCell(f).pVD.Parent == f; }));
                Assert.True(WaitUntil(() => Count("GET /OPTION:SET_PARAMETER&resolution=SXGA 200") == 1, 15000));
                Assert.Equal(true, program.Ui(f => { new AxVideoDecoderObjEventMulticaster(EventCell(f).DVObj).OnLButtonDblClk(1, 5, 5); return EventCell(f).pVD.Parent == EventCell(f).tlpSub; }));

                Assert.True(program.Wait(f => !EventCell(f).pVD.Controls.Contains(EventCell(f).DVObj)));
                // The bounds leave slack around ten seconds for polling and startup.
                Assert.InRange(playing.Elapsed.TotalSeconds, 9, 13);
                Assert.Null(program.Ui(f => Ocx(EventCell(f).DVObj, "Stream")));
            }
        }

        [Fact]
        public void MouseHoverDrawsTheRedFrame()
        {
            using (ProgramDomain program = Open("3004"))
            {
                // mousehover picks a cell by its device id.
                Execute("UPDATE selections SET mousehover = 3012");
                Assert.True(program.Wait(f => Cells(f)[1].pVD.BackColor == Color.Red));
                // East stays white with margin 0. West turns red with margin 3, so the pixel at
                // (1,1) inside that margin shows the red frame.
                Assert.Equal("White 0 Red 3 red", program.Ui(f =>
                {
                    Panel west = Cells(f)[1].pVD;
                    using (Bitmap shot = new Bitmap(west.Width, west.Height))
                    {
                        west.DrawToBitmap(shot, new Rectangle(Point.Empty, shot.Size));
                        return Cells(f)[0].pVD.BackColor.Name + " " + Cells(f)[0].DVObj.Margin.All + " " + west.BackColor.Name + " " + Cells(f)[1].DVObj.Margin.All
                            + " " + (shot.GetPixel(1, 1).ToArgb() == Color.Red.ToArgb() ? "red" : "not red");
                    }
                }));
            }
        }

        [Fact]
        public void BackupMappingSwitchesTheCellAndBack()
        {
            using (ProgramDomain program = Open("3004"))
            {
                Assert.True(WaitUntil(() => Count(Vga) == 2, 15000));
                // Spare is a Profile camera, so the cell asks it for profile2 instead of the VGA
                // stream.
                Execute("UPDATE avmediaserver SET back_id = 3013 WHERE DeviceId = 3011");
                Assert.True(WaitUntil(() => Count("/live/video/profile2 200") == 1, 15000));
                Assert.Equal("3013", program.Ui(f => Cells(f)[0].strDeviceBackupId));

                // Played again on the backup, the cell still toggles once per double-click.
                Assert.Equal(true, program.Ui(f => { new AxVideoDecoderObjEventMulticaster(Cells(f)[0].DVObj).OnLButtonDblClk(1, 5, 5); return Cells(f)[0].pVD.Parent == f; }));
                Assert.Equal(true, program.Ui(f => { new AxVideoDecoderObjEventMulticaster(Cells(f)[0].DVObj).OnLButtonDblClk(1, 5, 5); return Cells(f)[0].pVD.Parent == Cells(f)[0].tlpSub; }));

                // Clearing back_id returns the cell to East, which causes the third VGA request.
                Execute("UPDATE avmediaserver SET back_id = 0 WHERE DeviceId = 3011");
                Assert.True(WaitUntil(() => Count(Vga) == 3, 15000));
                Assert.Equal("0", program.Ui(f => Cells(f)[0].strDeviceBackupId));
            }
        }

        [Fact]
        public void CtrlSSnapsEveryChannelAndMovingStoresThePosition()
        {
            string snapshots = Path.Combine(Path.GetTempPath(), "FixedMonitor_" + Guid.NewGuid().ToString("N"));
            Execute("UPDATE remote_setting SET snap_path = '" + snapshots + "'");
            try
            {
                // The further arguments are remote false, full false, the form's bounds and
                // topMost false, in the order Main takes them.
                using (ProgramDomain program = Open("3004", "false", "false", "10,20,640,480", "false"))
                {
                    Assert.True(WaitUntil(() => Count(Vga) == 2, 15000));
                    // OnKeyDown is protected, so it is invoked by reflection to press Ctrl+S.
                    program.Ui(f => typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { new KeyEventArgs(Keys.Control | Keys.S) }));
                    // Snapshot names begin with the device id and name, the first 10 characters
                    // here.
                    Assert.Equal(new[] { "3011_East_", "3012_West_" }, Directory.GetFiles(snapshots, "*.jpg", SearchOption.AllDirectories)
                        .Select(file => Path.GetFileName(file).Substring(0, 10)).OrderBy(name => name));

                    string position = (string)program.Ui(f => { f.Location = new Point(50, 60); return string.Format("{0},{1},{2},{3}", f.Left, f.Top, f.Width, f.Height); });
                    const string stored = "SELECT layout_pos FROM privilege_controller_user WHERE user_controller_id = 3001";
                    // Moving the form stores its position at once. Closing must not overwrite it.
                    Assert.Equal(position, Query(stored).Rows[0][0]);
                    Assert.True(program.Close());
                    Assert.Equal(position, Query(stored).Rows[0][0]);
                }
            }
            finally
            {
                // snap_path is restored because the database is shared with other tests.
                Execute("UPDATE remote_setting SET snap_path = 'snapshot'");
                if (Directory.Exists(snapshots)) Directory.Delete(snapshots, true);
            }
        }

        [Fact]
        public void ClosingReleasesEveryDecoder()
        {
            using (ProgramDomain program = Open("3004"))
            {
                Assert.True(WaitUntil(() => Count(Vga) == 2, 15000));
                // The cells' streams still open once the close handlers have run.
                program.Ui(f =>
                {
                    // This handler is added after the form's own, so it sees the decoders after
                    // those handlers have run. The form runs in another domain, so the count is
                    // passed back through domain data.
                    f.FormClosed += (sender, e) => AppDomain.CurrentDomain.SetData("open", Cells(f).Count(cell => Ocx(cell.DVObj, "Stream") != null));
                    return null;
                });
                Assert.True(program.Close());
                Assert.Equal(0, program.Domain.GetData("open"));
            }
        }

        [Fact]
        public void OutputWithNoCameraEndsAtOnce()
        {
            // Output 3099 has no camera mapping. The test passes only if Main returns.
            TestSupport.ProgramFolder.Run(() => typeof(FixedVDPlayer).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "0", "3099", "3001" } }));
        }
    }
}
