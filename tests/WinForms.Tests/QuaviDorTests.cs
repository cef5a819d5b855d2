using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AxVideoDecoderLib;
using DataAccessLibrary;
using QuaviDor;
using Xunit;

namespace WinForms.Tests
{
    /// <summary>
    /// 002 QuaviDor, started through Main on block 1 of NVR output 2 of the sample database: cameras 11 to 14 in a 2x2
    /// grid, camera 13 failed over to its backup, camera 15. Two camera stand-ins: A holds cameras 11 to 13, B camera 15;
    /// camera 14's port refuses connections.
    /// </summary>
    [Collection("avm600system")]
    public class QuaviDorTests : IDisposable
    {
        private readonly LiveTestKit.Camera cameraA = new LiveTestKit.Camera(), cameraB = new LiveTestKit.Camera();
        private readonly ProgramDomain program;

        public QuaviDorTests()
        {
            LiveTestKit.Execute("UPDATE avmediaserver SET SourcePort = " + cameraA.Port + " WHERE DeviceId IN (11, 12, 13)");
            LiveTestKit.Execute("UPDATE avmediaserver SET SourcePort = " + LiveTestKit.ClosedPort() + " WHERE DeviceId = 14");
            LiveTestKit.Execute("UPDATE avmediaserver SET SourcePort = " + cameraB.Port + " WHERE DeviceId = 15");

            program = new ProgramDomain(typeof(OneRallaFen).Assembly, "0", "1", "2", "1", "0,0,800,600");
            program.Domain.SetData("cameras", new[] { cameraA.Port, cameraB.Port });
        }

        public void Dispose()
        {
            program.Dispose();
            cameraA.Dispose();
            cameraB.Dispose();
        }

        [Fact]
        public void Block_OnePanePerMappedCamera_LiveAndBackupOnItsDevice()
        {
            Assert.Equal("2x2: 11 12 13 14", program.Ui(Grid));
            // Cameras 11 and 12 on A; camera 13 on its backup's camera B and not on A.
            Assert.True(Wait(() => Connections(cameraA.Port) == 2 && Connections(cameraB.Port) == 1));
        }

        [Fact]
        public void DoubleClick_TogglesFullScreen_AndSwitchesTheStream()
        {
            Assert.True(Wait(() => Connections(cameraA.Port) == 2 && Connections(cameraB.Port) == 1));
            program.Ui(DoubleClick11);
            Assert.True((bool)program.Ui(f => f.Controls.Contains(Pane(f, "11").Parent) && !f.Controls.OfType<TableLayoutPanel>().Any()
                && f.Size == Screen.AllScreens[0].WorkingArea.Size));
            Assert.True(Wait(() => cameraA.Logged("GET /OPTION:SET_PARAMETER&resolution=SXGA 200")));

            program.Ui(DoubleClick11);
            Assert.True((bool)program.Ui(f => f.Controls.OfType<TableLayoutPanel>().Single().Controls.Contains(Pane(f, "11").Parent)
                && f.Size == new System.Drawing.Size(800, 600)));
            Assert.True(Wait(() => cameraA.Logged("GET /OPTION:SET_PARAMETER&resolution=VGA 200")));
        }

        [Fact]
        public void RefusedCamera_ShowsTooManyUsers()
        {
            Assert.True(program.Wait(f => !Pane(f, "14").Visible && Pane(f, "14").Parent.BackgroundImage != null));
            Assert.True((bool)program.Ui(f => Pane(f, "11").Visible));
        }

        [Fact]
        public void BlockShortOfCameras_KeepsItsGrid()
        {
            LiveTestKit.Execute("DELETE FROM nvr_camera_mapping WHERE nvr_id = 2 AND device_id = 14");
            try
            {
                using (ProgramDomain block = new ProgramDomain(typeof(OneRallaFen).Assembly, "0", "1", "2", "1", ""))
                    Assert.Equal(3, block.Ui(f => LiveTestKit.All<AxVideoDecoderObj>(f).Count()));
            }
            finally
            {
                LiveTestKit.Execute("INSERT INTO nvr_camera_mapping (nvr_id, device_id) VALUES (2, 14)");
            }
        }

        [Fact]
        public void Close_ReleasesEveryPaneOnce()
        {
            Assert.True(Wait(() => Connections(cameraA.Port) == 2 && Connections(cameraB.Port) == 1));
            // Every pane has its answer from the camera (a login still under way is dropped when it ends).
            Assert.True(program.Wait(f => LiveTestKit.All<AxVideoDecoderObj>(f).All(pane => LiveTestKit.Ocx(pane, "Status") != null)));
            // The decoders' connections still open once the close handlers have run (before the form is disposed).
            program.Ui(f =>
            {
                f.FormClosed += (sender, e) => AppDomain.CurrentDomain.SetData("open", ((int[])AppDomain.CurrentDomain.GetData("cameras")).Sum(Connections));
                object key = typeof(Form).GetField("FormClosingEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Delegate closing = ((EventHandlerList)typeof(Component).GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f))[key];
                AppDomain.CurrentDomain.SetData("handlers", closing.GetInvocationList().Count(d => d.Method.Name == "OneRallaFen_FormClosing"));
                return null;
            });
            Assert.True(program.Close());
            Assert.Equal(1, program.Domain.GetData("handlers"));
            Assert.Equal(0, program.Domain.GetData("open"));
        }

        [Fact]
        public void MySQLClass_ReadsTheBlockFromTheServer()
        {
            using (ProgramDomain mysql = new ProgramDomain(typeof(OneRallaFen).Assembly, "0", "1", "2", "1", "", "MySQL"))
                Assert.Equal("2x2: 11 12 13 14", mysql.Ui(Grid));
        }

        /// <summary>
        /// The grid's shape and the device of each pane, row by row.
        /// </summary>
        private static object Grid(Form form)
        {
            TableLayoutPanel grid = form.Controls.OfType<TableLayoutPanel>().Single();
            return grid.ColumnCount + "x" + grid.RowCount + ":" + string.Concat(new[] { grid.GetControlFromPosition(0, 0), grid.GetControlFromPosition(1, 0), grid.GetControlFromPosition(0, 1), grid.GetControlFromPosition(1, 1) }
                .Select(p => " " + p.Controls.OfType<AxVideoDecoderObj>().Single().Name));
        }

        private static AxVideoDecoderObj Pane(Form form, string deviceId)
        {
            return form.Controls.Find(deviceId, true).OfType<AxVideoDecoderObj>().Single();
        }

        /// <summary>
        /// Camera 11's pane double-clicked, as the decoder raises it through its event multicaster.
        /// </summary>
        private static object DoubleClick11(Form form)
        {
            ((VideoDecoderLib._IVideoDecoderObjEvents)new AxVideoDecoderObjEventMulticaster(Pane(form, "11"))).OnLButtonDblClk(1, 10, 10);
            return null;
        }

        private static bool Wait(Func<bool> condition)
        {
            for (Stopwatch watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 15000; Thread.Sleep(100))
                if (condition()) return true;
            return false;
        }

        /// <summary>
        /// The decoders' open connections to a camera, as this machine's TCP table lists them.
        /// </summary>
        private static int Connections(int port)
        {
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Count(c => c.RemoteEndPoint.Port == port && c.State == TcpState.Established);
        }
    }
}
