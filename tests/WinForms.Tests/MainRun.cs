using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DataAccessLibrary;
using Xunit;

// One window thread at a time: Mono's X11 driver sets GTK up for every AppDomain that shows a window, and two set-ups at
// once crash the process ("cannot register existing type 'GdkVisual'").
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinForms.Tests
{
    /// <summary>
    /// The camera stand-in (Camera.exe) on a free port, with the lines it writes (one per request it answers).
    /// </summary>
    public sealed class CameraRun : MarshalByRefObject, IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();
        public readonly int Port;

        public CameraRun(params string[] settings)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Camera.exe");
            process = Process.Start(new ProcessStartInfo(exe, "0 " + string.Join(" ", settings)) { UseShellExecute = false, RedirectStandardOutput = true });
            string first = process.StandardOutput.ReadLine();
            Port = int.Parse(first.Substring(first.LastIndexOf(':') + 1));
            new Thread(() => { string line; while ((line = process.StandardOutput.ReadLine()) != null) lock (lines) lines.Add(line); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// How many of the camera's lines contain text.
        /// </summary>
        public int Count(string text)
        {
            lock (lines) return lines.Count(line => line.Contains(text));
        }

        public override object InitializeLifetimeService() { return null; }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }

    /// <summary>
    /// Runs a program's Main with its start command's arguments, in an AppDomain of its own whose base directory holds a
    /// copy of the CMS database (changed by the test's SQL) and reaches this folder's assemblies through a "bin" link.
    /// The script runs on the form that Main shows, on its thread, once the form is idle; the form is closed after it.
    /// An exception of the script or of the form's thread fails the test.
    /// </summary>
    public sealed class MainRun : MarshalByRefObject
    {
        public static void Run(string program, string[] args, string sql, CameraRun camera, Action<Form, CameraRun> script)
        {
            string dir = Path.Combine(Path.GetTempPath(), program + "_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "avm600system.db3"), Path.Combine(dir, "avm600system.db3"));
            Process.Start("ln", string.Format("-s \"{0}\" \"{1}\"", AppDomain.CurrentDomain.BaseDirectory, Path.Combine(dir, "bin"))).WaitForExit();
            AppDomain domain = AppDomain.CreateDomain(program, null, new AppDomainSetup
            {
                ApplicationBase = dir + Path.DirectorySeparatorChar,
                PrivateBinPath = "bin",
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile,
            });
            try
            {
                MainRun run = (MainRun)domain.CreateInstanceFromAndUnwrap(typeof(MainRun).Assembly.Location, typeof(MainRun).FullName);
                string error = run.RunMain(program, args, sql, camera, script);
                Assert.True(error == null, error);
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }
        }

        public string RunMain(string program, string[] args, string sql, CameraRun camera, Action<Form, CameraRun> script)
        {
            if (sql != null && !new DataAccess("SQLite", "").UpdateInfoData(sql)) return "SQL failed: " + sql;
            List<Exception> errors = new List<Exception>();
            Application.ThreadException += (sender, e) => errors.Add(e.Exception);
            EventHandler idle = null;
            idle = delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                Application.Idle -= idle;
                try { script(form, camera); }
                catch (Exception ex) { errors.Add(ex); }
                if (!form.IsDisposed) form.Close();
            };
            Application.Idle += idle;
            Assembly.Load(program).EntryPoint.Invoke(null, new object[] { args });
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        /// <summary>
        /// Runs the form's messages until done holds, for at most 20 seconds; false if it never did.
        /// </summary>
        public static bool Until(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > 20000) return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// A field of the form, private ones included.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Calls a method of a control or form as its events or messages would, private or protected ones included.
        /// </summary>
        public static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(owner, args);
        }
    }
}
