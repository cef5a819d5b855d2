using System;
using System.IO;
using System.Reflection;

namespace TestSupport
{
    /// <summary>
    /// A program's base directory ends with the folder's separator, and the product's code appends file names to it
    /// (ApplicationBase + "QRecord_sd.exe", BaseDirectory + "avm600system.db3"); under Mono the test runner's domain
    /// has none. Linked into the test projects that run such code.
    /// </summary>
    public static class ProgramFolder
    {
        /// <summary>
        /// Gives this domain's base directory its separator.
        /// </summary>
        public static void Use()
        {
            if (AppDomain.CurrentDomain.BaseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString())) return;
            AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
            setup.ApplicationBase += Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Runs a test (a lambda that captures nothing) in an application domain whose base ends with the separator.
        /// </summary>
        public static void Run(Action test)
        {
            AppDomain domain = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/" });
            try
            {
                domain.SetData("test", test);
                domain.DoCallBack(() =>
                {
                    try
                    {
                        ((Action)AppDomain.CurrentDomain.GetData("test"))();
                    }
                    catch (Exception e)
                    {
                        // Xunit's exceptions do not cross application domains.
                        throw new Exception(e.ToString());
                    }
                });
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
