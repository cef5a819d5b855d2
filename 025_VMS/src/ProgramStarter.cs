using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace VMS
{
    /// <summary>
    /// Starts the programs that stand in the CMS folder (the live walls, the players, the tools), in that folder as
    /// their working folder, since they look for dbclass and the database there; each argument quoted when it holds a
    /// space or is empty. Null when the program is not installed.
    /// </summary>
    public static class ProgramStarter
    {
        public static string Folder = AppDomain.CurrentDomain.BaseDirectory;

        public static Process StartProgram(string exe, params string[] args)
        {
            string path = Path.Combine(Folder, exe);
            if (!File.Exists(path)) return null;
            ProcessStartInfo info = new ProcessStartInfo(path, string.Join(" ", args.Select(Quote)));
            info.WorkingDirectory = Path.GetDirectoryName(path);
            info.UseShellExecute = false;
            return Process.Start(info);
        }

        private static string Quote(string arg)
        {
            return arg.Length == 0 || arg.Contains(" ") ? "\"" + arg + "\"" : arg;
        }
    }
}
