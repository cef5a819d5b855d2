using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using AxValteNex;
using AxVideoDecoderLib;
using Xunit;

namespace ActiveX.Tests
{
    public class ActiveXTests
    {
        [Fact]
        public void DecoderLogsInToTheCameraAndFailsOnAClosedPort()
        {
            // StartCamera runs Camera.exe from the test folder, so each test talks to its own
            // camera process and kills it in the finally block even when an assertion fails.
            using (Process camera = StartCamera(out int port))
            using (Form form = new Form())
            {
                try
                {
                    AxVideoDecoderObj vd = new AxVideoDecoderObj();
                    vd.BeginInit();
                    vd.Dock = DockStyle.Fill;
                    form.Controls.Add(vd);
                    vd.EndInit();
                    form.Show();
                    List<string> infos = new List<string>();
                    vd.OnLiveInfo += (sender, e) => { Assert.Same(vd, sender); infos.Add(e.theInfo); };
                    // The handler checks the sender on the form's thread, where WaitFor pumps the
                    // events.
                    vd.get_SetTimeout(0, 1, 3000);

                    vd.get_LiveOpen(0, "127.0.0.1", port, "admin", "pw");
                    Assert.StartsWith("Status=Login success;", WaitFor(infos));
                    vd.get_LiveClose(0);

                    // WaitFor returns the first report, so the list must be emptied before the
                    // second open or the login success would be read again.
                    infos.Clear();
                    // ClosedPort gives a loopback port that was just released, so the login is
                    // expected to fail.
                    vd.get_LiveOpen(0, "127.0.0.1", ClosedPort(), "admin", "pw");
                    Assert.StartsWith("Status=Login fail", WaitFor(infos));
                }
                finally { camera.Kill(); }
            }
        }

        [Fact]
        public void PlayerLogsInToTheCameraAndFailsOnAClosedPort()
        {
            using (Process camera = StartCamera(out int port))
            using (Form form = new Form())
            {
                try
                {
                    AxAMCCtrl ocx = new AxAMCCtrl();
                    ocx.BeginInit();
                    ocx.Dock = DockStyle.Fill;
                    form.Controls.Add(ocx);
                    ocx.EndInit();
                    form.Show();
                    List<string> infos = new List<string>();
                    ocx.OnLiveInfo += (sender, e) => infos.Add(e.info);

                    ocx.get_LiveOpen(0, "127.0.0.1", port, "admin", "pw");
                    Assert.StartsWith("Status=Login success;", WaitFor(infos));
                    ocx.get_LiveClose(0);

                    infos.Clear();
                    ocx.get_LiveOpen(0, "127.0.0.1", ClosedPort(), "admin", "pw");
                    Assert.StartsWith("Status=Login fail", WaitFor(infos));
                }
                finally { camera.Kill(); }
            }
        }

        [Fact]
        public void SaveCurrentImageWritesAJpeg()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ActiveXTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            using (Form form = new Form())
            {
                AxVideoDecoderObj vd = new AxVideoDecoderObj() { Dock = DockStyle.Fill };
                form.Controls.Add(vd);
                form.Show();
                vd.get_SetChannelTitle(0, "Gate");
                // As the live screens name it, with backslashes.
                Assert.Equal(0, vd.get_SaveCurrentImage(0, string.Format("{0}\\{1}.jpg", dir, "snap"), 0));
            }
            // The file is read after the form and its control are disposed.
            byte[] jpeg = File.ReadAllBytes(Path.Combine(dir, "snap.jpg"));
            // A JPEG file starts with the bytes FF D8.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });
            // The folder is removed only when the assertions pass.
            Directory.Delete(dir, true);
        }

        private static Process StartCamera(out int port)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Camera.exe");
            // RedirectStandardOutput needs UseShellExecute set to false.
            Process camera = Process.Start(new ProcessStartInfo(exe, "0") { UseShellExecute = false, RedirectStandardOutput = true });
            string line = camera.StandardOutput.ReadLine();
            // The port follows the last colon of the first line, so a line ending ":50123" gives
            // 50123.
            port = int.Parse(line.Substring(line.LastIndexOf(':') + 1));
            return camera;
        }

        private static int ClosedPort()
        {
            // Port 0 lets the system choose a free port. The listener is stopped at once, so
            // nothing listens there.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs the form's messages until the first report arrives (the controls raise their events on its thread).
        /// </summary>
        private static string WaitFor(List<string> infos)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Gives up after 10 seconds. Assert.NotEmpty then fails the test rather than returning
            // nothing.
            while (infos.Count == 0 && watch.ElapsedMilliseconds < 10000)
            {
                // The events only arrive while the form's messages are pumped.
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.NotEmpty(infos);
            return infos[0];
        }
    }
}
