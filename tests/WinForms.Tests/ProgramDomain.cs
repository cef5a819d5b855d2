using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace WinForms.Tests
{
    /// <summary>
    /// Runs a program's Main as its start command would, in an application domain whose base directory ends with a
    /// separator as a program's does (the test runner's does not, and the programs append file names to it), and runs
    /// work on the thread of the form that Main shows. The work crosses into that domain: lambdas that capture nothing,
    /// returning serializable values.
    /// </summary>
    public sealed class ProgramDomain : IDisposable
    {
        public readonly AppDomain Domain;
        private readonly Runner runner;

        public ProgramDomain(Assembly program, params string[] args)
        {
            string dir = Path.GetDirectoryName(typeof(ProgramDomain).Assembly.Location);
            Domain = AppDomain.CreateDomain(program.GetName().Name, null, new AppDomainSetup { ApplicationBase = dir + Path.DirectorySeparatorChar });
            runner = (Runner)Domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
            runner.Start(program.Location, args);
        }

        public object Ui(Func<Form, object> work)
        {
            return runner.Ui(work);
        }

        /// <summary>
        /// Asks the form until the condition holds, for 15 s at most.
        /// </summary>
        public bool Wait(Func<Form, object> condition)
        {
            for (Stopwatch watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 15000; Thread.Sleep(100))
                if ((bool)Ui(condition)) return true;
            return false;
        }

        /// <summary>
        /// Closes the form; true once Main has returned.
        /// </summary>
        public bool Close()
        {
            return runner.Close();
        }

        public void Dispose()
        {
            Close();
            AppDomain.Unload(Domain);
        }

        public sealed class Runner : MarshalByRefObject
        {
            private Form form;
            private Thread main;
            private readonly ManualResetEvent shown = new ManualResetEvent(false);

            /// <summary>
            /// Runs Main on a thread of its own and waits until its message loop first idles: the form has loaded.
            /// </summary>
            public void Start(string program, string[] args)
            {
                MethodInfo entry = Assembly.LoadFrom(program).EntryPoint;
                main = new Thread(() =>
                {
                    Application.Idle += Idle;
                    entry.Invoke(null, new object[] { args });
                }) { IsBackground = true };
                main.SetApartmentState(ApartmentState.STA);
                main.Start();
                if (!shown.WaitOne(15000)) throw new TimeoutException(program + " showed no form");
            }

            private void Idle(object sender, EventArgs e)
            {
                Application.Idle -= Idle;
                form = Application.OpenForms[0];
                shown.Set();
            }

            public object Ui(Func<Form, object> work)
            {
                return form.Invoke(work, form);
            }

            public bool Close()
            {
                if (main.IsAlive)
                {
                    try { form.Invoke((MethodInvoker)form.Close); }
                    catch (Exception ex) { Debug.WriteLine(ex.Message); }
                }
                return main.Join(5000);
            }
        }
    }
}
