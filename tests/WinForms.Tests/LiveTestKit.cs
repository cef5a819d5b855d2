using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DataAccessLibrary;
using Xunit;

namespace WinForms.Tests
{
    /// <summary>
    /// What the tests of the live screens (001, 021) share: the camera stand-in on a free port, the CMS database beside
    /// the tests (the file the programs open), waiting while the form's messages run, and a look into the ActiveX
    /// stand-ins' engine.
    /// </summary>
    internal static class LiveTestKit
    {
        public static readonly string Db3 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "avm600system.db3");

        /// <summary>
        /// The camera stand-in (Camera.exe) on a free port with the given settings; Lines collects the request lines it
        /// writes.
        /// </summary>
        public sealed class Camera : IDisposable
        {
            private readonly Process process;
            public readonly int Port;
            public readonly List<string> Lines = new List<string>();

            public Camera(params string[] settings)
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Camera.exe");
                // The decoders send their credentials as Basic, over RTSP too.
                process = Process.Start(new ProcessStartInfo(exe, "0 Auth=Basic " + string.Join(" ", settings)) { UseShellExecute = false, RedirectStandardOutput = true });
                string first = process.StandardOutput.ReadLine();
                Port = int.Parse(first.Substring(first.LastIndexOf(':') + 1));
                new Thread(() => { string line; while ((line = process.StandardOutput.ReadLine()) != null) lock (Lines) Lines.Add(line); }) { IsBackground = true }.Start();
            }

            public bool Logged(string line)
            {
                lock (Lines) return Lines.Contains(line);
            }

            public void Dispose()
            {
                process.Kill();
                process.Dispose();
            }
        }

        public static int ClosedPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs the form's messages until the condition holds or the time is up; answers the condition.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, int milliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        public static void Execute(string sql)
        {
            Assert.True(new SQLite_DataAccess(Db3).UpdateInfoData(sql), sql);
        }

        public static DataTable Query(string sql)
        {
            return new SQLite_DataAccess(Db3).GetInfoData(sql).Tables[0];
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        public static IEnumerable<T> All<T>(Control root) where T : Control
        {
            foreach (Control child in root.Controls)
            {
                if (child is T) yield return (T)child;
                foreach (T inner in All<T>(child)) yield return inner;
            }
        }

        public static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// What an ActiveX stand-in (AxAMCCtrl, AxVideoDecoderObj) holds for a uid: a setting by name, as its callers set
        /// it, or "Stream" for its open stream (null while none is open).
        /// </summary>
        public static object Ocx(Control ocx, string name, int uid = 0)
        {
            object engine = Field(ocx, "engine");
            if (name == "Stream") return engine.GetType().GetMethod("Stream").Invoke(engine, new object[] { uid });
            return engine.GetType().GetMethod("Get").MakeGenericMethod(typeof(object)).Invoke(engine, new object[] { uid, name, null });
        }
    }
}
